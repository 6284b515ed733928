/*
 * Generates Oracle PL/SQL script text for one data object: an anonymous block that adds a
 * concurrency version column when it is missing, and a package specification plus package body
 * holding one procedure per chosen operation. WriteOperations drives the package output. For each
 * operation it calls a declaration writer and a body writer, in the same order, and the body
 * writer dispatches on the operation type to a statement writer. Both the declaration and body
 * writers temporarily add dynamic criteria fields (where, order, fields, skip, take) to the
 * operation's InputFields and remove them before returning, so the operation object is shared
 * mutable state during each call. All text goes straight to the supplied writer.
 */
namespace ValtaTo.CodeWriters.CS.OracleSQL1
{
    using ValtaTo.Common;
    using ValtaTo.DataSources;
    using ValtaTo.DataSources.Common;
    using ValtaTo.Interfaces;
    using System;
    using System.Collections.Generic;
    using OperationTypeCode = ValtaTo.Enums.OperationTypeCode;

    /// <summary>
    /// Holds no fields, and every private helper is static, working only on its arguments.
    /// </summary>
    public sealed class OracleSpWriter
    {
        public OracleSpWriter()
        {
        }

        public void OpenSpFileForWriting(OracleSQL1_DataSourceController oracleSql1DataSource, StreamEscapedWriter spStreamW)
        {
        }

        public void CloseSpFileForWriting(OracleSQL1_DataSourceController oracleSql1DataSource, StreamEscapedWriter spStreamW)
        {
            //--NOOP
        }

        /// <summary>
        /// Writes a self-contained anonymous PL/SQL block that adds the version column used for
        /// optimistic concurrency to the entity's table only if it is not there yet, so running the
        /// script a second time leaves the table unchanged. It starts with the same banner as the
        /// package output. Example: entity Orders and column Version give a counter ORDERS_CEXISTS
        /// and a check for TABLE_NAME 'ORDERS' and COLUMN_NAME 'VERSION'.
        /// </summary>
        public void WriteConcurrencySchemaUpdate(DataObject dataObject, StreamEscapedWriter spStreamW, string columnName)
        {
            IEntity entity = dataObject.Entity;

            WriteFileHeader(spStreamW);

            spStreamW.WriteLine("--SCHEMA ENTITY UPDATE TO SUPPORT CONCURRENCY MANAGEMENT");
            // The local counter is named after the upper-cased entity and receives the number of
            // matching dictionary rows, which decides whether the ALTER runs.
            spStreamW.WriteLine("DECLARE {0}_CEXISTS INTEGER;", entity.EntityName.ToUpper());
            spStreamW.WriteLine("BEGIN");
            // USER_TAB_COLUMNS stores unquoted identifiers in upper case, which is why both the
            // table and column names are upper-cased before the comparison; a mixed-case name
            // would never match, and the ALTER would be attempted every time.
            spStreamW.WriteLine("SELECT COUNT(*) INTO {0}_CEXISTS FROM USER_TAB_COLUMNS", entity.EntityName.ToUpper());
            spStreamW.WriteLine("WHERE TABLE_NAME = '{0}' AND COLUMN_NAME = '{1}';", entity.EntityName.ToUpper(), columnName.ToUpper());
            spStreamW.WriteLine("IF {0}_CEXISTS = 0 THEN", entity.EntityName.ToUpper());
            // DDL cannot run directly inside a PL/SQL block, so the ALTER goes through EXECUTE
            // IMMEDIATE. DEFAULT 0 NOT NULL gives existing rows version 0, the same starting value
            // the generated insert procedure hands back.
            spStreamW.WriteLine("EXECUTE IMMEDIATE 'ALTER TABLE {0} ADD {1} NUMBER(9,0) DEFAULT 0 NOT NULL';", entity.EntityName.ToUpper(), columnName.ToUpper());
            spStreamW.WriteLine("END IF;");
            spStreamW.WriteLine("END;");
            spStreamW.WriteLine("---------------------------------------------------------");
            // The lone slash on its own line ends the PL/SQL block for Oracle script runners,
            // which otherwise keep reading it as part of the block.
            spStreamW.WriteLine("/" + Environment.NewLine + "--END OF SCHEMA CHANGES");
            spStreamW.WriteLine("");
        }

        /// <summary>
        /// Writes the package specification first and the package body second, walking
        /// dataObject.Operations twice with the same filter so the spec and body list the same
        /// procedures in the same order. An operation is written when it is Selected or when
        /// forcedWrite is true, so forcedWrite writes every operation regardless of selection. If
        /// no operation qualifies, an empty package and body are still written.
        /// </summary>
        public void WriteOperations(OracleSQL1_DataSourceController oracleSql1DataSource, DataObject dataObject, StreamEscapedWriter spStreamW, bool forcedWrite)
        {
            WriteFileHeader(spStreamW);

            // The package name is P plus the upper-cased entity name; for example, entity Customer
            // gives PCUSTOMER. The matching END lines repeat this name.
            spStreamW.WriteLine("CREATE OR REPLACE PACKAGE P{0} IS", dataObject.Entity.EntityName.ToUpper());
            spStreamW.WriteLine("");

            foreach (IDataObjectOperation operation in dataObject.Operations)
            {
                if (operation.Selected || forcedWrite)
                {
                    WritePackageDeclaration(oracleSql1DataSource, operation, dataObject.Entity.EntityName, spStreamW);
                }
            }

            spStreamW.WriteLine("END P{0};", dataObject.Entity.EntityName.ToUpper());
            // The slash ends the CREATE OR REPLACE PACKAGE statement, so the runner compiles the
            // spec before the body that follows.
            spStreamW.WriteLine("/" + Environment.NewLine + "--END OF DECLARATION");
            spStreamW.WriteLine("");

            // The body loop repeats the spec loop's filter, so each procedure declared in the spec
            // gets a body here.
            spStreamW.WriteLine("CREATE OR REPLACE PACKAGE BODY P{0} IS", dataObject.Entity.EntityName.ToUpper());
            spStreamW.WriteLine("");

            foreach (IDataObjectOperation operation in dataObject.Operations)
            {
                if (operation.Selected || forcedWrite)
                {
                    WritePackageBody(oracleSql1DataSource, operation, dataObject.Entity.EntityName, spStreamW);
                }
            }

            spStreamW.WriteLine("END P{0};", dataObject.Entity.EntityName.ToUpper());
            spStreamW.WriteLine("/" + Environment.NewLine + "--END OF PACKAGE");
        }

