/*
 * Holds the values a new-microservice wizard binds to and turns them into project settings. The UI
 * sets ProjectName, SubFolder, ProjectRootFolder and MultiTierProject. Their setters raise
 * PropertyChanged for every derived property that depends on them, so bound labels refresh.
 * GetProjectSettings(true) runs UpdateSettings, which writes the sanitized name, general flags, a
 * linked microservice project and the BO/DAO output paths into the ProjectSettings built by the
 * constructor. GetProjectSettings(false) returns those settings as they stand.
 */
using System;
using System.Linq;
using System.ComponentModel;
using ValtaTo.Interfaces;
using ValtaTo.Common;
using System.IO;
using ValtaTo.DataSources.Common;

namespace ValtaTo.Common
{
    public sealed class WizardDataMicroservice : INotifyPropertyChanged, IWizardDataProject
    {
        /// <summary>
        /// CodeEnvironment is assigned before ProjectSettings is built, because the settings take
        /// that value. SubFolder starts as "~\\", so the working folder is the root folder itself.
        /// </summary>
        public WizardDataMicroservice(IProjectSettingParent parent,
            License license, Enums.Environment env, Enums.CodeLanguage eCodeLanguage, bool createSolutionFolder)
        {
            this.parent = parent;
            this.license = license;
            this.CodeEnvironment = env;
            this.codeLanguage = eCodeLanguage;
            this.createSolutionFolder = createSolutionFolder;
 
            settings = new ProjectSettings(parent, license, CodeEnvironment);

            subfolder = "~\\";
            projectRootFolder = parent.DefaultFolder;
        }

        /// <summary>
        /// The empty delegate lets every setter raise PropertyChanged with no null check, even when
        /// nothing is subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private string projectName;
        private string subfolder;
        private string projectRootFolder;
        private bool multiTierProject;
        private IProjectSettingParent parent;
        private IProjectSettings settings;
        private Enums.CodeLanguage codeLanguage;
        private bool createSolutionFolder;
        private License license;
        private Enums.Environment environment;
        private bool isNewSolution;
 
