/*
 * Hosts the main WPF screen of a code generator: it resets, opens or creates solution settings,
 * swaps one form per tab into a content grid, and drives code generation over the selected
 * project's data sources. A shared static BindingUtilities raises a completion event after each
 * data source is generated. The handler then starts the next source held in _currentDataSources,
 * and after the last one it writes WCF service code, linked-project configs and samples, filters
 * the collected things-to-do messages, and asks the host to reload and build. The host IDE is
 * reached only through three injected delegates that carry plain string commands, and
 * GetEnvironmentStringFunc fixes _environment when it is assigned. Settings live in
 * _solutionSettings, which LoadProject sets to null and Initialize fills again, so several
 * handlers test it for null before touching the tabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using System.Windows.Media;
using Microsoft.Win32;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using System.Xml.Linq;
using ValtaTo.Common;
using ValtaTo.UI;

using Cursors = System.Windows.Input.Cursors;

using ValtaTo.Interfaces;

using ValtaTo.DataSources;
using ValtaTo.DataSources.Common;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media.Animation;



namespace ValtaTo.UI
{
    /// <summary>
    /// Interaction logic for MainCtrl.xaml
    /// </summary>
    public sealed partial class MainCtrl : UserControl
    {
        /// <summary>
        /// Solution file the host should open or reload. Set from the wizard result and then
        /// replaced by the host's active solution name when the host reports one.
        /// </summary>
        private string _liveSolutionFileName;
        /// <summary>
        /// Host kind derived in the GetEnvironmentStringFunc setter. It is passed into new
        /// SolutionSettings and WizardWrapperData objects, so it must be set before a project is
        /// opened or created.
        /// </summary>
        private Enums.Environment _environment;
        /// <summary>
        /// Host callback that returns a description string. It is called once, inside the setter of
        /// GetEnvironmentStringFunc.
        /// </summary>
        private Func<string> _getEnvironmentStringFunc;
        /// <summary>
        /// Host query callback. This file asks it "IS SOLUTION OPEN", expecting "SOLUTION OPEN"
        /// when a solution is open, and "SOLUTION FILE NAME", expecting a path or an empty reply.
        /// Several callers invoke it after checking only _setEnvironmentStateFunc for null, so the
        /// host must supply both delegates together.
        /// </summary>
        private Func<string, string> _getEnvironmentStateFunc;
        /// <summary>
        /// Host command callback. It takes an array of command strings such as "ADD PROJECT|file"
        /// or "BUILD SOLUTION", run in array order. No caller here reads its bool result.
        /// </summary>
        private Func<object[], bool> _setEnvironmentStateFunc;
        /// <summary>
        /// Wizard data for the current New Project session. It is null after a project is opened
        /// from file, which turns off the multi-tier WCF message rules in the completion handler.
        /// </summary>
        private WizardWrapperData _wizardProjectData;
        /// <summary>
        /// Settings of the open solution, or null when nothing is loaded. The save button, the tab
        /// handlers and generation all depend on it.
        /// </summary>
        private ISolutionSettings _solutionSettings;
        /// <summary>
        /// Built once in the constructor from the evaluation result and handed to the wizard, the
        /// info panel and every SolutionSettings instance.
        /// </summary>
        private ValtaTo.Common.License _license;
        /// <summary>
        /// Set when generation of the first data source starts. The completion handler uses it to
        /// report the elapsed seconds.
        /// </summary>
        private DateTime _codegenDateTimeStart;
        /// <summary>
        /// Filtered view over the selected project's data sources, rebuilt on each generate click.
        /// The completion handler reads it again to collect every source that took part.
        /// </summary>
        private ICollectionView _dataSourceCollectionView;
        /// <summary>
        /// Data sources still waiting to be generated. Index 0 is the one running, and the
        /// completion handler removes each finished source and starts the next.
        /// </summary>
        private List<IDataSource> _currentDataSources = new List<IDataSource>();
        /// <summary>
        /// Messages for the user gathered during one generation run, passed by ref to the writers.
        /// It is replaced with a new list at the start of each run.
        /// </summary>
        private List<ThingsToDoMessage> _thingstodo;

        /// <summary>
        /// Maps tab item names to the form each tab shows. The tab-changing handler looks up the
        /// outgoing tab here to validate it.
        /// </summary>
        private Dictionary<string, object> _tabItemContentDictionary = new Dictionary<string, object>();

        /// <summary>
        /// Builds the screen with no project loaded. Navigation is enabled only if the licence
        /// evaluation passes, and the tab control and event handlers are wired once.
        /// </summary>
        public MainCtrl()
        {
            this.InitializeComponent();

            //make sure nothing can be generated until a project is loaded..
            this.LoadProject();

            int demoDaysLeft;
            bool licenceFileFound;
            bool expired;
            bool trialHasHadItsTimeJustNow;
            string licenseFileNameLocation;

            // The out values describe the licence state. The count of days left and the licence
            // file location are passed straight on to the License object.
            bool evaluationPassed = Scenarios.EvaluationScenario(out licenceFileFound, out expired, out trialHasHadItsTimeJustNow, out demoDaysLeft, out licenseFileNameLocation);
            if (evaluationPassed)
            {
                this.navigationPanel.IsEnabled = true;
            }
            else
            {
                this.navigationPanel.IsEnabled = false;
            }

            // The first argument is true only when evaluation passed without a licence file being
            // found. The other arguments are passed through as reported.
            _license = new ValtaTo.Common.License(evaluationPassed && !licenceFileFound, expired, trialHasHadItsTimeJustNow, demoDaysLeft, licenseFileNameLocation);

            // Keeps the Items view's current item in step with the selected tab. Without this the
            // CurrentChanging and CurrentChanged handlers below would not follow tab clicks.
            this.mainTabControl.IsSynchronizedWithCurrentItem = true;
            this.mainTabControl.Items.CurrentChanging += new CurrentChangingEventHandler(mainTabControl_CurrentChanging);
            this.mainTabControl.Items.CurrentChanged += new EventHandler(mainTabControl_CurrentChanged);

            // Must run before any tab can change, because the CurrentChanging handler indexes the
            // dictionary by tab name and would throw on a missing key.
            SetupTabItemContentDictionary();

            _bindingUtilities.OnCodeGenerationComplete += new EventHandler(_bindingUtilities_OnCodeGenerationComplete);
            this.newProjectWizard.OnCancel += new EventHandler(wizardCtrl_OnCancel);
            this.newProjectWizard.OnCreated += new EventHandler<Tuple<ISolutionSettings,string,string,IWizardDataProject>>(wizardCtrl_OnCreated);
            this.newProjectWizard.OnWizardSelected += new EventHandler(wizardCtrl_OnWizardSelected);
            this.generalSettingsForm.OnProjectAdded += new EventHandler<Tuple<string,string, IWizardDataProject>>(generalSettingsForm2_OnProjectAdded);
            this.generalSettingsForm.OnProjectAdding += new EventHandler(generalSettingsForm2_OnProjectAdding);
            this.generalSettingsForm.OnProjectAddCancelled += new EventHandler(generalSettingsForm2_OnProjectAddCancelled);
            this.infoPanel.OnOk += new EventHandler(infoCtrl_OnOk);
            
        }

        /// <summary>
        /// Static, so every MainCtrl instance shares one BindingUtilities and its completion event.
        /// </summary>
        private static BindingUtilities _bindingUtilities = new BindingUtilities();
        public BindingUtilities BindingUtility { get { return _bindingUtilities; } }
        /// <summary>
        /// The dependency property's default value is the shared static instance, while the CLR
        /// property above returns the static field directly.
        /// </summary>
        public static readonly DependencyProperty _BindingUtilityProperty = DependencyProperty.Register("BindingUtility", typeof(BindingUtilities), typeof(MainCtrl), new FrameworkPropertyMetadata(_bindingUtilities));

        /// <summary>
        /// Loads an open solution into the screen. The solution must have at least one project, and
        /// that project at least one data source, because both are read at index 0.
        /// </summary>
        public void Initialize(ISolutionSettings solutionSettings)
        {
            // Clears the previous state first, which also sets _solutionSettings to null until the
            // next line assigns it.
            LoadProject();

            _solutionSettings = solutionSettings;
            // Always starts on the first project. Later switches arrive through
            // OnSelectedProjectChanged.
            _solutionSettings.SelectedProject = _solutionSettings.Projects[0];
            _solutionSettings.OnSelectedProjectChanged += new EventHandler(SolutionSettings_OnSelectedProjectChanged);

            generalSettingsForm.Initialize(solutionSettings);
            advancedOptionsForm.Initialize(solutionSettings.SelectedProject);
            dataSourcesForm.Initialize(solutionSettings, solutionSettings.SelectedProject);
            // Only the selected project's first data source is registered for binding.
            _bindingUtilities.AddBindableDataSource(_solutionSettings.SelectedProject.ListDataSources[0],false);

            ShowTabControl(true, 0);
            LoadUserControlToDisplayArea(generalSettingsForm);

            this.saveSettingsButton.IsEnabled = true;
        }

        /// <summary>
        /// Rebinds everything to the newly selected project: the old bindable sources are cleared,
        /// the new project's first data source is added, and every form is reinitialised with the
        /// new project.
        /// </summary>
        private void SolutionSettings_OnSelectedProjectChanged(object sender, EventArgs e)
        {
            _bindingUtilities.ClearAllBindableDataSources(false);
            _bindingUtilities.AddBindableDataSource(_solutionSettings.SelectedProject.ListDataSources[0],true);

            generalSettingsForm.SetSelectedProject(_solutionSettings);
            advancedOptionsForm.Initialize(_solutionSettings.SelectedProject);
            dataSourcesForm.Initialize(_solutionSettings, _solutionSettings.SelectedProject);
            this.dataObjectsForm.Initialize(_solutionSettings.SelectedProject);
            this.businessObjectsForm.Initialize(_solutionSettings.SelectedProject);
            this.dataOperationsForm.Initialize(_solutionSettings.SelectedProject);
        }

        /// <summary>
        /// Applies the theme both to this control and to the business objects form, which keeps its
        /// own resources.
        /// </summary>
        public void SetTheme(Uri theme)
        {
            ChangeTheme(theme);
            this.businessObjectsForm.SetTheme(theme);
        }

        /// <summary>
        /// Assumes the XAML declares at least one merged dictionary. The first one acts as the
        /// theme container.
        /// </summary>
        public ResourceDictionary ThemeDictionary { get { return Resources.MergedDictionaries[0]; } }
        /// <summary>
        /// Clearing before adding keeps exactly one theme dictionary in the container, so the
        /// earlier theme's resources stop applying.
        /// </summary>
        public void ChangeTheme(Uri uri)
        {
            ThemeDictionary.MergedDictionaries.Clear();
            ThemeDictionary.MergedDictionaries.Add(new ResourceDictionary() { Source = uri });
        }

        /// <summary>
        /// Returns from the info panel. If the licence changed and a solution is open, the solution
        /// is reloaded from its file so the new licence takes effect; otherwise the previous view
        /// is restored.
        /// </summary>
        void infoCtrl_OnOk(object sender, EventArgs e)
        {
            this.navigationPanel.IsEnabled = true;
            if (infoPanel.LicenseChanged && _solutionSettings != null)
            {
                _bindingUtilities.ClearAllBindableDataSources(true);
                // The file name is read before LoadProject, because LoadProject sets
                // _solutionSettings to null.
                string solutionFileName = _solutionSettings.SolutionFileName;
                LoadProject();
                LoadProjectForReal(solutionFileName);

                ShowTabControl(true, 0);
                LoadUserControlToDisplayArea(generalSettingsForm);
            }
            else
            {
                RemoveUserControls();
                if (_solutionSettings != null)
                {
                    ShowTabControl(true, 0);
                    LoadUserControlToDisplayArea(generalSettingsForm);
                }
            }
        }

        /// <summary>
        /// Runs when a wizard type is chosen inside a Visual Studio host that has a solution open.
        /// Yes keeps that solution so projects are added to it later, No asks the host to close it,
        /// and Cancel leaves the wizard.
        /// </summary>
        void wizardCtrl_OnWizardSelected(object sender, EventArgs e)
        {
            // Requires _wizardProjectData, which NewProjectBtn_Click sets before the wizard is
            // shown, and a non-null query delegate.
            if ((_wizardProjectData.IsCodeTriggerVisualStudioEnvironment) && (this._getEnvironmentStateFunc("IS SOLUTION OPEN") == "SOLUTION OPEN"))
            {
                MessageBoxResult result =  System.Windows.MessageBox.Show("Add the new C# Project(s) to current Visual Studio solution? \r\n[Yes] to add to this Visual Studio solution\r\n[No] to proceed with a new blank Visual Studio solution\r\n[Cancel] to quit the wizard", "Add to current Visual Studio solution", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.No)
                {
                    _setEnvironmentStateFunc(new object[] { "CLOSE SOLUTION" });
                }
                else if (result == MessageBoxResult.Cancel)
                { 
                    // Reuses the cancel handler so the wizard is dismissed the same way as by its
                    // own Cancel button.
                    wizardCtrl_OnCancel(this,null);
                } 
            }
        }

        /// <summary>
        /// Leaves the wizard. The previous solution is shown again if one was open; otherwise the
        /// display area stays empty with the tabs hidden.
        /// </summary>
        void wizardCtrl_OnCancel(object sender, EventArgs e)
        {
            this.navigationPanel.IsEnabled = true;
            RemoveUserControls();

            //restore state to before the wizard was chosen
            if (_solutionSettings != null)
            {
                ShowTabControl(true, 0);
                LoadUserControlToDisplayArea(generalSettingsForm);
            }
            
        }

        /// <summary>
        /// Finishes a wizard-created solution. Item1 holds the settings, Item2 the solution file
        /// and Item4 the wizard project. Optional steps (ASP.NET Identity, host integration and
        /// data source refresh) each catch their own errors and only warn, while an error outside
        /// them sends the user back to the wizard.
        /// </summary>
        void wizardCtrl_OnCreated(object sender, Tuple<ISolutionSettings,string,string,IWizardDataProject> e)
        {
            try
            {
                
                // Unbinds the previous solution's data sources, if any, before its settings are
                // replaced.
                if (_solutionSettings != null)
                {
                    _bindingUtilities.ClearAllBindableDataSources(true);
                }
                this.LoadProject();

                // Saving before Initialize matters, because the identity step below reloads the
                // solution from this file through a separate Api instance.
                _liveSolutionFileName = e.Item2;
                _solutionSettings = e.Item1;
                _solutionSettings.Save();
                this.navigationPanel.IsEnabled = true;
                Initialize(_solutionSettings);

                // Item3 of the tuple is not read here.
                IWizardDataProject wizardProject = e.Item4;
                IProjectSettings proj = wizardProject.GetProjectSettings(false);

                try
                {
                    // LinkedProject may return null when no MVC project was created, and the null
                    // check then skips the identity and config work.
                    LinkedProjectSettingsMvc mvc = (LinkedProjectSettingsMvc)(proj.GeneralSettings.LinkedProject(LinkedProjectType.Mvc));
                    if (mvc != null)
                    {
                        System.Tuple<string, string>[] result;
                        Api api;
                        // The identity schema is applied to the database first, then a fresh Api
                        // loaded from the saved solution file generates code for the resulting
                        // tables.
                        if (mvc.GenerateMVCIdentity)
                        { 
                            result = proj.ListDataSources[0].RunAspIdentitySchemaUpdate(mvc.MvcVersion);
                            api = new Api();
                            api.LoadProject(_solutionSettings.SolutionFileName);

                            // For SQL Server the schema name on the Api's copy of the data source
                            // is blanked before generating.
                            if (api.Settings.SelectedProject.ListDataSources[0].DataSourceType == Enums.DataSourceType.MSSQLSERVER)
                            {
                                (api.Settings.SelectedProject.ListDataSources[0] as MSQL1_DataSourceController).SchemaName = "";
                            }
                                
                            api.Generate(proj.ProjectName, true, result, true);
                        } 

                        // The project file include of the data layer config is skipped for the
                        // AspCore2 MVC version, via the last argument.
                        IWriterSamples w = CreateWriterSampleInstance();
                        WriteProjectConfigAndCommonDataLayerConfig(w.ProjectFileWriter, w.DataLayerConfigWriter, mvc, proj.ListDataSources[0], mvc.MvcVersion != "AspCore2");
                    }
                }
                catch (Exception processConfigError)
                {
                    System.Windows.MessageBox.Show("CodeTrigger solution has been created, however there were issues creating the asp.net identity table/structure: " + processConfigError.Message);
                }


                // Host integration. The commands are sent as one array: open the solution, add
                // each project only when the host already had an active solution, then build. For
                // example, an active "App.sln" with projects A and B gives ["OPEN
                // SOLUTION|App.sln", "ADD PROJECT|A", "ADD PROJECT|B", "BUILD SOLUTION"].
                try
                {
                    if (_solutionSettings.IsVisualStudioEnvironment && this._setEnvironmentStateFunc != null)
                    {
                        // The host's active solution overrides the wizard's file name when it is
                        // not empty.
                        string visualStudioActiveSln = this._getEnvironmentStateFunc("SOLUTION FILE NAME");
                        if (!string.IsNullOrEmpty(visualStudioActiveSln))
                        {
                            _liveSolutionFileName = visualStudioActiveSln;
                        }

                        List<object> methodParms = new List<object>();
                        if (!string.IsNullOrEmpty(_liveSolutionFileName))
                        {
                            methodParms.Add(string.Format("OPEN SOLUTION|{0}", _liveSolutionFileName));
                            IList<string> files = _solutionSettings.SelectedProject.UniqueProjectFilenames(true, true);
                            if (!string.IsNullOrEmpty(visualStudioActiveSln))
                            {
                                foreach (string fileName in files)
                                {
                                    methodParms.Add(string.Format("ADD PROJECT|{0}", fileName));
                                }
                            }

                            methodParms.Add("BUILD SOLUTION");

                            // Both flags are saved so the next generation run builds the solution
                            // and refreshes service references after reloading.
                            _solutionSettings.BuildSolution = true;
                            _solutionSettings.RefreshServices = true;

                            _solutionSettings.Save();

                            _setEnvironmentStateFunc(methodParms.ToArray());
                        }
                    }
                }
                catch (Exception gah)
                {
                    System.Windows.MessageBox.Show("CodeTrigger solution has been created, however there were issues adding the project to the visual studio solution and running the vs build: " + gah.Message);
                }

                this.navigationPanel.IsEnabled = true;

                // Initialize runs again so the forms pick up the state saved during host
                // integration.
                Initialize(_solutionSettings);

                
                try
                {
                    //connect to new datasource

                    string errMsg = "";
                    // Resetting the status to Unverified before RefreshDataSource makes the
                    // connection get checked again. Any error text in errMsg is not shown.
                    _solutionSettings.Projects[0].ListDataSources[0].ConnectionStatus = Enums.ConnectionStatus.Unverified;
                    _solutionSettings.Projects[0].ListDataSources[0].RefreshDataSource(out errMsg);
      
                }
                catch (Exception dourgh)
                {
                    System.Windows.MessageBox.Show("CodeTrigger solution has been created, however there were issues refreshing the data source connection: " + dourgh.Message);        
                }

                // Opens the fourth tab. Through the synchronized Items view, this also loads its
                // form.
                ShowTabControl(true,3);

                // The handler only removes itself when the data sources form next loads.
                dataSourcesForm.Loaded += new RoutedEventHandler(dataSourcesForm_WizardLoaded);
            }
            catch (Exception error)
            {
                // Back to the wizard with the same wizard data, so the user can try again;
                // navigation stays disabled.
                System.Windows.MessageBox.Show("Unable to complete creation of CodeTrigger project :" + error.Message);
                this.navigationPanel.IsEnabled = false;
                ShowTabControl(false, -1);
                RemoveUserControls();
                LoadUserControlToDisplayArea(this.newProjectWizard);
                this.newProjectWizard.Initialize(_wizardProjectData);
            }
        }

        /// <summary>
        /// Finishes adding a project to the open solution. Item2 lists the new project files
        /// separated by '|', and Item3 is the wizard project. Any error, including a failed data
        /// source connection, ends in the general settings tab with a message.
        /// </summary>
        void generalSettingsForm2_OnProjectAdded(object sender, Tuple<string,string, IWizardDataProject> e)
        {
            try
            {
                // Collapses doubled backslashes, so "dir\\\\a.csproj" as a C# literal, which is
                // dir followed by two backslashes, becomes dir with a single backslash before
                // "a.csproj".
                string projectFileNames = e.Item2.Replace("\\\\","\\");
                IWizardDataProject prj = e.Item3;

                ILinkedProjectSettings mainProjectSettings = null;

                // Settings of the project being added, as built by the wizard.
                IProjectSettings proj = prj.GetProjectSettings(false);

                //the asp.net identity structures need to be processed by CodeTrigger
                bool isMvcAny = false;
                bool isAspCore2 = false;
                bool mvcIdentity = false;
                // RestApi, Mvc and AspCore2 all use the Mvc linked project. Microservice reads the
                // Microservice linked project and both class-library types the ClassLib one. Other
                // types leave mainProjectSettings null, so no config is written for them.
                switch (prj.WizardProjectType)
                {
                    case WizardProjectType.Microservice:
                        mainProjectSettings = proj.GeneralSettings.LinkedProject(LinkedProjectType.Microservice);
                        break;
                    case WizardProjectType.RestApi:
                    case WizardProjectType.Mvc:
                    case WizardProjectType.AspCore2:
                        isMvcAny = true;
                        isAspCore2 = (prj.WizardProjectType == WizardProjectType.AspCore2);
                        mainProjectSettings = proj.GeneralSettings.LinkedProject(LinkedProjectType.Mvc);
                        // For MVC-type projects, identity generation is on only when an MVC linked
                        // project exists and asks for it.
                        mvcIdentity = (mainProjectSettings != null) && ((mainProjectSettings as LinkedProjectSettingsMvc).GenerateMVCIdentity);
                        break;

                    case WizardProjectType.ClassLib:
                    case WizardProjectType.NetCore2ClassLib:
                        mainProjectSettings = proj.GeneralSettings.LinkedProject(LinkedProjectType.ClassLib);
                        break;
                    default:
                        break;
                }

                if (isMvcAny)
                {
                    if (mvcIdentity)
                    {
                        System.Tuple<string, string>[] result;
                        // AspCore2 asks for the "AspCore2" identity schema; the other MVC types pass
                        // null.
                        result = proj.ListDataSources[0].RunAspIdentitySchemaUpdate(isAspCore2 ? "AspCore2" : null);
                        // A separate Api instance loads the solution from disk and selects the
                        // added project by name. Single throws when there is no match or more than
                        // one, and the outer catch handles that.
                        Api api = new Api();
                        api.LoadProject(_solutionSettings.SolutionFileName);
                        api.Settings.SelectedProject = api.Settings.Projects.Single(p => p.ProjectName == proj.ProjectName);

                        if (api.Settings.SelectedProject.ListDataSources[0].DataSourceType == Enums.DataSourceType.MSSQLSERVER)
                        {
                            (api.Settings.SelectedProject.ListDataSources[0] as MSQL1_DataSourceController).SchemaName = "";
                        }

                        // Generates code for the identity tables returned by the schema update.
                        api.Generate(proj.ProjectName, true, result, true);
                    }
                }

                IWriterSamples iWriter = CreateWriterSampleInstance();
                // The last argument is true for every type except AspCore2. Microservice and
                // class-library projects therefore also get the data layer config added to their
                // project file when it is written.
                WriteProjectConfigAndCommonDataLayerConfig(iWriter.ProjectFileWriter, iWriter.DataLayerConfigWriter, mainProjectSettings, proj.ListDataSources[0], !isAspCore2);
                if (_solutionSettings.IsVisualStudioEnvironment && this._setEnvironmentStateFunc != null)
                {
                    string[] projectFileNameList = projectFileNames.Split('|');
                    string visualStudioActiveSln = this._getEnvironmentStateFunc("SOLUTION FILE NAME");
                    // Projects can only be added through the host when it reports an active
                    // solution; otherwise the user is told to add them by hand.
                    if (string.IsNullOrEmpty(visualStudioActiveSln))
                    {
                        System.Windows.MessageBox.Show("No open Visual Studio solution detected. You will need to add the new projects manually", "No Open Visual Studio Solution");
                    }
                    else
                    {
                        _liveSolutionFileName = visualStudioActiveSln;

                        List<object> methodParms = new List<object>();
                        foreach (string fileName in projectFileNameList)
                        {
                            methodParms.Add(string.Format("ADD PROJECT|{0}", fileName));
                        }

                        // Unlike the wizard path, the build is requested only if the saved
                        // settings ask for it.
                        if (_solutionSettings.BuildSolution)
                        {
                            methodParms.Add("BUILD SOLUTION");
                        }
                        _solutionSettings.Save();
                        _setEnvironmentStateFunc(methodParms.ToArray());
                    }
                }

                this.navigationPanel.IsEnabled = true;
                // Shows the third tab at first, and moves to the fourth below only when the
                // refreshed connection is reported as connected.
                ShowTabControl(true, 2);

                try
                {
                    //connect to new datasource

                    string errMsg = "";
                    // The added project is the one the wizard inserted at index 0 and selected.
                    proj.ListDataSources[0].ConnectionStatus = Enums.ConnectionStatus.Unverified;
                    proj.ListDataSources[0].RefreshDataSource(out errMsg);
                    if (_bindingUtilities.DataSourceConnected)
                    {
                        ShowTabControl(true, 3);
                    }
                }
                catch (Exception connNewProjEx)
                {
                    // Rethrown so the outer catch reports it and returns to the general settings
                    // tab.
                    throw new Exception("Unable to connect to data source : " + connNewProjEx.Message);
                }
            }
            catch (Exception error)
            {
                System.Windows.MessageBox.Show("Unable to complete creation of CodeTrigger project :" + error.Message);
                this.navigationPanel.IsEnabled = true;

                RemoveUserControls();
                ShowTabControl(true, 0);
                LoadUserControlToDisplayArea(generalSettingsForm);
            }
        }

        /// <summary>
        /// Restores navigation and the first tab after the add-project form is cancelled.
        /// </summary>
        void generalSettingsForm2_OnProjectAddCancelled(object sender, EventArgs e)
        {
            this.navigationPanel.IsEnabled = true;
            ShowTabControl(true, 0);
        }

        /// <summary>
        /// Locks navigation and hides the tabs while a project is being added, so nothing else can
        /// be edited meanwhile.
        /// </summary>
        void generalSettingsForm2_OnProjectAdding(object sender, EventArgs e)
        {
            this.navigationPanel.IsEnabled = false;
            ShowTabControl(false, -1);
        }

        /// <summary>
        /// Removes itself, so it runs only on the first load after it was attached.
        /// </summary>
        void dataSourcesForm_WizardLoaded(object sender, RoutedEventArgs e)
        {
            this.dataSourcesForm.Loaded -= new RoutedEventHandler(dataSourcesForm_WizardLoaded);
        }

        /// <summary>
        /// Chains generation one data source at a time. ShootBtn_Click starts index 0; each
        /// completion removes the sender and either starts the new index 0 or, when none remain,
        /// runs the finishing steps. With sources A and B: A completes, leaving [B], so B starts; B
        /// completes, leaving [], so the finishing steps run.
        /// </summary>
        void _bindingUtilities_OnCodeGenerationComplete(object sender, EventArgs e)
        {
            this._currentDataSources.Remove(sender as IDataSource);

            // Every queued source has been generated, so the work that spans all of them runs once
            // here.
            if (this._currentDataSources.Count == 0)
            {
                // The filtered view is enumerated again, so dsList holds every source that passed
                // the generation filter. Later steps read its first entry.
                List<IDataSource> dsList = new List<IDataSource>();
                foreach (IDataSource dSource in this._dataSourceCollectionView)
                { 
                    dsList.Add(dSource);
                }
                // WCF service code and its project changes are written before the per-project
                // configs and samples.
                EvaluateThingsToDo(dsList);

                

                // Each flag says whether that linked project type is generated. The settings
                // objects fetched below are used only inside the branches whose flag is true.
                bool generateMvc = _solutionSettings.SelectedProject.GeneralSettings.GenerateLinkedProject(LinkedProjectType.Mvc);
                bool generateWpf = _solutionSettings.SelectedProject.GeneralSettings.GenerateLinkedProject(LinkedProjectType.Wpf);
                bool generateWebf = _solutionSettings.SelectedProject.GeneralSettings.GenerateLinkedProject(LinkedProjectType.Webf);
                bool generateWinf = _solutionSettings.SelectedProject.GeneralSettings.GenerateLinkedProject(LinkedProjectType.Winf);
                bool generateWcf = _solutionSettings.SelectedProject.GeneralSettings.GenerateLinkedProject(LinkedProjectType.Wcf);
                bool generateMicroservice = _solutionSettings.SelectedProject.GeneralSettings.GenerateLinkedProject(LinkedProjectType.Microservice);
                bool generateClassLib = _solutionSettings.SelectedProject.GeneralSettings.GenerateLinkedProject(LinkedProjectType.ClassLib);

                bool modifyProjectFiles = _solutionSettings.SelectedProject.GeneralSettings.AutomaticallyModifyProjectFiles;
                LinkedProjectSettingsMvc mvcSettings = (_solutionSettings.SelectedProject.GeneralSettings.LinkedProject(LinkedProjectType.Mvc) as LinkedProjectSettingsMvc);
                LinkedProjectSettingsWpf wpfSettings = (_solutionSettings.SelectedProject.GeneralSettings.LinkedProject(LinkedProjectType.Wpf) as LinkedProjectSettingsWpf);
                ILinkedProjectSettings webfSettings = _solutionSettings.SelectedProject.GeneralSettings.LinkedProject(LinkedProjectType.Webf);
                ILinkedProjectSettings winfSettings = _solutionSettings.SelectedProject.GeneralSettings.LinkedProject(LinkedProjectType.Winf);
                ILinkedProjectSettings wcfSettings = _solutionSettings.SelectedProject.GeneralSettings.LinkedProject(LinkedProjectType.Wcf);
                ILinkedProjectSettings microserviceSettings = _solutionSettings.SelectedProject.GeneralSettings.LinkedProject(LinkedProjectType.Microservice);
                ILinkedProjectSettings classLibSettings = _solutionSettings.SelectedProject.GeneralSettings.LinkedProject(LinkedProjectType.ClassLib);

                // MVC generation splits by version: with MvcVersion "AspCore2" only the AspCore2
                // branch runs, and with any other version only the branch below runs.
                bool generateAspCore2 = (generateMvc && mvcSettings.MvcVersion == "AspCore2");
                bool generateMvcAny = generateMvc && !generateAspCore2;

                if (generateMvcAny)
                {   
                    // The MVC sample is written whenever MVC generation is on, even if
                    // GenerateSamples is off.
                    List<DependencyIncludeFile> includeFiles = new List<DependencyIncludeFile>();

                    IWriterSamples iWriter = CreateWriterSampleInstance();

                    iWriter.ProjectFileWriter.Version = (_solutionSettings.SelectedProject.GeneralSettings.LinkedProject(LinkedProjectType.Mvc) as LinkedProjectSettingsMvc).MvcVersion;

                    includeFiles.Clear();
                    // The writer appends to includeFiles and _thingstodo, and those entries are
                    // applied to the project file by WriteSampleProjectSettings.
                    iWriter.WriteMVCSample(_solutionSettings.SelectedProject.GeneralSettings, dsList, resultsForm.AppendResultAsync, ref includeFiles, ref _thingstodo);

                    // The config uses the first data source only.
                    WriteProjectConfigAndCommonDataLayerConfig(iWriter.ProjectFileWriter, iWriter.DataLayerConfigWriter, mvcSettings, dsList[0], modifyProjectFiles);

                    WriteSampleProjectSettings(iWriter, dsList, includeFiles, mvcSettings.ProjectFileNameLocal, mvcSettings.ProjectConfigFileNameLocal, "MVC");
                }

                if (generateAspCore2)
                {   
                    List<DependencyIncludeFile> includeFiles2 = new List<DependencyIncludeFile>();
                    IWriterSamples iWriter2 = CreateWriterSampleInstance();
                    iWriter2.ProjectFileWriter.Version = (_solutionSettings.SelectedProject.GeneralSettings.LinkedProject(LinkedProjectType.Mvc) as LinkedProjectSettingsMvc).MvcVersion;

                    includeFiles2.Clear();
                    iWriter2.WriteAspCore2Sample(_solutionSettings.SelectedProject.GeneralSettings, dsList, resultsForm.AppendResultAsync, ref includeFiles2, ref _thingstodo);
                    
                    WriteProjectConfigAndCommonDataLayerConfig(iWriter2.ProjectFileWriter, iWriter2.DataLayerConfigWriter, mvcSettings, dsList[0], modifyProjectFiles);
                    
                    WriteSampleProjectSettings(iWriter2, dsList, includeFiles2, mvcSettings.ProjectFileNameLocal, mvcSettings.ProjectConfigFileNameLocal, "AspCore");
                }

                if (generateWcf)
                {
                    IWriterSamples iWriter1;
                    iWriter1 = CreateWriterSampleInstance();
                    WriteProjectConfigAndCommonDataLayerConfig(iWriter1.ProjectFileWriter, iWriter1.DataLayerConfigWriter, wcfSettings, dsList[0], modifyProjectFiles);
                }

                if (generateMicroservice)
                {
                    IWriterSamples iWriter7;
                    iWriter7 = CreateWriterSampleInstance();
                    WriteProjectConfigAndCommonDataLayerConfig(iWriter7.ProjectFileWriter, iWriter7.DataLayerConfigWriter, microserviceSettings, dsList[0], modifyProjectFiles); 
                }

                // The class-library config is written only when the first data source's DAO
                // preferences set ImplementationScope, and it is never added to the project file.
                if (generateClassLib && dsList[0].DAOPreferences.ImplementationScope)
                {
                    IWriterSamples iWriter8 = CreateWriterSampleInstance();
                    WriteProjectConfigAndCommonDataLayerConfig(iWriter8.ProjectFileWriter, iWriter8.DataLayerConfigWriter, classLibSettings, dsList[0], false);
                }

                if (generateWpf)
                {
                    IWriterSamples iWriter3 = CreateWriterSampleInstance();
                    WriteProjectConfigAndCommonDataLayerConfig(iWriter3.ProjectFileWriter, iWriter3.DataLayerConfigWriter, wpfSettings, dsList[0], modifyProjectFiles);           
                }


                if (generateWinf)
                {
                    IWriterSamples iWriter4 = CreateWriterSampleInstance();
                    WriteProjectConfigAndCommonDataLayerConfig(iWriter4.ProjectFileWriter, iWriter4.DataLayerConfigWriter, winfSettings, dsList[0], modifyProjectFiles);                  
                }

                if (generateWebf)
                {
                    IWriterSamples iWriter5 = CreateWriterSampleInstance();
                    WriteProjectConfigAndCommonDataLayerConfig(iWriter5.ProjectFileWriter, iWriter5.DataLayerConfigWriter, webfSettings, dsList[0], modifyProjectFiles);
                }


                //generate samples!
                if (_solutionSettings.SelectedProject.GeneralSettings.GenerateSamples)
                {
                    // One include list is shared by the three sample writers and cleared before
                    // each, so every WriteSampleProjectSettings call sees only its own sample's
                    // files.
                    List<DependencyIncludeFile> includeFiles = new List<DependencyIncludeFile>();

                    if (generateWpf)
                    {
                        IWriterSamples iWriter5 = CreateWriterSampleInstance();

                        includeFiles.Clear();
                        iWriter5.WriteWPFSample(_solutionSettings.SelectedProject.GeneralSettings, dsList, resultsForm.AppendResultAsync, ref includeFiles, ref _thingstodo);

                        WriteSampleProjectSettings(iWriter5, dsList, includeFiles, wpfSettings.ProjectFileNameLocal, wpfSettings.ProjectConfigFileNameLocal, "WPF");
                    }
                    
                    if (generateWinf)
                    {
                        IWriterSamples iWriter6 = CreateWriterSampleInstance();

                        includeFiles.Clear();
                        iWriter6.WriteWINFSample(_solutionSettings.SelectedProject.GeneralSettings, dsList, resultsForm.AppendResultAsync, ref includeFiles, ref _thingstodo);

                        WriteSampleProjectSettings(iWriter6, dsList, includeFiles, winfSettings.ProjectFileNameLocal, winfSettings.ProjectConfigFileNameLocal, "WINF");
                    }

                    if (generateWebf)
                    {
                        IWriterSamples iWriter7 = CreateWriterSampleInstance();

                        includeFiles.Clear();
                        iWriter7.WriteWEBFSample(_solutionSettings.SelectedProject.GeneralSettings, dsList, resultsForm.AppendResultAsync, ref includeFiles, ref _thingstodo);

                        WriteSampleProjectSettings(iWriter7, dsList, includeFiles, webfSettings.ProjectFileNameLocal, webfSettings.ProjectConfigFileNameLocal, "WEBF");
                    }
                }

                // Decides which collected messages reach the user. Project file and config updates
                // are dropped when they were applied automatically. For a multi-tier WCF wizard
                // project, service-reference and sample-start messages are dropped or, outside
                // Visual Studio, replaced by one combined instruction. Everything else is shown as
                // it is.
                foreach (ThingsToDoMessage todoMsg in _thingstodo)
                { 
                    if(!todoMsg.Handled)
                    {
                        if (todoMsg.IsProjectFileUpdate && _solutionSettings.SelectedProject.GeneralSettings.AutomaticallyModifyProjectFiles)
                        {
                            //the update is done automatically - skip the message
                            todoMsg.Handled = true;
                        }
                        else if (todoMsg.IsConfigUpdate && _solutionSettings.SelectedProject.GeneralSettings.AutomaticallyModifyProjectConfigFiles)
                        {
                            todoMsg.Handled = true;
                        }
                        else if ((todoMsg.Message.Contains("Add a service reference")) && (this._wizardProjectData != null) && (this._wizardProjectData.MultiTierWcfProject) && (_solutionSettings.IsVisualStudioEnvironment))
                        {
                            // These rules need _wizardProjectData, so they apply only in the
                            // session in which the project was created through the wizard.
                            todoMsg.Handled = true;  //skip the wcf service reference messages for new visual studio project..
                        }
                        else if ((todoMsg.Message.Contains("Add a service reference")) && (this._wizardProjectData != null) && (this._wizardProjectData.MultiTierWcfProject) && (!_solutionSettings.IsVisualStudioEnvironment))
                        {
                            // The generic instruction replaces the original service-reference text
                            // and is appended once for each such message; the message stays
                            // unhandled.
                            resultsForm.AppendThingstoDoAsync("When first loading the generated solution in Visual Studio, build the service layer project first, then Update the Service Reference(s) in the client projects to pick up the code changes, then build the whole solution");
                        }
                        else if ((todoMsg.Message.Contains("sampleForm.ShowDialog();")) && (this._wizardProjectData != null) && (this._wizardProjectData.MultiTierWcfProject))
                        {
                            todoMsg.Handled = true;
                        }
                        else if ((todoMsg.Message.Contains("Response.Redirect(\"ClassicSample/MainFrame.aspx\");")) && (this._wizardProjectData != null) && (this._wizardProjectData.MultiTierWcfProject))
                        {
                            todoMsg.Handled = true;
                        }
                        else
                        {
                            resultsForm.AppendThingstoDoAsync(todoMsg.Message);
                        }
                    }
                }

                // Measured before the host reload and build commands, so the reported time covers
                // code writing only.
                TimeSpan t = System.DateTime.Now.Subtract(this._codegenDateTimeStart);

                // Reloads the projects that were unloaded before generation, then builds, then
                // saves. The file list is joined with '|' into one command, e.g. "RELOAD ALL
                // PROJECTS|A.csproj|B.csproj".
                if (_solutionSettings.IsVisualStudioEnvironment && this._setEnvironmentStateFunc != null)
                {
                    try
                    {
                        resultsForm.AppendResultAsync("Reloading projects..\r\n");
                        List<object> methodParms = new List<object>();
                        IList<string> files = _solutionSettings.SelectedProject.UniqueProjectFilenames(true, true);
                        string fileList = string.Join("|", files);
                        methodParms.Add(string.Format("RELOAD ALL PROJECTS|{0}", fileList));
                        // With both flags set, the service providers are built, their service
                        // references are updated with the reference configs backed up and restored
                        // around it, and the consumers are built last; with only BuildSolution, a
                        // plain build is requested.
                        if (_solutionSettings.BuildSolution && _solutionSettings.RefreshServices)
                        {
                              methodParms.Add("BUILD SERVICE PROVIDERS");
                              methodParms.Add("BACKUP SERVICE REF CONFIGS");
                              methodParms.Add("UPDATE ALL SERVICE REFERENCES");
                              methodParms.Add("RESTORE SERVICE REF CONFIGS");
                              methodParms.Add("BUILD SERVICE CONSUMERS");

                        }
                        else if (_solutionSettings.BuildSolution)
                        {
                            methodParms.Add("BUILD SOLUTION");
                        }

                        methodParms.Add("SAVE ALL PROJECTS");
                        this._setEnvironmentStateFunc(methodParms.ToArray());
                    }
                    catch (Exception ex)
                    {
                        // A host failure is only logged, so the completion summary below still
                        // appears.
                        resultsForm.AppendResultAsync(ex.Message);
                    }
                }
                resultsForm.AppendResultAsync("Code generation complete.\r\n");
                resultsForm.AppendResultAsync("Time taken: " + t.TotalSeconds + " seconds.\r\n");

                resultsForm.AppendResultAsync("Thank you for using CodeTrigger.\r\n");
                return;
            }
            // Reached while sources remain. The next one now sits at index 0 after the removal
            // above, and the second-to-last argument marks trial mode when the licence is not a
            // full one.
            this._currentDataSources[0].ShootAsync(resultsForm.AppendResultAsync, CreateWriterInstance(this._currentDataSources[0]), ! this._solutionSettings.IsNonTrialLicense, ref _thingstodo);
        }

        /// <summary>
        /// Writes the data layer config for one linked project. Nothing happens if the settings are
        /// null or no config file name is set. When the last flag is true, the config file is also
        /// added to the project file as content.
        /// </summary>
        private void WriteProjectConfigAndCommonDataLayerConfig(IWriterProjectFile wProject, IWriterDataLayerConfig wDataLayer, ILinkedProjectSettings settings, IDataSource dataSource, bool aspiden)
        {
            if (settings == null)
            { 
                return;
            }
            // The name is checked on ProjectDbConfigFileName but written to
            // ProjectDbConfigFileNameLocal.
            if (string.IsNullOrEmpty(settings.ProjectDbConfigFileName))
            { 
                return;
            }
            string dataLayerFileName = settings.ProjectDbConfigFileNameLocal;
            wDataLayer.InsertDataLayerConfig(dataSource, dataLayerFileName);

            if (aspiden)
            {
                wProject.IncludeContentFiles(settings.ProjectFileNameLocal, new String[] { dataLayerFileName }, true);
            }
        }

        /// <summary>
        /// Applies a sample's generated files to its linked project when project files are modified
        /// automatically, adds references to the data and business object projects unless WCF is
        /// generated, and queues a service-reference reminder when WCF is generated.
        /// </summary>
        private void WriteSampleProjectSettings(IWriterSamples iWriterSample, List<IDataSource> dataSources, List<DependencyIncludeFile> includeFiles, string linkedProjectFileName, string linkedProjectConfigFileName,string sampleType)
        {
            if (_solutionSettings.SelectedProject.GeneralSettings.AutomaticallyModifyProjectFiles)
            {
                foreach (DependencyIncludeFile includeFile in includeFiles)
                {
                    iWriterSample.ProjectFileWriter.IncludeFiles(linkedProjectFileName, includeFile.IncludeFileName, includeFile.IncludeFileType, includeFile.DependentUponFileName, includeFile.DependencyFileType);
                }
                // Without a WCF layer, the sample references the data access and business object
                // projects directly.
                if (!_solutionSettings.SelectedProject.GeneralSettings.GenerateLinkedProject(LinkedProjectType.Wcf))
                {
                    foreach (IDataSource dataSource in dataSources)
                    {
                        // The comparison ignores case, so a project never references itself. For
                        // example, with linked "Web.csproj", DAO "Data.csproj" and BO
                        // "web.csproj", only Data.csproj is added.
                        if (linkedProjectFileName.ToLower() != dataSource.DAOPreferences.ProjectFileNameLocal.ToLower())
                        {
                            iWriterSample.ProjectFileWriter.IncludeReferenceProjects(linkedProjectFileName, new String[] { dataSource.DAOPreferences.ProjectFileNameLocal });
                        }
                        if (linkedProjectFileName.ToLower() != dataSource.BOPreferences.ProjectFileNameLocal.ToLower())
                        {
                            iWriterSample.ProjectFileWriter.IncludeReferenceProjects(linkedProjectFileName, new String[] { dataSource.BOPreferences.ProjectFileNameLocal });
                        }
                    }
                }
                // Marks every project-file update collected so far as handled, including messages
                // from earlier writers in this run.
                foreach (ThingsToDoMessage todoMsg in _thingstodo)
                {
                    if (todoMsg.IsProjectFileUpdate)
                    {
                        //the update is done automatically - skip the message
                        todoMsg.Handled = true;
                    }
                }
            }

            // Added after the loop above, so this reminder stays unhandled and reaches the message
            // filter in the completion handler.
            if (_solutionSettings.SelectedProject.GeneralSettings.GenerateLinkedProject(LinkedProjectType.Wcf))
            {
                LinkedProjectSettingsWcf wcfSettings = (_solutionSettings.SelectedProject.GeneralSettings.LinkedProject(LinkedProjectType.Wcf) as LinkedProjectSettingsWcf);
                this._thingstodo.Add(
                    new ThingsToDoMessage(false, false, false, "Add a service reference to the " + (wcfSettings.WcfSingleService ? wcfSettings.WcfSingleServiceName : wcfSettings.ProjectNamespace) + " service to your " + sampleType + " sample project. Remember to set the collection type in the 'Add Service Reference'->'Advanced' section to 'System.Collections.Generic.List'. If you are transferring a relatively large amount of data, and you experience empty drop down lists or the dreaded 65536 error, you might want to increase the allowances in your consumer app/web.config from their default values to maxBufferPoolSize='2147483647', maxReceivedMessageSize='2147483647', maxArrayLength='2000000'"));
            }
        }

        /// <summary>
        /// Writes the WCF service layer when the selected project generates one: service config,
        /// interfaces, markup and service objects. When the project settings allow it, the config
        /// file and project file of the WCF project are updated directly and the matching messages
        /// are marked handled.
        /// </summary>
        private void EvaluateThingsToDo(List<IDataSource> dataSources)
        {
            List<DependencyIncludeFile> includeFiles = new List<DependencyIncludeFile>();
            if (_solutionSettings.SelectedProject.GeneralSettings.GenerateLinkedProject(LinkedProjectType.Wcf))
            {
                List<string> serviceProviderInterfaceFileNames = new List<string>();
                LinkedProjectSettingsWcf settings = (_solutionSettings.SelectedProject.GeneralSettings.LinkedProject(LinkedProjectType.Wcf) as LinkedProjectSettingsWcf);
                IWriterWcfService w = CreateWriterWcfServiceInstance();
                // The overload without a file name runs every time; the one with the config file
                // name runs only when config files are modified automatically.
                w.WcfServiceConfigWriter.WriteWcfServiceConfig(_solutionSettings.SelectedProject.GeneralSettings, dataSources, resultsForm.AppendResultAsync, ref this._thingstodo);
                

                if (_solutionSettings.SelectedProject.GeneralSettings.AutomaticallyModifyProjectConfigFiles)
                {
                    w.WcfServiceConfigWriter.WriteWcfServiceConfig(_solutionSettings.SelectedProject.GeneralSettings,settings.ProjectConfigFileNameLocal, dataSources, resultsForm.AppendResultAsync, ref this._thingstodo);

                    foreach (ThingsToDoMessage todoMsg in _thingstodo)
                    {
                        if (todoMsg.IsConfigUpdate)
                        {
                            //the update is done automatically - skip the message
                            todoMsg.Handled = true;
                        }
                    }
                }

                serviceProviderInterfaceFileNames.Clear();
                // Fills serviceProviderInterfaceFileNames with the interface files written, which
                // are then added as compile items.
                w.WcfServiceInterfacesWriter.WriteWcfServiceInterfaces(_solutionSettings.SelectedProject.GeneralSettings, dataSources, resultsForm.AppendResultAsync, ref serviceProviderInterfaceFileNames);
                if (_solutionSettings.SelectedProject.GeneralSettings.AutomaticallyModifyProjectFiles)
                {
                    w.ProjectFileWriter.IncludeCompileFiles(settings.ProjectFileNameLocal, serviceProviderInterfaceFileNames.ToArray(), null);
                    foreach (ThingsToDoMessage todoMsg in _thingstodo)
                    {
                        if (todoMsg.IsProjectFileUpdate)
                        {
                            //the update is done automatically - skip the message
                            todoMsg.Handled = true;
                        }
                    }
                }

                w.WcfServiceMarkupWriter.WriteWcfServiceMarkup(_solutionSettings.SelectedProject.GeneralSettings, dataSources, resultsForm.AppendResultAsync);

                includeFiles.Clear();
                // The service object writer reports its files through includeFiles, which are
                // applied below together with the data and business object project references.
                w.WcfServiceObjectsWriter.WriteWcfServiceObjects(_solutionSettings.SelectedProject.GeneralSettings, dataSources, resultsForm.AppendResultAsync, ref includeFiles, ref this._thingstodo);


                if (_solutionSettings.SelectedProject.GeneralSettings.AutomaticallyModifyProjectFiles)
                {
                    foreach (DependencyIncludeFile includeFile in includeFiles)
                    {
                        w.ProjectFileWriter.IncludeFiles(settings.ProjectFileNameLocal, includeFile.IncludeFileName, includeFile.IncludeFileType, includeFile.DependentUponFileName, includeFile.DependencyFileType);
                    }

                    // Same self-reference rule as in WriteSampleProjectSettings: a reference is
                    // skipped when the names match, ignoring case.
                    foreach (IDataSource dataSource in dataSources)
                    {
                        if (settings.ProjectFileNameLocal.ToLower() != dataSource.DAOPreferences.ProjectFileNameLocal.ToLower())
                        {
                            w.ProjectFileWriter.IncludeReferenceProjects(settings.ProjectFileNameLocal, new String[] { dataSource.DAOPreferences.ProjectFileNameLocal });
                        }

                        if (settings.ProjectFileNameLocal.ToLower() != dataSource.BOPreferences.ProjectFileNameLocal.ToLower())
                        {
                            w.ProjectFileWriter.IncludeReferenceProjects(settings.ProjectFileNameLocal, new String[] { dataSource.BOPreferences.ProjectFileNameLocal });
                        }
                    }
                    foreach (ThingsToDoMessage todoMsg in _thingstodo)
                    {
                        if (todoMsg.IsProjectFileUpdate)
                        {
                            //the update is done automatically - skip the message
                            todoMsg.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the composite writer for one data source: data object writer, business object
        /// writer, config writer and project file writer. Unknown data source types give null,
        /// which is passed on to ShootAsync.
        /// </summary>
        private ICodeWriter CreateWriterInstance(IDataSource currentDataSource)
        {
            Enums.DataSourceType dsType = currentDataSource.DataSourceType;
            if (dsType == Enums.DataSourceType.MSSQLSERVER)
            {
                // Repository-pattern business objects are chosen by the project's general
                // settings, the same way for every database type.
                IWriterBusinessObject csBo = (_solutionSettings.SelectedProject.GeneralSettings.GenerateRepositoryPattern) ? (IWriterBusinessObject) new CodeWriters.CS.CsWriterBusinessObjects_Repo() : new CodeWriters.CS.CsWriterBusinessObjects();
                IWriterDataObject csDo;

                // SQL Server and MySQL switch between inline SQL and stored procedure writers on
                // SPInlineSql; Oracle below always uses its stored procedure writer.
                if (currentDataSource.DAOPreferences.SPInlineSql)
                {
                    CodeWriters.CS.MSQL1.SpWriter_InlineSql spw = new CodeWriters.CS.MSQL1.SpWriter_InlineSql();
                    csDo = new CodeWriters.CS.MSQL1.CsWriterDataObjects_InlineSql(spw);
                }
                else
                {
                    CodeWriters.CS.MSQL1.SpWriter spw = new CodeWriters.CS.MSQL1.SpWriter();
                    csDo = new CodeWriters.CS.MSQL1.CsWriterDataObjects(spw);
                }

 

                IWriterDataLayerConfig daoCfg = new CodeWriters.ConfigWriter();
                IWriterProjectFile projFile = new CodeWriters.VisualStudioProjectWriter();
                ICodeWriter csInstance = new CodeWriters.CS.CsCodeWriterComposite(csDo, csBo, daoCfg, projFile);
                return csInstance;
            }
            if (dsType == Enums.DataSourceType.ORACLEGENERIC)
            {
                IWriterBusinessObject csBo = (_solutionSettings.SelectedProject.GeneralSettings.GenerateRepositoryPattern) ? (IWriterBusinessObject)new CodeWriters.CS.CsWriterBusinessObjects_Repo() : new CodeWriters.CS.CsWriterBusinessObjects();
                CodeWriters.CS.OracleSQL1.OracleSpWriter spw = new CodeWriters.CS.OracleSQL1.OracleSpWriter();
                IWriterDataObject csDo = new CodeWriters.CS.OracleSQL1.CsWriterDataObjects(spw);
                IWriterDataLayerConfig daoCfg = new CodeWriters.ConfigWriter();
                IWriterProjectFile projFile = new CodeWriters.VisualStudioProjectWriter();
                ICodeWriter csInstance = new CodeWriters.CS.CsCodeWriterComposite(csDo, csBo, daoCfg, projFile);
                return csInstance;
            }
            if (dsType == Enums.DataSourceType.MYSQL55)
            {
                IWriterBusinessObject csBo = (_solutionSettings.SelectedProject.GeneralSettings.GenerateRepositoryPattern) ? (IWriterBusinessObject)new CodeWriters.CS.CsWriterBusinessObjects_Repo() : new CodeWriters.CS.CsWriterBusinessObjects();
                IWriterDataObject csDo;

                if (currentDataSource.DAOPreferences.SPInlineSql)
                {
                    var MYSQLspw = new CodeWriters.CS.MYSQL1.MYSQLSpWriter_InlineSql();
                    csDo = new CodeWriters.CS.MYSQL1.CsWriterDataObjects_InlineSql(MYSQLspw);
                }
                else
                {
                    var MYSQLspw = new CodeWriters.CS.MYSQL1.MYSQLSpWriter();
                    csDo = new CodeWriters.CS.MYSQL1.CsWriterDataObjects(MYSQLspw);
                }

                IWriterDataLayerConfig daoCfg = new CodeWriters.ConfigWriter();
                IWriterProjectFile projFile = new CodeWriters.VisualStudioProjectWriter();
                ICodeWriter csInstance = new CodeWriters.CS.CsCodeWriterComposite(csDo,csBo,daoCfg, projFile);
                return csInstance;
            }
            return null;
        }

        /// <summary>
        /// One project file writer is shared by the interface writer, the objects writer and the
        /// service, and one ConfigWriter is passed in both config positions.
        /// </summary>
        private IWriterWcfService CreateWriterWcfServiceInstance()
        {
            CodeWriters.VisualStudioProjectWriter projFile = new CodeWriters.VisualStudioProjectWriter();
            CodeWriters.ConfigWriter daoCfg = new CodeWriters.ConfigWriter();
            IWriterWcfServiceInterfaces svcInterface = new CodeWriters.CS.CsWriterWcfServiceInterfaces(projFile);
            IWriterWcfServiceObjects svcObjects = new CodeWriters.CS.CsWriterWcfServiceObjects(projFile);

            IWriterWcfService wcfService = new CodeWriters.CS.CsWriterWcfService(projFile, daoCfg, daoCfg, svcObjects, svcInterface);
            return wcfService;
        }

        /// <summary>
        /// A fresh sample writer set per call, with one ConfigWriter filling all four config
        /// positions and a single project file writer.
        /// </summary>
        private IWriterSamples CreateWriterSampleInstance()
        {
            CodeWriters.VisualStudioProjectWriter projFile = new CodeWriters.VisualStudioProjectWriter();
            CodeWriters.ConfigWriter daoCfg = new CodeWriters.ConfigWriter();


            IWriterSamples sampleInstances = new CodeWriters.CS.CsWriterSamples(daoCfg, daoCfg, daoCfg, daoCfg, projFile);
            return sampleInstances;
        }

        public Enums.Environment Environment
        {
            get { return _environment; }
            set { _environment = value; }
        }


        /// <summary>
        /// Host delegate describing where the control runs. Assigning it sets Environment, which
        /// later feeds new solutions and wizard sessions.
        /// </summary>
        public System.Func<string> GetEnvironmentStringFunc
        {
            get { return _getEnvironmentStringFunc; }
            // The function is called as soon as it is assigned, so it must not be null.
            // Environment starts as Unknown, so a null or empty reply leaves it there. Matching
            // ignores case, and the first match wins. For example, "Visual Studio - Version:15.0"
            // gives VisualStudio2017, and so does a newer version such as "Visual Studio -
            // Version:17.0"; other Visual Studio replies fall through to VisualStudio2013. Assign
            // it before opening or creating a project, since both read the environment.
            set 
            { 
                _environment = Enums.Environment.Unknown;
                _getEnvironmentStringFunc = value;
                string typeOfProject = _getEnvironmentStringFunc();
                if (string.IsNullOrEmpty(typeOfProject))
                {
                    return;
                }
                typeOfProject = typeOfProject.ToUpper();
                if (typeOfProject.Contains("STANDALONE"))
                {
                    _environment = Enums.Environment.Standalone;
                }
                else if (typeOfProject.Contains("API"))
                {
                    _environment = Enums.Environment.API;
               }
                else if (typeOfProject.Contains("ENTERPRISE ARCHITECT"))
                {
                    _environment = Enums.Environment.EnterpriseArchitect;

                }
                else if (typeOfProject.Contains("ACTIVEXCTRL"))
                {
                    _environment = Enums.Environment.ActiveXCtrl;

                }
                else if (typeOfProject.Contains("VISUAL STUDIO - VERSION:10"))
                {
                    _environment = Enums.Environment.VisualStudio2010;
                }
                else if (typeOfProject.Contains("VISUAL STUDIO - VERSION:11"))
                {
                    _environment = Enums.Environment.VisualStudio2012;
                }
                else if (typeOfProject.Contains("VISUAL STUDIO - VERSION:12"))
                {
                    _environment = Enums.Environment.VisualStudio2013;
                }
                else if (typeOfProject.Contains("VISUAL STUDIO - VERSION:14"))
                {
                    _environment = Enums.Environment.VisualStudio2015;
                }
                else if (typeOfProject.Contains("VISUAL STUDIO - VERSION:15") || (typeOfProject.Contains("VISUAL STUDIO - VERSION:")
                    && int.TryParse(typeOfProject.Substring(typeOfProject.IndexOf("VERSION:") + 8).Split('.')[0], out int newerVersion) && newerVersion > 15))
                {
                    // The newer-version test reads the digits after "VERSION:" up to the first
                    // dot, so "VERSION:16.4" gives 16. Text that does not parse as an integer
                    // fails the test and falls to the next branch.
                    _environment = Enums.Environment.VisualStudio2017;
                }
                else if (typeOfProject.Contains("VISUAL STUDIO"))
                {
                    _environment = Enums.Environment.VisualStudio2013;

                }
                else
                {
                    _environment = Enums.Environment.Unknown;
                }
            }
        }

        /// <summary>
        /// Query delegate used for "IS SOLUTION OPEN" and "SOLUTION FILE NAME".
        /// </summary>
        public System.Func<string, string> GetEnvironmentStateFunc
        {
            get { return _getEnvironmentStateFunc; }
            set { _getEnvironmentStateFunc = value; }
        }

        /// <summary>
        /// Command delegate. Every call in this file passes an array of command strings.
        /// </summary>
        public System.Func<object[], bool> SetEnvironmentStateFunc
        {
            get { return _setEnvironmentStateFunc; }
            set { _setEnvironmentStateFunc = value; }
        }

        /// <summary>
        /// Runs after a tab change. It saves the settings, clears the display area and loads the
        /// form whose tab is now selected. The data objects, business objects and data operations
        /// forms are reinitialised each time so they reflect the current project.
        /// </summary>
        private void mainTabControl_CurrentChanged(object sender, EventArgs e)
        {
            if (_solutionSettings == null)
            {
                return;
            }
            // Every tab switch writes the settings to disk.
            _solutionSettings.Save();
            RemoveUserControls();

            // SelectedItem must be a TabItem, since its Name is read directly.
            if ((this.mainTabControl.SelectedItem as TabItem).Name == "generalSettingsTab")
            {
                LoadUserControlToDisplayArea(generalSettingsForm);
            }
            if ((this.mainTabControl.SelectedItem as TabItem).Name == "advancedOptionsTab")
            {
                LoadUserControlToDisplayArea(advancedOptionsForm);
            }
            if ((this.mainTabControl.SelectedItem as TabItem).Name == "dataObjectsTab")
            {
                this.dataObjectsForm.Initialize(_solutionSettings.SelectedProject);
                LoadUserControlToDisplayArea(dataObjectsForm);
            }
            if ((this.mainTabControl.SelectedItem as TabItem).Name == "dataSourcesTab")
            {
                LoadUserControlToDisplayArea(dataSourcesForm);
            }
            if ((this.mainTabControl.SelectedItem as TabItem).Name == "businessObjectsTab")
            {
                this.businessObjectsForm.Initialize(_solutionSettings.SelectedProject);
                LoadUserControlToDisplayArea(businessObjectsForm);
                this.businessObjectsForm.RefreshDisplay();
            }
            if ((this.mainTabControl.SelectedItem as TabItem).Name == "dataOperationsTab")
            {
                this.dataOperationsForm.Initialize(_solutionSettings.SelectedProject);
                LoadUserControlToDisplayArea(dataOperationsForm);
                this.dataOperationsForm.RefreshDisplay();
            }

            // The results tab exists only while it is selected; moving to any other tab removes it
            // until the next generation run adds it back.
            if ((this.mainTabControl.SelectedItem as TabItem).Name != "resultsTabItem")
            {
                this.mainTabControl.Items.Remove(resultsTabItem);
            }
        }
        /// <summary>
        /// Validates the form of the tab being left. On failure the selection is set back to that
        /// tab and the validation message is shown with the tab's header text.
        /// </summary>
        private void mainTabControl_CurrentChanging(object sender, CurrentChangingEventArgs e)
        {
            if (_solutionSettings == null)
            {
                return;
            }
           
            if (e.IsCancelable)
            {
                string msg = "";            
                // The header of every tab must be a Label, and its Name must be a key in
                // _tabItemContentDictionary, or the casts and lookup here throw.
                FrameworkElement fe = ((ICollectionView)sender).CurrentItem as FrameworkElement;
                string headerName = ((Label)((TabItem)fe).Header).Content.ToString();

                TabItem tabItem = (TabItem)fe;
                string tabItemName = ((TabItem)fe).Name;
                object objuserControl =  _tabItemContentDictionary[tabItemName];
                if (objuserControl is IValidateable)
                {
                    if (!(objuserControl as IValidateable).Validate(ref msg))
                    {
                        // Setting SelectedItem back to the outgoing tab keeps the user on the form
                        // that failed validation.
                        this.mainTabControl.SelectedItem = tabItem; //cancel the tab change..
                        ShowMessage(msg, headerName);
                    }
                }
            }
        }

        /// <summary>
        /// Keys must match the tab Name values used in the tab handlers. Dictionary.Add throws on a
        /// duplicate key, so this can run only once per instance.
        /// </summary>
        void SetupTabItemContentDictionary() 
        {
            this._tabItemContentDictionary.Add("generalSettingsTab", this.generalSettingsForm);
            this._tabItemContentDictionary.Add("advancedOptionsTab", this.advancedOptionsForm);
            this._tabItemContentDictionary.Add("dataSourcesTab", this.dataSourcesForm);
            this._tabItemContentDictionary.Add("dataObjectsTab", this.dataObjectsForm);                
            this._tabItemContentDictionary.Add("businessObjectsTab", this.businessObjectsForm);                    
            this._tabItemContentDictionary.Add("dataOperationsTab", this.dataOperationsForm);
            this._tabItemContentDictionary.Add("resultsTabItem", this.resultsForm);
        }


        /// <summary>
        /// Starts the new-project wizard. If a solution is open the user must confirm first; No
        /// leaves everything unchanged.
        /// </summary>
        private void NewProjectBtn_Click(object sender, RoutedEventArgs e)
        {
            if(this._solutionSettings != null)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("This will close the current CodeTrigger solution and create a new one. Continue? \r\n[Yes] to close current CodeTrigger solution\r\n[No] to cancel", "Close current CodeTrigger solution", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }

            this.navigationPanel.IsEnabled = false;
            ShowTabControl(false, -1);
            RemoveUserControls();
            LoadUserControlToDisplayArea(this.newProjectWizard);
            // Each wizard session gets fresh data built from the licence, the current Environment
            // and C# as the language.
            this._wizardProjectData = new WizardWrapperData(this._license, this._environment, Enums.CodeLanguage.CS);
            this.newProjectWizard.Initialize(_wizardProjectData);
        }

        /// <summary>
        /// Opens a ".cdp" settings file. The current bindings are cleared only after a file is
        /// chosen, and the general settings tab is shown only when the load succeeds.
        /// </summary>
        private void OpenProjectBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FileDialog fDialog = new System.Windows.Forms.OpenFileDialog();
            fDialog.FileName = "";
            fDialog.Filter = "CodeTrigger ProjectFile|*.cdp";

            if ((bool)(fDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK))
            {
                // Clearing the wizard data stops the wizard-only message rules from applying to a
                // project opened from file.
                this._wizardProjectData = null;
                _bindingUtilities.ClearAllBindableDataSources(true);

                string fileName = fDialog.FileName;
                if (LoadProjectForReal(fileName))
                {
                    RemoveUserControls();
                    ShowTabControl(true, 0);
                    LoadUserControlToDisplayArea(generalSettingsForm);
                }
            }
        }

        /// <summary>
        /// Loads, upgrades if needed, re-points and initialises a settings file. Returns false when
        /// the user declines the upgrade or any step throws; after a throw the screen is reset to
        /// the no-project state.
        /// </summary>
        private bool LoadProjectForReal(string fileName)
        {
            try
            {
                // Settings are built with the current licence and Environment before the file is
                // read.
                _solutionSettings = new SolutionSettings(_license, Environment);
                if (_solutionSettings.ProjectUpgradeRequired(fileName))
                {
                    if (System.Windows.MessageBox.Show(fileName + " is an older version of the CodeTrigger config file. Do you wish to upgrade the CodeTrigger project settings? This process cannot be undone, and may not be 100% successfull. You are strongly advised to make a backup before proceeding.", "Upgrade settings to config file version 5.0?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                    else
                    { 
                        // Backs up to the same name plus ".bak", e.g. "Orders.cdp" to
                        // "Orders.cdp.bak". FileInfo.CopyTo without overwrite throws if that
                        // backup already exists, and the catch below reports it as a load failure.
                        FileInfo fi = new FileInfo(fileName);
                        fi.CopyTo(fileName + ".bak");
                    }
                }
                // The settings are saved right after loading, so an upgraded file is written in
                // the new format.
                _solutionSettings.Load(fileName, true);
                _solutionSettings.Save();

                // If the file was opened from a different folder than the one stored in the
                // settings (compared ignoring case), SolutionLocation becomes that folder,
                // lower-cased.
                FileInfo fil = new FileInfo(fileName);
                if (fil.DirectoryName.ToLower() != _solutionSettings.SolutionLocation.ToLower())
                {
                    _solutionSettings.SolutionLocation = fil.DirectoryName.ToLower();
                }
                _solutionSettings.Save();
                Initialize(_solutionSettings);
                return true;
            }
            catch (System.Exception error)
            {
                ShowMessage("Unable to load codetrigger project file: " + error.Message, "CodeTrigger");

                // Resets to the empty state, so the half-loaded settings created above are
                // dropped.
                LoadProject();
                return false;
            }
        }

        #region display area user control load/clear
        /// <summary>
        /// Puts the screen in the no-project state: no settings, save disabled, tabs hidden,
        /// display area empty and no results tab.
        /// </summary>
        private void LoadProject()
        {
            
            _solutionSettings = null;
            this.saveSettingsButton.IsEnabled = false;
            ShowTabControl(false, -1);                    
            RemoveUserControls();
            
            if (this.mainTabControl.Items.Contains(resultsTabItem))
            {
                this.mainTabControl.Items.Remove(resultsTabItem);
            }
        }
        /// <summary>
        /// Hidden rather than collapsed, so the tab control keeps its layout space. A negative
        /// index, or hiding, leaves the selection as it is. Selecting an index that is already
        /// selected raises no change event, so callers also load the form themselves.
        /// </summary>
        void ShowTabControl(bool showTabControl, int tabItemSelectedIndex)
        {
            this.mainTabControl.Visibility = (showTabControl) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            if (showTabControl && tabItemSelectedIndex >= 0)
            {
                this.mainTabControl.SelectedIndex = tabItemSelectedIndex;
            }
        }
        void RemoveUserControl(System.Windows.Controls.UserControl customControl)
        {
            this.contentGrid.Children.Remove(customControl);
        }
        void RemoveUserControls()
        {
            this.contentGrid.Children.Clear ();
        }
        /// <summary>
        /// Adds the control only if it is not already in the grid, since adding an element that
        /// already belongs to the panel throws.
        /// </summary>
        void LoadUserControlToDisplayArea(System.Windows.Controls.UserControl customControl)
        {
            if (!this.contentGrid.Children.Contains(customControl))
            {
                this.contentGrid.Children.Add(customControl);
            }
            customControl.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion

        /// <summary>
        /// Shows the wait cursor during the save and restores the previous cursor in finally, even
        /// when Save throws and the exception propagates.
        /// </summary>
        private void SaveSettingsBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Cursor tempCursor = this.Cursor;

            try
            {
                this.Cursor = Cursors.Wait;
                _solutionSettings.Save();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this.Cursor = tempCursor;
            }
        }

        /// <summary>
        /// Shows the info panel with navigation locked. _solutionSettings may be null here, and
        /// infoCtrl_OnOk unlocks navigation again.
        /// </summary>
        private void InfoBtn_Click(object sender, RoutedEventArgs e)
        {
            this.navigationPanel.IsEnabled = false;
            ShowTabControl(false, -1);
            RemoveUserControls();
            LoadUserControlToDisplayArea(this.infoPanel);
            this.infoPanel.Initialize(_solutionSettings, _license);
        }

        /// <summary>
        /// Starts a generation run: checks the output paths, saves, shows the results tab, queues
        /// every data source that passes the filter and starts the first one. Generation continues
        /// in the completion handler; any exception here only goes to the results.
        /// </summary>
        private void ShootBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IProjectSettings prj = _solutionSettings.SelectedProject;
                string errMsg = "";
                if (!prj.ValidateOutputFilePaths(ref errMsg))
                {
                    System.Windows.MessageBox.Show(errMsg, "General Settings");
                    return;
                }
                this._solutionSettings.Save();

                // Sets the static list of escaped file names, turned from root-relative paths into
                // paths under the solution location, before any writer runs.
                ValtaTo.Common.StreamEscapedWriter.EscapedFilenames = FilePathUtilities.GetFromRootRelativePath(prj.GeneralSettings.EscapedFilenames.ToList(), _solutionSettings.SolutionLocation).ToList();

                resultsForm.ClearResults();
                // The results tab is added here because the tab-change handler removes it whenever
                // another tab is selected.
                if (!mainTabControl.Items.Contains(resultsTabItem))
                {
                    mainTabControl.Items.Add(resultsTabItem);
                }

                mainTabControl.SelectedItem = resultsTabItem;

                // Loaded after the selection, because the tab-change handler clears the display
                // area when the results tab becomes selected.
                LoadUserControlToDisplayArea(this.resultsForm);

                _thingstodo = new List<ThingsToDoMessage>();                

                _currentDataSources.Clear();


                CollectionViewSource collectionViewSource = new CollectionViewSource();
                collectionViewSource.Source = prj.ListDataSources;
                _dataSourceCollectionView = collectionViewSource.View;
                // A data source is generated only if at least one of its schema objects is
                // selected and at least one business object has a selected data object. For
                // example, a source with selected tables but no selected business object data
                // objects is skipped. Each business object must be a BusinessObject, since its
                // DataObject is read after the cast.
                _dataSourceCollectionView.Filter = delegate(object item)
                {
                    IDataSource itemAsDataSource = item as IDataSource;
                    if (itemAsDataSource == null)
                    {
                        return false;
                    }

                    bool anySelected = false;
                    foreach (SchemaObject schemaItem in itemAsDataSource.SchemaObjectCollection)
                    {
                        if (schemaItem.Selected)
                        {
                            anySelected = true;
                        }
                    }
                    if (!anySelected)
                    {
                        return false;
                    }

                    foreach (IBusinessObject boItem in itemAsDataSource.BusinessObjectCollection)
                    {
                        BusinessObject boItemAsBusObj = boItem as BusinessObject;
                        if (boItemAsBusObj.DataObject.Selected)
                        {
                            return true;
                        }
                    }
                    return false;

                };
                // Enumerating the view applies the filter, and the result is copied into the
                // queue.
                foreach (IDataSource dataSource in _dataSourceCollectionView)
                {
                    _currentDataSources.Add(dataSource);
                }
                resultsForm.AppendResultAsync("Beginning code generation..please wait..\r\n");

                // The host saves and unloads the projects before files are rewritten; the
                // completion handler reloads them. This is skipped when no source is queued.
                if (_solutionSettings.IsVisualStudioEnvironment && this._setEnvironmentStateFunc != null)
                {
                    if (_currentDataSources.Count > 0)
                    {
                        resultsForm.AppendResultAsync("Unloading projects..\r\n");
                       this._liveSolutionFileName = this._getEnvironmentStateFunc("SOLUTION FILE NAME");

                        IList<string> files = prj.UniqueProjectFilenames(true, true);
                        string fileList = string.Join("|", files);
                        _setEnvironmentStateFunc(new object[] { "SAVE ALL PROJECTS", "UNLOAD ALL PROJECTS|" + fileList });
                    }
                } 
                
                // With nothing queued, the run ends here and the completion handler is never
                // reached.
                if (_currentDataSources.Count < 1)
                {
                    resultsForm.AppendResultAsync("No business objects selected\r\n");
                    resultsForm.AppendResultAsync("Code generation terminated\r\n");
                }
                else
                {
                    this._codegenDateTimeStart = System.DateTime.Now; 
                    // Starts the first source; each later one is started from the completion
                    // handler.
                    this._currentDataSources[0].ShootAsync(resultsForm.AppendResultAsync, CreateWriterInstance(this._currentDataSources[0]), !this._solutionSettings.IsNonTrialLicense, ref _thingstodo); //generates next item
                }
            }
            catch (Exception err)
            {
                resultsForm.AppendResultAsync(err.Message);
            }
        }

        /// <summary>
        /// Uses the Windows Forms message box with the given text and caption.
        /// </summary>
        private void ShowMessage(string msg, string header)
        {
            System.Windows.Forms.MessageBox.Show(msg, header);
        }
    }
}
