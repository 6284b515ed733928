/*
 * Generates C# source that holds SQL Server statements as static string fields rather than stored
 * procedures. WriteOperations opens a namespace and a partial InlineProcs class, then writes one
 * verbatim string field per operation that is selected, or per operation of any kind when
 * forcedWrite is set. WriteSp fills each string with a header comment, an optional SET NOCOUNT ON
 * and one statement block chosen by operation type. The three criteria writers here leave
 * placeholder markers in the text in place of a WHERE clause or field list.
 */
using ValtaTo.Common;
using ValtaTo.Interfaces;
using ValtaTo.DataSources;


namespace ValtaTo.CodeWriters.CS.MSQL1
{
    public sealed class SpWriter_InlineSql : SpWriter
    {
        public SpWriter_InlineSql()
            : base()
        {
        }

        public override void WriteOperations(IDataSource iDataSource, IDataObject dataObject, StreamEscapedWriter streamW, bool forcedWrite)
        {
            streamW.WriteLine("");
            streamW.WriteLine("#region inline sql procs");
            streamW.WriteLine(string.Format("namespace {0}", iDataSource.DAOPreferences.ClassNamespace));
            streamW.WriteLine("{");
            streamW.WriteLine("\tpublic partial class InlineProcs");
            streamW.WriteLine("\t{");

            // The data source must be an MSQL1_DataSourceController, or this cast throws before
            // any operation is written.
            MSQL1_DataSourceController msql1 = (MSQL1_DataSourceController)iDataSource;
            StreamIndentedWriter streamIW;

            foreach (IDataObjectOperation op in dataObject.Operations)
            {
                if (op.Selected || forcedWrite)
                {
                    streamW.WriteLine("\t\tinternal static string " + op.ProcedureName + " = @\"");
                    // The same writer is cast to StreamIndentedWriter so its indent can be
                    // changed; a writer of another type throws here.
                    streamIW = (StreamIndentedWriter)streamW;
                    // The indent is set after the field's opening line, so only the SQL lines and
                    // the closing quote are indented three tabs inside the verbatim string.
                    streamIW.Indent = "\t\t\t";

                    WriteSp(msql1, op, dataObject.Entity.EntityName, streamIW);

                    streamIW.WriteLine("\";");
                    // Resetting the indent keeps the blank line, the next field and the closing
                    // braces of the class and namespace at their own tab levels.
                    streamIW.Indent = "";
                    streamW.WriteLine("");
                }
            }

            streamW.WriteLine("\t}");
            streamW.WriteLine("}");
            streamW.WriteLine("#endregion");
        }

