/*
 * Emits the C# source of a WPF sample's main view model into a StreamEscapedWriter, one generated
 * line per WriteLine call. The class keeps a collection of child view models, a lazily built menu,
 * and the currently selected child. It exposes a property-change event for the selection. For
 * every selected business object across all data sources, three separate passes emit matching
 * pieces that must agree on the stripped entity name: a constructor entry, a Load method, and a
 * menu item whose command calls that method. The dialogs used for notices and confirmations are
 * passed in by the caller as delegates.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;

using ValtaTo;
using ValtaTo.Interfaces;
using ValtaTo.DataSources.Common;
using ValtaTo.Common;

namespace ValtaTo.CodeWriters.CS
{
	public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
	{
		/// <summary>
		/// Writes the company header, then the whole namespace and class. sGlobalCodeName becomes
		/// both the class name and its constructor name.
		/// </summary>
		private void WriteViewModelSource(IGeneralSettings settings, IEnumerable<IDataSource> dataSources, string sGlobalCodeName, StreamEscapedWriter swOut)
		{
			//write the header comments
			_writeCsCompanyComment(swOut);

			// The WPF linked project supplies only the root namespace. The generated code lands in
			// its MVVMSample.ViewModel sub-namespace.
			LinkedProjectSettingsWpf wpfProj = ((LinkedProjectSettingsWpf)settings.LinkedProject(LinkedProjectType.Wpf)) as LinkedProjectSettingsWpf;

			swOut.WriteLine("using System;");
			swOut.WriteLine("using System.Collections.Generic;");
			swOut.WriteLine("using System.Collections.ObjectModel;");
			swOut.WriteLine("using System.ComponentModel;");
			swOut.WriteLine("using System.Text;");
			swOut.WriteLine("using System.Windows;");
			swOut.WriteLine("using System.Windows.Input;");
			swOut.WriteLine("namespace {0}.MVVMSample.ViewModel", wpfProj.ProjectNamespace);
			swOut.WriteLine("{");
			swOut.WriteLine("	public partial class {0} : IViewModelBase, INotifyPropertyChanged", sGlobalCodeName);
			swOut.WriteLine("	{");
			swOut.WriteLine("		");
			swOut.WriteLine("		#region members");
			swOut.WriteLine("		private string _displayName = \"Main Frame\";");
			// The value of this class's maxResultsCheck is baked into the generated code as a
			// constant. It is the record count above which a load asks for confirmation.
			swOut.WriteLine("		private const int _maxResultsCheck = {0};", maxResultsCheck);
			swOut.WriteLine("		private IViewModelBase _selectedModel = null;");
			swOut.WriteLine("		private readonly ObservableCollection<IViewModelBase> _viewModels = new ObservableCollection<IViewModelBase>();");
			swOut.WriteLine("		private ReadOnlyCollection<MenuItem> _menuItems;");
			swOut.WriteLine("		private readonly Action<string> _popupMessage;");
			swOut.WriteLine("		private readonly Func<string, string, bool> _confirmMessage;");
			swOut.WriteLine("		#endregion");
			swOut.WriteLine("		");
			swOut.WriteLine("		#region constructors");
			swOut.WriteLine("		public {0}(Action<string> popupMessage, Func<string, string, bool> confirmMessage) ", sGlobalCodeName);
			swOut.WriteLine("		{");
			swOut.WriteLine("			_popupMessage = popupMessage;");
			swOut.WriteLine("			_confirmMessage = confirmMessage;");
			// First pass. The generated constructor pre-populates _viewModels with one
			// {Entity}ViewModel per selected business object. Unselected objects produce no code
			// in any of the three passes.
			foreach(IDataSource dataSource in dataSources)
			{
				foreach(BusinessObject bo in dataSource.BusinessObjectCollection)
				{
					if(bo.Selected)
						swOut.WriteLine("			_viewModels.Add(new {0}ViewModel() {{ DisplayName = \"{0}\"}});", bo.DataObject.StrippedEntityName);
				}
			}
			swOut.WriteLine("			");
			swOut.WriteLine("		}");
			swOut.WriteLine("		#endregion");
			swOut.WriteLine("		");
			swOut.WriteLine("		#region methods");
			// Second pass. It emits one private Load{Entity}ViewModel method per selected business
			// object, reusing the same entity name that the menu pass binds to.
			foreach(IDataSource dataSource in dataSources)
			{
				foreach(BusinessObject bo in dataSource.BusinessObjectCollection)
				{
					if(bo.Selected)
					{
						swOut.WriteLine("		private void Load{0}ViewModel()", bo.DataObject.StrippedEntityName);
						swOut.WriteLine("		{");
						// bo.ParameterName prefixes the local variable name inside the generated
						// method, so it must be a valid C# identifier.
						swOut.WriteLine("			IViewModelBase {0}ViewModel = null;", bo.ParameterName);
						swOut.WriteLine("			foreach(IViewModelBase vm in _viewModels)");
						swOut.WriteLine("			{");
						// The emitted loop has no break, so if several instances of the type are
						// in _viewModels, the last one found is used.
						swOut.WriteLine("				if(vm is {0}ViewModel)", bo.DataObject.StrippedEntityName);
						swOut.WriteLine("					{0}ViewModel = vm;", bo.ParameterName);
						swOut.WriteLine("			}");
						// A view model is created, given the entity name as its display name, and
						// added only when none was found. Instances added by the constructor get
						// their display name there.
						swOut.WriteLine("			if({0}ViewModel == null)", bo.ParameterName);
						swOut.WriteLine("			{");
                        swOut.WriteLine("				{0}ViewModel = new {1}ViewModel() {{ DisplayName = \"{1}\"}};", bo.ParameterName, bo.DataObject.StrippedEntityName);
						swOut.WriteLine("				_viewModels.Add({0}ViewModel);", bo.ParameterName);
						swOut.WriteLine("			}");
						swOut.WriteLine("			try");
						swOut.WriteLine("			{");
						// The generated load asks the child for its record count before loading.
						// For example, with a limit of 100 and a count of 250, the user is asked
						// to confirm. Declining skips LoadRecords. With a count of 40, records
						// load without a prompt.
						swOut.WriteLine("				int resultsCount = {0}ViewModel.GetLoadCount();", bo.ParameterName);
						swOut.WriteLine("				if((resultsCount <= _maxResultsCheck) || ");
						swOut.WriteLine("					(_confirmMessage(\"Your current filter settings will return \" + resultsCount + \" records. Continue with the data retrieval?\", \"CodeTrigger Sample - data load notification\")))");
						swOut.WriteLine("					{0}ViewModel.LoadRecords();", bo.ParameterName);
						// The "returned N records" notice is shown only for counts within the
						// limit. A confirmed large load gets no count notice afterwards.
						swOut.WriteLine("				if(resultsCount <= _maxResultsCheck)");
						swOut.WriteLine("					_popupMessage(\"Your search returned \" + resultsCount + \" records.\");");
						swOut.WriteLine("			}");
						// Any exception from GetLoadCount or LoadRecords is shown through
						// _popupMessage rather than rethrown.
						swOut.WriteLine("			catch(Exception ex)");
						swOut.WriteLine("			{	 _popupMessage(ex.Message);	}");
						// Placed after the try/catch, so the child becomes the selected view even
						// when counting or loading failed or was declined.
						swOut.WriteLine("			SelectedViewModel = {0}ViewModel;", bo.ParameterName);
						swOut.WriteLine("		}");
					}
				}
			}
			swOut.WriteLine("		");
			// The generated save does nothing when nothing is selected. Otherwise it asks for
			// confirmation using the child's DisplayName, then delegates to the child's own
			// SaveCurrentView and reports success or the exception message.
			swOut.WriteLine("		public void SaveCurrentView()");
			swOut.WriteLine("		{");
			swOut.WriteLine("			if(SelectedViewModel == null)");
			swOut.WriteLine("				return;");
			swOut.WriteLine("			string currentView = SelectedViewModel.DisplayName + \" list\";");
			swOut.WriteLine("			if(_confirmMessage(\"Are you sure you want to save all your changes to the \" + currentView + \"?\", \"CodeTrigger Sample - Update notification\"))");
			swOut.WriteLine("			{");
			swOut.WriteLine("				try");
			swOut.WriteLine("				{");
			swOut.WriteLine("					SelectedViewModel.SaveCurrentView();");
			swOut.WriteLine("					_popupMessage(\"Your changes have been saved\");");
			swOut.WriteLine("				}");
			swOut.WriteLine("				catch(Exception ex)");
			swOut.WriteLine("				{	_popupMessage(ex.Message);	}");
			swOut.WriteLine("			}");
			swOut.WriteLine("		}");
			swOut.WriteLine("		");
			swOut.WriteLine("		public event PropertyChangedEventHandler PropertyChanged;");
			swOut.WriteLine("		protected virtual void OnPropertyChanged(string propertyName)");
			swOut.WriteLine("		{");
			// Copying the event to a local means the null check and the invocation use the same
			// delegate.
			swOut.WriteLine("			PropertyChangedEventHandler handler = this.PropertyChanged;");
			swOut.WriteLine("			if(handler != null)");
			swOut.WriteLine("			{");
			swOut.WriteLine("				var e = new PropertyChangedEventArgs(propertyName);");
			swOut.WriteLine("				handler(this, e);");
			swOut.WriteLine("			}");
			swOut.WriteLine("		}");
			swOut.WriteLine("		");
			swOut.WriteLine("		public void LoadRecords()");
			swOut.WriteLine("		{");
			swOut.WriteLine("			throw new NotImplementedException();");
			swOut.WriteLine("		}");
			swOut.WriteLine("		");
			swOut.WriteLine("		public int GetLoadCount()");
			swOut.WriteLine("		{");
			swOut.WriteLine("			throw new NotImplementedException();");
			swOut.WriteLine("		}");
			swOut.WriteLine("		#endregion");
			swOut.WriteLine("		");
			swOut.WriteLine("		#region properties");
			// The generated MenuItems getter builds the menu on first access and caches it in
			// _menuItems. Later calls return the same read-only list and the same command objects.
			swOut.WriteLine("		public ReadOnlyCollection<MenuItem> MenuItems");
			swOut.WriteLine("		{");
			swOut.WriteLine("			get");
			swOut.WriteLine("			{");
			swOut.WriteLine("				if(_menuItems == null)");
			swOut.WriteLine("				{");
			swOut.WriteLine("					List<MenuItem> listMenuItems = new List<MenuItem>();");
			swOut.WriteLine("					MenuItem searchDataMenuItem = new MenuItem(\"Search Data\");");
			swOut.WriteLine("					listMenuItems.Add(searchDataMenuItem);");
			// Third pass. Each selected business object adds a "Search {Entity}" child under the
			// single "Search Data" top-level item.
			foreach(IDataSource dataSource in dataSources)
			{
				foreach(BusinessObject bo in dataSource.BusinessObjectCollection)
				{
					if(bo.Selected)
					{
						swOut.WriteLine("					/*menu items for {0}*/", bo.DataObject.StrippedEntityName);
						// The RelayCommand lambda calls the Load{Entity}ViewModel method emitted
						// in the second pass, so both passes must use the same StrippedEntityName.
						swOut.WriteLine("					searchDataMenuItem.Children.Add(new MenuItem(\"Search {0}\") {{ Command = new RelayCommand(param=>this.Load{0}ViewModel())}});", bo.DataObject.StrippedEntityName);
						swOut.WriteLine("					");
					}
				}
			}
			// The save item is always the last top-level entry, after "Search Data".
			swOut.WriteLine("					MenuItem saveMenuItem = new MenuItem(\"Save current view\") { Command = new RelayCommand(param=>this.SaveCurrentView())};");
			swOut.WriteLine("					listMenuItems.Add(saveMenuItem);");
			swOut.WriteLine("					_menuItems = new ReadOnlyCollection<MenuItem>(listMenuItems);");
			swOut.WriteLine("				}");
			swOut.WriteLine("				return _menuItems;");
			swOut.WriteLine("			}");
			swOut.WriteLine("		}");
			swOut.WriteLine("		");
			swOut.WriteLine("		public string DisplayName");
			swOut.WriteLine("		{");
			swOut.WriteLine("			get {	return _displayName;	}");
			swOut.WriteLine("			set {	_displayName = value;	}");
			swOut.WriteLine("		}");
			swOut.WriteLine("		");
			swOut.WriteLine("		public ObservableCollection<IViewModelBase> ViewModels");
			swOut.WriteLine("		{");
			swOut.WriteLine("			get {	return _viewModels;	}");
			swOut.WriteLine("		}");
			swOut.WriteLine("		");
			swOut.WriteLine("		public IViewModelBase SelectedViewModel");
			swOut.WriteLine("		{");
			swOut.WriteLine("			get {	return _selectedModel;	}");
			swOut.WriteLine("			set");
			swOut.WriteLine("			{");
			// Since SelectedViewModel is typed as an interface, != is a reference comparison.
			// Reassigning the same instance raises no PropertyChanged.
			swOut.WriteLine("				if(value != _selectedModel)");
			swOut.WriteLine("				{");
			swOut.WriteLine("					_selectedModel = value;");
			swOut.WriteLine("					OnPropertyChanged(\"SelectedViewModel\");");
			swOut.WriteLine("				}");
			swOut.WriteLine("			}");
			swOut.WriteLine("		}");
			swOut.WriteLine("		#endregion");
			swOut.WriteLine("	}");
			swOut.WriteLine("}");
		}
	}
}
