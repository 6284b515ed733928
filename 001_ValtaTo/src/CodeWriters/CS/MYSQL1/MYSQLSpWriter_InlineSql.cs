/*
 * Writes each selected operation's MySQL statement as a C# string constant rather than a stored
 * procedure. WriteOperations opens a namespace and a partial InlineProcs class, then emits one
 * internal static verbatim string per operation that is selected, or per operation when
 * forcedWrite is set. WriteSp produces each string body by dispatching on the operation type to
 * block writers, some of them inherited from MYSQLSpWriter. The criteria-based blocks leave
 * ##CRITERIA## and field markers as literal text. The data source must be a
 * MYSQL1_DataSourceController and the writer a StreamIndentedWriter, or the casts throw.
 */
using ValtaTo.DataSources;
using ValtaTo.Common;
using ValtaTo.Interfaces;


namespace ValtaTo.CodeWriters.CS.MYSQL1
{
	public sealed class MYSQLSpWriter_InlineSql : MYSQLSpWriter 
	{
		#region constructor
		public MYSQLSpWriter_InlineSql()
		{
		}
		#endregion
		
		#region Protected methods
		public override void WriteOperations (IDataSource iDataSource, IDataObject dataObject, StreamEscapedWriter streamW,bool forcedWrite)
		{
			// Throws InvalidCastException if another data source type is passed.
			MYSQL1_DataSourceController ds = (MYSQL1_DataSourceController)iDataSource;
			streamW.WriteLine("");
			streamW.WriteLine("#region inline mysql procs");
			streamW.WriteLine(string.Format("namespace {0}", iDataSource.DAOPreferences.ClassNamespace));
			streamW.WriteLine("{");
			streamW.WriteLine("\tpublic partial class InlineProcs");
			streamW.WriteLine("\t{");
			foreach (IDataObjectOperation op in dataObject.Operations)
			{
				if (op.Selected || forcedWrite)
				{
					// Opens a verbatim string literal. The SQL lines written by WriteSp form its
					// content, and the "\";" written afterwards closes it.
					streamW.WriteLine("\t\tinternal static string "+op.ProcedureName+" = @\"");
					StreamIndentedWriter so = (StreamIndentedWriter)streamW;
					// The indent puts each SQL line three tabs deep inside the literal. It is
					// reset afterwards so the class and namespace closing lines are not indented.
					so.Indent = "\t\t\t";
					WriteSp(ds, op, dataObject.Entity.EntityName, so);
					so.WriteLine("\";");
					so.Indent = "";
					streamW.WriteLine("");
				}
			}
			streamW.WriteLine("\t}");
			streamW.WriteLine("}");
			streamW.WriteLine("#endregion");
		}

		protected override void WriteSp(IDataSource iDataSource
			, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
		{

			// The header comment is written only when the base helper returns a non-empty value.
			string comment = _getSpHeaderComment(op.OperationTypeCode);
			MYSQL1_DataSourceController msql1DataSource = (MYSQL1_DataSourceController) iDataSource;
			if (!string.IsNullOrEmpty(comment))
				streamW.WriteLine(comment);

			// Operation types with no branch below produce only the header comment, so their
			// string contains no SQL.
			if (op.OperationTypeCode == Enums.OperationTypeCode.InsertOne)
			{
				_writeSpInsertBlock(msql1DataSource, op, dbEntityName, streamW);
			}

			else if (op.OperationTypeCode == Enums.OperationTypeCode.UpdateOneByPrimaryKey)
			{
				_writeSpUpdateBlock(msql1DataSource, op, dbEntityName, streamW);
			}

			else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAll
					|| op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByForeignKey
					|| op.OperationTypeCode == Enums.OperationTypeCode.SelectOneByUniqueConstraint
					|| op.OperationTypeCode == Enums.OperationTypeCode.SelectOneByPrimaryKey
					)
			{
				_writeSpSelectAllBlock(msql1DataSource, op, dbEntityName, streamW);
			}

			else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllBySearchFields)
			{
				_writeSpSelectAllSearchBlock(msql1DataSource, op, dbEntityName, streamW);
			}

			else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaProjection)
			{
				_writeSpSelectAllByProjectionBlock(msql1DataSource, op, dbEntityName, streamW);
			}

