/*
 * Writes C# source text for an ASP.NET Core sample: an API controller and a matching view model
 * class for one business object, emitted line by line into a StreamEscapedWriter.
 * GenerateApiController writes a controller with a paged list GET and, for suitable keys, GET by
 * id, PUT, POST and DELETE actions. GenerateViewModel writes the "Vm" class that this controller
 * constructs from business objects and converts back into them. Both read namespaces from the MVC
 * linked project settings and call settings.GenerateLinkedProject(LinkedProjectType.Wcf) first.
 * The GenerateRepositoryPattern setting switches the emitted code between repository-injected and
 * plain object construction.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ValtaTo.Common;
using ValtaTo.Interfaces;
using ValtaTo.DataSources.Common;

namespace ValtaTo.CodeWriters.CS
{
    public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples 
    {
        /// <summary>
        /// Writes one complete controller file, from usings to closing braces. The emitted code
        /// refers to apiModelClassName + "Vm", its constructor and its conversion methods, so it
        /// matches a view model written by GenerateViewModel with the same apiModelClassName.
        /// </summary>
        private void GenerateApiController(IGeneralSettings settings, BusinessObject bo, 
            string apiModelClassName,
            string mainProjectNamespace,
            StreamEscapedWriter writer)
        {
            //GET LINKED PROJECT
            var mvcLinkedProject = (LinkedProjectSettingsMvc)settings.LinkedProject(LinkedProjectType.Mvc);
            var wcfLinkedProject = (LinkedProjectSettingsWcf)settings.LinkedProject(LinkedProjectType.Wcf);

            settings.GenerateLinkedProject(LinkedProjectType.Wcf);

            // Key analysis over the entity fields: pKeyCount counts primary-key fields, pkField
            // ends as the last primary-key field seen, and hasOtherField turns true once any
            // non-key field appears.
            int pKeyCount = 0;
            IEntityField pkField = null;
            bool hasOtherField = false;
            bool generateRepository = settings.GenerateRepositoryPattern;

            // For a StrippedEntityName of "Customer" these give the interface ICustomerRepository,
            // the backing field _iCustomerRepository and the property CustomerRepository used as
            // the argument in emitted calls.
            var repositoryClass = bo.DataObject.StrippedEntityName;
            var repositoryVariable = "_i" + repositoryClass + "Repository";
            var repositoryParam = bo.DataObject.StrippedEntityName + "Repository";
            foreach (IEntityField ef in bo.DataObject.Entity.Fields)
            {
                if (ef.IsPrimaryKey)
                {
                    pkField = ef;
                    pKeyCount++;
                }
                else
                {
                    hasOtherField = true;
                }
            }
            // The id-based actions need a single key for their one id parameter. A composite key
            // (pKeyCount 2) or an entity with only key fields yields the list GET alone, and when
            // this is true pkField is non-null for the actions below.
            bool generatePutDelete = pKeyCount == 1 && hasOtherField;

            //IMPORTS
            _writeCsCompanyComment(writer);
            writer.WriteLine("using System;");
            writer.WriteLine("using System.Collections.Generic;");
            writer.WriteLine("using System.Net;");
            writer.WriteLine("using System.Threading.Tasks;");
            writer.WriteLine("using Microsoft.AspNetCore.Mvc;");
            writer.WriteLine("using {0}.SampleViewModels;", mvcLinkedProject.ProjectNamespace);
            writer.WriteLine("using {0};", mainProjectNamespace);
            writer.WriteLine("using {0}.Interfaces;", mainProjectNamespace);
            // The repository namespaces are imported only when the emitted code uses
            // ICustomerRepository-style types.
            if (generateRepository)
            {
                writer.WriteLine("using {0}.Repository;", mainProjectNamespace);
                writer.WriteLine("using {0}.Repository.Interfaces;", mainProjectNamespace);
            }
            writer.WriteLine("");

            // The route uses the lowercased class name, so "Customer" becomes
            // [Route("api/customer")].
            var apiControllerPathName = apiModelClassName.ToLower();
            writer.WriteLine(string.Format("namespace {0}", mvcLinkedProject.ProjectNamespace + ".SampleApiControllers"));
            writer.WriteLine("{");
            writer.WriteLine(string.Format("\t[Route(\"api/{0}\")]", apiControllerPathName));
            writer.WriteLine(string.Format("\t[ResponseCache(CacheProfileName = \"NoCache\")]"));
            writer.WriteLine(string.Format("\tpublic partial class {0}Controller : ControllerBase", apiModelClassName));
            writer.WriteLine("\t{");


            //VARIABLE
            if (generateRepository)
            {
                // Backing field for the lazily created repository property that is emitted near
                // the end of the class.
                writer.WriteLine(string.Format("\t\tprotected I{0}Repository {1};", repositoryClass, repositoryVariable));
            }


            // Emitted list action: it counts all rows, orders by the first entity field ascending,
            // then skips page * pageSize and takes pageSize. For page 2, pageSize 5 and 23 rows it
            // skips 10, returns rows 11 to 15, and reports PageCount = Ceiling(23 / 5.0) = 5.
            // Criteria receives the repository property only under the repository pattern.
            writer.WriteLine(string.Concat(
@"
        // GET: api/", apiModelClassName, @"
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(IList<", apiModelClassName, @"Vm>))]
        public async Task<IActionResult> Get", apiModelClassName, @"(int page = 0, int pageSize = 5)
        {
            int totalCount = 0;

            IList<", apiModelClassName, @"Vm> listVm = new List<", apiModelClassName, @"Vm>();
            var result = Task.Factory.StartNew(() => {

                ICriteria criteria = new Criteria<", bo.ClassName, @">(", generateRepository ? repositoryParam : "" , @");
                totalCount = criteria.Count();

                IList<", bo.ClassName, @"> listBOs = criteria
                    .Add(new OrderBy(""", bo.DataObject.Entity.Fields[0].FieldName, @""", OrderBy.OrderDirection.Ascending))
                    .Skip(page * pageSize)
                    .Take(pageSize)
                    .List<", bo.ClassName, @">();

                foreach (var bo in listBOs)
                    listVm.Add(new ", apiModelClassName, @"Vm(bo));
                return listVm;
            });
            await result;

            return Ok(new { Data = result.Result, Paging = new { Total = totalCount, Limit = pageSize, CurrentPage = page, PageCount = (int) Math.Ceiling((double)totalCount / pageSize) } });
        }"));

            // Everything in this block depends on pkField, which generatePutDelete guarantees is
            // set.
            if (generatePutDelete)
            {
                // Emitted GET by id filters with Expression.Eq on the key field and returns 404
                // with a message containing the id when nothing matches. PUT rejects an invalid
                // model state or an id differing from the view model's key property, then updates
                // through a unit of work. POST creates, rebuilds vm from bo after a successful
                // commit, and returns CreatedAtRoute("defaultApi") with that vm's key. A failed
                // Commit in PUT or POST returns 500 with the commit error text.
                writer.WriteLine(string.Concat(
@"
        // GET: api/", apiModelClassName, @"/5
        [HttpGet(""{id}"")]
        [ProducesResponseType(200, Type = typeof(", apiModelClassName, @"Vm))]
        [ProducesResponseType(404)]
        public async Task<IActionResult> Get", apiModelClassName, "(", pkField.CsVariableDataType, @" id)
        {
            var result = Task.Factory.StartNew(() => {

                ", bo.ClassName, @" bo = new Criteria<", bo.ClassName, @">(", generateRepository ? repositoryParam : "", @")
                .Add(Expression.Eq(""", pkField.FieldName, @""", id))
                .SingleOrDefault<" , bo.ClassName , @">();
                return bo == null ? null : new ", apiModelClassName, @"Vm(bo);

            });
            await result;
            if (result.Result == null)
                return NotFound(""The item with Id: "" + id + "" was not found"");

            return Ok(result.Result);
        }

        // PUT: api/", apiModelClassName, @"/5
        [HttpPut(""{id}"")]
        [ProducesResponseType(200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        public async Task<IActionResult> Put", apiModelClassName, "(", pkField.CsVariableDataType, @" id, ", apiModelClassName, @"Vm vm)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (id != vm." , CsPropertyName(pkField.FieldName) ,@")
            {
                return BadRequest();
            }
            
            string err = null;
            var result = Task.Factory.StartNew(() => {

                ", generateRepository ? "IUnitOfWork uow = new UnitOfWorkImp(new IRepositoryConnection[] { " + repositoryParam + " });" : "IUnitOfWork uow = new UnitOfWorkImp();" , @" 
                ", !generateRepository ? 
                    "var bo = vm." + bo.ClassName + "();" :
                    "var bo = (" + bo.ClassName + ")vm." + bo.ClassName + "(" + repositoryParam + ");" , @"
                uow.Update(bo);
                return uow.Commit(out err);
            });
            await result;
            if (!result.Result)
                return StatusCode((int)HttpStatusCode.InternalServerError, err);

            return Ok(true);
        }

        // POST: api/", apiModelClassName, @"
        [HttpPost]
        [ProducesResponseType(201, Type = typeof(", apiModelClassName, @"Vm))]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        public async Task<IActionResult> Post", apiModelClassName, "(", apiModelClassName, @"Vm vm)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            string err = null;
            var result = Task.Factory.StartNew(() =>
            {
                ", generateRepository ? "IUnitOfWork uow = new UnitOfWorkImp(new IRepositoryConnection[] { " + repositoryParam + " });" : "IUnitOfWork uow = new UnitOfWorkImp();", @" 
                ", !generateRepository ?
                    "var bo = vm." + bo.ClassName + "();" :
                    "var bo = (" + bo.ClassName + ")vm." + bo.ClassName + "(" + repositoryParam + ");", @"
                uow.Create(bo);

                if (uow.Commit(out err))
                {
                    vm = new ", apiModelClassName, @"Vm(bo);
                    return true;
                }
                return false;
                
            });
            await result;
            if(!result.Result)
                return StatusCode((int)HttpStatusCode.InternalServerError, err);

            return CreatedAtRoute(""defaultApi"", new { id = vm.", CsPropertyName(pkField.FieldName), @" }, vm);
        }

        // DELETE: api/", apiModelClassName, @"/5
        [HttpDelete(""{id}"")]
        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        public async Task<IActionResult> Delete", apiModelClassName, "(", pkField.CsVariableDataType, @" id)
        {
            string err = null;
            var result = Task.Factory.StartNew(() =>
            {
                 ", generateRepository ? "IUnitOfWork uow = new UnitOfWorkImp(new IRepositoryConnection[] { " + repositoryParam + " });" : "IUnitOfWork uow = new UnitOfWorkImp();" , @" 
                ", generateRepository ?
                    "var bo = new " + bo.ClassName + "();" : 
                    "var bo = new " + bo.ClassName + "(id);" , @"
                ", generateRepository ? 
                    "bo.Repository = " + repositoryParam + ";" : "" , @"
                ", !generateRepository ? "" : @"bo.Init(id);
                ", @"
                uow.Delete(bo);

                return uow.Commit(out err);
            });

            await result;
            if (!result.Result)
                return StatusCode((int)HttpStatusCode.InternalServerError, err);

            return NoContent();
        }"));
            }

            // Only under the repository pattern, this emits a public repository property. Its
            // getter fills the backing field through RF.New() on first use via ??, and its setter
            // lets callers supply a different repository.
            writer.WriteLine(string.Concat(@"
        ", !generateRepository ? "" : @"
        public I" + repositoryClass + @"Repository " + repositoryParam + @"
        {
            get { return " + repositoryVariable + " ?? (" + repositoryVariable + " = RF.New()." + repositoryClass + @"Repository); }
            set { " + repositoryVariable + @" = value; }
        }
        "));

            // Closes the controller class and then the namespace opened above.
            writer.WriteLine("\t}");
            writer.WriteLine("}");
        }

        /// <summary>
        /// Writes the view model file into the ".SampleViewModels" namespace that the controller's
        /// using line imports.
        /// </summary>
        private void GenerateViewModel(IGeneralSettings settings, BusinessObject bo, 
            string apiModelClassName,
            string mainProjectNamespace,
            StreamEscapedWriter writer)
        {
            //GET LINKED PROJECT
            var mvcLinkedProject = (LinkedProjectSettingsMvc)settings.LinkedProject(LinkedProjectType.Mvc);
            var wcfLinkedProject = (LinkedProjectSettingsWcf)settings.LinkedProject(LinkedProjectType.Wcf);

            settings.GenerateLinkedProject(LinkedProjectType.Wcf);

            bool generateRepository = settings.GenerateRepositoryPattern;
            bool generateInterface = settings.GenerateInterfaceDefinitions;
            // When interface definitions are generated, the copying constructor's parameter type
            // and the conversion method's return type use the "I" prefixed interface name.
            string constructorConcreteOrInterface = generateInterface ? "I" : "";



            //IMPORTS
            _writeCsCompanyComment(writer);
            writer.WriteLine("using System;");
            writer.WriteLine("using {0};", mainProjectNamespace);
            if (generateInterface)
                writer.WriteLine("using {0}.Interfaces;", mainProjectNamespace);
            if (generateRepository )
                writer.WriteLine("using {0}.Repository.Interfaces;", mainProjectNamespace);
            writer.WriteLine("");
            

            writer.WriteLine(string.Format("namespace {0}", mvcLinkedProject.ProjectNamespace + ".SampleViewModels"));
            writer.WriteLine("{");
            writer.WriteLine(string.Format("\tpublic partial class {0}Vm", apiModelClassName));
            writer.WriteLine("\t{");

            //Create Properties
            writer.WriteLine("\t\t#region member properties");
            // One public virtual auto-property per entity field, named through CsPropertyName.
            foreach (IEntityField ef in bo.DataObject.Entity.Fields)
            {
                var dataType = ef.CsBOVariableDataType;
                // Binary fields are exposed as string because the constructor and conversion
                // method below move them through Base64.
                if (dataType == "byte[]") dataType = "string";

                writer.WriteLine("\t\t");
                writer.WriteLine(string.Format("\t\tpublic virtual {0} {1} {{ get; set;}}", dataType, CsPropertyName(ef.FieldName)));
            }
            writer.WriteLine("\t\t#endregion");
            
            //BASE CONSTRUCTOR
            writer.WriteLine("\t\t");
            writer.WriteLine(string.Format("\t\tpublic {0}Vm() {{}}", apiModelClassName));
            
            //TWO WAY CONSTRUCTOR
            writer.WriteLine("\t\t");
            // Copying constructor; for apiModelClassName "Customer", ClassName "Customer" and
            // ParameterName "customer" with interfaces on, this gives "public CustomerVm(ICustomer
            // customer)".
            writer.WriteLine(string.Format("\t\tpublic {0}Vm({3}{1} {2})", apiModelClassName, bo.ClassName, bo.ParameterName, constructorConcreteOrInterface));
            writer.WriteLine("\t\t{");

            foreach (IEntityField ef in bo.DataObject.Entity.Fields)
            {
                string dataType = ef.CsBOVariableDataType;
                // A null byte array stays null instead of being passed to Convert.ToBase64String.
                if(dataType == "byte[]")
                    writer.WriteLine(string.Format("\t\t\t{0} = {1}.{2} != null ? Convert.ToBase64String({1}.{2}) : null;", CsPropertyName(ef.FieldName), bo.ParameterName, CsPropertyName(ef.FieldName)));
                else
                    writer.WriteLine(string.Format("\t\t\t{0} = {1}.{2};", CsPropertyName(ef.FieldName), bo.ParameterName, CsPropertyName(ef.FieldName)));
            }

            writer.WriteLine("\t\t}");

            //Convert to Business Object Method
            writer.WriteLine("\t\t");
            // The conversion method shares the business class's name, so the controller's
            // vm.Customer() call builds a new business object from the view model.
            writer.WriteLine(string.Format("\t\tpublic {2}{0} {1}()", bo.ClassName, bo.ClassName, constructorConcreteOrInterface));
            writer.WriteLine("\t\t{");
            writer.WriteLine(string.Format("\t\t\tvar {0} = new {1}()", bo.ParameterName, bo.ClassName));
            writer.WriteLine("\t\t\t{");
            int f = 0;
            foreach (IEntityField ef in bo.DataObject.Entity.Fields)
            {
                string dataType = ef.CsBOVariableDataType;
                // The object initializer gets a comma after every assignment but the last: with 3
                // fields, f 0 and 1 get a comma and f 2 does not.
                string delimitingCommaIfNeeded = f < bo.DataObject.Entity.Fields.Count - 1 ? "," : "";
                // The reverse Base64 step turns the string back into bytes, again keeping null as
                // null.
                if (dataType == "byte[]")
                    writer.WriteLine(string.Format("\t\t\t\t{0} = this.{1} != null ? Convert.FromBase64String(this.{1}) : null{2}", CsPropertyName(ef.FieldName), CsPropertyName(ef.FieldName), delimitingCommaIfNeeded));
                else
                    writer.WriteLine(string.Format("\t\t\t\t{0} = this.{1}{2}", CsPropertyName(ef.FieldName), CsPropertyName(ef.FieldName), delimitingCommaIfNeeded));
                ++f;
            }
            writer.WriteLine("\t\t\t};");
            writer.WriteLine(string.Format("\t\t\treturn {0};", bo.ParameterName));
            writer.WriteLine("\t\t}");

            // The repository overload is what the emitted PUT and POST call when the repository
            // pattern is on.
            if (generateRepository)
            {
                writer.WriteLine("\t\t");
                writer.WriteLine(string.Format("\t\tpublic {3}{0} {1}(I{2}Repository repo)", bo.ClassName, bo.ClassName, bo.DataObject.StrippedEntityName, constructorConcreteOrInterface));
                writer.WriteLine("\t\t{");
                // The cast is needed because the parameterless conversion may return the interface
                // type when interfaces are generated, while Repository is assigned on the concrete
                // class.
                writer.WriteLine(string.Format("\t\t\t{1} {0} = ({1}){1}();", bo.ParameterName, bo.ClassName));
                writer.WriteLine(string.Format("\t\t\t{0}.Repository = repo;", bo.ParameterName));
                writer.WriteLine(string.Format("\t\t\treturn {0};", bo.ParameterName));
                writer.WriteLine("\t\t}");
            }
            
            writer.WriteLine("\t}");
            writer.WriteLine("}");
        }

    }
}
