/*
 * Provides the project-details step of a class-library wizard. Initialize binds the control to a
 * WizardDataClassLib. The sub-folder button writes a chosen folder back into that data. Validate
 * checks the entered name and location and shows the first problem in ErrorText. Initialize must
 * run before Validate or before the button is used, because both read _wizardData.
 */
using ValtaTo.Common;

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Interaction logic for WizardClassLibCtrl1.xaml
    /// </summary>
    public sealed partial class WizardClassLibCtrl1 : UserControl
    {
        private WizardDataClassLib _wizardData;
        private System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
        /// <summary>
        /// Names that Validate rejects as already in use; it must be assigned before Validate runs,
        /// because Validate calls Contains on it.
        /// </summary>
        private IList<string> _excludedProjectNames;

        public WizardClassLibCtrl1()
        {
            InitializeComponent();
            SubFolderButton.Click += subFolderBtnClick;
        }

        public void Initialize(WizardDataClassLib wizardData)
        {
            ClearError();
            _wizardData = wizardData;
            DataContext = wizardData;
            // This only ever collapses the notice, so a later Initialize with a non-professional
            // license does not show it again.
            if (_wizardData.License.IsProfessional)
            {
                ProfessionalNotice.Visibility = Visibility.Collapsed;
            }
        }

        private void subFolderBtnClick(object sender, RoutedEventArgs e)
        {
            // Cleared on each click so the dialog does not reopen at the previous choice.
            dialog.SelectedPath = "";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Cancelling leaves SubFolder unchanged; an accepted path is converted by
                // GetRootRelativePath against ProjectRootFolder before it is stored.
                _wizardData.SubFolder = dialog.SelectedPath.GetRootRelativePath(_wizardData.ProjectRootFolder);
            }
        }

        public bool Validate()
        {
            // Checks run in a fixed order and stop at the first failure, so only one message is
            // ever shown, and the name checks come before the location checks.
            ClearError();

            if (string.IsNullOrEmpty(_wizardData.ProjectName))
            {
                SetError("Project name required");
                return false;
            }
            if (!_wizardData.ProjectName.IsValidFilename())
            {
                SetError("Invalid project name");
                return false;
            }
            if (_wizardData.ProjectName.StartsWithNumber())
            {
                SetError("Invalid project name");
                return false;
            }
            if (_wizardData.ProjectName.Contains(".."))
            {
                SetError("Invalid project name");
                return false;
            }
            if (ExcludedProjectNames.Contains(_wizardData.ProjectName))
            {
                SetError("Project name already in use");
                return false;
            }
            if (string.IsNullOrEmpty(_wizardData.ProjectRootFolder))
            {
                SetError("Project location required");
                return false;
            }
            var projectWorkingFolder = _wizardData.ProjectWorkingFolder;
            if (!projectWorkingFolder.IsValidFilePathname())
            {
                SetError("Invalid project name or file path");
                return false;
            }
            // Example: a working folder of C:\Work and a SafeProjectName of Foo give
            // C:\Work\Foo\Foo when CreateSolutionFolder is true and C:\Work\Foo otherwise;
            // validation fails only if that final folder already exists.
            string workingFolder = projectWorkingFolder;
            if (_wizardData.CreateSolutionFolder)
            {
                workingFolder = workingFolder + @"\" + _wizardData.SafeProjectName;
            }
            var finalFolder = new DirectoryInfo(workingFolder + @"\" + _wizardData.SafeProjectName);
            if (finalFolder.Exists)
            {
                SetError(finalFolder.FullName + " Folder already exists on disk. Please select a different project name/folder");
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

        public IList<string> ExcludedProjectNames
        {
            get { return _excludedProjectNames; }
            set { _excludedProjectNames = value; }
        }
    }
}
