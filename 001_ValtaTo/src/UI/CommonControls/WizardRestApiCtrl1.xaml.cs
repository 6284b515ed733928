/*
 * Edits the project name and location held in the shared WizardDataRestApi and checks them before
 * the wizard can continue. Validate runs its checks in a fixed order, stops at the first failure,
 * and shows that failure's message in ErrorText. The Browse button fills SubFolder with a path
 * relative to the project root. Initialize must be called before Browse or Validate, because both
 * read the stored context.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ValtaTo.Common;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Interaction logic for WizardRestApiCtrl1.xaml
    /// </summary>
    public sealed partial class WizardRestApiCtrl1
    {
        private WizardDataRestApi context;

        /// <summary>
        /// Names already in use; Validate expects this to be set before it runs.
        /// </summary>
        private IList<string> excludedProjectNames;

        public IList<string> ExcludedProjectNames { get { return excludedProjectNames; } set { excludedProjectNames = value; } }

        public WizardRestApiCtrl1()
        {
            InitializeComponent();
            BrowseButton.Click += subFolderBtnClick;
        }

        public void Initialize(WizardDataRestApi wizardData)
        {
            ClearError();
            context = wizardData;
            
            DataContext = wizardData;

            // The notice is hidden only for professional licenses; otherwise it keeps the
            // visibility it has in the XAML.
            if (context.License.IsProfessional)
                ProfessionalNoticeText.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// One dialog instance is reused; its SelectedPath is saved and restored around each use.
        /// </summary>
        System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
        private void subFolderBtnClick(object sender, RoutedEventArgs e)
        {
            string oldPath = folderBrowserDialog.SelectedPath;
            folderBrowserDialog.SelectedPath = context.ProjectWorkingFolder;

            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                context.SubFolder = ValtaTo.Common.FilePathUtilities.GetRootRelativePath(folderBrowserDialog.SelectedPath, context.ProjectRootFolder);

            folderBrowserDialog.SelectedPath = oldPath;
        }

        public bool Validate()
        {
            ClearError();

            if (string.IsNullOrEmpty(context.ProjectName))
            {
                SetError("Project name required");
                return false;
            }

            // The name has to work as both a file name and a folder name, because it later becomes
            // part of the paths on disk that are checked below.
            if (!context.ProjectName.IsValidFilename())
            {
                SetError("Invalid project name");
                return false;
            }

            if (context.ProjectName.StartsWithNumber())
            {
                SetError("Invalid project name");
                return false;
            }

            if (context.ProjectName.Contains(".."))
            {
                SetError("Invalid project name");
                return false;
            }

            if (ExcludedProjectNames.Contains(context.ProjectName))
            {
                SetError("Project name already in use");
                return false;
            }

            if (string.IsNullOrEmpty(context.ProjectRootFolder))
            {
                SetError("Project location required");
                return false;
            }

            string workingFolder = context.ProjectWorkingFolder;
           
            if (!workingFolder.IsValidFilePathname())
            {
                SetError("Invalid project name or file path");
                return false;
            }

            // Example: a working folder of C:\Work with CreateSolutionFolder set and
            // SafeProjectName Shop gives a checkPath of C:\Work\Shop, so the next check looks for
            // C:\Work\Shop\Shop.RestApi.
            var checkPath = workingFolder;

            if (context.CreateSolutionFolder)
                checkPath = checkPath + "\\" + context.SafeProjectName;

            var safeFolder = new System.IO.DirectoryInfo(checkPath + "\\" + context.SafeProjectName + ".RestApi");
            if (safeFolder.Exists)
            {
                SetError(safeFolder.FullName + " Folder already exists on disk. Please select a different project name/folder");
                return false;
            }

            // Multi-tier projects also create business and data project folders next to the REST
            // API folder, so those must not already exist either.
            if (context.MultiTierProject)
            {
                var safeFolder2 = new System.IO.DirectoryInfo(checkPath + "\\" + context.BusinessProjectName);
                if (safeFolder2.Exists)
                {
                    SetError(safeFolder2.FullName + " Folder already exists on disk. Please select a different project name/folder");
                    return false;
                }

                var safeFolder3 = new System.IO.DirectoryInfo(checkPath + "\\" + context.DataProjectName);
                if (safeFolder3.Exists)
                {
                    SetError(safeFolder3.FullName + " Folder already exists on disk. Please select a different project name/folder");
                    return false;
                }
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
    }
}
