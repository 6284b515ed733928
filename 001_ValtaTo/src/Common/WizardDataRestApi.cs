/*
 * Collects the choices a project wizard makes for a REST API project and turns them into an
 * IProjectSettings object. UI-bound properties hold the name, folders and flags. Their setters
 * raise PropertyChanged for themselves and for the derived names and captions that depend on them.
 * The constructor creates the settings object and sets the default folders.
 * GetProjectSettings(true) then runs ConfigureProjectSettings, which writes paths, namespaces and
 * generation flags into that same object from the current property values, so the name and folders
 * must be set before configuring.
 */
using ValtaTo.Common;
using ValtaTo.DataSources;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;
using System;
using System.ComponentModel;
using System.IO;

namespace ValtaTo.Common
{
    public sealed class WizardDataRestApi : INotifyPropertyChanged, IWizardDataProject
    {
        #region Private vars

        /// <summary>
        /// Stored already sanitized, because the ProjectName setter passes the value through
        /// SafeProjectName before keeping it.
        /// </summary>
        private string _projectName;
        private string _projectRootFolder;
        /// <summary>
        /// Folder below _projectRootFolder, kept in a form that starts with "~\\". The SubFolder
        /// setter drops any other value, and the constructor starts it at "~\\", which means the
        /// root itself.
        /// </summary>
        private string _subFolder;

        private bool _multiTierProject;
        private bool _useAspIdentity;
        private bool _useRepository;
        private bool _isNewSolution;

        private IProjectSettingParent _parent;
        /// <summary>
        /// Created once in the constructor and changed in place by every configuration run.
        /// GetProjectSettings returns this same instance each time.
        /// </summary>
        private IProjectSettings _projectSettings;
        private Enums.CodeLanguage _codeLanguage;
        private bool _createSolutionFolder;
        private License _license;
        private Enums.Environment _environment;
        /// <summary>
        /// Left at its default value until ConfigureProjectSettings copies it from the first data
        /// source.
        /// </summary>
        private Enums.DataSourceType _dataSourceType;

        #endregion

        #region Constructor

        public WizardDataRestApi(IProjectSettingParent parent, License license, Enums.Environment env, Enums.CodeLanguage eCodeLanguage, bool createSolutionFolder)
        {

            _parent = parent;
            _license = license;
            _environment = env;
            _codeLanguage = eCodeLanguage;
            _createSolutionFolder = createSolutionFolder;
            // The settings object exists from construction, so GetProjectSettings(false) can
            // return it before any configuration has run.
            this._projectSettings = new ProjectSettings(this._parent, this._license, this._environment);
            _subFolder = "~\\";
            // Together with the "~\\" subfolder, this makes the initial working folder equal to
            // the parent's DefaultFolder.
            _projectRootFolder = _parent.DefaultFolder;
        }
        #endregion

        #region Event Handlers

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // Event Handlers

        #region Safety Functions