        /// <summary>
        /// Writes one procedure heading, ending with ';', for the package spec. The parameter list
        /// has three parts: input-only parameters, then output parameters (IN OUT when the field is
        /// also an input), then one trailing P_COUNT or RESULTS parameter chosen by operation type.
        /// WritePackageBody builds the same list. Oracle requires the body heading to match the
        /// spec, so any change here must be made in both places.
        /// </summary>
        private static void WritePackageDeclaration(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation ssOperation, string entityName, StreamEscapedWriter spStreamW)
        {
            spStreamW.WriteLine(Environment.NewLine + GetOperationComments(ssOperation.OperationTypeCode));
            spStreamW.WriteLine("PROCEDURE " + ssOperation.ProcedureName + "(");

            // Special Cases for stored procedures. Should consider moving this to datasource level
            bool usesSelectAllByCriteriaSignature = ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteria
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaCount;
            bool usesSelectAllByCriteriaCloseSignature = ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteria
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection;
            bool usesSelectAllByCriteriaEndSignature = ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteria
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection;

            bool usesSelectAllByCriteriaEndSignatureWithFields = ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection;
            // The dynamic fields are kept in locals so the cleanup step at the end removes exactly
            // the objects that were added here.
            IEntityField newSearchWhereField = OracleSQL1FieldTypeConverter.NewDynamicWhereField;
            IEntityField newSearchOrderField = OracleSQL1FieldTypeConverter.NewDynamicOrderField;
            IEntityField newSearchFieldsField = OracleSQL1FieldTypeConverter.NewDynamicFieldsField;
            IEntityField newSkipField = OracleSQL1FieldTypeConverter.NewDynamicSkipField;
            IEntityField newTakeField = OracleSQL1FieldTypeConverter.NewDynamicTakeField;
            // Criteria operations get extra input fields only for the duration of this call. All
            // three criteria types get the where field. SelectAllByCriteria and its projection
            // also get order, skip and take, and only the projection gets the fields-list field.
            // They are added before the parameter loops run and removed after the heading is
            // written.
            if (usesSelectAllByCriteriaEndSignatureWithFields) { ssOperation.InputFields.Add(newSearchFieldsField); }
            if (usesSelectAllByCriteriaSignature) { ssOperation.InputFields.Add(newSearchWhereField); }
            if (usesSelectAllByCriteriaCloseSignature) { ssOperation.InputFields.Add(newSearchOrderField); }
            if (usesSelectAllByCriteriaEndSignature) { ssOperation.InputFields.Add(newSkipField); }
            if (usesSelectAllByCriteriaEndSignature) { ssOperation.InputFields.Add(newTakeField); }

            string lineText = "";
            string comma = "";

            // Criteria operations take every input as a plain VARCHAR rather than a
            // column-anchored type. Their where, order, fields, skip and take values are SQL text
            // fragments that the body concatenates into a dynamic statement.
            if (usesSelectAllByCriteriaSignature)
            {
                foreach (IEntityField inputField in ssOperation.ExclusivelyInputFields)
                {
                    // Inputs whose names contain WHERE, ORDER, SKIPCLAUSE or TAKECLAUSE default to
                    // NULL so callers may omit them; the body only appends a clause when its
                    // parameter is not null. Any other input, such as the projection's field list,
                    // has no default and must be passed.
                    if (!inputField.FieldName.ToUpper().Contains("WHERE") && !inputField.FieldName.ToUpper().Contains("ORDER") && !inputField.FieldName.ToUpper().Contains("SKIPCLAUSE") && !inputField.FieldName.ToUpper().Contains("TAKECLAUSE"))
                    {
                        lineText = comma + inputField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IN VARCHAR";
                    }
                    else
                    {
                        lineText = comma + inputField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IN VARCHAR := NULL";
                    }

                    // Leading-comma style: the first parameter line gets no comma and every later
                    // one starts with one, e.g. 'A IN ...', ',B IN ...', ',C OUT ...'. The comma
                    // variable carries over into the output loop and the trailing parameter, so
                    // only the very first line written has no comma.
                    comma = ",";
                    spStreamW.WriteLine(lineText);
                }
            }
            else
            {
                // Non-criteria operations anchor each input to its column type with
                // ENTITY.COLUMN%TYPE, so the parameter type follows the column's definition in the
                // database.
                foreach (IEntityField inputField in ssOperation.ExclusivelyInputFields)
                {
                    // Search-field operations give every input a NULL default. Together with the
                    // '(COLUMN op param OR param is null)' predicates written by the search
                    // writers, an omitted parameter drops that filter.
                    if (ssOperation.OperationTypeCode != OperationTypeCode.SelectAllBySearchFields && ssOperation.OperationTypeCode != OperationTypeCode.SelectAllBySearchFieldsCount && !usesSelectAllByCriteriaSignature)
                    {
                        lineText = comma + inputField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IN " + entityName + "." + inputField.FieldName.ToUpper() + "%TYPE";
                    }
                    else
                    {
                        lineText = comma + inputField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IN " + entityName + "." + inputField.FieldName.ToUpper() + "%TYPE := NULL";
                    }

                    comma = ",";
                    spStreamW.WriteLine(lineText);
                }
            }

            // Error code and error message fields get fixed NUMBER and VARCHAR2 types instead of a
            // %TYPE anchor; every other output is anchored to its column with %TYPE.
            foreach (IEntityField outputField in ssOperation.OutputFields)
            {
                // A field listed in both InputFields and OutputFields becomes IN OUT, which lets
                // the generated code both read and assign it, as the version check does with the
                // concurrency parameter.
                string modifier = ssOperation.InputFields.Contains(outputField) ? " IN OUT " : " OUT ";
                if (outputField == ssOperation.GetErrorCodeField())
                {
                    lineText = comma + outputField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + modifier + "NUMBER";
                }
                else if (outputField == ssOperation.GetErrorMsgField())
                {
                    lineText = comma + outputField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + modifier + "VARCHAR2";
                }
                else
                {
                    lineText = comma + outputField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + modifier + entityName + "." + outputField.FieldName.ToUpper() + "%TYPE";
                }

                comma = ",";
                spStreamW.WriteLine(lineText);
            }
            lineText = "";

            // The trailing parameter is P_COUNT OUT NUMBER for count operations and RESULTS OUT
            // SYS_REFCURSOR for row-returning ones. The statement writers fill these exact names:
            // P_COUNT through SELECT ... INTO or EXECUTE IMMEDIATE ... INTO, and RESULTS through
            // OPEN ... FOR. The criteria codes are tested here by name because the two helper
            // predicates do not include them.
            if (IsCountOperation(ssOperation)
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaCount)
            {
                lineText = comma + "P_COUNT OUT NUMBER";
            }
            else if (IsResultSetOperation(ssOperation)
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteria
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection)
            {
                lineText = comma + "RESULTS OUT SYS_REFCURSOR";
            }
            // For inserts, updates and deletes lineText stays empty, and just a blank line is
            // written before the closing parenthesis.
            spStreamW.WriteLine(lineText);
            // The spec form ends with ');', while the body form ends with ')' followed by IS.
            spStreamW.WriteLine(");");

            // cleanup step
            if (usesSelectAllByCriteriaEndSignatureWithFields) { ssOperation.InputFields.Remove(newSearchFieldsField); }
            // Removing the added fields restores InputFields to what it was on entry. Without
            // this, WritePackageBody, which runs later for the same operation and adds the same
            // kinds of fields, would see each of them twice.
            if (usesSelectAllByCriteriaSignature) { ssOperation.InputFields.Remove(newSearchWhereField); }
            if (usesSelectAllByCriteriaCloseSignature) { ssOperation.InputFields.Remove(newSearchOrderField); }
            if (usesSelectAllByCriteriaEndSignature) { ssOperation.InputFields.Remove(newSkipField); }
            if (usesSelectAllByCriteriaEndSignature) { ssOperation.InputFields.Remove(newTakeField); }
        }

