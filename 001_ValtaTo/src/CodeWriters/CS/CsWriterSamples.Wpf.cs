using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Xml;
using ValtaTo.Common;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.CodeWriters.CS
{
    public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
    {
        /// <summary>
        /// Entry point for the WPF sample output. Both lists are passed by ref but are only
        /// appended to, so the additions show up in the caller's lists. The settings object from
        /// LinkedProject is cast directly, so a non-WPF settings type throws InvalidCastException
        /// here.
        /// </summary>
        public void WriteWPFSample(IGeneralSettings generalSettings, IEnumerable<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<DependencyIncludeFile> arrDependencyIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo)
        {
            LinkedProjectSettingsWpf wpfSettings = (LinkedProjectSettingsWpf)generalSettings.LinkedProject(LinkedProjectType.Wpf);
            // UseMvvm alone decides which generator runs; both branches receive the same arguments
            // and lists.
            if (wpfSettings.UseMvvm)
            {
                reportResultLineDelegate("Writing WPF sample class(es)...using MVVM pattern...");
                WriteMvvmSamples(generalSettings, dataSources, reportResultLineDelegate,
                    ref arrDependencyIncludeCompileFiles, ref arrThingsToDo);
            }
            else
            {
                reportResultLineDelegate("Writing WPF sample class(es)...");
                GenerateClassicSample(generalSettings, dataSources, reportResultLineDelegate,
                    ref arrDependencyIncludeCompileFiles, ref arrThingsToDo);
            }

            // These reference reminders are added no matter which branch ran: two per data source,
            // then one more at the end. For example, two data sources add five messages in total.
            foreach (IDataSource dataSource in dataSources)
            {
                arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, string.Format("If the '{0}' data layer classes are defined in a separate project from the WPF sample classes, add the output (assembly/dll) of the data layer project as a reference in the WPF project", dataSource.DataSourceName)));
                arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, string.Format("If the '{0}' business layer classes are defined in a separate project from the WPF sample classe, add the output (assembly/dll) of the business layer project as a reference in the WPF project", dataSource.DataSourceName)));
            }
            arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, string.Format("Refresh the WPF sample project and include the newly generated files in the project")));
        }

        /// <summary>
        /// Writes the MVVM sample tree under ProjectFolderLocal\MVVMSample. It writes the shared
        /// support files first, then a view, code-behind and view model per selected business
        /// object, and finally the MainFrame window with its code-behind and view model. Each file
        /// is registered as a dependency right after its writer is disposed.
        /// </summary>
        private void WriteMvvmSamples(IGeneralSettings generalSettings, IEnumerable<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<DependencyIncludeFile> arrDependencyIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo)
        {
            LinkedProjectSettingsWpf wpfSettings = (LinkedProjectSettingsWpf)generalSettings.LinkedProject(LinkedProjectType.Wpf);

            // Collects the stripped entity names of the selected business objects, joined by '|'.
            // WriteMainFrameXaml later uses them to build one DataTemplate per entity.
            string strAttributes = "";

            // The MVVMSample, View and ViewModel folders are created up front because every file
            // path below points into one of them. The Exists checks make repeated runs leave
            // existing folders in place.
            DirectoryInfo diMVVMSample = new DirectoryInfo(wpfSettings.ProjectFolderLocal + "\\MVVMSample\\");
            if (!diMVVMSample.Exists)
                diMVVMSample.Create();
            DirectoryInfo diMVVMView = new DirectoryInfo(wpfSettings.ProjectFolderLocal + "\\MVVMSample\\View");
            if (!diMVVMView.Exists)
                diMVVMView.Create();
            DirectoryInfo diMVVMViewModel = new DirectoryInfo(wpfSettings.ProjectFolderLocal + "\\MVVMSample\\ViewModel");
            if (!diMVVMViewModel.Exists)
                diMVVMViewModel.Create();

            //--------------------------------------------------------
            string relayCommandClassFilePath = wpfSettings.ProjectFolderLocal + "\\MVVMSample\\RelayCommand.cs";
            using (StreamEscapedWriter swMVVMRelayCommand = new StreamEscapedWriter(relayCommandClassFilePath, false))
            {
                // The using block disposes the writer before the path is registered, so the file
                // is complete by the time it is listed.
                WriteRelayCommandFile(generalSettings, swMVVMRelayCommand);
            }
            // The single-path DependencyIncludeFile form is used for the plain class files. The
            // view code-behind files below use the three-argument form with
            // DependencyFileType.PageDesigner instead.
            arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(relayCommandClassFilePath));

            //--------------------------------------------------------
            string viewModelBaseClassFilePath = wpfSettings.ProjectFolderLocal + "\\MVVMSample\\ViewModel\\IViewModelBase.cs";
            using (StreamEscapedWriter swMVVMViewModelBase = new StreamEscapedWriter(viewModelBaseClassFilePath, false))
            {
                WriteViewModelBaseFile(generalSettings, swMVVMViewModelBase);
            }
            arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(viewModelBaseClassFilePath));

            //--------------------------------------------------------
            string menuItemClassPath = wpfSettings.ProjectFolderLocal + "\\MVVMSample\\ViewModel\\MenuItem.cs";
            using (StreamEscapedWriter swCsWpfMvvmMenuItemClass = new StreamEscapedWriter(menuItemClassPath, false))
            {
                WriteMenuItemFile(generalSettings, swCsWpfMvvmMenuItemClass);
            }
            arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(menuItemClassPath));

            // Only business objects with Selected set produce files or appear in strAttributes.
            // Unselected objects are skipped entirely, including in the MainFrame templates.
            foreach (IDataSource dataSource in dataSources)
            {
                foreach (BusinessObject businessObject in dataSource.BusinessObjectCollection)
                {
                    if (businessObject.Selected)
                    {
                        // The separator is added only when a name is already present, so the
                        // string never starts with '|'. For example, "Customer" and then "Order"
                        // give "Customer", then "Customer|Order".
                        if (strAttributes != "")
                            strAttributes += "|";
                        strAttributes += businessObject.DataObject.StrippedEntityName;

                        // An entity stripped to "Customer" yields the view CustomerView, written
                        // to View\CustomerView.xaml with its code-behind at
                        // View\CustomerView.xaml.cs.
                        string viewName = businessObject.DataObject.StrippedEntityName + "View";

                        //--------------------------------------------------------------------------------------------------
                        //this is the xaml layout of the form view
                        //--------------------------------------------------------------------------------------------------
                        string curViewPathAndName = wpfSettings.ProjectFolderLocal + "\\MVVMSample\\View\\" + viewName + ".xaml";

                        using (StreamEscapedWriter swCsView = new StreamEscapedWriter(curViewPathAndName, false))
                        {
                            WriteViewXaml(generalSettings, businessObject, viewName, swCsView);
                        }

                        //--------------------------------------------------------------------------------------------------
                        //this is the "code behind" class the the form presentation
                        //--------------------------------------------------------------------------------------------------

                        using (StreamEscapedWriter swCsView = new StreamEscapedWriter(curViewPathAndName + ".cs", false))
                        {
                            WriteViewCodeBehind(generalSettings, viewName, swCsView);
                        }

                        // The "View" and "ViewModel" suffixes must match the "{0}View" and
                        // "{0}ViewModel" patterns in WriteMainFrameXaml's DataTemplates. Changing
                        // a suffix here without changing it there breaks the view-to-view-model
                        // mapping.
                        string viewModelName = businessObject.DataObject.StrippedEntityName + "ViewModel";

                        //--------------------------------------------------------------------------------------------------
                        //this is the viewModel class
                        //--------------------------------------------------------------------------------------------------
                        string viewModelClassPathAndName = wpfSettings.ProjectFolderLocal + "\\MVVMSample\\ViewModel\\" + viewModelName + ".cs";

                        using (StreamEscapedWriter swCsViewModel = new StreamEscapedWriter(viewModelClassPathAndName, false))
                        {
                            // The business layer namespace of this data source is passed along, so
                            // each view model is written against the namespace of its own data
                            // source's classes.
                            WriteViewModelClass(generalSettings, dataSource.BOPreferences.ClassNamespace, businessObject, viewModelName, swCsViewModel);
                        }

                        // The code-behind is registered together with its .xaml file as a
                        // PageDesigner dependency, while the view model is registered as a plain
                        // compile file.
                        arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile((curViewPathAndName + ".cs"), curViewPathAndName, DependencyFileType.PageDesigner));
                        arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(viewModelClassPathAndName));
                    }
                }
            }

            //----------------------------------------
            //This is the main window class
            //----------------------------------------
            {
                // Splits the collected names back into an array. If no business object was
                // selected, strAttributes is "" and Split returns a one-element array holding an
                // empty string, so the template loop in WriteMainFrameXaml still runs once.
                string[] attributesSplitted = strAttributes.Split('|');
                // The name MainFrame is used for the XAML file, for the x:Class written into it
                // and for the to-do message below, so all three stay in step.
                string curViewName = "MainFrame";
                string curViewPathAndName = wpfSettings.ProjectFolderLocal + "\\MVVMSample\\View\\" + curViewName + ".xaml";

                using (StreamEscapedWriter swCsViewNew = new StreamEscapedWriter(curViewPathAndName, false))
                {
                    WriteMainFrameXaml(generalSettings, curViewName, swCsViewNew, attributesSplitted);
                }

                //--------------------------------------------------------------------------------------------------
                //this is the "code behind" class the the form presentation
                //--------------------------------------------------------------------------------------------------

                using (StreamEscapedWriter swCsView = new StreamEscapedWriter(curViewPathAndName + ".cs", false))
                {
                    // Unlike the per-entity code-behind, the MainFrame code-behind receives all
                    // data sources.
                    WriteMvvmSampleView(generalSettings, dataSources, curViewName, swCsView);
                }

                // The main view model is written with the same file layout as the per-entity ones,
                // but its content comes from WriteViewModelSource across all data sources.
                string viewModelName = "MainFrameViewModel";

                //--------------------------------------------------------------------------------------------------
                //this is the viewModel class
                //--------------------------------------------------------------------------------------------------
                string viewModelClassPathAndName = wpfSettings.ProjectFolderLocal + "\\MVVMSample\\ViewModel\\" + viewModelName + ".cs";

                using (StreamEscapedWriter swCsViewModel = new StreamEscapedWriter(viewModelClassPathAndName, false))
                {
                    WriteViewModelSource(generalSettings, dataSources, viewModelName, swCsViewModel);
                }

                arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile((curViewPathAndName + ".cs"), curViewPathAndName, DependencyFileType.PageDesigner));
                arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(viewModelClassPathAndName));

                reportResultLineDelegate("complete.\r\n");
                // With ProjectNamespace "MyApp", the message tells the user to create
                // MyApp.MVVMSample.View.MainFrame and call ShowDialog on it from MainWindow.
                arrThingsToDo.Add(new ThingsToDoMessage(false, false, false, string.Format("Add the following lines to your WPF MainWindow constructor to popup your generated sample forms: {0}.MVVMSample.View.{1} sampleForm = new {0}.MVVMSample.View.{1}(); sampleForm.ShowDialog();", wpfSettings.ProjectNamespace, curViewName)));
            }
        }

        /// <summary>
        /// Emits the IViewModelBase interface into the ViewModel namespace. Its DisplayName
        /// property is what the TabItemTemplate in MainFrame binds to for tab headers.
        /// </summary>
        private void WriteViewModelBaseFile(IGeneralSettings generalSettings, StreamEscapedWriter swClient)
        {
            // The header comment is written before any using lines, so it is the first text in the
            // generated file.
            _writeCsCompanyComment(swClient);
            LinkedProjectSettingsWpf wpfSettings = (LinkedProjectSettingsWpf)generalSettings.LinkedProject(LinkedProjectType.Wpf);

            swClient.WriteLine("using System;");
            swClient.WriteLine("using System.Diagnostics;");
            swClient.WriteLine("using System.ComponentModel;");

            // The namespace ProjectNamespace.MVVMSample.ViewModel must match the clr-namespace
            // behind the xmlns:vwm prefix in the MainFrame XAML.
            swClient.WriteLine(string.Format("namespace {0}.MVVMSample.ViewModel", wpfSettings.ProjectNamespace));
            swClient.WriteLine("{");
            swClient.WriteLine("\tpublic partial interface IViewModelBase");
            swClient.WriteLine("\t{");
            swClient.WriteLine("\t\tvoid SaveCurrentView();");
            swClient.WriteLine("\t\tvoid LoadRecords();");
            swClient.WriteLine("\t\tint GetLoadCount();");
            swClient.WriteLine("\t\tstring DisplayName { get; set; }");
            swClient.WriteLine("\t}");
            swClient.WriteLine("}");
            swClient.WriteLine("");

        }

        /// <summary>
        /// Emits a delegate-based ICommand implementation into the MVVMSample namespace, one level
        /// above View and ViewModel.
        /// </summary>
        private void WriteRelayCommandFile(IGeneralSettings generalSettings, StreamEscapedWriter swClient)
        {
            _writeCsCompanyComment(swClient);
            LinkedProjectSettingsWpf wpfSettings = (LinkedProjectSettingsWpf)generalSettings.LinkedProject(LinkedProjectType.Wpf);

            swClient.WriteLine("using System;");
            swClient.WriteLine("using System.Windows.Input;");

            swClient.WriteLine(string.Format("namespace {0}.MVVMSample", wpfSettings.ProjectNamespace));
            swClient.WriteLine("{");
            swClient.WriteLine("\tpublic partial class RelayCommand : ICommand");
            swClient.WriteLine("\t{");
            swClient.WriteLine("\t\treadonly Action<object> _execute;");
            swClient.WriteLine("\t\treadonly Predicate<object> _canExecute;");
            // The one-argument constructor chains with a null predicate, which makes CanExecute
            // return true for every parameter.
            swClient.WriteLine("\t\tpublic RelayCommand(Action<object> execute) : this(execute, null)");
            swClient.WriteLine("\t\t{");
            swClient.WriteLine("\t\t}");
            swClient.WriteLine("\t\tpublic RelayCommand(Action<object> execute, Predicate<object> canExecute)");
            swClient.WriteLine("\t\t{");
            // A null execute delegate is rejected at construction, so the generated Execute can
            // call _execute without a null check.
            swClient.WriteLine("\t\t\tif(execute == null)");
            swClient.WriteLine("\t\t\t\tthrow new ArgumentNullException(\"execute\");");
            swClient.WriteLine("\t\t\t_execute = execute;");
            swClient.WriteLine("\t\t\t_canExecute = canExecute;");
            swClient.WriteLine("\t\t}");
            swClient.WriteLine("\t\tpublic bool CanExecute(object parameter)");
            swClient.WriteLine("\t\t{");
            swClient.WriteLine("\t\t\treturn _canExecute == null ? true : _canExecute(parameter);");
            swClient.WriteLine("\t\t}");
            // CanExecuteChanged forwards subscriptions to CommandManager.RequerySuggested. WPF
            // therefore re-queries CanExecute on its own, and the generated class never raises the
            // event itself.
            swClient.WriteLine("\t\tpublic event EventHandler CanExecuteChanged");
            swClient.WriteLine("\t\t{");
            swClient.WriteLine("\t\t\tadd { CommandManager.RequerySuggested += value; }");
            swClient.WriteLine("\t\t\tremove { CommandManager.RequerySuggested -= value; }");
            swClient.WriteLine("\t\t}");
            swClient.WriteLine("\t\tpublic void Execute(object parameter)");
            swClient.WriteLine("\t\t{");
            swClient.WriteLine("\t\t\t_execute(parameter);");
            swClient.WriteLine("\t\t}");
            swClient.WriteLine("");
            swClient.WriteLine("\t}");
            swClient.WriteLine("}");
            swClient.WriteLine("");
        }

        /// <summary>
        /// Emits the MenuItem model used by the MainFrame menu. Its Text, Command and Children
        /// properties are the names bound by the ThemeMenuItemStyle setters, so renaming any of
        /// them requires changing those binding strings too.
        /// </summary>
        private void WriteMenuItemFile(IGeneralSettings generalSettings, StreamEscapedWriter swClient)
        {
            _writeCsCompanyComment(swClient);
            LinkedProjectSettingsWpf wpfSettings = (LinkedProjectSettingsWpf)generalSettings.LinkedProject(LinkedProjectType.Wpf);

            swClient.WriteLine("using System;");
            swClient.WriteLine("using System.Collections.Generic;");
            swClient.WriteLine("using System.Windows.Input;");

            swClient.WriteLine(string.Format("namespace {0}.MVVMSample.ViewModel", wpfSettings.ProjectNamespace));
            swClient.WriteLine("{");
            swClient.WriteLine("\tpublic partial class MenuItem");
            swClient.WriteLine("\t{");
            swClient.WriteLine("\t\tpublic string Text { get; set; }");
            // Children has a private setter and is assigned in the constructor, so every generated
            // MenuItem starts with an empty, non-null list that can hold submenu items.
            swClient.WriteLine("\t\tpublic List<MenuItem> Children { get; private set; }");
            swClient.WriteLine("\t\tpublic ICommand Command { get; set; }");
            swClient.WriteLine("\t\tpublic MenuItem(string text)");
            swClient.WriteLine("\t\t{");
            swClient.WriteLine("\t\t\tText = text;");
            swClient.WriteLine("\t\t\tChildren = new List<MenuItem>();");
            swClient.WriteLine("\t\t}");
            swClient.WriteLine("\t}");
            swClient.WriteLine("}");
            swClient.WriteLine("");
        }

        /// <summary>
        /// Writes MainFrame.xaml: a window whose resources map each entity view model type to its
        /// view, with a header label, a data-bound menu and a tab control of view models.
        /// attributesSplitted holds the stripped entity names.
        /// </summary>
        private void WriteMainFrameXaml(IGeneralSettings generalSettings, string strClassName, StreamEscapedWriter swClient, string[] attributesSplitted)
        {
            try
            {
                LinkedProjectSettingsWpf wpfSettings = (LinkedProjectSettingsWpf)generalSettings.LinkedProject(LinkedProjectType.Wpf);
                // The XML writer wraps the escaped text writer, and the using block disposes it
                // after Close.
                using (StreamEscapedXmlWriter xmlWriter = new StreamEscapedXmlWriter(swClient))
                {
                    // Indented formatting keeps the generated XAML readable when opened in the
                    // project.
                    xmlWriter.Formatting = System.Xml.Formatting.Indented;
                    xmlWriter.WriteStartElement("Window");
                    // The x:Class value names the partial class the code-behind must declare; for
                    // example, MyApp.MVVMSample.View.MainFrame for ProjectNamespace "MyApp".
                    xmlWriter.WriteStartAttribute("x:Class");
                    xmlWriter.WriteString(string.Format("{0}.MVVMSample.View.{1}", wpfSettings.ProjectNamespace, strClassName));
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("xmlns");
                    xmlWriter.WriteString("http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("xmlns:x");
                    xmlWriter.WriteString("http://schemas.microsoft.com/winfx/2006/xaml");
                    xmlWriter.WriteEndAttribute();
                    // The vw and vwm prefixes map to the View and ViewModel CLR namespaces. The
                    // DataTemplates below use them for element names and DataType values.
                    xmlWriter.WriteStartAttribute("xmlns:vw");
                    xmlWriter.WriteString(string.Format("clr-namespace:{0}", wpfSettings.ProjectNamespace + ".MVVMSample.View"));
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("xmlns:vwm");
                    xmlWriter.WriteString(string.Format("clr-namespace:{0}", wpfSettings.ProjectNamespace + ".MVVMSample.ViewModel"));
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("Title");
                    xmlWriter.WriteString("Code Trigger Sample WPF Client");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("Height");
                    // Window height 650 and width 820 are fixed values in the generated XAML.
                    xmlWriter.WriteString("650");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("Width");
                    xmlWriter.WriteString("820");
                    xmlWriter.WriteEndAttribute();

                    // Window.Resources holds the per-entity templates, the keyed tab header
                    // template and the menu item style. The TabControl and Menu further down refer
                    // to these resources.
                    xmlWriter.WriteStartElement("Window.Resources");
                    // route the ViewModel models with their view
                    foreach (string curClassName in attributesSplitted)
                    {
                        // Each DataTemplate has a DataType and no key, so WPF applies it whenever
                        // an object of that type is shown as content. For "Customer", this writes
                        // DataType="{x:Type vwm:CustomerViewModel}" with a child
                        // <vw:CustomerView/>. The doubled braces in the format string produce
                        // literal braces.
                        xmlWriter.WriteStartElement("DataTemplate");
                        xmlWriter.WriteStartAttribute("DataType");
                        xmlWriter.WriteString(string.Format("{{x:Type vwm:{0}ViewModel}}", curClassName));
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteStartElement(string.Format("vw:{0}View", curClassName));
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();
                    }
                    // The keyed TabItemTemplate shows each view model's DisplayName as the tab
                    // header; the TabControl's ItemTemplate references it by key.
                    xmlWriter.WriteStartElement("DataTemplate");
                    xmlWriter.WriteStartAttribute("x:Key");
                    xmlWriter.WriteString("TabItemTemplate");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartElement("ContentPresenter");
                    xmlWriter.WriteStartAttribute("Content");
                    xmlWriter.WriteString("{Binding Path=DisplayName}");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("VerticalAlignment");
                    xmlWriter.WriteString("Center");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();

                    // ThemeMenuItemStyle turns each bound MenuItem object into a WPF MenuItem:
                    // Header comes from Text, Command from Command and ItemsSource from Children,
                    // so nested Children appear as submenus.
                    xmlWriter.WriteStartElement("Style");
                    xmlWriter.WriteStartAttribute("x:Key");
                    xmlWriter.WriteString("ThemeMenuItemStyle");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("TargetType");
                    xmlWriter.WriteString("MenuItem");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartElement("Setter");
                    xmlWriter.WriteStartAttribute("Property");
                    xmlWriter.WriteString("Header");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("Value");
                    xmlWriter.WriteString("{Binding Text}");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("Setter");
                    xmlWriter.WriteStartAttribute("Property");
                    xmlWriter.WriteString("Command");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("Value");
                    xmlWriter.WriteString("{Binding Command}");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("Setter");
                    xmlWriter.WriteStartAttribute("Property");
                    xmlWriter.WriteString("ItemsSource");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("Value");
                    xmlWriter.WriteString("{Binding Children}");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();

                    // Closes Window.Resources before the layout content starts.
                    xmlWriter.WriteEndElement();

                    // The layout grid has three rows: a fixed 50-unit header, an Auto-sized menu
                    // row, and a star row that gives the tab area all remaining height.
                    xmlWriter.WriteStartElement("Grid");
                    xmlWriter.WriteStartAttribute("Background");
                    xmlWriter.WriteString("LightGray");
                    xmlWriter.WriteEndAttribute();
                    // define the rows
                    xmlWriter.WriteStartElement("Grid.RowDefinitions");
                    xmlWriter.WriteStartElement("RowDefinition");
                    xmlWriter.WriteStartAttribute("Height");
                    xmlWriter.WriteString("50");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("RowDefinition");
                    xmlWriter.WriteStartAttribute("Height");
                    xmlWriter.WriteString("Auto");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("RowDefinition");
                    xmlWriter.WriteStartAttribute("Height");
                    xmlWriter.WriteString("*");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();

                    // The title label fills row 0.
                    xmlWriter.WriteStartElement("Label");
                    xmlWriter.WriteStartAttribute("Grid.Row");
                    xmlWriter.WriteString("0");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("Content");
                    xmlWriter.WriteString("CodeTrigger Sample - WPF Client");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("FontSize");
                    xmlWriter.WriteString("24");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("HorizontalAlignment");
                    xmlWriter.WriteString("Stretch");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("VerticalAlignment");
                    xmlWriter.WriteString("Stretch");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("Background");
                    xmlWriter.WriteString("Gray");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteEndElement();

                    // The menu in row 1 takes its items from a MenuItems property on the window's
                    // DataContext and styles each one with ThemeMenuItemStyle.
                    xmlWriter.WriteStartElement("Menu");
                    xmlWriter.WriteStartAttribute("Grid.Row");
                    xmlWriter.WriteString("1");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("Height");
                    xmlWriter.WriteString("30");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("Margin");
                    xmlWriter.WriteString("0");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("Padding");
                    xmlWriter.WriteString("0");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("Background");
                    xmlWriter.WriteString("LightGray");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("ItemContainerStyle");
                    xmlWriter.WriteString("{StaticResource ThemeMenuItemStyle}");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("ItemsSource");
                    xmlWriter.WriteString("{Binding MenuItems}");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteEndElement();

                    // The TabControl in row 2 lists the DataContext's ViewModels and binds
                    // SelectedItem to SelectedViewModel. Tab content is rendered through the
                    // type-keyed DataTemplates, and headers through TabItemTemplate.
                    xmlWriter.WriteStartElement("TabControl");
                    xmlWriter.WriteStartAttribute("Grid.Row");
                    xmlWriter.WriteString("2");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("Margin");
                    xmlWriter.WriteString("0");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("Padding");
                    xmlWriter.WriteString("0");
                    xmlWriter.WriteEndAttribute();
                    // IsSynchronizedWithCurrentItem keeps the selected tab in step with the
                    // current item of the collection view over ViewModels.
                    xmlWriter.WriteStartAttribute("IsSynchronizedWithCurrentItem");
                    xmlWriter.WriteString("True");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("SelectedItem");
                    xmlWriter.WriteString("{Binding SelectedViewModel}");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("ItemsSource");
                    xmlWriter.WriteString("{Binding ViewModels}");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("ItemTemplate");
                    xmlWriter.WriteString("{StaticResource TabItemTemplate}");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("x:Name");
                    xmlWriter.WriteString("tabCtrl1");
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteEndElement();

                    // These two end calls close Grid and then Window, in that order.
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    // Close is called explicitly before the using block disposes the writer.
                    xmlWriter.Close();
                }
            }
            catch
            {
                throw;
            }
        }

    }
}
