/*
 * Generates two files for a sample Web Forms project: a C# partial class that declares the page's
 * control fields, and a CSS stylesheet. Both methods write straight to the given
 * StreamEscapedWriter, starting with the header comment from _writeCsCompanyComment. The
 * code-behind method reads the Webf and Wcf linked-project settings and walks the business
 * object's entity fields, so the declared controls follow the model. The stylesheet is fixed text.
 * Neither method closes the writer.
 */
using System;
using ValtaTo.CodeWriters;
using ValtaTo.DataSources.Common;
using ValtaTo.Common;
using ValtaTo.Interfaces;


namespace ValtaTo.CodeWriters.CS
{
	/// <summary>
	/// Provides methods to generate multiple writes of data to certain files
	/// </summary>
	public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
    {
		/// <summary>
		/// This method writes the code behind file for the generated sample project.
		/// </summary>
		/// <param name="genSettings">The general settings for code generation</param>
		/// <param name="BO">Data Object to transform</param>
		/// <param name="codeBehindClassName">Name of class for code behind.</param>
		/// <param name="sw">Stream Writer to write codebehind file to.</param>
        private void WriteClassicSampleCodeBehind(IGeneralSettings genSettings, BusinessObject BO, string codeBehindClassName, StreamEscapedWriter sw)
        {
            CsWriterSamples._writeCsCompanyComment(sw);
            // Despite its name, this variable holds the Webf linked-project settings, and its
            // ProjectNamespace becomes the root of the generated namespace.
            ILinkedProjectSettings wcfSettings = genSettings.LinkedProject(LinkedProjectType.Webf);
            // The cast throws InvalidCastException if the settings returned for Wcf are not a
            // LinkedProjectSettingsWcf.
            LinkedProjectSettingsWcf opsSettings = (LinkedProjectSettingsWcf)genSettings.LinkedProject(LinkedProjectType.Wcf);
            genSettings.GenerateLinkedProject(LinkedProjectType.Wcf);
            // The namespace is the Webf project namespace plus a fixed suffix, for example
            // "Sample.Web" becomes "Sample.Web.ClassicSample".
            sw.WriteLine("namespace {0}", (wcfSettings.ProjectNamespace + ".ClassicSample"));
            sw.WriteLine("{");
            // The class is emitted as partial, so the C# compiler merges these fields with any
            // other partial declaration of the same name in the same namespace.
            sw.WriteLine("\tpartial class {0}", codeBehindClassName);
            sw.WriteLine("\t{");
            // These three controls are written for every entity. ASP.NET binds protected fields
            // like these to markup controls whose ID equals the field name.
            sw.WriteLine("\t\tprotected global::System.Web.UI.WebControls.Label ErrorLbl;");
            sw.WriteLine("\t\tprotected global::System.Web.UI.WebControls.GridView gridView1;");
            sw.WriteLine("\t\tprotected global::System.Web.UI.WebControls.Label Label1;");
            // Only fields flagged as search-filterable and parseable from input text get a search
            // label and text box pair. An entity with no such fields yields just the fixed
            // controls.
            foreach (IEntityField field in BO.DataObject.Entity.Fields)
            {
                if (field.IsSearchFilterableAndParseableFromInputText)
                {
                    // Both names derive from CsPropertyName, so if it returns "OrderDate" the
                    // fields are OrderDateSchLbl and OrderDateSchTxtBx.
                    sw.WriteLine("\t\tprotected global::System.Web.UI.WebControls.Label {0}SchLbl;", CsWriterBase.CsPropertyName(field.FieldName));
                    sw.WriteLine("\t\tprotected global::System.Web.UI.WebControls.TextBox {0}SchTxtBx;", CsWriterBase.CsPropertyName(field.FieldName));
                }
            }
            // The button is written after the loop, so it comes last however many search fields
            // were emitted.
            sw.WriteLine("\t\tprotected global::System.Web.UI.WebControls.LinkButton resultsBtn;");
            sw.WriteLine("\t}");
            sw.WriteLine("}");
        }/*WriteClassicSampleCodeBehind*/


		/// <summary>
		/// This method writes the css style file for the given sample project.
		/// </summary>
		/// <param name="sw">Stream Writer to write the style file to.</param>
		private static void WriteStylesheet(StreamEscapedWriter sw)
        {
            // The stylesheet opens with the same header comment as the C# output.
            CsWriterSamples._writeCsCompanyComment(sw);
            // The rules take no input from the model, so every generated sample gets the same
            // stylesheet.
            sw.WriteLine("body");
            sw.WriteLine("{");
            sw.WriteLine("\tbackground: #b6b7bc;");
            sw.WriteLine("\tfont-size: .80em;");
            sw.WriteLine("\tfont-family: \"Helvetica Neue\", \"Lucida Grande\", \"Segoe UI\", Arial, Helvetica, Verdana, sans-serif;");
            sw.WriteLine("\tmargin: 0px;");
            sw.WriteLine("\tpadding: 0px;");
            sw.WriteLine("\tcolor: #696969;");
            sw.WriteLine("}");
            sw.WriteLine("h1, h2, h3, h4, h5, h6");
            sw.WriteLine("{");
            sw.WriteLine("\tfont-size: 1.5em;");
            sw.WriteLine("\tcolor: #666666;");
            sw.WriteLine("\tfont-variant: small-caps;");
            sw.WriteLine("\ttext-transform: none;");
            sw.WriteLine("\tfont-weight: 200;");
            sw.WriteLine("\tmargin-bottom: 0px;");
            sw.WriteLine("}");
            // Each "\t" call writes a tab-only line that separates one rule block from the next.
            sw.WriteLine("\t");
            sw.WriteLine("h1");
            sw.WriteLine("{");
            sw.WriteLine("\tfont-size: 1.6em;");
            sw.WriteLine("\tpadding-bottom: 0px;");
            sw.WriteLine("\tmargin-bottom: 0px;");
            sw.WriteLine("}");
            sw.WriteLine("\t");
            sw.WriteLine("h2");
            sw.WriteLine("{");
            sw.WriteLine("\tfont-size: 1.5em;");
            sw.WriteLine("\tfont-weight: 600;");
            sw.WriteLine("}");
            sw.WriteLine("\t");
            sw.WriteLine("h3");
            sw.WriteLine("{");
            sw.WriteLine("\tfont-size: 1.2em;");
            sw.WriteLine("}");
            sw.WriteLine("\t");
            // The page box is 95% wide and centred by the auto left and right margins.
            sw.WriteLine(".page");
            sw.WriteLine("{");
            sw.WriteLine("\twidth: 95%;");
            sw.WriteLine("\tbackground-color: #fff;");
            sw.WriteLine("\tmargin: 20px auto 0px auto;");
            sw.WriteLine("\tborder: 1px solid #496077;");
            sw.WriteLine("}");
            sw.WriteLine("\t");
            sw.WriteLine(".header");
            sw.WriteLine("{");
            sw.WriteLine("\tposition: relative;");
            sw.WriteLine("\tmargin: 0px;");
            sw.WriteLine("\tpadding: 0px;");
            sw.WriteLine("\tbackground: #4b6c9e;");
            sw.WriteLine("\twidth: 100%;");
            sw.WriteLine("}");
            sw.WriteLine("\t");
            sw.WriteLine(".header h1");
            sw.WriteLine("{");
            sw.WriteLine("\tfont-weight: 700;");
            sw.WriteLine("\tmargin: 0px;");
            sw.WriteLine("\tpadding: 0px 0px 0px 20px;");
            sw.WriteLine("\tcolor: #f9f9f9;");
            sw.WriteLine("\tborder: none;");
            sw.WriteLine("\tline-height: 2em;");
            sw.WriteLine("\tfont-size: 2em;");
            sw.WriteLine("}");
            sw.WriteLine("\t");
            sw.WriteLine("div.menu");
            sw.WriteLine("{");
            sw.WriteLine("\tpadding: 4px 0px 4px 8px;");
            sw.WriteLine("}");
            sw.WriteLine("\t");
            sw.WriteLine("div.menu ul");
            sw.WriteLine("{");
            sw.WriteLine("\tlist-style: none;");
            sw.WriteLine("\tmargin: 0px;");
            sw.WriteLine("\tpadding: 0px;");
            sw.WriteLine("\twidth: auto;");
            sw.WriteLine("}");
            sw.WriteLine("\t");
            // Unvisited and visited menu links share one rule, so menu items keep the same colours
            // after being followed.
            sw.WriteLine("div.menu ul li a, div.menu ul li a:visited");
            sw.WriteLine("{");
            sw.WriteLine("\tbackground-color: #465c71;");
            sw.WriteLine("\tborder: 1px #4e667d solid;");
            sw.WriteLine("\tcolor: #dde4ec;");
            sw.WriteLine("\tdisplay: block;");
            sw.WriteLine("\tline-height: 1.35em;");
            sw.WriteLine("\tpadding: 4px 20px;");
            sw.WriteLine("\ttext-decoration: none;");
            sw.WriteLine("\twhite-space: nowrap;");
            sw.WriteLine("}");
        }/*WriteStylesheet*/


    }//End class CsWriterSamples
}
