/*
 * Holds the choices made in an MVC project wizard and turns them into an IProjectSettings object
 * that says where the generated code and project files go. Setters that affect displayed values
 * raise PropertyChanged through a private delegate, so bound UI refreshes the values derived from
 * them. The constructor creates the ProjectSettings and seeds the sub folder and root folder.
 * GetProjectSettings(true) then runs GenerateProjectSettings, which reads the name, folders and
 * tier, repository and identity flags, so these must be set before that call.
 */
using ValtaTo.Interfaces;
using System;
using System.ComponentModel;
using System.IO;

namespace ValtaTo.Common
{
    /// <summary>
    /// Provides the data used by the MVC Wizard to enable user interface binding.
    /// </summary>
    public sealed class WizardDataMvc : INotifyPropertyChanged, IWizardDataProject
    {
        #region Fields (15)

        /// <summary>
        /// Stores the name after StringExtension.UppercaseFirst and the SafeProjectName clean-up,
        /// so the getter returns an already sanitized value.
        /// </summary>
        private string _projectName;
        private string _subFolder;
        private string _projectRootFolder;
        private bool _bMultiTierProject;
        private bool _bUseRepository;
        private bool _bUseAspIdentity;
        /// <summary>
        /// Supplies DefaultFolder, which becomes the initial root folder, and is passed on to the
        /// ProjectSettings.
        /// </summary>
        private IProjectSettingParent _parentSettings;
        /// <summary>
        /// Created once in the constructor and changed in place by every configuring call. Each
        /// such call adds one more linked project entry.
        /// </summary>
        private IProjectSettings _projectSettings;
        private Enums.CodeLanguage _eCodeLanguage;
        private bool _bCreateSolutionFolder;
        private License _license;
        private Enums.Environment _eCodeEnvironment;

        /// <summary>
        /// Backing delegate for PropertyChanged. Setters invoke it directly after checking it for
        /// null, so nothing is raised when no listener is attached.
        /// </summary>
        private PropertyChangedEventHandler _event;
        private bool _bNewSolution;
        private Enums.DataSourceType _dataSourceType;

        #endregion Fields

        #region Constructors (1)

        public WizardDataMvc(IProjectSettingParent parent, License license, Enums.Environment env, Enums.CodeLanguage
            eCodeLanguage, bool createSolutionFolder)
        {
            _parentSettings = parent;
            _license = license;
            _eCodeEnvironment = env;
            _eCodeLanguage = eCodeLanguage;
            _bCreateSolutionFolder = createSolutionFolder;
            _projectSettings = new ProjectSettings(_parentSettings, _license, _eCodeEnvironment);
            // "~\\" stands for the root folder itself. ProjectWorkingFolder strips the tilde and
            // backslashes before joining.
            _subFolder = "~\\";
            _projectRootFolder = _parentSettings.DefaultFolder;
        }

        #endregion Constructors

        #region Events (1)

        /// <summary>
        /// The explicit add and remove accessors keep the delegate in _event so setters can raise
        /// several property names in a row.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _event += value; }
            remove { _event -= value; }
        }

        #endregion Events

        #region Methods (1)

