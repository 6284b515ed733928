/*
 * Keeps the solution-level build options in step with an ISolutionSettings object, which
 * Initialize stores and binds as the DataContext. The build checkbox can only be turned on when
 * the settings report a Visual Studio environment. Each time the build checkbox is checked or
 * unchecked, the refresh-services checkbox is recomputed from it and the stored RefreshServices
 * value. Initialize must run before either checkbox changes, because the handler reads the stored
 * settings.
 */
using ValtaTo.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace ValtaTo.UI
{
    /// <summary>
    /// Logic for the SolutionSettings subform
    /// </summary>
    public sealed partial class SolutionSettingsSubForm : UserControl
    {
        #region fields
        private ISolutionSettings _solutionSettings;
        #endregion

        #region constructor
        /// <summary>
        /// Contructor
        /// </summary>
        public SolutionSettingsSubForm()
        {
            InitializeComponent();
            // Both transitions go to one handler, so refresh-services is recomputed whichever way
            // build-solution flips.
            BuildSolutionCheckBox.Checked += new RoutedEventHandler(BuildSlnChkBx_Checked);
            BuildSolutionCheckBox.Unchecked += new RoutedEventHandler(BuildSlnChkBx_Checked);
        }
        #endregion

        private void BuildSlnChkBx_Checked(object sender, RoutedEventArgs e)
        {
            // Refresh-services ends up checked only when build-solution is checked and the
            // settings ask for refreshing; unchecking build always clears it.
            RefreshServicesCheckBox.IsChecked = BuildSolutionCheckBox.IsChecked == true && _solutionSettings.RefreshServices;
        }

        /// <summary>
        /// Initializes the control
        /// </summary>
        /// <param name="solutionSettings"></param>
        public void Initialize(ISolutionSettings solutionSettings)
        {
            _solutionSettings = solutionSettings;
            this.DataContext = _solutionSettings;

            // could be enaled/disabled by other settings
            BuildSolutionCheckBox.IsEnabled = _solutionSettings.IsVisualStudioEnvironment;
            // The settings are stored first because setting IsChecked here can raise Checked, and
            // that handler reads _solutionSettings.
            BuildSolutionCheckBox.IsChecked = _solutionSettings.IsVisualStudioEnvironment && _solutionSettings.BuildSolution;
            RefreshServicesCheckBox.IsEnabled = BuildSolutionCheckBox.IsChecked == true;
        }
    }
}
