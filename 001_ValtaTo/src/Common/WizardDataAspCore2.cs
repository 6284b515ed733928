/*
 * Collects the choices made in a new-project wizard for an ASP.NET Core 2 linked project and turns
 * them into a project settings object. Setting ProjectName, SubFolder, ProjectRootFolder or
 * MultiTierProject raises PropertyChanged for that property and for the derived name, folder and
 * caption properties built from it. GetProjectSettings(true) runs Initialize, which writes the
 * sanitized name, general flags, one MVC linked project and the business-object and data-object
 * output paths into the ProjectSettings created by the constructor. All wizard properties should
 * therefore be set before that call, and the settings must already hold at least one data source.
 */
#region Using
using System;
using System.Linq;
using ValtaTo.Interfaces;
using System.IO;
using ValtaTo.DataSources.Common;
using System.ComponentModel;
#endregion

namespace ValtaTo.Common
{
    public sealed class WizardDataAspCore2 : INotifyPropertyChanged, IWizardDataProject
    {
        #region Private Fields

        /// <summary>
        /// Parent settings object: the constructor passes it into ProjectSettings and takes the
        /// default root folder from it.
        /// </summary>
        private IProjectSettingParent _setting;
        /// <summary>
        /// Created once in the constructor and changed in place by each Initialize call. Each call
        /// also adds another MVC entry to LinkedProjects.
        /// </summary>
        private IProjectSettings _projectSettings;
        private License _license;
        private Enums.Environment _environment;
        private Enums.CodeLanguage _eCodeLanguage;

        #endregion

        #region Contructor

        public WizardDataAspCore2(IProjectSettingParent parent, License license, Enums.Environment env, Enums.CodeLanguage eCodeLanguage, bool createSolutionFolder)
        {
            _setting = parent;

            _license = license;
            _environment = env;
            _eCodeLanguage = eCodeLanguage;

            CreateSolutionFolder = createSolutionFolder;

            _projectSettings = new ProjectSettings(_setting, _license, _environment);

            // Starts at the root itself. Assigning the field directly skips the setter's prefix
            // check and sends no notifications.
            _SubFolder = "~\\";
            _ProjectRootFolder = _setting.DefaultFolder;
            
        }
        #endregion

