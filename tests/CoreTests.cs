/*
 * xUnit tests of the generator's core: DAO class and procedure naming for a MySQL table, escaped
 * files that generation must not overwrite, indentation of the MySQL writer's inline SQL, and the
 * completion event that BindingUtilities raises. OrderLine builds the fixture shared by the naming
 * and SQL tests. EscapedFilesAreKept resets the static escape list in finally, so later tests
 * start with none.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using ValtaTo.CodeWriters.CS.MYSQL1;
using ValtaTo.Common;
using ValtaTo.DataSources;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;
using ValtaTo.UI;
using Xunit;

public class CoreTests
{
    /// <summary>
    /// Builds a DbEntityField whose Description repeats its type and whose Length is fixed at 4;
    /// the key and identity flags default to false.
    /// </summary>
    static IEntityField Field(IFieldTypeConverter conv, string name, string type, bool pk = false, bool fk = false, bool identity = false)
    {
        return new DbEntityField(conv) { FieldName = name, DataType = type, Description = type, IsPrimaryKey = pk, IsForeignKey = fk, IsIdentity = identity, Length = 4 };
    }

    // A MySQL data object for table tbl_order_line, with the default DAO preferences.
    static DataObject OrderLine(out MYSQL1_DataSourceController ds)
    {
        var conv = new MYSQL1FieldTypeConverter();
        ds = new MYSQL1_DataSourceController(Path.GetTempPath(), new GeneralSettings2(), conv);
        // 'sp_' is the prefix seen on every procedure name the tests expect.
        ds.DAOPreferences.SPPrefix = "sp_";
        ds.DAOPreferences.SPReturnErrorCode = true;
        var entity = new DbEntity("shop", "tbl_order_line", "BASE TABLE")
        {
            Fields = new List<IEntityField> { Field(conv, "line_id", "int", pk: true, identity: true), Field(conv, "order_id", "int", fk: true), Field(conv, "qty", "int") }
        };
        var dataObject = new DataObject(ds, ds.DAOPreferences, entity, conv.CreateErrorCodeField(), conv.CreateErrorMsgField(), conv.CreateConcurrencyField("ver"), false);
        // Operations exist only after this call; the tests read dataObject.Operations straight
        // away.
        dataObject.LoadOperationCollection(false);
        return dataObject;
    }

    [Fact]
    public void ModelTypesBuildClassAndProcedureNames()
    {
        MYSQL1_DataSourceController ds;
        var dataObject = OrderLine(out ds);
        // the "Tbl" prefix to ignore is dropped, the rest title-cased, and "DAO" put in front
        Assert.Equal("DAOOrderLine", dataObject.ClassName);
        var procs = dataObject.Operations.Select(o => o.ProcedureName).ToList();
        // The name is prefix, table name and operation suffix: sp_ + tbl_order_line + _getone.
        Assert.Contains("sp_tbl_order_line_getone", procs);
        // The foreign key order_id yields a get-by operation named after its column.
        Assert.Contains("sp_tbl_order_line_getbyorder_id", procs);

        // Single throws unless exactly one insert operation exists, so a duplicate or a missing
        // operation fails the test.
        var insert = dataObject.Operations.Single(o => o.OperationTypeCode == ValtaTo.Enums.OperationTypeCode.InsertOne);
        var update = dataObject.Operations.Single(o => o.OperationTypeCode == ValtaTo.Enums.OperationTypeCode.UpdateOneByPrimaryKey);
        // the identity is no insert input: it comes back as an output, beside the error fields
        Assert.DoesNotContain(insert.InputFields, f => f.IsIdentity);
        Assert.Equal("line_id", insert.GetIdentityField().FieldName);
        Assert.Equal(new[] { "line_id", "ErrorCode", "ErrorMsg" }, insert.OutputFields.Select(f => f.FieldName));
        // Assert.Same requires that the getter returns the output list's own entry, not an equal
        // copy.
        Assert.Same(insert.OutputFields[1], insert.GetErrorCodeField());
        // an update passes the identity both ways, so it is not an input only
        Assert.Equal(new[] { "order_id", "qty" }, update.ExclusivelyInputFields.Select(f => f.FieldName));
        // The test expects the lookup to ignore case ('ORDER_ID' finds order_id) and
        // SqlParamName(true) to give the upper-cased name with a P_ prefix.
        Assert.Equal("P_ORDER_ID", update.GetFieldByFieldName("ORDER_ID").SqlParamName(true));
    }

    [Fact]
    public void EscapedFilesAreKept()
    {
        // A random folder name isolates each run; finally removes the whole tree.
        string root = Path.Combine(Path.GetTempPath(), "core_escaped_" + Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(root, "Out"));
        Directory.CreateDirectory(Path.Combine(root, "Kept"));
        File.WriteAllText(Path.Combine(root, "Out", "Mine.cs"), "mine");
        File.WriteAllText(Path.Combine(root, "Kept", "Web.config"), "<mine/>");
        // stored root-relative as the settings keep them, resolved as the Api and MainCtrl do
        StreamEscapedWriter.EscapedFilenames = FilePathUtilities.GetFromRootRelativePath(new List<string> { @"~\Out\Mine.cs", @"~\Kept\" }, root).ToList();
        try
        {
            // MINE.cs differs only in case from the escaped Mine.cs; Kept\ escapes every file in
            // that folder, new ones included; Other.cs is not escaped and gets written.
            foreach (string file in new[] { @"\Out\MINE.cs", @"\Kept\New.cs", @"\Out\Other.cs" })
                using (var w = new StreamEscapedWriter(root + file, false))
                    w.WriteLine("generated");
            var doc = new XmlDocument();
            doc.LoadXml("<configuration/>");
            // The XML writer obeys the same escape list, so the existing Web.config keeps its
            // content.
            StreamEscapedXmlWriter.WriteXmlDocument(doc, root + @"\Kept\Web.config");

            Assert.Equal("mine", File.ReadAllText(Path.Combine(root, "Out", "Mine.cs")));
            // An escaped folder blocks new files too, not only the ones already there.
            Assert.False(File.Exists(Path.Combine(root, "Kept", "New.cs")));
            Assert.Equal("<mine/>", File.ReadAllText(Path.Combine(root, "Kept", "Web.config")));
            // Trim removes the line ending that WriteLine added.
            Assert.Equal("generated", File.ReadAllText(Path.Combine(root, "Out", "Other.cs")).Trim());
        }
        finally
        {
            // EscapedFilenames is static; without this reset, later tests in the same process
            // would still see these paths.
            StreamEscapedWriter.EscapedFilenames = new List<string>();
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void InlineSqlIsIndentedInsideTheClass()
    {
        MYSQL1_DataSourceController ds;
        var dataObject = OrderLine(out ds);
        string file = Path.GetTempFileName();
        // The using block ends the writer before the file is read back.
        using (var w = new StreamIndentedWriter(file))
            new MYSQLSpWriter_InlineSql().WriteOperations(ds, dataObject, w, true);
        var lines = File.ReadAllLines(file).ToList();
        File.Delete(file);

        // The getone SQL constant opens at two tabs, inside the class; its closing quote line sits
        // at three tabs.
        int start = lines.IndexOf("\t\tinternal static string sp_tbl_order_line_getone = @\"");
        int end = lines.IndexOf("\t\t\t\";", start);
        // start > 0 also rules out IndexOf returning -1; end > start + 1 requires at least one SQL
        // line in between.
        Assert.True(start > 0 && end > start + 1);
        Assert.All(lines.GetRange(start + 1, end - start), l => Assert.StartsWith("\t\t\t", l));
        // lines written after the SQL are not indented
        Assert.Equal("", lines[end + 1]);
        // The third line from the end closes the class at one tab, so two lines follow it.
        Assert.Equal("\t}", lines[lines.Count - 3]);
    }

    [Fact]
    public void CodeGenerationCompleteNamesTheSourceThatEnded()
    {
        var ds = new XmlFile_DataSourceController(Path.GetTempPath());
        var binding = new BindingUtilities();
        object sender = null;
        var done = new ManualResetEventSlim();
        binding.OnCodeGenerationComplete += (s, e) => { sender = s; done.Set(); };
        // With notify false, no PropertyChanged is raised; only the generation-status handler is
        // attached.
        binding.AddBindableDataSource(ds, false);
        var todo = new List<ThingsToDoMessage>();
        ds.ShootAsync(line => { }, null, false, ref todo);
        // starting raises nothing; the end names the data source
        Assert.Null(sender);
        // The wait is capped at 20 seconds, so a run that never completes fails the test instead
        // of hanging it.
        Assert.True(done.Wait(20000));
        // BindingUtilities passes the status event's sender through, so it must be the data source
        // itself.
        Assert.Same(ds, sender);
    }
}
