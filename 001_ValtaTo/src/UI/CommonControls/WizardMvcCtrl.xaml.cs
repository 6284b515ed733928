/*
 * Hosts a two-step wizard, MvcStep followed by DataSourceStep, inside the ContentHost panel and
 * drives the Back, Next/Create and Cancel buttons between them. The visible step decides
 * everything: HandleNext and HandleBack read which step is visible and swap steps through
 * NavigateToPage followed by MakeVisible, and SetNextState relabels and enables the buttons to
 * match. The outer host reacts through the OnBack, OnCancel and OnCreate events. Initialize must
 * be called first, because the button state reads the WizardDataMvc held in DataContext.
 */
using ValtaTo.Common;
using ValtaTo.Interfaces;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Interaction logic for WizardMvcCtrl.xaml
    /// </summary>
    public sealed partial class WizardMvcCtrl : UserControl
    {
        public event EventHandler OnBack;
        public event EventHandler OnCancel;
        public event EventHandler OnCreate;
        public void SetTheme(Uri theme)
        {
            ChangeTheme(theme);
        }

        /// <summary>
        /// Requires the control's resources to hold at least one merged dictionary; themes are
        /// swapped inside the first one.
        /// </summary>
        public ResourceDictionary ThemeDictionary
        {
            get { return Resources.MergedDictionaries[0]; }
        }

        /// <summary>
        /// Clearing first means only the latest theme's resources stay merged.
        /// </summary>
        public void ChangeTheme(Uri uri)
        {
            ThemeDictionary.MergedDictionaries.Clear();
            ThemeDictionary.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
        }

        public WizardMvcCtrl()
        {
            InitializeComponent();
            // The supported data-source types are passed as one pipe-separated string.
            DataSourceStep.InitializeDataSourceTypeList("MS SQL SERVER (2005+)|MYSQL 5.5+|ORACLE (12c+)");
        }

        public void Initialize(ISolutionSettings solutionSettings, WizardDataMvc wizardData)
        {
            // DataContext is set first because SetNextState casts it to WizardDataMvc to read
            // IsWizardAvailable.
            DataContext = wizardData;
            MvcStep.Initialize(wizardData);
            DataSourceStep.Initialize(solutionSettings, wizardData);

            NavigateToPage(MvcStep);
            MakeVisible(MvcStep);
            SetNextState(MvcStep);
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // All three events are raised with null EventArgs.
            if (OnCancel != null)
                OnCancel(this, null);
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            HandleNext();
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            HandleBack();
        }

        /// <summary>
        /// Empties the host and collapses both steps whatever page is passed; MakeVisible then
        /// re-adds and shows the wanted step, so the two are always called as a pair.
        /// </summary>
        private void NavigateToPage(UserControl page)
        {
            ContentHost.Children.Clear();
            MvcStep.Visibility = Visibility.Collapsed;
            DataSourceStep.Visibility = Visibility.Collapsed;
        }

        private void MakeVisible(UserControl page)
        {
            if (!ContentHost.Children.Contains(page))
            {
                ContentHost.Children.Add(page);
            }
            page.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Resets both buttons, then picks their settings from whichever step is visible rather
        /// than from the argument. Next is Hidden, and so keeps its layout space, when
        /// IsWizardAvailable is false.
        /// </summary>
        private void SetNextState(UserControl page)
        {
            BackButton.IsEnabled = false;
            NextButton.IsEnabled = false;
            NextButton.Content = "Next";
            NextButton.Visibility = ((WizardDataMvc)DataContext).IsWizardAvailable ? Visibility.Visible : Visibility.Hidden;

            if (MvcStep.Visibility == Visibility.Visible)
            {
                // Back on the first step exists only when the wizard is wrapped, where it raises
                // OnBack.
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
                return;
            }

            if (DataSourceStep.Visibility == Visibility.Visible)
            {
                BackButton.IsEnabled = true;
                BackButton.Visibility = Visibility.Visible;
                NextButton.Content = "Create";
                NextButton.IsEnabled = true;
                return;
            }
        }

        private void HandleNext()
        {
            // A failed Validate leaves the current step shown; on the data-source step Next reads
            // Create and raises OnCreate.
            if (MvcStep.Visibility == Visibility.Visible && MvcStep.Validate())
            {
                NavigateToPage(DataSourceStep);
                MakeVisible(DataSourceStep);
                SetNextState(DataSourceStep);
            }
            else if (DataSourceStep.Visibility == Visibility.Visible
                && DataSourceStep.Validate())
            {
                if (OnCreate != null)
                    OnCreate(this, null);
            }
        }

        private void HandleBack()
        {
            // On the first step, Back does nothing unless the wizard is wrapped.
            if (MvcStep.Visibility == Visibility.Visible && IsWrapped)
            {
                if (OnBack != null)
                    OnBack(this, null);
                return;
            }

            if (DataSourceStep.Visibility == Visibility.Visible)
            {
                NavigateToPage(MvcStep);
                MakeVisible(MvcStep);
                SetNextState(MvcStep);
            }
        }

        public IList<string> ExcludedProjectNames
        {
            // Write-only pass-through to MvcStep, which checks new project names against this
            // list.
            set { MvcStep.ExcludedProjectNames = value; }
        }

        public bool IsWrapped { get; set; }
    }
}
