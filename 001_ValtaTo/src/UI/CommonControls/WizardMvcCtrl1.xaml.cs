/*
 * A wizard page that binds to a shared WizardDataMvc object, lets the user pick a subfolder, and
 * checks the project name and location before the wizard moves on. Initialize must run before the
 * folder button or Validate is used, because both read wizardData. Validate stops at the first
 * failed check, shows its message in ErrorText through SetError, and returns false.
 * ExcludedProjectNames must also be assigned before Validate runs.
 */
using ValtaTo.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;

namespace ValtaTo.UI.CommonControls
{
	/// <summary>
	/// Interaction logic for WizardMvcCtrl1.xaml
	/// </summary>
	public partial class WizardMvcCtrl1 : System.Windows.Controls.UserControl
	{
        WizardDataMvc wizardData;
        /// <summary>
        /// One dialog instance is reused across clicks, so the click handler restores its
        /// SelectedPath after each use.
        /// </summary>
        private FolderBrowserDialog subFolderDialog = new FolderBrowserDialog();
		public WizardMvcCtrl1()
		{
			InitializeComponent();
            SubFolderButton.Click += new RoutedEventHandler(subFolderBtnClick);
		}

        public void Initialize(WizardDataMvc wizardData)
        {
            this.ClearError();
            this.wizardData = wizardData;
            // Setting DataContext lets the XAML bindings read and write the same object that
            // Validate checks.
            this.DataContext = wizardData;
            // Only a professional license collapses the notice, and nothing in this class shows it
            // again.
            if (this.wizardData.License.IsProfessional)
            {
                this.ProfessionalNotice.Visibility = Visibility.Collapsed;
            }
        }

        private void subFolderBtnClick(object sender, RoutedEventArgs e)
        {
            // The earlier path is saved so that starting the dialog at the working folder does not
            // carry over to the next use.
            string original = subFolderDialog.SelectedPath;

            this.subFolderDialog.SelectedPath = wizardData.ProjectWorkingFolder;
            if (this.subFolderDialog.ShowDialog() == DialogResult.OK)
            {
                // SubFolder changes only on OK, and it is stored relative to ProjectRootFolder
                // through GetRootRelativePath.
                wizardData.SubFolder = FilePathUtilities.GetRootRelativePath(this.subFolderDialog.SelectedPath, wizardData.ProjectRootFolder);
            }
            subFolderDialog.SelectedPath = original;
        }

        /// <summary>
        /// Ensures that the required fields are completed and valid
        /// </summary>
        public bool Validate()
        {
            // Clearing first means a successful run leaves ErrorText empty.
            ClearError();
            if (String.IsNullOrEmpty(wizardData.ProjectName))
            {
                SetError("Project name required");
                return false;
            }
            else
            {
                // Failing the filename rule, starting with a number, or containing ".." all give
                // the same message.
                if (!wizardData.ProjectName.IsValidFilename())
                {
                    SetError("Invalid project name");
                    return false;
                }
                if (wizardData.ProjectName.StartsWithNumber())
                {
                    SetError("Invalid project name");
                    return false;
                }
                if (wizardData.ProjectName.Contains(".."))
                {
                    SetError("Invalid project name");
                    return false;
                }
                // A null list throws here, so the list must be set before this check.
                if (ExcludedProjectNames.Contains(wizardData.ProjectName))
                {
                    SetError("Project name already in use");
                    return false;
                }
            }
            if (String.IsNullOrEmpty(wizardData.ProjectRootFolder))
            {
                SetError("Project location required");
                return false;
            }
            else
            {
                // The check above tests the root folder, but the path rules below are applied to
                // the working folder.
                string parentFolder = wizardData.ProjectWorkingFolder;
                if (!parentFolder.IsValidFilePathname())
                {
                    SetError("Invalid project name or file path");
                    return false;
                }
                // Example: with working folder C:\Work, CreateSolutionFolder true and
                // SafeProjectName Shop, the container is C:\Work\Shop and the folder checked is
                // C:\Work\Shop\Shop.Mvc.
                string containerFolder = parentFolder;
                if (wizardData.CreateSolutionFolder)
                {
                    containerFolder = containerFolder + "\\" + wizardData.SafeProjectName;
                }
                //check of MVC folders pre-exist
                DirectoryInfo mvcDirInfo = new DirectoryInfo(containerFolder + "\\" + wizardData.SafeProjectName + ".Mvc");
                if (mvcDirInfo.Exists)
                {
                    SetError(mvcDirInfo.FullName + " Folder already exists on disk. Please select a different project name/folder");
                    return false;
                }
                // Multi-tier projects also check the business and data folders in the same
                // container, and only the first one found is reported.
                if (wizardData.MultiTierProject)
                {
                    DirectoryInfo businessDirInfo = new DirectoryInfo(containerFolder + "\\" + wizardData.BusinessProjectName);
                    if (businessDirInfo.Exists)
                    {
                        SetError(businessDirInfo.FullName + " Folder already exists on disk. Please select a different project name/folder");
                        return false;
                    }
                    DirectoryInfo dataDirInfo = new DirectoryInfo(containerFolder + "\\" + wizardData.DataProjectName);
                    if (dataDirInfo.Exists)
                    {
                        SetError(dataDirInfo.FullName + " Folder already exists on disk. Please select a different project name/folder");
                        return false;
                    }
                }
            }
            return true;
        }

        public void SetError(string err)
        {
            this.ErrorText.Text = err;
        }

        public void ClearError()
        {
            this.ErrorText.Text = "";
        }

        private IList<string> excludedProjectNames;
        public IList<string> ExcludedProjectNames
        {
            get { return excludedProjectNames; }
            set { excludedProjectNames = value; }
        }
    }
}
