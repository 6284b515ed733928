using System;
using System.Linq;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.IO;
using ValtaTo.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Interaction logic for WizardWrapperCtrl.xaml
    /// </summary>
    public sealed partial class WizardWrapperCtrl : UserControl
    {
        /// <summary>
        /// Shows either the options panel or one child wizard in ContentPanel, swapping them by
        /// removing and adding children. Until Initialize runs, all ten wizards remain children in
        /// their Collapsed state.
        /// </summary>
        WizardWrapperData _wizardWrapperData;
        IWizardDataProject _wizardDataProject;
        ISolutionSettings _solutionSettings;
        /// <summary>
        /// Raised by the Cancel button, by a child wizard's cancel, and after a failed creation.
        /// </summary>
        public event EventHandler OnCancel;
        /// <summary>
        /// The tuple carries the solution settings, the project file name and path from the writer,
        /// and the wizard data.
        /// </summary>
        public event EventHandler<Tuple<ISolutionSettings,string,string, IWizardDataProject>> OnCreated;
        public event EventHandler OnWizardSelected;
        System.Windows.Forms.FolderBrowserDialog _projectPathTxtBx = new System.Windows.Forms.FolderBrowserDialog();
        /// <summary>
        /// The three items are fields, re-added on every Initialize after Items.Clear, so
        /// RdBtnOption_Checked can select _vs2017 by reference.
        /// </summary>
        ComboBoxItem _vs2013 = new ComboBoxItem() {  Content = "VS2013", Name="VS2013" };
        ComboBoxItem _vs2015 = new ComboBoxItem() { Content = "VS2015", Name = "VS2015" };
        ComboBoxItem _vs2017 = new ComboBoxItem() { Content = "VS2017", Name = "VS2017" };
        /// <summary>
        /// Holds the ten type radio buttons. Their order here does not matter, because every use
        /// walks the whole list.
        /// </summary>
        ArrayList _selectButtonList = new ArrayList();

        public WizardWrapperCtrl()
        {

            InitializeComponent();
            BrowseButton.Click += _projectPathTxtBx_DefaultButtonClick;

            //Initialize buttons
            _selectButtonList.Add(TypeRadio27);
            _selectButtonList.Add(TypeRadio8);
            _selectButtonList.Add(TypeRadio10);
            _selectButtonList.Add(TypeRadio12);
            _selectButtonList.Add(TypeRadio23);
            _selectButtonList.Add(TypeRadio25);
            _selectButtonList.Add(TypeRadio15);
            _selectButtonList.Add(TypeRadio17);
            _selectButtonList.Add(TypeRadio19);
            _selectButtonList.Add(TypeRadio21);
            
            foreach (RadioButton item in _selectButtonList)
            {
                item.Checked += RdBtnOption_Checked;
            }

            //Register to child control events
            ServiceWizard.OnCancel += wizardCtrl_OnCancel;
            ServiceWizard.OnCreate += wizardCtrl_OnCreate;
            ServiceWizard.OnBack += wizardCtrl_OnBack;

            RestApiWizard.OnCancel += wizardCtrl_OnCancel;
            RestApiWizard.OnCreate += wizardCtrl_OnCreate;
            RestApiWizard.OnBack += wizardCtrl_OnBack;

            AspCore2Wizard.OnCancel += wizardCtrl_OnCancel;
            AspCore2Wizard.OnCreate += wizardCtrl_OnCreate;
            AspCore2Wizard.OnBack += wizardCtrl_OnBack;

            NetCore2ClassLibWizard.OnCancel += wizardCtrl_OnCancel;
            NetCore2ClassLibWizard.OnCreate += wizardCtrl_OnCreate;
            NetCore2ClassLibWizard.OnBack += wizardCtrl_OnBack;

            MvcWizard.OnCancel += wizardCtrl_OnCancel;
            MvcWizard.OnCreate += wizardCtrl_OnCreate;
            MvcWizard.OnBack += wizardCtrl_OnBack;

            ClassLibWizard.OnCancel += wizardCtrl_OnCancel;
            ClassLibWizard.OnCreate += wizardCtrl_OnCreate;
            ClassLibWizard.OnBack += wizardCtrl_OnBack;

            WcfWizard.OnCancel += wizardCtrl_OnCancel;
            WcfWizard.OnCreate += wizardCtrl_OnCreate;
            WcfWizard.OnBack += wizardCtrl_OnBack;

            WpfWizard.OnCancel += wizardCtrl_OnCancel;
            WpfWizard.OnCreate += wizardCtrl_OnCreate;
            WpfWizard.OnBack += wizardCtrl_OnBack;

            WebformsWizard.OnCancel += wizardCtrl_OnCancel;
            WebformsWizard.OnCreate += wizardCtrl_OnCreate;
            WebformsWizard.OnBack += wizardCtrl_OnBack;

            WinformsWizard.OnCancel += wizardCtrl_OnCancel;
            WinformsWizard.OnCreate += wizardCtrl_OnCreate;
            WinformsWizard.OnBack += wizardCtrl_OnBack;
        


            // Next stays disabled until a project type is checked, and UnsetSelection disables it
            // again.
            NextButton.IsEnabled = false;
        }

        /// <summary>
        /// Load content for the wizard
        /// </summary>
        /// <param name="wizardWrapperData"></param>
        public void Initialize(WizardWrapperData wizardWrapperData)
        {
            ClearError();

            // Must be assigned before the combo selection below, because vsTypeCB_SelectionChanged
            // writes SelectedEnvironment into this object.
            _wizardWrapperData = wizardWrapperData;

           

            //Display environment selected
            EnvironmentCombo.SelectionChanged -= new SelectionChangedEventHandler(vsTypeCB_SelectionChanged);
            // The handler was detached above and is reattached below, so exactly one handler is
            // attached however often Initialize runs, and clearing the items does not run it.
            EnvironmentCombo.Items.Clear();

            //add backward compatibility
            if (_wizardWrapperData.IsCodeTriggerVisualStudioEnvironment)
            {
                 
                // In a fixed environment the combo holds only the matching item and is disabled,
                // so SelectedEnvironment ends up matching CodeTriggerEnvironment. Any other
                // environment value falls back to the VS2017 item.
                if (_wizardWrapperData.CodeTriggerEnvironment == ValtaTo.Enums.Environment.VisualStudio2013)
                    EnvironmentCombo.Items.Add(_vs2013);
                else if (_wizardWrapperData.CodeTriggerEnvironment == ValtaTo.Enums.Environment.VisualStudio2015)
                    EnvironmentCombo.Items.Add(_vs2015);
                else if (_wizardWrapperData.CodeTriggerEnvironment == ValtaTo.Enums.Environment.VisualStudio2017)
                    EnvironmentCombo.Items.Add(_vs2017);
                else
                    EnvironmentCombo.Items.Add(_vs2017); //default to 2017

                EnvironmentCombo.IsEnabled = false;
                EnvironmentPanel.Visibility = Visibility.Visible;
            }
            else
            {
                EnvironmentCombo.Items.Add(_vs2013);
                EnvironmentCombo.Items.Add(_vs2015);
                EnvironmentCombo.Items.Add(_vs2017);
                EnvironmentCombo.IsEnabled = true;
                EnvironmentPanel.Visibility = Visibility.Visible;
            }
            
            EnvironmentCombo.SelectionChanged += new SelectionChangedEventHandler(vsTypeCB_SelectionChanged);
            // Clear reset the selection to -1, so selecting index 0 is always a change and always
            // runs vsTypeCB_SelectionChanged, which sets SelectedEnvironment.
            EnvironmentCombo.SelectedIndex = 0;  //fire event
           
            //Set wizard struct
            this.DataContext = _wizardWrapperData;

            //Display default control
            ClearControlFromMain();
            ShowOption();
        }

        /// <summary>
        /// Builds a new SolutionSettings on every Next, so going Back and pressing Next again
        /// discards the previous wizard data. The solution gets CodeTriggerEnvironment, while each
        /// wizard data gets the chosen SelectedEnvironment.
        /// </summary>
        private void SetVisualPanel(WizardProjectType solutionType)
        {
            //Create solutionsSettings and new Project
            _solutionSettings = new SolutionSettings(_wizardWrapperData.License, _wizardWrapperData.CodeTriggerEnvironment);
            _solutionSettings.SolutionName = _wizardWrapperData.ProjectName;
            _solutionSettings.SolutionLocation = _wizardWrapperData.ProjectLocation;


            switch (solutionType)
            {
                case WizardProjectType.Microservice:
                    // The cast holds because _solutionSettings was just created as a
                    // SolutionSettings. IsNewSolution and IsWrapped are set before the child's
                    // Initialize is called; the other cases follow the same order.
                    var wizardDataMs = new WizardDataMicroservice((SolutionSettings)_solutionSettings, _wizardWrapperData.License, _wizardWrapperData.SelectedEnvironment, _wizardWrapperData.eCodeLanguage, false);
                    wizardDataMs.IsNewSolution = true;
                    ServiceWizard.IsWrapped = true;
                    ServiceWizard.Initialize(_solutionSettings, wizardDataMs);
                    //Get list of project names. NOTE: select must come afte the list as it will auto select first item. 
                    //Hence, service name is compared to the first item. so we need to exclude that proj name.
                    ServiceWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(x => x.ProjectName).ToList();
                    
                    ClearControlFromMain();
                    AddControlToMain(ServiceWizard);
                    _wizardDataProject = wizardDataMs;
                    break;
                case WizardProjectType.RestApi:
                    var wizardDataRestApi = new WizardDataRestApi((SolutionSettings)_solutionSettings, _wizardWrapperData.License, _wizardWrapperData.SelectedEnvironment, _wizardWrapperData.eCodeLanguage, false);
                    wizardDataRestApi.IsNewSolution = true;
                    RestApiWizard.IsWrapped = true;
                    RestApiWizard.Initialize(_solutionSettings, wizardDataRestApi);
                    //Get list of project names. NOTE: select must come afte the list as it will auto select first item. 
                    //Hence, service name is compared to the first item. so we need to exclude that proj name.
                    RestApiWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(x => x.ProjectName).ToList();

                    ClearControlFromMain();
                    AddControlToMain(RestApiWizard);
                    _wizardDataProject = wizardDataRestApi;
                    break;
                case WizardProjectType.ClassLib: //ClassLib
                    var wizardDataClassLib = new WizardDataClassLib((SolutionSettings)_solutionSettings, _wizardWrapperData.License, _wizardWrapperData.SelectedEnvironment, _wizardWrapperData.eCodeLanguage, false);
                    wizardDataClassLib.IsNewSolution = true;
                    ClassLibWizard.IsWrapped = true;
                    ClassLibWizard.Initialize(_solutionSettings, wizardDataClassLib);
                    //Get list of project names. NOTE: select must come afte the list as it will auto select first item. 
                    //Hence, service name is compared to the first item. so we need to exclude that proj name.
                    ClassLibWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(x => x.ProjectName).ToList();

                    ClearControlFromMain();
                    AddControlToMain(ClassLibWizard);
                    _wizardDataProject = wizardDataClassLib;
                    break;
                case WizardProjectType.Mvc: //Web
                    var wizardDataWeb = new WizardDataMvc((SolutionSettings)_solutionSettings, _wizardWrapperData.License, _wizardWrapperData.SelectedEnvironment, _wizardWrapperData.eCodeLanguage, false);
                    wizardDataWeb.IsNewSolution = true;
                    MvcWizard.IsWrapped = true;
                    MvcWizard.Initialize(_solutionSettings, wizardDataWeb);
                    //Get list of project names. NOTE: select must come afte the list as it will auto select first item. 
                    //Hence, service name is compared to the first item. so we need to exclude that proj name.
                    MvcWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(x => x.ProjectName).ToList();

                    ClearControlFromMain();
                    AddControlToMain(MvcWizard);
                    _wizardDataProject = wizardDataWeb;
                    break;
                case WizardProjectType.Webf: //WebForms
                    var wizardDataWebform = new WizardDataWebforms((SolutionSettings)_solutionSettings, _wizardWrapperData.License, _wizardWrapperData.SelectedEnvironment, _wizardWrapperData.eCodeLanguage, false);
                    wizardDataWebform.IsNewSolution = true;
                    WebformsWizard.IsWrapped = true;
                    WebformsWizard.Initialize(_solutionSettings, wizardDataWebform);
                    //Get list of project names. NOTE: select must come afte the list as it will auto select first item. 
                    //Hence, service name is compared to the first item. so we need to exclude that proj name.
                    WebformsWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(x => x.ProjectName).ToList();

                    ClearControlFromMain();
                    AddControlToMain(WebformsWizard);
                    _wizardDataProject = wizardDataWebform;
                    break;
                case WizardProjectType.Wcf: //Wcf
                    var wizardDataWcf = new WizardDataWcf((SolutionSettings)_solutionSettings, _wizardWrapperData.License, _wizardWrapperData.SelectedEnvironment, _wizardWrapperData.eCodeLanguage, false);
                    wizardDataWcf.IsNewSolution = true;
                    WcfWizard.IsWrapped = true;
                    WcfWizard.Initialize(_solutionSettings, wizardDataWcf);
                    //Get list of project names. NOTE: select must come afte the list as it will auto select first item. 
                    //Hence, service name is compared to the first item. so we need to exclude that proj name.
                    WcfWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(x => x.ProjectName).ToList();

                    ClearControlFromMain();
                    AddControlToMain(WcfWizard);
                    _wizardDataProject = wizardDataWcf;
                    break;
                case WizardProjectType.Wpf: //Wpf
                    var wizardDataWpf = new WizardDataWpf((SolutionSettings)_solutionSettings, _wizardWrapperData.License, _wizardWrapperData.SelectedEnvironment, _wizardWrapperData.eCodeLanguage, false);
                    wizardDataWpf.IsNewSolution = true;
                    WpfWizard.IsWrapped = true;
                    WpfWizard.Initialize(_solutionSettings, wizardDataWpf);
                    //Get list of project names. NOTE: select must come afte the list as it will auto select first item. 
                    //Hence, service name is compared to the first item. so we need to exclude that proj name.
                    WpfWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(x => x.ProjectName).ToList();

                    ClearControlFromMain();
                    AddControlToMain(WpfWizard);
                    _wizardDataProject = wizardDataWpf;
                    break;
               
                case WizardProjectType.Winf: //Winf
                    var wizardDataWinf = new WizardDataWinforms((SolutionSettings)_solutionSettings, _wizardWrapperData.License, _wizardWrapperData.SelectedEnvironment, _wizardWrapperData.eCodeLanguage, false);
                    wizardDataWinf.IsNewSolution = true;
                    WinformsWizard.IsWrapped = true;
                    WinformsWizard.Initialize(_solutionSettings, wizardDataWinf);
                    //Get list of project names. NOTE: select must come afte the list as it will auto select first item. 
                    //Hence, service name is compared to the first item. so we need to exclude that proj name.
                    WinformsWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(x => x.ProjectName).ToList();

                    ClearControlFromMain();
                    AddControlToMain(WinformsWizard);
                    _wizardDataProject = wizardDataWinf;
                    break;
                case WizardProjectType.AspCore2:
                    var wizardDataAspCore = new WizardDataAspCore2((SolutionSettings)_solutionSettings, _wizardWrapperData.License, _wizardWrapperData.SelectedEnvironment, _wizardWrapperData.eCodeLanguage, false);
                    wizardDataAspCore.IsNewSolution = true;
                    AspCore2Wizard.IsWrapped = true;
                    AspCore2Wizard.Initialize(_solutionSettings, wizardDataAspCore);
                    //Get list of project names. NOTE: select must come afte the list as it will auto select first item. 
                    //Hence, service name is compared to the first item. so we need to exclude that proj name.
                    AspCore2Wizard.ExcludedProjectNames = _solutionSettings.Projects.Select(x => x.ProjectName).ToList();

                    ClearControlFromMain();
                    AddControlToMain(AspCore2Wizard);
                    _wizardDataProject = wizardDataAspCore;
                    break;
                case WizardProjectType.NetCore2ClassLib:
                    var wizardDataNetCore2ClassLib = new WizardDataNetCore2ClassLib((SolutionSettings)_solutionSettings, _wizardWrapperData.License, _wizardWrapperData.SelectedEnvironment, _wizardWrapperData.eCodeLanguage, false);
                    wizardDataNetCore2ClassLib.IsNewSolution = true;
                    NetCore2ClassLibWizard.IsWrapped = true;
                    NetCore2ClassLibWizard.Initialize(_solutionSettings, wizardDataNetCore2ClassLib);
                    //Get list of project names. NOTE: select must come afte the list as it will auto select first item. 
                    //Hence, service name is compared to the first item. so we need to exclude that proj name.
                    NetCore2ClassLibWizard.ExcludedProjectNames = _solutionSettings.Projects.Select(x => x.ProjectName).ToList();

                    ClearControlFromMain();
                    AddControlToMain(NetCore2ClassLibWizard);
                    _wizardDataProject = wizardDataNetCore2ClassLib;
                    break;
                // For an unmatched type nothing is swapped in: the options panel stays shown and
                // _wizardDataProject keeps its previous value.
                default:
                    break;
            }
        }


        /// <summary>
        /// Receive triggered safe event
        /// </summary>
        #region Events

        private void wizardCtrl_OnCreate(object sender, EventArgs e)
        {
            try
            {
                //===STORE PROJECT SETTINGS FOR SERIALIZATION====
                IProjectSettings projectSettings = _wizardDataProject.GetProjectSettings(true);

                string projectFileName = "";
                string projectFilePath = "";


                //create project
                //so if in the multiproject will be created properly
                _solutionSettings.BuildSolution = true;
                _solutionSettings.RefreshServices = true; //for wcf and other projects which need to refresh service list

                // Each cast matches because _wizardDataProject was assigned in the same case of
                // SetVisualPanel. For an unmatched type, both strings keep their initial values
                // and the settings are still inserted.
                switch (_wizardDataProject.WizardProjectType)
                {
                    case WizardProjectType.Microservice:
                        projectFileName = WizardWriterMicroservice.WriteProject((WizardDataMicroservice)_wizardDataProject, ref projectFilePath); //**** WRITER
                        break;
                    case WizardProjectType.RestApi:
                        projectFileName = WizardWriterRestApi.WriteProject((WizardDataRestApi)_wizardDataProject, ref projectFilePath); //**** WRITER
                        break;
                    case WizardProjectType.ClassLib: //classLib
                        projectFileName = WizardWriterClassLib.WriteProject((WizardDataClassLib)_wizardDataProject, ref projectFilePath); //**** WRITER
                        break;
                    case WizardProjectType.Mvc: //web
                        projectFileName = ValtaTo.Common.WizardWriterMvc.WriteProject((WizardDataMvc)_wizardDataProject, ref projectFilePath); //**** WRITER
                        break;
                    case WizardProjectType.Webf: //webforms
                        projectFileName = ValtaTo.Common.WizardWriterWebf.WriteProject((WizardDataWebforms)_wizardDataProject, ref projectFilePath); //**** WRITER
                        break;
                    case WizardProjectType.Wcf:
                        projectFileName = WizardWriterWcf.WriteProject((WizardDataWcf)_wizardDataProject, ref projectFilePath); //**** WRITER
                        // WCF is the only type with a post-processing step after its project is
                        // written.
                        WizardWriterWcf.PostProcess((WizardDataWcf)_wizardDataProject);
                        break;
                    case WizardProjectType.Wpf:
                        projectFileName = WizardWriterWpf.WriteProject((WizardDataWpf)_wizardDataProject, ref projectFilePath); //**** WRITER
                        break;
                    case WizardProjectType.Winf:
                        projectFileName = WizardWriterWinf.WriteProject((WizardDataWinforms)_wizardDataProject, ref projectFilePath); //**** WRITER
                        break;
                    case WizardProjectType.AspCore2:
                        projectFileName = WizardWriterAspCore2.WriteProject((WizardDataAspCore2)_wizardDataProject, ref projectFilePath); //**** WRITER
                        break;
                    case WizardProjectType.NetCore2ClassLib:
                        projectFileName = WizardWriterNetCore2ClassLib.WriteProject((WizardDataNetCore2ClassLib)_wizardDataProject, ref projectFilePath); //**** WRITER
                        break;

                    default:
                        break;
                }

                //Add project at 0
                _solutionSettings.Projects.Insert(0, projectSettings);
                // The new project is made the selected one as well as placed first in Projects.
                _solutionSettings.SelectedProject = projectSettings;

                //Clear control
                ClearControlFromMain();

                //Send event
                if (OnCreated != null)
                    OnCreated(this, new Tuple<ISolutionSettings,string, string, IWizardDataProject>(_solutionSettings, projectFileName, projectFilePath, _wizardDataProject));



            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Unable to complete creation of CodeTrigger project :" + ex.Message);
                // Runs the same reset as a child cancel: options panel back, error cleared,
                // OnCancel raised.
                wizardCtrl_OnCancel(this, null);
            }
        }

        /// <summary>
        /// Receive cancel event
        /// </summary>
        private void wizardCtrl_OnCancel(object sender, EventArgs e)
        {
            //Show the control type
            ClearControlFromMain();
            ShowOption();
            ClearError();

            //If bindable then reload all
            if (OnCancel != null)
                OnCancel(this, null);
        }

        /// <summary>
        /// Back returns to the options without raising OnCancel. Name, location and the checked
        /// radio button stay as entered.
        /// </summary>
        private void wizardCtrl_OnBack(object sender, EventArgs e)
        {
            ClearControlFromMain();
            ShowOption();
            ClearError();
        }
        #endregion

        /// <summary>
        /// Out of scope event
        /// </summary>
        #region Internal event handlers for outer scope

        private void _projectPathTxtBx_DefaultButtonClick(object sender  , RoutedEventArgs e)
        {
            // The dialog instance is reused, so its previous selection is cleared before each
            // showing. ProjectLocation changes only on OK.
            _projectPathTxtBx.SelectedPath = "";
            if (_projectPathTxtBx.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _wizardWrapperData.ProjectLocation = _projectPathTxtBx.SelectedPath;
            }
        }

        private void RdBtnOption_Checked(object sender, RoutedEventArgs e)
        {
            ClearError();

            //Clear all radiobuttons
            foreach (RadioButton item in _selectButtonList)
            {
                // Each radio button sits in its own StackPanel, and WPF groups radio buttons
                // without a GroupName by parent panel, so they would not exclude each other. This
                // loop keeps a single selection by hand. Setting IsChecked to false raises
                // Unchecked, not Checked, and the sender is already checked, so the loop does not
                // re-enter this handler.
                item.IsChecked = (item == ((RadioButton)sender)); //Select current
            }

            // TypeRadio19 is the WCF option in the XAML; choosing it switches the environment
            // selection to the VS2017 item.
            if ((RadioButton)sender == TypeRadio19)
            {
                EnvironmentCombo.SelectedItem = _vs2017;
            }
            
            NextButton.IsEnabled = true;

            //Send event
            if (OnWizardSelected != null)
                OnWizardSelected(this, null);
        }

        private void vsTypeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EnvironmentCombo.SelectedItem != null)
            {
                // Items only ever come from the three fields above, so Content is one of their
                // three strings and the Unknown branch is reached only if those strings change.
                string text = (string)((ComboBoxItem)EnvironmentCombo.SelectedItem).Content;
                if (text.Contains("VS2013"))
                    _wizardWrapperData.SelectedEnvironment = ValtaTo.Enums.Environment.VisualStudio2013;
                else if (text.Contains("VS2015"))
                    _wizardWrapperData.SelectedEnvironment = ValtaTo.Enums.Environment.VisualStudio2015;
                else if (text.Contains("VS2017"))
                    _wizardWrapperData.SelectedEnvironment = ValtaTo.Enums.Environment.VisualStudio2017;
                else
                    _wizardWrapperData.SelectedEnvironment = ValtaTo.Enums.Environment.Unknown;
            }
        }
        #endregion

        /// <summary>
        /// Local internal methods
        /// </summary>
        #region Internal Methods


        private void ShowOption()
        {
            // ClearControlFromMain removes WrappedPanel from the tree as well, so it has to be
            // added back here. The field still refers to it after removal.
            if (!this.ContentPanel.Children.Contains(WrappedPanel))
                this.ContentPanel.Children.Add(WrappedPanel);

            WrappedPanel.Visibility = Visibility.Visible;
        }

        private void RemoveControlFromMain(UserControl ctrl)
        {
            this.ContentPanel.Children.Remove(ctrl);
        }

        private void AddControlToMain(UserControl ctrl)
        {
            // The Contains guard is needed because WPF throws when an element that is already a
            // child of the panel is added again.
            if (!this.ContentPanel.Children.Contains(ctrl))
                this.ContentPanel.Children.Add(ctrl);

            ctrl.Visibility = Visibility.Visible;
        }

        private void ClearControlFromMain()
        {
            // Removes every child, including WrappedPanel. Callers follow with ShowOption or
            // AddControlToMain to put something back.
            this.ContentPanel.Children.Clear();
        }

        public bool Validate()
        {
            //Validate input
            if (String.IsNullOrEmpty(_wizardWrapperData.ProjectName))
            {
                SetError("Project name required");
                return false;
            }

            if(!_wizardWrapperData.ProjectName.IsValidFilename())
            {
                SetError("Invalid project name");
                return false;
            }

            if (_wizardWrapperData.ProjectName.StartsWithNumber())
            {
                SetError("Invalid project name");
                return false;
            }

            // Rejects any double dot in the name, such as "a..b", not only a ".." path segment.
            if (_wizardWrapperData.ProjectName.Contains(".."))
            {
                SetError("Invalid project name");
                return false;
            }
            
            if (String.IsNullOrEmpty(_wizardWrapperData.ProjectLocation))
            {
                SetError("Project location required");
                return false;
            }

            //check if valid directory
            string projectSolnPath = _wizardWrapperData.ProjectLocation + "\\" + _wizardWrapperData.ProjectName;
            if (!projectSolnPath.IsValidFilePathname())
            {
                SetError("Invalid project name or file path");
                return false;
            }


            try
            {
                // Path.Combine with a single element returns it unchanged. The Uri constructor
                // throws for a relative path, so location "Work" with name "Demo" gives
                // "Work\Demo" and fails here. "C:\Work" gives "C:\Work\Demo" and passes. Only the
                // throw matters; the result is discarded.
                var uri = new Uri(System.IO.Path.Combine(new string[] { _wizardWrapperData.ProjectLocation + "\\" + _wizardWrapperData.ProjectName })).LocalPath; ;
            }   
            catch
            {
                SetError("Valid Project name\\location required");
                return false;
            }

            return true;
        }

        #endregion

        #region Button Handlers

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Unlike a child cancel, this raises OnCancel without resetting the panel or clearing
            // the error.
            if (OnCancel != null)
                OnCancel(this, null);
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            //This is the main triggger, add panel based option selected
            SetMainPanel();
        }
        #endregion

        #region Error
        private void SetMainPanel()
        {
            //Validate new jobtask input
            if (Validate() == false)
                return;

            // The type is read from _wizardWrapperData.WizardProjectType, not from the radio
            // buttons directly.
            SetVisualPanel(_wizardWrapperData.WizardProjectType);
        }


        private void ShowHideReplacementTileOption(bool val)
        {
            // Hidden keeps the panel's space in the layout, unlike Collapsed.
            EnvironmentPanel.Visibility = (val==true) ? Visibility.Visible : Visibility.Hidden;
        }


        public void SetError(string err)
        {
            ErrorText.Text = err;
        }

        /// <summary>
        /// Clear error messages
        /// </summary>
        public void ClearError()
        {
            ErrorText.Text = String.Empty;
        }

        /// <summary>
        /// Unselect anything
        /// </summary>
        public void UnsetSelection()
        {
            // Setting IsChecked to false does not raise Checked, so neither RdBtnOption_Checked
            // nor OnWizardSelected runs here.
            foreach (RadioButton item in _selectButtonList)
            {
                item.IsChecked = false;
            }

            NextButton.IsEnabled = false;
        }

        #endregion
    }
}
