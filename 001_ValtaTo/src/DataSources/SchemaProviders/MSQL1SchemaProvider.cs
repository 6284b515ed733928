/*
 * Reads SQL Server catalog metadata through the INFORMATION_SCHEMA views, turns it into
 * SchemaObject and IEntityField values, and also runs DDL against a database. Table lists come
 * from RetrieveSchemaObjects. Columns for each table go through GetSchemaFields, which checks a
 * caller-owned Hashtable before calling RetrieveColumnsForMSSQLDB; that method's query text is
 * built by GetRetrieveColumnsSQLForMSSQLDB, and its rows become lengths, flags and warnings.
 * Foreign keys are fetched for the whole database at once as a raw DataTable. On the writing side,
 * RunAspIdentitySchemaUpdate creates identity tables in a security schema from one of two embedded
 * scripts, and RunDatabaseScript runs a script file inside an SMO transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;
using System.IO;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;
using System.Globalization;

namespace ValtaTo.DataSources.SchemaProviders
{
    /// <summary>
    /// Holds only static methods and no fields, so each call opens and closes its own connection
    /// from the connection string it is given. Nothing is remembered between calls except the field
    /// cache and warnings list that the caller passes to GetSchemaFields.
    /// </summary>
    public sealed class MSQL1SchemaProvider
    {

        /// <summary>
        /// Returns True/False if the connection is successful
        /// </summary>
        public static bool ValidateConnection(string dbConnection, ref string errMsg)
        {
            // Opening and at once closing is the whole test: success means the server accepted the
            // connection string's login and database. The using block disposes the connection on
            // both paths.
            using (SqlConnection dbConn = new SqlConnection(dbConnection))
            {
                try
                {

                    dbConn.Open();
                    dbConn.Close();
                    return true;

                }
                catch (Exception ex)
                {
                    // Only the failure path writes errMsg; on success the caller's value is left
                    // as it was, so the boolean is the result to check.
                    errMsg = ex.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the major version number from a product version string such as the one
        /// GetSqlServerVersion returns. Example: "15.0.2000.5" has its first dot at index 2, so
        /// "15" is parsed and 15 is returned. For "abc.1" the text "abc" fails to parse and -1 is
        /// returned.
        /// </summary>
        public static int GetSqlServerVersionMacro(string serverVersion)
        {
            int res;
            int charAt = serverVersion.IndexOf('.');
            // With no dot the first two characters are taken, so "13" gives 13; such input must be
            // at least two characters long or Substring throws.
            charAt = charAt == -1 ? 2 : charAt;
            if (Int32.TryParse(serverVersion.Substring(0, charAt), out res))
            {
                return res;
            }

            return -1;
        }

        /// <summary>
        /// Asks the server for SERVERPROPERTY('productversion') cast to varchar and returns that
        /// dotted version text. It returns "UNKNOWN" when anything fails.
        /// </summary>
        public static string GetSqlServerVersion(string dbConnectionString)
        {
            // Remains the return value whenever building the connection, opening it or running the
            // query throws, because the outer catch swallows every exception.
            string dbServerVersion = "UNKNOWN";
            try
            {
                using (SqlConnection dbConn = new SqlConnection(dbConnectionString))
                {
                    SqlCommand dbComm = new SqlCommand();
                    dbComm.CommandType = CommandType.Text;

                    //REF: http://stackoverflow.com/questions/36533681/get-sql-server-version-for-different-databases-sql-server-2016-and-below
                    string sql = string.Format("select cast(serverproperty('productversion') as varchar)");

                    dbComm.CommandText = sql;
                    dbComm.Connection = dbConn;
                    try
                    {
                        dbConn.Open();
                        // ExecuteScalar yields the first column of the first row; the string cast
                        // works because the query casts the property to varchar.
                        dbServerVersion = (string)dbComm.ExecuteScalar();
                    }
                    catch
                    {
                        dbConn.Close();
                        dbComm.Dispose();
                    }
                }
            }
            catch
            {
            }

            return dbServerVersion;
        }

        /// <summary>
        /// Lists the tables and views of one catalogue, optionally narrowed to one schema, as
        /// SchemaObject values ordered by schema, type and name. A failure while opening or filling
        /// is swallowed, which leaves the DataTable empty and yields an empty list rather than an
        /// exception.
        /// </summary>
        public static List<SchemaObject> RetrieveSchemaObjects(string dbConnectionString, string schemaName, string catalogue)
        {
            List<SchemaObject> dbEntities = new List<SchemaObject>();
            DataTable dt = new DataTable();

            using (SqlConnection dbConn = new SqlConnection(dbConnectionString))
            {
                SqlCommand dbComm = new SqlCommand();
                dbComm.CommandType = CommandType.Text;
                // The schema condition is added to the text only when a schema is given, and even
                // then its value is bound as @schemaName, so the name itself never enters the SQL
                // text.
                string schemaFilter = string.IsNullOrEmpty(schemaName) ? "" :
                     " and table_schema = @schemaName ";
                // The table_name conditions drop a fixed set of system and diagram tables.
                // Ordering by table_type ascending puts BASE TABLE rows before VIEW rows within
                // each schema.
                string sql = string.Format(@"select * from INFORMATION_SCHEMA.TABLES where table_catalog = @catalogue{0} and table_name != 'dtproperties' and table_name != 'sysconstraints' and table_name != 'syssegments' and table_name != 'sysalternates' and table_name != 'sysdiagrams' order by table_schema, table_type asc, table_name asc", schemaFilter);
                dbComm.CommandText = sql;
                // A null catalogue is sent as an empty string so that the @catalogue placeholder
                // always has a parameter value.
                dbComm.Parameters.AddWithValue("@catalogue", catalogue ?? "");
                if (!string.IsNullOrEmpty(schemaName))
                    dbComm.Parameters.AddWithValue("@schemaName", schemaName);
                dbComm.Connection = dbConn;
                SqlDataAdapter da = new SqlDataAdapter(dbComm);

                try
                {
                    dbConn.Open();
                    // Fill runs the query and buffers every row into dt, so the rows stay readable
                    // after the connection is disposed below.
                    da.Fill(dt);
                    da.Dispose();

                }
                catch
                {
                    // Errors end here without being rethrown, so dt keeps no rows and the method
                    // returns an empty list; the using block still disposes the connection.
                    dbConn.Close();
                    dbComm.Dispose();
                    da.Dispose();
                }

            }

            // The names Table_Schema, Table_Name and Table_Type differ in case from the
            // INFORMATION_SCHEMA columns. They still resolve because DataRow lookup by name falls
            // back to a case-insensitive match.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                // The string casts expect non-null schema, name and type values; the last
                // constructor argument is always false here.
                dbEntities.Add(new SchemaObject((string)row["Table_Schema"], (string)row["Table_Name"], (string)row["Table_Type"], false));
            }

            return dbEntities;
        }

        /// <summary>
        /// hashSchemaFields = cache of fields already retrieved, keyed by schema.entity
        /// returns list of IEntityField populated with data types and is nullable etc
        /// </summary>
        public static List<IEntityField> GetSchemaFields(IGeneralSettings generalSettings, ref Hashtable hashSchemaFields, string dbConnection, string schema, string dbEntityName, ArrayList arrWarnings, IFieldTypeConverter fieldTypeConverter)
        {

            // The key is "schema.entity", and a null schema concatenates as empty text, giving
            // ".entity". The first request for a key queries the database and stores the list;
            // every later request returns that same List instance. So a caller that changes the
            // list changes the cache, and warnings for a table are added to arrWarnings only on
            // its first retrieval.
            if (!hashSchemaFields.ContainsKey(schema + "." + dbEntityName))
            {
                List<IEntityField> fields = RetrieveColumnsForMSSQLDB(generalSettings, dbConnection, schema, dbEntityName, arrWarnings, fieldTypeConverter);
                hashSchemaFields.Add(schema + "." + dbEntityName, fields);

            }

            // The cast back to List<IEntityField> relies on each value in the Hashtable having
            // been stored by this method.
            return (List<IEntityField>)hashSchemaFields[schema + "." + dbEntityName];
        }


        #region Retrieve Fields

        /// <summary>
        /// Queries one table's columns in ordinal order, then turns each row into a DbEntityField.
        /// It skips the configured concurrency column and any column the converter reports as a
        /// user-defined type. Database errors propagate to the caller after the finally block has
        /// closed the connection.
        /// </summary>
        private static List<IEntityField> RetrieveColumnsForMSSQLDB(IGeneralSettings generalSettings, string dbConnection, string schema, string dbEntityName, ArrayList arrWarnings, IFieldTypeConverter fieldTypeConverter)
        {
            // Parameterize sql
            string sql = GetRetrieveColumnsSQLForMSSQLDB();

            List<IEntityField> dbFields = new List<IEntityField>();
            DataTable dtColumnNames = new DataTable();
            SqlConnection dbConn = new SqlConnection(dbConnection);
            SqlCommand dbComm = new SqlCommand();
            dbComm.CommandType = CommandType.Text;
            dbComm.CommandText = sql;
            // The three parameters fill the placeholders produced by
            // GetRetrieveColumnsSQLForMSSQLDB. @TableName and @TableSchema filter
            // INFORMATION_SCHEMA.COLUMNS, while @QualifiedName is what OBJECT_ID and COL_LENGTH
            // receive.
            dbComm.Parameters.AddWithValue("@TableName", dbEntityName ?? "");
            dbComm.Parameters.AddWithValue("@TableSchema", schema ?? "");
            // Example: schema "dbo" and entity "Order" give "dbo.Order", the two-part name that
            // OBJECT_ID and COL_LENGTH resolve.
            dbComm.Parameters.AddWithValue("@QualifiedName", schema + "." + dbEntityName);
            dbComm.Connection = dbConn;
            SqlDataAdapter da = new SqlDataAdapter(dbComm);

            try
            {
                dbConn.Open();
                da.Fill(dtColumnNames);

                da.Dispose();

            }
            catch
            {
                // Rethrows the original exception with its stack intact; cleanup happens in
                // finally on both paths.
                throw;
            }
            finally
            {
                // Cleanup
                dbConn.Close();
                dbComm.Dispose();
                da.Dispose();
            }

            foreach (DataRow row in dtColumnNames.Rows)
            {
                // Compares names case-insensitively through ToLower, so with a ConcurrencyField of
                // "RowVersion" a column named "rowversion" is left out of the field list
                // altogether.
                if (((string)row["Column_Name"]).ToLower() == generalSettings.ConcurrencyField.ToLower())
                    continue;

                // The same converter instance goes into every field and is used again at the end
                // of the loop to detect user-defined types.
                IEntityField dbField = new DbEntityField(fieldTypeConverter);
                dbField.FieldName = (string)row["Column_Name"];
                dbField.DataType = (string)row["Data_Type"];
                // Each flag column comes back from the query as an int; 1 means true and any other
                // value means false. IsComputed is later forced to true for timestamp columns
                // whatever this value is.
                dbField.IsComputed = (int)row["IsComputed"] == 1 ? true : false;
                dbField.IsPrimaryKey = (int)row["IsPrimaryKey"] == 1 ? true : false;
                dbField.IsForeignKey = (int)row["IsForeignKey"] == 1 ? true : false;
                dbField.IsIdentity = (int)row["IsIdentity"] == 1 ? true : false;
                dbField.IsRowGuid = (int)row["IsRowGuidColumn"] == 1 ? true : false;
                dbField.HasUniqueConstraint = (int)row["HasUniqueConstraint"] == 1 ? true : false;

                // default these values to the supplied column_length values
                // can/will be overridden below
                dbField.Length = Convert.ToInt32(row["ColumnLength"]);
                // ColumnLength is COL_LENGTH, a size in bytes. An nvarchar(50) column reports 100,
                // so both properties start at 100; the character branch below then sets Length to
                // 50 and leaves ByteLength at 100.
                dbField.ByteLength = Convert.ToInt32(row["ColumnLength"]);

                // character types take their length from CHARACTER_MAXIMUM_LENGTH
                if (dbField.DataType.ToLower(CultureInfo.InvariantCulture) == "nvarchar" || dbField.DataType.ToLower(CultureInfo.InvariantCulture) == "varchar" || dbField.DataType.ToLower(CultureInfo.InvariantCulture) == "nchar" || dbField.DataType.ToLower(CultureInfo.InvariantCulture) == "xml")
                {
                    // CHARACTER_MAXIMUM_LENGTH counts characters, not bytes, which is why only
                    // Length is replaced here.
                    dbField.Length = Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]);

                    // A reported maximum of 0 becomes 4000, so after this branch Length is never 0
                    // for these four types.
                    if (dbField.Length == 0)
                        dbField.Length = 4000;
                }

                // Works on the raw byte-length value, since the character branch above does not
                // touch binary types.
                if (dbField.DataType.ToLower(CultureInfo.InvariantCulture) == "binary" || dbField.DataType.ToLower(CultureInfo.InvariantCulture) == "varbinary")
                {
                    // COL_LENGTH returns -1 for varbinary(max), which is the kind of value that
                    // lands here.
                    if (dbField.Length <= 0)
                    {
                        // Assign a value of max Int32 to the Length/ByteLength properties
                        // so that subsequent code doesn't break when checking for length >= x
                        dbField.Length = Int32.MaxValue;
                        dbField.ByteLength = Int32.MaxValue;
                    }
                }

                // COL_LENGTH reports 16 for an ntext column, so such a column is widened to 8000
                // for both Length and ByteLength.
                if (dbField.DataType.ToLower(CultureInfo.InvariantCulture) == "ntext" && dbField.Length <= 16)
                {
                    // if ntext then adjust its size as it should be treated as unicode
                    dbField.Length = 8000;
                    dbField.ByteLength = 8000;
                }

                // Ordinals are kept as the database reports them and are not renumbered. A skipped
                // concurrency or user-defined column therefore leaves a gap, e.g. ordinals 1, 2,
                // 4.
                dbField.Ordinal = Convert.ToInt32(row["ORDINAL_POSITION"]);

                // Convert.ToString turns DBNull into an empty string, so this test means the
                // column has a numeric precision at all. Character columns have none and keep the
                // default Precision.
                if (Convert.ToString(row["NUMERIC_PRECISION"]).Length > 0)
                {
                    // A decimal(38,10) column, for example, adds this warning but is still kept,
                    // with Precision 38.
                    if (Convert.ToInt32(row["NUMERIC_PRECISION"]) > 28)
                        arrWarnings.Add(String.Format("Warning: DBEntity: '{0}' Field: '{1}' has declared precision greater than 28. This will cause data overflow issues in the .net framework/business layer. For compatibility, reduce field precision to 28 digits", dbEntityName, dbField.FieldName));

                    dbField.Precision = Convert.ToInt32(row["NUMERIC_PRECISION"]);
                }

                // Same DBNull test as for precision; an int column reports scale 0, which is
                // stored as 0.
                if (Convert.ToString(row["NUMERIC_SCALE"]).Length > 0)
                {
                    dbField.Scale = Convert.ToInt32(row["NUMERIC_SCALE"]);
                }

                // timestamp values are generated by the server, so the column is marked computed
                // even when COLUMNPROPERTY reported 0.
                if (dbField.DataType.ToLower(CultureInfo.InvariantCulture) == "timestamp")
                {
                    dbField.IsComputed = true;
                }

                // The comparison is exact and case-sensitive against "YES", the value
                // INFORMATION_SCHEMA.COLUMNS reports for nullable columns; any other value means
                // not nullable.
                dbField.IsNullable = (string)row["Is_Nullable"] == "YES" ? true : false;

                // Check if datatype is defined as userdefined
                if (fieldTypeConverter.SqlParamDataType(dbField) == "userdefined_type")
                    arrWarnings.Add(String.Format("Warning: DBEntity: '{0}' Field: '{1}' is an unsupported datatype (userdefined). This field will be skipped", dbEntityName, dbField.FieldName));
                else
                    dbFields.Add(dbField);
            }

            // Holds only the fields that passed both skips. A table whose columns are all skipped,
            // or a name that matches no table, gives an empty list.
            return dbFields;
        }

        #endregion

        /// <summary>
        /// Returns one row per pair of foreign-key column and referenced column across the whole
        /// database. The columns are named by the aliases in GetAllForeignKeyDetailsSQL. The query
        /// takes no parameters, and errors propagate after the connection is closed in finally.
        /// </summary>
        public static DataTable GetAllForeignKeyDetails(string dbConnectionString)
        {
            string sql = GetAllForeignKeyDetailsSQL();

            DataTable dtForeignKeys = new DataTable();
            SqlConnection dbConn = new SqlConnection(dbConnectionString);
            SqlCommand dbComm = new SqlCommand();
            dbComm.CommandType = CommandType.Text;
            dbComm.CommandText = sql;
            dbComm.Connection = dbConn;
            SqlDataAdapter da = new SqlDataAdapter(dbComm);

            try
            {
                dbConn.Open();
                da.Fill(dtForeignKeys);

                da.Dispose();

            }
            catch
            {
                // Rethrows unchanged; the finally block below closes the connection and disposes
                // the command and adapter on both paths.
                throw;
            }
            finally
            {
                // Cleanup
                dbConn.Close();
                dbComm.Dispose();
                da.Dispose();
            }

            // Contains every foreign key visible to the login, not just those of one table or
            // schema.
            return dtForeignKeys;
        }

        #region SQL to retrieve Fields
        private static string GetRetrieveColumnsSQLForMSSQLDB()
        {
            // Each cs row is one column from INFORMATION_SCHEMA.COLUMNS, and the correlated
            // subqueries add int flags for it. IsPrimaryKey is 1 for every column of the primary
            // key, so both columns of a two-column key are flagged. IsForeignKey and
            // HasUniqueConstraint look for a FOREIGN KEY or UNIQUE constraint that lists the
            // column.
            string sql = @"SELECT cs.*,
                (SELECT COLUMNPROPERTY(OBJECT_ID({2}), cs.COLUMN_NAME, 'IsComputed')) AS IsComputed,
                (SELECT COL_LENGTH({2}, cs.COLUMN_NAME)) AS ColumnLength,
                (SELECT COLUMNPROPERTY(OBJECT_ID({2}), cs.COLUMN_NAME, 'IsIdentity')) AS IsIdentity,
                (SELECT COLUMNPROPERTY(OBJECT_ID({2}), cs.COLUMN_NAME, 'IsRowGuidCol')) AS IsRowGuidColumn,

                CASE WHEN EXISTS(SELECT *
                    FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
                    INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE kc
                    ON kc.TABLE_SCHEMA = tc.table_schema
                    AND kc.TABLE_NAME = tc.table_name
                    AND kc.CONSTRAINT_NAME = tc.constraint_name
                    WHERE tc.table_schema = cs.TABLE_SCHEMA 
                    AND tc.table_name = cs.TABLE_NAME
                    AND tc.constraint_type = 'PRIMARY KEY'
                    AND kc.COLUMN_NAME = cs.COLUMN_NAME) THEN 1 ELSE 0 END AS IsPrimaryKey,

                CASE WHEN EXISTS(SELECT *
                    FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
                    INNER JOIN 
                    (SELECT TABLE_SCHEMA, TABLE_NAME, CONSTRAINT_NAME, COLUMN_NAME 
                    FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE
                    GROUP BY TABLE_SCHEMA, TABLE_NAME, CONSTRAINT_NAME, COLUMN_NAME
                    HAVING COUNT(*) = 1) AS kc
                    ON kc.TABLE_SCHEMA = tc.table_schema
                    AND kc.TABLE_NAME = tc.table_name
                    AND kc.CONSTRAINT_NAME = tc.constraint_name
                    WHERE tc.table_schema = cs.TABLE_SCHEMA 
                    AND tc.table_name = cs.TABLE_NAME
                    AND tc.constraint_type = 'FOREIGN KEY'
                    AND kc.COLUMN_NAME = cs.COLUMN_NAME) THEN 1 ELSE 0 END AS IsForeignKey,
                
                CASE WHEN EXISTS(SELECT *
                    FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
                    INNER JOIN 
                    (SELECT TABLE_SCHEMA, TABLE_NAME, CONSTRAINT_NAME, COLUMN_NAME 
                    FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE
                    GROUP BY TABLE_SCHEMA, TABLE_NAME, CONSTRAINT_NAME, COLUMN_NAME
                    HAVING COUNT(*) = 1) AS kc
                    ON kc.TABLE_SCHEMA = tc.table_schema
                    AND kc.TABLE_NAME = tc.table_name
                    AND kc.CONSTRAINT_NAME = tc.constraint_name
                    WHERE tc.table_schema = cs.TABLE_SCHEMA 
                    AND tc.table_name = cs.TABLE_NAME
                    AND tc.constraint_type = 'UNIQUE'
                    AND kc.COLUMN_NAME = cs.COLUMN_NAME
                    ) THEN 1 ELSE 0 END AS HasUniqueConstraint


                FROM INFORMATION_SCHEMA.COLUMNS cs WHERE TABLE_NAME = {0} AND TABLE_SCHEMA={1} ORDER BY ORDINAL_POSITION";

            // Any literal brace later added to the SQL text must be doubled, or string.Format will
            // reject or misread it.
            string dbEntityNameQualified = "@TableName";
            string dbEntityNameSchema = "@TableSchema";

            // Replace sql params
            sql = string.Format(sql, dbEntityNameQualified, dbEntityNameSchema, "@QualifiedName");

            return sql;
        }

        #endregion

        #region Foreign Keys
        /// <summary>
        /// Pairs each foreign-key column with its referenced key column. It joins KEY_COLUMN_USAGE
        /// through REFERENTIAL_CONSTRAINTS and matches ORDINAL_POSITION. So a two-column foreign
        /// key yields two rows, first column matched to first and second to second.
        /// </summary>
        private static string GetAllForeignKeyDetailsSQL()
        {
            // UniqueInForeignKeyTable is 1 only when the foreign-key column on its own forms a
            // UNIQUE constraint on its table. Grouping KEY_COLUMN_USAGE by constraint with HAVING
            // COUNT(*) = 1 keeps single-column constraints, and MAX(COLUMN_NAME) then yields that
            // one column.
            return @"SELECT 
                    FK.TABLE_SCHEMA As ForeignKeyTableSchema,
                    FK.TABLE_NAME As ForeignKeyTable,
                    FK.COLUMN_NAME As ForeignKeyColumn,
                    PK.TABLE_SCHEMA As PrimaryKeyTableSchema,
                    PK.TABLE_NAME As PrimaryKeyTable,
                    PK.COLUMN_NAME As PrimaryKeyColumn,
                    CASE WHEN EXISTS(SELECT *
                    FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
                    INNER JOIN 
                    (SELECT TABLE_SCHEMA, TABLE_NAME, CONSTRAINT_NAME, MAX(COLUMN_NAME) AS COLUMN_NAME 
                    FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE 
                    GROUP BY TABLE_SCHEMA, TABLE_NAME, CONSTRAINT_NAME, CONSTRAINT_SCHEMA 
                    HAVING COUNT(*) = 1) AS kc
                    ON kc.TABLE_SCHEMA = tc.table_schema
                    AND kc.TABLE_NAME = tc.table_name
                    AND kc.CONSTRAINT_NAME = tc.constraint_name
                    WHERE tc.table_schema = FK.TABLE_SCHEMA  
                    AND tc.table_name = FK.TABLE_NAME
                    AND tc.constraint_type = 'UNIQUE'
                    AND kc.COLUMN_NAME = FK.COLUMN_NAME
                    ) THEN 1 ELSE 0 END AS UniqueInForeignKeyTable
                    FROM
                    INFORMATION_SCHEMA.KEY_COLUMN_USAGE FK 
					INNER JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS REFC ON REFC.CONSTRAINT_NAME = FK.CONSTRAINT_NAME AND REFC.CONSTRAINT_SCHEMA = FK.CONSTRAINT_SCHEMA
					INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE PK ON REFC.UNIQUE_CONSTRAINT_NAME = PK.CONSTRAINT_NAME AND FK.ORDINAL_POSITION = PK.ORDINAL_POSITION --AND PK.CONSTRAINT_SCHEMA = REFC.CONSTRAINT_SCHEMA
                   ";
        }

        #endregion


        /// <summary>
        /// Chooses one of two identity-table scripts, runs it and returns the schema and table
        /// pairs that belong to it. Because every table is created inside IF NOT EXISTS, a rerun
        /// leaves existing tables untouched. The pairs describe the chosen script, not which tables
        /// were actually created on this run.
        /// </summary>
        public static Tuple<string, string>[] RunAspIdentitySchemaUpdate(string dbConnectionString, string version)
        {
            Tuple<string, string>[] schemaTablesLinkedColumns;
            // Only the exact string "AspCore2" selects the Core2 script; every other value, null
            // included, selects Core3. Each script method also fills schemaTablesLinkedColumns
            // through its out parameter, so the pairs always match the script that runs.
            string sql = version == "AspCore2" ? UpdateAspIdentitySchemaCore2(out schemaTablesLinkedColumns) : UpdateAspIdentitySchemaCore3(out schemaTablesLinkedColumns);
            SqlConnection dbConn = new SqlConnection(dbConnectionString);
            SqlCommand dbComm = new SqlCommand();
            dbComm.CommandType = CommandType.Text;
            dbComm.CommandText = sql;
            dbComm.Connection = dbConn;

            try
            {
                dbConn.Open();
                // The whole script goes in one ExecuteNonQuery with no explicit transaction. If a
                // later statement fails, tables already created stay in place, and a rerun skips
                // them.
                dbComm.ExecuteNonQuery();
            }
            catch
            {
                throw;
            }
            finally
            {
                // Cleanup
                dbConn.Close();
                dbComm.Dispose();
            }

            // Reached only when the script succeeded; on failure the exception propagates and no
            // pairs are returned.
            return schemaTablesLinkedColumns;

        }

        /// <summary>
        /// Creates seven tables in the security schema; the array lists them in a different order
        /// from the script. IdentityRole and IdentityUser are created first because every other
        /// table's foreign keys reference one of them. Each foreign key sits in the same
        /// BEGIN...END block as its table, so keys are added only when the table is newly created.
        /// </summary>
        private static string UpdateAspIdentitySchemaCore2(out Tuple<string, string>[] schemaTablesLinkedColumns)
        {
            // The declared size of 7 must equal the number of initializers, or the code will not
            // compile.
            schemaTablesLinkedColumns = new Tuple<string, string>[7] {
                new Tuple<string,string>("security","IdentityUser"),
                new Tuple<string,string>("security","IdentityRole"),
                new Tuple<string,string>("security","IdentityUserClaim"),
                new Tuple<string,string>("security","IdentityUserLogin"),
                new Tuple<string,string>("security","IdentityUserToken"),
                new Tuple<string,string>("security","IdentityUserRole"),
                new Tuple<string,string>("security","IdentityRoleClaim")
            };

            // CREATE SCHEMA goes through sp_executesql because it must be the only statement in
            // its batch, and this whole script is sent as one batch.
            return @"
                IF NOT EXISTS (SELECT * FROM sys.schemas WHERE name = N'security')
                EXEC sys.sp_executesql N'CREATE SCHEMA [security]'

                /****** Object:  Table [security].[IdentityRole]    Script Date: 10/05/2016 16:03:01 ******/
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[security].[IdentityRole]') AND type in (N'U'))
                BEGIN
                CREATE TABLE [security].[IdentityRole](
	                [Id] [int] IDENTITY(1,1) NOT NULL,
	                [ConcurrencyStamp][nvarchar](max) NULL,
	                [Name] [nvarchar](256) NOT NULL,
	                [NormalizedName][nvarchar](256) NULL
                 CONSTRAINT [PK_security.IdentityRoles] PRIMARY KEY CLUSTERED 
                (
	                [Id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]
                END
                /****** Object:  Table [security].[IdentityUser]    Script Date: 10/05/2016 16:03:01 ******/
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                SET ANSI_PADDING ON
                IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[security].[IdentityUser]') AND type in (N'U'))
                BEGIN
                CREATE TABLE [security].[IdentityUser](
	                [UserId] [int] IDENTITY(1,1) NOT NULL,
	                [AccessFailedCount] [int] NOT NULL,
	                [ConcurrencyStamp][nvarchar](max) NULL,
	                [Email] [nvarchar](256) NULL,
	                [EmailConfirmed] [bit] NOT NULL,
	                [LockoutEnabled] [bit] NOT NULL,
	                [LockoutEnd] [datetimeoffset](7) NULL,
	                [NormalizedEmail][nvarchar](256) NULL,
	                [NormalizedUserName][nvarchar](256) NULL,
	                [PasswordHash] [nvarchar](max) NULL,
	                [PhoneNumber] [nvarchar](max) NULL,
	                [PhoneNumberConfirmed] [bit] NOT NULL,
	                [SecurityStamp] [nvarchar](max) NULL,
	                [TwoFactorEnabled] [bit] NOT NULL,
	                [Username] [nvarchar](256) NOT NULL
                 CONSTRAINT [PK_security.IdentityUsers] PRIMARY KEY CLUSTERED 
                (
	                [UserId] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
                END
                SET ANSI_PADDING OFF
                /****** Object:  Table [security].[IdentityUserClaim]    Script Date: 10/05/2016 16:03:01 ******/
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[security].[IdentityUserClaim]') AND type in (N'U'))
                BEGIN
                CREATE TABLE [security].[IdentityUserClaim](
	                [Id] [int] IDENTITY(1,1) NOT NULL,
	                [UserId] [int] NULL,
	                [ClaimType] [nvarchar](max) NULL,
	                [ClaimValue] [nvarchar](max) NULL,
                 CONSTRAINT [PK_security.IdentityUserClaims] PRIMARY KEY CLUSTERED 
                (
	                [Id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]

                ALTER TABLE [security].[IdentityUserClaim]  WITH CHECK ADD  CONSTRAINT [FK_IdentityUserClaim_IdentityUser] FOREIGN KEY([UserId])
                REFERENCES [security].[IdentityUser] ([UserId])
                ALTER TABLE [security].[IdentityUserClaim] CHECK CONSTRAINT [FK_IdentityUserClaim_IdentityUser]
                END


                /****** Object:  Table [security].[IdentityUserLogin]    Script Date: 10/05/2016 16:03:01 ******/
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[security].[IdentityUserLogin]') AND type in (N'U'))
                BEGIN
                CREATE TABLE [security].[IdentityUserLogin](
                    [Id][int] IDENTITY(1,1) NOT NULL,
	                [LoginProvider] [nvarchar](450) NOT NULL,
	                [ProviderKey] [nvarchar](450) NOT NULL,
	                [ProviderDisplayName] [nvarchar](max) NULL,
	                [UserId] [int] NOT NULL,
                 CONSTRAINT [PK_security.IdentityUserLogins] PRIMARY KEY CLUSTERED 
                (
	                [Id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]

                ALTER TABLE [security].[IdentityUserLogin]  WITH CHECK ADD  CONSTRAINT [FK_IdentityUserLogin_IdentityUser] FOREIGN KEY([UserId])
                REFERENCES [security].[IdentityUser] ([UserId])
                ALTER TABLE [security].[IdentityUserLogin] CHECK CONSTRAINT [FK_IdentityUserLogin_IdentityUser]
                END

                /****** Object:  Table [security].[IdentityUserRole]    Script Date: 10/05/2016 16:03:01 ******/
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[security].[IdentityUserRole]') AND type in (N'U'))
                BEGIN
                CREATE TABLE [security].[IdentityUserRole](
	                [UserId] [int] NOT NULL,
	                [RoleId] [int] NOT NULL,
                 CONSTRAINT [PK_security.IdentityUserRoles] PRIMARY KEY CLUSTERED 
                (
	                [UserId] ASC,
	                [RoleId] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]

                ALTER TABLE [security].[IdentityUserRole]  WITH CHECK ADD  CONSTRAINT [FK_IdentityUserRole_IdentityRole] FOREIGN KEY([RoleId])
                REFERENCES [security].[IdentityRole] ([Id])
                ALTER TABLE [security].[IdentityUserRole] CHECK CONSTRAINT [FK_IdentityUserRole_IdentityRole]
                ALTER TABLE [security].[IdentityUserRole]  WITH CHECK ADD  CONSTRAINT [FK_IdentityUserRole_IdentityUser] FOREIGN KEY([UserId])
                REFERENCES [security].[IdentityUser] ([UserId])
                ALTER TABLE [security].[IdentityUserRole] CHECK CONSTRAINT [FK_IdentityUserRole_IdentityUser]
                END

                /****** Object:  Table [security].[IdentityRoleClaim]    Script Date: 19/04/2018 16:38:36 ******/
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[security].[IdentityRoleClaim]') AND type in (N'U'))
                BEGIN
                CREATE TABLE [security].[IdentityRoleClaim](
	                [Id] [int] IDENTITY(1,1) NOT NULL,
	                [RoleId] [int] NOT NULL,
	                [ClaimType] [nvarchar](max) NULL,
	                [ClaimValue] [nvarchar](max) NULL,
                 CONSTRAINT [PK_IdentityRoleClaim] PRIMARY KEY CLUSTERED 
                (
	                [Id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]

                ALTER TABLE [security].[IdentityRoleClaim]  WITH CHECK ADD  CONSTRAINT [FK_IdentityRoleClaim_IdentityRole] FOREIGN KEY([RoleId])
                REFERENCES [security].[IdentityRole] ([Id])
                ALTER TABLE [security].[IdentityRoleClaim] CHECK CONSTRAINT [FK_IdentityRoleClaim_IdentityRole]
                END

                /****** Object:  Table [security].[IdentityUserToken]    Script Date: 19/04/2018 16:55:09 ******/
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[security].[IdentityUserToken]') AND type in (N'U'))
                BEGIN
                CREATE TABLE [security].[IdentityUserToken](
	                [Id] [int] IDENTITY(1,1) NOT NULL,
	                [UserId] [int] NOT NULL,
	                [LoginProvider] [nvarchar](450) NOT NULL,
	                [Name] [nvarchar](450) NOT NULL,
	                [Value] [nvarchar](max) NULL,
                 CONSTRAINT [PK_IdentityUserToken] PRIMARY KEY CLUSTERED 
                (
	                [Id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
                ALTER TABLE [security].[IdentityUserToken]  WITH CHECK ADD  CONSTRAINT [FK_IdentityUserToken_IdentityUser] FOREIGN KEY([UserId])
                REFERENCES [security].[IdentityUser] ([UserId])
                ALTER TABLE [security].[IdentityUserToken] CHECK CONSTRAINT [FK_IdentityUserToken_IdentityUser]
                END
                ";

        }

        /// <summary>
        /// Creates six tables: it has no token or role-claim tables but adds IdentityUserProfile.
        /// In IdentityUserProfile, UserId is both the primary key and the foreign key to
        /// IdentityUser, allowing at most one profile per user. IdentityUserLogin here uses a
        /// three-column primary key instead of an identity Id.
        /// </summary>
        private static string UpdateAspIdentitySchemaCore3(out Tuple<string, string>[] schemaTablesLinkedColumns)
        {
            // The declared size of 6 must equal the number of initializers.
            schemaTablesLinkedColumns = new Tuple<string, string>[6] {
                new Tuple<string,string>("security","IdentityUser"),
                new Tuple<string,string>("security","IdentityRole"),
                new Tuple<string,string>("security","IdentityUserClaim"),
                new Tuple<string,string>("security","IdentityUserLogin"),
                new Tuple<string,string>("security","IdentityUserProfile"),
                new Tuple<string,string>("security","IdentityUserRole")
            };

            // As in the Core2 script, IdentityRole and IdentityUser come first so that the later
            // ALTER TABLE ... FOREIGN KEY statements find the tables they reference.
            return @"
                IF NOT EXISTS (SELECT * FROM sys.schemas WHERE name = N'security')
                EXEC sys.sp_executesql N'CREATE SCHEMA [security]'

                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[security].[IdentityRole]') AND type in (N'U'))
                BEGIN
                CREATE TABLE [security].[IdentityRole](
	                [Id] [int] IDENTITY(1,1) NOT NULL,
	                [Name] [nvarchar](256) NOT NULL,
                 CONSTRAINT [PK_security.IdentityRoles] PRIMARY KEY CLUSTERED 
                (
	                [Id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]
                END
                
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                SET ANSI_PADDING ON
                IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[security].[IdentityUser]') AND type in (N'U'))
                BEGIN
                CREATE TABLE [security].[IdentityUser](
	                [UserId] [int] IDENTITY(1,1) NOT NULL,
	                [Email] [nvarchar](256) NULL,
	                [EmailConfirmed] [bit] NOT NULL,
	                [PasswordHash] [nvarchar](max) NULL,
	                [SecurityStamp] [nvarchar](max) NULL,
	                [PhoneNumber] [nvarchar](max) NULL,
	                [PhoneNumberConfirmed] [bit] NOT NULL,
	                [TwoFactorEnabled] [bit] NOT NULL,
	                [LockoutEndDateUtc] [datetime] NULL,
	                [LockoutEnabled] [bit] NOT NULL,
	                [AccessFailedCount] [int] NOT NULL,
	                [Username] [nvarchar](256) NOT NULL
                 CONSTRAINT [PK_security.IdentityUsers] PRIMARY KEY CLUSTERED 
                (
	                [UserId] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
                END

                SET ANSI_PADDING OFF                
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[security].[IdentityUserClaim]') AND type in (N'U'))
                BEGIN
                CREATE TABLE [security].[IdentityUserClaim](
	                [Id] [int] IDENTITY(1,1) NOT NULL,
	                [UserId] [int] NULL,
	                [ClaimType] [nvarchar](max) NULL,
	                [ClaimValue] [nvarchar](max) NULL,
                 CONSTRAINT [PK_security.IdentityUserClaims] PRIMARY KEY CLUSTERED 
                (
	                [Id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
                
                ALTER TABLE [security].[IdentityUserClaim]  WITH CHECK ADD  CONSTRAINT [FK_IdentityUserClaim_IdentityUser] FOREIGN KEY([UserId])
                REFERENCES [security].[IdentityUser] ([UserId])
                ALTER TABLE [security].[IdentityUserClaim] CHECK CONSTRAINT [FK_IdentityUserClaim_IdentityUser]
                END
                
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[security].[IdentityUserLogin]') AND type in (N'U'))
                BEGIN
                CREATE TABLE [security].[IdentityUserLogin](
	                [LoginProvider] [nvarchar](128) NOT NULL,
	                [ProviderKey] [nvarchar](128) NOT NULL,
	                [UserId] [int] NOT NULL,
                 CONSTRAINT [PK_security.IdentityUserLogins] PRIMARY KEY CLUSTERED 
                (
	                [LoginProvider] ASC,
	                [ProviderKey] ASC,
	                [UserId] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]

                ALTER TABLE [security].[IdentityUserLogin]  WITH CHECK ADD  CONSTRAINT [FK_IdentityUserLogin_IdentityUser] FOREIGN KEY([UserId])
                REFERENCES [security].[IdentityUser] ([UserId])
                ALTER TABLE [security].[IdentityUserLogin] CHECK CONSTRAINT [FK_IdentityUserLogin_IdentityUser]
                END
                
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                SET ANSI_PADDING ON
                IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[security].[IdentityUserProfile]') AND type in (N'U'))
                BEGIN
                CREATE TABLE [security].[IdentityUserProfile](
	                [UserId] [int] NOT NULL,
	                [FirstName] [varchar](50) NULL,
	                [LastName] [varchar](50) NULL,
	                [FullName] [varchar](100) NULL,
                 CONSTRAINT [PK_IdentityUserProfile] PRIMARY KEY CLUSTERED 
                (
	                [UserId] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]

                ALTER TABLE [security].[IdentityUserProfile]  WITH CHECK ADD  CONSTRAINT [FK_IdentityUserProfile_IdentityUser] FOREIGN KEY([UserId])
                REFERENCES [security].[IdentityUser] ([UserId])
                ALTER TABLE [security].[IdentityUserProfile] CHECK CONSTRAINT [FK_IdentityUserProfile_IdentityUser]
                END

                SET ANSI_PADDING OFF
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[security].[IdentityUserRole]') AND type in (N'U'))
                BEGIN
                CREATE TABLE [security].[IdentityUserRole](
	                [UserId] [int] NOT NULL,
	                [RoleId] [int] NOT NULL,
                 CONSTRAINT [PK_security.IdentityUserRoles] PRIMARY KEY CLUSTERED 
                (
	                [UserId] ASC,
	                [RoleId] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY]

                ALTER TABLE [security].[IdentityUserRole]  WITH CHECK ADD  CONSTRAINT [FK_IdentityUserRole_IdentityRole] FOREIGN KEY([RoleId])
                REFERENCES [security].[IdentityRole] ([Id])
                ALTER TABLE [security].[IdentityUserRole] CHECK CONSTRAINT [FK_IdentityUserRole_IdentityRole]

                ALTER TABLE [security].[IdentityUserRole]  WITH CHECK ADD  CONSTRAINT [FK_IdentityUserRole_IdentityUser] FOREIGN KEY([UserId])
                REFERENCES [security].[IdentityUser] ([UserId])
                ALTER TABLE [security].[IdentityUserRole] CHECK CONSTRAINT [FK_IdentityUserRole_IdentityUser]
                END
                ";

        }

        /// <summary>
        /// Reads a whole script file and runs it through SMO in one transaction, returning progress
        /// text on success. On any failure it rolls back if the SMO Server was created. It then
        /// throws a new Exception whose message holds the progress text, the script path and the
        /// error text.
        /// </summary>
        public static string RunDatabaseScript(string dbConnectionString, string scriptFileName)
        {
            string scriptFile = "";
            string executeResult = "";
            // Uses the Microsoft.Data.SqlClient connection type rather than the
            // System.Data.SqlClient one used elsewhere, because this connection is what the SMO
            // ServerConnection below is built from.
            using (Microsoft.Data.SqlClient.SqlConnection dbConn = new Microsoft.Data.SqlClient.SqlConnection(dbConnectionString))
            {
                Server server = null;
                try
                {
                    // A missing or unreadable file throws here, before the Server exists, so the
                    // catch skips the rollback call.
                    var fileInfo = new FileInfo(scriptFileName);
                    using (StreamReader sr = fileInfo.OpenText())
                    {
                        scriptFile = sr.ReadToEnd();
                    }

                    server = new Server(new ServerConnection(dbConn));

                    executeResult += "Beginning database update transaction...";
                    server.ConnectionContext.BeginTransaction();
                    // SMO's ExecuteNonQuery splits the script on GO separators and runs each batch
                    // on the transaction begun above. A failing batch therefore lets the catch
                    // roll back the batches that ran before it.
                    server.ConnectionContext.ExecuteNonQuery(scriptFile);
                    server.ConnectionContext.CommitTransaction();
                    executeResult += "transaction complete\r\n";

                    // On success the returned text is "Beginning database update transaction..."
                    // followed by "transaction complete" and a line break.
                    return executeResult;
                }
                catch (Exception ex)
                {
                    executeResult += "rolling back transaction...";
                    // Guarded because server is still null when reading the file failed; the
                    // progress text records the rollback lines either way.
                    if (server != null)
                        server.ConnectionContext.RollBackTransaction();
                    executeResult += "transaction rollback complete\r\n";
                    string errorResponse = executeResult + String.Format("An error has occurred while executing database script \r\n{0}\r\n", scriptFileName);
                    // Uses the inner exception's message when there is one, else the outer
                    // exception's message.
                    if (ex.InnerException != null)
                    {
                        errorResponse += "Error Message: " + ex.InnerException.Message;
                    }
                    else
                    {
                        errorResponse += "Error Message: " + ex.Message;
                    }
                    errorResponse += "\r\nDatabase changes have been rolled back.";
                    // The combined text becomes the message of a plain Exception, so callers
                    // receive that text rather than the original exception type.
                    throw new Exception(errorResponse);
                }
            }
        }
    }
}
