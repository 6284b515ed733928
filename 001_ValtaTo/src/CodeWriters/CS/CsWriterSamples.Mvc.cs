using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ValtaTo.Common;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;

namespace ValtaTo.CodeWriters.CS
{
	public sealed partial class CsWriterSamples : CsWriterBase, IWriterSamples
	{
		/// <summary>
		/// Writes a C# source file holding the header comment and one interface declaration. The
		/// interface is placed in the WPF project's namespace with ".ClassicSample" appended.
		/// </summary>
		private void WriteClassicSample( IGeneralSettings oGeneralSettings, StreamEscapedWriter oFile )
		{
			// write an interface for IRecordList

			_writeCsCompanyComment( oFile );

			LinkedProjectSettingsWpf oLinkedWpf = ( LinkedProjectSettingsWpf ) oGeneralSettings.LinkedProject( LinkedProjectType.Wpf );
			LinkedProjectSettingsWcf oLinkedWcf = ( LinkedProjectSettingsWcf ) oGeneralSettings.LinkedProject( LinkedProjectType.Wcf );
			oGeneralSettings.GenerateLinkedProject( LinkedProjectType.Wcf );

			// With a WPF ProjectNamespace of "Demo.Wpf", the emitted line reads "namespace
			// Demo.Wpf.ClassicSample".
			oFile.WriteLine( $"namespace {oLinkedWpf.ProjectNamespace}.ClassicSample" );
			oFile.WriteLine( "{" );
			oFile.WriteLine( "\tpublic interface IRecordList" );
			oFile.WriteLine( "\t{" );
			oFile.WriteLine( "\t\tvoid ClearRecords();" );
			oFile.WriteLine( "\t\tvoid LoadRecords(bool checkLimit, bool showCount);" );
			oFile.WriteLine( "\t}" );
			oFile.WriteLine( "}" );
		}

