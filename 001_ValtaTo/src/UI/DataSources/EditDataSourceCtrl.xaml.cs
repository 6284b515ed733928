/*
 * Hosts the editor for one data source at a time. Initialize empties DataSourcePanel, picks one of
 * four editor controls by the source's DataSourceType, passes it the settings and the source, and
 * places it in the panel. The four editors are created once with the host and reused across calls,
 * so ClearAllErrorMsgs can reset every one of them whether it is shown or not. A null source, or a
 * type with no matching case, leaves the panel empty.
 */
using System.ComponentModel;
using System.Windows.Controls;
using ValtaTo.DataSources;
using ValtaTo.Enums;
using ValtaTo.Interfaces;

namespace ValtaTo.UI.DataSources
{
    public sealed partial class EditDataSourceCtrl : UserControl, INotifyPropertyChanged
    {
        private ISolutionSettings _solutionSettings;
        /// <summary>
        /// Built with the host and reused on each Initialize; each call rebinds the editor to the
        /// source passed in.
        /// </summary>
        private EditDataSourceCtrl_MSQL1 _msql1DataSourceCtrl = new EditDataSourceCtrl_MSQL1();
        private EditDataSourceCtrl_XmlFile _xmlFileDataSourceCtrl = new EditDataSourceCtrl_XmlFile();
        private EditDataSourceCtrl_OracleSQL1 _oracleSql1DataSourceCtrl = new EditDataSourceCtrl_OracleSQL1();
        private EditDataSourceCtrl_MYSQL1 _mysql1DataSourceCtrl = new EditDataSourceCtrl_MYSQL1();
  
        /// <summary>
        /// Initializes a new instance of the EditDataSourceCtrl class.
        /// </summary>
        public EditDataSourceCtrl()
        {
            InitializeComponent();
        }

        public void Initialize(ISolutionSettings solutionSettings, IDataSource dataSource)
        {
            _solutionSettings = solutionSettings;
            // This must run before Add. WPF lets an element have only one parent, and adding a
            // reused editor that is still in the panel would throw.
            ClearEditCtrl();

            // With no source the panel stays empty, so the editors' own create-new path is not
            // reached from here.
            if (dataSource == null)
            {
                return;
            }

            // Only these four types get an editor. The source object is handed on as is, and each
            // editor casts it to its own controller type.
            switch (dataSource.DataSourceType)
            {
                case DataSourceType.MSSQLSERVER:
                    _msql1DataSourceCtrl.Initialize(solutionSettings, dataSource);
                    DataSourcePanel.Children.Add(_msql1DataSourceCtrl);
                    _msql1DataSourceCtrl.Visibility = System.Windows.Visibility.Visible;
                    break;
                case DataSourceType.XMLFILE:
                    _xmlFileDataSourceCtrl.Initialize(solutionSettings, dataSource);
                    DataSourcePanel.Children.Add(_xmlFileDataSourceCtrl);
                    _xmlFileDataSourceCtrl.Visibility = System.Windows.Visibility.Visible;
                    break;
                case DataSourceType.ORACLEGENERIC:
                    _oracleSql1DataSourceCtrl.Initialize(solutionSettings, dataSource);
                    DataSourcePanel.Children.Add(_oracleSql1DataSourceCtrl);
                    _oracleSql1DataSourceCtrl.Visibility = System.Windows.Visibility.Visible;
                    break;
                case DataSourceType.MYSQL55:
                    _mysql1DataSourceCtrl.Initialize(solutionSettings, dataSource);
                    DataSourcePanel.Children.Add(_mysql1DataSourceCtrl);
                    _mysql1DataSourceCtrl.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        private void ClearEditCtrl()
        {
            DataSourcePanel.Children.Clear();
        }

        public void ClearAllErrorMsgs()
        {
            _mysql1DataSourceCtrl.ClearError();
            _oracleSql1DataSourceCtrl.ClearError();
            _msql1DataSourceCtrl.ClearError();
            _xmlFileDataSourceCtrl.ClearError();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void SendPropertyChangedMessage(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
