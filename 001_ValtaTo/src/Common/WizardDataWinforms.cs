/*
 * Collects the inputs of a wizard for a new Winforms linked project and turns them into an
 * IProjectSettings object. The constructor builds the settings from the parent, license and
 * environment and takes the parent's default folder as root. Bound UI then sets ProjectName,
 * SubFolder and ProjectRootFolder, and each setter raises PropertyChanged for itself and for the
 * computed properties that depend on it. GetProjectSettings(true) runs ConfigureProject, which
 * derives every path, namespace and prefix from SafeProjectName and the folder values current at
 * that moment, so it has to come after the name and folders are set.
 */
using ValtaTo.Interfaces;
using System;
using System.ComponentModel;
using System.IO;

namespace ValtaTo.Common
{
    public sealed class WizardDataWinforms : INotifyPropertyChanged, IWizardDataProject
    {
        private string _ProjectName;
        private string _SubFolder;
        private string _ProjectRootFolder;

        private IProjectSettingParent _projectmgr;
        private IProjectSettings _settings;
        private Enums.CodeLanguage _eCodeLanguage;
        private bool _createSolutionFolder;
        private License _license;
        private Enums.Environment _eEnvironment;

        public event PropertyChangedEventHandler PropertyChanged;

        public WizardDataWinforms(IProjectSettingParent parent, License license, Enums.Environment env, Enums.CodeLanguage eCodeLanguage, bool createSolutionFolder)
        {
            _projectmgr = parent;
            _license = license;
            _eEnvironment = env;
            _eCodeLanguage = eCodeLanguage;
            _createSolutionFolder = createSolutionFolder;

            // The settings object is built once here with the constructor's environment; later
            // changes to CodeEnvironment do not reach it.
            _settings = new ProjectSettings(_projectmgr, _license, _eEnvironment);
            // The "~\" default means no subfolder: ProjectWorkingFolder trims it away and resolves
            // to the root folder itself.
            _SubFolder = "~\\";
            _ProjectRootFolder = _projectmgr.DefaultFolder;
        }

        /// <summary>
        /// Fills the settings for one Winforms project. Each call passes another new linked project
        /// to LinkedProjects.Add, so repeated calls with configure true add more than one.
        /// </summary>
        private void ConfigureProject()
        {
            // With a solution folder the project sits one level deeper, e.g. working folder
            // C:\Work\Apps and name Demo give C:\Work\Apps\Demo; without it the working folder is
            // used as is.
            string projectfolder = ProjectWorkingFolder + (_createSolutionFolder ? "\\" + SafeProjectName : "");
            string relativePath = FilePathUtilities.GetRootRelativePath(projectfolder, _ProjectRootFolder);

            _settings.ProjectName = SafeProjectName;
            _settings.CodeLanguage = _eCodeLanguage.ToString();
            IGeneralSettings g = _settings.GeneralSettings;
            g.AutomaticallyModifyProjectConfigFiles = true;
            g.AutomaticallyModifyProjectFiles = true;
            g.GenerateInterfaceDefinitions = false;
            g.GenerateRepositoryPattern = false;
            g.GenerateInjectionAttributes = false;
            g.GenerateSamples = true;

            ILinkedProjectSettings newProject;

            newProject = new LinkedProjectSettingsBase(_ProjectRootFolder, LinkedProjectType.Winf);

            _settings.GeneralSettings.LinkedProjects.Add(newProject);
            // The project, config and output paths below all hang off this root, so with name Demo
            // the project file becomes <relativePath>\Demo\Demo.csproj and the BO and DAO classes
            // go under its BusinessObjects and DataObjects folders.
            string projectroot = relativePath + "\\" + SafeProjectName;
            newProject.ProjectConfigFileName = projectroot + "\\App.config";
            newProject.ProjectDbConfigFileName = projectroot + "\\generated.config";
            newProject.ProjectFileName = projectroot + "\\" + SafeProjectName + ".csproj";
            newProject.ProjectFolder = projectroot + "\\";
            newProject.ProjectNamespace = SafeProjectName ?? "";
            newProject.Generate = true;
            newProject.ProjectFileNameRequired = true;
            newProject.ConfigFileNameRequired = true;
            
            // Assumes the settings already hold at least one data source; only the first one gets
            // the BO and DAO preferences.
            IDataSource ds = _settings.ListDataSources[0];
            DataSources.Common.BOPreferences bo = ds.BOPreferences;
            bo.ClassNamespace = SafeProjectName + ".BusinessObjects";
            bo.ClassOutputFilePath = projectroot + "\\BusinessObjects";
            bo.ClassOutputFolder = "\\Implementation";
            bo.InterfaceOutputFolder = "\\Interfaces";
            bo.ClassPrefix = "BO";
            bo.ProjectFileName = projectroot + "\\" + SafeProjectName + ".csproj";

            IDAOPreferences dao = ds.DAOPreferences;
            dao.ClassNamespace = SafeProjectName + ".DataObjects";
            dao.ClassOutputFilePath = projectroot + "\\DataObjects";
            dao.ClassOutputFolder = "\\Implementation";
            dao.InterfaceOutputFolder = "\\Interfaces";
            dao.ClassPrefix = "DAO";
            dao.ProjectFileName = projectroot + "\\" + SafeProjectName + ".csproj";
            dao.SPOutputFilePath = projectroot + "\\scripts";
            dao.TblPrefixesToIgnore = "Tbl,Vw";
        }

