/*
 * Edits an XML file data source through an XmlFile_DataSourceController bound as the DataContext,
 * and lets the user test it. Unlike the SQL Server editor, it sets no license flags, has no
 * password field, calls ValidateConnection with false, does not refresh on success and catches no
 * exceptions.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValtaTo.DataSources;
using ValtaTo.Interfaces;

namespace ValtaTo.UI.DataSources
{
    public sealed partial class EditDataSourceCtrl_XmlFile : UserControl
    {
        private XmlFile_DataSourceController _dsConnection;

        public EditDataSourceCtrl_XmlFile()
        {
            InitializeComponent();
            TestConnectionButton.Click += _testConnectionBtn_Click;
        }

        public IDataSource Initialize(ISolutionSettings solutionSettings, IDataSource dataSourceController)
        {
            ClearError();

            // Without a source, a new controller is made at the solution location. A source of any
            // type other than XmlFile_DataSourceController fails the cast.
            if (dataSourceController == null)
                _dsConnection = new XmlFile_DataSourceController(solutionSettings.SolutionLocation);
            else
                _dsConnection = (XmlFile_DataSourceController) dataSourceController;

            this.DataContext = _dsConnection;
            
            return _dsConnection;
        }

        private void _testConnectionBtn_Click(object sender, RoutedEventArgs e)
        {
            string errorMsg = "";

            ClearError();

            var origCursor = this.Cursor;
            this.Cursor = Cursors.Wait;

            // An exception from ValidateConnection reaches the caller after finally restores the
            // cursor, and the connection status is left as it was.
            try
            {
                if (_dsConnection.ValidateConnection( ref errorMsg,false))
                {
                    _dsConnection.ConnectionStatus = Enums.ConnectionStatus.Successful;
                }
                else
                {
                    _dsConnection.ConnectionStatus = Enums.ConnectionStatus.Unsuccessful;
                    ShowError(errorMsg);
                }
            }
            finally
            {
                this.Cursor = origCursor;
            }
        }
        /// <summary>
        /// Called on each Initialize and each test, and by the host for all editors.
        /// </summary>
        public void ClearError()
        {
            ErrorTextBlock.Text = "";
            ErrorLabel.Visibility = System.Windows.Visibility.Visible;
            ErrorTextBlock.Visibility = System.Windows.Visibility.Hidden;
        }

        private void ShowError(string errorMsg)
        {
            ErrorTextBlock.Text = errorMsg;
            ErrorLabel.Visibility = System.Windows.Visibility.Hidden;
            ErrorTextBlock.Visibility = System.Windows.Visibility.Visible;
        }

        public IDataSource DataSource
        {
            // Null until Initialize has run.
            get { return _dsConnection; }
        }
    }
}
