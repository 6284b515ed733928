/*
 * Generates C# source files for a WinForms sample project from the business objects of each data
 * source. WriteWINFSample drives the run. It makes sure the ClassicSample and StaticBindings
 * folders exist under the linked WinForms project folder. It then writes a control file pair for
 * each selected business object, a StaticBindings file for each referenced business object, and
 * finally a MainFrame form pair. Each generated file is added to the caller's dependency list, and
 * follow-up steps are added to the to-do list. The config and project-file writers come in through
 * the constructor and are stored in readonly fields.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using ValtaTo.Interfaces;
using ValtaTo.Common;
using ValtaTo.DataSources.Common;



namespace ValtaTo.CodeWriters.CS
{
    public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
    {
        /// <summary>
        /// Collaborating writers supplied by the caller; none of them is reassigned after
        /// construction.
        /// </summary>
        private readonly IWriterDataLayerConfig dataLayerConfigWriter;
        private readonly IWriterWpfSampleConfig wpfSampleConfigWriter;
        private readonly IWriterWinfSampleConfig winfSampleConfigWriter;
        private readonly IWriterWcfServiceConfig wcfServiceConfigWriter;
        private readonly IWriterProjectFile projectFileWriter;
        /// <summary>
        /// Stores each argument exactly as given, with no null checks, so a null writer is only
        /// noticed when something later uses it.
        /// </summary>
        public CsWriterSamples(IWriterDataLayerConfig writerDataLayerConfig, IWriterWpfSampleConfig writerWpfSampleConfig, IWriterWinfSampleConfig writerWinfSampleConfig, IWriterWcfServiceConfig writerWcfServiceConfig, IWriterProjectFile iProjectFileWriter)
        {
            this.dataLayerConfigWriter = writerDataLayerConfig;
            this.wpfSampleConfigWriter = writerWpfSampleConfig;
            this.winfSampleConfigWriter = writerWinfSampleConfig;
            this.wcfServiceConfigWriter = writerWcfServiceConfig;
            projectFileWriter = iProjectFileWriter;

        }
        #region IWriterSamples Members
        private static int maxResultsCheck = 3750;
        /// <summary>
        /// The properties return the injected writers unchanged.
        /// </summary>
        public IWriterProjectFile ProjectFileWriter { get { return this.projectFileWriter; }}
        public IWriterDataLayerConfig DataLayerConfigWriter { get { return this.dataLayerConfigWriter; } }
        public IWriterWpfSampleConfig WpfSampleConfigWriter { get { return this.wpfSampleConfigWriter; } }
        public IWriterWinfSampleConfig WinfSampleConfigWriter { get { return this.winfSampleConfigWriter; } }



        /// <summary>
        /// The body is empty, so this writes no files and never calls the report delegate.
        /// </summary>
        public void WriteConsoleSampleClasses(ReportResultLineDelegate reportResultLineDelegate)
        {

        }
      	/// <summary>
      	/// Both ref lists are only appended to, never cleared, so entries from earlier writers stay
      	/// in them. The selected-object loop must run before the MainFrame block, because that
      	/// block needs the full prefix string.
      	/// </summary>
      	public void WriteWINFSample(IGeneralSettings generalSettings, IEnumerable<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<DependencyIncludeFile> arrDependencyIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo)
		{
            ILinkedProjectSettings linkedProjectsettings = generalSettings.LinkedProject(LinkedProjectType.Winf);
			reportResultLineDelegate("Writing WinForms sample class(es)...");

			// Pipe-delimited list of the selected objects' stripped entity names, in visiting
			// order; for example, Customer then Order gives "Customer|Order".
			string sArrBOClassPrefixes = "";

            // DirectoryInfo.Create also creates any missing parent folders, so the ClassicSample
            // folder comes into being even if the project folder does not exist yet.
            var classicSampleDir = new System.IO.DirectoryInfo(linkedProjectsettings.ProjectFolderLocal + "\\ClassicSample\\");
            if (!classicSampleDir.Exists)
            {
                classicSampleDir.Create();
            }
            // Created ahead of time because every referenced business object later gets a file in
            // this subfolder.
            var classicSampleStaticBindingsDir = new System.IO.DirectoryInfo(linkedProjectsettings.ProjectFolderLocal + "\\ClassicSample\\StaticBindings\\");
            if (!classicSampleStaticBindingsDir.Exists)
            {
                classicSampleStaticBindingsDir.Create();
            }


			foreach (IDataSource dataSource in dataSources)
			{
				foreach (BusinessObject aBO in dataSource.BusinessObjectCollection)
				{
					// Only selected objects get a control pair and an entry in the prefix list.
					if (aBO.Selected)
					{
						//Store list of class prefixes, pipe delimited
						if (sArrBOClassPrefixes.Length > 0)
						{
							sArrBOClassPrefixes += "|";
						}
						sArrBOClassPrefixes += aBO.DataObject.StrippedEntityName;

						// For an entity name of Customer, this writes CustomerCtrl.cs and
						// CustomerCtrl.Designer.cs into ClassicSample.
						string sClassName = aBO.DataObject.StrippedEntityName + "Ctrl";
						string sFile = linkedProjectsettings.ProjectFolderLocal + "\\ClassicSample\\" + sClassName;

						using (StreamEscapedWriter sw = new StreamEscapedWriter(sFile + ".cs", false))
						{
							WriteSampleUserControl(generalSettings, aBO, sClassName, dataSource.BOPreferences.ClassNamespace, sw);
							sw.Close();
						}
						using (StreamEscapedWriter sw = new StreamEscapedWriter(sFile + ".Designer.cs", false))
						{
							WriteClassicSampleForm(generalSettings, aBO, sClassName, sw);
							sw.Close();
						}
						// Records the designer file with the code file as its partner and type
						// UserControl.
						arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(sFile + ".Designer.cs", sFile + ".cs", DependencyFileType.UserControl));
					}
				}
			}

			foreach (IDataSource dataSource in dataSources)
			{
				// Referenced objects are not filtered by Selected, and their file names use
				// ClassName rather than StrippedEntityName; for example,
				// StaticBindings_Customer.cs.
				foreach (BusinessObject aBO in dataSource.ReferencedBusinessObjectCollection)
				{
					string sFile = linkedProjectsettings.ProjectFolderLocal + "\\ClassicSample\\StaticBindings\\" + "StaticBindings_" + aBO.ClassName + ".cs";
					using (StreamEscapedWriter sw = new StreamEscapedWriter(sFile, false))
					{
                        WriteStaticBindings(generalSettings, dataSource, aBO, sw);
					}
					arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(sFile,null)); //No file dependency on 'StaticBindings_x.cs' files, as there is no UI
				}
			}

			{
				// If no object was selected, the string is empty and Split returns one empty
				// element. MainFrame then receives an array of length 1 and writes a single
				// "//this._Ctrl.LoadRecords(false);" line.
				string[] arrBOClassPrefixes = sArrBOClassPrefixes.Split('|');

				// The form class name is passed to both writers as their sPrefix argument, so the
				// generated class is MainFrame.
				string sClassName = "MainFrame";
				string sFile = linkedProjectsettings.ProjectFolderLocal + "\\ClassicSample\\" + sClassName;
				using (StreamEscapedWriter sw = new StreamEscapedWriter(sFile + ".Designer.cs", false))
				{
					WriteWinFormsDesigner(generalSettings, sClassName, sw, arrBOClassPrefixes);
					sw.Close();
				}
				using (StreamEscapedWriter sw = new StreamEscapedWriter(sFile + ".cs", false))
				{
					WriteMainFrame(generalSettings, sClassName, sw, arrBOClassPrefixes);
					sw.Close();
				}
				arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(sFile + ".Designer.cs", sFile + ".cs", DependencyFileType.Compile));


				//Define the things that need to be done as a result of this autogeneration
				foreach (IDataSource dataSource in dataSources)
				{
                    // Adds two messages per data source, one for the data layer and one for the
                    // business layer, both with the flags false, true, false.
                    arrThingsToDo.Add(new ThingsToDoMessage(false, true, false,
                        $"If the '{dataSource.DataSourceName}' data layer classes are defined in a separate project from the WinForms sample classes, add the output (assembly/dll) of the data layer project as a reference in the WinForms project"));
                    arrThingsToDo.Add(new ThingsToDoMessage(false, true, false,
                        $"If the '{dataSource.DataSourceName}' business layer classes are defined in a separate project from the WinForms sample classe, add the output (assembly/dll) of the business layer project as a reference in the WinForms project"));
				}
				arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, $"Refresh the WinForms sample project and include the newly generated files in the project"));

				// Progress is reported as complete before the last to-do message is added.
				reportResultLineDelegate("...complete\r\n");

				// Repeats the same construction snippet that WriteMainFrame puts in the header
				// comment of the generated form.
				arrThingsToDo.Add(new ThingsToDoMessage(false, false, false,
					$"Add the following lines to your Winforms main window constructor to popup your generated sample forms: {linkedProjectsettings.ProjectNamespace}.ClassicSample.{sClassName} sampleForm = new {linkedProjectsettings.ProjectNamespace}.ClassicSample.{sClassName}(); sampleForm.ShowDialog();"));

			}
		}


        /// <summary>
        /// Writes one file that adds a single static list getter for aBO to the partial
        /// StaticBindings class.
        /// </summary>
        private static void WriteStaticBindings(IGeneralSettings generalSettings, IDataSource dataSource, IBusinessObject aBO, StreamEscapedWriter sw)
		{
            CsWriterBase._writeCsCompanyComment(sw);
            var linkedProjectSettingsWinf = generalSettings.LinkedProject(LinkedProjectType.Winf);
            // The cast runs whether or not WCF is generated, so the WCF linked project settings
            // must always be a LinkedProjectSettingsWcf; any other type raises
            // InvalidCastException.
            var linkedProjectSettingsWcf = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            bool bGenerateWcfLinkedProject = generalSettings.GenerateLinkedProject(LinkedProjectType.Wcf);
            // The prefix is "I" only when interface definitions are on and no WCF project is
            // generated. For class Customer, that gives IList<ICustomer>; in every other case it
            // gives IList<Customer>.
            string sPrefix = generalSettings.GenerateInterfaceDefinitions
                ? ((!generalSettings.GenerateLinkedProject(LinkedProjectType.Wcf)) ? "I" : "") //Use interface for Data Get methods (not linked, i.e. not webservice)
                : ""; //No interface definitions available

			sw.WriteLine("using System;");
			sw.WriteLine("using System.Collections.Generic;");
			sw.WriteLine("using System.Windows.Forms;");

			// Without WCF, the file imports the business namespace, plus its Interfaces namespace
			// when interfaces are generated. With WCF, it imports the ServiceReference1 proxy
			// namespace of the WinForms project.
			if(!bGenerateWcfLinkedProject)
			{
				sw.WriteLine($"using {dataSource.BOPreferences.ClassNamespace};");
				if (generalSettings.GenerateInterfaceDefinitions)
					sw.WriteLine($"using {dataSource.BOPreferences.ClassNamespace}.Interfaces;");
			}
			else
			{
				sw.WriteLine($"using {linkedProjectSettingsWinf.ProjectNamespace}.ServiceReference1;");
			}
			sw.WriteLine("");
            sw.WriteLine($"namespace {linkedProjectSettingsWinf.ProjectNamespace}.ClassicSample.StaticBindings");
			sw.WriteLine("{");
			// Declared partial, so each per-object file adds its own method to the same class.
			sw.WriteLine("\tpublic partial class StaticBindings");
			sw.WriteLine("\t{");

			string sClientVarName = "";
			if (bGenerateWcfLinkedProject)
			{
				// A single service uses its configured name; otherwise the name is ClassName plus
				// "Svc". For Customer, that gives the client type CustomerSvcClient.
				sClientVarName = (linkedProjectSettingsWcf.WcfSingleService) ?
					linkedProjectSettingsWcf.WcfSingleServiceName :
					aBO.ClassName + "Svc"; //if single service, use the single service name, else 'XXXXXXSvc', where XXXXX is classname
			}


            // For entity name Customer, the generated method is GetCustomerList.
            sw.WriteLine($"\t\tpublic static IList<{sPrefix}{aBO.ClassName}> Get{aBO.DataObject.StrippedEntityName}List()");
			sw.WriteLine("\t\t{");

			if (bGenerateWcfLinkedProject)
			{
                // Declared before the try block so the generated finally block can reach it.
                sw.WriteLine($"\t\t\t{sClientVarName}Client svc = null;");
			}

			sw.WriteLine("\t\t\ttry");
			sw.WriteLine("\t\t\t{");

			if (bGenerateWcfLinkedProject)
			{
                sw.WriteLine($"\t\t\t\tsvc = new {sClientVarName}Client();");
                // The element type has no prefix here, which matches the return type, because
                // sPrefix is always "" when WCF is generated.
                sw.WriteLine($"\t\t\t\tIList<{aBO.ClassName}> list{aBO.DataObject.StrippedEntityName} = svc.{aBO.DataObject.StrippedEntityName}Collection();");
			}
			else
			{
                sw.WriteLine($"\t\t\t\tIList<{sPrefix}{aBO.ClassName}> list{aBO.DataObject.StrippedEntityName} = {aBO.ClassName}.{aBO.DataObject.StrippedEntityName}Collection();");
			}
            sw.WriteLine($"\t\t\t\treturn list{aBO.DataObject.StrippedEntityName};");

			sw.WriteLine("\t\t\t}");
			sw.WriteLine("\t\t\tcatch(Exception ex)");
			sw.WriteLine("\t\t\t{");
			sw.WriteLine("\t\t\t\t/*rethrow or handle gracefully*/");
			// The generated handler ignores a missing-appSettings error, which can occur at design
			// time. It shows any other error in a message box. Either way it returns an empty
			// list, so the caller gets no rows instead of an exception.
			sw.WriteLine("\t\t\t\tif (ex.Message.Contains(\"does not exist in the appSettings configuration section\")) { } //this can happen at design time, ignore");
			sw.WriteLine("\t\t\t\telse MessageBox.Show(ex.Message, \"Static Bindings Error\");");
            sw.WriteLine($"\t\t\t\treturn new List<{sPrefix}{aBO.ClassName}>();");
			sw.WriteLine("\t\t\t}");
			// The non-WCF path has nothing to release, so its finally block is empty.
			if (!bGenerateWcfLinkedProject)
			{
				sw.WriteLine("\t\t\tfinally\t{\t}");
			}
			else
			{
				// A faulted WCF client is aborted rather than closed, because calling Close on a
				// faulted channel throws.
				sw.WriteLine("\t\t\tfinally");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif(svc != null)");
                sw.WriteLine("\t\t\t\t{");
                sw.WriteLine("\t\t\t\t\tif(svc.State == System.ServiceModel.CommunicationState.Faulted) svc.Abort();");
                sw.WriteLine("\t\t\t\t\telse svc.Close();");
                sw.WriteLine("\t\t\t\t}");
                sw.WriteLine("\t\t\t}");
			}
			sw.WriteLine("\t\t}");
			sw.WriteLine("\t}");
			sw.WriteLine("}");
			sw.WriteLine("");

		}

		/// <summary>
		/// sPrefix here is the form class name, not an interface prefix; WriteWINFSample passes
		/// "MainFrame".
		/// </summary>
		private void WriteMainFrame(IGeneralSettings generalSettings, string sPrefix, StreamEscapedWriter sw, string[] arrBOClassPrefixes)
        {
            CsWriterBase._writeCsCompanyComment(sw);
            ILinkedProjectSettings linkedProjectsettings = generalSettings.LinkedProject(LinkedProjectType.Winf);

            sw.WriteLine("using System;");
			sw.WriteLine("using System.Collections.Generic;");
			sw.WriteLine("using System.ComponentModel;");
			sw.WriteLine("using System.Data;");
			sw.WriteLine("using System.Drawing;");
			sw.WriteLine("using System.Text;");
			sw.WriteLine("using System.Windows.Forms;");
			
			sw.WriteLine("");
            sw.WriteLine($"namespace {linkedProjectsettings.ProjectNamespace}.ClassicSample");

			
			sw.WriteLine("{");
            sw.WriteLine("\t/* To demonstrate this sample functionality, copy the following two lines ");
            sw.WriteLine("\t*  into the constructor of the main window in your WinForms application");
            sw.WriteLine("\t*  after the 'InitializeComponent();' line:");
            // The construction snippet uses the same namespace and class name as the generated
            // class, so the copied lines compile against it.
            sw.WriteLine($"\t*  {linkedProjectsettings.ProjectNamespace}.ClassicSample.{sPrefix} sampleForm = new {linkedProjectsettings.ProjectNamespace}.ClassicSample.{sPrefix}();");
            sw.WriteLine("\t*  sampleForm.ShowDialog();");
            sw.WriteLine("\t*  ");
            sw.WriteLine("\t*  (Also, if you have not selected 'AutoScripting', remember to run the generated SQL Stored Procedure script against the database)");
            sw.WriteLine("\t*  (For help with the samples, please see http://www.samples-help.example/samples/)");
            sw.WriteLine("\t***************************************************************************************/");
            sw.WriteLine($"\tpublic partial class {sPrefix} : Form");
			sw.WriteLine("\t{");
			// Uses the composite-format overload, so {0} is replaced with the class name.
			sw.WriteLine("\t\tpublic {0}()", sPrefix);
			sw.WriteLine("\t\t{");
			sw.WriteLine("\t\t\tInitializeComponent();");
			sw.WriteLine("\t\t\tWindowState = FormWindowState.Maximized;");
			// Load is wired in the constructor, so MainFrame_Load runs when the form is first
			// shown.
			sw.WriteLine("\t\t\tthis.Load += new EventHandler(MainFrame_Load);");
			sw.WriteLine("\t\t}");
			sw.WriteLine("\t\t");
			sw.WriteLine("\t\tvoid MainFrame_Load(object sender, EventArgs e)");
			sw.WriteLine("\t\t{");

			// One commented-out LoadRecords call per class prefix, naming a field _<prefix>Ctrl;
			// loading stays off until a user uncomments the line.
			for(int i=0; i<arrBOClassPrefixes.Length; i++)
			{
				sw.WriteLine("\t\t\t//this._{0}Ctrl.LoadRecords(false);", arrBOClassPrefixes[i]);
			}
					
			sw.WriteLine("\t\t}");
			sw.WriteLine("\t\t");
			sw.WriteLine("\t}");
			sw.WriteLine("}");
			sw.WriteLine("");
		}
	
		#endregion
	}
}