        /// <summary>
        /// Copies the current wizard state into _projectSettings in four ordered steps. It reads
        /// SafeProjectName, the folder properties, UseAspIdentity, UseRepository and
        /// MultiTierProject at the moment of the call.
        /// </summary>
        private void ConfigureProjectSettings()
        {
            // This is the important part that handles all configuration.

            string WorkingDir = ProjectWorkingFolder + (_createSolutionFolder ? "\\" + SafeProjectName : "");
            // When a solution folder is created, WorkingDir gets the project name as an extra
            // level, so working folder C:\\Work and name Shop give C:\\Work\\Shop. Every project
            // path below is built from the relative path this call returns, not from absolute
            // folders.
            string relativePath = FilePathUtilities.GetRootRelativePath(WorkingDir, _projectRootFolder);


            #region 1. General settings

            _projectSettings.ProjectName = SafeProjectName;
            _projectSettings.CodeLanguage = eCodeLanguage.ToString();

            IGeneralSettings genSettings = _projectSettings.GeneralSettings;
            genSettings.AutomaticallyModifyProjectConfigFiles = true;
            genSettings.AutomaticallyModifyProjectFiles = true;
            genSettings.GenerateUnitOfWorkPattern = true;
            genSettings.GenerateSamples = false;

            #endregion

            #region 2. Setup IProjectSettings interface for main linked project

            LinkedProjectSettingsMvc settings = new LinkedProjectSettingsMvc(_projectRootFolder);
            // The entry is added to LinkedProjects before its fields are filled and is then filled
            // in place. Each configuration run adds one more entry to the list.
            _projectSettings.GeneralSettings.LinkedProjects.Add(settings);

            // For the name Shop this gives relativePath + "\\Shop.RestApi". The config files,
            // project file and folder below all sit inside it, for example
            // ...\\Shop.RestApi\\Shop.RestApi.csproj.
            String ProjWorkingFolder = relativePath + "\\" + SafeProjectName + ".RestApi";

            settings.ProjectConfigFileName = ProjWorkingFolder + "\\Web.config";
            settings.ProjectDbConfigFileName = ProjWorkingFolder + "\\generated.config";
            settings.ProjectFileName = ProjWorkingFolder + "\\" + SafeProjectName + ".RestApi.csproj";
            settings.ProjectFolder = ProjWorkingFolder + "\\";
            settings.ProjectNamespace = SafeProjectName + ".RestApi";
            settings.GenerateMVCIdentity = _useAspIdentity;
            settings.Generate = true;
            settings.ProjectFileNameRequired = true;
            settings.ConfigFileNameRequired = true;

            #endregion

            #region 3. Setup generation options. ** MUST BE DONE BEFORE ANY FILE SETTINGS **

            // When UseRepository is false these three flags are not touched, so they keep whatever
            // values they already had.
            if (UseRepository)
            {
                genSettings.GenerateInterfaceDefinitions = true;
                genSettings.GenerateRepositoryPattern = true;
                genSettings.GenerateInjectionAttributes = true;
            }
            #endregion

            #region 4. Setup DataSource Settings
            // Only the first data source is configured, and the code assumes that at least one
            // data source exists.
            IDataSource ds = _projectSettings.ListDataSources[0];
            DataSourceType = ds.DataSourceType;

            // In a multi-tier project the business and data classes go to separate sibling
            // projects next to the RestApi project, for example
            // relativePath\\Shop.Business\\Shop.Business.csproj and
            // relativePath\\Shop.Data\\Shop.Data.csproj. Their namespaces equal those project
            // names.
            if (this.MultiTierProject)
            {
                string outputDirectoryBusiness = relativePath + "\\" + BusinessProjectName;
                string outputDirectoryDataObject = relativePath + "\\" + DataProjectName;
                BOPreferences boSettings = ds.BOPreferences;
                boSettings.ClassNamespace = BusinessProjectName;
                boSettings.ClassOutputFilePath = outputDirectoryBusiness;
                boSettings.ClassOutputFolder = "\\Implementation";
                boSettings.InterfaceOutputFolder = "\\Interfaces";
                boSettings.ClassPrefix = "BO";
                boSettings.ProjectFileName = outputDirectoryBusiness + "\\" + BusinessProjectName + ".csproj";

                IDAOPreferences daoSettings = ds.DAOPreferences;
                daoSettings.ClassNamespace = DataProjectName;
                daoSettings.ClassOutputFilePath = outputDirectoryDataObject;
                daoSettings.ClassOutputFolder = "\\Implementation";
                daoSettings.InterfaceOutputFolder = "\\Interfaces";
                daoSettings.ClassPrefix = "DAO";
                daoSettings.ProjectFileName = outputDirectoryDataObject + "\\" + DataProjectName + ".csproj";
                daoSettings.SPOutputFilePath = outputDirectoryDataObject + "\\scripts";
                daoSettings.TblPrefixesToIgnore = "Tbl,Vw";
            }
            else
            {
                // In a single-tier project both class sets live inside the RestApi project, in the
                // BusinessObjects and DataObjects folders, and both point at its .RestApi.csproj.
                // Their namespaces are Shop.BusinessObjects and Shop.DataObjects.
                BOPreferences boSettings = ds.BOPreferences;
                boSettings.ClassNamespace = SafeProjectName + ".BusinessObjects";
                boSettings.ClassOutputFilePath = ProjWorkingFolder + "\\BusinessObjects";
                boSettings.ClassOutputFolder = "\\Implementation";
                boSettings.InterfaceOutputFolder = "\\Interfaces";
                boSettings.ClassPrefix = "BO";
                boSettings.ProjectFileName = ProjWorkingFolder + "\\" + SafeProjectName + ".RestApi.csproj";

                IDAOPreferences daoSettings = ds.DAOPreferences;
                daoSettings.ClassNamespace = SafeProjectName + ".DataObjects";
                daoSettings.ClassOutputFilePath = ProjWorkingFolder + "\\DataObjects";
                daoSettings.ClassOutputFolder = "\\Implementation";
                daoSettings.InterfaceOutputFolder = "\\Interfaces";
                daoSettings.ClassPrefix = "DAO";
                daoSettings.ProjectFileName = ProjWorkingFolder + "\\" + SafeProjectName + ".RestApi.csproj";
                daoSettings.SPOutputFilePath = ProjWorkingFolder + "\\scripts";
                daoSettings.TblPrefixesToIgnore = "Tbl,Vw";
            }

            #endregion

        }
        #endregion Safety Functions

