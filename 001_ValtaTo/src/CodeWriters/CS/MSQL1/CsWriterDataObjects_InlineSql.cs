/*
 * Generates the C# data-access layer for an MSQL1 data source, putting each operation's SQL in the
 * generated class file instead of a stored procedure script. WriteDataObjects walks the business
 * objects and, for each one it writes, creates an interface file and an implementation file. Into
 * the implementation file it writes the data class and then has _spWriter append the SQL text.
 * WriteOp writes one generated method per operation. It maps the operation type to flags that
 * decide the signature, where the connection comes from, how the command runs and how results are
 * filled, then writes a try/catch/finally body shaped by the logging and exception-handling
 * settings.
 */
using System;
using System.Collections.Generic;

using ValtaTo.Common;
using ValtaTo.Enums;
using ValtaTo.Interfaces;
using ValtaTo.DataSources;
using ValtaTo.DataSources.Common;

namespace ValtaTo.CodeWriters.CS.MSQL1
{
	/// <summary>
	/// Writes the data objects with their SQL as InlineProcs constants in each class file instead
	/// of a stored procedure script.
	/// </summary>
	public sealed class CsWriterDataObjects_InlineSql : CsWriterDataObjects
	{
		/// <summary>
		/// Only an SpWriter_InlineSql is accepted; WriteDataObjects later calls it through
		/// _spWriter with the implementation file's writer.
		/// </summary>
		public CsWriterDataObjects_InlineSql(SpWriter_InlineSql spWriter) : base(spWriter) { }

		protected override void WriteDataObjects(MSQL1_DataSourceController msql1DataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrNewProjectIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo, bool forceWriteReferenceObjects)
		{
			// The interface file needs both InterfaceScope and GenerateInterfaceDefinitions; the
			// implementation file needs only ImplementationScope.
			bool generateInterfaceDefinitions = msql1DataSource.GeneralSettings.GenerateInterfaceDefinitions;
			bool implementationScope = msql1DataSource.DAOPreferences.ImplementationScope;
			bool interfaceScope = msql1DataSource.DAOPreferences.InterfaceScope;

			reportResultLineDelegate("Writing data layer classes/interfaces....\r\n");
			foreach(BusinessObject bo in msql1DataSource.BusinessObjectCollection)
			{
				if(bo.DataObject.Selected ||
					(forceWriteReferenceObjects && msql1DataSource.ReferencedBusinessObjectCollection.Contains(bo)))
				{
					// The folders are joined to the names without a separator, so they must end
					// with one: folder "C:\Gen\" and class "Order" give "C:\Gen\Order.cs" and
					// "C:\Gen\IOrder.cs".
					string implFilename = msql1DataSource.DAOPreferences.ImplementationFolder + bo.DataObject.ClassName + ".cs";
					string intfFilename = msql1DataSource.DAOPreferences.InterfaceFolder + "I" + bo.DataObject.ClassName + ".cs";

					if(interfaceScope && generateInterfaceDefinitions)
					{
						// The file is overwritten. If its path is in
						// StreamEscapedWriter.EscapedFilenames, the writes go nowhere and the
						// existing file stays, but the path is still added to the compile list.
						using(StreamEscapedWriter icsStreamW = new StreamEscapedWriter(intfFilename, false))
						{
							reportResultLineDelegate(string.Format("Writing I{0}.cs....\r\n", bo.DataObject.ClassName));
							WriteDataObjectInterface(msql1DataSource, bo.DataObject, icsStreamW, forceWriteReferenceObjects);
							arrNewProjectIncludeCompileFiles.Add(intfFilename);
						}
					}

					if(implementationScope)
					{
						// SpWriter_InlineSql appends the InlineProcs class after the data class and
						// needs the indented writer for the SQL text.
						using(StreamIndentedWriter csStreamW = new StreamIndentedWriter(implFilename))
						{
							reportResultLineDelegate(string.Format("Writing {0}.cs....\r\n", bo.DataObject.ClassName));
							WriteDataObject(msql1DataSource, bo.DataObject, csStreamW, forceWriteReferenceObjects);
							_spWriter.WriteOperations(msql1DataSource, bo.DataObject, csStreamW, forceWriteReferenceObjects);
							// The path is recorded only after both the class and its SQL have been
							// written without an exception.
							arrNewProjectIncludeCompileFiles.Add(implFilename);
						}
					}
				}
			}

			reportResultLineDelegate("Finished writing data layer classes/interfaces....\r\n");
			arrThingsToDo.Add(new ThingsToDoMessage(false, true, false, string.Format("Refresh the '{0}' data layer project file list and include the newly generated data layer files in the project"
				, msql1DataSource.DataSourceName)));
		}