		public void WriteMVCSample( IGeneralSettings generalSettings, IEnumerable<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<DependencyIncludeFile> arrDependencyIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo )
		{

			// These casts expect LinkedProject to return the MVC and WCF settings types for the
			// requested project kinds. Any other returned type throws InvalidCastException here.
			LinkedProjectSettingsMvc oLinkedMvc = ( LinkedProjectSettingsMvc ) generalSettings.LinkedProject( LinkedProjectType.Mvc );
			LinkedProjectSettingsWcf oLinkedWcf = ( LinkedProjectSettingsWcf ) generalSettings.LinkedProject( LinkedProjectType.Wcf );
			generalSettings.GenerateLinkedProject( LinkedProjectType.Wcf );

			// Reports progress before any folder or file is touched.
			reportResultLineDelegate( "Writing MVC sample class(es)..." );

			// The four output folders are created before the loop because the writers below open
			// files inside them. The Exists checks skip creation on later runs, when the folders
			// are already there.
			DirectoryInfo oFolderControllers = new DirectoryInfo( oLinkedMvc.ProjectFolderLocal + "\\SampleApiControllers\\" );
			if ( !oFolderControllers.Exists )
			{
				oFolderControllers.Create();
			}

			DirectoryInfo folderLocation = new DirectoryInfo( oLinkedMvc.ProjectFolderLocal + "\\SampleViews\\" );
			if ( !folderLocation.Exists )
			{
				folderLocation.Create();
			}

			DirectoryInfo folderScripts = new DirectoryInfo( oLinkedMvc.ProjectFolderLocal + "\\SampleScripts" );
			if ( !folderScripts.Exists )
			{
				folderScripts.Create();
			}

			DirectoryInfo folderVm = new DirectoryInfo( oLinkedMvc.ProjectFolderLocal + "\\SampleViewModels" );
			if ( !folderVm.Exists )
			{
				folderVm.Create();
			}
			// Each data source is handled in two steps. First come the per-object files for its
			// business objects, then its single UnitOfWorkImp file.
			foreach ( IDataSource oDataSource in dataSources )
			{
				foreach ( BusinessObject oBusinessObject in oDataSource.BusinessObjectCollection )
				{
					// Only business objects flagged Selected produce files, menu entries or
					// dependency entries.
					if ( oBusinessObject.Selected )
					{
						// generate a javascript file for our page
						string strEntityName = oBusinessObject.DataObject.StrippedEntityName;

						// Paths are built by plain concatenation. ProjectFolderLocal "D:\Web" with
						// entity "Customer" gives "D:\Web\SampleScripts\Customer.js". The same
						// strings are rebuilt for the dependency list below, so the two must stay
						// in step.
						string strScriptFilename = oLinkedMvc.ProjectFolderLocal + "\\SampleScripts\\" + strEntityName + ".js";
						using (StreamEscapedWriter fileScript = new StreamEscapedWriter( strScriptFilename, false ))
						{
							WriteClientScript2( generalSettings, oBusinessObject, strEntityName, fileScript );
							fileScript.Close();
						}

						// write the view model for the control

						string strViewModelFilename = oLinkedMvc.ProjectFolderLocal + "\\SampleViewModels\\" + strEntityName + "Vm.cs";
						using (StreamEscapedWriter fileVm = new StreamEscapedWriter( strViewModelFilename, false ))
						{
							// The data source's ClassNamespace is passed as the fallback
							// namespace. The generated code uses it for its business-object
							// usings.
							WriteViewModelClass( generalSettings, oBusinessObject, strEntityName, oDataSource.BOPreferences.ClassNamespace, fileVm );
							fileVm.Close();
						}

						// write the view 

						string strViewFilename = oLinkedMvc.ProjectFolderLocal + "\\SampleViews\\" + strEntityName + ".cshtml";
						using (StreamEscapedWriter fileView = new StreamEscapedWriter( strViewFilename, false ))
						{
							WriteIndexView( generalSettings, oBusinessObject, strEntityName, oDataSource.BOPreferences.ClassNamespace, fileView );
							fileView.Close();
						}

						// write the api controller for the sample class

						string strControllerFilename = oLinkedMvc.ProjectFolderLocal + "\\SampleApiControllers\\" + strEntityName + "Controller.cs";
						using (StreamEscapedWriter fileController = new StreamEscapedWriter( strControllerFilename, false ))
						{
							WriteApiController( generalSettings, oBusinessObject, strEntityName, oDataSource.BOPreferences.ClassNamespace, fileController );
							fileController.Close();
						}

						// write the menu

						AddMenuItem( generalSettings, oBusinessObject, strEntityName, oLinkedMvc.ProjectFolderLocal + "\\menuitems.xml" );

						// The script and the view are registered as Content, and the two .cs files
						// as Compile. Only the C# files therefore take part in the build.
						arrDependencyIncludeCompileFiles.Add( new DependencyIncludeFile( oLinkedMvc.ProjectFolderLocal + "\\SampleScripts\\" + strEntityName + ".js", DependencyFileType.Content ) );
						arrDependencyIncludeCompileFiles.Add( new DependencyIncludeFile( oLinkedMvc.ProjectFolderLocal + "\\SampleApiControllers\\" + strEntityName + "Controller.cs", DependencyFileType.Compile ) );
						arrDependencyIncludeCompileFiles.Add( new DependencyIncludeFile( oLinkedMvc.ProjectFolderLocal + "\\SampleViews\\" + strEntityName + ".cshtml", DependencyFileType.Content ) );
						arrDependencyIncludeCompileFiles.Add( new DependencyIncludeFile( oLinkedMvc.ProjectFolderLocal + "\\SampleViewModels\\" + strEntityName + "Vm.cs", DependencyFileType.Compile ) );
					}
				}

				// UnitOfWorkImp
				string strSourceFilenameImpl = oLinkedMvc.ProjectFolderLocal + "\\SampleApiControllers\\UnitOfWorkImp.cs";
				// The UnitOfWorkImp path contains neither the entity nor the data source name.
				// Every data source writes to this same path, and each pass adds another
				// dependency entry for it.
				using (StreamEscapedWriter fileUnitOfWorkImpl = new StreamEscapedWriter( strSourceFilenameImpl, false ))
				{
					// GenerateRepositoryPattern picks the repository-based unit of work or the
					// plain one. The controllers written above read the same flag, so the
					// unit-of-work file and the controllers stay in agreement.
					if ( generalSettings.GenerateRepositoryPattern )
						WriteUnitOfWorkImplementation( generalSettings, oDataSource.TrimmedDataSourceName, oDataSource.BOPreferences.ClassNamespace, fileUnitOfWorkImpl );
					else
						WriteUnitOfWorkCode( generalSettings, oDataSource.TrimmedDataSourceName, oDataSource.BOPreferences.ClassNamespace, fileUnitOfWorkImpl );
					fileUnitOfWorkImpl.Close();
				}
				arrDependencyIncludeCompileFiles.Add( new DependencyIncludeFile( $@"{oLinkedMvc.ProjectFolderLocal}\SampleApiControllers\UnitOfWorkImp.cs", DependencyFileType.Compile ) );

			}
		}