        /// <summary>
        /// Passing false returns the settings as they stand, without setting paths or adding a
        /// linked project.
        /// </summary>
        public IProjectSettings GetProjectSettings(bool configure)
        {
            if (configure)
                ConfigureProject();

            return _settings;
        }

        public string ProjectName
        {
            get { return _ProjectName; }
            set
            {
                // The field is written twice: first the capitalized value, then SafeProjectName,
                // which reads this field back, so the stored name is already sanitized; e.g. "My
                // app-v2" is kept as "My_app_v2".
                _ProjectName = value.UppercaseFirst();
                _ProjectName = SafeProjectName;
                // WizardCaption and the display names are raised along with the name so bound
                // controls reread values computed from it.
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
        /// Computed on each read: a null name gives an empty string, spaces and hyphens become
        /// underscores, and slashes and backslashes are dropped so the name adds no path levels.
        /// Each Replace is a single pass, so a run of four dots only shrinks to two.
        /// </summary>
        public string SafeProjectName
        {
            get
            {
                string mElements;
                mElements = ProjectName == null ? "" : ProjectName.Replace(" ", "_");
                mElements = mElements.Replace("-", "_");
                mElements = mElements.Replace("..", ".");
                mElements = mElements.Replace("/", "");
                mElements = mElements.Replace("\\", "");

                return mElements;
            }
        }
        public string SubFolder
        {
            get { return _SubFolder; }
            set
            {
                // Values not starting with "~\" are ignored without raising PropertyChanged; a
                // null value throws on the Length check.
                if (value.Length < 2 || !value.StartsWith("~\\"))
                    return;
                
                _SubFolder = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SubFolder"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
                }
            }
        }
        
        public string ProjectWorkingFolder
        {
            get
            {
                // TrimStart removes every leading '~' and '\' character, so "~\Apps\One" with root
                // C:\Work yields C:\Work\Apps\One, and the default "~\" yields C:\Work\.
                string[] tmp = new string[1] {
                    ProjectRootFolder + @"\" + SubFolder.TrimStart(new char[2] { '~', '\\'}),
                };

                // Path.Combine over one element returns it unchanged; the Uri round trip turns it
                // into a local path and throws UriFormatException if the combined value is not an
                // absolute path.
                return (new Uri(Path.Combine(tmp))).LocalPath;
            }
        }

        public string ProjectRootFolder {
            get => _ProjectRootFolder;
            set {
                _ProjectRootFolder = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectRootFolder"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
                }
            }
        }

        private bool _IsNewSolution;
        public bool IsNewSolution { get => _IsNewSolution;
            set => _IsNewSolution = value;
        }

        /// <summary>
        /// ConfigureProject reads this only when it runs, and the setter raises no PropertyChanged.
        /// </summary>
        public bool CreateSolutionFolder { get => _createSolutionFolder;
            set => _createSolutionFolder = value;
        }

        public string WebformsProjectName => SafeProjectName;

        public string WizardCaption => $"New Linked Project: {SafeProjectName} [Winforms]";

        /// <summary>
        /// Any one of the trial, professional or standard license flags makes the wizard available.
        /// </summary>
        public bool IsWizardAvailable => License.IsTrial || License.IsProfessional || License.IsStandard;

        public WizardProjectType WizardProjectType => WizardProjectType.Winf;

        /// <summary>
        /// Shares its backing field with Environment, so setting it changes both.
        /// </summary>
        public Enums.Environment CodeEnvironment { get => _eEnvironment;
            set => _eEnvironment = value;
        }

        public License License => _license;

        public Enums.Environment Environment => _eEnvironment;

        public Enums.CodeLanguage eCodeLanguage => _eCodeLanguage;
    }
}
