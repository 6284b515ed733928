/*
 * Generates sample web-client and unit-of-work source text for one business object and writes it
 * to a StreamEscapedWriter. WriteClientScript emits a jQuery script and WriteIndexView2 emits the
 * Razor page that loads it. The two share element ids (list, listbody, edit, errorPanel, hiddenid,
 * updatebtn, formcaption and one input per field), so both must change together. Both decide the
 * same way whether the entity has exactly one primary key plus at least one other field, and only
 * then emit the add, edit and delete parts. The two unit-of-work writers emit near-identical C#
 * classes; they differ in how the generated Commit opens, commits and rolls back transactions.
 */
namespace ValtaTo.CodeWriters.CS
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ValtaTo.Interfaces;
    using ValtaTo.DataSources.Common;
    using ValtaTo.Common;

    public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
    {
        /// <summary>
        /// Writes the script in four blocks, always in this order: list and paging, the single-key
        /// CRUD calls, row formatting and helpers, the edit-form handlers, and finally the colnames
        /// array that the functions read.
        /// </summary>
        private void WriteClientScript(IGeneralSettings projectDef, BusinessObject busObject, string entityName, StreamEscapedWriter streamWriter)
        {
            // pkField ends as the last key field seen. isNotSinglePK actually records whether any
            // non-key field exists. For example, Id (key) and Name give pkCount 1 and true, so
            // hasSinglePK is true. Id alone, or Id plus Code both as keys with Name, gives false.
            int pkCount = 0;
            IEntityField pkField = null;
            bool isNotSinglePK = false;
            foreach (var field in busObject.DataObject.Entity.Fields)
            {
                if (field.IsPrimaryKey) { pkField = field; pkCount++; }
                else isNotSinglePK = true;
            }
            bool hasSinglePK = pkCount == 1 && isNotSinglePK;

            // getlist appends rows to #listbody rather than replacing them, so each paging link
            // calls clearlist first. The page window is max(0, current-5) to min(PageCount,
            // current+5). With CurrentPage 7 and PageCount 20, it shows links for indexes 2..11
            // (labels 3..12), plus "<<" to page 0 and ">>" to page 19.
            streamWriter.WriteLine(
$@"
var uri = 'api/{entityName.ToLower()}';

$(document).ready(function() {{
    $(""#edit"").hide();
    getlist(0);
}});

function getlist(page)
{{
    // Send an AJAX request
    $.getJSON(getBaseUrl() + uri + ""/?page="" + page)
        .done(function(data) {{
            // On success, 'data' contains a list of mytestclass1.
            $.each(data.Data, function(key, item) {{
                // Add a list item for the product.
                $('#listbody').html($('#listbody').html() + formatItem(item));
            }});

            $("".pagination"").html("""");
            var style = 'normal';
            var numSteps = 5;
            var startPos = (data.Paging.CurrentPage - numSteps < 0 ? 0 : data.Paging.CurrentPage - numSteps);
            var endPos = (data.Paging.CurrentPage + numSteps > (data.Paging.PageCount) ? data.Paging.PageCount : data.Paging.CurrentPage + numSteps);
            if (startPos !== 0) $("".pagination"").html(getpagelink(0, ""&lt;&lt;"", style));

            for (var i = startPos; i < endPos; i++)
            {{
                var pageNum = i + 1;
                if (i === data.Paging.CurrentPage) style = 'active'; else style = 'normal';
                $("".pagination"").html($("".pagination"").html() + getpagelink(i, pageNum, style));
            }}
            if (endPos !== data.Paging.PageCount) $("".pagination"").html($("".pagination"").html() + getpagelink(data.Paging.PageCount - 1, ""&gt;&gt;"", 'normal'));

        }})
        .error(function (err) {{
            error(""An error occurred while getting items. "" + err.responseText);
        }});
}}

function getpagelink(i, txt, style)
{{
    return ""<li "" + (style==='active' ? ""class='active'"" : """") + ""><a href = '#' onclick='clearlist(); getlist("" + i + "")'>"" + txt + ""</a></li>"";
}}

");

            // These functions build URLs from the key field's input, so they are emitted only when
            // pkField is the single key. Otherwise pkField could be null, or could be one of
            // several keys.
            if (hasSinglePK)
            {
                // geteditdetails sets #hiddenid to 0, which marks edit mode for update(). It then
                // fills each input whose id matches a colnames entry from the fetched item. After
                // a successful PUT or POST, the list is cleared and reloaded from page 0, and the
                // list is shown again.
                streamWriter.WriteLine(
$@"
function geteditdetails(id) {{
    $('#errorPanel').hide();
    $.getJSON(window.getBaseUrl() + uri + ""/"" + id)
        .done(function(data) {{
            // On success, 'data' contains an item mytestclass1.
            $(""#hiddenid"").val(0);
            for (var i = 0; i < colnames.length; i++)
                $(""#"" + colnames[i]).val(data[colnames[i]]);
    }})
    .error(function (err) {{
            error(""An error occurred while getting item details. "" + err.responseText);
        }});
}}

function updateitem() {{
    $('#errorPanel').hide();
    $.ajax({{
        type: 'Put',
        url: window.getBaseUrl() + uri + ""/"" + $('#{CsPropertyName(pkField.FieldName)}').val(),
        data: getformvalues(),
        dataType: ""json""
    }})
   .done(function ()
        {{
            clearlist();
            getlist(0);
            $(""#list"").show();
            $(""#edit"").hide();
        }})
        .error(function (err)
        {{
            error(""An error occurred while updating item. "" + err.responseText);
        }});
}}

function addnewitem() {{
    $('#errorPanel').hide();
    $.ajax({{
        type: 'Post',
        url: window.getBaseUrl() + uri,
        data: getformvalues(),
        dataType: ""json""
    }})
    .done(function ()
    {{
        clearlist();
        getlist(0);
        $(""#list"").show();
        $(""#edit"").hide();
    }})
    .error(function (err)
    {{
        error(""An error occurred while adding item. "" + err.responseText);
    }});
}}

function deleteitem(id){{
    $('#errorPanel').hide();
    $.ajax({{
            type: 'Delete',
            url: window.getBaseUrl() + uri + '/' + id
        }})
        .done(function() 
        {{ 
            clearlist(); 
            getlist(0); 
        }})
        .error(function (err) {{
            error(""An error occurred while deleting item. "" + err.responseText);
        }});
}}
");
            }

            // The ternary evaluates pkField.FieldName only when hasSinglePK is true, so entities
            // without a single key get an empty action cell and no null access. The key value goes
            // through JSON.stringify, so it becomes a quoted JS literal. It is then html-encoded
            // so it survives inside the onclick attribute. The embedded \r\n starts the second row
            // += statement on a new script line.
            streamWriter.WriteLine(
$@"
function clearlist()
{{
    $('#listbody').html("""");
}}

function formatItem(item) {{
    var row = ""<tr>"";
    for (var i = 0; i < colnames.length; i++)
    {{
        row += ""<td>"" + htmlencode(item[colnames[i]]) + ""</td>"";
    }}
    row += ""<td>{(hasSinglePK ? $"<a href='#' onclick='showedit(\" + htmlencode(JSON.stringify(String(item.{CsPropertyName(pkField.FieldName)}))) + \", false)'>edit</a>\";\r\n    row += \"&nbsp;<a href='#' onclick='confirmdelete(\" + htmlencode(JSON.stringify(String(item.{CsPropertyName(pkField.FieldName)}))) + \")'>delete</a>" : "")}</td>"";
    row += ""</tr>"";
    return row;
}}

function htmlencode(value) {{
    return String(value)
        .replace(/&/g, '&amp;')
        .replace(/</g, '&lt;')
        .replace(/>/g, '&gt;')
        .replace(/""/g, '&quot;')
        .replace(/'/g, '&#39;');
}}

function error(errmsg) {{
    $('#errorPanel').text(errmsg);
    $('#errorPanel').show();
}}

");

            // showedit(-1, true) is the add path. It makes the key input editable and sets
            // #hiddenid to -1, which update() compares as the string "-1" to choose POST. The edit
            // path makes the key readonly, so the PUT URL keeps the loaded key. getformvalues keys
            // the object by input name, which equals the property name.
            if (hasSinglePK)
            {
                streamWriter.WriteLine(
$@"
function showedit(id, isnew) {{
    $('#errorPanel').hide();
    $(""#list"").hide();
    $(""#edit"").show();
    clearedit();

    if (isnew)
    {{
        $(""#{CsPropertyName(pkField.FieldName)}"").removeAttr('readonly');
        $(""#formcaption"").html(""Add new item"");
        $(""#hiddenid"").val(-1);
        $(""#updatebtn"").html(""Add"");
    }}
    else {{
        $(""#{CsPropertyName(pkField.FieldName)}"").attr('readonly', 'readonly');
        $(""#formcaption"").html(""Edit item"");
        $(""#updatebtn"").html(""Update"");
        geteditdetails(id);
    }}
}}

function canceledit()
{{
    $('#errorPanel').hide();
    $(""#list"").show();
    $(""#edit"").hide();
}}

function clearedit()
{{
    $(""#hiddenid"").val(-1);
    for (var i = 0; i < colnames.length; i++)
        $(""#"" + colnames[i]).val("""");
}}

function update()
{{
    if ($(""#hiddenid"").val() === ""-1"")
        addnewitem();
    else
        updateitem();
}}

function confirmdelete(id)
{{
    if (confirm(""Are you sure you want to delete this item?""))
        deleteitem(id);
}}

function getformvalues()
{{
    var data = {{}};
    $(""#editDetailForm"").serializeArray().map(function(x) {{ data[x.name] = x.value; }});
    return JSON.parse(JSON.stringify(data));
}}

");
            }

            // The first element gets an empty separator and each later one a leading comma. For
            // fields Id and Name, this writes the lines \t "Id" and \t, "Name". The array is
            // declared last, but the functions only read it when they run.
            string seperator = "";
            streamWriter.WriteLine("var colnames = [");
            foreach (var field in busObject.DataObject.Entity.Fields)
            {
                streamWriter.WriteLine("\t{0} \"{1}\"", seperator, CsPropertyName(field.FieldName)); seperator = ",";
            }
            streamWriter.WriteLine("];");
        }

        /// <summary>
        /// Emits the Razor index page. It holds the error panel, a table whose body the script
        /// fills, and the pagination list. When the entity has a single key, it also adds an "Add
        /// new item" link and the edit form.
        /// </summary>
        private void WriteIndexView2(IGeneralSettings projectDef, BusinessObject busObject, string entityName, string projectNameSpace, StreamEscapedWriter streamWriter)
        {
            LinkedProjectSettingsMvc mvcProject = (LinkedProjectSettingsMvc)projectDef.LinkedProject(LinkedProjectType.Mvc);
            LinkedProjectSettingsWcf wcfProject = (LinkedProjectSettingsWcf)projectDef.LinkedProject(LinkedProjectType.Wcf);
            bool wcfImplNameSpace = projectDef.GenerateLinkedProject(LinkedProjectType.Wcf);
            // Same counting rule as WriteClientScript. The view must emit the edit form exactly
            // when the script emits the functions that drive it; otherwise links would call
            // missing functions, or the form would go unused.
            int pkCount = 0;
            bool isNotSinglePK = false;

            foreach (var field in busObject.DataObject.Entity.Fields)
            {
                if (field.IsPrimaryKey) pkCount++;
                else isNotSinglePK = true;
            }
            bool hasSinglePK = pkCount == 1 && isNotSinglePK;

            // The "Add new item" link is included only for single-key entities, because it calls
            // showedit, which the script defines only in that case.
            streamWriter.WriteLine(
$@"
@{{
    ViewBag.Title = ""{entityName} Index"";
}}

<div class=""col-lg-12 col-md-12 col-sm-12"">
    <div id=""errorPanel"" class=""alert alert-danger"" style=""margin-top:20px; text-align:center; display: none"" role=""alert""></div>
    <div id = ""list"">
        <h2 style = ""text-align:center"">{entityName} List</h2>{(hasSinglePK ? @"
      <a href = ""#"" onclick=""showedit(-1, true)"">Add new item</a>" : "")}
      <table class=""table input-sm"">
            <thead id = ""listhead"">
                <tr>" );
            // One header per field, labelled with the property name split at camel-case
            // boundaries. The column order matches colnames, which formatItem follows when it
            // builds each row.
            foreach (var field in busObject.DataObject.Entity.Fields)
            {
                streamWriter.WriteLine("\t\t\t\t\t<th valign=\"top\">");
                streamWriter.WriteLine("\t\t\t\t\t\t" + CsPropertyName(field.FieldName).SplitCamelCase());
                streamWriter.WriteLine("\t\t\t\t\t</th>");
            }
            // The extra empty header lines up with the action cell that formatItem always appends,
            // even when that cell is empty.
            streamWriter.WriteLine(
@"                  <th></th>
                </tr>
            </thead>
            <tbody id=""listbody""></tbody>
        </table>
        <ul class=""pagination"">
        </ul>
    </div>
    <br />"
);
        // Each input's id and name are the property name. The id lets the script find the input
        // via "#" + colnames[i], and the name becomes the key in getformvalues. Renaming either
        // breaks loading or saving.
        if (hasSinglePK)
            {
                streamWriter.WriteLine(
@"  <div id=""edit"" >
        <h2 style = ""text-align:center"" id=""formcaption"">Edit Form</h2>
        <form role=""form"" class=""form-horizontal"" id=""editDetailForm"" name=""editDetailForm"" >
            <label hidden id=""hiddenid"" class=""col-lg-12""></label>
            <div class=""col-sm-12"" >
                <div class=""form-group form-group-sm"" >
                    <label class=""col-sm-3 control-label"" ></label>
                </div>");
                foreach (var field in busObject.DataObject.Entity.Fields)
                {
                    streamWriter.WriteLine(
$@"
                <div class=""form-group form-group-sm"" >
                    <label for= ""{CsPropertyName(field.FieldName)}"" class=""col-sm-3 control-label"">{CsPropertyName(field.FieldName)}</label>
                    <div class=""col-sm-9"">
                        <input type=""text"" id=""{CsPropertyName(field.FieldName)}"" name=""{CsPropertyName(field.FieldName)}"" placeholder=""Required"" class=""form-control input-sm"" />
                    </div>
                </div>"
                    );
                }
                streamWriter.WriteLine(
@"
                <div class=""form-group form-group-sm"">
                    <label class=""col-sm-3 control-label""></label>
                    <div class=""col-sm-9"">
                        <a href = '#' onclick='update()' id=""updatebtn""> Update</a>
                        <a href = '#' onclick='canceledit()'>Cancel</a>
                    </div>
                </div>
            </div>
        </form>
    </div>");
            }

            // The page loads its script from ~/SampleScripts/{entityName}.js, so the output of
            // WriteClientScript for this entity must be served at that path.
            streamWriter.WriteLine(
@"        
</div>

<script src = ""@Url.Content(""~/SampleScripts/" + entityName + @".js"")"" type= ""text/javascript"" ></script>
");
        }

        /// <summary>
        /// Emits a UnitOfWorkImp that queues create, update and delete requests and runs them in
        /// insertion order inside one named transaction. It also emits UnitOfWorkForwarder, which
        /// adapts three delegates to IUnitOfWorkEntity and skips any delegate that is null.
        /// </summary>
        private void WriteUnitOfWorkBasic(IGeneralSettings projectDef, string projectName, string projectNameSpace, StreamEscapedWriter streamWriter)
        {
            // The generated classes are placed in the MVC linked project's namespace plus
            // .SampleApiControllers.
            LinkedProjectSettingsMvc mvcProject = (LinkedProjectSettingsMvc)projectDef.LinkedProject(LinkedProjectType.Mvc);
            LinkedProjectSettingsWcf wcfProject = (LinkedProjectSettingsWcf)projectDef.LinkedProject(LinkedProjectType.Wcf);
            bool wcfImplNameSpace = projectDef.GenerateLinkedProject(LinkedProjectType.Wcf);
            // In the generated Commit, RegisterObjects casts every queued entity to the project's
            // _BaseBusiness type before the transaction begins and outside the try. Queued
            // entities must therefore derive from that type, as UnitOfWorkForwarder does. Any
            // exception thrown while running an operation rolls back the named transaction and
            // returns false, with the exception message. The name is "tr" followed by the ticks of
            // the current time of day.
            streamWriter.WriteLine(
@"
/*UnitOfWork Implementation - UnitOfWorkImp.cs*/
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using " + projectNameSpace + @";
using " + projectNameSpace + @".Interfaces;


namespace " + mvcProject.ProjectNamespace + @".SampleApiControllers
{
    public class UnitOfWorkImp : " + projectName + @"_BaseBusiness, IUnitOfWork
    {
        private enum OpType
        { Create, Update, Delete };

        List<Tuple<IUnitOfWorkEntity, OpType>> _opList = new List<Tuple<IUnitOfWorkEntity, OpType>>();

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
            RegisterObjects();
            this.BeginTransaction(transName);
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
                CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                base.RollbackTransaction(transName);
                message = ex.Message;
                return false;
            }
        }
        private void RegisterObjects()
        {
            foreach (var op in _opList)
                RegisterBusinessObject((" + projectName + @"_BaseBusiness)op.Item1);
        }
        private string GetTransactionName()
        {
            return ""tr"" + DateTime.Now.TimeOfDay.Ticks.ToString();
        }
    }

    public class UnitOfWorkForwarder : " + projectName + @"_BaseBusiness, IUnitOfWorkEntity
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
        /// Emits the repository variant of the same unit of work. It registers no objects; instead,
        /// it begins, commits and rolls back transactions across the IRepositoryConnection array
        /// given to its constructor. It also adds a using for the Repository.Interfaces namespace.
        /// </summary>
        private void WriteUnitOfWorkRepositories(IGeneralSettings projectDef, string projectName, string projectNameSpace, StreamEscapedWriter streamWriter)
        {
            // As in WriteUnitOfWorkBasic, only mvcProject's namespace is placed into the generated
            // text.
            LinkedProjectSettingsMvc mvcProject = (LinkedProjectSettingsMvc)projectDef.LinkedProject(LinkedProjectType.Mvc);
            LinkedProjectSettingsWcf wcfProject = (LinkedProjectSettingsWcf)projectDef.LinkedProject(LinkedProjectType.Wcf);
            bool wcfImplNameSpace = projectDef.GenerateLinkedProject(LinkedProjectType.Wcf);
            // In this variant, the rollback in the generated catch block passes both the
            // repository array and the transaction name. The parameterless constructor leaves
            // _repositories null, and that null is passed to the base transaction methods as is.
            streamWriter.WriteLine(
@"
/*UnitOfWork Implementation - UnitOfWorkImp.cs*/
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using " + projectNameSpace + @";
using " + projectNameSpace + @".Interfaces;
using " + projectNameSpace + @".Repository.Interfaces;


namespace " + mvcProject.ProjectNamespace + @".SampleApiControllers
{
    public class UnitOfWorkImp : " + projectName + @"_BaseBusiness, IUnitOfWork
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

    public class UnitOfWorkForwarder : " + projectName + @"_BaseBusiness, IUnitOfWorkEntity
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
    }
}
