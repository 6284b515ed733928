/*
 * Wizard page for a Web Forms project, bound to a WizardDataWebforms object. A button opens a
 * folder dialog to pick a subfolder, and Validate checks the project name and location. Call
 * Initialize before the button or Validate is used, because both read wizardData; also set
 * ExcludedProjectNames before Validate runs. Messages are shown in ErrorText.
 */
using ValtaTo.Common;
using System;
using System.Collections.Generic;
using System.IO;

using System.Linq;


using System.Windows;
using System.Windows.Controls;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Interaction logic for WizardWebformsCtrl1.xaml
    /// </summary>
    public sealed partial class WizardWebformsCtrl1 : UserControl
    {
        WizardDataWebforms wizardData;
        private System.Windows.Forms.FolderBrowserDialog saveProjectFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog(); 

        public WizardWebformsCtrl1()
        {
            InitializeComponent();
            SubFolderButton.Click += new RoutedEventHandler(subFolderBtnClick);
        }

        public void Initialize(WizardDataWebforms wizardData)
        {
            ClearError();
            // The object is kept for the button handler and Validate; the DataContext drives the
            // XAML bindings.
            this.wizardData = wizardData;
            DataContext = wizardData;
        }

        private void subFolderBtnClick(object sender, RoutedEventArgs e)
        {
            saveProjectFolderBrowserDialog.SelectedPath = "";

            // On cancel, SubFolder stays unchanged; on OK, the chosen path is stored relative to
            // ProjectRootFolder rather than as an absolute path.
            if (saveProjectFolderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                wizardData.SubFolder = FilePathUtilities.GetRootRelativePath(saveProjectFolderBrowserDialog.SelectedPath,wizardData.ProjectRootFolder);
            }
        }

        /// <summary>
        /// Validate runs the checks in order and stops at the first failure, showing its message
        /// and returning false; true means every check passed.
        /// </summary>
        public bool Validate()
        {
            ClearError();

            if (string.IsNullOrEmpty(wizardData.ProjectName))
            {
                SetError("Project name required");
                return false;
            }

            if (!wizardData.ProjectName.IsValidFilename()) {
                SetError("Invalid project name");
                return false;
            }

            if (wizardData.ProjectName.StartsWithNumber())
            {
                SetError("Invalid project name");
                return false;
            }

            // A name with '..' anywhere in it, such as 'My..App', is refused.
            if (wizardData.ProjectName.Contains(".."))
            {
                SetError("Invalid project name");
                return false;
            }


            // The match uses the list's own Contains; for a List<string> that is exact and
            // case-sensitive, so 'myapp' passes when 'MyApp' is listed.
            if (ExcludedProjectNames.Contains(wizardData.ProjectName))
            {
                SetError("Project name already in use");
                return false;
            }

            if (string.IsNullOrEmpty(wizardData.ProjectRootFolder))
            {
                SetError("Project location required");
                return false;
            }

            string folderPath = wizardData.ProjectWorkingFolder;

            if (!folderPath.IsValidFilePathname())
            {
                SetError("Invalid project name or file path");
                return false;
            }


            
            string projectPath = folderPath;

            // With CreateSolutionFolder, the safe name is nested twice, e.g. C:\Work\Shop\Shop;
            // otherwise once, giving C:\Work\Shop.
            if (wizardData.CreateSolutionFolder)
            {
                projectPath += "\\" + wizardData.SafeProjectName;
            }

            DirectoryInfo projectDirectory = new DirectoryInfo(projectPath + "\\" + wizardData.SafeProjectName);

            // Only an existing directory blocks the wizard; DirectoryInfo.Exists is false for a
            // file of that name.
            if (projectDirectory.Exists)
            {
                SetError(projectDirectory.FullName+" Folder already exists on disk. Please select a different project name/folder");
                return false;
            }
            
            return true;
        }


        public void SetError(string err)
        {
            ErrorText.Text = err;
        }

        public void ClearError()
        {
            ErrorText.Text = "";
        }

        /// <summary>
        /// These are the names Validate refuses as already in use; the list must be non-null when
        /// Validate runs, because it is read there without a check.
        /// </summary>
        IList<string> _excludedProjectNames;
        public IList<string> ExcludedProjectNames
        {
            get
            {
                return _excludedProjectNames;
            }
            set
            {
                _excludedProjectNames = value;
            }
       }
    }
}
