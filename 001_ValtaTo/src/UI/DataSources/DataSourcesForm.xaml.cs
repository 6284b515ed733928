/*
 * A WPF user control that shows one data source of a project and a settings editor that matches
 * its type. Initialize sets the title, keeps the project settings and loads the first data source
 * in the project's list. LoadDataSource empties the preferences panel and attaches one of four
 * pre-built editors. It then makes the source the DataContext and passes it to the EditSource
 * control. A refresh button handler takes its data source from the button's CommandParameter,
 * shows a wait cursor while refreshing and reports any error in a message box.
 */
namespace ValtaTo.UI.DataSources {
    using ValtaTo.Interfaces;
    using ValtaTo.UI.Preferences;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    
    public sealed partial class DataSourcesForm : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Set by Initialize and read by LoadDataSource for DefaultParentFolder, so Initialize must
        /// run before any load.
        /// </summary>
        private ValtaTo.Interfaces.IProjectSettings m_project;

        /// <summary>
        /// Each editor is created once with the form and reused; each load re-initializes the
        /// matching editor and attaches it again.
        /// </summary>
        private ValtaTo.UI.Preferences.EditDAOPreferencesCtrl_MSQL1 m_msqlcontrol = new ValtaTo.UI.Preferences.EditDAOPreferencesCtrl_MSQL1();
        private ValtaTo.UI.Preferences.EditDAOPreferencesCtrl_OracleSQL1 m_oracleControl = new ValtaTo.UI.Preferences.EditDAOPreferencesCtrl_OracleSQL1();
        private ValtaTo.UI.Preferences.EditDAOPreferencesCtrl_MYSQL1 m_mysqlControl = new ValtaTo.UI.Preferences.EditDAOPreferencesCtrl_MYSQL1();
        private ValtaTo.UI.Preferences.EditDAOPreferencesCtrl_XmlFile m_XmlFilecontrol = new ValtaTo.UI.Preferences.EditDAOPreferencesCtrl_XmlFile();
        
        public DataSourcesForm() {
            this.InitializeComponent();
        }

        private void ClearControls()
        {
            PreferencesPanel.Children.Clear();
        }

        public void Initialize(ISolutionSettings solutionSettings, IProjectSettings projectSettings)
        {
            TitleLabel.Content = "Data Sources: " + projectSettings.ProjectName;
            m_project = projectSettings;
            // Only the first entry of the project's data source list is loaded.
            LoadDataSource(solutionSettings, projectSettings.ListDataSources[0]);
        }

        private void LoadDataSource(ISolutionSettings solutionSettings, IDataSource ds)
        {
            // Clearing first detaches the editor from the previous load, so a reused editor is not
            // added to the panel twice.
            this.ClearControls();

            if (ds != null)
            {
                // A type not listed here leaves the panel empty, but DataContext and EditSource
                // are still set below.
                switch (ds.DataSourceType)
                {
                    case Enums.DataSourceType.MSSQLSERVER:
                        m_msqlcontrol.Initialize(ds, m_project.DefaultParentFolder);
                        PreferencesPanel.Children.Add(m_msqlcontrol);
                        m_msqlcontrol.Visibility = Visibility.Visible;
                        break;
                    case Enums.DataSourceType.XMLFILE:
                        m_XmlFilecontrol.Initialize(ds, m_project.DefaultParentFolder);
                        PreferencesPanel.Children.Add(m_XmlFilecontrol);
                        m_XmlFilecontrol.Visibility = Visibility.Visible;
                        break;
                    case Enums.DataSourceType.ORACLEGENERIC:
                        m_oracleControl.Initialize(ds, m_project.DefaultParentFolder);
                        PreferencesPanel.Children.Add(m_oracleControl);
                        m_oracleControl.Visibility = Visibility.Visible;
                        break;
                    case Enums.DataSourceType.MYSQL55:
                        m_mysqlControl.Initialize(ds, m_project.DefaultParentFolder);
                        PreferencesPanel.Children.Add(m_mysqlControl);
                        m_mysqlControl.Visibility = Visibility.Visible;
                        break;
                }
                ContentScroller.ApplyTemplate();
            }

            // This runs even when ds is null, so bindings and EditSource get null rather than
            // keeping the previous source.
            this.DataContext = ds;
            EditSource.Initialize(solutionSettings, ds);
        }

        private void DataSource_RefreshClick(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            // The cast throws if the button's CommandParameter is not an IDataSource.
            IDataSource ds = (IDataSource)b.CommandParameter;

            string error = null;
            Cursor oldCursor = this.Cursor;

            this.Cursor = Cursors.Wait;
            try
            {
                // A false return means failure, with the message in error.
                if (!ds.RefreshDataSource(out error))
                {
                    MessageBox.Show(error, "Error refreshing data source");
                }
            }
            finally
            {
                // Restores the previous cursor even if the refresh throws.
                this.Cursor = oldCursor;
            }
        }
    }
}
