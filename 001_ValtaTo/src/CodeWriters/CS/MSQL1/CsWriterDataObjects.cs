/*
 * Generates the C# data-access layer for a SQL Server data source as source text, together with
 * the SQL script of its stored procedures. WriteDataLayerClasses is the entry point. It creates
 * the output folders and writes the shared files that the interface and implementation scope flags
 * allow: a SqlParameter factory, a base data class, a transactional connection provider, the
 * criteria query classes and their interfaces. It then calls WriteDataObjects, which first streams
 * each chosen object's procedures into one script through the injected SpWriter, and then writes a
 * class, and optionally an interface, per object. WriteOp picks a method shape from the operation
 * type and builds it from the parameter, fill and comment helpers. Each file path written is added
 * to the caller's compile list, and follow-up steps are added to the to-do list.
 */
using System;
using System.IO;
using System.Collections.Generic;

using ValtaTo.Common;
using ValtaTo.Enums;
using ValtaTo.Interfaces;
using ValtaTo.DataSources;
using ValtaTo.DataSources.Common;

namespace ValtaTo.CodeWriters.CS.MSQL1
{

	/// <summary>
	/// Most writing steps are protected virtual, so a subclass can replace a single generated file
	/// or method shape. The member, parameter and doc-comment helpers and the key tests are static,
	/// so a subclass cannot override them.
	/// </summary>
	public class CsWriterDataObjects : CsWriterBase, IWriterDataObject
	{
		/// <summary>
		/// This stored-procedure writer owns the single SQL script stream while WriteDataObjects
		/// runs. It is typed as the concrete SpWriter, and its open, write and close methods are
		/// called through that type.
		/// </summary>
		protected readonly SpWriter _spWriter;

		public CsWriterDataObjects(IWriterSqlProcedures spWriter)
		{
			// Because of this cast, only an SpWriter or a subclass of it is accepted. Any other
			// IWriterSqlProcedures implementation throws InvalidCastException at construction. A
			// null argument passes the cast and only fails when the script is first opened.
			_spWriter = (SpWriter)spWriter;
		}

		#region interface IWriterDataObject
		/// <summary>
		/// Runs in a fixed order: folders, then the base interface files, then the base
		/// implementation files, then the per-object script and class files, and last the criteria
		/// interfaces file. forceWriteReferenceObjects also writes referenced business objects that
		/// are not selected. It also makes every operation of each written object appear, not only
		/// the selected operations.
		/// </summary>
		public virtual void WriteDataLayerClasses(IDataSource dataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrNewProjectIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo, bool forceWriteReferenceObjects)
		{
			// Only the MSQL1 controller is accepted. Any other IDataSource type fails with
			// InvalidCastException before anything is created or written.
			MSQL1_DataSourceController msql1DataSource = (MSQL1_DataSourceController) dataSource;
			bool generateInterfaceDefinitions = msql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;
			bool implementationScope = msql1DataSource.DAOPreferences.ImplementationScope;
			bool interfaceScope = msql1DataSource.DAOPreferences.InterfaceScope;
			// Each folder setting is later joined to a file name by plain string concatenation
			// (folder + name + ".cs"). Each folder must therefore end in a directory separator for
			// the files to land inside it.
			string implementationFolder = msql1DataSource.DAOPreferences.ImplementationFolder;
			DirectoryInfo diImpl = new DirectoryInfo(implementationFolder);
			// A folder is created only when its scope is on. With a scope off, nothing is written
			// to that folder, so a missing folder is left alone.
			if((implementationScope) && (!diImpl.Exists))
				diImpl.Create();
			string interfaceFolder = msql1DataSource.DAOPreferences.InterfaceFolder;
			DirectoryInfo diIntf = new DirectoryInfo(interfaceFolder);
			if((interfaceScope) && (!diIntf.Exists))
				diIntf.Create();
			// The base interface files need both the interface scope and the general interface
			// setting. The generated base classes only declare these interfaces when
			// GenerateInterfaceDefinitions is on.
			if(interfaceScope)
			{
				if(generateInterfaceDefinitions)
				{
					WriteBaseDataClassInterface(msql1DataSource, ref arrNewProjectIncludeCompileFiles);
					WriteBaseSharedConnectionClassInterface(msql1DataSource, ref arrNewProjectIncludeCompileFiles);
				}
			}

			// Shared implementation files: CtSqlParameter, which every generated parameter line
			// calls; <name>_BaseData, which every data class extends; the transactional connection
			// provider; the criteria classes; and the config wrapper. Both the base data class and
			// the provider read the connection string through that wrapper.
			if(implementationScope)
			{
				WriteSharedSqlParameterClass(msql1DataSource, ref arrNewProjectIncludeCompileFiles);
				WriteBaseDataClass(msql1DataSource, ref arrNewProjectIncludeCompileFiles);
				WriteBaseSharedConnectionClass(msql1DataSource, ref arrNewProjectIncludeCompileFiles);
				WriteBaseDataCriteriaClass(msql1DataSource, ref arrNewProjectIncludeCompileFiles);
				WriteConfigWrapper(msql1DataSource, ref arrNewProjectIncludeCompileFiles);
			}

			// Called whatever the scopes are. WriteDataObjects checks the scope flags itself, so
			// with both scopes off it only reports progress and adds the project-refresh to-do.
			WriteDataObjects(msql1DataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles, ref arrThingsToDo, forceWriteReferenceObjects);
			// The criteria interfaces are written whenever the interface scope is on, even with
			// GenerateInterfaceDefinitions off. The generated base data class and criteria classes
			// use IDataCriterion, IDataOrderBy, IDataSkip, IDataTake and IDataProjection in every
			// configuration.
			if(interfaceScope)
				WriteBaseDataCriteriaClassInterface(msql1DataSource, ref arrNewProjectIncludeCompileFiles);
		}

