/*
 * Provides a WPF user control for editing one linked project's settings. Initialize stores the
 * root folder and the settings objects, binds the settings group box to the project settings and
 * the root grid to the control itself, and puts the type name in front of each label. The
 * constructor wires three browse buttons to handlers that open a reused folder or file dialog,
 * start it from the folder in the matching text box, and write the chosen path back relative to
 * the root folder. Changes to the generate check box are written to the Mvc entry of the general
 * settings unless Suspended is set.
 */
using ValtaTo.Common;
using ValtaTo.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace ValtaTo.UI.CommonControls
{
	/// <summary>
	/// Interaction logic for LinkedProjectMvc.xaml
	/// </summary>
    public sealed partial class LinkedProjectMvc : UserControl
    {
        private IGeneralSettings m_Settings;
        private ILinkedProjectSettings m_Project;
        private bool m_Suspended = false;
        private string m_TypeName = "";
        private string m_RootFolder = "";
        /// <summary>
        /// Both dialogs are created once per control and reused on every click, so each handler
        /// saves the dialog's starting folder and restores it when it finishes.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog oFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
        private System.Windows.Forms.OpenFileDialog oFileDialog = new System.Windows.Forms.OpenFileDialog();
        
        public LinkedProjectMvc()
        {
            InitializeComponent();
            this.OutputFileButton.Click += new System.Windows.RoutedEventHandler(this.OutputFileTxtBx_DefaultButtonClick);
            this.ProjectFileButton.Click += new System.Windows.RoutedEventHandler(this.ProjectFolderTxtBx_DefaultButtonClick);
            this.ProjectConfigFileButton.Click += new System.Windows.RoutedEventHandler(this.ConfigFilePathTxtBx_DefaultButtonClick);
        }

        /// <summary>
        /// Call this before the user can click anything, because the handlers read m_RootFolder and
        /// m_Settings. For example, a typeName of "Mvc" produces labels such as "Mvc Namespace" and
        /// "Mvc Project File".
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
        
        private void GenerateChkBx_CheckChanged(object sender, RoutedEventArgs e)
        {
            // While Suspended is true the host can change the check box in code without that
            // change being written back into the settings.
            if (Suspended)
            {
				return;
			}
            bool? isChecked = ((CheckBox)e.OriginalSource).IsChecked;
            // IsChecked is null only for a three-state box in its indeterminate state, and that
            // state is ignored rather than treated as false.
            if (!isChecked.HasValue)
            {
				return;
			}

            GenerateChanged(((CheckBox)e.OriginalSource).IsChecked == true);
        }

        private void GenerateChanged(bool generate)
        {
            // The flag goes to the Mvc entry looked up from the general settings, not to
            // m_Project. The explicit cast throws if that entry is another type, and a null lookup
            // skips the update.
            LinkedProjectSettingsMvc projectSettings = (LinkedProjectSettingsMvc)m_Settings.LinkedProject(LinkedProjectType.Mvc);
            if (projectSettings != null)
            {
				projectSettings.Generate = generate;
			}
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
            // Clearing FileName stops the previous choice from being preselected.
            oFileDialog.FileName = "";
            string curSelectedPath = oFileDialog.InitialDirectory;
            
            string path = Utilities.GetDirectory(ProjectFileTextBox.Text);
            if (!string.IsNullOrEmpty(path))
            {
				oFileDialog.InitialDirectory = path;
			}
            // The filter is set on every click because the config handler shares this dialog and
            // sets its own filter.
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
            // Only .config files are offered, and the chosen path is stored root-relative like the
            // project file.
            oFileDialog.Filter = "Config File (.config)|*.config";
            if (oFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ProjectConfigFileTextBox.Text = FilePathUtilities.GetRootRelativePath(oFileDialog.FileName, m_RootFolder);
            }
            oFileDialog.InitialDirectory = curSelectedPath;
        }

        /// <summary>
        /// Bound through RootGrid, whose DataContext is this control. The text is fixed and does
        /// not use the type name.
        /// </summary>
        public string GenerateCaption
        {
            get
            {
                return "Generate RestApi Controllers & Mvc Code";
            }
        }

        /// <summary>
        /// A plain flag that the host toggles around code-driven check box updates.
        /// </summary>
        public bool Suspended
        {
            get { return m_Suspended; }
            set { m_Suspended = value; }
        }
    }
}
