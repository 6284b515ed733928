/*
 * Builds the XAML for a WPF UserControl that lists one business object's records in a DataGrid,
 * with a column of search boxes beside it, and streams that XAML through an XmlWriter wrapped
 * around the caller's StreamEscapedWriter. The method first scans the entity's fields once to
 * learn whether any primary key exists. That flag then decides whether rows can be added or
 * deleted, which columns are read-only, and whether a save button or an explanatory label goes in
 * the bottom row. Every element is opened and closed by hand, so the writer's stack of open
 * elements is the only state, and each WriteStartElement must meet its WriteEndElement in strict
 * nesting order. Field names pass through CsPropertyName from the base class, so bindings and
 * headers use the same property names as the generated C# classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using ValtaTo.Common;
using ValtaTo.CodeWriters.CS;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.CodeWriters.CS
{
	public sealed partial class CsWriterSamples
		: CsWriterBase, IWriterSamples
	{
		/// <summary>
		/// Writes the whole document in one pass; name becomes the last segment of the x:Class
		/// value, so it has to match the code-behind class generated for the same control,
		/// otherwise the XAML and its partial class will not join at build time.
		/// </summary>
		private void WriteSampleClientXaml(IGeneralSettings settings, BusinessObject businessObject, string name, StreamEscapedWriter writer)
		{
			// Becomes true if any field is a primary key; an entity with no fields, or with no key
			// field, leaves it false and produces a read-only sample grid.
			bool HasPrimaryKey = false;

			// The loop does not stop at the first key it finds, so an entity with a composite key
			// still just yields true.
			foreach (var field in businessObject.DataObject.Entity.Fields)
			{
				if (field.IsPrimaryKey)
					HasPrimaryKey = true;
			}

			// The direct casts assume LinkedProject returns these concrete settings types for the
			// Wpf and Wcf kinds; any other type would throw InvalidCastException before a single
			// byte of XAML is written.
			var wpfSettings = (LinkedProjectSettingsWpf)settings.LinkedProject(LinkedProjectType.Wpf);
			var wcfSettings = (LinkedProjectSettingsWcf)settings.LinkedProject(LinkedProjectType.Wcf);

			// Runs before any output is written, so whatever this call does to the Wcf linked
			// project has already happened even if writing the XAML later fails.
			settings.GenerateLinkedProject(LinkedProjectType.Wcf);

			// Disposing the XmlWriter at the end of the using block releases it even when an
			// exception is thrown part-way through, which leaves a truncated document in the
			// underlying writer.
			using (var xmlWriter = new StreamEscapedXmlWriter(writer))
			{
				// Indented formatting only changes whitespace between elements; attribute values
				// and element order are the same either way.
				xmlWriter.Formatting = Formatting.Indented;

				// The root is written without an explicit namespace argument; the xmlns attributes
				// that follow are emitted as plain attribute text, and they supply the default and
				// prefixed namespaces that a XAML reader resolves.
				xmlWriter.WriteStartElement("UserControl");

				// With the namespace "Acme.Wpf" and name "CustomerControl" this yields
				// "Acme.Wpf.ClassicSample.CustomerControl".
				xmlWriter.WriteStartAttribute("x:Class");
				xmlWriter.WriteString(string.Format("{0}.ClassicSample.{1}", wpfSettings.ProjectNamespace, name));
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("xmlns");
				xmlWriter.WriteString("http://schemas.microsoft.com/winfx/2006/xaml/presentation");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("xmlns:x");
				xmlWriter.WriteString("http://schemas.microsoft.com/winfx/2006/xaml");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("xmlns:sys");
				xmlWriter.WriteString("clr-namespace:System;assembly=mscorlib");
				xmlWriter.WriteEndAttribute();

				// The local prefix points at the same ClassicSample CLR namespace used in x:Class,
				// which is where StaticDataProvider and StaticBindings are expected to live.
				xmlWriter.WriteStartAttribute("xmlns:local");
				xmlWriter.WriteString(string.Format("clr-namespace:{0}.ClassicSample", wpfSettings.ProjectNamespace));
				xmlWriter.WriteEndAttribute();

				// Resources must be declared before the layout grid, because the StaticResource
				// references written later are resolved by key when the XAML is loaded.
				xmlWriter.WriteStartElement("UserControl.Resources");

				// Key style for editable primary-key cells: same padding as the other text styles,
				// set apart by a light yellow background.
				xmlWriter.WriteStartElement("Style");
				xmlWriter.WriteStartAttribute("x:Key");
				xmlWriter.WriteString("PrimaryKeyElementStyle");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("TargetType");
				xmlWriter.WriteString("{x:Type TextBlock}");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("Padding");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Value");
				xmlWriter.WriteString("4,4,2,4");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("Background");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Value");
				xmlWriter.WriteString("LightYellow");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("Foreground");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Value");
				xmlWriter.WriteString("Black");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();

				// Style for computed or identity columns, which the column loop also marks
				// read-only; gray background with white text.
				xmlWriter.WriteStartElement("Style");
				xmlWriter.WriteStartAttribute("x:Key");
				xmlWriter.WriteString("NonEditablePrimaryKeyElementStyle");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("TargetType");
				xmlWriter.WriteString("{x:Type TextBlock}");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("Padding");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Value");
				xmlWriter.WriteString("4,4,2,4");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("Background");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Value");
				xmlWriter.WriteString("Gray");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("Foreground");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Value");
				xmlWriter.WriteString("White");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();

				// Display style for ordinary text cells; the padding 4,4,2,4 matches the two key
				// styles so that rows line up across columns.
				xmlWriter.WriteStartElement("Style");
				xmlWriter.WriteStartAttribute("x:Key");
				xmlWriter.WriteString("EditableElementStyle");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("TargetType");
				xmlWriter.WriteString("{x:Type TextBlock}");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("Padding");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Value");
				xmlWriter.WriteString("4,4,2,4");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("Background");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Value");
				xmlWriter.WriteString("White");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("Foreground");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Value");
				xmlWriter.WriteString("Black");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();

				// This style targets TextBox rather than TextBlock, because DataGrid text columns
				// show a TextBox only while a cell is being edited.
				xmlWriter.WriteStartElement("Style");
				xmlWriter.WriteStartAttribute("x:Key");
				xmlWriter.WriteString("EditingElementStyle");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("TargetType");
				xmlWriter.WriteString("{x:Type TextBox}");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("Margin");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Value");
				xmlWriter.WriteString("0,1,0,0");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("Background");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Value");
				xmlWriter.WriteString("White");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("Foreground");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Value");
				xmlWriter.WriteString("Black");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();

				// The template replaces the default button chrome with a bare centered
				// ContentPresenter, so together with zero padding and zero border the button shows
				// only its content; nothing else in this method references this key.
				xmlWriter.WriteStartElement("Style");
				xmlWriter.WriteStartAttribute("x:Key");
				xmlWriter.WriteString("CustomLabelButtonStyle");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("TargetType");
				xmlWriter.WriteString("{x:Type Button}");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("Padding");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Value");
				xmlWriter.WriteString("0");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("BorderThickness");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Value");
				xmlWriter.WriteString("0");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				// The template's value is too complex for an attribute, so it is written as a
				// nested Setter.Value property element.
				xmlWriter.WriteStartElement("Setter");
				xmlWriter.WriteStartAttribute("Property");
				xmlWriter.WriteString("Template");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartElement("Setter.Value");

				xmlWriter.WriteStartElement("ControlTemplate");
				xmlWriter.WriteStartAttribute("TargetType");
				xmlWriter.WriteString("Button");
				xmlWriter.WriteEndAttribute();

				// Closed by the five consecutive WriteEndElement calls below, which unwind in turn
				// ContentPresenter, ControlTemplate, Setter.Value, Setter and Style.
				xmlWriter.WriteStartElement("ContentPresenter");

				xmlWriter.WriteStartAttribute("HorizontalAlignment");
				xmlWriter.WriteString("Center");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("VerticalAlignment");
				xmlWriter.WriteString("Center");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Width");
				xmlWriter.WriteString("Auto");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();

				// Closes the CustomLabelButtonStyle Style element, so the data provider that
				// follows becomes a sibling of the styles inside UserControl.Resources.
				xmlWriter.WriteEndElement();

				// Declares the myStaticDataProvider resource, which exposes the Instance property
				// of StaticBindings.StaticBindings; the foreign-key combo columns bind their item
				// lists through this key.
				xmlWriter.WriteStartElement("local:StaticDataProvider");

				xmlWriter.WriteStartAttribute("x:Key");
				xmlWriter.WriteString("myStaticDataProvider");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("ObjectType");
				xmlWriter.WriteString("{x:Type local:StaticBindings.StaticBindings}");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("PropertyName");
				xmlWriter.WriteString("Instance");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteEndElement();

				// Closes UserControl.Resources; everything after this is visual content.
				xmlWriter.WriteEndElement();

				// Outer layout: a stretching left column for the DataGrid and a fixed 360-unit
				// right column for the search panel.
				xmlWriter.WriteStartElement("Grid");
				xmlWriter.WriteStartAttribute("Margin");
				xmlWriter.WriteString("0,0,0,10");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartElement("Grid.ColumnDefinitions");

				xmlWriter.WriteStartElement("ColumnDefinition");
				xmlWriter.WriteStartAttribute("Width");
				xmlWriter.WriteString("*");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("ColumnDefinition");
				xmlWriter.WriteStartAttribute("Width");
				xmlWriter.WriteString("360");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();

				// Four rows: title (35), subtitle (25), a row with no height attribute that
				// therefore takes the remaining space for the grid, and a 30-unit bottom row for
				// the save button or the no-key notice.
				xmlWriter.WriteStartElement("Grid.RowDefinitions");

				xmlWriter.WriteStartElement("RowDefinition");
				xmlWriter.WriteStartAttribute("Height");
				xmlWriter.WriteString("35");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("RowDefinition");
				xmlWriter.WriteStartAttribute("Height");
				xmlWriter.WriteString("25");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("RowDefinition");
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("RowDefinition");
				xmlWriter.WriteStartAttribute("Height");
				xmlWriter.WriteString("30");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();

				// The title spans both columns and shows the entity name with its prefix stripped,
				// not the raw table name.
				xmlWriter.WriteStartElement("Label");

				xmlWriter.WriteStartAttribute("Grid.Row");
				xmlWriter.WriteString("0");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Grid.Column");
				xmlWriter.WriteString("0");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Grid.ColumnSpan");
				xmlWriter.WriteString("2");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("HorizontalAlignment");
				xmlWriter.WriteString("Left");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("FontSize");
				xmlWriter.WriteString("20");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("FontWeight");
				xmlWriter.WriteString("Bold");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Content");
				xmlWriter.WriteString(string.Format("{0}", businessObject.DataObject.StrippedEntityName));
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Label");

				xmlWriter.WriteStartAttribute("Grid.Row");
				xmlWriter.WriteString("1");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Grid.Column");
				xmlWriter.WriteString("0");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Grid.ColumnSpan");
				xmlWriter.WriteString("2");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Content");
				xmlWriter.WriteString("Search results");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("FontSize");
				xmlWriter.WriteString("14");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Foreground");
				xmlWriter.WriteString("DimGray");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("HorizontalAlignment");
				xmlWriter.WriteString("Left");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteEndElement();

				// The grid sits in row 2, column 0, and gets its rows from a Results property on
				// the DataContext, which this XAML does not set itself.
				xmlWriter.WriteStartElement("DataGrid");

				xmlWriter.WriteStartAttribute("x:Name");
				xmlWriter.WriteString("gridView1");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Grid.Row");
				xmlWriter.WriteString("2");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Grid.Column");
				xmlWriter.WriteString("0");
				xmlWriter.WriteEndAttribute();

				// Automatic column generation is turned off, so only the columns written in the
				// field loop below appear, in field order.
				xmlWriter.WriteStartAttribute("AutoGenerateColumns");
				xmlWriter.WriteString("False");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("HorizontalAlignment");
				xmlWriter.WriteString("Stretch");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("VerticalAlignment");
				xmlWriter.WriteString("Stretch");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("ItemsSource");
				xmlWriter.WriteString("{Binding Results}");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Background");
				xmlWriter.WriteString("White");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("HorizontalGridLinesBrush");
				xmlWriter.WriteString("Silver");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("VerticalGridLinesBrush");
				xmlWriter.WriteString("Silver");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Margin");
				xmlWriter.WriteString("4,4,4,4");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("Padding");
				xmlWriter.WriteString("4,0,4,4");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteStartAttribute("RowHeaderWidth");
				xmlWriter.WriteString("0");
				xmlWriter.WriteEndAttribute();

				// Without a key, adding and deleting rows are switched off at grid level; the
				// per-column read-only flags below finish making the grid non-editable.
				if (!HasPrimaryKey)
				{
					xmlWriter.WriteStartAttribute("CanUserAddRows");
					xmlWriter.WriteString("False");
					xmlWriter.WriteEndAttribute();

					xmlWriter.WriteStartAttribute("CanUserDeleteRows");
					xmlWriter.WriteString("False");
					xmlWriter.WriteEndAttribute();
				}

				// Emits exactly one column per field, in the order the entity lists them.
				xmlWriter.WriteStartElement("DataGrid.Columns");

				foreach (var field in businessObject.DataObject.Entity.Fields)
				{
					// start data column

					if (field.IsForeignKey)
					{
						// A foreign-key field becomes a combo column, so the user picks a related
						// record instead of typing its key value.
						xmlWriter.WriteStartElement("DataGridComboBoxColumn");
					}
					else
					{
						xmlWriter.WriteStartElement("DataGridTextColumn");
					}

					// start and serialize column attributes

					xmlWriter.WriteStartAttribute("Header");
					// The header uses the generated property name, which is also the binding path,
					// so both stay consistent for a given field.
					xmlWriter.WriteString(string.Format("{0}", CsPropertyName(field.FieldName)));
					xmlWriter.WriteEndAttribute();

					xmlWriter.WriteStartAttribute("MinWidth");
					xmlWriter.WriteString("100");
					xmlWriter.WriteEndAttribute();

					if (field.IsForeignKey)
					{
						// The combo shows the referenced entity's display field but stores its key
						// field; SelectedValueBinding then writes that key into this row's own
						// property.
						xmlWriter.WriteStartAttribute("DisplayMemberPath");
						xmlWriter.WriteString(string.Format("{0}", CsPropertyName(field.ForeignKeyReference.PrimaryKeyDisplayField)));
						xmlWriter.WriteEndAttribute();

						xmlWriter.WriteStartAttribute("SelectedValuePath");
						xmlWriter.WriteString(string.Format("{0}", CsPropertyName(field.ForeignKeyReference.PrimaryKeyField)));
						xmlWriter.WriteEndAttribute();

						xmlWriter.WriteStartAttribute("SelectedValueBinding");
						// Doubled braces in the format string become literal braces, so a field
						// whose property name is CustomerId yields {Binding CustomerId,
						// UpdateSourceTrigger=PropertyChanged}.
						xmlWriter.WriteString(string.Format("{{Binding {0}, UpdateSourceTrigger=PropertyChanged}}", CsPropertyName(field.FieldName)));
						xmlWriter.WriteEndAttribute();

						xmlWriter.WriteStartAttribute("ItemsSource");
						// The item list path is the referenced entity's stripped name plus "List";
						// for "Customer" the binding reads CustomerList from the static provider.
						xmlWriter.WriteString(string.Format("{{Binding Source={{StaticResource myStaticDataProvider}}, Path={0}List}}", field.ForeignKeyReference.PrimaryKeyStrippedEntityName));
						xmlWriter.WriteEndAttribute();
					}
					else
					{
						// UpdateSourceTrigger=PropertyChanged pushes each edit to the bound object
						// as the cell value changes, instead of waiting for focus to leave the
						// cell.
						xmlWriter.WriteStartAttribute("Binding");
						xmlWriter.WriteString("{Binding Path=" + CsPropertyName(field.FieldName) + ", UpdateSourceTrigger=PropertyChanged}");
						xmlWriter.WriteEndAttribute();

						// Four outcomes for non-key-reference columns: computed or identity gives
						// read-only and gray; a primary key gives the yellow key style with no
						// editing style; no key in the entity gives read-only with the plain
						// style; otherwise the column gets both the display and editing styles.
						if ((!(field.IsComputed || field.IsIdentity)))
						{
							// Only reached for a key that is neither computed nor identity, such
							// as a natural key entered by the user, so the column stays editable.
							if (field.IsPrimaryKey)
							{
								xmlWriter.WriteStartAttribute("ElementStyle");
								xmlWriter.WriteString("{StaticResource PrimaryKeyElementStyle}");
								xmlWriter.WriteEndAttribute();
							}
							else 
							{
								// In an entity without a key, every ordinary column is read-only,
								// matching the grid-level CanUserAddRows and CanUserDeleteRows
								// settings above.
								if (!HasPrimaryKey)
								{
									xmlWriter.WriteStartAttribute("IsReadOnly");
									xmlWriter.WriteString("True");
									xmlWriter.WriteEndAttribute();

									xmlWriter.WriteStartAttribute("ElementStyle");
									xmlWriter.WriteString("{StaticResource EditableElementStyle}");
									xmlWriter.WriteEndAttribute();
								}
								else
								{
									xmlWriter.WriteStartAttribute("ElementStyle");
									xmlWriter.WriteString("{StaticResource EditableElementStyle}");
									xmlWriter.WriteEndAttribute();

									xmlWriter.WriteStartAttribute("EditingElementStyle");
									xmlWriter.WriteString("{StaticResource EditingElementStyle}");
									xmlWriter.WriteEndAttribute();
								}
							}
						}
						else
						{
							// Computed and identity values come from the data store, so the cell
							// is locked whether or not the field is also the primary key.
							xmlWriter.WriteStartAttribute("IsReadOnly");
							xmlWriter.WriteString("True");
							xmlWriter.WriteEndAttribute();

							xmlWriter.WriteStartAttribute("ElementStyle");
							xmlWriter.WriteString("{StaticResource NonEditablePrimaryKeyElementStyle}");
							xmlWriter.WriteEndAttribute();
						}
					}

					// Closes whichever column element was opened at the top of this iteration,
					// combo or text.
					xmlWriter.WriteEndElement(); // !column
				}

				xmlWriter.WriteEndElement(); // !datagrid.columns

				xmlWriter.WriteEndElement(); // !datagrid

				// The search panel takes column 1 and spans rows 2 and 3, so it runs from the top
				// of the grid area down through the bottom row.
				xmlWriter.WriteStartElement("ScrollViewer");

				xmlWriter.WriteStartAttribute("Grid.Row");
				xmlWriter.WriteString("2");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Grid.Column");
				xmlWriter.WriteString("1");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Grid.RowSpan");
				xmlWriter.WriteString("2");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("VerticalAlignment");
				xmlWriter.WriteString("Stretch");
				xmlWriter.WriteEndAttribute();

				// The inner grid has a 150-unit label column and a 180-unit text box column; its
				// first row holds the search heading.
				xmlWriter.WriteStartElement("Grid");
				xmlWriter.WriteStartAttribute("Margin");
				xmlWriter.WriteString("10,0,0,0");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartElement("Grid.ColumnDefinitions");

				xmlWriter.WriteStartElement("ColumnDefinition");
				xmlWriter.WriteStartAttribute("Width");
				xmlWriter.WriteString("150");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("ColumnDefinition");
				xmlWriter.WriteStartAttribute("Width");
				xmlWriter.WriteString("180");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("Grid.RowDefinitions");

				xmlWriter.WriteStartElement("RowDefinition");
				xmlWriter.WriteStartAttribute("Height");
				xmlWriter.WriteString("35");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				// Adds one 28-unit row for each field that can be filtered from typed text; the
				// label and box loop below must apply the same test so that its row numbers match
				// these definitions.
				for (int i = 0; i < businessObject.DataObject.Entity.Fields.Count; i++)
				{
					var field = businessObject.DataObject.Entity.Fields[i];

					if (field.IsSearchFilterableAndParseableFromInputText)
					{
						xmlWriter.WriteStartElement("RowDefinition");

						xmlWriter.WriteStartAttribute("Height");
						xmlWriter.WriteString("28");
						xmlWriter.WriteEndAttribute();

						xmlWriter.WriteEndElement();
					}
				}

				// The extra last row holds the load button; with three fields of which two are
				// filterable, the rows are 35, 28, 28, 28, and the button lands in row 3.
				xmlWriter.WriteStartElement("RowDefinition");
				xmlWriter.WriteStartAttribute("Height");
				xmlWriter.WriteString("28");
				xmlWriter.WriteEndAttribute();
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();

				// Heading for the filter rows; the text tells the user that '%' acts as the
				// wildcard in search values.
				xmlWriter.WriteStartElement("Label");

				xmlWriter.WriteStartAttribute("Grid.Row");
				xmlWriter.WriteString("0");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Grid.Column");
				xmlWriter.WriteString("0");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Grid.ColumnSpan");
				xmlWriter.WriteString("2");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Content");
				xmlWriter.WriteString("Search Filter [wildcard '%']");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("FontSize");
				xmlWriter.WriteString("14");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Foreground");
				xmlWriter.WriteString("DimGray");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("HorizontalAlignment");
				xmlWriter.WriteString("Left");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteEndElement();

				// Counts the filterable fields written so far; row Count + 1 skips the heading
				// row, so filterable fields go in rows 1, 2, 3 and so on, whatever their position
				// in the full field list.
				var Count = 0;

				foreach (var field in businessObject.DataObject.Entity.Fields)
				{
					// start row

					if (field.IsSearchFilterableAndParseableFromInputText)
					{
						// label

						xmlWriter.WriteStartElement("Label");

						// Label and text box share the same row number, so each filter's caption
						// sits directly beside its input.
						xmlWriter.WriteStartAttribute("Grid.Row");
						xmlWriter.WriteString((Count + 1).ToString());
						xmlWriter.WriteEndAttribute();

						xmlWriter.WriteStartAttribute("Grid.Column");
						xmlWriter.WriteString("0");
						xmlWriter.WriteEndAttribute();

						xmlWriter.WriteStartAttribute("Content");
						xmlWriter.WriteString(CsPropertyName(field.FieldName));
						xmlWriter.WriteEndAttribute();

						xmlWriter.WriteEndElement();

						// search box

						xmlWriter.WriteStartElement("TextBox");

						xmlWriter.WriteStartAttribute("Grid.Row");
						xmlWriter.WriteString((Count + 1).ToString());
						xmlWriter.WriteEndAttribute();

						xmlWriter.WriteStartAttribute("Grid.Column");
						xmlWriter.WriteString("1");
						xmlWriter.WriteEndAttribute();

						xmlWriter.WriteStartAttribute("Text");
						// The box binds two-way to the property of the same name on its
						// DataContext, so typed filter values land on that object.
						xmlWriter.WriteString(string.Format("{{Binding Path={0}, Mode=TwoWay, TargetNullValue={{x:Static sys:String.Empty}}}}", CsPropertyName(field.FieldName)));
						xmlWriter.WriteEndAttribute();

						xmlWriter.WriteStartAttribute("Margin");
						xmlWriter.WriteString("2,2,2,2");
						xmlWriter.WriteEndAttribute();

						xmlWriter.WriteStartAttribute("x:Name");
						// The x:Name is the property name plus "TxtBx", which gives the
						// code-behind a named field for each filter box.
						xmlWriter.WriteString(CsPropertyName(field.FieldName) + "TxtBx");
						xmlWriter.WriteEndAttribute();

						xmlWriter.WriteEndElement();

						// Only filterable fields advance the counter; skipped fields leave no gap
						// in the row numbers.
						Count++;
					} // end can filter

					// end row
				}

				// search button

				xmlWriter.WriteStartElement("Button");

				// After the loop, Count equals the number of filterable fields, so Count + 1 is
				// the extra row added after them; with no filterable fields, the button goes in
				// row 1.
				xmlWriter.WriteStartAttribute("Grid.Row");
				xmlWriter.WriteString((Count + 1).ToString());
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Grid.Column");
				xmlWriter.WriteString("1");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("HorizontalAlignment");
				xmlWriter.WriteString("Right");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("VerticalAlignment");
				xmlWriter.WriteString("Bottom");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Content");
				xmlWriter.WriteString("Load from database");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteStartAttribute("Width");
				xmlWriter.WriteString("150");
				xmlWriter.WriteEndAttribute();

				// resultsBtn is the name the code-behind uses to hook up loading; the button is
				// placed in column 1 of the inner grid, right- and bottom-aligned.
				xmlWriter.WriteStartAttribute("x:Name");
				xmlWriter.WriteString("resultsBtn");
				xmlWriter.WriteEndAttribute();

				xmlWriter.WriteEndElement();

				// The first call closes the inner Grid and the second closes the ScrollViewer,
				// returning to the outer layout grid.
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();

				// The bottom row of the outer grid shows a save button only when a key exists,
				// since updates need one; otherwise a two-column label gives the reason.
				if (HasPrimaryKey)
				{
					// save button

					xmlWriter.WriteStartElement("Button");

					xmlWriter.WriteStartAttribute("Grid.Row");
					xmlWriter.WriteString("3");
					xmlWriter.WriteEndAttribute();

					xmlWriter.WriteStartAttribute("Grid.Column");
					xmlWriter.WriteString("0");
					xmlWriter.WriteEndAttribute();

					xmlWriter.WriteStartAttribute("HorizontalAlignment");
					xmlWriter.WriteString("Right");
					xmlWriter.WriteEndAttribute();

					xmlWriter.WriteStartAttribute("VerticalAlignment");
					xmlWriter.WriteString("Bottom");
					xmlWriter.WriteEndAttribute();

					xmlWriter.WriteStartAttribute("Content");
					xmlWriter.WriteString("Save changes to database");
					xmlWriter.WriteEndAttribute();

					xmlWriter.WriteStartAttribute("Width");
					xmlWriter.WriteString("150");
					xmlWriter.WriteEndAttribute();

					// updateBtn is the name through which code-behind reaches the save button; it
					// sits in row 3, column 0, below the DataGrid.
					xmlWriter.WriteStartAttribute("x:Name");
					xmlWriter.WriteString("updateBtn");
					xmlWriter.WriteEndAttribute();

					xmlWriter.WriteEndElement();
				}
				else
				{
					// error label

					xmlWriter.WriteStartElement("Label");

					xmlWriter.WriteStartAttribute("Grid.Row");
					xmlWriter.WriteString("3");
					xmlWriter.WriteEndAttribute();

					xmlWriter.WriteStartAttribute("Grid.Column");
					xmlWriter.WriteString("0");
					xmlWriter.WriteEndAttribute();

					xmlWriter.WriteStartAttribute("Grid.ColumnSpan");
					xmlWriter.WriteString("2");
					xmlWriter.WriteEndAttribute();

					xmlWriter.WriteStartAttribute("HorizontalAlignment");
					xmlWriter.WriteString("Left");
					xmlWriter.WriteEndAttribute();

					xmlWriter.WriteStartAttribute("Content");
					xmlWriter.WriteString("No primary key is defined in data store, therefore no add/edit/update functionality generated in sample client");
					xmlWriter.WriteEndAttribute();

					xmlWriter.WriteEndElement();
				}

				// Closes the outer Grid, and the next call closes the root UserControl; after
				// these, no element remains open.
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();

				// Close flushes the writer before the using block disposes it, so the full
				// document reaches the underlying writer.
				xmlWriter.Close();
			}
		}
	}
}
