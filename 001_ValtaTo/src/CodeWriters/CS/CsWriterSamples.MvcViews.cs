/*
 * Generates sample web-app source as text on a StreamEscapedWriter. It produces a view-model class
 * that maps an entity's fields to and from its business object, a jQuery script and a Razor index
 * view that together list, page, add, edit and delete records through a web API, and a
 * unit-of-work C# source. The script and the view apply the same key rule: exactly one primary key
 * plus at least one non-key field. Under that rule the edit form and the JavaScript that drives it
 * are emitted together or not at all. The element ids written into the view (list, edit, listbody,
 * pagination, hiddenid, editDetailForm, updatebtn, formcaption, one input per field) are the ids
 * the script looks up, so a rename on one side must be mirrored on the other.
 */
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;
using System;
using System.CodeDom.Compiler;
using ValtaTo.Common;
using System.Collections.Generic;

namespace ValtaTo.CodeWriters.CS
{
	public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
	{
        /// <summary>
        /// Emits a {Entity}Vm class with one property per entity field, an empty constructor, a
        /// constructor that copies from the business object, and a method named after the business
        /// class that builds a new business object from the properties; byte[] fields travel as
        /// Base64 strings so binary data can sit in a text-friendly view model.
        /// </summary>
        private void WriteViewModelClass(IGeneralSettings generalSettings, BusinessObject bo, string strippedEntityname, string projectnamespace,
                                                        StreamEscapedWriter cs)
        {
            var mvcSetting = (LinkedProjectSettingsMvc)generalSettings.LinkedProject(LinkedProjectType.Mvc);
            var wcfSetting = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            generalSettings.GenerateLinkedProject(LinkedProjectType.Wcf);
            var cntPk = 0;
            foreach(var fld in bo.DataObject.Entity.Fields)
            {
                if (fld.IsPrimaryKey) cntPk++;
            }
            bool repositoryPattern = generalSettings.GenerateRepositoryPattern;
            bool makeInterface = generalSettings.GenerateInterfaceDefinitions;
            // Prefixes the business class name in parameter and return types, so a class Customer
            // is referred to as ICustomer when interface definitions are generated.
            var interfaceString = makeInterface ? "I" : "";

            _writeCsCompanyComment(cs);
            cs.WriteLine("using System;");
            cs.WriteLine("using {0};", projectnamespace);
            if (makeInterface)
                cs.WriteLine("using {0}.Interfaces;", projectnamespace);
            if (repositoryPattern)
                cs.WriteLine("using {0}.Repository.Interfaces;", projectnamespace);
            cs.WriteLine("");
            cs.WriteLine($"namespace {mvcSetting.ProjectNamespace + ".SampleViewModels" }");
            cs.WriteLine("{");
            cs.WriteLine($"\tpublic partial class {strippedEntityname}Vm");
            cs.WriteLine("\t{");
            cs.WriteLine("\t\t#region member properties");
            foreach (var fld in bo.DataObject.Entity.Fields)
            {
                var cstype = fld.CsBOVariableDataType;
                // Binary fields become string properties because the copy constructor and the
                // conversion method below translate them with Base64.
                if (cstype == "byte[]")
                    cstype = "string";
                cs.WriteLine("\t\t");
                // CsPropertyName is applied to the same field name here and in every mapping line,
                // so view-model and business-object property names always match.
                cs.WriteLine($"\t\tpublic virtual {cstype} {CsPropertyName(fld.FieldName)} {{ get; set;}}");
            }
            cs.WriteLine("\t\t#endregion");
            cs.WriteLine("\t\t");
            cs.WriteLine($"\t\tpublic {strippedEntityname}Vm() {{}}");
            cs.WriteLine("\t\t");
            // For byte[] fields a null source stays null instead of being passed to
            // Convert.ToBase64String; other fields are assigned directly.
            cs.WriteLine($"\t\tpublic {strippedEntityname}Vm({interfaceString}{bo.ClassName} {bo.ParameterName})");
            cs.WriteLine("\t\t{");
            foreach (var fld in bo.DataObject.Entity.Fields)
            {
                var cstype = fld.CsBOVariableDataType;
                if (cstype == "byte[]")
                    cs.WriteLine($"\t\t\t{CsPropertyName(fld.FieldName)} = {bo.ParameterName}.{CsPropertyName(fld.FieldName)} != null ? Convert.ToBase64String({bo.ParameterName}.{CsPropertyName(fld.FieldName)}) : null;");
                else
                    cs.WriteLine($"\t\t\t{CsPropertyName(fld.FieldName)} = {bo.ParameterName}.{CsPropertyName(fld.FieldName)};");
            }
            cs.WriteLine("\t\t}");
            cs.WriteLine("\t\t");
            // Builds the business object with an object initializer listing every field in entity
            // order.
            cs.WriteLine($"\t\tpublic {interfaceString}{bo.ClassName} {bo.ClassName}()");
            cs.WriteLine("\t\t{");
            cs.WriteLine($"\t\t\tvar {bo.ParameterName} = new {bo.ClassName}()");
            cs.WriteLine("\t\t\t{");
            var comma = "";
            var i = 0;
            foreach (var fld in bo.DataObject.Entity.Fields)
            {
                var cstype = fld.CsBOVariableDataType;
                // Every initializer entry except the last gets a trailing comma: with three
                // fields, i = 0 and 1 get "," and i = 2 gets nothing; a single field gets none.
                comma = i < (bo.DataObject.Entity.Fields.Count - 1) ? "," : "";
                if (cstype == "byte[]")
                    cs.WriteLine($"\t\t\t\t{CsPropertyName(fld.FieldName)} = this.{CsPropertyName(fld.FieldName)} != null ? Convert.FromBase64String(this.{CsPropertyName(fld.FieldName)}) : null{comma}");
                else
                    cs.WriteLine($"\t\t\t\t{CsPropertyName(fld.FieldName)} = this.{CsPropertyName(fld.FieldName)}{comma}");
                i++;
            }
            cs.WriteLine("\t\t\t};");
            cs.WriteLine($"\t\t\treturn {bo.ParameterName};");
            cs.WriteLine("\t\t}");
            // The repository overload calls the parameterless conversion and casts to the concrete
            // class to set Repository, since that call may be typed as the interface; the
            // repository interface name comes from the data object's StrippedEntityName, not the
            // strippedEntityname parameter.
            if (repositoryPattern)
            {
                cs.WriteLine("\t\t");
                cs.WriteLine($"\t\tpublic {interfaceString}{bo.ClassName} {bo.ClassName}(I{bo.DataObject.StrippedEntityName}Repository repo)");
                cs.WriteLine("\t\t{");
                cs.WriteLine($"\t\t\t{bo.ClassName} {bo.ParameterName} = ({bo.ClassName}){bo.ClassName}();");
                cs.WriteLine($"\t\t\t{bo.ParameterName}.Repository = repo;");
                cs.WriteLine($"\t\t\treturn {bo.ParameterName};");
                cs.WriteLine("\t\t}");
            }
            cs.WriteLine("\t}");
            cs.WriteLine("}");
        }

        /// <summary>
        /// Emits the client script for the entity: getlist fetches one page from api/{lowercased
        /// entity}, appends a table row per item and rebuilds the pager, and the simple-key
        /// sections add the edit, add and delete functions.
        /// </summary>
        private void WriteClientScript2(IGeneralSettings generalSettings, BusinessObject bo, string strippedEntityname,
                                                        StreamEscapedWriter cs)
        {
            var cntPk = 0;
            IEntityField keyField=null;
            var hasEditable = false;
            // Records the primary key while counting; with several keys keyField ends up as the
            // last one, but it is only read when simpleKey is true.
            foreach (var fld in bo.DataObject.Entity.Fields)
            {
                if (fld.IsPrimaryKey)
                {
                    keyField = fld;
                    cntPk++;
                }
                else
                {
                    hasEditable = true;
                }
            }
            // Example: fields Id (key) and Name give true; two key fields give false; a table with
            // only Id gives false because nothing is editable.
            bool simpleKey = cntPk == 1 && hasEditable;
            // In this verbatim string "" writes one quote and {{ }} write braces. The pager shows
            // up to five pages either side of the zero-based current page: CurrentPage 7 of 20
            // gives startPos 2 and endPos 12, so links 3..12, plus "<<" to index 0 and ">>" to
            // index 19. Rows are appended to existing content, which is why each page link calls
            // clearlist before getlist.
            cs.WriteLine($@"
var uri = 'api/{strippedEntityname.ToLower()}';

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

        }});
}}

