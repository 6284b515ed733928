/*
 * Shows the program version and the current license, and lets the user type a serial code to
 * upgrade that license. Initialize must run before the license text and upgrade controls mean
 * anything. It stores the settings and license, then calls RefreshLicense, which fills the license
 * line and uses ManageControlsForProUpgrade to decide whether the serial box, save button and hint
 * appear. A successful save in SaveProLicenseBtn_Click marks the control as changed, notifies the
 * settings and subscribers, and then redraws the display from _license.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using ValtaTo.Common;
using System.Windows.Media;
using ValtaTo.Interfaces;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Interaction logic for InfoCtrl.xaml
    /// </summary>
    public sealed partial class InfoCtrl : UserControl
    {
        /// <summary>
        /// Trial licenses with this many remaining days or fewer get the upgrade controls and hint;
        /// with 14, a trial at 14 days shows them and one at 15 does not.
        /// </summary>
        private static int TRIAL_REMAINING_DAYS_FOR_UPGRADE_LINK = 14;

        ISolutionSettings _solutionSettings;

        public event EventHandler OnOk;
        public event EventHandler OnLicenseChanged;

        License _license;
        bool _licenseChanged;

        public InfoCtrl()
        {
            InitializeComponent();
            // This runs before Initialize, so _license is still null: the upgrade controls are
            // hidden and the hint stays empty.
            ManageControlsForProUpgrade(false);

            MessageText.Text = "";
            VersionText.Text = "Version: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        #region Initialize
        public void Initialize(ISolutionSettings solutionSettings, License ctLicense)
        {
            _solutionSettings = solutionSettings;
            _license = ctLicense;
            _licenseChanged = false;

            RefreshLicense();
        } 
        #endregion
  
        #region Private
        private void RefreshLicense()
        {
            // The shown count is one more than RemainingTrialDays, so a trial with 0 remaining
            // days reads "(1 day remaining)" and one with 4 reads "(5 days remaining)".
            int remainingDays = _license.RemainingTrialDays + 1; // Add 1 day manually for UI purpose
            string remainingDaysSuffix = remainingDays == 1 ? " day " : " days ";

            LicenseText.Text = "License: " + _license.LicenseDisplay + (_license.IsTrial ? " (" + remainingDays + remainingDaysSuffix + "remaining)" : "");
            StatusText.Text = "";
            
            // The test uses the unadjusted RemainingTrialDays, so the controls appear once the
            // displayed count reads 15 days or fewer.
            ManageControlsForProUpgrade(_license.IsStandard || (_license.IsTrial && _license.RemainingTrialDays <= TRIAL_REMAINING_DAYS_FOR_UPGRADE_LINK));
        }

        /// <summary>
        /// Besides toggling the controls, this always clears MessageText, the serial box and the
        /// hint, so any text set before the call is lost; Hidden keeps the controls' layout space.
        /// </summary>
        private void ManageControlsForProUpgrade(bool visible)
        {
            MessageText.Text = "";
            
            SerialTextBox.Text = "";

            UpgradeHeader.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            SerialLabel.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            SerialTextBox.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            SaveLicenseButton.Visibility = visible ? Visibility.Visible : Visibility.Hidden;

            UpgradeHint.Text = "";

            if (_license == null)
                return;

            // The trial case is checked first and each branch returns, so only one hint text is
            // ever set.
            if (_license.IsTrial && _license.RemainingTrialDays <= TRIAL_REMAINING_DAYS_FOR_UPGRADE_LINK)
            {
                UpgradeHint.Text = "Click here to upgrade to a Standard or Professional license";
                return;
            }

            if (_license.IsStandard)
            {
                UpgradeHint.Text = "Click here to upgrade to a Professional license";
                return;
            }
        }
        #endregion

        #region Events
        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            if (OnOk != null)
                OnOk(this, null);
        }

        private void UpgradeLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            string aUri = e.Uri.AbsoluteUri;

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(aUri));
        }

        private void SaveProLicenseBtn_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SerialTextBox.Text))
            {
                MessageText.Foreground = Brushes.Red;
                MessageText.Text = "Invalid license serial code. ";
                return;
            }

            string failReason = "";
            MessageText.Text = "";
            // UpgradeProLicense reports success by its return value and fills failReason on
            // failure; the code below re-reads _license for the refreshed display and the success
            // text.
            if (Scenarios.UpgradeProLicense(_license, SerialTextBox.Text, ref failReason))
            {
                _licenseChanged = true;

                if (_solutionSettings != null)
                    _solutionSettings.LicenseUpdated();

                if (OnLicenseChanged != null)
                    OnLicenseChanged(this, null);

                // RefreshLicense clears MessageText and the serial box through
                // ManageControlsForProUpgrade, so the success message has to be written after this
                // call.
                RefreshLicense();

                MessageText.Foreground = Brushes.Green;
                MessageText.Text = "License upgraded to " + _license.LicenseDisplay;
            }
            else
            {
                MessageText.Foreground = Brushes.Red;
                MessageText.Text = "Invalid license serial code. " + failReason;
            }
        }
        #endregion

        #region Public
        /// <summary>
        /// Stays true once any upgrade has succeeded since the last Initialize, which resets it to
        /// false.
        /// </summary>
        public bool LicenseChanged
        {
            get { return _licenseChanged; }
        }
        #endregion
    }
}
