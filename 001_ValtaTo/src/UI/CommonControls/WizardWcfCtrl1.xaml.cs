/*
 * Backs the page where the user sets a project's name and location. Initialize binds a
 * WizardDataWcf view model, which the browse button and Validate then read and write. Validate
 * runs a fixed sequence of checks on the project name and target folders. It shows the first
 * failing message in ErrorText and returns false, and returns true only when every check passes.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ValtaTo.Common;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Selects the name and location of a project
    /// </summary>
    public sealed partial class WizardWcfCtrl1
    {
        #region fields

        /// <summary>
        /// Null until Initialize runs, yet both the browse handler and Validate dereference it.
        /// </summary>
        private WizardDataWcf _viewmodel;
        /// <summary>
        /// Must be set before Validate, which calls Contains on it with no null check.
        /// </summary>
        private IList<string> _excludedProjectNames;

        #endregion

        /// <summary>
        /// One dialog is reused for the control's lifetime, so its SelectedPath is saved and
        /// restored around each use.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();

        #region ctor

        /// <summary>
        /// Default ctor
        /// </summary>
        public WizardWcfCtrl1()
        {
            InitializeComponent();
            BrowseButton.Click += new RoutedEventHandler(subFolderBtnClick);
        }
        #endregion

        #region public properties

        public void Initialize(WizardDataWcf wizardData)
        {
            ClearError();
            _viewmodel = wizardData;
            DataContext = wizardData;
            // For professional licenses the badge is hidden; otherwise its visibility is left
            // unchanged.
            if (_viewmodel.License.IsProfessional)
            {
                ProfessionalBadge.Visibility = Visibility.Hidden;
            }
        }

        #endregion
        #region event handling

        private void subFolderBtnClick(object sender, RoutedEventArgs e)
        {
            string selectedPath = folderBrowserDialog.SelectedPath;
            // The dialog opens at the current working folder. OK stores the chosen folder as
            // SubFolder, made relative to ProjectRootFolder by the helper, and Cancel leaves
            // SubFolder as it was.
            folderBrowserDialog.SelectedPath = _viewmodel.ProjectWorkingFolder;
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _viewmodel.SubFolder = FilePathUtilities.GetRootRelativePath(folderBrowserDialog.SelectedPath, _viewmodel.ProjectRootFolder);
            }
            folderBrowserDialog.SelectedPath = selectedPath;
        }

        #endregion

        #region public methods

        public bool Validate()
        {
            // Any earlier message is cleared first, so a run that passes leaves ErrorText empty.
            ClearError();
            if (string.IsNullOrEmpty(_viewmodel.ProjectName))
            {
                SetError("Project name required");
                return false;
            }
            if (!_viewmodel.ProjectName.IsValidFilename())
            {
                SetError("Invalid project name");
                return false;
            }
            // A leading digit is refused even when the name is otherwise a valid file name, so
            // "2Shop" fails here.
            if (_viewmodel.ProjectName.StartsWithNumber())
            {
                SetError("Invalid project name");
                return false;
            }
            // Any ".." is refused, including inside a name such as "a..b".
            if (_viewmodel.ProjectName.Contains(".."))
            {
                SetError("Invalid project name");
                return false;
            }

            // Names in the excluded list are refused before any folder or disk check runs.
            if (ExcludedProjectNames.Contains(_viewmodel.ProjectName))
            {
                SetError("Project name already in use");
                return false;
            }

            if (string.IsNullOrEmpty(_viewmodel.ProjectRootFolder))
            {
                SetError("Project location required");
                return false;
            }

            // The path check is applied to the working folder, not to ProjectRootFolder on its
            // own.
            var projectFolder = _viewmodel.ProjectWorkingFolder;
            if (!projectFolder.IsValidFilePathname())
            {
                SetError("Invalid project name or file path");
                return false;
            }

            // The existence checks must look where the projects will be created. For example, with
            // working folder C:\Work and safe name Shop, this checks C:\Work\Shop\Shop.Wcf when a
            // solution folder is made, and otherwise C:\Work\Shop.Wcf.
            if (_viewmodel.CreateSolutionFolder)
            {
                projectFolder = projectFolder + "\\" + _viewmodel.SafeProjectName;
            }

            // Each generated project folder (the Wcf, Web and Wpf ones when chosen) is checked in
            // turn, and only the first one found on disk is reported, with its full path.
            string[] chosenLayerProjectNames = { _viewmodel.MultiWcfProject ? _viewmodel.WcfProjectName : "", _viewmodel.MultiWebProject ? _viewmodel.WebProjectName : "", _viewmodel.MultiWpfProject ? _viewmodel.WpfProjectName : "" };
            // A layer that is not chosen contributes an empty name, which the test below skips.
            foreach (string layerProjectName in chosenLayerProjectNames)
            {
                var projectLayerFolder = new System.IO.DirectoryInfo(projectFolder + "\\" + layerProjectName);
                if (layerProjectName != "" && projectLayerFolder.Exists)
                {
                    SetError(projectLayerFolder.FullName + " Folder already exists on disk. Please select a different project name/folder");
                    return false;
                }
            }

            // The business and data project folders are checked on every run, whatever the
            // multi-project flags say.
            var projectBusinessFolder = new System.IO.DirectoryInfo(projectFolder + "\\" + _viewmodel.BusinessProjectName);
            if (projectBusinessFolder.Exists)
            {
                SetError(projectBusinessFolder.FullName + " Folder already exists on disk. Please select a different project name/folder");
                return false;
            }

            var dataProjectFolder = new DirectoryInfo(projectFolder + "\\" + _viewmodel.DataProjectName);
            if (dataProjectFolder.Exists)
            {
                SetError(dataProjectFolder.FullName + " Folder already exists on disk. Please select a different project name/folder");
                return false;
            }


            return true;
        }

        /// <summary>
        /// Each call replaces the previous message, so only one error shows at a time.
        /// </summary>
        public void SetError(string err)
        {
            ErrorText.Text = err;
        }
        public void ClearError()
        {
            ErrorText.Text = "";
        }
        #endregion

        #region ctrl properties

        public IList<string> ExcludedProjectNames
        {
            get { return _excludedProjectNames; }
            set { _excludedProjectNames = value; }
        }

        #endregion
    }
}
