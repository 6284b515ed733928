using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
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
            var license = WizardTests.Evaluate();
            string root = Path.Combine(Path.GetTempPath(), "smp" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            var solution = new SolutionSettings(license, Env) { SolutionName = "Shop", SolutionLocation = root };
            string paths = "";
            IWizardDataProject data;
            Action write;
            switch (kind)
            {
                case "Winf": { var d = new WizardDataWinforms(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = true }; data = d; write = () => WizardWriterWinf.WriteProject(d, ref paths); break; }
                case "Webf": { var d = new WizardDataWebforms(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = true }; data = d; write = () => WizardWriterWebf.WriteProject(d, ref paths); break; }
                case "Mvc": { var d = new WizardDataMvc(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = true, MultiTierProject = true }; data = d; write = () => WizardWriterMvc.WriteProject(d, ref paths); break; }
                case "AspCore2": { var d = new WizardDataAspCore2(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = true }; data = d; write = () => WizardWriterAspCore2.WriteProject(d, ref paths); break; }
                default: { var d = new WizardDataWpf(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = true }; data = d; write = () => WizardWriterWpf.WriteProject(d, ref paths); break; }
            }

            // The data source as WizardDataSourceCtrl adds it, then the wizard configures it and writes the projects.
            IProjectSettings project = data.GetProjectSettings(false);
            var source = new MYSQL1_DataSourceController(root, project.GeneralSettings, CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.MYSQL55, Enums.CodeLanguage.CS))
            { DataSourceName = "ShopDb", Host = "127.0.0.1", Port = "3306", SchemaName = "shop", MYSQLUsername = "shop", MYSQLPassword = "shop" };
            project.ListDataSources.Clear();
            project.ListDataSources.Add(source);
            project = data.GetProjectSettings(true);
            write();
            IGeneralSettings settings = project.GeneralSettings;
            ILinkedProjectSettings linked = settings.LinkedProjects.Single();
            if (kind == "WpfMvvm") ((LinkedProjectSettingsWpf)linked).UseMvvm = true;

            // The domain, every business object and collection selected (as the Api and the tool window do).
            string err;
            Assert.True(source.RefreshDataSource(out err), err);
            foreach (ISchemaObject s in source.SchemaObjectCollection) s.Selected = true;
            SynchronizationContext.SetSynchronizationContext(null);
            source.GenerateBusinessObjectsAsync();
            while (source.DomainBuildingInProgress) Thread.Sleep(50);
            Assert.Empty(source.DomainErrors);
            foreach (IBusinessObject b in source.BusinessObjectCollection)
            {
                b.Selected = true;
                foreach (ICollectionObject c in b.EntityCollections) c.Selected = true;
            }

            // MainCtrl: CreateWriterSampleInstance, the sample writer, WriteProjectConfigAndCommonDataLayerConfig,
            // WriteSampleProjectSettings.
            var config = new ConfigWriter();
            IWriterSamples writer = new CsWriterSamples(config, config, config, config, new VisualStudioProjectWriter());
            var sources = new List<IDataSource> { source };
            var files = new List<DependencyIncludeFile>();
            var todo = new List<ThingsToDoMessage>();
            ReportResultLineDelegate report = line => { };
            var mvc = linked as LinkedProjectSettingsMvc;
            if (mvc != null) writer.ProjectFileWriter.Version = mvc.MvcVersion;
            if (kind == "Mvc") writer.WriteMVCSample(settings, sources, report, ref files, ref todo);
            else if (kind == "AspCore2") writer.WriteAspCore2Sample(settings, sources, report, ref files, ref todo);
            else if (kind == "Winf") writer.WriteWINFSample(settings, sources, report, ref files, ref todo);
            else if (kind == "Webf") writer.WriteWEBFSample(settings, sources, report, ref files, ref todo);
            else writer.WriteWPFSample(settings, sources, report, ref files, ref todo);
            Assert.NotEmpty(files);

            Assert.False(string.IsNullOrEmpty(linked.ProjectDbConfigFileName));
            writer.DataLayerConfigWriter.InsertDataLayerConfig(source, linked.ProjectDbConfigFileNameLocal);
            writer.ProjectFileWriter.IncludeContentFiles(linked.ProjectFileNameLocal, new[] { linked.ProjectDbConfigFileNameLocal }, true);
            foreach (DependencyIncludeFile f in files)
                writer.ProjectFileWriter.IncludeFiles(linked.ProjectFileNameLocal, f.IncludeFileName, f.IncludeFileType, f.DependentUponFileName, f.DependencyFileType);
            foreach (string layer in new[] { source.DAOPreferences.ProjectFileNameLocal, source.BOPreferences.ProjectFileNameLocal })
                if (layer.ToLower() != linked.ProjectFileNameLocal.ToLower())
                    writer.ProjectFileWriter.IncludeReferenceProjects(linked.ProjectFileNameLocal, new[] { layer });

            // Each file the writer lists exists and is an item of the project, once (an SDK-style project takes the files
            // under its folder itself); so is the data-layer config.
            string projectFile = File.ReadAllText(linked.ProjectFileNameLocal);
            string projectDir = Path.GetDirectoryName(Path.GetFullPath(linked.ProjectFileNameLocal));
            bool sdk = projectFile.Contains("<Project Sdk=");
            Func<string, string> item = p => "Include=\"" + Path.GetFullPath(p.Replace('\\', '/')).Substring(projectDir.Length + 1).Replace('/', '\\') + "\"";
            var listed = files.Select(f => f.IncludeFileName).Concat(files.Select(f => f.DependentUponFileName)).Where(f => !string.IsNullOrEmpty(f))
                .Concat(new[] { linked.ProjectDbConfigFileNameLocal }).Distinct().ToList();
            Assert.All(listed, f => Assert.True(File.Exists(f) && Path.GetFullPath(f.Replace('\\', '/')).StartsWith(projectDir + "/"), f));
            Assert.All(listed, f => Assert.True(projectFile.Split(new[] { item(f) }, StringSplitOptions.None).Length == (sdk ? 1 : 2), item(f)));
            Assert.Contains("Server=127.0.0.1;Port=3306;Database=shop", File.ReadAllText(linked.ProjectDbConfigFileNameLocal));
            if (kind == "Mvc")
                Assert.True(projectFile.Contains("Shop.Data.csproj") && projectFile.Contains("Shop.Business.csproj"));
            // The WinForms main frame is a Form: compiled, not marked as a user control.
            if (kind == "Winf")
                Assert.Equal("Compile", XDocument.Parse(projectFile).Descendants().Single(e => (string)e.Attribute("Include") == "ClassicSample\\MainFrame.cs" && !e.HasElements).Name.LocalName);
        }
    }
}
