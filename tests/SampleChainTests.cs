/*
 * Replays, outside the UI, the steps that follow data-layer generation. A wizard writes a new
 * solution, a MySQL data source is added and its domain is built from a live database at
 * 127.0.0.1. Then the sample writers, the data-layer config and the project-file edits run, and
 * the results are checked on disk. The theory covers one linked project kind per case; the web
 * kinds also generate the data and business layers first, then compile them with the sample's
 * unit-of-work code. The WCF fact chains the service writers, the config and two client samples,
 * with AddSource, BuildDomain, Listed and AssertIncluded shared by both tests.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Microsoft.CSharp;
using ValtaTo.CodeWriters;
using ValtaTo.CodeWriters.CS;
using ValtaTo.Common;
using ValtaTo.DataSources;
using ValtaTo.Interfaces;
using Enums = ValtaTo.Enums;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What MainCtrl runs after the data layer (_bindingUtilities_OnCodeGenerationComplete): data-layer config and
    /// samples per linked project, on a project the wizard wrote, with a MySQL domain built on the MariaDB schema of
    /// tests/db/setup.sh. Behind a fresh trial; needs MONO_IOMAP=all.
    /// </summary>
    [Collection("Licensing")]
    public class SampleChainTests
    {
        private const Enums.Environment Env = Enums.Environment.VisualStudio2017;

        [Theory]
        [InlineData("Wpf")]
        [InlineData("WpfMvvm")]
        [InlineData("Winf")]
        [InlineData("Webf")]
        [InlineData("Mvc")]
        [InlineData("AspCore2")]
        public void SampleAndDataLayerConfig_AreWrittenAndIncludedInTheProject(string kind)
        {
            // The same licence object goes to the solution settings and to the wizard data.
            var license = WizardTests.Evaluate();
            string root = Path.Combine(Path.GetTempPath(), "smp" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            var solution = new SolutionSettings(license, Env) { SolutionName = "Shop", SolutionLocation = root };
            // paths is only handed to the wizard writer by ref; nothing reads it afterwards.
            string paths = "";
            IWizardDataProject data;
            Action write;
            // Each case builds the wizard data for its kind and defers the write. WpfMvvm falls to
            // the default WPF wizard and differs only by the UseMvvm flag set below. Mvc alone
            // asks for a multi-tier project.
            switch (kind)
            {
                case "Winf": { var d = new WizardDataWinforms(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = true }; data = d; write = () => WizardWriterWinf.WriteProject(d, ref paths); break; }
                case "Webf": { var d = new WizardDataWebforms(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = true }; data = d; write = () => WizardWriterWebf.WriteProject(d, ref paths); break; }
                case "Mvc": { var d = new WizardDataMvc(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = true, MultiTierProject = true }; data = d; write = () => WizardWriterMvc.WriteProject(d, ref paths); break; }
                case "AspCore2": { var d = new WizardDataAspCore2(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = true }; data = d; write = () => WizardWriterAspCore2.WriteProject(d, ref paths); break; }
                default: { var d = new WizardDataWpf(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = true }; data = d; write = () => WizardWriterWpf.WriteProject(d, ref paths); break; }
            }

            IProjectSettings project;
            // The data source is attached to the project settings before the wizard writes the
            // project.
            var source = AddSource(data, root, out project);
            write();
            IGeneralSettings settings = project.GeneralSettings;
            // Single requires the wizard to have produced exactly one linked project; none or
            // several fails here.
            ILinkedProjectSettings linked = settings.LinkedProjects.Single();
            // Set after the project is written, and read only by the sample writer further down.
            if (kind == "WpfMvvm") ((LinkedProjectSettingsWpf)linked).UseMvvm = true;

            BuildDomain(source);
            var config = new ConfigWriter();
            // Only the web kinds generate the layers at this point, and only they compile them
            // later.
            bool web = kind == "Mvc" || kind == "AspCore2";
            if (web)
            {
                // The data layer first (ShootBtn_Click: the paths checked, then the writers Api.CodeWriterFactory picks for MySQL).
                var generated = new List<ThingsToDoMessage>();
                string log = "";
                // When validation fails, log holds the reason and becomes the failure message.
                Assert.True(project.ValidateOutputFilePaths(ref log), log);
                // The composite is given the MySQL data writers, the business writer, the shared
                // config writer and a project writer. Generation runs in the background, so the
                // loop waits on CodeGenerationInProgress, and failures surface only in the log
                // text.
                source.ShootAsync(l => log += l, new CsCodeWriterComposite(new ValtaTo.CodeWriters.CS.MYSQL1.CsWriterDataObjects(new ValtaTo.CodeWriters.CS.MYSQL1.MYSQLSpWriter()), new CsWriterBusinessObjects(), config, new VisualStudioProjectWriter()), true, ref generated);
                while (source.CodeGenerationInProgress) Thread.Sleep(50);
                Assert.False(log.Contains("Error occurred"), log);
            }

            // MainCtrl: CreateWriterSampleInstance, the sample writer, WriteProjectConfigAndCommonDataLayerConfig,
            // WriteSampleProjectSettings.
            IWriterSamples writer = new CsWriterSamples(config, config, config, config, new VisualStudioProjectWriter());
            var sources = new List<IDataSource> { source };
            var files = new List<DependencyIncludeFile>();
            var todo = new List<ThingsToDoMessage>();
            ReportResultLineDelegate report = line => { };
            var mvc = linked as LinkedProjectSettingsMvc;
            // For the web kinds, the project writer takes the linked project's MvcVersion as its
            // Version.
            if (mvc != null) writer.ProjectFileWriter.Version = mvc.MvcVersion;
            if (kind == "Mvc") writer.WriteMVCSample(settings, sources, report, ref files, ref todo);
            else if (kind == "AspCore2") writer.WriteAspCore2Sample(settings, sources, report, ref files, ref todo);
            else if (kind == "Winf") writer.WriteWINFSample(settings, sources, report, ref files, ref todo);
            else if (kind == "Webf") writer.WriteWEBFSample(settings, sources, report, ref files, ref todo);
            else writer.WriteWPFSample(settings, sources, report, ref files, ref todo);
            // Every sample writer must report at least one file to include.
            Assert.NotEmpty(files);

            // The db config file name must be set before that file is written and included.
            Assert.False(string.IsNullOrEmpty(linked.ProjectDbConfigFileName));
            writer.DataLayerConfigWriter.InsertDataLayerConfig(source, linked.ProjectDbConfigFileNameLocal);
            writer.ProjectFileWriter.IncludeContentFiles(linked.ProjectFileNameLocal, new[] { linked.ProjectDbConfigFileNameLocal }, true);
            foreach (DependencyIncludeFile f in files)
                writer.ProjectFileWriter.IncludeFiles(linked.ProjectFileNameLocal, f.IncludeFileName, f.IncludeFileType, f.DependentUponFileName, f.DependencyFileType);
            // Each layer project is referenced unless it is the sample project itself; the
            // comparison ignores case.
            foreach (string layer in new[] { source.DAOPreferences.ProjectFileNameLocal, source.BOPreferences.ProjectFileNameLocal })
                if (layer.ToLower() != linked.ProjectFileNameLocal.ToLower())
                    writer.ProjectFileWriter.IncludeReferenceProjects(linked.ProjectFileNameLocal, new[] { layer });

            // Both the reported files and their parents are checked, plus the db config.
            AssertIncluded(linked.ProjectFileNameLocal, Listed(files).Concat(new[] { linked.ProjectDbConfigFileNameLocal }));
            string projectFile = File.ReadAllText(linked.ProjectFileNameLocal);
            // The config carries a connection string built from the source's host, port and
            // schema.
            Assert.Contains("Server=127.0.0.1;Port=3306;Database=shop", File.ReadAllText(linked.ProjectDbConfigFileNameLocal));
            // Only the multi-tier MVC project is expected to reference both layer projects.
            if (kind == "Mvc")
                Assert.True(projectFile.Contains("Shop.Data.csproj") && projectFile.Contains("Shop.Business.csproj"));
            // The plain C# under the samples (data and business layers, the template's IUnitOfWork, UnitOfWorkImp) compiles,
            // and IUnitOfWork has every member the controllers call on it.
            if (web)
            {
                // Backslashes become slashes, so the folder can be listed under Mono.
                string controllers = linked.ProjectFolderLocal.Replace('\\', '/') + "/SampleApiControllers";
                var cs = new[] { source.DAOPreferences.ImplementationFolder, source.DAOPreferences.InterfaceFolder, source.BOPreferences.ImplementationFolder, source.BOPreferences.InterfaceFolder }
                    .SelectMany(d => Directory.GetFiles(d.Replace('\\', '/'), "*.cs")).Concat(new[] { controllers + "/UnitOfWorkImp.cs" }).ToArray();
                // MySql.Data is referenced through the location of its loaded assembly, since the
                // generated layers use the MySQL client.
                var refs = new[] { "System.dll", "System.Core.dll", "System.Data.dll", "System.Configuration.dll", "System.Xml.dll", typeof(MySql.Data.MySqlClient.MySqlConnection).Assembly.Location };
                // Compiled in memory, so CompiledAssembly can be searched for the interface.
                CompilerResults res = new CSharpCodeProvider().CompileAssemblyFromFile(new CompilerParameters(refs) { GenerateInMemory = true }, cs);
                Assert.False(res.Errors.HasErrors, string.Join("\n", res.Errors.Cast<CompilerError>().Where(e => !e.IsWarning)));
                // throwOnError is true, so a missing IUnitOfWork fails with a type-load exception
                // instead of a null.
                Type uow = res.CompiledAssembly.GetType(source.BOPreferences.ClassNamespace + ".Interfaces.IUnitOfWork", true);
                // Each uow.Name( call in the controllers yields its method name, with repeats
                // removed. For example, two controllers that both call uow.X( count once.
                var calls = Directory.GetFiles(controllers, "*Controller.cs").SelectMany(f => Regex.Matches(File.ReadAllText(f), @"uow\.(\w+)\(").Cast<Match>()).Select(m => m.Groups[1].Value).Distinct().ToList();
                // The sample controllers call exactly four distinct unit-of-work methods.
                Assert.Equal(4, calls.Count);
                // GetMethod matches by name alone, so an overloaded name would throw an
                // ambiguous-match exception here.
                Assert.All(calls, c => Assert.NotNull(uow.GetMethod(c)));
            }
            // The WinForms main frame is a Form: compiled, not marked as a user control.
            if (kind == "Winf")
                Assert.Equal("Compile", XDocument.Parse(projectFile).Descendants().Single(e => (string)e.Attribute("Include") == "ClassicSample\\MainFrame.cs" && !e.HasElements).Name.LocalName);
        }

        /// <summary>
        /// A wizard-written WCF solution (single service, web and WPF clients), as MainCtrl chains it: EvaluateThingsToDo's
        /// WCF writers, the data-layer config (the service project alone has one), the client samples.
        /// </summary>
        [Fact]
        public void WcfSolution_ServiceCodeAndClientSamples_AreWrittenAndIncluded()
        {
            var license = WizardTests.Evaluate();
            string root = Path.Combine(Path.GetTempPath(), "smp" + Guid.NewGuid().ToString("N")), paths = "";
            Directory.CreateDirectory(root);
            // Three linked projects: the WCF service, plus a web client and a WPF client.
            var data = new WizardDataWcf(new SolutionSettings(license, Env) { SolutionName = "Shop", SolutionLocation = root }, license, Env, Enums.CodeLanguage.CS, true)
            { ProjectName = "shop", IsNewSolution = true, MultiWcfProject = true, MultiWebProject = true, MultiWpfProject = true };
            IProjectSettings project;
            var source = AddSource(data, root, out project);
            WizardWriterWcf.WriteProject(data, ref paths);
            // The wizard's post-processing must return null.
            Assert.Null(WizardWriterWcf.PostProcess(data));
            BuildDomain(source);
            IGeneralSettings settings = project.GeneralSettings;
            var sources = new List<IDataSource> { source };
            var todo = new List<ThingsToDoMessage>();
            ReportResultLineDelegate report = line => { };

            // EvaluateThingsToDo (CreateWriterWcfServiceInstance), on the wizard's choices that MainCtrl's branches read.
            Assert.True(settings.AutomaticallyModifyProjectFiles && settings.AutomaticallyModifyProjectConfigFiles && settings.GenerateSamples);
            var wcf = (LinkedProjectSettingsWcf)settings.LinkedProject(LinkedProjectType.Wcf);
            var projectWriter = new VisualStudioProjectWriter();
            var config = new ConfigWriter();
            IWriterWcfService w = new CsWriterWcfService(projectWriter, config, config, new CsWriterWcfServiceObjects(projectWriter), new CsWriterWcfServiceInterfaces(projectWriter));
            // The service config writer runs twice: once from the settings alone, once on the
            // service project's config file.
            w.WcfServiceConfigWriter.WriteWcfServiceConfig(settings, sources, report, ref todo);
            w.WcfServiceConfigWriter.WriteWcfServiceConfig(settings, wcf.ProjectConfigFileNameLocal, sources, report, ref todo);
            var interfaces = new List<string>();
            w.WcfServiceInterfacesWriter.WriteWcfServiceInterfaces(settings, sources, report, ref interfaces);
            // Interface files go in as plain compile items; the object writer's files below carry
            // their parent files.
            w.ProjectFileWriter.IncludeCompileFiles(wcf.ProjectFileNameLocal, interfaces.ToArray(), null);
            w.WcfServiceMarkupWriter.WriteWcfServiceMarkup(settings, sources, report);
            var files = new List<DependencyIncludeFile>();
            w.WcfServiceObjectsWriter.WriteWcfServiceObjects(settings, sources, report, ref files, ref todo);
            foreach (DependencyIncludeFile f in files)
                w.ProjectFileWriter.IncludeFiles(wcf.ProjectFileNameLocal, f.IncludeFileName, f.IncludeFileType, f.DependentUponFileName, f.DependencyFileType);
            // The service project references both the data and business layer projects.
            w.ProjectFileWriter.IncludeReferenceProjects(wcf.ProjectFileNameLocal, source.DAOPreferences.ProjectFileNameLocal, source.BOPreferences.ProjectFileNameLocal);

            // WriteProjectConfigAndCommonDataLayerConfig per linked project: the clients have no db config file.
            foreach (ILinkedProjectSettings linked in settings.LinkedProjects.Where(l => !string.IsNullOrEmpty(l.ProjectDbConfigFileName)))
            {
                config.InsertDataLayerConfig(source, linked.ProjectDbConfigFileNameLocal);
                projectWriter.IncludeContentFiles(linked.ProjectFileNameLocal, new[] { linked.ProjectDbConfigFileNameLocal }, true);
            }
            string dbConfig = wcf.ProjectDbConfigFileNameLocal;
            // The included set is the interfaces, the object files with their parents, and the db
            // config.
            AssertIncluded(wcf.ProjectFileNameLocal, interfaces.Concat(Listed(files)).Concat(new[] { dbConfig }));
            Assert.Contains("Server=127.0.0.1;Port=3306;Database=shop", File.ReadAllText(dbConfig));
            // The single service: its contract takes in every business object's, its markup names the configured service.
            Assert.Contains(",IBOOrdersSvc", File.ReadAllText(interfaces.Single(f => f.EndsWith("IShopService.cs"))));
            // The one file that has a parent is the service code-behind. Its parent, the .svc
            // markup, must name the configured service class.
            Assert.Contains("Service=\"Shop.Wcf.ShopService\"", File.ReadAllText(files.Single(f => f.DependentUponFileName != null).DependentUponFileName.Replace('\\', '/')));
            Assert.Contains("<service behaviorConfiguration=\"Shop.Wcf.ShopServiceBehavior\" name=\"Shop.Wcf.ShopService\">", File.ReadAllText(wcf.ProjectConfigFileNameLocal));

            // The samples and WriteSampleProjectSettings, which adds no layer reference with WCF.
            foreach (ILinkedProjectSettings linked in new[] { settings.LinkedProject(LinkedProjectType.Wpf), settings.LinkedProject(LinkedProjectType.Webf) })
            {
                IWriterSamples writer = new CsWriterSamples(config, config, config, config, new VisualStudioProjectWriter());
                files = new List<DependencyIncludeFile>();
                if (linked.LinkedProjectType == LinkedProjectType.Wpf) writer.WriteWPFSample(settings, sources, report, ref files, ref todo);
                else writer.WriteWEBFSample(settings, sources, report, ref files, ref todo);
                foreach (DependencyIncludeFile f in files)
                    writer.ProjectFileWriter.IncludeFiles(linked.ProjectFileNameLocal, f.IncludeFileName, f.IncludeFileType, f.DependentUponFileName, f.DependencyFileType);
                AssertIncluded(linked.ProjectFileNameLocal, Listed(files));
            }

            // With project and config files modified automatically, the messages left are the two MainCtrl drops for a
            // wizard WCF solution (the wizard already opens the samples).
            var left = todo.Where(m => !m.IsProjectFileUpdate && !m.IsConfigUpdate).Select(m => m.Message).ToList();
            Assert.Equal(2, left.Count);
            Assert.All(left, m => Assert.True(m.Contains("sampleForm.ShowDialog();") || m.Contains("Response.Redirect(\"ClassicSample/MainFrame.aspx\");"), m));
        }

        /// <summary>The data source as WizardDataSourceCtrl adds it, then the wizard configures it.</summary>
        private static MYSQL1_DataSourceController AddSource(IWizardDataProject data, string root, out IProjectSettings project)
        {
            // The first call supplies the general settings that the source is built with. The
            // second call, made once the source is the only entry in ListDataSources, gives the
            // settings handed back through project.
            project = data.GetProjectSettings(false);
            var source = new MYSQL1_DataSourceController(root, project.GeneralSettings, CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.MYSQL55, Enums.CodeLanguage.CS))
            { DataSourceName = "ShopDb", Host = "127.0.0.1", Port = "3306", SchemaName = "shop", MYSQLUsername = "shop", MYSQLPassword = "shop" };
            // Clearing first leaves this source as the single entry, whatever the list held
            // before.
            project.ListDataSources.Clear();
            project.ListDataSources.Add(source);
            project = data.GetProjectSettings(true);
            return source;
        }

        /// <summary>The domain, every business object and collection selected (as the Api and the tool window do).</summary>
        private static void BuildDomain(MYSQL1_DataSourceController source)
        {
            string err;
            // Reads the schema from the database; on failure, err gives the reason as the assert
            // message.
            Assert.True(source.RefreshDataSource(out err), err);
            // Every schema object is selected before the domain is built.
            foreach (ISchemaObject s in source.SchemaObjectCollection) s.Selected = true;
            // With no synchronization context, the background build's continuations don't post
            // back to the test's context while this thread polls below.
            SynchronizationContext.SetSynchronizationContext(null);
            source.GenerateBusinessObjectsAsync();
            while (source.DomainBuildingInProgress) Thread.Sleep(50);
            // The domain build must report no errors.
            Assert.Empty(source.DomainErrors);
            // Every business object and each of its entity collections is selected.
            foreach (IBusinessObject b in source.BusinessObjectCollection)
            {
                b.Selected = true;
                foreach (ICollectionObject c in b.EntityCollections) c.Selected = true;
            }
        }

        private static IEnumerable<string> Listed(List<DependencyIncludeFile> files)
        {
            // Both the files and their parents are returned; null parents stay in, and
            // AssertIncluded drops them.
            return files.Select(f => f.IncludeFileName).Concat(files.Select(f => f.DependentUponFileName));
        }

        /// <summary>
        /// Each file exists under the project's folder and is an item of the project, once (an SDK-style project takes
        /// the files under its folder itself).
        /// </summary>
        private static void AssertIncluded(string projectFileName, IEnumerable<string> files)
        {
            string projectFile = File.ReadAllText(projectFileName);
            string projectDir = Path.GetDirectoryName(Path.GetFullPath(projectFileName));
            bool sdk = projectFile.Contains("<Project Sdk=");
            // Turns a path into the text of its Include attribute. Slashes are made forward, the
            // path is made absolute and cut after the project folder, then backslashes are
            // restored. For example, /tmp/x/App/View/A.xaml under /tmp/x/App gives
            // Include="View\A.xaml".
            Func<string, string> item = p => "Include=\"" + Path.GetFullPath(p.Replace('\\', '/')).Substring(projectDir.Length + 1).Replace('/', '\\') + "\"";
            // Null or empty entries (missing parents) and repeats are dropped before checking.
            var listed = files.Where(f => !string.IsNullOrEmpty(f)).Distinct().ToList();
            Assert.NotEmpty(listed);
            // Each file must exist below the project folder. The appended '/' stops a sibling such
            // as /tmp/x/App2 from passing for /tmp/x/App.
            Assert.All(listed, f => Assert.True(File.Exists(f) && Path.GetFullPath(f.Replace('\\', '/')).StartsWith(projectDir + "/"), f));
            // Splitting on the Include text counts how often it occurs. Two pieces means exactly
            // once; one piece means not at all, which an SDK project must show.
            Assert.All(listed, f => Assert.True(projectFile.Split(new[] { item(f) }, StringSplitOptions.None).Length == (sdk ? 1 : 2), item(f)));
        }
    }
}
