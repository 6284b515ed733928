/*
 * Collects a user's answers in a new-project wizard for a multi-tier WCF solution and turns them
 * into an IProjectSettings object. The name and folder setters raise PropertyChanged so bound UI
 * can refresh. The Data, Business, Wcf, Web and Wpf project names are all derived from
 * SafeProjectName. GetProjectSettings(true) runs SetupProjectSettings, which fills the
 * business-object and data-access preferences of the first data source and appends one
 * linked-project entry for each enabled Wcf, Web or Wpf flag. Set the name, folders and flags
 * before that call, because the paths are built from them at that moment.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.Common {
    public sealed class WizardDataWcf : INotifyPropertyChanged, IWizardDataProject { 

        #region Setup
        #region Private Instance Fields
        private string m_sProjectName;
        private string m_sSubFolder;
        private string m_sRootFolder;
        /// <summary>
        /// Wcf linking is on by default and Web and Wpf are off; SetupProjectSettings adds one
        /// linked project for each of these flags that is true.
        /// </summary>
        private bool m_bMultiWcfProject = true;
        private bool m_bMultiWebProject = false;
        private bool m_bMultiWpfProject = false;

        private IProjectSettingParent m_settingsParent;
        private IProjectSettings m_projectSettings;
        private Enums.CodeLanguage m_codeLanguage;

        private bool m_createSolutionFolder = false;
        /// <summary>
        /// m_codeEnvironment has no access modifier, so it is private; it backs both
        /// CodeEnvironment and Environment.
        /// </summary>
        private License m_licenseInfo;Enums.Environment m_codeEnvironment;
        private bool m_bIsNewSolution = false;
        private Enums.DataSourceType m_eDataSourceType;
        #endregion

        #region Constructors
        public WizardDataWcf(IProjectSettingParent parent, License license
                                , Enums.Environment env
                                , Enums.CodeLanguage eCodeLanguage
                                , bool createSolutionFolder) {
            m_settingsParent = parent;
            m_licenseInfo = license;
            m_codeEnvironment = env;
            m_codeLanguage = eCodeLanguage;
         
            m_createSolutionFolder = createSolutionFolder;

            // The settings object is created once, here, and every GetProjectSettings call returns
            // this same instance, so each setup run writes into it again.
            m_projectSettings = new ProjectSettings(m_settingsParent, m_licenseInfo, m_codeEnvironment);

            // With the default subfolder "~\\", ProjectWorkingFolder equals the root folder until
            // the user picks a subfolder.
            m_sSubFolder = ("~\\");
            m_sRootFolder = m_settingsParent.DefaultFolder;
        }
        #endregion
        #endregion

        #region Public Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Public Methods

        #region IWizardData Implementation

        /// <summary>
        /// Sets all project level settings from the data supplied by the user.
        /// </summary>
        private void SetupProjectSettings() {

            /*********************************/
            /* Collect data supplied by user */
            /*********************************/

            // Build full path to project folder where project will be stored.
            var projectFolder = ProjectWorkingFolder + (m_createSolutionFolder ? "\\" + SafeProjectName : "");

            // Determine the relative path to root from the msln wrapper.
            var strRootRelativeFolder = FilePathUtilities.GetRootRelativePath(projectFolder, ProjectRootFolder);

            var linkBOType = false; // signify whether main BO is linked type

            /*****************************************/
            /* Start setting up project setting data */
            /*****************************************/

            m_projectSettings.ProjectName = SafeProjectName;
            // The language is stored as the enum member's name string.
            m_projectSettings.CodeLanguage = eCodeLanguage.ToString();


            var sts = m_projectSettings.GeneralSettings; // set general settings
            sts.AutomaticallyModifyProjectConfigFiles = true;  // TRUE: enable CT to automatically modify the project config file. (such as adding DbContext or auto adding new file(s) to project).
            sts.AutomaticallyModifyProjectFiles = true;   //      TRUE: enable CT to automatically modify project file (ie csproj, xml ...etc)
            sts.GenerateUnitOfWorkPattern = true;
            sts.GenerateSamples = true;

            /*****************************/
            /* Setup data source objects */
            /*****************************/

            var oSource = m_projectSettings.ListDataSources[0]; // get first datasource; only 1 assumed upon creation of Project

            // This is the only place DataSourceType is assigned, so it keeps its default value
            // until setup first runs.
            DataSourceType = oSource.DataSourceType;

            // Project paths are built relative to the root. With a relative folder R and a project
            // named Shop, the business project folder is R\Shop.Business and its project file is
            // R\Shop.Business\Shop.Business.csproj.
            var strBOProjPath = strRootRelativeFolder + "\\" + BusinessProjectName;
            var strDaoProjPath = strRootRelativeFolder + "\\" + DataProjectName;

            BOPreferences obop = oSource.BOPreferences;
            obop.ClassNamespace = BusinessProjectName;
            obop.ClassOutputFilePath = strBOProjPath;
            obop.ClassOutputFolder = "\\Implementation";
            obop.InterfaceOutputFolder = "\\Interfaces";  // BO subnamespace + this folder value
            obop.ClassPrefix = "BO";
            obop.ProjectFileName = strBOProjPath + "\\" + BusinessProjectName + ".csproj";

            IDAOPreferences odaop = oSource.DAOPreferences;
            odaop.ClassNamespace = DataProjectName;
            odaop.ClassOutputFilePath = strDaoProjPath;
            odaop.ClassOutputFolder = "\\Implementation";
            odaop.InterfaceOutputFolder = "\\Interfaces";
            odaop.ClassPrefix = "DAO";
            odaop.ProjectFileName = strDaoProjPath + "\\" + DataProjectName + ".csproj";
            odaop.SPOutputFilePath = strDaoProjPath + "\\scripts";
            odaop.TblPrefixesToIgnore = "Tbl";

            if (MultiWcfProject) { // generate folder/file for Wcf Project
                // The flag is set in the Wcf block, which runs before the Web and Wpf blocks.
                // Because of that order, when Wcf is enabled the Web and Wpf projects get no
                // generated.config of their own.
                linkBOType = true;
                ILinkedProjectSettings inetsLinkWcf = new LinkedProjectSettingsWcf(ProjectRootFolder);
                m_projectSettings.GeneralSettings.LinkedProjects.Add(inetsLinkWcf);
                var strWcfProjPath = strRootRelativeFolder + "\\" + WcfProjectName;

                inetsLinkWcf.Generate = true;
                inetsLinkWcf.ProjectConfigFileName = strWcfProjPath + "\\Web.config";
                inetsLinkWcf.ProjectFileName = strWcfProjPath + "\\" + WcfProjectName + ".csproj";
                inetsLinkWcf.ProjectFolder = strWcfProjPath + "\\";
                inetsLinkWcf.ProjectNamespace = WcfProjectName;

                // The cast reaches the Wcf-only members of the object created above.
                var inetWcf = (LinkedProjectSettingsWcf)inetsLinkWcf;
                inetWcf.WcfSingleService = true;
                // Dots become underscores first, so a project named Shop.Api gets the service name
                // Shop_ApiService.
                inetWcf.WcfSingleServiceName = SafeWcfName + "Service";
                inetsLinkWcf.ProjectDbConfigFileName = strWcfProjPath + "\\generated.config";
            }

            if (MultiWebProject) { // Generate Web Project
                ILinkedProjectSettings inetsLinkWeb = new LinkedProjectSettingsBase(ProjectRootFolder, LinkedProjectType.Webf);
                m_projectSettings.GeneralSettings.LinkedProjects.Add(inetsLinkWeb);
                var strWebProjPath = strRootRelativeFolder + "\\" + WebProjectName;

                inetsLinkWeb.Generate = true;
                inetsLinkWeb.ProjectConfigFileName = strWebProjPath + "\\Web.config";
                inetsLinkWeb.ProjectFileName = strWebProjPath + "\\" + WebProjectName + ".csproj";
                inetsLinkWeb.ProjectFolder = strWebProjPath + "\\";
                inetsLinkWeb.ProjectNamespace = WebProjectName;
                // This is null when the Wcf project was generated, so that only the Wcf project
                // receives generated.config.
                inetsLinkWeb.ProjectDbConfigFileName = linkBOType ? null : strWebProjPath + "\\generated.config";
            }

            if (MultiWpfProject) { // Generate WPF Project
                ILinkedProjectSettings inetsLinkWpf = new LinkedProjectSettingsWpf(ProjectRootFolder);
                m_projectSettings.GeneralSettings.LinkedProjects.Add(inetsLinkWpf);
                var strWpfProjPath = strRootRelativeFolder + "\\" + WpfProjectName;

                inetsLinkWpf.Generate = true;
                inetsLinkWpf.ProjectConfigFileName = strWpfProjPath + "\\App.config";
                inetsLinkWpf.ProjectFileName = strWpfProjPath + "\\" + WpfProjectName + ".csproj";
                inetsLinkWpf.ProjectFolder = strWpfProjPath + "\\";
                inetsLinkWpf.ProjectNamespace = WpfProjectName;
                inetsLinkWpf.ProjectDbConfigFileName = linkBOType ? null : strWpfProjPath + "\\generated.config";
            }
        }

        /// <summary>
        /// When configure is true, setup runs again and appends new linked-project entries to the
        /// list. When it is false, the settings are returned as they stand.
        /// </summary>
        public IProjectSettings GetProjectSettings(bool configure) {
            if (configure) {
                SetupProjectSettings();
            }
            return m_projectSettings;
        }

        public bool MultiWcfProject {
            get { return m_bMultiWcfProject; }
            set { m_bMultiWcfProject = value; }
        }
        /// <summary>
        /// MultiWcfProject can be set if the Code Trigger License supports it.
        /// Code Trigger Professional or Trial License is required to
        /// activate this feature.
        /// </summary>
        public bool IsMultiWcfProjectAvailable {
            // This checks the license flags on the project settings, while IsWizardAvailable reads
            // the License object directly.
            get { return m_projectSettings.IsProfessionalLicense || m_projectSettings.IsTrialLicense; }
        }

        public bool MultiWebProject {
            get { return m_bMultiWebProject; }
            set { m_bMultiWebProject = value; }
        }

        public bool MultiWpfProject {
            get { return m_bMultiWpfProject; }
            set { m_bMultiWpfProject = value; }
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Project Name
        /// </summary>
        /// <value>string</value>
        public string ProjectName {
            get { return m_sProjectName; }
            // The raw value is stored first so that SafeProjectName, which reads ProjectName,
            // cleans the new name; the cleaned result then overwrites it. The extra notifications
            // refresh every label and caption built from the name.
            set {
                // uppercase first character
                m_sProjectName = value.UppercaseFirst();
                // sanitize input
                m_sProjectName = SafeProjectName;

                if (PropertyChanged != null) {
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectName"));
                    PropertyChanged(this, new PropertyChangedEventArgs("DataProjectNameDisplay"));
                    PropertyChanged(this, new PropertyChangedEventArgs("BusinessProjectNameDisplay"));
                    PropertyChanged(this, new PropertyChangedEventArgs("WpfProjectNameDisplay"));
                    PropertyChanged(this, new PropertyChangedEventArgs("WebProjectNameDisplay"));
                    PropertyChanged(this, new PropertyChangedEventArgs("WcfProjectNameDisplay"));
                    PropertyChanged(this, new PropertyChangedEventArgs("WizardCaption"));
                }
            }
        }

        /// <summary>
        /// Used to make sure project name is valid
        /// </summary>
        public string SafeProjectName {
            get {
                // For example, "Web App-1" becomes "Web_App_1" and "a/b\c" becomes "abc". A null
                // or empty name gives an empty string.
                var result = string.IsNullOrEmpty(ProjectName) ? "" : ProjectName.Replace(" ", "_");
                result = result.Replace("-", "_");
                result = result.Replace("..", ".");
                result = result.Replace("/", "");
                result = result.Replace(@"\", "");
                return result;
            }
        }

        public string SubFolder {
            get { return m_sSubFolder; }
            set {
                // A value that does not start with "~\\" is ignored, with no event raised. A null
                // value throws on the Length access.
                if (value.Length >= 2 && value.StartsWith("~\\")) {
                    m_sSubFolder = value;
                    if (PropertyChanged != null) {
                        PropertyChanged(this, new PropertyChangedEventArgs("SubFolder"));
                        PropertyChanged(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
                    }
                }
            }
        }

        public string ProjectWorkingFolder {
            // Leading tildes and backslashes are trimmed from SubFolder, and the rest is appended
            // to the root. Path.Combine with one element returns that element unchanged, and
            // Uri.LocalPath yields the local path. With root C:\Src and subfolder ~\Apps the
            // result is C:\Src\Apps. The root must be an absolute path, or the Uri constructor
            // throws.
            get { return new Uri(Path.Combine(new string[] { ProjectRootFolder + "\\" + SubFolder.TrimStart('~', '\\') })).LocalPath; }
        }

        public string ProjectRootFolder {
            get { return m_sRootFolder; }
            set {
                // Changing the root also changes ProjectWorkingFolder, hence the second
                // notification.
                m_sRootFolder = value;
                if (PropertyChanged != null) {
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectRootFolder"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectWorkingFolder"));
                }
            }
        }

        public bool IsNewSolution {
            get { return m_bIsNewSolution; }
            set { m_bIsNewSolution = value; }
        }

        /// <summary>
        /// Specify if BO, DO and scripts folder are created in a SLN folder or not
        /// </summary>
        public bool CreateSolutionFolder {
            // SetupProjectSettings reads this when it builds the project folder; when it is true,
            // SafeProjectName is appended as a subfolder of the working folder. The setter raises
            // no event.
            get { return m_createSolutionFolder; }
            set { m_createSolutionFolder = value; }
        }

        public string DataProjectName {
            get {
                // With an empty name only the suffix remains, which is what SafeProjectName +
                // ".Data" would give anyway.
                if (string.IsNullOrEmpty(ProjectName)) {
                    return ".Data";
                }
                else {
                    return SafeProjectName + ".Data";
                }
            }
        }
        public string BusinessProjectName {
            get {
                if (string.IsNullOrEmpty(ProjectName)) {
                    return ".Business";
                }
                else {
                    return SafeProjectName + ".Business";
                }
            }
        }

        // these are used by the UI displays
        public string DataProjectNameDisplay {
            // These labels are recomputed on each read, and the ProjectName setter raises their
            // change events.
            get { return "Include " + SafeProjectName + ".Data"; }
        }
        public string BusinessProjectNameDisplay {
            get { return "Include " + SafeProjectName + ".Business"; }
        }

        public string WpfProjectNameDisplay {
            get { return "Include " + SafeProjectName + ".Wpf"; }
        }
        public string WebProjectNameDisplay {
            get { return "Include " + SafeProjectName + ".Web"; }
        }
        public string WcfProjectNameDisplay {
            get { return "Include " + SafeProjectName + ".Wcf"; }
        }

        /// <summary>
        /// There is no empty-name branch here; an empty name gives ".Wcf", just like the other
        /// derived names.
        /// </summary>
        public string WcfProjectName {
            get { return SafeProjectName + ".Wcf"; }
        }
        public string WebProjectName {
            get { return SafeProjectName + ".Web"; }
        }
        public string WpfProjectName {
            get { return SafeProjectName + ".Wpf"; }
        }
        public string SafeWcfName {
            get {
                return SafeProjectName.Replace(".", "_");
            }
        }

        public string WizardCaption {
            get {
                return "New Linked Project: " + SafeProjectName + " [Wcf Multi-Tier]";  
            }
        }

        public bool IsWizardAvailable {
            // This reads the License passed to the constructor, so a null license throws here.
            get { return m_licenseInfo.IsTrial || m_licenseInfo.IsProfessional; }
        }

        public Enums.Environment CodeEnvironment {
            // This shares its field with Environment. Setting it does not update the
            // ProjectSettings, which received the enum value current at construction.
            get { return m_codeEnvironment; }
            set { m_codeEnvironment = value; }
        }

        public WizardProjectType WizardProjectType {
            get { return WizardProjectType.Wcf; }
        }

        public License License {
            get { return m_licenseInfo; }
        }

        public Enums.Environment Environment {
            get { return m_codeEnvironment; }
        }

        public Enums.CodeLanguage eCodeLanguage {
            get { return m_codeLanguage; }
        }

        public Enums.DataSourceType DataSourceType {
            get {
                return m_eDataSourceType;
            }

            // Only SetupProjectSettings assigns this value.
            private set {
                m_eDataSourceType = value;
            }
        }
        #endregion
        #endregion
    }
}
