/*
 * Lets a user edit and test an OracleSQL1 data source in a WPF control whose DataContext is an
 * OracleSQL1_DataSourceController. Initialize has to be called before use: it creates a controller
 * or casts the given one, sets the professional-features flag from the license and loads the
 * password box. Password edits flow back to the controller through the change handler. Testing
 * validates the connection, stores Successful or Unsuccessful and refreshes on success. Errors
 * replace the status label until ClearError or the controller's clear-state event restores it.
 */
using ValtaTo.Interfaces;
using ValtaTo.Enums;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValtaTo.DataSources;

namespace ValtaTo.UI.DataSources
{
	public sealed partial class EditDataSourceCtrl_OracleSQL1 : UserControl
	{
		/// <summary>
		/// Null until Initialize runs; the click and password handlers use it without a check.
		/// </summary>
		OracleSQL1_DataSourceController _dsConnection;

		#region Public Methods
		public EditDataSourceCtrl_OracleSQL1()
		{
			this.InitializeComponent();
			testConnectionButton.Click += new RoutedEventHandler(_testConnectionBtn_Click);
		}

		private void _dsConnection_OnClearConnectionState(object sender, EventArgs e)
		{
			this.ClearError();
		}

		public IDataSource Initialize(ISolutionSettings solutionSettings, IDataSource dataSourceController)
		{
			this.ClearError();

			if (dataSourceController == null)
			{
				// With no controller passed in, a new one is built for the solution's location.
				_dsConnection = new OracleSQL1_DataSourceController(
					solutionSettings.SolutionLocation, null, null);
			}
			else
			{
				// A non-null argument of any other IDataSource type fails this cast with
				// InvalidCastException.
				_dsConnection = (OracleSQL1_DataSourceController)dataSourceController;
			}
			_dsConnection.ProfessionalFeaturesEnabled
				= solutionSettings.IsTrialLicense
				|| solutionSettings.IsProfessionalLicense;
			// Whenever the controller raises its clear-state event, any shown error is removed.
			_dsConnection.OnClearConnectionState += new EventHandler(_dsConnection_OnClearConnectionState);
			this.DataContext = _dsConnection;
			// The box is filled by hand because it isn't bound; a null password becomes "", which
			// the change handler treats as unchanged.
			passwordBox.Password = _dsConnection.OraclePassword ?? "";
			return _dsConnection;
		}

		public IDataSource DataSource
		{
			get
			{
				return _dsConnection;
			}
		}
		#endregion

#region Private Methods
		/// <summary>
		/// A PasswordBox cannot be bound, so the password is copied by hand; an unchanged value is
		/// not written, as every write resets the connection status.
		/// </summary>
		private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			if ((_dsConnection.OraclePassword ?? "") != passwordBox.Password)
				_dsConnection.OraclePassword = passwordBox.Password;
		}

		private void _testConnectionBtn_Click(object sender, RoutedEventArgs e)
		{
			string sOutMsg = "";
			this.ClearError();
			Cursor oOldCursor = this.Cursor;
			this.Cursor = Cursors.Wait;
			try
			{
				// A false result leaves the failure reason in sOutMsg, which the else branch
				// displays.
				if (_dsConnection.ValidateConnection(ref sOutMsg, true))
				{
					_dsConnection.ConnectionStatus = ConnectionStatus.Successful;
          // Only reached after a successful validation; its output message is discarded.
          _dsConnection.RefreshDataSource(out sOutMsg);
				}
				else
				{
					_dsConnection.ConnectionStatus = ConnectionStatus.Unsuccessful;
					this.DisplayError(sOutMsg);
				}
			}
			catch (Exception x)
			{
				// Any exception thrown by validation or refresh is caught here and shown like a
				// failed validation.
				_dsConnection.ConnectionStatus = ConnectionStatus.Unsuccessful;
				this.DisplayError(x.Message);
			}
			finally
			{
				// Runs whether or not validation threw, so the wait cursor never sticks.
				this.Cursor = oOldCursor;
			}
		}

		public void ClearError()
		{
			// Resets to the normal view: status label shown, error text emptied and hidden.
			errorTextBlock.Text = "";
			statusLabel.Visibility = System.Windows.Visibility.Visible;
			errorTextBlock.Visibility = System.Windows.Visibility.Hidden;
		}

		private void DisplayError(string sError)
		{
			errorTextBlock.Text = sError;
			statusLabel.Visibility = System.Windows.Visibility.Hidden;
			errorTextBlock.Visibility = System.Windows.Visibility.Visible;
		}
#endregion
	}
}
