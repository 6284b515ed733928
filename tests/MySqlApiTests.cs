/*
 * Runs the ApiExample program against a copy of its Shop folder and a live MySQL or MariaDB
 * database, and checks the files, projects and database objects each settings variant produces.
 * Compile builds a generated project with CodeDom, following its project references recursively,
 * so generated code is shown to compile. Other tests call the MySQL controller directly:
 * Controller sets up the connection and Build refreshes the schema, selects entities and polls
 * until the domain build ends. Scalar runs counting queries, so the tests can check routines,
 * tables and constraints that the runs created on the server.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.CSharp;
using MySql.Data.MySqlClient;
using ValtaTo.CodeWriters;
using ValtaTo.Common;
using ValtaTo.DataSources;
using ValtaTo.Interfaces;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The MySQL data source through the Api example program, against the MariaDB schema that
    /// tests/db/setup.sh loads (127.0.0.1:3306, database shop, user shop).
    /// </summary>
    public class MySqlApiTests
    {
        /// <summary>
        /// Every test except the identity one uses this database.
        /// </summary>
        const string ShopConnection = "Server=127.0.0.1;Port=3306;Uid=shop;Pwd=shop;Database=shop";
        /// <summary>
        /// ApiExample.exe and its Shop folder are both looked for in the test output folder.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Old-style project files put every element in the MSBuild namespace, so the Descendants
        /// lookups below need it.
        /// </summary>
        static readonly XNamespace Ms = "http://schemas.microsoft.com/developer/msbuild/2003";

        static string Temp()
        {
            // Each call gives a new, empty folder, so runs never see files from one another.
            string dir = Path.Combine(Path.GetTempPath(), "mysqlapi-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A copy of the example's Shop folder (settings file and empty projects).</summary>
        static string CopyShop()
        {
            // Copies every file in the tree, so the generated projects are written into the copy
            // and the example's own files are never changed.
            string src = Path.Combine(Bin, "Shop"), dst = Temp();
            foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                // Skipping src.Length + 1 characters drops the source folder and its separator;
                // with src "/b/Shop", the file "/b/Shop/Sp.Data/a.csproj" becomes
                // "Sp.Data/a.csproj".
                string t = Path.Combine(dst, f.Substring(src.Length + 1));
                // File.Copy does not create folders, so the target's parent is made first.
                Directory.CreateDirectory(Path.GetDirectoryName(t));
                File.Copy(f, t);
            }
            return dst;
        }

        /// <summary>Runs the example program as a fresh install would (new trial licence).</summary>
        static string RunExample(params string[] args)
        {
            // Under Mono the program is started through the mono command with the exe path as its
            // first argument; elsewhere the exe is started directly.
            bool mono = Type.GetType("Mono.Runtime") != null;
            string exe = Path.Combine(Bin, "ApiExample.exe");
            // Each argument is wrapped in double quotes, so a path with spaces stays one argument.
            string argLine = string.Join(" ", args.Select(a => "\"" + a + "\""));
            var psi = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + argLine : argLine)
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // Each run gets its own empty HOME and registry folders, so nothing stored by an
            // earlier run is seen.
            psi.EnvironmentVariables["HOME"] = Temp();
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Temp();
            // MONO_IOMAP=all lets Mono resolve paths written with backslashes or in a different
            // case, as Windows-style settings contain.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                // Standard error is read asynchronously while standard output is read to the end,
                // so neither pipe can fill up and stall the process.
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Reading Result after exit joins the error text to the output used in the
                // assertion messages.
                output += err.Result;
                Assert.True(p.ExitCode == 0, output);
                // The program can report an error in its output and still exit with code 0, so the
                // text is checked too.
                Assert.DoesNotContain("Error occurred", output);
                return output;
            }
        }

        /// <summary>
        /// Compiles the Compile items of a generated-into project as a class library, with the
        /// assemblies and projects it references; returns the assembly path.
        /// </summary>
        static string Compile(string csproj)
        {
            XDocument doc = XDocument.Load(csproj);
            string dir = Path.GetDirectoryName(csproj);
            // Includes are relative to the project folder and written with backslashes; they are
            // turned into full paths with forward slashes.
            Func<string, string> path = s => Path.GetFullPath(Path.Combine(dir, s.Replace('\\', '/')));
            string[] files = doc.Descendants(Ms + "Compile").Select(c => path(c.Attribute("Include").Value)).ToArray();
            Assert.NotEmpty(files);
            // Anything after the first comma in a reference (version and other details) is
            // dropped. MySql.Data resolves to the assembly these tests load, and any other
            // reference becomes its name plus ".dll" for the compiler to find.
            var refs = doc.Descendants(Ms + "Reference").Select(r => r.Attribute("Include").Value.Split(',')[0])
                .Select(n => n == "MySql.Data" ? typeof(MySqlConnection).Assembly.Location : n + ".dll")
                .Concat(doc.Descendants(Ms + "ProjectReference").Select(r => Compile(path(r.Attribute("Include").Value))));
            // Distinct drops references listed twice; the output goes to a new temp folder named
            // after the project.
            var cp = new CompilerParameters(refs.Distinct().ToArray(), Path.Combine(Temp(), Path.GetFileNameWithoutExtension(csproj) + ".dll"));
            CompilerResults res = new CSharpCodeProvider().CompileAssemblyFromFile(cp, files);
            // Only errors, not warnings, are listed in the failure message.
            Assert.False(res.Errors.HasErrors, csproj + "\n" + string.Join("\n", res.Errors.Cast<CompilerError>().Where(e => !e.IsWarning)));
            return cp.OutputAssembly;
        }

        static long Scalar(string connection, string sql, params object[] values)
        {
            using (var c = new MySqlConnection(connection))
            {
                c.Open();
                var cmd = new MySqlCommand(sql, c);
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                // Convert.ToInt64 accepts whatever numeric type the server returns for the scalar.
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        static string[] Files(string dir, string pattern)
        {
            // Only bare file names from all subfolders are returned, and duplicates are kept.
            return Directory.GetFiles(dir, pattern, SearchOption.AllDirectories).Select(Path.GetFileName).ToArray();
        }

        [Fact]
        public void StoredProcedureVariant_WritesDataAndBusinessProjects_AndScriptsTheDatabase()
        {
            string shop = CopyShop();
            // The procedure is dropped first, so a count of 1 afterwards shows that this run
            // scripted it onto the server.
            Scalar(ShopConnection, "drop procedure if exists shop_orders_getone");
            string output = RunExample(Path.Combine(shop, "Shop.cdp"), "ShopSp");

            // The message is text printed by the example program about the domain build.
            Assert.Contains("4 business domain objects found", output);
            Assert.Contains("ShopSp.sql", Files(shop, "*.sql"));
            // dao_spautoscriptdatabase: the script's procedures are created on the server.
            Assert.Equal(1, Scalar(ShopConnection, "select count(*) from information_schema.routines where routine_schema=@p0 and routine_name=@p1", "shop", "shop_orders_getone"));
            // automaticallymodifyprojectfiles: files included, the business project references the data project.
            XDocument bo = XDocument.Load(Path.Combine(shop, "Sp.Business", "Sp.Business.csproj"));
            Assert.Contains(bo.Descendants(Ms + "ProjectReference"), r => r.Attribute("Include").Value.Contains("Sp.Data.csproj"));
            // The compile includes the data project through its project reference, so both
            // generated projects must build.
            Compile(Path.Combine(shop, "Sp.Business", "Sp.Business.csproj"));
            // with collections: a customer holds its orders
            Assert.Contains("List<BOOrders> _boOrdersCollection;", File.ReadAllText(Path.Combine(shop, "Sp.Business", "Implementation", "BOCustomer.cs")));
        }

        [Fact]
        public void InlineSqlRepositoryVariant_CompilesWithoutScript()
        {
            string shop = CopyShop();
            RunExample(Path.Combine(shop, "Shop.cdp"), "ShopInline");

            // The inline-SQL variant writes no script at all.
            Assert.Empty(Files(shop, "*.sql"));
            Assert.Contains("RepositoryFactory.cs", Files(shop, "*.cs"));
            Assert.Contains("InlineProcs", File.ReadAllText(Path.Combine(shop, "Inline", "Implementation", "DAOOrders.cs")));
            string dll = Compile(Path.Combine(shop, "Inline", "Inline.csproj"));

            // the generated IN criterion keeps a quote inside a listed value: the query runs and finds Ann
            string where = DataSourceTests.InSql(System.Reflection.Assembly.LoadFrom(dll).GetType("ShopInline.Data.DataCriterionIn", true), "name");
            // Running the fragment on the server shows the doubled quote is valid SQL; exactly one
            // customer row must match.
            Assert.Equal(1, Scalar(ShopConnection, "select count(*) from customer where " + where));
        }

        [Fact]
        public void InlineSqlRepositoryVariant_ImplementationOnly_WritesTheCriteriaClasses()
        {
            string shop = CopyShop(), cdp = Path.Combine(shop, "Shop.cdp");
            // The interface scope setting is added by inserting text before the business namespace
            // tag; if that exact text is absent, Replace changes nothing.
            File.WriteAllText(cdp, File.ReadAllText(cdp).Replace("<bo_classnamespace>ShopInline.Business", "<bo_interfacescope>False</bo_interfacescope><bo_classnamespace>ShopInline.Business"));
            RunExample(cdp, "ShopInline");

            // Only the Implementation folder is listed, where the criteria classes must appear.
            string[] files = Files(Path.Combine(shop, "Inline", "Implementation"), "*.cs");
            Assert.Contains("BOCustomer.cs", files);
            Assert.Contains("Criteria.cs", files);
            Assert.Contains("CriteriaExpression.cs", files);
        }

        [Fact]
        public void WcfVariant_WritesServiceProject_AndKeepsItsWebConfig()
        {
            string shop = CopyShop();
            RunExample(Path.Combine(shop, "Shop.cdp"), "ShopWcf");

            // The service's Web.config must still hold its compilation section after the run,
            // alongside the behavior added for the orders service.
            string web = File.ReadAllText(Path.Combine(shop, "Wcf.Service", "Web.config"));
            Assert.Contains("<compilation", web);
            Assert.Contains("BOOrdersSvcBehavior", web);
            Assert.Contains("BOOrdersSvc.svc", Files(shop, "*.svc"));
            Assert.Contains("IBOOrdersSvc.cs", Files(shop, "*.cs"));
            // The service project is compiled together with any projects it references.
            Compile(Path.Combine(shop, "Wcf.Service", "Wcf.Service.csproj"));
        }

        [Fact]
        public void ChosenEntities_AreWrittenAlone_WithCollectionsOnlyWhenAsked()
        {
            string shop = CopyShop(), cdp = Path.Combine(shop, "Shop.cdp");
            string business = Path.Combine(shop, "Sp.Business", "Implementation");
            // no schema: the entity matches in any schema, ignoring case; related tables join the domain only
            Assert.Contains("1 business domain objects selected", RunExample(cdp, "ShopSp", "--no-collections", "ORDERS"));
            // An exact match: the related customer and order_line tables join the domain build but
            // get no business class files.
            Assert.Equal(new[] { "BOOrders.cs" }, Files(business, "BO*.cs"));
            Assert.DoesNotContain("_boOrderLineCollection", File.ReadAllText(Path.Combine(business, "BOOrders.cs")));

            // with collections the child table is written too
            RunExample(cdp, "ShopSp", "shop.orders");
            // Sorted, because the order in which files are listed is not fixed.
            Assert.Equal(new[] { "BOOrderLine.cs", "BOOrders.cs" }, Files(business, "BO*.cs").OrderBy(f => f).ToArray());
            Assert.Contains("List<BOOrderLine> _boOrderLineCollection;", File.ReadAllText(Path.Combine(business, "BOOrders.cs")));
            Compile(Path.Combine(shop, "Sp.Business", "Sp.Business.csproj"));
        }

        [Fact]
        public void OldLayoutSettings_AreUpgradedOnLoad()
        {
            string root = Temp();
            Directory.CreateDirectory(Path.Combine(root, "Out"));
            string file = Path.Combine(root, "Old.cdp");
            // The format fills {0} with the root and {1} with its Out folder; the XML holds no
            // other braces, so string.Format leaves the rest as it is.
            File.WriteAllText(file, string.Format(@"<configuration><version>4.9</version><project>
<projectname>Old</projectname><projectlocation>{0}</projectlocation><codelanguage>CS</codelanguage>
<generalsettings><automaticallymodifyprojectfiles>False</automaticallymodifyprojectfiles></generalsettings>
<datasources><mysql1datasource><datasourceid>5a1c9a52-0000-4000-8000-000000000009</datasourceid><datasourcename>OldShop</datasourcename>
<host>127.0.0.1</host><port>3306</port><schemaname>shop</schemaname><mysqlusername>shop</mysqlusername><mysqlpassword>shop</mysqlpassword>
<dao_classprefix>DAO</dao_classprefix><dao_classnamespace>Old.Data</dao_classnamespace><dao_classoutputfilepath>{1}</dao_classoutputfilepath>
<dao_projectfilename></dao_projectfilename><dao_spautoscriptdatabase>False</dao_spautoscriptdatabase><dao_sptblprefixestoignore></dao_sptblprefixestoignore>
<dao_spprefix>old_</dao_spprefix><dao_spreturnerrorcode>False</dao_spreturnerrorcode><dao_spprefixparameters>False</dao_spprefixparameters>
<dao_spincludedropifexists>False</dao_spincludedropifexists><dao_spincludenocount>False</dao_spincludenocount><dao_spoutputfilepath></dao_spoutputfilepath>
<bo_includewcfattributes>False</bo_includewcfattributes><bo_classprefix>BO</bo_classprefix><bo_classnamespace>Old.Business</bo_classnamespace>
<bo_classoutputfilepath>{1}</bo_classoutputfilepath><bo_projectfilename></bo_projectfilename></mysql1datasource></datasources>
</project></configuration>", root, Path.Combine(root, "Out")));

            // The old-layout file is upgraded on load; the run must exit cleanly and write classes
            // into the Out folder the old settings name.
            RunExample(file, "Old", "shop.customer");

            string[] files = Files(Path.Combine(root, "Out"), "*.cs");
            Assert.Contains("DAOCustomer.cs", files);
            Assert.Contains("BOCustomer.cs", files);
        }

        static MYSQL1_DataSourceController Controller(string schema, string prefixesToIgnore = "")
        {
            // The field type converter comes from the factory for MySQL and C#, as the program
            // itself would obtain it.
            var ds = new MYSQL1_DataSourceController(Temp(), new GeneralSettings2(),
                CodeWriterFactory.GetFieldTypeConverter(ValtaTo.Enums.DataSourceType.MYSQL55, ValtaTo.Enums.CodeLanguage.CS))
            { Host = "127.0.0.1", Port = "3306", SchemaName = schema, MYSQLUsername = "shop", MYSQLPassword = "shop", DataSourceName = "Shop" };
            // The prefixes are cut from table names when class names are formed; an empty string
            // cuts nothing.
            ds.DAOPreferences.TblPrefixesToIgnore = prefixesToIgnore;
            return ds;
        }

        static void Build(IDataSource ds, params string[] entities)
        {
            string err;
            // The schema must be read before any entity can be selected.
            Assert.True(ds.RefreshDataSource(out err), err);
            foreach (ISchemaObject s in ds.SchemaObjectCollection)
                s.Selected = entities.Length == 0 || entities.Contains(s.EntityName);
            // The build starts with no synchronization context on this thread, and the loop that
            // follows polls DomainBuildingInProgress every 50 ms with no timeout.
            SynchronizationContext.SetSynchronizationContext(null);
            ds.GenerateBusinessObjectsAsync();
            while (ds.DomainBuildingInProgress) Thread.Sleep(50);
        }

        [Fact]
        public void DomainBuild_ReadsKeyFlags_AndFollowsForeignKeys()
        {
            var ds = Controller("shop");
            // Only orders is selected; the assertions below expect its parent table and its child
            // table to join through foreign keys.
            Build(ds, "orders");

            Assert.Empty(ds.DomainErrors);
            // Sorted so the comparison does not depend on build order.
            Assert.Equal(new[] { "customer", "order_line", "orders" }, ds.BusinessObjectCollection.Select(b => b.DataObject.Entity.EntityName).OrderBy(n => n).ToArray());
            IBusinessObject orders = ds.BusinessObjectCollection.Single(b => b.DataObject.Entity.EntityName == "orders");
            IEntityField id = orders.DataObject.Entity.Fields.Single(f => f.FieldName == "id");
            // The id column must carry both the primary key and identity flags without being taken
            // for a foreign key.
            Assert.True(id.IsPrimaryKey && id.IsIdentity && !id.IsForeignKey);
            IEntityField fk = orders.DataObject.Entity.Fields.Single(f => f.FieldName == "customer_id");
            Assert.True(fk.IsForeignKey && !fk.IsPrimaryKey);
            Assert.Equal("customer", fk.ForeignKeyReference.PrimaryKeyEntityName);
            // The single entity collection on orders is its order_line children.
            Assert.Equal("order_line", orders.EntityCollections.Single().BusinessObject.DataObject.Entity.EntityName);
            IBusinessObject customer = ds.BusinessObjectCollection.Single(b => b.DataObject.Entity.EntityName == "customer");
            Assert.True(customer.DataObject.Entity.Fields.Single(f => f.FieldName == "email").HasUniqueConstraint);
        }

        [Fact]
        public void DomainBuild_ClassNameClash_FailsWithOneError()
        {
            // "customer_" stripped from customer_orders gives the class name of orders.
            var ds = Controller("shop", "customer_");
            // Every entity is selected, so customer_orders and orders both reach class naming.
            Build(ds);

            Assert.Empty(ds.BusinessObjectCollection);
            Assert.Contains("classes called BOOrders", Assert.Single(ds.DomainErrors));
            // a failed build is not remembered as done: asked again, it builds and fails again
            var done = new ManualResetEventSlim();
            // Starts true, so false can only come from the completion event reporting failure.
            bool rebuilt = true;
            ds.OnBusinessObjectsRegenerationComplete += (s, e) => { rebuilt = e.BuildSuccessful; done.Set(); };
            ds.GenerateBusinessObjectsAsync();
            // Waits up to 60 seconds for the rebuild to report.
            Assert.True(done.Wait(60000));
            Assert.False(rebuilt);
        }

        [Theory]
        [InlineData("AspCore2", "identityroleclaim")]
        [InlineData(null, "identityuserprofile")]
        public void IdentityTables_AreCreatedWithTheirForeignKeys_Rerunnable(string version, string layoutTable)
        {
            // A separate database is used, so dropping and creating the identity tables leaves
            // shop alone.
            const string conn = "Server=127.0.0.1;Port=3306;Uid=shop;Pwd=shop;Database=shop_identity";
            using (var c = new MySqlConnection(conn))
            {
                c.Open();
                // Foreign key checks are off while dropping, so the tables can go in any order
                // even though they refer to each other.
                new MySqlCommand("set foreign_key_checks=0; drop table if exists identityuser, identityrole, identityuserclaim, identityuserlogin, identityuserrole, identityusertoken, identityroleclaim, identityuserprofile; set foreign_key_checks=1;", c).ExecuteNonQuery();
            }
            var ds = Controller("shop_identity");
            ds.RunAspIdentitySchemaUpdate(version);
            // The second run meets tables that already exist and must still succeed; its result
            // pairs the schema with each table name.
            Tuple<string, string>[] tables = ds.RunAspIdentitySchemaUpdate(version);

            // The version decides the layout: "AspCore2" creates identityroleclaim, while null
            // creates identityuserprofile.
            Assert.Contains(tables, t => t.Item1 == "shop_identity" && t.Item2 == layoutTable);
            Assert.Equal(1, Scalar(conn, "select count(*) from information_schema.tables where table_schema=@p0 and table_name=@p1", "shop_identity", layoutTable));
            // Every table the run reports must exist on the server.
            Assert.All(tables, t => Assert.Equal(1, Scalar(conn, "select count(*) from information_schema.tables where table_schema=@p0 and table_name=@p1", "shop_identity", t.Item2)));
            // user roles (2), claims (1) and logins (1) refer to their users and roles
            Assert.Equal(4, Scalar(conn, "select count(*) from information_schema.referential_constraints where constraint_schema=@p0", "shop_identity"));
        }
    }
}
