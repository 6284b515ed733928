/*
 * Edits an SQL Server source through an MSQL1_DataSourceController. Initialize adopts or creates
 * the controller, makes it the DataContext so the XAML bindings edit it, and copies the password
 * into the PasswordBox by hand. The test button validates the connection and records Successful or
 * Unsuccessful on the controller; on success it also refreshes the source, and failures show in
 * the error text. When the controller reports a cleared connection state, the shown error is
 * cleared too.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValtaTo.DataSources;
using ValtaTo.Interfaces;

namespace ValtaTo.UI.DataSources
{
    public sealed partial class EditDataSourceCtrl_MSQL1 : UserControl
    {
        private MSQL1_DataSourceController _dsConnection;

        public EditDataSourceCtrl_MSQL1()
        {
            InitializeComponent();
            TestConnectionButton.Click += _testConnectionBtn_Click;
        }

        private void _dsConnection_OnClearConnectionState(object sender, EventArgs e)
        {
            ClearError();
        }

        /// <summary>
        /// Returns the controller now being edited. A non-null source that is not an
        /// MSQL1_DataSourceController throws InvalidCastException at the cast.
        /// </summary>
        public IDataSource Initialize(ISolutionSettings solutionSettings, IDataSource dataSourceController)
        {
            ClearError();
            if (dataSourceController == null)
                _dsConnection = new MSQL1_DataSourceController(solutionSettings.SolutionLocation);
            else
                _dsConnection = (MSQL1_DataSourceController) dataSourceController;

            // Trial and professional licenses both enable the professional features.
            _dsConnection.ProfessionalFeaturesEnabled = solutionSettings.IsTrialLicense || solutionSettings.IsProfessionalLicense;
            _dsConnection.OnClearConnectionState +=_dsConnection_OnClearConnectionState;

            this.DataContext = _dsConnection;
            // A null password shows as empty. The PasswordChanged event that this write raises
            // then finds the two values equal and writes nothing back.
            PasswordInput.Password = _dsConnection.SqlServerPassword ?? "";
            
            return _dsConnection;
        }

        /// <summary>
        /// A PasswordBox cannot be bound, so the password is copied by hand; an unchanged value is
        /// not written, as every write resets the connection status.
        /// </summary>
        private void PasswordInput_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if ((_dsConnection.SqlServerPassword ?? "") != PasswordInput.Password)
                _dsConnection.SqlServerPassword = PasswordInput.Password;
        }

        private void _testConnectionBtn_Click(object sender, RoutedEventArgs e)
        {
            string errorMsg = "";

            ClearError();

            var origCursor = this.Cursor;
            // The wait cursor covers both validation and refresh, and finally restores the saved
            // cursor on every exit.
            this.Cursor = Cursors.Wait;

            try
            {
                if (_dsConnection.ValidateConnection( ref errorMsg,true))
                {
                    _dsConnection.ConnectionStatus = Enums.ConnectionStatus.Successful;
                    _dsConnection.RefreshDataSource(out errorMsg);
                }
                else
                {
                    _dsConnection.ConnectionStatus = Enums.ConnectionStatus.Unsuccessful;
                    ShowError(errorMsg);
                }

            }
            catch (Exception ex)
            {
                // An exception from validation or refresh also counts as a failed connection, and
                // its message is shown.
                _dsConnection.ConnectionStatus = Enums.ConnectionStatus.Unsuccessful;
                ShowError(ex.Message);
            }
            finally
            {
                this.Cursor = origCursor;
            }
        }


        public void ClearError()
        {
            ErrorTextBlock.Text = "";
            // The label and the error text swap visibility, so exactly one of them shows at a
            // time.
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
