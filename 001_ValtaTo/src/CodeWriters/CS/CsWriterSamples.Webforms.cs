/*
 * Generates an ASP.NET Web Forms sample into the linked web project's folder and records each
 * generated file so the caller can add it to the build. WriteWEBFSample creates the Styles,
 * ClassicSample and StaticBindings folders, then writes a stylesheet and three files per selected
 * business object. It joins the selected entity names into one '|' separated string and splits it
 * back into an array. WriteAspxMarkup and WriteAspxCodeBehind read that array, in order, to build
 * a single MainFrame page with one menu item and one view per entity. Finally it writes one
 * StaticBindings class file per referenced business object, and queues follow-up messages for the
 * user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValtaTo.Common;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.CodeWriters.CS
{
    public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
    {
        public void WriteWEBFSample(IGeneralSettings generalSettings, IEnumerable<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<DependencyIncludeFile> arrDependencyIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo)
        {
            ILinkedProjectSettings webfProj = generalSettings.LinkedProject(LinkedProjectType.Webf);
            LinkedProjectSettingsWcf wcfProj = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);
            
            bool bGenerateLinkedProject = generalSettings.GenerateLinkedProject(LinkedProjectType.Wcf);

            // Progress is reported through the caller's delegate here and again at the end with
            // "...complete".
            reportResultLineDelegate("Writing ASP.Net sample class(es)...");

            // if our styles folder is not there, attempt to add it
            DirectoryInfo diStyle = new DirectoryInfo(webfProj.ProjectFolderLocal + @"\Styles\");
            // The folders are created before any writer opens a file inside them, because the
            // writes below assume these directories exist.
            if (!diStyle.Exists)
                diStyle.Create();

            // if our samples folder is not there, attempt to add it
            DirectoryInfo diSample = new DirectoryInfo(webfProj.ProjectFolderLocal + @"\ClassicSample\");
            if (!diSample.Exists)
                diSample.Create();

            // also add StaticBindings folder
            DirectoryInfo diSampleBindings = new DirectoryInfo(webfProj.ProjectFolderLocal + @"\ClassicSample\StaticBindings\");
            if (!diSampleBindings.Exists)
                diSampleBindings.Create();
            
            //
            //	StyleSheet
            //			file: Styles/CodeTriggerStyle.css
            string styleSheetPath = webfProj.ProjectFolderLocal + @"\Styles\CodeTriggerStyle.css";
            // The stylesheet is written first; the page markup links to it as ~/Styles/ under the
            // same file name, so the two must stay in step.
            using (var ftcStyleSheet = new StreamEscapedWriter(styleSheetPath, false))
            {
                WriteStylesheet(ftcStyleSheet);
                ftcStyleSheet.Close();
            }

            // note that we will need to ensure the following file to be added as a build dependency to our main assembly
            arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(styleSheetPath, DependencyFileType.Content));

            //
            //	web control for each business object
            //			file: ClassicSample/[BusinessObject]Ctrl.ascx
            //				  ClassicSample/[BusinessObject]Ctrl.ascx.cs
            //				  ClassicSample/[BusinessObject]Ctrl.ascx.designer.cs
            //

            string strReferenceBOCollection = "";

            // iterate the dataSources on the selected index
            foreach (IDataSource dataSource in dataSources)
            {
                // Only business objects marked Selected get a user control and a place on the main
                // page. The StaticBindings loop further down uses a different collection and does
                // not check Selected.
                foreach (BusinessObject bo in dataSource.BusinessObjectCollection)
                {
                    if (bo.Selected)
                    {
                        // Names are joined with '|' and split again before the page is written.
                        // For example, selected Customers then Orders give "Customers|Orders",
                        // which splits to ["Customers","Orders"]. If nothing is selected, the
                        // string stays empty and Split returns one empty element, so the page
                        // writers still receive one entry.
                        if (strReferenceBOCollection != "") strReferenceBOCollection += "|";
                        strReferenceBOCollection += bo.DataObject.StrippedEntityName;

                        // build control (relevant)
                        string strControlClassName = bo.DataObject.StrippedEntityName + "Ctrl";
                        // Each control's three files share the name StrippedEntityName + "Ctrl",
                        // for example "CustomersCtrl.ascx". The main page registers controls as
                        // {name}Ctrl.ascx, so these names must agree.
                        using (StreamEscapedWriter csWriter = new StreamEscapedWriter(webfProj.ProjectFolderLocal + @"\ClassicSample\" + strControlClassName + ".ascx", false))
                        {
                            WriteUserControlMarkup(generalSettings, bo, strControlClassName, csWriter);
                            csWriter.Close();
                        }

                        // build control (code)
                        using (StreamEscapedWriter csWriter = new StreamEscapedWriter(webfProj.ProjectFolderLocal + @"\ClassicSample\" + strControlClassName + ".ascx.cs", false))
                        {
                            // WriteSamplePage writes the .ascx.cs file and is the only one of the
                            // three calls that receives the data source's class namespace.
                            WriteSamplePage(generalSettings, bo, strControlClassName, dataSource.BOPreferences.ClassNamespace, csWriter);
                            csWriter.Close();
                        }

                        // build control (designer code)
                        using (StreamEscapedWriter csWriter = new StreamEscapedWriter(webfProj.ProjectFolderLocal + @"\ClassicSample\" + strControlClassName + ".ascx.designer.cs", false))
                        {
                            // WriteClassicSampleCodeBehind writes the .ascx.designer.cs file.
                            WriteClassicSampleCodeBehind(generalSettings, bo, strControlClassName, csWriter);
                            csWriter.Close();
                        }

                        // note that we will need to ensure the following file to be added as a build dependency to our main assembly
                        arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(webfProj.ProjectFolderLocal + @"\ClassicSample\" + strControlClassName + ".ascx.cs", DependencyFileType.AspxUserControlCodeBehind, webfProj.ProjectFolderLocal + @"\ClassicSample\" + strControlClassName + ".ascx", DependencyFileType.AspxUserControl));
                        // The code-behind and designer files are each registered with the .ascx as
                        // their companion file, so all three are added to the project together.
                        arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(webfProj.ProjectFolderLocal + @"\ClassicSample\" + strControlClassName + ".ascx.designer.cs", DependencyFileType.AspxUserControlDesignerCodeBehind, webfProj.ProjectFolderLocal + @"\ClassicSample\" + strControlClassName + ".ascx", DependencyFileType.AspxUserControl));
                    }
                }
            }

            //
            // add main page
            //		file: ClassicSample/[MainFrame].aspx
            //
            string[] arrReferenceBOs = strReferenceBOCollection.Split(new char[] { '|' });

            // The one class name "MainFrame" is used for the three page file names, the generated
            // page class and the redirect reminder below, so changing it here changes all of them.
            string strMainFrameClassName = "MainFrame";
            using (StreamEscapedWriter csWriter = new StreamEscapedWriter(webfProj.ProjectFolderLocal + @"\ClassicSample\" + strMainFrameClassName + ".aspx", false))
            {
                // All three page writers get the same arrReferenceBOs in the same order. Menu item
                // text, view order and view indexes in the generated code all depend on that
                // shared order.
                WriteAspxMarkup(generalSettings, strMainFrameClassName, csWriter, arrReferenceBOs);
                csWriter.Close();
            }

            // build Aspx Main Frame (code)
            using (StreamEscapedWriter csWriter = new StreamEscapedWriter(webfProj.ProjectFolderLocal + @"\ClassicSample\" + strMainFrameClassName + ".aspx.cs", false))
            {
                WriteAspxCodeBehind(generalSettings, strMainFrameClassName, csWriter, arrReferenceBOs);
                csWriter.Close();
            }

            // build Aspx Main Frame (designer code)
            using (StreamEscapedWriter csWriter = new StreamEscapedWriter(webfProj.ProjectFolderLocal + @"\ClassicSample\" + strMainFrameClassName + ".aspx.designer.cs", false))
            {
                WriteDesignerFile(generalSettings, strMainFrameClassName, csWriter, arrReferenceBOs);
                csWriter.Close();
            }

            // note that we will need to ensure the following file to be added as a build dependency to our main assembly
            arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(webfProj.ProjectFolderLocal + @"\ClassicSample\" + strMainFrameClassName + ".aspx.cs", DependencyFileType.AspxUserControlCodeBehind, webfProj.ProjectFolderLocal + @"\ClassicSample\" + strMainFrameClassName + ".aspx", DependencyFileType.AspxUserControl));
            // The page's code-behind and designer files are registered against the .aspx, using
            // the same dependency types as the user controls.
            arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(webfProj.ProjectFolderLocal + @"\ClassicSample\" + strMainFrameClassName + ".aspx.designer.cs", DependencyFileType.AspxUserControlDesignerCodeBehind, webfProj.ProjectFolderLocal + @"\ClassicSample\" + strMainFrameClassName + ".aspx", DependencyFileType.AspxUserControl));

            //
            // add StaticBindings files
            //
            foreach (IDataSource dataSource in dataSources)
            {
                // Static bindings are written for every entry in
                // ReferencedBusinessObjectCollection, whether or not it was selected. Each file is
                // named by ClassName, unlike the controls, which use StrippedEntityName.
                foreach (BusinessObject bo in dataSource.ReferencedBusinessObjectCollection)
                {
                    string strStaticBindingFilePath = webfProj.ProjectFolderLocal + @"\ClassicSample\StaticBindings\" + @"StaticBindings_" + bo.ClassName + ".cs";
                    using (StreamEscapedWriter csWriter = new StreamEscapedWriter(strStaticBindingFilePath, false))
                    {
                        // Each file adds one static method to the same partial StaticBindings
                        // class. Many files therefore compile into a single class.
                        WriteStaticBindingsClass(generalSettings, dataSource, bo, csWriter);
                    }

                    // The null is cast to string to pick the DependencyIncludeFile constructor
                    // overload that takes a string second argument.
                    arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(strStaticBindingFilePath, (string)null));
                }
            }

            // Two reminders are queued; the second one names the same redirect target that the
            // generated code-behind comment shows.
            arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, string.Format("Refresh the WebForms sample project and include the newly generated files in the project")));

            arrThingsToDo.Add(new ThingsToDoMessage(false, false, false, string.Format("Add the following lines to the Page_Load method of the Default.aspx.cs class in your WebForms application: Response.Redirect(\"ClassicSample/{0}.aspx\");", strMainFrameClassName)));

            reportResultLineDelegate("...complete\r\n");
        }
        /// <summary>
        /// Writes one C# file holding a single static Get{StrippedEntityName}List method on the
        /// partial StaticBindings class. The method either calls the business class's static
        /// collection method directly or calls a generated WCF client, depending on whether the WCF
        /// linked project is being generated.
        /// </summary>
        private void WriteStaticBindingsClass(
            IGeneralSettings generalSettings,
            IDataSource dataSource,
            IBusinessObject businessObject,
            StreamEscapedWriter streamWriter)
        {
            // The shared header comment is written before the using directives.
            _writeCsCompanyComment(streamWriter);

            // local variables
            ILinkedProjectSettings webfProj = generalSettings.LinkedProject(LinkedProjectType.Webf);
            LinkedProjectSettingsWcf wcfProj = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            bool bGenerateLinkedProject = generalSettings.GenerateLinkedProject(LinkedProjectType.Wcf);

            // The "I" prefix is used only when interface definitions are generated and WCF is not
            // in use. For example, Customer then becomes ICustomer in the list type; in WCF mode
            // the plain class name is used.
            string strTypeDefPrefix = generalSettings.GenerateInterfaceDefinitions && !bGenerateLinkedProject ? "I" : "";

            streamWriter.WriteLine("using System;");
            streamWriter.WriteLine("using System.Collections.Generic;");
            // In direct mode the generated file imports the business object namespace, plus its
            // .Interfaces namespace when interfaces are on. In WCF mode it imports only the
            // service reference namespace under the web project.
            if (!bGenerateLinkedProject)
            {
                streamWriter.WriteLine(string.Format("using {0};", dataSource.BOPreferences.ClassNamespace));
                if (generalSettings.GenerateInterfaceDefinitions)
                    streamWriter.WriteLine(string.Format("using {0}.Interfaces;", dataSource.BOPreferences.ClassNamespace));
            }
            else
            {
                streamWriter.WriteLine(string.Format("using {0}.ServiceReference1;", webfProj.ProjectNamespace));
            }
            streamWriter.WriteLine("");
            // This namespace, ProjectNamespace.ClassicSample.StaticBindings, is where the
            // generated controls can find StaticBindings.
            streamWriter.WriteLine("namespace {0}",
                webfProj.ProjectNamespace + ".ClassicSample.StaticBindings");
            streamWriter.WriteLine("{");
            streamWriter.WriteLine("\tpublic partial class StaticBindings");
            streamWriter.WriteLine("\t{");

            string serviceName = "";
            if (bGenerateLinkedProject)
            {
                // In single-service mode every object uses the one configured service name.
                // Otherwise the name is ClassName + "Svc"; for example Customer gives CustomerSvc,
                // and the code below declares a CustomerSvcClient.
                serviceName = wcfProj.WcfSingleService ? wcfProj.WcfSingleServiceName : businessObject.ClassName + "Svc";
            }
            // For example, ClassName Customer and StrippedEntityName Customers, with interfaces on
            // and no WCF, give "public static IList<ICustomer> GetCustomersList()".
            streamWriter.WriteLine("\t\tpublic static IList<{0}> Get{1}List()",
                strTypeDefPrefix + businessObject.ClassName, businessObject.DataObject.StrippedEntityName);
            streamWriter.WriteLine("\t\t{");

            //
            //	service declaration (for wcf)
            //
            if (bGenerateLinkedProject)
                streamWriter.WriteLine("\t\t\t{0}Client svc = null;", serviceName);

            streamWriter.WriteLine("\t\t\ttry");
            streamWriter.WriteLine("\t\t\t{");

            //
            //	service init (for wcf)
            //
            if (bGenerateLinkedProject)
            {
                streamWriter.WriteLine("\t\t\t\tsvc = new {0}Client();", serviceName);

                // The WCF variant calls {StrippedEntityName}Collection() on the client instance.
                // The direct variant below calls the same-named static method on the business
                // class itself.
                streamWriter.WriteLine("\t\t\t\tIList<{0}> list{1} = svc.{1}Collection();",
                    businessObject.ClassName, businessObject.DataObject.StrippedEntityName);
            }
            else
            {
                // traditional declaration

                streamWriter.WriteLine("\t\t\t\tIList<{0}> list{1} = {2}.{1}Collection();",
                    strTypeDefPrefix + businessObject.ClassName, businessObject.DataObject.StrippedEntityName,
                    businessObject.ClassName);
            }

            // Both variants store the result in list{StrippedEntityName} and return it from inside
            // the try.
            streamWriter.WriteLine("\t\t\t\treturn list{0};",
                businessObject.DataObject.StrippedEntityName);
            streamWriter.WriteLine("\t\t\t}");

            streamWriter.WriteLine("\t\t\tcatch(Exception)");
            // The generated catch only rethrows, so callers of the sample method still see the
            // exception.
            streamWriter.WriteLine("\t\t\t{\t/*rethrow or handle gracefully*/throw;\t}");

            if (!bGenerateLinkedProject)
            {
                // Without WCF there is nothing to release, so the finally block is empty.
                streamWriter.WriteLine("\t\t\tfinally\t{\t}");
            }
            else
            {
                // dispose svc
                streamWriter.WriteLine("\t\t\tfinally");
                streamWriter.WriteLine("\t\t\t{");
                streamWriter.WriteLine("\t\t\t\tif(svc != null)");
                streamWriter.WriteLine("\t\t\t\t{");
                // A faulted WCF client is aborted rather than closed, because calling Close on a
                // faulted channel throws. A client in any other state is closed normally.
                streamWriter.WriteLine("\t\t\t\t\tif(svc.State == System.ServiceModel.CommunicationState.Faulted) svc.Abort();");
                streamWriter.WriteLine("\t\t\t\t\telse svc.Close();");
                streamWriter.WriteLine("\t\t\t\t}");
                streamWriter.WriteLine("\t\t\t}");
            }

            streamWriter.WriteLine("\t\t}");

            streamWriter.WriteLine("\t}");
            streamWriter.WriteLine("}");
            streamWriter.WriteLine("");
        }
        /// <summary>
        /// Writes the MainFrame .aspx markup: a page directive, one Register directive per entity,
        /// and a page whose navigation menu and MultiView have one entry per entity. All of these
        /// use the name array in the same order.
        /// </summary>
        private void WriteAspxMarkup(
            IGeneralSettings generalSettings,
			string className,
			StreamEscapedWriter writer,
            string[] bizObjectsReferenced)
		{
            // local variables
            ILinkedProjectSettings webfProj = generalSettings.LinkedProject(LinkedProjectType.Webf);
            LinkedProjectSettingsWcf wcfProj = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            bool bGenerateLinkedProject = generalSettings.GenerateLinkedProject(LinkedProjectType.Wcf);

            // Inherits is ProjectNamespace.ClassicSample.{className}, which must match the
            // namespace and class name that WriteAspxCodeBehind emits.
            writer.WriteLine(string.Format("<%@ Page Language=\"C#\" AutoEventWireup=\"true\" CodeBehind=\"{0}.aspx.cs\" Inherits=\"{1}.ClassicSample.{0}\" %>",
                className, webfProj.ProjectNamespace));
			foreach (string refBOPluralName in bizObjectsReferenced)
			{
				// Each control is registered with tag prefix uc{name} and tag name {name}Ctrl. The
				// view markup below uses that pair to place the control, and src points at the
				// .ascx file written by WriteWEBFSample.
				writer.WriteLine("<%@ Register src=\"{0}Ctrl.ascx\" tagname=\"{0}Ctrl\" tagprefix=\"uc{0}\" %>", refBOPluralName);
			}

			writer.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
			writer.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
			writer.WriteLine("<head runat=\"server\">");
			writer.WriteLine("\t<title>CodeTrigger Sample Form - CodeTrigger Code Generation Tools</title>");
			// The href points at the stylesheet that WriteWEBFSample writes under Styles.
			writer.WriteLine("\t<link href=\"~/Styles/CodeTriggerStyle.css\" rel=\"stylesheet\" type=\"text/css\" />");
			writer.WriteLine("</head>");
			writer.WriteLine("<body>");
			writer.WriteLine("\t<form id=\"form1\" runat=\"server\">");
			writer.WriteLine("\t<div class=\"page\">");
			writer.WriteLine("\t\t<div class=\"header\">");
			writer.WriteLine("\t\t\t<div class=\"title\">");
			writer.WriteLine("\t\t\t\t<h1>CodeTrigger Sample - ASP.NET Web Forms</h1>");
			writer.WriteLine("\t\t\t</div>");
			writer.WriteLine("\t\t\t<div>");
			writer.WriteLine("\t\t\t\t<asp:Menu ID=\"NavigationMenu\" runat=\"server\" CssClass=\"menu\" EnableViewState=\"false\" IncludeStyleBlock=\"false\" Orientation=\"Horizontal\" >");
			writer.WriteLine("\t\t\t\t\t<Items>");
            foreach (string refBOPluralName in bizObjectsReferenced)
            {
                // The menu item text is the bare entity name. The generated click handler compares
                // e.Item.Text against the same string to choose a view.
                writer.WriteLine("\t\t\t\t\t\t<asp:MenuItem Text=\"{0}\" />", refBOPluralName);
            }
			writer.WriteLine("\t\t\t\t\t</Items>");
			writer.WriteLine("\t\t\t\t</asp:Menu>");
			writer.WriteLine("\t\t\t</div>");
			writer.WriteLine("\t\t</div>");
			writer.WriteLine("\t\t<div>");
			writer.WriteLine("\t\t\t<asp:MultiView ID=\"MultiView1\" runat=\"server\">");
            foreach (string refBOPluralName in bizObjectsReferenced)
            {
                // Views are emitted in array order, so the view at position i corresponds to the
                // i-th name. The code-behind relies on this when it sets ActiveViewIndex.
                writer.WriteLine("\t\t\t\t<asp:View ID=\"tab{0}\" runat=\"server\">", refBOPluralName);
                writer.WriteLine("\t\t\t\t\t<table width=\"100%\" style=\"background-color: aquamarine; font-family: Verdana; font-size: 10pt\" border=\"0\" cellspacing=\"0\" cellpadding=\"5\">");
                writer.WriteLine("\t\t\t\t\t\t<tr>");
                writer.WriteLine("\t\t\t\t\t\t\t<td valign=\"top\">");
                // The control instance ID is _{name}Ctrl, which is the field name used by the
                // commented-out LoadRecords calls in the code-behind.
                writer.WriteLine("\t\t\t\t\t\t\t\t<uc{0}:{0}Ctrl ID=\"_{0}Ctrl\" runat=\"server\" />", refBOPluralName);
                writer.WriteLine("\t\t\t\t\t\t\t</td>");
                writer.WriteLine("\t\t\t\t\t\t</tr>");
                writer.WriteLine("\t\t\t\t\t</table>");
                writer.WriteLine("\t\t\t\t</asp:View>");
            }
			writer.WriteLine("\t\t\t</asp:MultiView>");
			writer.WriteLine("\t\t</div>");
			writer.WriteLine("\t</div>");
			writer.WriteLine("\t</form>");
			writer.WriteLine("</body>");
			writer.WriteLine("</html>");
		}
		/// <summary>
		/// Writes the MainFrame.aspx.cs page class. Page_Load wires the menu click handler and
		/// shows the first view on the first request. The handler maps each menu text to the view
		/// index of the same position in the array.
		/// </summary>
		private void WriteAspxCodeBehind(
            IGeneralSettings generalSettings,
			string className,
			StreamEscapedWriter writer,
            string[] bizObjectsReferenced)
		{
            _writeCsCompanyComment(writer);

            // local variables
            ILinkedProjectSettings webfProj = generalSettings.LinkedProject(LinkedProjectType.Webf);
            LinkedProjectSettingsWcf wcfProj = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            bool bGenerateLinkedProject = generalSettings.GenerateLinkedProject(LinkedProjectType.Wcf);

			writer.WriteLine("using System;");
			writer.WriteLine("using System.Collections.Generic;");
			writer.WriteLine("using System.Web;");
			writer.WriteLine("using System.Web.UI;");
			writer.WriteLine("using System.Web.UI.WebControls;");
			writer.WriteLine("");
			// The namespace and class name here must agree with the Inherits attribute written by
			// WriteAspxMarkup.
			writer.WriteLine(string.Format("namespace {0}", webfProj.ProjectNamespace + ".ClassicSample"));
			writer.WriteLine("{");
			// The generated comment block repeats the redirect instruction that WriteWEBFSample
			// adds to the reminder list.
			writer.WriteLine("\t/* To demonstrate this sample functionality, copy the following lines ");
			writer.WriteLine("\t*  into the Page_Load method of the Default.aspx.cs class in your WebForms application");
			writer.WriteLine(string.Format("\t*  Response.Redirect(\"ClassicSample/{0}.aspx\");", className));
			writer.WriteLine("\t*  ");
			writer.WriteLine("\t*  (Also, if you have not selected 'AutoScripting', remember to run the generated SQL Stored Procedure script against the database)");
			writer.WriteLine("\t*  (For help with the samples, please see http://www.sample-help.example/samples/)");
			writer.WriteLine("\t***************************************************************************************/");

			writer.WriteLine(string.Format("\tpublic partial class {0} : System.Web.UI.Page", className));
			writer.WriteLine("\t{");
			writer.WriteLine("\t\tprotected void Page_Load(object sender, EventArgs e)");
			writer.WriteLine("\t\t{");
			// The handler is attached on every request, postbacks included, because an event
			// subscription made in code is not kept across requests.
			writer.WriteLine("\t\t\tNavigationMenu.MenuItemClick += new MenuEventHandler(NavigationMenu_OnMenuItemClick);");
			writer.WriteLine("\t\t\t");
			writer.WriteLine("\t\t\tif(!this.IsPostBack)");
			writer.WriteLine("\t\t\t{");
			// Only the initial request selects view 0; on later postbacks the MultiView keeps
			// whatever view is active.
			writer.WriteLine("\t\t\t\tMultiView1.ActiveViewIndex = 0;");
			writer.WriteLine("\t\t\t\t");
			for (int i = 0; i < bizObjectsReferenced.Length; i++)
			{
                string refBOPluralName = bizObjectsReferenced[i];
                // One LoadRecords call per control is emitted, but only as a comment in the
                // generated code.
                writer.WriteLine("\t\t\t\t//_{0}Ctrl.LoadRecords(false);", refBOPluralName);
			}
			writer.WriteLine("\t\t\t}");
			writer.WriteLine("\t\t}");

			writer.WriteLine("");
			writer.WriteLine("\t\tprotected void NavigationMenu_OnMenuItemClick(object sender, MenuEventArgs e)");
			writer.WriteLine("\t\t{");

			for (int i = 0; i < bizObjectsReferenced.Length; i++)
			{
                string refBOPluralName = bizObjectsReferenced[i];
                writer.WriteLine("\t\t\tif(e.Item.Text == \"{0}\")", refBOPluralName);
                writer.WriteLine("\t\t\t{");
                // The loop index is written as a literal. For example, with
                // ["Customers","Orders"], clicking "Orders" sets ActiveViewIndex = 1, which
                // matches the second asp:View emitted by WriteAspxMarkup.
                writer.WriteLine("\t\t\t\tMultiView1.ActiveViewIndex = {0};", i);
                writer.WriteLine("\t\t\t\t//_{0}Ctrl.LoadRecords(false);", refBOPluralName);
                writer.WriteLine("\t\t\t}");
			}
			writer.WriteLine("\t\t}");
			writer.WriteLine("\t}");
			writer.WriteLine("}");
			writer.WriteLine("");
		}


	}
}
