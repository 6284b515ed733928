/*
 * Writes, as source text, the designer half of a WinForms sample form: a partial class in the
 * linked WinForms project's namespace plus a ClassicSample suffix, with a Dispose override, an
 * InitializeComponent method and the field declarations. One method writes every line, in order,
 * through the escaped writer, following the layout a form designer would produce. The Names array
 * sets how many tab pages the form gets, and each name yields one tab page and one hosted user
 * control of type NameCtrl in the same namespace.
 */
using System.Windows.Forms;

using ValtaTo.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.CodeWriters.CS
{
    public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
    {
        private void WriteWinFormsDesigner(ValtaTo.Interfaces.IGeneralSettings s, string Class, StreamEscapedWriter w, string[] Names)
        {
            // Only the WinForms linked project's settings are read, and its ProjectNamespace names
            // both the emitted namespace and the user control types, so the form and its controls
            // land in the same ClassicSample namespace.
            ILinkedProjectSettings l = s.LinkedProject(LinkedProjectType.Winf);
          
            w.WriteLine(string.Format("namespace {0}.ClassicSample", l.ProjectNamespace));
            w.WriteLine("{");

            w.WriteLine(string.Format("\tpartial class {0}", Class));
            w.WriteLine("\t{");


            // The emitted Dispose checks components for null before disposing it, because the
            // emitted InitializeComponent never assigns it.
            w.WriteLine("\t\tprivate System.ComponentModel.IContainer components = null;");
            w.WriteLine("");


            w.WriteLine("\t\tprotected override void Dispose(bool disposing)");
            w.WriteLine("\t\t{");
            w.WriteLine("\t\t\tif(disposing && (components != null))");
            w.WriteLine("\t\t\t{");
            w.WriteLine("\t\t\t\tcomponents.Dispose();");
            w.WriteLine("\t\t\t}");
            w.WriteLine("\t\t\tbase.Dispose(disposing);");
            w.WriteLine("\t\t}");
            w.WriteLine("");


            w.WriteLine("\t\tprivate void InitializeComponent()");
            w.WriteLine("\t\t{");
            w.WriteLine("\t\t\tthis.tabControl1 = new System.Windows.Forms.TabControl();");
            // Each index pairs one tab page with one control, for example Names
            // {"Customer","Order"} gives tabPage0 with _CustomerCtrl and tabPage1 with _OrderCtrl.
            // Every later loop must use the same index so the pairs stay matched. An empty Names
            // array gives a tab control with no pages.
            for (int i = 0; i < Names.Length; i++)
            {
                w.WriteLine(string.Format("\t\t\tthis.tabPage{0} = new System.Windows.Forms.TabPage();", i));
                w.WriteLine(string.Format("\t\t\tthis._{0}Ctrl = new {1}.ClassicSample.{0}Ctrl();", Names[i], l.ProjectNamespace));
            }
            w.WriteLine("\t\t\tthis.label1 = new System.Windows.Forms.Label();");
            
            // Layout is suspended on the tab control, on each page and on the form while their
            // properties are set, so the controls are not laid out again after every single
            // change.
            w.WriteLine("\t\t\tthis.tabControl1.SuspendLayout();");
            for (int i = 0; i < Names.Length; i++)
            {
                w.WriteLine(string.Format("\t\t\tthis.tabPage{0}.SuspendLayout();", i));
            }
            w.WriteLine("\t\t\tthis.SuspendLayout();");
            //
            // tabControl1
            //
            w.WriteLine("\t\t\t");
            w.WriteLine("\t\t\t");
            // Anchoring on all four sides lets the tab control grow and shrink with the form.
            w.WriteLine("\t\t\tthis.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));");
            for (int i = 0; i < Names.Length; i++)
            {
                w.WriteLine(string.Format("\t\t\tthis.tabControl1.Controls.Add(this.tabPage{0});", i));
            }
            // The tab control starts 50 pixels down, below the title label. Its height of 500 plus
            // that offset equals the form's client height of 550 set further down.
            w.WriteLine("\t\t\tthis.tabControl1.Location = new System.Drawing.Point(0,50);");
            w.WriteLine("\t\t\tthis.tabControl1.Name = \"tabControl1\";");
            w.WriteLine("\t\t\tthis.tabControl1.SelectedIndex = 0;");
            w.WriteLine("\t\t\tthis.tabControl1.Size = new System.Drawing.Size(850,500);");
            w.WriteLine("\t\t\tthis.tabControl1.ItemSize = new System.Drawing.Size(62, 28);");
            w.WriteLine("\t\t\tthis.tabControl1.Multiline = true;");
            w.WriteLine("\t\t\tthis.tabControl1.TabIndex = 0;");
            

            // Each page's TabIndex and name come from its index, while its caption is the raw
            // name. The user control is docked to fill the page, so its Location and Size only
            // matter until docking takes over.
            for (int i = 0; i < Names.Length; i++)
            {
                w.WriteLine(string.Format("\t\t\tthis.tabPage{0}.Controls.Add(this._{1}Ctrl);", i, Names[i]));
                w.WriteLine(string.Format("\t\t\tthis.tabPage{0}.Location = new System.Drawing.Point(4, 22);", i));
                w.WriteLine(string.Format("\t\t\tthis.tabPage{0}.Name = \"tabPage{0}\";", i));
                w.WriteLine(string.Format("\t\t\tthis.tabPage{0}.Padding = new System.Windows.Forms.Padding(3);", i));
                w.WriteLine(string.Format("\t\t\tthis.tabPage{0}.Size = new System.Drawing.Size(842,524);", i));
                w.WriteLine(string.Format("\t\t\tthis.tabPage{0}.TabIndex = {0};", i));
                w.WriteLine(string.Format("\t\t\tthis.tabPage{0}.Text = \"{1}\";", i, Names[i]));
                w.WriteLine(string.Format("\t\t\tthis.tabPage{0}.UseVisualStyleBackColor = true;", i));

                //
                // userControl
                //
                w.WriteLine(string.Format("\t\t\tthis._{0}Ctrl.Dock = System.Windows.Forms.DockStyle.Fill;", Names[i]));
                w.WriteLine(string.Format("\t\t\tthis._{0}Ctrl.Location = new System.Drawing.Point(3, 3);", Names[i]));
                w.WriteLine(string.Format("\t\t\tthis._{0}Ctrl.Name = \"{0}\";", Names[i]));
                w.WriteLine(string.Format("\t\t\tthis._{0}Ctrl.Size = new System.Drawing.Size(836,518);", Names[i]));
                w.WriteLine(string.Format("\t\t\tthis._{0}Ctrl.TabIndex = 0;",Names[i]));
            }

            //
            // label1
            //
            w.WriteLine("\t\t\tthis.label1.AutoSize = true;");
            // The larger font is for the title label at the top of the form.
            w.WriteLine("\t\t\tthis.label1.Font = new System.Drawing.Font(\"Microsoft Sans Serif\", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));");
            w.WriteLine("\t\t\tthis.label1.Location = new System.Drawing.Point(3,9);");
            w.WriteLine("\t\t\tthis.label1.Name = \"label1\";");
            w.WriteLine("\t\t\tthis.label1.TabIndex = 1;");
            w.WriteLine("\t\t\tthis.label1.Text = \"CodeTrigger Sample - WinForms\";");

            w.WriteLine("\t\t\tthis.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);");
            w.WriteLine("\t\t\tthis.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;");
            w.WriteLine("\t\t\tthis.ClientSize = new System.Drawing.Size(850, 550);");
            // The label and the tab control are added to the form's own Controls only after all
            // their properties have been set.
            w.WriteLine("\t\t\tthis.Controls.Add(label1);");
            w.WriteLine("\t\t\tthis.Controls.Add(tabControl1);");
            w.WriteLine("\t\t\tthis.Name = \"" + Class + "\";");
            w.WriteLine("\t\t\tthis.Text = \"Code Trigger Sample - WinForm\";");
            // Each earlier SuspendLayout gets a matching ResumeLayout(false), which turns layout
            // back on without forcing a layout pass right away. The form is resumed last.
            w.WriteLine("\t\t\tthis.tabControl1.ResumeLayout(false);");
            for (int i = 0; i < Names.Length; i++)
            {
                w.WriteLine(string.Format("\t\t\tthis.tabPage{0}.ResumeLayout(false);", i));
            }
            w.WriteLine("\t\t\tthis.ResumeLayout(false);");
            w.WriteLine("\t\t\t");
            w.WriteLine("\t\t}");
            w.WriteLine("");
            // These field names must match the names used in InitializeComponent exactly, or the
            // emitted class will not compile. All tab page fields are written first, then all user
            // control fields.
            w.WriteLine("\t\tprivate System.Windows.Forms.TabControl tabControl1;");
            for (int i = 0; i < Names.Length; i++)
            {
                w.WriteLine(string.Format("\t\tprivate System.Windows.Forms.TabPage tabPage{0};",i));
            }
            for (int i = 0; i < Names.Length; i++)
            {
                w.WriteLine(string.Format("\t\tprivate {0}.ClassicSample.{1}Ctrl _{1}Ctrl;",l.ProjectNamespace,Names[i]));
            }
            w.WriteLine("\t\tprivate System.Windows.Forms.Label label1;");
            // Closes the class first and then the namespace opened at the top of the output.
            w.WriteLine("\t}");
            w.WriteLine("}");
        }
    }
}
