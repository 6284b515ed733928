using ValtaTo.Common;
using ValtaTo.DataSources;
using ValtaTo.Interfaces;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace ValtaTo.UI.Preferences {
    /// <summary>
    /// Interaction logic for EditDAOPreferencesCtrl_MSQL1.xaml
    /// </summary>
    public sealed partial class EditDAOPreferencesCtrl_MSQL1 : System.Windows.Controls.UserControl {
        /// <summary>
        /// Both dialogs are kept for the life of the control, so the folder each last showed
        /// carries over between browse clicks and between Initialize calls.
        /// </summary>
        private FolderBrowserDialog folderDialog = new FolderBrowserDialog();
        private FileDialog fileDialog = new OpenFileDialog();
        /// <summary>
        /// Stays empty until Initialize runs. The browse handlers use it as the base for relative
        /// paths, so they need Initialize to have run first.
        /// </summary>
        private string solutionPath = "";

        public EditDAOPreferencesCtrl_MSQL1() {
            InitializeComponent();

            BOClassOutputBrowseButton.Click += new System.Windows.RoutedEventHandler(boclassOutputFilePathTxtBx_DefaultButtonClick);
            DAOClassOutputBrowseButton.Click += new System.Windows.RoutedEventHandler(daoclassOutputFilePathTxtBx_DefaultButtonClick);

            BOProjectFileBrowseButton.Click += new System.Windows.RoutedEventHandler(_boProjectFolderTxtBx_DefaultButtonClick);
            DAOProjectFileBrowseButton.Click += new System.Windows.RoutedEventHandler(_daoProjectFolderTxtBx_DefaultButtonClick);
      }

        /// <param name="solutionLocation">path to solution file containing this project</param>
        public void Initialize(IDataSource dataSourceController, string solutionLocation) {
            solutionPath = solutionLocation;

            // The cast throws InvalidCastException if a different data source controller is passed
            // in.
            MSQL1_DataSourceController msql1 = (MSQL1_DataSourceController)dataSourceController;

            // Defaults apply only when both the folder and the project file are empty. If either
            // is set, both are left alone, so a set folder with no project file keeps an empty
            // project file.
            if (string.IsNullOrEmpty(msql1.BOPreferences.ClassOutputFilePath) && string.IsNullOrEmpty(msql1.BOPreferences.ProjectFileName)) {
                // The default project file sits inside the default output folder, both relative to
                // the solution.
                msql1.BOPreferences.ClassOutputFilePath = "~\\BusinessLayer";
                msql1.BOPreferences.ProjectFileName = "~\\BusinessLayer\\BusinessLayer.csproj";
            }

            // Same rule as above, for the DAO pair.
            if (string.IsNullOrEmpty(msql1.DAOPreferences.ClassOutputFilePath) && string.IsNullOrEmpty(msql1.DAOPreferences.ProjectFileName)) {
                msql1.DAOPreferences.ClassOutputFilePath = "~\\DataLayer";
                msql1.DAOPreferences.ProjectFileName = "~\\DataLayer\\DataLayer.csproj";
            }


            // The dialogs are seeded with the solution folder only when empty, so a folder kept
            // from an earlier Initialize call is not overwritten.
            if (string.IsNullOrEmpty(folderDialog.SelectedPath)) {
                folderDialog.SelectedPath = solutionLocation;
            }

            if (string.IsNullOrEmpty(fileDialog.InitialDirectory)) {
                fileDialog.InitialDirectory = solutionLocation;
            }

            //  to get on the data
            DataContext = (MSQL1_DataSourceController)dataSourceController;
            // These must run after DataContext is set, because both read it. Setting IsChecked
            // raises Checked, which runs the GenerationScope handlers and writes the same flags
            // back.
            SetAllBOPreferences();
            SetAllDAOPreferences();
        }

        #region View Behavior

        //***************** Event Handling Code

        private void boclassOutputFilePathTxtBx_DefaultButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            // don't muck with folderDialog.SelectedPath
            // it has been init'ed to the relative path from the 'active' folder if this is Initial setup
            // otherwise it is up to the parent to manage it
            string currentFolderPath = folderDialog.SelectedPath;
            // A non-empty folder from the text box overrides the dialog's start folder for this
            // one launch. The saved currentFolderPath is restored afterwards.
            string preferenceFolder = Utilities.GetDirectory(BOClassOutputPathTextBox.Text);

            // hack for first time use. all subsequent use is manged by the parent
            if (!string.IsNullOrEmpty(preferenceFolder)) {
                folderDialog.SelectedPath = preferenceFolder;
            }

            // launch dialog on preference file folder path to set/change folder
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                // The stored value is made relative to solutionPath rather than kept as the
                // absolute folder chosen.
                BOClassOutputPathTextBox.Text = FilePathUtilities.GetRootRelativePath(folderDialog.SelectedPath, solutionPath);
            }

            //restore parent dialog folder
            folderDialog.SelectedPath = currentFolderPath;
        }

        private void _boProjectFolderTxtBx_DefaultButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            // FileName is cleared so the last chosen file is not offered again, and the filter
            // limits the choice to .csproj files.
            fileDialog.FileName = "";
            fileDialog.Filter = "Visual Studio Project File|*.csproj";

            // don't muck with fileDialog.InitialDirectory
            // it has been init'ed to the relative path from the 'active' folder if this is Initial setup
            // otherwise it is up to the parent to manage it
            string currentFolderPath = fileDialog.InitialDirectory;
            // This uses the folder of the current project file, not the file itself, as the start
            // location.
            string preferenceFolder = Utilities.GetDirectory(BOProjectFileTextBox.Text);

            // hack for first time use. all subsequent use is manged by the parent
            if (!string.IsNullOrEmpty(preferenceFolder)) {
                fileDialog.InitialDirectory = preferenceFolder;
            }

            // launch dialog on preference file folder path to set/change folder
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                // FileName is the full path of the chosen .csproj, and it is stored relative to
                // solutionPath.
                BOProjectFileTextBox.Text = FilePathUtilities.GetRootRelativePath(fileDialog.FileName, solutionPath);
            }

            //restore parent dialog folder
            fileDialog.InitialDirectory = currentFolderPath;
        }

        /// <summary>
        /// Same steps as the BO output folder handler, on the DAO text box. It shares folderDialog,
        /// so the restore at the end matters.
        /// </summary>
        private void daoclassOutputFilePathTxtBx_DefaultButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            // don't muck with folderDialog.SelectedPath
            // it has been init'ed to the relative path from the 'active' folder if this is Initial setup
            // otherwise it is up to the parent to manage it
            string currentFolderPath = folderDialog.SelectedPath;
            string preferenceFolder = Utilities.GetDirectory(DAOClassOutputPathTextBox.Text);

            // hack for first time use. all subsequent use is manged by the parent
            if (!string.IsNullOrEmpty(preferenceFolder)) {
                folderDialog.SelectedPath = preferenceFolder;
            }

            // launch dialog on preference file folder path to set/change folder
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                DAOClassOutputPathTextBox.Text = FilePathUtilities.GetRootRelativePath(folderDialog.SelectedPath, solutionPath);
            }

            //restore parent dialog folder
            folderDialog.SelectedPath = currentFolderPath;
        }

        /// <summary>
        /// Same steps as the BO project file handler, on the DAO text box. It shares fileDialog
        /// with it.
        /// </summary>
        private void _daoProjectFolderTxtBx_DefaultButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            fileDialog.FileName = "";
            fileDialog.Filter = "Visual Studio Project File|*.csproj";

            // don't muck with fileDialog.InitialDirectory
            // it has been init'ed to the relative path from the 'active' folder if this is Initial setup
            // otherwise it is up to the parent to manage it
            string currentFolderPath = fileDialog.InitialDirectory;
            string preferenceFolder = Utilities.GetDirectory(DAOProjectFileTextBox.Text);

            // hack for first time use. all subsequent use is manged by the parent
            if (!string.IsNullOrEmpty(preferenceFolder)) {
                fileDialog.InitialDirectory = preferenceFolder;
            }

            // launch dialog on preference file folder path to set/change folder
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                DAOProjectFileTextBox.Text = FilePathUtilities.GetRootRelativePath(fileDialog.FileName, solutionPath);
            }

            //restore parent dialog folder
            fileDialog.InitialDirectory = currentFolderPath;
        }


        #endregion View Behavior

        #region BO Preferences

        /// <summary>
        /// Maps the three BO flags onto exactly one radio. If Enabled is true but both scopes are
        /// false, no radio is checked and the group keeps whatever it showed before.
        /// </summary>
        private void SetAllBOPreferences() {
            IDataSource _Props = (IDataSource)DataContext;

            // NOTE: You can only select ONE at time
            if (!_Props.BOPreferences.Enabled) {
                // Disabled wins regardless of the scope flags. Checking this radio runs the
                // Checked handler, which then also clears both scopes.
                BODisabledRadio.IsChecked = true;
                return;
            }
            else {
                // then decide what to generate
                if (_Props.BOPreferences.ImplementationScope && _Props.BOPreferences.InterfaceScope) {
                    BOBothScopeRadio.IsChecked = true;
                    return;
                }
                else {
                    if (_Props.BOPreferences.InterfaceScope && !_Props.BOPreferences.ImplementationScope) {
                        BOInterfaceScopeRadio.IsChecked = true;
                        return;
                    }
                    else {
                        if (_Props.BOPreferences.ImplementationScope && !_Props.BOPreferences.InterfaceScope) {
                            BOImplementationScopeRadio.IsChecked = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles Checked for all four BO radios. Each branch sets all three flags, so the stored
        /// state always matches exactly one radio. Choosing Nothing clears both scopes, so
        /// re-enabling later starts from the chosen scope only. A sender that is none of the four
        /// leaves the flags unchanged.
        /// </summary>
        private void BOPreferences_GenerationScope(object sender, RoutedEventArgs e) {
            System.Windows.Controls.RadioButton categoryRadioBtn = (System.Windows.Controls.RadioButton)sender;
            IDataSource _Props = (IDataSource)DataContext;

            // NOTE: You can only select ONE at time
            if (categoryRadioBtn == BOBothScopeRadio) {
                _Props.BOPreferences.ImplementationScope = true;
                _Props.BOPreferences.InterfaceScope = true;
                _Props.BOPreferences.Enabled = true;
            }
            else {
                if (categoryRadioBtn == BOInterfaceScopeRadio) {
                    _Props.BOPreferences.ImplementationScope = false;
                    _Props.BOPreferences.InterfaceScope = true;
                    _Props.BOPreferences.Enabled = true;
                }
                else {
                    if (categoryRadioBtn == BOImplementationScopeRadio) {
                        _Props.BOPreferences.ImplementationScope = true;
                        _Props.BOPreferences.InterfaceScope = false;
                        _Props.BOPreferences.Enabled = true;
                    }
                    else {
                        if (categoryRadioBtn == BODisabledRadio) {
                            _Props.BOPreferences.Enabled = false;
                            _Props.BOPreferences.ImplementationScope = false;
                            _Props.BOPreferences.InterfaceScope = false;
                        }
                    }
                }
            }
        }

        #endregion BO Preferences

        #region DAO Preferences

        /// <summary>
        /// DAO counterpart of SetAllBOPreferences, with the same gap when enabled with neither
        /// scope.
        /// </summary>
        private void SetAllDAOPreferences() {
            IDataSource _Props = (IDataSource)DataContext;

            // NOTE: You can only select ONE at time
            // set 'enabled' first
            if (!_Props.DAOPreferences.Enabled) {
                DAODisabledRadio.IsChecked = true;
                return;
            }
            else {
                // then decide what to generate
                if (_Props.DAOPreferences.ImplementationScope && _Props.DAOPreferences.InterfaceScope) {
                    DAOBothScopeRadio.IsChecked = true;
                    return;
                }
                else {
                    if (_Props.DAOPreferences.InterfaceScope && !_Props.DAOPreferences.ImplementationScope) {
                        DAOInterfaceScopeRadio.IsChecked = true;
                        return;
                    }
                    else {
                        if (_Props.DAOPreferences.ImplementationScope && !_Props.DAOPreferences.InterfaceScope) {
                            DAOImplementationScopeRadio.IsChecked = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// DAO counterpart of BOPreferences_GenerationScope. Every branch writes all three flags.
        /// </summary>
        private void DAOPreferences_GenerationScope(object sender, RoutedEventArgs e) {
            System.Windows.Controls.RadioButton categoryRadioBtn = (System.Windows.Controls.RadioButton)sender;
            IDataSource _Props = (IDataSource)DataContext;

            // NOTE: You can only select ONE at time
            if (categoryRadioBtn == DAOBothScopeRadio) {
                _Props.DAOPreferences.ImplementationScope = true;
                _Props.DAOPreferences.InterfaceScope = true;
                _Props.DAOPreferences.Enabled = true;
            }
            else {
                if (categoryRadioBtn == DAOInterfaceScopeRadio) {
                    _Props.DAOPreferences.ImplementationScope = false;
                    _Props.DAOPreferences.InterfaceScope = true;
                    _Props.DAOPreferences.Enabled = true;
                }
                else {
                    if (categoryRadioBtn == DAOImplementationScopeRadio) {
                        _Props.DAOPreferences.ImplementationScope = true;
                        _Props.DAOPreferences.InterfaceScope = false;
                        _Props.DAOPreferences.Enabled = true;
                    }
                    else {
                        if (categoryRadioBtn == DAODisabledRadio) {
                            _Props.DAOPreferences.Enabled = false;
                            _Props.DAOPreferences.ImplementationScope = false;
                            _Props.DAOPreferences.InterfaceScope = false;
                        }
                    }
                }
            }
        }


        #endregion DAO Preferences
    }
}
