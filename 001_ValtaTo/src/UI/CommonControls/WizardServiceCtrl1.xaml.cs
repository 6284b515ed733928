/*
 * A WPF wizard page that edits microservice wizard data through data binding and checks it before
 * the wizard moves on. Initialize binds the page to the shared data object, and the sub-folder
 * button writes a path into that same object. Validate checks the project name first, then the
 * location. It then checks that none of the project folders it would create already exist. It
 * stops at the first failure and shows that message in the error text block. ExcludedProjectNames
 * must be assigned before Validate runs, because Validate reads it directly.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Common = ValtaTo.Common;
using ValtaTo.Common;
using System.Windows.Forms;


namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Interaction logic for WizardServiceCtrl1.xaml
    /// </summary>
    public sealed partial class WizardServiceCtrl1 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Shared wizard data: the XAML bindings and the sub-folder button write to it, and
        /// Validate reads it.
        /// </summary>
        Common.WizardDataMicroservice _wD;
        private FolderBrowserDialog _saveFolderDlg = new FolderBrowserDialog();
        IList<String> _excludedProjectNames;

        public WizardServiceCtrl1()
        {
            InitializeComponent();
            this.SubFolderButton.Click += subFolderBtnClick;
        }
        public void Initialize(Common.WizardDataMicroservice wizardData)
        {
            ClearError();
            _wD = wizardData;
            this.DataContext = wizardData;
            // Hidden, unlike Collapsed, keeps the text block's layout space when the licence is
            // professional.
            if (_wD.License.IsProfessional)
            {
                this.ProfessionalTextBlock.Visibility = Visibility.Hidden;
            }
        }

        private void subFolderBtnClick(object sender, RoutedEventArgs e)
        {
            // Clearing the path opens the dialog without any earlier selection preselected.
            this._saveFolderDlg.SelectedPath = "";
            if (this._saveFolderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The path is stored relative to the project root folder rather than as the raw
                // dialog selection.
                this._wD.SubFolder =
                    Common.FilePathUtilities.GetRootRelativePath(this._saveFolderDlg.SelectedPath, _wD.ProjectRootFolder);
            }
        }

        public Boolean Validate()
        {
            // Clearing first means a message from an earlier failed check does not linger after a
            // pass.
            ClearError();
            if (String.IsNullOrEmpty(this._wD.ProjectName))
            {
                SetError("Project name required");
                return false;
            }
            if (!this._wD.ProjectName.IsValidFilename())
            {
                SetError("Invalid project name");
                return false;
            }
            if (this._wD.ProjectName.StartsWithNumber())
            {
                SetError("Invalid project name");
                return false;
            }
            if (this._wD.ProjectName.Contains(".."))
            {
                SetError("Invalid project name");
                return false;
            }
            // Name checks run on ProjectName as typed, while the folder checks below use
            // SafeProjectName.
            if (_excludedProjectNames.Contains(_wD.ProjectName))
            {
                SetError("Project name already in use");
                return false;
            }
            if (String.IsNullOrEmpty(this._wD.ProjectRootFolder))
            {
                SetError("Project location required");
                return false;
            }
            var projectRootFolder = this._wD.ProjectWorkingFolder;
            if (!projectRootFolder.IsValidFilePathname())
            {
                SetError("Invalid project name or file path");
                return false;
            }
            var projectFolder = projectRootFolder;
            // With working folder C:\Work, SafeProjectName Orders and a solution folder, the check
            // below targets C:\Work\Orders\Orders.Svc; without a solution folder it targets
            // C:\Work\Orders.Svc.
            if (this._wD.CreateSolutionFolder)
            {
                projectFolder += @"\" + _wD.SafeProjectName;
            }
            var projectDir = new DirectoryInfo(projectFolder + @"\" + _wD.SafeProjectName + ".Svc");
            if (projectDir.Exists)
            {
                SetError(projectDir.FullName + " Folder already exists on disk. Please select a different project name/folder");
                return false;
            }

            // Multi-tier projects also create business and data project folders beside the service
            // folder, so each of those must not exist either.
            if (this._wD.MultiTierProject)
            {
                var projectBD = new DirectoryInfo(projectFolder + @"\" + _wD.BusinessProjectName);
                if (projectBD.Exists)
                {
                    SetError(projectBD.FullName + " Folder already exists on disk. Please select a different project name/folder");
                    return false;
                }
                var projectDD = new DirectoryInfo(projectFolder + @"\" + _wD.DataProjectName);
                if (projectDD.Exists)
                {
                    SetError(projectDD.FullName + " Folder already exists on disk. Please select a different project name/folder");
                    return false;
                }
            }

            return true;
        }

        public void SetError(String err)
        {
            this.ErrorTextBlock.Text = err;
        }

        public void ClearError()
        {

            this.ErrorTextBlock.Text = "";
        }

        public IList<string> ExcludedProjectNames { get => _excludedProjectNames; set => _excludedProjectNames = value; }
    }
}