        private void Initialize()
        {
            // this is the working folder
            string strUpdatedSubFolder = (ProjectWorkingFolder + (CreateSolutionFolder ? "\\" + SafeProjectName : ""));

            // Every project path written below is built from this root-relative form, not from the
            // absolute working folder.
            string relativeSubFolder = FilePathUtilities.GetRootRelativePath(strUpdatedSubFolder, ProjectRootFolder);

            // Standard Properties
            this._projectSettings.ProjectName = this.SafeProjectName;
            // The language is stored as the enum member's name text.
            this._projectSettings.CodeLanguage = this.eCodeLanguage.ToString();

            // General Properties
            IGeneralSettings general = this._projectSettings.GeneralSettings;

            general.AutomaticallyModifyProjectConfigFiles = true;
            general.AutomaticallyModifyProjectFiles = true;

            general.GenerateUnitOfWorkPattern = true;

            general.GenerateSamples = false;

            // Linked Projects

            // Asp Core 2
            LinkedProjectSettingsMvc linkedMvcProject;

            // The web project is the linked project that actually gets generated (Generate =
            // true). Its version fields are fixed strings.
            linkedMvcProject = new LinkedProjectSettingsMvc(ProjectRootFolder);
            linkedMvcProject.MvcVersion = WizardProjectType.AspCore2.ToString();
            linkedMvcProject.DotNetVersion = "NetCore2";

            this._projectSettings.GeneralSettings.LinkedProjects.Add(linkedMvcProject);

            // Example: relative folder "\App" and name Shop give "\App\Shop.Web". The config file
            // becomes "\App\Shop.Web\generated.config" and the project file
            // "\App\Shop.Web\Shop.Web.csproj".
            string ProjectFolder = String.Concat(relativeSubFolder, ("\\" + this.SafeProjectName + ".Web"));

            // assign a default config file
            linkedMvcProject.ProjectDbConfigFileName = String.Concat(ProjectFolder, "\\generated.config");

            linkedMvcProject.ProjectFileName = String.Concat(ProjectFolder, "\\" + this.SafeProjectName + ".Web.csproj");
            linkedMvcProject.ProjectFolder = String.Concat(ProjectFolder, "\\");
            linkedMvcProject.ProjectNamespace = String.Concat(this.SafeProjectName, ".Web");

            // Identity generation follows the wizard checkbox. The remaining flags make both the
            // project file and the config file mandatory.
            linkedMvcProject.GenerateMVCIdentity = UseAspIdentity;
            linkedMvcProject.Generate = true;
            linkedMvcProject.ProjectFileNameRequired = true;
            linkedMvcProject.ConfigFileNameRequired = true;
            


            // UI Dependencies - Repository Pattern enabled
            if (this.UseRepository == true)
            {
                // These flags are only ever set to true here. When UseRepository is false they
                // keep whatever ProjectSettings already holds.
                general.GenerateInterfaceDefinitions = true;
                general.GenerateRepositoryPattern = true;
                general.GenerateInjectionAttributes = true;
            }


            // get the source
            IDataSource source = this._projectSettings.ListDataSources[0];
            // Only the first data source is configured. Its type is copied out so callers can read
            // DataSourceType after Initialize has run.
            this.DataSourceType = source.DataSourceType;

            // MultiTierProject Set?
            if (this.MultiTierProject == true)
            {

                //  BO
                string strBOProjectFolder = String.Concat(relativeSubFolder, ("\\" + this.BusinessProjectName));

                // Multi-tier: business objects get their own folder and project file beside the
                // web project, e.g. "\App\Shop.Business\Shop.Business.csproj", with namespace
                // Shop.Business.
                BOPreferences boPreferences = source.BOPreferences;

                boPreferences.ClassNamespace = this.BusinessProjectName;
                boPreferences.ClassOutputFilePath = strBOProjectFolder;
                boPreferences.ClassOutputFolder = "\\Implementation";
                boPreferences.InterfaceOutputFolder = "\\Interfaces";
            
                boPreferences.ClassPrefix = "BO";

                boPreferences.ProjectFileName = strBOProjectFolder + "\\" + this.BusinessProjectName + ".csproj";



                // DAO
                string strDAOProjectFolder = String.Concat(relativeSubFolder, ("\\" + this.DataProjectName));

                // Data objects follow the same layout in their own project, e.g. "\App\Shop.Data".
                // Stored-procedure scripts go into that project's scripts folder.
                IDAOPreferences daoPreferences = source.DAOPreferences;
                daoPreferences.ClassNamespace = this.DataProjectName;
                daoPreferences.ClassOutputFilePath = strDAOProjectFolder;
                daoPreferences.ClassOutputFolder = "\\Implementation";
                daoPreferences.InterfaceOutputFolder = "\\Interfaces";
            
                daoPreferences.ClassPrefix = "DAO";

                daoPreferences.ProjectFileName = strDAOProjectFolder + "\\" + this.DataProjectName + ".csproj";

                daoPreferences.SPOutputFilePath = strDAOProjectFolder + "\\scripts";
                daoPreferences.TblPrefixesToIgnore = "Tbl,Vw";

            }
            else
            {
                // Single-tier: business and data objects live in subfolders of the web project,
                // and both point at the web project file, so all classes compile into
                // Shop.Web.csproj.
                BOPreferences boPreferences = source.BOPreferences;

                boPreferences.ClassNamespace = this.SafeProjectName + ".BusinessObjects";
                boPreferences.ClassOutputFilePath = ProjectFolder + @"\BusinessObjects";
                boPreferences.ClassOutputFolder = "\\Implementation";
                boPreferences.InterfaceOutputFolder = "\\Interfaces";
            
                boPreferences.ClassPrefix = "BO";

                boPreferences.ProjectFileName = ProjectFolder + "\\" + this.SafeProjectName + ".Web.csproj";

                // DAO
			
                IDAOPreferences daoPreferences = source.DAOPreferences;
                daoPreferences.ClassNamespace = this.SafeProjectName + ".DataObjects";
                daoPreferences.ClassOutputFilePath = ProjectFolder + @"\DataObjects";
                daoPreferences.ClassOutputFolder = "\\Implementation";
                daoPreferences.InterfaceOutputFolder = "\\Interfaces";
            
                daoPreferences.ClassPrefix = "DAO";

                daoPreferences.ProjectFileName = ProjectFolder + "\\" + this.SafeProjectName + ".Web.csproj";

                daoPreferences.SPOutputFilePath = ProjectFolder + "\\scripts";
                daoPreferences.TblPrefixesToIgnore = "Tbl,Vw";

            }


        }

      