        #region Interface

        /// <summary>
        /// With configure false the settings are returned as last configured, or as the constructor
        /// left them if no run has happened. With true they are first rebuilt from the current
        /// property values.
        /// </summary>
        public IProjectSettings GetProjectSettings(bool configure)
        {
            if (configure)
                ConfigureProjectSettings();

            return _projectSettings;
        }

        #endregion // Interface

        #region External Properties
        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                // The value is stored after UppercaseFirst and then read back through
                // SafeProjectName, which reads _projectName, so the field ends up sanitized. For
                // example, "My shop" is kept as "My_shop".
                _projectName = value.UppercaseFirst();
                _projectName = SafeProjectName;

                // Only these five names are announced. They are the name itself, the three display
                // labels and the caption, all of which are built from the name.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectName"));
                    PropertyChanged(this, new PropertyChangedEventArgs("DataProjectNameDisplay"));
                    PropertyChanged(this, new PropertyChangedEventArgs("BusinessProjectNameDisplay"));
                    PropertyChanged(this, new PropertyChangedEventArgs("RestApiProjectNameDisplay"));

                    PropertyChanged(this, new PropertyChangedEventArgs("WizardCaption"));
                }

            }
        }

        public string SafeProjectName
        {
            get
            {
                // A null or empty name yields an empty string. Spaces and hyphens become
                // underscores, one pass turns ".." into ".", and both slash characters are
                // dropped, so "My Web-App/2" becomes "My_Web_App2".
                string projName = String.IsNullOrEmpty(ProjectName) ? "" : ProjectName.Replace(" ", "_");
                // Add extra things that do not load on build
                projName = projName.Replace("-", "_");
                projName = projName.Replace("..", ".");
                projName = projName.Replace("/", "");
                projName = projName.Replace("\\", "");
                return projName;
            }
        }

        public string SubFolder
        {
            get
            {
                return _subFolder;
            }
            set
            {
                // Only values starting with "~\\" are accepted, and anything else is ignored
                // without a notification. A null value throws, because Length is read first.
                if (value.Length >= 2)
                    if (value.StartsWith("~\\"))
                    {
                        _subFolder = value;

                        if (PropertyChanged != null)
                        {
                            PropertyChanged(this, new PropertyChangedEventArgs("SubFolder"));
                            // ProjectWorkingFolder is derived from this folder, so bound views are
                            // told to re-read it as well.
                            PropertyChanged(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
                        }
                    }
            }
        }


        public string ProjectWorkingFolder
        {
            get
            {
                string[] val = new string[1];
                // TrimStart removes every leading '~' and '\\' character. So root C:\\Work with
                // "~\\Api" gives C:\\Work\\Api, and the default "~\\" gives C:\\Work\\.
                val[0] = _projectRootFolder + "\\" + SubFolder.TrimStart('~', '\\');

                // Path.Combine with a single element returns that element. The Uri constructor
                // needs an absolute root folder and throws on a relative one, and LocalPath
                // returns the result as a local file-system path.
                return new Uri(Path.Combine(val)).LocalPath;
            }
        }

        public string ProjectRootFolder
        {
            get
            {
                return _projectRootFolder;
            }
            set
            {
                _projectRootFolder = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectRootFolder"));
                    // Changing the root also changes the derived working folder, so both are
                    // announced.
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
                }
            }
        }



        public bool IsNewSolution
        {
            get
            {
                return _isNewSolution;
            }
            set
            {
                _isNewSolution = value;
            }
        }

        public bool CreateSolutionFolder
        {
            get
            {
                return _createSolutionFolder;
            }
            set
            {
                _createSolutionFolder = value;
            }
        }
        public string DataProjectName
        {
            get
            {
                // Without a project name only the suffix ".Data" is returned. Otherwise the
                // sanitized name gets the suffix, for example Shop.Data.
                string temp = String.IsNullOrEmpty(ProjectName) ? ".Data" : SafeProjectName + ".Data";
                return temp;
            }
        }

        public string BusinessProjectName
        {
            get
            {
                // This follows the same rule as DataProjectName: an empty name yields just
                // ".Business", otherwise for example Shop.Business.
                string temp = String.IsNullOrEmpty(ProjectName) ? ".Business" : SafeProjectName + ".Business";

                return temp;
            }
        }
        public string RestApiProjectName
        {
            get
            {
                // The full name, such as Shop.RestApi, is returned only when a name is set and
                // MultiTierProject is true. Single-tier projects get just ".RestApi".
                // ConfigureProjectSettings builds its RestApi paths from SafeProjectName directly
                // and does not use this property.
                if (!String.IsNullOrEmpty(ProjectName))
                    if (MultiTierProject)
                        return SafeProjectName + ".RestApi";

                return ".RestApi";
            }
        }

        /// <summary>
        /// These labels are built from the sanitized name whatever MultiTierProject says, for
        /// example "Include Shop.Data".
        /// </summary>
        public string DataProjectNameDisplay { get { return "Include " + SafeProjectName + ".Data"; } }
        public string BusinessProjectNameDisplay { get { return "Include " + SafeProjectName + ".Business"; } }
        public string RestApiProjectNameDisplay { get { return "Include " + SafeProjectName + ".RestApi"; } }

        public string WizardCaption { get { return "New Linked Project: " + SafeProjectName + " [Mvc\\RestApi]"; } }

        /// <summary>
        /// True only for trial or professional licenses.
        /// </summary>
        public bool IsWizardAvailable { get { return _license.IsTrial || _license.IsProfessional; } }

        public bool MultiTierProject
        {
            get
            {
                return _multiTierProject;
            }
            set
            {
                // RestApiProjectName depends on this flag, so all name and display properties are
                // announced again.
                _multiTierProject = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("MultiTierProject"));
                    PropertyChanged(this, new PropertyChangedEventArgs("DataProjectName"));
                    PropertyChanged(this, new PropertyChangedEventArgs("BusinessProjectName"));
                    PropertyChanged(this, new PropertyChangedEventArgs("RestApiProjectName"));

                    PropertyChanged(this, new PropertyChangedEventArgs("DataProjectNameDisplay"));
                    PropertyChanged(this, new PropertyChangedEventArgs("BusinessProjectNameDisplay"));
                    PropertyChanged(this, new PropertyChangedEventArgs("RestApiProjectNameDisplay"));
                }
            }
        }

        public bool UseRepository
        {
            get
            {
                return _useRepository;
            }
            set
            {
                _useRepository = value;
            }
        }

        public bool UseAspIdentity
        {
            get
            {
                return _useAspIdentity;
            }
            set
            {
                _useAspIdentity = value;
            }
        }

        #endregion External Properties

        public ValtaTo.Interfaces.WizardProjectType WizardProjectType
        {
            get
            {
                return ValtaTo.Interfaces.WizardProjectType.RestApi;
            }
        }

        #region Expert Properties
        public Enums.Environment CodeEnvironment
        {
            get { return _environment; }
            // Changes the value that Environment also returns, since both read _environment.
            set { this._environment = value; }
        }

        public License License { get { return _license; } }

        public Enums.Environment Environment { get { return _environment; } }

        public Enums.CodeLanguage eCodeLanguage { get { return _codeLanguage; } }

        public Enums.DataSourceType DataSourceType
        {
            get { return _dataSourceType; }
            // Set only inside ConfigureProjectSettings, from the first data source.
            private set { this._dataSourceType = value; }
        }
        #endregion Expert Properties
    }
}
