/*
 * Edits the business-object (BO) and data-access (DAO) generation settings of a data source
 * controller that is bound as this control's DataContext. Initialize must run after construction.
 * It stores the solution root, fills in default output folder and project file paths, seeds the
 * shared dialogs, and sets the scope radio buttons from the stored flags. The browse handlers show
 * those shared dialogs and write the chosen path back into a text box, made relative to the
 * solution root. The scope handlers turn a radio choice into the Enabled, InterfaceScope and
 * ImplementationScope flags.
 */
using ValtaTo.Common;
using ValtaTo.DataSources;
using ValtaTo.Interfaces;
using System;
using System.CodeDom.Compiler;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using ValtaTo;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Win32;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using FileDialog = System.Windows.Forms.FileDialog;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.MessageBox;

namespace ValtaTo.UI.Preferences
{
    /// <summary>
    /// Interaction logic for EditDAOPreferencesCtrl_OracleSQL1.xaml
    /// </summary>
    public sealed partial class EditDAOPreferencesCtrl_OracleSQL1
    {
        /// <summary>
        /// Both class-output browse buttons share this one folder dialog. If a text box yields no
        /// directory, the dialog opens where the last pick was made, whether for BO or DAO.
        /// </summary>
        private FolderBrowserDialog selectFolderDlg = new FolderBrowserDialog();
        /// <summary>
        /// Both project-file buttons share this file dialog. Each handler changes InitialDirectory
        /// only for the time the dialog is shown, then restores it.
        /// </summary>
        private FileDialog selectFileDlg = new OpenFileDialog();
        /// <summary>
        /// Root against which picked paths are made relative. It stays empty until Initialize sets
        /// it.
        /// </summary>
        private string _solutionLocation = "";
        /// <summary>
        /// Only the four browse buttons are wired here. The dialogs get their starting locations
        /// later, in Initialize.
        /// </summary>
        public EditDAOPreferencesCtrl_OracleSQL1()
        {
            InitializeComponent();

            //Add handlers for the browse dialog buttons
            this.BoClassOutputPathButton.Click += new System.Windows.RoutedEventHandler(boclassOutputFilePathTxtBx_DefaultButtonClick);
            this.DaoClassOutputPathButton.Click += new System.Windows.RoutedEventHandler(daoclassOutputFilePathTxtBx_DefaultButtonClick);
            this.BoProjectFolderButton.Click += new System.Windows.RoutedEventHandler(_boProjectFolderTxtBx_DefaultButtonClick);
            this.DaoProjectFolderButton.Click += new System.Windows.RoutedEventHandler(_daoProjectFolderTxtBx_DefaultButtonClick);
        }

        /// <summary>
        /// The controller must be an OracleSQL1_DataSourceController, or the casts below throw
        /// InvalidCastException.
        /// </summary>
        public void Initialize(IDataSource dataSourceController, string solutionLocation)
        {
            _solutionLocation = solutionLocation;

            // DataContext is assigned before the two scope initializers at the end, because they
            // read it back as IDataSource.
            this.DataContext = (OracleSQL1_DataSourceController)dataSourceController;
            OracleSQL1_DataSourceController ctrler = (OracleSQL1_DataSourceController)dataSourceController;
            // Defaults are applied only when both values are empty. If ClassOutputFilePath is ""
            // but ProjectFileName is "x.csproj", neither value is changed.
            if (string.IsNullOrEmpty(ctrler.BOPreferences.ClassOutputFilePath)
                && string.IsNullOrEmpty(ctrler.BOPreferences.ProjectFileName))
            {
                ctrler.BOPreferences.ClassOutputFilePath = "~\\BusinessLayer";
                ctrler.BOPreferences.ProjectFileName = "~\\BusinessLayer\\BusinessLayer.csproj";
            }
            if (string.IsNullOrEmpty(ctrler.DAOPreferences.ClassOutputFilePath)
                && string.IsNullOrEmpty(ctrler.DAOPreferences.ProjectFileName))
            {
                ctrler.DAOPreferences.ClassOutputFilePath = "~\\DataLayer";
                ctrler.DAOPreferences.ProjectFileName = "~\\DataLayer\\DataLayer.csproj";
            }
            // The dialogs are seeded only when unset. A second Initialize call with another
            // solution root therefore keeps the earlier starting location.
            if (String.IsNullOrEmpty(selectFolderDlg.SelectedPath))
                selectFolderDlg.SelectedPath = solutionLocation;

            if (String.IsNullOrEmpty(selectFileDlg.InitialDirectory))
                selectFileDlg.InitialDirectory = solutionLocation;

            // Must follow the DataContext assignment above.
            BOPreferences_InitializeGenerationScope();
            DAOPreferences_InitializeGenerationScope();
        }
        #region -- handlers for the browse dialog buttons --
        /// <summary>
        /// Opens in the directory that Utilities.GetDirectory derives from the text box, if it
        /// returns one; otherwise the last selected path is used. Cancel leaves the text box
        /// unchanged.
        /// </summary>
        private void boclassOutputFilePathTxtBx_DefaultButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            string initialPath = Utilities.GetDirectory(BoClassOutputPathTextBox.Text);

