// CsWriterDataObjects_InlineSql.cs - Generates Data Object related files for CS

using System;
using System.Collections.Generic;

using ValtaTo.Interfaces;
using ValtaTo.DataSources;
using ValtaTo.DataSources.Common;
using ValtaTo.Common;
using ValtaTo.Enums;

namespace ValtaTo.CodeWriters.CS.MYSQL1
{
	/// <summary>
	/// Generates the C# data-layer files for a MYSQL1 data source: an optional interface and an
	/// implementation class for each business object. Each generated method runs text commands
	/// whose SQL is read from `InlineProcs` members rather than calling stored procedures.
	/// </summary>
	public sealed class CsWriterDataObjects_InlineSql : CsWriterDataObjects
	{
		/// <summary>
		/// The inline-SQL writer is handed to the base constructor. It is the type of writer that
		/// later appends the operation bodies to each implementation file.
		/// </summary>
		public CsWriterDataObjects_InlineSql(MYSQLSpWriter_InlineSql spWriter) : base(spWriter) { }
		protected override void WriteDataObjects(MYSQL1_DataSourceController mysql1DataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrNewProjectIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo, bool forceWriteReferenceObjects)
		{
			// The scope and interface settings are read once before the loop, so they apply alike
			// to every business object written in this call.
			bool blImplementationScope						= mysql1DataSource.DAOPreferences.ImplementationScope;
			bool blInterfaceScope							= mysql1DataSource.DAOPreferences.InterfaceScope;
			bool blGenerateInterfaceDefinitions				= mysql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;

			reportResultLineDelegate("Writing data layer classes/interfaces....\r\n");
			foreach(BusinessObject busObj in mysql1DataSource.BusinessObjectCollection)
			{
				// An object is written when it is selected, or when references are forced and the
				// referenced collection contains it. The cast lets `Contains` compare against the
				// collection's interface element type.
				if(busObj.DataObject.Selected || (forceWriteReferenceObjects && mysql1DataSource.ReferencedBusinessObjectCollection.Contains((IBusinessObject)busObj)))
				{
					reportResultLineDelegate(String.Format("Writing {0}.cs....", busObj.DataObject.ClassName));

					string strDataObjectFolder = mysql1DataSource.DAOPreferences.ImplementationFolder;
					string strInterfaceFolder = mysql1DataSource.DAOPreferences.InterfaceFolder;

					// Paths are built by plain concatenation, so the folder preferences must
					// already end in a separator. For example, folder `Dao\` and class `Customer`
					// give `Dao\Customer.cs` and `Dao\ICustomer.cs`.
					string strDataObjectFile = strDataObjectFolder + busObj.DataObject.ClassName + ".cs";
					string strInterfaceFile = strInterfaceFolder + "I" + busObj.DataObject.ClassName + ".cs";

					// The interface file is produced only when interface scope and
					// `GenerateInterfaceDefinitions` are both on. Either one alone writes nothing.
					if(blInterfaceScope)
					{
						if(blGenerateInterfaceDefinitions)
						{
							using(StreamEscapedWriter streamInterface = new StreamEscapedWriter(strInterfaceFile, false))
							{
								reportResultLineDelegate(String.Format("Writing I{0}.cs....\r\n", busObj.DataObject.ClassName));
								WriteDataObjectInterface(mysql1DataSource, busObj.DataObject, streamInterface, forceWriteReferenceObjects);
								arrNewProjectIncludeCompileFiles.Add(strInterfaceFile);
								streamInterface.Close();
							}
						}
					}

					if(blImplementationScope)
					{
						// The class body is written first and the operations second, into the same
						// stream. That order sets the layout of the generated file.
						using(StreamEscapedWriter stream = new StreamIndentedWriter(strDataObjectFile))
						{
							reportResultLineDelegate(String.Format("Writing {0}.cs....\r\n", busObj.DataObject.ClassName));
							WriteDataObject(mysql1DataSource, busObj.DataObject, stream, forceWriteReferenceObjects);
							_spWriter.WriteOperations(mysql1DataSource, (DataObject)busObj.DataObject, stream, forceWriteReferenceObjects);
							arrNewProjectIncludeCompileFiles.Add(strDataObjectFile);
							stream.Close();
						}
					}
				}
			}
			reportResultLineDelegate("Writing SQL procedures...\r\n");
			reportResultLineDelegate("Finished writing data layer classes/interfaces....\r\n");
			arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, String.Format("Refresh the '{0}' data layer project file list and include the newly generated data layer files in the project", mysql1DataSource.DataSourceName)));
		}
		/// <summary>
		/// Emits one C# method for an operation. The switch below sets flags that decide the
		/// signature, the connection source, the execute call, and how results are mapped back.
		/// </summary>
		protected override void WriteOp(MYSQL1_DataSourceController mysql1DataSource, IDataObjectOperation op, DataObject dataObject, StreamEscapedWriter streamW)
		{
			bool blDataProjection = false;
			bool blDataCriterion = false;
			string strDataCriterionCall = "";
			bool blUpdateOne = false;
			bool blInsertOne = false;
			string strDataCriterion = "";
			bool blEnableDataTableInOut = false;
			bool blEnableDomainObjectSupport = false;
			// When `blEnableOutput` is true the method is static and uses `StaticSqlConnection`.
			// When it is false the method is a virtual instance method on the class's
			// `_connectionProvider` and transaction.
			bool blEnableOutput = false;
			// When true, the method is static but takes the caller's connection provider as a
			// parameter, so it joins the caller's transaction.
			bool blDroppedTransactionSupport = false;

			
			// Support for Select Counts
			bool blEnableLongScalarOutput = false;
			
			string strBusinessObjectName		= dataObject.ClassName;
			string strPhysicalName				= dataObject.Entity.EntityName;
			// With interface definitions on, types read `ICustomer` instead of `Customer`.
			string strInterfacePrefix			= (mysql1DataSource.GeneralSettings.GenerateInterfaceDefinitions?"I":"");

			switch(op.OperationTypeCode)
			{
				// Update and insert leave `blEnableOutput` false. They become parameterless
				// virtual methods, but they still fill a DataTable so output fields can be copied
				// back onto the object.
				case OperationTypeCode.UpdateOneByPrimaryKey:
					blUpdateOne = true;
					break;
				case OperationTypeCode.InsertOne:
					blInsertOne = true;
					break;
				case OperationTypeCode.SelectAll:
				case OperationTypeCode.SelectAllByForeignKey:
					blEnableDataTableInOut = true;
					blEnableDomainObjectSupport = true;
					blEnableOutput = true;
					foreach(IEntityField entityField in op.InputFields)
					{
						// The separator is added only when text already exists. Two input fields
						// therefore give `type1 p1, type2 p2`, with no leading comma.
						strDataCriterion += (strDataCriterion==""?"":", ");
						strDataCriterion += entityField.CsDAOVariableDataType + " " + CsParameterName(entityField.FieldName);
					}
					break;
				case OperationTypeCode.DeleteAllByForeignKey:
					blDroppedTransactionSupport = true;
					blEnableDataTableInOut = false;
					blEnableDomainObjectSupport = false;
					blEnableOutput = true;
					// The connection provider always comes first here. For example, prefix `I` and
					// trimmed name `Shop` give `IShop_TxConnectionProvider connectionProvider`,
					// and each key field is then appended after `, `.
					strDataCriterion += strInterfacePrefix + mysql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider connectionProvider";
					foreach(IEntityField entityField in op.InputFields)
					{
						strDataCriterion += ", ";
						strDataCriterion += entityField.CsDAOVariableDataType + " " + CsParameterName(entityField.FieldName);
					}
					break;
				case OperationTypeCode.SelectOneByPrimaryKey:
				case OperationTypeCode.SelectOneByUniqueConstraint:
					blEnableDataTableInOut = true;
					blEnableDomainObjectSupport = false;
					blEnableOutput = true;
					foreach(IEntityField entityField in op.InputFields)
					{
						strDataCriterion += (strDataCriterion==""?"":", ");
						strDataCriterion += entityField.CsDAOVariableDataType + " " + CsParameterName(entityField.FieldName);
					}
					break;
				// Output is off, so this delete is a virtual instance method that runs on
				// `_connectionProvider` and calls `ExecuteNonQuery`.
				case OperationTypeCode.DeleteOneByUniqueConstraint:
					blDroppedTransactionSupport = false;
					blEnableDataTableInOut = false;
					blEnableDomainObjectSupport = false;
					blEnableOutput = false;
					foreach(IEntityField entityField in op.InputFields)
					{
						strDataCriterion += (strDataCriterion==""?"":", ");
						strDataCriterion += entityField.CsDAOVariableDataType + " " + CsParameterName(entityField.FieldName);
					}
					break;

				// Count operations take the same key parameters as their list counterparts, but
				// they return a scalar instead of filling a DataTable.
				case OperationTypeCode.SelectAllCount:
				case OperationTypeCode.SelectAllByForeignKeyCount:
					blEnableDataTableInOut = false;
					blEnableOutput = true;
					blEnableLongScalarOutput = true;
					foreach(IEntityField entityField in op.InputFields)
					{
						strDataCriterion += (strDataCriterion==""?"":", ");
						strDataCriterion += entityField.CsDAOVariableDataType + " " + CsParameterName(entityField.FieldName);
					}
					break;
				case OperationTypeCode.SelectAllBySearchFields:
					blEnableDataTableInOut = true;
					blEnableDomainObjectSupport = true;
					blEnableOutput = true;
					// Search operations take the whole object as their only parameter, for example
					// `ICustomer customer`.
					strDataCriterion = strInterfacePrefix + dataObject.ClassName + " " + dataObject.ParameterName;
					break;
				case OperationTypeCode.SelectAllBySearchFieldsCount:
					blEnableDataTableInOut = false;
					blEnableOutput = true;
					blEnableLongScalarOutput = true;
					strDataCriterion = strInterfacePrefix + dataObject.ClassName + " " + dataObject.ParameterName;
					break;

				case OperationTypeCode.SelectAllByCriteria:
					blDataCriterion = true;
					blEnableDataTableInOut = true;
					blEnableDomainObjectSupport = true;
					blEnableOutput = true;
					strDataCriterion = "IList<IDataCriterion> listCriterion, IList<IDataOrderBy> listOrder, IDataSkip dataSkip, IDataTake dataTake";
					// `strDataCriterionCall` is appended after the procedure text. The leading
					// `null` fills the projection slot for non-projection queries.
					strDataCriterionCall = ", null, listCriterion, listOrder, dataSkip, dataTake";
					break;
				case OperationTypeCode.SelectAllByCriteriaCount:
					blDataCriterion = true;
					blEnableDataTableInOut = false;
					blEnableOutput = true;
					blEnableLongScalarOutput = true;
					strDataCriterion = "IList<IDataCriterion> listCriterion";
					// Counts pass only the criteria, followed by one `null`, because no ordering,
					// skip or take applies to a count.
					strDataCriterionCall = ", null, listCriterion, null";
					break;
				case OperationTypeCode.SelectAllByCriteriaProjection:
					blDataCriterion = true;
					blDataProjection = true;
					blEnableDataTableInOut = true;
					blEnableDomainObjectSupport = true;
					blEnableOutput = true;
					strDataCriterion = "IList<IDataProjection> listProjection, IList<IDataCriterion> listCriterion, IList<IDataOrderBy> listOrder, IDataSkip dataSkip, IDataTake dataTake";
					strDataCriterionCall = ", listProjection, listCriterion, listOrder, dataSkip, dataTake";
					break;
				// Any other operation code leaves every flag false. The result is a parameterless
				// virtual `void` method executed with `ExecuteNonQuery`.
				default:
					blEnableDataTableInOut = false;
					blEnableDomainObjectSupport = false;
					break;
			}

			// For `Customer` with prefix `I`, a collection gives `List<ICustomer>`, a single row
			// gives `ICustomer`, and neither gives `void`. Projection then overrides that, and the
			// count flag overrides everything with `Int32`, so the order of these three lines
			// matters.
			string strReturnType = (blEnableDataTableInOut?(blEnableDomainObjectSupport?"List<" + strInterfacePrefix + strBusinessObjectName + ">":strInterfacePrefix + strBusinessObjectName):"void");
			strReturnType = (blDataProjection?"IDictionary<string, IList<object>>":strReturnType);
			strReturnType = (blEnableLongScalarOutput?"Int32":strReturnType);

			_writeMethodComments(op, strPhysicalName, streamW, strDataCriterion, strReturnType);
			streamW.WriteLine("\t\tpublic" + (blEnableOutput?" static ":" virtual ") + strReturnType + " " + op.OperationName + "(" + strDataCriterion + ")");
			streamW.WriteLine("\t\t{");

			if(mysql1DataSource.GeneralSettings.GenerateLoggingSupport)
				streamW.WriteLine("\t\t\tDoing(" + (blEnableOutput?"null":"this") + ");");
			streamW.WriteLine("\t\t\tMySqlCommand\tcommand = new MySqlCommand();");
			// Criteria operations wrap the inline SQL with `GetSelectionCriteria` so that
			// criteria, ordering and paging are merged into the command text.
			if(blDataCriterion)
				streamW.WriteLine("\t\t\tcommand.CommandText = GetSelectionCriteria(InlineProcs." + op.ProcedureName + strDataCriterionCall + ");");
			else
				streamW.WriteLine("\t\t\tcommand.CommandText = InlineProcs." + op.ProcedureName + ";");

			streamW.WriteLine("\t\t\tcommand.CommandType = CommandType.Text;");

			if(blDroppedTransactionSupport)
			{
				streamW.WriteLine("\t\t\tcommand.Connection = connectionProvider.Connection;");
				streamW.WriteLine("\t\t\tcommand.Transaction = connectionProvider.CurrentTransaction;");
			}
			else if (blEnableOutput)
			{
				streamW.WriteLine("\t\t\tMySqlConnection staticConnection = StaticSqlConnection;");
				streamW.WriteLine("\t\t\tcommand.Connection = staticConnection;");
			}
			else
			{
				streamW.WriteLine("\t\t\tcommand.Connection = _connectionProvider.Connection;");
				streamW.WriteLine("\t\t\tcommand.Transaction = _connectionProvider.CurrentTransaction;");
			}
			streamW.WriteLine("");

			// The table and adapter are declared outside the try block. The fill call uses them,
			// and so does the output copy-back that reads `dt`.
			if(blEnableDataTableInOut || blUpdateOne || blInsertOne)
			{
				streamW.WriteLine("\t\t\t" + "DataTable dt = new DataTable(\"" + strPhysicalName + "\");");
				streamW.WriteLine("\t\t\t" + "MySqlDataAdapter sqlAdapter = new MySqlDataAdapter(command);");
			}
			streamW.WriteLine("\t\t\ttry");
			streamW.WriteLine("\t\t\t{");
						
			//Cs write query parameters
			_writeCsQueryParameters(mysql1DataSource, op, blEnableOutput, blEnableLongScalarOutput, blEnableDomainObjectSupport, dataObject, streamW);

			streamW.WriteLine("");

			// Only the static connection is opened and closed by the generated method. Provider
			// connections are left for the provider to manage.
			if(blEnableOutput && !blDroppedTransactionSupport)
				streamW.WriteLine("\t\t\t\tstaticConnection.Open();");

			if(blEnableDataTableInOut || blUpdateOne || blInsertOne)
				streamW.WriteLine("\t\t\t\tsqlAdapter.Fill(dt);");
			else
			{
				if(blEnableLongScalarOutput)
					streamW.WriteLine("\t\t\t\t" + strReturnType + " retCount = (" + strReturnType + ")(Int64) command.ExecuteScalar();");
				else
					streamW.WriteLine("\t\t\t\tcommand.ExecuteNonQuery();");
			}

			if(mysql1DataSource.GeneralSettings.GenerateLoggingSupport)
				streamW.WriteLine("\t\t\t\t" + "Done(" + (blEnableOutput?"null":"this") + ");");
			// Counts skip this blank line because their `return retCount;` follows straight after.
			if(!blEnableLongScalarOutput)
				streamW.WriteLine("");

			// Update passed DomainObjects
			if(!blEnableOutput)
				_writeUpdatedObjectOutputReturn(streamW, mysql1DataSource, op);
			streamW.WriteLine("");

			// Projection is tested first because it also sets the DataTable and domain flags,
			// which would otherwise match the collection branch.
			if(blDataProjection)
				_FillProjectionCollection(op, strInterfacePrefix, strBusinessObjectName, strPhysicalName, streamW);
			else if(blEnableOutput && !blEnableDomainObjectSupport && blEnableDataTableInOut)
				_writeCsFillOneObject(op, strBusinessObjectName, strPhysicalName, streamW);
			else if(blEnableOutput && blEnableDomainObjectSupport && blEnableDataTableInOut)
				_writeCsFillObjectCollection(op, strInterfacePrefix, strBusinessObjectName, strPhysicalName, streamW);
			else if(blEnableLongScalarOutput)
				streamW.WriteLine("\t\t\t\treturn retCount;");

			streamW.WriteLine("\t\t\t}");
			streamW.WriteLine("\t\t\tcatch(Exception ex)");
			streamW.WriteLine("\t\t\t{");

			if(mysql1DataSource.GeneralSettings.GenerateLoggingSupport)
				streamW.WriteLine("\t\t\t\tFailed(" + (blEnableOutput?"null":"this") + ", ex);");
			// With exception handling on, the handler swallows the error. Counts then return -1,
			// DataTable operations return `null`, and void methods simply fall through.
			if(mysql1DataSource.GeneralSettings.GenerateExceptionHandlingSupport)
			{
				streamW.WriteLine("\t\t\t\tHandle(" + (blEnableOutput?"null":"this") + ", ex);");
				if(blEnableLongScalarOutput)
					streamW.WriteLine("\t\t\t\treturn -1;");
				if(!blEnableLongScalarOutput && blEnableDataTableInOut)
					streamW.WriteLine("\t\t\t\treturn null;");
			}
			else
			{
				streamW.WriteLine("\t\t\t\tException map = MapException(ex);");
				streamW.WriteLine("\t\t\t\tif(map != null) throw map; ");
				// A bare `throw` rethrows the original exception with its stack trace when
				// `MapException` yields nothing.
				streamW.WriteLine("\t\t\t\telse throw;");
			}

			streamW.WriteLine("\t\t\t}");
			streamW.WriteLine("\t\t\tfinally");
			streamW.WriteLine("\t\t\t{");
			// The finally block mirrors the open above: only the static connection is closed, and
			// the command is always disposed.
			if(blEnableOutput && !blDroppedTransactionSupport)
				streamW.WriteLine("\t\t\t\tstaticConnection.Close();");
			streamW.WriteLine("\t\t\t\tcommand.Dispose();");
			streamW.WriteLine("\t\t\t}");
			streamW.WriteLine("\t\t}");
			streamW.WriteLine("");
		}
		/// <summary>
		/// Writes code that copies the first row's output columns into the object's fields. It
		/// writes nothing when the operation has no output fields, and the generated code does
		/// nothing when the table came back empty.
		/// </summary>
		protected override void _writeUpdatedObjectOutputReturn(StreamEscapedWriter streamW, IDataSource iDataSource, IDataObjectOperation op)
		{
			if(op.OutputFields.Count < 1) return;
			streamW.WriteLine("\t\t\t\tif(dt.Rows.Count > 0)");
			streamW.WriteLine("\t\t\t\t{");
			foreach(IEntityField field in op.OutputFields)
			{
				// A nullable type such as `int?` needs `null` cast to that type so both branches
				// of the generated conditional share one type. Other types get a bare `null`.
				if(field.CsDAOVariableDataType.Contains("?"))
					streamW.WriteLine("\t\t\t\t\t" + CsVariableName(field.FieldName, true) + "\t\t\t\t\t" + " = Convert.IsDBNull(dt.Rows[0][\"" + field.FieldName + "\"]) ? (" + field.CsDAOVariableDataType + ")null : " + GetFillDataRetrievalCast(field, "dt.Rows[0][\"" + field.FieldName + "\"]") + ";");
				else
					streamW.WriteLine("\t\t\t\t\t" + CsVariableName(field.FieldName, true) + "\t\t\t\t\t" + " = Convert.IsDBNull(dt.Rows[0][\"" + field.FieldName + "\"]) ? null : " + GetFillDataRetrievalCast(field, "dt.Rows[0][\"" + field.FieldName + "\"]") + ";");
			}
			streamW.WriteLine("\t\t\t\t}");
		}

	}
}
