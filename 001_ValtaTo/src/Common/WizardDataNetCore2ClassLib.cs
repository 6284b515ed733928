/*
 * Holds the choices a project wizard collects for a new .NET Core 2 class library and turns them
 * into generator settings. The constructor fixes the license, environment, language and parent,
 * and starts with the parent's default folder and the "~\" subfolder. Setters for the name and
 * folders raise PropertyChanged for their own names and for the names of values derived from them.
 * GetProjectSettings(true) then builds all paths from the working folder, the sanitized name and
 * the solution-folder flag, and writes them into the one ProjectSettings instance created in the
 * constructor.
 */
using System;
using ValtaTo.Interfaces;

namespace ValtaTo.Common
{
	public sealed class WizardDataNetCore2ClassLib : System.ComponentModel.INotifyPropertyChanged, ValtaTo.Interfaces.IWizardDataProject
	{
		#region Ctor
		public WizardDataNetCore2ClassLib(ValtaTo.Interfaces.IProjectSettingParent parent, License license, Enums.Environment env, Enums.CodeLanguage eCodeLanguage, bool createSolutionFolder)
		{
			this.parent = parent;
			this.license = license;
			environment = env;
			codeLanguage = eCodeLanguage;
			this.createSolutionFolder = createSolutionFolder;

			// Created once here; every later GetProjectSettings call returns this same instance.
			projectSettings = new ProjectSettings(this.parent, this.license, environment);

			// Starts at the "~\" form that the SubFolder setter requires.
			subFolder = "~\\";
			projectRootFolder = this.parent.DefaultFolder;
		}
		#endregion

		#region Building the default output settings
		/// <summary>
		/// Overwrites the settings with fixed defaults, so call it only after the name and folders
		/// are final. With projectIdent "X" and name "My_app", the project file becomes
		/// "X\My_app\My_app.csproj".
		/// </summary>
		void SetDefaultGeneratorSettings()
		{
			// The safe name is added as an extra folder level only when a solution folder is
			// wanted.
			string projectsSolution = (ProjectWorkingFolder) + (createSolutionFolder ?
				"\\" + SafeProjectName : "");

			// if it is the root then keep paths short
			string projectIdent = FilePathUtilities.GetRootRelativePath(
				projectsSolution, ProjectRootFolder);
			// Global settings first nothing client speicifc

			projectSettings.ProjectName = SafeProjectName;
			// Reads the eCodeLanguage property, which returns the language given to the
			// constructor.
			projectSettings.CodeLanguage = eCodeLanguage.ToString();

			ValtaTo.Interfaces.IGeneralSettings generalSettings = projectSettings.GeneralSettings;

			// Both project and config files are changed automatically, while interfaces,
			// repositories, injection attributes and samples are not generated.
			generalSettings.AutomaticallyModifyProjectConfigFiles = true;
			generalSettings.AutomaticallyModifyProjectFiles = true;
			generalSettings.GenerateInterfaceDefinitions = false;
			generalSettings.GenerateRepositoryPattern = false;
			generalSettings.GenerateInjectionAttributes = false;
			generalSettings.GenerateSamples = false;

			// Define library project
			ValtaTo.Interfaces.ILinkedProjectSettings libSettings = new LinkedProjectSettingsBase(ProjectRootFolder, LinkedProjectType.ClassLib);

			libSettings.DotNetVersion = "NetCore2";
			// Adds a new entry each time, so configuring twice leaves two linked projects in the
			// list.
			projectSettings.GeneralSettings.LinkedProjects.Add(libSettings);

			string projectPathBase = projectIdent + "\\" + SafeProjectName;
			libSettings.ProjectConfigFileName = projectPathBase + "\\App.config";
			libSettings.ProjectDbConfigFileName = projectPathBase + "\\generated.config";
			libSettings.ProjectFileName = projectPathBase + "\\" + SafeProjectName + ".csproj";
			libSettings.ProjectFolder = projectPathBase + "\\";
			libSettings.ProjectNamespace = SafeProjectName ?? "";
			libSettings.Generate = true;
			libSettings.ProjectFileNameRequired = true;
			libSettings.ConfigFileNameRequired = true;

			// Assumes the settings already hold at least one data source; only the first one gets
			// the business and data object paths.
			ValtaTo.Interfaces.IDataSource dataSource = projectSettings.ListDataSources[0];

			ValtaTo.DataSources.Common.BOPreferences bopref = dataSource.BOPreferences;
			bopref.ClassNamespace = SafeProjectName + ".BusinessObjects";
			bopref.ClassOutputFilePath = projectPathBase + "\\BusinessObjects";
			bopref.ClassOutputFolder = "\\Implementation";
			bopref.InterfaceOutputFolder = "\\Interfaces";
			bopref.ClassPrefix = "BO";
			bopref.ProjectFileName = projectPathBase + "\\" + SafeProjectName + ".csproj";

			ValtaTo.Interfaces.IDAOPreferences daopref = dataSource.DAOPreferences;
			daopref.ClassNamespace = SafeProjectName + ".DataObjects";
			daopref.ClassOutputFilePath = projectPathBase + "\\DataObjects";
			daopref.ClassOutputFolder = "\\Implementation";
			daopref.InterfaceOutputFolder = "\\Interfaces";
			daopref.ClassPrefix = "DAO";
			daopref.ProjectFileName = projectPathBase + "\\" + SafeProjectName + ".csproj";
			daopref.SPOutputFilePath = projectPathBase + "\\scripts";
			daopref.TblPrefixesToIgnore = "Tbl,Vw";
		}
		#endregion