		/// <summary>
		/// Keeps an XML menu file in line with the generated pages. It creates the file with an
		/// empty root if none exists, then appends one menuitem for any entity title not already
		/// listed.
		/// </summary>
		private void AddMenuItem( IGeneralSettings oGeneralSettings, BusinessObject oBusinessObject, string strEntityName, string sMenuFile )
		{
			LinkedProjectSettingsMvc oLinkedMvc = ( LinkedProjectSettingsMvc ) oGeneralSettings.LinkedProject( LinkedProjectType.Mvc );
			LinkedProjectSettingsWcf oLinkedWcf = ( LinkedProjectSettingsWcf ) oGeneralSettings.LinkedProject( LinkedProjectType.Wcf );
			oGeneralSettings.GenerateLinkedProject( LinkedProjectType.Wcf );

			FileInfo oThisFile = new FileInfo( sMenuFile );
			if ( !oThisFile.Exists )
			{
				// A new file holds only an empty menu element, so the Load and SelectSingleNode
				// below always find a root to append to.
				using (XmlTextWriter xmlCreateFile = new XmlTextWriter( sMenuFile, System.Text.Encoding.UTF8 ) )
				{
					xmlCreateFile.Formatting = Formatting.Indented;
					xmlCreateFile.WriteStartDocument();
					xmlCreateFile.WriteStartElement( "menu" );
					xmlCreateFile.WriteEndElement();
					xmlCreateFile.WriteEndDocument();
					xmlCreateFile.Close();
				}
			}

			XmlDocument oMenuFile = new XmlDocument();
			oMenuFile.Load( sMenuFile );

			// SelectSingleNode("menu") on the document returns the root element.
			// SelectNodes("menu/menuitem") returns only that root's direct menuitem children.
			XmlNode parentNode = oMenuFile.SelectSingleNode( "menu" );
			XmlNodeList existingNodes = oMenuFile.SelectNodes( "menu/menuitem" );
			var found = false;
			foreach ( XmlNode node in existingNodes )
			{
				// Matching is exact and case-sensitive, so "Customer" and "customer" count as
				// different items. Every existing menuitem must carry a title attribute, or this
				// lookup throws.
				if ( node.Attributes["title"].Value == strEntityName )
				{
					found = true;
				}
			}

			if ( !found )
			{
				XmlNode mainNode = oMenuFile.CreateNode( XmlNodeType.Element, "menuitem", null );
				XmlAttribute title = oMenuFile.CreateAttribute( "title" );
				title.Value = strEntityName;
				XmlAttribute route = oMenuFile.CreateAttribute( "route" );
				// The route is the lowercased entity name: "OrderLine" becomes
				// "sample/page/orderline".
				route.Value = "sample/page/" + strEntityName.ToLower();

				mainNode.Attributes.Append( title );
				mainNode.Attributes.Append( route );
				parentNode.AppendChild( mainNode );

				// The file is saved only when a node was added, so a repeat run for the same
				// entity leaves it unchanged.
				oMenuFile.Save( sMenuFile );
			}
		}

