/*
 * Runs a two-page project wizard inside `layoutGrid`: first the class library page, then the data
 * source page. Next validates the visible page, then either moves forward or raises `OnCreate`.
 * Back either returns to the first page or, when the control is wrapped and the first page is up,
 * raises `OnBack`. After each page change the button state is rebuilt from whichever page is
 * visible. `Initialize` must run before any navigation, because it sets the `DataContext` that
 * `showCommandButtons` casts to `WizardDataClassLib`.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ValtaTo.Interfaces;
using ValtaTo.Common;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Interaction logic for WizardClassLibCtrl.xaml
    /// </summary>
    public sealed partial class WizardClassLibCtrl : UserControl
    {
        // Events 
        public event EventHandler OnBack;
        public event EventHandler OnCancel;
        public event EventHandler OnCreate;

        // Member variables
        bool mIsWrapped = false;//optional true when wrapping an existing project

        public WizardClassLibCtrl()
        {
            InitializeComponent();

            // The data source page builds its type list from this pipe-separated string, and the
            // order of the entries decides which controller each selected index creates there.
            dataSourcePage.InitializeDataSourceTypeList("MS SQL SERVER (2005+)|MYSQL 5.5+|ORACLE (11g+)");
           
        }

        #region Public Functions
        public void SetTheme(Uri theme)
        {
            ChangeTheme(theme);
        }

        /// <summary>
        /// Reads index 0, so the control's resources must declare at least one merged dictionary.
        /// </summary>
        public ResourceDictionary ThemeDictionary
        {
            get
            {
                return Resources.MergedDictionaries[0];
            }
        }

        /// <summary>
        /// Clearing before adding keeps one theme active, so repeated calls replace the theme
        /// instead of stacking dictionaries.
        /// </summary>
        public void ChangeTheme(Uri uri)
        {
            // Clear backing store
            ThemeDictionary.MergedDictionaries.Clear();

            // Open new filter and push it on backing store
            ThemeDictionary.MergedDictionaries.Add(
                new ResourceDictionary() { Source = uri });
        }

        public void Initialize(ISolutionSettings solutionSettings, WizardDataClassLib wizardData)
        {
            // Must come before `showCommandButtons`, which casts `DataContext` to
            // `WizardDataClassLib` to read `IsWizardAvailable`.
            DataContext = wizardData;//put at top to avoid datasource errors

            classLibPage.Initialize(wizardData);
            dataSourcePage.Initialize(solutionSettings, wizardData);

            //always start on project page
            hideAllWizardPages();

            showGridBagFile(classLibPage);

            showCommandButtons();
        }
        #endregion



        #region Event Handlers

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Raise event OnCancel if someone's listening
            if (OnCancel != null)
                OnCancel(this, null);//call handler
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            goNext();
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            goBack();
        }

        #endregion

        #region Private Functions

        // Form Navigation Control methods

        private void showCommandButtons()
        {
            // Disable the main command buttons

            //set defaults for command buttons
            backButton.IsEnabled = false;
            // Defaults are reset first, then the branch for the visible page overrides them. No
            // branch touches Next's Visibility, so Next stays hidden whenever `IsWizardAvailable`
            // is false.
            nextButton.IsEnabled = false;
            nextButton.Content = "Next";
            nextButton.Visibility = ((WizardDataClassLib)DataContext).IsWizardAvailable ? Visibility.Visible : Visibility.Hidden;
            //handle if the class lib page is up
            if (classLibPage.Visibility == Visibility.Visible)
            {
                //Back handled by the project to new wizard embedded within
                if (mIsWrapped)
                {
                    // When wrapped, Back on the first page is live, and `goBack` turns that click
                    // into `OnBack`.
                    backButton.IsEnabled = true;
                    backButton.Visibility = Visibility.Visible;
                }
                else //hide in all other cases
                {
                    backButton.IsEnabled = false;
                    backButton.Visibility = Visibility.Hidden;
                }

                nextButton.Content = "Next";
                nextButton.IsEnabled = true;
                return;
            }

            //if the datasource page is up
            if (dataSourcePage.Visibility == Visibility.Visible)
            {
                backButton.IsEnabled = true;
                backButton.Visibility = Visibility.Visible;
                // On the last page Next acts as Create, and `goNext` raises `OnCreate` from here.
                nextButton.Content = "Create";
                nextButton.IsEnabled = true;
                return;
            }
        }

        private void showGridBagFile(UserControl workFile)
        {
            // The Contains check prevents adding the same page twice. After `hideAllWizardPages`
            // the grid is empty, so the page is normally re-added.
            if (!layoutGrid.Children.Contains(workFile))
                layoutGrid.Children.Add(workFile);
            workFile.Visibility = System.Windows.Visibility.Visible;
        }

        private void hideAllWizardPages()
        {
            // The same page instances are re-added later by `showGridBagFile`, so whatever a page
            // holds is still there after going back and forth.
            layoutGrid.Children.Clear();
            classLibPage.Visibility = Visibility.Hidden;
            dataSourcePage.Visibility = Visibility.Hidden;
        }

        private void goNext()
        {
            // The current page is tracked only by which page is Visible, not by a separate step
            // counter.
            if (classLibPage.Visibility == Visibility.Visible)
            {
                // If validation fails the wizard stays on the class library page.
                if (classLibPage.Validate())
                {
                    hideAllWizardPages();
                    showGridBagFile(dataSourcePage);
                    showCommandButtons();
                }
            }
            else if (dataSourcePage.Visibility == Visibility.Visible)
            {
                // `OnCreate` fires only when a data source exists, its connection is Successful
                // and its name is non-empty.
                if (dataSourcePage.Validate())
                {
                    // Raise event OnCreate if someone's listening
                    if (OnCreate != null)
                        OnCreate(this, null);//call handler
                }
            }
        }

        private void goBack()
        {
            // On the first page Back does something only when wrapped; unwrapped, the click falls
            // through and nothing happens.
            if ((classLibPage.Visibility == Visibility.Visible) && (mIsWrapped))
            {
                // Raise event OnBack if someone's listening
                if (OnBack != null)
                    OnBack(this, null);//call handler
                return;
            }

            if (dataSourcePage.Visibility == Visibility.Visible)
            {
                hideAllWizardPages();
                showGridBagFile(classLibPage);
                showCommandButtons();
                return;
            }
        }
        #endregion

        #region Helper Methods


        public IList<string> ExcludedProjectNames
        {
            set
            {
                // Write-only; the value is forwarded to the class library page and not kept here.
                classLibPage.ExcludedProjectNames = value;
            }
        }


        /// <summary>
        /// Set this before `Initialize`, because `Initialize` calls `showCommandButtons`, which
        /// reads it to decide whether Back is shown on the first page.
        /// </summary>
        public bool IsWrapped
        {
            get
            {
                return mIsWrapped;
            }
            set
            {
                mIsWrapped = value;
            }
        }


        #endregion
    }
}
