/*
 * Generates SQL Server T-SQL scripts: a USE header for the catalogue, an optional schema change
 * that adds a version column, and one DROP/CREATE PROCEDURE block per data-object operation.
 * WriteOperations passes each chosen operation to WriteSp, which writes the procedure header and
 * parameter list and then picks one body writer by the operation type code. For the criteria-based
 * codes, WriteSp appends dynamic where, order, skip, take and fields parameters to the operation's
 * InputFields, the body writers look them up by name, and WriteSp removes them again after the
 * closing GO. Each writer casts the data source to MSQL1_DataSourceController and reads its
 * DAOPreferences and GeneralSettings to switch optional parts on or off.
 */
using System;
using System.Collections.Generic;
using ValtaTo.Interfaces;
using ValtaTo.DataSources;
using ValtaTo.Common;

namespace ValtaTo.CodeWriters.CS.MSQL1
{
    /// <summary>
    /// Implements IWriterSqlProcedures by writing stored-procedure text line by line into a
    /// StreamEscapedWriter. Every writing method is virtual or protected virtual, so a subclass can
    /// replace any single block (for example only the insert body) and keep the rest of the layout.
    /// </summary>
    public class SpWriter : IWriterSqlProcedures
    {
        public SpWriter()
        {
        }
        
        #region IWriterSqlProcedures
        /// <summary>
        /// Writes the script preamble, so every CREATE PROCEDURE that follows runs against the
        /// configured catalogue. The cast throws InvalidCastException when the data source is not
        /// an MSQL1_DataSourceController.
        /// </summary>
        public virtual void OpenSpFileForWriting(IDataSource iDataSource, StreamEscapedWriter spStreamW)
        {
            MSQL1_DataSourceController msql1DataSource = (MSQL1_DataSourceController)iDataSource;
            spStreamW.WriteLine("USE [" + msql1DataSource.Catalogue + "]");
            // GO ends the batch, so the USE takes effect before any later statement in the file.
            spStreamW.WriteLine("GO");
            spStreamW.WriteLine("");
        }
        /// <summary>
        /// Writes nothing; a subclass can override it to append a script trailer.
        /// </summary>
        public virtual void CloseSpFileForWriting(IDataSource iDataSource, StreamEscapedWriter spStreamW)
        {
        }
        /// <summary>
        /// Writes an idempotent schema change that adds the named column as an INT version counter
        /// to the entity's table, preceded by the generated-script banner.
        /// </summary>
        public virtual void WriteConcurrencySchemaUpdate(IDataObject dataObject, StreamEscapedWriter spStreamW, string columnName)
        {
            IEntity entity = dataObject.Entity;
            this._writeSpCompanyComment(spStreamW);
            spStreamW.WriteLine("-- schema entity update to support concurrency management");
            // COL_LENGTH returns NULL when the column does not exist, so the ALTER below runs only
            // on the first execution and the script can be rerun without error. The IF guards only
            // the single statement that follows it.
            spStreamW.WriteLine("IF COL_LENGTH('{0}.{1}', '{2}') IS NULL",
                entity.EntitySchemaName, entity.EntityName, columnName);
            // DEFAULT 0 NOT NULL gives existing rows a starting version of 0, which the
            // concurrency check in _writeSpConcurrencyBlock later compares and increments.
            spStreamW.WriteLine("ALTER TABLE [{0}].[{1}]  ADD {2} INT DEFAULT 0 NOT NULL",
                entity.EntitySchemaName, entity.EntityName, columnName);
            spStreamW.WriteLine("GO");
            spStreamW.WriteLine("---------------------------------------------------------");
            spStreamW.WriteLine("");
            spStreamW.WriteLine("");

        }
        /// <summary>
        /// Writes one procedure per operation of the data object whose Selected flag is set;
        /// forcedWrite set to true writes every operation regardless of that flag. The entity name
        /// is passed on as the table name, while each operation supplies its own schema name.
        /// </summary>
        public virtual void WriteOperations(IDataSource iDataSource, IDataObject dataObject, StreamEscapedWriter spStreamW, bool forcedWrite)
        {
            MSQL1_DataSourceController msql1DataSource = (MSQL1_DataSourceController)iDataSource;
            foreach (IDataObjectOperation dataObjectOperation in dataObject.Operations)
            {
                if (dataObjectOperation.Selected || forcedWrite)
                {
                    this.WriteSp(msql1DataSource, dataObjectOperation, dataObject.Entity.EntityName, spStreamW);
                }
            }
        }
        #endregion
        /// <summary>
        /// Writes a complete procedure for one operation: header comment, optional drop guard,
        /// banner, CREATE PROCEDURE line, parameter list, AS, optional SET NOCOUNT ON, the body
        /// chosen by the operation type code, and a closing GO. It changes op.InputFields while
        /// running and restores it at the end, so the caller sees the same list afterwards as long
        /// as no exception escapes between the add and remove steps.
        /// </summary>
        protected virtual void WriteSp(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            MSQL1_DataSourceController msql1DataSource = (MSQL1_DataSourceController)iDataSource;
            // _getSpHeaderComment returns an empty string for codes it does not list, in which
            // case only a blank line is written here.
            streamW.WriteLine(Environment.NewLine + this._getSpHeaderComment(op.OperationTypeCode));
            // With SPIncludeDropIfExists set, the script drops any existing procedure of the same
            // name first, so CREATE PROCEDURE does not fail when the script is run again.
            if (msql1DataSource.DAOPreferences.SPIncludeDropIfExists)
            {
                streamW.WriteLine("if exists (select * from dbo.sysobjects where id = object_id(N'["
                    + op.SchemaName + "].[" + op.ProcedureName + "]') and OBJECTPROPERTY(id, N'IsProcedure') = 1)");
                streamW.WriteLine("drop procedure [" + op.SchemaName + "].[" + op.ProcedureName + "]");
                streamW.WriteLine("GO");
                streamW.WriteLine("");                
            }
            this._writeSpCompanyComment(streamW);
            streamW.WriteLine("CREATE PROCEDURE [" + op.SchemaName + "].[" + op.ProcedureName + "]");

            // The three criteria codes take caller-built clause text; the flags below decide which
            // dynamic parameters each one gets. SelectAllByCriteria and
            // SelectAllByCriteriaProjection get where, order, skip and take; the projection also
            // gets the fields list; SelectAllByCriteriaCount gets only the where parameter.
            var isSelectByCriteria = op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaProjection
                || op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteria
                || op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaCount;

            var addWhereField = op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteria || op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaProjection;
            var addOrderField = op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteria || op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaProjection;
            var addSkipField = op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteria || op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaProjection;
            var addTakeField = op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteria || op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaProjection;
            var addFieldsField = op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaProjection;

            // Each NewDynamic... member of MSQL1FieldTypeConverter is read once and held in a
            // local, so the instance removed from InputFields at the end is the same one that was
            // added here.
            var whereField = MSQL1FieldTypeConverter.NewDynamicWhereField;
            var orderField = MSQL1FieldTypeConverter.NewDynamicOrderField;
            var skipField = MSQL1FieldTypeConverter.NewDynamicSkipField;
            var takeField = MSQL1FieldTypeConverter.NewDynamicTakeField;
            var fieldsField = MSQL1FieldTypeConverter.NewDynamicFieldsField;

            // The order of these adds sets the order of the dynamic parameters in the declaration,
            // after the operation's own input fields: fields, where, order, skip, take.
            if (addFieldsField)
                op.InputFields.Add(fieldsField);

            if (isSelectByCriteria)
                op.InputFields.Add(whereField);

            if (addOrderField)
                op.InputFields.Add(orderField);

            if (addSkipField)
                op.InputFields.Add(skipField);

            if (addTakeField)
                op.InputFields.Add(takeField);

            // paramComma starts empty and becomes ", " after the first parameter, so only the
            // first declaration line lacks a leading comma. Example: inputs A and B and output C
            // produce "<A> <type>", ", <B> <type>" and ", <C> <type> OUTPUT".
            string paramDef = "";
            string paramComma = "";
            foreach (IEntityField entityField in op.InputFields)
            {
                // A field that is both input and output is skipped here and declared once in the
                // OUTPUT loop below, because a parameter name can be declared only once.
                if (!op.OutputFields.Contains(entityField))
                {
                    // Search and criteria parameters get a NULL default so callers may omit them;
                    // the search bodies treat a NULL parameter as "no filter", and the criteria
                    // bodies skip a clause whose parameter is NULL or empty.
                    if (
                        op.OperationTypeCode == Enums.OperationTypeCode.SelectAllBySearchFields
                        || op.OperationTypeCode == Enums.OperationTypeCode.SelectAllBySearchFieldsCount
                        || op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteria
                        || op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaProjection
                        || op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaCount
                        )
                    {
                        paramDef = paramComma + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters)
                            + " " + entityField.SqlParamDataType + " = null";
                    }
                    else
                        paramDef = paramComma + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters)
                            + " " + entityField.SqlParamDataType;

                    paramComma = ", ";
                    streamW.WriteLine(paramDef);
                }
            }

