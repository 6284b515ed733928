using System;
using System.ComponentModel;
using ValtaTo.Interfaces;

namespace ValtaTo.Common
{
    /// <summary>
    /// Wizard data for a new linked Asp.Net Webforms project.
    /// 1) ProjectName     - Is the standard project name that the user will enter at new local and linked projects wizard
    /// 2) SubFolder       - Sub folder under the project root folder
    /// 3) ProjectRootFolder - the parent folder where the project will be created
    /// 4) CreateSolutionFolder - Should we create a new folder under <ProjectRootFolder>
    /// </summary>
    public sealed class WizardDataWebforms : INotifyPropertyChanged, IWizardDataProject
    {
        /// <summary>
        /// Fires when any property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// User input
        /// </summary>
        private string _projectName = null;
        /// <summary>
        /// UserInput - sub folder under the project root folder.
        /// </summary>
        private string _subFolder = "~\\";
        /// <summary>
        /// The project folder where we are going to create our project
        /// </summary>
        private string _projectRootFolder = null;
        /// <summary>
        /// Parent that supplies the default folder
        /// </summary>
        private IProjectSettingParent _parent;
        /// <summary>
        /// Project settings get saved here
        /// </summary>
        private IProjectSettings _projectSettings;
        private Enums.CodeLanguage _codeLanguage;
        /// <summary>
        /// Create a extra folder under project root folder?
        /// </summary>
        private bool _bCreateSolutionFolder;
        private License _license;
        private Enums.Environment _env;

        private bool _bIsNewSolution;

