/*
 * A WPF preferences panel for one data source that edits where business-object (BO) and
 * data-access (DAO) classes are written, which project file receives each, and whether each layer
 * generates interfaces, implementations, both or nothing. Initialize must run before the panel is
 * used. It casts the given data source to MYSQL1_DataSourceController, makes it the DataContext,
 * fills empty paths with "~"-prefixed defaults and checks the radio buttons that match the stored
 * flags. The browse handlers share two Windows Forms dialogs, and the scope handlers write the
 * flags back to the matching preferences object.
 */
using ValtaTo.Common;
using ValtaTo.DataSources;
using ValtaTo.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using UserControl = System.Windows.Controls.UserControl;
using RadioButton = System.Windows.Controls.RadioButton;

namespace ValtaTo.UI.Preferences
{
    /// <summary>
    /// Interaction logic for EditDAOPreferencesCtrl_MYSQL1.xaml
    /// </summary>
    public sealed partial class EditDAOPreferencesCtrl_MYSQL1 : UserControl
    {
        /// <summary>
        /// Stays empty until Initialize runs. Every browse handler passes it as the base when
        /// converting the chosen path, so browsing before Initialize converts against an empty
        /// base.
        /// </summary>
        private string _solutionLocation = "";
        /// <summary>
        /// Shared by both class-output browse buttons. Its SelectedPath is the panel-wide starting
        /// folder, and each handler restores it after showing the dialog.
        /// </summary>
        private FolderBrowserDialog fbd = new FolderBrowserDialog();
        /// <summary>
        /// Shared by both project browse buttons, so each handler resets FileName and Filter before
        /// showing it.
        /// </summary>
        private FileDialog _projectSelectionDialog = new OpenFileDialog();

        public EditDAOPreferencesCtrl_MYSQL1()
        {
            InitializeComponent();
            // The four browse buttons are wired here. The radio button handlers further down are
            // not attached in this constructor.
            this.BoClassOutputBrowseButton.Click += new RoutedEventHandler(boclassOutputFilePathTxtBx_DefaultButtonClick);
            this.DaoClassOutputBrowseButton.Click += new RoutedEventHandler(daoclassOutputFilePathTxtBx_DefaultButtonClick);
            this.BoProjectBrowseButton.Click += new RoutedEventHandler(_boProjectFolderTxtBx_DefaultButtonClick);
            this.DaoProjectBrowseButton.Click += new RoutedEventHandler(_daoProjectFolderTxtBx_DefaultButtonClick);
        }

        public void Initialize(IDataSource dataSourceController, string solutionLocation)
        {
            _solutionLocation = solutionLocation;
            //setting the data context
            this.DataContext = (MYSQL1_DataSourceController)dataSourceController;

            //setting the default output locations
            MYSQL1_DataSourceController mySQL1_DataSourceController = (MYSQL1_DataSourceController)dataSourceController;
            // Defaults apply only when both the output path and the project file are empty. For
            // example, an empty ClassOutputFilePath with ProjectFileName "x.csproj" is left as it
            // is, so a partly configured layer is never overwritten.
            if (string.IsNullOrEmpty(mySQL1_DataSourceController.BOPreferences.ClassOutputFilePath) && string.IsNullOrEmpty(mySQL1_DataSourceController.BOPreferences.ProjectFileName))
            {
                mySQL1_DataSourceController.BOPreferences.ClassOutputFilePath = @"~\BusinessLayer";
                mySQL1_DataSourceController.BOPreferences.ProjectFileName = @"~\BusinessLayer\BusinessLayer.csproj";
            }

            if (string.IsNullOrEmpty(mySQL1_DataSourceController.DAOPreferences.ClassOutputFilePath) && string.IsNullOrEmpty(mySQL1_DataSourceController.DAOPreferences.ProjectFileName))
            {
                mySQL1_DataSourceController.DAOPreferences.ClassOutputFilePath = @"~\DataLayer";
                mySQL1_DataSourceController.DAOPreferences.ProjectFileName = @"~\DataLayer\DataLayer.csproj";
            }

            //initialize the solution location if it is not set
            if (string.IsNullOrEmpty(fbd.SelectedPath))
            {
                // Seeded only while still empty. Because the handlers restore the previous value
                // after each browse, a later Initialize call with another solution location does
                // not replace a starting folder that is already set.
                fbd.SelectedPath = solutionLocation;
            }
            if (string.IsNullOrEmpty(_projectSelectionDialog.InitialDirectory))
            {
                _projectSelectionDialog.InitialDirectory = solutionLocation;
            }
            
            // These calls read this.DataContext, so they must stay after the DataContext
            // assignment above.
            InitBOGenerationOptionsRadioButtons();
            InitDAOGenerationOptionsRadioButtons();
        }

