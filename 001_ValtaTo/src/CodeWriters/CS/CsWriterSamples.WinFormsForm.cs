/*
 * Builds the C# source of a WinForms designer partial class and writes it line by line to outFile,
 * using the fields of the business object's entity. The single method walks the entity's field
 * list several times: to construct controls, to set up search captions and text boxes, to
 * configure grid columns, to place controls in the layout panel, and to declare the fields. Each
 * pass passes the field name through CsPropertyName, so every pass must build identical
 * identifiers or the emitted code will not compile. Whether any field is a primary key decides
 * whether an update button is emitted and whether plain columns stay editable.
 */
#region using statements
using System.Collections.Generic;
using System.Windows.Forms;
using ValtaTo;
using ValtaTo.Common;
using ValtaTo.Interfaces;
using ValtaTo.DataSources.Common;
#endregion

namespace ValtaTo.CodeWriters.CS
{
	public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
	{
		#region WinForm Sample Files

			/// <summary>
			/// Emits a whole partial class with Dispose, InitializeComponent and the control field
			/// declarations. className becomes both the class name and the form's Name. The caller
			/// owns outFile and must pass it open; the method returns nothing and writes only to
			/// it.
			/// </summary>
			private void WriteClassicSampleForm(IGeneralSettings genSet, BusinessObject bizObj, string className, StreamEscapedWriter outFile)
			{
				// Only the linked WinForms project's namespace is read from these settings, and
				// only for the namespace line.
				ILinkedProjectSettings lps = genSet.LinkedProject(LinkedProjectType.Winf);

				// hasPkeys becomes true if at least one field is a primary key. With no key, or no
				// fields at all, it stays false: no update button is generated and every plain
				// column is read-only.
				bool hasPkeys = false;

				// The loop does not stop at the first key; it only sets the flag, so extra
				// iterations change nothing.
				foreach (IEntityField fld in bizObj.DataObject.Entity.Fields)
				{
					if (fld.IsPrimaryKey) hasPkeys = true;
				}


				// The form goes into a ClassicSample sub-namespace; a project namespace of
				// MyApp.Win gives MyApp.Win.ClassicSample.
				outFile.WriteLine(string.Format("namespace {0}.ClassicSample", lps.ProjectNamespace));
				outFile.WriteLine("{");
				outFile.WriteLine(string.Format("\tpartial class {0}", className));
				outFile.WriteLine("\t{");
				// The emitted Dispose releases the components container, which owns bindingSource1
				// because that is constructed with this.components.
				outFile.WriteLine("\t\tprivate System.ComponentModel.IContainer components = null;");
				outFile.WriteLine("");
				outFile.WriteLine("\t\tprotected override void Dispose(bool disposing)");
				outFile.WriteLine("\t\t{");
				outFile.WriteLine("\t\t\tif(disposing && (components != null))");
				outFile.WriteLine("\t\t\t{");
				outFile.WriteLine("\t\t\t\tcomponents.Dispose();");
				outFile.WriteLine("\t\t\t}");
				outFile.WriteLine("\t\t\tbase.Dispose(disposing);");
				outFile.WriteLine("\t\t}");
				outFile.WriteLine("");
				outFile.WriteLine("\t\tprivate void InitializeComponent()");
				outFile.WriteLine("\t\t{");
				outFile.WriteLine("\t\t\tthis.components = new System.ComponentModel.Container();");
				outFile.WriteLine("\t\t\tSystem.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();");
				outFile.WriteLine("\t\t\tthis.resultsBtn = new System.Windows.Forms.Button();");
				// updateBtn is created here, configured, added to Controls and declared as a field
				// under the same hasPkeys test. All four places must keep the same condition or
				// the generated code references an undeclared or unused control.
				if (hasPkeys) outFile.WriteLine("\t\t\tthis.updateBtn = new System.Windows.Forms.Button();");
				outFile.WriteLine("\t\t\tthis.dataGridView1 = new System.Windows.Forms.DataGridView();");
				outFile.WriteLine("\t\t\t");
				// One grid column per field: combo box columns for foreign keys, text box columns
				// otherwise. The field is the property name with a leading underscore, so a
				// property name Total gives _Total.
				foreach (IEntityField fld in bizObj.DataObject.Entity.Fields)
				{
					if (fld.IsForeignKey)
					{
						outFile.WriteLine(string.Format("\t\t\tthis._{0} = new System.Windows.Forms.DataGridViewComboBoxColumn();", CsPropertyName(fld.FieldName)));
					}
					else
					{
						outFile.WriteLine(string.Format("\t\t\tthis._{0} = new System.Windows.Forms.DataGridViewTextBoxColumn();", CsPropertyName(fld.FieldName)));
					}
				}
				outFile.WriteLine("\t\t\t");
				outFile.WriteLine("\t\t\tthis.noUpdateLbl = new System.Windows.Forms.Label();");
				outFile.WriteLine("\t\t\tthis.searchResultsLbl = new System.Windows.Forms.Label();");
				outFile.WriteLine("\t\t\tthis.searchFilterLbl = new System.Windows.Forms.Label();");
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();");
				outFile.WriteLine("\t\t\t");
				// Only fields flagged IsSearchFilterableAndParseableFromInputText get a caption
				// label and a text box; three later loops filter by the same flag.
				foreach (IEntityField fld in bizObj.DataObject.Entity.Fields)
				{
					if (fld.IsSearchFilterableAndParseableFromInputText)
					{
						outFile.WriteLine(string.Format("\t\t\tthis.{0}CaptionLbl = new System.Windows.Forms.Label();", CsPropertyName(fld.FieldName)));
						outFile.WriteLine(string.Format("\t\t\tthis.{0}TxtBx = new System.Windows.Forms.TextBox();", CsPropertyName(fld.FieldName)));
					}
				}
				outFile.WriteLine("\t\t\t");
				outFile.WriteLine("\t\t\tthis.bindingSource1 = new System.Windows.Forms.BindingSource(this.components);");
				// Each BeginInit and SuspendLayout emitted here is matched by an EndInit or
				// ResumeLayout near the end of InitializeComponent, so property setting is
				// batched.
				outFile.WriteLine("\t\t\t((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();");
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.SuspendLayout();");
				outFile.WriteLine("\t\t\t((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).BeginInit();");
				outFile.WriteLine("\t\t\tthis.SuspendLayout();");
				outFile.WriteLine("\t\t\t");

				// An index loop is used so TabIndex comes from the field's position, not from its
				// rank among filterable fields. Filterable fields at positions 0 and 3 get tab
				// indices 1 and 4, leaving gaps for the others.
				for (int i = 0; i < bizObj.DataObject.Entity.Fields.Count; i++)
				{
					IEntityField fld = (IEntityField)bizObj.DataObject.Entity.Fields[i];
					if (fld.IsSearchFilterableAndParseableFromInputText)
					{
						outFile.WriteLine(string.Format("\t\t\tthis.{0}CaptionLbl.AutoSize = true;", CsPropertyName(fld.FieldName)));
						outFile.WriteLine(string.Format("\t\t\tthis.{0}CaptionLbl.Name = \"{0}CaptionLbl\";", CsPropertyName(fld.FieldName)));
						outFile.WriteLine(string.Format("\t\t\tthis.{0}CaptionLbl.Size = new System.Drawing.Size(54, 13);", CsPropertyName(fld.FieldName)));
						outFile.WriteLine(string.Format("\t\t\tthis.{0}CaptionLbl.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);", CsPropertyName(fld.FieldName)));
						// The caption shows the property name itself as its text.
						outFile.WriteLine(string.Format("\t\t\tthis.{0}CaptionLbl.Text = \"{0}\";", CsPropertyName(fld.FieldName)));
						outFile.WriteLine("\t\t\t");
						outFile.WriteLine(string.Format("\t\t\tthis.{0}TxtBx.Name = \"{0}TxtBx\";", CsPropertyName(fld.FieldName)));
						outFile.WriteLine(string.Format("\t\t\tthis.{0}TxtBx.Size = new System.Drawing.Size(141, 20);", CsPropertyName(fld.FieldName)));
						outFile.WriteLine(string.Format("\t\t\tthis.{0}TxtBx.TabIndex = {1};", CsPropertyName(fld.FieldName), (i + 1).ToString()));
						outFile.WriteLine("\t\t\t");
					}
				}

				// searchFilterLbl is the heading of the search panel; SetColumnSpan makes it cover
				// both panel columns in row 0.
				outFile.WriteLine("\t\t\tthis.searchFilterLbl.AutoSize = true;");
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.SetColumnSpan(this.searchFilterLbl, 2);");
				outFile.WriteLine("\t\t\tthis.searchFilterLbl.Font = new System.Drawing.Font(\"Microsoft Sans Serif\", 12.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));");
				outFile.WriteLine("\t\t\tthis.searchFilterLbl.ForeColor = System.Drawing.Color.DimGray;");
				outFile.WriteLine("\t\t\tthis.searchFilterLbl.Name = \"searchFilterLbl\";");
				outFile.WriteLine("\t\t\tthis.searchFilterLbl.Size = new System.Drawing.Size(66, 13);");
				outFile.WriteLine("\t\t\tthis.searchFilterLbl.Text = \"Search Filter [wildcard '%']\";");
				outFile.WriteLine("\t\t\t");
				outFile.WriteLine("\t\t\tthis.noUpdateLbl.AutoSize = true;");
				outFile.WriteLine("\t\t\tthis.noUpdateLbl.Location = new System.Drawing.Point(17, 18);");
				outFile.WriteLine("\t\t\tthis.noUpdateLbl.Name = \"noUpdateLbl\";");
				outFile.WriteLine("\t\t\tthis.noUpdateLbl.Size = new System.Drawing.Size(70, 13);");
				outFile.WriteLine("\t\t\tthis.noUpdateLbl.TabIndex = 5;");
				// noUpdateLbl is always created and added to the form. Only its text depends on
				// hasPkeys, and it is empty when a key exists.
				if (!hasPkeys)
				{
					outFile.WriteLine("\t\t\tthis.noUpdateLbl.Text = \"No primary key is defined in data store, therefore no add/edit/update functionality generated in sample client\";");
				}
				else
				{
					outFile.WriteLine("\t\t\tthis.noUpdateLbl.Text = \"\";");
				}
				outFile.WriteLine("\t\t\t");
				outFile.WriteLine("\t\t\tthis.searchResultsLbl.AutoSize = true;");
				outFile.WriteLine("\t\t\tthis.searchResultsLbl.Font = new System.Drawing.Font(\"Microsoft Sans Serif\", 12.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));");
				outFile.WriteLine("\t\t\tthis.searchResultsLbl.ForeColor = System.Drawing.Color.DimGray;");
				outFile.WriteLine("\t\t\tthis.searchResultsLbl.Location = new System.Drawing.Point(17, 32);");
				outFile.WriteLine("\t\t\tthis.searchResultsLbl.Name = \"searchResultsLbl\";");
				outFile.WriteLine("\t\t\tthis.searchResultsLbl.Size = new System.Drawing.Size(79, 13);");
				outFile.WriteLine("\t\t\tthis.searchResultsLbl.TabIndex = 9;");
				outFile.WriteLine("\t\t\tthis.searchResultsLbl.Text = \"Search Results\";");
				outFile.WriteLine("\t\t\t");
				outFile.WriteLine("\t\t\tthis.resultsBtn.Name = \"resultsBtn\";");
				outFile.WriteLine("\t\t\tthis.resultsBtn.Size = new System.Drawing.Size(141, 23);");
				// Count + 1 puts the results button after every text box, since the highest text
				// box index is Count. With 5 fields the text boxes take 1 to 5, resultsBtn 6,
				// updateBtn 7 and the grid 8.
				outFile.WriteLine(string.Format("\t\t\tthis.resultsBtn.TabIndex = {0};", bizObj.DataObject.Entity.Fields.Count + 1));
				outFile.WriteLine("\t\t\tthis.resultsBtn.Text = \"Search records\";");
				outFile.WriteLine("\t\t\tthis.resultsBtn.UseVisualStyleBackColor = true;");
				outFile.WriteLine("\t\t\t");

				if (hasPkeys)
				{
					// The update button is anchored bottom-right so it follows the form's corner
					// when resized.
					outFile.WriteLine("\t\t\tthis.updateBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));");
					outFile.WriteLine("\t\t\tthis.updateBtn.Location = new System.Drawing.Point(430, 561);");
					outFile.WriteLine("\t\t\tthis.updateBtn.Name = \"updateBtn\";");
					outFile.WriteLine("\t\t\tthis.updateBtn.Size = new System.Drawing.Size(168, 23);");
					outFile.WriteLine(string.Format("\t\t\tthis.updateBtn.TabIndex = {0};", bizObj.DataObject.Entity.Fields.Count + 2));
					outFile.WriteLine("\t\t\tthis.updateBtn.Text = \"Save changes to database\";");
					outFile.WriteLine("\t\t\tthis.updateBtn.UseVisualStyleBackColor = true;");
					outFile.WriteLine("\t\t\t");
				}


				// With AutoGenerateColumns off, the grid shows only the columns added explicitly
				// below, one per field.
				outFile.WriteLine("\t\t\tthis.dataGridView1.AutoGenerateColumns = false;");
				outFile.WriteLine("\t\t\tdataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));");
				outFile.WriteLine("\t\t\tthis.dataGridView1.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;");
				outFile.WriteLine("\t\t\tthis.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));");
				outFile.WriteLine("\t\t\tthis.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;");
				outFile.WriteLine("\t\t\tthis.dataGridView1.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;");
				outFile.WriteLine("\t\t\tthis.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;");
				outFile.WriteLine("\t\t\tthis.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {");

				// Each column reference is followed by a comma, except the last, which closes the
				// array literal and the AddRange call with "});". With three fields the third line
				// ends the statement.
				for (int i = 0; i < bizObj.DataObject.Entity.Fields.Count; i++)
				{
					string fldName = CsPropertyName(((IEntityField)bizObj.DataObject.Entity.Fields[i]).FieldName);
					outFile.WriteLine(string.Format("\t\t\tthis._{0}{1}", fldName, (i == bizObj.DataObject.Entity.Fields.Count - 1) ? "});" : ","));
				}

				outFile.WriteLine("\t\t\tthis.dataGridView1.Location = new System.Drawing.Point(20, 56);");
				outFile.WriteLine("\t\t\tthis.dataGridView1.Name = \"dataGridView1\";");
				outFile.WriteLine("\t\t\tthis.dataGridView1.Size = new System.Drawing.Size(578, 500);");
				outFile.WriteLine(string.Format("\t\t\tthis.dataGridView1.TabIndex = {0};", bizObj.DataObject.Entity.Fields.Count + 3));
				outFile.WriteLine("\t\t\t");


				// DataPropertyName, HeaderText and Name all come from the same property name, so
				// each column binds to the property of that name. Name gets the underscore prefix
				// to match the field.
				foreach (IEntityField fld in bizObj.DataObject.Entity.Fields)
				{
					outFile.WriteLine(string.Format("\t\t\tthis._{0}.DataPropertyName = \"{0}\";", CsPropertyName(fld.FieldName)));
					outFile.WriteLine(string.Format("\t\t\tthis._{0}.HeaderText = \"{0}\";", CsPropertyName(fld.FieldName)));
					outFile.WriteLine(string.Format("\t\t\tthis._{0}.Name = \"_{0}\";", CsPropertyName(fld.FieldName)));

					// Every field gets its own cell style variable, named with the property name,
					// so styles are not shared between columns.
					outFile.WriteLine(string.Format("\t\t\tSystem.Windows.Forms.DataGridViewCellStyle dgvCellStyle{0} = new System.Windows.Forms.DataGridViewCellStyle();", CsPropertyName(fld.FieldName)));
					// The branch order matters. Computed or identity fields are read-only and red
					// on light yellow, even when they are also primary keys. Other key fields stay
					// editable on light yellow. Remaining fields are read-only only when the
					// entity has no primary key.
					if (fld.IsComputed || fld.IsIdentity)
					{
						outFile.WriteLine(string.Format("\t\t\tthis._{0}.ReadOnly = true;", CsPropertyName(fld.FieldName)));
						outFile.WriteLine(string.Format("\t\t\tdgvCellStyle{0}.BackColor = System.Drawing.Color.LightYellow;", CsPropertyName(fld.FieldName)));
						outFile.WriteLine(string.Format("\t\t\tdgvCellStyle{0}.ForeColor = System.Drawing.Color.Red;", CsPropertyName(fld.FieldName)));
						outFile.WriteLine(string.Format("\t\t\tthis._{0}.DefaultCellStyle = dgvCellStyle{0};", CsPropertyName(fld.FieldName)));
					}
					else if (fld.IsPrimaryKey)
					{
						outFile.WriteLine(string.Format("\t\t\tdgvCellStyle{0}.BackColor = System.Drawing.Color.LightYellow;", CsPropertyName(fld.FieldName)));
						outFile.WriteLine(string.Format("\t\t\tdgvCellStyle{0}.ForeColor = System.Drawing.Color.Black;", CsPropertyName(fld.FieldName)));
						outFile.WriteLine(string.Format("\t\t\tthis._{0}.DefaultCellStyle = dgvCellStyle{0};", CsPropertyName(fld.FieldName)));
					}
					else
					{
						if (!hasPkeys)
						{
							outFile.WriteLine(string.Format("\t\t\tthis._{0}.ReadOnly = true;", CsPropertyName(fld.FieldName)));
							outFile.WriteLine(string.Format("\t\t\tdgvCellStyle{0}.ForeColor = System.Drawing.Color.Black;", CsPropertyName(fld.FieldName)));
							outFile.WriteLine(string.Format("\t\t\tthis._{0}.DefaultCellStyle = dgvCellStyle{0};", CsPropertyName(fld.FieldName)));
						}
						else
						{
							outFile.WriteLine(string.Format("\t\t\tdgvCellStyle{0}.ForeColor = System.Drawing.Color.Black;", CsPropertyName(fld.FieldName)));
							outFile.WriteLine(string.Format("\t\t\tthis._{0}.DefaultCellStyle = dgvCellStyle{0};", CsPropertyName(fld.FieldName)));
						}
					}
					outFile.WriteLine("\t\t\t");
				}


				outFile.WriteLine("\t\t\t");
				// The search panel has two equal-width columns: captions in column 0 and text
				// boxes in column 1.
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Bottom)));");
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.BackColor = System.Drawing.Color.WhiteSmoke;");
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.ColumnCount = 2;");
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));");
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));");
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.Controls.Add(this.searchFilterLbl, 0, 0);");


				// lblCtr counts filterable fields placed so far. Rows start at 1 because row 0
				// holds searchFilterLbl, and the results button takes the row after the last pair.
				// With 3 filterable fields the pairs fill rows 1 to 3, the button row 4, and
				// RowCount becomes 5.
				int lblCtr = 0;
				for (int i = 0; i < bizObj.DataObject.Entity.Fields.Count; i++)
				{
					IEntityField fld = (IEntityField)bizObj.DataObject.Entity.Fields[i];
					if (fld.IsSearchFilterableAndParseableFromInputText)
					{
						outFile.WriteLine(string.Format("\t\t\tthis.tableLayoutPanel1.Controls.Add(this.{0}CaptionLbl, 0, {1});", CsPropertyName(fld.FieldName), lblCtr + 1));
						outFile.WriteLine(string.Format("\t\t\tthis.tableLayoutPanel1.Controls.Add(this.{0}TxtBx, 1, {1});", CsPropertyName(fld.FieldName), lblCtr + 1));
						lblCtr++;
					}
				}
				outFile.WriteLine(string.Format("\t\t\tthis.tableLayoutPanel1.Controls.Add(this.resultsBtn, 1, {0});", lblCtr + 1));

				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.Location = new System.Drawing.Point(615, 56);");
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(4, 8, 4, 8);");
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.Name = \"tableLayoutPanel1\";");
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(4);");
				outFile.WriteLine(string.Format("\t\t\tthis.tableLayoutPanel1.RowCount = {0};", lblCtr + 2));
				// One absolute 30-pixel row style is added per row, so the number of styles equals
				// the RowCount written just above.
				for (int i = 0; i < lblCtr + 2; i++)
				{
					outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));");
				}
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.Size = new System.Drawing.Size(300, 500);");
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.TabIndex = 11;");
				outFile.WriteLine("\t\t\t");
				// AutoScaleDimensions and AutoScaleMode are set before the child controls are
				// added to the form.
				outFile.WriteLine("\t\t\tthis.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);");
				outFile.WriteLine("\t\t\tthis.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;");
				outFile.WriteLine("\t\t\tthis.Controls.Add(this.tableLayoutPanel1);");
				outFile.WriteLine("\t\t\tthis.Controls.Add(this.noUpdateLbl);");
				outFile.WriteLine("\t\t\tthis.Controls.Add(this.dataGridView1);");
				outFile.WriteLine("\t\t\tthis.Controls.Add(this.searchResultsLbl);");

				if (hasPkeys)
				{
					outFile.WriteLine("\t\t\tthis.Controls.Add(this.updateBtn);");
				}

				outFile.WriteLine("\t\t\tthis.Name = \"" + className + "\";");
				outFile.WriteLine("\t\t\tthis.Size = new System.Drawing.Size(929, 600);");
				outFile.WriteLine("\t\t\tthis.Name = \"" + className + "\";");
				outFile.WriteLine("\t\t\tthis.Text = \"Code Trigger Sample WinForm\";");
				// The closing calls run after all properties and children are set, so the grid and
				// binding source finish initializing and layout runs once.
				outFile.WriteLine("\t\t\t((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();");
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.ResumeLayout(false);");
				outFile.WriteLine("\t\t\tthis.tableLayoutPanel1.PerformLayout();");
				outFile.WriteLine("\t\t\t((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).EndInit();");
				outFile.WriteLine("\t\t\tthis.ResumeLayout(false);");
				outFile.WriteLine("\t\t\tthis.PerformLayout();");
				outFile.WriteLine("\t\t\t");
				outFile.WriteLine("\t\t}");
				outFile.WriteLine("");
				// The field declarations must cover every this.X member assigned in
				// InitializeComponent, using the same conditions that decided whether each control
				// was created.
				outFile.WriteLine("\t\tprivate System.Windows.Forms.DataGridView dataGridView1;");
				outFile.WriteLine("\t\tprivate System.Windows.Forms.Button resultsBtn;");

				if (hasPkeys)
				{
					outFile.WriteLine("\t\tprivate System.Windows.Forms.Button updateBtn;");
				}
				outFile.WriteLine("\t\t");
				// The declared column type must match the type constructed earlier; both are
				// chosen by IsForeignKey, so a foreign key field is a DataGridViewComboBoxColumn
				// in both places.
				foreach (IEntityField fld in bizObj.DataObject.Entity.Fields)
				{
					if (fld.IsForeignKey)
					{
						outFile.WriteLine(string.Format("\t\tprivate System.Windows.Forms.DataGridViewComboBoxColumn _{0};", CsPropertyName(fld.FieldName)));
					}
					else
					{
						outFile.WriteLine(string.Format("\t\tprivate System.Windows.Forms.DataGridViewTextBoxColumn _{0};", CsPropertyName(fld.FieldName)));
					}
				}
				outFile.WriteLine("\t\t");
				outFile.WriteLine("\t\tprivate System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;");
				// Caption and text box fields are declared only for filterable fields, matching
				// the construction and placement loops.
				foreach (IEntityField fld in bizObj.DataObject.Entity.Fields)
				{
					if (fld.IsSearchFilterableAndParseableFromInputText)
					{
						outFile.WriteLine(string.Format("\t\tprivate System.Windows.Forms.Label {0}CaptionLbl;", CsPropertyName(fld.FieldName)));
						outFile.WriteLine(string.Format("\t\tprivate System.Windows.Forms.TextBox {0}TxtBx;", CsPropertyName(fld.FieldName)));
					}
				}
				outFile.WriteLine("\t\t");
				outFile.WriteLine("\t\tprivate System.Windows.Forms.Label noUpdateLbl;");
				outFile.WriteLine("\t\tprivate System.Windows.Forms.Label searchFilterLbl;");
				outFile.WriteLine("\t\tprivate System.Windows.Forms.Label searchResultsLbl;");
				outFile.WriteLine("\t\tprivate System.Windows.Forms.BindingSource bindingSource1;");
				outFile.WriteLine("\t}");
				outFile.WriteLine("}");
			}
		#endregion
	}
}