        /// <summary>
        /// Create stand alone wizard object
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="license"></param>
        /// <param name="env"></param>
        public WizardDataWebforms(IProjectSettingParent parent, License license, Enums.Environment env, Enums.CodeLanguage eCodeLanguage, bool createSolutionFolder)
        {
            _parent = parent;
            _license = license;
            _env = env;
            _codeLanguage = eCodeLanguage;
            _bCreateSolutionFolder = createSolutionFolder;
            // This object is created once, with the constructor's environment. SetProjectSettings
            // fills in this same instance each time.
            _projectSettings = new ProjectSettings(_parent, _license, _env);
            _subFolder = "~\\";
            // Requires a non-null parent. Its default folder is the initial root, and with
            // SubFolder at "~\" the working folder equals that root.
            _projectRootFolder = _parent.DefaultFolder;
        } 
        /// <summary>
        /// Sets the values of the wizard to our current parms, so we write our new projectsetttings, because
        /// it will write all projectsettings.
        /// </summary>
        private void SetProjectSettings()
        {
            // The safe project name is added under the working folder only when a solution folder
            // is requested. Example: C:\Web\site, name Shop_1 and CreateSolutionFolder true give
            // C:\Web\site\Shop_1.
            string path = ProjectWorkingFolder + (_bCreateSolutionFolder ? ("\\" + SafeProjectName) : "");
            string rootRelativePath = FilePathUtilities.GetRootRelativePath(path, _projectRootFolder);

            _projectSettings.ProjectName = SafeProjectName;
            _projectSettings.CodeLanguage = _codeLanguage.ToString();

            //Now GeneralSettings
            IGeneralSettings generalSettings = _projectSettings.GeneralSettings;
            generalSettings.AutomaticallyModifyProjectConfigFiles = true;
            generalSettings.AutomaticallyModifyProjectFiles = true;
            generalSettings.GenerateInterfaceDefinitions = false;
            generalSettings.GenerateRepositoryPattern = false;
            generalSettings.GenerateInjectionAttributes = false;
            generalSettings.GenerateSamples = true;

            //Now Add Linked Project Settings
            ILinkedProjectSettings lp = new LinkedProjectSettingsBase(_projectRootFolder,LinkedProjectType.Webf);
            // Each call adds another Webforms linked project entry, and nothing here removes one
            // added before.
            _projectSettings.GeneralSettings.LinkedProjects.Add(lp);
            // The config file, .csproj, BO, DAO and script paths below all derive from this
            // folder. The config file for this project type is Web.config.
            string outputFolder = rootRelativePath + "\\" + SafeProjectName;
            lp.ProjectConfigFileName = outputFolder + "\\" + "Web.config";
            lp.ProjectDbConfigFileName = outputFolder + "\\" + "generated.config";
            lp.ProjectFileName = outputFolder + "\\" + SafeProjectName + ".csproj";
            lp.ProjectFolder = outputFolder + "\\";
            lp.ProjectNamespace = SafeProjectName ?? "";
            lp.Generate = true;
            lp.ProjectFileNameRequired = true;
            lp.ConfigFileNameRequired = true;
            
            //Now setup Data Sources
            IDataSource iData = _projectSettings.ListDataSources[0];
            // Only the first data source is configured, and the BO and DAO preferences both come
            // from it.
            ValtaTo.DataSources.Common.BOPreferences bo = iData.BOPreferences;
            bo.ClassNamespace = SafeProjectName + ".BusinessObjects";
            bo.ClassOutputFilePath = outputFolder + "\\BusinessObjects";//Already prepends root folder
            bo.ClassOutputFolder = "\\Implementation";
            bo.InterfaceOutputFolder = "\\Interfaces";
            bo.ClassPrefix = "BO";
            // The BO and DAO classes use the same .csproj as the linked project.
            bo.ProjectFileName = outputFolder + "\\" + SafeProjectName + ".csproj";
            IDAOPreferences dao = iData.DAOPreferences;
            dao.ClassNamespace = SafeProjectName + ".DataObjects";
            dao.ClassOutputFilePath = outputFolder + "\\DataObjects";//Already prepends root folder
            dao.ClassOutputFolder = "\\Implementation";
            dao.InterfaceOutputFolder = "\\Interfaces";
            dao.ClassPrefix = "DAO";
            dao.ProjectFileName = outputFolder + "\\" + SafeProjectName + ".csproj";
            dao.SPOutputFilePath = outputFolder + "\\scripts";
            dao.TblPrefixesToIgnore = "Tbl,Vw";

        }
        /// <summary>
        /// GetProject Settings to actually create the file for us. This will create our projectsettings file given our wizard data
        /// </summary>
        /// <param name="configure">Set to true if we need to create our file</param>
        /// <returns>Returns stand alone file to generate.</returns>
        public IProjectSettings GetProjectSettings(bool configure)
        {
            // With configure false the settings are returned unchanged, either as last filled in
            // or as created in the constructor.
            if (configure)
            {
                this.SetProjectSettings();
            }
            return _projectSettings;
        }
        /// <summary>
        /// User inputs on the wizard after paressing OK. (the new Local or linked project name)
        /// </summary>
        public string ProjectName
        {
            get
            {
                return _projectName;
            }
            set
            {
                // The raw value is stored first because SafeProjectName reads it back through
                // ProjectName. The next line overwrites it with the sanitised form.
                _projectName = value.UppercaseFirst();
                _projectName = SafeProjectName;
                if (PropertyChanged != null)
                {
                    // WizardCaption depends on the name, so it is notified along with the other
                    // display names.
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectName"));
                    PropertyChanged(this, new PropertyChangedEventArgs("DataProjectNameDisplay"));
                    PropertyChanged(this, new PropertyChangedEventArgs("BusinessProjectNameDisplay"));
                    PropertyChanged(this, new PropertyChangedEventArgs("MicroserviceProjectNameDisplay"));
                    PropertyChanged(this, new PropertyChangedEventArgs("WizardCaption"));
                }

            }
        }
        /// <summary>
        /// Returns the filename safe project name
        /// </summary>
        public string SafeProjectName
        {
            get
            {
                // Null or empty yields "". Example: "My site-x\y" becomes "My_site_xy". The result
                // is used as file name, folder name and namespace prefix.
                string sProjName = string.IsNullOrEmpty(ProjectName) ? "" : ProjectName.Replace(" ", "_");
                //Replaces .. since namespace doesnt like
                sProjName = sProjName.Replace("-", "_");
                sProjName = sProjName.Replace("..", ".");
                sProjName = sProjName.Replace("/", "");
                sProjName = sProjName.Replace("\\", "");
                return sProjName;
            }
        }
        /// <summary>
        /// Subfolder inside of project root
        /// </summary>
        public string SubFolder
        {
            get
            {
                return _subFolder;
            }
            set
            {
                // A value without the "~\" prefix is dropped silently and the old subfolder stays.
                // A null value throws.
                if (value.Length >= 2 && value.StartsWith("~\\"))
                { //Valid property
                    _subFolder = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SubFolder"));
                        // ProjectWorkingFolder depends on SubFolder, so its binding is refreshed
                        // as well.
                        PropertyChanged(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
                    }
                }
            }
        }
        /// <summary>
        ///  Returns the selected project root path joined with the subfolder
        /// (if SubFolder property = ~, it simply returns the selected project root folder)
        /// </summary>
        public string ProjectWorkingFolder
        {
            get
            {

                // Every leading '~' and '\' is trimmed before joining, and the Uri resolves ".."
                // segments. Example: root C:\Web with "~\site" gives C:\Web\site, and with "~\"
                // gives C:\Web\. A relative or null root makes the Uri constructor throw.
                return (new Uri(
                        System.IO.Path.Combine(new string[] { _projectRootFolder + "\\" + SubFolder.TrimStart(new char[] { '~', '\\' }) })
                        )
                    ).LocalPath;
            }
        }
        /// <summary>
        /// Returns and sets the root project folder we are going to create the project under.
        /// </summary>
        public string ProjectRootFolder
        {
            get
            {
                return _projectRootFolder;
            }
            set
            {//selected project root path
                // No validation is done here. A bad root only fails when ProjectWorkingFolder is
                // read.
                _projectRootFolder = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectRootFolder"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
                }
            }
        }
        /// <summary>
        /// Sets and returns if this is a new solution
        /// </summary>
        public bool IsNewSolution
        {
            get
            {
                return _bIsNewSolution;
            }
            set
            {
                // Raises no PropertyChanged.
                _bIsNewSolution = value;
            }
        }