		/// <summary>
		/// Makes two passes over the business objects with the same selection test. The first pass
		/// writes the stored-procedure script for every chosen object. The second writes one class
		/// file, and optionally one interface file, per object. Because both tests are the same,
		/// the generated methods and the procedures they call cover the same objects.
		/// </summary>
		protected virtual void WriteDataObjects(MSQL1_DataSourceController msql1DataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrNewProjectIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo, bool forceWriteReferenceObjects)
		{
			bool generateInterfaceDefinitions = msql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;
			bool implementationScope = msql1DataSource.DAOPreferences.ImplementationScope;
			bool interfaceScope = msql1DataSource.DAOPreferences.InterfaceScope;

			reportResultLineDelegate("Writing data layer classes/interfaces....\r\n");
			
			// One script file holds the procedures for all chosen objects. It is written only in
			// implementation scope, because only the implementation classes emit calls to the
			// procedures.
			string scriptOutputFileName = msql1DataSource.ScriptOutputFileName;

			if(implementationScope)
			{
				using(StreamEscapedWriter streamW = new StreamEscapedWriter(scriptOutputFileName, false))
				{
					// OpenSpFileForWriting must come before, and CloseSpFileForWriting after,
					// every per-object write on this shared stream.
					_spWriter.OpenSpFileForWriting(msql1DataSource, streamW);
					foreach(BusinessObject bo in msql1DataSource.BusinessObjectCollection)
					{
						// An object is written when it is selected, or when forcing is on and it
						// is in the referenced collection. An object that is neither selected nor
						// referenced is skipped in both passes.
						if(bo.DataObject.Selected || 
							(forceWriteReferenceObjects && msql1DataSource.ReferencedBusinessObjectCollection.Contains(bo)))
						{
							// The concurrency schema update is written only for tables (not views)
							// with at least one key column and at least one non-key column. The
							// same four-part test guards the concurrency member variable,
							// interface property and class property further down, so the column
							// and its C# member appear together.
							if( (((MSQL1_DataSourceController)msql1DataSource).GeneralSettings.GenerateConcurrencyManagement) 
								&& (bo.DataObject.Entity.EntityType != "VIEW")
								&& (HasPrimaryKey(bo.DataObject))
								&& (HasNonPrimaryKey(bo.DataObject))
								)
								_spWriter.WriteConcurrencySchemaUpdate((DataObject)bo.DataObject, streamW, msql1DataSource.GeneralSettings.ConcurrencyField);
							// Receives the same force flag that WriteDataObject receives below, so
							// the script and the class are driven by one setting.
							_spWriter.WriteOperations(msql1DataSource, (DataObject)bo.DataObject, streamW, forceWriteReferenceObjects);
						}
					}
					_spWriter.CloseSpFileForWriting(msql1DataSource, streamW);
					// The message is reported after the script is complete. The to-do asks the
					// user to run the script against the catalogue, because the generated classes
					// call each procedure by schema and name.
					reportResultLineDelegate("Writing SQL stored procedures...\r\n");
					arrThingsToDo.Add(new ThingsToDoMessage(false, false, true
						, string.Format("Run the generated SQL script '{0}' against the {1} database", scriptOutputFileName, msql1DataSource.Catalogue)));
					streamW.Close();
				}
			}		
			
			string implFolder;
			string intfFolder;
			string implFilename;
			string intfFilename;
			foreach(BusinessObject bo in msql1DataSource.BusinessObjectCollection)
			{
				if(bo.DataObject.Selected ||
					(forceWriteReferenceObjects && msql1DataSource.ReferencedBusinessObjectCollection.Contains(bo)))
				{
					// The folders are read again for each object. The class file is folder + class
					// name + ".cs", and the interface file is folder + "I" + class name + ".cs";
					// for example, class Order gives Order.cs and IOrder.cs.
					implFolder = msql1DataSource.DAOPreferences.ImplementationFolder;
					intfFolder = msql1DataSource.DAOPreferences.InterfaceFolder;

					implFilename = implFolder + bo.DataObject.ClassName + ".cs";
					intfFilename = intfFolder + "I" + bo.DataObject.ClassName + ".cs";

					// An interface file needs both the interface scope and the interface setting.
					// A class file needs only the implementation scope.
					if(interfaceScope)
					{
						if(generateInterfaceDefinitions)
						{
							using(StreamEscapedWriter icsStreamW = new StreamEscapedWriter(intfFilename, false))
							{
								reportResultLineDelegate(string.Format("Writing I{0}.cs....\r\n", bo.DataObject.ClassName));
								WriteDataObjectInterface(msql1DataSource, bo.DataObject, icsStreamW, forceWriteReferenceObjects);
								arrNewProjectIncludeCompileFiles.Add(intfFilename);
								icsStreamW.Close();
							}
						}
					}

					if(implementationScope)
					{
						using(StreamEscapedWriter csStreamW = new StreamEscapedWriter(implFilename, false))
						{
							reportResultLineDelegate(string.Format("Writing {0}.cs....\r\n", bo.DataObject.ClassName));
							WriteDataObject(msql1DataSource, bo.DataObject, csStreamW, forceWriteReferenceObjects);
							arrNewProjectIncludeCompileFiles.Add(implFilename);
							csStreamW.Close();
						}		
					}
				}
			}

			reportResultLineDelegate("Finished writing data layer classes/interfaces....\r\n");
			// Always added, even when no file was written, asking the user to refresh the data
			// layer project so that it compiles the newly generated files.
			arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, string.Format("Refresh the '{0}' data layer project file list and include the newly generated data layer files in the project"
				, msql1DataSource.DataSourceName)));
		}

		/// <summary>
		/// Writes I&lt;ClassName&gt; as a partial interface in the
		/// &lt;ClassNamespace&gt;.Interfaces namespace. It holds one declaration for each operation
		/// that WriteOpInterface does not skip, then a get/set property per field. Skipped
		/// operations still leave a blank line, because the blank line is written after every call.
		/// With forcedWrite, every operation is offered to WriteOpInterface, whether it is selected
		/// or not.
		/// </summary>
		protected virtual void WriteDataObjectInterface(MSQL1_DataSourceController msql1DataSource, IDataObject idataObject, StreamEscapedWriter icsStreamW, bool forcedWrite)
		{
			DataObject dataObject = (DataObject)idataObject;
			_writeCsCompanyComment(icsStreamW);
			icsStreamW.WriteLine("using System;");
			icsStreamW.WriteLine("");
			icsStreamW.WriteLine("namespace " + msql1DataSource.DAOPreferences.ClassNamespace + ".Interfaces");
			icsStreamW.WriteLine("{");
			icsStreamW.WriteLine("\tpublic partial interface I" + dataObject.ClassName + " ");
			icsStreamW.WriteLine("\t{");
			icsStreamW.WriteLine("\t\t#region class methods");

			foreach(IDataObjectOperation op in dataObject.Operations)
			{
				if(op.Selected || forcedWrite)
				{
					WriteOpInterface(msql1DataSource, op, dataObject, icsStreamW);
					icsStreamW.WriteLine("");
				}
			}
			icsStreamW.WriteLine("\t\t#endregion");
			icsStreamW.WriteLine("");
			icsStreamW.WriteLine("\t\t#region member properties");
			icsStreamW.WriteLine("");
			_writeCsMemberPropertyInterfaces(msql1DataSource, dataObject, icsStreamW);
			icsStreamW.WriteLine("\t\t#endregion");
			icsStreamW.WriteLine("\t}");
			icsStreamW.WriteLine("}");
		}

		/// <summary>
		/// Writes the partial data class. The Interfaces namespace is always imported, because the
		/// base class and the criteria parameters use types from it. The class contains the member
		/// fields, an empty public constructor, one method per selected operation (or every
		/// operation when forcedWrite) and then the properties, in that order.
		/// </summary>
		protected virtual void WriteDataObject(MSQL1_DataSourceController msql1DataSource, IDataObject idataObject, StreamEscapedWriter csStreamW, bool forcedWrite)
		{
			bool generateInterfaceDefinitions = msql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;
			DataObject dataObject = (DataObject)idataObject;
			_writeCsCompanyComment(csStreamW);
			csStreamW.WriteLine("using System;");
			csStreamW.WriteLine("using System.Data;");
			csStreamW.WriteLine("using System.Data.SqlClient;");
			csStreamW.WriteLine("using System.Collections.Generic;");
			csStreamW.WriteLine("using " + msql1DataSource.DAOPreferences.ClassNamespace + ".Interfaces;");
			csStreamW.WriteLine("");

			csStreamW.WriteLine("namespace " + msql1DataSource.DAOPreferences.ClassNamespace);
			csStreamW.WriteLine("{");
			// For a trimmed data source name Sales and class Order with interfaces on, this writes
			// "public partial class Order : Sales_BaseData, IOrder". With interfaces off, the
			// third placeholder is empty and only the base class remains.
			csStreamW.WriteLine(string.Format("\tpublic partial class {0} : {1}{2}", 
						dataObject.ClassName, msql1DataSource.TrimmedDataSourceName + "_BaseData", 
						(generateInterfaceDefinitions?", I" + dataObject.ClassName:"")));
			csStreamW.WriteLine("\t{");
			csStreamW.WriteLine("\t\t#region member variables");
			_writeCsMemberVariables(msql1DataSource, dataObject, csStreamW);
			csStreamW.WriteLine("\t\t#endregion");
			csStreamW.WriteLine("");
			csStreamW.WriteLine("\t\t#region class methods");
			// The parameterless constructor is needed by the generated fill code, which creates
			// each result with new ClassName().
			csStreamW.WriteLine("\t\tpublic " + dataObject.ClassName + "()");
			csStreamW.WriteLine("\t\t{");
			csStreamW.WriteLine("\t\t}");
			foreach(IDataObjectOperation op in dataObject.Operations)
			{
				if(op.Selected || forcedWrite)
				{
					WriteOp(msql1DataSource, op, dataObject, csStreamW);
					csStreamW.WriteLine("");
				}
			}
			csStreamW.WriteLine("\t\t#endregion");
			csStreamW.WriteLine("");
			csStreamW.WriteLine("\t\t#region member properties");
			csStreamW.WriteLine("");
			_writeCsMemberProperties(msql1DataSource, dataObject, csStreamW);
			csStreamW.WriteLine("\t\t#endregion");
			csStreamW.WriteLine("\t}");
			csStreamW.WriteLine("}");
		}

		/// <summary>
		/// Follows the same switch as WriteOp. Every operation that WriteOp writes as static sets
		/// skipMethod and returns early here, so the interface lists only the methods that WriteOp
		/// writes as virtual instance methods. Those are insert, update, delete one by key, delete
		/// one by unique constraint and the default case, and all of them come out with a void
		/// return.
		/// </summary>
		protected virtual void WriteOpInterface(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op, DataObject dataObject, StreamEscapedWriter streamW)
		{
			bool retVoid = false;
			bool listOutput = false;
			bool retCount = false;
			string paramList = "";
			string baseClassName = dataObject.ClassName;
			string DBEntityName = dataObject.Entity.EntityName;
			// The prefix is "I" when interface definitions are on and empty otherwise. Generated
			// type names therefore switch between the interface and class forms, for example
			// ISales_TxConnectionProvider versus Sales_TxConnectionProvider.
			string intfPrefix = (msql1DataSource.GeneralSettings.GenerateInterfaceDefinitions?"I":"");
			bool skipMethod = false;

			switch(op.OperationTypeCode)
			{
				case OperationTypeCode.UpdateOneByPrimaryKey:
				case OperationTypeCode.DeleteOneByPrimaryKey:
				case OperationTypeCode.InsertOne:
					retVoid = false;
					listOutput = false;
					break;
				case OperationTypeCode.SelectAll:
				case OperationTypeCode.SelectAllByForeignKey:
					retVoid = true;
					listOutput = true;
					skipMethod = true;
					foreach(IEntityField f in op.InputFields)
					{
						// The separator is added only before the second and later fields. Two
						// fields give "T1 a, T2 b", and an operation with no input fields gives an
						// empty parameter list.
						paramList += (paramList == "" ? "" : ", ");
						paramList += f.CsDAOVariableDataType + " " + CsParameterName(f.FieldName);
					}
					break;
				case OperationTypeCode.DeleteAllByForeignKey:
					retVoid = false;
					listOutput = false;
					skipMethod = true;
					// The provider parameter always comes first, so every input field is prefixed
					// with ", " unconditionally. For example, one field gives
					// "ISales_TxConnectionProvider connectionProvider, T1 a".
					paramList += intfPrefix + msql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider connectionProvider";
					foreach(IEntityField f in op.InputFields)
					{
						paramList += ", ";
						paramList += f.CsDAOVariableDataType + " " + CsParameterName(f.FieldName);
					}
					break;
				case OperationTypeCode.SelectOneByPrimaryKey:
				case OperationTypeCode.SelectOneByUniqueConstraint:
					retVoid = true;
					listOutput = false;
					skipMethod = true;
					foreach(IEntityField f in op.InputFields)
					{
						paramList += (paramList == "" ? "" : ", ");
						paramList += f.CsDAOVariableDataType + " " + CsParameterName(f.FieldName);
					}
					break;
				case OperationTypeCode.DeleteOneByUniqueConstraint:
					retVoid = false;
					listOutput = false;
					skipMethod = false;
					foreach(IEntityField f in op.InputFields)
					{
						paramList += (paramList == "" ? "" : ", ");
						paramList += f.CsDAOVariableDataType + " " + CsParameterName(f.FieldName);
					}
					break;
				case OperationTypeCode.SelectAllCount:
				case OperationTypeCode.SelectAllByForeignKeyCount:
					retVoid = false;
					skipMethod = true;
					retCount = true;
					foreach(IEntityField f in op.InputFields)
					{
						paramList += (paramList == "" ? "" : ", ");
						paramList += f.CsDAOVariableDataType + " " + CsParameterName(f.FieldName);
					}
					break;
				case OperationTypeCode.SelectAllBySearchFields:
					retVoid = true;
					listOutput = true;
					skipMethod = true;
					paramList = dataObject.ClassName + " " + dataObject.ParameterName;
					break;
				case OperationTypeCode.SelectAllBySearchFieldsCount:
					retVoid = false;
					skipMethod = true;
					retCount = true;
					paramList = dataObject.ClassName + " " + dataObject.ParameterName;
					break;
				case OperationTypeCode.SelectAllByCriteria:
				case OperationTypeCode.SelectAllByCriteriaCount:
				case OperationTypeCode.SelectAllByCriteriaProjection:
					skipMethod = true;
					break;
				default:
					retVoid = false;
					listOutput = false;
					break;
			}
			if(skipMethod)
				return;
			
			// Despite its name, retVoid true means the method returns data. listOutput then gives
			// a List of the (prefixed) class, otherwise a single instance; false gives "void".
			// retCount overrides both with Int32. Every data-returning case has already returned
			// above, so only "void" reaches the write below.
			string returnClassType = (retVoid?(listOutput?"List<" + intfPrefix + baseClassName + ">":(intfPrefix + baseClassName)):"void");
			returnClassType = (retCount?"Int32":returnClassType);
			//method comment
			_writeMethodComments(op, DBEntityName, streamW, paramList, returnClassType);

			streamW.WriteLine(string.Format("\t\t{0} {1}({2});", returnClassType, op.OperationName, paramList));

		}

		/// <summary>
		/// Writes one complete method that calls the operation's stored procedure. The switch sets
		/// the method shape: staticMethod picks static or virtual instance, retVoid true means data
		/// is returned, listOutput means a list, retCount means a count, and externalConnection
		/// means a caller-supplied provider. For the criteria operations, listInput,
		/// updateBusinessObject, cacheRetrieval and updateCacheObject act as below on the where,
		/// order, skip and take clauses respectively. The body keeps a fixed order: connection,
		/// parameters, execute, error code, output parameters, result mapping, catch, finally.
		/// </summary>
		protected virtual void WriteOp(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op, DataObject dataObject, StreamEscapedWriter streamW)
		{
			bool retVoid = false;
			bool listInput = false;
			bool listOutput = false;
			bool dictionary = false;
			bool retCount = false;
			bool updateBusinessObject = false;
			bool updateCacheObject = false;
			bool staticMethod = false;
			bool externalConnection = false;
			bool cacheRetrieval = false;
			string paramList = "";
			string baseClassName = dataObject.ClassName;
			string DBEntityName = dataObject.Entity.EntityName;
			string intfPrefix = (msql1DataSource.GeneralSettings.GenerateInterfaceDefinitions?"I":"");

			switch(op.OperationTypeCode)
			{
				case OperationTypeCode.UpdateOneByPrimaryKey:
				case OperationTypeCode.DeleteOneByPrimaryKey:
				case OperationTypeCode.InsertOne:
					retVoid = false;
					listOutput = false;
					break;
				case OperationTypeCode.SelectAll:
				case OperationTypeCode.SelectAllByForeignKey:
					retVoid = true;
					listOutput = true;
					staticMethod = true;
					foreach(IEntityField f in op.InputFields)
					{
						paramList += (paramList == "" ? "" : ", ");
						paramList += f.CsDAOVariableDataType + " " + CsParameterName(f.FieldName);
					}
					break;
				// The only operation that takes an external connection provider. The generated
				// static method uses the caller's connection and current transaction, so deleting
				// all rows for a foreign key runs inside the caller's transaction.
				case OperationTypeCode.DeleteAllByForeignKey:
					retVoid = false;
					listOutput = false;
					staticMethod = true;
					externalConnection = true;
					paramList += intfPrefix + msql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider connectionProvider";
					foreach(IEntityField f in op.InputFields)
					{
						paramList += ", ";
						paramList += f.CsDAOVariableDataType + " " + CsParameterName(f.FieldName);
					}
					break;
				case OperationTypeCode.SelectOneByPrimaryKey:
				case Enums.OperationTypeCode.SelectOneByUniqueConstraint:
					retVoid = true;
					listOutput = false;
					staticMethod = true;
					foreach(IEntityField f in op.InputFields)
					{
						paramList += (paramList == "" ? "" : ", ");
						paramList += f.CsDAOVariableDataType + " " + CsParameterName(f.FieldName);
					}
					break;
				case OperationTypeCode.DeleteOneByUniqueConstraint:
					retVoid = false;
					listOutput = false;
					staticMethod = false;
					foreach(IEntityField f in op.InputFields)
					{
						paramList += (paramList == "" ? "" : ", ");
						paramList += f.CsDAOVariableDataType + " " + CsParameterName(f.FieldName);
					}
					break;
				case OperationTypeCode.SelectAllCount:
				case OperationTypeCode.SelectAllByForeignKeyCount:
					retVoid = false;
					staticMethod = true;
					retCount = true;
					foreach(IEntityField f in op.InputFields)
					{
						paramList += (paramList == "" ? "" : ", ");
						paramList += f.CsDAOVariableDataType + " " + CsParameterName(f.FieldName);
					}
					break;
				// Search-by-fields takes a data object as its only argument.
				// _writeCsQueryParameters reads each parameter value from that object's properties
				// for both search-field operation types.
				case OperationTypeCode.SelectAllBySearchFields:
					retVoid = true;
					listOutput = true;
					staticMethod = true;
					paramList = intfPrefix + dataObject.ClassName + " " + dataObject.ParameterName;
					break;
				case OperationTypeCode.SelectAllBySearchFieldsCount:
					retVoid = false;
					staticMethod = true;
					retCount = true;
					paramList = intfPrefix + dataObject.ClassName + " " + dataObject.ParameterName;
					break;
				// Criteria operations take lists that the caller builds from the generated
				// criteria classes. The generated method turns each list into SQL text using the
				// base data class helpers before executing.
				case OperationTypeCode.SelectAllByCriteria:
					listInput = true;
					updateBusinessObject = true;
					cacheRetrieval = true;
					updateCacheObject = true;
					retVoid = true;
					listOutput = true;
					staticMethod = true;
					paramList = "IList<IDataCriterion> listCriterion, IList<IDataOrderBy> listOrder, IDataSkip dataSkip, IDataTake dataTake";
					break;
				// The count variant takes only the criteria list. No order, skip or take clause is
				// built, and the method returns an Int32.
				case OperationTypeCode.SelectAllByCriteriaCount:
					listInput = true;
					updateBusinessObject = false;
					retVoid = false;
					staticMethod = true;
					retCount = true;
					paramList = "IList<IDataCriterion> listCriterion";
					break;
				// Projection puts the member list in front of the criteria parameters. Its result
				// is a dictionary keyed by each projection's Member, filled by
				// _FillProjectionCollection.
				case OperationTypeCode.SelectAllByCriteriaProjection:
					listInput = true;
					updateBusinessObject = true;
					cacheRetrieval = true;
					updateCacheObject = true;
					dictionary = true;			// TRUE in this case because we're dumping all the results into a generic Dictionary<> object
					retVoid = true;
					listOutput = true;
					staticMethod = true;
					paramList = "IList<IDataProjection> listProjection, IList<IDataCriterion> listCriterion, IList<IDataOrderBy> listOrder, IDataSkip dataSkip, IDataTake dataTake";
					break;
				default:
					retVoid = false;
					listOutput = false;
					break;
			}

			{
				// Resolved in three steps, where a later step overrides an earlier one.
				// SelectAllByCriteriaProjection first gets IList<IOrder> and then the dictionary
				// type. SelectAllByCriteriaCount first gets void and then Int32. Unlike the
				// interface writer, list results are typed as IList here.
				string returnClassType = (retVoid?(listOutput?"IList<" + intfPrefix + baseClassName + ">":(intfPrefix + baseClassName)):"void");
				returnClassType = (dictionary?"IDictionary<string, IList<object>>":returnClassType);
				returnClassType = (retCount?"Int32":returnClassType);

				//method comment
				_writeMethodComments(op, DBEntityName, streamW, paramList, returnClassType);
				{
					// Static operations are emitted as "public static " and the rest as "public
					// virtual ", so a subclass of the generated class can override the instance
					// methods.
					streamW.WriteLine(string.Format("\t\tpublic{0}{1} {2}({3})", (staticMethod?" static ":" virtual "), returnClassType, op.OperationName, paramList));
					streamW.WriteLine("\t\t{");
					// With logging support, Doing, Done and Failed receive null from static
					// methods, which have no instance, and this from instance methods.
					if(msql1DataSource.GeneralSettings.GenerateLoggingSupport)
						streamW.WriteLine("\t\t\tDoing({0});", (staticMethod?"null":"this"));
					streamW.WriteLine("\t\t\tSqlCommand\tcommand = new SqlCommand();");
					// The procedure is called as [schema].[procedure]. The square brackets let SQL
					// Server resolve names that contain spaces or reserved words.
					streamW.WriteLine("\t\t\tcommand.CommandText = \"[" + op.SchemaName + "].[" + op.ProcedureName + "]\";");
					streamW.WriteLine("\t\t\tcommand.CommandType = CommandType.StoredProcedure;");
					// There are three connection sources. DeleteAllByForeignKey uses the
					// caller-supplied provider. Other static methods get a fresh connection from
					// StaticSqlConnection. Instance methods use the base class's
					// _connectionProvider, so ConnectionProvider must be set and its connection
					// opened before an instance method runs.
					if(externalConnection)
					{
						streamW.WriteLine("\t\t\tcommand.Connection = connectionProvider.Connection;");
						streamW.WriteLine("\t\t\tcommand.Transaction = connectionProvider.CurrentTransaction;");
					}
					else if(staticMethod)
					{
						streamW.WriteLine("\t\t\tSqlConnection staticConnection = StaticSqlConnection;");
						streamW.WriteLine("\t\t\tcommand.Connection = staticConnection;");
					}
					else
					{
						streamW.WriteLine("\t\t\tcommand.Connection = _connectionProvider.Connection;");
						streamW.WriteLine("\t\t\tcommand.Transaction = _connectionProvider.CurrentTransaction;");
					}
					streamW.WriteLine("");
					// Only data-returning methods get a DataTable, named after the database
					// entity, and an adapter over the command. Count and void methods execute the
					// command directly.
					if(retVoid)
					{
						streamW.WriteLine("\t\t\tDataTable dt = new DataTable(\"" + DBEntityName + "\");");
						streamW.WriteLine("\t\t\tSqlDataAdapter sqlAdapter = new SqlDataAdapter(command);");
					}
					streamW.WriteLine("\t\t\ttry");
					streamW.WriteLine("\t\t\t{");
					// New dynamic field objects are created on every call. The Add calls and the
					// matching Remove calls below therefore work on the same instances and touch
					// nothing else in the list.
					IEntityField whereField = MSQL1FieldTypeConverter.NewDynamicWhereField;
					IEntityField orderField = MSQL1FieldTypeConverter.NewDynamicOrderField;
					IEntityField skipField = MSQL1FieldTypeConverter.NewDynamicSkipField;
					IEntityField takeField = MSQL1FieldTypeConverter.NewDynamicTakeField;
					IEntityField fieldsField = MSQL1FieldTypeConverter.NewDynamicFieldsField;
					// Each dynamic field joins op.InputFields only while _writeCsQueryParameters
					// runs, so the parameter writer treats it as an input of this operation. At
					// the same time, the generated method gets a line that computes the matching
					// SQL text from the caller's list.
					if(dictionary)
					{
						op.InputFields.Add(fieldsField);
						streamW.WriteLine("\t\t\t\tstring fieldsField = GetProjections(listProjection);");
					}
					if(listInput)
					{
						op.InputFields.Add(whereField);
						streamW.WriteLine("\t\t\t\tstring whereClause = GetSelectionCriteria(listCriterion);");
					}
					if(updateBusinessObject)
					{
						op.InputFields.Add(orderField);
						streamW.WriteLine("\t\t\t\tstring orderClause = GetSelectionOrder(listOrder);");
					}
					if(cacheRetrieval)
					{
						op.InputFields.Add(skipField);
						streamW.WriteLine("\t\t\t\tstring skipClause = GetSelectionSkip(dataSkip);");
					}
					if(updateCacheObject)
					{
						op.InputFields.Add(takeField);
						streamW.WriteLine("\t\t\t\tstring takeClause = GetSelectionTake(dataTake);");
					}
					// The guard against skip or take without an order clause is emitted only when
					// all three clause flags are set. Among the cases above, that is
					// SelectAllByCriteria and SelectAllByCriteriaProjection. The generated base
					// class repeats the same check in its six-argument GetSelectionCriteria.
					if(updateBusinessObject)
					{
						if(cacheRetrieval)
						{
							if(updateCacheObject)
							{
								streamW.WriteLine("");
								streamW.WriteLine("\t\t\t\tif ((orderClause == \"\") && ((skipClause != \"\") || (takeClause != \"\")))");
								streamW.WriteLine("\t\t\t\t\tthrow new Exception(\"Invalid query: Using 'Take' or 'Skip' requires an OrderBy clause\");");
								streamW.WriteLine("");
							}
						}
					}
					_writeCsQueryParameters(msql1DataSource, op, staticMethod, dataObject, streamW);
					// Each dynamic field is removed under the same flag that added it, which
					// leaves op.InputFields as it was before this method. Without this, the fields
					// would stay on the shared operation object for any later use.
					if(dictionary)
					{
						op.InputFields.Remove(fieldsField);
					}
					if(listInput)
					{
						op.InputFields.Remove(whereField);
					}
					if(updateBusinessObject)
					{
						op.InputFields.Remove(orderField);
					}

					if(cacheRetrieval)
					{
						op.InputFields.Remove(skipField);
					}
					if(updateCacheObject)
					{
						op.InputFields.Remove(takeField);
					}
					streamW.WriteLine("");
					// Static methods open their own connection just before executing and close it
					// in the finally block. External and instance connections are left in the
					// state their owner set.
					if(staticMethod && !externalConnection)
						streamW.WriteLine("\t\t\t\tstaticConnection.Open();");
					// The execution call follows the return shape: the adapter fill for data,
					// ExecuteScalar cast to Int32 for counts, and ExecuteNonQuery otherwise. For
					// counts, the first column of the first row the procedure returns must be an
					// int, or the generated cast throws InvalidCastException.
					if(retVoid)
						streamW.WriteLine("\t\t\t\tsqlAdapter.Fill(dt);");
					else
						if(retCount)
							streamW.WriteLine("\t\t\t\tInt32 retCount = (Int32)command.ExecuteScalar();");
					else
						streamW.WriteLine("\t\t\t\tcommand.ExecuteNonQuery();");

					if(msql1DataSource.GeneralSettings.GenerateLoggingSupport)
						streamW.WriteLine("\t\t\t\tDone({0});", (staticMethod?"null":"this"));

					// With error codes enabled, the error-code output parameter is read after
					// execution. A static method reads it into a local int named errorCode, and an
					// instance method into the object's error member. Values above 1 throw, so 0
					// and 1 both pass; a returned 2 raises "procedure X returned error code: 2".
					if(msql1DataSource.DAOPreferences.SPReturnErrorCode)
					{
						streamW.WriteLine("");
						IEntityField fieldError = op.GetErrorCodeField();
						string sCsParamName = (staticMethod?"errorCode":CsVariableName(fieldError.FieldName, true));
						streamW.WriteLine("\t\t\t\t" 
							+ (staticMethod?"int ":"") 
							+ sCsParamName 
							+ " = (Int32)command.Parameters[\"" 
							+ fieldError.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + "\"].Value;");
						streamW.WriteLine("\t\t\t\tif(" + sCsParamName + " > 1)");
						streamW.WriteLine("\t\t\t\t\tthrow new Exception(\"procedure " + op.ProcedureName + " returned error code: \" + " + sCsParamName + " );");
					}

					streamW.WriteLine("");
					bool bFetchedAnyOutputParams = false;
					// Output parameters other than the error code are copied back into member
					// variables after execution. A blank line follows them only when at least one
					// was written.
					foreach(IEntityField field in op.OutputFields)
					{
						if(field != op.GetErrorCodeField())
						{
							// An interim cast is added only when it differs from the DAO type,
							// giving a double cast such as (Int32?)(Int32)value. Nullable DAO
							// types (containing "?") cast null to that type. Other types use a
							// plain null and cast to the field's variable type. The three fill
							// helpers below follow the same rule.
							string sCastString = field.CsDAOVariableInterimCastDataType;
							sCastString = ((sCastString == field.CsDAOVariableDataType) ? "" : sCastString);
							if(!string.IsNullOrEmpty(sCastString))
								sCastString = "(" + sCastString + ")";
							if(field.CsDAOVariableDataType.Contains("?"))
								streamW.WriteLine("\t\t\t\t" + CsVariableName(field.FieldName, true) + "\t\t\t\t\t = Convert.IsDBNull(command.Parameters[\"" + field.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + "\"].Value) ? (" + field.CsDAOVariableDataType + ")null : (" + field.CsDAOVariableDataType + ")" + sCastString + "command.Parameters[\"" + field.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + "\"].Value;");
							else
								streamW.WriteLine("\t\t\t\t" + CsVariableName(field.FieldName, true) + "\t\t\t\t\t = Convert.IsDBNull(command.Parameters[\"" + field.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + "\"].Value) ? null : (" + field.CsVariableDataType + ")command.Parameters[\"" + field.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + "\"].Value;");
							bFetchedAnyOutputParams = true;
						}
					}
					if(bFetchedAnyOutputParams)
						streamW.WriteLine("");

					// The dictionary case is tested first, because projection operations also set
					// staticMethod, retVoid and listOutput and would otherwise take the list
					// branch. Insert, update and delete methods match no branch and get no return
					// statement.
					if(dictionary)
					{
						_FillProjectionCollection(op, intfPrefix, baseClassName, DBEntityName, streamW);
					}
					else if(staticMethod && (retVoid != false) && (listOutput == false))
					{
						_writeCsFillOneObject(op, baseClassName, DBEntityName, streamW);
					}
					else if(staticMethod && (retVoid != false) && (listOutput != false))
					{
						_writeCsFillObjectCollection(op, intfPrefix, baseClassName, DBEntityName, streamW);
					}
					else if(retCount)
					{
						streamW.WriteLine("\t\t\t\treturn retCount;");
					}

					streamW.WriteLine("\t\t\t}");
					// With neither logging nor exception-handling support, the catch block only
					// rethrows. With either one, the exception is bound to ex so it can be passed
					// to Failed and Handle.
					if(!(msql1DataSource.GeneralSettings.GenerateLoggingSupport
						|| msql1DataSource.GeneralSettings.GenerateExceptionHandlingSupport))
						streamW.WriteLine("\t\t\tcatch");
					else
						streamW.WriteLine("\t\t\tcatch(Exception ex)");
					streamW.WriteLine("\t\t\t{");
					if(msql1DataSource.GeneralSettings.GenerateLoggingSupport)
						streamW.WriteLine("\t\t\t\tFailed({0}, ex);", (staticMethod?"null":"this"));
					// With exception handling on, the exception goes to Handle and is not
					// rethrown. Counts return -1, data methods return null and void methods simply
					// return, so callers see these values instead of an exception.
					if(msql1DataSource.GeneralSettings.GenerateExceptionHandlingSupport)
					{
						streamW.WriteLine("\t\t\t\tHandle({0}, ex);", (staticMethod?"null":"this"));
						if(retCount)
							streamW.WriteLine("\t\t\t\treturn -1;");
						if((retVoid) && (!retCount))
							streamW.WriteLine("\t\t\t\treturn null;");
					}
					else
						streamW.WriteLine("\t\t\t\tthrow;");
					streamW.WriteLine("\t\t\t}");
					// The command is always disposed. A static method's own connection is closed
					// here even when the call failed, so a failed call leaves no open connection
					// behind.
					streamW.WriteLine("\t\t\tfinally");
					streamW.WriteLine("\t\t\t{");
					if(staticMethod && !externalConnection)
						streamW.WriteLine("\t\t\t\tstaticConnection.Close();");
					streamW.WriteLine("\t\t\t\tcommand.Dispose();");
					streamW.WriteLine("\t\t\t}");
					streamW.WriteLine("\t\t}");
				}
			}
		}

		/// <summary>
		/// Builds the value expression for one parameter, replacing a null C# value with
		/// DBNull.Value. For example, "customerId" gives "(object)customerId??
		/// (object)DBNull.Value".
		/// </summary>
		protected static string _writeCsQueryParameterHelper(string fieldName)
		{
			return "(object)" + fieldName + "?? (object)DBNull.Value";
		}

		/// <summary>
		/// Emits one command.Parameters.Add line per parameter: first each exclusively-input field,
		/// then each output field. Every line calls CtSqlParameter.Get with name, SQL type, size,
		/// direction, nullability, precision, scale, an empty source column,
		/// DataRowVersion.Proposed and a value expression.
		/// </summary>
		protected static void _writeCsQueryParameters(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op, bool isStatic, DataObject dataObject, StreamEscapedWriter streamW)
		{
			string DBEntityName = dataObject.Entity.EntityName;
			string psqlparam;
			foreach(IEntityField field in op.ExclusivelyInputFields)
			{
				psqlparam = "CtSqlParameter.Get(\"" + field.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + "\", ";
				psqlparam += field.CsSqlParamDataType + ", ";
				// Input sizes: text columns get 2147483647 (Int32.MaxValue). Fields whose
				// business-object type contains "string" get their character Length. All other
				// fields get their ByteLength.
				if (field.CsSqlParamDataType == "SqlDbType.Text")
					psqlparam += "2147483647";
				else if (field.CsBOVariableDataType.Contains("string"))
					psqlparam += field.Length.ToString();
				else
					psqlparam += field.ByteLength.ToString();
				psqlparam += ", "; 
				psqlparam += "ParameterDirection.Input, ";
				psqlparam += (field.IsNullable ? "true" : "false") + ", ";
				psqlparam += field.Precision.ToString() + ", ";
				psqlparam += field.Scale.ToString() + ", ";
				psqlparam += "\"\", ";
				psqlparam += "DataRowVersion.Proposed, ";
				if((op.OperationTypeCode == Enums.OperationTypeCode.SelectAllBySearchFieldsCount) ||
					(op.OperationTypeCode == Enums.OperationTypeCode.SelectAllBySearchFields))
					psqlparam += _writeCsQueryParameterHelper(dataObject.ParameterName + "." + CsPropertyName(field.FieldName)) + ")";
				else 
					psqlparam += _writeCsQueryParameterHelper((isStatic?CsParameterName(field.FieldName):CsVariableName(field.FieldName, true))) + ")";

				streamW.WriteLine("\t\t\t\tcommand.Parameters.Add(" + psqlparam + ");");
			}

			string pdirection;
			foreach(IEntityField field in op.OutputFields)
			{
				// A field that is also an input becomes InputOutput and is sent its current value.
				// Output-only fields get null from static methods and the member variable from
				// instance methods. Output sizes use Length, or 2147483647 for text, and never
				// ByteLength.
				pdirection = (op.InputFields.Contains(field)?"ParameterDirection.InputOutput":"ParameterDirection.Output");
				psqlparam = "CtSqlParameter.Get(\"" + field.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + "\", ";
				psqlparam += field.CsSqlParamDataType + ", ";
				psqlparam += (field.CsSqlParamDataType == "SqlDbType.Text" ? "2147483647" : field.Length.ToString()) + ", "; 
				psqlparam += pdirection + ", ";
				psqlparam += (field.IsNullable ? "true" : "false") + ", ";
				psqlparam += field.Precision.ToString() + ", ";
				psqlparam += field.Scale.ToString() + ", ";
				psqlparam += "\"\", ";
				psqlparam += "DataRowVersion.Proposed, ";
				if(op.InputFields.Contains(field))
				{
					if((op.OperationTypeCode == Enums.OperationTypeCode.SelectAllBySearchFieldsCount) ||
						(op.OperationTypeCode == Enums.OperationTypeCode.SelectAllBySearchFields))
						psqlparam += _writeCsQueryParameterHelper(dataObject.ParameterName + "." + CsPropertyName(field.FieldName)) + ")";
					else 
						psqlparam += _writeCsQueryParameterHelper((isStatic?CsParameterName(field.FieldName):CsVariableName(field.FieldName, true))) + ")";
				}
				else
					psqlparam += (isStatic?"null":CsVariableName(field.FieldName, true)) + ")";
				streamW.WriteLine("\t\t\t\tcommand.Parameters.Add(" + psqlparam + ");");
			}
		}

		/// <summary>
		/// Emits code that builds one list per requested projection, keyed by projection.Member.
		/// For each row, the list gets the value of the select field whose name matches the member,
		/// compared without regard to case. A member that matches no select field leaves its list
		/// empty. Two projections with the same Member make the generated dict.Add throw
		/// ArgumentException.
		/// </summary>
		protected virtual void _FillProjectionCollection(IDataObjectOperation op, string interfacePrefix, string className, string dbEntityName, StreamEscapedWriter streamW)
		{
			streamW.WriteLine("\t\t\t\tIDictionary<string, IList<object>> dict = new Dictionary<string, IList<object>>();");
			streamW.WriteLine("\t\t\t\tforeach (IDataProjection projection in listProjection)");
			streamW.WriteLine("\t\t\t\t{");
			streamW.WriteLine("\t\t\t\t\tIList<object> lst = new List<object>();");
			streamW.WriteLine("\t\t\t\t\tdict.Add(projection.Member, lst);");
			streamW.WriteLine("\t\t\t\t\tforeach (DataRow row in dt.Rows)");
			streamW.WriteLine("\t\t\t\t\t{");
			// One comparison line is emitted per select field, and at run time only the matching
			// line adds a value for a given projection. DBNull and casts follow the
			// output-parameter rule in WriteOp.
			foreach(IEntityField field in op.SelectFields)
			{
				string sCastString = field.CsDAOVariableInterimCastDataType;
				sCastString = ((sCastString == field.CsDAOVariableDataType) ? "" : sCastString);
				if(!string.IsNullOrEmpty(sCastString))
					sCastString = "(" + sCastString + ")";
				if(field.CsDAOVariableDataType.Contains("?"))
					streamW.WriteLine("\t\t\t\t\t\tif (string.Compare(projection.Member, \"" + field.FieldName + "\", true) == 0) lst.Add(Convert.IsDBNull(row[\"" + field.FieldName + "\"]) ? (" + field.CsDAOVariableDataType + ")null : (" + field.CsDAOVariableDataType + ")" + sCastString + "row[\"" + field.FieldName + "\"]);");
				else
					streamW.WriteLine("\t\t\t\t\t\tif (string.Compare(projection.Member, \"" + field.FieldName + "\", true) == 0) lst.Add(Convert.IsDBNull(row[\"" + field.FieldName + "\"]) ? null : (" + field.CsVariableDataType + ")row[\"" + field.FieldName + "\"]);");
			}
			streamW.WriteLine("\t\t\t\t\t}");
			streamW.WriteLine("\t\t\t\t}");
			streamW.WriteLine("\t\t\t\treturn dict;");
		}

		/// <summary>
		/// Emits code that maps every row of dt to a new instance of the concrete class and returns
		/// them in a list typed by the interface or the class. A procedure that returns no rows
		/// gives an empty list, not null.
		/// </summary>
		protected virtual void _writeCsFillObjectCollection(IDataObjectOperation op, string interfacePrefix, string className, string dbEntityName, StreamEscapedWriter streamW)
		{
			streamW.WriteLine("\t\t\t\tList<" + interfacePrefix + className + "> objList = new List<" + interfacePrefix + className + ">();");
			streamW.WriteLine("\t\t\t\tif(dt.Rows.Count > 0)");
			streamW.WriteLine("\t\t\t\t{");
			streamW.WriteLine("\t\t\t\t\tforeach(DataRow row in dt.Rows)");
			streamW.WriteLine("\t\t\t\t\t{");
			streamW.WriteLine("\t\t\t\t\t\t" + className + " retObj = new " + className + "();");
			foreach(IEntityField field in op.SelectFields)
			{
				string sCastString = field.CsDAOVariableInterimCastDataType;
				sCastString = ((sCastString == field.CsDAOVariableDataType) ? "" : sCastString);
				if(!string.IsNullOrEmpty(sCastString))
					sCastString = "(" + sCastString + ")";
				if(field.CsDAOVariableDataType.Contains("?"))
					streamW.WriteLine("\t\t\t\t\t\tretObj.{0}\t\t\t\t\t = Convert.IsDBNull(row[\"{1}\"]) ? ({2})null : ({3}){4}row[\"{1}\"];",
						CsVariableName(field.FieldName, true), field.FieldName, field.CsDAOVariableDataType, field.CsDAOVariableDataType, sCastString);
				else
					streamW.WriteLine("\t\t\t\t\t\tretObj.{0}\t\t\t\t\t = Convert.IsDBNull(row[\"{1}\"]) ? null : ({2})row[\"{1}\"];"
						, CsVariableName(field.FieldName, true), field.FieldName, field.CsVariableDataType);
			}
			streamW.WriteLine("\t\t\t\t\t\tobjList.Add(retObj);");
			streamW.WriteLine("\t\t\t\t\t}");
			streamW.WriteLine("\t\t\t\t}");
			streamW.WriteLine("\t\t\t\treturn objList;");
		}
		
		/// <summary>
		/// Emits code that returns null when the procedure returned no rows. Otherwise only the
		/// first row is mapped, and any further rows are ignored.
		/// </summary>
		protected virtual void _writeCsFillOneObject(IDataObjectOperation op, string className, string dbEntityName, StreamEscapedWriter streamW)
		{
			streamW.WriteLine("\t\t\t\t" + className + " retObj = null;");
			streamW.WriteLine("\t\t\t\tif(dt.Rows.Count > 0)");
			streamW.WriteLine("\t\t\t\t{");
			streamW.WriteLine("\t\t\t\t\tretObj = new " + className + "();");
			foreach(IEntityField field in op.SelectFields)
			{
				string sCastString = field.CsDAOVariableInterimCastDataType;
				sCastString = ((sCastString == field.CsDAOVariableDataType) ? "" : sCastString);
				if(!string.IsNullOrEmpty(sCastString))
					sCastString = "(" + sCastString + ")";
				if(field.CsDAOVariableDataType.Contains("?"))
					streamW.WriteLine("\t\t\t\t\tretObj.{0}\t\t\t\t\t = Convert.IsDBNull(dt.Rows[0][\"{1}\"]) ? ({2})null : ({3}){4}dt.Rows[0][\"{1}\"];"
						, CsVariableName(field.FieldName, true), field.FieldName, field.CsDAOVariableDataType, field.CsDAOVariableDataType, sCastString);
				else
					streamW.WriteLine("\t\t\t\t\tretObj.{0}\t\t\t\t\t = Convert.IsDBNull(dt.Rows[0][\"{1}\"]) ? null : ({2})dt.Rows[0][\"{1}\"];"
						, CsVariableName(field.FieldName, true), field.FieldName, field.CsVariableDataType);
			}
			streamW.WriteLine("\t\t\t\t}");
			streamW.WriteLine("\t\t\t\treturn retObj;");
		}

		/// <summary>
		/// Writes an XML-style doc comment above each generated method. Known operation types get a
		/// two-line summary and others an empty one; the return type and the raw parameter list
		/// follow.
		/// </summary>
		protected static void _writeMethodComments(IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW, string paramList, string retObj)
		{
			streamW.WriteLine("\t\t///<Summary>");
			switch (op.OperationTypeCode)
			{
				case OperationTypeCode.SelectOneByPrimaryKey:
					streamW.WriteLine("\t\t///Select one row by primary key(s)");
					streamW.WriteLine("\t\t///This method returns one row from the table " + dbEntityName + " based on the primary key(s)");
					break;
				case OperationTypeCode.UpdateOneByPrimaryKey:
					streamW.WriteLine("\t\t///Update one row by primary key(s)");
					streamW.WriteLine("\t\t///This method allows the object to update itself in the table " + dbEntityName + " based on its primary key(s)");
					break;
				case OperationTypeCode.DeleteOneByPrimaryKey:
					streamW.WriteLine("\t\t///Delete one row by primary key(s)");
					streamW.WriteLine("\t\t///this method allows the object to delete itself from the table " + dbEntityName + " based on its primary key");
					break;
				case OperationTypeCode.InsertOne:
					streamW.WriteLine("\t\t///Insert a new row");
					streamW.WriteLine("\t\t///This method saves a new object to the table " + dbEntityName);
					break;
				case OperationTypeCode.SelectAll:
					streamW.WriteLine("\t\t///Select all rows");
					streamW.WriteLine("\t\t///This method returns all data rows in the table " + dbEntityName);
					break;
				case OperationTypeCode.SelectAllByForeignKey:
					streamW.WriteLine("\t\t///Select all rows by foreign key");
					streamW.WriteLine("\t\t///This method returns all data rows in the table " + dbEntityName + " based on a foreign key");
					break;
				case OperationTypeCode.DeleteAllByForeignKey:
					streamW.WriteLine("\t\t///Delete all by foreign key");
					streamW.WriteLine("\t\t///This method deletes all rows in the table " + dbEntityName + " with a given foreign key");
					break;
				case OperationTypeCode.SelectOneByUniqueConstraint:
					streamW.WriteLine("\t\t///Select one row by unique constraint");
					streamW.WriteLine("\t\t///This method returns one row from the table " + dbEntityName + " based on a unique constraint");
					break;
				case OperationTypeCode.DeleteOneByUniqueConstraint:
					streamW.WriteLine("\t\t///Delete one row by unique constraint");
					streamW.WriteLine("\t\t///This method deletes one row from the table " + dbEntityName + " based on a unique constraint");
					break;
				case OperationTypeCode.SelectAllByCriteria:
					streamW.WriteLine("\t\t///Select all rows by filter criteria");
					streamW.WriteLine("\t\t///This method returns all data rows in the table using criteriaquery api " + dbEntityName);
					break;
				case OperationTypeCode.SelectAllByCriteriaCount:
					streamW.WriteLine("\t\t///Select count of all rows using criteriaquery api");
					streamW.WriteLine("\t\t///This method returns all data rows in the table using criteriaquery api " + dbEntityName);
					break;
				case OperationTypeCode.SelectAllByCriteriaProjection:
					streamW.WriteLine("\t\t///Select specific fields of all rows using criteriaquery api");
					streamW.WriteLine("\t\t///This method returns specific fields of all data rows in the table using criteriaquery api" + dbEntityName);
					break;
				default:
					break;
			}
			streamW.WriteLine("\t\t///</Summary>");
			streamW.WriteLine("\t\t///<returns>");
			// Angle brackets are replaced so that a generic name does not read as a tag inside the
			// comment. For example, IList<IOrder> becomes "IList-IOrder.".
			streamW.WriteLine("\t\t///" + retObj.Replace("<", "-").Replace(">", "."));
			streamW.WriteLine("\t\t///</returns>");
			streamW.WriteLine("\t\t///<parameters>");
			streamW.WriteLine("\t\t///" + paramList);
			streamW.WriteLine("\t\t///</parameters>");
		}

		/// <summary>
		/// Writes I&lt;TrimmedDataSourceName&gt;_TxConnectionProvider. It lists the same open,
		/// close, transaction, connection and count members that WriteBaseSharedConnectionClass
		/// writes into the provider class.
		/// </summary>
		protected virtual void WriteBaseSharedConnectionClassInterface(MSQL1_DataSourceController msql1DataSource, ref List<string> arrNewProjectIncludeCompileFiles)
		{
			string intfFilename = msql1DataSource.DAOPreferences.InterfaceFolder;
			intfFilename += "I" + msql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider.cs";
			using(StreamEscapedWriter sqw = new StreamEscapedWriter(intfFilename, false))
			{
				sqw.WriteLine("/*************************************************************");
				sqw.WriteLine("** Class generated by ObraLia, Version " + _codetriggerVersion);
				// The banner records the generation time, so each run changes the first lines of
				// every generated file even when nothing else changed.
				sqw.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				sqw.WriteLine("**************************************************************/");
				sqw.WriteLine("");
				sqw.WriteLine("using System;");
				sqw.WriteLine("using System.Data.SqlClient;");
				sqw.WriteLine("");
				sqw.WriteLine("namespace " + msql1DataSource.DAOPreferences.ClassNamespace + ".Interfaces");
				sqw.WriteLine("{");
				sqw.WriteLine("\tpublic partial interface I" + msql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider");
				sqw.WriteLine("\t{");
				sqw.WriteLine("\t\tvoid OpenConnection();");
				sqw.WriteLine("\t\tvoid CloseConnection(bool commit);");
				sqw.WriteLine("\t\tvoid BeginTransaction(string trans);");
				sqw.WriteLine("\t\tvoid CommitTransaction();");
				sqw.WriteLine("\t\tvoid RollbackTransaction(string trans);");
				sqw.WriteLine("\t\tSqlTransaction CurrentTransaction\t{\tget;\t}");
				sqw.WriteLine("\t\tSqlConnection Connection\t{\tget;\t}");
				sqw.WriteLine("\t\tInt32 TransactionCount { get; set; }");
				sqw.WriteLine("\t}");
				sqw.WriteLine("}");
				sqw.Close();
			}
			arrNewProjectIncludeCompileFiles.Add(intfFilename);
		}

		/// <summary>
		/// Writes the transactional connection provider class, which holds one SqlConnection and at
		/// most one SqlTransaction. The call order in client code is: construct, OpenConnection,
		/// optionally BeginTransaction, run instance data methods through ConnectionProvider, then
		/// CommitTransaction or RollbackTransaction, and finally CloseConnection or Dispose.
		/// </summary>
		protected virtual void WriteBaseSharedConnectionClass(MSQL1_DataSourceController msql1DataSource, ref List<string> arrNewProjectIncludeCompileFiles)
		{

			string implFilename;
			string implFolder = msql1DataSource.DAOPreferences.ImplementationFolder;
			implFilename = implFolder + msql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider.cs";

			bool generateInterfaceDefinitions = msql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;
			string intfPrefix = (generateInterfaceDefinitions?"I":"");
			using(StreamEscapedWriter idoStreamW = new StreamEscapedWriter(implFilename, false))
			{
				idoStreamW.WriteLine("/*************************************************************");
				idoStreamW.WriteLine("** Class generated by ObraLia, Version " + _codetriggerVersion);
				idoStreamW.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				idoStreamW.WriteLine("**************************************************************/");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine(string.Format("using System;"));
				idoStreamW.WriteLine(string.Format("using System.Data;"));
				idoStreamW.WriteLine(string.Format("using System.Data.SqlTypes;"));
				idoStreamW.WriteLine(string.Format("using System.Data.SqlClient;"));
				idoStreamW.WriteLine(string.Format("using System.Configuration;"));
				idoStreamW.WriteLine(string.Format("using {0}.Interfaces;", msql1DataSource.DAOPreferences.ClassNamespace));
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine("namespace " + msql1DataSource.DAOPreferences.ClassNamespace);
				idoStreamW.WriteLine("{");
				idoStreamW.WriteLine(string.Format("\tpublic partial class {0} : IDisposable{1}", 
					msql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider"
					, (generateInterfaceDefinitions?", " + intfPrefix + msql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider":"")));
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tprotected bool _isDisposed;");
				idoStreamW.WriteLine("\t\tprotected SqlConnection _txConnection;");
				idoStreamW.WriteLine("\t\tprotected SqlTransaction _currTransaction;");
				idoStreamW.WriteLine("\t\tprotected Int32 _transactionCount = 0;");
				// _connectionString is static, so setting ConnectionString once applies to every
				// provider created afterwards. Each instance copies the value into its connection
				// in Init, so providers that already exist keep the string they had.
				idoStreamW.WriteLine("\t\tstatic string _connectionString;");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\tpublic " + msql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider" + "()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tInit();");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\tprivate void Init()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\t_txConnection = new SqlConnection();");
				idoStreamW.WriteLine("\t\t\t_txConnection.ConnectionString = ConnectionString;");
				idoStreamW.WriteLine("\t\t\t_currTransaction = null;");
				idoStreamW.WriteLine("\t\t\t_isDisposed = false;");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\tpublic void Dispose()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tDispose(true);");
				idoStreamW.WriteLine("\t\t\tGC.SuppressFinalize(this);");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				// Dispose releases an open transaction before closing and disposing the
				// connection. The _isDisposed flag turns a second Dispose into a no-op.
				idoStreamW.WriteLine("\t\tprotected virtual void Dispose(bool isDisposing)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tif(!_isDisposed)");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tif(isDisposing)");
				idoStreamW.WriteLine("\t\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\t\tif(_currTransaction != null)");
				idoStreamW.WriteLine("\t\t\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\t\t\t_currTransaction.Dispose();");
				idoStreamW.WriteLine("\t\t\t\t\t\t_currTransaction = null;");
				idoStreamW.WriteLine("\t\t\t\t\t}");
				idoStreamW.WriteLine("\t\t\t\t\tif(_txConnection != null)");
				idoStreamW.WriteLine("\t\t\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\t\t\t/*this will also rollback any pending transactions on this connection*/");
				idoStreamW.WriteLine("\t\t\t\t\t\t_txConnection.Close();");
				idoStreamW.WriteLine("\t\t\t\t\t\t_txConnection.Dispose();");
				idoStreamW.WriteLine("\t\t\t\t\t\t_txConnection = null;");
				idoStreamW.WriteLine("\t\t\t\t\t}");
				idoStreamW.WriteLine("\t\t\t\t}");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t\t_isDisposed = true;");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				// OpenConnection throws when the connection is already open. After opening, it
				// clears any old transaction reference, so a reopened provider starts without a
				// transaction.
				idoStreamW.WriteLine("\t\tpublic virtual void OpenConnection()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\ttry");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tif(_txConnection.State == ConnectionState.Open)");
				idoStreamW.WriteLine("\t\t\t\t\tthrow new Exception(\"Connection is already open\");");
				idoStreamW.WriteLine("\t\t\t\t");
				idoStreamW.WriteLine("\t\t\t\t_txConnection.Open();");
				idoStreamW.WriteLine("\t\t\t\t_currTransaction = null;");
				idoStreamW.WriteLine("\t\t\t\t_isDisposed = false;");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t\tcatch");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tthrow;");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				// CloseConnection returns quietly when there is nothing open. Otherwise a pending
				// transaction is committed when commit is true and rolled back when false, then
				// disposed, and the connection is closed. The connection object is kept, so
				// OpenConnection can be called again.
				idoStreamW.WriteLine("\t\tpublic virtual void CloseConnection(bool commit)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tif((_txConnection == null) || (_txConnection.State != ConnectionState.Open))");
				idoStreamW.WriteLine("\t\t\t\treturn;");
				idoStreamW.WriteLine("\t\t\ttry");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tif((_currTransaction != null) && commit)");
				idoStreamW.WriteLine("\t\t\t\t\t_currTransaction.Commit();");
				idoStreamW.WriteLine("\t\t\t\t");
				idoStreamW.WriteLine("\t\t\t\telse if(_currTransaction != null)");
				idoStreamW.WriteLine("\t\t\t\t\t_currTransaction.Rollback();");
				idoStreamW.WriteLine("\t\t\t\t");
				idoStreamW.WriteLine("\t\t\t\tif(_currTransaction != null)");
				idoStreamW.WriteLine("\t\t\t\t\t_currTransaction.Dispose();");
				idoStreamW.WriteLine("\t\t\t\t");
				idoStreamW.WriteLine("\t\t\t\t_currTransaction = null;");
				idoStreamW.WriteLine("\t\t\t\t_txConnection.Close();");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t\tcatch");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tthrow;");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				// Only one transaction exists at a time. A second BeginTransaction before commit
				// or rollback throws, as does starting one on a closed connection. Transactions
				// use ReadCommitted and are named by trans.
				idoStreamW.WriteLine("\t\tpublic virtual void BeginTransaction(string trans)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tif(_currTransaction != null)");
				idoStreamW.WriteLine("\t\t\t\tthrow new Exception(\"Transaction nesting not allowed\");");
				idoStreamW.WriteLine("\t\t\t");
				idoStreamW.WriteLine("\t\t\tif((_txConnection == null) || (_txConnection.State != ConnectionState.Open))");
				idoStreamW.WriteLine("\t\t\t\tthrow new Exception(\"Connection not open\");");
				idoStreamW.WriteLine("\t\t\t");
				idoStreamW.WriteLine("\t\t\ttry");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\t_currTransaction = _txConnection.BeginTransaction(IsolationLevel.ReadCommitted, trans);");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t\tcatch");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tthrow;");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\tpublic virtual void CommitTransaction()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tif(_currTransaction == null)");
				idoStreamW.WriteLine("\t\t\t\tthrow new Exception(\"No Transaction to commit\");");
				idoStreamW.WriteLine("\t\t\t");
				idoStreamW.WriteLine("\t\t\tif((_txConnection == null) || (_txConnection.State != ConnectionState.Open))");
				idoStreamW.WriteLine("\t\t\t\tthrow new Exception(\"Connection not open\");");
				idoStreamW.WriteLine("\t\t\t");
				idoStreamW.WriteLine("\t\t\ttry");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\t_currTransaction.Commit();");
				idoStreamW.WriteLine("\t\t\t\t_currTransaction.Dispose();");
				idoStreamW.WriteLine("\t\t\t\t_currTransaction = null;");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t\tcatch");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tthrow;");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				// Rollback names the transaction with trans. An InvalidOperationException, such as
				// one from a transaction that has already completed, is written to the console and
				// not rethrown. The finally block still disposes and clears the transaction, so a
				// new one can begin.
				idoStreamW.WriteLine("\t\tpublic virtual void RollbackTransaction(string trans)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tif(_currTransaction == null)");
				idoStreamW.WriteLine("\t\t\t\tthrow new Exception(\"No Transaction to rollback\");");
				idoStreamW.WriteLine("\t\t\t");
				idoStreamW.WriteLine("\t\t\tif((_txConnection == null) || (_txConnection.State != ConnectionState.Open))");
				idoStreamW.WriteLine("\t\t\t\tthrow new Exception(\"Connection not open\");");
				idoStreamW.WriteLine("\t\t\t");
				idoStreamW.WriteLine("\t\t\ttry");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\t_currTransaction.Rollback(trans);");
				idoStreamW.WriteLine("\t\t\t\t_currTransaction.Dispose();");
				idoStreamW.WriteLine("\t\t\t\t_currTransaction = null;");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t\tcatch(InvalidOperationException ex2)");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\t//if transaction completed exception, swallow it");
				idoStreamW.WriteLine("\t\t\t\tConsole.WriteLine(\"Rollback Exception Type: {0}\", ex2.GetType());");
				idoStreamW.WriteLine("\t\t\t\tConsole.WriteLine(\"Message: {0}\", ex2.Message);");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t\tcatch");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tthrow;");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t\tfinally");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tif (_currTransaction != null)");
				idoStreamW.WriteLine("\t\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\t\t_currTransaction.Dispose();");
				idoStreamW.WriteLine("\t\t\t\t\t_currTransaction = null;");
				idoStreamW.WriteLine("\t\t\t\t}");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\tpublic virtual SqlTransaction CurrentTransaction");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tget");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\treturn _currTransaction;");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				// TransactionCount is a plain stored value; none of the generated provider methods
				// change it.
				idoStreamW.WriteLine("\t\tpublic virtual Int32 TransactionCount");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tget { return _transactionCount; }");
				idoStreamW.WriteLine("\t\t\tset { _transactionCount = value; }");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\tpublic virtual SqlConnection Connection");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tget");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\treturn _txConnection;");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				// The getter prefers a value set explicitly and otherwise asks the config wrapper.
				// The lookup key is this data source's ID, written into the generated code as a
				// string literal.
				idoStreamW.WriteLine("\t\tpublic static string ConnectionString");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tset { _connectionString = value; }");
				idoStreamW.WriteLine("\t\t\tget");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tif (!string.IsNullOrEmpty(_connectionString))");
				idoStreamW.WriteLine("\t\t\t\t\treturn _connectionString;");
				idoStreamW.WriteLine("\t\t\t\t");
				idoStreamW.WriteLine("\t\t\t\treturn " + msql1DataSource.TrimmedDataSourceName + "_ConfigWrapper.GetConnectionString(\"" + msql1DataSource.DataSourceID + "\");");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("}");
				idoStreamW.Close();
			}
			arrNewProjectIncludeCompileFiles.Add(implFilename);
		}

		/// <summary>
		/// Writes I&lt;TrimmedDataSourceName&gt;_BaseData, which exposes only a setter for the
		/// connection provider. A caller can hand a provider to any data object through this
		/// interface but cannot read it back.
		/// </summary>
		protected virtual void WriteBaseDataClassInterface(MSQL1_DataSourceController msql1DataSource, ref List<string> arrNewProjectIncludeCompileFiles)
		{
			string intfFilename = msql1DataSource.DAOPreferences.InterfaceFolder;
			intfFilename += "I" + msql1DataSource.TrimmedDataSourceName + "_BaseData.cs";
			using(StreamEscapedWriter sqw = new StreamEscapedWriter(intfFilename, false))
			{
				sqw.WriteLine("/*************************************************************");
				sqw.WriteLine("** Class generated by ObraLia, Version " + _codetriggerVersion);
				sqw.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				sqw.WriteLine("**************************************************************/");
				sqw.WriteLine("");
				sqw.WriteLine("using System;");
				sqw.WriteLine("");
				sqw.WriteLine("namespace " + msql1DataSource.DAOPreferences.ClassNamespace + ".Interfaces");
				sqw.WriteLine("{");
				sqw.WriteLine("\tpublic partial interface I" + msql1DataSource.TrimmedDataSourceName + "_BaseData");
				sqw.WriteLine("\t{");
				sqw.WriteLine("\t\tI" + msql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider ConnectionProvider\t{\tset;\t}");
				sqw.WriteLine("\t}");
				sqw.WriteLine("}");
				sqw.Close();
			}
			arrNewProjectIncludeCompileFiles.Add(intfFilename);
		}

		/// <summary>
		/// Writes the CtSqlParameter factory that every generated parameter line calls. Get passes
		/// its ten arguments, in a different order, to the 13-argument SqlParameter constructor.
		/// The three trailing nulls fill the XML schema collection names.
		/// </summary>
		protected virtual void WriteSharedSqlParameterClass(MSQL1_DataSourceController msql1DataSource, ref List<string> arrNewProjectIncludeCompileFiles)
		{
			string implFilename;
			string implFolder = msql1DataSource.DAOPreferences.ImplementationFolder;
			implFilename = implFolder + "zCtSqlParameter.cs";
			using (StreamEscapedWriter idoStreamW = new StreamEscapedWriter(implFilename, false))
			{
				idoStreamW.WriteLine("/*************************************************************");
				idoStreamW.WriteLine("** Class generated by ObraLia, Version " + _codetriggerVersion);
				idoStreamW.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				idoStreamW.WriteLine("**************************************************************/");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("using System.Data;");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine(string.Format("namespace {0}", msql1DataSource.DAOPreferences.ClassNamespace));
				idoStreamW.WriteLine("{");
				idoStreamW.WriteLine("\tpublic class CtSqlParameter");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic static System.Data.SqlClient.SqlParameter Get(");
				idoStreamW.WriteLine("\t\t\tstring parameterName, ");
				idoStreamW.WriteLine("\t\t\tSqlDbType dbType, ");
				idoStreamW.WriteLine("\t\t\tint size, ");
				idoStreamW.WriteLine("\t\t\tParameterDirection direction, ");
				idoStreamW.WriteLine("\t\t\tbool isNullable,");
				idoStreamW.WriteLine("\t\t\tbyte precision, ");
				idoStreamW.WriteLine("\t\t\tbyte scale, ");
				idoStreamW.WriteLine("\t\t\tstring sourceColumn, ");
				idoStreamW.WriteLine("\t\t\tDataRowVersion sourceVersion,");
				idoStreamW.WriteLine("\t\t\tobject value");
				idoStreamW.WriteLine("\t\t\t)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\treturn new System.Data.SqlClient.SqlParameter(");
				idoStreamW.WriteLine("\t\t\tparameterName,");
				idoStreamW.WriteLine("\t\t\tdbType,");
				idoStreamW.WriteLine("\t\t\tsize,");
				idoStreamW.WriteLine("\t\t\tdirection,");
				idoStreamW.WriteLine("\t\t\tprecision,");
				idoStreamW.WriteLine("\t\t\tscale,");
				idoStreamW.WriteLine("\t\t\tsourceColumn,");
				idoStreamW.WriteLine("\t\t\tsourceVersion,");
				idoStreamW.WriteLine("\t\t\tisNullable,");
				idoStreamW.WriteLine("\t\t\tvalue,");
				idoStreamW.WriteLine("\t\t\tnull,");
				idoStreamW.WriteLine("\t\t\tnull,");
				idoStreamW.WriteLine("\t\t\tnull);");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("}");
			}
			arrNewProjectIncludeCompileFiles.Add(implFilename);
		}

		/// <summary>
		/// Writes &lt;TrimmedDataSourceName&gt;_BaseData, the base class of every generated data
		/// class. It holds the connection provider for instance methods, creates connections for
		/// static methods, turns criteria objects into SQL text, and optionally declares logging
		/// and exception-handling hooks.
		/// </summary>
		protected virtual void WriteBaseDataClass(MSQL1_DataSourceController msql1DataSource, ref List<string> arrNewProjectIncludeCompileFiles)
		{

			string implFilename;
			string implFolder = msql1DataSource.DAOPreferences.ImplementationFolder;
			implFilename = implFolder + msql1DataSource.TrimmedDataSourceName + "_BaseData.cs";

			bool generateInterfaceDefinitions = msql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;
			string intfPrefix = (generateInterfaceDefinitions?"I":"");
			using(StreamEscapedWriter idoStreamW = new StreamEscapedWriter(implFilename, false))
			{
				idoStreamW.WriteLine("/*************************************************************");
				idoStreamW.WriteLine("** Class generated by ObraLia, Version " + _codetriggerVersion);
				idoStreamW.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				idoStreamW.WriteLine("**************************************************************/");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine(string.Format("using System;"));
				idoStreamW.WriteLine(string.Format("using System.Data;"));
				idoStreamW.WriteLine(string.Format("using System.Data.SqlTypes;"));
				idoStreamW.WriteLine(string.Format("using System.Data.SqlClient;"));
				idoStreamW.WriteLine(string.Format("using System.Configuration;"));
				idoStreamW.WriteLine(string.Format("using System.Collections.Generic;"));
				idoStreamW.WriteLine(string.Format("using System.Runtime.CompilerServices;"));
				idoStreamW.WriteLine(string.Format("using {0}.Interfaces;", msql1DataSource.DAOPreferences.ClassNamespace));
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine(string.Format("namespace {0}", msql1DataSource.DAOPreferences.ClassNamespace));
				idoStreamW.WriteLine("{");
				idoStreamW.WriteLine(string.Format("\tpublic partial class {0}{1}{2}", 
													msql1DataSource.TrimmedDataSourceName + "_BaseData",
													" : IDisposable", 
													(generateInterfaceDefinitions?", " + intfPrefix + msql1DataSource.TrimmedDataSourceName + "_BaseData":"")));

				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\t#region members");
				idoStreamW.WriteLine(string.Format("\t\tprotected {0}{1}_TxConnectionProvider _connectionProvider;", intfPrefix, msql1DataSource.TrimmedDataSourceName));
				// _staticConnectionString is static and shared by all data classes of this source.
				// StaticConnectionString reads it each time a static method asks for a new
				// connection.
				idoStreamW.WriteLine("\t\tstatic string _staticConnectionString;");
				idoStreamW.WriteLine("\t\tbool _isDisposed = false;");
				idoStreamW.WriteLine("\t\t#endregion");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\t#region initialisation");
				idoStreamW.WriteLine("\t\tpublic " + msql1DataSource.TrimmedDataSourceName + "_BaseData()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tInit();");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\tprivate void Init()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t\t#endregion");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\t#region disposable interface support");
				idoStreamW.WriteLine("\t\tpublic void Dispose()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tDispose(true);");
				idoStreamW.WriteLine("\t\t\tGC.SuppressFinalize(this);");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\tprotected virtual void Dispose(bool isDisposing)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tif(!_isDisposed)");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tif(isDisposing)");
				idoStreamW.WriteLine("\t\t\t\t{");
				// Disposing a data object also disposes the provider set on it. A provider shared
				// by several data objects therefore ends when the first of them is disposed.
				idoStreamW.WriteLine("\t\t\t\t\tif(_connectionProvider != null)");
				idoStreamW.WriteLine("\t\t\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\t\t\t((IDisposable)_connectionProvider).Dispose();");
				idoStreamW.WriteLine("\t\t\t\t\t\t_connectionProvider = null;");
				idoStreamW.WriteLine("\t\t\t\t\t}");
				idoStreamW.WriteLine("\t\t\t\t}");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t\t_isDisposed = true;");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t\t#endregion");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\t#region connection support");
				// Returns a new, unopened SqlConnection on every get. The generated static methods
				// open it and close it themselves.
				idoStreamW.WriteLine("\t\tpublic static SqlConnection StaticSqlConnection");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tget");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tSqlConnection staticConnection = new SqlConnection();");
				idoStreamW.WriteLine("\t\t\t\tstaticConnection.ConnectionString = StaticConnectionString;");
				idoStreamW.WriteLine("\t\t\t\treturn staticConnection;");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine(string.Format("\t\tpublic virtual {0}{1}_TxConnectionProvider ConnectionProvider", intfPrefix, msql1DataSource.TrimmedDataSourceName));
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tset");
				idoStreamW.WriteLine("\t\t\t{");
				// The setter rejects null, and there is no getter, so the provider can be replaced
				// but not read from outside the class.
				idoStreamW.WriteLine("\t\t\t\tif(value == null)");
				idoStreamW.WriteLine("\t\t\t\t\tthrow new Exception(\"Connection provider cannot be null\");");
				idoStreamW.WriteLine("\t\t\t\t");
				idoStreamW.WriteLine("\t\t\t\t_connectionProvider = value;");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\tpublic static string StaticConnectionString");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tset { _staticConnectionString = value; }");
				idoStreamW.WriteLine("\t\t\tget");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tif (!string.IsNullOrEmpty(_staticConnectionString))");
				idoStreamW.WriteLine("\t\t\t\t\treturn _staticConnectionString;");
				idoStreamW.WriteLine("\t\t\t\t");
				idoStreamW.WriteLine("\t\t\t\treturn " + msql1DataSource.TrimmedDataSourceName + "_ConfigWrapper.GetConnectionString(\"" + msql1DataSource.DataSourceID + "\");");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t\t#endregion");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\t#region criteria api support");
				// Each helper joins the ToSql text of its list: projections and orders with ", ",
				// and criteria with " AND ". A null list gives an empty string.
				idoStreamW.WriteLine("\t\tprotected static string GetProjections(IList<IDataProjection> dataProjection)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring ret = \"\";");
				idoStreamW.WriteLine("\t\t\tif (dataProjection != null)");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tforeach (var projection in dataProjection)");
				idoStreamW.WriteLine("\t\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\t\tif (ret != \"\") ret += \", \";");
				idoStreamW.WriteLine("\t\t\t\t\t\tret += projection.ToSql();");
				idoStreamW.WriteLine("\t\t\t\t}");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t\treturn ret;");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\tpublic static string GetSelectionCriteria(IList<IDataCriterion> dataCriteria)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring ret = \"\";");
				idoStreamW.WriteLine("\t\t\tif(dataCriteria != null)");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tforeach (var criterion in dataCriteria)");
				idoStreamW.WriteLine("\t\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\t\tif (ret != \"\") ret += \" AND \";");
				idoStreamW.WriteLine("\t\t\t\t\tret += criterion.ToSql();");
				idoStreamW.WriteLine("\t\t\t\t}");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t\treturn ret;");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\tpublic static string GetSelectionOrder(IList<IDataOrderBy> dataOrder)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring retorder = \"\";");
				idoStreamW.WriteLine("\t\t\tif(dataOrder != null)");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tforeach (var order in dataOrder)");
				idoStreamW.WriteLine("\t\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\t\tif (retorder != \"\") retorder += \", \";");
				idoStreamW.WriteLine("\t\t\t\t\tretorder += order.ToSql();");
				idoStreamW.WriteLine("\t\t\t\t}");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t\treturn retorder;");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				// Skip and take return their text with a leading space, or an empty string when
				// null, so they can be appended straight after the order clause.
				idoStreamW.WriteLine("\t\tpublic static string GetSelectionSkip(IDataSkip dataSkip)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring retskip = \"\";");
				idoStreamW.WriteLine("\t\t\tif (dataSkip != null)");
				idoStreamW.WriteLine("\t\t\t\tretskip = \" \" + dataSkip.ToSql();");
				idoStreamW.WriteLine("\t\t\treturn retskip;");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\tpublic static string GetSelectionTake(IDataTake dataTake)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring rettake = \"\";");
				idoStreamW.WriteLine("\t\t\tif (dataTake != null)");
				idoStreamW.WriteLine("\t\t\t\trettake = \" \" + dataTake.ToSql();");
				idoStreamW.WriteLine("\t\t\treturn rettake;");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				// Looks for ##STARTFIELDS## and ##ENDFIELDS##. If either marker is missing, the
				// query is returned unchanged. With no projections, both markers are removed and
				// the default field list stays. Otherwise the span from the start marker through
				// the end marker is replaced; 13 is the length of ##ENDFIELDS##. For example,
				// "SELECT ##STARTFIELDS##[A], [B]##ENDFIELDS## FROM T" with projections "[A]"
				// becomes "SELECT [A] FROM T".
				idoStreamW.WriteLine("\t\tprotected static string UpdateFieldProjections(string query, string projections)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring fieldsStartMarker = \"##STARTFIELDS##\";");
				idoStreamW.WriteLine("\t\t\tstring fieldsEndMarker = \"##ENDFIELDS##\";");
				idoStreamW.WriteLine("\t\t\tint fPosStart = query.IndexOf(fieldsStartMarker);");
				idoStreamW.WriteLine("\t\t\tint fPosEnd = query.IndexOf(fieldsEndMarker);");
				idoStreamW.WriteLine("\t\t\tif ((fPosStart < 0) || (fPosEnd < 0))");
				idoStreamW.WriteLine("\t\t\t\treturn query;");
				idoStreamW.WriteLine("\t\t\telse if(string.IsNullOrEmpty(projections))");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tquery = query.Replace(fieldsStartMarker, \"\");");
				idoStreamW.WriteLine("\t\t\t\tquery = query.Replace(fieldsEndMarker, \"\");");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t\telse");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tstring fieldsSubString = query.Substring(fPosStart, (fPosEnd - fPosStart + 13));");
				idoStreamW.WriteLine("\t\t\t\tquery = query.Replace(fieldsSubString, projections);");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\treturn query;");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\tpublic static string GetSelectionCriteria(string query, IList<IDataProjection> dataProjection, IList<IDataCriterion> dataCriteria, IList<IDataOrderBy> dataOrder)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\treturn GetSelectionCriteria(query, dataProjection, dataCriteria, dataOrder, null, null);");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t\t\t");
				// Builds the tail of the query and puts it in place of ##CRITERIA##. One criterion
				// "[Age] > '30'", order "[Name] ASC", skip 10 and take 5 give " WHERE [Age] > '30'
				// ORDER BY [Name] ASC OFFSET 10 ROWS FETCH NEXT 5 ROWS ONLY ". Skip or take
				// without an order clause throws.
				idoStreamW.WriteLine("\t\tpublic static string GetSelectionCriteria(string query, IList<IDataProjection> dataProjection, IList<IDataCriterion> dataCriteria, IList<IDataOrderBy> dataOrder, IDataSkip dataSkip, IDataTake dataTake)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring projections = \"\";");
				idoStreamW.WriteLine("\t\t\tprojections = GetProjections(dataProjection);");
				idoStreamW.WriteLine("\t\t\tquery = UpdateFieldProjections(query, projections);");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine("\t\t\tstring ret = GetSelectionCriteria(dataCriteria);");
				idoStreamW.WriteLine("\t\t\tret = (ret != \"\") ? \" WHERE \" + ret : \"\";");
				idoStreamW.WriteLine("\t\t\t");
				idoStreamW.WriteLine("\t\t\tstring retorder = GetSelectionOrder(dataOrder);");
				idoStreamW.WriteLine("\t\t\tretorder = (retorder != \"\") ? \" ORDER BY \" + retorder : \"\";");
				idoStreamW.WriteLine("\t\t\t");
				idoStreamW.WriteLine("\t\t\tstring retskip = GetSelectionSkip(dataSkip);");
				idoStreamW.WriteLine("\t\t\tstring rettake = GetSelectionTake(dataTake);");
				idoStreamW.WriteLine("\t\t\tif ((retorder == \"\") && ((rettake != \"\") || (retskip != \"\")))");
				idoStreamW.WriteLine("\t\t\t\tthrow new Exception(\"Invalid query: Using 'Take' or 'Skip' requires an OrderBy clause\");");
				idoStreamW.WriteLine("\t\t\t");
				idoStreamW.WriteLine("\t\t\tretorder += (retskip + rettake);");
				idoStreamW.WriteLine("\t\t\tret = ret + retorder;");
				idoStreamW.WriteLine("\t\t\tquery = query.Replace(\"##CRITERIA##\", ret);");
				idoStreamW.WriteLine("\t\t\treturn query;");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t\t#endregion");
				// Under C# partial-method rules, LogDoing, LogDone and LogFailed do nothing unless
				// another part of this partial class gives them a body. CallerMemberName fills in
				// the name of the generated method that made the call.
				if(msql1DataSource.GeneralSettings.GenerateLoggingSupport)
				{
					idoStreamW.WriteLine("\t\t");
					idoStreamW.WriteLine("\t\t#region logging support");
					idoStreamW.WriteLine("\t\tstatic partial void LogDoing(object o, string memberName);");
					idoStreamW.WriteLine("\t\tstatic partial void LogDone(object o, string memberName);");
					idoStreamW.WriteLine("\t\tstatic partial void LogFailed(object o, Exception ex, string memberName);");
					idoStreamW.WriteLine("\t\t");
					idoStreamW.WriteLine("\t\tstatic protected void Doing(object o, [CallerMemberName] string memberName = \"\")");
					idoStreamW.WriteLine("\t\t{");
					idoStreamW.WriteLine("\t\t\tLogDoing(o, memberName);");
					idoStreamW.WriteLine("\t\t}");
					idoStreamW.WriteLine("\t\t");
					idoStreamW.WriteLine("\t\tstatic protected void Done(object o, [CallerMemberName] string memberName = \"\")");
					idoStreamW.WriteLine("\t\t{");
					idoStreamW.WriteLine("\t\t\tLogDone(o, memberName);");
					idoStreamW.WriteLine("\t\t}");
					idoStreamW.WriteLine("\t\t");
					idoStreamW.WriteLine("\t\tstatic protected void Failed(object o, Exception ex, [CallerMemberName] string memberName = \"\")");
					idoStreamW.WriteLine("\t\t{");
					idoStreamW.WriteLine("\t\t\tLogFailed(o, ex, memberName);");
					idoStreamW.WriteLine("\t\t}");
					idoStreamW.WriteLine("\t\t#endregion");
				}
				// Handle forwards to the partial HandleException, which does nothing unless
				// another part of the class implements it. Either way, the generated methods then
				// return -1, null or nothing after a failure instead of rethrowing.
				if(msql1DataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				{
					idoStreamW.WriteLine("\t\t");
					idoStreamW.WriteLine("\t\t#region exception handling support");
					idoStreamW.WriteLine("\t\tstatic partial void HandleException(object o, Exception ex, string memberName);");
					idoStreamW.WriteLine("\t\t");
					idoStreamW.WriteLine("\t\tstatic protected void Handle(object o, Exception ex, [CallerMemberName] string memberName = \"\")");
					idoStreamW.WriteLine("\t\t{");
					idoStreamW.WriteLine("\t\t\tHandleException(o, ex, memberName);");
					idoStreamW.WriteLine("\t\t}");
					idoStreamW.WriteLine("\t\t#endregion");
				}
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("}");
				idoStreamW.Close();
			}
			arrNewProjectIncludeCompileFiles.Add(implFilename);
		}

		/// <summary>
		/// All five criteria contracts go into one file named IDataCriterion.cs. Each one exposes
		/// ToSql, and IDataProjection also carries Member, the key used in projection results.
		/// </summary>
		protected virtual void WriteBaseDataCriteriaClassInterface(MSQL1_DataSourceController msql1DataSource, ref List<string> arrNewProjectIncludeCompileFiles)
		{
			string intfFilename;
			string intfFolder = msql1DataSource.DAOPreferences.InterfaceFolder;
			intfFilename = intfFolder + "IDataCriterion.cs";
			using(StreamEscapedWriter sqw = new StreamEscapedWriter(intfFilename, false))
			{
				sqw.WriteLine("/*************************************************************");
				sqw.WriteLine("** Class generated by ObraLia, Version " + _codetriggerVersion);
				sqw.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				sqw.WriteLine("**************************************************************/");
				sqw.WriteLine("");
				sqw.WriteLine("using System;");
				sqw.WriteLine("");
				sqw.WriteLine("namespace " + msql1DataSource.DAOPreferences.ClassNamespace + ".Interfaces");
				sqw.WriteLine("{");
				sqw.WriteLine("\tpublic interface IDataCriterion");
				sqw.WriteLine("\t{");
				sqw.WriteLine("\t\tstring ToSql();");
				sqw.WriteLine("\t}");
				sqw.WriteLine("");
				sqw.WriteLine("\tpublic interface IDataOrderBy");
				sqw.WriteLine("\t{");
				sqw.WriteLine("\t\tstring ToSql();");
				sqw.WriteLine("\t}");
				sqw.WriteLine("");
				sqw.WriteLine("\tpublic interface IDataSkip");
				sqw.WriteLine("\t{");
				sqw.WriteLine("\t\tstring ToSql();");
				sqw.WriteLine("\t}");
				sqw.WriteLine("");
				sqw.WriteLine("\tpublic interface IDataTake");
				sqw.WriteLine("\t{");
				sqw.WriteLine("\t\tstring ToSql();");
				sqw.WriteLine("\t}");
				sqw.WriteLine("");
				sqw.WriteLine("\tpublic interface IDataProjection");
				sqw.WriteLine("\t{");
				sqw.WriteLine("\t\tstring Member { get; set; }");
				sqw.WriteLine("\t\tstring ToSql();");
				sqw.WriteLine("\t}");
				sqw.WriteLine("");
				sqw.WriteLine("}");
				sqw.Close();
			}
			arrNewProjectIncludeCompileFiles.Add(intfFilename);

		}


		/// <summary>
		/// Writes the concrete criteria: value comparisons built on DataCriterion, Between on
		/// DataDuplexCriterion and Or on DataMultiCriterion, plus order, skip, take and projection.
		/// Column names are wrapped in square brackets with any ] doubled. Comparison values are
		/// wrapped in single quotes with any ' doubled.
		/// </summary>
		protected virtual void WriteBaseDataCriteriaClass(MSQL1_DataSourceController msql1DataSource, ref List<string> arrNewProjectIncludeCompileFiles)
		{

			string implFilename;
			string implFolder = msql1DataSource.DAOPreferences.ImplementationFolder;
			implFilename = implFolder + "DataCriterion.cs";
			using(StreamEscapedWriter idoStreamW = new StreamEscapedWriter(implFilename, false))
			{
				idoStreamW.WriteLine("/*************************************************************");
				idoStreamW.WriteLine("** Class generated by ObraLia, Version " + _codetriggerVersion);
				idoStreamW.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				idoStreamW.WriteLine("**************************************************************/");
				idoStreamW.WriteLine("");
				idoStreamW.WriteLine(string.Format("using System;"));
				idoStreamW.WriteLine(string.Format("using System.Data;"));
				idoStreamW.WriteLine(string.Format("using System.Data.SqlTypes;"));
				idoStreamW.WriteLine(string.Format("using System.Data.SqlClient;"));
				idoStreamW.WriteLine(string.Format("using System.Configuration;"));
				idoStreamW.WriteLine(string.Format("using System.Collections.Generic;"));
				idoStreamW.WriteLine(string.Format("using {0}.Interfaces;", msql1DataSource.DAOPreferences.ClassNamespace));
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine(string.Format("namespace {0}", msql1DataSource.DAOPreferences.ClassNamespace));
				idoStreamW.WriteLine("{");
				idoStreamW.WriteLine(string.Format("\tpublic partial class DataCriterion"));
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic virtual string PropertyName { get; set; }");
				idoStreamW.WriteLine("\t\tpublic virtual object PropertyValue { get; set; }");
				idoStreamW.WriteLine("\t\tpublic virtual Func<object, string> Formatter { get; set; }");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine(string.Format("\tpublic partial class DataDuplexCriterion"));
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic virtual string PropertyName { get; set; }");
				idoStreamW.WriteLine("\t\tpublic virtual object PropertyValue1 { get; set; }");
				idoStreamW.WriteLine("\t\tpublic virtual object PropertyValue2 { get; set; }");
				idoStreamW.WriteLine("\t\tpublic virtual Func<object, string> Formatter { get; set; }");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine(string.Format("\tpublic partial class DataMultiCriterion"));
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic virtual List<IDataCriterion> List { get; set; }");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine("\tpublic class DataCriterionEq : DataCriterion, IDataCriterion");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				// The value goes through Formatter when one is set, and through ToString()
				// otherwise. For example, Eq with PropertyName Title and value it's gives [Title]
				// = 'it''s'. A null PropertyValue with no Formatter throws NullReferenceException.
				idoStreamW.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				idoStreamW.WriteLine("\t\t\treturn \"[\" + PropertyName.Replace(\"]\", \"]]\") + \"] = '\" + propValue.Replace(\"'\", \"''\") + \"'\";");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine("\tpublic class DataCriterionNotEq : DataCriterion, IDataCriterion");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				idoStreamW.WriteLine("\t\t\treturn \"[\" + PropertyName.Replace(\"]\", \"]]\") + \"] != '\" + propValue.Replace(\"'\", \"''\") + \"'\";");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine("\tpublic class DataCriterionLt : DataCriterion, IDataCriterion");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				idoStreamW.WriteLine("\t\t\treturn \"[\" + PropertyName.Replace(\"]\", \"]]\") + \"] < '\" + propValue.Replace(\"'\", \"''\") + \"'\";");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine("\tpublic class DataCriterionLte : DataCriterion, IDataCriterion");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				idoStreamW.WriteLine("\t\t\treturn \"[\" + PropertyName.Replace(\"]\", \"]]\") + \"] <= '\" + propValue.Replace(\"'\", \"''\") + \"'\";");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine("\tpublic class DataCriterionGt : DataCriterion, IDataCriterion");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				idoStreamW.WriteLine("\t\t\treturn \"[\" + PropertyName.Replace(\"]\", \"]]\") + \"] > '\" + propValue.Replace(\"'\", \"''\") + \"'\";");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine("\tpublic class DataCriterionGte : DataCriterion, IDataCriterion");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				idoStreamW.WriteLine("\t\t\treturn \"[\" + PropertyName.Replace(\"]\", \"]]\") + \"] >= '\" + propValue.Replace(\"'\", \"''\") + \"'\";");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine("\tpublic partial class DataCriterionInSqlSubQuery : DataCriterion, IDataCriterion");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic virtual string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				// The subquery form puts the value between the parentheses unchanged, because
				// quote stays empty. The caller therefore supplies complete SQL text.
				idoStreamW.WriteLine("\t\t\tstring quote = \"\";");
				idoStreamW.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				idoStreamW.WriteLine("\t\t\treturn \"[\" + PropertyName.Replace(\"]\", \"]]\") + \"] IN (\" + quote + propValue + quote + \")\";");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine("\tpublic class DataCriterionIn : DataCriterion, IDataCriterion");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring quote = \"\";");
				idoStreamW.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				// Doubles single quotes and then turns double quotes into single quotes. A value
				// written as "a","b" (with double quotes) therefore becomes [X] IN ('a','b').
				idoStreamW.WriteLine("\t\t\tpropValue = propValue.Replace(\"'\", \"''\").Replace(\"\\\"\", \"'\");");
				idoStreamW.WriteLine("\t\t\treturn \"[\" + PropertyName.Replace(\"]\", \"]]\") + \"] IN (\" + quote + propValue + quote + \")\";");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine("\tpublic class DataCriterionNull : DataCriterion, IDataCriterion");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\treturn \"[\" + PropertyName.Replace(\"]\", \"]]\") + \"] IS NULL\";");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine("\tpublic class DataCriterionNotNull : DataCriterion, IDataCriterion");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\treturn \"[\" + PropertyName.Replace(\"]\", \"]]\") + \"] IS NOT NULL\";");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine("\tpublic class DataCriterionLike : DataCriterion, IDataCriterion");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring quote = \"\";");
				idoStreamW.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
				// A value without % is wrapped in % on both sides, and one leading and one
				// trailing single quote are stripped. So abc gives [Name] LIKE '%abc%', 'abc'
				// gives the same, and ab% gives [Name] LIKE 'ab%'.
				idoStreamW.WriteLine("\t\t\tif ((propValue != null) && !propValue.Contains(\"%\")) quote = \"%\";");
				idoStreamW.WriteLine("\t\t\tif (propValue.StartsWith(\"'\")) propValue = propValue.Substring(1, propValue.Length - 1);");
				idoStreamW.WriteLine("\t\t\tif (propValue.EndsWith(\"'\")) propValue = propValue.Substring(0, propValue.Length - 1);");
				idoStreamW.WriteLine("\t\t\treturn \"[\" + PropertyName.Replace(\"]\", \"]]\") + \"] LIKE '\" + quote + propValue.Replace(\"'\", \"''\") + quote + \"'\";");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				// Joins the child criteria with OR inside parentheses; for example, "([A] = '1' OR
				// [B] = '2')". An empty list gives an empty string, and a null List throws.
				idoStreamW.WriteLine("\tpublic class DataCriterionOr : DataMultiCriterion, IDataCriterion");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring ret = \"\";");
				idoStreamW.WriteLine("\t\t\tforeach(var condition in List)");
				idoStreamW.WriteLine("\t\t\t{");
				idoStreamW.WriteLine("\t\t\t\tret += (ret == \"\") ? \"\" : \" OR \";");
				idoStreamW.WriteLine("\t\t\t\tret += condition.ToSql();");
				idoStreamW.WriteLine("\t\t\t}");
				idoStreamW.WriteLine("\t\t\tif(!string.IsNullOrEmpty(ret)) ret = \"(\" + ret + \")\";");
				idoStreamW.WriteLine("\t\t\treturn ret;");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				// Both ends are included; for example, values 1 and 5 on Qty give "[Qty] >= '1'
				// AND [Qty] <= '5'".
				idoStreamW.WriteLine("\tpublic class DataCriterionBetween : DataDuplexCriterion, IDataCriterion");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tstring propValue1 = Formatter != null ? Formatter(PropertyValue1) : PropertyValue1.ToString();");
				idoStreamW.WriteLine("\t\t\tstring propValue2 = Formatter != null ? Formatter(PropertyValue2) : PropertyValue2.ToString();");
				idoStreamW.WriteLine("\t\t\tstring columnName = PropertyName.Replace(\"]\", \"]]\");");
				idoStreamW.WriteLine("\t\t\treturn \"[\" + columnName + \"] >= '\" + propValue1.Replace(\"'\", \"''\") + \"' AND [\" + columnName + \"] <= '\" + propValue2.Replace(\"'\", \"''\") + \"'\";");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine("\tpublic class DataOrderBy : IDataOrderBy");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tprotected string _propertyName;");
				idoStreamW.WriteLine("\t\tprotected string _direction;");
				idoStreamW.WriteLine("\t\tpublic DataOrderBy() { }");
				idoStreamW.WriteLine("\t\tpublic DataOrderBy(string propertyName, string direction)");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\t_propertyName = propertyName;");
				idoStreamW.WriteLine("\t\t\t_direction = direction;");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t\tpublic virtual string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				// The direction is checked after trimming and must be blank, ASC or DESC in any
				// case, or ArgumentException is thrown. The untrimmed Direction is what gets
				// output: ("Name","DESC") gives "[Name] DESC", and a null direction gives "[Name]
				// ".
				idoStreamW.WriteLine("\t\t\tstring direction = (Direction ?? \"\").Trim();");
				idoStreamW.WriteLine("\t\t\tif ((direction != \"\") && (string.Compare(direction, \"ASC\", true) != 0) && (string.Compare(direction, \"DESC\", true) != 0))");
				idoStreamW.WriteLine("\t\t\t\tthrow new ArgumentException(\"Invalid sort direction: \" + Direction);");
				idoStreamW.WriteLine("\t\t\treturn \"[\" + PropertyName.Replace(\"]\", \"]]\") + \"] \" + Direction;");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t\tpublic virtual string PropertyName");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tget { return _propertyName; }");
				idoStreamW.WriteLine("\t\t\tset { _propertyName = value; }");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t\tpublic virtual string Direction");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tget { return _direction; }");
				idoStreamW.WriteLine("\t\t\tset { _direction = value; }");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				// A ServerVersionMacro of 11 or higher selects the OFFSET ... ROWS and FETCH NEXT
				// ... ROWS ONLY forms. Below that, DataSkip and DataTake ToSql throw
				// NotImplementedException. Passing null skip and take avoids the throw, because
				// GetSelectionSkip and GetSelectionTake only call ToSql on values that are not
				// null.
				bool bUsingTSQL2012SkipOrder = false;
				if(((MSQL1FieldTypeConverter)(msql1DataSource.FieldTypeConverter)).ServerVersionMacro >= 11)
					bUsingTSQL2012SkipOrder = true;

				// implement the skip order class based on server version
				idoStreamW.WriteLine("\tpublic class DataSkip : IDataSkip");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tprotected int _val;");
				idoStreamW.WriteLine("\t\tpublic DataSkip() { }");
				idoStreamW.WriteLine("\t\tpublic DataSkip(int val) {\t_val = val;\t}");
				idoStreamW.WriteLine("\t\tpublic virtual string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				if (!bUsingTSQL2012SkipOrder)
				{
					idoStreamW.WriteLine("\t\t\tthrow new NotImplementedException(\"This code was generated against SQL Server version < 2012. \"");
					idoStreamW.WriteLine("\t\t\t\t+ \"CriteriaApi 'Skip' and 'Take' functionality only available for Sql Server version 2012+ \");");
				}
				else
					idoStreamW.WriteLine("\t\t\treturn \"OFFSET \" + _val.ToString() + \" ROWS\";");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t\tpublic virtual int Value");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tget { return _val; }");
				idoStreamW.WriteLine("\t\t\tset { _val = value; }");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				// With the newer form, DataTake(5) gives "FETCH NEXT 5 ROWS ONLY " with a trailing
				// space. GetSelectionTake adds a leading space, so it follows the OFFSET text
				// directly.
				idoStreamW.WriteLine("\tpublic class DataTake : IDataTake");
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tprotected int _val;");
				idoStreamW.WriteLine("\t\tpublic DataTake() { }");
				idoStreamW.WriteLine("\t\tpublic DataTake(int val) {\t_val = val;\t}");
				idoStreamW.WriteLine("\t\tpublic virtual string ToSql()");
				idoStreamW.WriteLine("\t\t{");
				if (!bUsingTSQL2012SkipOrder)
				{
					idoStreamW.WriteLine("\t\t\tthrow new NotImplementedException(\"This code was generated against SQL Server version < 2012. \"");
					idoStreamW.WriteLine("\t\t\t\t+ \"CriteriaApi 'Skip' and 'Take' functionality only available for Sql Server version > 2012\");");
				}
				else
					idoStreamW.WriteLine("\t\t\treturn \"FETCH NEXT \" + _val.ToString() + \" ROWS ONLY \";");	
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t\tpublic virtual int Value");
				idoStreamW.WriteLine("\t\t{");
				idoStreamW.WriteLine("\t\t\tget { return _val; }");
				idoStreamW.WriteLine("\t\t\tset { _val = value; }");
				idoStreamW.WriteLine("\t\t}");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine(string.Format("\tpublic partial class DataProjection : IDataProjection"));
				idoStreamW.WriteLine("\t{");
				idoStreamW.WriteLine("\t\tpublic virtual string Member { get; set; }");
				// Member is bracketed the same way as criterion columns. GetProjections joins
				// these names, and UpdateFieldProjections puts them between the field markers.
				idoStreamW.WriteLine("\t\tpublic virtual string ToSql() {  return \"[\" + Member.Replace(\"]\", \"]]\") + \"]\"; }");
				idoStreamW.WriteLine("\t}");
				idoStreamW.WriteLine("");

				idoStreamW.WriteLine("}");
				idoStreamW.Close();
			}
			arrNewProjectIncludeCompileFiles.Add(implFilename);
		}

		/// <summary>
		/// Writes one protected field per entity field, named by CsVariableName. Then comes the
		/// concurrency column, when the same four-part test as the script writer passes, and then
		/// the error-code field when error codes are on. WriteOp's output and fill code assigns to
		/// these names.
		/// </summary>
		protected static void _writeCsMemberVariables(MSQL1_DataSourceController msql1DataSource, DataObject dataObject, StreamEscapedWriter streamW)
		{

			foreach(IEntityField field in dataObject.Entity.Fields)
			{
				streamW.WriteLine(string.Format("\t\tprotected {0} {1};", field.CsDAOVariableDataType, CsVariableName(field.FieldName, true)));
			}

			if( (((MSQL1_DataSourceController)msql1DataSource).GeneralSettings.GenerateConcurrencyManagement)
				&& (dataObject.Entity.EntityType != "VIEW")
				&& (HasPrimaryKey(dataObject))
				&& (HasNonPrimaryKey(dataObject))
				)
			{
				IEntityField concurrencyField = MSQL1FieldTypeConverter.NewConcurrencyField(msql1DataSource.GeneralSettings.ConcurrencyField);
				streamW.WriteLine(string.Format("\t\tprotected {0} {1};", concurrencyField.CsDAOVariableDataType, CsVariableName(concurrencyField.FieldName, true)));
			}

			if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
			{
				IEntityField errorField = MSQL1FieldTypeConverter.NewErrorCodeField;
				streamW.WriteLine(string.Format("\t\tprotected {0} {1};", errorField.CsDAOVariableDataType, CsVariableName(errorField.FieldName, true)));
			}
		}

		/// <summary>
		/// Interface properties match the class properties: get and set for each field and for the
		/// concurrency column, but only get for the error code. The generated methods set the error
		/// code from the procedure's output.
		/// </summary>
		protected static void _writeCsMemberPropertyInterfaces(MSQL1_DataSourceController msql1DataSource, DataObject dataObject, StreamEscapedWriter streamW)
		{
			foreach(IEntityField field in dataObject.Entity.Fields)
			{
				streamW.WriteLine("\t\t"
						+ field.CsDAOVariableDataType + " "
						+ CsPropertyName(field.FieldName)
						+ "\t{\tget;\tset;\t}"
					);
				streamW.WriteLine("\t\t");
			}

			if( (((MSQL1_DataSourceController)msql1DataSource).GeneralSettings.GenerateConcurrencyManagement)
				&& (dataObject.Entity.EntityType != "VIEW")
				&& (HasPrimaryKey(dataObject))
				&& (HasNonPrimaryKey(dataObject))
				)
			{
				IEntityField concurrencyField = MSQL1FieldTypeConverter.NewConcurrencyField(msql1DataSource.GeneralSettings.ConcurrencyField);
				streamW.WriteLine("\t\t"
						+ concurrencyField.CsDAOVariableDataType + " "
						+ CsPropertyName(concurrencyField.FieldName)
						+ "\t{\tget;\tset;\t}"
					);
				streamW.WriteLine("\t\t");
			}

			if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
			{
				IEntityField errorField = MSQL1FieldTypeConverter.NewErrorCodeField;
				streamW.WriteLine("\t\t"
					+ errorField.CsDAOVariableDataType + " "
					+ CsPropertyName(errorField.FieldName)
					+ "\t{\tget;\t}"
					);
				streamW.WriteLine("\t\t");
			}
		}

		/// <summary>
		/// Each property reads and writes its member variable directly, without checks. The
		/// error-code property has no setter, so only the generated methods change that value.
		/// </summary>
		protected static void _writeCsMemberProperties(MSQL1_DataSourceController msql1DataSource, DataObject dataObject, StreamEscapedWriter streamW)
		{
			foreach(IEntityField field in dataObject.Entity.Fields)
			{
				streamW.WriteLine("\t\tpublic " + field.CsDAOVariableDataType + " " + CsPropertyName(field.FieldName));
				streamW.WriteLine("\t\t{");
				streamW.WriteLine("\t\t\tget");
				streamW.WriteLine("\t\t\t{");
				streamW.WriteLine("\t\t\t\treturn " + CsVariableName(field.FieldName, true) + ";");
				streamW.WriteLine("\t\t\t}");
				streamW.WriteLine("\t\t\tset");
				streamW.WriteLine("\t\t\t{");
				streamW.WriteLine("\t\t\t\t" + CsVariableName(field.FieldName, true) + " = value;");
				streamW.WriteLine("\t\t\t}");
				streamW.WriteLine("\t\t}");
				streamW.WriteLine("");
			}

			if( (((MSQL1_DataSourceController)msql1DataSource).GeneralSettings.GenerateConcurrencyManagement)
				&& (dataObject.Entity.EntityType != "VIEW")
				&& (HasPrimaryKey(dataObject))
				&& (HasNonPrimaryKey(dataObject))
				)
			{
				IEntityField concurrencyField = MSQL1FieldTypeConverter.NewConcurrencyField(msql1DataSource.GeneralSettings.ConcurrencyField);

				streamW.WriteLine("\t\tpublic " + concurrencyField.CsDAOVariableDataType + " " + CsPropertyName(concurrencyField.FieldName));
				streamW.WriteLine("\t\t{");
				streamW.WriteLine("\t\t\tget");
				streamW.WriteLine("\t\t\t{");
				streamW.WriteLine("\t\t\t\treturn " + CsVariableName(concurrencyField.FieldName, true) + ";");
				streamW.WriteLine("\t\t\t}");
				streamW.WriteLine("\t\t\tset");
				streamW.WriteLine("\t\t\t{");
				streamW.WriteLine("\t\t\t\t" + CsVariableName(concurrencyField.FieldName, true) + " = value;");
				streamW.WriteLine("\t\t\t}");
				streamW.WriteLine("\t\t}");
				streamW.WriteLine("");
			}

			if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
			{
				IEntityField errorField = MSQL1FieldTypeConverter.NewErrorCodeField;
				streamW.WriteLine("\t\tpublic " + errorField.CsDAOVariableDataType + " " + CsPropertyName(errorField.FieldName));
				streamW.WriteLine("\t\t{");
				streamW.WriteLine("\t\t\tget");
				streamW.WriteLine("\t\t\t{");
				streamW.WriteLine("\t\t\t\treturn " + CsVariableName(errorField.FieldName, true) + ";");
				streamW.WriteLine("\t\t\t}");
				streamW.WriteLine("\t\t}");
				streamW.WriteLine("");
			}
		}
		#endregion
		#region protected helper methods
		/// <summary>
		/// Views never count as having a primary key. Otherwise the result is true as soon as one
		/// key field is found, and an entity with no fields gives false.
		/// </summary>
		protected static bool HasPrimaryKey(IDataObject dataObject)
		{
			if(dataObject.Entity.EntityType == "VIEW")
				return false;

			bool flag = false;
			foreach(IEntityField field in dataObject.Entity.Fields)
			{
				if(field.IsPrimaryKey)
				{
					flag = true;
					break;
				}
			}
			return flag;
		}
		
		/// <summary>
		/// True when at least one field is not part of the key. A table whose fields are all key
		/// columns, or an empty field list, gives false, and that turns concurrency handling off
		/// for the object.
		/// </summary>
		protected static bool HasNonPrimaryKey(IDataObject dataObject)
		{
			bool flag = false;
			foreach(IEntityField field in dataObject.Entity.Fields)
			{
				if(!field.IsPrimaryKey)
				{
					flag = true;
					break;
				}
			}
			return flag;
		}
		#endregion
	}
}
