/*
 * A WPF user control for editing one linked project's settings, with labels and captions that
 * carry a type name. Initialize must run before any handler fires, because the handlers read the
 * settings object and root folder it stores. Three browse buttons open a shared folder dialog or a
 * shared file dialog, seeded from the matching text box's directory. The chosen path is written
 * back relative to the root folder, and each dialog's starting location is then restored. The
 * Suspended flag lets callers stop checkbox changes from reaching the settings object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Common = ValtaTo.Common;
using Interfaces = ValtaTo.Interfaces;


namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    ///     Interaction logic for LinkedProjectBase.xaml
    /// </summary>
    public sealed partial class LinkedProjectBase: System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Prefix for the label texts and GenerateCaption; empty until Initialize runs.
        /// </summary>
        private String _typeName = "";
        /// <summary>
        /// Base folder that browsed paths are made relative to before they are shown.
        /// </summary>
        private String _rootFolder = "";
        private Interfaces.IGeneralSettings _generalSettings;
        private Interfaces.ILinkedProjectSettings _project;
        private FolderBrowserDialog _saveFolderDlg = new FolderBrowserDialog();
        /// <summary>
        /// One file dialog serves both project and config browsing, so each use resets its file
        /// name, filter and starting folder.
        /// </summary>
        private OpenFileDialog _openFileDlg = new OpenFileDialog();
        /// <summary>
        /// While true, the Generate checkbox handler returns at once and leaves the settings
        /// unchanged.
        /// </summary>
        private Boolean _suspended;

        public LinkedProjectBase()
        {
            InitializeComponent();

            // Browse buttons are wired in code, so they work before Initialize runs, but the paths
            // they produce depend on _rootFolder being set.
            this.OutputFileBrowseButton.Click += OutputFileTxtBx_DefaultButtonClick;
            this.ProjectFileBrowseButton.Click += ProjectFolderTxtBx_DefaultButtonClick;
            this.ConfigFileBrowseButton.Click += ConfigFilePathTxtBx_DefaultButtonClick;
        }

        public void Initialize(String typeName, String rootFolder,Interfaces.IGeneralSettings generalSetttings, Interfaces.ILinkedProjectSettings project)
        {
            _typeName = typeName;
            _rootFolder = rootFolder;
            _generalSettings = generalSetttings;
            _project = project;
            // Setting the group box's own data context makes bindings inside it resolve against
            // the project settings, while the rest of RootGrid binds to this control, for example
            // to GenerateCaption.
            this.SettingsGroupBox.DataContext = _project;
            this.RootGrid.DataContext = this;
            // With typeName "Data" the labels read "Data Namespace", "Data Output File Path", and
            // so on.
            this.NamespaceLabel.Content = typeName + " Namespace";
            this.OutputFileLabel.Content = typeName + " Output File Path";
            this.ProjectFileLabel.Content = typeName + " Project File";
            this.ConfigFileLabel.Content = typeName + " Project Config File";
        }

        private void GenerateChkBx_CheckChanged(Object sender, RoutedEventArgs e)
        {
            if (Suspended) return;
            // A three-state checkbox in its indeterminate state reports null, and that state
            // leaves Generate unchanged.
            if (((System.Windows.Controls.CheckBox)e.OriginalSource).IsChecked == null) return;
            _project.Generate = ((System.Windows.Controls.CheckBox)e.OriginalSource).IsChecked.GetValueOrDefault();
        }

        private void OutputFileTxtBx_DefaultButtonClick(Object sender, RoutedEventArgs e)
        {
            // The caller's folder is saved here and restored after the dialog, so the seed taken
            // from this text box does not carry over to the next use.
            var originalPath = this._saveFolderDlg.SelectedPath;
            var dir = Common.Utilities.GetDirectory(this.OutputFileTextBox.Text);
            // When the text box yields no directory, the dialog opens at whatever SelectedPath it
            // already holds.
            if (!String.IsNullOrEmpty(dir))
            {
                this._saveFolderDlg.SelectedPath = dir;
            }
            if (this._saveFolderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.OutputFileTextBox.Text =
                    Common.FilePathUtilities.GetRootRelativePath(this._saveFolderDlg.SelectedPath, _rootFolder);
            }
            this._saveFolderDlg.SelectedPath = originalPath;
        }

        private void ProjectFolderTxtBx_DefaultButtonClick(Object sender, RoutedEventArgs e)
        {
            // Clearing FileName stops a file picked on an earlier use from being preselected.
            this._openFileDlg.FileName = "";
            var originalPath = this._openFileDlg.InitialDirectory;
            var dir = Common.Utilities.GetDirectory(this.ProjectFileTextBox.Text);
            if (!String.IsNullOrEmpty(dir))
            {
                this._openFileDlg.InitialDirectory = dir;
            }
            // The filter is set on every use because the config browse replaces it on the same
            // dialog.
            this._openFileDlg.Filter = "Visual Studio Project File (.csproj)|*.csproj";
            if (this._openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.ProjectFileTextBox.Text =
                    Common.FilePathUtilities.GetRootRelativePath(this._openFileDlg.FileName, _rootFolder);
            }
            this._openFileDlg.InitialDirectory = originalPath;
        }

        private void ConfigFilePathTxtBx_DefaultButtonClick(Object sender, RoutedEventArgs e)
        {
            this._openFileDlg.FileName = "";
            var originalPath = this._openFileDlg.InitialDirectory;
            var dir = Common.Utilities.GetDirectory(this.ConfigFileTextBox.Text);
            if (!String.IsNullOrEmpty(dir))
            {
                this._openFileDlg.InitialDirectory = dir;
            }
            // This replaces the project-file filter left by the other browse handler.
            this._openFileDlg.Filter = "Config File (.config)|*.config";
            if (this._openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.ConfigFileTextBox.Text =
                    Common.FilePathUtilities.GetRootRelativePath(this._openFileDlg.FileName, _rootFolder);
            }
            this._openFileDlg.InitialDirectory = originalPath;
        }

        public String GenerateCaption
        {
            // With _typeName "Data" this gives "Generate Data Code".
            get { return "Generate " + _typeName + " Code"; }
        }

        public Boolean Suspended
        {
            get { return _suspended; }
            set { _suspended = value; }
        }
    }
}
