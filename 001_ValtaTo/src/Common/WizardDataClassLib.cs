/*
 * Holds the state a wizard collects for a new class-library linked project and turns it into
 * project settings. The constructor builds a ProjectSettings from the parent, license and
 * environment and seeds the folder defaults. The name, sub-folder and root setters store the input
 * and raise PropertyChanged for each value derived from it. GetProjectSettings(true) then reads
 * the sanitized name and working folder to write general, linked-project, business-object and
 * data-object paths into that one shared settings object.
 */
using ValtaTo;
using ValtaTo.Common;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;
using System;
using System.ComponentModel;
using System.IO;

namespace ValtaTo.Common
{
    public sealed class WizardDataClassLib : INotifyPropertyChanged, IWizardDataProject
    {
        private string _ProjectName;
        private string _SubFolder;
        private string _ProjectRootFolder;
        private IProjectSettingParent _Parent;
        /// <summary>
        /// Built once in the constructor and returned by GetProjectSettings; SetProjectDefaults
        /// overwrites its values in place rather than replacing the object.
        /// </summary>
        private IProjectSettings _currentProjectSettings = null;
        private Enums.CodeLanguage _CodeLanguage;
        private bool _CreateSolutionFolder;
        private License _License;
        private Enums.Environment _Environment;
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _IsNewSolution = false;

        public WizardDataClassLib(IProjectSettingParent parent, License license, Enums.Environment env, Enums.CodeLanguage eCodeLanguage, bool createSolutionFolder)
        {
            _Parent = parent;
            _License = license;
            _Environment = env;
            _CodeLanguage = eCodeLanguage;
            _CreateSolutionFolder = createSolutionFolder;
            _currentProjectSettings = new ProjectSettings(_Parent, _License, _Environment);

            // set defaults
            _SubFolder = "~\\";
            // SubFolder starts as "~\" so the working folder is the root itself until the user
            // picks a sub-folder.
            _ProjectRootFolder = _Parent.DefaultFolder;
        }

