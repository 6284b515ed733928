/*
 * Checks VisualStudioProjectWriter on a classic project file and on an SDK-style one. It also
 * checks that the SQL Server inline-SQL writer puts its queries into the generated data classes,
 * and that those classes compile. NewDir lays out a temp solution: a Data project with ProjectGuid
 * {D1} and an empty App folder. EditAsCallers feeds the writer each kind of include twice, with
 * absolute backslash paths. Items flattens the resulting item groups into one string, so a single
 * Equal pins their order, paths and metadata.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ValtaTo.CodeWriters;
using ValtaTo.CodeWriters.CS.MSQL1;
using ValtaTo.Common;
using ValtaTo.DataSources;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;
using Xunit;

public class ProjectWriterTests
{
    /// <summary>
    /// The Data project holds only a ProjectGuid, which a classic project reference copies as its
    /// Project metadata ({D1} in the expectation).
    /// </summary>
    static string NewDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "pw" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "Data"));
        Directory.CreateDirectory(Path.Combine(dir, "App"));
        File.WriteAllText(Path.Combine(dir, "Data", "Data.csproj"),
            "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup><ProjectGuid>{D1}</ProjectGuid></PropertyGroup></Project>");
        return dir;
    }

    // Items as "Type=path,Meta:value" in file order.
    static string Items(string projectFile)
    {
        // Item groups are looked up in the root's own namespace. This reads both the classic
        // project (MSBuild namespace) and the SDK one (no namespace). Items come in document
        // order, group after group.
        XElement root = XDocument.Load(projectFile).Root;
        // An item named by Update is shown like one named by Include, and each child element
        // becomes ,Name:value in order. For example, Content Include="a.config" with a
        // CopyToOutputDirectory child of PreserveNewest gives
        // Content=a.config,CopyToOutputDirectory:PreserveNewest.
        return string.Join(";", root.Elements(root.Name.Namespace + "ItemGroup").Elements().Select(e =>
            e.Name.LocalName + "=" + (e.Attribute("Include") ?? e.Attribute("Update")).Value
            + string.Concat(e.Elements().Select(m => "," + m.Name.LocalName + ":" + m.Value))));
    }

    // Edits the way the generation flows do: the same files and references arrive more than once,
    // paths arrive absolute and built with '\'.
    static void EditAsCallers(IWriterProjectFile w, string dir, string proj)
    {
        // dir is a forward-slash temp path, while the App part and file names use backslashes.
        // That gives mixed paths such as /tmp/pwX\App\DataObjects\Order.cs, which the writer must
        // turn into items relative to App.
        string app = dir + @"\App\";
        // Two passes: the expectation lists each item once, so a second identical edit must add
        // nothing.
        for (int run = 0; run < 2; run++)
        {
            // Order.cs appears twice in this one call, and AssemblyInfo.cs already exists in the
            // classic project; each must still come out once.
            w.IncludeCompileFiles(proj, new[] { app + @"DataObjects\Order.cs", app + @"DataObjects\Order.cs", app + @"Properties\AssemblyInfo.cs" }, null);
            w.IncludeContentFiles(proj, new[] { app + "generated.config" }, true);
            // Each IncludeFiles call pairs a code-behind Compile file with its parent and the
            // parent's kind, which decides the parent's item type and metadata.
            w.IncludeFiles(proj, app + @"ClassicSample\OrderCtrl.Designer.cs", DependencyFileType.Compile, app + @"ClassicSample\OrderCtrl.cs", DependencyFileType.UserControl);
            w.IncludeFiles(proj, app + @"View\OrderView.xaml.cs", DependencyFileType.Compile, app + @"View\OrderView.xaml", DependencyFileType.PageDesigner);
            w.IncludeFiles(proj, app + @"Services\OrderSvc.svc.cs", DependencyFileType.Compile, app + @"Services\OrderSvc.svc", DependencyFileType.Content);
            // With a null parent the file is added as a plain Compile item with no DependentUpon.
            w.IncludeFiles(proj, app + @"StaticBindings\StaticBindings_Order.cs", DependencyFileType.Compile, null, DependencyFileType.Content);
            // The classic project already references System.Xml with a version, so only
            // System.Runtime.Serialization is added.
            w.IncludeReferenceAssemblies(proj, new[] { "System.Runtime.Serialization", "System.Xml" });
            w.IncludeReferenceProjects(proj, new[] { dir + @"\Data\Data.csproj" });
        }
    }

    [Fact]
    public void ClassicProjectGetsRelativeItemsOnceEachAndKeepsItsContent()
    {
        string dir = NewDir();
        string proj = Path.Combine(dir, "App", "App.csproj");
        File.WriteAllText(proj, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Project ToolsVersion=\"15.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">"
            + "<PropertyGroup><OutputType>WinExe</OutputType></PropertyGroup><!-- keep -->"
            + "<ItemGroup><Reference Include=\"System.Xml, Version=4.0.0.0\" /></ItemGroup>"
            + "<ItemGroup><Compile Include=\"Properties\\AssemblyInfo.cs\" /></ItemGroup>"
            + "<Import Project=\"$(MSBuildToolsPath)\\Microsoft.CSharp.targets\" /></Project>");

        // An empty Version is used for the classic project; the SDK test passes AspCore2.
        EditAsCallers(new VisualStudioProjectWriter { Version = "" }, dir, proj);

        // The existing items keep their place and the new ones follow. The UserControl parent gets
        // SubType UserControl, each code-behind names its parent by file name only, the .xaml
        // becomes a Page and the .svc a Content item. The reference to Data is made relative and
        // carries Data's {D1} GUID and name.
        Assert.Equal("Reference=System.Xml, Version=4.0.0.0;Reference=System.Runtime.Serialization;"
            + @"Compile=Properties\AssemblyInfo.cs;Compile=DataObjects\Order.cs;"
            + @"Compile=ClassicSample\OrderCtrl.cs,SubType:UserControl;Compile=ClassicSample\OrderCtrl.Designer.cs,DependentUpon:OrderCtrl.cs;"
            + @"Compile=View\OrderView.xaml.cs,DependentUpon:OrderView.xaml;Compile=Services\OrderSvc.svc.cs,DependentUpon:OrderSvc.svc;"
            + @"Compile=StaticBindings\StaticBindings_Order.cs;"
            + "Content=generated.config,CopyToOutputDirectory:PreserveNewest;Content=Services\\OrderSvc.svc;"
            + "Page=View\\OrderView.xaml,Generator:MSBuild:Compile,SubType:Designer;"
            + @"ProjectReference=..\Data\Data.csproj,Project:{D1},Name:Data", Items(proj));
        // The file is edited in place: properties, comments and the Import outside the item groups
        // survive.
        string text = File.ReadAllText(proj);
        Assert.Contains("<OutputType>WinExe</OutputType>", text);
        Assert.Contains("<!-- keep -->", text);
        Assert.Contains("Microsoft.CSharp.targets", text);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void SdkProjectGetsOnlyMetadataForItsOwnFilesAndPlainProjectReferences()
    {
        string dir = NewDir();
        string proj = Path.Combine(dir, "App", "App.csproj");
        File.WriteAllText(proj, "<Project Sdk=\"Microsoft.NET.Sdk.Web\"><PropertyGroup><TargetFramework>netcoreapp2.1</TargetFramework></PropertyGroup></Project>");

        EditAsCallers(new VisualStudioProjectWriter { Version = "AspCore2" }, dir, proj);

        // Unlike the classic case, there are no items for plain .cs files, assembly references or
        // the bare .svc content. The project reference has no GUID or name.
        Assert.Equal("Content=generated.config,CopyToOutputDirectory:PreserveNewest;"
            + @"Compile=ClassicSample\OrderCtrl.cs,SubType:UserControl;Compile=ClassicSample\OrderCtrl.Designer.cs,DependentUpon:OrderCtrl.cs;"
            + @"Compile=View\OrderView.xaml.cs,DependentUpon:OrderView.xaml;Compile=Services\OrderSvc.svc.cs,DependentUpon:OrderSvc.svc;"
            + "Page=View\\OrderView.xaml,Generator:MSBuild:Compile,SubType:Designer;"
            + @"ProjectReference=..\Data\Data.csproj", Items(proj));
        // The unqualified name matches because this SDK project has no namespace. Single also
        // shows that the second pass added no second Content item, and that the config item uses
        // Update.
        XElement config = XDocument.Load(proj).Root.Descendants("Content").Single();
        Assert.Equal("generated.config", (string)config.Attribute("Update"));
        Assert.Contains("<TargetFramework>netcoreapp2.1</TargetFramework>", File.ReadAllText(proj));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void SqlServerInlineWriterPutsTheQueriesIntoTheDataClasses()
    {
        // The data source writes into its own temp folder. The one-table domain is built by hand
        // here, not read from a database.
        string dir = Path.Combine(Path.GetTempPath(), "il" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var conv = new MSQL1FieldTypeConverter();
        var ds = new MSQL1_DataSourceController(dir, new GeneralSettings2(), conv) { DataSourceName = "Shop" };
        // Turns on the error-code output that the @@ERROR assert below looks for.
        ds.DAOPreferences.SPReturnErrorCode = true;
        // sales.tbl_order has an identity key, a foreign key and a nullable nvarchar(50) that
        // takes 100 bytes, two per character.
        var entity = new DbEntity("sales", "tbl_order", "BASE TABLE") { Fields = new List<IEntityField> {
            new DbEntityField(conv) { FieldName = "order_id", DataType = "int", IsPrimaryKey = true, IsIdentity = true, Length = 4, ByteLength = 4, Ordinal = 1 },
            new DbEntityField(conv) { FieldName = "customer_id", DataType = "int", IsForeignKey = true, Length = 4, ByteLength = 4, Ordinal = 2 },
            new DbEntityField(conv) { FieldName = "note", DataType = "nvarchar", IsNullable = true, Length = 50, ByteLength = 100, Ordinal = 3 } } };
        var order = new DataObject(ds, ds.DAOPreferences, entity, conv.CreateErrorCodeField(), null, null, false);
        order.LoadOperationCollection(true);
        order.Selected = true;
        ds.BusinessObjectCollection.Add(new BusinessObject(ds.BOPreferences, order));
        var files = new List<string>();
        var todo = new List<ThingsToDoMessage>();

        // The report callback drops its lines; the written file names and the to-do messages come
        // back through the ref lists.
        new CsWriterDataObjects_InlineSql(new SpWriter_InlineSql()).WriteDataLayerClasses(ds, line => { }, ref files, ref todo, false);

        // no procedure script: the SQL goes into the class as InlineProcs text run as a text command
        Assert.False(File.Exists(ds.ScriptOutputFileName));
        // No to-do message asks for a database update, matching the absent procedure script.
        Assert.DoesNotContain(todo, t => t.IsDatabaseUpdate);
        Assert.Contains(files, f => f.EndsWith("DAOOrder.cs"));
        string code = File.ReadAllText(Path.Combine(dir, "DAOOrder.cs"));
        Assert.DoesNotContain("StoredProcedure", code);
        Assert.DoesNotContain("whereClause", code);
        // SelectOne runs the stored text directly. The two criteria forms pass it to
        // GetSelectionCriteria, the list form with order, skip and take, the count form with none.
        Assert.Contains("command.CommandText = InlineProcs.ctpr_tbl_order_SelectOne;", code);
        Assert.Contains("command.CommandText = GetSelectionCriteria(InlineProcs.ctpr_tbl_order_SelectAllByCriteria, null, listCriterion, listOrder, dataSkip, dataTake);", code);
        Assert.Contains("command.CommandText = GetSelectionCriteria(InlineProcs.ctpr_tbl_order_SelectAllByCriteriaCount, null, listCriterion, null);", code);
        Assert.Contains("\t\tinternal static string ctpr_tbl_order_InsertOne = @\"", code);
        // Carriage returns are stripped, so the check holds with either line ending. The criteria
        // query keeps a ##CRITERIA## marker after its FROM.
        Assert.Contains("\t\t\tFROM [sales].[tbl_order]\n\t\t\t##CRITERIA##", code.Replace("\r", ""));
        // The slice runs from the SelectOne text to its closing quote and semicolon, so the WHERE
        // check can't match another query.
        string selectOne = code.Substring(code.IndexOf("ctpr_tbl_order_SelectOne = @"));
        Assert.Contains("FROM [sales].[tbl_order]\n\t\t\tWHERE \n\t\t\t[order_id] = @order_id", selectOne.Substring(0, selectOne.IndexOf("\";")).Replace("\r", ""));
        // the identity and error code come back through output parameters of the text batch
        Assert.Contains("\t\t\tSELECT @ErrorCode = @@ERROR", code);
        // After the insert, the new key is read back from the @order_id parameter, with a DBNull
        // check.
        Assert.Contains("_orderId\t\t\t\t\t = Convert.IsDBNull(command.Parameters[\"@order_id\"].Value)", code);

        // the generated data layer compiles
        var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromFile(
            new CompilerParameters(new[] { "System.dll", "System.Data.dll", "System.Xml.dll", "System.Configuration.dll" }, Path.Combine(dir, "Shop.dll")),
            Directory.GetFiles(dir, "*.cs", SearchOption.AllDirectories));
        // Only errors fail the test; warnings are filtered out, and the message lists each error's
        // text.
        Assert.Empty(result.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()));
        Directory.Delete(dir, true);
    }
}
