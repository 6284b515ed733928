/*
 * Generates ASP.NET Web Forms source text for a sample client: a designer partial class that
 * declares the page's controls, and the .ascx markup of a per-entity user control. The markup
 * holds a data grid, an insert footer row and a search filter panel. Both methods write the output
 * line by line to a StreamEscapedWriter. They take the root namespace from the Webf linked-project
 * settings and nest every generated type under its "ClassicSample" sub-namespace. The user control
 * first checks whether the entity has any primary key, because that result decides whether edit,
 * insert and delete columns are emitted at all.
 */
using ValtaTo.Common;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.CodeWriters.CS
{
    public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
    {
        /// <summary>
        /// Emits the designer half of a page class, with one protected field per server control, so
        /// that it compiles together with a code-behind partial class of the same name.
        /// </summary>
        void WriteDesignerFile(IGeneralSettings settings, string dalcClassName, StreamEscapedWriter writer, string[] entities)
        {
            // Supplies ProjectNamespace both for the namespace line and for the fully qualified
            // user-control field types written below.
            ILinkedProjectSettings wfw = settings.LinkedProject(LinkedProjectType.Webf);
            LinkedProjectSettingsWcf wcfw = (LinkedProjectSettingsWcf)(object)settings.LinkedProject(LinkedProjectType.Wcf);
            settings.GenerateLinkedProject(LinkedProjectType.Wcf);

            // For example, ProjectNamespace "Shop.Web" produces "namespace
            // Shop.Web.ClassicSample".
            writer.WriteLine(string.Format("namespace {0}", (wfw.ProjectNamespace + ".ClassicSample")));
            writer.WriteLine("{");
            // Declared partial so it merges with the code-behind class; dalcClassName must
            // therefore equal that class's name exactly.
            writer.WriteLine(string.Format("\tpartial class {0}", dalcClassName));
            writer.WriteLine("\t{");
            // Web Forms fills these protected fields by matching their names to runat="server"
            // control IDs, so form1, NavigationMenu and MultiView1 must stay identical to the IDs
            // used in the page markup.
            writer.WriteLine("\t\tprotected global::System.Web.UI.HtmlControls.HtmlForm form1;");
            writer.WriteLine("\t\tprotected global::System.Web.UI.WebControls.Menu NavigationMenu;");
            writer.WriteLine("\t\tprotected global::System.Web.UI.WebControls.MultiView MultiView1;");
            // Adds two fields per entity name. For "Customer" it writes a View named tabCustomer
            // and a field _CustomerCtrl of type Shop.Web.ClassicSample.CustomerCtrl. An empty
            // array leaves only the three fixed fields.
            foreach (string entity in entities)
            {
                writer.WriteLine("\t\tprotected global::System.Web.UI.WebControls.View tab{0};", entity);
                writer.WriteLine("\t\tprotected global::{0}.ClassicSample.{1}Ctrl _{1}Ctrl;", wfw.ProjectNamespace, entity);
            }
            writer.WriteLine("\t}");
            writer.WriteLine("}");
        }

        /// <summary>
        /// Writes the .ascx markup for one business object. The CRUD columns and the search inputs
        /// are driven by the flags on each entity field.
        /// </summary>
        void WriteUserControlMarkup(IGeneralSettings settings, BusinessObject bo, string className, StreamEscapedWriter writer)
        {
            ILinkedProjectSettings wfw = settings.LinkedProject(LinkedProjectType.Webf);
            LinkedProjectSettingsWcf wcfw = (LinkedProjectSettingsWcf)(object)settings.LinkedProject(LinkedProjectType.Wcf);
            settings.GenerateLinkedProject(LinkedProjectType.Wcf);

            // Every field is scanned with no early exit. A single primary-key field is enough to
            // turn on the edit, insert and delete parts of the grid.
            bool hasPrimaryKey = false;

            foreach (IEntityField field in bo.DataObject.Entity.Fields)
            {
                if (field.IsPrimaryKey)
                {
                    hasPrimaryKey = true;
                }
            }

            // With className "CustomerCtrl" and namespace "Shop.Web", this line yields
            // CodeBehind="CustomerCtrl.ascx.cs" and
            // Inherits="Shop.Web.ClassicSample.CustomerCtrl". The class written for the
            // code-behind must carry that exact name.
            writer.WriteLine(string.Format("<%@ Control Language=\"C#\" AutoEventWireup=\"true\" CodeBehind=\"{0}.ascx.cs\" Inherits=\"{1}.ClassicSample.{0}\" %>", className, wfw.ProjectNamespace));
            writer.WriteLine("<table width=\"100%\" style=\"background: aquamarine; border-style: none\" border=\"0\" cellpadding=\"2\">");
            writer.WriteLine("\t<tr>");
            writer.WriteLine("\t\t<td colspan=\"2\" align=\"left\" valign=\"top\" style=\"border-bottom: 1px solid red\">");
            writer.WriteLine("\t\t\t<h1>{0}</h1>", bo.DataObject.StrippedEntityName);
            writer.WriteLine("\t\t</td>");
            writer.WriteLine("\t</tr>");
            writer.WriteLine("\t<tr>");
            writer.WriteLine("\t\t<td colspan=\"2\" align=\"left\" >");
            // Without a primary key, the grid gets no edit or insert controls, and this label
            // tells the user why.
            if (!hasPrimaryKey)
            {
                writer.WriteLine("\t\t\t<asp:Label runat=\"server\" Text=\"No primary key is defined in data store, therefore no add/edit/update functionality generated in sample client\" ID=\"NoPrimaryWarningLbl\"></asp:Label>");
                writer.WriteLine("\t\t\t<br>");
            }
            // ErrorLbl starts with empty text. Anything shown in it has to be set from outside
            // this markup.
            writer.WriteLine("\t\t\t<asp:Label ID=\"ErrorLbl\" runat=\"server\" Text=\"\" ForeColor=\"Red\"></asp:Label>");
            writer.WriteLine("\t\t</td>");
            writer.WriteLine("\t</tr>");
            writer.WriteLine("\t<tr>");
            writer.WriteLine("\t\t<td colspan=\"2\" align=\"left\" style=\"font-size: 14px\">");
            writer.WriteLine("\t\t\t<h3><asp:Label runat=\"server\" Text=\"Search Results\" ID=\"SearchResultsLbl\"></asp:Label></h3>");
            writer.WriteLine("\t\t</td>");
            writer.WriteLine("\t</tr>");
            writer.WriteLine("\t<tr style=\"height: 500px\">");
            writer.WriteLine("\t\t<td valign=\"top\" style=\"background: lightblue;\" width=\"70%\">");
            // AutoGenerateColumns is off, so only the template columns written below appear. The
            // grid pages at 15 rows, and ShowFooter exposes the footer row that holds the insert
            // inputs.
            writer.WriteLine("\t\t\t<asp:GridView ID=\"gridView1\" runat=\"server\" Width=\"100%\" AutoGenerateColumns=\"False\" ShowFooter=\"true\" AllowPaging=\"True\" PageSize=\"15\" BorderStyle=\"None\">");
            writer.WriteLine("\t\t\t\t<Columns>");
            // Adds one TemplateField per entity field, in the entity's field order. Its header is
            // the field's C# property name.
            foreach (IEntityField field in bo.DataObject.Entity.Fields)
            {
                writer.WriteLine("\t\t\t\t\t<asp:TemplateField HeaderText=\"{0}\" >", CsPropertyName(field.FieldName));
                writer.WriteLine("\t\t\t\t\t\t<HeaderStyle BackColor=\"#4b6c9e\" ForeColor=\"White\" Height=\"30\" Font-Size=\"X-Small\"/>");
                writer.WriteLine("\t\t\t\t\t\t<ItemTemplate>");
                // A foreign-key field is shown as a disabled DropDownList. The value is the
                // referenced primary key and the text is its display field. There is no Bind here,
                // so the list's items and selection must be set outside this markup.
                if (field.IsForeignKey)
                {
                    writer.WriteLine("\t\t\t\t\t\t\t<asp:DropDownList runat=\"server\" AutoPostBack=\"false\" Enabled=\"false\" BackColor=\"White\" DataValueField=\"{0}\" DataTextField=\"{1}\" ID=\"{2}DropDownList\" Font-Size=\"X-Small\" BorderStyle=\"None\"  Width=\"100%\" />", CsPropertyName(field.ForeignKeyReference.PrimaryKeyField), CsPropertyName(field.ForeignKeyReference.PrimaryKeyDisplayField), CsPropertyName(field.FieldName));
                }
                else
                {
                    // Ordinary fields render in black text. Computed, identity and key fields keep
                    // the default label colour.
                    if (!field.IsComputed && !field.IsIdentity && !field.IsPrimaryKey)
                    {
                        writer.WriteLine("\t\t\t\t\t\t\t<asp:Label runat=\"server\" ID=\"{0}GridLbl\" Text='<%# Bind(\"{0}\") %>'  Font-Size=\"X-Small\" ForeColor=\"Black\"></asp:Label>", CsPropertyName(field.FieldName));
                    }
                    else
                    {
                        writer.WriteLine("\t\t\t\t\t\t\t<asp:Label runat=\"server\" ID=\"{0}GridLbl\" Text='<%# Bind(\"{0}\") %>'  Font-Size=\"X-Small\" ></asp:Label>", CsPropertyName(field.FieldName));
                    }
                }
                writer.WriteLine("\t\t\t\t\t\t</ItemTemplate>");
                // LightYellow marks computed, identity and primary-key columns. Every other column
                // is white in both item and footer cells.
                if (!field.IsComputed && !field.IsIdentity && !field.IsPrimaryKey)
                {
                    writer.WriteLine("\t\t\t\t\t\t<ItemStyle BackColor=\"White\" Height=\"26px\"></ItemStyle>");
                    writer.WriteLine("\t\t\t\t\t\t<FooterStyle BackColor=\"White\" Height=\"26px\" />");
                }
                else
                {
                    writer.WriteLine("\t\t\t\t\t\t<ItemStyle BackColor=\"LightYellow\" Height=\"26px\"></ItemStyle>");
                    writer.WriteLine("\t\t\t\t\t\t<FooterStyle BackColor=\"LightYellow\" Height=\"26px\" />");
                }
                // Edit and footer templates are written only for fields that are neither computed
                // nor identity, and only when the entity has a primary key. A non-identity primary
                // key therefore still gets an editable textbox.
                if (!field.IsComputed && !field.IsIdentity)
                {
                    if (hasPrimaryKey)
                    {
                        writer.WriteLine("\t\t\t\t\t\t<EditItemTemplate>");
                        if (field.IsIdentity == false && field.IsComputed == false)
                        {
                            if (field.IsForeignKey)
                            {
                                writer.WriteLine("\t\t\t\t\t\t\t<asp:DropDownList runat=\"server\" AutoPostBack=\"false\" Enabled=\"true\" BackColor=\"White\" ForeColor=\"Green\" DataValueField=\"{0}\" DataTextField=\"{1}\" ID=\"{2}DropDownList\" Font-Size=\"X-Small\" BorderStyle=\"None\"  Width=\"100%\"/>", CsPropertyName(field.ForeignKeyReference.PrimaryKeyField), CsPropertyName(field.ForeignKeyReference.PrimaryKeyDisplayField), CsPropertyName(field.FieldName));
                            }
                            else
                            {
                                // The edit textbox ID ends in GridTxtBx and binds two-way, so an
                                // update can read the edited value back through Bind.
                                writer.WriteLine("\t\t\t\t\t\t\t<asp:TextBox runat=\"server\" ID=\"{0}GridTxtBx\" BackColor=\"White\" ForeColor=\"Green\" Text='<%# Bind(\"{0}\") %>' Width=\"98%\" BorderStyle=\"None\"  Font-Size=\"X-Small\"></asp:TextBox>", CsPropertyName(field.FieldName));
                            }
                        }
                        else
                        {
                            writer.WriteLine("\t\t\t\t\t\t\t<asp:Label runat=\"server\" ID=\"{0}GridTxtBx\" BackColor=\"LightYellow\" ForeColor=\"Black\" Text='<%# Bind(\"{0}\") %>' Width=\"98%\" BorderStyle=\"None\"  Font-Size=\"X-Small\"></asp:Label>", CsPropertyName(field.FieldName));
                        }
                        // The footer template feeds the insert row. Its textbox ID ends in
                        // GridNewTxtBx and starts empty, which keeps it distinct from the edit
                        // textbox. The drop-down reuses the same ID in the item, edit and footer
                        // templates because each grid row is its own naming container.
                        writer.WriteLine("\t\t\t\t\t\t</EditItemTemplate>"); writer.WriteLine("\t\t\t\t\t\t<FooterTemplate>");
                        if (field.IsForeignKey)
                        {
                            writer.WriteLine("\t\t\t\t\t\t\t<asp:DropDownList runat=\"server\" AutoPostBack=\"false\" Enabled=\"true\" BackColor=\"White\" ForeColor=\"Green\" DataValueField=\"{0}\" DataTextField=\"{1}\" ID=\"{2}DropDownList\" Font-Size=\"X-Small\" BorderStyle=\"None\" Width=\"100%\" />", CsPropertyName(field.ForeignKeyReference.PrimaryKeyField), CsPropertyName(field.ForeignKeyReference.PrimaryKeyDisplayField), CsPropertyName(field.FieldName));
                        }
                        else
                        {
                            writer.WriteLine("\t\t\t\t\t\t\t<asp:TextBox runat=\"server\" ID=\"{0}GridNewTxtBx\" BackColor=\"White\" ForeColor=\"Green\" Text=\"\" Width=\"98%\" BorderStyle=\"None\"  Font-Size=\"X-Small\"></asp:TextBox>", CsPropertyName(field.FieldName));
                        }
                        writer.WriteLine("\t\t\t\t\t\t</FooterTemplate>");
                    }
                }
                writer.WriteLine("\t\t\t\t\t</asp:TemplateField>");
            }

            // The command column is emitted only when a primary key exists. It holds Edit in
            // normal rows, Update and Cancel in edit mode, and Insert in the footer.
            if (hasPrimaryKey)
            {
                writer.WriteLine("\t\t\t\t\t<asp:TemplateField HeaderText=\"\" ShowHeader=\"False\" HeaderStyle-HorizontalAlign=\"Left\">");
                writer.WriteLine("\t\t\t\t\t\t<ItemStyle BackColor=\"White\" Width=\"110px\"></ItemStyle>");
                writer.WriteLine("\t\t\t\t\t\t<FooterStyle BackColor=\"White\" Width=\"110px\"></FooterStyle>");
                writer.WriteLine("\t\t\t\t\t\t<EditItemTemplate>");
                writer.WriteLine("\t\t\t\t\t\t\t<asp:LinkButton ID=\"updateLnk\" runat=\"server\" CausesValidation=\"True\" CommandName=\"Update\" Text=\"Update\"  Font-Size=\"X-Small\"></asp:LinkButton>");
                writer.WriteLine("\t\t\t\t\t\t\t<asp:LinkButton ID=\"cancelInk\" runat=\"server\" CausesValidation=\"False\" CommandName=\"Cancel\" Text=\"Cancel\"  Font-Size=\"X-Small\"></asp:LinkButton>");
                writer.WriteLine("\t\t\t\t\t\t</EditItemTemplate>");
                writer.WriteLine("\t\t\t\t\t\t<FooterTemplate>");
                // Insert is not one of GridView's built-in command names, so clicking this link
                // only raises the grid's RowCommand event.
                writer.WriteLine("\t\t\t\t\t\t\t<asp:LinkButton ID=\"insertLnk\" runat=\"server\" CausesValidation=\"False\" CommandName=\"Insert\" Text=\"Insert\"  Font-Size=\"X-Small\"></asp:LinkButton>");
                writer.WriteLine("\t\t\t\t\t\t</FooterTemplate>");
                writer.WriteLine("\t\t\t\t\t\t<ItemTemplate>");
                writer.WriteLine("\t\t\t\t\t\t\t<asp:LinkButton ID=\"editLnk\" runat=\"server\" CausesValidation=\"False\" CommandName=\"Edit\" Text=\"Edit\"  Font-Size=\"X-Small\"></asp:LinkButton>");
                writer.WriteLine("\t\t\t\t\t\t</ItemTemplate>");
                writer.WriteLine("\t\t\t\t\t\t<HeaderStyle BackColor=\"#4b6c9e\" ForeColor=\"White\" Height=\"30\" />");
                writer.WriteLine("\t\t\t\t\t</asp:TemplateField>");
                // The CommandField adds a Delete button to each row, which raises the grid's
                // delete command.
                writer.WriteLine("\t\t\t\t\t<asp:CommandField ShowDeleteButton=\"True\" HeaderStyle-BackColor=\"#4b6c9e\" HeaderStyle-ForeColor=\"White\" HeaderStyle-Height=\"30\" ItemStyle-BackColor=\"White\" FooterStyle-BackColor=\"White\" ItemStyle-Font-Size=\"X-Small\"/>");
            }
            writer.WriteLine("\t\t\t\t</Columns>");
            writer.WriteLine("\t\t\t</asp:GridView>");
            writer.WriteLine("\t\t</td>");
            // The right-hand cell holds the search panel, with a fixed width of 400px next to the
            // 70% grid cell.
            writer.WriteLine("\t\t<td style=\"width: 400px; background-color:lightgray\" valign=\"top\">");
            writer.WriteLine("\t\t\t<table style=\"width: 100%; padding-right:8px; padding-left:8px\" >");
            writer.WriteLine("\t\t\t\t<tr>");
            writer.WriteLine("\t\t\t\t\t<td colspan=\"2\">");
            writer.WriteLine("\t\t\t\t\t\t<h3><asp:Label ID=\"Label1\" runat=\"server\" Text=\"Search Filter [wildcard '%']\"></asp:Label></h3>");
            writer.WriteLine("\t\t\t\t\t</td>");
            writer.WriteLine("\t\t\t\t</tr>");
            // Adds one label and textbox row for each field flagged
            // IsSearchFilterableAndParseableFromInputText. Other fields cannot be filtered. For
            // field "Name" the IDs are NameSchLbl and NameSchTxtBx.
            foreach (IEntityField field in bo.DataObject.Entity.Fields)
            {
                if (field.IsSearchFilterableAndParseableFromInputText)
                {
                    writer.WriteLine("\t\t\t\t<tr>");
                    writer.WriteLine("\t\t\t\t\t<td style=\"width: 200px\">");
                    writer.WriteLine("\t\t\t\t\t\t<asp:Label runat=\"server\" ID=\"{0}SchLbl\">{0}</asp:Label>", CsPropertyName(field.FieldName));
                    writer.WriteLine("\t\t\t\t\t</td>");
                    writer.WriteLine("\t\t\t\t\t<td style=\"width: 200px\">");
                    writer.WriteLine("\t\t\t\t\t\t<asp:TextBox runat=\"server\" ID=\"{0}SchTxtBx\" Height=\"24\" Width=\"98%\" BorderStyle=\"None\"></asp:TextBox>", CsPropertyName(field.FieldName));
                    writer.WriteLine("\t\t\t\t\t</td>");
                    writer.WriteLine("\t\t\t\t</tr>");
                }
            }
            writer.WriteLine("\t\t\t\t<tr>");
            writer.WriteLine("\t\t\t\t\t<td colspan=\"2\" align=\"right\">");
            // resultsBtn has no CommandName and no click handler in this markup, so whatever runs
            // the search must be attached to it elsewhere.
            writer.WriteLine("\t\t\t\t\t\t<asp:LinkButton ID=\"resultsBtn\" runat=\"server\" CausesValidation=\"False\" Text=\"Search records\"></asp:LinkButton>");
            writer.WriteLine("\t\t\t\t\t</td>");
            writer.WriteLine("\t\t\t\t</tr>");
            writer.WriteLine("\t\t\t</table>");
            writer.WriteLine("\t\t</td>");
            writer.WriteLine("\t</tr>");
            writer.WriteLine("</table>");
        }
    }
}