            // Output parameters always come after every input parameter and carry OUTPUT, so the
            // bodies can assign them values for the caller.
            foreach (IEntityField entityField in op.OutputFields)
            {
                paramDef = paramComma + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters)
                    + " "+entityField.SqlParamDataType+" OUTPUT";
                paramComma = ", ";
                streamW.WriteLine(paramDef);
            }

            streamW.WriteLine("AS");
            // SET NOCOUNT ON stops the "rows affected" messages the procedure would otherwise send
            // back.
            if (msql1DataSource.DAOPreferences.SPIncludeNoCount)
            {
                streamW.WriteLine("SET NOCOUNT ON");
            }
            // The branches are tested top to bottom and the first match wins. Unknown is handled
            // by the select-all body in the third branch, and SelectAllByForeignKeyCount by the
            // count body in the count branch. A code that matches no branch gets a procedure with
            // only the header, parameters and optional NOCOUNT before GO.
            if (op.OperationTypeCode == Enums.OperationTypeCode.InsertOne)
            {
                this._writeSpInsertBlock(msql1DataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.UpdateOneByPrimaryKey)
            {
                this._writeSpUpdateBlock(msql1DataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAll
                || op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByForeignKey
                || op.OperationTypeCode == Enums.OperationTypeCode.SelectOneByUniqueConstraint
                || op.OperationTypeCode == Enums.OperationTypeCode.Unknown)
            {
                this._writeSpSelectAllBlock(msql1DataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaProjection)
            {
                this._writeSpSelectAllByCriteriaProjectionBlock(msql1DataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteria)
            {
                this._writeSpSelectAllByCriteriaBlock(msql1DataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllBySearchFields)
            {
                this._writeSpSelectAllSearchBlock(msql1DataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllCount
                || op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByForeignKeyCount)
            {
                this._writeSpSelectCountBlock(msql1DataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByForeignKeyCount ||
                op.OperationTypeCode == Enums.OperationTypeCode.SelectAllBySearchFieldsCount)
            {
                this._writeSpSelectAllSearchCountBlock(msql1DataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByCriteriaCount)
            {
                this._writeSpSelectAllByCriteriaCountBlock(msql1DataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.SelectOneByPrimaryKey
                || op.OperationTypeCode == Enums.OperationTypeCode.Unknown)
            {
                this._writeSpSelectAllBlock(msql1DataSource, op, dbEntityName, streamW);
            }
            else if (op.OperationTypeCode == Enums.OperationTypeCode.DeleteOneByPrimaryKey
                || op.OperationTypeCode == Enums.OperationTypeCode.DeleteOneByUniqueConstraint
                || op.OperationTypeCode == Enums.OperationTypeCode.DeleteAllByForeignKey)
            {
                this._writeSpDeleteBlock(msql1DataSource, op, dbEntityName, streamW);
            }
            streamW.WriteLine("GO");
            streamW.WriteLine(Environment.NewLine);

            // Undoes the adds made before the parameter list, using the same flags, so the
            // operation's InputFields is back to its original content for later callers and later
            // writes of the same operation.
            if (addFieldsField)
                op.InputFields.Remove(fieldsField);

            if (isSelectByCriteria)
                op.InputFields.Remove(whereField);

            if (addOrderField)
                op.InputFields.Remove(orderField);

            if (addSkipField)
                op.InputFields.Remove(skipField);

            if (addTakeField)
                op.InputFields.Remove(takeField);
        }
        /// <summary>
        /// Writes an optimistic concurrency check into an update body. It reads the stored version
        /// of the row picked by the primary key inputs, raises an error when that version is newer
        /// than the caller's or the row is missing, and then sets the caller's version parameter to
        /// the stored version plus one. If the concurrency field is among the input fields, the
        /// UPDATE that follows stores that incremented value. Example: stored 3 and caller 3 passes
        /// and the parameter becomes 4; stored 3 and caller 2 raises the stale-data error.
        /// </summary>
        protected virtual void _writeSpConcurrencyBlock(IDataSource iDataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            
            MSQL1_DataSourceController msql1DataSource = (MSQL1_DataSourceController)iDataSource;

            string concurrencyField = msql1DataSource.GeneralSettings.ConcurrencyField;
            // The operation must expose a field whose name matches
            // GeneralSettings.ConcurrencyField; if the lookup returns null, the SqlParamName call
            // on the next line throws NullReferenceException.
            IEntityField concurrencyEntityField = op.GetFieldByFieldName(concurrencyField);
            string concurrencyParam = concurrencyEntityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters);


            streamW.WriteLine("--data optimistic concurrency handling ----------------------------");
            streamW.WriteLine("DECLARE @currVersion INT");
            streamW.WriteLine("SELECT @currVersion = [" + concurrencyField + "] FROM [" + op.SchemaName + "].[" + dbEntityName + "]");

            string primaryKeyWhere = "";
            // Each primary key condition is written straight after the SELECT as its WHERE clause
            // and is also collected in primaryKeyWhere, which the error messages below embed to
            // name the affected row.
            if (op.InputFields.Count > 0)
            {
                primaryKeyWhere = "";
                string primaryKeyWherePreComma = "WHERE ";
                foreach (IEntityField entityField in op.InputFields)
                {
                    if (entityField.IsPrimaryKey)
                    {
                        primaryKeyWhere += primaryKeyWherePreComma + "[" + entityField.FieldName + "] = "
                            + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters);
                        streamW.WriteLine(primaryKeyWherePreComma + "[" + entityField.FieldName + "] = "
                            + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters));
                        // The first condition gets "WHERE " and later ones "AND ", so a two-column
                        // key writes "WHERE [K1] = <p1>" then "AND [K2] = <p2>".
                        primaryKeyWherePreComma = "AND ";
                    }
                }
            }

            streamW.WriteLine("");
            streamW.WriteLine("IF @currVersion > " + concurrencyParam);
            streamW.WriteLine("RAISERROR('data concurrency issue updating this record, possible stale data. %s', 16, 1, ");
            streamW.WriteLine("'[" + op.SchemaName + "].[" + dbEntityName + "] "+ primaryKeyWhere+"')");
            streamW.WriteLine("");
            // @currVersion stays NULL when the SELECT matched no row, which marks a missing or
            // deleted record.
            streamW.WriteLine("IF @currVersion IS NULL");
            streamW.WriteLine("RAISERROR('data concurrency issue updating this record, record not available (not found). %s', 16, 1, ");
            streamW.WriteLine("'[" + op.SchemaName + "].[" + dbEntityName + "] " + primaryKeyWhere + "')");
            streamW.WriteLine("");
            streamW.WriteLine("SET " + concurrencyParam + " = @currVersion  + 1 ");
            streamW.WriteLine("-------------------------------------------------------------------");
        }
        /// <summary>
        /// Maps an operation type code to a one-line SQL comment for the procedure header; the
        /// criteria, search, count-all, delete-by-unique-constraint and delete-by-foreign-key codes
        /// fall through to the empty default.
        /// </summary>
        protected virtual string _getSpHeaderComment(Enums.OperationTypeCode opTypeCode)
        {
            switch (opTypeCode)
            {
                case Enums.OperationTypeCode.SelectOneByPrimaryKey:
                    return "-- Select one row based on the primary key(s)";

                case Enums.OperationTypeCode.UpdateOneByPrimaryKey:
                    return "-- Update one row based on the primary key(s)";

                case Enums.OperationTypeCode.DeleteOneByPrimaryKey:
                    return "-- Delete a row based on the primary key(s)";

                case Enums.OperationTypeCode.InsertOne:
                    return "-- Insert a new row";

                case Enums.OperationTypeCode.SelectAll:
                    return "-- Select All rows";

                case Enums.OperationTypeCode.SelectAllByForeignKey:
                    return "-- Select all rows based on a foreign key";

                case Enums.OperationTypeCode.SelectAllByForeignKeyCount:
                    return "-- Get count of rows returnable by this query";

                case Enums.OperationTypeCode.SelectOneByUniqueConstraint:
                    return "-- Select one row by a unique constraint";

                case Enums.OperationTypeCode.SelectAllBySearchFieldsCount:
                    return "-- Get count of rows returnable by this query";

                default:
                    return "";
            }
        }
        /// <summary>
        /// Writes the banner that precedes each generated procedure and schema update. The
        /// timestamp is the local time at writing, formatted with the current culture by
        /// DateTime.ToString().
        /// </summary>
        protected virtual void _writeSpCompanyComment(StreamEscapedWriter streamW)
        {
            streamW.WriteLine("------------------------------------------------------------");
            streamW.WriteLine("-- Stored procedure generated by CodeTrigger");
            streamW.WriteLine("-- This script was generated on " + DateTime.Now.ToString());
            streamW.WriteLine("------------------------------------------------------------");
        }
        /// <summary>
        /// Writes a DELETE whose WHERE clause ANDs an equality test for every input field. For
        /// DeleteAllByForeignKey each test also matches a NULL column when its parameter is NULL,
        /// because "= NULL" is never true in SQL.
        /// </summary>
        protected virtual void _writeSpDeleteBlock(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            streamW.WriteLine("-- delete all matching from the table");
            // This comment is written only as text; the actual error-code assignment appears at
            // the end of the body and also requires an error-code field.
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }
            streamW.WriteLine("DELETE [" + op.SchemaName + "].[" + dbEntityName + "]");
            // With no input fields no WHERE clause is written, so the DELETE covers the whole
            // table.
            if (op.InputFields.Count > 0)
            {
                streamW.WriteLine("WHERE ");
                string whereComma = "";
                foreach (IEntityField entityField in op.InputFields)
                {
                    string whereIsNull = "";
                    if (op.OperationTypeCode == Enums.OperationTypeCode.DeleteAllByForeignKey)
                    {
                        whereIsNull = " OR ([" + entityField.FieldName + "] IS NULL AND " + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters)
                            + " IS NULL)";
                    }
                    streamW.WriteLine(whereComma + "[" + entityField.FieldName + "] = "
                        + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + whereIsNull);
                    whereComma = "AND ";
                }
            }
            // @@ERROR holds the error number of the statement just before it (0 on success), so
            // this SELECT must directly follow the DELETE to report that statement's result in the
            // error-code output parameter.
            IEntityField errorCodeField = op.GetErrorCodeField();
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode && errorCodeField != null)
            {
                streamW.WriteLine("-- returning the error code if any");
                streamW.WriteLine("SELECT " + errorCodeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " = @@ERROR");
            }
        }
        /// <summary>
        /// Writes a COUNT(*) over the table, filtered by an AND of equality tests on every input
        /// field; for SelectAllByForeignKeyCount a NULL parameter also matches NULL columns. With
        /// no input fields the count covers the whole table.
        /// </summary>
        protected virtual void _writeSpSelectCountBlock(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            streamW.WriteLine("-- selects count of all rows from the table");
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }
            streamW.WriteLine("SELECT COUNT(*)");
            streamW.WriteLine("FROM [" + op.SchemaName + "].[" + dbEntityName + "]");
            if (op.InputFields.Count > 0)
            {
                streamW.WriteLine("WHERE ");
                string whereComma = "";
                foreach (IEntityField entityField in op.InputFields)
                {
                    string whereIsNull = "";
                    if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByForeignKeyCount)
                    {
                        whereIsNull = " OR ([" + entityField.FieldName + "] IS NULL AND " + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters)
                            + " IS NULL)";
                    }
                    streamW.WriteLine(whereComma + "[" + entityField.FieldName + "] = "
                        + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + whereIsNull);
                    whereComma = "AND ";
                }
            }
            // Copies @@ERROR of the COUNT statement into the error-code output parameter when the
            // preference is on and the operation has such a field.
            IEntityField errorCodeField = op.GetErrorCodeField();
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode && errorCodeField != null)
            {
                streamW.WriteLine("-- returning the error code if any");
                streamW.WriteLine("SELECT " + errorCodeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " = @@ERROR");
            }
        }
        /// <summary>
        /// Writes a SELECT of the operation's SelectFields, filtered by an AND of equality tests on
        /// each input field. It serves SelectAll (no inputs, so no WHERE), SelectOneByPrimaryKey,
        /// SelectOneByUniqueConstraint, SelectAllByForeignKey and Unknown.
        /// </summary>
        protected virtual void _writeSpSelectAllBlock(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            streamW.WriteLine("-- selects all rows from the table");
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }
            streamW.WriteLine("SELECT ");
            // Commas lead each column after the first, so SelectFields A, B, C write "[A]",
            // ",[B]", ",[C]". An empty SelectFields list leaves a bare SELECT.
            string selectComma = "";
            for (int i = 0; i < op.SelectFields.Count; i++)
            {
                streamW.WriteLine(selectComma + "[" + op.SelectFields[i].FieldName + "]");
                selectComma = ",";
            }
            streamW.WriteLine("FROM [" + op.SchemaName + "].[" + dbEntityName + "]");
            if (op.InputFields.Count > 0)
            {
                streamW.WriteLine("WHERE ");
                string whereComma = "";
                foreach (IEntityField entityField in op.InputFields)
                {
                    string whereIsNull = "";
                    // Only the foreign-key variant adds the NULL-to-NULL match, so passing NULL
                    // returns the rows whose foreign key column is NULL.
                    if (op.OperationTypeCode == Enums.OperationTypeCode.SelectAllByForeignKey)
                    {
                        whereIsNull = " OR ([" + entityField.FieldName + "] IS NULL AND " + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters)
                            + " IS NULL)";
                    }
                    streamW.WriteLine(whereComma + "[" + entityField.FieldName + "] = "
                        + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + whereIsNull);
                    whereComma = "AND ";
                }
            }
            // Copies @@ERROR of the SELECT into the error-code output parameter when the
            // preference is on and the operation has such a field.
            IEntityField errorCodeField = op.GetErrorCodeField();
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode && errorCodeField != null)
            {
                streamW.WriteLine("-- returning the error code if any");
                streamW.WriteLine("SELECT " + errorCodeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " = @@ERROR");
            }
        }
        /// <summary>
        /// Writes a search SELECT in which every input field is an optional filter: a field marked
        /// IsSearchExactOnly is compared with "=", any other with LIKE, and a NULL parameter turns
        /// that filter off.
        /// </summary>
        protected virtual void _writeSpSelectAllSearchBlock(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            streamW.WriteLine("-- selects all rows from the table according to search criteria");
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }
            streamW.WriteLine("SELECT ");
            for (int i = 0; i < op.SelectFields.Count; i++)
            {
                // Here the comma trails each column except the last, giving the same column list
                // as the leading-comma style used in _writeSpSelectAllBlock.
                string selectComma = i < op.SelectFields.Count - 1 ? "," : "";
                streamW.WriteLine("[" + op.SelectFields[i].FieldName + "]" + selectComma);
            }
            streamW.WriteLine("FROM [" + op.SchemaName + "].[" + dbEntityName + "]");
            if (op.InputFields.Count > 0)
            {
                streamW.WriteLine("WHERE ");
                string whereComma = "";
                foreach (IEntityField entityField in op.InputFields)
                {
                    // With LIKE the caller supplies any wildcard characters inside the parameter
                    // value; without a wildcard LIKE acts as an exact match.
                    string stringLikeOrExact = entityField.IsSearchExactOnly ? "=" : "LIKE";
                    // "(col LIKE p OR p is null)" is true for every row when p is NULL, so each
                    // omitted search parameter drops its condition from the AND chain.
                    streamW.WriteLine(whereComma + "([" + entityField.FieldName + "] " + stringLikeOrExact + " "
                        + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " OR "
                        + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters)
                        + " is null)");
                    whereComma = "AND ";
                }
            }
            // Copies @@ERROR of the search SELECT into the error-code output parameter when the
            // preference is on and the operation has such a field.
            IEntityField errorCodeField = op.GetErrorCodeField();
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode && errorCodeField != null)
            {
                streamW.WriteLine("-- returning the error code if any");
                streamW.WriteLine("SELECT " + errorCodeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " = @@ERROR");
            }
        }

        protected virtual void _writeSpSelectAllByCriteriaProjectionBlock(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)

        {
            streamW.WriteLine("-- selects all rows from the table according to search criteria");
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }

            // These names look up the dynamic parameters that WriteSp appended to InputFields for
            // this call; invoking the method without those fields present leaves these locals null
            // and the SqlParamName calls below throw.
            var fieldsField = op.GetFieldByFieldName("FieldsField");
            var whereField = op.GetFieldByFieldName("WhereClause");
            var orderField = op.GetFieldByFieldName("OrderClause");
            var skipField = op.GetFieldByFieldName("SkipClause");
            var takeField = op.GetFieldByFieldName("TakeClause");

            streamW.WriteLine("DECLARE @SQL VARCHAR(4000) ");
            // The opening quote starts a string literal that spans lines, so the written SQL
            // becomes "SET @SQL = '<newline>SELECT ' + <fields> + '<newline>FROM
            // [schema].[table]'".
            streamW.WriteLine("SET @SQL = '");

            streamW.WriteLine("SELECT ' + " + fieldsField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters)+ " + '");


            streamW.WriteLine("FROM [" + op.SchemaName + "].[" + dbEntityName + "]'");

            // Comparing with '' is true only for a non-empty string; a NULL parameter makes the
            // comparison unknown, so the IF skips it and the clause is left out.
            streamW.WriteLine("IF " + whereField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " > ''" );
            streamW.WriteLine("SET @SQL = @SQL + ' WHERE ' + " + whereField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) );

            streamW.WriteLine("IF " + orderField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " > ''");
            streamW.WriteLine("SET @SQL = @SQL + ' ORDER BY ' + " + orderField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) );

            // Skip and take text is appended after a single space without any keyword, so the
            // caller passes the whole clause text for each.
            streamW.WriteLine("IF " + skipField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " > ''");
            streamW.WriteLine("SET @SQL = @SQL + ' ' + " + skipField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters));

            streamW.WriteLine("IF " + takeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " > ''");
            streamW.WriteLine("SET @SQL = @SQL + ' ' + " + takeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters));

            // EXEC(@SQL) runs the assembled statement as its own batch, and its result set is what
            // the procedure returns.
            streamW.WriteLine("EXEC(@SQL)");


            // Copies @@ERROR of the EXEC into the error-code output parameter when the preference
            // is on and the operation has such a field.
            IEntityField errorCodeField = op.GetErrorCodeField();
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode && errorCodeField != null)
            {
                streamW.WriteLine("-- returning the error code if any");
                streamW.WriteLine("SELECT " + errorCodeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " = @@ERROR");
            }
        }

        protected virtual void _writeSpSelectAllByCriteriaBlock(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            streamW.WriteLine("-- selects all rows from the table according to search criteria");
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }

            var whereField = op.GetFieldByFieldName("WhereClause");
            var orderField = op.GetFieldByFieldName("OrderClause");
            var skipField = op.GetFieldByFieldName("SkipClause");
            var takeField = op.GetFieldByFieldName("TakeClause");

            // @SQL is declared VARCHAR(4000), so the assembled statement, including all appended
            // clause text, is held in at most 4000 characters.
            streamW.WriteLine("DECLARE @SQL VARCHAR(4000) ");
            streamW.WriteLine("SET @SQL = '");

            streamW.WriteLine("SELECT ");
            for (int i = 0; i < op.SelectFields.Count; i++)
            {
                string selectComma = i < op.SelectFields.Count - 1 ? "," : "";
                streamW.WriteLine("[" + op.SelectFields[i].FieldName + "]" + selectComma);
            }

            streamW.WriteLine("FROM [" + op.SchemaName + "].[" + dbEntityName + "]");
            
            // This lone quote closes the multi-line literal opened by "SET @SQL = '", so the
            // column list and FROM line become part of the string.
            streamW.WriteLine("'");

            streamW.WriteLine("IF " + whereField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " > ''");
            streamW.WriteLine("SET @SQL = @SQL + ' WHERE ' + " + whereField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters));

            streamW.WriteLine("IF " + orderField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " > ''");
            streamW.WriteLine("SET @SQL = @SQL + ' ORDER BY ' + " + orderField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters));

            streamW.WriteLine("IF " + skipField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " > ''");
            streamW.WriteLine("SET @SQL = @SQL + ' ' + " + skipField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters));

            streamW.WriteLine("IF " + takeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " > ''");
            streamW.WriteLine("SET @SQL = @SQL + ' ' + " + takeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters));

            streamW.WriteLine("EXEC(@SQL)");

            // Copies @@ERROR of the EXEC into the error-code output parameter when the preference
            // is on and the operation has such a field.
            IEntityField errorCodeField = op.GetErrorCodeField();
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode && errorCodeField != null)
            {
                streamW.WriteLine("-- returning the error code if any");
                streamW.WriteLine("SELECT " + errorCodeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " = @@ERROR");
            }
        }

        /// <summary>
        /// Writes a dynamic COUNT(*) over the table, with only the where text appended when it is
        /// non-empty; order, skip and take parameters are not added for this code in WriteSp and
        /// are not used here.
        /// </summary>
        protected virtual void _writeSpSelectAllByCriteriaCountBlock(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            streamW.WriteLine("-- selects count of all rows from the table according to search criteria");
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }

            var whereField = op.GetFieldByFieldName("WhereClause");
            
            streamW.WriteLine("DECLARE @SQL VARCHAR(4000) ");
            streamW.WriteLine("SET @SQL = '");

            streamW.WriteLine("SELECT COUNT(*)");
            
            streamW.WriteLine("FROM [" + op.SchemaName + "].[" + dbEntityName + "]");

            streamW.WriteLine("'");

            streamW.WriteLine("IF " + whereField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " > ''");
            streamW.WriteLine("SET @SQL = @SQL + ' WHERE ' + " + whereField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters));

            streamW.WriteLine("EXEC(@SQL)");
            
            // Copies @@ERROR of the EXEC into the error-code output parameter when the preference
            // is on and the operation has such a field.
            IEntityField errorCodeField = op.GetErrorCodeField();
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode && errorCodeField != null)
            {
                streamW.WriteLine("-- returning the error code if any");
                streamW.WriteLine("SELECT " + errorCodeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " = @@ERROR");
            }
        }

        /// <summary>
        /// Writes the count that matches _writeSpSelectAllSearchBlock: the same optional "=" or
        /// LIKE filters with NULL meaning "no filter", but returning COUNT(*) instead of columns.
        /// </summary>
        protected virtual void _writeSpSelectAllSearchCountBlock(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            streamW.WriteLine("-- selects count of all rows from the table according to search criteria");
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any");
            }
            streamW.WriteLine("SELECT COUNT(*)");
            streamW.WriteLine("FROM [" + op.SchemaName + "].[" + dbEntityName + "]");
            if (op.InputFields.Count > 0)
            {
                streamW.WriteLine("WHERE ");
                string whereComma = "";
                foreach (IEntityField entityField in op.InputFields)
                {
                    // The "=" or LIKE choice and the "OR param is null" test must stay in step
                    // with the search select, so the count equals the number of rows that search
                    // returns.
                    string stringLikeOrExact = entityField.IsSearchExactOnly ? "=" : "LIKE";
                    streamW.WriteLine(whereComma + "([" + entityField.FieldName + "] " + stringLikeOrExact + " "
                        + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " OR "
                        + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters)
                        + " is null)");
                    whereComma = "AND ";
                }
            }
            // Copies @@ERROR of the COUNT into the error-code output parameter when the preference
            // is on and the operation has such a field.
            IEntityField errorCodeField = op.GetErrorCodeField();
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode && errorCodeField != null)
            {
                streamW.WriteLine("-- returning the error code if any");
                streamW.WriteLine("SELECT " + errorCodeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " = @@ERROR");
            }
        }
        /// <summary>
        /// Writes an INSERT of every input field, then reads the output fields back from the new
        /// row, located by its primary key inputs or, when none are present, by its identity value.
        /// </summary>
        protected virtual void _writeSpInsertBlock(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            streamW.WriteLine("-- inserts a new row into the table");
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any, and the identity field, if any");
            }
            streamW.WriteLine("INSERT [" + op.SchemaName + "].[" + dbEntityName + "]");
            streamW.WriteLine("(");
            string insertIntoComma = "";
            // The column list and the VALUES list both walk InputFields by index in the same
            // order, so the Nth column always receives the Nth parameter.
            for (int i = 0; i < op.InputFields.Count; i++)
            {
                streamW.WriteLine(insertIntoComma + "[" + op.InputFields[i].FieldName + "]");
                insertIntoComma = ",";
            }
            streamW.WriteLine(")");
            streamW.WriteLine("VALUES");
            streamW.WriteLine("(");
            string valuesComma = "";
            for (int j = 0; j < op.InputFields.Count; j++)
            {
                streamW.WriteLine(valuesComma + op.InputFields[j].SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters));
                valuesComma = ",";
            }
            streamW.WriteLine(")");


            // A primary key supplied as input takes priority over the identity column for locating
            // the new row; SCOPE_IDENTITY() is used only when no input field is a primary key.
            IEntityField identityEntityField = op.GetIdentityField();
            bool hasPrimaryKey = false;

            foreach (IEntityField entityField in op.InputFields)
            {
                if (entityField.IsPrimaryKey)
                {
                    hasPrimaryKey = true;
                }
            }

            if (hasPrimaryKey || identityEntityField != null)
            {
                // Without output fields nothing needs reading back, so the SELECT is skipped even
                // when a key is known.
                if (op.OutputFields.Count > 0)
                {
                    valuesComma = "";
                    streamW.WriteLine("SELECT ");
                    for (int i = 0; i < op.OutputFields.Count; i++)
                    {
                        // The error-code field is an output parameter but not a table column, so
                        // it is left out here and assigned from @@ERROR at the end instead.
                        if (op.OutputFields[i] != op.GetErrorCodeField())
                        {
                            // "SELECT p = [col] FROM ..." assigns column values to the output
                            // parameters instead of returning a result set, so values set by the
                            // table (identity, defaults) reach the caller.
                            streamW.WriteLine(valuesComma + op.OutputFields[i].SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters)
                                + " = [" + op.OutputFields[i].FieldName + "]"
                                );
                            valuesComma = ",";
                        }
                    }
                    valuesComma = "";
                    streamW.WriteLine("FROM [" + op.SchemaName + "].[" + dbEntityName + "]");
                    streamW.WriteLine("WHERE ");

                    if (hasPrimaryKey)
                    {
                        string primaryKeyWhere = "";
                        foreach (IEntityField entityField in op.InputFields)
                        {
                            if (entityField.IsPrimaryKey)
                            {
                                streamW.WriteLine(primaryKeyWhere + "[" + entityField.FieldName + "] = "
                                    + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters));
                                primaryKeyWhere = "AND ";
                            }
                        }
                    }
                    else
                    {
                        // SCOPE_IDENTITY() returns the last identity value created in the current
                        // scope, which is the row inserted just above.
                        streamW.WriteLine("[" + identityEntityField.FieldName + "] = SCOPE_IDENTITY()");
                    }
                }
            }
            // This @@ERROR follows the read-back SELECT when one was written, so it reports that
            // statement's result; otherwise it reports the INSERT's.
            IEntityField errorCodeField = op.GetErrorCodeField();
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode && errorCodeField != null)
            {
                streamW.WriteLine("-- returning the error code if any");
                streamW.WriteLine("SELECT " + errorCodeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " = @@ERROR");
            }
        }
        /// <summary>
        /// Writes an UPDATE that sets every non-key input field and filters on every key input
        /// field, optionally preceded by the concurrency check and followed by a read-back of the
        /// output fields.
        /// </summary>
        protected virtual void _writeSpUpdateBlock(MSQL1_DataSourceController msql1DataSource, IDataObjectOperation op, string dbEntityName, StreamEscapedWriter streamW)
        {
            streamW.WriteLine("-- updates a row in the table based on the primary key");
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode)
            {
                streamW.WriteLine("-- returning the error code if any, and the identity field, if any");
            }
            streamW.WriteLine("");

            // The concurrency block must come before the UPDATE, because it raises the stale-data
            // error first and sets the version parameter that the UPDATE then writes.
            if (msql1DataSource.GeneralSettings.GenerateConcurrencyManagement)
            {
                this._writeSpConcurrencyBlock(msql1DataSource, op, dbEntityName, streamW);
            }

            streamW.WriteLine("UPDATE [" + op.SchemaName + "].[" + dbEntityName + "]");
            streamW.WriteLine("SET");
            string updateSetComma = "";
            // Primary key fields are left out of SET since they identify the row; they appear only
            // in the WHERE clause below.
            for (int i = 0; i < op.InputFields.Count; i++)
            {
                if (!op.InputFields[i].IsPrimaryKey)
                {
                    streamW.WriteLine(updateSetComma + "[" + op.InputFields[i].FieldName + "] = "
                        + op.InputFields[i].SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters));
                    updateSetComma = ",";
                }
            }
            if (op.InputFields.Count > 0)
            {
                streamW.WriteLine("WHERE ");
                string primaryKeyWhere = "";
                foreach (IEntityField entityField in op.InputFields)
                {
                    if (entityField.IsPrimaryKey)
                    {
                        streamW.WriteLine(primaryKeyWhere + "[" + entityField.FieldName + "] = "
                            + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters));
                        primaryKeyWhere = "AND ";
                    }
                }
            }
            // hasPrimaryKey governs only the read-back below: without a key input there is no way
            // to find the updated row again, so the output parameters are not assigned.
            bool hasPrimaryKey = false;
            foreach (IEntityField entityField in op.InputFields)
            {
                if (entityField.IsPrimaryKey)
                {
                    hasPrimaryKey = true;
                }
            }
            if (hasPrimaryKey && op.OutputFields.Count > 0)
            {
                updateSetComma = "";
                streamW.WriteLine("SELECT ");
                for (int i = 0; i < op.OutputFields.Count; i++)
                {
                    // The error-code field is excluded because it is not a column; it is filled
                    // from @@ERROR after this SELECT.
                    if (op.OutputFields[i] != op.GetErrorCodeField())
                    {
                        streamW.WriteLine(updateSetComma + op.OutputFields[i].SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters)
                            + " = [" + op.OutputFields[i].FieldName + "]");

                        updateSetComma = ",";
                    }
                }
                updateSetComma = "";
                streamW.WriteLine("FROM [" + op.SchemaName + "].[" + dbEntityName + "]");
                streamW.WriteLine("WHERE ");
                string primaryKeyWhere = "";
                foreach (IEntityField entityField in op.InputFields)
                {
                    if (entityField.IsPrimaryKey)
                    {
                        streamW.WriteLine(primaryKeyWhere + "[" + entityField.FieldName + "] = "
                            + entityField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters));
                        primaryKeyWhere = "AND ";
                    }
                }
            }

            // This @@ERROR follows the read-back SELECT when one was written, otherwise the
            // UPDATE, and reports that statement's error number through the error-code parameter.
            IEntityField errorCodeField = op.GetErrorCodeField();
            if (msql1DataSource.DAOPreferences.SPReturnErrorCode && errorCodeField != null)
            {
                streamW.WriteLine("-- returning the error code if any");
                streamW.WriteLine("SELECT " + errorCodeField.SqlParamName(msql1DataSource.DAOPreferences.SPPrefixParameters) + " = @@ERROR");
            }
        }
    }
}
