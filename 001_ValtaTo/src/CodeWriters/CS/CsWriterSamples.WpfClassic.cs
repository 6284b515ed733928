/*
 * Generates the WPF "ClassicSample" source files into the linked WPF project's folder. For each
 * selected business object it writes a XAML control with its code-behind, then a MainFrame window
 * listing those objects. It also writes a StaticBindings partial class (one shared part plus one
 * part per referenced business object), a StaticDataProvider and an IRecordList file. Every
 * written file is appended to the caller's dependency list. The emitted list code either calls a
 * WCF service client or calls static business-object methods directly, depending on whether the
 * WCF linked project is generated. Object names gathered in the first loop feed the MainFrame
 * window, so that loop must run before the frame is written.
 */
namespace ValtaTo.CodeWriters.CS
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Windows.Forms;

	using Common;
	using DataSources.Common;
	using Interfaces;

	/// <summary>
	/// Code Generation Section
	/// Responsible for writing out individual files in question.
	/// </summary>
	public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
	{
		/// <summary>
		/// Writes every sample file, appends to the two caller-owned lists rather than replacing
		/// them, and reports completion through rlDel.
		/// </summary>
		private void GenerateClassicSample(IGeneralSettings gs, IEnumerable<IDataSource> dsList, ReportResultLineDelegate rlDel, ref List<DependencyIncludeFile> dependencyList, ref List<ThingsToDoMessage> thingsToDoListInOut)
		{
			LinkedProjectSettingsWpf wpfLp = (LinkedProjectSettingsWpf)gs.LinkedProject(LinkedProjectType.Wpf);
			LinkedProjectSettingsWcf wcfLp = (LinkedProjectSettingsWcf)gs.LinkedProject(LinkedProjectType.Wcf);

			bool useWcfLinkedProject = gs.GenerateLinkedProject(LinkedProjectType.Wcf);

			string csProjectString = "";

			// Both folders are created up front so that the writers below have a folder to write
			// into.
			DirectoryInfo samplesFolder = new DirectoryInfo(wpfLp.ProjectFolderLocal + @"\ClassicSample\");
			if (!samplesFolder.Exists) samplesFolder.Create();

			DirectoryInfo bindingFolder = new DirectoryInfo(wpfLp.ProjectFolderLocal + @"\ClassicSample\StaticBindings\");
			if (!bindingFolder.Exists) bindingFolder.Create();

			//SAMPLE XAML UI CONTROLS
			foreach (IDataSource ds in dsList)
			{
				foreach (BusinessObject bo in ds.BusinessObjectCollection)
				{
					// Only selected objects get a control and a place in the frame's name list;
					// the static binding loop further down does not check Selected.
					if (!bo.Selected) continue;

					// Builds a pipe-separated name list; for example Customer then Order gives
					// "Customer|Order", which the split below turns into {"Customer", "Order"}.
					if (csProjectString != "") csProjectString += "|";
					csProjectString += bo.DataObject.StrippedEntityName;

					// For Customer this gives "CustomerCtrl", written to CustomerCtrl.xaml and
					// CustomerCtrl.xaml.cs.
					string windowName = bo.DataObject.StrippedEntityName + "Ctrl";
					string ctrlFileName = wpfLp.ProjectFolderLocal + @"\ClassicSample\" + windowName + ".xaml";
					using (StreamEscapedWriter writer = new StreamEscapedWriter(ctrlFileName, false))
					{ this.WriteSampleClientXaml(gs, bo, windowName, writer); writer.Close(); }
					using (StreamEscapedWriter writer = new StreamEscapedWriter(ctrlFileName + ".cs", false))
					{ this.WriteClassicSampleCode(gs, ds.BOPreferences.ClassNamespace, bo, windowName, writer); writer.Close(); }
					// The code-behind is recorded as depending on its XAML file with type
					// PageDesigner, whereas the plain class files below are recorded with a null
					// parent.
					dependencyList.Add(new DependencyIncludeFile(ctrlFileName + ".cs", ctrlFileName, DependencyFileType.PageDesigner));
				}
			}

			string[] boNames = csProjectString.Split('|');

			//SAMPLE XAML UI FRAME
			{
				// The same "MainFrame" name is used in the to-do message at the end, so renaming
				// it means changing both places.
				string windowName = "MainFrame";
				string filePath = wpfLp.ProjectFolderLocal + @"\ClassicSample\" + windowName + ".xaml";
				using (StreamEscapedWriter writer = new StreamEscapedWriter(filePath, false))
				{ this.WriteWpfXamlWindow(gs, windowName, writer, boNames); writer.Close(); }
				using (StreamEscapedWriter writer = new StreamEscapedWriter(filePath + ".cs", false))
				{ this.WriteSampleCodeFile(gs, windowName, writer, boNames); writer.Close(); }
				dependencyList.Add(new DependencyIncludeFile(filePath + ".cs", filePath, DependencyFileType.PageDesigner));
			}

			//SAMPLE XAML STATIC BINDING CLASSES
			{
				// The shared part holds the singleton, the PropertyChanged event and
				// OnPropertyChanged, which every per-object part relies on, so it is written
				// alongside those parts.
				string staticBindingsFileInstanceName = wpfLp.ProjectFolderLocal + @"\ClassicSample\StaticBindings\StaticBindings_Instance.cs";
				using (StreamEscapedWriter writer = new StreamEscapedWriter(staticBindingsFileInstanceName, false))
				{ this.WriteStaticBindingsInstanceFile(gs, dsList, writer); }
				dependencyList.Add(new DependencyIncludeFile(staticBindingsFileInstanceName, null));

				foreach (IDataSource ds in dsList)
				{
					// One partial-class file per referenced business object, named after its
					// ClassName, e.g. StaticBindings_Customer.cs.
					foreach (BusinessObject bo in ds.ReferencedBusinessObjectCollection)
					{
						string staticBindingsFileName = wpfLp.ProjectFolderLocal + @"\ClassicSample\StaticBindings\StaticBindings_" + bo.ClassName + ".cs";
						using (StreamEscapedWriter writer = new StreamEscapedWriter(staticBindingsFileName, false))
						{ this.WriteStaticBindingsFile(gs, ds, bo, writer); }
						dependencyList.Add(new DependencyIncludeFile(staticBindingsFileName, null));
					}
				}
			}

			//SAMPLE XAML STATIC BINDING DATA PROVIDER
			{
				string staticDataProviderFileName = wpfLp.ProjectFolderLocal + @"\ClassicSample\StaticDataProvider.cs";
				using (StreamEscapedWriter writer = new StreamEscapedWriter(staticDataProviderFileName, false))
				{ this.WriteStaticDataProviderFile(gs, dsList, writer); }
				dependencyList.Add(new DependencyIncludeFile(staticDataProviderFileName, null));
			}

			//SAMPLE XAML IRECORD LIST CAST
			{
				string irecordListCastFileName = wpfLp.ProjectFolderLocal + @"\ClassicSample\IRecordList.cs";
				using (StreamEscapedWriter writer = new StreamEscapedWriter(irecordListCastFileName, false))
				{ this.WriteClassicSample(gs, writer); }
				dependencyList.Add(new DependencyIncludeFile(irecordListCastFileName, null));
			}

			// Tells the caller's reporting callback that sample generation has finished.
			rlDel.Invoke("complete." + Environment.NewLine);
			// With project namespace "MyApp" the message reads "MyApp.ClassicSample.MainFrame
			// sampleForm = new MyApp.ClassicSample.MainFrame(); sampleForm.ShowDialog();".
			thingsToDoListInOut.Add(new ThingsToDoMessage(false, false, false, string.Format("Add the following lines to your WPF MainWindow constructor to popup your generated sample forms: {0}.ClassicSample.{1} sampleForm = new {0}.ClassicSample.{1}(); sampleForm.ShowDialog();", wpfLp.ProjectNamespace, "MainFrame")));
		}

		/// <summary>
		/// Emits a DataSourceProvider subclass that reads a public static property by reflection.
		/// XAML sets ObjectType and PropertyName, for example StaticBindings and "CustomerList",
		/// and the provider returns that property's value.
		/// </summary>
		private void WriteStaticDataProviderFile(IGeneralSettings gs, IEnumerable<IDataSource> dsList, StreamEscapedWriter SW)
		{
			_writeCsCompanyComment(SW);

			var wpfLp = (LinkedProjectSettingsWpf)gs.LinkedProject(LinkedProjectType.Wpf);
			var wcfLp = (LinkedProjectSettingsWcf)gs.LinkedProject(LinkedProjectType.Wcf);
			bool useWcfLinkedProject = gs.GenerateLinkedProject(LinkedProjectType.Wcf);

			SW.WriteLine(@"using System;");
			SW.WriteLine(@"using System.ComponentModel;");
			SW.WriteLine(@"using System.Reflection;");
			SW.WriteLine(@"using System.Windows.Data;");
			SW.WriteLine(@"");
			SW.WriteLine(@"namespace {0}.ClassicSample", wpfLp.ProjectNamespace);
			SW.WriteLine(@"{");
			SW.WriteLine(@"	public class StaticDataProvider : DataSourceProvider");
			SW.WriteLine(@"	{");
			SW.WriteLine(@"		private Type _objectType;");
			SW.WriteLine(@"		private string _propertyName;");
			// In the emitted setters, an unchanged value returns early; otherwise the change is
			// announced and the query is rerun, unless a deferred refresh is in progress.
			SW.WriteLine(@"		public Type ObjectType");
			SW.WriteLine(@"		{");
			SW.WriteLine(@"			get { return _objectType; }");
			SW.WriteLine(@"			set");
			SW.WriteLine(@"			{");
			SW.WriteLine(@"				if(value == _objectType) return;");
			SW.WriteLine(@"				_objectType = value;");
			SW.WriteLine(@"					OnPropertyChanged(new PropertyChangedEventArgs(""ObjectType""));");
			SW.WriteLine(@"					if(!base.IsRefreshDeferred) base.Refresh();");
			SW.WriteLine(@"			}");
			SW.WriteLine(@"		}");
			SW.WriteLine(@"		");
			SW.WriteLine(@"		public string PropertyName");
			SW.WriteLine(@"		{");
			SW.WriteLine(@"			get { return _propertyName; }");
			SW.WriteLine(@"			set");
			SW.WriteLine(@"			{");
			SW.WriteLine(@"				if(value == _propertyName) return;");
			SW.WriteLine(@"				_propertyName = value;");
			SW.WriteLine(@"				OnPropertyChanged(new PropertyChangedEventArgs(""PropertyName""));");
			SW.WriteLine(@"				if(!base.IsRefreshDeferred) base.Refresh();");
			SW.WriteLine(@"			}");
			SW.WriteLine(@"		}");
			SW.WriteLine(@"		");
			// Emitted BeginQuery never throws for the checked cases. It stops at the first problem
			// found: unset type, then unset name, then missing property, then a getter failure.
			// That problem is passed as the error argument of OnQueryFinished.
			SW.WriteLine(@"		protected override void BeginQuery()");
			SW.WriteLine(@"		{");
			SW.WriteLine(@"			Exception error = null;");
			SW.WriteLine(@"			object result = null;");
			SW.WriteLine(@"			");
			SW.WriteLine(@"			if (_objectType == null)");
			SW.WriteLine(@"			{ error = new InvalidOperationException(""ObjectType is not set.""); }");
			SW.WriteLine(@"			else if (String.IsNullOrEmpty(_propertyName))");
			SW.WriteLine(@"			{ error = new InvalidOperationException(""PropertyName is not set.""); }");
			SW.WriteLine(@"			else");
			SW.WriteLine(@"			{");
			// Only public static properties are found, so instance properties on the same type
			// yield a MissingMemberException.
			SW.WriteLine(@"				PropertyInfo prop = _objectType.GetProperty(_propertyName, BindingFlags.Static | BindingFlags.Public);");
			SW.WriteLine(@"				if(prop == null)");
			SW.WriteLine(@"				{ error = new MissingMemberException(_objectType.FullName, _propertyName); }");
			SW.WriteLine(@"				else");
			SW.WriteLine(@"				{");
			SW.WriteLine(@"					try");
			SW.WriteLine(@"					{result = prop.GetValue(null, null); }");
			SW.WriteLine(@"					catch (MethodAccessException e)");
			SW.WriteLine(@"					{ error = e; }");
			SW.WriteLine(@"					catch (TargetInvocationException e)");
			SW.WriteLine(@"					{ error = e; }");
			SW.WriteLine(@"				}");
			SW.WriteLine(@"			}");
			SW.WriteLine(@"			base.OnQueryFinished(result, error, null, null);");
			SW.WriteLine(@"		}");
			SW.WriteLine(@"	}");
			SW.WriteLine(@"}");
		}

		/// <summary>
		/// Emits one StaticBindings part for a business object. It holds an Update{Name}List method
		/// that raises a change notification for "{Name}List", plus a static {Name}List property
		/// that fetches the collection on every read.
		/// </summary>
		private void WriteStaticBindingsFile(IGeneralSettings gs, IDataSource ds, IBusinessObject currBo, StreamEscapedWriter SW)
		{
			_writeCsCompanyComment(SW);

			var wpfLp = (LinkedProjectSettingsWpf)gs.LinkedProject(LinkedProjectType.Wpf);
			var wcfLp = (LinkedProjectSettingsWcf)gs.LinkedProject(LinkedProjectType.Wcf);
			bool useWcfLinkedProject = gs.GenerateLinkedProject(LinkedProjectType.Wcf);

			// The element type becomes an interface only when interfaces are generated and WCF is
			// off; for class Customer that is IList<ICustomer>, while the WCF branch below uses
			// IList<Customer>.
			string strInterfacePrefix = (gs.GenerateInterfaceDefinitions && !useWcfLinkedProject ? "I" : "");

			SW.WriteLine(@"using System;");
			SW.WriteLine(@"using System.ComponentModel;");
			SW.WriteLine(@"using System.Collections.Generic;");
			// Without WCF the business-object namespace (and its Interfaces sub-namespace) is
			// imported; with WCF the service proxy namespace under the WPF project is imported
			// instead.
			if (!useWcfLinkedProject)
			{
				SW.WriteLine(string.Format(@"using {0};", ds.BOPreferences.ClassNamespace));
				if (gs.GenerateInterfaceDefinitions)
					SW.WriteLine(string.Format(@"using {0}.Interfaces;", ds.BOPreferences.ClassNamespace));
			}
			else
				SW.WriteLine(string.Format(@"using {0}.ServiceReference1;", wpfLp.ProjectNamespace));
			SW.WriteLine(@"");
			SW.WriteLine("namespace {0}.ClassicSample.StaticBindings", wpfLp.ProjectNamespace);
			SW.WriteLine("{");
			SW.WriteLine("	public partial class StaticBindings");
			SW.WriteLine("	{");
			SW.WriteLine(@"		public void Update{0}List()", currBo.DataObject.StrippedEntityName);
			// Braces are doubled here because the line carries a format argument, so they come out
			// as single literal braces around the emitted call.
			SW.WriteLine(@"		{{	OnPropertyChanged(""{0}List"");	}}", currBo.DataObject.StrippedEntityName);
			SW.WriteLine(@"");

			string serviceName = "";
			// One shared service name is used when a single service is configured; otherwise each
			// class gets its own, e.g. Customer gives CustomerSvc and the client type
			// CustomerSvcClient.
			if (useWcfLinkedProject)
				serviceName = (wcfLp.WcfSingleService ? wcfLp.WcfSingleServiceName : currBo.ClassName + "Svc");

			SW.WriteLine(@"		public static IList<{0}> {1}List", strInterfacePrefix + currBo.ClassName, currBo.DataObject.StrippedEntityName); ;
			SW.WriteLine(@"		{");
			SW.WriteLine(@"			get");
			SW.WriteLine(@"			{");
			// The client variable is declared before try so the emitted finally block can reach
			// it.
			if (useWcfLinkedProject) SW.WriteLine(@"				{0}Client svc = null;", serviceName);
			SW.WriteLine(@"				try");
			SW.WriteLine(@"				{");
			if (useWcfLinkedProject)
			{
				SW.WriteLine(@"					svc = new {0}Client();", serviceName);
				SW.WriteLine(@"					IList<{0}> list{1} = svc.{1}Collection();", currBo.ClassName, currBo.DataObject.StrippedEntityName);
			}
			else
			{
				// Without WCF the list comes from a static method on the business class itself,
				// e.g. Customer.CustomerCollection().
				SW.WriteLine(@"					IList<{0}> list{1} = {2}.{1}Collection();", strInterfacePrefix + currBo.ClassName, currBo.DataObject.StrippedEntityName, currBo.ClassName);
			}
			SW.WriteLine(@"					return list{0};", currBo.DataObject.StrippedEntityName);
			SW.WriteLine(@"				}");
			SW.WriteLine(@"				catch(Exception)");
			SW.WriteLine(@"				{	/*rethrow or handle gracefully*/ throw;	}");
			if (!useWcfLinkedProject)
			{
				SW.WriteLine(@"				finally	{	}");
			}
			else
			{ // Close the service
				// A faulted client is aborted rather than closed, because Close on a faulted WCF
				// channel throws.
				SW.WriteLine(@"				finally");
				SW.WriteLine(@"				{");
				SW.WriteLine(@"					if(svc != null)");
				SW.WriteLine(@"					{");
				SW.WriteLine(@"						if(svc.State == System.ServiceModel.CommunicationState.Faulted) svc.Abort();");
				SW.WriteLine(@"						else svc.Close();");
				SW.WriteLine(@"					}");
				SW.WriteLine(@"				}");
			}
			SW.WriteLine(@"			}");
			SW.WriteLine(@"		}");
			SW.WriteLine(@"		");
			SW.WriteLine(@"	}");
			SW.WriteLine(@"}");
			SW.WriteLine(@"");
		}

		/// <summary>
		/// Emits the shared StaticBindings part that all per-object parts join, adding
		/// INotifyPropertyChanged and a lazily created singleton instance.
		/// </summary>
		private void WriteStaticBindingsInstanceFile(IGeneralSettings gs, IEnumerable<IDataSource> dsList, StreamEscapedWriter SW)
		{
			_writeCsCompanyComment(SW);

			var wpfLp = (LinkedProjectSettingsWpf)gs.LinkedProject(LinkedProjectType.Wpf);
			var wcfLp = (LinkedProjectSettingsWcf)gs.LinkedProject(LinkedProjectType.Wcf);
			bool useWcfLinkedProject = gs.GenerateLinkedProject(LinkedProjectType.Wcf);

			SW.WriteLine(@"using System;");
			SW.WriteLine(@"using System.ComponentModel;");
			SW.WriteLine(@"using System.Collections.Generic;");
			// With WCF only the service proxy namespace is needed; otherwise one using line is
			// written for each data source's business-object namespace.
			if (useWcfLinkedProject)
				SW.WriteLine(string.Format(@"using {0}.ServiceReference1;", wpfLp.ProjectNamespace));
			else
			{
				foreach (IDataSource ds in dsList)
				{
					SW.WriteLine(string.Format(@"using {0};", ds.BOPreferences.ClassNamespace));
				}
			}
			SW.WriteLine(@"");
			SW.WriteLine("namespace {0}.ClassicSample.StaticBindings", wpfLp.ProjectNamespace);
			{
				SW.WriteLine(@"{");
				SW.WriteLine(@"	public partial class StaticBindings : INotifyPropertyChanged");
				SW.WriteLine(@"	{");
				// The emitted Instance getter creates the object at most once, under _lockObj, so
				// concurrent first reads share one instance.
				SW.WriteLine(@"		private static StaticBindings _instance = null;");
				SW.WriteLine(@"		private static readonly object _lockObj = new object();");
				SW.WriteLine(@"		");
				SW.WriteLine(@"		private StaticBindings()");
				SW.WriteLine(@"		{");
				SW.WriteLine(@"			_instance = this;");
				SW.WriteLine(@"		}");
				SW.WriteLine(@"		");
				SW.WriteLine(@"		public static StaticBindings Instance");
				SW.WriteLine(@"		{");
				SW.WriteLine(@"			get");
				SW.WriteLine(@"			{");
				SW.WriteLine(@"				lock(_lockObj)");
				SW.WriteLine(@"				{");
				SW.WriteLine(@"					if(_instance == null)");
				SW.WriteLine(@"						_instance = new StaticBindings();");
				SW.WriteLine(@"					return _instance;");
				SW.WriteLine(@"				}");
				SW.WriteLine(@"			}");
				SW.WriteLine(@"		}");
				SW.WriteLine(@"		");
				SW.WriteLine(@"		public event PropertyChangedEventHandler PropertyChanged;");
				// OnPropertyChanged is private, yet the Update methods in the per-object parts can
				// call it because all parts compile into one class.
				SW.WriteLine(@"		private void OnPropertyChanged(string propertyName)");
				SW.WriteLine(@"		{");
				SW.WriteLine(@"			if (this.PropertyChanged != null) ");
				SW.WriteLine(@"				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));");
				SW.WriteLine(@"		}");
				SW.WriteLine(@"	}");
				SW.WriteLine(@"}");
			}
		}
	}
}