		/// <summary>
		/// As the base method, but the command runs the operation's InlineProcs text. The criteria
		/// operations put their WHERE/ORDER BY into that text through GetSelectionCriteria instead
		/// of passing them as parameters. Output parameters work in a text batch as in a procedure.
		/// </summary>
		protected override void WriteOp(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op, DataObject dataObject, StreamEscapedWriter streamW)
		{
			// retVoid is set for operations that return rows: the generated method fills a
			// DataTable and returns one object or a list. When neither retVoid nor retCount is
			// set, the method returns void.
			bool retVoid = false;
			bool listOutput = false;
			bool dictionary = false;
			bool retCount = false;
			bool staticMethod = false;
			bool externalConnection = false;
			string criteriaCall = null;
			string paramList = "";
			string baseClassName = dataObject.ClassName;
			string DBEntityName = dataObject.Entity.EntityName;
			string intfPrefix = (msql1DataSource.GeneralSettings.GenerateInterfaceDefinitions?"I":"");
			string inputParams = "";
			// Each field adds ", type name", so the list can follow a leading parameter; cases
			// without one trim the leading comma and space. Two fields give ", T1 a, T2 b",
			// trimmed to "T1 a, T2 b".
			foreach(IEntityField f in op.InputFields)
				inputParams += ", " + f.CsDAOVariableDataType + " " + CsParameterName(f.FieldName);

			// An operation type not listed here keeps every flag false and an empty parameter
			// list, giving a parameterless public virtual void method on the instance's own
			// connection.
			switch(op.OperationTypeCode)
			{
				case OperationTypeCode.SelectAll:
				case OperationTypeCode.SelectAllByForeignKey:
					retVoid = true;
					listOutput = true;
					staticMethod = true;
					paramList = inputParams.TrimStart(',', ' ');
					break;
				case OperationTypeCode.DeleteAllByForeignKey:
					staticMethod = true;
					externalConnection = true;
					// Static, but it runs on a connection provider the caller passes in, together
					// with that provider's current transaction. The provider type is named after
					// the data source, with "I" in front when interfaces are generated.
					paramList = intfPrefix + msql1DataSource.TrimmedDataSourceName + "_TxConnectionProvider connectionProvider" + inputParams;
					break;
				case OperationTypeCode.SelectOneByPrimaryKey:
				case OperationTypeCode.SelectOneByUniqueConstraint:
					retVoid = true;
					staticMethod = true;
					paramList = inputParams.TrimStart(',', ' ');
					break;
				// Stays an instance (virtual) method on the object's own connection, but takes the
				// key values as parameters.
				case OperationTypeCode.DeleteOneByUniqueConstraint:
					paramList = inputParams.TrimStart(',', ' ');
					break;
				case OperationTypeCode.SelectAllCount:
				case OperationTypeCode.SelectAllByForeignKeyCount:
					staticMethod = true;
					retCount = true;
					paramList = inputParams.TrimStart(',', ' ');
					break;
				case OperationTypeCode.SelectAllBySearchFields:
					retVoid = true;
					listOutput = true;
					staticMethod = true;
					paramList = intfPrefix + dataObject.ClassName + " " + dataObject.ParameterName;
					break;
				case OperationTypeCode.SelectAllBySearchFieldsCount:
					staticMethod = true;
					retCount = true;
					paramList = intfPrefix + dataObject.ClassName + " " + dataObject.ParameterName;
					break;
				case OperationTypeCode.SelectAllByCriteria:
					retVoid = true;
					listOutput = true;
					staticMethod = true;
					// criteriaCall is appended after the InlineProcs constant inside the
					// GetSelectionCriteria call. Its first argument is the projection list, which
					// only the projection operation fills; the count variant passes fewer
					// arguments and no order, skip or take.
					paramList = "IList<IDataCriterion> listCriterion, IList<IDataOrderBy> listOrder, IDataSkip dataSkip, IDataTake dataTake";
					criteriaCall = ", null, listCriterion, listOrder, dataSkip, dataTake";
					break;
				case OperationTypeCode.SelectAllByCriteriaCount:
					staticMethod = true;
					retCount = true;
					paramList = "IList<IDataCriterion> listCriterion";
					criteriaCall = ", null, listCriterion, null";
					break;
				case OperationTypeCode.SelectAllByCriteriaProjection:
					dictionary = true;
					retVoid = true;
					listOutput = true;
					staticMethod = true;
					paramList = "IList<IDataProjection> listProjection, IList<IDataCriterion> listCriterion, IList<IDataOrderBy> listOrder, IDataSkip dataSkip, IDataTake dataTake";
					criteriaCall = ", listProjection, listCriterion, listOrder, dataSkip, dataTake";
					break;
			}

			// The later assignments override the earlier ones, so retCount beats dictionary, which
			// beats the list or object choice. For the projection operation with prefix "I" and
			// class Order, this line gives IList<IOrder>, which the next line replaces with the
			// dictionary type.
			string returnClassType = (retVoid?(listOutput?"IList<" + intfPrefix + baseClassName + ">":(intfPrefix + baseClassName)):"void");
			returnClassType = (dictionary?"IDictionary<string, IList<object>>":returnClassType);
			returnClassType = (retCount?"Int32":returnClassType);

			_writeMethodComments(op, DBEntityName, streamW, paramList, returnClassType);
			// The modifiers carry their own spaces, giving e.g. "public static Int32
			// SelectAllCount()" or "public virtual void Delete(...)".
			streamW.WriteLine(string.Format("\t\tpublic{0}{1} {2}({3})", (staticMethod?" static ":" virtual "), returnClassType, op.OperationName, paramList));
			streamW.WriteLine("\t\t{");
			if(msql1DataSource.GeneralSettings.GenerateLoggingSupport)
				streamW.WriteLine("\t\t\tDoing({0});", (staticMethod?"null":"this"));
			streamW.WriteLine("\t\t\tSqlCommand\tcommand = new SqlCommand();");
			if(criteriaCall != null)
				streamW.WriteLine("\t\t\tcommand.CommandText = GetSelectionCriteria(InlineProcs." + op.ProcedureName + criteriaCall + ");");
			else
				streamW.WriteLine("\t\t\tcommand.CommandText = InlineProcs." + op.ProcedureName + ";");
			// With CommandType.Text, the InlineProcs string runs as a SQL batch instead of being
			// taken as a procedure name.
			streamW.WriteLine("\t\t\tcommand.CommandType = CommandType.Text;");
			// The caller's provider takes precedence over the static connection. Instance methods
			// use _connectionProvider and its current transaction. Of these, only the static
			// connection is opened and closed by the generated method.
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
			if(retVoid)
			{
				streamW.WriteLine("\t\t\tDataTable dt = new DataTable(\"" + DBEntityName + "\");");
				streamW.WriteLine("\t\t\tSqlDataAdapter sqlAdapter = new SqlDataAdapter(command);");
			}
			streamW.WriteLine("\t\t\ttry");
			streamW.WriteLine("\t\t\t{");
			_writeCsQueryParameters(msql1DataSource, op, staticMethod, dataObject, streamW);
			streamW.WriteLine("");
			if(staticMethod && !externalConnection)
				streamW.WriteLine("\t\t\t\tstaticConnection.Open();");
			// Rows are read through the adapter, counts through ExecuteScalar cast to Int32, and
			// anything else with ExecuteNonQuery.
			if(retVoid)
				streamW.WriteLine("\t\t\t\tsqlAdapter.Fill(dt);");
			else if(retCount)
				streamW.WriteLine("\t\t\t\tInt32 retCount = (Int32)command.ExecuteScalar();");
			else
				streamW.WriteLine("\t\t\t\tcommand.ExecuteNonQuery();");

			if(msql1DataSource.GeneralSettings.GenerateLoggingSupport)
				streamW.WriteLine("\t\t\t\tDone({0});", (staticMethod?"null":"this"));

			// Static methods read the error code into a new local errorCode; instance methods
			// assign it to the field's member variable. Any value above 1 throws, and the catch
			// below then treats it like any other failure.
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
				streamW.WriteLine("\t\t\t\t\tthrow new Exception(\"query " + op.ProcedureName + " returned error code: \" + " + sCsParamName + " );");
			}

