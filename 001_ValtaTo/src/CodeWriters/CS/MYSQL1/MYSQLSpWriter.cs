/*
 * Generates MySQL stored-procedure script text and writes it line by line to a
 * StreamEscapedWriter. OpenSpFileForWriting writes the schema USE line. WriteConcurrencySchemaProc
 * and WriteConcurrencySchemaUpdate emit a helper procedure that adds a version column, plus a call
 * to it for an entity. WriteOperations passes each chosen operation to WriteSp, which writes the
 * header and parameter list, dispatches on the operation type code to one _writeSp...Block helper
 * for the body, and closes the procedure. For criteria and projection operations, WriteSp adds
 * synthetic clause fields to the operation's InputFields and removes them afterwards, so the
 * operation object is shared, mutated state for the length of that call. Every method that takes
 * an IDataSource casts it to MYSQL1_DataSourceController, so another source type throws
 * InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.Interfaces;
using ValtaTo.Common;
using ValtaTo.DataSources;
using ValtaTo.Enums;

namespace ValtaTo.CodeWriters.CS.MYSQL1
{
    /// <summary>
    /// Most members are virtual or protected, so a subclass can replace single blocks, such as the
    /// criteria bodies or the output read-back, while keeping the WriteSp skeleton.
    /// </summary>
    public class MYSQLSpWriter: IWriterSqlProcedures
    {
        public MYSQLSpWriter()
        {
        }

        
        /// <summary>
        /// Writes only the USE statement for the controller's schema, which makes that schema the
        /// default for the statements that follow it in the script. Each procedure written later is
        /// still fully qualified with its own schema name.
        /// </summary>
        public void OpenSpFileForWriting(IDataSource iDataSource, StreamEscapedWriter spStreamW)
        {
            MYSQL1_DataSourceController mysqlDataSource = (MYSQL1_DataSourceController)iDataSource;
            spStreamW.WriteLine("USE `" + mysqlDataSource.SchemaName + "`;");
        }

        /// <summary>
        /// Writes nothing, so the script has no closing statements after the last procedure.
        /// </summary>
        public void CloseSpFileForWriting(IDataSource iDataSource, StreamEscapedWriter spStreamW)
        {
        }

        /// <summary>
        /// Emits a procedure taking a schema and a table name. When INFORMATION_SCHEMA.COLUMNS
        /// shows the table lacks columnName, it adds that column as smallint NOT NULL DEFAULT 0.
        /// Because of the existence check, calling the procedure again on the same table changes
        /// nothing.
        /// </summary>
        public void WriteConcurrencySchemaProc(StreamEscapedWriter spStreamW, string schemaName, string procName, string columnName)
        {
            _writeSpCompanyComment(spStreamW);
            spStreamW.WriteLine("/*schema entity update to support concurrency management*/");
            // Dropping first lets the script be re-run without a "procedure already exists" error.
            spStreamW.WriteLine("DROP PROCEDURE IF EXISTS `{0}`.`{1}`;", schemaName, procName);
            // Switching the client delimiter to $$ keeps the semicolons inside the body from
            // ending the CREATE PROCEDURE early. It is restored to ; after END $$.
            spStreamW.WriteLine("DELIMITER $$");
            spStreamW.WriteLine("");
            spStreamW.WriteLine("CREATE PROCEDURE `{0}`.`{1}`", schemaName, procName);                    
            spStreamW.WriteLine("(");
            spStreamW.WriteLine("P_TABLE_SCHEMA varchar(45)");
            spStreamW.WriteLine(",P_TABLE_NAME varchar(45)");
            spStreamW.WriteLine(")");
            spStreamW.WriteLine("");
            spStreamW.WriteLine("BEGIN");
            spStreamW.WriteLine("IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS cs");
            spStreamW.WriteLine("WHERE cs.TABLE_SCHEMA = P_TABLE_SCHEMA AND cs.TABLE_NAME = P_TABLE_NAME");
            spStreamW.WriteLine("AND cs.COLUMN_NAME = '{0}') then", columnName);
            spStreamW.WriteLine("");
            // The table name is only known when the procedure runs, so the ALTER TABLE text is
            // assembled with CONCAT and run as a prepared statement. The column name, by contrast,
            // is fixed into the text now. With columnName "RowVer", the stored text reads
            // CONCAT('ALTER TABLE ', P_TABLE_NAME, ' ADD COLUMN RowVer smallint(5) NOT NULL
            // DEFAULT 0').
            spStreamW.WriteLine("SET @schemaChangeSql = CONCAT('ALTER TABLE ', P_TABLE_NAME, ' ADD COLUMN {0} smallint(5) NOT NULL DEFAULT 0'); ", columnName);
            spStreamW.WriteLine("PREPARE sqlCommand FROM @schemaChangeSql;");
            spStreamW.WriteLine("EXECUTE sqlCommand;");
            spStreamW.WriteLine("END IF;");
            spStreamW.WriteLine("END $$");
            spStreamW.WriteLine("DELIMITER ;");
            spStreamW.WriteLine("");
        }
   
        /// <summary>
        /// Writes a CALL to the procedure produced by WriteConcurrencySchemaProc. The entity's
        /// schema serves as both the procedure qualifier and the first argument. For schema sales,
        /// procName addVer and entity Orders, the line is call `sales`.`addVer` ('sales',
        /// 'Orders');. The procedure must already have been created earlier in the script.
        /// </summary>
        public virtual void WriteConcurrencySchemaUpdate(IDataObject dataObject, StreamEscapedWriter spStreamW, string procName)
        {
            IEntity entity = dataObject.Entity;            
            
            _writeSpCompanyComment(spStreamW);
            spStreamW.WriteLine("/*schema entity update to support concurrency management*/");
            spStreamW.WriteLine("call `{0}`.`{1}` ('{0}', '{2}');", entity.EntitySchemaName, procName, entity.EntityName);
            spStreamW.WriteLine("/*****************************************/");
        }
        
        /// <summary>
        /// Procedures are written in the order of dataObject.Operations. With forcedWrite true,
        /// every operation is written whatever its Selected flag.
        /// </summary>
        public virtual void WriteOperations(IDataSource iDataSource, IDataObject dataObject, StreamEscapedWriter spStreamW, bool forcedWrite)
        {            
            foreach (IDataObjectOperation op in dataObject.Operations)
            {
                if (op.Selected || forcedWrite)
                {
                    WriteSp(iDataSource, op, dataObject.Entity.EntityName, spStreamW);
                }
            }
        }
        
        /// <summary>
        /// Writes one complete CREATE PROCEDURE for op: comments, the optional DROP, the parameter
        /// list, a body chosen by type code, and the closing delimiter lines. It leaves
        /// op.InputFields as it found them once it returns normally.
        /// </summary>
        protected virtual void WriteSp(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            _writeSpCompanyComment(streamW);
            // _getSpHeaderComment returns an empty string for several type codes, and those
            // procedures simply get a blank line here.
            streamW.WriteLine(System.Environment.NewLine + _getSpHeaderComment(op.OperationTypeCode));
            MYSQL1_DataSourceController mysqlDataSource = (MYSQL1_DataSourceController)iDataSource;
            
            if (mysqlDataSource.DAOPreferences.SPIncludeDropIfExists)
            {
                streamW.WriteLine("DROP PROCEDURE IF EXISTS `" + op.SchemaName + "`.`" + op.ProcedureName + "`;");
                streamW.WriteLine("");
            }

            streamW.WriteLine("DELIMITER $$");
            streamW.WriteLine("CREATE PROCEDURE `" + op.SchemaName + "`.`" + op.ProcedureName + "`");
            streamW.WriteLine("(");
            // These flags decide which synthetic parameters are added. SelectAllByCriteriaCount
            // gets WhereClause only. SelectAllByCriteria gets Where, Order, Skip and Take.
            // SelectAllByCriteriaProjection gets those four plus Fields. bIsCriteriaBased and
            // bIsCriteriaWithCheck cover the same two type codes.
            bool bIsSearchOrProjectionOp = (op.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection || op.OperationTypeCode == OperationTypeCode.SelectAllByCriteria || op.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaCount);
            bool bIsCriteriaBased = (op.OperationTypeCode == OperationTypeCode.SelectAllByCriteria || op.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection);
            bool bIsCriteriaWithCheck = (op.OperationTypeCode == OperationTypeCode.SelectAllByCriteria || op.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection);
            bool bIsCriteriaAndProjection = (op.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection);
            // These locals keep the exact field objects added below, because the Remove calls at
            // the end of the method must find those same references in InputFields.
            IEntityField fieldWhere = MYSQL1FieldTypeConverter.NewDynamicWhereField;
            IEntityField fieldOrder = MYSQL1FieldTypeConverter.NewDynamicOrderField;
            IEntityField fieldFields = MYSQL1FieldTypeConverter.NewDynamicFieldsField;
            IEntityField fieldSkip = MYSQL1FieldTypeConverter.NewDynamicSkipField;
            IEntityField fieldTake = MYSQL1FieldTypeConverter.NewDynamicTakeField;

            // The adds run in this order: Fields, Where, Order, Skip, Take. The order of the
            // appended IN parameters follows the order of InputFields.
            if (bIsCriteriaAndProjection)
            {
                op.InputFields.Add(fieldFields);
            }

            if (bIsSearchOrProjectionOp)
            {
                op.InputFields.Add(fieldWhere);
            }

            if (bIsCriteriaBased)
            {
                op.InputFields.Add(fieldOrder);
            }

            if (bIsCriteriaWithCheck)
            {
                op.InputFields.Add(fieldSkip);
            }

            if (bIsCriteriaWithCheck)
            {
                op.InputFields.Add(fieldTake); ;
            }

            // columnDelimiter starts empty, so the first parameter has no leading comma. Every
            // later parameter is written on its own line starting with ", ". The same delimiter
            // carries on into the output loop, so inputs and outputs form one list.
            string completeInputParmsText = "";
            string columnDelimiter = "";
            // For the three criteria types, every exclusive input parameter is declared
            // varchar(500), whatever its SqlParamDataType, because the criteria bodies treat them
            // as SQL text. All other operations use each field's own type.
            if (bIsSearchOrProjectionOp)
            {
                foreach (IEntityField f in op.ExclusivelyInputFields)
                {
                    completeInputParmsText = columnDelimiter + "IN " + f.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + " varchar(500)";
                    columnDelimiter = ", ";
                    streamW.WriteLine(completeInputParmsText);
                }
            }
            else
            {
                foreach (IEntityField f in op.ExclusivelyInputFields)
                {
                    completeInputParmsText = columnDelimiter + "IN " + f.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + " " + f.SqlParamDataType;
                    columnDelimiter = ", ";
                    streamW.WriteLine(completeInputParmsText);
                }
            }

            // An output field that is also an input becomes INOUT, so one parameter carries the
            // value in and the refreshed value out. For example, an Id in both lists is written as
            // ", INOUT Id int". A column present only in OutputFields is written as OUT.
            foreach (IEntityField f in op.OutputFields)
            {
                string outputQualifierText = op.InputFields.Contains(f) ? "INOUT " : "OUT ";
                completeInputParmsText = columnDelimiter + outputQualifierText + f.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + " " + f.SqlParamDataType;
                columnDelimiter = ", ";
                streamW.WriteLine(completeInputParmsText);
            }

            streamW.WriteLine(")");
            streamW.WriteLine("BEGIN");

            _writeSpCompanyComment(streamW);

            // Exactly one body writer runs per type code. A type code that matches no branch gets
            // an empty body, containing only the ';' written after the chain.
            if (op.OperationTypeCode == OperationTypeCode.InsertOne)
            {
	            _writeSpInsertBlock(mysqlDataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == OperationTypeCode.UpdateOneByPrimaryKey)
            {
                _writeSpUpdateBlock(mysqlDataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == OperationTypeCode.SelectAll ||
                op.OperationTypeCode == OperationTypeCode.SelectAllByForeignKey ||
                op.OperationTypeCode == OperationTypeCode.SelectOneByUniqueConstraint ||
                op.OperationTypeCode == OperationTypeCode.SelectOneByPrimaryKey)
            {
                _writeSpSelectAllBlock(mysqlDataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == OperationTypeCode.SelectAllBySearchFields)
            {
                _writeSpSelectAllSearchBlock(mysqlDataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection)
            {
                _writeSpSelectAllByProjectionBlock(mysqlDataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == OperationTypeCode.SelectAllByCriteria)
            {
                _writeSpSelectAllByCriteriaBlock(mysqlDataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaCount)
            {
                _writeSpSelectAllByCriteriaCountBlock(mysqlDataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == OperationTypeCode.SelectAllCount ||
                op.OperationTypeCode == OperationTypeCode.SelectAllByForeignKeyCount)
            {
                _writeSpSelectCountBlock(mysqlDataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == OperationTypeCode.SelectAllBySearchFieldsCount)
            {
                _writeSpSelectAllSearchCountBlock(mysqlDataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == OperationTypeCode.DeleteOneByPrimaryKey ||
                op.OperationTypeCode == OperationTypeCode.DeleteOneByUniqueConstraint ||
                op.OperationTypeCode == OperationTypeCode.DeleteAllByForeignKey)
            {

                _writeSpDeleteBlock(mysqlDataSource, op, dbEntityName, streamW);
            }
            
            // None of the body writers ends its last statement, so this single ';' terminates
            // whichever one ran.
            streamW.WriteLine(";");

            streamW.WriteLine("END");
            streamW.WriteLine("$$");
            streamW.WriteLine("DELIMITER ;");
            // WriteLine of Environment.NewLine leaves a blank line between consecutive procedures.
            streamW.WriteLine(System.Environment.NewLine);

            // Removes the synthetic fields under the same flags that added them, so a second
            // WriteSp call on the same operation does not declare the clause parameters twice.
            if (bIsCriteriaAndProjection)
            {
                op.InputFields.Remove(fieldFields);
            }

            if (bIsSearchOrProjectionOp)
            {
                op.InputFields.Remove(fieldWhere);
            }

            if (bIsCriteriaBased)
            {
                op.InputFields.Remove(fieldOrder);
            }

            // Skip and Take were both added under bIsCriteriaWithCheck, so they are removed
            // together here.
            if (bIsCriteriaWithCheck)
            {
                op.InputFields.Remove(fieldSkip);
                op.InputFields.Remove(fieldTake);
            }
        }

        /// <summary>
        /// Writes optimistic-concurrency checks to be placed before an UPDATE. It reads the stored
        /// version by primary key into _currVersion and compares it with the version parameter
        /// passed in. If the stored value is 3 and the caller passes 3, execution continues and the
        /// parameter becomes 4. If the stored value is 4, RAISERROR_UPDATEVERSION is called. If no
        /// row matches, _currVersion stays NULL and RAISERROR_RECORDNOTFOUND is called.
        /// </summary>
        protected void _writeSpConcurrencyBlock(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            MYSQL1_DataSourceController mysqlDataSource = (MYSQL1_DataSourceController)iDataSource;
            string concurrencyColumn = mysqlDataSource.GeneralSettings.ConcurrencyField;
            // The concurrency column named in GeneralSettings must be one of the operation's
            // fields, because its parameter name is taken from the field found here.
            IEntityField ifieldConcur = op.GetFieldByFieldName(concurrencyColumn);
            string sqlParamConcur = _sqlParamWhereClauseName(ifieldConcur, mysqlDataSource);
            streamW.WriteLine("-- data optimistic concurrency handling ----------------------------");
            // MySQL only accepts DECLARE at the start of a BEGIN block, and this block is written
            // before any other statement in the update body.
            streamW.WriteLine("DECLARE _currVersion INT;");
            streamW.WriteLine("SELECT " + concurrencyColumn + " INTO _currVersion FROM `" + op.SchemaName + "`.`" + dbEntityName + "`");
           
            // whereText gathers the same primary-key conditions as text, so the two error messages
            // can show which row the update targeted.
            string whereText = "";
            if (op.InputFields.Count > 0)
            {
                whereText = "WHERE ";
                string prefix = "WHERE ";
                foreach (IEntityField ifield in op.InputFields)
                {
                    if (ifield.IsPrimaryKey)
                    {
                        whereText = whereText + prefix + "`" + ifield.FieldName + "` = " + _sqlParamWhereClauseName(ifield, mysqlDataSource);
                        streamW.WriteLine(prefix + "`" + ifield.FieldName + "` = " + _sqlParamWhereClauseName(ifield, mysqlDataSource));
                        prefix = "AND ";
                    }
                }
            }
            streamW.WriteLine(";");
            streamW.WriteLine("");
            // The stored version is compared with the caller's version parameter. Only a stored
            // value greater than the passed value counts as stale data.
            streamW.WriteLine("IF _currVersion > " + sqlParamConcur + " THEN");
            streamW.WriteLine("CALL RAISERROR_UPDATEVERSION('data concurrency issue updating this record, possible stale data. ");
            streamW.WriteLine("`" + op.SchemaName + "`.`" + dbEntityName + "` " + whereText + "');");
            streamW.WriteLine("");
            streamW.WriteLine("ELSEIF _currVersion IS NULL THEN");
            streamW.WriteLine("CALL RAISERROR_RECORDNOTFOUND('data concurrency issue updating this record, record not available (not found). ");
            streamW.WriteLine("`" + op.SchemaName + "`.`" + dbEntityName + "` " + whereText + "');");
            streamW.WriteLine("");
            streamW.WriteLine("END IF;");
            // Writing current version + 1 back into the parameter means the UPDATE that follows
            // stores the incremented version whenever that parameter appears in its SET list.
            streamW.WriteLine("SET " + sqlParamConcur + " := _currVersion  + 1;");                      
            streamW.WriteLine("-- -----------------------------------------------------------------");
        }

        /// <summary>
        /// Maps a type code to a one-line SQL comment. Codes without a case, such as SelectAllCount
        /// or the criteria types, get an empty string.
        /// </summary>
        protected string _getSpHeaderComment(OperationTypeCode opTypeCode)
        {            
            switch (opTypeCode)
            {                
                case OperationTypeCode.SelectOneByPrimaryKey:
                    return "-- Select one row based on the primary key(s)";
                case OperationTypeCode.UpdateOneByPrimaryKey:
                    return "-- Update one row based on the primary key(s)";
                case OperationTypeCode.DeleteOneByPrimaryKey:
                    return "-- Delete a row based on the primary key(s)";
                case OperationTypeCode.InsertOne:
                    return "-- Insert a new row";
                case OperationTypeCode.SelectAll:
                    return "-- Select All rows";
                case OperationTypeCode.SelectAllByForeignKey:
                    return "-- Select all rows based on a foreign key";
                case OperationTypeCode.SelectOneByUniqueConstraint:
                    return "-- Select one row by a unique constraint";
                case OperationTypeCode.SelectAllByForeignKeyCount:
                case OperationTypeCode.SelectAllBySearchFieldsCount:
                    return "-- Get count of rows returnable by this query";
                default:
                    return "";
            }            
        }

        
        /// <summary>
        /// Writes two comment lines stamped with DateTime.Now in the current culture's format, so
        /// the generated text differs on every run. WriteSp calls it both before the procedure and
        /// inside its body.
        /// </summary>
        protected void _writeSpCompanyComment(StreamEscapedWriter streamW)
        {            
            streamW.WriteLine("-- Stored procedure generated by CodeTrigger");
            streamW.WriteLine("-- This script was generated on " + System.DateTime.Now.ToString());
        }
        
        /// <summary>
        /// Builds a DELETE whose WHERE clause ANDs an equality test for every input field. For
        /// DeleteAllByForeignKey, each test also accepts a NULL column when the parameter is NULL,
        /// because column = NULL is never true in SQL. As a result, passing NULL deletes the rows
        /// whose foreign key is NULL.
        /// </summary>
        protected void _writeSpDeleteBlock(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            MYSQL1_DataSourceController mysqlDataSource = (MYSQL1_DataSourceController)iDataSource;
            streamW.WriteLine("-- delete all matching from the table");
            streamW.WriteLine("DELETE FROM `" + op.SchemaName + "`.`" + dbEntityName + "`");

            // With no input fields, no WHERE clause is written, and the DELETE covers every row of
            // the table.
            if (op.InputFields.Count > 0)
            {
                streamW.WriteLine("WHERE ");
                string prefix = "";
                foreach (IEntityField ifield in op.InputFields)
                {
                    string rhsNullCheck = "";
                    if (op.OperationTypeCode == OperationTypeCode.DeleteAllByForeignKey)
                    {
                        rhsNullCheck = " OR (`" + ifield.FieldName + "` IS NULL AND " + _sqlParamWhereClauseName(ifield, mysqlDataSource) + " IS NULL)";
                    }
                    streamW.WriteLine(prefix + "`" + ifield.FieldName + "` = " + _sqlParamWhereClauseName(ifield, mysqlDataSource) + rhsNullCheck);
                    prefix = " AND ";
                }
            }
        }

        /// <summary>
        /// Writes a SELECT COUNT(*) with the same WHERE rules as _writeSpSelectAllBlock. The
        /// NULL-matching extension applies only to SelectAllByForeignKeyCount, so the count agrees
        /// with the rows that select returns.
        /// </summary>
        protected void _writeSpSelectCountBlock(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            MYSQL1_DataSourceController mysqlDataSource = (MYSQL1_DataSourceController)iDataSource;
            streamW.WriteLine("-- selects count of all rows from the table");
            if (mysqlDataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }
            streamW.WriteLine("SELECT COUNT(*)");
            streamW.WriteLine("FROM `" + op.SchemaName + "`.`" + dbEntityName + "`");

            if (op.InputFields.Count > 0)
            {
                streamW.WriteLine("WHERE ");
                string prefix = "";
                foreach (IEntityField ifield in op.InputFields)
                {
                    string rhsNullCheck = "";
                    if (op.OperationTypeCode == OperationTypeCode.SelectAllByForeignKeyCount)
                    {
                        rhsNullCheck = " OR (`" + ifield.FieldName + "` IS NULL AND " + _sqlParamWhereClauseName(ifield, mysqlDataSource) + " IS NULL)";
                    }
                    streamW.WriteLine(prefix + "`" + ifield.FieldName + "` = " + _sqlParamWhereClauseName(ifield, mysqlDataSource) + rhsNullCheck);
                    prefix = " AND ";
                }
            }
        }

        /// <summary>
        /// Shared body for SelectAll, SelectAllByForeignKey, SelectOneByUniqueConstraint and
        /// SelectOneByPrimaryKey. The columns come from SelectFields, each on its own line with a
        /// leading comma after the first. The WHERE clause ANDs one equality per input field, so
        /// SelectAll, which has no inputs, returns every row.
        /// </summary>
        protected void _writeSpSelectAllBlock(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            MYSQL1_DataSourceController mysqlDataSource = (MYSQL1_DataSourceController)iDataSource;
            streamW.WriteLine("-- selects all rows from the table");
            if (mysqlDataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }
            streamW.WriteLine("SELECT ");
            string delim = "";
            for (int i = 0; i < op.SelectFields.Count; i++)
            {                
                streamW.WriteLine(delim + "`" + op.SelectFields[i].FieldName + "`");
                delim = ",";
            }
            streamW.WriteLine("FROM `" + op.SchemaName + "`.`" + dbEntityName + "`");

            if (op.InputFields.Count > 0)
            {
                streamW.WriteLine("WHERE ");
                string prefix = "";
                foreach (IEntityField ifield in op.InputFields)
                {                    
                    string rhsNullCheck = "";
                    // Only the foreign-key variant lets a NULL parameter match NULL columns. For
                    // the key and unique lookups, a NULL parameter matches nothing.
                    if (op.OperationTypeCode == OperationTypeCode.SelectAllByForeignKey)
                    {
                        rhsNullCheck = " OR (`" + ifield.FieldName + "` IS NULL AND " + _sqlParamWhereClauseName(ifield, mysqlDataSource) + " IS NULL)";
                    }
                    streamW.WriteLine(prefix + "`" + ifield.FieldName + "` = " + _sqlParamWhereClauseName(ifield, mysqlDataSource)
                        + rhsNullCheck);
                    prefix = " AND ";
                }
            }
        }

        /// <summary>
        /// Every input field acts as an optional filter. When its parameter is NULL, the "OR param
        /// is null" half makes that condition true for every row, so only the non-NULL parameters
        /// narrow the result. Fields marked IsSearchExactOnly compare with =. The others use LIKE,
        /// so a value such as 'Sm%' matches 'Smith'.
        /// </summary>
        protected void _writeSpSelectAllSearchBlock(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            MYSQL1_DataSourceController mysqlDataSource = (MYSQL1_DataSourceController)iDataSource;
            streamW.WriteLine("-- selects all rows from the table according to search criteria");
            if (mysqlDataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }
            streamW.WriteLine("SELECT ");
            for (int i = 0; i < op.SelectFields.Count; i++)
            {
                // The trailing-comma form gives the same column list as the leading-comma loop in
                // _writeSpSelectAllBlock. The comma is left off after the last column, where the
                // FROM follows.
                string delim = i < (op.SelectFields.Count - 1) ? "," : "";
                streamW.WriteLine("`" + op.SelectFields[i].FieldName + "`" + delim);
            }
            streamW.WriteLine("FROM `" + op.SchemaName + "`.`" + dbEntityName + "`");

            if (op.InputFields.Count > 0)
            {
                streamW.WriteLine("WHERE ");
                string prefix = "";
                foreach (IEntityField ifield in op.InputFields)
                {
                    string exactComparison = ifield.IsSearchExactOnly ? "=" : "LIKE";
                    streamW.WriteLine(prefix + "(`" + ifield.FieldName + "` "
                        + exactComparison + " "
                        + _sqlParamWhereClauseName(ifield, mysqlDataSource) + " OR " + _sqlParamWhereClauseName(ifield, mysqlDataSource)
                        + " is null)");

                    prefix = " AND ";
                }
            }
        }

        /// <summary>
        /// Produces a body that assembles the whole SELECT at run time. The caller-supplied column
        /// list goes after SELECT, followed by FROM the table, then the WHERE, ORDER BY, Take and
        /// Skip texts, each added only when non-empty. Take and Skip are appended as given, after a
        /// single space, so those parameters must carry complete clause text. In WriteSp this runs
        /// between adding and removing the synthetic fields that the lookups below find by name.
        /// </summary>
        protected virtual void _writeSpSelectAllByProjectionBlock(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            MYSQL1_DataSourceController mysqlDataSource = (MYSQL1_DataSourceController)iDataSource;
            streamW.WriteLine("-- selects all rows from the table according to search criteria");
            if (mysqlDataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }
     
            IEntityField fieldFields = op.GetFieldByFieldName("FieldsField");
            IEntityField fieldWhere = op.GetFieldByFieldName("WhereClause");
            IEntityField fieldOrder = op.GetFieldByFieldName("OrderClause");
            IEntityField fieldSkip = op.GetFieldByFieldName("SkipClause");
            IEntityField fieldTake = op.GetFieldByFieldName("TakeClause");

            streamW.WriteLine("SET @SQL = CONCAT('SELECT ', " + fieldFields.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + ", ' FROM `" + op.SchemaName + "`.`" + dbEntityName + "`')");
            streamW.WriteLine(";");

            // The test param > '' is true only for a non-empty string. A NULL parameter yields
            // NULL, which IF treats as false, so NULL and '' both skip the clause.
            streamW.WriteLine("IF (" + fieldWhere.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + " > '') THEN");
            streamW.WriteLine("SET @SQL = CONCAT(@SQL, ' WHERE ', " + fieldWhere.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + ");");
            streamW.WriteLine("END IF");
            streamW.WriteLine(";");

            streamW.WriteLine("IF (" + fieldOrder.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + " > '') THEN");
            streamW.WriteLine("SET @SQL = CONCAT(@SQL, ' ORDER BY ', " + fieldOrder.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + ");");
            streamW.WriteLine("END IF");
            streamW.WriteLine(";");            

            // Take is appended before Skip, so the final text reads ... ORDER BY x <take text>
            // <skip text>.
            streamW.WriteLine("IF (" + fieldTake.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + " > '') THEN");
            streamW.WriteLine("SET @SQL = CONCAT(@SQL, ' ', " + fieldTake.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + ");");
            streamW.WriteLine("END IF");
            streamW.WriteLine(";");

            streamW.WriteLine("IF (" + fieldSkip.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + " > '') THEN");
            streamW.WriteLine("SET @SQL = CONCAT(@SQL, ' ', " + fieldSkip.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + ");");
            streamW.WriteLine("END IF");
            streamW.WriteLine(";");            

            // The assembled text runs as a prepared statement, and its result set is what the
            // procedure returns. DEALLOCATE has no ';' because WriteSp writes the terminator.
            streamW.WriteLine("PREPARE dynamicstatement FROM @SQL;");
            streamW.WriteLine("EXECUTE dynamicstatement;");
            streamW.WriteLine("DEALLOCATE PREPARE dynamicstatement");
        }

        /// <summary>
        /// Like the projection body, except that the column list is fixed now from SelectFields
        /// instead of being passed in. The column names sit inside the single-quoted literal that
        /// opens on the SET line and closes after the FROM line, so the backquotes become part of
        /// the run-time SQL text. The WHERE, ORDER BY, Take and Skip handling is identical to the
        /// projection body.
        /// </summary>
        protected virtual void _writeSpSelectAllByCriteriaBlock(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            MYSQL1_DataSourceController mysqlDataSource = (MYSQL1_DataSourceController)iDataSource;
            streamW.WriteLine("-- selects all rows from the table according to search criteria");
            if (mysqlDataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }
            IEntityField fieldWhere = op.GetFieldByFieldName("WhereClause");
            IEntityField fieldOrder = op.GetFieldByFieldName("OrderClause");
            IEntityField fieldSkip = op.GetFieldByFieldName("SkipClause");
            IEntityField fieldTake = op.GetFieldByFieldName("TakeClause");

            streamW.WriteLine("SET @SQL = 'SELECT ");
            for (int i = 0; i < op.SelectFields.Count; i++)
            {
                string delim = i < (op.SelectFields.Count - 1) ? "," : "";
                streamW.WriteLine("`" + op.SelectFields[i].FieldName + "`" + delim);
            }
            streamW.WriteLine("FROM `" + op.SchemaName + "`.`" + dbEntityName + "`'");
            streamW.WriteLine(";");

            streamW.WriteLine("IF (" + fieldWhere.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + " > '') THEN");
            streamW.WriteLine("SET @SQL = CONCAT(@SQL, ' WHERE ', " + fieldWhere.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + ");");
            streamW.WriteLine("END IF");
            streamW.WriteLine(";");

            streamW.WriteLine("IF (" + fieldOrder.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + " > '') THEN");
            streamW.WriteLine("SET @SQL = CONCAT(@SQL, ' ORDER BY ', " + fieldOrder.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + ");");
            streamW.WriteLine("END IF");
            streamW.WriteLine(";");

            streamW.WriteLine("IF (" + fieldTake.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + " > '') THEN");
            streamW.WriteLine("SET @SQL = CONCAT(@SQL, ' ', " + fieldTake.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + ");");
            streamW.WriteLine("END IF");
            streamW.WriteLine(";");

            streamW.WriteLine("IF (" + fieldSkip.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + " > '') THEN");
            streamW.WriteLine("SET @SQL = CONCAT(@SQL, ' ', " + fieldSkip.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + ");");
            streamW.WriteLine("END IF");
            streamW.WriteLine(";");
                                                
            streamW.WriteLine("PREPARE dynamicstatement FROM @SQL;");
            streamW.WriteLine("EXECUTE dynamicstatement;");
            streamW.WriteLine("DEALLOCATE PREPARE dynamicstatement");
        }

        /// <summary>
        /// Counting version of the criteria body. Only WhereClause is looked up, matching WriteSp,
        /// which adds just that one field for SelectAllByCriteriaCount.
        /// </summary>
        protected virtual void _writeSpSelectAllByCriteriaCountBlock(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            MYSQL1_DataSourceController mysqlDataSource = (MYSQL1_DataSourceController)iDataSource;
            streamW.WriteLine("-- selects count of all rows from the table according to search criteria");
            if (mysqlDataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }

            IEntityField fieldWhere = op.GetFieldByFieldName("WhereClause");
            streamW.WriteLine("SET @SQL = 'SELECT COUNT(*)");
            streamW.WriteLine("FROM `" + op.SchemaName + "`.`" + dbEntityName + "`'");
            streamW.WriteLine(";");

            streamW.WriteLine("IF (" + fieldWhere.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + " > '') THEN");
            streamW.WriteLine("SET @SQL = CONCAT(@SQL, ' WHERE ', " + fieldWhere.SqlParamName(mysqlDataSource.DAOPreferences.SPPrefixParameters) + ");");
            streamW.WriteLine("END IF");
            streamW.WriteLine(";");
            
            streamW.WriteLine("PREPARE dynamicstatement FROM @SQL;");
            streamW.WriteLine("EXECUTE dynamicstatement;");
            streamW.WriteLine("DEALLOCATE PREPARE dynamicstatement");
        }

        /// <summary>
        /// Uses the same optional =/LIKE filters as _writeSpSelectAllSearchBlock, so for equal
        /// parameters the count equals the number of rows that search returns.
        /// </summary>
        protected void _writeSpSelectAllSearchCountBlock(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            MYSQL1_DataSourceController mysqlDataSource = (MYSQL1_DataSourceController)iDataSource;
            streamW.WriteLine("-- selects count of all rows from the table according to search criteria");
            if (mysqlDataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }
            streamW.WriteLine("SELECT COUNT(*)");
            streamW.WriteLine("FROM `" + op.SchemaName + "`.`" + dbEntityName + "`");

            if (op.InputFields.Count > 0)
            {
                streamW.WriteLine("WHERE ");
                string prefix = "";
                foreach (IEntityField ifield in op.InputFields)
                {
                    string exactComparison = ifield.IsSearchExactOnly ? "=" : "LIKE";
                    streamW.WriteLine(prefix + "(`" + ifield.FieldName + "` "
                        + exactComparison + " "
                        + _sqlParamWhereClauseName(ifield, mysqlDataSource) + " OR " + _sqlParamWhereClauseName(ifield, mysqlDataSource)
                        + " is null)");

                    prefix = " AND ";
                }
            }
        }

        /// <summary>
        /// Writes an INSERT whose column list and VALUES list both follow InputFields in the same
        /// order, so position i in one matches position i in the other. When output fields exist
        /// and the new row can be found again, it then reads them back through
        /// _writeOutputReturnBlock.
        /// </summary>
        protected void _writeSpInsertBlock(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            MYSQL1_DataSourceController mysqlDataSource = (MYSQL1_DataSourceController)iDataSource;        
            streamW.WriteLine("");
            streamW.WriteLine("-- inserts a new row into the table");
            streamW.WriteLine("INSERT `" + op.SchemaName + "`.`" + dbEntityName + "`");
            streamW.WriteLine("(");
			string delim = "";
			for (int i=0; i<op.InputFields.Count; i++)
            {
                streamW.WriteLine(delim + "`" + op.InputFields[i].FieldName + "`");
                delim = ",";
            }			
			streamW.WriteLine(")");
			streamW.WriteLine("VALUES");
			streamW.WriteLine("(");
			delim = "";
			for (int i=0; i<op.InputFields.Count; i++)
            {
                streamW.WriteLine(delim + _sqlParamWhereClauseName(op.InputFields[i], mysqlDataSource));
                delim = ",";
            }						
			streamW.WriteLine(")");

            IEntityField ifieldIdentity = op.GetIdentityField();     
            bool bPrimaryKeyExistsInInputParameterList = false;
            
            // Sets the flag when any input field is part of the primary key.
            foreach (IEntityField ifieldInput in op.InputFields)
            {
                if (ifieldInput.IsPrimaryKey)
                {
                    bPrimaryKeyExistsInInputParameterList = true;
                }
            }

			// The row can be found again either by the primary-key values passed in or by the
			// identity value just generated. If neither is available, no read-back is written and
			// the output parameters are not assigned here.
			if (bPrimaryKeyExistsInInputParameterList || ifieldIdentity != null)
			{
                if (op.OutputFields.Count > 0)
                {
                    // This ';' ends the INSERT so that the read-back SELECT can follow. The
                    // read-back's own terminator comes from WriteSp.
                    streamW.WriteLine(";");
                    string whereClauseText = "";
                    // Supplied key values take precedence over the identity when both exist. For a
                    // table whose auto-increment Id is not an input, the clause becomes Id =
                    // LAST_INSERT_ID(), which returns the value generated by this connection's
                    // last insert.
                    if (bPrimaryKeyExistsInInputParameterList)
                    {
                        string prefix = "";
                        foreach (IEntityField ifieldInput in op.InputFields)
                        {
                            if (ifieldInput.IsPrimaryKey)
                            {
                                whereClauseText = whereClauseText + prefix + ifieldInput.FieldName + " = " + _sqlParamWhereClauseName(ifieldInput, mysqlDataSource);
                                prefix = " AND ";
                            }
                        }
                    }
                    else
                    {
                        whereClauseText = whereClauseText + ifieldIdentity.FieldName + " = LAST_INSERT_ID()";
                    }

                    _writeOutputReturnBlock(streamW, op, mysqlDataSource, dbEntityName, whereClauseText);
                }
            }
        }

        /// <summary>
        /// Writes an optional concurrency check, then an UPDATE that SETs every non-key input and
        /// filters on every key input, then reads back the output fields by the same key values.
        /// For inputs Id (key), Name and Qty, the output is SET `Name` = p, `Qty` = p WHERE Id = p.
        /// </summary>
        protected void _writeSpUpdateBlock(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            MYSQL1_DataSourceController mysqlDataSource = (MYSQL1_DataSourceController)iDataSource;
            streamW.WriteLine("-- updates a row in the table based on the primary key");
            // The concurrency block has to come first, so that its DECLARE opens the body and its
            // version increment happens before the UPDATE uses the parameter.
            if (mysqlDataSource.GeneralSettings.GenerateConcurrencyManagement)
            {
                _writeSpConcurrencyBlock(mysqlDataSource, op, dbEntityName, streamW);
            }

            streamW.WriteLine("UPDATE `" + op.SchemaName + "`.`" + dbEntityName + "`");
            streamW.WriteLine("SET");
            string delim = "";
            for (int i = 0; i < op.InputFields.Count; i++)
            {
                // Key fields are skipped in SET. delim only changes after a column has been
                // written, so the first non-key column never gets a leading comma, whatever its
                // position.
                if (!(op.InputFields[i].IsPrimaryKey))
                {
                    streamW.WriteLine(delim + "`" + op.InputFields[i].FieldName + "` = " + _sqlParamWhereClauseName(op.InputFields[i], mysqlDataSource));
                    delim = ",";
                }
            }

            if (op.InputFields.Count > 0)
            {
                streamW.WriteLine("WHERE ");
                string prefix = "";
                foreach (IEntityField ifieldInput in op.InputFields)
                {
                    if (ifieldInput.IsPrimaryKey)
                    {
                        streamW.WriteLine(prefix + ifieldInput.FieldName + " = " + _sqlParamWhereClauseName(ifieldInput, mysqlDataSource));
                        prefix = " AND ";
                    }
                }
            }

            // Ends the UPDATE statement, so a read-back SELECT can follow it in the same body.
            streamW.WriteLine(";");
            

            bool bPrimaryKeyExistsInInputParameterList = false;
            foreach (IEntityField ifieldInput in op.InputFields)
            {
                if (ifieldInput.IsPrimaryKey)
                {
                    bPrimaryKeyExistsInInputParameterList = true;
                }
            }

            // The read-back runs only when a key identifies the row and there are output
            // parameters to fill. It uses the same key conditions as the UPDATE's WHERE.
            if (bPrimaryKeyExistsInInputParameterList && op.OutputFields.Count > 0)
            {
                string whereClauseText = "";
                string prefix = "";
                foreach (IEntityField ifieldInput in op.InputFields)
                {
                    if (ifieldInput.IsPrimaryKey)
                    {
                        whereClauseText = whereClauseText + prefix + ifieldInput.FieldName + " = " + _sqlParamWhereClauseName(ifieldInput, mysqlDataSource);
                        prefix = " AND ";                        
                    }
                }

                _writeOutputReturnBlock(streamW, op, mysqlDataSource, dbEntityName, whereClauseText);                
            }            
        }

        /// <summary>
        /// Selects the output columns INTO their parameters. The two lists are written from
        /// OutputFields in the same order, so the i-th column fills the i-th parameter. whereClause
        /// comes from the caller and must identify a single row for SELECT ... INTO to succeed. The
        /// statement is left unterminated for WriteSp.
        /// </summary>
        protected virtual void _writeOutputReturnBlock(StreamEscapedWriter streamW, IDataObjectOperation op, IDataSource iDataSource, string dbEntityName, string whereClause)
        {
            MYSQL1_DataSourceController mysqlDataSource = (MYSQL1_DataSourceController)iDataSource;
            streamW.WriteLine("");
            streamW.WriteLine("-- return field values (some may have been modified by a trigger)");
            string delim = "";
            streamW.WriteLine ("SELECT ");
            for (int i=0; i<op.OutputFields.Count; i++)
            {
                streamW.WriteLine(delim + "`" + op.OutputFields[i].FieldName + "`");
                delim = ",";
            }
            delim = "";
            streamW.WriteLine("INTO ");
            for (int i = 0; i < op.OutputFields.Count; i++)
            {
                streamW.WriteLine(delim + _sqlParamWhereClauseName(op.OutputFields[i], mysqlDataSource));
                delim = ",";
            }
            streamW.WriteLine("FROM `" + op.SchemaName + "`.`" + dbEntityName + "`");
            streamW.WriteLine("WHERE " + whereClause);                        
        }

        /// <summary>
        /// Single point for turning a field into the parameter name used in WHERE, SET, VALUES and
        /// INTO text. The parameter declarations in WriteSp and the dynamic-clause references call
        /// SqlParamName directly, so an override must return the same name or body references will
        /// not match the declared parameters.
        /// </summary>
        protected virtual string _sqlParamWhereClauseName(IEntityField iField, IDataSource iDataSource)
        {
            return iField.SqlParamName(iDataSource.DAOPreferences.SPPrefixParameters);
        }
    }
}