        /// <summary>
        /// Sets and returns if we need to create a new folder for our project
        /// </summary>
        public bool CreateSolutionFolder
        {
            get
            {
                return _bCreateSolutionFolder;
            }
            set
            {
                // Only read when SetProjectSettings runs, and raises no PropertyChanged.
                _bCreateSolutionFolder = value;
            }
        }

        public string WebformsProjectName
        {
            get { return SafeProjectName; }
        }

        public string WizardCaption
        {
            get { return "New Linked Project: " +  SafeProjectName + " [Asp.Net Webforms]"; }
        }

        public bool IsWizardAvailable
        {
            // True for trial, professional or standard licenses; any other license leaves the
            // wizard unavailable.
            get { return _license.IsTrial || _license.IsProfessional || _license.IsStandard; }
        }

        public WizardProjectType WizardProjectType
        {
            get { return WizardProjectType.Webf; }
        }

        public Enums.Environment CodeEnvironment
        {
            get
            {
                return _env;
            }
            set
            {
                // This affects only what CodeEnvironment and Environment return. The
                // ProjectSettings created in the constructor received the enum value then and does
                // not see this change.
                _env = value;
            }
        }

        public License License
        {
            get { return _license; }
        }

        public Enums.Environment Environment
        {
            get
            {
                return _env;
            }
        }

        public Enums.CodeLanguage eCodeLanguage
        {
            get { return _codeLanguage; }
        }
    }
}