        #region Public Methods

        /// <summary>
        /// With configure false the settings come back exactly as they are, without the wizard's
        /// values applied.
        /// </summary>
        public IProjectSettings GetProjectSettings(bool configure)
        {
            // configures a new ProjectSettings object
            if (configure == true)
                this.Initialize();

            return this._projectSettings;
        }

        #endregion

        #region INotify Changed
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


        private String _ProjectName;
        public String ProjectName
        {
            get { return _ProjectName; }
            set
            {
                // The stored value is replaced by SafeProjectName, which reads this field, so
                // ProjectName always returns the sanitized form. Example: "Shop-App v2" becomes
                // "Shop_App_v2". A null value reaches UppercaseFirst without being checked first.
                _ProjectName = value.UppercaseFirst();
                _ProjectName = SafeProjectName;

                // The display names and the caption are derived from the name, so bound views are
                // told to re-read them as well.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ProjectName"));
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DataProjectNameDisplay"));
                    this.PropertyChanged(this, new PropertyChangedEventArgs("BusinessProjectNameDisplay"));
                    this.PropertyChanged(this, new PropertyChangedEventArgs("WebProjectNameDisplay"));
                    this.PropertyChanged(this, new PropertyChangedEventArgs("WizardCaption"));
                }

            }
        }

        public String SafeProjectName
        {
            get
            {
                // A null or empty name yields an empty string. Spaces and hyphens become
                // underscores and slashes are removed. Replace is not repeated, so "..." only
                // shrinks to "..".
                String retval = String.IsNullOrEmpty(this.ProjectName) ? String.Empty : this.ProjectName.Replace(" ", "_");
                retval = retval.Replace("-", "_");
                retval = retval.Replace("..", ".");
                retval = retval.Replace("/", "");
                retval = retval.Replace("\\", "");

                return retval;
            }
        }

        private String _SubFolder;
        public String SubFolder
        {
            get { return _SubFolder; }
            set
            {
                // Values that do not start with "~\" are ignored silently and raise no
                // notification. A null value throws at the Length check.
                if (value.Length >= 2 && value.StartsWith("~\\"))
                {
                    _SubFolder = value;

                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SubFolder"));
                        PropertyChanged(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
                    }
                }
            }
        }


        public String ProjectWorkingFolder
        {
            // Strips every leading '~' and '\' from SubFolder, appends the rest to the root, and
            // normalizes the path through Uri.LocalPath. Example: "C:\Proj" plus "~\App" gives
            // C:\Proj\App. Uri throws if the combined string is not an absolute path.
            get { return (new Uri(Path.Combine(_ProjectRootFolder + "\\" + SubFolder.TrimStart(new char[] { '~', '\\' })))).LocalPath; }
        }