		#region IWizarddata

		/// <summary>
		/// When configure is false, the settings come back as they are, with no defaults applied.
		/// </summary>
		public ValtaTo.Interfaces.IProjectSettings GetProjectSettings(bool configure)
		{
			if (configure)
			{
				SetDefaultGeneratorSettings();
			}
			return projectSettings;
		}

		/// <summary>
		/// The typed in value
		/// </summary>
		public string ProjectName
		{
			get
			{
				return projectName;
			}
			set
			{
				// The stored value is replaced by its sanitized form on the next line, so the
				// getter returns the same text as SafeProjectName.
				projectName = value.UppercaseFirst();// do not dirty it !!!
				projectName = SafeProjectName;
				// Besides ProjectName, this also notifies the display names and WizardCaption,
				// which are derived from the name.
				if (propertyChangedHandler != null)
				{
					propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs("ProjectName"));
					propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs("DataProjectNameDisplay"));
					propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs("BusinessProjectNameDisplay"));
					propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs("MicroserviceProjectNameDisplay"));
					propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs("WizardCaption"));
				}
			}
		}

		/// <summary>
		/// A project name with spaces replaced by _
		/// </summary>
		public string SafeProjectName
		{
			get
			{
				// Runs the replacements in order: "my-app/v 2" becomes "my_app/v_2", and then
				// "my_appv_2" once the slash is dropped.
				string projectName = string.IsNullOrEmpty(ProjectName) ? "" : ProjectName.Replace(" ", "_");
				projectName = projectName.Replace("-", "_");
				projectName = projectName.Replace("..", ".");
				projectName = projectName.Replace("/", "");
				projectName = projectName.Replace("\\", "");

				return projectName;
			}
		}

		/// <summary>
		/// if it ends with \ then it is is default one
		/// </summary>
		public string SubFolder
		{
			get
			{
				return subFolder;
			}
			// A value that does not start with "~\" is ignored and raises no event. A null value
			// throws when its Length is read.
			set
			{
				// user combo or manual valid input
				if (value.Length >= 2 && value.StartsWith("~\\"))
				{
					subFolder = value;
					if (propertyChangedHandler != null)
					{
						propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs("SubFolder"));
						// The working folder is derived from this value, so its listeners are
						// notified too.
						propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs("ProjectWorkingFolder"));
					}
				}
			}
		}

		/// <summary>
		/// resolves the absolute folder, e.g. c:\temp\webapi
		/// </summary>
		public string ProjectWorkingFolder
		{
			get
			{
				// e.g. c:\temp\wapi\ + \ + ~\Common 
				string[] parts = new string[1];
				// With root "c:\temp\wapi" and subfolder "~\Common", the leading '~' and '\' are
				// trimmed, giving "c:\temp\wapi\Common".
				parts[0] = ProjectRootFolder + @"\" + SubFolder.TrimStart('~', '\\');
				// Combining a single part returns it as it is, and Uri then yields the local path
				// form. A root that is not an absolute path makes the Uri constructor throw.
				return new System.Uri(System.IO.Path.Combine(parts)).LocalPath;
			}
		}

		public string ProjectRootFolder
		{
			get
			{
				return projectRootFolder;
			}
			set
			{
				projectRootFolder = value;
				if (propertyChangedHandler != null)
				{
					propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs("ProjectRootFolder"));
					// Changing the root also changes the derived working folder.
					propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs("ProjectWorkingFolder"));
				}
			}
		}

		public bool IsNewSolution
		{
			get
			{
				return isNewSolution;
			}
			set
			{
				isNewSolution = value;
			}
		}

		public bool CreateSolutionFolder
		{
			get
			{
				return createSolutionFolder;
			}
			set
			{
				// Only read by SetDefaultGeneratorSettings, where it decides whether the safe name
				// is added as an extra folder level.
				createSolutionFolder = value;
			}
		}

		/// <summary>
		/// The class library project name
		/// </summary>
		public string ClassLibProjectName
		{
			get
			{
				return SafeProjectName;
			}
		}

		public string WizardCaption
		{
			get
			{
				return string.Format("New Linked Project: {0} [NetCore2 Class Library]", SafeProjectName);
			}
		}

		public bool IsWizardAvailable
		{
			get
			{
				// The wizard is offered only to trial or professional licenses.
				return (license.IsTrial ||
					license.IsProfessional);
			}
		}

		public ValtaTo.Interfaces.WizardProjectType WizardProjectType
		{
			get
			{
				return Interfaces.WizardProjectType.NetCore2ClassLib;
			}
		}

		public Enums.Environment CodeEnvironment
		{
			get
			{
				return environment;
			}
			set
			{
				environment = value;
			}
		}

		public License License
		{
			get
			{
				return license;
			}
		}

		public Enums.Environment Environment
		{
			get
			{
				return environment;
			}
		}

		public Enums.CodeLanguage eCodeLanguage
		{
			get
			{
				return codeLanguage;
			}
		}
		#endregion // IDatagen

		#region Members
		private string projectName = null;
		/// <summary>
		/// Always holds a value starting with "~\", because only the constructor and the checked
		/// setter assign it.
		/// </summary>
		private string subFolder;		// relative folder, not as you type !!!
		private string projectRootFolder;
		private ValtaTo.Interfaces.IProjectSettingParent parent;
		private ValtaTo.Interfaces.IProjectSettings projectSettings;
		private Enums.CodeLanguage codeLanguage;
		private bool createSolutionFolder;
		private License license;
		private Enums.Environment environment;
		private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler = null;
		private bool isNewSolution;
		#endregion

		#region Event
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Adds the handler without a lock. The combined delegate is published with
				// CompareExchange, and the loop retries if another thread changed the field in the
				// meantime, so no concurrent subscription is lost.
				System.ComponentModel.PropertyChangedEventHandler propertyChanged, previousHandler;

				propertyChanged = this.propertyChangedHandler;
				do
				{
					previousHandler = propertyChanged;
					propertyChanged = System.Threading.Interlocked.CompareExchange(ref
						this.propertyChangedHandler,
						(System.ComponentModel.PropertyChangedEventHandler)Delegate.Combine(previousHandler, value),
						previousHandler);
				} while (propertyChanged != previousHandler);
			}
			remove
			{
				System.ComponentModel.PropertyChangedEventHandler propertyChanged, previousHandler;

				propertyChanged = this.propertyChangedHandler;
				do
				{
					previousHandler = propertyChanged;
					// Works like add, using Delegate.Remove. Removing a handler that was never
					// added leaves the list unchanged.
					propertyChanged = System.Threading.Interlocked.CompareExchange(ref
						this.propertyChangedHandler,
						(System.ComponentModel.PropertyChangedEventHandler)Delegate.Remove(previousHandler, value),
						previousHandler);
				} while (propertyChanged != previousHandler);
			}
		}
		#endregion
	}
}
