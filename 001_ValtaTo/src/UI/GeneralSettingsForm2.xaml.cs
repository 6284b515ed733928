/*
 * Runs the add-project flow for a solution. A standard options control lists the solution's
 * projects; when it asks for a project of a given type, the matching wizard control is prepared
 * and shown with it in WizardPanel. Initialize must run first, because every handler reads the
 * solution settings it stores. All ten wizards report create and cancel through the same two
 * handlers, so the type-specific wizard data kept in _wizardModel carries the state from the start
 * of the flow to its end. On create the type's writer writes the project, its settings go first in
 * the project list and are saved, and listeners get the writer's results; on cancel or failure the
 * panel returns to the standard options and a cancel event is raised.
 */
using ValtaTo.Common;
using ValtaTo.Interfaces;
using ValtaTo.UI.CommonControls;
using ValtaTo.UI.Preferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common = ValtaTo.Common;

namespace ValtaTo.UI
{
    /// <summary>
    /// Interaction logic for GeneralSettingsForm2.xaml
    /// </summary>
    public sealed partial class GeneralSettingsForm2 : UserControl, IValidateable
    {
        /// <summary>
        /// Set by Initialize and read by every handler, so any handler that runs before Initialize
        /// has nothing to work with.
        /// </summary>
        private ISolutionSettings _solutionSettings;
        /// <summary>
        /// Wizard data for the project being added, set when a wizard is opened and read by the
        /// create handler to pick the writer and build the project settings.
        /// </summary>
        private IWizardDataProject _wizardModel;

        private EditDAOPreferencesCtrl_MSQL1 _msqlPreferencesCtrl = new EditDAOPreferencesCtrl_MSQL1();
        private EditDAOPreferencesCtrl_OracleSQL1 _oraclePreferencesCtrl = new EditDAOPreferencesCtrl_OracleSQL1();
        private EditDAOPreferencesCtrl_MYSQL1 _mysqlPreferencesCtrl = new EditDAOPreferencesCtrl_MYSQL1();
        private EditDAOPreferencesCtrl_XmlFile _xmlFilePreferencesCtrl = new EditDAOPreferencesCtrl_XmlFile();

        /// <summary>
        /// Raised with null event data before a wizard is prepared, even if the requested type
        /// matches no case below.
        /// </summary>
        public event EventHandler OnProjectAdding;
        /// <summary>
        /// Carries the writer's next-step text, the data source refresh message and the wizard data
        /// of the new project, in that order.
        /// </summary>
        public event EventHandler<Tuple<string, string, IWizardDataProject>> OnProjectAdded;
        /// <summary>
        /// Raised when a wizard is cancelled and also when creating a project fails.
        /// </summary>
        public event EventHandler OnProjectAddCancelled;

        /// <summary>
        /// Every wizard is wired to the same cancel and create handlers, so the handlers learn
        /// which project is being added from _wizardModel, not from the sender.
        /// </summary>
        public GeneralSettingsForm2()
        {
            InitializeComponent();

            this.ServiceWizard.OnCancel += wizardCtrl_OnCancel;
            this.ServiceWizard.OnCreate += wizardCtrl_OnCreate;
            this.RestApiWizard.OnCancel += wizardCtrl_OnCancel;
            this.RestApiWizard.OnCreate += wizardCtrl_OnCreate;
            this.AspCore2Wizard.OnCancel += wizardCtrl_OnCancel;
            this.AspCore2Wizard.OnCreate += wizardCtrl_OnCreate;
            this.NetCore2ClassLibWizard.OnCancel += wizardCtrl_OnCancel;
            this.NetCore2ClassLibWizard.OnCreate += wizardCtrl_OnCreate;
            this.MvcWizard.OnCancel += wizardCtrl_OnCancel;
            this.MvcWizard.OnCreate += wizardCtrl_OnCreate;
            this.ClassLibWizard.OnCancel += wizardCtrl_OnCancel;
            this.ClassLibWizard.OnCreate += wizardCtrl_OnCreate;
            this.WcfWizard.OnCancel += wizardCtrl_OnCancel;
            this.WcfWizard.OnCreate += wizardCtrl_OnCreate;
            this.WpfWizard.OnCancel += wizardCtrl_OnCancel;
            this.WpfWizard.OnCreate += wizardCtrl_OnCreate;
            this.WebformsWizard.OnCancel += wizardCtrl_OnCancel;
            this.WebformsWizard.OnCreate += wizardCtrl_OnCreate;
            this.WinformsWizard.OnCancel += wizardCtrl_OnCancel;
            this.WinformsWizard.OnCreate += wizardCtrl_OnCreate;
            // This subscription starts the whole flow: the standard options control reports the
            // chosen project type here.
            this.StandardOptions.OnAddProject += StandardOptions_OnAddProject;
        }

