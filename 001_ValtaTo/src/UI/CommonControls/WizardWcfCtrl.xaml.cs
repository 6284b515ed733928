/*
 * Hosts a two-page project wizard in a WPF user control: a connection page, then a data source
 * page, shown one at a time in ContentGrid. The current page is known only from the pages'
 * Visibility, so each page switch runs SetControlsHidden, SetUserControl and UpdatePageDisplay in
 * that order. Initialize must run before the buttons are used, because it sets the DataContext
 * that UpdatePageDisplay casts to WizardDataWcf. The host hears the outcome only through OnBack,
 * OnCancel and OnCreate, which are raised with null event arguments.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using global::ValtaTo.Common;

using ValtaTo.Interfaces;


namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Interaction logic for WizardWcfCtrl.xaml
    /// </summary>
    public sealed partial class WizardWcfCtrl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// When true, the control sits inside an outer wizard, so the connection page shows an
        /// enabled Back button that raises OnBack.
        /// </summary>
        private bool _isWrapped;

        #region events

        public event EventHandler OnBack;
        public event EventHandler OnCancel;
        public event EventHandler OnCreate;

        #endregion

        #region ctor

        /// <summary>
        /// default constructor
        /// </summary>
        public WizardWcfCtrl()
        {
            InitializeComponent();
            // The data source types are passed as one string, with the entries separated by '|'.
            DataSourcePage.InitializeDataSourceTypeList("MS SQL SERVER (2005+)|MYSQL 5.5+|ORACLE (11g+)");
        }
        #endregion
        #region public methods

        public void SetTheme(Uri theme)
        {
            ChangeTheme(theme);
        }
        public ResourceDictionary ThemeDictionary
        {
            get
            {
                // Assumes Resources has at least one merged dictionary; with none, reading
                // position 0 throws.
                return Resources.MergedDictionaries[0];
            }
        }
        public void ChangeTheme(Uri uri)
        {

            // Clearing first keeps exactly one theme dictionary nested here, so keys from an
            // earlier theme do not linger.
            ThemeDictionary.MergedDictionaries.Clear();
            this.ThemeDictionary.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
        }

        public void Initialize(ISolutionSettings solutionSettings, WizardDataWcf wizardData)
        {
            DataContext = wizardData;
            this.ConnectionPage.Initialize(wizardData);
            this.DataSourcePage.Initialize(solutionSettings, wizardData);
            // Every Initialize starts on the connection page, whatever page was shown before.
            SetControlsHidden();
            SetUserControl(this.ConnectionPage);
            UpdatePageDisplay();
        }
        #endregion

        #region private methods

        private void SetControlsHidden()
        {
            ContentGrid.Children.Clear();
            this.ConnectionPage.Visibility = Visibility.Hidden;
            this.DataSourcePage.Visibility = Visibility.Hidden;
        }

        private void SetUserControl(UserControl userControl)
        {
            if (!ContentGrid.Children.Contains(userControl))
            {
                ContentGrid.Children.Add(userControl);
            }
            userControl.Visibility = Visibility.Visible;
        }

        private void UpdatePageDisplay()
        {

            // Both buttons start disabled and are re-enabled only by the branch for the visible
            // page; if neither page is visible, they stay disabled.
            BackButton.IsEnabled = false;
            NextButton.IsEnabled = false;
            NextButton.Content = "Next";
            // Next is hidden outright when the wizard data reports the wizard as unavailable, even
            // though the branches below may still enable it.
            NextButton.Visibility = ((WizardDataWcf)DataContext).IsWizardAvailable ? Visibility.Visible : Visibility.Hidden;
            if (this.ConnectionPage.Visibility == Visibility.Visible)
            {
                // On the first page, Back is offered only when wrapped, since there is no earlier
                // page inside this control.
                if (IsWrapped)
                {
                    BackButton.IsEnabled = true;
                    BackButton.Visibility = Visibility.Visible;
                }
                else
                {
                    BackButton.IsEnabled = false;
                    BackButton.Visibility = Visibility.Hidden;
                }
                NextButton.Content = "Next";
                NextButton.IsEnabled = true;
            }
            else if (this.DataSourcePage.Visibility == Visibility.Visible)
            {
                BackButton.IsEnabled = true;
                BackButton.Visibility = Visibility.Visible;
                NextButton.Content = "Create";
                NextButton.IsEnabled = true;
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (OnCancel != null)
                OnCancel(this, null);
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            // If the connection page fails validation, control falls to the else branch, which
            // does nothing because the data source page is hidden, so the wizard stays on the
            // first page.
            if (this.ConnectionPage.Visibility == Visibility.Visible && this.ConnectionPage.Validate())
            {
                SetControlsHidden();
                SetUserControl(this.DataSourcePage);
                UpdatePageDisplay();
            }
            else if (this.DataSourcePage.Visibility == Visibility.Visible)
            {
                if (this.DataSourcePage.Validate())
                {
                    // After raising OnCreate, the wizard itself stays on the data source page.
                    if (OnCreate != null)
                        OnCreate(this, null);
                }
            }
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            // On the first page, Back does nothing unless the control is wrapped and OnBack has a
            // subscriber.
            if (this.ConnectionPage.Visibility == Visibility.Visible && IsWrapped && OnBack != null)
            {
                OnBack(this, null);
            }
            else if (this.DataSourcePage.Visibility == Visibility.Visible)
            {
                SetControlsHidden();
                SetUserControl(this.ConnectionPage);
                UpdatePageDisplay();
            }
        }

        #endregion

        #region ctrl properties

        /// <summary>
        /// This property is write-only: the list is handed straight to the connection page and not
        /// kept here.
        /// </summary>
        public IList<string> ExcludedProjectNames
        {
            set { ConnectionPage.ExcludedProjectNames = value; }
        }

        /// <summary>
        /// This flag is read only when UpdatePageDisplay runs, so a change takes effect at the next
        /// page switch or Initialize.
        /// </summary>
        public bool IsWrapped
        {
            get { return _isWrapped; }
            set
            {
                _isWrapped = value;
            }
        }
        #endregion
    }
}
