/*
 * Runs each new-project wizard writer on a unique temporary folder and checks what it leaves on
 * disk. Each case builds a SolutionSettings and a kind-specific wizard data object and attaches
 * one XML file data source. It then calls the writer, which reports the '|'-separated project file
 * paths through a ref string. Those paths, the Project entries of any written .sln, the saved
 * settings and every written file are checked against the case's expected names and the template
 * zip. A second test pre-creates the solution folder and expects the writer to refuse it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using ValtaTo.CodeWriters;
using ValtaTo.Common;
using ValtaTo.DataSources;
using ValtaTo.Interfaces;
using Enums = ValtaTo.Enums;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The new-project wizards as WizardWrapperCtrl.wizardCtrl_OnCreate runs them, behind a fresh trial. Needs
    /// MONO_IOMAP=all, and the templates and 7z.exe that the build puts beside ValtaTo.dll.
    /// </summary>
    [Collection("Licensing")]
    public class WizardTests
    {
        /// <summary>
        /// Every SolutionSettings and wizard data object in both tests is built for this
        /// environment.
        /// </summary>
        private const Enums.Environment Env = Enums.Environment.VisualStudio2017;

        // The licence as the Api's start-up evaluation gives it.
        internal static License Evaluate()
        {
            // A new Api loads DataSourceTests.ShopSettings so that Settings.Licence is filled by
            // project loading; both tests take their licence from here.
            var api = new Api();
            api.LoadProject(DataSourceTests.ShopSettings());
            return api.Settings.Licence;
        }

        // options: m multi-tier, i ASP.NET Identity, w WCF service, c Web and Wpf clients, x added to an open solution.
        [Theory]
        [InlineData("ClassLib", "WizardClassLib", "", "Shop")]
        [InlineData("NetCore2ClassLib", "WizardNetCore2ClassLib", "", "Shop")]
        [InlineData("Wpf", "WizardWpf", "", "Shop")]
        [InlineData("Winf", "WizardWinf", "x", "Shop")]
        [InlineData("Webf", "WizardWebf", "", "Shop")]
        [InlineData("Microservice", "WizardMicroservice", "m", "Shop.Svc Shop.Data Shop.Business")]
        [InlineData("Microservice", "WizardMicroservice", "", "Shop.Svc")]
        [InlineData("RestApi", "WizardRestApi", "mi", "Shop.RestApi Shop.Data Shop.Business")]
        [InlineData("RestApi", "WizardRestApi", "", "Shop.RestApi")]
        [InlineData("Mvc", "WizardRestApi", "m", "Shop.Mvc Shop.Data Shop.Business")]
        [InlineData("Mvc", "WizardRestApi", "i", "Shop.Mvc")]
        [InlineData("AspCore2", "WizardAspCore2", "mi", "Shop.Web Shop.Data Shop.Business")]
        [InlineData("AspCore2", "WizardAspCore2", "", "Shop.Web")]
        [InlineData("Wcf", "MultiWizard", "wc", "Shop.Wcf Shop.Data Shop.Business Shop.Web Shop.Wpf")]
        [InlineData("Wcf", "MultiWizard", "c", "Shop.Data Shop.Business Shop.Web Shop.Wpf")]
        public void WizardWritesTheProjectsItsSettingsName(string kind, string zip, string options, string projects)
        {
            License license = Evaluate();
            // A fresh GUID folder per run keeps cases apart; an assertion that fails throws before
            // the final Directory.Delete, so that case's folder remains.
            string root = Path.Combine(Path.GetTempPath(), "wiz" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            var solution = new SolutionSettings(license, Env) { SolutionName = "Shop", SolutionLocation = root };
            // Options are single letters read independently, e.g. "mi" gives multi and identity
            // true with isNew true, and "x" alone turns isNew false.
            bool isNew = !options.Contains("x"), multi = options.Contains("m"), identity = options.Contains("i"), wcf = options.Contains("w"), clients = options.Contains("c");
            // The writer fills this through ref; later steps take its first entry as the main
            // project.
            string paths = "";
            IWizardDataProject data;
            // The writer is wrapped in a delegate so it runs only after the data source below has
            // been attached to the project settings.
            Func<string> write;
            switch (kind)
            {
                // Each case declares its own d inside braces, so the lambda captures the
                // concretely typed object its writer overload needs.
                case "ClassLib": { var d = new WizardDataClassLib(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = isNew }; data = d; write = () => WizardWriterClassLib.WriteProject(d, ref paths); break; }
                case "NetCore2ClassLib": { var d = new WizardDataNetCore2ClassLib(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = isNew }; data = d; write = () => WizardWriterNetCore2ClassLib.WriteProject(d, ref paths); break; }
                case "Wpf": { var d = new WizardDataWpf(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = isNew }; data = d; write = () => WizardWriterWpf.WriteProject(d, ref paths); break; }
                case "Winf": { var d = new WizardDataWinforms(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = isNew }; data = d; write = () => WizardWriterWinf.WriteProject(d, ref paths); break; }
                case "Webf": { var d = new WizardDataWebforms(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = isNew }; data = d; write = () => WizardWriterWebf.WriteProject(d, ref paths); break; }
                case "Microservice": { var d = new WizardDataMicroservice(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = isNew, MultiTierProject = multi }; data = d; write = () => WizardWriterMicroservice.WriteProject(d, ref paths); break; }
                case "RestApi": { var d = new WizardDataRestApi(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = isNew, MultiTierProject = multi, UseAspIdentity = identity }; data = d; write = () => WizardWriterRestApi.WriteProject(d, ref paths); break; }
                case "Mvc": { var d = new WizardDataMvc(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = isNew, MultiTierProject = multi, UseAspIdentity = identity }; data = d; write = () => WizardWriterMvc.WriteProject(d, ref paths); break; }
                case "AspCore2": { var d = new WizardDataAspCore2(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = isNew, MultiTierProject = multi, UseAspIdentity = identity }; data = d; write = () => WizardWriterAspCore2.WriteProject(d, ref paths); break; }
                default:
                    {
                        // The default branch serves the "Wcf" cases: "c" sets both Web and Wpf
                        // client flags and "w" adds the service project, so "wc" expects five
                        // projects and "c" four.
                        var d = new WizardDataWcf(solution, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "shop", IsNewSolution = isNew, MultiWcfProject = wcf, MultiWebProject = clients, MultiWpfProject = clients };
                        data = d;
                        // PostProcess runs on the same data after WriteProject and must return
                        // null; the solution path from WriteProject is still returned.
                        write = () => { string s = WizardWriterWcf.WriteProject(d, ref paths); Assert.Null(WizardWriterWcf.PostProcess(d)); return s; };
                        break;
                    }
            }

            // The data source as WizardDataSourceCtrl adds it (an XML file source).
            IProjectSettings project = data.GetProjectSettings(false);
            // The controller is rooted at the solution location and given the field type converter
            // for XML file sources in the wizard's language.
            var source = new XmlFile_DataSourceController(solution.SolutionLocation, project.GeneralSettings, CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.XMLFILE, data.eCodeLanguage));
            // Dots are removed after prefixing and suffixing, e.g. a safe project name "Shop.Web"
            // would give "zShopWebConn".
            source.DataSourceName = ("z" + data.SafeProjectName + "Conn").Replace(".", "");
            // Clearing first leaves this as the only data source in the settings.
            project.ListDataSources.Clear();
            project.ListDataSources.Add(source);
            // The settings are fetched again with true after the source is attached, and every
            // later settings check uses this object.
            project = data.GetProjectSettings(true);
            // Returns the .sln path for a new solution, or "" when adding to an open one.
            string sln = write();

            string folder = Path.Combine(root, "Shop");
            string[] expected = projects.Split(' ');
            // Names are compared without order and without extension, so
            // "…/Shop.Data/Shop.Data.csproj" counts as "Shop.Data".
            Assert.Equal(expected.OrderBy(p => p), paths.Split('|').Select(Path.GetFileNameWithoutExtension).OrderBy(p => p));
            Assert.All(paths.Split('|'), p => Assert.True(File.Exists(p), p));
            // Adding to an open solution must return "" and create no .sln in the Shop folder.
            if (!isNew)
                Assert.True(sln == "" && Directory.GetFiles(folder, "*.sln").Length == 0);
            else
            {
                Assert.Equal(Path.Combine(folder, "Shop.sln"), Path.GetFullPath(sln));
                // Captures the name and relative path from each line of the form Project("{guid}")
                // = "Name", "Path".
                var entries = Regex.Matches(File.ReadAllText(sln), "^Project\\(\"\\{[^}]+\\}\"\\) = \"([^\"]+)\", \"([^\"]+)\"", RegexOptions.Multiline).Cast<Match>().ToList();
                Assert.Equal(expected.OrderBy(p => p), entries.Select(e => e.Groups[1].Value).OrderBy(p => p));
                // Backslashes become '/' so the relative paths in the .sln resolve on Mono as
                // well.
                Assert.All(entries, e => Assert.True(File.Exists(Path.Combine(folder, e.Groups[2].Value.Replace('\\', '/'))), e.Value));
            }

            // The settings the wizard saved point at what was written.
            string msg = "";
            // ValidateOutputFilePaths reports its reason through msg, which becomes the assertion
            // message.
            Assert.True(project.ValidateOutputFilePaths(ref msg), msg);
            Assert.All(project.GeneralSettings.LinkedProjects, lp => Assert.True(File.Exists(lp.ProjectFileNameLocal), lp.ProjectFileName));
            Assert.True(File.Exists(source.BOPreferences.ProjectFileNameLocal) && File.Exists(source.DAOPreferences.ProjectFileNameLocal));

            // No stub name, template GUID or template port is left in what was written.
            string stub, templateText;
            // The template zip is found beside the assembly that defines WizardWriterBase, using
            // its CodeBase as a local path.
            using (var archive = ZipFile.OpenRead(Path.Combine(Path.GetDirectoryName(new Uri(typeof(WizardWriterBase).Assembly.CodeBase).LocalPath), zip + ".zip")))
            {
                // The stub is the prefix of the single entry ending in Solution.sln; Single throws
                // if there is none or more than one.
                stub = archive.Entries.Single(e => e.FullName.EndsWith("Solution.sln")).Name.Replace("Solution.sln", "");
                templateText = string.Concat(archive.Entries.Where(e => Regex.IsMatch(e.Name, "\\.(csProj|sln|pubxml)$")).Select(e => new StreamReader(e.Open()).ReadToEnd()));
            }
            // Project type GUIDs are removed first because written projects keep them; only the
            // template's own GUIDs stay forbidden.
            templateText = Regex.Replace(templateText, "Project\\(\"\\{[^}]+\\}\"\\)|<ProjectTypeGuids>.*</ProjectTypeGuids>", "");
            // Only uppercase-hex GUIDs are matched in the template, but both sides are uppercased
            // below, so any case of a copied GUID is caught.
            string[] forbidden = Regex.Matches(templateText, "[0-9A-F]{8}(-[0-9A-F]{4}){3}-[0-9A-F]{12}").Cast<Match>().Select(m => m.Value)
                .Concat(new[] { stub, "65040", "53263" }).Distinct().ToArray();
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                // Every file under the Shop folder is read, including ones no project lists.
                string text = File.ReadAllText(file).ToUpperInvariant();
                Assert.All(forbidden, f => Assert.False(text.Contains(f.ToUpperInvariant()), f + " in " + file));
            }

            // Branches: ASP.NET Identity sources kept or dropped, the WCF service reference kept or dropped.
            string main = Path.GetDirectoryName(paths.Split('|')[0]);
            // For the kinds with an identity option, AccountController.cs must exist in the main
            // project folder exactly when "i" was given.
            if (kind == "RestApi" || kind == "Mvc" || kind == "AspCore2")
                Assert.Equal(identity, File.Exists(Path.Combine(main, "Controllers", "AccountController.cs")));
            if (kind == "Wcf")
            {
                // The Web client must reference ServiceReference1 exactly when "w" added the
                // service project.
                Assert.Equal(wcf, File.ReadAllText(Path.Combine(folder, "Shop.Web", "Shop.Web.csproj")).Contains("ServiceReference1"));
                Assert.DoesNotContain("//", File.ReadAllText(Path.Combine(folder, "Shop.Wpf", "MainWindow.xaml.cs"))); // PostProcess opens the sample
            }
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Creating root/Shop beforehand must make WriteProject throw;
        /// Assert.Throws&lt;Exception&gt; passes only for that exact type, not a subclass, and the
        /// message must mention the existing folder.
        /// </summary>
        [Fact]
        public void NewSolutionFolderThatExistsIsRefused()
        {
            License license = Evaluate();
            string root = Path.Combine(Path.GetTempPath(), "wiz" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Shop"));
            // IsNewSolution is left at its default here, and ProjectName matches the solution
            // name.
            var data = new WizardDataWpf(new SolutionSettings(license, Env) { SolutionName = "Shop", SolutionLocation = root }, license, Env, Enums.CodeLanguage.CS, true) { ProjectName = "Shop" };
            string paths = "";
            Assert.Contains("Folder already exists", Assert.Throws<Exception>(() => WizardWriterWpf.WriteProject(data, ref paths)).Message);
            Directory.Delete(root, true);
        }
    }
}
