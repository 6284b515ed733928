/*
 * Holds one project's settings (name, code language, a list of data sources and one
 * general-settings object) and reads and writes them as a "project" XML element. Load turns each
 * child of "datasources" into a data-source controller. Each controller is given the general
 * settings and a field-type converter picked by source type and code language, then gets license
 * flags from the parent. Save writes the same element names back in the same order. The parent
 * supplies license state and handles the parameterless Save, and a handler on the general settings
 * refreshes connected data sources when concurrency management changes.
 */
using ValtaTo.CodeWriters;
using ValtaTo.DataSources;
using ValtaTo.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace ValtaTo.Common
{
    public sealed class ProjectSettings : IProjectSettings
    {
        private string _projectName;
        private string _codeLanguage;
        /// <summary>
        /// Source of license state and the default folder; every license property below reads
        /// through it on each call, so values are never cached here.
        /// </summary>
        private readonly IProjectSettingParent _parentSetting;
        /// <summary>
        /// One instance, passed into the constructor of every data source that Load creates and
        /// exposed through GeneralSettings.
        /// </summary>
        private readonly GeneralSettings2 _generalSettings;
        private readonly ObservableCollection<IDataSource> _dataSources;
        private readonly Enums.Environment _environment;

        public ProjectSettings(IProjectSettingParent parent, License ctLicense, Enums.Environment environment)
        {
            _parentSetting = parent;

            _environment = environment;

            _generalSettings = new GeneralSettings2();
            // Scripting is turned off only when hosted as an ActiveX control or in Enterprise
            // Architect; every other environment counts as scriptable.
            _generalSettings.ScriptableEnvironment =
                (environment != Enums.Environment.ActiveXCtrl && environment != Enums.Environment.EnterpriseArchitect);
            // Subscribed once here for the object's lifetime; the handler walks whatever data
            // sources are in the list at the time the event fires.
            _generalSettings.OnConcurrencyManagementChanged +=
                GeneralSettings_OnConcurrencyManagementChanged;

            _dataSources = new ObservableCollection<IDataSource>();
        }

        public void Save()
        {
            // Writes nothing itself; persistence is handed to the parent setting.
            _parentSetting.Save();
        }

        public void Save(XmlTextWriter applicationConfiguration)
        {
            // Element names written here must match the names Load selects, or a saved project
            // will not reload its values.
            applicationConfiguration.WriteStartElement("project");
            applicationConfiguration.WriteElementString("projectname", ProjectName);
            applicationConfiguration.WriteElementString("codelanguage", CodeLanguage);

            // Save the Data Source settings
            applicationConfiguration.WriteStartElement("datasources");
            foreach (var dataSource in _dataSources)
            {
                // Each data source writes its own child element, and that element's name decides
                // which controller Load builds for it.
                dataSource.SaveSettings(applicationConfiguration);
            }
            // Each WriteEndElement closes the most recently opened element, so the order of these
            // calls must mirror the start calls.
            applicationConfiguration.WriteEndElement();  // datasources

            // Save the GeneralSettings
            applicationConfiguration.WriteStartElement("generalsettings");
            _generalSettings.SaveSettings(applicationConfiguration);
            applicationConfiguration.WriteEndElement();  // generalsettings

            applicationConfiguration.WriteEndElement();  // project
        }

        public void Load(string projectRootPath, XmlNode projectNode)
        {
            try
            {
                XmlNode projectSettingsNode = null;

                projectSettingsNode = projectNode.SelectSingleNode("projectname");
                if (projectSettingsNode != null)
                {
                    ProjectName = projectSettingsNode.InnerText;
                }

                projectSettingsNode = projectNode.SelectSingleNode("codelanguage");
                if (projectSettingsNode != null)
                {
                    CodeLanguage = projectSettingsNode.InnerText;
                }
                // Parsed before the data sources are read because each field-type converter
                // depends on the language. If "codelanguage" is absent, CodeLanguage stays at its
                // prior value, which is null on a fresh object, and Enum.Parse throws; a name that
                // is not a member also throws.
                var codeLanguageEnum = (Enums.CodeLanguage)Enum.Parse(typeof(Enums.CodeLanguage), CodeLanguage);

                projectSettingsNode = projectNode.SelectSingleNode("datasources");
                if (projectSettingsNode != null)
                {
                    IDataSource dataSource;
                    // Data sources are added in document order, which matters because the license
                    // block below works on index 0.
                    foreach (var dataSourceSetting in projectSettingsNode.ChildNodes)
                    {
                        dataSource = null;

                        switch (((XmlNode) dataSourceSetting).Name)
                        {
                            case "msql1datasource":
                                dataSource = new MSQL1_DataSourceController(projectRootPath, _generalSettings,
                                    CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.MSSQLSERVER,
                                        codeLanguageEnum));
                                break;

                            case "oraclesql1datasource":
                                dataSource = new OracleSQL1_DataSourceController(projectRootPath, _generalSettings,
                                    CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.ORACLEGENERIC,
                                        codeLanguageEnum));
                                break;

                            case "mysql1datasource":
                                dataSource = new MYSQL1_DataSourceController(projectRootPath, _generalSettings,
                                    CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.MYSQL55,
                                        codeLanguageEnum));
                                break;

                            case "xmlfiledatasource":
                                dataSource = new XmlFile_DataSourceController(projectRootPath, _generalSettings,
                                       CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.XMLFILE,
                                           codeLanguageEnum));
                                break;
                        }

                        // An element name matching none of the four cases leaves dataSource null
                        // and is skipped without error.
                        if (dataSource == null)
                        {
                            continue;
                        }

                        dataSource.LoadSettings((XmlNode)dataSourceSetting);

                        // Any non-trial license marks the source registered, while professional
                        // features are on for trial and professional licenses alike.
                        dataSource.Registered = _parentSetting.IsNonTrialLicense;

                        dataSource.ProfessionalFeaturesEnabled = (_parentSetting.IsTrialLicense ||
                                               _parentSetting.IsProfessionalLicense);

                        _dataSources.Add(dataSource);
                    }
                }

                projectSettingsNode = projectNode.SelectSingleNode("generalsettings");
                // Loaded after the data sources and called even when the "generalsettings" node is
                // missing, so a null node is passed straight through.
                _generalSettings.LoadSettings(projectRootPath, projectSettingsNode);

                // A non-trial license that is not professional forces DAO and BO generation on for
                // the first data source and switches off the advanced generation options and all
                // linked projects. This needs at least one loaded data source, since
                // _dataSources[0] throws ArgumentOutOfRangeException on an empty list.
                if (_parentSetting.IsNonTrialLicense &&
                    !_parentSetting.IsProfessionalLicense)
                {
                    _dataSources[0].DAOPreferences.Enabled = true;
                    _dataSources[0].DAOPreferences.ImplementationScope = true;
                    _dataSources[0].DAOPreferences.InterfaceScope = true;

                    _dataSources[0].BOPreferences.Enabled = true;
                    _dataSources[0].BOPreferences.ImplementationScope = true;
                    _dataSources[0].BOPreferences.InterfaceScope = true;

                    _generalSettings.GenerateInjectionAttributes = false;
                    _generalSettings.GenerateRepositoryPattern = false;
                    _generalSettings.GenerateInterfaceDefinitions = false;
                    _generalSettings.GenerateConcurrencyManagement = false;
                    _generalSettings.GenerateLoggingSupport = false;
                    _generalSettings.GenerateExceptionHandlingSupport = false;
                    _generalSettings.GenerateUnitOfWorkPattern = false;

                    // Each linked-project type is checked first so only linked projects that exist
                    // are touched.
                    if (_generalSettings.HasLinkedProjectOfType(Interfaces.LinkedProjectType.Wcf))
                    {
                        _generalSettings.LinkedProject(Interfaces.LinkedProjectType.Wcf).Generate = false;
                    }

                    if (_generalSettings.HasLinkedProjectOfType(Interfaces.LinkedProjectType.Mvc))
                    {
                        _generalSettings.LinkedProject(Interfaces.LinkedProjectType.Mvc).Generate = false;
                    }

                    if (_generalSettings.HasLinkedProjectOfType(Interfaces.LinkedProjectType.ClassLib))
                    {
                        _generalSettings.LinkedProject(Interfaces.LinkedProjectType.ClassLib).Generate = false;
                    }

                    if (_generalSettings.HasLinkedProjectOfType(Interfaces.LinkedProjectType.Microservice))
                    {
                        _generalSettings.LinkedProject(Interfaces.LinkedProjectType.Microservice).Generate = false;
                    }

                    // clear out escaped filenames
                    _generalSettings.EscapedFilenames.Clear();
                }

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Checks each data source in list order, then the general settings, stopping at the first
        /// failure. For a project named "Sales", a source reporting "bad path" leaves msg as "Sales
        /// :: bad path" and returns false. On success msg stays empty.
        /// </summary>
        public bool ValidateOutputFilePaths(ref string msg)
        {
            msg = "";
            foreach (var ds in ListDataSources)
            {

                if (!ds.ValidateOutputFilePaths(ref msg))
                {
                    msg = _projectName + " :: " + msg;
                    return false;
                }
            }

            if (!_generalSettings.ValidateOutputFilePaths(ref msg))
            {
                msg = _projectName + " :: " + msg;
                return false;
            }

            return true;
        }

        public void LicenseUpdated()
        {
            // Only recomputes Registered, as professional or standard; ProfessionalFeaturesEnabled
            // keeps the value Load gave it.
            foreach (var ds in _dataSources)
            {
                ds.Registered = (_parentSetting.IsProfessionalLicense || _parentSetting.IsStandardLicense);
            }
        }



        public Enums.Environment Environment
        {
            get { return _environment; }
        }

        public bool IsVisualStudioEnvironment
        {
            get
            {
                // True only for these six Visual Studio values; any other host, including ActiveX
                // and Enterprise Architect, gives false.
                return (_environment == Enums.Environment.VisualStudio2010 ||
                        _environment == Enums.Environment.VisualStudio2012 ||
                        _environment == Enums.Environment.VisualStudio2013 ||
                        _environment == Enums.Environment.VisualStudio2014 ||
                        _environment == Enums.Environment.VisualStudio2015 ||
                        _environment == Enums.Environment.VisualStudio2017);

            }
        }

        public string ProjectName
        {
            get { return _projectName; }
            set { _projectName = value; }
        }

        public string ProjectRootFolder
        {
            // Write-only: the value is pushed into the BO and DAO preferences of the sources
            // present now, and sources added later do not receive it.
            set
            {
                foreach (var ds in ListDataSources)
                {
                    ds.BOPreferences.ProjectRootFolder = value;
                    ds.DAOPreferences.ProjectRootFolder = value;
                }
            }
        }

        public string CodeLanguage
        {
            get { return _codeLanguage; }
            set { _codeLanguage = value; }
        }

        public Enums.CodeLanguage CodeLanguageEnum
        {
            // Parsed again on every read, so it throws under the same conditions as the parse in
            // Load.
            get { return (Enums.CodeLanguage)Enum.Parse(typeof(Enums.CodeLanguage), CodeLanguage); }
        }

        void GeneralSettings_IncludeWcfAttributesChanged(object sender, EventArgs e)
        {
            bool includeWcfAttribs = false;
            if (_generalSettings.HasLinkedProjectOfType(Interfaces.LinkedProjectType.Wcf))
            {
                includeWcfAttribs = _generalSettings.LinkedProject(Interfaces.LinkedProjectType.Wcf).Generate;
            }

            foreach (var ds in ListDataSources)
            {
                ds.BOPreferences.IncludeWcfAttributes = includeWcfAttribs;
            }
        }

        void GeneralSettings_OnConcurrencyManagementChanged(object sender, EventArgs e)
        {
            // Only sources with a successful connection are refreshed; the refresh message is
            // discarded.
            foreach (var ds in ListDataSources)
            {
                if (ds.ConnectionStatus == Enums.ConnectionStatus.Successful)
                {
                    string msg;
                    ds.RefreshDataSource(out msg);
                }
            }
        }

        public IGeneralSettings GeneralSettings
        {
            get { return _generalSettings; }
        }

        public ObservableCollection<IDataSource> ListDataSources
        {
            get { return _dataSources; }
        }

        /// <summary>
        /// Collects project file names from DAO then BO preferences of each data source, then from
        /// linked projects that are set to generate. localPath picks the local variant of each
        /// name. Null or empty names are dropped, and duplicates are compared ignoring case, so
        /// "Data.csproj" followed by "data.CSPROJ" yields only the first.
        /// </summary>
        public IList<string> UniqueProjectFilenames(bool onlyAutoConfigured, bool localPath)
        {
            var results = new List<string>();

            // see if generating files to existing projects at all
            if (!GeneralSettings.AutomaticallyModifyProjectFiles)
            {
                // When projects are not modified automatically the list is empty, whatever the
                // other arguments are.
                return results;
            }

            foreach (var ds in ListDataSources)
            {
                var f1 = (!localPath ? ds.DAOPreferences.ProjectFileName : ds.DAOPreferences.ProjectFileNameLocal);
                // FirstOrDefault returns null when no existing entry matches, which is what lets
                // the name be added.
                if ((results.FirstOrDefault(c => c.Equals(f1, StringComparison.OrdinalIgnoreCase))) == null &&
                    !String.IsNullOrEmpty(f1))
                {
                    results.Add(f1);
                }


                var f2 = (!localPath ? ds.BOPreferences.ProjectFileName : ds.BOPreferences.ProjectFileNameLocal);
                if ((results.FirstOrDefault(c => c.Equals(f2, StringComparison.OrdinalIgnoreCase))) == null &&
                    !String.IsNullOrEmpty(f2))
                {
                    results.Add(f2);
                }
            }

            foreach (var linkedProjectSetting in GeneralSettings.LinkedProjects)
            {
                if (linkedProjectSetting.Generate)
                {
                    // The ternary is written the other way round from the two above but picks the
                    // same way: local name when localPath is true.
                    var f3 = (localPath ? linkedProjectSetting.ProjectFileNameLocal : linkedProjectSetting.ProjectFileName);
                    if ((results.FirstOrDefault(c => c.Equals(f3, StringComparison.OrdinalIgnoreCase))) == null &&
                        !String.IsNullOrEmpty(f3))
                    {
                        results.Add(f3);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// These members pass straight through to the parent, so a license change there shows up
        /// here at once.
        /// </summary>
        public string DefaultParentFolder
        {
            get { return _parentSetting.DefaultFolder; }
        }
        public string LicenseDisplay
        {
            get { return _parentSetting.LicenseDisplay; }
        }
        public bool IsNonTrialLicense
        {
            get { return _parentSetting.IsNonTrialLicense; }
        }
        public bool IsTrialLicense
        {
            get { return _parentSetting.IsTrialLicense; }
        }
        public bool IsStandardLicense
        {
            get { return _parentSetting.IsStandardLicense; }
        }
        public bool IsProfessionalLicense
        {
            get { return _parentSetting.IsProfessionalLicense; }
        }
    }
}
