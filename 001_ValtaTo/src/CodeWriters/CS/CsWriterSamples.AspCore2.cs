/*
 * Generates sample source files for an ASP.NET Core MVC project from the business objects of one
 * or more data sources. WriteAspCore2Sample drives the work: it creates the four sample folders
 * under the MVC project folder, writes a script, view model, view and API controller for each
 * selected business object, and adds a menu entry for it to menuitems.xml. It also writes a
 * unit-of-work source file for each data source. Every file it writes is added to the caller's
 * dependency list so the caller can include it in the project. WriteUnitOfWorkImplementation emits
 * a C# template for a transactional unit of work built on the generated data source's base
 * business class.
 */
using ValtaTo.Common;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ValtaTo.CodeWriters.CS
{
    public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
    {
        /// <summary>
        /// Writes a complete C# source file as one verbatim string with the entity namespace, MVC
        /// project namespace and data source name spliced in. The emitted UnitOfWorkImp queues
        /// Create, Update and Delete requests and runs nothing until Commit. Commit begins
        /// transactions on the repositories under one name, runs the queued calls in the order they
        /// were added, then commits all of them. On any exception it rolls back under the same
        /// name, returns false and puts the exception message in the out parameter.
        /// </summary>
        private void WriteUnitOfWorkImplementation(IGeneralSettings generalSettings, string dataSourceName, string entityNamespace, StreamEscapedWriter writer)
        {
            var mvc = (LinkedProjectSettingsMvc)generalSettings.LinkedProject(LinkedProjectType.Mvc);
            var wcf = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);
            generalSettings.GenerateLinkedProject(LinkedProjectType.Wcf);

            // Inside the verbatim string, doubled quotes become single quotes in the output, so
            // ""SUCCESS"" is emitted as "SUCCESS". The base class name is the data source name
            // plus "_BaseBusiness", so "Shop" yields Shop_BaseBusiness. The emitted transaction
            // name is "tr" followed by the tick count of the current time of day. The emitted
            // UnitOfWorkForwarder turns three delegates into an IUnitOfWorkEntity, and a null
            // delegate makes that operation do nothing.
            writer.WriteLine(@"
/*UnitOfWork Implementation - UnitOfWorkImp.cs*/
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using " + entityNamespace + @";
using " + entityNamespace + @".Interfaces;
using " + entityNamespace + @".Repository.Interfaces;


namespace " + mvc.ProjectNamespace + @".SampleApiControllers
{
    public class UnitOfWorkImp : " + dataSourceName + @"_BaseBusiness, IUnitOfWork
    {
        private enum OpType
        { Create, Update, Delete };

        IRepositoryConnection[] _repositories = null;
        List<Tuple<IUnitOfWorkEntity, OpType>> _opList = new List<Tuple<IUnitOfWorkEntity, OpType>>();

        public UnitOfWorkImp()
        {
        }

        public UnitOfWorkImp(IRepositoryConnection[] repositories)
        {
            _repositories = repositories;
        }
        public void Create(IUnitOfWorkEntity busObj)
        {
            _opList.Add(new Tuple<IUnitOfWorkEntity, OpType>(busObj, OpType.Create));
        }
        public void Update(IUnitOfWorkEntity busObj)
        {
            _opList.Add(new Tuple<IUnitOfWorkEntity, OpType>(busObj, OpType.Update));
        }
        public void Delete(IUnitOfWorkEntity busObj)
        {
            _opList.Add(new Tuple<IUnitOfWorkEntity, OpType>(busObj, OpType.Delete));
        }
        public bool Commit(out string message)
        {
            message = ""SUCCESS"";
            string transName = GetTransactionName();

            this.BeginTransactions(_repositories, transName);
            try
            {
                foreach (var op in _opList)
                {
                    switch (op.Item2)
                    {
                        case OpType.Create:
                            op.Item1.SaveNew();
                            break;
                        case OpType.Update:
                            op.Item1.Update();
                            break;
                        case OpType.Delete:
                            op.Item1.Delete();
                            break;
                    }
                }
                CommitTransactions(_repositories);
                return true;
            }
            catch (Exception ex)
            {
                base.RollbackTransactions(_repositories, transName);
                message = ex.Message;
                return false;
            }
        }

        private string GetTransactionName()
        {
            return ""tr"" + DateTime.Now.TimeOfDay.Ticks.ToString();
        }
    }

    public class UnitOfWorkForwarder : " + dataSourceName + @"_BaseBusiness, IUnitOfWorkEntity
    {
        Action _saveFn; Action _updateFn; Action _deleteFn;

        public UnitOfWorkForwarder(Action saveFn, Action updateFn, Action deleteFn)
        {    _saveFn = saveFn; _updateFn = updateFn;  _deleteFn = deleteFn;   }

        public void SaveNew() { if (_saveFn != null) _saveFn(); }
        public void Update() { if (_updateFn != null) _updateFn(); }
        public void Delete() { if (_deleteFn != null) _deleteFn(); }
    }
}");
        }

        /// <summary>
        /// For each data source, each selected business object gets four files named from its
        /// stripped entity name. For "Customer" these are Customer.js, CustomerVm.cs,
        /// Customer.cshtml and CustomerController.cs. After its objects are handled, each data
        /// source gets UnitOfWorkImp.cs. The two ref lists are only appended to.
        /// </summary>
        public void WriteAspCore2Sample(IGeneralSettings generalSettings, IEnumerable<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<DependencyIncludeFile> arrDependencyIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo)
        {
            var mvc = (LinkedProjectSettingsMvc)generalSettings.LinkedProject(LinkedProjectType.Mvc);
            var wcf = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);
            generalSettings.GenerateLinkedProject(LinkedProjectType.Wcf);

            reportResultLineDelegate("Writing MVC sample class(es)...");
            // The output folders are created before any writer opens a file in them. Paths are
            // built by joining strings with backslashes.
            DirectoryInfo di = new DirectoryInfo(mvc.ProjectFolderLocal + @"\SampleApiControllers\");
            if (!di.Exists)
                di.Create();

            di = new DirectoryInfo(mvc.ProjectFolderLocal + @"\SampleViews\");
            if (!di.Exists)
                di.Create();

            di = new DirectoryInfo(mvc.ProjectFolderLocal + @"\SampleScripts");
            if (!di.Exists)
                di.Create();

            di = new DirectoryInfo(mvc.ProjectFolderLocal + @"\SampleViewModels");
            if (!di.Exists)
                di.Create();

            foreach (IDataSource ds in dataSources)
            {
                // Business objects that are not selected produce no files, no menu item and no
                // dependency entries.
                foreach (BusinessObject bo in ds.BusinessObjectCollection)
                {
                    if (bo.Selected)
                    {
                        string boName = bo.DataObject.StrippedEntityName;
                        using (StreamEscapedWriter scriptWriter = new StreamEscapedWriter(mvc.ProjectFolderLocal + @"\SampleScripts\" + boName + ".js", false))
                        {
                            WriteClientScript(generalSettings, bo, boName, scriptWriter);
                            scriptWriter.Close();
                        }

                        using (StreamEscapedWriter viewmodelWriter = new StreamEscapedWriter(mvc.ProjectFolderLocal + @"\SampleViewModels\" + boName + @"Vm.cs", false))
                        {
                            GenerateViewModel(generalSettings, bo, boName, ds.BOPreferences.ClassNamespace, viewmodelWriter);
                            viewmodelWriter.Close();
                        }

                        using (StreamEscapedWriter viewWriter = new StreamEscapedWriter(mvc.ProjectFolderLocal + @"\SampleViews\" + boName + @".cshtml", false))
                        {
                            WriteIndexView2(generalSettings, bo, boName, ds.BOPreferences.ClassNamespace, viewWriter);
                            viewWriter.Close();
                        }

                        using (StreamEscapedWriter crudWriter = new StreamEscapedWriter(mvc.ProjectFolderLocal + @"\SampleApiControllers\" + boName + @"Controller.cs", false))
                        {
                            GenerateApiController(generalSettings, bo, boName, ds.BOPreferences.ClassNamespace, crudWriter);
                            crudWriter.Close();
                        }

                        // The menu file is shared by every business object of every data source,
                        // and each call adds at most one entry per name.
                        AddSampleMenuItem(generalSettings, bo, boName, mvc.ProjectFolderLocal + @"\menuitems.xml");

                        // The script and view are registered as Content and the two C# files as
                        // Compile. The paths match the ones used by the writers above.
                        arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(mvc.ProjectFolderLocal + @"\SampleScripts\" + boName + ".js", DependencyFileType.Content));
                        arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(mvc.ProjectFolderLocal + @"\SampleApiControllers\" + boName + @"Controller.cs", DependencyFileType.Compile));
                        arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(mvc.ProjectFolderLocal + @"\SampleViews\" + boName + ".cshtml", DependencyFileType.Content));
                        arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(mvc.ProjectFolderLocal + @"\SampleViewModels\" + boName + "Vm.cs", DependencyFileType.Compile));
                    }
                }

                using (StreamEscapedWriter unitOfWorkWriter = new StreamEscapedWriter(mvc.ProjectFolderLocal + @"\SampleApiControllers\UnitOfWorkImp.cs", false))
                {
                    // The GenerateRepositoryPattern setting picks which of the two unit-of-work
                    // variants is written to the same file name.
                    if (generalSettings.GenerateRepositoryPattern)
                        WriteUnitOfWorkRepositories(generalSettings, ds.TrimmedDataSourceName, ds.BOPreferences.ClassNamespace, unitOfWorkWriter);
                    else
                        WriteUnitOfWorkBasic(generalSettings, ds.TrimmedDataSourceName, ds.BOPreferences.ClassNamespace, unitOfWorkWriter);
                    unitOfWorkWriter.Close();
                }

                arrDependencyIncludeCompileFiles.Add(new DependencyIncludeFile(mvc.ProjectFolderLocal + @"\SampleApiControllers\UnitOfWorkImp.cs", DependencyFileType.Compile));
            }
        }

        /// <summary>
        /// Makes sure menuitems.xml has a menuitem for this business object, and creates the file
        /// first if it does not exist. The file is rewritten only when a new entry is added, so
        /// running the generator again does not add duplicate titles.
        /// </summary>
        private void AddSampleMenuItem(IGeneralSettings generalSettings, BusinessObject bo, string boName, string menuItemsFileName)
        {
            var mvc = (LinkedProjectSettingsMvc)generalSettings.LinkedProject(LinkedProjectType.Mvc);
            var wcf = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);
            generalSettings.GenerateLinkedProject(LinkedProjectType.Wcf);
            FileInfo fi = new FileInfo(menuItemsFileName);
            // A missing file is created as a UTF-8 document with an empty menu root element, so
            // the load and SelectSingleNode("menu") below find a root to append to.
            if (!fi.Exists)
            {
                using (XmlTextWriter writer = new XmlTextWriter(menuItemsFileName, System.Text.Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteStartElement("menu");
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();
                }
            }

            XmlDocument xDoc = new XmlDocument();
            // With no resolver, loading does not fetch external resources that the XML refers to.
            xDoc.XmlResolver = null;
            xDoc.Load(menuItemsFileName);
            XmlNode root = xDoc.SelectSingleNode("menu");
            XmlNodeList nodes = xDoc.SelectNodes("menu/menuitem");
            bool found = false;
            foreach (XmlNode node in nodes)
            {
                // Titles are compared case-sensitively against the entity name. Every existing
                // menuitem is expected to carry a title attribute.
                if (node.Attributes["title"].Value == boName)
                    found = true;
            }

            if (!found)
            {
                XmlNode pageItem = xDoc.CreateNode(XmlNodeType.Element, "menuitem", null);
                XmlAttribute titleItem = xDoc.CreateAttribute("title");
                titleItem.Value = boName;
                XmlAttribute routeItem = xDoc.CreateAttribute("route");
                // The route is the fixed prefix plus the lower-cased name, so "Customer" gets
                // "sample/page/customer".
                routeItem.Value = @"sample/page/" + boName.ToLower();
                pageItem.Attributes.Append(titleItem);
                pageItem.Attributes.Append(routeItem);
                root.AppendChild(pageItem);
                xDoc.Save(menuItemsFileName);
            }
        }
    }
}
