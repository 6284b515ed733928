/*
 * Drives a two-step wizard that hosts the REST API settings page and the data source page inside
 * contentGrid, tracking the current step only by which page is Visible. Initialize must run first,
 * since it sets the WizardDataRestApi DataContext that CheckButtonStatus casts and puts the first
 * page in front. Next validates the visible page and either swaps to the data source page or, on
 * that page, raises OnCreate. Back either raises OnBack to the host when the control is wrapped or
 * returns from the data source page to the first page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ValtaTo.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Interaction logic for WizardRestApiCtrl.xaml
    /// </summary>
    public sealed partial class WizardRestApiCtrl : UserControl
    {
        public event EventHandler OnBack;
        public event EventHandler OnCancel;
        public event EventHandler OnCreate;

        public void SetTheme(Uri theme)
        {
            ChangeTheme(theme);
        }

        /// <summary>
        /// Expects Resources to hold at least one merged dictionary; the first one is the slot that
        /// receives theme dictionaries.
        /// </summary>
        public ResourceDictionary ThemeDictionary
        {
            get
            {
                return Resources.MergedDictionaries[0];
            }
        }

        /// <summary>
        /// Clearing before adding keeps exactly one theme dictionary inside the slot, so switching
        /// themes replaces the previous one instead of stacking on top of it.
        /// </summary>
        public void ChangeTheme(Uri uri)
        {
            ThemeDictionary.MergedDictionaries.Clear();
            ThemeDictionary.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
        }

        public WizardRestApiCtrl()
        {
            InitializeComponent();
            // The data source choices are passed as one string with entries separated by '|'.
            dataSourcePage.InitializeDataSourceTypeList("MS SQL SERVER (2005+)|MYSQL 5.5+|ORACLE (12c+)");
        }

        public void Initialize(ISolutionSettings solutionSettings, WizardDataRestApi wizardData)
        {
            DataContext = wizardData;
            
            restApiPage.Initialize(wizardData);
            dataSourcePage.Initialize(solutionSettings, wizardData);

            // Hides both pages before showing the first one, so the page visibility that
            // CheckButtonStatus reads starts from a known state.
            ReadyForStep1();
            ControlToFront(restApiPage);
            CheckButtonStatus();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (OnCancel != null)
                OnCancel(this, null);
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            CheckForNext();
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            CheckForBack();
        }

        private void ReadyForStep1()
        {
            // Removes every page from the grid and hides both; ControlToFront then adds back only
            // the page that should be shown.
            contentGrid.Children.Clear();
            restApiPage.Visibility = Visibility.Hidden;
            dataSourcePage.Visibility = Visibility.Hidden;
        }

        private void ControlToFront(UserControl control)
        {
            if (contentGrid.Children.Contains(control) == false)
                contentGrid.Children.Add(control);

            control.Visibility = Visibility.Visible;
        }

        private void CheckButtonStatus()
        {
            // Both buttons start disabled and are re-enabled only by a branch below, so if neither
            // page is visible, neither button can be used.
            backButton.IsEnabled = false;
            nextButton.IsEnabled = false;
            nextButton.Content = "Next";

            nextButton.Visibility = ((WizardDataRestApi)DataContext).IsWizardAvailable == true ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;

            if (restApiPage.Visibility == Visibility.Visible)
            {
                // On the first page, Back is offered only when the wizard is wrapped by a host
                // that can take the user further back.
                if (this.IsWrapped)
                {
                    backButton.IsEnabled = true;
                    backButton.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    backButton.IsEnabled = false;
                    backButton.Visibility = System.Windows.Visibility.Hidden;
                }
                nextButton.Content = "Next";
                nextButton.IsEnabled = true;
            }
            else if (dataSourcePage.Visibility == Visibility.Visible)
            {
                backButton.IsEnabled = true;
                backButton.Visibility = System.Windows.Visibility.Visible;
                // On the last step, Next acts as Create; CheckForNext raises OnCreate instead of
                // moving on.
                nextButton.Content = "Create";
                nextButton.IsEnabled = true;
            }
        }

        private void CheckForNext()
        {
            // If the first page fails validation, nothing changes, because the data source branch
            // below only runs while that page is visible.
            if (restApiPage.Visibility == Visibility.Visible && restApiPage.Validate())
            {
                ReadyForStep1();
                ControlToFront(dataSourcePage);
                CheckButtonStatus();
            }
            else if (dataSourcePage.Visibility == Visibility.Visible)
            {
                if (dataSourcePage.Validate())
                    if (OnCreate != null)
                        OnCreate(this, null);
            }
        }

        private void CheckForBack()
        {
            // An unwrapped wizard, or one with no OnBack handler, ignores Back on the first page.
            if (restApiPage.Visibility == Visibility.Visible && this.IsWrapped && OnBack != null)
            {
                OnBack(this, null);
                
            } else if (dataSourcePage.Visibility == Visibility.Visible)
            {
                ReadyForStep1();
                ControlToFront(restApiPage);
                
                CheckButtonStatus();
            }
        }

        public IList<string> ExcludedProjectNames { set { restApiPage.ExcludedProjectNames = value; } }
        public bool IsWrapped { get; set; }
    }
}