			else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteria)
			{
				_writeSpSelectAllByCriteriaBlock(msql1DataSource, op, dbEntityName, streamW);
			}

			else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaCount)
			{
				_writeSpSelectAllByCriteriaCountBlock(msql1DataSource, op, dbEntityName, streamW);
			}

			else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllCount
					|| op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByForeignKeyCount
				)
			{
				_writeSpSelectCountBlock(msql1DataSource, op, dbEntityName, streamW);
			}

			else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllBySearchFieldsCount)
			{
				_writeSpSelectAllSearchCountBlock(msql1DataSource, op, dbEntityName, streamW);
			}
			else if (op.OperationTypeCode == Enums.OperationTypeCode.DeleteOneByPrimaryKey
					|| op.OperationTypeCode == Enums.OperationTypeCode.DeleteOneByUniqueConstraint
					|| op.OperationTypeCode == Enums.OperationTypeCode.DeleteAllByForeignKey
					)
			{
				_writeSpDeleteBlock(msql1DataSource, op, dbEntityName, streamW);
			}
		}



		protected override void _writeSpSelectAllByProjectionBlock(IDataSource msql1DataSource
			, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
		{
			streamW.WriteLine("-- selects all rows from the table by criteria" );
			if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
				streamW.WriteLine("-- returning the error code if any");
			streamW.WriteLine("SELECT ");
			// Left as literal markers in the output; nothing in this class replaces them.
			streamW.WriteLine("##STARTFIELDS##");
			streamW.WriteLine("##ENDFIELDS##");
			streamW.WriteLine("FROM `" + op.SchemaName + "`.`" + dbEntityName + "`");
			streamW.WriteLine("##CRITERIA##");
		}

		protected override void _writeSpSelectAllByCriteriaBlock(IDataSource msql1DataSource
			, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
		{
			streamW.WriteLine("-- selects all rows from the table by criteria" );
			if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
				streamW.WriteLine("-- returning the error code if any");
			streamW.WriteLine("SELECT ");
			// The first column gets no comma and each later one is prefixed with it. Fields Id and
			// Name give "`Id`" then ",`Name`". With no select fields, SELECT is followed directly
			// by FROM.
			string comma = "";
			for (int i=0; i < op.SelectFields.Count; i++)
			{
				streamW.WriteLine(comma + "`" + op.SelectFields[i].FieldName + "`");
				comma = ",";
			}
			streamW.WriteLine("FROM `" + op.SchemaName + "`.`" + dbEntityName + "`");
			streamW.WriteLine("##CRITERIA##");
		}


		protected override void _writeSpSelectAllByCriteriaCountBlock(IDataSource msql1DataSource
			, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
		{
			streamW.WriteLine("-- selects count of all rows from the table according to criteria" );
			if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
				streamW.WriteLine("-- returning the error code if any");
			streamW.WriteLine("SELECT COUNT(*)");
			streamW.WriteLine("FROM `" + op.SchemaName +  "`.`" + dbEntityName + "`");
			streamW.WriteLine("##CRITERIA##");
		}



		/// <summary>
		/// Re-reads the output fields after a write so that values changed by a trigger are
		/// returned. The whereClause is built by the caller.
		/// </summary>
		protected override void _writeOutputReturnBlock(StreamEscapedWriter streamW, IDataObjectOperation op
			, IDataSource iDataSource, string dbEntityName, string whereClause)
		{

			streamW.WriteLine("");
			streamW.WriteLine("-- return field values (some may have been modified by a trigger)" );
			string comma = "";
			streamW.WriteLine("SELECT ");
			for (int i=0; i < op.OutputFields.Count; i++)
			{
				streamW.WriteLine(comma + "`" + op.OutputFields[i].FieldName + "`");
				comma = ",";
			}
			streamW.WriteLine("FROM `" + op.SchemaName + "`.`" + dbEntityName + "`");
			streamW.WriteLine("WHERE " + whereClause);
		}


		protected override string _sqlParamWhereClauseName(IEntityField iField, IDataSource iDataSource)
		{
			// Uses the "?"-prefixed form of the name, for example "?P_ID", in WHERE clauses.
			return iField.SqlParamName2(iDataSource.DAOPreferences.SPPrefixParameters);
		}

		#endregion

	}
}
