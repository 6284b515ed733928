/*
 * Reads Oracle catalog metadata and runs table-creation and package scripts against an Oracle
 * database through static methods, and every method that queries or changes the database opens its
 * own connection from the given connection string. Banner text from GetSqlServerVersion can be
 * reduced to a leading integer by GetSqlServerVersionMacro, while GetTableStructureSql reads
 * ServerVersionMacro from the field type converter to decide whether identity columns can be
 * queried. GetSchemaFields caches each table's column list in a Hashtable owned by the caller and
 * appends warnings and errors to caller-supplied lists as it maps catalog rows to IEntityField
 * objects. RunAspIdentitySchemaUpdate and RunDatabaseScript run their statements inside one
 * ReadCommitted transaction, and on failure they roll back and throw a single Exception carrying a
 * composed message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Oracle.DataAccess.Client;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.Management.Smo;
using ValtaTo.Interfaces;
using ValtaTo.DataSources.Common;
using System.Globalization;

namespace ValtaTo.DataSources.SchemaProviders
{
    /// <summary>
    /// Holds no fields, so nothing is kept between calls; the only cross-call state is the
    /// Hashtable a caller passes to GetSchemaFields.
    /// </summary>
    public sealed class OracleSQL1SchemaProvider
    {
        public OracleSQL1SchemaProvider() { }
        /// <summary>
        /// Tests a connection string by opening and closing a connection. It returns true on
        /// success and leaves errMsg untouched. Any exception, including a malformed connection
        /// string, returns false instead of propagating.
        /// </summary>
        public static bool ValidateConnection(string dbConnection, ref string errMsg)
        {
            try
            {
                using (OracleConnection cn = new OracleConnection(dbConnection))
                {
                    cn.Open();
                    cn.Close();
                    return true;
                }
            }
            catch (Exception ht)
            {
                // Builds the message from the exception text, adding the inner exception's message
                // after a space when one exists, so driver-level detail wrapped by the provider is
                // not lost.
                errMsg = ht.Message;
                if (ht.InnerException != null)
                    errMsg += " " + ht.InnerException.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the integer before the first '.' of a version string, for example "12.2" gives
        /// 12. When there is no '.', the first two characters are parsed instead, so "UNKNOWN"
        /// (what GetSqlServerVersion returns on failure) becomes "UN", fails TryParse and yields
        /// -1. A string shorter than two characters with no '.' makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static int GetSqlServerVersionMacro(string serverVersion)
        {
            int version;
            int firstDelimIndex = serverVersion.IndexOf('.');
            // A fallback length of 2 assumes a two-digit major version when no '.' separator is
            // present.
            firstDelimIndex = firstDelimIndex == -1 ? 2 : firstDelimIndex;
            if (int.TryParse(serverVersion.Substring(0,firstDelimIndex), out version))
                return version;
            // -1 signals "not parseable". Callers that compare against a threshold such as > 11
            // will treat it as an old server.
            return -1;
        }
        /// <summary>
        /// Reads the first v$version banner that starts with 'Oracle' and pulls the version token
        /// out of it. The default "UNKNOWN" is returned when anything in the try block throws,
        /// including connection failures and missing permission on v$version.
        /// </summary>
        public static string GetSqlServerVersion(string dbConnectionString)
        {
            string serverVersion = "UNKNOWN";
            //gets version of Oracle
            string cmdStr = "SELECT banner FROM v$version where banner like 'Oracle%' and rownum = 1";

            // The empty catch deliberately turns every failure into the "UNKNOWN" result, so this
            // method never throws to its caller.
            try
            {
                int packNum;

                string result = "";
                using (OracleConnection conServerInfo = new OracleConnection(dbConnectionString))
                {
                    conServerInfo.Open();
                    using (OracleCommand cmd = new OracleCommand(cmdStr, conServerInfo))
                    {
                        // ExecuteScalar returns the banner column of the single row that rownum =
                        // 1 allows.
                        result = (string)cmd.ExecuteScalar();
                    }
                    conServerInfo.Close();
                }

                // Splits the banner on single spaces and tests each token. Words such as "Release"
                // or "-" are rejected, while a token like "12.2.0" is accepted. When several
                // tokens qualify, the last one wins because the loop keeps overwriting
                // serverVersion.
                foreach (string splitResult in result.Split(' '))
                {
                    // A token qualifies only if it contains '.' and its first character after
                    // trimming is a digit, which filters out dotted words that do not start with a
                    // number.
                    if (splitResult.Contains(".") && Int32.TryParse(splitResult.Trim().Substring(0,1), out packNum))
                        serverVersion = splitResult;
                }
            }
            catch (Exception) { }
            return serverVersion;
        }

        /// <summary>
        /// Lists every table and view visible through ALL_OBJECTS, excluding objects owned by SYS,
        /// as SchemaObject entries of owner, name and type. An empty or null schemaName returns
        /// objects from all other owners, and an owner with no tables or views gives an empty list.
        /// </summary>
        public static List<SchemaObject> RetrieveSchemaObjects(string dbConnectionString, string schemaName)
        {
            string sqlCmd = "SELECT OWNER, OBJECT_NAME, OBJECT_TYPE FROM SYS.ALL_OBJECTS WHERE (OBJECT_TYPE = 'TABLE' OR OBJECT_TYPE = 'VIEW') AND OWNER != 'SYS'";

            // The owner predicate and its bind parameter are added under the same condition, so
            // the :ownerName placeholder never appears without a value.
            if (!string.IsNullOrEmpty(schemaName))
                sqlCmd += " AND OWNER = :ownerName";
                        
            List<SchemaObject> schemaObjects = new List<SchemaObject>();

            using (OracleConnection cn = new OracleConnection(dbConnectionString))
            {
                cn.Open();
                using (OracleCommand cmd = new OracleCommand(sqlCmd, cn))
                { 
                    // The owner is upper-cased and trimmed because unquoted Oracle identifiers are
                    // stored in upper case in the dictionary, so "hr " matches owner HR.
                    if (!string.IsNullOrEmpty(schemaName))
                        cmd.Parameters.Add(new OracleParameter("ownerName", schemaName.ToUpper().Trim()));
                    using (OracleDataReader dr = cmd.ExecuteReader()) 
                    {  
                        while (dr.Read())  
                        {  
                            string objectCatalog = (dr.GetString(0));
                            string objectName = (dr.GetString(1));
                            string objectType = (dr.GetString(2));
                            // Catalog, name and type come from columns 0 to 2 in SELECT order, and
                            // the fourth constructor argument is always false here.
                            schemaObjects.Add(new SchemaObject(objectCatalog, objectName, objectType, false)); 
                        }     
                    } 
                }
                cn.Close(); 
            } 
            
            return schemaObjects;
        }

        /// <summary>
        /// Returns the column list for schema.dbEntityName, loading it once per key into
        /// hashSchemaFields. Warnings and errors are added to the lists only on the first load for
        /// a key. Later calls return the same cached List instance, so changes a caller makes to it
        /// are seen by every later caller.
        /// </summary>
        public static List<IEntityField> GetSchemaFields(IGeneralSettings generalSettings, ref Hashtable hashSchemaFields
            , string dbConnection, string schema, string dbEntityName, ArrayList arrWarnings, ArrayList arrErrors, IFieldTypeConverter fieldTypeConverter)
        {
            // The cache key is case-sensitive, so "hr.EMP" and "HR.EMP" are cached separately even
            // though the query upper-cases the schema.
            if (!hashSchemaFields.ContainsKey(schema + "." + dbEntityName))
            {
                List<IEntityField> schemaFields = RetrieveSchemaFields(generalSettings, dbConnection, schema, dbEntityName, arrWarnings, arrErrors, fieldTypeConverter);
                hashSchemaFields.Add(schema + "." + dbEntityName, schemaFields);
            }
            return (List<IEntityField>)hashSchemaFields[schema + "." + dbEntityName];
        }

        /// <summary>
        /// Queries ALL_TAB_COLUMNS plus constraint lookups for one table and turns each row into a
        /// DbEntityField. The concurrency field is skipped, and precision and scale get defaults
        /// with warnings. A table that does not exist or is not visible yields an empty list rather
        /// than an error.
        /// </summary>
        private static List<IEntityField> RetrieveSchemaFields(IGeneralSettings generalSettings, string dbConnection, string schema, string dbEntityName, ArrayList arrWarnings, ArrayList arrErrors, IFieldTypeConverter fieldTypeConverter)
        {
            string sqlCmd = GetTableStructureSql(fieldTypeConverter);    
            List<IEntityField> fields = new List<IEntityField>();
            DataTable schemaTable = new DataTable();

            using (OracleConnection cn = new OracleConnection(dbConnection))
            {
                using (OracleCommand cmd = new OracleCommand(sqlCmd, cn))
                {
                    // ODP.NET binds parameters by position unless BindByName is set. With it set,
                    // the :schemaName and :tableName placeholders are matched by name.
                    cmd.BindByName = true;
                    // Only the schema is upper-cased. The table name is passed as given, so it
                    // must match the stored dictionary case exactly.
                    cmd.Parameters.Add(new OracleParameter("schemaName", schema.ToUpper()));
                    cmd.Parameters.Add(new OracleParameter("tableName", dbEntityName));
                    // The connection is never opened explicitly. DataAdapter.Fill opens a closed
                    // connection itself and closes it again afterwards.
                    using (OracleDataAdapter a = new OracleDataAdapter(cmd))
                        a.Fill(schemaTable);
                }
                cn.Close();
            }

            // Columns are read by names such as "Column_Name" while the query returns upper-case
            // aliases. This works because DataTable column lookup falls back to a case-insensitive
            // match.
            foreach (DataRow dr in schemaTable.Rows)
            {
                // The column named by ConcurrencyField is excluded from the field list, using a
                // case-insensitive comparison.
                if (((string)dr["Column_Name"]).ToLower() != generalSettings.ConcurrencyField.ToLower())
                {
                    IEntityField field = new DbEntityField(fieldTypeConverter);
                    field.FieldName = (string)dr["Column_Name"];
                    // A name that differs from its upper-case form was created quoted in mixed or
                    // lower case. Such fields are reported but still added.
                    if(field.FieldName != field.FieldName.ToUpper()) 
                    {
                        var lowerCaseError = string.Format("Warning: DBEntity: '{0}' Field: '{1}' has a non upper-case name, CodeTrigger does not explicitly support non upper-case field names for Oracle databases", dbEntityName, field.FieldName);
                        // The warning becomes an error when the upper-cased name is in
                        // Constants.OracleKeywords, so a field named "Date" is flagged because
                        // DATE is reserved.
                        if(Constants.OracleKeywords.Contains(field.FieldName.ToUpper()))
                            arrErrors.Add(lowerCaseError + "\r\nThe upper case form of this field name: '" + field.FieldName.ToUpper() + "' is a reserved keyword.");
                        else
                            arrWarnings.Add(lowerCaseError);
                    }
                    field.DataType = (string)dr["Data_Type"];
                    // The query emits 'Y' or 'N' for each flag column, and any value other than
                    // exactly "Y" maps to false.
                    field.IsComputed = (string)dr["IsComputed"] == "Y";
                    field.IsPrimaryKey = (string)dr["IsPrimaryKey"] == "Y";
                    field.IsForeignKey = (string)dr["IsForeignKey"] == "Y";
                    field.IsIdentity = (string)dr["IsIdentity"] == "Y";
                    field.IsRowGuid = (string)dr["IsRowGuidColumn"] == "Y";
                    field.HasUniqueConstraint = (string)dr["HasUniqueConstraint"] == "Y";
                    // Length starts from DATA_LENGTH, which for character columns is a byte count.
                    field.Length = Convert.ToInt32(dr["ColumnLength"]);

                    // Both CHARACTER_MAXIMUM_LENGTH and ColumnLength come from atc.DATA_LENGTH in
                    // the query. The override applies only when the lower-cased type is exactly
                    // "nvarchar" or "nchar".
                    if (dr["CHARACTER_MAXIMUM_LENGTH"].ToString().Length > 0)
                    {
                        if (field.DataType.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "nvarchar"
                            || field.DataType.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "nchar")
                        {
                            field.Length = Convert.ToInt32(dr["CHARACTER_MAXIMUM_LENGTH"]);
                        }
                    }

                    field.Ordinal = Convert.ToInt32(dr["Ordinal_Position"]);
                    // A NUMBER column declared without precision gets Precision 28, with a
                    // warning. Non-NUMBER types with null precision are not assigned a precision
                    // here.
                    if (Convert.IsDBNull(dr["Numeric_Precision"])
                        && (string)dr["Data_Type"] == "NUMBER")
                    {
                        field.Precision = 28; // set default precision to 28 if no precision declared in db table
                        arrWarnings.Add(string.Format("Warning: DBEntity: '{0}' Field: '{1}' has undeclared precision. Generated classes will have the field precision will be set to 28 digits to avoid data overflow issues in the .net framework/business layer.  To avoid possible dataloss, reduce/define database field precision to <= 28 digits", dbEntityName, field.FieldName));
                    }
                    // A declared precision is always copied, even above 28. NUMBER(38,0), for
                    // example, produces a warning and Precision 38.
                    if (Convert.ToString(dr["Numeric_Precision"]).Length > 0)
                    {
                        if (Convert.ToInt32(dr["Numeric_Precision"]) > 28)
                        {
                            arrWarnings.Add(string.Format("Warning: DBEntity: '{0}' Field: '{1}' has declared precision greater than 28. This will cause data overflow issues in the .net framework/business layer. For compatibility, reduce field precision to 28 digits", dbEntityName, field.FieldName));
                        }
                        field.Precision = Convert.ToInt32(dr["Numeric_Precision"]);
                    }

                    // A NUMBER column without declared scale gets Scale 4, with a warning. Because
                    // the precision branch also ran, a bare NUMBER column produces two warnings.
                    if (Convert.IsDBNull(dr["Numeric_Scale"])
                        && (string)dr["Data_Type"] == "NUMBER")
                    {
                        field.Scale = 4;// set default scale/decimal places to 4 if no scale declared in db table, warn user
                        arrWarnings.Add(string.Format("Warning: DBEntity: '{0}' Field: '{1}' has undeclared scale/decimal places. Generated classes will have the scale/decimal places will be set to 4 digits.  To avoid possible dataloss, define precision/scale info in database", dbEntityName, field.FieldName));
                    }
                    // A declared scale replaces any default. Convert.ToString of DBNull is empty,
                    // so null scale skips this block.
                    if (Convert.ToString(dr["Numeric_Scale"]).Length > 0)
                    {
                        field.Scale = Convert.ToInt32(dr["Numeric_Scale"]);
                    }
                    
                    // The type-name test forces IsComputed to true, overriding the constant 'N'
                    // from the query.
                    if (field.DataType.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "timestamp")
                    {
                        // treat timestamp fields as row version fields
                        field.IsComputed = true;
                    }
                    // IS_NULLABLE is ALL_TAB_COLUMNS.NULLABLE, which holds 'Y' or 'N'.
                    field.IsNullable = (string)dr["Is_Nullable"] == "Y";               
                    fields.Add(field);
                }
            }

            return fields;
        }

        /// <summary>
        /// Returns one row per foreign-key column in the schema, paired with the referenced table
        /// and column. The DataTable columns are the aliases defined in GetForeignKeySql.
        /// </summary>
        public static DataTable GetAllForeignKeyDetails(string dbConnectionString, string schema)
        {
            string sqlCmd = GetForeignKeySql();
            DataTable table = new DataTable();

            using (OracleConnection cn = new OracleConnection(dbConnectionString))
            {
                using (OracleCommand cmd = new OracleCommand(sqlCmd, cn))
                {
                    // With a single parameter, positional binding and name binding give the same
                    // result, so BindByName is not set here.
                    cmd.Parameters.Add(new OracleParameter("schemaName", schema.ToUpper()));
                    using (OracleDataAdapter a = new OracleDataAdapter(cmd))
                        a.Fill(table);
                }
                cn.Close();
            }
                        
            return table;
        }

        #region Private Methods

        /// <summary>
        /// Builds the per-table column query bound to :schemaName and :tableName. The identity flag
        /// is the only part that changes with the server version.
        /// </summary>
        private static string GetTableStructureSql(IFieldTypeConverter fieldTypeConverter)
        {
            // A constant 'N' keeps the IsIdentity column present in the result on servers where
            // the identity query is not used.
            string identityField = "'N' AS IsIdentity,"; // indicating and older database that does not support identity columns
            // ALL_TAB_COLUMNS.IDENTITY_COLUMN exists only from Oracle 12c, so a macro of 12 or
            // more selects the real lookup. A macro of -1 from an unparseable version falls back
            // to 'N'.
            if (fieldTypeConverter.ServerVersionMacro > 11)
                identityField = "CASE WHEN (SELECT IDENTITY_COLUMN FROM ALL_TAB_COLUMNS WHERE OWNER = atc.owner AND TABLE_NAME = atc.table_name AND COLUMN_NAME = atc.column_name) = 'YES' THEN 'Y' ELSE 'N' END AS IsIdentity,";
            // The SELECT returns one row per column in COLUMN_ID order. The primary-key and unique
            // flags check whether the column belongs to an index that backs a 'P' or 'U'
            // constraint. The foreign-key flag checks for any 'R' constraint on the column.
            // IsComputed and IsRowGuidColumn are always 'N'.
            return @"SELECT 
                atc.OWNER AS TABLE_CATALOG, 
                atc.OWNER AS TABLE_SCHEMA,
                atc.TABLE_NAME,
                atc.COLUMN_NAME,
                atc.COLUMN_ID AS ORDINAL_POSITION,
                atc.DATA_DEFAULT AS COLUMN_DEFAULT,
                atc.NULLABLE AS IS_NULLABLE,
                atc.DATA_TYPE,
                atc.DATA_LENGTH AS CHARACTER_MAXIMUM_LENGTH,
                NULL AS CHARACTER_OCTET_LENGTH,
                atc.DATA_PRECISION AS NUMERIC_PRECISION,
                atc.DATA_SCALE AS NUMERIC_SCALE,
                'N' AS IsComputed,
                atc.DATA_LENGTH AS ColumnLength,
                " + identityField + @"
                'N' AS IsRowGuidColumn,
                CASE WHEN (SELECT 1 FROM all_ind_columns aic WHERE aic.table_owner = atc.owner AND aic.table_name =  atc.table_name AND aic.column_name= atc.column_name 
                AND NVL((SELECT 1 FROM all_constraints alc  WHERE 
                alc.index_name = aic.index_name 
                AND alc.owner = aic.table_owner
                AND alc.table_name = aic.table_name 
                AND alc.constraint_type = 'P'),0) <> 0) = 1 THEN 'Y' ELSE 'N' END As IsPrimaryKey,             
                CASE WHEN (SELECT alcF.constraint_type
                     FROM all_cons_columns cols
                LEFT JOIN all_constraints alcF
                       ON alcF.constraint_name = cols.constraint_name
                      AND alcF.owner = cols.owner
                WHERE alcF.constraint_name = cols.constraint_name
                      AND alcF.owner = atc.OWNER
                      AND alcF.table_name = atc.TABLE_NAME
                      AND alcF.constraint_type = 'R'
                      AND cols.column_name = atc.COLUMN_NAME AND ROWNUM = 1) = 'R' THEN 'Y' ELSE 'N' END As IsForeignKey,                  
                CASE WHEN (SELECT 1 FROM all_ind_columns aic WHERE aic.table_owner = atc.owner AND aic.table_name =  atc.table_name AND aic.column_name= atc.column_name 
                AND NVL((SELECT 1 FROM all_constraints alc  WHERE 
                alc.index_name = aic.index_name 
                AND alc.owner = aic.table_owner
                AND alc.table_name = aic.table_name 
                AND (alc.constraint_type = 'U')),0) <> 0) = 1 THEN 'Y' ELSE 'N' END As HasUniqueConstraint
                
                FROM ALL_TAB_COLUMNS atc
                WHERE atc.OWNER = :schemaName
                AND atc.TABLE_NAME = :tableName
                ORDER BY atc.COLUMN_ID";
        }

        /// <summary>
        /// Builds the schema-wide foreign-key query used by GetAllForeignKeyDetails, bound to
        /// :schemaName.
        /// </summary>
        private static string GetForeignKeySql()
        {
            // Each referencing constraint ('R') is joined to its referenced constraint through
            // r_constraint_name and r_owner. Columns are matched on position, so the columns of a
            // composite key pair up one by one rather than as a cross product.
            return @"SELECT 
              alc.owner AS ForeignKeyTableSchema,
              alc.table_name AS ForeignKeyTable,
              cols.column_name AS ForeignKeyColumn,
              r_alc.owner AS PrimaryKeyTableSchema,
              r_alc.table_name AS PrimaryKeyTable,
              r_cols.column_name AS PrimaryKeyColumn
                     FROM all_cons_columns cols
                LEFT JOIN all_constraints alc
                       ON alc.constraint_name = cols.constraint_name
                      AND alc.owner = cols.owner
                LEFT JOIN all_constraints r_alc
                       ON alc.r_constraint_name = r_alc.constraint_name
                      AND alc.r_owner = r_alc.owner
                LEFT JOIN all_cons_columns r_cols
                       ON r_alc.constraint_name = r_cols.constraint_name
                      AND r_alc.owner = r_cols.owner
                      AND cols.position = r_cols.position
                    WHERE alc.constraint_name = cols.constraint_name
                       AND alc.owner = :schemaName
                      AND alc.constraint_type = 'R'";
        }
        #endregion

        #region Create Identity Schema
        /// <summary>
        /// Creates the ASP.NET identity tables from an embedded script and returns the table names.
        /// The second item of each tuple holds the name, and the first item is null. Each
        /// '/'-separated PL/SQL block is run in order on one connection. Failures roll back and
        /// rethrow as a single Exception.
        /// </summary>
        public static Tuple<string, string>[] RunAspIdentitySchemaUpdate(string dbConnectionString, string version)
        {
            Tuple<string, string>[] tableNamesWithTypes;
            // Only the exact string "AspCore2" selects the Core script, and any other value,
            // including null, selects the regular one.
            string script = version == "AspCore2" ? ExecuteIdentityMigrationAspCore2(out tableNamesWithTypes) : ExecuteIdentityMigrationAspRegular(out tableNamesWithTypes);
            using (OracleConnection cn = new OracleConnection(dbConnectionString))
            {
                cn.Open();
                using (OracleTransaction transaction = cn.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // '/' is used purely as the block terminator, and the embedded scripts
                        // contain no other '/' characters, so each piece is one complete anonymous
                        // block.
                        string[] statements = script.Split('/');
                        foreach (string statement in statements)
                        {
                            string sqlCommand = statement.Replace("/" + Environment.NewLine, "");
                            sqlCommand = sqlCommand.Trim();
                            // Trimming leaves the whitespace after the last '/' empty, and empty
                            // pieces are skipped rather than sent to the server.
                            if (!string.IsNullOrEmpty(sqlCommand))
                            {
                                using (OracleCommand cmd = new OracleCommand(sqlCommand, cn))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        // Commit runs only after every block has succeeded.
                        transaction.Commit();
                        transaction.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // The thrown Exception carries the inner exception's message when one
                        // exists, otherwise the outer one, followed by a rollback notice.
                        transaction.Rollback();
                        string transactionError = string.Format("An error has occurred while executing aspidentity database script \r\n");
                        if (ex.InnerException != null)
                            transactionError += "Error Message: " + ex.InnerException.Message;
                        else
                            transactionError += "Error Message: " + ex.Message;
                        transactionError += "\r\nDatabase changes have been rolled back.";
                        throw new Exception(transactionError);
                    }
                }
            }
            return tableNamesWithTypes;
        }

        #region AspCore2AuthType Script
        /// <summary>
        /// Returns the Core identity script and sets the seven table names it creates. Roles and
        /// users are created before the tables whose foreign keys reference them.
        /// </summary>
        private static string ExecuteIdentityMigrationAspCore2(out Tuple<string, string>[] tableNamesWithTypes)
        {
            // These names must match the CREATE TABLE statements in the script below. The order
            // here does not have to follow the order of creation.
            tableNamesWithTypes = new Tuple<string, string>[] {
                    new Tuple<string, string> ( null, "IDENTITY_USER" ),
                    new Tuple<string, string> ( null, "IDENTITY_ROLE" ),
                    new Tuple<string, string> ( null, "IDENTITY_USER_CLAIM" ),
                    new Tuple<string, string> ( null, "IDENTITY_USER_LOGIN" ),
                    new Tuple<string, string> ( null, "IDENTITY_USER_TOKEN" ),
                    new Tuple<string, string> ( null, "IDENTITY_USER_ROLE" ),
                    new Tuple<string, string> ( null, "IDENTITY_ROLE_CLAIM" ),
                };
            // Each block wraps CREATE TABLE in EXECUTE IMMEDIATE and ignores SQLCODE -955, so
            // rerunning against a database that already has a table leaves it unchanged. Existing
            // tables are not altered to match the definitions. GENERATED ALWAYS AS IDENTITY
            // requires Oracle 12c or later.
            return 
@"
DECLARE
v_sql LONG;

BEGIN
v_sql:='
CREATE TABLE IDENTITY_ROLE 
(
  ID NUMBER GENERATED ALWAYS AS IDENTITY 
, CONCURRENCY_STAMP VARCHAR2(1000 CHAR) 
, NAME VARCHAR2(256) NOT NULL 
, CONSTRAINT IDENTITY_ROLE_PK PRIMARY KEY ( ID ) 
)
';
EXECUTE IMMEDIATE v_sql;

EXCEPTION
    WHEN OTHERS THEN
      IF SQLCODE = -955 THEN
        NULL; -- suppresses ORA-00955 exception
      ELSE
       RAISE;
      END IF;
END;
/

DECLARE
v_sql LONG;

BEGIN
v_sql:='
CREATE TABLE IDENTITY_USER 
(
  USER_ID NUMBER GENERATED ALWAYS AS IDENTITY  
, ACCESS_FAILED_COUNT NUMBER NOT NULL 
, CONCURRENCY_STAMP VARCHAR2(1000 CHAR) 
, EMAIL VARCHAR2(256) 
, EMAIL_CONFIRMED NUMBER(1) DEFAULT 0 NOT NULL 
, LOCKOUT_END DATE 
, LOCKOUT_ENABLED NUMBER(1) DEFAULT 0 NOT NULL 
, NORMALIZED_EMAIL VARCHAR2(256) 
, NORMALIZED_USERNAME VARCHAR2(256 CHAR) NOT NULL
, PASSWORD_HASH VARCHAR2(1000 CHAR) 
, SECURITY_STAMP VARCHAR2(1000 CHAR) 
, PHONE_NUMBER VARCHAR2(1000 CHAR) 
, PHONE_NUMBER_CONFIRMED NUMBER(1) DEFAULT 0 NOT NULL 
, TWO_FACTOR_ENABLED NUMBER(1) DEFAULT 0 NOT NULL 
, USERNAME VARCHAR2(256 CHAR) NOT NULL
, CONSTRAINT IDENTITY_USER_PK PRIMARY KEY ( USER_ID )
)
';
EXECUTE IMMEDIATE v_sql;

EXCEPTION
    WHEN OTHERS THEN
      IF SQLCODE = -955 THEN
        NULL; -- suppresses ORA-00955 exception
      ELSE
       RAISE;
      END IF;
END;
/

DECLARE
v_sql LONG;

BEGIN
v_sql:='
CREATE TABLE IDENTITY_USER_CLAIM 
(
  ID NUMBER GENERATED ALWAYS AS IDENTITY  
, USER_ID NUMBER
, CLAIM_TYPE VARCHAR2(1000 CHAR)
, CLAIM_VALUE VARCHAR2(1000 CHAR)
, CONSTRAINT IDENTITY_USER_CLAIM_PK PRIMARY KEY ( ID )
, CONSTRAINT IDENTITY_USER_CLAIM_FK1 
FOREIGN KEY (  USER_ID )
REFERENCES IDENTITY_USER (  USER_ID )
)
';
EXECUTE IMMEDIATE v_sql;

EXCEPTION
    WHEN OTHERS THEN
      IF SQLCODE = -955 THEN
        NULL; -- suppresses ORA-00955 exception
      ELSE
       RAISE;
      END IF;
END;
/

DECLARE
v_sql LONG;

BEGIN
v_sql:='
CREATE TABLE IDENTITY_ROLE_CLAIM 
(
  ID NUMBER GENERATED ALWAYS AS IDENTITY  
, ROLE_ID NUMBER
, CLAIM_TYPE VARCHAR2(1000 CHAR)
, CLAIM_VALUE VARCHAR2(1000 CHAR)
, CONSTRAINT IDENTITY_ROLE_CLAIM_PK PRIMARY KEY ( ID )
, CONSTRAINT IDENTITY_ROLE_CLAIM_FK1 
FOREIGN KEY (  ROLE_ID )
REFERENCES IDENTITY_ROLE (  ID )
)
';
EXECUTE IMMEDIATE v_sql;

EXCEPTION
    WHEN OTHERS THEN
      IF SQLCODE = -955 THEN
        NULL; -- suppresses ORA-00955 exception
      ELSE
       RAISE;
      END IF;
END;
/

DECLARE
v_sql LONG;

BEGIN
v_sql:='
CREATE TABLE IDENTITY_USER_LOGIN 
(
  LOGIN_PROVIDER VARCHAR(128 CHAR) NOT NULL
, PROVIDER_KEY VARCHAR(128 CHAR) NOT NULL
, PROVIDER_DISPLAY_NAME VARCHAR2(1000 CHAR)
, USER_ID NUMBER NOT NULL
, CONSTRAINT IDENTITY_USER_LOGIN_PK PRIMARY KEY ( LOGIN_PROVIDER, PROVIDER_KEY, USER_ID )
, CONSTRAINT IDENTITY_USER_LOGIN_FK1 
FOREIGN KEY (  USER_ID )
REFERENCES IDENTITY_USER (  USER_ID )
)
';
EXECUTE IMMEDIATE v_sql;

EXCEPTION
    WHEN OTHERS THEN
      IF SQLCODE = -955 THEN
        NULL; -- suppresses ORA-00955 exception
      ELSE
       RAISE;
      END IF;
END;
/

DECLARE
v_sql LONG;

BEGIN
v_sql:='
CREATE TABLE IDENTITY_USER_TOKEN 
(
  USER_ID NUMBER NOT NULL
, LOGIN_PROVIDER VARCHAR(128 CHAR) NOT NULL
, NAME VARCHAR(128 CHAR) NOT NULL
, VALUE VARCHAR2(1000 CHAR)
, CONSTRAINT IDENTITY_USER_TOKEN_PK PRIMARY KEY ( USER_ID, LOGIN_PROVIDER, NAME )
, CONSTRAINT IDENTITY_USER_TOKEN_FK1 
FOREIGN KEY (  USER_ID )
REFERENCES IDENTITY_USER (  USER_ID )
)
';
EXECUTE IMMEDIATE v_sql;

EXCEPTION
    WHEN OTHERS THEN
      IF SQLCODE = -955 THEN
        NULL; -- suppresses ORA-00955 exception
      ELSE
       RAISE;
      END IF;
END;
/


DECLARE
v_sql LONG;
BEGIN
v_sql:='CREATE TABLE IDENTITY_USER_ROLE 
(
  USER_ID NUMBER NOT NULL
, ROLE_ID NUMBER NOT NULL
, CONSTRAINT IDENTITY_USER_ROLE_PK PRIMARY KEY ( USER_ID, ROLE_ID )
, CONSTRAINT IDENTITY_USER_ROLE_FK1 
FOREIGN KEY (USER_ID)
REFERENCES IDENTITY_USER (USER_ID)
, CONSTRAINT IDENTITY_USER_ROLE_FK2 
FOREIGN KEY (ROLE_ID)
REFERENCES IDENTITY_ROLE (ID)
)
';
EXECUTE IMMEDIATE v_sql;

EXCEPTION
    WHEN OTHERS THEN
      IF SQLCODE = -955 THEN
        NULL; -- suppresses ORA-00955 exception
      ELSE
       RAISE;
      END IF;
END; 
/
                ";
        }
        #endregion

        #region AspRegular Script
        /// <summary>
        /// Returns the regular identity script and sets its six table names. Instead of the token
        /// and role-claim tables, it adds IDENTITY_USER_PROFILE, keyed one-to-one on USER_ID.
        /// </summary>
        private static string ExecuteIdentityMigrationAspRegular(out Tuple<string, string>[] tableNamesWithTypes)
        {
            // This list must stay in step with the CREATE TABLE blocks that follow, because
            // RunAspIdentitySchemaUpdate returns it as the set of tables created.
            tableNamesWithTypes = new Tuple<string, string>[] {
                    new Tuple<string, string> ( null, "IDENTITY_USER" ),
                    new Tuple<string, string> ( null, "IDENTITY_ROLE" ),
                    new Tuple<string, string> ( null, "IDENTITY_USER_CLAIM" ),
                    new Tuple<string, string> ( null, "IDENTITY_USER_LOGIN" ),
                    new Tuple<string, string> ( null, "IDENTITY_USER_PROFILE" ),
                    new Tuple<string, string> ( null, "IDENTITY_USER_ROLE" ),
                };

            // The blocks follow the same skip-if-exists pattern as the Core script. The user table
            // uses LOCKOUT_END_DATE_UTC and has no concurrency or normalized-name columns.
            return 
@"
DECLARE
v_sql LONG;

BEGIN
v_sql:='
CREATE TABLE IDENTITY_ROLE 
(
  ID NUMBER GENERATED ALWAYS AS IDENTITY 
, NAME VARCHAR2(256) NOT NULL 
, CONSTRAINT IDENTITY_ROLE_PK PRIMARY KEY ( ID ) 
)
';
EXECUTE IMMEDIATE v_sql;

EXCEPTION
    WHEN OTHERS THEN
      IF SQLCODE = -955 THEN
        NULL; -- suppresses ORA-00955 exception
      ELSE
       RAISE;
      END IF;
END;
/

DECLARE
v_sql LONG;

BEGIN
v_sql:='
CREATE TABLE IDENTITY_USER 
(
  USER_ID NUMBER GENERATED ALWAYS AS IDENTITY  
, EMAIL VARCHAR2(256) 
, EMAIL_CONFIRMED NUMBER(1) DEFAULT 0 NOT NULL 
, PASSWORD_HASH VARCHAR2(1000 CHAR) 
, SECURITY_STAMP VARCHAR2(1000 CHAR) 
, PHONE_NUMBER VARCHAR2(1000 CHAR) 
, PHONE_NUMBER_CONFIRMED NUMBER(1) DEFAULT 0 NOT NULL 
, TWO_FACTOR_ENABLED NUMBER(1) DEFAULT 0 NOT NULL 
, LOCKOUT_END_DATE_UTC DATE 
, LOCKOUT_ENABLED NUMBER(1) DEFAULT 0 NOT NULL 
, ACCESS_FAILED_COUNT NUMBER NOT NULL 
, USERNAME VARCHAR2(256 CHAR) NOT NULL
, CONSTRAINT IDENTITY_USER_PK PRIMARY KEY ( USER_ID )
)
';
EXECUTE IMMEDIATE v_sql;

EXCEPTION
    WHEN OTHERS THEN
      IF SQLCODE = -955 THEN
        NULL; -- suppresses ORA-00955 exception
      ELSE
       RAISE;
      END IF;
END;
/

DECLARE
v_sql LONG;

BEGIN
v_sql:='
CREATE TABLE IDENTITY_USER_CLAIM 
(
  ID NUMBER GENERATED ALWAYS AS IDENTITY  
, USER_ID NUMBER
, CLAIM_TYPE VARCHAR2(1000 CHAR)
, CLAIM_VALUE VARCHAR2(1000 CHAR)
, CONSTRAINT IDENTITY_USER_CLAIM_PK PRIMARY KEY ( ID )
, CONSTRAINT IDENTITY_USER_CLAIM_FK1 
FOREIGN KEY (  USER_ID )
REFERENCES IDENTITY_USER (  USER_ID )
)
';
EXECUTE IMMEDIATE v_sql;

EXCEPTION
    WHEN OTHERS THEN
      IF SQLCODE = -955 THEN
        NULL; -- suppresses ORA-00955 exception
      ELSE
       RAISE;
      END IF;
END;
/

DECLARE
v_sql LONG;

BEGIN
v_sql:='
CREATE TABLE IDENTITY_USER_LOGIN 
(
  LOGIN_PROVIDER VARCHAR(128 CHAR) NOT NULL
, PROVIDER_KEY VARCHAR(128 CHAR) NOT NULL
, USER_ID NUMBER NOT NULL
, CONSTRAINT IDENTITY_USER_LOGIN_PK PRIMARY KEY ( LOGIN_PROVIDER, PROVIDER_KEY, USER_ID )
, CONSTRAINT IDENTITY_USER_LOGIN_FK1 
FOREIGN KEY (  USER_ID )
REFERENCES IDENTITY_USER (  USER_ID )
)
';
EXECUTE IMMEDIATE v_sql;

EXCEPTION
    WHEN OTHERS THEN
      IF SQLCODE = -955 THEN
        NULL; -- suppresses ORA-00955 exception
      ELSE
       RAISE;
      END IF;
END;
/



DECLARE
v_sql LONG;

BEGIN
v_sql:='
CREATE TABLE IDENTITY_USER_PROFILE 
(
  USER_ID NUMBER NOT NULL
, FIRST_NAME VARCHAR2(50 CHAR)
, LAST_NAME VARCHAR2(50 CHAR)
, FULL_NAME VARCHAR2(100 CHAR)
, CONSTRAINT IDENTITY_USER_PROFILE_PK PRIMARY KEY ( USER_ID )
, CONSTRAINT IDENTITY_USER_PROFILE_FK1 
FOREIGN KEY (  USER_ID )
REFERENCES IDENTITY_USER (  USER_ID )
)
';
EXECUTE IMMEDIATE v_sql;

EXCEPTION
    WHEN OTHERS THEN
      IF SQLCODE = -955 THEN
        NULL; -- suppresses ORA-00955 exception
      ELSE
       RAISE;
      END IF;
END;
/

DECLARE
v_sql LONG;
BEGIN
v_sql:='CREATE TABLE IDENTITY_USER_ROLE 
(
  USER_ID NUMBER NOT NULL
, ROLE_ID NUMBER NOT NULL
, CONSTRAINT IDENTITY_USER_ROLE_PK PRIMARY KEY ( USER_ID, ROLE_ID )
, CONSTRAINT IDENTITY_USER_ROLE_FK1 
FOREIGN KEY (USER_ID)
REFERENCES IDENTITY_USER (USER_ID)
, CONSTRAINT IDENTITY_USER_ROLE_FK2 
FOREIGN KEY (ROLE_ID)
REFERENCES IDENTITY_ROLE (ID)
)
';
EXECUTE IMMEDIATE v_sql;

EXCEPTION
    WHEN OTHERS THEN
      IF SQLCODE = -955 THEN
        NULL; -- suppresses ORA-00955 exception
      ELSE
       RAISE;
      END IF;
END; 
/
                ";
        }
        #endregion
        #endregion

        #region Run Database Script
        /// <summary>
        /// Runs a script file made of packages separated by "--END OF PACKAGE" inside one
        /// transaction. Each package may contain optional schema changes, then an initialization
        /// part and a declaration part. On success it returns an empty string, because
        /// transactionStatus is only filled in the catch block, which always throws.
        /// </summary>
        public static string RunDatabaseScript(string dbConnectionString, string scriptFileName)
        {
            string script = "";
            string transactionStatus = "";
            // The whole file is read into memory before any connection is opened, so a missing
            // file fails without touching the database.
            FileInfo file = new FileInfo(scriptFileName);
            using (StreamReader sr = file.OpenText())
            {
                script = sr.ReadToEnd();
            }

            using (OracleConnection cn = new OracleConnection(dbConnectionString))
            {
                cn.Open();
                using (OracleTransaction transaction = cn.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // Packages run in file order, and within a package the schema changes run
                        // first, then initialization, then declaration.
                        string[] dbPackages = GetIndividualPackages(script);
                        foreach (string dp in dbPackages)
                        {
                            // GetPackageParts requires the "--END OF DECLARATION" marker in every
                            // piece it is given. A piece without it, including an empty one,
                            // throws, and that sends control to the rollback path.
                            GetPackageParts(dp, out string initialization, out string declaration, out string reloadSchemaChanges);

                            #region handle schema changes if any exist
                            // reloadSchemaChanges is null when a package has no schema-change
                            // marker, and then this step is skipped.
                            if (reloadSchemaChanges != null)
                            {
                                reloadSchemaChanges = ConvertToOracleComment(reloadSchemaChanges);
                                reloadSchemaChanges = reloadSchemaChanges.Replace(Environment.NewLine, " ");
                                using (OracleCommand cmd = new OracleCommand(reloadSchemaChanges, cn))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            #endregion

                            // Comments must be stripped before newlines become spaces. Otherwise a
                            // "--" comment would run to the end of the now single-line statement
                            // and swallow the rest of the code.
                            initialization = ConvertToOracleComment(initialization);
                            declaration = ConvertToOracleComment(declaration);
                            initialization = initialization.Replace(Environment.NewLine, " ");
                            declaration = declaration.Replace(Environment.NewLine, " ");

                            // The initialization text executes before the declaration text of the
                            // same package.
                            using (OracleCommand cmd = new OracleCommand(initialization, cn))
                            {
                                cmd.ExecuteNonQuery();
                            }
                            using (OracleCommand cmd = new OracleCommand(declaration, cn))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }

                        transaction.Commit();
                        transaction.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // The status text records the rollback and is then prefixed to the error
                        // that is thrown, so it reaches the caller only through the exception
                        // message.
                        transactionStatus += "rolling back transaction...";
                        transaction.Rollback();
                        transactionStatus += "transaction rollback complete\r\n";
                        string transactionError = transactionStatus + string.Format("An error has occurred while executing database script \r\n{0}\r\n", scriptFileName);
                        if (ex.InnerException != null)
                            transactionError += "Error Message: " + ex.InnerException.Message;
                        else
                            transactionError += "Error Message: " + ex.Message;
                        transactionError += "\r\nDatabase changes have been rolled back.";
                        throw new Exception(transactionError);
                    }
                }
            }
            return transactionStatus;
        }

        /// <summary>
        /// Cuts each line at its first "--" and drops lines that become empty, so "x := 1; -- set
        /// x" becomes "x := 1; " and a line holding only a comment disappears. Lines are split on
        /// Environment.NewLine only, and every kept line ends with a newline in the result.
        /// </summary>
        private static string ConvertToOracleComment(string sql)
        {
            StringBuilder sb = new StringBuilder();
            string[] lines = sql.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            foreach (string line in lines)
            {
                string partOfLine = line;
                if (line.IndexOf("--") > -1)
                    partOfLine = line.Substring(0, line.IndexOf("--"));
                // Lines that contain only whitespace are not empty strings, so they are kept.
                if (!string.IsNullOrEmpty(partOfLine))
                    sb.AppendLine(partOfLine);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits the full script into package texts on the "--END OF PACKAGE" marker, after first
        /// removing trailing newline characters.
        /// </summary>
        private static string[] GetIndividualPackages(string fullDbScript)
        {
            fullDbScript = fullDbScript.TrimEnd(Environment.NewLine.ToCharArray());
            // TrimEnd with a char array removes any trailing run of the marker's individual
            // characters, not the marker as a phrase. This strips a final marker so that no
            // trailing piece is produced after it.
            fullDbScript = fullDbScript.TrimEnd("--END OF PACKAGE".ToCharArray());
            // StringSplitOptions.None keeps empty pieces, so adjacent markers or a marker at the
            // very start produce empty entries.
            string[] retval = fullDbScript.Split(new string[] { "--END OF PACKAGE" }, StringSplitOptions.None);
            for (int i = 0; i < retval.Count(); i++)
            {
                string s = retval[i];
                if (!string.IsNullOrEmpty(s))
                {
                    s = s.Replace("--END OF PACKAGE", " ");
                    retval[i] = s;
                }
            }
            return retval;
        }

        /// <summary>
        /// Splits one package into its parts, in this layout: optional schema changes ending "/"
        /// NewLine "--END OF SCHEMA CHANGES", then initialization ending "/" NewLine "--END OF
        /// DECLARATION", then the declaration up to a final "/". The terminating "/" of each part
        /// is not included in the returned text.
        /// </summary>
        private static void GetPackageParts(string dbPackage, out string initialization, out string declaration, out string reloadSchemaChanges)
        {
            reloadSchemaChanges = null;
            // The marker is matched with the platform NewLine, so a script saved with different
            // line endings will not match.
            int indexOfSchemaChangeStart = dbPackage.IndexOf("/" + Environment.NewLine + "--END OF SCHEMA CHANGES");
            if (indexOfSchemaChangeStart != -1)
            {
                reloadSchemaChanges = dbPackage.Substring(0, indexOfSchemaChangeStart);
                // Replace removes every occurrence of the schema-change text, not just the leading
                // one, before the marker itself is removed.
                dbPackage = dbPackage.Replace(reloadSchemaChanges, "");
                dbPackage = dbPackage.Replace("/" + Environment.NewLine + "--END OF SCHEMA CHANGES", "");
            }

            // If the declaration marker is absent, IndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException.
            int indexOfInitializationEnd = dbPackage.IndexOf("/" + Environment.NewLine + "--END OF DECLARATION");
            initialization = dbPackage.Substring(0, indexOfInitializationEnd);
            dbPackage = dbPackage.Replace(initialization, "");
            dbPackage = dbPackage.Replace("/" + Environment.NewLine + "--END OF DECLARATION", "");

            // The declaration is everything before the last "/" left in the package, so a "/" that
            // appears inside the declaration body stays part of it.
            int indexOfDeclarationEnd = dbPackage.LastIndexOf("/");
            declaration = dbPackage.Substring(0, indexOfDeclarationEnd);
        }
        #endregion
    }
}