        private String _ProjectRootFolder;
        public String ProjectRootFolder
        {
            get { return _ProjectRootFolder; }
            set
            {
                // ProjectWorkingFolder is derived from the root, so bound views are notified of
                // that change too.
                _ProjectRootFolder = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectRootFolder"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
                }
            }
        }

        private bool _IsNewSolution = false;
        public bool IsNewSolution
        {
            get { return _IsNewSolution; }
            set { _IsNewSolution = value; }
        }


        private bool _CreateSoltuionFolder = false;
        /// <summary>
        /// Read by Initialize to decide whether SafeProjectName is appended to the working folder.
        /// Changing it raises no notification.
        /// </summary>
        public bool CreateSolutionFolder
        {
            get { return _CreateSoltuionFolder; }
            set { _CreateSoltuionFolder = value; }
        }



        #region UI Dependency Properties
        /// <summary>
        /// An empty ProjectName yields just ".Data", with no name prefix.
        /// </summary>
        public String DataProjectName
        {
            get
            {
                if (String.IsNullOrEmpty(this.ProjectName))
                    return ".Data";
                else
                    return this.SafeProjectName + ".Data";
            }
        }

        public String BusinessProjectName
        {
            get
            {
                if (String.IsNullOrEmpty(this.ProjectName))
                    return ".Business";
                else
                    return this.SafeProjectName + ".Business";
            }
        }

        /// <summary>
        /// Returns the full "Name.Web" only when a name is set and MultiTierProject is on.
        /// Otherwise it returns ".Web".
        /// </summary>
        public String RestApiProjectName
        {
            get
            {
                if (!String.IsNullOrEmpty(this.ProjectName) && this.MultiTierProject == true)
                    return this.SafeProjectName + ".Web"; ;
                return ".Web";
            }
        }

        /// <summary>
        /// Built from SafeProjectName even when that is empty, which gives "Include .Data".
        /// </summary>
        public String DataProjectNameDisplay
        {
            get { return "Include " + this.SafeProjectName + ".Data"; }
        }

        public String BusinessProjectNameDisplay
        {
            get { return "Include " + this.SafeProjectName + ".Business"; }
        }
        public String WebProjectNameDisplay
        {
            get { return "Include " + this.SafeProjectName + ".Web"; }
        }


        public String WizardCaption
        {
            get { return "New Linked Project: " + this.SafeProjectName + " [.NetCore]"; }
        }


        /// <summary>
        /// Both checks read License, which is only set by the constructor.
        /// </summary>
        public bool IsWizardAvailable
        {
            get { return this.License.IsTrial || this.License.IsProfessional; }
        }

        private Boolean _multitierproject = false;
        public Boolean MultiTierProject
        {
            get { return (_multitierproject); }
            // Changes which names are shown and which branch Initialize takes, so every
            // name-dependent property is re-announced.
            set
            {
                _multitierproject = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("MultiTierProject"));
                    PropertyChanged(this, new PropertyChangedEventArgs("DataProjectName"));
                    PropertyChanged(this, new PropertyChangedEventArgs("BusinessProjectName"));
                    PropertyChanged(this, new PropertyChangedEventArgs("RestApiProjectName"));
                    PropertyChanged(this, new PropertyChangedEventArgs("DataProjectNameDisplay"));
                    PropertyChanged(this, new PropertyChangedEventArgs("BusinessProjectNameDisplay"));
                    PropertyChanged(this, new PropertyChangedEventArgs("WebProjectNameDisplay"));
                }
            }
        }

        private Boolean _userepository = false;
        public Boolean UseRepository
        {
            get { return (_userepository); }
            set { _userepository = value; }
        }


        private Boolean _useAspIdentity = false;
        public Boolean UseAspIdentity
        {
            get { return (_useAspIdentity); }
            set { _useAspIdentity = value; }
        }




        #endregion

        #region Public Properties Interface
        public WizardProjectType WizardProjectType
        {
            get { return WizardProjectType.AspCore2; }
        }

        /// <summary>
        /// This setter and the read-only Environment property share _environment. ProjectSettings
        /// received its own copy of the enum value at construction, so a later set does not reach
        /// it.
        /// </summary>
        public Enums.Environment CodeEnvironment
        {
            get { return this._environment; }
            set { this._environment = value; }
        }

        public License License
        {
            get { return this._license; }
        }

        #endregion

        #region Public Properties
        public Enums.Environment Environment
        {
            get { return _environment; }
        }

        public Enums.CodeLanguage eCodeLanguage
        {
            get { return _eCodeLanguage; }
        }
        #endregion

        #region Public Fields

        /// <summary>
        /// Keeps its default until GetProjectSettings(true) has run Initialize.
        /// </summary>
        public Enums.DataSourceType DataSourceType { get; private set; }

        #endregion

    }
}