        /// <summary>
        /// Each case follows the same order: build the type's wizard data from the current solution
        /// settings, initialize the wizard with it, hand it the existing project names, reset the
        /// panel, show the wizard, then remember the data for the create handler.
        /// </summary>
        private void StandardOptions_OnAddProject(object sender, WizardProjectType type)
        {
            if (OnProjectAdding != null) OnProjectAdding(this, null);

            // A type with no case here shows no wizard and leaves _wizardModel as it was, although
            // OnProjectAdding has already been raised.
            switch (type)
            {
                case WizardProjectType.Microservice:
                    // The cast requires the stored settings to be the concrete SolutionSettings
                    // type, or it throws InvalidCastException; the same holds in every case.
                    var microserviceWizardData = new WizardDataMicroservice((SolutionSettings)_solutionSettings
                        , _solutionSettings.Licence, _solutionSettings.Environment, Enums.CodeLanguage.CS, false);
                    this.ServiceWizard.Initialize(_solutionSettings, microserviceWizardData);

                    // ToList takes a copy of the names as they are now, so projects added or
                    // deleted later are not seen by this wizard until it is opened again.
                    this.ServiceWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(s => s.ProjectName).ToList();

                    // Resetting first clears any wizard left from an earlier add, so the panel
                    // holds only the standard options and this one wizard.
                    DisplayWizard_StandardProjectOptions();
                    ShowControl((UserControl)this.ServiceWizard);
                    // Assigned after the wizard is shown, and read by wizardCtrl_OnCreate when
                    // this wizard reports create.
                    _wizardModel = microserviceWizardData;
                    break;

                case WizardProjectType.RestApi:
                    var restApiWizardData = new WizardDataRestApi((SolutionSettings)_solutionSettings
                        , _solutionSettings.Licence, _solutionSettings.Environment, Enums.CodeLanguage.CS, false);
                    this.RestApiWizard.Initialize(_solutionSettings, restApiWizardData);

                    this.RestApiWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(s => s.ProjectName).ToList();

                    DisplayWizard_StandardProjectOptions();
                    ShowControl((UserControl)this.RestApiWizard);
                    _wizardModel = restApiWizardData;
                    break;

                case WizardProjectType.ClassLib:
                    var classlibWizardData = new WizardDataClassLib((SolutionSettings)_solutionSettings
                        , _solutionSettings.Licence, _solutionSettings.Environment, Enums.CodeLanguage.CS, false);
                    this.ClassLibWizard.Initialize(_solutionSettings, classlibWizardData);

                    this.ClassLibWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(s => s.ProjectName).ToList();

                    DisplayWizard_StandardProjectOptions();
                    ShowControl((UserControl)this.ClassLibWizard);
                    _wizardModel = classlibWizardData;
                    break;

                case WizardProjectType.Mvc:
                    var mvcWizardData = new WizardDataMvc((SolutionSettings)_solutionSettings
                        , _solutionSettings.Licence, _solutionSettings.Environment, Enums.CodeLanguage.CS, false);
                    this.MvcWizard.Initialize(_solutionSettings, mvcWizardData);

                    this.MvcWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(s => s.ProjectName).ToList();

                    DisplayWizard_StandardProjectOptions();
                    ShowControl((UserControl)this.MvcWizard);
                    _wizardModel = mvcWizardData;
                    break;

                case WizardProjectType.Webf:
                    var webfWizardData = new WizardDataWebforms((SolutionSettings)_solutionSettings
                        , _solutionSettings.Licence, _solutionSettings.Environment, Enums.CodeLanguage.CS, false);
                    this.WebformsWizard.Initialize(_solutionSettings, webfWizardData);

                    this.WebformsWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(s => s.ProjectName).ToList();

                    DisplayWizard_StandardProjectOptions();
                    ShowControl((UserControl)this.WebformsWizard);
                    _wizardModel = webfWizardData;
                    break;

                case WizardProjectType.Wcf:
                    var wcfWizardData = new WizardDataWcf((SolutionSettings)_solutionSettings
                        , _solutionSettings.Licence, _solutionSettings.Environment, Enums.CodeLanguage.CS, false);
                    this.WcfWizard.Initialize(_solutionSettings, wcfWizardData);
                    this.WcfWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(s => s.ProjectName).ToList();

                    DisplayWizard_StandardProjectOptions();
                    ShowControl((UserControl)this.WcfWizard);
                    _wizardModel = wcfWizardData;
                    break;

                case WizardProjectType.Wpf:
                    var wpfWizardData = new WizardDataWpf((SolutionSettings)_solutionSettings
                        , _solutionSettings.Licence, _solutionSettings.Environment, Enums.CodeLanguage.CS, false);
                    this.WpfWizard.Initialize(_solutionSettings, wpfWizardData);

                    this.WpfWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(s => s.ProjectName).ToList();

                    DisplayWizard_StandardProjectOptions();
                    ShowControl((UserControl)this.WpfWizard);
                    _wizardModel = wpfWizardData;
                    break;

                case WizardProjectType.Winf:
                    var winfWizardData = new WizardDataWinforms((SolutionSettings)_solutionSettings
                        , _solutionSettings.Licence, _solutionSettings.Environment, Enums.CodeLanguage.CS, false);
                    this.WinformsWizard.Initialize(_solutionSettings, winfWizardData);

                    this.WinformsWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(s => s.ProjectName).ToList();

                    DisplayWizard_StandardProjectOptions();
                    ShowControl((UserControl)this.WinformsWizard);
                    _wizardModel = winfWizardData;
                    break;

                case WizardProjectType.AspCore2:
                    var aspCore2WizardData = new WizardDataAspCore2((SolutionSettings)_solutionSettings
                        , _solutionSettings.Licence, _solutionSettings.Environment, Enums.CodeLanguage.CS, false);
                    this.AspCore2Wizard.Initialize(_solutionSettings, aspCore2WizardData);
                    this.AspCore2Wizard.ExcludedProjectNames = _solutionSettings.Projects.Select(s => s.ProjectName).ToList();


                    DisplayWizard_StandardProjectOptions();
                    ShowControl((UserControl)this.AspCore2Wizard);
                    _wizardModel = aspCore2WizardData;
                    break;

                case WizardProjectType.NetCore2ClassLib:
                    var netCore2ClasslibWizardData = new WizardDataNetCore2ClassLib((SolutionSettings)_solutionSettings
                        , _solutionSettings.Licence, _solutionSettings.Environment, Enums.CodeLanguage.CS, false);
                    this.NetCore2ClassLibWizard.Initialize(_solutionSettings, netCore2ClasslibWizardData);

                    this.NetCore2ClassLibWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(s => s.ProjectName).ToList();

                    DisplayWizard_StandardProjectOptions();
                    ShowControl((UserControl)this.NetCore2ClassLibWizard);
                    _wizardModel = netCore2ClasslibWizardData;
                    break;

                default:
                    break;
            }
            return;
        }