        private void GenerateProjectSettings()
        {
            // Example: with working folder C:\Src, CreateSolutionFolder true and name Shop, this
            // gives C:\Src\Shop. With the flag false it stays C:\Src.
            string projectWorkingFolder = ProjectWorkingFolder + (_bCreateSolutionFolder ? "\\" + SafeProjectName : "");
            // Every generated path below is built on this path relative to the root folder.
            string relativePath = FilePathUtilities.GetRootRelativePath(projectWorkingFolder, _projectRootFolder);

            // These general settings are forced to fixed values on every configure, whatever they
            // held before.
            _projectSettings.ProjectName = SafeProjectName;
            _projectSettings.CodeLanguage = eCodeLanguage.ToString();
            IGeneralSettings generalSettings = _projectSettings.GeneralSettings;
            generalSettings.AutomaticallyModifyProjectConfigFiles = true;
            generalSettings.AutomaticallyModifyProjectFiles = true;
            generalSettings.GenerateUnitOfWorkPattern = true;
            generalSettings.GenerateSamples = false;

            LinkedProjectSettingsMvc restApiProjectSettings = new LinkedProjectSettingsMvc(_projectRootFolder);
            _projectSettings.GeneralSettings.LinkedProjects.Add(restApiProjectSettings);

            // Example: with relative path R and name Shop, the Mvc project lives in R\Shop.Mvc,
            // holding Web.config, generated.config and Shop.Mvc.csproj.
            string mvcProjectFolder = relativePath + "\\" + SafeProjectName + ".Mvc";
            restApiProjectSettings.ProjectConfigFileName = mvcProjectFolder + "\\Web.config";
            restApiProjectSettings.ProjectDbConfigFileName = mvcProjectFolder + "\\generated.config";
            restApiProjectSettings.ProjectFileName = mvcProjectFolder + "\\" + SafeProjectName + ".Mvc.csproj";
            restApiProjectSettings.ProjectFolder = mvcProjectFolder + "\\";
            restApiProjectSettings.ProjectNamespace = SafeProjectName + ".Mvc";
            // Copied only at configure time. A later change to UseAspIdentity needs another
            // configuring call to take effect.
            restApiProjectSettings.GenerateMVCIdentity = _bUseAspIdentity;
            restApiProjectSettings.Generate = true;
            restApiProjectSettings.ProjectFileNameRequired = true;
            restApiProjectSettings.ConfigFileNameRequired = true;

            // When UseRepository is false, these three flags are left as they already were, not
            // reset to false.
            if (UseRepository)
            {
                generalSettings.GenerateInterfaceDefinitions = true;
                generalSettings.GenerateRepositoryPattern = true;
                generalSettings.GenerateInjectionAttributes = true;
            }

            // Uses only the first data source and assumes the list holds at least one.
            var dataSource = _projectSettings.ListDataSources[0];
            // The only place DataSourceType is assigned. Before the first configure it keeps the
            // enum's default value.
            DataSourceType = dataSource.DataSourceType;
            string businessProjectPath, dataProjectPath;
            // Multi-tier output goes to sibling projects, for example R\Shop.Business and
            // R\Shop.Data, each with its own csproj. Single tier writes into the BusinessObjects
            // and DataObjects folders of the Mvc project and its csproj instead.
            if (MultiTierProject)
            {
                businessProjectPath = relativePath + "\\" + BusinessProjectName;
                dataProjectPath = relativePath + "\\" + DataProjectName;

                var sqlBOPrefs = dataSource.BOPreferences;
                sqlBOPrefs.ClassNamespace = BusinessProjectName;
                sqlBOPrefs.ClassOutputFilePath = businessProjectPath;
                sqlBOPrefs.ClassOutputFolder = "\\Implementation";
                sqlBOPrefs.InterfaceOutputFolder = "\\Interfaces";
                sqlBOPrefs.ClassPrefix = "BO";
                sqlBOPrefs.ProjectFileName = businessProjectPath + "\\" + BusinessProjectName + ".csproj";

                var sqlDAOPrefs = dataSource.DAOPreferences;
                sqlDAOPrefs.ClassNamespace = DataProjectName;
                sqlDAOPrefs.ClassOutputFilePath = dataProjectPath;
                sqlDAOPrefs.ClassOutputFolder = "\\Implementation";
                sqlDAOPrefs.InterfaceOutputFolder = "\\Interfaces";
                sqlDAOPrefs.ClassPrefix = "DAO";
                sqlDAOPrefs.ProjectFileName = dataProjectPath + "\\" + DataProjectName + ".csproj";
                // Stored procedure scripts go into a scripts folder of the data project.
                sqlDAOPrefs.SPOutputFilePath = dataProjectPath + "\\scripts";
                // A comma separated prefix list, passed on unchanged.
                sqlDAOPrefs.TblPrefixesToIgnore = "Tbl,Vw";
            }
            else
            {
                // In single tier, namespaces come from the project name plus .BusinessObjects or
                // .DataObjects, not from BusinessProjectName or DataProjectName.
                var sqlBOPrefs = dataSource.BOPreferences;
                sqlBOPrefs.ClassNamespace = SafeProjectName + ".BusinessObjects";
                sqlBOPrefs.ClassOutputFilePath = mvcProjectFolder + "\\BusinessObjects";
                sqlBOPrefs.ClassOutputFolder = "\\Implementation";
                sqlBOPrefs.InterfaceOutputFolder = "\\Interfaces";
                sqlBOPrefs.ClassPrefix = "BO";
                sqlBOPrefs.ProjectFileName = mvcProjectFolder + "\\" + SafeProjectName + ".Mvc.csproj";

                var sqlDAOPrefs = dataSource.DAOPreferences;
                sqlDAOPrefs.ClassNamespace = SafeProjectName + ".DataObjects";
                sqlDAOPrefs.ClassOutputFilePath = mvcProjectFolder + "\\DataObjects";
                sqlDAOPrefs.ClassOutputFolder = "\\Implementation";
                sqlDAOPrefs.InterfaceOutputFolder = "\\Interfaces";
                sqlDAOPrefs.ClassPrefix = "DAO";
                sqlDAOPrefs.ProjectFileName = mvcProjectFolder + "\\" + SafeProjectName + ".Mvc.csproj";
                sqlDAOPrefs.SPOutputFilePath = mvcProjectFolder + "\\scripts";
                sqlDAOPrefs.TblPrefixesToIgnore = "Tbl,Vw";
            }
        }

