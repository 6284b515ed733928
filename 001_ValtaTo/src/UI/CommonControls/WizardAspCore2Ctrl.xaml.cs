/*
 * A two-page wizard host that shows the project page (ProjectCtrl) and then the data source page
 * (DataSourceCtrl) inside HostGrid, and drives the Back, Next/Create and Cancel footer buttons.
 * Initialize must run first, because it sets the DataContext that InitializeFooterButtons casts.
 * Every page switch runs ShowWizardPanel, then ShowPopupControl, then InitializeFooterButtons,
 * which reads the pages' visibility to tell which page is current. Next validates the visible page
 * and either advances or raises OnCreate, while Back either returns to the project page or raises
 * OnBack.
 */
using ValtaTo.Common;
using ValtaTo.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValtaTo.UI.CommonControls
{
	public partial class WizardAspCore2Ctrl : UserControl
	{
		public WizardAspCore2Ctrl()
		{
			InitializeComponent();
			// Passes a fixed list of three database types to the data source page when the control
			// is built, before any Initialize call.
			DataSourceCtrl.InitializeDataSourceTypeList("MS SQL SERVER (2005+)|MYSQL 5.5+|ORACLE (12c+)");
		}

		public event EventHandler OnBack;
		public event EventHandler OnCancel;
		public event EventHandler OnCreate;
        
		#region theme defaults
		public void SetTheme(Uri theme)
		{
			this.ChangeTheme(theme);
		}

		public ResourceDictionary ThemeDictionary
		{
			// Assumes the control's XAML declares at least one merged dictionary; indexing an
			// empty collection throws.
			get {return this.Resources.MergedDictionaries[0];}
		}

		public void ChangeTheme(Uri uri)
		{
			// Clearing first replaces the current theme instead of stacking a second one over it.
			this.ThemeDictionary.MergedDictionaries.Clear();
			this.ThemeDictionary.MergedDictionaries.Add(
				new ResourceDictionary { Source = uri});
		}
		#endregion
		
		public void Initialize(ISolutionSettings solutionSettings, WizardDataAspCore2 wizardData)
		{
			DataContext = wizardData;
			ProjectCtrl.Initialize(wizardData);
			DataSourceCtrl.Initialize(solutionSettings, wizardData);
			
			ShowWizardPanel();
			ShowPopupControl(ProjectCtrl);
			InitializeFooterButtons();			
		}

		#region Events
		
		void CancelBtn_Click(object sender, RoutedEventArgs e)
		{
			if( OnCancel != null) OnCancel(this, null);
		}

		void NextBtn_Click(object sender, RoutedEventArgs e)
		{
			CheckSelectedPopupControlAndDoAction();
		}

		void BackBtn_Click(object sender, RoutedEventArgs e)
		{
			DoBackwardsAction();
		}		

		#endregion Events

		#region Event Implementation
		private void ShowWizardPanel()
		{
			// Clears the host and hides both pages, so that the ShowPopupControl call that follows
			// leaves exactly one page visible for the footer logic to detect.
			HostGrid.Children.Clear();
			ProjectCtrl.Visibility = Visibility.Hidden;
    		DataSourceCtrl.Visibility = Visibility.Hidden;
		}
		private void ShowPopupControl(UserControl pnl)
		{
			if (!HostGrid.Children.Contains(pnl))
			{
				HostGrid.Children.Add(pnl);
			}
			pnl.Visibility = Visibility.Visible;
		}
		private void InitializeFooterButtons()
		{
			BackButton.IsEnabled = false;
			NextButton.IsEnabled = false;
			NextButton.Content = "Next";
            // Throws if DataContext was not set by Initialize to a WizardDataAspCore2.
            NextButton.Visibility = ((WizardDataAspCore2)DataContext).IsWizardAvailable ? Visibility.Visible : Visibility.Hidden;
            
			if (ProjectCtrl.Visibility == Visibility.Visible)
			{
				// On the project page, Back is usable only when IsWrapped is set, because
				// DoBackwardsAction has no earlier page of its own to go to.
				if (IsWrapped)
				{
					BackButton.IsEnabled=true;
					BackButton.Visibility = Visibility.Visible;
				}
				else
				{
					BackButton.IsEnabled=false;
					BackButton.Visibility = Visibility.Hidden;
				}
				NextButton.Content = "Next";
				NextButton.IsEnabled = true;
			}
			else if (DataSourceCtrl.Visibility == Visibility.Visible)
			{
				BackButton.IsEnabled=true;
				BackButton.Visibility = Visibility.Visible;
				NextButton.Content="Create";
				NextButton.IsEnabled=true;
				
			}
		}
		
		private void CheckSelectedPopupControlAndDoAction()
		{
			// Validate runs only for the visible page, and a failed check leaves the current page
			// and buttons unchanged.
			if ((ProjectCtrl.Visibility == Visibility.Visible) && ProjectCtrl.Validate())
			{
				ShowWizardPanel();
				ShowPopupControl(DataSourceCtrl);		
				InitializeFooterButtons();
			}
			else if ((DataSourceCtrl.Visibility == Visibility.Visible) && DataSourceCtrl.Validate())
			{
				if (OnCreate!=null) OnCreate(this, null);
			}
		}
		
		private void DoBackwardsAction()
		{
			// On the project page, Back raises OnBack only when IsWrapped is set and a handler
			// exists, and otherwise does nothing.
			if ((ProjectCtrl.Visibility == Visibility.Visible) && IsWrapped && OnBack!=null)
			{
				OnBack(this, null);
			}
			else if (DataSourceCtrl.Visibility == Visibility.Visible)
			{		
				ShowWizardPanel();
				ShowPopupControl(ProjectCtrl);		
				InitializeFooterButtons();
			}
		}
		
		#endregion Event Implementation

		/// <summary>
		/// Write-only, and forwarded straight to the project page, whose Validate rejects names in
		/// this list.
		/// </summary>
		public IList<string> ExcludedProjectNames
		{ set { ProjectCtrl.ExcludedProjectNames = value; }}

		bool _isWrapped = false;
		public bool IsWrapped { get {return _isWrapped;} set { _isWrapped = value;}}
		
	}
}
