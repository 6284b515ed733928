/*
 * Lets the user pick a database type, builds the matching data source controller with default
 * stored-procedure preferences, and makes it the only data source in the project settings before
 * passing it to the embedded editor. `InitializeDataSourceTypeList` fills the list with a
 * placeholder at index 0, followed by the pipe-separated entries. `Validate` checks the created
 * controller in a fixed order: it exists, its connection is Successful, and it has a name. Only
 * the first failing check's message is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValtaTo.Interfaces;
using ValtaTo.DataSources;
using ValtaTo.CodeWriters;
using ValtaTo.Common;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Interaction logic for WizardDataSourceCtrl.xaml
    /// </summary>
    public sealed partial class WizardDataSourceCtrl : UserControl
    {
        IWizardDataProject mWizarddata;
        /// <summary>
        /// Stays null until a non-placeholder entry is selected; `Validate` treats null as no
        /// choice made.
        /// </summary>
        IDataSource mDatasource;
        ISolutionSettings mSolutionSettings;

        public WizardDataSourceCtrl()
        {
            InitializeComponent();
            // Fires on every selection change, including the programmatic resets to index 0, where
            // it only clears the error.
            dataSourceList.SelectionChanged += new SelectionChangedEventHandler(_addNewDataSourceCB_SelectionChanged);
        }


        #region Public Methods

        public void Initialize(ISolutionSettings solutionSettings, IWizardDataProject wizardData)
        {
            //global
            ClearError();
            // Drops any earlier controller, so `Validate` fails until a type is picked again.
            mDatasource = null;
            //member
            mSolutionSettings = solutionSettings;
            dataSourceEditor.Initialize(solutionSettings, null);
            // Index 0 makes the handler return before it touches `mWizarddata`, which is only
            // assigned on the next line.
            dataSourceList.SelectedIndex = 0;
            mWizarddata = wizardData;
            DataContext = wizardData;

        }


        public void InitializeDataSourceTypeList(string dataSourceString)
        {
            dataSourceList.Items.Clear();
            // Example: "A|B|C" gives the placeholder at 0 and A, B, C at 1 to 3, so case 1 in the
            // handler means the first entry.
            dataSourceList.Items.Add("Select data source..");
            var sources = dataSourceString.Split('|');
            foreach (string source in sources)
            {
                dataSourceList.Items.Add(source);
            }
            dataSourceList.SelectedIndex = 0;
        }

        public bool Validate()
        {
            ClearError();

            if (mDatasource == null)
            {
                SetError("Please select a data source");
                return false;
            }

            // Any connection status other than Successful blocks the wizard, even when a source is
            // selected.
            if(mDatasource.ConnectionStatus != Enums.ConnectionStatus.Successful)
            {
                SetError("Please verify database connection");
                return false;
            }

            
            if (string.IsNullOrEmpty(mDatasource.DataSourceName))
            {
                SetError("Please provide a name for this data source");
                return false;
            }



            return true;//success
        }

        #endregion
        #region Private Methods

        private void _addNewDataSourceCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClearError();

            if (dataSourceList.SelectedIndex <= 0) return;//Select Datasource....

            IProjectSettings projectSettings = mWizarddata.GetProjectSettings(false);

            // Case numbers match positions in the pipe string plus one. The XML case sets no
            // stored-procedure preferences, and Oracle differs from the others by using no inline
            // SQL and auto-scripting the database.
            switch (dataSourceList.SelectedIndex)
            {
                case 1: //"MS SQL Server 2005+"
                    mDatasource = new MSQL1_DataSourceController(mSolutionSettings.SolutionLocation, projectSettings.GeneralSettings, CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.MSSQLSERVER, mWizarddata.eCodeLanguage));
                    //defaults                    
                    mDatasource.DAOPreferences.SPPrefix = "ctpr";
                    mDatasource.DAOPreferences.SPInlineSql = true;
                    mDatasource.DAOPreferences.SPAutoScriptDatabase = false;
                    mDatasource.DAOPreferences.SPIncludeDropIfExists = false;
                    break;
                case 2: //"MYSQL 5.5+"
                    mDatasource = new MYSQL1_DataSourceController(mSolutionSettings.SolutionLocation, projectSettings.GeneralSettings, CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.MYSQL55, mWizarddata.eCodeLanguage));
                    //defaults
                    mDatasource.DAOPreferences.SPPrefix = "ctpr_";
                    mDatasource.DAOPreferences.SPInlineSql = true;
                    mDatasource.DAOPreferences.SPAutoScriptDatabase = false;
                    mDatasource.DAOPreferences.SPIncludeDropIfExists = false;
                    break;
                case 3: //"ORACLE (11g+)"
                    mDatasource = new OracleSQL1_DataSourceController(mSolutionSettings.SolutionLocation, projectSettings.GeneralSettings, CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.ORACLEGENERIC, mWizarddata.eCodeLanguage));
                    //defaults
                    mDatasource.DAOPreferences.SPPrefix = "ctpr_";
                    mDatasource.DAOPreferences.SPInlineSql = false;
                    mDatasource.DAOPreferences.SPAutoScriptDatabase = true;
                    mDatasource.DAOPreferences.SPIncludeDropIfExists = false;
                    break;
                case 4://XML FILE:
                    mDatasource = new XmlFile_DataSourceController(mSolutionSettings.SolutionLocation, projectSettings.GeneralSettings, CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.XMLFILE, mWizarddata.eCodeLanguage));
                    break;

            }

            // Example: a `SafeProjectName` of "My.App" gives "zMy.AppConn", which becomes
            // "zMyAppConn" once the dots are removed.
            mDatasource.DataSourceName = ("z" + mWizarddata.SafeProjectName + "Conn").Replace(".", "");

            mDatasource.Registered = projectSettings.IsNonTrialLicense;
            // Professional features are on for trial or professional licenses, while `Registered`
            // follows the project's non-trial flag.
            mDatasource.ProfessionalFeaturesEnabled = mSolutionSettings.IsTrialLicense || mSolutionSettings.IsProfessionalLicense;
            // Clearing first leaves exactly one data source, the latest selection, so switching
            // types replaces it rather than accumulating.
            projectSettings.ListDataSources.Clear();

            projectSettings.ListDataSources.Add(mDatasource);

            //load the mDatasource into the edit data source control
            dataSourceEditor.Initialize(mSolutionSettings, mDatasource);
        }



        public void SetError(string err)
        {
            // Every public entry point and every selection change clears this first, so only the
            // latest message is shown.
            errorText.Text = err;
        }


        public void ClearError()
        {
            errorText.Text = "";
        }
        #endregion
    }
}
