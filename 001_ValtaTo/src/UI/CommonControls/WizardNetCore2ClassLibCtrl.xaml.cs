/*
 * Runs a two-step wizard inside a WPF user control: a project page, then a data source page, shown
 * one at a time in ContentGrid. Initialize binds the shared wizard data to both pages and opens
 * the project page. Next validates the visible page and either moves on or raises OnCreate, while
 * Back returns to the project page or raises OnBack. The current step is read from which page is
 * Visible, so every switch first collapses both pages through displayStep and then shows one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using ValtaTo.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.UI.CommonControls
{
	/// <summary>
	/// Interaction logic for WizardNetCore2ClassLibCtrl.xaml
	/// </summary>
    public sealed partial class WizardNetCore2ClassLibCtrl : UserControl
    {
        #region Events
        public event EventHandler OnBack;
        public event EventHandler OnCancel;
        public event EventHandler OnCreate;

        #endregion

        #region Methods
        public WizardNetCore2ClassLibCtrl()
		{
			this.InitializeComponent();
            // The database choices are passed as one pipe-separated string for the data source
            // page to split into its list.
            DataSourcePage.InitializeDataSourceTypeList("MS SQL SERVER (2005+)|MYSQL 5.5+|ORACLE (11g+)");
		}

        public void SetTheme(System.Uri theme)
        {
            ChangeTheme(theme);
        }
  
        
        #region ThemeChange
        public System.Windows.ResourceDictionary ThemeDictionary
        {
            // Requires Resources to hold at least one merged dictionary; index 0 throws if the
            // XAML declares none.
            get { return this.Resources.MergedDictionaries[0]; }
        }
        public void ChangeTheme(System.Uri uri)
        {
            // Clearing first keeps a single theme inside the dictionary, so repeated calls replace
            // the theme instead of stacking them.
            ThemeDictionary.MergedDictionaries.Clear();
            ThemeDictionary.MergedDictionaries.Add(new System.Windows.ResourceDictionary() { Source = uri });
        }
        #endregion


        /// <summary>
        /// Must run before any button click, because titleBarBtns_SelectAvailable casts DataContext
        /// to WizardDataNetCore2ClassLib.
        /// </summary>
        public void Initialize(ISolutionSettings solutionSettings, WizardDataNetCore2ClassLib wizardData)
        {
            this.DataContext = wizardData;
            ProjectPage.Initialize(wizardData);
            DataSourcePage.Initialize(solutionSettings,wizardData);

            // Collapsing both pages before showing the project page makes it the only Visible
            // page, which the button logic relies on.
            displayStep();
            setLeftClientControl(ProjectPage);
            titleBarBtns_SelectAvailable();
        }


        #endregion

        #region Events
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (OnCancel != null)
            {
                OnCancel(this, null);
            }
        }
        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            titleBarBtns_NextClk();

        }
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            titleBarBtns_BackClk();
        }
        #endregion

        #region Private Methods
        private void displayStep()
        {
            this.ContentGrid.Children.Clear();
            this.ProjectPage.Visibility = Visibility.Collapsed;
            this.DataSourcePage.Visibility = Visibility.Collapsed;
        }

        private void setLeftClientControl(UserControl ctrl)
        {
            if (!ContentGrid.Children.Contains(ctrl))
            {
                ContentGrid.Children.Add(ctrl);
            }
            ctrl.Visibility = Visibility.Visible;
        }


        private void titleBarBtns_SelectAvailable()
        {
            // Disable the back and next buttons
            BackButton.IsEnabled = false;
            NextButton.IsEnabled = false;
            NextButton.Content = "Next";

            // Hidden keeps the button's layout space; the branches below re-enable Next but never
            // change this visibility.
            NextButton.Visibility = ((WizardDataNetCore2ClassLib)this.DataContext).IsWizardAvailable ? Visibility.Visible : Visibility.Hidden;

            if (ProjectPage.Visibility == Visibility.Visible)
            {
                // On the first step Back is offered only when the control is wrapped by a host
                // that handles OnBack.
                if (IsWrapped)
                {
                    BackButton.IsEnabled = true;
                    BackButton.Visibility = Visibility.Visible;
                }
                else
                {
                    BackButton.IsEnabled = false;
                    BackButton.Visibility = Visibility.Collapsed;
                }
                NextButton.Content = "Next";
                NextButton.IsEnabled = true;
            }

            else if (DataSourcePage.Visibility == Visibility.Visible)
            {
                BackButton.IsEnabled = true;
                BackButton.Visibility = Visibility.Visible;
                // On the last step Next is relabelled Create, and clicking it raises OnCreate
                // instead of advancing.
                NextButton.Content = "Create";
                NextButton.IsEnabled = true;
            }


        }

        private void titleBarBtns_NextClk()
        {
            // Short-circuiting means each page's Validate runs only while that page is shown; a
            // failed check leaves the current step unchanged.
            if ((ProjectPage.Visibility == Visibility.Visible) && ProjectPage.Validate())
            {
                displayStep();
                setLeftClientControl(DataSourcePage);
                titleBarBtns_SelectAvailable();
            }
            else if ((DataSourcePage.Visibility == Visibility.Visible) && DataSourcePage.Validate())
            {
                if (OnCreate != null)
                {
                    OnCreate(this, null);
                }
            }

        }

        private void titleBarBtns_BackClk()
        {
            // When not wrapped, or when no handler is attached, Back on the first step does
            // nothing.
            if ((ProjectPage.Visibility == Visibility.Visible) && IsWrapped && (OnBack != null))
            {
                OnBack(this, null);
            }
            else if (DataSourcePage.Visibility == Visibility.Visible)
            {
                displayStep();
                this.setLeftClientControl(ProjectPage);
                titleBarBtns_SelectAvailable();
            }
        }

        #endregion

        public void SelectFoldersWizard()
        {
            throw new NotImplementedException();
        }

        // Setter methods which call the sub controls
        public IList<string> ExcludedProjectNames { set { ProjectPage.ExcludedProjectNames = value; } }

        // Configures the specific mode of operation
        public bool IsWrapped { get; set; } = false;

    }
}