        /// <summary>
        /// Needs Initialize to have run and a project to be selected; the check and the message it
        /// fills come entirely from the selected project.
        /// </summary>
        public bool Validate(ref string msg)
        {
            return _solutionSettings.SelectedProject.ValidateOutputFilePaths(ref msg);
        }

        /// <summary>
        /// The panel is reset before anything is written, so the wizard is gone whether writing
        /// succeeds or fails.
        /// </summary>
        private void wizardCtrl_OnCreate(object sender, EventArgs e)
        {
            DisplayWizard_StandardProjectOptions();
            ShowControl(this.StandardOptions);
            SelectDefaultAddProjectOption();

            try
            {
                // The settings object is taken from the wizard data before the writer runs, and
                // this same object is later inserted, saved and selected.
                var projectSettings = _wizardModel.GetProjectSettings(true);

                // If the project type matches no case below, nextstep and the refresh message stay
                // empty, yet the settings are still added and saved.
                string nextstep = "";
                string msgRefreshDataSources = "";

                switch (_wizardModel.WizardProjectType)
                {
                    case WizardProjectType.Microservice:
                        nextstep = WizardWriterMicroservice.WriteProject((WizardDataMicroservice)_wizardModel, ref msgRefreshDataSources);
                        break;

                    case WizardProjectType.RestApi:
                        nextstep = WizardWriterRestApi.WriteProject((WizardDataRestApi)_wizardModel, ref msgRefreshDataSources);
                        break;

                    case WizardProjectType.ClassLib:
                        nextstep = WizardWriterClassLib.WriteProject((WizardDataClassLib)_wizardModel, ref msgRefreshDataSources);
                        break;

                    case WizardProjectType.Mvc:
                        nextstep = WizardWriterMvc.WriteProject((WizardDataMvc)_wizardModel, ref msgRefreshDataSources);
                        break;

                    case WizardProjectType.Webf:
                        nextstep = WizardWriterWebf.WriteProject((WizardDataWebforms)_wizardModel, ref msgRefreshDataSources);
                        break;

                    case WizardProjectType.Wcf:
                        // The prompt appears only when automatic build or service refresh is off;
                        // answering Yes turns both on, answering No leaves both as they were.
                        if (!_solutionSettings.RefreshServices || !_solutionSettings.BuildSolution)
                        {
                            MessageBoxResult result = MessageBox.Show("Change your CodeTrigger solution settings to automatically build the solution and update WCF service references in dependent projects?", "Update WCF service references", MessageBoxButton.YesNo);
                            // The flags change only in memory here and are persisted by the Save
                            // call after the switch, so they are lost if writing throws first.
                            if (result == MessageBoxResult.Yes)
                            {
                                _solutionSettings.BuildSolution = true;
                                _solutionSettings.RefreshServices = true;
                            }
                        }

                        nextstep = WizardWriterWcf.WriteProject((WizardDataWcf)_wizardModel, ref msgRefreshDataSources);
                        // Runs only after WriteProject has returned, so it works on a project that
                        // has already been written.
                        WizardWriterWcf.PostProcess((WizardDataWcf)_wizardModel);
                        break;

                    case WizardProjectType.Wpf:
                        nextstep = WizardWriterWpf.WriteProject((WizardDataWpf)_wizardModel, ref msgRefreshDataSources);
                        break;

                    case WizardProjectType.Winf:
                        nextstep = WizardWriterWinf.WriteProject((WizardDataWinforms)_wizardModel, ref msgRefreshDataSources);
                        break;

                    case WizardProjectType.AspCore2:
                        nextstep = WizardWriterAspCore2.WriteProject((WizardDataAspCore2)_wizardModel, ref msgRefreshDataSources);
                        break;

                    case WizardProjectType.NetCore2ClassLib:
                        nextstep = WizardWriterNetCore2ClassLib.WriteProject((WizardDataNetCore2ClassLib)_wizardModel, ref msgRefreshDataSources);
                        break;

                }
                // store updated project setting
                _solutionSettings.Projects.Insert(0, projectSettings);
                // write settings file
                _solutionSettings.Save();
                // Inserting at index 0 puts the newest project first in the list, and it is made
                // the selected project once the settings are saved.
                _solutionSettings.SelectedProject = projectSettings;

                // redisplay main 'ProjectSettings' screen
                this.StandardOptions.Initialize(_solutionSettings);

                // Listeners receive the text returned by the writer and the message the writer
                // filled through its ref parameter.
                if (OnProjectAdded != null)
                {
                    var eventResult = new Tuple<string, string, IWizardDataProject>(nextstep, msgRefreshDataSources, _wizardModel);
                    OnProjectAdded(this, eventResult);
                }
            }
            catch (Exception msg)
            {
                // Any exception from reading settings, writing, saving or notifying ends up here,
                // including one thrown after the project was already added to the list.
                MessageBox.Show("Unable to complete creation of CodeTrigger project :" + msg.Message);
                // Reuses the cancel path, so a failed create also resets the add-project choice
                // and raises OnProjectAddCancelled.
                wizardCtrl_OnCancel(this, null);
            }
        }