        protected override void WriteSp(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            MSQL1_DataSourceController msql1 = (MSQL1_DataSourceController)iDataSource;

            streamW.WriteLine(_getSpHeaderComment(op.OperationTypeCode));

            // SET NOCOUNT ON follows the header comment and comes before the statement block.
            if (msql1.DAOPreferences.SPIncludeNoCount)
            {
                streamW.WriteLine("SET NOCOUNT ON");
            }

            // Each operation type maps to one block writer. A type not listed in any branch leaves
            // the string with only the header comment and the optional SET NOCOUNT ON.
            if (op.OperationTypeCode == Enums.OperationTypeCode.InsertOne)
            {
                _writeSpInsertBlock(msql1, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.UpdateOneByPrimaryKey)
            {
                _writeSpUpdateBlock(msql1, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAll ||
                    op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByForeignKey ||
                    op.OperationTypeCode == Enums.OperationTypeCode.SelectOneByUniqueConstraint ||
                    op.OperationTypeCode == Enums.OperationTypeCode.SelectOneByPrimaryKey
                )
            {

                // All four single-table select kinds share one block writer.
                _writeSpSelectAllBlock(msql1, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaProjection)
            {
                _writeSpSelectAllByCriteriaProjectionBlock(msql1, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteria)
            {
                _writeSpSelectAllByCriteriaBlock(msql1, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllBySearchFields)
            {
                _writeSpSelectAllSearchBlock(msql1, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllCount ||
                    op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByForeignKeyCount)
            {
                // The plain count and the foreign-key count share one block writer.
                _writeSpSelectCountBlock(msql1, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllBySearchFieldsCount)
            {
                _writeSpSelectAllSearchCountBlock(msql1, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaCount)
            {
                _writeSpSelectAllByCriteriaCountBlock(msql1, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.DeleteOneByPrimaryKey ||
                    op.OperationTypeCode == Enums.OperationTypeCode.DeleteOneByUniqueConstraint ||
                    op.OperationTypeCode == Enums.OperationTypeCode.DeleteAllByForeignKey)
            {
                _writeSpDeleteBlock(msql1, op, dbEntityName, streamW);
            }
        }

        /// <summary>
        /// Writes a SELECT whose field list is left as the ##STARTFIELDS## and ##ENDFIELDS##
        /// markers, with an empty line between them. The WHERE part is left as the ##CRITERIA##
        /// marker.
        /// </summary>
        protected override void _writeSpSelectAllByCriteriaProjectionBlock(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op,
                                                        string dbEntityName, StreamEscapedWriter streamW)
        {
            streamW.WriteLine("-- selects all rows from the table by criteria");
            // This note depends only on the preference, so it appears even when the operation has
            // no error code field.
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
                streamW.WriteLine("-- returning the error code if any");

            streamW.WriteLine("SELECT ");
            streamW.WriteLine("##STARTFIELDS##");
            // fields are written here
            streamW.WriteLine("##ENDFIELDS##");
            streamW.WriteLine("FROM [" + op.SchemaName + "].[" + dbEntityName + "]");
            streamW.WriteLine("##CRITERIA##");

            IEntityField errCodeField = op.GetErrorCodeField();

            // The @@ERROR assignment is written only when the preference is on and the operation
            // has an error code field. The parameter name comes from SqlParamName, which takes the
            // prefix preference.
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode && errCodeField != null)
            {
                streamW.WriteLine("-- returning the error code if any");
                streamW.WriteLine("SELECT " + errCodeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " = @@ERROR");
            }
        }
        /// <summary>
        /// Writes a SELECT with the operation's own field list, the table named by schema and
        /// entity in brackets, and the ##CRITERIA## marker in place of a WHERE clause.
        /// </summary>
        protected override void _writeSpSelectAllByCriteriaBlock(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op,
                                                        string dbEntityName, StreamEscapedWriter streamW)
        {
            streamW.WriteLine("-- selects all rows from the table by criteria");
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
                streamW.WriteLine("-- returning the error code if any");

            streamW.WriteLine("SELECT ");

            // Each field after the first is prefixed with a comma. For fields A, B and C this
            // writes [A], then ,[B], then ,[C]. With no select fields, SELECT is followed directly
            // by the FROM line.
            string comma = "";
            for (int i = 0; i < op.SelectFields.Count; i++)
            {
                streamW.WriteLine(comma + "[" + op.SelectFields[i].FieldName + "]");
                comma = ",";
            }

            streamW.WriteLine("FROM [" + op.SchemaName + "].[" + dbEntityName + "]");
            streamW.WriteLine("##CRITERIA##");

            IEntityField errCodeField = op.GetErrorCodeField();

            if (msql1DataSource.DAOPreferences.SPReturnErrorCode && errCodeField != null)
            {
                streamW.WriteLine("-- returning the error code if any");
                streamW.WriteLine("SELECT " + errCodeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " = @@ERROR");
            }
        }

        /// <summary>
        /// Writes a COUNT(*) over the bracketed schema and table, with the ##CRITERIA## marker in
        /// place of the WHERE clause.
        /// </summary>
        protected override void _writeSpSelectAllByCriteriaCountBlock(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op,
                                                        string dbEntityName, StreamEscapedWriter streamW)
        {
            streamW.WriteLine("-- selects count of all rows from the table according to criteria");
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
                streamW.WriteLine("-- returning the error code if any");

            streamW.WriteLine("SELECT COUNT(*)");
            streamW.WriteLine("FROM [" + op.SchemaName + "].[" + dbEntityName + "]");
            streamW.WriteLine("##CRITERIA##");

            IEntityField errCodeField = op.GetErrorCodeField();
            // As in the other criteria blocks, the error code is assigned from @@ERROR only when
            // the preference is on and an error code field exists.
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode && errCodeField != null)
            {
                streamW.WriteLine("-- returning the error code if any");
                streamW.WriteLine("SELECT " + errCodeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " = @@ERROR");
            }
        }
    }
}