        #endregion Methods

        #region Properties (24)

        /// <summary>
        /// Returns the IProjectSettings settings for the project
        /// </summary>
        public IProjectSettings GetProjectSettings(bool configure)
        {
            // With configure false, the settings are returned as they stand, including any earlier
            // configuration.
            if (configure) GenerateProjectSettings();
            return _projectSettings;
        }

        /// <summary>
        /// The Project Name without illegal characters
        /// </summary>
        public string ProjectName
        {
            get { return _projectName; }

            set
            {
                // Order matters: SafeProjectName reads the value stored by the line above, and the
                // result is stored back in sanitized form.
                _projectName = StringExtension.UppercaseFirst(value);
                _projectName = SafeProjectName;

                // Notifies the labels and caption built from the name. The plain DataProjectName
                // and BusinessProjectName are not raised here.
                if (_event != null)
                {
                    _event(this, new PropertyChangedEventArgs("ProjectName"));
                    _event(this, new PropertyChangedEventArgs("DataProjectNameDisplay"));
                    _event(this, new PropertyChangedEventArgs("BusinessProjectNameDisplay"));
                    _event(this, new PropertyChangedEventArgs("MvcProjectNameDisplay"));
                    _event(this, new PropertyChangedEventArgs("WizardCaption"));
                }
            }
        }

        public string SafeProjectName
        {
            get
            {
                // A null or empty name gives "". Spaces and hyphens become underscores and slashes
                // are removed. The ".." replacement is a single pass, so "a...b" becomes "a..b".
                string name = string.IsNullOrEmpty(ProjectName) ? "" : ProjectName.Replace(" ", "_");
                name = name.Replace("-", "_");
                name = name.Replace("..", ".");
                name = name.Replace("/", "");
                name = name.Replace("\\", "");

                return name;
            }
        }