            if (!String.IsNullOrEmpty(initialPath))
                selectFolderDlg.SelectedPath = initialPath;

            if (selectFolderDlg.ShowDialog() == DialogResult.OK)
            {
                BoClassOutputPathTextBox.Text = FilePathUtilities.GetRootRelativePath(selectFolderDlg.SelectedPath,
                    _solutionLocation);
            }
        }
        /// <summary>
        /// Clears FileName so an earlier pick is not preselected, and limits the listing to .csproj
        /// files. On OK, the chosen file is stored as a path relative to the solution root.
        /// </summary>
        private void _boProjectFolderTxtBx_DefaultButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            selectFileDlg.FileName = "";

            selectFileDlg.Filter = "Visual Studio Project File|*.csproj";
            string currentInitialDirectory = selectFileDlg.InitialDirectory;

            string initialPath = Utilities.GetDirectory(BoProjectFileTextBox.Text);

            if (!String.IsNullOrEmpty(initialPath))
                selectFileDlg.InitialDirectory = initialPath;

            if (selectFileDlg.ShowDialog() == DialogResult.OK)
            {
                BoProjectFileTextBox.Text = FilePathUtilities.GetRootRelativePath(selectFileDlg.FileName, _solutionLocation);
            }
            // Restoring the saved directory keeps the Initialize seed, or whatever was there
            // before, as the fallback for the next browse.
            selectFileDlg.InitialDirectory = currentInitialDirectory;
        }

        /// <summary>
        /// Same flow as the BO class-output handler, but it writes to the DAO output text box and
        /// shares the same folder dialog.
        /// </summary>
        private void daoclassOutputFilePathTxtBx_DefaultButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            string initialPath = Utilities.GetDirectory(DaoClassOutputPathTextBox.Text);

            if (!String.IsNullOrEmpty(initialPath))
                selectFolderDlg.SelectedPath = initialPath;

            if (selectFolderDlg.ShowDialog() == DialogResult.OK)
            {
                DaoClassOutputPathTextBox.Text = FilePathUtilities.GetRootRelativePath(selectFolderDlg.SelectedPath,
                    _solutionLocation);
            }
        }
        /// <summary>
        /// Same flow as the BO project-file handler, including the restore of InitialDirectory, but
        /// for the DAO project text box.
        /// </summary>
        private void _daoProjectFolderTxtBx_DefaultButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            selectFileDlg.FileName = "";

            selectFileDlg.Filter = "Visual Studio Project File|*.csproj";
            string currentInitialDirectory = selectFileDlg.InitialDirectory;

            string initialPath = Utilities.GetDirectory(DaoProjectFileTextBox.Text);

            if (!String.IsNullOrEmpty(initialPath))
                selectFileDlg.InitialDirectory = initialPath;

            if (selectFileDlg.ShowDialog() == DialogResult.OK)
            {
                DaoProjectFileTextBox.Text = FilePathUtilities.GetRootRelativePath(selectFileDlg.FileName, _solutionLocation);
            }
            selectFileDlg.InitialDirectory = currentInitialDirectory;
        }
        #endregion -- handlers for the browse dialog buttons --
        #region --- handlers for the dbschemaBO form's scoping radio buttons ---
        /// <summary>
        /// Maps the stored flags to one radio. Disabled maps to None; enabled with both scopes maps
        /// to Both; enabled with only one scope maps to that scope. If the setting is enabled but
        /// both scopes are false, no radio is checked.
        /// </summary>
        private void BOPreferences_InitializeGenerationScope()
        {
            IDataSource dataSource = (IDataSource)this.DataContext;

            if (!dataSource.BOPreferences.Enabled)
            {
                BoNoneScopeRadio.IsChecked = true;
            }
            else
            {
                if ((dataSource.BOPreferences.ImplementationScope == true)
                    && (dataSource.BOPreferences.InterfaceScope == true))
                {
                    BoBothScopeRadio.IsChecked = true;
                }
                else if ((dataSource.BOPreferences.InterfaceScope == true)
                    && dataSource.BOPreferences.ImplementationScope == false)
                {
                    BoInterfaceScopeRadio.IsChecked = true;
                }
                else if ((dataSource.BOPreferences.ImplementationScope == true)
                    && dataSource.BOPreferences.InterfaceScope == false)
                {
                    BoImplementationScopeRadio.IsChecked = true;
                }
            }
        }
        /// <summary>
        /// Finds the clicked radio by reference comparison, and a sender that matches none of the
        /// four changes nothing. The cast throws if the sender is not a RadioButton. Any scope
        /// choice sets Enabled to true, while None clears all three flags, which the initializer
        /// maps back to None.
        /// </summary>
        private void BOPreferences_GenerationScope(object sender, System.Windows.RoutedEventArgs e)
        {
            RadioButton btn = (RadioButton)sender;
            IDataSource dataSource = (IDataSource)this.DataContext;
            if (btn == BoBothScopeRadio)
            {
                dataSource.BOPreferences.ImplementationScope = true;
                dataSource.BOPreferences.InterfaceScope = true;
                dataSource.BOPreferences.Enabled = true;
            }
            else if (btn == BoInterfaceScopeRadio)
            {
                dataSource.BOPreferences.ImplementationScope = false;
                dataSource.BOPreferences.InterfaceScope = true;
                dataSource.BOPreferences.Enabled = true;
            }
            else if (btn == BoImplementationScopeRadio)
            {
                dataSource.BOPreferences.ImplementationScope = true;
                dataSource.BOPreferences.InterfaceScope = false;
                dataSource.BOPreferences.Enabled = true;
            }
            else if (btn == BoNoneScopeRadio)
            {
                dataSource.BOPreferences.Enabled = false;
                dataSource.BOPreferences.ImplementationScope = false;
                dataSource.BOPreferences.InterfaceScope = false;
            }
        }
        #endregion
        #region --- handlers for the dbschemaDAO form's scoping radio buttons ---
        /// <summary>
        /// DAO counterpart of the BO initializer, with the same mapping. If the setting is enabled
        /// with both scopes false, no DAO radio is checked.
        /// </summary>
        private void DAOPreferences_InitializeGenerationScope()
        {
            IDataSource dataSource = (IDataSource)this.DataContext;

            if (!dataSource.DAOPreferences.Enabled)
            {
                DaoNoneScopeRadio.IsChecked = true;
            }
            else
            {
                if ((dataSource.DAOPreferences.ImplementationScope == true)
                    && (dataSource.DAOPreferences.InterfaceScope == true))
                {
                    DaoBothScopeRadio.IsChecked = true;
                }
                else if ((dataSource.DAOPreferences.InterfaceScope == true)
                    && dataSource.DAOPreferences.ImplementationScope == false)
                {
                    DaoInterfaceScopeRadio.IsChecked = true;
                }
                else if ((dataSource.DAOPreferences.ImplementationScope == true)
                    && dataSource.DAOPreferences.InterfaceScope == false)
                {
                    DaoImplementationScopeRadio.IsChecked = true;
                }
            }
        }
        /// <summary>
        /// DAO counterpart of the BO scope handler. Picking Interface, for example, gives
        /// ImplementationScope false, InterfaceScope true and Enabled true.
        /// </summary>
        private void DAOPreferences_GenerationScope(object sender, System.Windows.RoutedEventArgs e)
        {
            RadioButton btn = (RadioButton)sender;
            IDataSource dataSource = (IDataSource)this.DataContext;
            if (btn == DaoBothScopeRadio)
            {
                dataSource.DAOPreferences.ImplementationScope = true;
                dataSource.DAOPreferences.InterfaceScope = true;
                dataSource.DAOPreferences.Enabled = true;
            }
            else if (btn == DaoInterfaceScopeRadio)
            {
                dataSource.DAOPreferences.ImplementationScope = false;
                dataSource.DAOPreferences.InterfaceScope = true;
                dataSource.DAOPreferences.Enabled = true;
            }
            else if (btn == DaoImplementationScopeRadio)
            {
                dataSource.DAOPreferences.ImplementationScope = true;
                dataSource.DAOPreferences.InterfaceScope = false;
                dataSource.DAOPreferences.Enabled = true;
            }
            else if (btn == DaoNoneScopeRadio)
            {
                dataSource.DAOPreferences.Enabled = false;
                dataSource.DAOPreferences.ImplementationScope = false;
                dataSource.DAOPreferences.InterfaceScope = false;
            }
        }
        #endregion
    }
}