        /// <summary>
        /// Writes one full procedure for the package body: the same heading as
        /// WritePackageDeclaration, then IS, local variable declarations, BEGIN, the statement
        /// chosen by operation type, and END. The dynamic criteria fields stay on the operation
        /// until after END is written, so the criteria statement writers, which look fields up by
        /// name, run while those fields are present.
        /// </summary>
        private static void WritePackageBody(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation ssOperation, string entityName, StreamEscapedWriter spStreamW)
        {
            spStreamW.WriteLine("PROCEDURE " + ssOperation.ProcedureName + "(");

            // Special Cases for stored procedures. Should consider moving this to datasource level
            bool usesSelectAllByCriteriaSignature = ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteria
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaCount;
            bool usesSelectAllByCriteriaCloseSignature = ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteria
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection;
            bool usesSelectAllByCriteriaEndSignature = ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteria
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection;

            bool usesSelectAllByCriteriaEndSignatureWithFields = ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection;
            IEntityField newSearchWhereField = OracleSQL1FieldTypeConverter.NewDynamicWhereField;
            IEntityField newSearchOrderField = OracleSQL1FieldTypeConverter.NewDynamicOrderField;
            IEntityField newSearchFieldsField = OracleSQL1FieldTypeConverter.NewDynamicFieldsField;
            IEntityField newSkipField = OracleSQL1FieldTypeConverter.NewDynamicSkipField;
            IEntityField newTakeField = OracleSQL1FieldTypeConverter.NewDynamicTakeField;
            // Same additions as in the declaration writer, and in the same order, so the body
            // heading lists the same parameters as the spec.
            if (usesSelectAllByCriteriaEndSignatureWithFields) { ssOperation.InputFields.Add(newSearchFieldsField); }
            if (usesSelectAllByCriteriaSignature) { ssOperation.InputFields.Add(newSearchWhereField); }
            if (usesSelectAllByCriteriaCloseSignature) { ssOperation.InputFields.Add(newSearchOrderField); }
            if (usesSelectAllByCriteriaEndSignature) { ssOperation.InputFields.Add(newSkipField); }
            if (usesSelectAllByCriteriaEndSignature) { ssOperation.InputFields.Add(newTakeField); }

            string lineText = "";
            string comma = "";

            if (usesSelectAllByCriteriaSignature)
            {
                foreach (IEntityField inputField in ssOperation.ExclusivelyInputFields)
                {
                    if (!inputField.FieldName.ToUpper().Contains("WHERE") && !inputField.FieldName.ToUpper().Contains("ORDER") && !inputField.FieldName.ToUpper().Contains("SKIPCLAUSE") && !inputField.FieldName.ToUpper().Contains("TAKECLAUSE"))
                    {
                        lineText = comma + inputField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IN VARCHAR";
                    }
                    else
                    {
                        lineText = comma + inputField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IN VARCHAR := NULL";
                    }

                    comma = ",";
                    spStreamW.WriteLine(lineText);
                }
            }
            else
            {
                foreach (IEntityField inputField in ssOperation.ExclusivelyInputFields)
                {
                    if (ssOperation.OperationTypeCode != OperationTypeCode.SelectAllBySearchFields && ssOperation.OperationTypeCode != OperationTypeCode.SelectAllBySearchFieldsCount && !usesSelectAllByCriteriaSignature)
                    {
                        lineText = comma + inputField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IN " + entityName + "." + inputField.FieldName.ToUpper() + "%TYPE";
                    }
                    else
                    {
                        lineText = comma + inputField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IN " + entityName + "." + inputField.FieldName.ToUpper() + "%TYPE := NULL";
                    }

                    comma = ",";
                    spStreamW.WriteLine(lineText);
                }
            }

            foreach (IEntityField outputField in ssOperation.OutputFields)
            {
                string modifier = ssOperation.InputFields.Contains(outputField) ? " IN OUT " : " OUT ";
                if (outputField == ssOperation.GetErrorCodeField())
                {
                    lineText = comma + outputField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + modifier + "NUMBER";
                }
                else if (outputField == ssOperation.GetErrorMsgField())
                {
                    lineText = comma + outputField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + modifier + "VARCHAR2";
                }
                else
                {
                    lineText = comma + outputField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + modifier + entityName + "." + outputField.FieldName.ToUpper() + "%TYPE";
                }

                comma = ",";
                spStreamW.WriteLine(lineText);
            }
            lineText = "";

            if (IsCountOperation(ssOperation)
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaCount)
            {
                lineText = comma + "P_COUNT OUT NUMBER";
            }
            else if (IsResultSetOperation(ssOperation)
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteria
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection)
            {
                lineText = comma + "RESULTS OUT SYS_REFCURSOR";
            }
            spStreamW.WriteLine(lineText);
            spStreamW.WriteLine(")");
            // IS opens the declaration section. PL/SQL allows local variables only between IS and
            // BEGIN, which is why WriteProcedureStatement and the SQLSTMT declaration are written
            // before BEGIN.
            spStreamW.WriteLine("IS");

            WriteProcedureStatement(oracleSql1DataSource, ssOperation, entityName, spStreamW);

            if (ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteria
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaCount
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection
                )
            {
                // SQLSTMT holds the dynamic SELECT text for the three criteria operations. At
                // VARCHAR(2000), the assembled statement, including any caller-supplied clauses,
                // must stay within 2000 characters or the assignment fails at run time.
                spStreamW.WriteLine($@"SQLSTMT VARCHAR(2000);");
            }

            // At most one branch runs for a given operation type, and a type with no branch gets
            // nothing between BEGIN and END. Several types share a writer: SelectAllCount and
            // SelectAllByForeignKeyCount both go to WriteOperationSelectAllCount, and four
            // single-row and multi-row selects go to WriteOperationSelectAll.
            spStreamW.WriteLine("BEGIN");
            if (ssOperation.OperationTypeCode == OperationTypeCode.InsertOne)
            {
                WriteOperationInsertOne(oracleSql1DataSource, ssOperation, entityName, spStreamW);
            }
            else if (ssOperation.OperationTypeCode == OperationTypeCode.UpdateOneByPrimaryKey)
            {
                WriteOperationUpdateOneByPrimaryKey(oracleSql1DataSource, ssOperation, entityName, spStreamW);
            }
            else if (ssOperation.OperationTypeCode == OperationTypeCode.SelectAllCount
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByForeignKeyCount)
            {
                WriteOperationSelectAllCount(oracleSql1DataSource, ssOperation, entityName, spStreamW);
            }
            else if (ssOperation.OperationTypeCode == OperationTypeCode.SelectAllBySearchFieldsCount)
            {
                WriteOperationSelectAllBySearchFieldsCount(oracleSql1DataSource, ssOperation, entityName, spStreamW);
            }
            else if (ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaCount)
            {
                WriteOperationSelectAllByCriteriaCount(oracleSql1DataSource, ssOperation, entityName, spStreamW);
            }
            else if (ssOperation.OperationTypeCode == OperationTypeCode.SelectOneByPrimaryKey
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByForeignKey
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAll
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectOneByUniqueConstraint)
            {
                WriteOperationSelectAll(oracleSql1DataSource, ssOperation, entityName, spStreamW);
            }
            else if (ssOperation.OperationTypeCode == OperationTypeCode.SelectAllBySearchFields)
            {
                WriteOperationSelectAllBySearchFields(oracleSql1DataSource, ssOperation, entityName, spStreamW);
            }
            else if (ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteriaProjection)
            {
                WriteOperationSelectAllByCriteriaProjection(oracleSql1DataSource, ssOperation, entityName, spStreamW);
            }
            else if (ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByCriteria)
            {
                WriteOperationSelectAllByCriteria(oracleSql1DataSource, ssOperation, entityName, spStreamW);
            }
            else if (ssOperation.OperationTypeCode == OperationTypeCode.DeleteOneByPrimaryKey
                || ssOperation.OperationTypeCode == OperationTypeCode.DeleteOneByUniqueConstraint
                || ssOperation.OperationTypeCode == OperationTypeCode.DeleteAllByForeignKey)
            {
                WriteOperationDelete(oracleSql1DataSource, ssOperation, entityName, spStreamW);
            }

            spStreamW.WriteLine("END;");
            spStreamW.WriteLine(Environment.NewLine);

            // cleanup step
            if (usesSelectAllByCriteriaEndSignatureWithFields) { ssOperation.InputFields.Remove(newSearchFieldsField); }
            // Same cleanup as in WritePackageDeclaration, leaving the operation's InputFields as
            // they were on entry.
            if (usesSelectAllByCriteriaSignature) { ssOperation.InputFields.Remove(newSearchWhereField); }
            if (usesSelectAllByCriteriaCloseSignature) { ssOperation.InputFields.Remove(newSearchOrderField); }
            if (usesSelectAllByCriteriaEndSignature) { ssOperation.InputFields.Remove(newSkipField); }
            if (usesSelectAllByCriteriaEndSignature) { ssOperation.InputFields.Remove(newTakeField); }
        }