			streamW.WriteLine("");
			bool bFetchedAnyOutputParams = false;
			// Each other output parameter is copied back into its field's variable, with DBNull
			// becoming null. A DAO type containing "?" is nullable: the null is cast to it, and
			// the value first goes through the interim cast when that type differs from the DAO
			// type. Other types are cast straight to CsVariableDataType.
			foreach(IEntityField field in op.OutputFields)
			{
				if(field != op.GetErrorCodeField())
				{
					string paramValue = "command.Parameters[\"" + field.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + "\"].Value";
					string sCastString = field.CsDAOVariableInterimCastDataType;
					sCastString = ((sCastString == field.CsDAOVariableDataType) ? "" : sCastString);
					if(!string.IsNullOrEmpty(sCastString))
						sCastString = "(" + sCastString + ")";
					if(field.CsDAOVariableDataType.Contains("?"))
						streamW.WriteLine("\t\t\t\t" + CsVariableName(field.FieldName, true) + "\t\t\t\t\t = Convert.IsDBNull(" + paramValue + ") ? (" + field.CsDAOVariableDataType + ")null : (" + field.CsDAOVariableDataType + ")" + sCastString + paramValue + ";");
					else
						streamW.WriteLine("\t\t\t\t" + CsVariableName(field.FieldName, true) + "\t\t\t\t\t = Convert.IsDBNull(" + paramValue + ") ? null : (" + field.CsVariableDataType + ")" + paramValue + ";");
					bFetchedAnyOutputParams = true;
				}
			}
			if(bFetchedAnyOutputParams)
				streamW.WriteLine("");

