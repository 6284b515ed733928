/*
 * Runs a two-step wizard in a WPF user control: ProjectStep, then DataSourceStep, shown one at a
 * time in PageGrid. Initialize sets the DataContext that ResetButtons casts to WizardDataWpf and
 * shows the first step, so it must run before any button click. Next validates the visible step
 * and either moves on or raises OnCreate; Back returns to ProjectStep or, when IsWrapped is set,
 * raises OnBack. The current step is inferred from which step is Visible.
 */
using ValtaTo.Common;
using ValtaTo.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;


using System.Windows;
using System.Windows.Controls;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Interaction logic for WizardWpfCtrl.xaml
    /// </summary>
    public sealed partial class WizardWpfCtrl : UserControl
    {
        public event EventHandler OnBack;
        public event EventHandler OnCancel;
        public event EventHandler OnCreate;
        public WizardWpfCtrl()
        {
            InitializeComponent();

            // Passes three database type labels separated by '|' to the data-source step.
            DataSourceStep.InitializeDataSourceTypeList("MS SQL SERVER (2005+)|MYSQL 5.5+|ORACLE (11g+)");
        }

        public void SetTheme(Uri theme)
        {
            ChangeTheme(theme);
        }

        public ResourceDictionary ThemeDictionary
        {
            // Expects the XAML to declare at least one merged dictionary; its nested dictionaries
            // hold the active theme.
            get { return Resources.MergedDictionaries[0]; }
        }

        public void ChangeTheme(Uri uri)
        {
            // Removing the old theme first keeps a single theme dictionary merged.
            ThemeDictionary.MergedDictionaries.Clear();

            ThemeDictionary.MergedDictionaries.Add(new ResourceDictionary() { Source = uri });
        }
        public void Initialize(ISolutionSettings solutionSettings, WizardDataWpf wizardData)
        {
            // Must be set before ResetButtons, which casts it to WizardDataWpf.
            DataContext = wizardData;
            
            ProjectStep.Initialize(wizardData);
            DataSourceStep.Initialize(solutionSettings, wizardData);
            ResetContentArea();
            SetContentArea(ProjectStep);

            ResetButtons();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (OnCancel != null)
                OnCancel(this, null);
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ProjectStep.Visibility == Visibility.Visible)
            {
                if (ProjectStep.Validate())
                {
                    ResetContentArea();
                    SetContentArea(DataSourceStep);
                    ResetButtons();
                }
            }
            else if (DataSourceStep.Visibility == Visibility.Visible)
            {
                if (DataSourceStep.Validate())
                {
                    if (OnCreate != null)
                        OnCreate(this, null);
                }
            }
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ProjectStep.Visibility == Visibility.Visible)
            {
                // On the first step Back does nothing unless the control is wrapped and a handler
                // is attached.
                if (IsWrapped && OnBack!=null)
                    OnBack(this,null);
            }
            else if (DataSourceStep.Visibility == Visibility.Visible)
            {
                ResetContentArea();
                SetContentArea(ProjectStep);
                ResetButtons();
            }
        }

        private void ResetContentArea()
        {
            // Collapses both steps so exactly one is Visible after SetContentArea, which the click
            // handlers use to tell the current step.
            PageGrid.Children.Clear();
            ProjectStep.Visibility = Visibility.Collapsed;
            DataSourceStep.Visibility = Visibility.Collapsed;
        }

        private void SetContentArea(UserControl uc)
        {
            if (!PageGrid.Children.Contains(uc))
            {
                PageGrid.Children.Add(uc);
            }
            uc.Visibility = Visibility.Visible;
        }

        private void ResetButtons()
        {
            // Starts from defaults so state from the previous step does not carry over.
            BackButton.IsEnabled = false;
            NextButton.IsEnabled = false;
            NextButton.Content = "Next";
            // Hidden keeps the button's layout space when the wizard is unavailable.
            NextButton.Visibility = ((WizardDataWpf)DataContext).IsWizardAvailable? Visibility.Visible:Visibility.Hidden;

            if (ProjectStep.Visibility == Visibility.Visible)
            {
                // Back on the first step is shown only when wrapped, since it then hands control
                // to the host via OnBack.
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
            else if (DataSourceStep.Visibility == Visibility.Visible)
            {
                BackButton.IsEnabled = true;
                BackButton.Visibility = Visibility.Visible;
                // The last step turns Next into the create action.
                NextButton.Content = "Create";
                NextButton.IsEnabled = true;
            }
        }

        public IList<string> ExcludedProjectNames
        {
            set
            {
                // Set-only; forwarded to ProjectStep.
                ProjectStep.ExcludedProjectNames=value;
            }
        }

        private bool _isWrapped = false;
        /// <summary>
        /// Setting it does not refresh the buttons; the new value takes effect at the next
        /// ResetButtons call or Back click.
        /// </summary>
        public  bool IsWrapped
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
    }
}
