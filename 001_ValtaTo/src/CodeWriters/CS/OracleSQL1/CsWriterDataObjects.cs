/*
 * Generates the C# data access layer for an Oracle data source: one interface and one
 * implementation class per business object, the shared base classes those classes inherit from,
 * and one stored-procedure script written through the injected OracleSpWriter.
 * WriteDataLayerClasses is the entry point. It reads the interface and implementation scopes from
 * the data source settings, creates the output folders, writes the shared files, and then hands
 * the business objects to WriteDataClasses. Each generated method is built by WriteOperation,
 * which picks a signature and connection mode for the operation type, emits Oracle parameters
 * through WritePopulateAdoParameters and ends with one of the row-to-object helpers. The C# files
 * written here are appended to the caller's compile-file list, and follow-up steps for the user go
 * to the things-to-do list.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using ValtaTo.Enums;
using ValtaTo.Common;
using ValtaTo.Interfaces;
using ValtaTo.DataSources;
using ValtaTo.DataSources.Common;

namespace ValtaTo.CodeWriters.CS.OracleSQL1
{
    /// <summary>
    /// Keeps no per-run state apart from the SQL writer, so each call to WriteDataLayerClasses
    /// reads every setting it needs from the data source passed in. The generated classes reference
    /// each other by name, so the naming rules used here have to agree across methods. Object
    /// classes derive from &lt;TrimmedDataSourceName&gt;_BaseData, the transaction provider is
    /// &lt;TrimmedDataSourceName&gt;_TxConnectionProvider, and interfaces add an 'I' prefix.
    /// </summary>
    public sealed class CsWriterDataObjects : CsWriterBase, IWriterDataObject
    {
        /// <summary>
        /// Writes the stored-procedure script. It is only used inside WriteDataClasses when the
        /// implementation scope is on, and its per-object calls must come between
        /// OpenSpFileForWriting and CloseSpFileForWriting on the same stream.
        /// </summary>
        private readonly OracleSpWriter _spWriter;

		public CsWriterDataObjects(OracleSpWriter spWriter)
        {
			_spWriter = spWriter;
		}

        #region main method
        /// <summary>
        /// Entry point. The 'as' cast yields null for any other data source type, and the next line
        /// would then throw a NullReferenceException, so callers must pass an
        /// OracleSQL1_DataSourceController. The two ref lists are only appended to. The force flag
        /// is passed through unchanged, so unselected but referenced objects and their operations
        /// are also written.
        /// </summary>
        public void WriteDataLayerClasses(IDataSource dataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrNewProjectIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo, bool forceWriteReferenceObjects)
        {
            var oracleSql1DataSource = (dataSource as OracleSQL1_DataSourceController);
            var generateServiceDefs = oracleSql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;
            var includeImp = oracleSql1DataSource.DAOPreferences.ImplementationScope;
            var includeInterfaces = oracleSql1DataSource.DAOPreferences.InterfaceScope;
            var implFolder = oracleSql1DataSource.DAOPreferences.ImplementationFolder;
            var intfFolder = oracleSql1DataSource.DAOPreferences.InterfaceFolder;

            // The folders are created before any writer opens a file inside them;
            // DirectoryInfo.Create also builds missing parent folders. A folder is only created
            // when its scope is on, so with the implementation scope off the implementation folder
            // is left untouched even if it does not exist.
            var implFolderInfo = new DirectoryInfo(implFolder);
            if(includeImp && !implFolderInfo.Exists)
                implFolderInfo.Create();
            var intfFolderInfo = new DirectoryInfo(intfFolder);
            if (includeInterfaces && !intfFolderInfo.Exists)
                intfFolderInfo.Create();

            // The two base interface files are written only when both the interface scope and
            // GenerateInterfaceDefinitions are on. The per-object interfaces in WriteDataClasses
            // follow the same two-flag rule, so with only the scope on, no I*.cs file of either
            // kind is produced.
            if (includeInterfaces)
            {
                if (generateServiceDefs)
                {
                    WriteInterfaceBaseDataClass(oracleSql1DataSource, ref arrNewProjectIncludeCompileFiles);
                    WriteInterfaceTxConnectionProvider(oracleSql1DataSource, ref arrNewProjectIncludeCompileFiles);
                }
            }
            // Shared implementation files are written before the per-object classes. Every
            // generated data class derives from <name>_BaseData and uses the _TxConnectionProvider
            // type in some signatures, and the criteria methods use the types in DataCriterion.cs.
            // Both connection string getters call <name>_ConfigWrapper.GetConnectionString, which
            // is why the config wrapper is written here as well.
            if (includeImp)
            {
                WriteImplementationBaseDataClass(oracleSql1DataSource, ref arrNewProjectIncludeCompileFiles);
                WriteImplementationTxConnectionProvider(oracleSql1DataSource, ref arrNewProjectIncludeCompileFiles);
                WriteBaseDataCriteriaClass(oracleSql1DataSource, ref arrNewProjectIncludeCompileFiles);
                WriteConfigWrapper(oracleSql1DataSource, ref arrNewProjectIncludeCompileFiles);
            }
            WriteDataClasses(oracleSql1DataSource, reportResultLineDelegate, ref arrNewProjectIncludeCompileFiles,
                             ref arrThingsToDo, forceWriteReferenceObjects);
            // Unlike the base interfaces, the criteria interfaces are written whenever the
            // interface scope is on, whether or not GenerateInterfaceDefinitions is set. The
            // implementation base class and DataCriterion.cs always import the Interfaces
            // namespace and use IDataCriterion, IDataOrderBy, IDataSkip, IDataTake and
            // IDataProjection.
            if (includeInterfaces)
            {
                WriteBaseDataCriteriaClassInterface(oracleSql1DataSource, ref arrNewProjectIncludeCompileFiles);
            }
        }
        #endregion

        #region Data Objects
        /// <summary>
        /// Makes two passes over BusinessObjectCollection using the same selection filter. The
        /// first pass writes the stored procedures of all chosen objects into one script; the
        /// second writes one interface file and one class file per object. The three flags are read
        /// again here rather than passed in, so they match what WriteDataLayerClasses used only
        /// because both read the same settings.
        /// </summary>
        private void WriteDataClasses(OracleSQL1_DataSourceController oracleSql1DataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrNewProjectIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo, bool bForceWriteReferenceObjects)
        {
            var generateServiceDefs = oracleSql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;
            var includeImp = oracleSql1DataSource.DAOPreferences.ImplementationScope;
            var includeInterfaces = oracleSql1DataSource.DAOPreferences.InterfaceScope;

            reportResultLineDelegate("Writing data layer classes....\r\n");

            // One script file receives the procedures of every chosen object, so its path is also
            // the one reported in the things-to-do entry below.
            var sqlScriptSfp = oracleSql1DataSource.ScriptOutputFileName;
            #region SQL SEction

            if (includeImp)
            {
                // The script is produced only in implementation scope, the scope that generates
                // the classes calling these procedures by name (schema, P plus the upper-cased
                // entity name, then the procedure name).
                using (var sqlStreamWriter = new StreamEscapedWriter(sqlScriptSfp, false))
                {
                    _spWriter.OpenSpFileForWriting(oracleSql1DataSource, sqlStreamWriter);
                    foreach (var bizObj in oracleSql1DataSource.BusinessObjectCollection)
                    {
                        // An object is skipped unless it is selected, or the force flag is on and
                        // the object appears in ReferencedBusinessObjectCollection. Example: an
                        // unselected object that is referenced is written when force is on, and
                        // skipped when force is off. A selected object is always written. The
                        // second loop uses the identical test, so the script and the class files
                        // cover the same objects.
                        if (!bizObj.DataObject.Selected &&
                            (!bForceWriteReferenceObjects ||
                             !oracleSql1DataSource.ReferencedBusinessObjectCollection.Contains(bizObj)))
                            continue;

                        // The concurrency schema update is emitted only for tables, never views,
                        // that have at least one key column and at least one non-key column.
                        // WriteMemberVariables, WriteMemberVariablesAndAccessorProperties and
                        // WriteMemberVariablesAccessors guard the concurrency field with the same
                        // four-part test. If one copy is changed, the others must change with it,
                        // or the SQL and the classes will disagree about the column.
                        if (oracleSql1DataSource.GeneralSettings.GenerateConcurrencyManagement
                            && bizObj.DataObject.Entity.EntityType != "VIEW"
                            && HasPrimaryKey(bizObj.DataObject)
                            && HasNonPrimaryKey(bizObj.DataObject))
                        {
                            _spWriter.WriteConcurrencySchemaUpdate((DataObject)bizObj.DataObject, sqlStreamWriter, oracleSql1DataSource.GeneralSettings.ConcurrencyField);
                        }
                        _spWriter.WriteOperations(oracleSql1DataSource, (DataObject)bizObj.DataObject, sqlStreamWriter, bForceWriteReferenceObjects);
                    }
                    _spWriter.CloseSpFileForWriting(oracleSql1DataSource, sqlStreamWriter);
                    sqlStreamWriter.Close();
                }
                reportResultLineDelegate("Writing SQL procedures...complete\r\n");
                // The entry names both the script path and the data source description so the user
                // knows which database the script belongs to.
                arrThingsToDo.Add(new ThingsToDoMessage(false, false, true, string.Format("Run the generated SQL script '{0}' against the {1} database", sqlScriptSfp, oracleSql1DataSource.DataSourceDescription)));
            }
            #endregion SQL SEction

            // Second pass: emits the C# files using the same filter as the SQL pass.
            foreach (var bizObj in oracleSql1DataSource.BusinessObjectCollection)
            {
                if (!bizObj.DataObject.Selected &&
                    (!bForceWriteReferenceObjects ||
                     !oracleSql1DataSource.ReferencedBusinessObjectCollection.Contains(bizObj)))
                    continue;

                var dataImpFolder = oracleSql1DataSource.DAOPreferences.ImplementationFolder;
                var dataIntFolder = oracleSql1DataSource.DAOPreferences.InterfaceFolder;
                // Paths are built by plain concatenation, so the configured folders must already
                // end with a directory separator. Example: implementation folder 'Data\' and class
                // 'Customer' give 'Data\Customer.cs', and interface folder 'Data\Interfaces\'
                // gives 'Data\Interfaces\ICustomer.cs'.
                var implFilename = dataImpFolder + bizObj.DataObject.ClassName + ".cs";
                var intFilename = dataIntFolder + "I" + bizObj.DataObject.ClassName + ".cs";
                if (includeInterfaces)
                {
                    if (generateServiceDefs)
                    {
                        // The path is added to the compile list only after the whole file has been
                        // written. An exception while writing skips the Add, and the using block
                        // still disposes the writer.
                        using (var interfaceStreamWriter = new StreamEscapedWriter(intFilename, false))
                        {
                            reportResultLineDelegate($"Writing I{bizObj.DataObject.ClassName}.cs....\r\n");
                            WriteCsInterfaceDataObject(oracleSql1DataSource, bizObj.DataObject, interfaceStreamWriter, bForceWriteReferenceObjects);
                            arrNewProjectIncludeCompileFiles.Add(intFilename);
                            interfaceStreamWriter.Close();
                        }
                    }
                }
                if (includeImp)
                {
                    using (var implStreamWriter = new StreamEscapedWriter(implFilename, false))
                    {
                        reportResultLineDelegate($"Writing {bizObj.DataObject.ClassName}.cs....\r\n");
                        WriteCsImplementationDataObject(oracleSql1DataSource, bizObj.DataObject, implStreamWriter, bForceWriteReferenceObjects);
                        arrNewProjectIncludeCompileFiles.Add(implFilename);
                        implStreamWriter.Close();
                    }
                }
            }
            reportResultLineDelegate("Finished writing data layer classes....\r\n");
            // Added once per run, not per object, after every class file has been written.
            arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, string.Format("Refresh the '{0}' data layer project file list and include the newly generated data layer files in the project", oracleSql1DataSource.DataSourceName)));
        }

        /// <summary>
        /// Emits the partial interface I&lt;ClassName&gt; into the &lt;namespace&gt;.Interfaces
        /// namespace. It contains declarations for the chosen operations, followed by auto-property
        /// declarations for the entity fields and, when it applies, the concurrency field. The 'as'
        /// cast assumes the concrete DataObject type; any other implementation gives null and a
        /// NullReferenceException on first use.
        /// </summary>
        private void WriteCsInterfaceDataObject(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObject dataObject, StreamEscapedWriter sw, bool forceWriteReferenceObjects)
        {
            const string tab = "\t";
            var dataObj = (dataObject as DataObject);

            _writeCsCompanyComment(sw);

            sw.WriteLine("using System;");
            sw.WriteLine("");
            sw.WriteLine("namespace {0}.Interfaces", oracleSql1DataSource.DAOPreferences.ClassNamespace);
            sw.WriteLine("{");
            // Doubled braces in these format strings produce single literal braces. For example,
            // '{0}{{' with a tab argument writes a tab followed by '{'.
            sw.WriteLine("{0}public partial interface I{1}", tab, dataObj.ClassName);
            sw.WriteLine("{0}{{", tab);
            sw.WriteLine("{0}{0}#region class methods", tab);

            //write out operations
            foreach (var op in dataObj.Operations)
            {
                // An unselected operation is still passed on when the whole object is forced in.
                // This is the same test WriteCsImplementationDataObject uses for the class
                // methods.
                if (op.Selected || forceWriteReferenceObjects)
                    WriteOperationParameters(oracleSql1DataSource, op, dataObj, sw);
            }

            sw.WriteLine("{0}{0}#endregion", tab);
            sw.WriteLine("");
            sw.WriteLine("{0}{0}#region member properties", tab);

            //write out all accessor properties
            WriteMemberVariablesAndAccessorProperties(oracleSql1DataSource, dataObj, sw);

            sw.WriteLine("{0}{0}#endregion", tab);
            sw.WriteLine("{0}}}", tab);
            sw.WriteLine("}");
        }

        /// <summary>
        /// Emits the partial class in four blocks: protected fields, a parameterless constructor,
        /// one method per chosen operation, and public properties over the fields. The properties
        /// read and write the same field names that WriteMemberVariables declared, so both must use
        /// CsVariableName(field, true).
        /// </summary>
        private void WriteCsImplementationDataObject(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObject dataObject, StreamEscapedWriter sw, bool forceWriteReferenceObjects)
        {
            const string tab = "\t";
            var generateServiceDefs = oracleSql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;
            var dataObj = (dataObject as DataObject);

            _writeCsCompanyComment(sw);

            sw.WriteLine("using System;");
            sw.WriteLine("using System.Data;");
            sw.WriteLine("using Oracle.DataAccess.Types;");
            sw.WriteLine("using Oracle.DataAccess.Client;");
            sw.WriteLine("using System.Collections.Generic;");
            sw.WriteLine("using {0}.Interfaces;", oracleSql1DataSource.DAOPreferences.ClassNamespace);
            sw.WriteLine("");
            sw.WriteLine("namespace {0}", oracleSql1DataSource.DAOPreferences.ClassNamespace);
            sw.WriteLine("{");
            // Example: with TrimmedDataSourceName 'Sales', class 'Customer' and interface
            // generation on, this writes 'public partial class Customer : Sales_BaseData,
            // ICustomer'. With interface generation off, the ', I…' part is left out.
            sw.WriteLine("{0}public partial class {1} : {2}{3}", tab, dataObj.ClassName, oracleSql1DataSource.TrimmedDataSourceName + "_BaseData", generateServiceDefs ? ", I" + dataObj.ClassName : "");
            sw.WriteLine("{0}{{", tab);
            sw.WriteLine("{0}{0}#region member variables", tab);

            //write out all member variables
            WriteMemberVariables(oracleSql1DataSource, dataObj, sw);

            sw.WriteLine("{0}{0}#endregion", tab);
            sw.WriteLine("");
            sw.WriteLine("{0}{0}#region class methods", tab);
            // The empty public constructor is what the generated fill blocks call with 'new
            // ClassName()' when they build result objects.
            sw.WriteLine("{0}{0}public {1}()", tab, dataObj.ClassName);
            sw.WriteLine("{0}{0}{{", tab);
            sw.WriteLine("{0}{0}}}", tab);

            //write out operations
            foreach (var op in dataObj.Operations)
            {
                if(op.Selected || forceWriteReferenceObjects)
                    WriteOperation(oracleSql1DataSource, op, dataObj, sw);
            }
            sw.WriteLine("{0}{0}#endregion", tab);
            sw.WriteLine("");
            sw.WriteLine("{0}{0}#region member properties", tab);

            //write out all accessor properties
            WriteMemberVariablesAccessors(oracleSql1DataSource, dataObj, sw);

            sw.WriteLine("{0}{0}#endregion", tab);
            sw.WriteLine("{0}}}", tab);
            sw.WriteLine("}");
        }

        /// <summary>
        /// Writes one declaration for the interface. When a case sets voidRetVal to true, the
        /// method returns before writing anything, so only DeleteOneByUniqueConstraint and
        /// operation types that reach the default branch produce a declaration here. Those get
        /// retVal false and so the return type 'void'. Example: a default-branch operation named
        /// Insert with no fields gives 'void Insert();' after its doc comment.
        /// </summary>
        private void WriteOperationParameters(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation op, DataObject dataObj, StreamEscapedWriter sw)
        {
            var retVal = false;
            var retList = false;
            var voidRetVal = false;
            var intRet = false;
            var paramLine = "";
            var dataClass = dataObj.ClassName;
            var dbEntityName = dataObj.Entity.EntityName;
            var interfacePrefix = oracleSql1DataSource.GeneralSettings.GenerateInterfaceDefinitions ? "I" : "";
            var opType = op.OperationTypeCode;
            switch (opType)
            {
                case OperationTypeCode.SelectOneByPrimaryKey:
                case OperationTypeCode.SelectOneByUniqueConstraint:
                    retVal = true;
                    retList = false;
                    voidRetVal = true;
                    foreach (var field in op.InputFields)
                    {
                        // A comma is written only before the second and later entries. Example:
                        // key fields of types Int32 and string give 'Int32 <a>, string <b>', with
                        // each name produced by CsParameterName from the field name.
                        paramLine += paramLine == "" ? "" : ", ";
                        paramLine += field.CsDAOVariableDataType + " " + CsParameterName(field.FieldName);
                    }
                    break;
                case OperationTypeCode.SelectAllBySearchFields:
                    retVal = true;
                    retList = true;
                    voidRetVal = true;
					paramLine = "" + dataObj.ClassName + " " + dataObj.ParameterName;
                    break;
                case OperationTypeCode.SelectAll:
                case OperationTypeCode.SelectAllByForeignKey:
                    retVal = true;
                    retList = true;
                    voidRetVal = true;
                    foreach (var field in op.InputFields)
                    {
                        paramLine += paramLine == "" ? "" : ", ";
                        paramLine += field.CsDAOVariableDataType + " " + CsParameterName(field.FieldName);
                    }
                    break;
                case OperationTypeCode.DeleteAllByForeignKey:
                    retVal = false;
                    retList = false;
                    voidRetVal = true;
                    // This case alone leads with the connection provider parameter, so every field
                    // after it is prefixed with ', ' unconditionally.
                    paramLine = interfacePrefix + oracleSql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider connectionProvider";
                    foreach (var field in op.InputFields)
                    {
                        paramLine += ", ";
                        paramLine += field.CsDAOVariableDataType + " " + CsParameterName(field.FieldName);
                    }
                    break;
                case OperationTypeCode.DeleteOneByUniqueConstraint:
                    retVal = false;
                    retList = false;
                    voidRetVal = false;
                    foreach (var field in op.InputFields)
                    {
                        paramLine += paramLine == "" ? "" : ", ";
                        paramLine += field.CsDAOVariableDataType + " " + CsParameterName(field.FieldName);
                    }
                    break;
                case OperationTypeCode.SelectAllCount:
                case OperationTypeCode.SelectAllByForeignKeyCount:
                    retVal = false;
                    voidRetVal = true;
                    intRet = true;
                    foreach (var field in op.InputFields)
                    {
                        paramLine += paramLine == "" ? "" : ", ";
                        paramLine += field.CsDAOVariableDataType + " " + CsParameterName(field.FieldName);
                    }
                    break;
                case OperationTypeCode.SelectAllBySearchFieldsCount:
                    retVal = false;
                    voidRetVal = true;
                    intRet = true;
                    paramLine = "" + dataObj.ClassName + " " + dataObj.ParameterName;
                    break;
                case OperationTypeCode.SelectAllByCriteria:
                    voidRetVal = true;
                    break;
                case OperationTypeCode.SelectAllByCriteriaCount:
                    voidRetVal = true;
                    break;
                case OperationTypeCode.SelectAllByCriteriaProjection:
                    voidRetVal = true;
                    break;
                default:
                    retVal = false;
                    retList = false;
                    break;
            }

            if (voidRetVal)
                return;

            // Return type: no value gives 'void', a list gives 'List<' + prefix + class + '>', and
            // a single object gives prefix + class. Int32 then overrides the result for count
            // operations. Example: class Customer with interfaces on and retVal and retList true
            // gives 'List<ICustomer>'.
            var retStr = retVal ? (retList ? "List<" + interfacePrefix + dataClass + ">" : interfacePrefix + dataClass) : "void";
            retStr = intRet ? "Int32" : retStr;

            WriteOperationDocCommentLead(op, dbEntityName, sw, paramLine, retStr);
			
			sw.WriteLine("\t\t{0} {1}({2});", retStr, op.OperationName, paramLine);
			sw.WriteLine("");
        }

        /// <summary>
        /// Writes one method of the implementation class. The switch only sets flags and builds
        /// paramLine. These decide whether the method is static or a virtual instance method, its
        /// return type, whether rows come back through a RESULTS ref cursor into a DataTable,
        /// whether a P_COUNT output is read, and whether criteria strings are built. Everything
        /// after the switch only reads these flags.
        /// </summary>
        private void WriteOperation(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation op
                                 , DataObject dataObj, StreamEscapedWriter sw)
        {
            var retVal = false;
            var retList = false;
			var retMap = false;
            var retCursor = false;
            var intRet = false;
			var criteriaApi = false;
			var criteriaOrderAndPaging = false;
			var staticMethod = false;
            var useConnectionProvider = false;
            var paramLine = "";
            var dataClass = dataObj.ClassName;
            var dbEntityName = dataObj.Entity.EntityName;
            var interfacePrefix = oracleSql1DataSource.GeneralSettings.GenerateInterfaceDefinitions ? "I" : "";
            var opType = op.OperationTypeCode;
            switch (opType)
            {
                // Single-row selects are static. They take the key values as parameters, open a
                // connection of their own, and return a new object, or null when no row matches.
                case OperationTypeCode.SelectOneByPrimaryKey:
                case OperationTypeCode.SelectOneByUniqueConstraint:
                    retVal = true;
                    retList = false;
                    retCursor = true;
                    staticMethod = true;
                    foreach (var field in op.InputFields)
                    {
                        paramLine += paramLine == "" ? "" : ", ";
                        paramLine += field.CsDAOVariableDataType + " " + CsParameterName(field.FieldName);
                    }
                    break;
                // The search-field variants take a filled-in data object instead of loose values.
                // WritePopulateAdoParameters reads the input values from that object's properties,
                // which is why the parameter name must be dataObj.ParameterName in both places.
                case OperationTypeCode.SelectAllBySearchFields:
                    retVal = true;
                    retList = true;
                    retCursor = true;
                    staticMethod = true;
                    paramLine = interfacePrefix + dataObj.ClassName + " " + dataObj.ParameterName;
                    break;
                case OperationTypeCode.SelectAll:
                case OperationTypeCode.SelectAllByForeignKey:
                    retVal = true;
                    retList = true;
                    retCursor = true;
                    staticMethod = true;
                    foreach (var field in op.InputFields)
                    {
                        paramLine += paramLine == "" ? "" : ", ";
                        paramLine += field.CsDAOVariableDataType + " " + CsParameterName(field.FieldName);
                    }
                    break;
                // This is the only case that takes a connection provider, so the delete runs on
                // the caller's connection and joins its current transaction. The caller is
                // responsible for opening that connection, because no Open call is generated for
                // this case.
                case OperationTypeCode.DeleteAllByForeignKey:
                    retVal = false;
                    retList = false;
                    staticMethod = true;
                    useConnectionProvider = true;
                    paramLine = interfacePrefix + oracleSql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider connectionProvider";
                    foreach (var field in op.InputFields)
                    {
                        paramLine += ", ";
                        paramLine += field.CsDAOVariableDataType + " " + CsParameterName(field.FieldName);
                    }
                    break;
                // Instance method: it runs on _connectionProvider, and because staticMethod is
                // false, WritePopulateAdoParameters binds its inputs from the object's member
                // fields.
                case OperationTypeCode.DeleteOneByUniqueConstraint:
                    retVal = false;
                    retList = false;
                    staticMethod = false;
                    foreach (var field in op.InputFields)
                    {
                        paramLine += paramLine == "" ? "" : ", ";
                        paramLine += field.CsDAOVariableDataType + " " + CsParameterName(field.FieldName);
                    }
                    break;
                case OperationTypeCode.SelectAllCount:
                case OperationTypeCode.SelectAllByForeignKeyCount:
                    retVal = false;
                    staticMethod = true;
                    intRet = true;
                    foreach (var field in op.InputFields)
                    {
                        paramLine += paramLine == "" ? "" : ", ";
                        paramLine += field.CsDAOVariableDataType + " " + CsParameterName(field.FieldName);
                    }
                    break;
                case OperationTypeCode.SelectAllBySearchFieldsCount:
                    retVal = false;
                    intRet = true;
                    staticMethod = true;
                    paramLine = interfacePrefix + dataObj.ClassName + " " + dataObj.ParameterName;
                    break;
                // The criteria methods receive lists and paging objects that are turned into SQL
                // text and passed to the procedure as string parameters. The names in paramLine
                // (listProjection, listCriterion, listOrder, dataSkip, dataTake) are the names the
                // criteria block below uses in its helper calls, so the two places must change
                // together.
                case OperationTypeCode.SelectAllByCriteria:
                    criteriaApi = true;
                    criteriaOrderAndPaging = true;
                    retVal = true;
                    retList = true;
                    staticMethod = true;
                    paramLine = "IList<IDataCriterion> listCriterion, IList<IDataOrderBy> listOrder, IDataSkip dataSkip, IDataTake dataTake";
                    break;
                case OperationTypeCode.SelectAllByCriteriaCount:
                    criteriaApi = true;
                    criteriaOrderAndPaging = false;
                    retVal = false;
                    staticMethod = true;
                    intRet = true;
                    paramLine = "IList<IDataCriterion> listCriterion";
                    break;
                // The projection variant returns the selected columns grouped per projected
                // member. retMap later replaces the list type that retVal and retList produce.
                case OperationTypeCode.SelectAllByCriteriaProjection:
                    criteriaApi = true;
                    criteriaOrderAndPaging = true;
                    retMap = true;
                    retVal = true;
                    retList = true;
                    staticMethod = true;
                    paramLine = "IList<IDataProjection> listProjection, IList<IDataCriterion> listCriterion, IList<IDataOrderBy> listOrder, IDataSkip dataSkip, IDataTake dataTake";
                    break;
                // Every other operation type, such as the insert, update and delete-by-key types
                // named in WriteOperationDocCommentLead, becomes a virtual instance method
                // returning void. It binds its inputs from the object's own fields, and its output
                // parameters are written back into those fields.
                default:
                    retVal = false;
                    retList = false;
                    break;
            }

			// The order of the overrides matters: retMap replaces the list type first, then intRet
			// replaces everything with Int32. Example: SelectAllByCriteriaCount sets only intRet,
			// so 'void' becomes 'Int32'. SelectAllByCriteriaProjection sets retMap, so
			// 'List<ICustomer>' becomes the dictionary type.
			var retStr = retVal ? (retList ? "List<" + interfacePrefix + dataClass + ">" : interfacePrefix + dataClass) : "void";
			retStr = retMap ? "IDictionary<string, IList<object>>" : retStr;
			retStr = intRet ? "Int32" : retStr;

            WriteOperationDocCommentLead(op, dbEntityName, sw, paramLine, retStr);

            // ' static ' and ' virtual ' carry their own spaces. This yields, for example, 'public
            // static Int32 SelectAllCount()' or 'public virtual void Update()'.
            sw.WriteLine(
                "\t\tpublic{0}{1} {2}({3})",
                staticMethod ? " static " : " virtual ",
                retStr,
                op.OperationName,
                paramLine);
            sw.WriteLine("\t\t{");
            // Doing, Done and Failed exist in the generated base class only when
            // GenerateLoggingSupport is on, so each call site is guarded by the same setting.
            // Static methods pass null because they have no instance.
            if (oracleSql1DataSource.GeneralSettings.GenerateLoggingSupport)
            {
                sw.WriteLine("\t\t\tDoing({0});", staticMethod ? "null" : "this");
            }
            sw.WriteLine("\t\t\tOracleCommand\tcommand = new OracleCommand();");
            // The procedure is addressed as schema, then 'P' plus the upper-cased entity name as
            // the package, then the procedure. Example: schema 'HR', entity 'Employee' and
            // procedure 'SEL_ALL' give 'HR.PEMPLOYEE.SEL_ALL'.
            sw.WriteLine("\t\t\tcommand.CommandText = \"" + op.SchemaName + ".P"+ dbEntityName.ToUpper() +"." + op.ProcedureName + "\";");
            sw.WriteLine("\t\t\tcommand.CommandType = CommandType.StoredProcedure;");
            // Three connection modes. Provider-based deletes use the caller's connection and
            // transaction. Other static methods use a connection of their own. Instance methods
            // use the provider stored in the object. The choice also drives the Open call after
            // parameter binding and the Close call in the finally block.
            if (useConnectionProvider)
            {
                sw.WriteLine("\t\t\tcommand.Connection = connectionProvider.Connection;");
                sw.WriteLine("\t\t\tcommand.Transaction = connectionProvider.CurrentTransaction;");
            }
            else if (staticMethod)
            {
                // StaticSqlConnection builds a new OracleConnection on every read. The method
                // therefore captures it once in a local that is opened in the try block and closed
                // in the finally block; reading the property twice would give two different
                // connections.
                sw.WriteLine("\t\t\tOracleConnection staticConnection = StaticSqlConnection;");
                sw.WriteLine("\t\t\tcommand.Connection = staticConnection;");
            }
            else
            {
                // Instance methods neither open nor close the connection. The provider set through
                // ConnectionProvider must already be open, and if no provider was set, this line
                // throws a NullReferenceException in the generated code.
                sw.WriteLine("\t\t\tcommand.Connection = _connectionProvider.Connection;");
            }
            sw.WriteLine("");
            // Only row-returning operations get a DataTable and an adapter. The adapter later
            // executes the command through Fill, which loads the rows from the RESULTS ref cursor
            // output.
            if (retVal)
            {
                sw.WriteLine("\t\t\tDataTable dt = new DataTable(\"" + dbEntityName + "\");");
				sw.WriteLine("\t\t\tOracleDataAdapter sqlAdapter = new OracleDataAdapter(command);");
            }
            sw.WriteLine("\t\t\ttry");
            sw.WriteLine("\t\t\t{");

            #region Criteria api
            // The criteria strings reach the procedure as extra input parameters. Their field
            // definitions are appended to op.InputFields only while WritePopulateAdoParameters
            // runs, and are removed again right after it. This leaves the operation model as it
            // was found; without the removal, the next generation of the same operation would add
            // them a second time.
            var newDynamicWhereField = OracleSQL1FieldTypeConverter.NewDynamicWhereField;
            var newDynamicOrderField = OracleSQL1FieldTypeConverter.NewDynamicOrderField;
            var newDynamicSkipField = OracleSQL1FieldTypeConverter.NewDynamicSkipField;
            var newDynamicTakeField = OracleSQL1FieldTypeConverter.NewDynamicTakeField;
            var newDynamicFieldsField = OracleSQL1FieldTypeConverter.NewDynamicFieldsField;
			// Each helper call is written before the parameter lines, so the computed string
			// exists in the generated method before the Add calls that bind the parameters.
			if (retMap)
			{
				op.InputFields.Add(newDynamicFieldsField);
				sw.WriteLine("\t\t\t\tstring fieldsField = GetProjections(listProjection);");
			}
            if (criteriaApi)
            {
                op.InputFields.Add(newDynamicWhereField);
                sw.WriteLine("\t\t\t\tstring whereClause = GetSelectionCriteria(listCriterion);");
            }
            if (criteriaOrderAndPaging)
            {
                op.InputFields.Add(newDynamicOrderField);
                sw.WriteLine("\t\t\t\tstring orderClause = GetSelectionOrder(listOrder);");
                op.InputFields.Add(newDynamicSkipField);
                sw.WriteLine("\t\t\t\tstring skipClause = GetSelectionSkip(dataSkip);");
                op.InputFields.Add(newDynamicTakeField);
                sw.WriteLine("\t\t\t\tstring takeClause = GetSelectionTake(dataTake);");
            }
            #endregion

			// Binding depends on staticMethod: static methods bind from their own parameters,
			// instance methods from member fields. retList and retCursor decide whether the
			// RESULTS cursor is added, and intRet decides whether P_COUNT is added.
			WritePopulateAdoParameters(oracleSql1DataSource, op, staticMethod, intRet, retList, retCursor, dataObj, sw);
			if (retMap)
			{
				op.InputFields.Remove(newDynamicFieldsField);
			}
            if (criteriaApi)
            {
                op.InputFields.Remove(newDynamicWhereField);
            }
            if (criteriaOrderAndPaging)
            {
                op.InputFields.Remove(newDynamicOrderField);
                op.InputFields.Remove(newDynamicSkipField);
                op.InputFields.Remove(newDynamicTakeField);
            }

            sw.WriteLine("");
            // Only methods that obtained their own connection open it here. Provider-based and
            // instance methods rely on a connection the caller has already opened.
            if (staticMethod && !useConnectionProvider)
            {
                sw.WriteLine("\t\t\t\tstaticConnection.Open();");
            }
            // Row-returning operations run through the adapter. Every other operation, counts
            // included, uses ExecuteNonQuery and reads its results from output parameters.
            if (retVal)
            {
                sw.WriteLine("\t\t\t\tsqlAdapter.Fill(dt);");
            }
            else
            {
                sw.WriteLine("\t\t\t\tcommand.ExecuteNonQuery();");
            }
            if (oracleSql1DataSource.GeneralSettings.GenerateLoggingSupport)
            {
                sw.WriteLine("\t\t\t\tDone({0});", staticMethod ? "null" : "this");
            }
            sw.WriteLine("");

            // entityName is declared only when the output loop below will use it as the second
            // argument of UnboxOracleParam.
            if (op.OutputFields.Count > 0)
            {
                sw.WriteLine("\t\t\t\tstring entityName = \"" + dataObj.Entity.EntityName + "\";");
            }
            foreach (var field in op.OutputFields)
            {
                // Builds a double cast around UnboxOracleParam. The interim type is added only
                // when it differs from the DAO type. Example: with DAO type Int32? and interim
                // type decimal, the line becomes '= (Int32?)(decimal)UnboxOracleParam(...)'.
                // Unboxing a boxed decimal straight to Int32? would throw, so the value is first
                // unboxed to its own type and then converted.
                var fieldCast = field.CsDAOVariableInterimCastDataType;
                fieldCast = fieldCast == field.CsDAOVariableDataType ? "" : fieldCast;
                if (!String.IsNullOrEmpty(fieldCast))
                {
                    fieldCast = "(" + fieldCast + ")";
                }
                sw.WriteLine("\t\t\t\t" + CsVariableName(field.FieldName, true) + " = ("
                    + field.CsDAOVariableDataType + ")" + fieldCast + "UnboxOracleParam(command.Parameters[\"" + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + "\"], entityName);");
            }
            // The count comes from the P_COUNT output parameter that WritePopulateAdoParameters
            // adds when useRetCount is true. Its value is converted to Int32 through
            // OracleDecimal.
            if(intRet)
            { 
                sw.WriteLine("\t\t\t\tInt32 retCount = (Int32)(Oracle.DataAccess.Types.OracleDecimal) command.Parameters[\"P_COUNT\"].Value;");
            }

            sw.WriteLine("");
			// Picks the return block from the flags: projection dictionary, single object, list of
			// objects, or count. Void operations fall through and return nothing. The
			// single-object block is written by _FillDataObjectList and the list block by
			// _FillCriteriaProjectionObjectList.
			if (retMap)
            {
                _FillProjectionCollection(op, interfacePrefix, dataClass, dbEntityName, sw);
            }
            else if (staticMethod && retVal && !retList)
            {
                //write the return parameter block for a single object return
                _FillDataObjectList(op, dataClass, dbEntityName, sw);
            }
            else if (staticMethod && retVal && retList)
            {
                //write the return parameter block for a list type return
                _FillCriteriaProjectionObjectList(op, interfacePrefix, dataClass, dbEntityName, sw);
            }
            else if (intRet)
            {
                sw.WriteLine("\t\t\t\treturn retCount;");
            }
            sw.WriteLine("\t\t\t}");
            // With exception handling on, the exception goes to Handle and is not rethrown. The
            // method returns -1 for counts, null for object, list or dictionary results, and
            // nothing for void methods. Otherwise it is wrapped with the class and operation
            // names, e.g. 'Customer::Error Occurred:SelectAll:' followed by the original message,
            // with the original kept as the inner exception.
            sw.WriteLine("\t\t\tcatch(Exception ex)");
            sw.WriteLine("\t\t\t{");
            if (oracleSql1DataSource.GeneralSettings.GenerateLoggingSupport)
            {
                sw.WriteLine("\t\t\t\tFailed({0}, ex);", staticMethod ? "null" : "this");
            }
            if (oracleSql1DataSource.GeneralSettings.GenerateExceptionHandlingSupport)
            {
                sw.WriteLine("\t\t\t\tHandle({0}, ex);", staticMethod ? "null" : "this");
                if (intRet)
                {
                    sw.WriteLine("\t\t\t\treturn -1;");
                }
                else if (retVal && !intRet)
                {
                    sw.WriteLine("\t\t\t\treturn null;");
                }
            }
            else
            {
				sw.WriteLine("\t\t\t\tthrow new Exception(\"" + dataObj.ClassName + "::Error Occurred:" + op.OperationName + ":\" + ex.Message, ex);");
            }
            sw.WriteLine("\t\t\t}");
            sw.WriteLine("\t\t\tfinally");
            sw.WriteLine("\t\t\t{");
            // The finally block closes only the connection this method opened, and disposes the
            // command in every case.
            if (staticMethod && !useConnectionProvider)
            {
                sw.WriteLine("\t\t\t\tstaticConnection.Close();");
            }
            sw.WriteLine("\t\t\t\tcommand.Dispose();");
            sw.WriteLine("\t\t\t}");
            sw.WriteLine("\t\t}");
            sw.WriteLine("");
        }

        /// <summary>
        /// Wraps a value expression so that null becomes DBNull.Value, which ADO.NET needs in order
        /// to send a database NULL. Example: 'customerId' gives '(object)customerId??
        /// (object)DBNull.Value'. The casts to object give both sides of ?? the same type, so value
        /// types and reference types are handled alike.
        /// </summary>
        private string _bindParameter(string parameterName)
        {
			return "(object)" + parameterName + "?? (object)DBNull.Value";
        }

        /// <summary>
        /// Emits the command.Parameters.Add lines in a fixed order: inputs, outputs, error code and
        /// message, the RESULTS cursor, then P_COUNT. The generated command never sets BindByName,
        /// and ODP.NET binds by position by default, so this order must match the parameter order
        /// of the procedures the SQL writer produces.
        /// </summary>
        private void WritePopulateAdoParameters(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation op
                                 , bool isStaticCallingMethod
								 , bool useRetCount, bool isListOperation, bool usesResultCursor
								 , DataObject dataObject, StreamEscapedWriter sw)
        {
            //input fields
            foreach (var inField in op.ExclusivelyInputFields)
            {
                // The argument order follows the ten-argument OracleParameter constructor: name,
                // db type, size, direction, isNullable, precision, scale, source column (empty
                // here), source version and value. SqlParamName gets the SPPrefixParameters
                // setting, so the names follow the same prefix rule as the procedure.
                var info = "new OracleParameter(\"" + inField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + "\", ";
                info += inField.CsSqlParamDataType + ", ";
				info += inField.Length.ToString() + ", ";
                info += "ParameterDirection.Input, ";
                info += inField.IsNullable ? "true" : "false";
                info += ", ";
                info += inField.Precision.ToString() + ", ";
                info += inField.Scale.ToString() + ", ";
                info += "\"\", ";
                info += "DataRowVersion.Proposed, ";

                //assign matching field to IN param
				if (op.OperationTypeCode == OperationTypeCode.SelectAllBySearchFieldsCount || op.OperationTypeCode == OperationTypeCode.SelectAllBySearchFields) //values taken from the passed in data object
				{
					info += _bindParameter(dataObject.ParameterName + "." + CsPropertyName(inField.FieldName)) + ")";
				}
				else
				{
					info += _bindParameter(isStaticCallingMethod
						? CsParameterName(inField.FieldName) : CsVariableName(inField.FieldName, true)) + ")";
                }
                sw.WriteLine("\t\t\t\tcommand.Parameters.Add(" + info + ");");
            }

            //write the output param block
            foreach (var outField in op.OutputFields)
            {
                var info = "";
                // A field that is both an input and an output becomes InputOutput, so its current
                // value is sent and the new value is read back; pure outputs become Output.
                var dir = op.InputFields.Contains(outField) ? "ParameterDirection.InputOutput" : "ParameterDirection.Output";
                // The error code and message fields are skipped here because, when
                // SPReturnErrorCode is on, fixed P_ERRORCODE and P_ERRORMSG parameters are added
                // below; keeping them would bind them twice.
                if (outField == op.GetErrorCodeField() || outField == op.GetErrorMsgField())
                {
                    continue;
                }

                info = "new OracleParameter(\"" + outField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + "\", ";
                info += outField.CsSqlParamDataType + ", ";
				info += outField.Length.ToString() + ", ";
                info += dir + ", ";
                info += "true, ";
                info += outField.Precision.ToString() + ", ";
                info += outField.Scale.ToString() + ", ";
                info += "\"\", ";
                info += "DataRowVersion.Proposed, ";
                // Static methods pass null as the initial output value, while instance methods
                // pass the member field. For InputOutput parameters, this member field is the
                // value sent to the procedure.
                info += isStaticCallingMethod ? "null" : CsVariableName(outField.FieldName, true);
                info += ")";

                sw.WriteLine("\t\t\t\tcommand.Parameters.Add(" + info + ");");
            }

            // These two outputs are added after all field parameters and have fixed names, types
            // and sizes. The procedures must declare them in the same position for positional
            // binding to line up.
            if (oracleSql1DataSource.DAOPreferences.SPReturnErrorCode)
            {
                var info = "new OracleParameter(\"P_ERRORCODE\", OracleDbType.Int32, 4, ParameterDirection.Output, false, 10, 0, \"\", DataRowVersion.Proposed, null)";
                sw.WriteLine("\t\t\t\tcommand.Parameters.Add(" + info + ");");

                info = "new OracleParameter(\"P_ERRORMSG\", OracleDbType.Varchar2, 100, ParameterDirection.Output, false, 0, 0, \"\", DataRowVersion.Proposed, null)";
                sw.WriteLine("\t\t\t\tcommand.Parameters.Add(" + info + ");");
            }
            // Any list or single-row select gets a RESULTS ref cursor output, which the adapter's
            // Fill call reads rows from.
            if(isListOperation || usesResultCursor)
            {
                sw.WriteLine("");
                sw.WriteLine("\t\t\t\tOracleParameter refCursor = new OracleParameter(\"RESULTS\", OracleDbType.RefCursor);");
                sw.WriteLine("\t\t\t\trefCursor.Direction = ParameterDirection.Output;");
                sw.WriteLine("\t\t\t\tcommand.Parameters.Add(refCursor);");
            }
            // P_COUNT is always the last parameter and is read back after execution into retCount.
            if(useRetCount)
            { 
                var info = "new OracleParameter(\"P_COUNT\", OracleDbType.Int32, 4, ParameterDirection.Output, false, 10, 0, \"\", DataRowVersion.Proposed, null)";
                sw.WriteLine("\t\t\t\tcommand.Parameters.Add(" + info + ");");
            }

        }

		/// <summary>
		/// Writes the return block of projection queries. For each requested projection it builds a
		/// list holding that column's value from every row, and keys the dictionary by
		/// projection.Member. A member is matched to a select field by a case-insensitive name
		/// comparison. A member that matches no field keeps an empty list, and a duplicate member
		/// would make Dictionary.Add throw at run time.
		/// </summary>
		protected void _FillProjectionCollection(IDataObjectOperation op, string interfacePrefix, string className, string dbEntityName, StreamEscapedWriter streamW)
		{
			streamW.WriteLine("\t\t\t\tIDictionary<string, IList<object>> dict = new Dictionary<string, IList<object>>();");
			streamW.WriteLine("\t\t\t\tforeach (IDataProjection projection in listProjection)");
			streamW.WriteLine("\t\t\t\t{");
			streamW.WriteLine("\t\t\t\t\tIList<object> lst = new List<object>();");
			streamW.WriteLine("\t\t\t\t\tdict.Add(projection.Member, lst);");
			streamW.WriteLine("\t\t\t\t\tforeach (DataRow row in dt.Rows)");
			streamW.WriteLine("\t\t\t\t\t{");
			foreach (var sField in op.SelectFields)
			{
			    // Nullable DAO types need a typed null, such as '(Int32?)null', because the
			    // conditional expression needs one type for both branches. Other types use a plain
			    // null with a cast to CsVariableDataType. Example: for an Int32? field, the
			    // generated line adds '(Int32?)null' when the column holds DBNull.
			    if (sField.CsDAOVariableDataType.Contains("?"))
			    {
			        streamW.WriteLine("\t\t\t\t\t\tif (string.Compare(projection.Member, \"" + sField.FieldName + "\", true) == 0) lst.Add(Convert.IsDBNull(row[\"" + sField.FieldName + "\"]) ? (" + sField.CsDAOVariableDataType + ")null : (" + sField.CsDAOVariableDataType + ")row[\"" + sField.FieldName + "\"]);");
			    }
			    else
			    {
                    streamW.WriteLine("\t\t\t\t\t\tif (string.Compare(projection.Member, \"" + sField.FieldName + "\", true) == 0) lst.Add(Convert.IsDBNull(row[\"" + sField.FieldName + "\"]) ? null : (" + sField.CsVariableDataType + ")row[\"" + sField.FieldName + "\"]);");
			    }
            }
			streamW.WriteLine("\t\t\t\t\t}");
			streamW.WriteLine("\t\t\t\t}");
			streamW.WriteLine("\t\t\t\treturn dict;");
		}

		/// <summary>
		/// Writes the return block of list selects. One object is created per DataTable row, its
		/// fields are set from the columns in op.SelectFields, and it is added to a list typed with
		/// the interface prefix. An empty result gives an empty list, not null.
		/// </summary>
		private void _FillCriteriaProjectionObjectList(IDataObjectOperation op, string interfacePrefix, string className, string dbEntityName, StreamEscapedWriter streamW)
		{
		    var ret1 = "List<" + interfacePrefix + className + "> objList = new List<" + interfacePrefix + className + ">();";
			streamW.WriteLine("\t\t\t\t" + ret1);
			streamW.WriteLine("\t\t\t\tif(dt.Rows.Count > 0)");
			streamW.WriteLine("\t\t\t\t{");
			streamW.WriteLine("\t\t\t\t\tforeach(DataRow row in dt.Rows)");
			streamW.WriteLine("\t\t\t\t\t{");

			// retObj is declared with the concrete class rather than the interface, so the
			// generated static method, which lives in that same class, can assign its protected
			// fields directly.
			streamW.WriteLine("\t\t\t\t\t\t" + className + " retObj = new " + className + "();");
			foreach (var sField in op.SelectFields)
			{
				string rowValue;
				// Fields whose C# type is object are passed through BoxRowValue with the entity
				// and field names, giving the base class one place to convert such columns. Other
				// types read the row cell as it is.
				if (sField.CsVariableDataType == "object")
					rowValue = "BoxRowValue(row[\"" + sField.FieldName + "\"], \"" + dbEntityName + "\", \"" + sField.FieldName + "\")";
				else
					rowValue = "row[\"" + sField.FieldName + "\"]";

				if (sField.CsDAOVariableDataType.Contains("?"))
				{
					streamW.WriteLine("\t\t\t\t\t\tretObj." + 
						CsVariableName(sField.FieldName, true) + "\t\t\t\t\t = Convert.IsDBNull(row[\"" + sField.FieldName + "\"]) ? (" + sField.CsDAOVariableDataType + ")null : (" + sField.CsDAOVariableDataType + ")row[\"" + sField.FieldName + "\"];");
				}
				else
				{
					streamW.WriteLine("\t\t\t\t\t\tretObj." +
						CsVariableName(sField.FieldName, true) + "\t\t\t\t\t = Convert.IsDBNull(row[\"" + sField.FieldName + "\"]) ? null : (" + sField.CsVariableDataType + ")" + rowValue + "; ");
				}
			}
			streamW.WriteLine("\t\t\t\t\t\tobjList.Add(retObj);");
			streamW.WriteLine("\t\t\t\t\t}");
			streamW.WriteLine("\t\t\t\t}");
			streamW.WriteLine("\t\t\t\treturn objList;");
		}

		/// <summary>
		/// Writes the return block of single-row selects. Only the first row of the table is read,
		/// and when there are no rows, the generated method returns null.
		/// </summary>
		private void _FillDataObjectList(IDataObjectOperation op, string className, string dbEntityName, StreamEscapedWriter streamW)
		{
			streamW.WriteLine("\t\t\t\t" + className + " retObj = null;");
			streamW.WriteLine("\t\t\t\tif(dt.Rows.Count > 0)");
			streamW.WriteLine("\t\t\t\t{");
			streamW.WriteLine("\t\t\t\t\tretObj = new " + className + "();");
			foreach (var sField in op.SelectFields)
			{
				string rowValue;
				if(sField.CsVariableDataType == "object")
					rowValue = "BoxRowValue(dt.Rows[0][\"" + sField.FieldName + "\"], \"" + dbEntityName + "\", \"" + sField.FieldName + "\")";
				else
					rowValue = "dt.Rows[0][\"" + sField.FieldName + "\"]";

				if (sField.CsDAOVariableDataType.Contains("?"))
				{
					streamW.WriteLine("\t\t\t\t\tretObj." + CsVariableName(sField.FieldName, true) + "\t\t\t\t\t = Convert.IsDBNull(dt.Rows[0][\"" + sField.FieldName + "\"]) ? (" + sField.CsDAOVariableDataType + ")null : (" + sField.CsDAOVariableDataType + ")dt.Rows[0][\"" + sField.FieldName + "\"];");
				}
				else
				{
                    streamW.WriteLine("\t\t\t\t\tretObj." + CsVariableName(sField.FieldName, true) + "\t\t\t\t\t = Convert.IsDBNull(dt.Rows[0][\"" + sField.FieldName + "\"]) ? null : (" + sField.CsVariableDataType + ")" + rowValue + ";");
                }
			}
			streamW.WriteLine("\t\t\t\t}");
			streamW.WriteLine("\t\t\t\treturn retObj;");
		}

		/// <summary>
		/// Writes the XML doc comment placed above each generated method. The summary text depends
		/// on the operation type; types not listed here get an empty summary. The returns and
		/// parameters sections always repeat retStr and paramLine.
		/// </summary>
		private static void WriteOperationDocCommentLead(IDataObjectOperation operation, string dbEntityName, StreamEscapedWriter streamW, 
			string paramLine, string retStr)
		{
			streamW.WriteLine("\t\t///<Summary>");
			switch (operation.OperationTypeCode)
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
					streamW.WriteLine("\t\t///This method deletes all rows in the table " + dbEntityName + " with a given foreign key");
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
			}
			streamW.WriteLine("\t\t///</Summary>");
			streamW.WriteLine("\t\t///<returns>");
			// Angle brackets would be read as XML tags inside a doc comment, so they are replaced.
			// Example: 'List<ICustomer>' is written as 'List-ICustomer.'.
			streamW.WriteLine("\t\t///" + retStr.Replace("<","-").Replace(">","."));
			streamW.WriteLine("\t\t///</returns>");
			streamW.WriteLine("\t\t///<parameters>");
			streamW.WriteLine("\t\t///" + paramLine);
			streamW.WriteLine("\t\t///</parameters>");
		}
		#endregion

		#region member variables and properties
        /// <summary>
        /// Declares one protected field per entity field. A concurrency field is added under the
        /// same four-part test used for the SQL script, and an error-code field is added when
        /// procedures return an error code. The error-code field has no property, since
        /// WriteMemberVariablesAccessors does not write one for it.
        /// </summary>
        private static void WriteMemberVariables(OracleSQL1_DataSourceController oracleSql1DataSource, DataObject dataObj, StreamEscapedWriter sw)
        {
            foreach (var field in dataObj.Entity.Fields)
            {
                sw.WriteLine("\t\tprotected {0} {1};", field.CsDAOVariableDataType, CsVariableName(field.FieldName, true));
            }
            if (oracleSql1DataSource.GeneralSettings.GenerateConcurrencyManagement
                && dataObj.Entity.EntityType != "VIEW"
                && HasPrimaryKey(dataObj)
                && HasNonPrimaryKey(dataObj))
            {
                // The concurrency field is built from the configured field name, so its member and
                // property names come from the same helpers as the real columns.
                var concurrencyField = OracleSQL1FieldTypeConverter.NewConcurrencyField(oracleSql1DataSource.GeneralSettings.ConcurrencyField);
                sw.WriteLine("\t\tprotected {0} {1};", concurrencyField.CsDAOVariableDataType, CsVariableName(concurrencyField.FieldName, true));
            }
            if (oracleSql1DataSource.DAOPreferences.SPReturnErrorCode)
            {
                var errorCodeField = OracleSQL1FieldTypeConverter.NewErrorCodeField;
                sw.WriteLine("\t\tprotected {0} {1};", errorCodeField.CsDAOVariableDataType, CsVariableName(errorCodeField.FieldName, true));
            }
        }

        /// <summary>
        /// Writes the auto-property declarations of the interface. The concurrency property is
        /// declared under the same test that adds the matching property in
        /// WriteMemberVariablesAccessors, so the class still satisfies the interface.
        /// </summary>
        private static void WriteMemberVariablesAndAccessorProperties(OracleSQL1_DataSourceController oracleSql1DataSource, DataObject dataObj, StreamEscapedWriter sw)
        {
            foreach (var field in dataObj.Entity.Fields)
            {
                sw.WriteLine("\t\t{0} {1}\t{{\tget;\tset;\t}}", field.CsDAOVariableDataType, CsPropertyName(field.FieldName));
                sw.WriteLine("\t\t");
            }
            if (oracleSql1DataSource.GeneralSettings.GenerateConcurrencyManagement
                && dataObj.Entity.EntityType != "VIEW"
                && HasPrimaryKey(dataObj)
                && HasNonPrimaryKey(dataObj))
            {
                var concurrencyField = OracleSQL1FieldTypeConverter.NewConcurrencyField(oracleSql1DataSource.GeneralSettings.ConcurrencyField);
                sw.WriteLine("\t\t{0} {1}\t{{\tget;\tset;\t}}", concurrencyField.CsDAOVariableDataType, CsPropertyName(concurrencyField.FieldName));
                sw.WriteLine("\t\t");
            }
        }

        /// <summary>
        /// Writes the public properties of the implementation class. Each one reads and writes the
        /// protected field declared by WriteMemberVariables.
        /// </summary>
        private static void WriteMemberVariablesAccessors(OracleSQL1_DataSourceController oracleSql1DataSource, DataObject dataObj, StreamEscapedWriter sw)
        {
            foreach (var field in dataObj.Entity.Fields)
            {
                WriteAccessorProperty(field, sw);
            }
            if (oracleSql1DataSource.GeneralSettings.GenerateConcurrencyManagement
                && dataObj.Entity.EntityType != "VIEW"
                && HasPrimaryKey(dataObj)
                && HasNonPrimaryKey(dataObj))
            {
                var concurrencyField = OracleSQL1FieldTypeConverter.NewConcurrencyField(oracleSql1DataSource.GeneralSettings.ConcurrencyField);
                WriteAccessorProperty(concurrencyField, sw);
                sw.WriteLine("");
            }
        }

        /// <summary>
        /// Example: a field of DAO type string named CUST_NAME gives 'public string
        /// &lt;Property&gt;' with a getter returning, and a setter assigning, the field named by
        /// CsVariableName(CUST_NAME, true).
        /// </summary>
        private static void WriteAccessorProperty(IEntityField field, StreamEscapedWriter sw)
        {
            sw.WriteLine("\t\tpublic {0} {1}", field.CsDAOVariableDataType, CsPropertyName(field.FieldName));
            sw.WriteLine("\t\t{");
            sw.WriteLine("\t\t\tget");
            sw.WriteLine("\t\t\t{");
            sw.WriteLine("\t\t\t\treturn " + CsVariableName(field.FieldName, true) + ";");
            sw.WriteLine("\t\t\t}");
            sw.WriteLine("\t\t\tset");
            sw.WriteLine("\t\t\t{");
            sw.WriteLine("\t\t\t\t" + CsVariableName(field.FieldName, true) + " = value;");
            sw.WriteLine("\t\t\t}");
            sw.WriteLine("\t\t}");
        }

        /// <summary>
        /// A view never counts as having a primary key, whatever its fields say. For tables, this
        /// returns true as soon as any field is marked as a key; a table with no key fields gives
        /// false.
        /// </summary>
        protected static bool HasPrimaryKey(IDataObject dataObject)
        {
            if (dataObject.Entity.EntityType == "VIEW")
                return false;
            foreach (var field in dataObject.Entity.Fields)
            {
                if (field.IsPrimaryKey)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if any field is not part of the key. An empty field list or a table made
        /// only of key columns gives false, so such tables get no concurrency column.
        /// </summary>
        protected static bool HasNonPrimaryKey(IDataObject dataObject)
        {
            foreach (var field in dataObject.Entity.Fields)
            {
                if (!field.IsPrimaryKey)
                    return true;
            }
            return false;
        }
		#endregion

		#region base data object
		/// <summary>
		/// Writes the provider interface that the implementation class implements when interface
		/// generation is on. The Connection and CurrentTransaction members declared here are the
		/// two that DeleteAllByForeignKey methods read.
		/// </summary>
		private void WriteInterfaceTxConnectionProvider(OracleSQL1_DataSourceController oracleSql1DataSource,
            ref List<string> arrNewProjectIncludeCompileFiles)
        {
            var intFolder = oracleSql1DataSource.DAOPreferences.InterfaceFolder;
            var filename = intFolder + "I" + oracleSql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider.cs";

            using (StreamEscapedWriter sw = new StreamEscapedWriter(filename, false))
            {
                sw.WriteLine("/*************************************************************");
                sw.WriteLine("** Class generated by ObraLia, Version " + _codetriggerVersion);
                sw.WriteLine("** This class was generated on " + DateTime.Now.ToString());
                sw.WriteLine("**************************************************************/");
                sw.WriteLine("");
                sw.WriteLine("using System;");
                sw.WriteLine("using Oracle.DataAccess.Client;");
                sw.WriteLine("");

                sw.WriteLine("namespace {0}.Interfaces", oracleSql1DataSource.DAOPreferences.ClassNamespace);
                sw.WriteLine("{");
                sw.WriteLine("\tpublic partial interface I{0}_TxConnectionProvider", oracleSql1DataSource.TrimmedDataSourceName);
                sw.WriteLine("\t{");
                sw.WriteLine("\t\tvoid OpenConnection();");
                sw.WriteLine("\t\tvoid CloseConnection(bool commit);");
                sw.WriteLine("\t\tvoid BeginTransaction(string trans);");
                sw.WriteLine("\t\tvoid CommitTransaction();");
                sw.WriteLine("\t\tvoid RollbackTransaction(string trans);");
                sw.WriteLine("\t\tOracleTransaction CurrentTransaction\t{\tget;\t}");
                sw.WriteLine("\t\tOracleConnection Connection\t{\tget;\t}");
                sw.WriteLine("\t\tInt32 TransactionCount { get; set; }");
                sw.WriteLine("\t}");
                sw.WriteLine("}");
                sw.Close();
            }
            arrNewProjectIncludeCompileFiles.Add(filename);
        }

        /// <summary>
        /// Writes the transaction provider class. It wraps one OracleConnection and at most one
        /// OracleTransaction. The intended call order is OpenConnection, then optionally
        /// BeginTransaction with CommitTransaction or RollbackTransaction, then
        /// CloseConnection(commit) and Dispose.
        /// </summary>
        private void WriteImplementationTxConnectionProvider(OracleSQL1_DataSourceController oracleSql1DataSource,
            ref List<string> arrNewProjectIncludeCompileFiles)
        {
            var impFolder = oracleSql1DataSource.DAOPreferences.ImplementationFolder;
            var intFolder = oracleSql1DataSource.DAOPreferences.InterfaceFolder;
            var filename = impFolder + oracleSql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider.cs";
            var interfacePrefix = oracleSql1DataSource.GeneralSettings.GenerateInterfaceDefinitions ? "I" : "";
            using (StreamEscapedWriter sw = new StreamEscapedWriter(filename, false))
            {
                sw.WriteLine("/*************************************************************");
                sw.WriteLine("** Class generated by ObraLia, Version " + _codetriggerVersion);
                sw.WriteLine("** This class was generated on " + DateTime.Now.ToString());
                sw.WriteLine("**************************************************************/");
                sw.WriteLine("");
                sw.WriteLine("using System;");
                sw.WriteLine("using System.Data;");
                sw.WriteLine("using System.Configuration;");
                sw.WriteLine("using Oracle.DataAccess.Client;");
                if (oracleSql1DataSource.GeneralSettings.GenerateInterfaceDefinitions)
                {
                    sw.WriteLine("using {0}.Interfaces;", oracleSql1DataSource.DAOPreferences.ClassNamespace);
                }
                sw.WriteLine("");

                sw.WriteLine("namespace {0}", oracleSql1DataSource.DAOPreferences.ClassNamespace);
                sw.WriteLine("{");
                // The interface is only listed after IDisposable when interface generation is on;
                // the 'using …Interfaces' line above is guarded by the same setting.
                sw.WriteLine("\tpublic partial class {0} : IDisposable{1}", oracleSql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider", oracleSql1DataSource.GeneralSettings.GenerateInterfaceDefinitions ? ", " + interfacePrefix + oracleSql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider" : "");
                sw.WriteLine("\t{");
                sw.WriteLine("\t\tprotected bool _isDisposed;");
                sw.WriteLine("\t\tprotected OracleConnection _txConnection;");
                sw.WriteLine("\t\tprotected OracleTransaction _currTransaction;");
                sw.WriteLine("\t\tprotected Int32 _transactionCount = 0;");
                // The connection string field is static, so a value set through ConnectionString
                // applies to every provider created afterwards in the same process.
                sw.WriteLine("\t\tstatic string _connectionString;");
                sw.WriteLine("");

                sw.WriteLine("\t\tpublic {0}()", oracleSql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tInit();");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");

                // Init only creates the connection and assigns its connection string; the
                // connection is not opened until OpenConnection is called.
                sw.WriteLine("\t\tprivate void Init()");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\t_txConnection = new OracleConnection();");
                sw.WriteLine("\t\t\t_txConnection.ConnectionString = ConnectionString;");
                sw.WriteLine("\t\t\t_currTransaction = null;");
                sw.WriteLine("\t\t\t_isDisposed = false;");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");

                sw.WriteLine("\t\tpublic void Dispose()");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tDispose(true);");
                sw.WriteLine("\t\t\tGC.SuppressFinalize(this);");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");

                // Standard dispose pattern. The transaction is disposed before the connection, and
                // the flag stops a second call from touching released objects.
                sw.WriteLine("\t\tprotected virtual void Dispose(bool isDisposing)");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tif(!_isDisposed)");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif(isDisposing)");
                sw.WriteLine("\t\t\t\t{");
                sw.WriteLine("\t\t\t\t\tif(_currTransaction != null)");
                sw.WriteLine("\t\t\t\t\t{");
                sw.WriteLine("\t\t\t\t\t\t_currTransaction.Dispose();");
                sw.WriteLine("\t\t\t\t\t\t_currTransaction = null;");
                sw.WriteLine("\t\t\t\t\t}");
                sw.WriteLine("\t\t\t\t\tif(_txConnection != null)");
                sw.WriteLine("\t\t\t\t\t{");
                sw.WriteLine("\t\t\t\t\t\t/*this will also rollback any pending transactions on this connection*/");
                sw.WriteLine("\t\t\t\t\t\t_txConnection.Close();");
                sw.WriteLine("\t\t\t\t\t\t_txConnection.Dispose();");
                sw.WriteLine("\t\t\t\t\t\t_txConnection = null;");
                sw.WriteLine("\t\t\t\t\t}");
                sw.WriteLine("\t\t\t\t}");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\t_isDisposed = true;");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");

                // OpenConnection refuses an already open connection, and resets the transaction
                // and disposed flag on every successful open.
                sw.WriteLine("\t\tpublic virtual void OpenConnection()");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\ttry");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif(_txConnection.State == ConnectionState.Open)");
                sw.WriteLine("\t\t\t\t\tthrow new Exception(\"Connection is already open\");");
                sw.WriteLine("\t\t\t\t");
                sw.WriteLine("\t\t\t\t_txConnection.Open();");
                sw.WriteLine("\t\t\t\t_currTransaction = null;");
                sw.WriteLine("\t\t\t\t_isDisposed = false;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\tcatch");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tthrow;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");

                // CloseConnection does nothing if the connection is missing or not open. Otherwise
                // it commits the pending transaction when commit is true, rolls it back when
                // commit is false, disposes it and closes the connection.
                sw.WriteLine("\t\tpublic virtual void CloseConnection(bool commit)");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tif((_txConnection == null) || (_txConnection.State != ConnectionState.Open))");
                sw.WriteLine("\t\t\t\treturn;");
                sw.WriteLine("\t\t\ttry");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif((_currTransaction != null) && commit)");
                sw.WriteLine("\t\t\t\t\t_currTransaction.Commit();");
                sw.WriteLine("\t\t\t\t");
                sw.WriteLine("\t\t\t\telse if(_currTransaction != null)");
                sw.WriteLine("\t\t\t\t\t_currTransaction.Rollback();");
                sw.WriteLine("\t\t\t\t");
                sw.WriteLine("\t\t\t\tif(_currTransaction != null)");
                sw.WriteLine("\t\t\t\t\t_currTransaction.Dispose();");
                sw.WriteLine("\t\t\t\t");
                sw.WriteLine("\t\t\t\t_currTransaction = null;");
                sw.WriteLine("\t\t\t\t_txConnection.Close();");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\tcatch");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tthrow;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");

                // Only one transaction at a time is allowed, and the connection must be open. The
                // transaction uses ReadCommitted isolation, and Save then records a savepoint
                // under the name passed in.
                sw.WriteLine("\t\tpublic virtual void BeginTransaction(string trans)");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tif(_currTransaction != null)");
                sw.WriteLine("\t\t\t\tthrow new Exception(\"Transaction nesting not allowed\");");
                sw.WriteLine("\t\t\t");
                sw.WriteLine("\t\t\tif((_txConnection == null) || (_txConnection.State != ConnectionState.Open))");
                sw.WriteLine("\t\t\t\tthrow new Exception(\"Connection not open\");");
                sw.WriteLine("\t\t\t");
                sw.WriteLine("\t\t\ttry");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\t_currTransaction = _txConnection.BeginTransaction(IsolationLevel.ReadCommitted);");
                sw.WriteLine("\t\t\t\t_currTransaction.Save(trans);");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\tcatch");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tthrow;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");

                sw.WriteLine("\t\tpublic virtual void CommitTransaction()");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tif(_currTransaction == null)");
                sw.WriteLine("\t\t\t\tthrow new Exception(\"No Transaction to commit\");");
                sw.WriteLine("\t\t\t");
                sw.WriteLine("\t\t\tif((_txConnection == null) || (_txConnection.State != ConnectionState.Open))");
                sw.WriteLine("\t\t\t\tthrow new Exception(\"Connection not open\");");
                sw.WriteLine("\t\t\t");
                sw.WriteLine("\t\t\ttry");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\t_currTransaction.Commit();");
                sw.WriteLine("\t\t\t\t_currTransaction.Dispose();");
                sw.WriteLine("\t\t\t\t_currTransaction = null;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\tcatch");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tthrow;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");

                // RollbackTransaction rolls back to the savepoint named by trans, which is the
                // name given to BeginTransaction. The finally block clears the transaction even
                // when the InvalidOperationException branch swallows the error, so a later
                // BeginTransaction is not refused.
                sw.WriteLine("\t\tpublic virtual void RollbackTransaction(string trans)");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tif(_currTransaction == null)");
                sw.WriteLine("\t\t\t\tthrow new Exception(\"No Transaction to rollback\");");
                sw.WriteLine("\t\t\t");
                sw.WriteLine("\t\t\tif((_txConnection == null) || (_txConnection.State != ConnectionState.Open))");
                sw.WriteLine("\t\t\t\tthrow new Exception(\"Connection not open\");");
                sw.WriteLine("\t\t\t");
                sw.WriteLine("\t\t\ttry");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\t_currTransaction.Rollback(trans);");
                sw.WriteLine("\t\t\t\t_currTransaction.Dispose();");
                sw.WriteLine("\t\t\t\t_currTransaction = null;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\tcatch(InvalidOperationException ex2)");
                sw.WriteLine("\t\t\t{\t//if transaction completed exception, swallow it");
                sw.WriteLine("\t\t\t\tConsole.WriteLine(\"Rollback Exception Type: {0}\", ex2.GetType());");
                sw.WriteLine("\t\t\t\tConsole.WriteLine(\"Message: {0}\", ex2.Message);");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\tcatch");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tthrow;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\tfinally");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif (_currTransaction != null)");
                sw.WriteLine("\t\t\t\t{");
                sw.WriteLine("\t\t\t\t\t_currTransaction.Dispose();");
                sw.WriteLine("\t\t\t\t\t_currTransaction = null;");
                sw.WriteLine("\t\t\t\t}");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");

                sw.WriteLine("\t\tpublic virtual OracleTransaction CurrentTransaction");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tget");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\treturn _currTransaction;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");

                // TransactionCount is only stored; no other generated member of this class reads
                // or changes it.
                sw.WriteLine("\t\tpublic virtual Int32 TransactionCount");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tget { return _transactionCount; }");
                sw.WriteLine("\t\t\tset { _transactionCount = value; }");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");

                sw.WriteLine("\t\tpublic virtual OracleConnection Connection");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tget");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\treturn _txConnection;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");
                // A value set explicitly wins. Otherwise the connection string is looked up
                // through the config wrapper using the data source ID, which is embedded as a
                // string literal at generation time.
                sw.WriteLine("\t\tpublic static string ConnectionString");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tset { _connectionString = value; }");
                sw.WriteLine("\t\t\tget");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif (!string.IsNullOrEmpty(_connectionString))");
                sw.WriteLine("\t\t\t\t\treturn _connectionString;");
                sw.WriteLine("\t\t\t\t");
                sw.WriteLine("\t\t\t\treturn " + oracleSql1DataSource.TrimmedDataSourceName + "_ConfigWrapper.GetConnectionString(\"" + oracleSql1DataSource.DataSourceID + "\");");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t}");
                sw.WriteLine("\t}");
                sw.WriteLine("}");
                sw.Close();
            }
            arrNewProjectIncludeCompileFiles.Add(filename);
        }

        /// <summary>
        /// Writes the base interface. It exposes only a setter for the connection provider, so code
        /// that holds the interface can inject a provider but cannot read it back.
        /// </summary>
        private void WriteInterfaceBaseDataClass(OracleSQL1_DataSourceController oracleSql1DataSource
                                        , ref List<string> arrNewProjectIncludeCompileFiles)
        {
            var intFolder = oracleSql1DataSource.DAOPreferences.InterfaceFolder;
            var filename = intFolder + "I" + oracleSql1DataSource.TrimmedDataSourceName + "_BaseData.cs";

            using (StreamEscapedWriter sw = new StreamEscapedWriter(filename, false))
            {
                sw.WriteLine("/*************************************************************");
                sw.WriteLine("** Class generated by ObraLia, Version " + _codetriggerVersion);
                sw.WriteLine("** This class was generated on " + DateTime.Now.ToString());
                sw.WriteLine("**************************************************************/");
                sw.WriteLine("");
                sw.WriteLine("using System;");
                sw.WriteLine("");

                sw.WriteLine("namespace {0}.Interfaces", oracleSql1DataSource.DAOPreferences.ClassNamespace);
                sw.WriteLine("{");
                sw.WriteLine("\tpublic partial interface I{0}_BaseData", oracleSql1DataSource.TrimmedDataSourceName);
                sw.WriteLine("\t{");
				sw.WriteLine("\t\tI" + oracleSql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider ConnectionProvider\t{\tset;\t}");
                sw.WriteLine("\t}");
                sw.WriteLine("}");
                sw.Close();
            }
            arrNewProjectIncludeCompileFiles.Add(filename);
        }

        /// <summary>
        /// Writes the base class of every generated data class. It holds the connection provider
        /// used by instance methods, and builds a fresh static connection for static methods. It
        /// also provides the Oracle value helpers, the criteria-to-SQL helpers, and, depending on
        /// settings, logging and exception hooks that the generated method bodies call.
        /// </summary>
        private void WriteImplementationBaseDataClass(OracleSQL1_DataSourceController oracleSql1DataSource
                                        , ref List<string> arrNewProjectIncludeCompileFiles)
        {
            var impFolder = oracleSql1DataSource.DAOPreferences.ImplementationFolder;
            var filename = impFolder + oracleSql1DataSource.TrimmedDataSourceName + "_BaseData.cs";
            var interfacePrefix = oracleSql1DataSource.GeneralSettings.GenerateInterfaceDefinitions ? "I" : "";

            using (StreamEscapedWriter sw = new StreamEscapedWriter(filename, false))
            {
                sw.WriteLine("/*************************************************************");
                sw.WriteLine("** Class generated by ObraLia, Version " + _codetriggerVersion);
                sw.WriteLine("** This class was generated on " + DateTime.Now.ToString());
                sw.WriteLine("**************************************************************/");
                sw.WriteLine("");
                sw.WriteLine("using System;");
                sw.WriteLine("using System.Configuration;");
                sw.WriteLine("using Oracle.DataAccess.Types;");
                sw.WriteLine("using Oracle.DataAccess.Client;");
                sw.WriteLine("using System.Collections.Generic;");
                sw.WriteLine("using System.Runtime.CompilerServices;");
                sw.WriteLine("using {0}.Interfaces;", oracleSql1DataSource.DAOPreferences.ClassNamespace);
                sw.WriteLine("");
                sw.WriteLine("namespace {0}", oracleSql1DataSource.DAOPreferences.ClassNamespace);
                sw.WriteLine("{");
                sw.WriteLine("\tpublic partial class {0}_BaseData : IDisposable{1}", oracleSql1DataSource.TrimmedDataSourceName, oracleSql1DataSource.GeneralSettings.GenerateInterfaceDefinitions ? ", " + interfacePrefix + oracleSql1DataSource.TrimmedDataSourceName + "_BaseData" : "");
                sw.WriteLine("\t{");
                sw.WriteLine("\t\t#region members");
                // The field type carries the interface prefix, so with interface generation on,
                // any implementation of the provider interface can be injected.
                sw.WriteLine("\t\tprotected {0}{1}_TxConnectionProvider _connectionProvider;", interfacePrefix, oracleSql1DataSource.TrimmedDataSourceName);
                sw.WriteLine("\t\tstatic string _staticConnectionString;");
                sw.WriteLine("\t\tbool _isDisposed = false;");
                sw.WriteLine("\t\t#endregion");
                sw.WriteLine("");
                sw.WriteLine("\t\t#region initialisation");
                sw.WriteLine("\t\tpublic {0}_BaseData()", oracleSql1DataSource.TrimmedDataSourceName);
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tInit();");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");

                sw.WriteLine("\t\tprivate void Init()");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t}");
                sw.WriteLine("\t\t#endregion");

				sw.WriteLine("");
                sw.WriteLine("\t\t#region connection support");
                // Setter only. Null is refused, so an object that has been given a provider keeps
                // a non-null one until Dispose clears it.
                sw.WriteLine("\t\tpublic virtual {0}{1}_TxConnectionProvider ConnectionProvider", interfacePrefix, oracleSql1DataSource.TrimmedDataSourceName);
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tset");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif(value == null)");
                sw.WriteLine("\t\t\t\t\tthrow new Exception(\"Connection provider cannot be null\");");
                sw.WriteLine("\t\t\t\t");
                sw.WriteLine("\t\t\t\t_connectionProvider = value;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");

                // A new, unopened connection is returned on every read, and the caller owns it;
                // generated static methods open it and close it in their finally block.
                sw.WriteLine("\t\tpublic static OracleConnection StaticSqlConnection");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tget");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tOracleConnection staticConnection = new OracleConnection();");
                sw.WriteLine("\t\t\t\tstaticConnection.ConnectionString = StaticConnectionString;");
                sw.WriteLine("\t\t\t\treturn staticConnection;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t}");
                sw.WriteLine("\t\t");
                sw.WriteLine("\t\tpublic static string StaticConnectionString");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tset { _staticConnectionString = value; }");
                sw.WriteLine("\t\t\tget");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif (!string.IsNullOrEmpty(_staticConnectionString))");
                sw.WriteLine("\t\t\t\t\treturn _staticConnectionString;");
                sw.WriteLine("\t\t\t\t");
                sw.WriteLine("\t\t\t\treturn " + oracleSql1DataSource.TrimmedDataSourceName + "_ConfigWrapper.GetConnectionString(\"" + oracleSql1DataSource.DataSourceID + "\");");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t}");
                sw.WriteLine("\t\t#endregion");
                sw.WriteLine("");

                sw.WriteLine("\t\t#region disposable interface support");
                sw.WriteLine("\t\tpublic void Dispose()");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tDispose(true);");
                sw.WriteLine("\t\t\tGC.SuppressFinalize(this);");
                sw.WriteLine("\t\t}");
                sw.WriteLine("");

                // Disposing a data object also disposes its connection provider. A provider shared
                // by several data objects is therefore closed by the first one disposed. The cast
                // is needed because the provider interface type does not itself declare Dispose.
                sw.WriteLine("\t\tprotected virtual void Dispose(bool isDisposing)");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tif(!_isDisposed)");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif(isDisposing)");
                sw.WriteLine("\t\t\t\t{");
                sw.WriteLine("\t\t\t\t\tif(_connectionProvider != null)");
                sw.WriteLine("\t\t\t\t\t{");
                sw.WriteLine("\t\t\t\t\t\t((IDisposable)_connectionProvider).Dispose();");
                sw.WriteLine("\t\t\t\t\t\t_connectionProvider = null;");
                sw.WriteLine("\t\t\t\t\t}");
                sw.WriteLine("\t\t\t\t}");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\t_isDisposed = true;");
                sw.WriteLine("\t\t}");
                sw.WriteLine("\t\t#endregion");
                sw.WriteLine("");
                
                sw.WriteLine("\t\t#region oracle parameter helpers");
				// Turns a row value into a boolean by casting it to short and testing it against
				// zero; a null reference gives false. It is used for fields whose C# type is
				// object.
				sw.WriteLine("\t\tprotected static object BoxRowValue(object value, string entityName, string fieldName)");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\t//write any necessary conversion code");
                sw.WriteLine("\t\t\t//for eg change up from NUMBER(1) to boolean if required");
				sw.WriteLine("\t\t\treturn (object)(value != null ? ((short)value != 0) : default(bool));");
				sw.WriteLine("\t\t}");
				sw.WriteLine("");

				// Converts an Oracle output parameter value into a plain .NET value. Each Oracle
				// type is checked in turn: a null Oracle value gives null, and a non-null value is
				// cast to the matching .NET type. Any other type is returned unchanged.
				sw.WriteLine("\t\tprotected virtual object UnboxOracleParam(OracleParameter oracleParam, string entityName)");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\tobject outParam = oracleParam.Value;");
				sw.WriteLine("\t\t\tType t = outParam.GetType();");
				sw.WriteLine("\t\t\t");
				sw.WriteLine("\t\t\t//write any necessary conversion code");
                sw.WriteLine("\t\t\t//for eg change up from NUMBER(1) to boolean if required");
                // NUMBER(1,0) parameters, precision 1 and scale 0, become booleans: 0 gives false,
                // any other value true, and a null value false.
                sw.WriteLine("\t\t\tif ((t == typeof(OracleDecimal)) && (oracleParam.Precision == 1) && (oracleParam.Scale == 0))");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\treturn (object)(!((OracleDecimal)outParam).IsNull ? (((OracleDecimal)outParam).Value != 0) : default(bool));");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\telse if (t == typeof(OracleDecimal))");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif (!((OracleDecimal)outParam).IsNull)");
                sw.WriteLine("\t\t\t\t\treturn (decimal)((OracleDecimal)outParam).Value;");
                sw.WriteLine("\t\t\t\telse");
                sw.WriteLine("\t\t\t\t\treturn null;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\telse if (t == typeof(OracleString))");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif (!((OracleString)outParam).IsNull)");
                sw.WriteLine("\t\t\t\t\treturn (string)((OracleString)outParam).Value;");
                sw.WriteLine("\t\t\t\telse");
                sw.WriteLine("\t\t\t\t\treturn null;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\telse if (t == typeof(OracleIntervalYM))");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif (!((OracleIntervalYM)outParam).IsNull)");
                sw.WriteLine("\t\t\t\t\treturn (Int64)((OracleIntervalYM)outParam).Value;");
                sw.WriteLine("\t\t\t\telse");
                sw.WriteLine("\t\t\t\t\treturn null;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\telse if (t == typeof(OracleIntervalDS))");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif (!((OracleIntervalDS)outParam).IsNull)");
                sw.WriteLine("\t\t\t\t\treturn (TimeSpan)((OracleIntervalDS)outParam).Value;");
                sw.WriteLine("\t\t\t\telse");
                sw.WriteLine("\t\t\t\t\treturn null;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\telse if (t == typeof(OracleBinary))");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif (!((OracleBinary)outParam).IsNull)");
                sw.WriteLine("\t\t\t\t\treturn (byte[])((OracleBinary)outParam).Value;");
                sw.WriteLine("\t\t\t\telse");
                sw.WriteLine("\t\t\t\t\treturn null;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\telse if (t == typeof(OracleDate))");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif (!((OracleDate)outParam).IsNull)");
                sw.WriteLine("\t\t\t\t\treturn (DateTime)((OracleDate)outParam).Value;");
                sw.WriteLine("\t\t\t\telse");
                sw.WriteLine("\t\t\t\t\treturn null;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\telse if (t == typeof(OracleTimeStamp))");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif (!((OracleTimeStamp)outParam).IsNull)");
                sw.WriteLine("\t\t\t\t\treturn (DateTime)((OracleTimeStamp)outParam).Value;");
                sw.WriteLine("\t\t\t\telse");
                sw.WriteLine("\t\t\t\t\treturn null;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\telse if (t == typeof(OracleBlob))");
                sw.WriteLine("\t\t\t{");
                sw.WriteLine("\t\t\t\tif (!((OracleBlob)outParam).IsNull)");
                sw.WriteLine("\t\t\t\t\treturn (byte[])((OracleBlob)outParam).Value;");
                sw.WriteLine("\t\t\t\telse");
                sw.WriteLine("\t\t\t\t\treturn null;");
                sw.WriteLine("\t\t\t}");
                sw.WriteLine("\t\t\treturn outParam;");
                sw.WriteLine("\t\t}");
				sw.WriteLine("\t\t#endregion");
				sw.WriteLine("");

				sw.WriteLine("\t\t#region criteria api support");
				// Joins the SQL of each projection with ', '. A null or empty list gives an empty
				// string, which UpdateFieldProjections treats as 'keep the default field list'.
				sw.WriteLine("\t\tprotected static string GetProjections(IList<IDataProjection> dataProjection)");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\tstring ret = \"\";");
				sw.WriteLine("\t\t\tif (dataProjection != null)");
				sw.WriteLine("\t\t\t{");
				sw.WriteLine("\t\t\t\tforeach (var projection in dataProjection)");
				sw.WriteLine("\t\t\t\t{");
				sw.WriteLine("\t\t\t\t\tif (ret != \"\") ret += \", \";");
				sw.WriteLine("\t\t\t\t\t\tret += projection.ToSql();");
				sw.WriteLine("\t\t\t\t}");
				sw.WriteLine("\t\t\t}");
				sw.WriteLine("\t\t\treturn ret;");
				sw.WriteLine("\t\t}");
				sw.WriteLine("");

				// Joins criteria with ' AND ' and adds no keyword. Example: two criteria give "A =
				// '1' AND B = '2'", and a null list gives an empty string.
				sw.WriteLine("\t\tpublic static string GetSelectionCriteria(IList<IDataCriterion> dataCriteria)");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\tstring ret = \"\";");
				sw.WriteLine("\t\t\tif(dataCriteria != null)");
				sw.WriteLine("\t\t\t{");
				sw.WriteLine("\t\t\t\tforeach (var criterion in dataCriteria)");
				sw.WriteLine("\t\t\t\t{");
				sw.WriteLine("\t\t\t\t\tif (ret != \"\") ret += \" AND \";");
				sw.WriteLine("\t\t\t\t\tret += criterion.ToSql();");
				sw.WriteLine("\t\t\t\t}");
				sw.WriteLine("\t\t\t}");
				sw.WriteLine("\t\t\treturn ret;");
				sw.WriteLine("\t\t}");
				sw.WriteLine("");

				sw.WriteLine("\t\tpublic static string GetSelectionOrder(IList<IDataOrderBy> dataOrder)");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\tstring retorder = \"\";");
				sw.WriteLine("\t\t\tif(dataOrder != null)");
				sw.WriteLine("\t\t\t{");
				sw.WriteLine("\t\t\t\tforeach (var order in dataOrder)");
				sw.WriteLine("\t\t\t\t{");
				sw.WriteLine("\t\t\t\t\tif (retorder != \"\") retorder += \", \";");
				sw.WriteLine("\t\t\t\t\tretorder += order.ToSql();");
				sw.WriteLine("\t\t\t\t}");
				sw.WriteLine("\t\t\t}");
				sw.WriteLine("\t\t\treturn retorder;");
				sw.WriteLine("\t\t}");
				sw.WriteLine("");

				sw.WriteLine("\t\tpublic static string GetSelectionSkip(IDataSkip dataSkip)");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\tstring retskip = \"\";");
				sw.WriteLine("\t\t\tif (dataSkip != null)");
				sw.WriteLine("\t\t\t\tretskip = \" \" + dataSkip.ToSql();");
				sw.WriteLine("\t\t\treturn retskip;");
				sw.WriteLine("\t\t}");
				sw.WriteLine("");

				sw.WriteLine("\t\tpublic static string GetSelectionTake(IDataTake dataTake)");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\tstring rettake = \"\";");
				sw.WriteLine("\t\t\tif (dataTake != null)");
				sw.WriteLine("\t\t\t\trettake = \" \" + dataTake.ToSql();");
				sw.WriteLine("\t\t\treturn rettake;");
				sw.WriteLine("\t\t}");
				sw.WriteLine("");

				// Replaces the span from ##STARTFIELDS## to the end of ##ENDFIELDS## with the
				// projections. The 13 is the length of '##ENDFIELDS##', so the end marker is
				// included in the replaced text. If either marker is missing, the query is
				// returned unchanged. With no projections, only the markers are removed, keeping
				// the fields between them.
				sw.WriteLine("\t\tprotected static string UpdateFieldProjections(string query, string projections)");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\tstring fieldsStartMarker = \"##STARTFIELDS##\";");
				sw.WriteLine("\t\t\tstring fieldsEndMarker = \"##ENDFIELDS##\";");
				sw.WriteLine("\t\t\tint fPosStart = query.IndexOf(fieldsStartMarker);");
				sw.WriteLine("\t\t\tint fPosEnd = query.IndexOf(fieldsEndMarker);");
				sw.WriteLine("\t\t\tif ((fPosStart < 0) || (fPosEnd < 0))");
				sw.WriteLine("\t\t\t\treturn query;");
				sw.WriteLine("\t\t\telse if(string.IsNullOrEmpty(projections))");
				sw.WriteLine("\t\t\t{");
				sw.WriteLine("\t\t\t\tquery = query.Replace(fieldsStartMarker, \"\");");
				sw.WriteLine("\t\t\t\tquery = query.Replace(fieldsEndMarker, \"\");");
				sw.WriteLine("\t\t\t}");
				sw.WriteLine("\t\t\telse");
				sw.WriteLine("\t\t\t{");
				sw.WriteLine("\t\t\t\tstring fieldsSubString = query.Substring(fPosStart, (fPosEnd - fPosStart + 13));");
				sw.WriteLine("\t\t\t\tquery = query.Replace(fieldsSubString, projections);");
				sw.WriteLine("\t\t\t}");
				sw.WriteLine("\t\treturn query;");
				sw.WriteLine("\t\t}");
				sw.WriteLine("");

				sw.WriteLine("\t\tpublic static string GetSelectionCriteria(string query, IList<IDataProjection> dataProjection, IList<IDataCriterion> dataCriteria, IList<IDataOrderBy> dataOrder)");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\treturn GetSelectionCriteria(query, dataProjection, dataCriteria, dataOrder, null, null);");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t\t\t");

				// Builds the full query from a template. Example: criteria "A = '1'", order 'X
				// ASC' and a take of 10 replace ##CRITERIA## with " WHERE A = '1' ORDER BY X ASC
				// FETCH NEXT 10 ROWS ONLY ". Empty criteria drop the WHERE, and an empty order
				// drops the ORDER BY.
				sw.WriteLine("\t\tpublic static string GetSelectionCriteria(string query, IList<IDataProjection> dataProjection, IList<IDataCriterion> dataCriteria, IList<IDataOrderBy> dataOrder, IDataSkip dataSkip, IDataTake dataTake)");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\tstring projections = \"\";");
				sw.WriteLine("\t\t\tprojections = GetProjections(dataProjection);");
				sw.WriteLine("\t\t\tquery = UpdateFieldProjections(query, projections);");
				sw.WriteLine("");
				sw.WriteLine("\t\t\tstring ret = GetSelectionCriteria(dataCriteria);");
				sw.WriteLine("\t\t\tret = (ret != \"\") ? \" WHERE \" + ret : \"\";");
				sw.WriteLine("\t\t\t");
				sw.WriteLine("\t\t\tstring retorder = GetSelectionOrder(dataOrder);");
				sw.WriteLine("\t\t\tretorder = (retorder != \"\") ? \" ORDER BY \" + retorder : \"\";");
				sw.WriteLine("\t\t\t");
				sw.WriteLine("\t\t\tstring retskip = GetSelectionSkip(dataSkip);");
				sw.WriteLine("\t\t\tstring rettake = GetSelectionTake(dataTake);");
				// Skip and take are appended after the ORDER BY, so they are rejected when no
				// order is given.
				sw.WriteLine("\t\t\tif ((retorder == \"\") && ((rettake != \"\") || (retskip != \"\")))");
				sw.WriteLine("\t\t\t\tthrow new Exception(\"Invalid query: Using 'Take' or 'Skip' requires an OrderBy clause\");");
				sw.WriteLine("\t\t\t");
				sw.WriteLine("\t\t\tretorder += (retskip + rettake);");
				sw.WriteLine("\t\t\tret = ret + retorder;");
				sw.WriteLine("\t\t\tquery = query.Replace(\"##CRITERIA##\", ret);");
				sw.WriteLine("\t\t\treturn query;");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t\t#endregion");

				// The Log* members are partial methods. When no other part of the class implements
				// them, the compiler removes their calls. CallerMemberName fills memberName with
				// the name of the generated method that called Doing, Done or Failed.
				if (oracleSql1DataSource.GeneralSettings.GenerateLoggingSupport)
				{
					sw.WriteLine("\t\t");
					sw.WriteLine("\t\t#region logging support");
					sw.WriteLine("\t\tstatic partial void LogDoing(object o, string memberName);");
					sw.WriteLine("\t\tstatic partial void LogDone(object o, string memberName);");
					sw.WriteLine("\t\tstatic partial void LogFailed(object o, Exception ex, string memberName);");
					sw.WriteLine("\t\t");
					sw.WriteLine("\t\tstatic protected void Doing(object o, [CallerMemberName] string memberName = \"\")");
					sw.WriteLine("\t\t{");
					sw.WriteLine("\t\t\tLogDoing(o, memberName);");
					sw.WriteLine("\t\t}");
					sw.WriteLine("\t\t");
					sw.WriteLine("\t\tstatic protected void Done(object o, [CallerMemberName] string memberName = \"\")");
					sw.WriteLine("\t\t{");
					sw.WriteLine("\t\t\tLogDone(o, memberName);");
					sw.WriteLine("\t\t}");
					sw.WriteLine("\t\t");
					sw.WriteLine("\t\tstatic protected void Failed(object o, Exception ex, [CallerMemberName] string memberName = \"\")");
					sw.WriteLine("\t\t{");
					sw.WriteLine("\t\t\tLogFailed(o, ex, memberName);");
					sw.WriteLine("\t\t}");
					sw.WriteLine("\t\t#endregion");
				}

				// Same partial-method scheme as logging. Handle is what the generated catch blocks
				// call before returning -1 or null instead of rethrowing.
				if (oracleSql1DataSource.GeneralSettings.GenerateExceptionHandlingSupport)
				{
					sw.WriteLine("\t\t");
					sw.WriteLine("\t\t#region exception handling support");
					sw.WriteLine("\t\tstatic partial void HandleException(object o, Exception ex, string memberName);");
					sw.WriteLine("\t\t");
					sw.WriteLine("\t\tstatic protected void Handle(object o, Exception ex, [CallerMemberName] string memberName = \"\")");
					sw.WriteLine("\t\t{");
					sw.WriteLine("\t\t\tHandleException(o, ex, memberName);");
					sw.WriteLine("\t\t}");
					sw.WriteLine("\t\t#endregion");
				}
				sw.WriteLine("\t}");
                sw.WriteLine("}");
                sw.Close();
            }
            arrNewProjectIncludeCompileFiles.Add(filename);
        }

        #endregion

        #region criteria api implementation

		/// <summary>
		/// Writes the five criteria interfaces, each exposing ToSql. IDataProjection also exposes
		/// the Member name that the projection dictionary uses as its key.
		/// </summary>
		protected void WriteBaseDataCriteriaClassInterface(OracleSQL1_DataSourceController oracleSql1DataSource, ref List<string> arrNewProjectIncludeCompileFiles)
		{
			var intFolder = oracleSql1DataSource.DAOPreferences.InterfaceFolder;
			var filename = intFolder + "IDataCriterion.cs";
			using (StreamEscapedWriter sw = new StreamEscapedWriter(filename, false))
			{
				sw.WriteLine("/*************************************************************");
				sw.WriteLine("** Class generated by ObraLia, Version " + _codetriggerVersion);
				sw.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				sw.WriteLine("**************************************************************/");
				sw.WriteLine("");
				sw.WriteLine("using System;");
				sw.WriteLine("");
				sw.WriteLine("namespace {0}.Interfaces", oracleSql1DataSource.DAOPreferences.ClassNamespace);
				sw.WriteLine("{");
				sw.WriteLine("\tpublic interface IDataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tstring ToSql();");
				sw.WriteLine("\t}");
                sw.WriteLine("");
                sw.WriteLine("\tpublic interface IDataOrderBy");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tstring ToSql();");
				sw.WriteLine("\t}");
                sw.WriteLine("");
                sw.WriteLine("\tpublic interface IDataSkip");
                sw.WriteLine("\t{");
                sw.WriteLine("\t\tstring ToSql();");
                sw.WriteLine("\t}");
                sw.WriteLine("");
                sw.WriteLine("\tpublic interface IDataTake");
                sw.WriteLine("\t{");
                sw.WriteLine("\t\tstring ToSql();");
                sw.WriteLine("\t}");
                sw.WriteLine("");
                sw.WriteLine("\tpublic interface IDataProjection");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tstring Member { get; set; }");
				sw.WriteLine("\t\tstring ToSql();");
				sw.WriteLine("\t}");
                sw.WriteLine("");
                sw.WriteLine("}");
				sw.Close();
			}
			arrNewProjectIncludeCompileFiles.Add(filename);
		}

		/// <summary>
		/// Writes the concrete criteria types. Each ToSql builds one SQL fragment from a property
		/// name and a value. The value goes through Formatter when one is set, and otherwise
		/// through ToString. Most comparisons wrap the value in single quotes and double any quote
		/// inside it.
		/// </summary>
		protected void WriteBaseDataCriteriaClass(OracleSQL1_DataSourceController oracleSql1DataSource
									, ref List<string> arrNewProjectIncludeCompileFiles)
        {
			var impFolder = oracleSql1DataSource.DAOPreferences.ImplementationFolder;
			var filename = impFolder + "DataCriterion.cs";
			using (StreamEscapedWriter sw = new StreamEscapedWriter(filename, false))
			{
				sw.WriteLine("/*************************************************************");
				sw.WriteLine("** Class generated by ObraLia, Version " + _codetriggerVersion);
				sw.WriteLine("** This class was generated on " + DateTime.Now.ToString());
				sw.WriteLine("**************************************************************/");
				sw.WriteLine("");
				sw.WriteLine("using System;");
				sw.WriteLine("using System.Data;");
				sw.WriteLine("using System.Data.SqlTypes;");
				sw.WriteLine("using System.Data.SqlClient;");
				sw.WriteLine("using System.Configuration;");
				sw.WriteLine("using System.Collections.Generic;");
				sw.WriteLine("using {0}.Interfaces;", oracleSql1DataSource.DAOPreferences.ClassNamespace);
				sw.WriteLine("");
				sw.WriteLine("namespace {0}", oracleSql1DataSource.DAOPreferences.ClassNamespace);
				sw.WriteLine("{");
				sw.WriteLine("\tpublic partial class DataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic virtual string PropertyName { get; set; }");
				sw.WriteLine("\t\tpublic virtual object PropertyValue { get; set; }");
                sw.WriteLine("\t\tpublic virtual Func<object, string> Formatter { get; set; }");
                sw.WriteLine("\t}");
				sw.WriteLine("");
				sw.WriteLine("\tpublic partial class DataDuplexCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic virtual string PropertyName { get; set; }");
				sw.WriteLine("\t\tpublic virtual object PropertyValue1 { get; set; }");
                sw.WriteLine("\t\tpublic virtual object PropertyValue2 { get; set; }");
                sw.WriteLine("\t\tpublic virtual Func<object, string> Formatter { get; set; }");
                sw.WriteLine("\t}");
				sw.WriteLine("");
				sw.WriteLine("\tpublic partial class DataMultiCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic virtual List<IDataCriterion> List { get; set; }");
				sw.WriteLine("\t}");
				sw.WriteLine("");
				// Example: PropertyName 'NAME' and value "it's" give "NAME = 'it''s'". The quote
				// doubling keeps the value inside one SQL string literal.
				sw.WriteLine("\tpublic class DataCriterionEq : DataCriterion, IDataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic string ToSql()");
				sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
                sw.WriteLine("\t\t\treturn \"\" + PropertyName + \" = '\" + propValue.Replace(\"'\", \"''\") + \"'\";");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t}");
				sw.WriteLine("");
				sw.WriteLine("\tpublic class DataCriterionNotEq : DataCriterion, IDataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic string ToSql()");
				sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
                sw.WriteLine("\t\t\treturn \"\" + PropertyName + \" != '\" + propValue.Replace(\"'\", \"''\") + \"'\";");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t}");
				sw.WriteLine("");
				sw.WriteLine("\tpublic class DataCriterionLt : DataCriterion, IDataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic string ToSql()");
				sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
                sw.WriteLine("\t\t\treturn \"\" + PropertyName + \" < '\" + propValue.Replace(\"'\", \"''\") + \"'\";");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t}");
				sw.WriteLine("");
				sw.WriteLine("\tpublic class DataCriterionLte : DataCriterion, IDataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic string ToSql()");
				sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
                sw.WriteLine("\t\t\treturn \"\" + PropertyName + \" <= '\" + propValue.Replace(\"'\", \"''\") + \"'\";");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t}");
				sw.WriteLine("");
				sw.WriteLine("\tpublic class DataCriterionGt : DataCriterion, IDataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic string ToSql()");
				sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
                sw.WriteLine("\t\t\treturn \"\" + PropertyName + \" > '\" + propValue.Replace(\"'\", \"''\") + \"'\";");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t}");
				sw.WriteLine("");
				sw.WriteLine("\tpublic class DataCriterionGte : DataCriterion, IDataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic string ToSql()");
				sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
                sw.WriteLine("\t\t\treturn \"\" + PropertyName + \" >= '\" + propValue.Replace(\"'\", \"''\") + \"'\";");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t}");
				sw.WriteLine("");
				// Embeds the value as is, with no quoting or escaping, so the caller supplies a
				// complete subquery, e.g. 'ID IN (SELECT ID FROM T)'.
				sw.WriteLine("\tpublic partial class DataCriterionInSqlSubQuery : DataCriterion, IDataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic virtual string ToSql()");
				sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tstring quote = \"\";");
                sw.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
                sw.WriteLine("\t\t\treturn \"\" + PropertyName + \" IN (\" + quote + propValue + quote + \")\";");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t}");
				sw.WriteLine("");
				// Single quotes are doubled first, and double quotes are then turned into single
				// quotes, so callers mark list items with double quotes. Example: the value
				// "a","b" gives "COL IN ('a','b')".
				sw.WriteLine("\tpublic class DataCriterionIn : DataCriterion, IDataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic string ToSql()");
				sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tstring quote = \"\";");
                sw.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
                sw.WriteLine("\t\t\tpropValue = propValue.Replace(\"'\", \"''\").Replace(\"\\\"\", \"'\");");
                sw.WriteLine("\t\t\treturn \"\" + PropertyName + \" IN (\" + quote + propValue + quote + \")\";");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t}");
				sw.WriteLine("");
				sw.WriteLine("\tpublic class DataCriterionNull : DataCriterion, IDataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic string ToSql()");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\treturn \"\" + PropertyName + \" IS NULL\";");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t}");
				sw.WriteLine("");
				sw.WriteLine("\tpublic class DataCriterionNotNull : DataCriterion, IDataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic string ToSql()");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\treturn \"\" + PropertyName + \" IS NOT NULL\";");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t}");
				sw.WriteLine("");
				// Adds % on both sides when the value has none, and strips one leading and one
				// trailing single quote before escaping. Example: 'abc' gives "NAME LIKE '%abc%'",
				// while 'ab%' stays "NAME LIKE 'ab%'".
				sw.WriteLine("\tpublic class DataCriterionLike : DataCriterion, IDataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic string ToSql()");
				sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tstring quote = \"\";");
                sw.WriteLine("\t\t\tstring propValue = Formatter != null ? Formatter(PropertyValue) : PropertyValue.ToString();");
                sw.WriteLine("\t\t\tif ((propValue != null) && !propValue.Contains(\"%\")) quote = \"%\";");
                sw.WriteLine("\t\t\tif (propValue.StartsWith(\"'\")) propValue = propValue.Substring(1, propValue.Length - 1);");
                sw.WriteLine("\t\t\tif (propValue.EndsWith(\"'\")) propValue = propValue.Substring(0, propValue.Length - 1);");
                sw.WriteLine("\t\t\treturn \"\" + PropertyName + \" LIKE '\" + quote + propValue.Replace(\"'\", \"''\") + quote + \"'\";");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t}");
				sw.WriteLine("");
				// Joins the listed criteria with ' OR '. An empty list gives an empty string.
				sw.WriteLine("\tpublic class DataCriterionOr : DataMultiCriterion, IDataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic string ToSql()");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\tstring ret = \"\";");
				sw.WriteLine("\t\t\tforeach(var condition in List)");
				sw.WriteLine("\t\t\t{");
				sw.WriteLine("\t\t\t\tret += (ret == \"\") ? \"\" : \" OR \";");
				sw.WriteLine("\t\t\t\tret += condition.ToSql();");
				sw.WriteLine("\t\t\t}");
				sw.WriteLine("\t\t\treturn ret;");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t}");
				sw.WriteLine("");
				// Both bounds are inclusive. Example: values 1 and 5 give "AGE >= '1' AND AGE <=
				// '5'".
				sw.WriteLine("\tpublic class DataCriterionBetween : DataDuplexCriterion, IDataCriterion");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic string ToSql()");
				sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tstring propValue1 = Formatter != null ? Formatter(PropertyValue1) : PropertyValue1.ToString();");
                sw.WriteLine("\t\t\tstring propValue2 = Formatter != null ? Formatter(PropertyValue2) : PropertyValue2.ToString();");
                sw.WriteLine("\t\t\treturn \"\" + PropertyName + \" >= '\" + propValue1.Replace(\"'\", \"''\") + \"' AND \" + PropertyName + \" <= '\" + propValue2.Replace(\"'\", \"''\") + \"'\";");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t}");
				sw.WriteLine("");
				// ToSql writes the property name, a space, then the direction, e.g. 'NAME DESC'.
				// The direction text is used exactly as given.
				sw.WriteLine("\tpublic class DataOrderBy : IDataOrderBy");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tprotected string _propertyName;");
				sw.WriteLine("\t\tprotected string _direction;");
				sw.WriteLine("\t\tpublic DataOrderBy() { }");
				sw.WriteLine("\t\tpublic DataOrderBy(string propertyName, string direction)");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\t_propertyName = propertyName;");
				sw.WriteLine("\t\t\t_direction = direction;");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t\tpublic virtual string ToSql()");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\treturn \"\" + PropertyName + \" \" + Direction;");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t\tpublic virtual string PropertyName");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\tget { return _propertyName; }");
				sw.WriteLine("\t\t\tset { _propertyName = value; }");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t\tpublic virtual string Direction");
				sw.WriteLine("\t\t{");
				sw.WriteLine("\t\t\tget { return _direction; }");
				sw.WriteLine("\t\t\tset { _direction = value; }");
				sw.WriteLine("\t\t}");
				sw.WriteLine("\t}");
                sw.WriteLine("");
                // OFFSET and FETCH are only emitted when the target server version macro is above
                // 11. For older servers, the generated Skip and Take ToSql methods throw
                // NotImplementedException when called.
                bool serverVersionOK = false;
                if (((OracleSQL1FieldTypeConverter)oracleSql1DataSource.FieldTypeConverter).ServerVersionMacro > 11) { serverVersionOK = true; }
                sw.WriteLine("\tpublic class DataSkip : IDataSkip");
                sw.WriteLine("\t{");
                sw.WriteLine("\t\tprotected int _val;");
                sw.WriteLine("\t\tpublic DataSkip() { }");
                sw.WriteLine("\t\tpublic DataSkip(int val) {\t_val = val;\t}");
                sw.WriteLine("\t\tpublic virtual string ToSql()");
                sw.WriteLine("\t\t{");
                if (!serverVersionOK)
                {
                    sw.WriteLine("\t\t\tthrow new NotImplementedException(\"This code was generated against Oracle Server version < 12 \"");
                    sw.WriteLine("\t\t\t\t+ \"CriteriaApi 'Skip' and 'Take' functionality only available for Oracle Server version 12+ \");");
                }
                else
                {
                    sw.WriteLine("\t\t\treturn \"OFFSET \" + _val.ToString() + \" ROWS\";");
                }
                sw.WriteLine("\t\t}");

                sw.WriteLine("\t\tpublic virtual int Value");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tget { return _val; }");
                sw.WriteLine("\t\t\tset { _val = value; }");
                sw.WriteLine("\t\t}");
                sw.WriteLine("\t}");
                sw.WriteLine("");
                sw.WriteLine("\tpublic class DataTake : IDataTake");
                sw.WriteLine("\t{");
                sw.WriteLine("\t\tprotected int _val;");
                sw.WriteLine("\t\tpublic DataTake() { }");
                sw.WriteLine("\t\tpublic DataTake(int val) {\t_val = val;\t}");
                sw.WriteLine("\t\tpublic virtual string ToSql()");
                sw.WriteLine("\t\t{");
                if (!serverVersionOK)
                {
                    sw.WriteLine("\t\t\tthrow new NotImplementedException(\"This code was generated against Oracle Server version < 12 \"");
                    sw.WriteLine("\t\t\t\t+ \"CriteriaApi 'Skip' and 'Take' functionality only available for Oracle Server version 12+ \");");
                }
                else
                {
                    sw.WriteLine("\t\t\treturn \"FETCH NEXT \" + _val.ToString() + \" ROWS ONLY \";");
                }
                sw.WriteLine("\t\t}");

                sw.WriteLine("\t\tpublic virtual int Value");
                sw.WriteLine("\t\t{");
                sw.WriteLine("\t\t\tget { return _val; }");
                sw.WriteLine("\t\t\tset { _val = value; }");
                sw.WriteLine("\t\t}");
                sw.WriteLine("\t}");
                sw.WriteLine("");
                // ToSql returns the member name alone, so a projection selects the column whose
                // name matches Member.
                sw.WriteLine("\tpublic partial class DataProjection : IDataProjection");
				sw.WriteLine("\t{");
				sw.WriteLine("\t\tpublic virtual string Member { get; set; }");
				sw.WriteLine("\t\tpublic virtual string ToSql() {  return \"\" + Member + \"\"; }");
				sw.WriteLine("\t}");
                sw.WriteLine("");
                sw.WriteLine("}");
				sw.Close();
			}
			arrNewProjectIncludeCompileFiles.Add(filename);
		}

		#endregion
	}
}
