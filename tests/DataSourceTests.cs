/*
 * Drives the SQL Server, Oracle, MySQL and XML file data source controllers directly, with no live
 * database behind them. AddObject builds one selected business object by hand in place of a domain
 * build. Write runs a code writer into the source's output folder and reads every file back by
 * name, and the tests then match fragments of the generated classes and scripts. InSql compiles
 * the generated criteria classes in memory and runs their IN criterion through reflection;
 * MySqlApiTests reuses it. Each controller gets its own temp root from NewRoot, so no two tests
 * share an output folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using ValtaTo;
using ValtaTo.CodeWriters.CS.MSQL1;
using ValtaTo.CodeWriters.CS.OracleSQL1;
using ValtaTo.Common;
using ValtaTo.DataSources;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;
using Xunit;
using OracleDataObjects = ValtaTo.CodeWriters.CS.OracleSQL1.CsWriterDataObjects;
using SqlDataObjects = ValtaTo.CodeWriters.CS.MSQL1.CsWriterDataObjects;

namespace Tests
{
    [Collection("Licensing")]
    public class DataSourceTests
    {
        /// <summary>
        /// The compiler fills src with the path of this source file, so test data resolves to the
        /// DataSources folder beside it, wherever the tests run from; callers pass only the name.
        /// </summary>
        static string Data(string name, [CallerFilePath] string src = "") { return Path.Combine(Path.GetDirectoryName(src), "DataSources", name); }

        static string NewRoot()
        {
            // The "N" format gives 32 hex digits with no hyphens, so every call yields a new,
            // empty folder name.
            string root = Path.Combine(Path.GetTempPath(), "ds" + Guid.NewGuid().ToString("N"));
            // Out is created up front because the tests point ClassOutputFilePath at "~\\Out" and
            // then list that folder's files after writing.
            Directory.CreateDirectory(Path.Combine(root, "Out"));
            return root;
        }

        internal static string ShopSettings()
        {
            string cdp = Path.Combine(NewRoot(), "shop.cdp");
            // Every "DATA/" in the settings text becomes the DataSources folder plus "/", so
            // "DATA/a.xml" points into the test data. The copy goes into a fresh root, so the
            // original file is never changed.
            File.WriteAllText(cdp, File.ReadAllText(Data("shop.cdp")).Replace("DATA/", Path.GetDirectoryName(Data("x")) + "/"));
            return cdp;
        }

        static IEntityField F(IFieldTypeConverter c, string name, string type, int size, bool key = false)
        {
            // Precision takes the same size as Length. A key field is primary key, identity and
            // not nullable, and every other field is nullable; F(c, "name", "nvarchar", 50) gives
            // length 50, precision 50 and nullable.
            return new DbEntityField(c) { FieldName = name, DataType = type, Length = size, Precision = size, IsPrimaryKey = key, IsIdentity = key, IsNullable = !key };
        }

        // What a domain build and the operations form leave behind: one business object, all its operations selected.
        static void AddObject(IDataSource ds, IFieldTypeConverter c, string schema, string table, params IEntityField[] fields)
        {
            ds.DataSourceName = "Shop";
            ds.DAOPreferences.ClassPrefix = "dao";
            ds.DAOPreferences.ClassNamespace = "Shop.Data";
            ds.DAOPreferences.ClassOutputFilePath = "~\\Out";
            string err = "";
            // The output path must validate before any writing; on failure err carries the reason
            // into the assertion message.
            Assert.True(ds.DAOPreferences.ValidateOutputFilePaths(ref err), err);
            // Ordinals are 1-based and follow the argument order, which is the column order the
            // scripts below expect.
            for (int i = 0; i < fields.Length; i++) fields[i].Ordinal = i + 1;
            // The controller is cast to IDataOperationNamer, so a controller type that lacks it
            // throws InvalidCastException here.
            var dob = new DataObject((IDataOperationNamer)ds, ds.DAOPreferences, new DbEntity(schema, table, "TABLE") { Fields = fields.ToList() },
                c.CreateErrorCodeField(), null, c.CreateConcurrencyField(ds.GeneralSettings.ConcurrencyField), false);
            dob.LoadOperationCollection(false);
            dob.Selected = true;
            ds.BusinessObjectCollection.Add(new BusinessObject(ds.BOPreferences, dob) { Selected = true });
        }

        static Dictionary<string, string> Write(IDataSource ds, IWriterDataObject writer)
        {
            var files = new List<string>();
            var todo = new List<ThingsToDoMessage>();
            // Progress lines are dropped, and the file and to-do lists are filled but not read;
            // only the files on disk are checked.
            writer.WriteDataLayerClasses(ds, line => { }, ref files, ref todo, false);
            // The result is keyed by bare file name across all subfolders, so two files of the
            // same name in different folders make ToDictionary throw.
            return Directory.GetFiles(ds.DAOPreferences.ClassOutputFilePathLocal, "*", SearchOption.AllDirectories).ToDictionary(Path.GetFileName, File.ReadAllText);
        }

        [Fact]
        public void SqlServerDataObjectsAndProcedureScript()
        {
            var c = new MSQL1FieldTypeConverter { ServerVersionMacro = 13 };
            var ds = new MSQL1_DataSourceController(NewRoot(), new GeneralSettings2(), c) { Catalogue = "ShopDb" };
            AddObject(ds, c, "dbo", "Customer", F(c, "customer_id", "int", 10, true), F(c, "name", "nvarchar", 50), F(c, "balance", "decimal", 18));
            var files = Write(ds, new SqlDataObjects(new SpWriter()));
            // The parameter comes out in camel case (customer_id gives customerId), and the class
            // name is the prefix "dao" capitalised plus the table name.
            Assert.Contains("public static DaoCustomer SelectOne(Int32? customerId)", files["DaoCustomer.cs"]);
            Assert.Contains("command.CommandText = \"[dbo].[ctpr_Customer_SelectOne]\";", files["DaoCustomer.cs"]);
            Assert.Contains("protected decimal? _balance;", files["DaoCustomer.cs"]);
            string sql = files["Shop.sql"];
            // The script opens with USE on the Catalogue set on the controller.
            Assert.StartsWith("USE [ShopDb]", sql.TrimStart());
            // Carriage returns are stripped so the expected text holds whatever line endings the
            // writer uses.
            Assert.Contains("CREATE PROCEDURE [dbo].[ctpr_Customer_SelectOne]\n@customer_id int\nAS\n-- selects all rows from the table\nSELECT \n[customer_id]\n,[name]\n,[balance]\nFROM [dbo].[Customer]\nWHERE \n[customer_id] = @customer_id\nGO", sql.Replace("\r", ""));
            // In the insert procedure the identity key comes last, as an OUTPUT parameter, after
            // the other columns. The size of 18 given to decimal becomes precision 18 with scale
            // 0.
            Assert.Contains("@name nvarchar(50)\n, @balance decimal(18, 0)\n, @customer_id int OUTPUT", sql.Replace("\r", ""));
            Assert.Contains("[customer_id] = SCOPE_IDENTITY()", sql);
        }

        /// <summary>
        /// Strips carriage returns and collapses runs of newlines into one, so "a\r\n\r\nb" becomes
        /// "a\nb" and blank lines in the Oracle script do not affect the matches.
        /// </summary>
        static string Lines(string text) { return Regex.Replace(text.Replace("\r", ""), "\n+", "\n"); }

        [Fact]
        public void OracleDataObjectsAndPackageScript()
        {
            var c = new OracleSQL1FieldTypeConverter { ServerVersionMacro = 12 };
            var ds = new OracleSQL1_DataSourceController(NewRoot(), new GeneralSettings2(), c);
            AddObject(ds, c, "SHOP", "CUSTOMER", F(c, "CUSTOMER_ID", "NUMBER", 10, true), F(c, "NAME", "NVARCHAR2", 50), F(c, "BALANCE", "NUMBER", 18));
            var files = Write(ds, new OracleDataObjects(new OracleSpWriter()));
            string dao = files["DaoCUSTOMER.cs"], sql = Lines(files["Shop.sql"]);
            // The Oracle writer calls procedures through a package named P plus the table, and
            // names the select-one procedure GETONE.
            Assert.Contains("command.CommandText = \"SHOP.PCUSTOMER.GETONE\";", dao);
            // An NVARCHAR2 column is bound as OracleDbType.Varchar2, with its length 50 as the
            // parameter size.
            Assert.Contains("new OracleParameter(\"P_NAME\", OracleDbType.Varchar2, 50, ParameterDirection.Input, true", dao);
            Assert.Contains("CREATE OR REPLACE PACKAGE PCUSTOMER IS\n-- Select one row based on the primary key(s)\nPROCEDURE GETONE(\nP_CUSTOMER_ID IN CUSTOMER.CUSTOMER_ID%TYPE\n,RESULTS OUT SYS_REFCURSOR\n);", sql);
            // The package specification ends with "/" and a marker line before the body starts.
            Assert.Contains("END PCUSTOMER;\n/\n--END OF DECLARATION\nCREATE OR REPLACE PACKAGE BODY PCUSTOMER IS", sql);
            Assert.Contains("OPEN RESULTS FOR SELECT \nCUSTOMER_ID\n,NAME\n,BALANCE\nFROM SHOP.CUSTOMER\nWHERE \nCUSTOMER_ID = P_CUSTOMER_ID", sql);
            Assert.EndsWith("END PCUSTOMER;\n/\n--END OF PACKAGE", sql.TrimEnd());
        }

        /// <summary>The generated IN criterion's SQL for a listed value that holds a quote.</summary>
        static string InSql(Dictionary<string, string> files, string column)
        {
            // Only the two criteria files are compiled, in memory, against System, System.Core and
            // System.Data, so the criterion code needs nothing else that was generated.
            var res = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters(new[] { "System.dll", "System.Core.dll", "System.Data.dll" }) { GenerateInMemory = true },
                files["DataCriterion.cs"], files["IDataCriterion.cs"]);
            // Compiler errors are joined into the failure message, so a failing build shows what
            // did not compile.
            Assert.False(res.Errors.HasErrors, string.Join("\n", res.Errors.Cast<System.CodeDom.Compiler.CompilerError>()));
            // The namespace comes from the ClassNamespace that AddObject sets ("Shop.Data");
            // passing true makes a missing type throw instead of returning null.
            return InSql(res.CompiledAssembly.GetType("Shop.Data.DataCriterionIn", true), column);
        }

        /// <summary>What a compiled DataCriterionIn gives for the listed values "O'Brien" and "Ann".</summary>
        internal static string InSql(Type inType, string column)
        {
            object criterion = Activator.CreateInstance(inType);
            inType.GetProperty("PropertyName").SetValue(criterion, column);
            // PropertyValue takes the list as comma-separated, double-quoted values, one of them
            // holding a single quote.
            inType.GetProperty("PropertyValue").SetValue(criterion, "\"O'Brien\",\"Ann\"");
            return (string)inType.GetMethod("ToSql").Invoke(criterion, null);
        }

        [Fact]
        public void InCriterionDoublesAQuoteInsideAListedValue()
        {
            var sc = new MSQL1FieldTypeConverter { ServerVersionMacro = 13 };
            var sqlServer = new MSQL1_DataSourceController(NewRoot(), new GeneralSettings2(), sc);
            AddObject(sqlServer, sc, "dbo", "Customer", F(sc, "customer_id", "int", 10, true), F(sc, "name", "nvarchar", 50));
            // The quote inside the value is doubled within its single-quoted literal; SQL Server
            // brackets the column name, while Oracle leaves it bare.
            Assert.Equal("[name] IN ('O''Brien','Ann')", InSql(Write(sqlServer, new SqlDataObjects(new SpWriter())), "name"));

            var oc = new OracleSQL1FieldTypeConverter { ServerVersionMacro = 12 };
            var oracle = new OracleSQL1_DataSourceController(NewRoot(), new GeneralSettings2(), oc);
            AddObject(oracle, oc, "SHOP", "CUSTOMER", F(oc, "CUSTOMER_ID", "NUMBER", 10, true), F(oc, "NAME", "NVARCHAR2", 50));
            Assert.Equal("NAME IN ('O''Brien','Ann')", InSql(Write(oracle, new OracleDataObjects(new OracleSpWriter())), "NAME"));
        }

        [Fact]
        public void ConnectionStatusChangeIsToldToItsOwnListenersAlone()
        {
            // Each of the four controller types is checked, one per source, with null passed where
            // no field type converter is given.
            var sources = new IDataSource[] { new MSQL1_DataSourceController(NewRoot(), new GeneralSettings2(), new MSQL1FieldTypeConverter()),
                new OracleSQL1_DataSourceController(NewRoot(), new GeneralSettings2(), new OracleSQL1FieldTypeConverter()),
                new MYSQL1_DataSourceController(NewRoot(), new GeneralSettings2(), null), XmlSource() };
            foreach (IDataSource ds in sources)
            {
                // A counter per source means each assertion counts only the handler attached to
                // that one controller.
                int told = 0;
                ds.OnConnectionStatusChanged += (s, e) => told++;
                ds.ConnectionStatus = ValtaTo.Enums.ConnectionStatus.Successful;
                // The type name in the message identifies which controller raised the event other
                // than exactly once.
                Assert.True(told == 1, ds.GetType().Name);
            }
        }

        static XmlFile_DataSourceController XmlSource(bool xsd = true)
        {
            // The XSD name is set even when the xsd flag is false, so the flag alone decides
            // whether the schema file is used.
            return new XmlFile_DataSourceController(NewRoot(), new GeneralSettings2(), null) { XmlNetworkFileName = Data("orders.xml"), XsdSchemaFileAvailable = xsd, XsdSchemaFileName = Data("orders.xsd") };
        }

        [Fact]
        public void XmlFileChecksItsFilesAndReadsTheXsdOnlyWhenAvailable()
        {
            string err;
            var ds = XmlSource();
            Assert.True(ds.RefreshDataSource(out err), err);
            Assert.Equal(ValtaTo.Enums.ConnectionStatus.Successful, ds.ConnectionStatus);
            // Names are sorted because the order of the collection is not what is being tested.
            Assert.Equal(new[] { "Customer:XmlSchemaComplexType", "OrderType:XmlSchemaComplexType" }, ds.SchemaObjectCollection.Select(s => s.EntityName + ":" + s.EntityType).OrderBy(s => s));

            ds = XmlSource(false);
            ds.XsdSchemaFileName = null;
            // Without an available XSD, a refresh still succeeds but finds no schema objects.
            Assert.True(ds.RefreshDataSource(out err), err);
            Assert.Empty(ds.SchemaObjectCollection);

            ds.XmlNetworkFileName = Data("missing.xml");
            Assert.False(ds.RefreshDataSource(out err));
            // A missing XML file fails the refresh, with the missing path in the message.
            Assert.Equal("File not found: " + Data("missing.xml"), err);
            ds = XmlSource();
            ds.XsdSchemaFileName = "";
            // With the XSD marked available but given an empty name, validation fails and leaves
            // the status Unsuccessful.
            Assert.False(ds.ValidateConnection(ref err));
            Assert.Equal("Missing file info: Xsd schema file name", err);
            Assert.Equal(ValtaTo.Enums.ConnectionStatus.Unsuccessful, ds.ConnectionStatus);
        }

        [Fact]
        public void XmlFileSettingsRoundTripAndDomainBuildCompletes()
        {
            var ds = XmlSource();
            ds.DataSourceName = "Orders";
            ds.DAOPreferences.ClassOutputFilePath = "~\\Out";
            var sw = new StringWriter();
            // Disposing the writer flushes it, so sw holds the complete XML before it is parsed.
            using (var w = new XmlTextWriter(sw)) ds.SaveSettings(w);
            var doc = new XmlDocument();
            doc.LoadXml(sw.ToString());
            var loaded = new XmlFile_DataSourceController(NewRoot(), new GeneralSettings2(), null);
            loaded.LoadSettings(doc.DocumentElement);
            // All six settings are compared as one array, so a single failure shows every value.
            Assert.Equal(new object[] { ds.DataSourceID, "Orders", ds.XmlNetworkFileName, true, ds.XsdSchemaFileName, "~\\Out" },
                new object[] { loaded.DataSourceID, loaded.DataSourceName, loaded.XmlNetworkFileName, loaded.XsdSchemaFileAvailable, loaded.XsdSchemaFileName, loaded.DAOPreferences.ClassOutputFilePath });
            string err;
            Assert.True(loaded.RefreshDataSource(out err), err);
            Assert.Equal(2, loaded.SchemaObjectCollection.Count);

            var done = new ManualResetEventSlim();
            DomainBuildingCompleteEventArgs result = null;
            loaded.OnBusinessObjectsRegenerationComplete += (s, e) => { result = e; done.Set(); };
            loaded.GenerateBusinessObjectsAsync();
            // Waits at most 10 seconds for the completion event raised by the asynchronous build.
            Assert.True(done.Wait(10000));
            Assert.True(result.BuildSuccessful);
            Assert.False(loaded.DomainBuildingInProgress);
            // The build is reported successful, yet it yields no business objects from these XSD
            // types.
            Assert.Empty(loaded.BusinessObjectCollection);
        }

        // Needs a fresh trial, as the licensing tests: HOME and MONO_REGISTRY_PATH at empty temp folders.
        [Fact]
        public void SettingsFileServersEndInErrorsOnRefreshAndXmlFileGenerates()
        {
            string cdp = ShopSettings();
            var api = new Api();
            api.LoadProject(cdp);

            // Both server sources fail, and their messages arrive together in one Exception: a
            // named-pipes error from one, and the Oracle Open message from the other.
            var ex = Assert.Throws<Exception>(() => api.Generate("Servers", false, null));
            Assert.Contains("named pipes is not supported", ex.Message);
            Assert.Contains("Cannot open an Oracle connection: no Oracle client", ex.Message);
            // After failing, every source in the project is left Unsuccessful.
            Assert.All(api.Settings.SelectedProject.ListDataSources, d => Assert.Equal(ValtaTo.Enums.ConnectionStatus.Unsuccessful, d.ConnectionStatus));

            api.Generate("Files", false, null);
            var xml = api.Settings.SelectedProject.ListDataSources.Single();
            Assert.Equal(2, xml.SchemaObjectCollection.Count(s => s.Selected));
            // The asserts expect both the domain build and code generation to have finished by the
            // time Generate returns.
            Assert.False(xml.DomainBuildingInProgress || xml.CodeGenerationInProgress);
        }
    }
}