			// At most one result step is written: the projection dictionary, a single object for
			// static non-list row operations, a collection for static list operations, or the
			// count. Void methods get none.
			if(dictionary)
				_FillProjectionCollection(op, intfPrefix, baseClassName, DBEntityName, streamW);
			else if(staticMethod && retVoid && !listOutput)
				_writeCsFillOneObject(op, baseClassName, DBEntityName, streamW);
			else if(staticMethod && retVoid && listOutput)
				_writeCsFillObjectCollection(op, intfPrefix, baseClassName, DBEntityName, streamW);
			else if(retCount)
				streamW.WriteLine("\t\t\t\treturn retCount;");

			streamW.WriteLine("\t\t\t}");
			// Only Failed and Handle use ex, so without logging and exception handling the catch
			// has no variable and just rethrows.
			if(!(msql1DataSource.GeneralSettings.GenerateLoggingSupport
				|| msql1DataSource.GeneralSettings.GenerateExceptionHandlingSupport))
				streamW.WriteLine("\t\t\tcatch");
			else
				streamW.WriteLine("\t\t\tcatch(Exception ex)");
			streamW.WriteLine("\t\t\t{");
			if(msql1DataSource.GeneralSettings.GenerateLoggingSupport)
				streamW.WriteLine("\t\t\t\tFailed({0}, ex);", (staticMethod?"null":"this"));
			// With exception handling on, the exception goes to Handle and is swallowed: count
			// methods return -1, row methods return null, and void methods fall through. Otherwise
			// "throw;" rethrows it with its stack trace intact.
			if(msql1DataSource.GeneralSettings.GenerateExceptionHandlingSupport)
			{
				streamW.WriteLine("\t\t\t\tHandle({0}, ex);", (staticMethod?"null":"this"));
				if(retCount)
					streamW.WriteLine("\t\t\t\treturn -1;");
				if(retVoid && !retCount)
					streamW.WriteLine("\t\t\t\treturn null;");
			}
			else
				streamW.WriteLine("\t\t\t\tthrow;");
			streamW.WriteLine("\t\t\t}");
			streamW.WriteLine("\t\t\tfinally");
			streamW.WriteLine("\t\t\t{");
			// Only the static connection opened above is closed here; the command is disposed in
			// every case.
			if(staticMethod && !externalConnection)
				streamW.WriteLine("\t\t\t\tstaticConnection.Close();");
			streamW.WriteLine("\t\t\t\tcommand.Dispose();");
			streamW.WriteLine("\t\t\t}");
			streamW.WriteLine("\t\t}");
		}
	}
}