		/// <summary>
		/// Emits a Web API controller class for one business object. A paged list action is always
		/// written. Single-item GET, PUT, POST and DELETE actions are written only when the entity
		/// qualifies for them through isMappingEnabled.
		/// </summary>
		private void WriteApiController( IGeneralSettings oGeneralSettings, BusinessObject oBusinessObject, string strEntityName, string strFallbackNamespace, StreamEscapedWriter fileScript )
		{
			LinkedProjectSettingsMvc oLinkedMvc = ( LinkedProjectSettingsMvc ) oGeneralSettings.LinkedProject( LinkedProjectType.Mvc );
			LinkedProjectSettingsWcf oLinkedWcf = ( LinkedProjectSettingsWcf ) oGeneralSettings.LinkedProject( LinkedProjectType.Wcf );
			oGeneralSettings.GenerateLinkedProject( LinkedProjectType.Wcf );

			// After the loop, oPrimaryKey holds the last key field met. When iPrimaryKeys is 1,
			// that is the only key.
			IEntityField oPrimaryKey = null;

			int iPrimaryKeys = 0;
			bool hasNonPrimaryKeys = false;

			// The flag is read once, and it shapes the usings, the repository field, every action
			// body and the trailing property.
			bool generateRepositoryPattern = oGeneralSettings.GenerateRepositoryPattern;
			var entityName = oBusinessObject.DataObject.StrippedEntityName;
			// For entity "Customer" this gives "_iCustomerRepository" for the field and
			// "CustomerRepository" for the public property. The property name is then written into
			// the Criteria and unit-of-work calls.
			var repositoryPrivateName = $"_i{entityName}Repository";
			var repositoryPublicName = oBusinessObject.DataObject.StrippedEntityName + "Repository";

			foreach ( IEntityField field in oBusinessObject.DataObject.Entity.Fields )
			{
				if ( field.IsPrimaryKey )
				{
					oPrimaryKey = field;
					iPrimaryKeys++;
					continue;
				}
				else
				{
					hasNonPrimaryKeys = true;
				}
			}

			// Fields Id (key) and Name give one key plus a non-key field, so the CRUD actions are
			// written. A two-column composite key, or a table holding only its key, gets only the
			// list action.
			var isMappingEnabled = ( iPrimaryKeys == 1 && hasNonPrimaryKeys );

			_writeCsCompanyComment( fileScript );
			// write the usings 
			fileScript.WriteLine( "using System;" );
			fileScript.WriteLine( "using System.Collections.Generic;" );
			fileScript.WriteLine( "using System.Linq;" );
			fileScript.WriteLine( "using System.Net;" );
			fileScript.WriteLine( "using System.Net.Http;" );
			fileScript.WriteLine( "using System.Web.Http;" );
			fileScript.WriteLine( "using System.Web.Http.Description;" );
			fileScript.WriteLine( "using System.Threading.Tasks;" );

			// These calls use the WriteLine format overload, which puts the namespace in place of
			// {0}.
			fileScript.WriteLine("using {0}.SampleViewModels;", oLinkedMvc.ProjectNamespace);
			fileScript.WriteLine( "using {0};", strFallbackNamespace );
			fileScript.WriteLine( "using {0}.Interfaces;", strFallbackNamespace );
			// The repository namespaces are imported only in repository mode. This matches the
			// repository field, the property and the constructor arguments emitted below.
			if (generateRepositoryPattern)
			{
                fileScript.WriteLine("using {0}.Repository;", strFallbackNamespace);
                fileScript.WriteLine("using {0}.Repository.Interfaces;", strFallbackNamespace);
            }
			fileScript.WriteLine( "" );

			fileScript.WriteLine( string.Format( "namespace {0}", oLinkedMvc.ProjectNamespace + ".SampleApiControllers" ) );
			fileScript.WriteLine( "{" );
			// The generated controller is declared partial, so other source files can add members
			// to the same class.
			fileScript.WriteLine( string.Format( "\tpublic partial class {0}Controller : ApiController", strEntityName ) );
			fileScript.WriteLine( "\t{" );
			if (generateRepositoryPattern)
			{
				// This protected field backs the public repository property emitted at the end of
				// the class.
				fileScript.WriteLine( $"\t\tprotected I{entityName}Repository {repositoryPrivateName};" );
			}

			// The list action counts all rows, orders them by the entity's first field ascending,
			// and pages with a zero-based page index. With 12 rows and pageSize 5, page 2 skips 10
			// rows and returns 2, and PageCount is Ceiling(12 / 5.0) = 3. In repository mode the
			// repository property is passed to Criteria; otherwise the constructor gets no
			// argument. Doubled braces come out as literal braces in the generated text.
			fileScript.WriteLine( $@"
            // GET: api/{strEntityName}
        public async Task<IHttpActionResult> Get{strEntityName}(int page = 0, int pageSize = 5)
        {{
            int totalCount = 0;

            IList<{strEntityName}Vm> listVm = new List<{strEntityName}Vm>();
            var result = Task.Factory.StartNew(() => {{

                ICriteria criteria = new Criteria<{oBusinessObject.ClassName}>({(generateRepositoryPattern ? repositoryPublicName : "")});
                totalCount = criteria.Count();

                IList<{oBusinessObject.ClassName}> listBOs = criteria
                    .Add(new OrderBy(""{oBusinessObject.DataObject.Entity.Fields[0].FieldName}"", OrderBy.OrderDirection.Ascending))
                    .Skip(page * pageSize)
                    .Take(pageSize)
                    .List<{oBusinessObject.ClassName}>();

                foreach (var bo in listBOs)
                    listVm.Add(new {strEntityName}Vm(bo));
                return listVm;
            }});
            await result;

            return Ok(new {{ Data = result.Result, Paging = new {{ Total = totalCount, Limit = pageSize, CurrentPage = page, PageCount = (int) Math.Ceiling((double)totalCount / pageSize) }} }});
        }}" );


			if ( isMappingEnabled )
			{

				// The id parameter uses the key field's C# type. PUT rejects a body whose key
				// property, named through CsPropertyName, differs from the route id. PUT, POST and
				// DELETE each commit through a new unit of work and turn a failed Commit into a
				// 400 response carrying the error text. POST rebuilds the view model from the
				// committed object before returning its id. In repository mode, DELETE creates an
				// empty object, attaches the repository and calls Init(id); otherwise it passes id
				// to the constructor.
				fileScript.WriteLine( $@"
        // GET: api/{strEntityName}/5
        [ResponseType(typeof({strEntityName}Vm))]
        public async Task<IHttpActionResult> Get{strEntityName}({oPrimaryKey.CsVariableDataType} id)
        {{
            var result = Task.Factory.StartNew(() => {{

                {oBusinessObject.ClassName} bo = new Criteria<{oBusinessObject.ClassName}>({(generateRepositoryPattern ? repositoryPublicName : "")})
                .Add(Expression.Eq(""{oPrimaryKey.FieldName}"", id))
                .SingleOrDefault<{oBusinessObject.ClassName}>();
                return bo == null ? null : new {strEntityName}Vm(bo);

            }});
            await result;
            if (result.Result == null)
            {{
                return NotFound();
            }}

            return Ok(result.Result);
        }}

        // PUT: api/{strEntityName}/5
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> Put{strEntityName}({oPrimaryKey.CsVariableDataType} id, {strEntityName}Vm vm)
        {{
            if (!ModelState.IsValid)
            {{
                return BadRequest(ModelState);
            }}

            if (id != vm.{CsPropertyName(oPrimaryKey.FieldName)})
            {{
                return BadRequest();
            }}

            var result = Task.Factory.StartNew(() => {{

                {(generateRepositoryPattern ? $"IUnitOfWork uow = new UnitOfWorkImp(new IRepositoryConnection[] {{ {repositoryPublicName} }});" : "IUnitOfWork uow = new UnitOfWorkImp();")} 
                {(!generateRepositoryPattern ? $"var bo = vm.{oBusinessObject.ClassName}();" : $"var bo = ({oBusinessObject.ClassName})vm.{oBusinessObject.ClassName}({repositoryPublicName});")}
                uow.Update(bo);

                string err;
                if (!uow.Commit(out err))
                {{
                    var resp = new HttpResponseMessage(HttpStatusCode.BadRequest) {{ Content = new StringContent(err) }};
                    throw new HttpResponseException(resp);
                }}
                return true;
            }});
            await result;
            if (!result.Result)
                return NotFound();

            return StatusCode(HttpStatusCode.NoContent);
        }}

        // POST: api/{strEntityName}
        [ResponseType(typeof({strEntityName}Vm))]
        public async Task<IHttpActionResult> Post{strEntityName}({strEntityName}Vm vm)
        {{
            if (!ModelState.IsValid)
            {{
                return BadRequest(ModelState);
            }}

            var result = Task.Factory.StartNew(() =>
            {{
                {(generateRepositoryPattern ? $"IUnitOfWork uow = new UnitOfWorkImp(new IRepositoryConnection[] {{ {repositoryPublicName} }});" : "IUnitOfWork uow = new UnitOfWorkImp();")} 
                {(!generateRepositoryPattern ? $"var bo = vm.{oBusinessObject.ClassName}();" : $"var bo = ({oBusinessObject.ClassName})vm.{oBusinessObject.ClassName}({repositoryPublicName});")}
                uow.Create(bo);

                string err;
                if (!uow.Commit(out err))
                {{
                    var resp = new HttpResponseMessage(HttpStatusCode.BadRequest) {{ Content = new StringContent(err) }};
                    throw new HttpResponseException(resp);
                }}
                vm = new {strEntityName}Vm(bo);
                return true;
            }});
            await result;
            return CreatedAtRoute(""DefaultApi"", new {{ id = vm.{CsPropertyName(oPrimaryKey.FieldName)} }}, vm);
        }}

        // DELETE: api/{strEntityName}/5
        [ResponseType(typeof({strEntityName}Vm))]
        public async Task<IHttpActionResult> Delete{strEntityName}({oPrimaryKey.CsVariableDataType} id)
        {{
            var result = Task.Factory.StartNew(() =>
            {{
                 {(generateRepositoryPattern ? $"IUnitOfWork uow = new UnitOfWorkImp(new IRepositoryConnection[] {{ {repositoryPublicName} }});" : "IUnitOfWork uow = new UnitOfWorkImp();")} 
                {(generateRepositoryPattern ? $"var bo = new {oBusinessObject.ClassName}();" : $"var bo = new {oBusinessObject.ClassName}(id);")}
                {(generateRepositoryPattern ? $"bo.Repository = {repositoryPublicName};" : "")}
                {(!generateRepositoryPattern ? "" : "bo.Init(id);\r\n                ")}
                uow.Delete(bo);

                string err;
                if (!uow.Commit(out err))
                {{
                    var resp = new HttpResponseMessage(HttpStatusCode.BadRequest) {{ Content = new StringContent(err) }};
                    throw new HttpResponseException(resp);
                }}
                return true;
            }});
            await result;
            if (!result.Result)
                return NotFound();

            return Ok(result.Result);
        }}" );

			}
			// In repository mode, the emitted property getter fills the private field on first
			// read, and the setter lets a caller supply its own repository. The emitted Dispose
			// override forwards to the base class in both modes.
			fileScript.WriteLine( $@"
        {(!generateRepositoryPattern ? "" : $@"
        public I{entityName}Repository {repositoryPublicName}
        {{
            get {{ return {repositoryPrivateName} ?? ({repositoryPrivateName} = RF.New().{entityName}Repository); }}
            set {{ {repositoryPrivateName} = value; }}
        }}
        ")}

        protected override void Dispose(bool disposing)
        {{
            if (disposing)
            {{
            }}
            base.Dispose(disposing);
        }}" );

			// These lines close the class and namespace braces opened before the usings-free body,
			// completing the generated file.
			fileScript.WriteLine( "\t}" );
			fileScript.WriteLine( "}" );
		}
	}
}
