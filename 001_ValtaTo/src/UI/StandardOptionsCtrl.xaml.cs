/*
 * Shows the solution's project settings as a reorderable list and offers a combo box for adding
 * new projects by type. Initialize wraps each IProjectSettings in a ProjectListItem that shares
 * the _projects collection, selects the current project, and passes the settings to the two
 * embedded subforms. Choosing a list row writes SelectedProject back to the settings. Picking a
 * combo entry raises OnAddProject with the matching WizardProjectType. The delete and move buttons
 * change both the visible list and the settings' Projects collection. Initialize must be called
 * before any user interaction, since every handler uses the stored settings.
 */
using ValtaTo.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ValtaTo.UI
{
    /// <summary>
    /// The CodeTrigger Standard options
    /// </summary>
    public sealed partial class StandardOptionsCtrl : UserControl, IValidateable
    {
        #region fields
        private ISolutionSettings _solutionSettings;
        private EventHandler<WizardProjectType> _onAddProject;
        /// <summary>
        /// Bound as the list box's ItemsSource, and each item receives this same collection when
        /// constructed.
        /// </summary>
        private ObservableCollection<ProjectListItem> _projects;
        #endregion

        #region constructor
        /// <summary>
        /// Contructor
        /// </summary>
        public StandardOptionsCtrl()
        {
            InitializeComponent();
            // Runs before the combo's SelectionChanged handler is attached, so the default index
            // set there raises nothing.
            InitializeProjectTypeList();
            _projects = new ObservableCollection<ProjectListItem>();
            ProjectsListBox.ItemsSource = _projects;
            ProjectsListBox.DataContext = _projects;

            AddProjectComboBox.SelectionChanged += new SelectionChangedEventHandler(_addNewProjectCB_SelectionChanged);
            ProjectsListBox.SelectionChanged += new SelectionChangedEventHandler(_projectsListGrid_SelectionChanged);
        }
        #endregion

        #region properties
        /// <summary>
        /// Event for when a new project is added
        /// </summary>
        public event EventHandler<WizardProjectType> OnAddProject
        {
            // The handlers are stored in a private delegate so the combo handler can test it for
            // null and invoke it.
            add { _onAddProject += value; }
            remove { _onAddProject -= value; }
        }
        #endregion

        #region methods
        private void _projectsListGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, for example by _projects.Clear()
            // in Initialize; SelectedProject is then left unchanged.
            if (ProjectsListBox.SelectedItem != null)
            {
                _solutionSettings.SelectedProject = ((ProjectListItem)ProjectsListBox.SelectedItem).Project;
            }
        }

        private void _addNewProjectCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is the "Add new project.." prompt, so resetting to it raises nothing. The
            // indexes follow the order of InitializeProjectTypeList; for example, 4 is "New
            // Mvc/Api Project (.Net Core)", which maps to AspCore2. When there are no subscribers,
            // no index raises anything or throws.
            if (AddProjectComboBox.SelectedIndex > 0 && _onAddProject != null)
            {
                switch (AddProjectComboBox.SelectedIndex)
                {
                    case 1:
                        _onAddProject?.Invoke(this, WizardProjectType.Microservice);
                        break;
                    case 2:
                        _onAddProject?.Invoke(this, WizardProjectType.RestApi);
                        break;
                    case 3:
                        _onAddProject?.Invoke(this, WizardProjectType.Mvc);
                        break;
                    case 4:
                        _onAddProject?.Invoke(this, WizardProjectType.AspCore2);
                        break;
                    case 5:
                        _onAddProject?.Invoke(this, WizardProjectType.NetCore2ClassLib);
                        break;
                    case 6:
                        _onAddProject?.Invoke(this, WizardProjectType.ClassLib);
                        break;
                    case 7:
                        _onAddProject?.Invoke(this, WizardProjectType.Wcf);
                        break;
                    case 8:
                        _onAddProject?.Invoke(this, WizardProjectType.Wpf);
                        break;
                    case 9:
                        _onAddProject?.Invoke(this, WizardProjectType.Webf);
                        break;
                    case 10:
                        _onAddProject?.Invoke(this, WizardProjectType.Winf);
                        break;
                    default:
                        // Reached only for an index above 10, which would need entries beyond the
                        // ten added by InitializeProjectTypeList.
                        throw new Exception("Unsupported project wizard type");
                }
            }
        }

        /// <summary>
        /// Validates the settings in the UI
        /// </summary>
        /// <returns></returns>
        public bool Validate(ref string msg)
        {
            // msg is filled by the settings' own path check.
            return _solutionSettings.ValidateOutputFilePaths(ref msg);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Initializes the control
        /// </summary>
        /// <param name="solutionSettings"></param>
        public void Initialize(ISolutionSettings solutionSettings)
        {
            _solutionSettings = solutionSettings;
            // Returns the combo to its prompt; the guard in the combo handler keeps this from
            // raising OnAddProject.
            AddProjectComboBox.SelectedIndex = 0;

            // setup the projects grid
            _projects.Clear();
            ProjectListItem item;
            // Rows are rebuilt in the order of solutionSettings.Projects. The == test on interface
            // references compares identity, and setting SelectedItem raises SelectionChanged,
            // which writes the same project back.
            foreach (IProjectSettings projSettings in solutionSettings.Projects)
            {
                item = new ProjectListItem(_projects, projSettings);
                _projects.Add(item);

                if (_solutionSettings.SelectedProject == projSettings)
                {
                    ProjectsListBox.SelectedItem = item;
                }
            }

            // The subforms are initialized after the list is built, and the general form gets the
            // currently selected project.
            SolutionSettingsForm.Initialize(solutionSettings);
            GeneralSettingsForm.Initialize(solutionSettings, solutionSettings.SelectedProject);
        }

        /// <summary>
        /// Sets the selected project
        /// </summary>
        /// <param name="solutionSettings"></param>
        public void SetSelectedProject(ISolutionSettings solutionSettings)
        {
            // Only refreshes the general settings form; the list box selection is not touched.
            GeneralSettingsForm.Initialize(solutionSettings, solutionSettings.SelectedProject);
        }
        #endregion
        
        /// <summary>
        /// Initializes the list of supported project types for the generate project wizard
        /// </summary>
        public void InitializeProjectTypeList()
        {
            AddProjectComboBox.Items.Add("Add new project..");
            AddProjectComboBox.Items.Add("New Microservice");
            AddProjectComboBox.Items.Add("New RestApi");
            AddProjectComboBox.Items.Add("New Mvc Project");
            AddProjectComboBox.Items.Add("New Mvc/Api Project (.Net Core)");
            AddProjectComboBox.Items.Add("New Class Library (.Net Core)");
            AddProjectComboBox.Items.Add("New Class Library");
            AddProjectComboBox.Items.Add("New Wcf Project");
            AddProjectComboBox.Items.Add("New Wpf Project");
            AddProjectComboBox.Items.Add("New Webforms Project");
            AddProjectComboBox.Items.Add("New Winforms Project");
            AddProjectComboBox.SelectedIndex = 0; // defaults
        }

        #region events for uicontrol
        private void DeleteProject_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // The button's CommandParameter is expected to be the row's ContentPresenter, whose
            // Content is the ProjectListItem.
            ProjectListItem item = (ProjectListItem)((ContentPresenter)btn.CommandParameter).Content;

            if (MessageBox.Show("Are you sure you want to delete project (settings) for '" + item.Project.ProjectName + "'?", "Delete project settings", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (_solutionSettings.SelectedProject == item.Project)
                {
                    // When the selected project is being deleted, selection moves to the first
                    // row, or to the second if the first is the one going. For example, deleting
                    // row 0 of three selects row 1, which becomes row 0 after removal.
                    if (_projects.IndexOf(item) != 0)
                        ProjectsListBox.SelectedIndex = 0;
                    else
                        ProjectsListBox.SelectedIndex = 1;
                }
                // The row is removed, the settings are deleted and saved, and then every remaining
                // item refreshes its position.
                _projects.Remove(item);
                _solutionSettings.DeleteProjectSettings(item.Project);
                _solutionSettings.Save();

                foreach(ProjectListItem projItem in _projects)
                {
                    projItem.UpdatePosition();
                }
            }
        }

        private void MoveProjectUp_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            ProjectListItem item = (ProjectListItem)((ContentPresenter)btn.CommandParameter).Content;
            IProjectSettings project = item.Project;

            // Returns for the top row (index 0) or a project not found (-1). For example, index 2
            // calls Move(2, 1), and then the list item moves to match.
            if (_solutionSettings.Projects.IndexOf(project) <= 0) return; // guard

            _solutionSettings.Projects.Move(_solutionSettings.Projects.IndexOf(project), _solutionSettings.Projects.IndexOf(project) - 1);
            item.MoveUp();
        }

        private void MoveProjectDown_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            ProjectListItem item = (ProjectListItem)((ContentPresenter)btn.CommandParameter).Content;
            IProjectSettings project = item.Project;

            // Returns for the last row; with Count 3, index 2 returns, while index 1 calls Move(1,
            // 2).
            if (_solutionSettings.Projects.IndexOf(project) >= _solutionSettings.Projects.Count - 1) return; // guard


            _solutionSettings.Projects.Move(_solutionSettings.Projects.IndexOf(project), _solutionSettings.Projects.IndexOf(project) + 1);
            item.MoveDown();
        }

        /// <summary>
        /// set the selecteditem in the addnewproject combobox
        /// </summary>
        public int AddProjectSelectedIndex
        {
            // Setting 0 resets to the prompt silently; setting 1 to 10 raises the matching
            // OnAddProject as if the user had picked that entry.
            set { this.AddProjectComboBox.SelectedIndex = value; }
        }
        #endregion
    }
}