        /// <summary>
        /// Returns the panel to the standard options only and sets the add-project choice back to
        /// its first entry before notifying listeners.
        /// </summary>
        private void wizardCtrl_OnCancel(object sender, EventArgs e)
        {
            DisplayWizard_StandardProjectOptions();
            ShowControl(this.StandardOptions);
            SelectDefaultAddProjectOption();

            if (OnProjectAddCancelled != null)
            {
                OnProjectAddCancelled(this, null);
            }
        }

        #region Per Project Settings Area subroutines

        /// <summary>
        /// Must be called before any other member is used; it stores the settings, binds the
        /// solution label, fills the standard options and resets the panel.
        /// </summary>
        public void Initialize(ISolutionSettings solutionSettings)
        {
            _solutionSettings = solutionSettings;
            // SolutionLabel binds Content to the SolutionName of this DataContext.
            SolutionLabel.DataContext = _solutionSettings;

            this.StandardOptions.Initialize(solutionSettings);
            DisplayWizard_StandardProjectOptions();
        }

        /// <summary>
        /// Forwards to the standard options control; this form's own stored settings are not
        /// changed.
        /// </summary>
        public void SetSelectedProject(ISolutionSettings solutionSettings)
        {
            this.StandardOptions.SetSelectedProject(solutionSettings);
        }

