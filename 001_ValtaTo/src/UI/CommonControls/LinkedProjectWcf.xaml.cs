/*
 * Provides a WPF user control for editing the settings of a linked project. Like its Mvc
 * counterpart, it lets the user browse for an output folder, a project file and a config file
 * through reused dialogs and stores each choice relative to the root folder. The two check box
 * handlers also enable or disable the dependent inputs through GenerateChanged. The generate box
 * writes its value to m_Project, while the single-service box only refreshes which inputs are
 * enabled. Initialize must run before any handler, since the handlers read the settings objects
 * and the root folder.
 */
using ValtaTo.Common;
using ValtaTo.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace ValtaTo.UI.CommonControls
{
	/// <summary>
	/// Interaction logic for LinkedProjectWcf.xaml
	/// </summary>
    public sealed partial class LinkedProjectWcf : UserControl
    {
        private IGeneralSettings m_Settings;
        private ILinkedProjectSettings m_Project;
        private bool m_Suspended = false;
        private string m_TypeName = "";
        private string m_RootFolder = "";
        /// <summary>
        /// The folder dialog serves only the output path. The file dialog is shared by the project
        /// and config handlers, which each reset its filter and file name before showing it.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog oFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
        private System.Windows.Forms.OpenFileDialog oFileDialog = new System.Windows.Forms.OpenFileDialog();
        
        public LinkedProjectWcf()
        {
            InitializeComponent();
            this.OutputFileButton.Click += new System.Windows.RoutedEventHandler(this.OutputFileTxtBx_DefaultButtonClick);
            this.ProjectFileButton.Click += new System.Windows.RoutedEventHandler(this.ProjectFolderTxtBx_DefaultButtonClick);
            this.ProjectConfigFileButton.Click += new System.Windows.RoutedEventHandler(this.ConfigFilePathTxtBx_DefaultButtonClick);
        }

        /// <summary>
        /// For example, a typeName of "Wcf" produces labels such as "Wcf Output File Path", and
        /// GenerateCaption then reads "Generate Wcf Code".
        /// </summary>
        public void Initialize(string typeName, string rootFolder, IGeneralSettings generalSetttings, ILinkedProjectSettings project)
        {
            m_TypeName = typeName;
            m_RootFolder = rootFolder;
            m_Settings = generalSetttings;
            m_Project = project;

            SettingsGroupBox.DataContext = m_Project;
            RootGrid.DataContext = this;

            NamespaceLabel.Content = typeName + " Namespace";
            OutputFilePathLabel.Content = typeName + " Output File Path";
            ProjectFileLabel.Content = typeName + " Project File";
            ProjectConfigFileLabel.Content = typeName + " Project Config File";
        }
        
        /// <summary>
        /// This handler ignores the sender's value apart from skipping the indeterminate state. It
        /// re-applies the enabled states from the Wcf entry's Generate flag in the general
        /// settings, which refreshes SingleServiceTextBox after the single-service box is toggled.
        /// </summary>
        private void GenerateSingleServiceChkBx_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (Suspended)
            {
				return;
			}
            bool? isChecked = ((CheckBox)e.OriginalSource).IsChecked;
            if (!isChecked.HasValue)
            {
				return;
			}

            GenerateChanged(((m_Settings.LinkedProject(LinkedProjectType.Wcf).Generate)));
        }

        private void GenerateChkBx_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (Suspended)
            {
				return;
			}
            bool? isChecked = ((CheckBox)e.OriginalSource).IsChecked;
            if (!isChecked.HasValue)
            {
				return;
			}
            // The value is stored on m_Project first, and the dependent controls are then
            // refreshed from that stored value.
            m_Project.Generate = ((CheckBox)e.OriginalSource).IsChecked == true;
            GenerateChanged(m_Project.Generate);
        }

        private void GenerateChanged(bool generate)
        {
            // For example, with generate true and the single-service box unchecked, everything
            // here is enabled except SingleServiceTextBox. With generate false, all five controls
            // are disabled. The project file and config file inputs are never changed here.
            GenerateSingleServiceCheckBox.IsEnabled = generate;
            SingleServiceTextBox.IsEnabled = generate && GenerateSingleServiceCheckBox.IsChecked == true;
            NamespaceTextBox.IsEnabled = generate;
            OutputFileTextBox.IsEnabled = generate;
            OutputFileButton.IsEnabled = generate;
        }

        private void OutputFileTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            string curSelectedPath = oFolderDialog.SelectedPath;
            // When the text box gives no directory, the dialog opens at whatever folder it already
            // holds.
            string path = Utilities.GetDirectory(OutputFileTextBox.Text);
            if (!string.IsNullOrEmpty(path))
            {
				oFolderDialog.SelectedPath = path;
			}
            if (oFolderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The path is stored relative to the root folder passed to Initialize.
                OutputFileTextBox.Text = FilePathUtilities.GetRootRelativePath(oFolderDialog.SelectedPath, m_RootFolder);
            }
            oFolderDialog.SelectedPath = curSelectedPath;
        }

        private void ProjectFolderTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            // Clearing FileName stops a previous choice from being preselected. InitialDirectory
            // is saved here and restored at the end.
            oFileDialog.FileName = "";
            string curSelectedPath = oFileDialog.InitialDirectory;
            string path = Utilities.GetDirectory(ProjectFileTextBox.Text);
            if (!string.IsNullOrEmpty(path))
            {
				oFileDialog.InitialDirectory = path;
			}
            // The filter is set on every click because the config handler shares this dialog.
            oFileDialog.Filter = "Visual Studio Project File (.csproj)|*.csproj";
            if (oFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ProjectFileTextBox.Text = FilePathUtilities.GetRootRelativePath(oFileDialog.FileName, m_RootFolder);
            }
            oFileDialog.InitialDirectory = curSelectedPath;
        }

        private void ConfigFilePathTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            oFileDialog.FileName = "";
            string curSelectedPath = oFileDialog.InitialDirectory;
            string path = Utilities.GetDirectory(ProjectConfigFileTextBox.Text);
            if (!string.IsNullOrEmpty(path))
            {
				oFileDialog.InitialDirectory = path;
			}
            // This handler offers only .config files and sets its own filter text on the shared
            // dialog.
            oFileDialog.Filter = "WCF Config File (.config)|*.config";
            if (oFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ProjectConfigFileTextBox.Text = FilePathUtilities.GetRootRelativePath(oFileDialog.FileName, m_RootFolder);
            }
            oFileDialog.InitialDirectory = curSelectedPath;
        }

        public string GenerateCaption
        {
            get
            {
                // Before Initialize runs, m_TypeName is empty, so this returns "Generate  Code"
                // with two spaces.
                return "Generate " + m_TypeName + " Code";
            }
        }

        /// <summary>
        /// A plain flag that the host toggles around code-driven check box updates, so those
        /// updates neither write settings nor change which controls are enabled.
        /// </summary>
        public bool Suspended
        {
            get { return m_Suspended; }
            set { m_Suspended = value; }
        }
    }
}
