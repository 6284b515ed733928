/*
 * Hosts a two-step wizard in which ServiceStep and then DataSourceStep are swapped into
 * ContentGrid, and whichever step is Visible counts as the current one. Initialize sets the
 * WizardDataMicroservice as DataContext, hands it to both steps and opens the first step. Every
 * step change follows the same order: AdjustLayout clears and collapses both steps, ShowContent
 * shows the new one, then AdjustButtonsState relabels Back and Next. Leaving the wizard is up to
 * subscribers: OnCreate fires after the second step validates, OnCancel on Cancel, and OnBack from
 * the first step only when IsWrapped is set.
 */
using ValtaTo.Common;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ValtaTo.Interfaces;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Interaction logic for WizardServiceCtrl.xaml
    /// </summary>
    public sealed partial class WizardServiceCtrl : UserControl
    {
        public event EventHandler OnBack;
        public event EventHandler OnCancel;
        public event EventHandler OnCreate;

        public WizardServiceCtrl()
        {
            InitializeComponent();

            // Add database providers
            DataSourceStep.InitializeDataSourceTypeList("MS SQL SERVER (2005+)|MYSQL 5.5+|ORACLE (11g+)");
        }

        public void SetTheme(Uri theme)
        {
            ChangeTheme(theme);
        }

        /// <summary>
        /// Assumes the control's Resources holds at least one merged dictionary; themes are swapped
        /// inside that first one.
        /// </summary>
        public ResourceDictionary ThemeDictionary
        {
            get { return Resources.MergedDictionaries[0]; }
        }

        public void ChangeTheme(Uri uri)
        {
            // Clearing first leaves only the newly loaded theme inside ThemeDictionary, so the
            // previous theme's resources stop resolving through it.
            ThemeDictionary.MergedDictionaries.Clear();
            ThemeDictionary.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
        }

        #region Initialize
        public void Initialize(ISolutionSettings solutionSettings, WizardDataMicroservice wizardData)
        {
            // This must be set before AdjustButtonsState, which casts DataContext to
            // WizardDataMicroservice to read IsWizardAvailable.
            DataContext = wizardData;

            ServiceStep.Initialize(wizardData);
            DataSourceStep.Initialize(solutionSettings, wizardData);

            AdjustLayout();
            ShowContent(ServiceStep);
            AdjustButtonsState();
        }
        #endregion

        #region Events
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (OnCancel != null)
                OnCancel(this, null);
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            HandleNextEvent();
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            HandleBackEvent();
        }
        #endregion



        #region Events handling      
        /// <summary>
        /// Clear content
        /// </summary>
        private void AdjustLayout()
        {
            // Collapsing both steps leaves no step marked current until ShowContent makes one
            // Visible, because the Next and Back handlers key off Visibility.
            ContentGrid.Children.Clear();

            // Un-initialize controls
            ServiceStep.Visibility = Visibility.Collapsed;
            DataSourceStep.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Show a UserControl
        /// </summary>
        /// <param name="control"></param>
        private void ShowContent(UserControl control)
        {
            // The Contains check keeps the same control from being added to the grid twice.
            if (!ContentGrid.Children.Contains(control))
                ContentGrid.Children.Add(control);
            control.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Adjust Next / Back buttons state by checking current active screen
        /// </summary>
        private void AdjustButtonsState()
        {
            // Initialize Back btn
            BackButton.IsEnabled = false;
            // Both buttons start disabled, so if neither step is Visible they stay disabled.
            NextButton.IsEnabled = false;

            // Initialize Next btn
            NextButton.Content = "Next";
            
            // Hidden rather than Collapsed keeps the button's space in the layout when the wizard
            // is unavailable.
            NextButton.Visibility = ((WizardDataMicroservice)DataContext).IsWizardAvailable ? Visibility.Visible : Visibility.Hidden;

            // Enable Next btn
            if (ServiceStep.Visibility == Visibility.Visible)
            {
                // Back is offered on the first step only when the wizard is wrapped, since
                // HandleBackEvent then raises OnBack for the host.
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
            // Enable Create btn
            else if (DataSourceStep.Visibility == Visibility.Visible)
            {
                BackButton.IsEnabled = true;
                BackButton.Visibility = Visibility.Visible;
                // On the last step, Next turns into Create, and clicking it goes to OnCreate.
                NextButton.Content = "Create";
                NextButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Handle Next event
        /// </summary>
        private void HandleNextEvent()
        {
            // If ServiceStep fails validation, the else branch is skipped too because
            // DataSourceStep is collapsed, so the user stays on the first step.
            if (ServiceStep.Visibility == Visibility.Visible && ServiceStep.Validate())
            { 
                AdjustLayout();
                ShowContent(DataSourceStep);
                AdjustButtonsState();
            }
            else if (DataSourceStep.Visibility == Visibility.Visible && DataSourceStep.Validate() && OnCreate != null)
            {
                // Validate is called even when no OnCreate handler is attached, because it is
                // tested before the subscriber check; subscribers receive null event args.
                OnCreate(this, null);
            }
        }

        /// <summary>
        /// Handle Back event
        /// </summary>
        private void HandleBackEvent()
        {
            // On the first step Back does nothing unless the wizard is wrapped and a handler is
            // attached.
            if (ServiceStep.Visibility == Visibility.Visible && IsWrapped && OnBack != null)
            {
                OnBack(this, null);
            }
            else if (DataSourceStep.Visibility == Visibility.Visible)
            {
                AdjustLayout();
                ShowContent(ServiceStep);
                AdjustButtonsState();
            }                
        }

        public IList<string> ExcludedProjectNames
        {
            set
            {
                // Write-only; the list is simply forwarded to ServiceStep.
                ServiceStep.ExcludedProjectNames = value;
            }
        }

        private bool _isWrapped = false;
        /// <summary>
        /// AdjustButtonsState reads this only when a step is shown, so set it before Initialize; a
        /// later change does not update Back until the next step change.
        /// </summary>
        public bool IsWrapped
        {
            get
            {
                return _isWrapped;
            }
            set
            {
                _isWrapped = value;
            }
        }         
        #endregion
    }
}