        /// <summary>
        /// The subfolder that the project will be in relative to the project root
        /// </summary>
        public string SubFolder
        {
            get { return _subFolder; }

            set
            {
                // Values not starting with "~\\" are ignored without any notification. A null
                // value throws on Length.
                if (value.Length >= 2 && value.StartsWith("~\\"))
                {
                    _subFolder = value;
                    if (_event != null)
                    {
                        _event(this, new PropertyChangedEventArgs("SubFolder"));
                        _event(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
                    }
                }
            }
        }

        /// <summary>
        /// The Project Folder made of the project root and the subfolder
        /// </summary>
        public string ProjectWorkingFolder
        {
            get
            {
                // Example: root C:\Src and sub folder "~\\Web" give C:\Src\Web. The default "~\\"
                // gives C:\Src\. The Uri constructor needs an absolute root, and LocalPath returns
                // it in local path form.
                string[] paths = { _projectRootFolder + "\\" + SubFolder.TrimStart('~', '\\') };
                return new Uri(Path.Combine(paths)).LocalPath;
            }
        }

        /// <summary>
        /// The project root folder that the project will be in
        /// </summary>
        public string ProjectRootFolder
        {
            get { return _projectRootFolder; }

            set
            {
                // Accepted without checks. The working folder is raised as well because it is
                // derived from this value.
                _projectRootFolder = value;
                if (_event != null)
                {
                    _event(this, new PropertyChangedEventArgs("ProjectRootFolder"));
                    _event(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
                }
            }
        }

        /// <summary>
        /// True if this is a new solution
        /// </summary>
        public bool IsNewSolution
        {
            get { return _bNewSolution; }
            set { _bNewSolution = value; }
        }

        /// <summary>
        /// True if we are going to create a solution folder
        ///   and put the VS project inside that folder
        /// </summary>
        public bool CreateSolutionFolder
        {
            get { return _bCreateSolutionFolder; }
            set { _bCreateSolutionFolder = value; }
        }

        /// <summary>
        /// Project Name
        /// </summary>
        public string DataProjectName
        {
            get
            {
                // With no name, only the bare suffix ".Data" is returned.
                if (string.IsNullOrEmpty(ProjectName))
                    return ".Data";
                else
                    return (SafeProjectName + ".Data");
            }
        }

        /// <summary>
        /// Project Name
        /// </summary>
        public string BusinessProjectName
        {
            get
            {
                if (string.IsNullOrEmpty(ProjectName))
                    return ".Business";
                else
                    return (SafeProjectName + ".Business");
            }
        }

        /// <summary>
        /// Mvc Project Name
        /// </summary>
        public string MvcProjectName
        {
            get
            {
                // Single-tier projects report the bare ".Mvc" even when a name is set.
                if (string.IsNullOrEmpty(ProjectName) || !MultiTierProject)
                    return ".Mvc";
                else
                    return (SafeProjectName + ".Mvc");
            }
        }

        #region Label Display

        /// <summary>
        /// The Project Name (used for UI labels)
        /// </summary>
        public string DataProjectNameDisplay
        {
            get
            {
                // Built from SafeProjectName, so with an empty name the label reads "Include
                // .Data".
                return ("Include " + SafeProjectName + ".Data");
            }
        }

        /// <summary>
        /// The Business Project Name (used for UI labels)
        /// </summary>
        public string BusinessProjectNameDisplay
        {
            get
            {
                return ("Include " + SafeProjectName + ".Business");
            }
        }

        /// <summary>
        /// The Mvc Project Name (used for UI labels)
        /// </summary>
        public string MvcProjectNameDisplay
        {
            get
            {
                return ("Include " + SafeProjectName + ".Mvc");
            }
        }

        #endregion Label Display

        /// <summary>
        /// Caption for the Wizard
        /// </summary>
        public string WizardCaption
        {
            get
            {
                // Example: name Shop gives "New Linked Project: Shop [Mvc\WebApi]".
                return ("New Linked Project: " + SafeProjectName + " [Mvc\\WebApi]");
            }
        }

        /// <summary>
        /// Is the wizard available for use (true if running trial or professional)
        /// </summary>
        public bool IsWizardAvailable
        {
            get
            {
                // True when the license reports either trial or professional status.
                return _license.IsTrial || _license.IsProfessional;
            }
        }

        /// <summary>
        /// If false our project will be a single tier so all the classes will be generated
        ///   in the Mvc project.
        /// </summary>
        public bool MultiTierProject
        {
            get
            {
                return _bMultiTierProject;
            }

            set
            {
                // Raises the tier-dependent names and labels, since MvcProjectName changes with
                // this flag.
                _bMultiTierProject = value;

                if (_event != null)
                {
                    _event(this, new PropertyChangedEventArgs("MultiTierProject"));
                    _event(this, new PropertyChangedEventArgs("DataProjectName"));
                    _event(this, new PropertyChangedEventArgs("BusinessProjectName"));
                    _event(this, new PropertyChangedEventArgs("RestApiProjectName"));
                    _event(this, new PropertyChangedEventArgs("DataProjectNameDisplay"));
                    _event(this, new PropertyChangedEventArgs("BusinessProjectNameDisplay"));
                    _event(this, new PropertyChangedEventArgs("MvcProjectNameDisplay"));
                }
            }
        }

        /// <summary>
        /// If true we use the repository and unit of work patterns
        /// </summary>
        public bool UseRepository
        {
            get { return _bUseRepository; }
            // No notification is raised. The value is read only when GenerateProjectSettings runs.
            set { _bUseRepository = value; }
        }

        /// <summary>
        /// If true we add the authentication environment to this project.
        /// </summary>
        public bool UseAspIdentity
        {
            get { return (_bUseAspIdentity); }
            set { _bUseAspIdentity = value; }
        }

        /// <summary>
        /// The type of wizard project, ui\service\console, etc
        /// </summary>
        public Interfaces.WizardProjectType WizardProjectType
        {
            get
            {
                // Fixed to Mvc for this wizard.
                return Interfaces.WizardProjectType.Mvc;
            }
        }

        /// <summary>
        /// Shares its field with Environment, so setting this changes Environment too.
        /// </summary>
        public Enums.Environment CodeEnvironment
        {
            get { return _eCodeEnvironment; }
            set { _eCodeEnvironment = value; }
        }

        public License License
        {
            get { return _license; }
        }

        /// <summary>
        /// The development environment
        /// </summary>
        public Enums.Environment Environment
        {
            get { return _eCodeEnvironment; }
        }

        /// <summary>
        /// The code language of the project
        /// </summary>
        public Enums.CodeLanguage eCodeLanguage
        {
            // Fixed by the constructor. Its ToString text is what GenerateProjectSettings writes
            // into the settings.
            get { return (_eCodeLanguage); }
        }

        /// <summary>
        /// The type of data source
        /// </summary>
        public Enums.DataSourceType DataSourceType
        {
            get { return _dataSourceType; }
            // Private setter: only GenerateProjectSettings assigns it, copying the first data
            // source's type.
            private set { _dataSourceType = value; }
        }

        #endregion Properties
    }
}