        /// <summary>
        /// Example: root C:\Src, SubFolder "~\\Apps" and name "Order Svc" give a working folder of
        /// C:\Src\Apps. With CreateSolutionFolder set, the full path becomes C:\Src\Apps\Order_Svc,
        /// which is then made relative to the root. Each call adds another linked project entry to
        /// the settings.
        /// </summary>
        private void UpdateSettings()
        {
            string fullpath = ProjectWorkingFolder + (CreateSolutionFolder ? @"\" + SafeProjectName : "");
            string relativePath = FilePathUtilities.GetRootRelativePath(fullpath, projectRootFolder);
            settings.ProjectName = SafeProjectName;
            settings.CodeLanguage = eCodeLanguage.ToString();

            IGeneralSettings gs = this.settings.GeneralSettings;
            gs.AutomaticallyModifyProjectConfigFiles = true;
            gs.AutomaticallyModifyProjectFiles = true;
            gs.GenerateInterfaceDefinitions = false;
            gs.GenerateRepositoryPattern = false;
            gs.GenerateInjectionAttributes = false;
            gs.GenerateSamples = false;

            // The linked project is built against the absolute root folder, while all of its file
            // paths below are root-relative.
            ILinkedProjectSettings microServiceProj = new LinkedProjectSettingsBase(projectRootFolder, LinkedProjectType.Microservice);
            this.settings.GeneralSettings.LinkedProjects.Add(microServiceProj);

            // s is the microservice project folder, named after the sanitized project name plus
            // ".Svc". The config files, the csproj and the namespace all hang off it.
            var s = relativePath + @"\" + SafeProjectName + ".Svc";

            microServiceProj.ProjectConfigFileName = s + @"\App.config";
            microServiceProj.ProjectDbConfigFileName = s + @"\generated.config"; 
            microServiceProj.ProjectFileName = s + @"\" + SafeProjectName + ".Svc.csproj"; 
            microServiceProj.ProjectFolder = s + @"\";
            microServiceProj.ProjectNamespace = SafeProjectName + ".Svc";
            microServiceProj.Generate = true;
            microServiceProj.ProjectFileNameRequired = true;
            microServiceProj.ConfigFileNameRequired = true;
 
            // Only the first data source gets BO and DAO preferences; any others are left
            // unchanged.
            IDataSource ds = this.settings.ListDataSources[0];
            // In multi-tier mode, business and data classes go into separate ".Business" and
            // ".Data" projects. These sit beside the ".Svc" folder under the same relative path,
            // each with its own csproj.
            if (MultiTierProject)
            {
                var businessFolder = relativePath + "\\" + BusinessProjectName;
                var daoFolder = relativePath + "\\" + DataProjectName;

                BOPreferences bo = ds.BOPreferences;
                bo.ClassNamespace = BusinessProjectName;
                bo.ClassOutputFilePath = businessFolder;
                bo.ClassOutputFolder = @"\Implementation";
                bo.InterfaceOutputFolder = @"\Interfaces";
                bo.ClassPrefix = "BO";
                bo.ProjectFileName = businessFolder + @"\" + BusinessProjectName + ".csproj";

                IDAOPreferences dao = ds.DAOPreferences;
                dao.ClassNamespace = DataProjectName;
                dao.ClassOutputFilePath = daoFolder;
                dao.ClassOutputFolder = @"\Implementation";
                dao.InterfaceOutputFolder = @"\Interfaces";
                dao.ClassPrefix = "DAO"; 
                dao.ProjectFileName = daoFolder + @"\" + DataProjectName + ".csproj";;
                dao.SPOutputFilePath = daoFolder + @"\scripts";
                dao.TblPrefixesToIgnore = "Tbl,Vw";
            }
            else
            {
                // Make best guess default instead of throw-away businessFolder and daoFolder 
                BOPreferences bo = ds.BOPreferences;
                // In single-tier mode, business and data classes live in subfolders of the service
                // project and point at the service's own csproj.
                bo.ClassNamespace = SafeProjectName + ".BusinessObjects";
                bo.ClassOutputFilePath = s + @"\" + "BusinessObjects";  //s here is ~/<project>/<project>.Svc/
                bo.ClassOutputFolder = @"\Implementation";
                bo.InterfaceOutputFolder = @"\Interfaces";
                bo.ClassPrefix = "BO";
                bo.ProjectFileName = s + @"\" + SafeProjectName + ".Svc.csproj";

                IDAOPreferences dao = ds.DAOPreferences;
                dao.ClassNamespace = SafeProjectName + ".DataObjects";
                dao.ClassOutputFilePath = s + @"\" + "DataObjects";  //s here is ~/<project>/<project>.Svc/
                dao.ClassOutputFolder = @"\Implementation";
                dao.InterfaceOutputFolder = @"\Interfaces";
                dao.ClassPrefix = "DAO";
                dao.ProjectFileName = s + @"\" + SafeProjectName + ".Svc.csproj"; 
                dao.SPOutputFilePath = s + @"\scripts";
                dao.TblPrefixesToIgnore = "Tbl,Vw";
            }
        }

        public IProjectSettings GetProjectSettings(bool configure)
        {
            if (configure)
            {
                UpdateSettings();
            }

            return settings;
        }

        public string ProjectName
        {
            get { return projectName; }
            set
            {
                // The name is capitalized first and then replaced by its sanitized form.
                // SafeProjectName reads the just-stored field, so ProjectName itself ends up
                // holding the safe value.
                projectName = value.UppercaseFirst();
                projectName = SafeProjectName;
                PropertyChanged(this, new PropertyChangedEventArgs("ProjectName"));
                // The display strings and the caption are all built from the name, so they are
                // re-announced too.
                PropertyChanged(this, new PropertyChangedEventArgs("DataProjectNameDisplay"));
                PropertyChanged(this, new PropertyChangedEventArgs("BusinessProjectNameDisplay"));
                PropertyChanged(this, new PropertyChangedEventArgs("MicroserviceProjectNameDisplay"));
                PropertyChanged(this, new PropertyChangedEventArgs("WizardCaption"));
            }
        }

        public string SafeProjectName
        {
            get
            {
                // Replacements run once, left to right. For example, "My-App..Core/x" becomes
                // "My_App.Core/x" and then "My_App.Corex". Because matches don't overlap, "..."
                // collapses to ".." rather than ".". An empty or null name yields "".
                var name = String.IsNullOrEmpty(ProjectName) ? "" : ProjectName.Replace(" ", "_");
                name = name.Replace("-", "_");
                name = name.Replace("..", ".");
                name = name.Replace("/", "");
                name = name.Replace("\\", "");
                return name;
            }
        }

        public string SubFolder
        {
            get { return subfolder; }
            set
            {
                // Values shorter than two characters, or not starting with "~\\", are ignored
                // silently: the old value stays and no event is raised.
                if (value.Length < 2) return;
                if (value.StartsWith("~\\") == false) return;
                subfolder = value;
                PropertyChanged(this, new PropertyChangedEventArgs("SubFolder"));
                PropertyChanged(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
            }
        }

        public string ProjectWorkingFolder
        {
            get
            {
                // This is a relative path from the ROOT of the PROJECT.
                string[] pathparts = new[] { projectRootFolder + @"\" + SubFolder.TrimStart(new[] { '~', '\\' }) };
                // TrimStart strips every leading '~' and '\', so "~\\Apps" becomes "Apps", which
                // is appended to the root. Uri needs an absolute root, and LocalPath returns it as
                // a Windows path. With the default "~\\", the result is the root plus a trailing
                // backslash.
                return new Uri(Path.Combine(pathparts)).LocalPath;
            }
        }

        public string ProjectRootFolder
        {
            get { return projectRootFolder; }
            set
            {
                projectRootFolder = value;
                PropertyChanged(this, new PropertyChangedEventArgs("ProjectRootFolder"));
                PropertyChanged(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
            }
        }
        public bool IsNewSolution
        {
            get { return isNewSolution; }
            set { isNewSolution = value; }
        }

        /// <summary>
        /// This decides whether UpdateSettings appends the project name as an extra folder under
        /// the working folder.
        /// </summary>
        public bool CreateSolutionFolder
        {
            get { return createSolutionFolder; }
            set { createSolutionFolder = value; }
        }

        public string DataProjectName
        {
            // With no name, only the suffix remains, for example ".Data".
            get { return String.IsNullOrEmpty(ProjectName) ? ".Data" : SafeProjectName + ".Data"; }
        }

        public string BusinessProjectName
        {
            get { return String.IsNullOrEmpty(ProjectName) ? ".Business" : SafeProjectName + ".Business"; }
        }

        public string MicroserviceProjectName
        {
            // This gets the name prefix only in multi-tier mode; otherwise it is ".Svc" even when
            // a name is set. UpdateSettings builds the service path from SafeProjectName directly
            // instead.
            get { return (!String.IsNullOrEmpty(ProjectName) && MultiTierProject) ? SafeProjectName + ".Svc" : ".Svc"; }
        }
  
   
        /// <summary>
        /// Unlike DataProjectName, this always prefixes the safe name, which may be empty.
        /// </summary>
        public string DataProjectNameDisplay
        {
            get
            {
                return @"Include " + SafeProjectName + @".Data";
            }
        }

        public string BusinessProjectNameDisplay
        {
            get
            {
                return @"Include " + SafeProjectName + @".Business";
            }
        }

        public string MicroserviceProjectNameDisplay
        {
            get
            {
                return @"Include " + SafeProjectName + @".Svc";
            }
        }

        public string WizardCaption { get { return "New Linked Project: " + SafeProjectName + " [Microservice]"; } }

        /// <summary>
        /// The wizard is offered only for trial or professional licenses.
        /// </summary>
        public bool IsWizardAvailable
        {
            get { return (license.IsTrial || license.IsProfessional); }
        }

        public bool MultiTierProject
        {
            get { return multiTierProject; }
            // Toggling tiers changes MicroserviceProjectName, so every name and display property
            // is re-announced.
            set
            {
                multiTierProject = value;
                PropertyChanged(this, new PropertyChangedEventArgs("MultiTierProject"));
                PropertyChanged(this, new PropertyChangedEventArgs("DataProjectName"));
                PropertyChanged(this, new PropertyChangedEventArgs("BusinessProjectName"));
                PropertyChanged(this, new PropertyChangedEventArgs("MicroserviceProjectName"));
                PropertyChanged(this, new PropertyChangedEventArgs("DataProjectNameDisplay"));
                PropertyChanged(this, new PropertyChangedEventArgs("BusinessProjectNameDisplay"));
                PropertyChanged(this, new PropertyChangedEventArgs("MicroserviceProjectNameDisplay"));
            }
        }

        public WizardProjectType WizardProjectType { get { return WizardProjectType.Microservice; } }

        /// <summary>
        /// CodeEnvironment and Environment read the same field; only CodeEnvironment can change it.
        /// </summary>
        public Enums.Environment CodeEnvironment
        {
            get { return environment; }
            set { environment = value; }
        }

        public License License { get { return license; } }

        public Enums.Environment Environment { get { return environment; } }

        /// <summary>
        /// This value feeds settings.CodeLanguage as its enum name string in UpdateSettings.
        /// </summary>
        public Enums.CodeLanguage eCodeLanguage { get { return codeLanguage; } }
    }
}
