/*
 * Emits the C# code-behind for a WPF sample window, line by line, into the given writer. The
 * output holds using directives and namespaces built from the linked WPF project's namespace, and
 * a usage comment block. It also holds a constructor that sets a view model as DataContext, a
 * tab-change handler that cancels DataGrid edits in each selected business object's view, and two
 * static helpers that handler relies on.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Common;
using System.Windows.Forms;


using ValtaTo.Common;

namespace ValtaTo.CodeWriters.CS
{
    // SAMPLES
    /// <summary>
    /// Functions related to creating samples.
    /// </summary>
    public sealed partial class CsWriterSamples : CsWriterBase, Interfaces.IWriterSamples
    {
	    #region - WPF Samples -

		#region CS Xaml Sample Code-Behind
		/// <summary>
		/// wpfXamlSampleTemplateName becomes the window class name, its constructor name and the
		/// prefix of its view model class, so "Sample" yields class Sample whose DataContext is a
		/// new SampleViewModel.
		/// </summary>
		private void WriteMvvmSampleView(Interfaces.IGeneralSettings generalSettings, System.Collections.Generic.IEnumerable<Interfaces.IDataSource> dataSourceCollection, string wpfXamlSampleTemplateName, StreamEscapedWriter sw)
		{
			_writeCsCompanyComment(sw);

			// The explicit cast throws InvalidCastException if the linked WPF project setting is
			// of any other type.
			Common.LinkedProjectSettingsWpf projectSettingsWpf = (Common.LinkedProjectSettingsWpf)generalSettings.LinkedProject(Interfaces.LinkedProjectType.Wpf);

			sw.WriteLine("using System;");
			sw.WriteLine("using System.Collections.Generic;");
			sw.WriteLine("using System.Text;");
			sw.WriteLine("using System.Windows;");
			sw.WriteLine("using System.Windows.Input;");
			sw.WriteLine("using System.Windows.Controls;");
			sw.WriteLine("using System.Windows.Media;");
			// With ProjectNamespace "MyApp" this writes "using MyApp.MVVMSample.ViewModel;" and
			// the next line opens namespace MyApp.MVVMSample.View.
			sw.WriteLine("using " + projectSettingsWpf.ProjectNamespace + ".MVVMSample.ViewModel;");
			sw.WriteLine("namespace " + projectSettingsWpf.ProjectNamespace + ".MVVMSample.View");
			sw.WriteLine("{");
			sw.WriteLine("	/* To demonstrate this sample functionality, copy the following two lines " + "");
			sw.WriteLine("	*  into the constructor of the MainWindow class in your WPF application" + "");
			sw.WriteLine("	*  after the 'InitializeComponent();' line" + "");
			sw.WriteLine("	*  " + projectSettingsWpf.ProjectNamespace + ".MVVMSample.View." + wpfXamlSampleTemplateName + " sampleForm = new " + projectSettingsWpf.ProjectNamespace + ".MVVMSample.View." + wpfXamlSampleTemplateName + "();");
			sw.WriteLine("	*  sampleForm.ShowDialog();" + "");
			sw.WriteLine("	*  " + "");
			sw.WriteLine("	*  (Also, remember to run any generated sql script aginst the database if required, if you havent selected autoscripting)" + "");
			sw.WriteLine("	*  (For help with the samples, please see http://www.samples-help.example/samples/)");
			sw.WriteLine("	***************************************************************************************/" + "");
			sw.WriteLine("	public partial class " + wpfXamlSampleTemplateName + " : Window");
			sw.WriteLine("	{");
			sw.WriteLine("		public " + wpfXamlSampleTemplateName + "()");
			sw.WriteLine("		{");
			sw.WriteLine("			InitializeComponent();");
			sw.WriteLine("			this.WindowState = WindowState.Maximized;");

			sw.WriteLine("			var popupMessage = (Action<string>)(msg => MessageBox.Show(msg));");
			// The generated confirm delegate returns true only when the user clicks Yes in the
			// Yes/No box; both delegates are passed to the view model constructor.
			sw.WriteLine("			var confirmMessage = (Func<string, string, bool>)((msg, capt) => MessageBox.Show(msg, capt, MessageBoxButton.YesNo) == MessageBoxResult.Yes);");

			sw.WriteLine("			this.DataContext = new " + wpfXamlSampleTemplateName + "ViewModel(popupMessage, confirmMessage);");

			sw.WriteLine("			" + "");

			sw.WriteLine("			/*this is a workaround to avoid that nasty little 'DeferRefresh' bug in DataGrid*/");
			// The generated code compiles only if the companion XAML declares an element named
			// tabCtrl1.
			sw.WriteLine("			tabCtrl1.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(tabCtrl1_SelectionChanged);");
			sw.WriteLine("		" + "");
			sw.WriteLine("		}" + "");

			sw.WriteLine("		" + "");
			sw.WriteLine("		private void tabCtrl1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)");
			sw.WriteLine("		{");
			// SelectionChanged is a bubbling routed event, so the generated guard ignores
			// selection changes raised by child selectors such as a DataGrid and reacts only to
			// the TabControl's own.
			sw.WriteLine("			if(!(e.OriginalSource is TabControl))");
			sw.WriteLine("				return;");
			sw.WriteLine("		" + "");
			// Each selected business object across every data source adds two lines; with
			// StrippedEntityName "Customer" and ParameterName "customer" the first reads
			// "CustomerView customerView = FindChild<CustomerView>(this);". If nothing is
			// selected, the handler holds only the guard.
			foreach (Interfaces.IDataSource dataSource in dataSourceCollection)
			{

				foreach (DataSources.Common.BusinessObject businessObject in dataSource.BusinessObjectCollection)
				{
					if(!businessObject.Selected)
						continue;

					sw.WriteLine("			" + businessObject.DataObject.StrippedEntityName + "View " + businessObject.DataObject.ParameterName + "View = FindChild<" + businessObject.DataObject.StrippedEntityName + "View>(this);");
					sw.WriteLine("			CancelEdit(FindChild<DataGrid>(" + businessObject.DataObject.ParameterName + "View));");
				}
			}
			sw.WriteLine("			" + "");
			sw.WriteLine("		}" + "");
			sw.WriteLine("		" + "");
			sw.WriteLine("		private static void CancelEdit(DataGrid dataGrid)");
			sw.WriteLine("		{");
			// FindChild returns null when no matching view or grid exists, so the generated
			// CancelEdit checks for null before touching the grid.
			sw.WriteLine("			if(dataGrid != null)");
			sw.WriteLine("			{");
			sw.WriteLine("				dataGrid.CancelEdit();");
			sw.WriteLine("				dataGrid.CancelEdit();");
			sw.WriteLine("			}");
			sw.WriteLine("		}");
			sw.WriteLine("		" + "");
			// The generated search walks the visual tree depth first, testing each child before
			// descending into it, and returns the first descendant of type T, or null if the
			// parent is null or none match.
			sw.WriteLine("		private static T FindChild<T>(DependencyObject parent) where T : DependencyObject");
			sw.WriteLine("		{");
			sw.WriteLine("			if(parent == null) return null;");
			sw.WriteLine("			T foundChild = null;");
			sw.WriteLine("			int childrenCount = VisualTreeHelper.GetChildrenCount(parent);");
			sw.WriteLine("			for(int i=0; i<childrenCount; i++)");
			sw.WriteLine("			{");
			sw.WriteLine("				var child = VisualTreeHelper.GetChild(parent, i);");
			sw.WriteLine("				T childType = child as T;");
			sw.WriteLine("				if(childType == null)");
			sw.WriteLine("				{");
			sw.WriteLine("					foundChild = FindChild<T>(child);");
			sw.WriteLine("					if(foundChild != null)");
			sw.WriteLine("						break;");
			sw.WriteLine("				}");
			sw.WriteLine("				else");
			sw.WriteLine("				{");
			sw.WriteLine("					foundChild = (T)child;");
			sw.WriteLine("					break;");
			sw.WriteLine("				}");
			sw.WriteLine("			}");
			sw.WriteLine("			return foundChild;");
			sw.WriteLine("		}");
			// Closes the generated window class and then its namespace, matching the braces opened
			// above.
			sw.WriteLine("	}" + "");
			sw.WriteLine("}" + "");
		}
		#endregion CS Xaml Sample Code-Behind

		#endregion - WPF Samples -
	}
}
