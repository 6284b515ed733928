/*
 * Runs a two-step wizard inside a WPF user control: a first page (WebformsPage), then a
 * data-source page, shown one at a time in PageHost. Initialize must run before any button is
 * used, because it sets the DataContext that UpdateButtonStatus casts to WizardDataWebforms and
 * puts the first page on screen. Next validates the visible page and then either moves to the
 * data-source page or raises OnCreate. Back either returns to the first page or, when IsWrapped is
 * set, raises OnBack. The current step is not stored anywhere; it is read from which page is
 * Visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValtaTo.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// WizardWebformsCtrl orchestrates call between [WizardWebformsCtrl1] and [WizardDataSourceCtrl]
    /// </summary>
    public partial class WizardWebformsCtrl : UserControl
    {
        public event EventHandler OnBack;
        public event EventHandler OnCancel;
        public event EventHandler OnCreate;
        /// <summary>
        /// Set the UI theme
        /// </summary>
        public void SetTheme(Uri theme)
        {
            this.ChangeTheme(theme);
        }

        public ResourceDictionary ThemeDictionary
        {
            get
            {
                // Expects the XAML to declare at least one merged dictionary; index 0 is the
                // container whose contents ChangeTheme replaces.
                return this.Resources.MergedDictionaries[0];
            }
        }
        public void ChangeTheme(Uri uri)
        {
            // Clearing first means only one theme dictionary is merged at a time, so keys from the
            // previous theme cannot override the new one.
            ThemeDictionary.MergedDictionaries.Clear();
            ThemeDictionary.MergedDictionaries.Add(new ResourceDictionary()
            {
                Source = uri
            });
        }

        public WizardWebformsCtrl()
        {
            InitializeComponent();
            // Passes three database type labels separated by '|' to the data-source page.
            DataSourcePage.InitializeDataSourceTypeList("MS SQL SERVER (2005+)|MYSQL 5.5+|ORACLE (11g+)");
        }
        public void Initialize(ISolutionSettings solutionSettings, WizardDataWebforms wizardData)
        {
            // Must come before UpdateButtonStatus, which casts DataContext to WizardDataWebforms.
            this.DataContext = wizardData;
            WebformsPage.Initialize(wizardData);
            DataSourcePage.Initialize(solutionSettings, wizardData);
            ClearDisplayedWizards();
            ShowWizard(WebformsPage);
            UpdateButtonStatus();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (OnCancel != null)
            {
                // Raised with null event args, as are OnBack and OnCreate.
                OnCancel(this, null);
            }
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowNextWizard();
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowPrevWizard();
        }

        private void ClearDisplayedWizards()
        {
            // Collapses both pages so that exactly one is Visible after ShowWizard; the navigation
            // methods rely on this to tell the current step.
            this.PageHost.Children.Clear();
            WebformsPage.Visibility = System.Windows.Visibility.Collapsed;
            DataSourcePage.Visibility = System.Windows.Visibility.Collapsed;
        }
        private void ShowWizard(UserControl ctrlWizard)
        {
            // Pages stay in PageHost across calls only if not cleared, so this guards against
            // adding the same element twice.
            if (!this.PageHost.Children.Contains(ctrlWizard))
            {
                this.PageHost.Children.Add(ctrlWizard);
            }
            ctrlWizard.Visibility = System.Windows.Visibility.Visible;
        }
        private void UpdateButtonStatus()
        {
            // Resets to defaults first so no state from the previous page carries over before the
            // branch for the visible page applies.
            this.BackButton.IsEnabled = false;
            this.NextButton.IsEnabled = false;
            this.NextButton.Content = "Next";
            // Hidden rather than Collapsed keeps the button's layout space when the wizard data
            // says the wizard is unavailable.
            this.NextButton.Visibility = ((WizardDataWebforms)this.DataContext).IsWizardAvailable ? Visibility.Visible : Visibility.Hidden;

            if (WebformsPage.Visibility == System.Windows.Visibility.Visible)
            {
                // Back on the first page exists only when this control is wrapped by a host that
                // handles OnBack; otherwise it is removed from layout.
                if (IsWrapped)
                {
                    this.BackButton.IsEnabled = true;
                    this.BackButton.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.BackButton.IsEnabled = false;
                    this.BackButton.Visibility = System.Windows.Visibility.Collapsed;
                }
                this.NextButton.Content = "Next";
                this.NextButton.IsEnabled = true;
            }
            else if (DataSourcePage.Visibility == System.Windows.Visibility.Visible)
            {
                this.BackButton.IsEnabled = true;
                this.BackButton.Visibility = System.Windows.Visibility.Visible;
                // On the last page the same button creates rather than advances.
                this.NextButton.Content = "Create";
                this.NextButton.IsEnabled = true;
            }
        }
        private void ShowNextWizard()
        {
            if (WebformsPage.Visibility == System.Windows.Visibility.Visible)
            {
                if (WebformsPage.Validate())
                {
                    ClearDisplayedWizards();
                    ShowWizard(DataSourcePage);
                    UpdateButtonStatus();
                    // Without this return, the check below would see the data-source page as now
                    // visible and raise OnCreate on the same click.
                    return;
                }
            }
            if (DataSourcePage.Visibility == System.Windows.Visibility.Visible)
            {
                if (DataSourcePage.Validate())
                {
                    if (OnCreate != null)
                    {
                        OnCreate(this, null);
                    }
                }
            }
        }
        private void ShowPrevWizard()
        {
            if (WebformsPage.Visibility == System.Windows.Visibility.Visible)
            {
                // On the first page nothing happens unless the control is wrapped and a handler is
                // attached.
                if (OnBack != null && IsWrapped)
                {
                    OnBack(this, null);
                    return;
                }
            }
            if (DataSourcePage.Visibility == System.Windows.Visibility.Visible)
            {
                ClearDisplayedWizards();
                ShowWizard(WebformsPage);
                UpdateButtonStatus();
            }
        }

        public IList<string> ExcludedProjectNames
        {
            set
            {
                // Set-only; the list is handed straight to the first page.
                WebformsPage.ExcludedProjectNames = value;
            }
        }
        private bool isWrapped;
        /// <summary>
        /// Read only during button updates and Back clicks; setting it does not refresh the buttons
        /// until the next page change or Initialize.
        /// </summary>
        public bool IsWrapped
        {
            get
            {
                return isWrapped;
            }
            set
            {
                isWrapped = value;
            }
        }
    }
}
