/*
 * Generates the two files of a WPF MVVM sample view for one business object: the XAML markup of a
 * UserControl and its C# code-behind. WriteViewXaml first scans the entity's fields once to learn
 * whether any primary key exists. It then streams the markup top-down: root element and namespace
 * mappings, shared styles, one ObjectDataProvider per distinct foreign-key lookup, and a grid
 * holding a title, a results DataGrid and a filter panel, with one column and one filter row per
 * qualifying field. WriteViewCodeBehind emits the matching partial class; both take the namespace
 * from the Wpf linked-project settings and the class name from FileName, so both must be called
 * with the same FileName.
 */
using ValtaTo.Common;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml;

namespace ValtaTo.CodeWriters.CS
{
    /// <summary>
    /// Provides CS based generation functionality for simple MVVM sample views which use the generated code
    /// as a code sample to consumers for how to consume the generated domain objects.
    /// </summary>
    public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
    {
        /// <summary>
        /// Builds the view markup in one forward pass over an XML writer wrapped around Writer;
        /// every WriteStartElement is paired with a later WriteEndElement, so moving a block means
        /// moving its closing calls too. The entity's field list is walked up to five times: the
        /// primary-key scan, foreign-key resources, grid columns, filter row definitions and filter
        /// controls. The walks keep field order, so filter row N always belongs to the Nth
        /// filterable field. Any exception from settings lookup or writing propagates to the
        /// caller.
        /// </summary>
        private void WriteViewXaml(IGeneralSettings Settings, BusinessObject BusinessObject, string FileName, StreamEscapedWriter Writer)
        {
            // Set once before any output because the answer drives several later choices: whether
            // the grid allows adding and deleting rows, which column styles apply, and whether the
            // closing note label is written.
            bool lPrimaryKeyExists = false;

            // Visits every field, with no early break; one primary-key field anywhere is enough,
            // and an entity with no fields leaves the flag false.
            for (int i = 0; i < BusinessObject.DataObject.Entity.Fields.Count; i++)
            {
                IEntityField lField = BusinessObject.DataObject.Entity.Fields[i];

                if (lField.IsPrimaryKey)
                {
                    lPrimaryKeyExists = true;
                }
            }

            // Only the ProjectNamespace of these settings is read; it becomes the prefix of
            // x:Class and of the vwm and vw namespace mappings, so all three stay consistent.
            LinkedProjectSettingsWpf lLinkedProjectSettings;

            try
            {
                // A direct cast, so if LinkedProject returns settings of another type an
                // InvalidCastException is thrown before anything is written.
                lLinkedProjectSettings = (LinkedProjectSettingsWpf)Settings.LinkedProject(LinkedProjectType.Wpf);

                // The using block disposes the XML writer even when a later step throws.
                using (StreamEscapedXmlWriter lStreamEscapedXmlWriter = new StreamEscapedXmlWriter(Writer))
                {
                    // Indented formatting only affects the layout of the emitted text, not the
                    // meaning of the XAML.
                    lStreamEscapedXmlWriter.Formatting = Formatting.Indented;

                    // Root element; it stays open until the last pair of WriteEndElement calls at
                    // the end of the method.
                    lStreamEscapedXmlWriter.WriteStartElement("UserControl");

                    lStreamEscapedXmlWriter.WriteStartAttribute("x:Class");
                    // Produces {namespace}.MVVMSample.View.{FileName}; the code-behind written by
                    // WriteViewCodeBehind declares exactly this namespace and class name, which is
                    // what ties the markup to its partial class.
                    lStreamEscapedXmlWriter.WriteString(String.Format("{0}.MVVMSample.View.{1}", lLinkedProjectSettings.ProjectNamespace, FileName));
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("xmlns");
                    // Default namespace of WPF presentation elements, so unprefixed names such as
                    // Grid, DataGrid and Style resolve to WPF controls.
                    lStreamEscapedXmlWriter.WriteString("http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("xmlns:x");
                    // The x prefix supplies x:Class, x:Key, x:Name, x:Type and x:Static used
                    // throughout the markup.
                    lStreamEscapedXmlWriter.WriteString("http://schemas.microsoft.com/winfx/2006/xaml");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("xmlns:sys");
                    // The sys prefix is needed by the filter text boxes, whose TargetNullValue
                    // refers to sys:String.Empty.
                    lStreamEscapedXmlWriter.WriteString("clr-namespace:System;assembly=mscorlib");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("xmlns:vwm");
                    // The vwm prefix lets the ObjectDataProvider resources name view-model types,
                    // e.g. {x:Type vwm:RegionViewModel} for a foreign key whose referenced entity
                    // name is Region.
                    lStreamEscapedXmlWriter.WriteString(String.Format("clr-namespace:{0}.MVVMSample.ViewModel", lLinkedProjectSettings.ProjectNamespace));
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("xmlns:vw");
                    // The vw prefix lets the delete button find its enclosing view by type; it
                    // maps to the same namespace that x:Class uses.
                    lStreamEscapedXmlWriter.WriteString(String.Format("clr-namespace:{0}.MVVMSample.View", lLinkedProjectSettings.ProjectNamespace));
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    // Resources are written before the Grid because the columns refer to them with
                    // StaticResource, which WPF resolves only against resources already declared
                    // earlier in the markup.
                    lStreamEscapedXmlWriter.WriteStartElement("UserControl.Resources");
                    // Style for primary-key cells that can still be edited: a pale yellow
                    // TextBlock background marks the key column. Used only for primary-key fields
                    // that are neither computed nor identity.
                    lStreamEscapedXmlWriter.WriteStartElement("Style");

                    lStreamEscapedXmlWriter.WriteStartAttribute("x:Key");
                    lStreamEscapedXmlWriter.WriteString("PrimaryKeyElementStyle");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("TargetType");
                    lStreamEscapedXmlWriter.WriteString("{x:Type TextBlock}");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    lStreamEscapedXmlWriter.WriteString("Padding");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Value");
                    lStreamEscapedXmlWriter.WriteString("4,4,2,4");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    lStreamEscapedXmlWriter.WriteString("Background");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Value");
                    lStreamEscapedXmlWriter.WriteString("LightYellow");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    lStreamEscapedXmlWriter.WriteString("Foreground");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Value");
                    lStreamEscapedXmlWriter.WriteString("Black");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();
                    // The first of these two calls closes the last Setter, the second closes the
                    // Style.
                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Style for cells that must not be edited: gray background with white text.
                    // Applied to every non-foreign-key field that is computed or identity, whether
                    // or not it is a key.
                    lStreamEscapedXmlWriter.WriteStartElement("Style");

                    lStreamEscapedXmlWriter.WriteStartAttribute("x:Key");
                    lStreamEscapedXmlWriter.WriteString("NonEditablePrimaryKeyElementStyle");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("TargetType");
                    lStreamEscapedXmlWriter.WriteString("{x:Type TextBlock}");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    lStreamEscapedXmlWriter.WriteString("Padding");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Value");
                    lStreamEscapedXmlWriter.WriteString("4,4,2,4");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    lStreamEscapedXmlWriter.WriteString("Background");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Value");
                    lStreamEscapedXmlWriter.WriteString("Gray");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    lStreamEscapedXmlWriter.WriteString("Foreground");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Value");
                    lStreamEscapedXmlWriter.WriteString("White");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Display style for ordinary value cells, a plain white TextBlock; the padding
                    // matches the two key styles so all columns line up.
                    lStreamEscapedXmlWriter.WriteStartElement("Style");

                    lStreamEscapedXmlWriter.WriteStartAttribute("x:Key");
                    lStreamEscapedXmlWriter.WriteString("EditableElementStyle");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("TargetType");
                    lStreamEscapedXmlWriter.WriteString("{x:Type TextBlock}");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    lStreamEscapedXmlWriter.WriteString("Padding");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Value");
                    lStreamEscapedXmlWriter.WriteString("4,4,2,4");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    lStreamEscapedXmlWriter.WriteString("Background");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Value");
                    lStreamEscapedXmlWriter.WriteString("White");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    lStreamEscapedXmlWriter.WriteString("Foreground");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Value");
                    lStreamEscapedXmlWriter.WriteString("Black");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Targets TextBox rather than TextBlock because a DataGridTextColumn shows a
                    // TextBlock while displaying and a TextBox while editing; this style is only
                    // attached as EditingElementStyle.
                    lStreamEscapedXmlWriter.WriteStartElement("Style");

                    lStreamEscapedXmlWriter.WriteStartAttribute("x:Key");
                    lStreamEscapedXmlWriter.WriteString("EditingElementStyle");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("TargetType");
                    lStreamEscapedXmlWriter.WriteString("{x:Type TextBox}");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    lStreamEscapedXmlWriter.WriteString("Margin");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Value");
                    lStreamEscapedXmlWriter.WriteString("0,1,0,0");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    lStreamEscapedXmlWriter.WriteString("Background");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Value");
                    lStreamEscapedXmlWriter.WriteString("White");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    lStreamEscapedXmlWriter.WriteString("Foreground");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Value");
                    lStreamEscapedXmlWriter.WriteString("Black");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Strips the button chrome down to its bare content so the delete button in
                    // each row looks like a small label.
                    lStreamEscapedXmlWriter.WriteStartElement("Style");

                    lStreamEscapedXmlWriter.WriteStartAttribute("x:Key");
                    lStreamEscapedXmlWriter.WriteString("CustomLabelButtonStyle");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("TargetType");
                    lStreamEscapedXmlWriter.WriteString("{x:Type Button}");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    lStreamEscapedXmlWriter.WriteString("Padding");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Value");
                    lStreamEscapedXmlWriter.WriteString("0");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    lStreamEscapedXmlWriter.WriteString("BorderThickness");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Value");
                    lStreamEscapedXmlWriter.WriteString("0");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Property");
                    // Template is a complex value, so it is written as a nested Setter.Value
                    // element instead of a Value attribute.
                    lStreamEscapedXmlWriter.WriteString("Template");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartElement("Setter.Value");
                    lStreamEscapedXmlWriter.WriteStartElement("ControlTemplate");

                    lStreamEscapedXmlWriter.WriteStartAttribute("TargetType");
                    lStreamEscapedXmlWriter.WriteString("Button");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    // The template contains only a ContentPresenter, so the button shows its
                    // content (the red X label) with no border or background of its own.
                    lStreamEscapedXmlWriter.WriteStartElement("ContentPresenter");

                    lStreamEscapedXmlWriter.WriteStartAttribute("HorizontalAlignment");
                    lStreamEscapedXmlWriter.WriteString("Center");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("VerticalAlignment");
                    lStreamEscapedXmlWriter.WriteString("Center");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Width");
                    lStreamEscapedXmlWriter.WriteString("Auto");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    // These five calls close, in order, ContentPresenter, ControlTemplate,
                    // Setter.Value, Setter and the CustomLabelButtonStyle Style.
                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Tracks resource keys already written; WPF rejects a resource dictionary with
                    // two entries under the same x:Key, so two foreign keys that share a
                    // PrimaryKeyParameterName must yield one provider only.
                    List<string> lAddedResources = new List<string>(); 

                    // Iterates fields in order, so providers appear in the order their first
                    // foreign key is met; an entity with no foreign keys writes none.
                    for (int i = 0; i < BusinessObject.DataObject.Entity.Fields.Count; i++)
                    {
                        IEntityField lField = BusinessObject.DataObject.Entity.Fields[i];

                        if (lField.IsForeignKey)
                        {
                            // The same "{0}DataProvider" format is rebuilt when the combo-box
                            // column binds its ItemsSource; changing one format without the other
                            // leaves a StaticResource that cannot be found.
                            string lResourceKey = string.Format("{0}DataProvider", lField.ForeignKeyReference.PrimaryKeyParameterName);

                            // A linear Contains check; the list only holds one entry per distinct
                            // foreign-key reference, so it stays small.
                            if(!lAddedResources.Contains(lResourceKey))
                            {
                                lAddedResources.Add(lResourceKey);

                                lStreamEscapedXmlWriter.WriteStartElement("ObjectDataProvider");

                                lStreamEscapedXmlWriter.WriteStartAttribute("x:Key");
                                lStreamEscapedXmlWriter.WriteString(lResourceKey);
                                lStreamEscapedXmlWriter.WriteEndAttribute();

                                lStreamEscapedXmlWriter.WriteStartAttribute("ObjectType");
                                // Doubled braces in the format string are emitted as single
                                // braces, so the attribute text becomes a markup extension such as
                                // {x:Type vwm:RegionViewModel}.
                                lStreamEscapedXmlWriter.WriteString(string.Format("{{x:Type vwm:{0}ViewModel}}", lField.ForeignKeyReference.PrimaryKeyStrippedEntityName));
                                lStreamEscapedXmlWriter.WriteEndAttribute();

                                lStreamEscapedXmlWriter.WriteStartAttribute("MethodName");
                                // The provider calls this method on an instance of the view-model
                                // type above, e.g. GetRegionList for Region, and exposes the
                                // result as the combo box's item list.
                                lStreamEscapedXmlWriter.WriteString(string.Format("Get{0}List", lField.ForeignKeyReference.PrimaryKeyStrippedEntityName));
                                lStreamEscapedXmlWriter.WriteEndAttribute();

                                lStreamEscapedXmlWriter.WriteEndElement();
                            }
                        }
                    }

                    // Closes UserControl.Resources; everything after this point is the visual
                    // content of the control.
                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Outer layout: two columns (a star column for the results and a fixed
                    // 360-wide column for the filter panel) and four rows.
                    lStreamEscapedXmlWriter.WriteStartElement("Grid");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Margin");
                    lStreamEscapedXmlWriter.WriteString("0,0,0,10");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartElement("Grid.ColumnDefinitions");

                    lStreamEscapedXmlWriter.WriteStartElement("ColumnDefinition");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Width");
                    lStreamEscapedXmlWriter.WriteString("*");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Fixed width of the filter side; the inner filter grid below uses 150 + 180 =
                    // 330 plus a left margin of 10, so it fits inside these 360 units.
                    lStreamEscapedXmlWriter.WriteStartElement("ColumnDefinition");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Width");
                    lStreamEscapedXmlWriter.WriteString("360");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Rows in order: title (35), caption (25), results (star), and a bottom row
                    // (25) that holds the no-primary-key note when one is written.
                    lStreamEscapedXmlWriter.WriteStartElement("Grid.RowDefinitions");

                    lStreamEscapedXmlWriter.WriteStartElement("RowDefinition");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Height");
                    lStreamEscapedXmlWriter.WriteString("35");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteStartElement("RowDefinition");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Height");
                    lStreamEscapedXmlWriter.WriteString("25");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    // A RowDefinition with no Height defaults to star sizing in WPF, so this row
                    // takes all remaining space for the DataGrid.
                    lStreamEscapedXmlWriter.WriteStartElement("RowDefinition");
                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteStartElement("RowDefinition");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Height");
                    lStreamEscapedXmlWriter.WriteString("25");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Title label at row 0 spanning both columns; its text comes from a
                    // DisplayName property on whatever DataContext the view is given.
                    lStreamEscapedXmlWriter.WriteStartElement("Label");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Row");
                    lStreamEscapedXmlWriter.WriteString("0");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Column");
                    lStreamEscapedXmlWriter.WriteString("0");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Grid.ColumnSpan");
                    lStreamEscapedXmlWriter.WriteString("2");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("HorizontalAlignment");
                    lStreamEscapedXmlWriter.WriteString("Left");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("FontSize");
                    lStreamEscapedXmlWriter.WriteString("20");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("FontWeight");
                    lStreamEscapedXmlWriter.WriteString("Bold");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Content");
                    lStreamEscapedXmlWriter.WriteString("{Binding DisplayName}");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Caption above the grid at row 1, also spanning both columns.
                    lStreamEscapedXmlWriter.WriteStartElement("Label");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Row");
                    lStreamEscapedXmlWriter.WriteString("1");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Column");
                    lStreamEscapedXmlWriter.WriteString("0");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Grid.ColumnSpan");
                    lStreamEscapedXmlWriter.WriteString("2");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Content");
                    lStreamEscapedXmlWriter.WriteString("Search results");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("FontSize");
                    lStreamEscapedXmlWriter.WriteString("14");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Foreground");
                    lStreamEscapedXmlWriter.WriteString("DimGray");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("HorizontalAlignment");
                    lStreamEscapedXmlWriter.WriteString("Left");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Results grid in row 2, column 0, filling the star column; the filter
                    // ScrollViewer occupies column 1 of the same row.
                    lStreamEscapedXmlWriter.WriteStartElement("DataGrid");

                    lStreamEscapedXmlWriter.WriteStartAttribute("x:Name");
                    lStreamEscapedXmlWriter.WriteString("gridView1");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Row");
                    lStreamEscapedXmlWriter.WriteString("2");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Column");
                    lStreamEscapedXmlWriter.WriteString("0");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("AutoGenerateColumns");
                    // Turning off automatic columns means only the delete column and the per-field
                    // columns written below are shown.
                    lStreamEscapedXmlWriter.WriteString("False");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("HorizontalAlignment");
                    lStreamEscapedXmlWriter.WriteString("Stretch");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("VerticalAlignment");
                    lStreamEscapedXmlWriter.WriteString("Stretch");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("ItemsSource");
                    // Rows come from a Results property on the view's DataContext.
                    lStreamEscapedXmlWriter.WriteString("{Binding Results}");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Background");
                    lStreamEscapedXmlWriter.WriteString("White");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("HorizontalGridLinesBrush");
                    lStreamEscapedXmlWriter.WriteString("Silver");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("VerticalGridLinesBrush");
                    lStreamEscapedXmlWriter.WriteString("Silver");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Margin");
                    lStreamEscapedXmlWriter.WriteString("4,4,4,4");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Padding");
                    lStreamEscapedXmlWriter.WriteString("4,0,4,4");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("RowHeaderWidth");
                    // A zero row-header width hides the row selector strip at the left of each
                    // row.
                    lStreamEscapedXmlWriter.WriteString("0");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    // Without a primary key the grid is limited to viewing: the user can neither
                    // append a new row nor delete rows from the grid itself.
                    if (!lPrimaryKeyExists)
                    {
                        lStreamEscapedXmlWriter.WriteStartAttribute("CanUserAddRows");
                        lStreamEscapedXmlWriter.WriteString("False");
                        lStreamEscapedXmlWriter.WriteEndAttribute();

                        lStreamEscapedXmlWriter.WriteStartAttribute("CanUserDeleteRows");
                        lStreamEscapedXmlWriter.WriteString("False");
                        lStreamEscapedXmlWriter.WriteEndAttribute();
                    }

                    // The first column is a template column holding the per-row delete button; the
                    // field columns follow it.
                    lStreamEscapedXmlWriter.WriteStartElement("DataGrid.Columns");
                    lStreamEscapedXmlWriter.WriteStartElement("DataGridTemplateColumn");

                    lStreamEscapedXmlWriter.WriteStartElement("DataGridTemplateColumn.CellTemplate");
                    lStreamEscapedXmlWriter.WriteStartElement("DataTemplate");
                    lStreamEscapedXmlWriter.WriteStartElement("Button");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Style");
                    // DynamicResource resolves the style at run time, so the key must match the
                    // x:Key given to the button style in the resources.
                    lStreamEscapedXmlWriter.WriteString("{DynamicResource CustomLabelButtonStyle}");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Command");
                    // Inside a cell the DataContext is the row item, so the command is reached by
                    // walking up to the enclosing view (type vw:{FileName}) and reading
                    // DeleteRowCommand from its DataContext. FileName must therefore equal the
                    // class name emitted in x:Class.
                    lStreamEscapedXmlWriter.WriteString(String.Format("{{Binding RelativeSource={{RelativeSource FindAncestor,  AncestorType={{x:Type vw:{0}}}}}, Path=DataContext.DeleteRowCommand}}", FileName));
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("CommandParameter");
                    // Path=. binds the row item itself, so the command receives the object of the
                    // row whose button was pressed.
                    lStreamEscapedXmlWriter.WriteString("{Binding Path=.}");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    // The button's only content is a small red bold italic "X" label, centred in
                    // the cell.
                    lStreamEscapedXmlWriter.WriteStartElement("Label");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Content");
                    lStreamEscapedXmlWriter.WriteString("X");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("FontSize");
                    lStreamEscapedXmlWriter.WriteString("8");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Padding");
                    lStreamEscapedXmlWriter.WriteString("0");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("FontWeight");
                    lStreamEscapedXmlWriter.WriteString("Bold");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Foreground");
                    lStreamEscapedXmlWriter.WriteString("Red");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("FontStyle");
                    lStreamEscapedXmlWriter.WriteString("Italic");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Margin");
                    lStreamEscapedXmlWriter.WriteString("0");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("HorizontalAlignment");
                    lStreamEscapedXmlWriter.WriteString("Center");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("VerticalAlignment");
                    lStreamEscapedXmlWriter.WriteString("Center");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    // These five calls close, in order, Label, Button, DataTemplate,
                    // DataGridTemplateColumn.CellTemplate and DataGridTemplateColumn.
                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();

                    // One column per field, in field order; a foreign-key field becomes a
                    // combo-box column, every other field a text column.
                    for (int i = 0; i < BusinessObject.DataObject.Entity.Fields.Count; i++)
                    {
                        IEntityField lField = BusinessObject.DataObject.Entity.Fields[i];

                        if (lField.IsForeignKey)
                        {
                            lStreamEscapedXmlWriter.WriteStartElement("DataGridComboBoxColumn");
                        }
                        else
                        {
                            lStreamEscapedXmlWriter.WriteStartElement("DataGridTextColumn");
                        }

                        lStreamEscapedXmlWriter.WriteStartAttribute("Header");
                        // The header and every binding path pass the field name through
                        // CsPropertyName, so headers, bindings and filter paths all refer to the
                        // same property name.
                        lStreamEscapedXmlWriter.WriteString(string.Format("{0}", CsPropertyName(lField.FieldName)));
                        lStreamEscapedXmlWriter.WriteEndAttribute();

                        lStreamEscapedXmlWriter.WriteStartAttribute("MinWidth");
                        lStreamEscapedXmlWriter.WriteString("100");
                        lStreamEscapedXmlWriter.WriteEndAttribute();

                        // Foreign-key columns take a separate path: they get lookup bindings and
                        // never receive IsReadOnly or any of the text styles chosen below.
                        if (lField.IsForeignKey)
                        {
                            lStreamEscapedXmlWriter.WriteStartAttribute("ItemsSource");
                            // Reads the ObjectDataProvider declared in the resources under the
                            // same key; e.g. a PrimaryKeyParameterName of RegionId gives {Binding
                            // Source={StaticResource RegionIdDataProvider}}.
                            lStreamEscapedXmlWriter.WriteString(string.Format("{{Binding Source={{StaticResource {0}DataProvider}}}}", lField.ForeignKeyReference.PrimaryKeyParameterName));
                            lStreamEscapedXmlWriter.WriteEndAttribute();

                            lStreamEscapedXmlWriter.WriteStartAttribute("DisplayMemberPath");
                            // Each combo entry shows the referenced entity's display field as
                            // text.
                            lStreamEscapedXmlWriter.WriteString(string.Format("{0}", CsPropertyName(lField.ForeignKeyReference.PrimaryKeyDisplayField)));
                            lStreamEscapedXmlWriter.WriteEndAttribute();

                            lStreamEscapedXmlWriter.WriteStartAttribute("SelectedValuePath");
                            // The value stored for a selection is the referenced entity's key
                            // field, so it matches what the row's foreign-key property holds.
                            lStreamEscapedXmlWriter.WriteString(string.Format("{0}", CsPropertyName(lField.ForeignKeyReference.PrimaryKeyField)));
                            lStreamEscapedXmlWriter.WriteEndAttribute();

                            lStreamEscapedXmlWriter.WriteStartAttribute("SelectedValueBinding");
                            // Binds the selected key to the row's foreign-key property;
                            // PropertyChanged pushes a new choice to the row object right away
                            // instead of waiting for the cell to lose focus.
                            lStreamEscapedXmlWriter.WriteString(string.Format("{{Binding {0}, UpdateSourceTrigger=PropertyChanged}}", CsPropertyName(lField.FieldName)));
                            lStreamEscapedXmlWriter.WriteEndAttribute();
                        }
                        else
                        {
                            // Two-way by default for an editable DataGrid text column;
                            // PropertyChanged writes each edit back to the row object at once.
                            lStreamEscapedXmlWriter.WriteStartAttribute("Binding");
                            lStreamEscapedXmlWriter.WriteString(string.Format("{{Binding Path={0}, UpdateSourceTrigger=PropertyChanged}}", CsPropertyName(lField.FieldName)));
                            lStreamEscapedXmlWriter.WriteEndAttribute();

                            // Computed and identity fields always go to the read-only branch, even
                            // when they are also the primary key.
                            if (!lField.IsComputed && !lField.IsIdentity)
                            {
                                // Primary-key fields that are neither computed nor identity keep
                                // the editable key style and no IsReadOnly, so a user can enter a
                                // key for a new row.
                                if (lField.IsPrimaryKey)
                                {
                                    lStreamEscapedXmlWriter.WriteStartAttribute("ElementStyle");
                                    lStreamEscapedXmlWriter.WriteString("{StaticResource PrimaryKeyElementStyle}");
                                    lStreamEscapedXmlWriter.WriteEndAttribute();
                                }
                                else
                                {
                                    // This branch is reached only when the entity has no primary
                                    // key at all.
                                    if (!lPrimaryKeyExists)
                                    {
                                        // Without a primary key, value columns are read-only and
                                        // get only the display style, with no editing style.
                                        lStreamEscapedXmlWriter.WriteStartAttribute("IsReadOnly");
                                        lStreamEscapedXmlWriter.WriteString("True");
                                        lStreamEscapedXmlWriter.WriteEndAttribute();

                                        lStreamEscapedXmlWriter.WriteStartAttribute("ElementStyle");
                                        lStreamEscapedXmlWriter.WriteString("{StaticResource EditableElementStyle}");
                                        lStreamEscapedXmlWriter.WriteEndAttribute();
                                    }
                                    else
                                    {
                                        // With a primary key, value columns are editable:
                                        // EditableElementStyle for display and EditingElementStyle
                                        // for the TextBox shown while editing.
                                        lStreamEscapedXmlWriter.WriteStartAttribute("ElementStyle");
                                        lStreamEscapedXmlWriter.WriteString("{StaticResource EditableElementStyle}");
                                        lStreamEscapedXmlWriter.WriteEndAttribute();

                                        lStreamEscapedXmlWriter.WriteStartAttribute("EditingElementStyle");
                                        lStreamEscapedXmlWriter.WriteString("{StaticResource EditingElementStyle}");
                                        lStreamEscapedXmlWriter.WriteEndAttribute();
                                    }
                                }
                            }
                            else
                            {
                                // Computed or identity fields are shown but never edited, using
                                // the gray style regardless of key status. E.g. an identity key
                                // column ends up IsReadOnly with
                                // NonEditablePrimaryKeyElementStyle, not PrimaryKeyElementStyle.
                                lStreamEscapedXmlWriter.WriteStartAttribute("IsReadOnly");
                                lStreamEscapedXmlWriter.WriteString("True");
                                lStreamEscapedXmlWriter.WriteEndAttribute();

                                lStreamEscapedXmlWriter.WriteStartAttribute("ElementStyle");
                                lStreamEscapedXmlWriter.WriteString("{StaticResource NonEditablePrimaryKeyElementStyle}");
                                lStreamEscapedXmlWriter.WriteEndAttribute();
                            }
                        }

                        // Closes whichever column element was opened for this field, combo or
                        // text.
                        lStreamEscapedXmlWriter.WriteEndElement();
                    }

                    // The first call closes DataGrid.Columns, the second closes the DataGrid.
                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Filter panel in the fixed right-hand column, spanning rows 2 and 3 so it
                    // runs beside the grid down to the bottom of the view; scrolls when there are
                    // more filters than fit.
                    lStreamEscapedXmlWriter.WriteStartElement("ScrollViewer");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Row");
                    lStreamEscapedXmlWriter.WriteString("2");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Column");
                    lStreamEscapedXmlWriter.WriteString("1");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Grid.RowSpan");
                    lStreamEscapedXmlWriter.WriteString("2");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("VerticalAlignment");
                    lStreamEscapedXmlWriter.WriteString("Stretch");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    // Inner grid with a label column (150) and an input column (180); row 0 is its
                    // heading and rows 1..N hold the filters.
                    lStreamEscapedXmlWriter.WriteStartElement("Grid");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Margin");
                    lStreamEscapedXmlWriter.WriteString("10,0,0,0");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartElement("Grid.ColumnDefinitions");

                    lStreamEscapedXmlWriter.WriteStartElement("ColumnDefinition");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Width");
                    lStreamEscapedXmlWriter.WriteString("150");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    lStreamEscapedXmlWriter.WriteStartElement("ColumnDefinition");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Width");
                    lStreamEscapedXmlWriter.WriteString("180");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Row definitions are written before the controls and must equal in number 1
                    // plus the count of filterable fields, otherwise the Grid.Row values set below
                    // point past the last row.
                    lStreamEscapedXmlWriter.WriteStartElement("Grid.RowDefinitions");

                    lStreamEscapedXmlWriter.WriteStartElement("RowDefinition");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Height");
                    lStreamEscapedXmlWriter.WriteString("35");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Counts filterable fields with the same test used when writing the filter
                    // controls; the two loops must keep the same condition so rows and controls
                    // stay in step.
                    for (int i = 0; i < BusinessObject.DataObject.Entity.Fields.Count; i++)
                    {
                        IEntityField lField = BusinessObject.DataObject.Entity.Fields[i];

                        // Fields that fail this test get neither a filter row nor a filter
                        // control; an entity with none leaves only the 35-high heading row.
                        if (lField.IsSearchFilterableAndParseableFromInputText)
                        {
                            lStreamEscapedXmlWriter.WriteStartElement("RowDefinition");

                            lStreamEscapedXmlWriter.WriteStartAttribute("Height");
                            lStreamEscapedXmlWriter.WriteString("28");
                            lStreamEscapedXmlWriter.WriteEndAttribute();

                            lStreamEscapedXmlWriter.WriteEndElement();
                        }
                    }

                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Heading label in row 0 of the filter grid, spanning both of its columns.
                    lStreamEscapedXmlWriter.WriteStartElement("Label");

                    lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Row");
                    lStreamEscapedXmlWriter.WriteString("0");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Column");
                    lStreamEscapedXmlWriter.WriteString("0");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Grid.ColumnSpan");
                    lStreamEscapedXmlWriter.WriteString("2");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Content");
                    lStreamEscapedXmlWriter.WriteString("Search Filter [wildcard '%']");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("FontSize");
                    lStreamEscapedXmlWriter.WriteString("14");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("Foreground");
                    lStreamEscapedXmlWriter.WriteString("DimGray");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteStartAttribute("HorizontalAlignment");
                    lStreamEscapedXmlWriter.WriteString("Left");
                    lStreamEscapedXmlWriter.WriteEndAttribute();

                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Starts at 0 and is incremented before use, so the first filter lands in row
                    // 1, just under the heading. E.g. fields A (filterable), B (not), C
                    // (filterable) give rows 1 and 2, with B skipped.
                    int lFilterRow = 0;

                    for (int i = 0; i < BusinessObject.DataObject.Entity.Fields.Count; i++)
                    {
                        IEntityField lField = BusinessObject.DataObject.Entity.Fields[i];

                        if (lField.IsSearchFilterableAndParseableFromInputText)
                        {
                            lFilterRow++;

                            lStreamEscapedXmlWriter.WriteStartElement("Label");

                            lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Row");
                            // The label and the text box share this row number, so each filter
                            // label sits beside its own input.
                            lStreamEscapedXmlWriter.WriteString(lFilterRow.ToString());
                            lStreamEscapedXmlWriter.WriteEndAttribute();

                            lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Column");
                            lStreamEscapedXmlWriter.WriteString("0");
                            lStreamEscapedXmlWriter.WriteEndAttribute();

                            lStreamEscapedXmlWriter.WriteStartAttribute("Content");
                            // The label shows the same converted property name used in the column
                            // header and the filter binding.
                            lStreamEscapedXmlWriter.WriteString(CsPropertyName(lField.FieldName));
                            lStreamEscapedXmlWriter.WriteEndAttribute();

                            lStreamEscapedXmlWriter.WriteEndElement();

                            lStreamEscapedXmlWriter.WriteStartElement("TextBox");

                            lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Row");
                            lStreamEscapedXmlWriter.WriteString(lFilterRow.ToString());
                            lStreamEscapedXmlWriter.WriteEndAttribute();

                            lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Column");
                            lStreamEscapedXmlWriter.WriteString("1");
                            lStreamEscapedXmlWriter.WriteEndAttribute();

                            lStreamEscapedXmlWriter.WriteStartAttribute("Text");
                            // Binds to the matching property of a Filter object on the
                            // DataContext. TwoWay with PropertyChanged updates the filter on every
                            // keystroke, and TargetNullValue shows a null filter value as an empty
                            // box through the sys mapping declared at the root.
                            lStreamEscapedXmlWriter.WriteString(string.Format("{{Binding Path=Filter.{0}, Mode=TwoWay, TargetNullValue={{x:Static sys:String.Empty}}, UpdateSourceTrigger=PropertyChanged}}", CsPropertyName(lField.FieldName)));
                            lStreamEscapedXmlWriter.WriteEndAttribute();

                            lStreamEscapedXmlWriter.WriteStartAttribute("Margin");
                            lStreamEscapedXmlWriter.WriteString("2,2,2,2");
                            lStreamEscapedXmlWriter.WriteEndAttribute();

                            lStreamEscapedXmlWriter.WriteEndElement();
                        }
                    }

                    // The first call closes the inner filter Grid, the second closes the
                    // ScrollViewer.
                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Written last inside the outer grid, so it is drawn over anything already
                    // placed in row 3; it appears only when the first scan found no primary key.
                    if (!lPrimaryKeyExists)
                    {
                        lStreamEscapedXmlWriter.WriteStartElement("Label");

                        lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Row");
                        // Bottom row of the outer grid, starting in column 0 and spanning both
                        // columns.
                        lStreamEscapedXmlWriter.WriteString("3");
                        lStreamEscapedXmlWriter.WriteEndAttribute();

                        lStreamEscapedXmlWriter.WriteStartAttribute("Grid.Column");
                        lStreamEscapedXmlWriter.WriteString("0");
                        lStreamEscapedXmlWriter.WriteEndAttribute();

                        lStreamEscapedXmlWriter.WriteStartAttribute("Grid.ColumnSpan");
                        lStreamEscapedXmlWriter.WriteString("2");
                        lStreamEscapedXmlWriter.WriteEndAttribute();

                        lStreamEscapedXmlWriter.WriteStartAttribute("HorizontalAlignment");
                        lStreamEscapedXmlWriter.WriteString("Left");
                        lStreamEscapedXmlWriter.WriteEndAttribute();

                        lStreamEscapedXmlWriter.WriteStartAttribute("Content");
                        lStreamEscapedXmlWriter.WriteString("No primary key is defined in data store, therefore no add/edit/update functionality generated in sample client");
                        lStreamEscapedXmlWriter.WriteEndAttribute();

                        lStreamEscapedXmlWriter.WriteEndElement();
                    }

                    // The first call closes the outer Grid, the second closes the root
                    // UserControl, ending the document.
                    lStreamEscapedXmlWriter.WriteEndElement();
                    lStreamEscapedXmlWriter.WriteEndElement();

                    // Every element has already been ended, so closing here finishes output before
                    // the using block disposes the XML writer.
                    lStreamEscapedXmlWriter.Close();
                }
            }
            catch
            {
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers see the failing call.
                throw;
            }
        }

        /// <summary>
        /// Writes the C# partial class that pairs with the markup; its namespace and class name
        /// must reproduce the x:Class value built in WriteViewXaml from the same settings and
        /// FileName.
        /// </summary>
        private void WriteViewCodeBehind(IGeneralSettings Settings, string FileName, StreamEscapedWriter Writer)
        {
            // The shared header from _writeCsCompanyComment is written first, so it sits above the
            // using directive.
            _writeCsCompanyComment(Writer);

            // Same direct cast as in WriteViewXaml; settings of another type throw here after the
            // header has already been written.
            LinkedProjectSettingsWpf lLinkedProjectSettings = (LinkedProjectSettingsWpf)Settings.LinkedProject(LinkedProjectType.Wpf);

            // Only System.Windows.Controls is imported, which is all the UserControl base class
            // needs.
            Writer.WriteLine("using System.Windows.Controls;");
            // Matches the namespace prefix of x:Class, {namespace}.MVVMSample.View, so the two
            // partial halves compile into one class.
            Writer.WriteLine(string.Format("namespace {0}.MVVMSample.View", lLinkedProjectSettings.ProjectNamespace));
            Writer.WriteLine("{");
            // Declared partial because WPF's build generates the other half of this class from the
            // markup, including InitializeComponent.
            Writer.WriteLine(string.Format("\tpublic partial class {0} : UserControl", FileName));
            Writer.WriteLine("\t{");
            // The two comment lines are emitted verbatim into the generated class as text,
            // tab-indented to class-body depth.
            Writer.WriteLine("\t\t/*This class contains basic sample UI code, to illustrate usage of the CodeTrigger generated domain objects. Replace this UI layer with your own code*/");
            Writer.WriteLine("\t\t/*WARNING - This class was generated by CodeTrigger. Changes to this file may cause incorrect behaviour and will be lost when the code is regenerated*/");
            // A parameterless constructor is required for the view to be created from markup or by
            // the WPF designer.
            Writer.WriteLine(string.Format("\t\tpublic {0}()", FileName));
            Writer.WriteLine("\t\t{");
            // InitializeComponent loads the compiled markup and builds the control tree declared
            // by WriteViewXaml.
            Writer.WriteLine("\t\t\tInitializeComponent();");
            Writer.WriteLine("\t\t}");
            Writer.WriteLine("\t}");
            Writer.WriteLine("}");
            // Writes a final empty line so the generated file ends with a line break after the
            // closing brace.
            Writer.WriteLine("");
        }
    }
}
