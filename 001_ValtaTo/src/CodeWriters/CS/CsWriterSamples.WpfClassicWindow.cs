/*
 * Produces a sample WPF window for a generated project in two matching parts: XAML markup and a C#
 * code-behind partial class, each written to a StreamEscapedWriter. Both parts name the class
 * {ProjectNamespace}.ClassicSample.{name}, which lets WPF join them into one class. The markup
 * holds a header label and a TabControl named _tabCtrl with one tab per code container. The
 * code-behind refers to _tabCtrl, maximizes the window, and clears a tab's records when the user
 * switches to it.
 */
using ValtaTo.Interfaces;
using System;
using ValtaTo.Common;
using System.Xml;

namespace ValtaTo.CodeWriters.CS
{
	public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
	{
		/// <summary>
		/// Writes the window markup. For codeContainers {"Customer","Order"} it emits two TabItems
		/// headed Customer and Order, holding local:CustomerCtrl named _CustomerCtrl and
		/// local:OrderCtrl named _OrderCtrl. An empty array gives a TabControl with no tabs. Each
		/// container string becomes part of an element name, so it must be a valid XML name.
		/// </summary>
		private void WriteWpfXamlWindow(IGeneralSettings settings, String name, StreamEscapedWriter writer, String[] codeContainers)
		{
			try
			{
				// The cast throws InvalidCastException if the Wpf entry is not a
				// LinkedProjectSettingsWpf.
				LinkedProjectSettingsWpf wpf = (LinkedProjectSettingsWpf)settings.LinkedProject(LinkedProjectType.Wpf);
				LinkedProjectSettingsWcf wcf = (LinkedProjectSettingsWcf)settings.LinkedProject(LinkedProjectType.Wcf);
				settings.GenerateLinkedProject(LinkedProjectType.Wcf);

				// The using block disposes the XML writer even if a write throws partway through
				// the document.
				using (StreamEscapedXmlWriter xnw = new StreamEscapedXmlWriter(writer))
				{
					xnw.Formatting = Formatting.Indented;
					xnw.WriteStartElement("Window");
						xnw.WriteStartAttribute("x:Class");
						// This must match the namespace and class that WriteSampleCodeFile emits,
						// or the XAML and the code-behind will not compile as one class.
						xnw.WriteString(String.Format("{0}.ClassicSample.{1}", wpf.ProjectNamespace, name));
						xnw.WriteEndAttribute();
						xnw.WriteStartAttribute("xmlns");
						xnw.WriteString("http://schemas.microsoft.com/winfx/2006/xaml/presentation");
						xnw.WriteEndAttribute();
						xnw.WriteStartAttribute("xmlns:x");
						xnw.WriteString("http://schemas.microsoft.com/winfx/2006/xaml");
						xnw.WriteEndAttribute();
						xnw.WriteStartAttribute("xmlns:local");
						// The local prefix maps to the same ClassicSample namespace, so the
						// local:{s}Ctrl elements below resolve to controls declared there.
						xnw.WriteString(String.Format("clr-namespace:{0}", wpf.ProjectNamespace + ".ClassicSample"));
						xnw.WriteEndAttribute();
						xnw.WriteStartAttribute("Title");
						xnw.WriteString("Code Trigger Sample WPF Client");
						xnw.WriteEndAttribute();
						xnw.WriteStartAttribute("Height");
						xnw.WriteString("550");
						xnw.WriteEndAttribute();
						xnw.WriteStartAttribute("Width");
						xnw.WriteString("720");
						xnw.WriteEndAttribute();
						xnw.WriteStartElement("Grid");
							xnw.WriteStartAttribute("Background");
							xnw.WriteString("LightGray");
							xnw.WriteEndAttribute();
							// The first row is a fixed 50 units high for the title label, and the
							// star row gives all the remaining height to the tab control.
							xnw.WriteStartElement("Grid.RowDefinitions");
								xnw.WriteStartElement("RowDefinition");
								xnw.WriteStartAttribute("Height");
								xnw.WriteString("50");
								xnw.WriteEndAttribute();
								xnw.WriteEndElement();//gridrowdef
								xnw.WriteStartElement("RowDefinition");
								xnw.WriteStartAttribute("Height");
								xnw.WriteString("*");
								xnw.WriteEndAttribute();
								xnw.WriteEndElement();//gridrowdef
							xnw.WriteEndElement();//grid.rows
							xnw.WriteStartElement("Label");
							xnw.WriteStartAttribute("Grid.Row");
							xnw.WriteString("0");
							xnw.WriteEndAttribute();
							xnw.WriteStartAttribute("Content");
							xnw.WriteString("CodeTrigger Sample - WPF Client");
							xnw.WriteEndAttribute();
							xnw.WriteStartAttribute("FontSize");
							xnw.WriteString("24");
							xnw.WriteEndAttribute();
							xnw.WriteStartAttribute("HorizontalAlignment");
							xnw.WriteString("Stretch");
							xnw.WriteEndAttribute();
							xnw.WriteStartAttribute("VerticalAlignment");
							xnw.WriteString("Stretch");
							xnw.WriteEndAttribute();
							xnw.WriteStartAttribute("Background");
							xnw.WriteString("Gray");
							xnw.WriteEndAttribute();
							xnw.WriteEndElement();//label
							xnw.WriteStartElement("TabControl");
							xnw.WriteStartAttribute("Grid.Row");
							xnw.WriteString("1");
							xnw.WriteEndAttribute();
							// The generated constructor and selection handler reach the tab
							// control through this name, so the two must stay in step.
							xnw.WriteStartAttribute("x:Name");
							xnw.WriteString("_tabCtrl");
							xnw.WriteEndAttribute();
							foreach (string s in codeContainers)
							{
								xnw.WriteStartElement("TabItem");
								xnw.WriteStartAttribute("Header");
								xnw.WriteString(s);
								xnw.WriteEndAttribute();
								xnw.WriteStartAttribute("HorizontalContentAlignment");
								xnw.WriteString("Stretch");
								xnw.WriteEndAttribute();
								// Builds the element name by joining strings: "Order" becomes
								// local:OrderCtrl, so a control class with that name must exist in
								// the local namespace.
								xnw.WriteStartElement("local:"+s+"Ctrl");
								xnw.WriteStartAttribute("HorizontalAlignment");
								xnw.WriteString("Stretch");
								xnw.WriteEndAttribute();
								xnw.WriteStartAttribute("VerticalAlignment");
								xnw.WriteString("Stretch");
								xnw.WriteEndAttribute();
								xnw.WriteStartAttribute("x:Name");
								xnw.WriteString("_"+s+"Ctrl");
								xnw.WriteEndAttribute();
								xnw.WriteEndElement();//local
								xnw.WriteEndElement();//tabitem
							}
							// The end calls close TabControl, Grid and Window, the reverse of the
							// order they were opened in, so the nesting stays balanced.
							xnw.WriteEndElement();//tab control
						xnw.WriteEndElement();//grid
					xnw.WriteEndElement();//window
					xnw.Close();
				}
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Writes the code-behind partial class that pairs with the markup from WriteWpfXamlWindow,
		/// using the same name and the same namespace.
		/// </summary>
		private void WriteSampleCodeFile(IGeneralSettings settings, String name, StreamEscapedWriter writer, String[] codeContainers)
		{
			_writeCsCompanyComment(writer);
			LinkedProjectSettingsWpf wpf = (LinkedProjectSettingsWpf)settings.LinkedProject(LinkedProjectType.Wpf);
			LinkedProjectSettingsWcf wcf = (LinkedProjectSettingsWcf)settings.LinkedProject(LinkedProjectType.Wcf);
			// When this flag is true the sample imports the ServiceReference1 namespace, and
			// otherwise it imports the project namespace directly.
			bool silverlight = settings.GenerateLinkedProject(LinkedProjectType.Wcf);

			writer.WriteLine("using System;");
			writer.WriteLine("using System.Collections.Generic;");
			writer.WriteLine("using System.Text;");
			writer.WriteLine("using System.Windows;");
			writer.WriteLine("using System.Windows.Controls;");
			writer.WriteLine("using System.Windows.Input;");
			if (!silverlight)
			{
				writer.WriteLine(String.Format("using {0};", wpf.ProjectNamespace));
			}
			else
				writer.WriteLine(String.Format("using {0}.ServiceReference1;", wpf.ProjectNamespace));
			writer.WriteLine("");
			// The namespace must equal the one in the markup's x:Class and local prefix.
			writer.WriteLine(String.Format("namespace {0}.ClassicSample", wpf.ProjectNamespace));
			writer.WriteLine("{");
			writer.WriteLine(String.Format("	/* To demonstrate this sample functionality, copy the following two lines " ));
			writer.WriteLine(String.Format("	*  into the constructor of the MainWindow class in your WPF application"));
			writer.WriteLine(String.Format("	*  after the 'InitializeComponent();' line"));
			writer.WriteLine(String.Format("	*  {0}.ClassicSample.{1} sampleForm = new {0}.ClassicSample.{1}();", wpf.ProjectNamespace, name));
			writer.WriteLine(String.Format("	*  sampleForm.ShowDialog();"));
			writer.WriteLine(String.Format("	*  "));
			writer.WriteLine(String.Format("	*  (Also, if you have not selected 'AutoScripting', remember to run the generated SQL Stored Procedure script against the database)"));
			writer.WriteLine(String.Format("	*  (For help with the samples, please see http://www.codegen-samples.example/samples/)"));
			writer.WriteLine(String.Format("	***************************************************************************************/"));
			// The class is declared partial because the XAML compiler generates the other half,
			// which includes InitializeComponent and the _tabCtrl field.
			writer.WriteLine(String.Format("	public partial class {0} : Window", name));
			writer.WriteLine("	{");
			writer.WriteLine("		public {0}()", name);
			writer.WriteLine("		{");
			writer.WriteLine("			InitializeComponent();");
			writer.WriteLine("			this.WindowState = WindowState.Maximized;");
			writer.WriteLine("			this._tabCtrl.SelectionChanged += new SelectionChangedEventHandler(_tabCtrl_SelectionChanged);");
			writer.WriteLine("		}");
			writer.WriteLine("		");
			writer.WriteLine("		void _tabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)");
			writer.WriteLine("		{");
			// SelectionChanged is a routed event that also bubbles up from selectors nested inside
			// a tab. This check keeps the clearing step to actual tab switches.
			writer.WriteLine("			if(e.OriginalSource is TabControl)");
			writer.WriteLine("			{");
			// The cast to TabItem holds because the markup places only TabItems in _tabCtrl. Only
			// content that implements IRecordList gets ClearRecords called on it.
			writer.WriteLine("				if(((TabItem)_tabCtrl.SelectedItem).Content is IRecordList)");
			writer.WriteLine("				{");
			writer.WriteLine("					((IRecordList)((TabItem)_tabCtrl.SelectedItem).Content).ClearRecords();");
			writer.WriteLine("				}");
			writer.WriteLine("			}");
			writer.WriteLine("		}");
			writer.WriteLine("		");
			writer.WriteLine("");
			writer.WriteLine("	}");
			writer.WriteLine("}");
			writer.WriteLine("");
		}
	}
}
