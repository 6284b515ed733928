/*
 * The project page of the wizard binds to WizardDataAspCore2, lets the user pick a subfolder, and
 * checks the project name and target folders before the host moves on. Initialize must run before
 * the folder button or Validate are used, since both read _wizardData, and ExcludedProjectNames
 * must be set before Validate, which calls Contains on it. Validate stops at the first failed
 * check and shows its message in ErrorText.
 */
using ValtaTo.Common;
using ValtaTo.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ct = ValtaTo;

namespace ValtaTo.UI.CommonControls
{
	public partial class WizardAspCore2Ctrl1 : UserControl
	{
		/// <summary>
		/// One dialog instance is reused for every click of the subfolder button.
		/// </summary>
		System.Windows.Forms.FolderBrowserDialog fileDialog = new System.Windows.Forms.FolderBrowserDialog();
		
		public WizardAspCore2Ctrl1()
		{
			InitializeComponent();
			SubFolderButton.Click += new RoutedEventHandler( subFolderBtnClick );
		}

		WizardDataAspCore2 _wizardData=null;
		public void Initialize( WizardDataAspCore2 wizardData )
		{
			ClearError();
			
			_wizardData = wizardData;
			DataContext = wizardData;
			
			// Non-professional licences keep the notice as the XAML defines it.
			if( _wizardData.License.IsProfessional )
			{
				ProfessionalNotice.Visibility = Visibility.Hidden;
			}
		}
		
		private void subFolderBtnClick( object sender, RoutedEventArgs e )
		{
			// The dialog opens at the working folder, and the chosen path is saved relative to
			// ProjectRootFolder. Cancelling leaves SubFolder unchanged, and the earlier
			// SelectedPath is restored either way.
			var previousPath = fileDialog.SelectedPath;
			fileDialog.SelectedPath = _wizardData.ProjectWorkingFolder;
			if( fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
			{
				_wizardData.SubFolder = ct.Common.FilePathUtilities.GetRootRelativePath(fileDialog.SelectedPath, _wizardData.ProjectRootFolder);
			}
			fileDialog.SelectedPath = previousPath;
		}
		
		IList<string> _excludedProjectNames=null;
		public IList<string> ExcludedProjectNames
		{ 
          get { return _excludedProjectNames;} 
          set { _excludedProjectNames = value; }
        }
        
		public bool Validate()
		{
			// Clearing first means a passing run leaves no stale message behind.
			ClearError();
			if( string.IsNullOrEmpty( _wizardData.ProjectName ) ) 
			{
				SetError( "Project name required" );
				return false;
			}
			// These three checks share one message, so the user is not told which rule failed.
			if( !_wizardData.ProjectName.IsValidFilename() )
			{
				SetError( "Invalid project name" );
				return false;
			}
			if( _wizardData.ProjectName.StartsWithNumber() )
			{
				SetError( "Invalid project name" );
				return false;
			}
			if( _wizardData.ProjectName.Contains("..") )
			{
				SetError( "Invalid project name" );
				return false;
			}
			if( _excludedProjectNames.Contains(_wizardData.ProjectName) )
			{
				SetError( "Project name already in use" );
				return false;
			}

			if( string.IsNullOrEmpty( _wizardData.ProjectRootFolder ) ) 
			{
				SetError( "Project location required" );
				return false;
			}
			
			// The path check uses ProjectWorkingFolder, while the emptiness check above uses
			// ProjectRootFolder.
			var rootFolderPath = _wizardData.ProjectWorkingFolder;
			if( !rootFolderPath.IsValidFilePathname() ) 
			{
				SetError( "Invalid project name or file path" );
				return false;
			}
			
			var projectFilePath = rootFolderPath;
			if( _wizardData.CreateSolutionFolder ) 
			{
				// With a solution folder the projects sit one level deeper. For example, working
				// folder C:\Work and safe name Shop give C:\Work\Shop\Shop.Web.
				projectFilePath += @"\" + _wizardData.SafeProjectName;
			}

			// The Web folder is checked for every project. Without a solution folder, working
			// folder C:\Work and safe name Shop give C:\Work\Shop.Web.
			var restApiFolder = new System.IO.DirectoryInfo(projectFilePath + @"\" + _wizardData.SafeProjectName + @".Web" );
			if( restApiFolder.Exists ) // if filepath-name already exists on disk
			{
                SetError(restApiFolder.FullName + " Folder already exists on disk. Please select a different project name/folder"); 
				return false;	
			}
			
			// The business and data folders are checked only for multi-tier projects, under the
			// same parent path.
			if( _wizardData.MultiTierProject )
			{
				var bizFolder = new System.IO.DirectoryInfo(projectFilePath + @"\" + _wizardData.BusinessProjectName );
				if( bizFolder.Exists ) // if filepath-name already exists on disk
				{ 
                    SetError(bizFolder.FullName + " Folder already exists on disk. Please select a different project name/folder");
					return false;	
				}
				
				var dataFolder = new System.IO.DirectoryInfo(projectFilePath + @"\" + _wizardData.DataProjectName );
				if( dataFolder.Exists ) // if filepath-name already exists on disk
				{ 
                    SetError(dataFolder.FullName + " Folder already exists on disk. Please select a different project name/folder");
					return false;	
				}
			}
			
			return true;
		}
		
        /// <summary>
        /// Each call replaces the text, so only one message is shown at a time.
        /// </summary>
        public void SetError( string err )
        {
            ErrorText.Text = err;
        }
        public void ClearError()
        {
        	ErrorText.Text = "";
        }
	}
}