        #endregion

        /// <summary>
        /// Index 0 puts the standard options' add-project choice back to its first entry after a
        /// wizard closes.
        /// </summary>
        private void SelectDefaultAddProjectOption()
        {
            this.StandardOptions.AddProjectSelectedIndex = 0;
        }

        public void WizardSelectDataSource(int index)
        {
        }
        /// <summary>
        /// The button's CommandParameter is expected to be a ContentPresenter whose Content is the
        /// data source of that row.
        /// </summary>
        private void DataSource_RefreshClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var dataSource = (IDataSource)((ContentPresenter)button.CommandParameter).Content;
            string msg = null;

            // The previous cursor is saved so the finally block can restore it even if the refresh
            // throws.
            var cursor = this.Cursor;
            this.Cursor = Cursors.Wait;
            try
            {
                // A false result means the refresh failed, and the out message is shown as the
                // reason.
                if (!dataSource.RefreshDataSource(out msg))
                {
                    MessageBox.Show(msg, "Error refreshing data source");
                }
            }
            finally
            {
                this.Cursor = cursor;
            }
        }

        private void DataSource_DeleteClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Reads the project settings of the row in the same way as the refresh handler, through
        /// the button's ContentPresenter.
        /// </summary>
        private void DeleteProject_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var projectSettings = (IProjectSettings)((ContentPresenter)button.CommandParameter).Content;

            // Nothing is deleted unless the user answers Yes.
            if (MessageBox.Show("Are you sure you want to delete project (settings) for '" + projectSettings.ProjectName + "'?", "Delete project settings", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                _solutionSettings.DeleteProjectSettings(projectSettings);
            }
        }
        /// <summary>
        /// Only detaches the control from the panel; the control instance is kept by this form.
        /// </summary>
        private void RemoveControl(UserControl uiControl)
        {
            WizardPanel.Children.Remove(uiControl);
        }
        private void ClearControl()
        {
            WizardPanel.Children.Clear();
        }
        /// <summary>
        /// Adds the control only if it is not already a child, because WPF does not allow one
        /// element to be added to a panel twice, then makes it visible in case it was hidden.
        /// </summary>
        private void ShowControl(UserControl uiControl)
        {
            if (!WizardPanel.Children.Contains(uiControl))
            {
                WizardPanel.Children.Add(uiControl);
            }
            uiControl.Visibility = Visibility.Visible;
        }
        #region Wizard Display
        /// <summary>
        /// Clearing and then re-adding the standard options leaves them as the only child of the
        /// panel, which is the state every wizard starts from.
        /// </summary>
        private void DisplayWizard_StandardProjectOptions()
        {
            ClearControl();        
            ShowControl(this.StandardOptions);
        }
        #endregion
    }
}