        /// <summary>
        /// Writes the procedure's local variables under the names the statement writers use.
        /// currVersion is declared for updates, and only when concurrency management is on;
        /// currrowid is declared for inserts, for the RETURNING ROWID clause. Other operation types
        /// declare nothing here.
        /// </summary>
        private static void WriteProcedureStatement(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation operation, string entityName, StreamEscapedWriter spStreamW)
        {
            if (oracleSql1DataSource.GeneralSettings.GenerateConcurrencyManagement && operation.OperationTypeCode == OperationTypeCode.UpdateOneByPrimaryKey)
            {
                spStreamW.WriteLine("currVersion NUMBER;");
            }

            if (operation.OperationTypeCode == OperationTypeCode.InsertOne)
            {
                spStreamW.WriteLine("currrowid ROWID;");
            }
        }

        /// <summary>
        /// Writes PL/SQL that reads the stored version of the target row and compares it with the
        /// version the caller passed in, before the UPDATE runs. Example: stored 4, passed 4 gives
        /// no error and sets the parameter to 5; stored 4, passed 3 raises -20101. If the
        /// concurrency column is among the non-key input fields, the UPDATE that follows writes the
        /// raised value.
        /// </summary>
        private static void WriteOperationUpdateConcurrencyCheck(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation ssOperation, string entityName, StreamEscapedWriter spStreamW)
        {
            // The configured concurrency column name is upper-cased both for the field lookup and
            // for the SELECT list.
            string concurrencyFieldName = oracleSql1DataSource.GeneralSettings.ConcurrencyField.ToUpper();
            // The field found here is used without a null check, so the operation must contain the
            // configured concurrency field whenever concurrency management is on. The insert
            // writer, by contrast, checks its lookup for null.
            IEntityField concurrencyField = ssOperation.GetFieldByFieldName(concurrencyFieldName);
            string concurrencyParamName = concurrencyField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters);

            // currVersion is declared by WriteProcedureStatement only when concurrency management
            // is on, which is the same condition under which this method is called.
            spStreamW.WriteLine("SELECT {0} INTO currVersion FROM {1}.{2}", concurrencyFieldName, ssOperation.SchemaName, entityName);

            string whereClauses = "";

