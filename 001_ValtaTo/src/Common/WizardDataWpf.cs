using System;
using System.ComponentModel;
using ValtaTo.Interfaces;

namespace ValtaTo.Common
{
    /// <summary>
    /// Wizard data for a new linked Wpf project.
    /// 1) ProjectName     - Is the standard project name that the user will enter at new local and linked projects wizard
    /// 2) SubFolder       - Sub folder under the project root folder
    /// 3) ProjectRootFolder - the parent folder where the project will be created
    /// 4) CreateSolutionFolder - Should we create a new folder under <ProjectRootFolder>
    /// </summary>
    public sealed class WizardDataWpf : INotifyPropertyChanged, IWizardDataProject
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
        public WizardDataWpf(IProjectSettingParent parent, License license, Enums.Environment env, Enums.CodeLanguage eCodeLanguage, bool createSolutionFolder)
        {
            _parent = parent;
            _license = license;
            _env = env;
            _codeLanguage = eCodeLanguage;
            _bCreateSolutionFolder = createSolutionFolder;
            // This object is built once, with the environment given here. SetProjectSettings later
            // fills in this same object rather than creating a new one.
            _projectSettings = new ProjectSettings(_parent, _license, _env);
            _subFolder = "~\\";
            // Requires a non-null parent. Its default folder becomes the initial root, and with
            // SubFolder at "~\" the working folder equals that root.
            _projectRootFolder = _parent.DefaultFolder;
        } 
        /// <summary>
        /// Sets the values of the wizard to our current parms, so we write our new projectsetttings, because
        /// it will write all projectsettings.
        /// </summary>
        private void SetProjectSettings()
        {
            // The safe project name is appended to the working folder only when a solution folder
            // is requested. Example: working folder C:\Proj\src, name My_App and
            // CreateSolutionFolder true give C:\Proj\src\My_App.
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
            ILinkedProjectSettings lp = new LinkedProjectSettingsWpf(_projectRootFolder);
            // Each call to SetProjectSettings adds another linked project entry, and nothing here
            // removes one added by an earlier call.
            _projectSettings.GeneralSettings.LinkedProjects.Add(lp);
            // Every generated path below hangs off this one folder: config files, .csproj, BO, DAO
            // and script folders. Changing it moves all of them.
            string outputFolder = rootRelativePath + "\\" + SafeProjectName;
            lp.ProjectConfigFileName = outputFolder + "\\" + "App.config";
            lp.ProjectDbConfigFileName = outputFolder + "\\" + "generated.config";
            lp.ProjectFileName = outputFolder + "\\" + SafeProjectName + ".csproj";
            lp.ProjectFolder = outputFolder + "\\";
            lp.ProjectNamespace = SafeProjectName ?? "";
            lp.Generate = true;
            lp.ProjectFileNameRequired = true;
            lp.ConfigFileNameRequired = true;
            
            //Now setup Data Sources
            IDataSource iData = _projectSettings.ListDataSources[0];
            // Only the first data source is configured, and both the BO and DAO preferences below
            // come from it.
            ValtaTo.DataSources.Common.BOPreferences bo = iData.BOPreferences;
            bo.ClassNamespace = SafeProjectName + ".BusinessObjects";
            bo.ClassOutputFilePath = outputFolder + "\\BusinessObjects";//Already prepends root folder
            bo.ClassOutputFolder = "\\Implementation";
            bo.InterfaceOutputFolder = "\\Interfaces";
            bo.ClassPrefix = "BO";
            // The BO and DAO classes are pointed at the same .csproj as the linked project.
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
            // With configure false nothing is rewritten. The caller gets the settings as last
            // filled in, or as created in the constructor.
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
                // The name is stored first because SafeProjectName reads it back through
                // ProjectName. The next line then replaces it with the sanitised form, so the
                // field always holds the safe name.
                _projectName = value.UppercaseFirst();
                _projectName = SafeProjectName;
                // WizardCaption is built from the name, so it is notified here along with the
                // other display names.
                if (PropertyChanged != null)
                {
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
                // Null or empty gives "". Example: "Sales app-2/v.." becomes "Sales_app_2v.". The
                // result serves as file name, folder name and namespace prefix.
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
                // A value not starting with "~\" is ignored without raising PropertyChanged, so
                // the previous subfolder stays. A null value throws.
                if (value.Length >= 2 && value.StartsWith("~\\"))
                { //Valid property
                    _subFolder = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SubFolder"));
                        // ProjectWorkingFolder is derived from SubFolder, so its binding is
                        // refreshed too.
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

                // All leading '~' and '\' characters are stripped before joining, and the Uri
                // resolves ".." segments. Example: root C:\Proj with "~\src" gives C:\Proj\src,
                // with "~\" gives C:\Proj\, and with "~\a\..\b" gives C:\Proj\b. The root must be
                // an absolute path, otherwise the Uri constructor throws.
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
                // The value is accepted as given. An unusable root only shows up when
                // ProjectWorkingFolder is next read.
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
                // Read only when SetProjectSettings runs. Changing it raises no PropertyChanged.
                _bCreateSolutionFolder = value;
            }
        }

        public string WebformsProjectName
        {
            get { return SafeProjectName; }
        }

        public string WizardCaption
        {
            get { return "New Linked Project: " +  SafeProjectName + " [Wpf]"; }
        }

        public bool IsWizardAvailable
        {
            // True for trial, professional or standard licenses; any other license makes the
            // wizard unavailable.
            get { return _license.IsTrial || _license.IsProfessional || _license.IsStandard; }
        }

        public WizardProjectType WizardProjectType
        {
            get { return WizardProjectType.Wpf; }
        }

        public Enums.Environment CodeEnvironment
        {
            get
            {
                return _env;
            }
            set
            {
                // This only changes what CodeEnvironment and Environment return. The
                // ProjectSettings built in the constructor got the enum value then and does not
                // see this change.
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
