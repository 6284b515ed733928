/*
 * Lets a user edit and test a MYSQL1 data source through a WPF control bound to a
 * MYSQL1_DataSourceController. Initialize must run first: it creates or adopts the controller,
 * sets its professional-features flag from the license, binds it as DataContext and seeds the
 * password box. The password handler then copies edits back to the controller. The test button
 * validates the connection, records the result on the controller and refreshes on success.
 * Failures swap the status label for error text, and the controller's clear-state event swaps them
 * back.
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
	public sealed partial class EditDataSourceCtrl_MYSQL1 : UserControl
	{
		/// <summary>
		/// Set only by Initialize, and every handler dereferences it, so Initialize must run before
		/// any user interaction.
		/// </summary>
		MYSQL1_DataSourceController _dsConnection;

		#region Public Methods
		public EditDataSourceCtrl_MYSQL1()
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
				_dsConnection = new MYSQL1_DataSourceController(
					solutionSettings.SolutionLocation, null, null);
			}
			else
			{
				// An existing controller must be a MYSQL1_DataSourceController; any other
				// IDataSource throws InvalidCastException here.
				_dsConnection = (MYSQL1_DataSourceController)dataSourceController;
			}
			// Trial and professional licenses both enable professional features; any other license
			// sets the flag to false.
			_dsConnection.ProfessionalFeaturesEnabled
				= solutionSettings.IsTrialLicense
				|| solutionSettings.IsProfessionalLicense;
			_dsConnection.OnClearConnectionState += new EventHandler(_dsConnection_OnClearConnectionState);
			this.DataContext = _dsConnection;
			// Null shows as an empty box, so the change handler then compares "" with "" and
			// writes nothing back.
			passwordBox.Password = _dsConnection.MYSQLPassword ?? "";
			return _dsConnection;
		}

public IDataSource DataSource
    {
        get { return _dsConnection; }
    }
		#endregion

		#region Private Methods
		/// <summary>
		/// A PasswordBox cannot be bound, so the password is copied by hand; an unchanged value is
		/// not written, as every write resets the connection status.
		/// </summary>
		private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			if ((_dsConnection.MYSQLPassword ?? "") != passwordBox.Password)
				_dsConnection.MYSQLPassword = passwordBox.Password;
		}

		private void _testConnectionBtn_Click(object sender, RoutedEventArgs e)
		{
			string sOutMsg = "";
			this.ClearError();
			Cursor oOldCursor = this.Cursor;
			this.Cursor = Cursors.Wait;
			try
			{
				// The controller returns whether the connection works and leaves any failure text
				// in sOutMsg for DisplayError.
				if (_dsConnection.ValidateConnection(ref sOutMsg, true))
				{
					_dsConnection.ConnectionStatus = ConnectionStatus.Successful;
          // The refresh message overwrites sOutMsg but is never displayed.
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
				// Exceptions from validation or refresh are not rethrown; they also mark the
				// connection unsuccessful and show their message.
				_dsConnection.ConnectionStatus = ConnectionStatus.Unsuccessful;
				this.DisplayError(x.Message);
			}
			finally
			{
				// Restores the earlier cursor on every path, including after an exception.
				this.Cursor = oOldCursor;
			}
		}

		public void ClearError()
		{
			errorTextBlock.Text = "";
			// Hidden rather than Collapsed keeps the error block's layout space, so toggling it
			// doesn't shift the form.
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
