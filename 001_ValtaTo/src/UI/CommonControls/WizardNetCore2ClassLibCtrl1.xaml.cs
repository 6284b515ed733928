using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using WinFormsDialogs = System.Windows.Forms;
using ValtaTo.Common;

namespace ValtaTo.UI.CommonControls
{
	/// <summary>
	/// Interaction logic for WizardNetCore2ClassLibCtrl1.xaml
	/// </summary>
    public sealed partial class WizardNetCore2ClassLibCtrl1 : UserControl
    {
		#region Fields
		private WizardDataNetCore2ClassLib _wizardData;
		/// <summary>
		/// One dialog instance is reused for every click of the folder button.
		/// </summary>
		private WinFormsDialogs.FolderBrowserDialog folderBrowserDialog = new WinFormsDialogs.FolderBrowserDialog();
		#endregion
		
		#region Constructor
		public WizardNetCore2ClassLibCtrl1()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
            SubFolderButton.Click += new RoutedEventHandler(subFolderBtnClick);
		}
		#endregion
		

        #region Public Methods
        /// <summary>
        /// Must be called before Validate runs or the folder button is used, since both read
        /// _wizardData.
        /// </summary>
        public void Initialize(WizardDataNetCore2ClassLib wizardData)
        {
            ClearError();
			_wizardData = wizardData;
			DataContext = wizardData;            

			// The badge is only ever collapsed here; nothing in this control shows it again.
			if (_wizardData.License.IsProfessional)
			{
				ProfessionalBadge.Visibility = Visibility.Collapsed;
			}
        }
       
        #endregion

        #region Private Methods
        private void subFolderBtnClick(object sender, RoutedEventArgs e)
        {
            // Cleared on each click so the dialog does not open on the previous selection.
            folderBrowserDialog.SelectedPath = "";
            
            if (folderBrowserDialog.ShowDialog() == WinFormsDialogs.DialogResult.OK)
            {
                _wizardData.SubFolder = FilePathUtilities.GetRootRelativePath(folderBrowserDialog.SelectedPath, _wizardData.ProjectRootFolder);
            }
        }
        #endregion

        #region Public Methods
		/// <summary>
		/// Checks run in order and stop at the first failure, so only one message shows. The empty
		/// check comes first so the later string checks never see null. ExcludedProjectNames must
		/// be set before this is called.
		/// </summary>
		public bool Validate()
		{
            // Clearing first means a passing run leaves no stale message behind.
            ClearError();

            // Make sure project name is not less than 1 character
            if (string.IsNullOrEmpty(_wizardData.ProjectName))
            {
                SetError("Project name required");
                return false;
            }

            // Make sure project name is valid file name
            if (_wizardData.ProjectName.IsValidFilename() == false)
            {
                SetError("Invalid project name");
                return false;
            }

            // Make sure project does not start with number
            if (_wizardData.ProjectName.StartsWithNumber())
            {
                SetError("Invalid project name");
                return false;
            }

            // Make sure project doesn't have .. in it
            if (_wizardData.ProjectName.Contains(".."))
            {
                SetError("Invalid project name");
                return false;
            }            

            // Make sure project doesn't have match other projects in solution
            if (ExcludedProjectNames.Contains(_wizardData.ProjectName))
            {
                SetError("Project name already in use");
                return false;
            }


            // Make sure folder path is valid
            if (string.IsNullOrEmpty(_wizardData.ProjectRootFolder))
            {
                SetError("Project location required");
                return false;
            }


            // Validate actual folder path.
            string workingFolder = _wizardData.ProjectWorkingFolder;
            if (workingFolder.IsValidFilePathname() == false)
            {
                SetError("Invalid project name or file path");
                return false;
            }

            // If project folder already exists, then we will set an error
            // NOTE: This is a bit of a hack using the project name as a check for the project folder
            //       even though the project folder is under the working folder in a subfolder.
            string prefixFolderName = workingFolder;
            // With a solution folder, the checked path repeats the safe name. A working folder of
            // C:\Src and a safe name of Lib give C:\Src\Lib\Lib, and without one they give
            // C:\Src\Lib.
            if (_wizardData.CreateSolutionFolder)
            {
                prefixFolderName += @"\" + _wizardData.SafeProjectName;
            }

            DirectoryInfo projectFolder = new DirectoryInfo(prefixFolderName + @"\" + _wizardData.SafeProjectName);
            if (projectFolder.Exists)
            {
                // FullName puts the absolute, normalized path in the message.
                SetError(projectFolder.FullName + " Folder already exists on disk. Please select a different project name/folder");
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
        #endregion


        // Set the excluded project names.
        public IList<string> ExcludedProjectNames { get; set; }
        
    }
}