            // Only primary key inputs go into the WHERE, each as 'COLUMN = param', the first
            // prefixed by WHERE and the rest by AND. The same text is also collected in
            // whereClauses so the error messages can quote it.
            if (ssOperation.InputFields.Count > 0)
            {
                string whereClauseCount = "WHERE ";
                foreach (IEntityField field in ssOperation.InputFields)
                {
                    if (field.IsPrimaryKey == true)
                    {
                        whereClauses = whereClauses + whereClauseCount + field.FieldName + " = " + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters);

                        spStreamW.WriteLine(whereClauseCount + field.FieldName + " = " + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters));
                        whereClauseCount = "AND ";
                    }
                }
            }

            // The statement terminator goes on its own line after the last key condition.
            spStreamW.WriteLine($@";");

            //use version to determine stale data. currVersion has data from stale record, keep currVersion as concurrencyParamName 
            //is for the input to be passed back to the db.
            string fullWhereQuery = $@"{ssOperation.SchemaName}.{entityName} " + whereClauses;
            spStreamW.WriteLine($@"");
            // A stored version greater than the passed one means the row was updated after the
            // caller read it, so the write is refused instead of overwriting the newer data.
            spStreamW.WriteLine($@"IF currVersion > {concurrencyParamName} THEN");
            // raise_application_error accepts user error numbers from -20000 to -20999. -20101
            // marks stale data and -20102 a missing row, and each message names the
            // schema-qualified table together with its key conditions.
            spStreamW.WriteLine($@"raise_application_error(-20101, 'data concurrency issue updating this record, possible stale data. {fullWhereQuery}');");
            spStreamW.WriteLine($@"");
            spStreamW.WriteLine($@"ELSIF currVersion IS NULL THEN");
            spStreamW.WriteLine($@"raise_application_error(-20102, 'data concurrency issue updating this record, record not available (not found). {fullWhereQuery}');");
            spStreamW.WriteLine($@"");
            spStreamW.WriteLine($@"ELSE");
            // On success the version parameter is overwritten with the stored version plus one, so
            // the caller gets the new version back through the same parameter.
            spStreamW.WriteLine($@"{concurrencyParamName} := currVersion + 1;");
            spStreamW.WriteLine($@"END IF;");
        }

        /// <summary>
        /// Maps an operation type to a one-line SQL comment placed above each procedure heading in
        /// the package spec; the two count types share one text.
        /// </summary>
        private static string GetOperationComments(OperationTypeCode operationTypeCode)
        {
            switch (operationTypeCode)
            {
                case OperationTypeCode.SelectOneByPrimaryKey:
                    {
                        return "-- Select one row based on the primary key(s)";
                    }
                case OperationTypeCode.UpdateOneByPrimaryKey:
                    {
                        return "-- Update one row based on the primary key(s)";
                    }
                case OperationTypeCode.DeleteOneByPrimaryKey:
                    {
                        return "-- Delete a row based on the primary key(s)";
                    }
                case OperationTypeCode.InsertOne:
                    {
                        return "-- Insert a new row";
                    }
                case OperationTypeCode.SelectAll:
                    {
                        return "-- Select All rows";
                    }
                case OperationTypeCode.SelectAllByForeignKey:
                    {
                        return "-- Select all rows based on a foreign key";
                    }
                case OperationTypeCode.SelectAllByForeignKeyCount:
                case OperationTypeCode.SelectAllBySearchFieldsCount:
                    {
                        return "-- Get count of rows returnable by this query";
                    }
                case OperationTypeCode.SelectOneByUniqueConstraint:
                    {
                        return "-- Select one row by a unique constraint";
                    }
            }

            // Types without a case, such as SelectAllCount, SelectAllBySearchFields, the three
            // criteria types and the non-primary-key deletes, get an empty string, so only a blank
            // line precedes their heading.
            return "";
        }

        /// <summary>
        /// Writes the banner that starts both the package script and the schema-update script. The
        /// timestamp comes from DateTime.Now formatted with the current culture, so the output
        /// changes from run to run even when the model does not.
        /// </summary>
        private static void WriteFileHeader(StreamEscapedWriter spStreamW)
        {
            spStreamW.WriteLine("------------------------------------------------------------");
            spStreamW.WriteLine("-- Stored procedure generated by CodeTrigger");
            spStreamW.WriteLine("-- This script was generated on " + DateTime.Now.ToString());
            spStreamW.WriteLine("------------------------------------------------------------");
        }

        /// <summary>
        /// Writes a DELETE whose WHERE ANDs one equality per input field, and serves primary key,
        /// unique constraint and foreign key deletes alike. With no input fields no WHERE is
        /// written, and the statement applies to every row.
        /// </summary>
        private static void WriteOperationDelete(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation ssOperation, string entityName, StreamEscapedWriter spStreamW)
        {
            spStreamW.WriteLine("-- delete all matching from the table");
            spStreamW.WriteLine("DELETE " + ssOperation.SchemaName + "." + entityName);

            if (ssOperation.InputFields.Count > 0)
            {
                spStreamW.WriteLine("WHERE ");
                // sAnd works like the comma in the heading loops: it is empty for the first
                // condition and 'AND ' for each later one.
                string sAnd = "";
                foreach (IEntityField field in ssOperation.InputFields)
                {
                    string nullOption = "";

                    //if a column's value is null in the calling application code, then where clause should allow for matches on NULL
                    if (ssOperation.OperationTypeCode == OperationTypeCode.DeleteAllByForeignKey)
                    {
                        // In SQL, NULL = NULL is not true, so for foreign key deletes each
                        // comparison also accepts a row whose column is NULL when the parameter is
                        // NULL. For example, a null parent key deletes the rows that have no
                        // parent. The other two delete types use plain equality.
                        nullOption = " OR (" + field.FieldName + " IS NULL" + " AND " + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IS NULL)";
                    }

                    spStreamW.WriteLine(sAnd + field.FieldName + " = " + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + nullOption);
                    sAnd = "AND ";
                }
            }
            spStreamW.WriteLine(";");

            WriteOperationCommonEnd(oracleSql1DataSource, ssOperation, spStreamW);
        }

        /// <summary>
        /// Counts rows into the P_COUNT parameter declared by the heading writers. With no inputs
        /// it counts the whole table. SelectAllByForeignKeyCount filters on its key fields with the
        /// same NULL matching as the foreign key delete.
        /// </summary>
        private static void WriteOperationSelectAllCount(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation ssOperation, string entityName, StreamEscapedWriter spStreamW)
        {
            spStreamW.WriteLine("-- selects count of all rows from the table");
            spStreamW.WriteLine("SELECT COUNT(*) INTO P_COUNT");
            spStreamW.WriteLine("FROM " + ssOperation.SchemaName + "." + entityName);

            if (ssOperation.InputFields.Count > 0)
            {
                spStreamW.WriteLine("WHERE ");
                string sAnd = "";
                foreach (IEntityField field in ssOperation.InputFields)
                {
                    string nullOption = "";

                    //if a column's value is null in the calling application code, then where clause should allow for matches on NULL
                    if (ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByForeignKeyCount)
                    {
                        nullOption = " OR (" + field.FieldName + " IS NULL" + " AND " + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IS NULL)";
                    }

                    spStreamW.WriteLine(sAnd + field.FieldName + " = " + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + nullOption);
                    sAnd = "AND ";
                }
            }

            spStreamW.WriteLine(";");

            WriteOperationCommonEnd(oracleSql1DataSource, ssOperation, spStreamW);
        }

        /// <summary>
        /// Opens the RESULTS cursor on a SELECT of the operation's SelectFields, filtered by
        /// equality on every input field. It serves SelectAll, SelectOneByPrimaryKey,
        /// SelectOneByUniqueConstraint and SelectAllByForeignKey, and only the foreign key case
        /// adds the NULL-matching alternative. The caller reads the rows through the cursor
        /// returned in the OUT parameter.
        /// </summary>
        private static void WriteOperationSelectAll(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation ssOperation, string entityName, StreamEscapedWriter spStreamW)
        {
            spStreamW.WriteLine("-- selects all rows from the table");
            spStreamW.WriteLine("OPEN RESULTS FOR SELECT ");

            string sSeparator = "";
            // Columns come from SelectFields, not OutputFields, one per line with the
            // leading-comma pattern, e.g. 'ID', ',NAME', ',EMAIL'.
            for (int i = 0; i < ssOperation.SelectFields.Count; i++)
            {
                spStreamW.WriteLine(sSeparator + ssOperation.SelectFields[i].FieldName);
                sSeparator = ",";
            }

            spStreamW.WriteLine("FROM " + ssOperation.SchemaName + "." + entityName);

            if (ssOperation.InputFields.Count > 0)
            {
                spStreamW.WriteLine("WHERE ");
                string sAnd = "";
                foreach (IEntityField field in ssOperation.InputFields)
                {
                    string nullOption = "";

                    //if a column's value is null in the calling application code, then where clause should allow for matches on NULL
                    if (ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByForeignKey)
                    {
                        nullOption = " OR (" + field.FieldName + " IS NULL" + " AND " + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IS NULL)";
                    }

                    spStreamW.WriteLine(sAnd + field.FieldName + " = " + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + nullOption);
                    sAnd = "AND ";
                }
            }

            spStreamW.WriteLine(";");

            WriteOperationCommonEnd(oracleSql1DataSource, ssOperation, spStreamW);
        }

        /// <summary>
        /// Like WriteOperationSelectAll, but every predicate is optional: each one reads '(COLUMN
        /// op param OR param is null)', so a NULL or omitted parameter, which the heading defaults
        /// to NULL, removes that condition. With all parameters NULL, every row is returned.
        /// </summary>
        private static void WriteOperationSelectAllBySearchFields(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation ssOperation, string entityName, StreamEscapedWriter spStreamW)
        {
            spStreamW.WriteLine("-- selects all rows from the table according to search criteria");
            spStreamW.WriteLine("OPEN RESULTS FOR SELECT ");

            string sSeparator = "";
            for (int i = 0; i < ssOperation.SelectFields.Count; i++)
            {
                spStreamW.WriteLine(sSeparator + ssOperation.SelectFields[i].FieldName);
                sSeparator = ",";
            }

            spStreamW.WriteLine("FROM " + ssOperation.SchemaName + "." + entityName);

            if (ssOperation.InputFields.Count > 0)
            {
                spStreamW.WriteLine("WHERE ");
                string sAnd = "";
                foreach (IEntityField field in ssOperation.InputFields)
                {
                    string equalityOper;

                    // Fields marked IsSearchExactOnly compare with '='; the rest use LIKE, so a
                    // caller may pass a pattern such as 'Sm%'. A value without wildcards makes
                    // LIKE behave as an equality test.
                    if (field.IsSearchExactOnly)
                    {
                        equalityOper = "=";
                    }
                    else
                    {
                        equalityOper = "LIKE";
                    }

                    //if a column's value is null in the calling application code, then where clause should allow for matches on NULL
                    spStreamW.WriteLine(sAnd + "(" + field.FieldName + " " + equalityOper + " " + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " OR " + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " is null)");
                    sAnd = "AND ";
                }
            }

            spStreamW.WriteLine(";");

            WriteOperationCommonEnd(oracleSql1DataSource, ssOperation, spStreamW);
        }

        /// <summary>
        /// Builds the query as text at run time because the selected column list is itself a
        /// parameter. SQLSTMT is assembled as 'SELECT ' || fields || ' FROM SCHEMA.ENTITY', then '
        /// WHERE ' || where and ' ORDER BY ' || order when those are not null, then skip and take.
        /// Example: fields 'ID, NAME', where 'ID &gt; 5' and a null order give SELECT ID, NAME FROM
        /// SCHEMA.ENTITY WHERE ID &gt; 5.
        /// </summary>
        private static void WriteOperationSelectAllByCriteriaProjection(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation ssOperation, string entityName, StreamEscapedWriter spStreamW)
        {
            spStreamW.WriteLine("-- selects specified fields from all rows from the table according to search criteria");
            // These lookups find fields by exact name, so they depend on the dynamic fields that
            // WritePackageDeclaration and WritePackageBody add being present on the operation
            // while this runs.
            IEntityField fieldsField = ssOperation.GetFieldByFieldName("FieldsField");
            IEntityField whereField = ssOperation.GetFieldByFieldName("WhereClause");
            IEntityField orderField = ssOperation.GetFieldByFieldName("OrderClause");
            IEntityField skipField = ssOperation.GetFieldByFieldName("SkipClause");
            IEntityField takeField = ssOperation.GetFieldByFieldName("TakeClause");

            spStreamW.WriteLine("SQLSTMT := 'SELECT ' || " + fieldsField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters));

            spStreamW.WriteLine($@"|| ' FROM {ssOperation.SchemaName}.{entityName}';");
            spStreamW.WriteLine("IF " + whereField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IS NOT NULL THEN SQLSTMT := SQLSTMT || ' WHERE ' ||  " + whereField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + "; END IF;");
            spStreamW.WriteLine("IF " + orderField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IS NOT NULL THEN SQLSTMT := SQLSTMT || ' ORDER BY ' ||  " + orderField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + "; END IF;");

            // Skip and take values are appended as they are, with no keyword or separating space,
            // so the caller must pass complete clause text including leading whitespace, such as '
            // OFFSET 10 ROWS'.
            spStreamW.WriteLine("IF " + skipField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IS NOT NULL THEN SQLSTMT := SQLSTMT || " + skipField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + "; END IF;");
            spStreamW.WriteLine("IF " + takeField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IS NOT NULL THEN SQLSTMT := SQLSTMT || " + takeField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + "; END IF;");
            // OPEN ... FOR with a string variable opens the cursor on the dynamic SQL; the caller
            // receives it through RESULTS.
            spStreamW.WriteLine("OPEN RESULTS FOR SQLSTMT");

            spStreamW.WriteLine(";");
            WriteOperationCommonEnd(oracleSql1DataSource, ssOperation, spStreamW);
        }

        /// <summary>
        /// Same dynamic build as the projection writer, except that the column list is fixed when
        /// the script is generated, taken from SelectFields instead of a parameter.
        /// </summary>
        private static void WriteOperationSelectAllByCriteria(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation ssOperation, string entityName, StreamEscapedWriter spStreamW)
        {
            spStreamW.WriteLine("-- selects all rows from the table according to search criteria");
            IEntityField whereField = ssOperation.GetFieldByFieldName("WhereClause");
            IEntityField orderField = ssOperation.GetFieldByFieldName("OrderClause");
            IEntityField skipField = ssOperation.GetFieldByFieldName("SkipClause");
            IEntityField takeField = ssOperation.GetFieldByFieldName("TakeClause");

            // The string literal opened here stays open across the column lines and closes after
            // the FROM clause, so the line breaks become part of the SQL text, where Oracle treats
            // them as whitespace.
            spStreamW.WriteLine("SQLSTMT := 'SELECT ");

            string sSeparator = "";
            for (int i = 0; i < ssOperation.SelectFields.Count; i++)
            {
                spStreamW.WriteLine(sSeparator + ssOperation.SelectFields[i].FieldName);
                sSeparator = ",";
            }

            // The closing quote and semicolon end the literal that 'SQLSTMT := 'SELECT ' started.
            spStreamW.WriteLine("FROM " + ssOperation.SchemaName + "." + entityName + "';");

            spStreamW.WriteLine("IF " + whereField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IS NOT NULL THEN SQLSTMT := SQLSTMT || ' WHERE ' ||  " + whereField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + "; END IF;");
            spStreamW.WriteLine("IF " + orderField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IS NOT NULL THEN SQLSTMT := SQLSTMT || ' ORDER BY ' ||  " + orderField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + "; END IF;");

            spStreamW.WriteLine("IF " + skipField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IS NOT NULL THEN SQLSTMT := SQLSTMT || " + skipField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + "; END IF;");
            spStreamW.WriteLine("IF " + takeField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IS NOT NULL THEN SQLSTMT := SQLSTMT || " + takeField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + "; END IF;");
            spStreamW.WriteLine("OPEN RESULTS FOR SQLSTMT");

            spStreamW.WriteLine(";");

            WriteOperationCommonEnd(oracleSql1DataSource, ssOperation, spStreamW);
        }

        /// <summary>
        /// Counts rows with dynamic SQL so the caller's WHERE text applies. Only the where field is
        /// looked up, because order, skip and take are not added for this operation type.
        /// </summary>
        private static void WriteOperationSelectAllByCriteriaCount(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation ssOperation, string entityName, StreamEscapedWriter spStreamW)
        {
            spStreamW.WriteLine("-- selects all rows from the table according to search criteria");
            IEntityField whereField = ssOperation.GetFieldByFieldName("WhereClause");

            // Here the writer's placeholder form fills in the schema and entity names; the other
            // writers build the same text by concatenation.
            spStreamW.WriteLine("SQLSTMT := 'SELECT COUNT(*) FROM {0}.{1}';", ssOperation.SchemaName, entityName);

            spStreamW.WriteLine("IF " + whereField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " IS NOT NULL THEN SQLSTMT := SQLSTMT || ' WHERE ' ||  " + whereField.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + "; END IF;");
            // EXECUTE IMMEDIATE ... INTO runs the built statement and stores its single COUNT(*)
            // value in P_COUNT; the terminator follows on the next line.
            spStreamW.WriteLine("EXECUTE IMMEDIATE SQLSTMT INTO P_COUNT");

            spStreamW.WriteLine(";");

            WriteOperationCommonEnd(oracleSql1DataSource, ssOperation, spStreamW);
        }

        /// <summary>
        /// The counting form of WriteOperationSelectAllBySearchFields. It uses the same optional
        /// predicates but stores COUNT(*) in P_COUNT instead of opening a cursor, so the count
        /// matches the rows that search returns for the same arguments.
        /// </summary>
        private static void WriteOperationSelectAllBySearchFieldsCount(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation ssOperation, string entityName, StreamEscapedWriter spStreamW)
        {
            spStreamW.WriteLine("-- selects count of all rows from the table according to search criteria");
            spStreamW.WriteLine("SELECT COUNT(*) INTO P_COUNT");
            spStreamW.WriteLine("FROM " + ssOperation.SchemaName + "." + entityName);

            if (ssOperation.InputFields.Count > 0)
            {
                spStreamW.WriteLine("WHERE ");
                string sAnd = "";
                foreach (IEntityField field in ssOperation.InputFields)
                {
                    string equalityOper;

                    if (field.IsSearchExactOnly)
                    {
                        equalityOper = "=";
                    }
                    else
                    {
                        equalityOper = "LIKE";
                    }

                    //if a column's value is null in the calling application code, then where clause should allow for matches on NULL
                    spStreamW.WriteLine(sAnd + "(" + field.FieldName + " " + equalityOper + " " + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " OR " + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " is null)");
                    sAnd = "AND ";
                }
            }

            spStreamW.WriteLine(";");

            WriteOperationCommonEnd(oracleSql1DataSource, ssOperation, spStreamW);
        }

        /// <summary>
        /// Inserts one row from all input fields. If there are output fields, it then reads the row
        /// back by ROWID, so values set by the database, such as column defaults, reach the caller.
        /// </summary>
        private static void WriteOperationInsertOne(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation ssOperation, string entityName, StreamEscapedWriter spStreamW)
        {
            spStreamW.WriteLine("-- inserts a new row into the table");
            spStreamW.WriteLine("INSERT INTO " + ssOperation.SchemaName + "." + entityName);
            spStreamW.WriteLine("(");

            string sSeperator = "";
            // The column list and the VALUES list walk InputFields by the same index, so the nth
            // column always receives the nth parameter; reordering one loop alone would pair
            // columns with the wrong values.
            for (int i = 0; i < ssOperation.InputFields.Count; i++)
            {
                spStreamW.WriteLine(sSeperator + ssOperation.InputFields[i].FieldName);
                sSeperator = ",";
            }

            spStreamW.WriteLine(")");
            spStreamW.WriteLine("VALUES");
            spStreamW.WriteLine("(");

            sSeperator = "";
            for (int i = 0; i < ssOperation.InputFields.Count; i++)
            {
                spStreamW.WriteLine(sSeperator + ssOperation.InputFields[i].SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters));
                sSeperator = ",";
            }

            // RETURNING ROWID INTO stores the new row's address in currrowid, declared by
            // WriteProcedureStatement. The read-back below finds the row through it without
            // needing a key value.
            spStreamW.WriteLine(") RETURNING ROWID INTO currrowid;");

            if (ssOperation.OutputFields.Count > 0)
            {
                sSeperator = "";
                spStreamW.WriteLine("SELECT ");
                //select fields
                for (int i = 0; i < ssOperation.OutputFields.Count; i++)
                {
                    // The error code field is left out of both the SELECT and the INTO lists,
                    // which keeps the selected columns and the INTO targets the same length and in
                    // the same order.
                    if (ssOperation.OutputFields[i] != ssOperation.GetErrorCodeField())
                    {
                        spStreamW.WriteLine(sSeperator + ssOperation.OutputFields[i].FieldName);
                        sSeperator = ",";
                    }
                }

                //into fields
                sSeperator = "";
                spStreamW.WriteLine("INTO ");
                for (int i = 0; i < ssOperation.OutputFields.Count; i++)
                {
                    if (ssOperation.OutputFields[i] != ssOperation.GetErrorCodeField())
                    {
                        spStreamW.WriteLine(sSeperator + ssOperation.OutputFields[i].SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters));
                        sSeperator = ",";
                    }
                }

                // Filtering on the captured ROWID returns exactly the row just inserted.
                spStreamW.WriteLine("FROM " + entityName + " WHERE ROWID = currrowid;");
            }

            // When the operation has the configured concurrency field, the procedure hands back 0
            // as the first version, matching the DEFAULT 0 added by WriteConcurrencySchemaUpdate.
            // Without that field, nothing is written.
            var concurrencyFieldDef = ssOperation.GetFieldByFieldName(oracleSql1DataSource.GeneralSettings.ConcurrencyField);

            if (concurrencyFieldDef != null)
            {
                spStreamW.WriteLine("-- returning the starting version number");
                spStreamW.WriteLine(concurrencyFieldDef.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters) + " := 0;");
            }

            WriteOperationCommonEnd(oracleSql1DataSource, ssOperation, spStreamW);
        }

        /// <summary>
        /// Updates one row identified by its primary key inputs. It writes an optional version
        /// check, then SET for each non-key input and WHERE for each key input, then, if there are
        /// outputs, a read-back SELECT INTO by the same key.
        /// </summary>
        private static void WriteOperationUpdateOneByPrimaryKey(OracleSQL1_DataSourceController oracleSql1DataSource, IDataObjectOperation ssOperation, string entityName, StreamEscapedWriter spStreamW)
        {
            spStreamW.WriteLine("-- updates a row in the table based on the primary key");
            // The check is written before the UPDATE, so the version parameter has already been
            // raised by one when the SET list assigns it. A stale or missing row also raises its
            // error before anything changes.
            if (oracleSql1DataSource.GeneralSettings.GenerateConcurrencyManagement)
            {
                WriteOperationUpdateConcurrencyCheck(oracleSql1DataSource, ssOperation, entityName, spStreamW);
            }

            spStreamW.WriteLine("UPDATE " + ssOperation.SchemaName + "." + entityName);
            spStreamW.WriteLine("SET");

            string sSep = "";
            // Key columns are left out of SET, so the update never changes a row's key; they
            // appear only in the WHERE below.
            for (int i = 0; i < ssOperation.InputFields.Count; i++)
            {
                if (!ssOperation.InputFields[i].IsPrimaryKey)
                {
                    spStreamW.WriteLine(sSep + ssOperation.InputFields[i].FieldName + " = " + ssOperation.InputFields[i].SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters));
                    sSep = ",";
                }
            }

            if (ssOperation.InputFields.Count > 0)
            {
                spStreamW.WriteLine("WHERE ");
                string sAnd = "";
                foreach (IEntityField field in ssOperation.InputFields)
                {
                    if (field.IsPrimaryKey == true)
                    {
                        spStreamW.WriteLine(sAnd + field.FieldName + " = " + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters));
                        sAnd = "AND ";
                    }
                }
            }

            spStreamW.WriteLine(";");

            // Reads the updated row back by key into the output parameters, leaving the error code
            // field out of both lists as the insert writer does.
            if (ssOperation.OutputFields.Count > 0)
            {
                sSep = "";
                spStreamW.WriteLine("SELECT ");
                for (int i = 0; i < ssOperation.OutputFields.Count; i++)
                {
                    if (ssOperation.OutputFields[i] != ssOperation.GetErrorCodeField())
                    {
                        spStreamW.WriteLine(sSep + ssOperation.OutputFields[i].FieldName);
                        sSep = ",";
                    }
                }

                sSep = "";
                spStreamW.WriteLine("INTO ");
                for (int i = 0; i < ssOperation.OutputFields.Count; i++)
                {
                    if (ssOperation.OutputFields[i] != ssOperation.GetErrorCodeField())
                    {
                        spStreamW.WriteLine(sSep + ssOperation.OutputFields[i].SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters));
                        sSep = ",";
                    }
                }

                spStreamW.WriteLine("FROM " + entityName);

                if (ssOperation.InputFields.Count > 0)
                {
                    spStreamW.WriteLine("WHERE ");
                    string sAnd = "";
                    foreach (IEntityField field in ssOperation.InputFields)
                    {
                        if (field.IsPrimaryKey == true)
                        {
                            spStreamW.WriteLine(sAnd + field.FieldName + " = " + field.SqlParamName(oracleSql1DataSource.DAOPreferences.SPPrefixParameters));
                            sAnd = "AND ";
                        }
                    }
                }

                spStreamW.WriteLine(";");
            }

            WriteOperationCommonEnd(oracleSql1DataSource, ssOperation, spStreamW);
        }

        /// <summary>
        /// Operation types that return rows through the RESULTS cursor. The callers test the three
        /// criteria types separately.
        /// </summary>
        private static bool IsResultSetOperation(IDataObjectOperation ssOperation)
        {
            return ssOperation.OperationTypeCode == OperationTypeCode.SelectAllBySearchFields
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAll
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByForeignKey
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectOneByUniqueConstraint
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectOneByPrimaryKey;
        }

        /// <summary>
        /// Operation types that return a number in P_COUNT. The callers test
        /// SelectAllByCriteriaCount separately.
        /// </summary>
        private static bool IsCountOperation(IDataObjectOperation ssOperation)
        {
            return ssOperation.OperationTypeCode == OperationTypeCode.SelectAllBySearchFieldsCount
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllByForeignKeyCount
                || ssOperation.OperationTypeCode == OperationTypeCode.SelectAllCount;
        }

        private static void WriteOperationCommonEnd(IDataSource dataSource, IDataObjectOperation ssOperation, StreamEscapedWriter spStreamW)
        {
        }
    }
}