        private void SetProjectDefaults()
        {
            // When a solution folder will be created, the project sits one level deeper, e.g.
            // working folder C:\Work and name MyLib give C:\Work\MyLib; the result of
            // GetRootRelativePath prefixes every project path set below.
            string projectWorkingFolderWithClassLibName = ProjectWorkingFolder + (_CreateSolutionFolder ? @"\" + SafeProjectName : @"");
            string relPath = FilePathUtilities.GetRootRelativePath(projectWorkingFolderWithClassLibName, _ProjectRootFolder);

            _currentProjectSettings.ProjectName = SafeProjectName;
            _currentProjectSettings.CodeLanguage = eCodeLanguage.ToString();

            //==================================
            // General Settings Defaults
            IGeneralSettings currentGeneralSettings = _currentProjectSettings.GeneralSettings;
            currentGeneralSettings.AutomaticallyModifyProjectConfigFiles = true;
            currentGeneralSettings.AutomaticallyModifyProjectFiles = true;
            currentGeneralSettings.GenerateInterfaceDefinitions = false;
            currentGeneralSettings.GenerateRepositoryPattern = false;
            currentGeneralSettings.GenerateInjectionAttributes = false;
            currentGeneralSettings.GenerateSamples = false;

            //==================================
            // Configure Class Lib Paths
            ILinkedProjectSettings classLibLinkedProjectSettings = new LinkedProjectSettingsBase(_ProjectRootFolder, LinkedProjectType.ClassLib);

            // add to current runtime linked project list
            _currentProjectSettings.GeneralSettings.LinkedProjects.Add(classLibLinkedProjectSettings);

            // set paths
            string projectRootPath = relPath + "\\" + SafeProjectName;
            // The ClassLib entry created and appended to LinkedProjects above is new on every
            // configured call, so each GetProjectSettings(true) call adds one more entry. With
            // relPath R and name MyLib these become R\MyLib\App.config, R\MyLib\generated.config
            // and R\MyLib\MyLib.csproj.
            classLibLinkedProjectSettings.ProjectConfigFileName = projectRootPath + "\\App.config";
            classLibLinkedProjectSettings.ProjectDbConfigFileName = projectRootPath + "\\generated.config";
            classLibLinkedProjectSettings.ProjectFileName = projectRootPath + @"\" + SafeProjectName + ".csproj";
            classLibLinkedProjectSettings.ProjectFolder = projectRootPath + "\\";
            classLibLinkedProjectSettings.ProjectNamespace = SafeProjectName ?? "";
            classLibLinkedProjectSettings.Generate = true;
            classLibLinkedProjectSettings.ProjectFileNameRequired = true;
            classLibLinkedProjectSettings.ConfigFileNameRequired = true;

            // reset project defaults
            IDataSource currentDataSource = _currentProjectSettings.ListDataSources[0];
            // Index 0 assumes the settings already hold at least one data source; its BO and DAO
            // preferences point at the same .csproj as the linked project, with output paths under
            // the project folder.
            BOPreferences currentBoPreferences = currentDataSource.BOPreferences;
            currentBoPreferences.ClassNamespace = SafeProjectName + ".BusinessObjects";
            currentBoPreferences.ClassOutputFilePath = projectRootPath + @"\BusinessObjects";
            currentBoPreferences.ClassOutputFolder = @"\Implementation";
            currentBoPreferences.InterfaceOutputFolder = @"\Interfaces";
            currentBoPreferences.ClassPrefix = "BO";
            currentBoPreferences.ProjectFileName = projectRootPath + "\\" + SafeProjectName + ".csproj";

            IDAOPreferences currentDaoPreferences = currentDataSource.DAOPreferences;
            currentDaoPreferences.ClassNamespace = SafeProjectName + ".DataObjects";
            currentDaoPreferences.ClassOutputFilePath = projectRootPath + @"\DataObjects";
            currentDaoPreferences.ClassOutputFolder = @"\Implementation";
            currentDaoPreferences.InterfaceOutputFolder = @"\Interfaces";
            currentDaoPreferences.ClassPrefix = "DAO";
            currentDaoPreferences.ProjectFileName = projectRootPath + "\\" + SafeProjectName + ".csproj";
            currentDaoPreferences.SPOutputFilePath = projectRootPath + @"\scripts";
            currentDaoPreferences.TblPrefixesToIgnore = @"Tbl,Vw";
        }

        /// <summary>
        /// With configure false the settings come back exactly as last set; with true every default
        /// in SetProjectDefaults is reapplied, overwriting any edits made to those fields since.
        /// </summary>
        public IProjectSettings GetProjectSettings(bool configure)
        {
            if (configure)
                this.SetProjectDefaults();

            return _currentProjectSettings;
        }

        public string ProjectName
        {
            get { return _ProjectName; }
            set
            {
                // The raw value is stored first because SafeProjectName reads it through the
                // ProjectName getter; the second assignment then stores the sanitized form, so
                // after any set the getter returns the safe name.
                _ProjectName = value.UppercaseFirst();
                _ProjectName = SafeProjectName;
                // Each name raised depends on the project name, e.g. WizardCaption is built from
                // SafeProjectName, so bindings to them refresh as well.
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

        public string SafeProjectName
        {
            get
            {
                // A null or empty name gives "". The replacements run in order, e.g. "My lib-2/x"
                // becomes "My_lib_2x"; the ".." step is a single pass, so "A...b" becomes "A..b".
                string strsafeProjectName = string.IsNullOrEmpty(ProjectName) ? "" : ProjectName.Replace(" ", "_");
                strsafeProjectName = strsafeProjectName.Replace("-", "_");
                strsafeProjectName = strsafeProjectName.Replace("..", ".");
                strsafeProjectName = strsafeProjectName.Replace("/", "");
                strsafeProjectName = strsafeProjectName.Replace(@"\", "");
                return strsafeProjectName;
            }
        }

        public string SubFolder
        {
            get { return _SubFolder; }
            set
            {
                // Only values starting with "~\" are accepted; anything else, e.g. "src", is
                // ignored with no notification and the previous sub-folder stays.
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

        public string ProjectWorkingFolder
        {
            // Strips leading '~' and '\' characters from SubFolder and appends the rest to the
            // root, e.g. root C:\Work with "~\src" gives C:\Work\src; the Uri constructor throws
            // if the combined text is not an absolute path.
            get { return new Uri(Path.Combine(new string[] { _ProjectRootFolder + @"\" + SubFolder.TrimStart(new char[] { '~', '\\' })})).LocalPath; }
        }

        public string ProjectRootFolder
        {
            get { return _ProjectRootFolder; }
            set
            {
                // Stored without checks; ProjectWorkingFolder is recomputed from it on every read,
                // hence the second notification.
                _ProjectRootFolder = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectRootFolder"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
                }
            }
        }

        public bool IsNewSolution
        {
            get { return _IsNewSolution; }
            set { _IsNewSolution = value; }
        }

        /// <summary>
        /// Read by SetProjectDefaults and by WizardWriterClassLib.WriteProject to decide whether
        /// the project gets its own folder under the working folder.
        /// </summary>
        public bool CreateSolutionFolder
        {
            get { return _CreateSolutionFolder; }
            set { _CreateSolutionFolder = value; }
        }

        public string ClassLibProjectName
        {
            get { return SafeProjectName; }
        }

        public string WizardCaption
        {
            get { return "New Linked Project: " + SafeProjectName + " [Class Library]"; }
        }

        public bool IsWizardAvailable
        {
            // The wizard is offered only for trial or professional licenses.
            get { return _License.IsTrial || _License.IsProfessional; }
        }

        public WizardProjectType WizardProjectType
        {
            get { return WizardProjectType.ClassLib; }
        }

        /// <summary>
        /// Shares _Environment with Environment, so setting it changes both; the ProjectSettings
        /// built in the constructor keeps the environment it was given.
        /// </summary>
        public Enums.Environment CodeEnvironment
        {
            get { return _Environment; }
            set { _Environment = value; }
        }

        public License License
        {
            get { return _License; }
        }

        public Enums.Environment Environment
        {
            get { return _Environment; }
        }

        /// <summary>
        /// SetProjectDefaults writes this into the settings as its ToString() name.
        /// </summary>
        public Enums.CodeLanguage eCodeLanguage
        {
            get { return _CodeLanguage; }
        }
    }
}