        void boclassOutputFilePathTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            // Saves the shared starting folder so that the start taken from this text box does not
            // carry over to the DAO browse button.
            string tmpSelectedPath = fbd.SelectedPath;
            // When the text box yields no directory, the dialog opens at the saved starting folder
            // instead.
            string directoryPath = Utilities.GetDirectory(BoClassOutputPathTextBox.Text);
            if (!string.IsNullOrEmpty(directoryPath))
            {
                fbd.SelectedPath = directoryPath;
            }

            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Runs only on OK. A cancelled dialog leaves the text box unchanged.
                BoClassOutputPathTextBox.Text = FilePathUtilities.GetRootRelativePath(fbd.SelectedPath, _solutionLocation);
            }

            // Restored whether the user confirmed or cancelled.
            fbd.SelectedPath = tmpSelectedPath;
        }

        void _boProjectFolderTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            // Clears any file picked through the other project button so it is not preselected
            // here.
            _projectSelectionDialog.FileName = "";
            _projectSelectionDialog.Filter = "Visual Studio Project File|*.csproj";
            
            string tmpSelectedPath = _projectSelectionDialog.InitialDirectory;
            string directoryPath = Utilities.GetDirectory(BoProjectFilePathTextBox.Text);
            if (!string.IsNullOrEmpty(directoryPath))
            {
                _projectSelectionDialog.InitialDirectory = directoryPath;
            }

            if (_projectSelectionDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                BoProjectFilePathTextBox.Text = FilePathUtilities.GetRootRelativePath(_projectSelectionDialog.FileName, _solutionLocation);
            }

            // Restores the shared starting folder, as the folder handlers do, so the next project
            // browse starts from the same place.
            _projectSelectionDialog.InitialDirectory = tmpSelectedPath;
        }

        /// <summary>
        /// Same flow as the BO output handler, but it reads and writes the DAO output text box.
        /// </summary>
        void daoclassOutputFilePathTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            string tmpSelectedPath = fbd.SelectedPath;
            string directoryPath = Utilities.GetDirectory(DaoClassOutputPathTextBox.Text);
            if (!string.IsNullOrEmpty(directoryPath))
            {
                fbd.SelectedPath = directoryPath;
            }
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DaoClassOutputPathTextBox.Text = FilePathUtilities.GetRootRelativePath(fbd.SelectedPath, _solutionLocation);
            }

            fbd.SelectedPath = tmpSelectedPath;
        }

        /// <summary>
        /// Same flow as the BO project handler, but it reads and writes the DAO project text box.
        /// </summary>
        void _daoProjectFolderTxtBx_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            _projectSelectionDialog.FileName = "";
            _projectSelectionDialog.Filter = "Visual Studio Project File|*.csproj";

            string tmpSelectedPath = _projectSelectionDialog.InitialDirectory;
            string directoryPath = Utilities.GetDirectory(DaoProjectFilePathTextBox.Text);
            if (!string.IsNullOrEmpty(directoryPath))
            {
                _projectSelectionDialog.InitialDirectory = directoryPath;
            }

            if (_projectSelectionDialog.ShowDialog() == DialogResult.OK)
            {
                DaoProjectFilePathTextBox.Text = FilePathUtilities.GetRootRelativePath(_projectSelectionDialog.FileName, _solutionLocation);
            }

            _projectSelectionDialog.InitialDirectory = tmpSelectedPath;
        }

        /// <summary>
        /// Maps the stored BO flags to one radio button. Enabled false selects Disabled whatever
        /// the scope flags say. Enabled true with neither scope flag set matches no branch, so this
        /// method checks nothing.
        /// </summary>
        void InitBOGenerationOptionsRadioButtons()
        {
            IDataSource ds = (IDataSource)this.DataContext;
            if (!ds.BOPreferences.Enabled)
            {
                this.BoDisabledRadio.IsChecked = true;
            }
            else
            {
                // Both flags true means Both. Exactly one true picks Interface only or
                // Implementation only.
                if (ds.BOPreferences.ImplementationScope && ds.BOPreferences.InterfaceScope)
                {
                    this.BoBothScopeRadio.IsChecked = true;
                }
                else
                    if (ds.BOPreferences.InterfaceScope && !ds.BOPreferences.ImplementationScope)
                    {
                    this.BoInterfaceOnlyRadio.IsChecked = true;
                    }
                    else
                        if (ds.BOPreferences.ImplementationScope && !ds.BOPreferences.InterfaceScope)
                        {
                    this.BoImplementationOnlyRadio.IsChecked = true;
                        }
            }
        }

        /// <summary>
        /// Compares the sender by reference against the four BO radio buttons. Every branch sets
        /// all three flags, so the stored state always matches one radio button. For example,
        /// Interface only gives ImplementationScope false, InterfaceScope true and Enabled true. A
        /// sender that is none of the four changes nothing.
        /// </summary>
        void BOPreferences_GenerationScope(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            IDataSource ds = (IDataSource)this.DataContext;
            if (rb == BoBothScopeRadio)
            {
                ds.BOPreferences.ImplementationScope = true;
                ds.BOPreferences.InterfaceScope = true;
                ds.BOPreferences.Enabled = true;
            }
            else if (rb == BoInterfaceOnlyRadio)
            {
                ds.BOPreferences.ImplementationScope = false;
                ds.BOPreferences.InterfaceScope = true;
                ds.BOPreferences.Enabled = true;
            }
            else if (rb == BoImplementationOnlyRadio)
            {
                ds.BOPreferences.ImplementationScope = true;
                ds.BOPreferences.InterfaceScope = false;
                ds.BOPreferences.Enabled = true;
            }
            else if (rb == BoDisabledRadio)
            {
                // Disabling also clears both scope flags. When the panel is initialized again,
                // Enabled false leads straight to the Disabled radio.
                ds.BOPreferences.Enabled = false;
                ds.BOPreferences.ImplementationScope = false;
                ds.BOPreferences.InterfaceScope = false;
            }
        }
        /// <summary>
        /// Same mapping as the BO version, applied to DAOPreferences and the Dao radio buttons.
        /// Enabled true with no scope flag again leaves all of them unchecked.
        /// </summary>
        void InitDAOGenerationOptionsRadioButtons()
        {
            IDataSource ds = (IDataSource)this.DataContext;
            if (!ds.DAOPreferences.Enabled)
            {
                this.DaoDisabledRadio.IsChecked = true;
            }
            else
            {
                if (ds.DAOPreferences.ImplementationScope && ds.DAOPreferences.InterfaceScope)
                {
                    this.DaoBothScopeRadio.IsChecked = true;
                }
                else if (ds.DAOPreferences.InterfaceScope && !ds.DAOPreferences.ImplementationScope)
                {
                    this.DaoInterfaceOnlyRadio.IsChecked = true;
                }
                else if (ds.DAOPreferences.ImplementationScope && !ds.DAOPreferences.InterfaceScope)
                {
                    this.DaoImplementationOnlyRadio.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Mirrors the BO scope handler for DAOPreferences: each recognised radio button sets all
        /// three flags, and any other sender is ignored.
        /// </summary>
        void DAOPreferences_GenerationScope(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            IDataSource ds = (IDataSource)this.DataContext;
            if (rb == DaoBothScopeRadio)
            {
                ds.DAOPreferences.ImplementationScope = true;
                ds.DAOPreferences.InterfaceScope = true;
                ds.DAOPreferences.Enabled = true;
            }
            else if (rb == DaoInterfaceOnlyRadio)
            {
                ds.DAOPreferences.ImplementationScope = false;
                ds.DAOPreferences.InterfaceScope = true;
                ds.DAOPreferences.Enabled = true;
            }
            else if (rb == DaoImplementationOnlyRadio)
            {
                ds.DAOPreferences.ImplementationScope = true;
                ds.DAOPreferences.InterfaceScope = false;
                ds.DAOPreferences.Enabled = true;
            }
            else if (rb == DaoDisabledRadio)
            {
                // As on the BO side, disabling clears both scope flags along with Enabled.
                ds.DAOPreferences.Enabled = false;
                ds.DAOPreferences.ImplementationScope = false;
                ds.DAOPreferences.InterfaceScope = false;
            }
        }
    }
}