function getpagelink(i, txt, style)
{{
    return ""<li "" + (style==='active' ? ""class='active'"" : """") + ""><a href = '#' onclick='clearlist(); getlist("" + i + "")'>"" + txt + ""</a></li>"";
}}

");
    if (simpleKey)
    {
        // updateitem PUTs to uri/{value of the key input}, addnewitem POSTs to uri, and deleteitem
        // sends DELETE with ?id=; each success clears the table and reloads page 0. geteditdetails
        // fills every input whose id is in colnames.
        cs.WriteLine($@"
function geteditdetails(id) {{
    // Send an AJAX request
    $.getJSON(window.getBaseUrl() + uri + ""/"" + id)
        .done(function(data) {{
            // On success, 'data' contains an item mytestclass1.
            $(""#hiddenid"").val(0);
            for (var i = 0; i < colnames.length; i++)
                $(""#"" + colnames[i]).val(data[colnames[i]]);
    }});
}}

function updateitem() {{
    $.ajax({{
        type: 'Put',
        url: window.getBaseUrl() + uri + ""/"" + $('#{CsPropertyName(keyField.FieldName)}').val(),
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
   .error(function () {{ alert(""error updating item""); }});
}}

function addnewitem() {{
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
    .error(function () {{ alert(""error adding item""); }});
}}

function deleteitem(id)
{{
    $.ajax({{
            type: 'Delete',
            url: window.getBaseUrl() + uri + '?id=' + id
        }})
        .done(function() 
        {{ 
            clearlist(); 
            getlist(0); 
        }});
}}
");
            }
            // formatItem writes one cell per colnames entry through htmlEncode. The edit and
            // delete links pass the key as a JSON string literal, then HTML-encode it so it fits
            // inside the onclick attribute. The C# ternary reads keyField only when simpleKey is
            // true, so a null keyField is never touched.
            cs.WriteLine($@"
function clearlist()
{{
    $('#listbody').html("""");
}}

function htmlEncode(value) {{
    return String(value)
        .replace(/&/g, '&amp;')
        .replace(/</g, '&lt;')
        .replace(/>/g, '&gt;')
        .replace(/""/g, '&quot;')
        .replace(/'/g, '&#39;');
}}

function formatItem(item) {{
    var row = ""<tr>"";
    for (var i = 0; i < colnames.length; i++)
    {{
        row += ""<td>"" + htmlEncode(item[colnames[i]]) + ""</td>"";
    }}
    row += ""<td>{(simpleKey ? $"<a href='#' onclick='showedit(\" + htmlEncode(JSON.stringify(String(item.{CsPropertyName(keyField.FieldName)}))) + \", false)'>edit</a>\";\r\n    row += \"&nbsp;<a href='#' onclick='confirmdelete(\" + htmlEncode(JSON.stringify(String(item.{CsPropertyName(keyField.FieldName)}))) + \")'>delete</a>" : "")}</td>"";
    row += ""</tr>"";
    return row;
}}
");
                if (simpleKey)
                {
                    // hiddenid carries the add/edit mode: clearedit sets it to -1 and
                    // geteditdetails sets it to 0, so update() posts a new item only after
                    // showedit(..., true). The key input is readonly when editing so the PUT URL
                    // keeps the original key.
                    cs.WriteLine($@"
function showedit(id, isnew) {{
    $(""#list"").hide();
    $(""#edit"").show();
    clearedit();

    if (isnew)
    {{
        $(""#{CsPropertyName(keyField.FieldName)}"").removeAttr('readonly');
        $(""#formcaption"").html(""Add new item"");
        $(""#hiddenid"").val(-1);
        $(""#updatebtn"").html(""Add"");
    }}
    else {{
        $(""#{CsPropertyName(keyField.FieldName)}"").attr('readonly', 'readonly');
        $(""#formcaption"").html(""Edit item"");
        $(""#updatebtn"").html(""Update"");
        geteditdetails(id);
    }}
}}

function canceledit()
{{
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
                // colnames lists the property names in entity order, a comma preceding every entry
                // after the first; formatItem, geteditdetails and clearedit iterate it, and its
                // order matches the header columns written by WriteIndexView.
                string comma = "";
                cs.WriteLine("var colnames = [");
                foreach (var fld in bo.DataObject.Entity.Fields)
                {
                    cs.WriteLine("\t{0} \"{1}\"", comma, CsPropertyName(fld.FieldName));
                    comma = ",";
                }
                cs.WriteLine("];");
        }

        /// <summary>
        /// Emits the Razor index view for the entity: a title, the list table with one header per
        /// field and an extra header for the action links, the pager list, and, under the same
        /// simple-key rule as the script, an add link and the edit form.
        /// </summary>
        private void WriteIndexView(IGeneralSettings generalSettings, BusinessObject bo, string strippedEntityname, 
                                                        string projectnamespace, StreamEscapedWriter cs)
        {
            var mvcSetting = (LinkedProjectSettingsMvc)generalSettings.LinkedProject(LinkedProjectType.Mvc);
            var wcfSetting = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);

            generalSettings.GenerateLinkedProject(LinkedProjectType.Wcf);
            var cntPk = 0;
            var hasEditable = false;
            foreach (var fld in bo.DataObject.Entity.Fields)
            {
                if (fld.IsPrimaryKey) cntPk++;
                else hasEditable = true;
            }
            bool simpleKey = cntPk == 1 && hasEditable; 
            cs.WriteLine($@"
@{{
    ViewBag.Title = ""{strippedEntityname} Index"";
}}

<div class=""col-lg-12 col-md-12 col-sm-12"">
    <div id = ""list"">
        <h2 style = ""text-align:center"">{strippedEntityname} List</h2>");
            if (simpleKey)
            {
                // showedit(-1, true) opens the form in add mode; the -1 is ignored because no
                // details are fetched for a new item.
                cs.WriteLine($"      <a href = \"#\" onclick=\"showedit(-1, true)\">Add new item</a>");
            }
            cs.WriteLine("      <table class=\"table input-sm\">"+@"
            <thead id = ""listhead"">
                <tr>");
            foreach (var fld in bo.DataObject.Entity.Fields)
            {
                cs.WriteLine("\t\t\t\t\t<th valign=\"top\">");
                // Header text is the property name split at camel-case boundaries, emitted in the
                // same field order the script uses for cells.
                cs.WriteLine("\t\t\t\t\t\t" + CsPropertyName(fld.FieldName).SplitCamelCase());
                cs.WriteLine("\t\t\t\t\t</th>");
            }
            cs.WriteLine(@"                  <th></th>
                </tr>
            </thead>
            <tbody id=""listbody""></tbody>
        </table>
        <ul class=""pagination"">
        </ul>
    </div>
    <br />");
            if (simpleKey)
            {
                // hiddenid, formcaption, updatebtn and editDetailForm are the ids the script's
                // showedit, update and getformvalues functions address.
                cs.WriteLine(@"  <div id=""edit"" >
        <h2 style = ""text-align:center"" id=""formcaption"">Edit Form</h2>
        <form role=""form"" class=""form-horizontal"" id=""editDetailForm"" name=""editDetailForm"" >
            <label hidden id=""hiddenid"" class=""col-lg-12""></label>
            <div class=""col-sm-12"" >
                <div class=""form-group form-group-sm"" >
                    <label class=""col-sm-3 control-label"" ></label>
                </div>");
                foreach (var fld in bo.DataObject.Entity.Fields)
                {
                    // Each input uses the property name as both id and name: the id is what the
                    // script finds via colnames, and the name is what serializeArray puts in the
                    // request body.
                    cs.WriteLine($@"
                <div class=""form-group form-group-sm"" >
                    <label for= ""{CsPropertyName(fld.FieldName)}"" class=""col-sm-3 control-label"">{CsPropertyName(fld.FieldName)}</label>
                    <div class=""col-sm-9"">
                        <input type=""text"" id=""{CsPropertyName(fld.FieldName)}"" name=""{CsPropertyName(fld.FieldName)}"" placeholder=""Required"" class=""form-control input-sm"" />
                    </div>
                </div>");
                }
                cs.WriteLine(@"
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
            // Closes the outer div and loads jQuery and the per-entity script from
            // ~/SampleScripts/{entity}.js, the file WriteClientScript2 produces.
            cs.WriteLine($@"        
</div>

<script src=""http://ajax.aspnetcdn.com/ajax/jQuery/jquery-2.0.3.min.js"" ></script>
<script src = ""@Url.Content(""~/SampleScripts/{strippedEntityname}.js"")"" type= ""text/javascript"" ></script>
");
        }

        /// <summary>
        /// Emits UnitOfWorkImp and UnitOfWorkForwarder into the SampleApiControllers namespace of
        /// the MVC project, both deriving from {entities}_BaseBusiness.
        /// </summary>
        private void WriteUnitOfWorkCode(IGeneralSettings generalSettings, string entities, string mvcnamespace,
                                    StreamEscapedWriter cs)
        {
            var mvcSetting = (LinkedProjectSettingsMvc)generalSettings.LinkedProject(LinkedProjectType.Mvc);
            var wcfSetting = (LinkedProjectSettingsWcf)generalSettings.LinkedProject(LinkedProjectType.Wcf);
            
            generalSettings.GenerateLinkedProject(LinkedProjectType.Wcf);

            // Create, Update and Delete only queue operations. Commit registers every queued
            // object, begins a transaction named "tr" plus the time-of-day ticks, runs the
            // operations in queue order and commits. On an exception it rolls back, returns false
            // and puts the exception message in message. RegisterObjects runs before the try
            // block, so a queued object that is not a {entities}_BaseBusiness makes the cast throw
            // out of Commit. UnitOfWorkForwarder lets arbitrary delegates be queued, and any null
            // delegate is skipped.
            cs.WriteLine($@"
/*UnitOfWork Implementation - UnitOfWorkImp.cs*/
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using {mvcnamespace};
using {mvcnamespace}.Interfaces;


namespace {mvcSetting.ProjectNamespace}.SampleApiControllers
{{
    public class UnitOfWorkImp : {entities}_BaseBusiness, IUnitOfWork
    {{
        private enum OpType
        {{ Create, Update, Delete }};

        List<Tuple<IUnitOfWorkEntity, OpType>> _opList = new List<Tuple<IUnitOfWorkEntity, OpType>>();

        public void Create(IUnitOfWorkEntity busObj)
        {{
            _opList.Add(new Tuple<IUnitOfWorkEntity, OpType>(busObj, OpType.Create));
        }}
        public void Update(IUnitOfWorkEntity busObj)
        {{
            _opList.Add(new Tuple<IUnitOfWorkEntity, OpType>(busObj, OpType.Update));
        }}
        public void Delete(IUnitOfWorkEntity busObj)
        {{
            _opList.Add(new Tuple<IUnitOfWorkEntity, OpType>(busObj, OpType.Delete));
        }}
        public bool Commit(out string message)
        {{
            message = ""SUCCESS"";
            string transName = GetTransactionName();
            RegisterObjects();
            this.BeginTransaction(transName);
            try
            {{
                foreach (var op in _opList)
                {{
                    switch (op.Item2)
                    {{
                        case OpType.Create:
                            op.Item1.SaveNew();
                            break;
                        case OpType.Update:
                            op.Item1.Update();
                            break;
                        case OpType.Delete:
                            op.Item1.Delete();
                            break;
                    }}
                }}
                CommitTransaction();
                return true;
            }}
            catch (Exception ex)
            {{
                base.RollbackTransaction(transName);
                message = ex.Message;
                return false;
            }}
        }}
        private void RegisterObjects()
        {{
            foreach (var op in _opList)
                RegisterBusinessObject(({entities}_BaseBusiness)op.Item1);
        }}
        private string GetTransactionName()
        {{
            return ""tr"" + DateTime.Now.TimeOfDay.Ticks.ToString();
        }}
    }}

    public class UnitOfWorkForwarder : {entities}_BaseBusiness, IUnitOfWorkEntity
    {{
        Action _saveFn; Action _updateFn; Action _deleteFn;

        public UnitOfWorkForwarder(Action saveFn, Action updateFn, Action deleteFn)
        {{    _saveFn = saveFn; _updateFn = updateFn;  _deleteFn = deleteFn;   }}

        public void SaveNew() {{ if (_saveFn != null) _saveFn(); }}
        public void Update() {{ if (_updateFn != null) _updateFn(); }}
        public void Delete() {{ if (_deleteFn != null) _deleteFn(); }}
    }}
}}");
        }
    }
}
