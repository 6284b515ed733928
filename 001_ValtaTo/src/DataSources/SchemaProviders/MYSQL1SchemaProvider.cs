/*
 * Reads MySQL catalog metadata and runs DDL scripts through static methods. Every database call
 * opens and disposes its own MySqlConnection built from a connection string. Column metadata for a
 * whole schema is fetched in one multi-statement query, turned into DbEntityField objects and
 * cached in a caller-owned Hashtable keyed "schema.table". The public GetSchemaFields fills that
 * cache on first use and afterwards only reads it. Foreign-key details come back as a raw
 * DataTable, while the identity update builds one of two create-if-missing scripts with the schema
 * name substituted in, runs it through MySqlScript and returns the tables it names.
 */
namespace ValtaTo.DataSources.SchemaProviders
{
    using ValtaTo.DataSources.Common;
    using ValtaTo.Interfaces;
    using MySql.Data.MySqlClient;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Holds no state, because every member is static, so callers share nothing through it except
    /// the Hashtable they pass to GetSchemaFields.
    /// </summary>
    public sealed class MYSQL1SchemaProvider
    {
        /// <summary>
        /// Returns the schema name as the server stores it when a row of
        /// information_schema.schemata matches the argument under LIKE; otherwise it returns the
        /// argument as passed. A null argument is sent as an empty string, which matches no schema,
        /// so null comes back.
        /// </summary>
        public static string GetCaseSensitiveSchemaName(string schemaName, string dbConnection)
        {
            string returnSchemaName = schemaName;
            using (var db = new MySql.Data.MySqlClient.MySqlConnection(dbConnection))
            {
                db.Open();
                string strSQL = "select schema_name from information_schema.schemata where schema_name like @schemaName";
                using (var command = new MySqlCommand(strSQL, db))
                {
                    command.Parameters.AddWithValue("@schemaName", schemaName ?? "");
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row overwrites the previous value, so the last row read wins. A
                            // '%' or '_' in the argument acts as a LIKE wildcard and can match
                            // several schemas.
                            returnSchemaName = reader.GetString(0);

                        }
                    }
                }
                db.Close();
            }

            return returnSchemaName;

        }

        /// <summary>
        /// Reports whether a connection can be opened with the given string. On success errMsg is
        /// left untouched. If Open or Close throws, the exception message is written to errMsg and
        /// false is returned, so errMsg is only meaningful after a false result.
        /// </summary>
        public static bool ValidateConnection(string dbConnection, ref string errMsg)
        {
            using (var db = new MySql.Data.MySqlClient.MySqlConnection(dbConnection))
            {
                try
                {
                    db.Open();
                    db.Close();
                    return true;
                }
                catch (Exception ex)
                {

                    errMsg = ex.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// Lists tables and views with SHOW FULL TABLES, which reads the connection's default
        /// database. schemaName is not part of the query and is only copied onto each SchemaObject.
        /// Column 0 is the object name and column 1 its table type, such as 'BASE TABLE' or 'VIEW'.
        /// An empty database yields an empty list, not null.
        /// </summary>
        public static List<SchemaObject> RetrieveSchemaObjects(string dbConnectionString, string schemaName)
        {
            var strSQL = "SHOW FULL TABLES;";

            List<SchemaObject> returnValue = new List<SchemaObject>();
            using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(dbConnectionString))
            {
                conn.Open();
                using (var command = new MySqlCommand(strSQL, conn))
                {
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var schemaObject = new SchemaObject(schemaName, reader.GetString(0), reader.GetString(1), false);
                            returnValue.Add(schemaObject);

                        }
                    }
                }
                conn.Close();
            }

            return returnValue;
        }

        /// <summary>
        /// Returns one table's field list from the caller's cache, loading the whole schema first
        /// if the Hashtable is empty. The key is schema + "." + dbEntityName, e.g. 'shop.orders'. A
        /// table with no entry gives null, because the Hashtable indexer returns null for a missing
        /// key. That includes a table whose only column is the concurrency field, since skipped
        /// rows never create an entry.
        /// </summary>
        public static List<IEntityField> GetSchemaFields(IGeneralSettings generalSettings, ref Hashtable hashSchemaFields, string dbConnection, string schema, string dbEntityName, ArrayList arrWarnings, IFieldTypeConverter fieldTypeConverter)
        {
            if (hashSchemaFields.Count < 1)
            {
                // The private overload fills and returns the same Hashtable instance, so this
                // assignment leaves the reference unchanged.
                hashSchemaFields = GetSchemaFields(ref hashSchemaFields, generalSettings, dbConnection, schema, arrWarnings, fieldTypeConverter);
            }

            return (List<IEntityField>)hashSchemaFields[schema + "." + dbEntityName];
        }

        /// <summary>
        /// Runs the schema-wide metadata query and appends one DbEntityField per column to the list
        /// stored under "schema.table", creating that list the first time a table appears. The rows
        /// are ordered by ORDINAL_POSITION across the whole schema, so tables arrive interleaved,
        /// but each table's own list still ends up in ordinal order.
        /// </summary>
        private static Hashtable GetSchemaFields(ref Hashtable hashSchemaFields, IGeneralSettings generalSettings, string dbConnection, string dbSchemaName, ArrayList arrWarnings, IFieldTypeConverter fieldTypeConverter)
        {
            var strSQL = GetEntityFieldsSQL(dbSchemaName);
            var rows = new DataTable();

            using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(dbConnection))
            {
                using (var command = new MySqlCommand(strSQL, conn))
                using (var adapter = new MySqlDataAdapter(command))
                {
                    // Fill opens the closed connection itself and closes it afterwards. It keeps
                    // the final SELECT's rows, because the DROP, CREATE and INSERT statements
                    // before it return no result set.
                    adapter.Fill(rows);
                }
                conn.Close();
            }

            // A failed conversion propagates unchanged. Lists already added for earlier rows stay
            // in the caller's Hashtable, which is then left partly filled.
            try
            {

                foreach (DataRow dRow in rows.Rows)
                {
                    // Skips the configured concurrency column by a case-insensitive name match,
                    // e.g. a setting 'RowVersion' drops a column named 'rowversion'. 'Column_Name'
                    // resolves to COLUMN_NAME because DataTable column lookup falls back to a
                    // case-insensitive match.
                    if (((string)dRow["Column_Name"]).ToLower() == generalSettings.ConcurrencyField.ToLower())
                        continue;

                    List<IEntityField> li = null;
                    // TABLE_NAME is only returned by the schema-wide query, which is why this
                    // loader builds its SQL with the one-argument GetEntityFieldsSQL.
                    string dbEntityName = (string)dRow["TABLE_NAME"];
                    if (!hashSchemaFields.ContainsKey(dbSchemaName + "." + dbEntityName))
                    {
                        hashSchemaFields.Add(dbSchemaName + "." + dbEntityName, new List<IEntityField>());
                    }

                    li = (List<IEntityField>)hashSchemaFields[dbSchemaName + "." + dbEntityName];

                    var fieldInfo = new DbEntityField(fieldTypeConverter);

                    fieldInfo.FieldName = (string)dRow["COLUMN_NAME"];
                    fieldInfo.DataType = (string)dRow["DATA_TYPE"];
                    // Description gets the full column type, such as 'decimal(10,2)' or
                    // 'varchar(50)'. DataType holds only the base name, such as 'decimal'.
                    fieldInfo.Description = (string)dRow["COLUMN_TYPE"];
                    // Length comes from the byte length, not CHARACTER_MAXIMUM_LENGTH. For
                    // non-character columns that value is NULL and becomes 0.
                    fieldInfo.Length = GetInt32Property(dRow, "CHARACTER_OCTET_LENGTH");
                    // An unboxing cast must name the exact boxed type, so the value is unboxed as
                    // ulong and then narrowed. A value boxed as any other type would throw
                    // InvalidCastException here.
                    fieldInfo.Ordinal = (int)(ulong)dRow["ORDINAL_POSITION"];

                    fieldInfo.Precision = GetInt32Property(dRow, "NUMERIC_PRECISION");
                    fieldInfo.Scale = GetInt32Property(dRow, "NUMERIC_SCALE");
                    // Only the exact text 'YES' counts as nullable.
                    fieldInfo.IsNullable = ((string)dRow["IS_NULLABLE"]) == "YES";

                    // The flag columns are integer literals or CASE results, boxed as Int32 or
                    // Int64 depending on the server, so they are converted rather than unboxed.
                    fieldInfo.IsComputed = Convert.ToInt64(dRow["IsComputed"]) == 1;
                    fieldInfo.IsPrimaryKey = Convert.ToInt64(dRow["IsPrimaryKey"]) == 1;
                    fieldInfo.IsForeignKey = Convert.ToInt64(dRow["IsForeignKey"]) == 1;
                    fieldInfo.IsIdentity = Convert.ToInt64(dRow["IsIdentity"]) == 1;
                    fieldInfo.IsRowGuid = Convert.ToInt64(dRow["IsRowGuid"]) == 1;

                    fieldInfo.HasUniqueConstraint = Convert.ToInt64(dRow["HasUniqueConstraint"]) == 1;
                    li.Add(fieldInfo);
                }
            }
            catch
            {
                throw;
            }

            return hashSchemaFields;
        }

        /// <summary>
        /// Returns 0 when the value is DBNull or converts to an empty string. Otherwise it unboxes
        /// to int, which succeeds only for a value boxed as Int32.
        /// </summary>
        private static int GetInt(DataRow dr, string fieldName)
        {
            return Convert.IsDBNull(dr[fieldName])
                ? 0
                : (string.IsNullOrEmpty(Convert.ToString(dr[fieldName])) ? 0 : (int)dr[fieldName]);
        }

        /// <summary>
        /// Reads unsigned 64-bit catalog numbers and turns DBNull into 0. For example, a varchar
        /// column has NULL precision and gets 0, while a decimal(10,2) column gets precision 10 and
        /// scale 2. The narrowing cast is unchecked by default, so a LONGTEXT octet length of
        /// 4294967295 becomes -1.
        /// </summary>
        private static int GetInt32Property(DataRow dr, string fieldName)
        {
            return Convert.IsDBNull(dr[fieldName])
                ? 0
                : (int)(ulong)dr[fieldName];
        }


        /// <summary>
        /// Returns the foreign-key details query as a DataTable with one row per foreign-key
        /// column; a schema without foreign keys gives an empty table. Fill opens and closes the
        /// connection itself, so no explicit Open is needed.
        /// </summary>
        public static DataTable GetAllForeignKeyDetails(string dbConnectionString, string schemaName)
        {
            var strSQL = GetForeignKeyDetailsSql(schemaName);
            using (var connection = new MySqlConnection(dbConnectionString))
            {
                var foreignKeyTable = new DataTable();
                using (var command = new MySqlCommand(strSQL, connection))
                using (var adapter = new MySqlDataAdapter(command))
                {
                    adapter.Fill(foreignKeyTable);
                }
                connection.Close();
                return foreignKeyTable;
            }
        }

        /// <summary>
        /// Builds the multi-statement query for the schema-wide field load. The schema name is
        /// escaped with MySqlHelper.EscapeString and placed inside the quoted literals, with null
        /// becoming an empty string. k2 holds key-column rows grouped per schema, table, constraint
        /// and column, and k3 adds each constraint's type for the requested schema. k4 and k5 copy
        /// k3 because MySQL cannot open one temporary table twice in a query, and the SELECT needs
        /// three EXISTS lookups. The leading DROPs matter because CREATE ... IF NOT EXISTS would
        /// otherwise keep rows left in the same session.
        /// </summary>
        private static string GetEntityFieldsSQL(string schemaName)
        {
            return String.Format(@"drop table if exists k2;
                drop table if exists k3;
                drop table if exists k4;
                drop table if exists k5;

                CREATE TEMPORARY TABLE  IF NOT EXISTS k2 AS
	                SELECT TABLE_SCHEMA, TABLE_NAME, CONSTRAINT_NAME, COLUMN_NAME 
                                    FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE
                                    GROUP BY TABLE_SCHEMA, TABLE_NAME, CONSTRAINT_NAME, COLUMN_NAME
                                    HAVING COUNT(*) = 1;

                CREATE TEMPORARY TABLE IF NOT EXISTS k3 AS
	                SELECT tc.table_name, tc.constraint_type, k2.COLUMN_NAME
					                FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
                                    INNER JOIN k2
					                ON k2.TABLE_SCHEMA = tc.table_schema
                                    AND k2.TABLE_NAME = tc.table_name
                                    AND k2.CONSTRAINT_NAME = tc.constraint_name
                                    WHERE tc.table_schema = '{0}'; 

                CREATE TEMPORARY TABLE IF NOT EXISTS k4 LIKE k3; INSERT INTO k4 SELECT * FROM k3;
                CREATE TEMPORARY TABLE IF NOT EXISTS k5 LIKE k3; INSERT INTO k5 SELECT * FROM k3;

                SELECT
                                    cs.TABLE_NAME,
                                    cs.COLUMN_NAME,
                                    cs.DATA_TYPE,
                                    cs.COLUMN_TYPE,
                                    cs.ORDINAL_POSITION,
                                    cs.IS_NULLABLE,
                                    cs.NUMERIC_PRECISION,
                                    cs.NUMERIC_SCALE,
                                    cs.CHARACTER_MAXIMUM_LENGTH,
                                    cs.CHARACTER_OCTET_LENGTH,
                                    0 AS IsComputed,
                                    0 AS IsRowGuid,
                                    CASE cs.EXTRA WHEN  'auto_increment' THEN 1 ELSE 0 END AS IsIdentity,
                                    CASE WHEN EXISTS(SELECT *
                                    FROM k3 WHERE
                                    k3.table_name = cs.TABLE_NAME
                                    AND k3.constraint_type = 'PRIMARY KEY'
                                    AND k3.COLUMN_NAME = cs.COLUMN_NAME) THEN 1 ELSE 0 END AS IsPrimaryKey,
                                    CASE WHEN EXISTS(SELECT *
                                    FROM k4 WHERE 
					                k4.table_name = cs.TABLE_NAME
                                    AND k4.constraint_type = 'FOREIGN KEY'
                                    AND k4.COLUMN_NAME = cs.COLUMN_NAME) THEN 1 ELSE 0 END AS IsForeignKey,
                                    CASE WHEN EXISTS(SELECT *
                                    FROM k5 WHERE
					                k5.table_name = cs.TABLE_NAME
                                    AND k5.constraint_type = 'UNIQUE'
                                    AND k5.COLUMN_NAME = cs.COLUMN_NAME
                                    ) THEN 1 ELSE 0 END AS HasUniqueConstraint
                                    FROM INFORMATION_SCHEMA.COLUMNS cs
                                    WHERE cs.TABLE_SCHEMA = '{0}'
                                    ORDER BY cs.ORDINAL_POSITION ASC", MySqlHelper.EscapeString(schemaName ?? ""));
        }

        /// <summary>
        /// Single-table variant of the field query that uses derived tables instead of temporary
        /// ones, so it is one SELECT and returns no TABLE_NAME column. IsComputed and IsRowGuid are
        /// constant 0, and IsIdentity is 1 only when EXTRA equals 'auto_increment'. The primary-key
        /// check joins KEY_COLUMN_USAGE directly, while the foreign-key and unique checks go
        /// through the grouped subquery.
        /// </summary>
        private static string GetEntityFieldsSQL(string schemaName, string entityName)
        {
            return String.Format(@"SELECT
                    cs.COLUMN_NAME,
                    cs.DATA_TYPE,
                    cs.COLUMN_TYPE,
                    cs.ORDINAL_POSITION,
                    cs.IS_NULLABLE,
                    cs.NUMERIC_PRECISION,
                    cs.NUMERIC_SCALE,
                    
                    cs.CHARACTER_MAXIMUM_LENGTH,
                    cs.CHARACTER_OCTET_LENGTH,

                    0 AS IsComputed,
                    0 AS IsRowGuid,
                    CASE cs.EXTRA WHEN  'auto_increment' THEN 1 ELSE 0 END AS IsIdentity,

                    CASE WHEN EXISTS(SELECT *
                    FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
                    INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE kc
                    ON kc.TABLE_SCHEMA = tc.table_schema
                    AND kc.TABLE_NAME = tc.table_name
                    AND kc.CONSTRAINT_NAME = tc.constraint_name
                    WHERE tc.table_schema = cs.TABLE_SCHEMA 
                    AND tc.table_name = cs.TABLE_NAME
                    AND tc.constraint_type = 'PRIMARY KEY'
                    AND kc.COLUMN_NAME = CS.COLUMN_NAME) THEN 1 ELSE 0 END AS IsPrimaryKey,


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
                    AND kc.COLUMN_NAME = CS.COLUMN_NAME) THEN 1 ELSE 0 END AS IsForeignKey,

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
                    AND kc.COLUMN_NAME = CS.COLUMN_NAME
                    ) THEN 1 ELSE 0 END AS HasUniqueConstraint

                    FROM INFORMATION_SCHEMA.COLUMNS cs
                    WHERE cs.TABLE_SCHEMA = '{0}'
                    AND cs.TABLE_NAME = '{1}'
                    ORDER BY cs.ORDINAL_POSITION ASC", MySqlHelper.EscapeString(schemaName ?? ""), MySqlHelper.EscapeString(entityName ?? ""));
        }

        /// <summary>
        /// Returns one row per foreign-key column in the schema with its referenced table and
        /// column. UniqueInForeignKeyTable is 1 when that column alone is also under a UNIQUE
        /// constraint in its own table.
        /// </summary>
        private static string GetForeignKeyDetailsSql(string schemaName)
        {
            // KEY_COLUMN_USAGE is joined to each foreign-key constraint by name and schema, so a
            // key spanning several columns yields one row per column. In the UNIQUE check,
            // grouping by constraint alone with COUNT(*) = 1 keeps only single-column constraints.
            // MAX(COLUMN_NAME) then returns that single column.
            return String.Format(@"SELECT  
                    FK.TABLE_SCHEMA as ForeignKeyTableSchema, 
                    FK.TABLE_NAME as ForeignKeyTable,
                    FK.COLUMN_NAME as ForeignKeyColumn,
                    FK.REFERENCED_TABLE_SCHEMA As PrimaryKeyTableSchema,
                    FK.REFERENCED_TABLE_NAME as PrimaryKeyTable,
                    FK.REFERENCED_COLUMN_NAME AS PrimaryKeyColumn,
                    CASE WHEN EXISTS(SELECT *
                    FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
                    INNER JOIN 
                    (SELECT TABLE_SCHEMA, TABLE_NAME, CONSTRAINT_NAME, MAX(COLUMN_NAME) AS COLUMN_NAME 
                    FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE 
                    GROUP BY TABLE_SCHEMA, TABLE_NAME, CONSTRAINT_NAME 
                    HAVING COUNT(*) = 1) AS kc
                    ON kc.TABLE_SCHEMA = tc.table_schema
                    AND kc.TABLE_NAME = tc.table_name
                    AND kc.CONSTRAINT_NAME = tc.constraint_name
                    WHERE tc.table_schema = FK.TABLE_SCHEMA 
                    AND tc.table_name = FK.TABLE_NAME
                    AND tc.constraint_type = 'UNIQUE'
                    AND kc.COLUMN_NAME = FK.COLUMN_NAME
                    ) THEN 1 ELSE 0 END AS UniqueInForeignKeyTable
 

                    FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS UC
                    INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE FK 
                    ON FK.CONSTRAINT_NAME = UC.CONSTRAINT_NAME 
                    AND FK.CONSTRAINT_SCHEMA = UC.CONSTRAINT_SCHEMA
                    WHERE UC.CONSTRAINT_TYPE = 'FOREIGN KEY' 
                    AND UC.CONSTRAINT_SCHEMA = '{0}';", MySqlHelper.EscapeString(schemaName ?? ""));
        }

        /// <summary>
        /// Builds the create-if-missing identity script used when version is 'AspCore2' and reports
        /// through createdTables the (schema, table) pairs it names. Indexes and foreign keys are
        /// added only on identityuserrole, identityuserclaim and identityuserlogin. For each of
        /// these, the script counts matching rows in information_schema.statistics. It then uses
        /// user variables with PREPARE/EXECUTE to run either the ALTER or a placeholder SELECT,
        /// because a plain MySQL script cannot branch outside a stored program.
        /// </summary>
        private static string GetAspIdentitySchema(string schemaName, out Tuple<string, string>[] createdTables)
        {
            var schemaScript = @"
/*SET foreign_key_checks = 0;
DROP TABLE IF EXISTS `schema`.`identityuser`;
DROP TABLE IF EXISTS `schema`.`identityrole`;
DROP TABLE IF EXISTS `schema`.`identityuserclaim`;
DROP TABLE IF EXISTS `schema`.`identityuserlogin`;
DROP TABLE IF EXISTS `schema`.`identityuserrole`;
DROP TABLE IF EXISTS `schema`.`identityroleclaim`;
SET foreign_key_checks = 1;*/

CREATE TABLE IF NOT EXISTS `schema`.`identityrole` 
(
`Id` INT NOT NULL AUTO_INCREMENT,
`ConcurrencyStamp` LONGTEXT NULL,
`Name` VARCHAR(256) NOT NULL,
`NormalizedName` VARCHAR(256) NULL,
PRIMARY KEY (`Id`)
);

CREATE TABLE IF NOT EXISTS `schema`.`identityuser` 
(
`UserId` INT NOT NULL AUTO_INCREMENT ,
`AccessFailedCount` INT NOT NULL,
`ConcurrencyStamp` LONGTEXT NULL,
`Email` VARCHAR(256) NULL,
`EmailConfirmed` BIT NOT NULL,
`LockoutEnabled` BIT NOT NULL,
`LockoutEnd` DATETIME NULL,
`NormalizedEmail` VARCHAR(256) NULL,
`NormalizedUsername` VARCHAR(256) NOT NULL,
`PasswordHash` LONGTEXT NULL,
`PhoneNumber` LONGTEXT NULL,
`PhoneNumberConfirmed` BIT NOT NULL,
`SecurityStamp` LONGTEXT NULL,
`TwoFactorEnabled` BIT NOT NULL,
`Username` VARCHAR(256) NOT NULL,
PRIMARY KEY (`UserId`)
);


CREATE TABLE IF NOT EXISTS `schema`.`identityuserclaim` 
(
`Id` INT NOT NULL AUTO_INCREMENT,
`UserId` INT NULL,
`ClaimType` LONGTEXT NULL,
`ClaimValue` LONGTEXT NULL,  
PRIMARY KEY (`Id`)
);

CREATE TABLE IF NOT EXISTS `schema`.`identityuserlogin` 
(
`LoginProvider` VARCHAR(128) NOT NULL,
`ProviderKey` VARCHAR(128) NOT NULL,
`ProviderDisplayName` LONGTEXT NULL,
`UserId` INT NOT NULL,
PRIMARY KEY(`LoginProvider`,`ProviderKey`, `UserId`)
);

CREATE TABLE IF NOT EXISTS `schema`.`identityuserrole` 
(
`UserId` INT NOT NULL,
`RoleId` INT NOT NULL,
PRIMARY KEY(`UserId`, `RoleId`)
);

CREATE TABLE IF NOT EXISTS `schema`.`identityusertoken` 
(
`UserId` INT NOT NULL,
`LoginProvider` VARCHAR(128) NOT NULL,
`Name` VARCHAR(128) NOT NULL,
`Value` LONGTEXT NULL,
PRIMARY KEY(`UserId`, `LoginProvider`, `Name`)
);

CREATE TABLE IF NOT EXISTS `schema`.`identityroleclaim` 
(
`Id` INT NOT NULL AUTO_INCREMENT,
`RoleId` INT NOT NULL,
`ClaimType` LONGTEXT NULL,
`ClaimValue` LONGTEXT NULL, 
PRIMARY KEY (`Id`)
);

set @x := (select count(*) from information_schema.statistics where table_name = 'identityuserrole' and index_name = 'Identityuserrole_identityrole_roleid_idx' and table_schema = 'schema');
set @sql1 := if( @x > 0, 'select ''Index exists.''', 
'ALTER TABLE `schema`.`identityuserrole` 
ADD INDEX `identityuserrole_identityrole_roleid_idx` (`RoleId` ASC)
');
set @sql2 := if( @x > 0, 'select ''Index exists.''', 
'ALTER TABLE `schema`.`identityuserrole` 
ADD CONSTRAINT `identityuserrole_identityuser_userid`
FOREIGN KEY (`UserId`)
  REFERENCES `schema`.`identityuser` (`UserId`)
ON DELETE NO ACTION
ON UPDATE NO ACTION,
ADD CONSTRAINT `identityuserrole_identityrole_roleid` 
FOREIGN KEY (`RoleId`)
  REFERENCES `schema`.`identityrole` (`Id`)
ON DELETE NO ACTION 
ON UPDATE NO ACTION;
');
PREPARE stmt FROM @sql1;
EXECUTE stmt;
PREPARE stmt FROM @sql2;
EXECUTE stmt;


set @x := (select count(*) from information_schema.statistics where table_name = 'identityuserclaim' and index_name = 'identityuserclaim_identityuser_userid_idx' and table_schema = 'schema');
set @sql1 := if( @x > 0, 'select ''Index exists.''', 
'ALTER TABLE `schema`.`identityuserclaim` 
ADD INDEX `identityuserclaim_identityuser_userid_idx` (`UserId` ASC)
');
set @sql2 := if( @x > 0, 'select ''Index exists.''', 
'ALTER TABLE `schema`.`identityuserclaim` 
ADD CONSTRAINT `identityuserclaim_identityuser_userid`
FOREIGN KEY (`UserId`)
  REFERENCES `schema`.`identityuser` (`UserId`)
ON DELETE NO ACTION
ON UPDATE NO ACTION;
');
PREPARE stmt FROM @sql1;
EXECUTE stmt;
PREPARE stmt FROM @sql2;
EXECUTE stmt;


set @x := (select count(*) from information_schema.statistics where table_name = 'identityuserlogin' and index_name = 'identityuserlogin_identityuser_userid_idx' and table_schema = 'schema');
set @sql1 := if( @x > 0, 'select ''Index exists.''', 
'ALTER TABLE `schema`.`identityuserlogin` 
ADD INDEX `identityuserlogin_identityuser_userid_idx` (`UserId` ASC)
');
set @sql2 := if( @x > 0, 'select ''Index exists.''', 
'ALTER TABLE `schema`.`identityuserlogin` 
ADD CONSTRAINT `identityuserlogin_identityuser_userid`
FOREIGN KEY (`UserId`)
  REFERENCES `schema`.`identityuser` (`UserId`)
ON DELETE NO ACTION 
ON UPDATE NO ACTION;
');
PREPARE stmt FROM @sql1;
EXECUTE stmt;
PREPARE stmt FROM @sql2;
EXECUTE stmt;

                ";

            // Both replacements are needed. The backtick form qualifies table names, and the
            // single-quoted form is the string compared with table_schema in the statistics
            // checks. Example: schemaName 'shop' turns `schema`.`identityrole` into
            // `shop`.`identityrole` and 'schema' into 'shop'.
            schemaScript = schemaScript.Replace("`schema`", "`" + schemaName + "`");
            schemaScript = schemaScript.Replace("'schema'", "'" + schemaName + "'");
            // Lists the seven tables the script creates if missing, including identityusertoken
            // and identityroleclaim, which get no foreign keys. Tables that already existed are
            // listed too, since the array does not depend on what the script actually created.
            createdTables = new Tuple<string, string>[7]
            {
                new Tuple<string, string>(schemaName, "identityuser"),
                new Tuple<string, string>(schemaName, "identityrole"),
                new Tuple<string, string>(schemaName, "identityuserclaim"),
                new Tuple<string, string>(schemaName, "identityuserlogin"),
                new Tuple<string, string>(schemaName, "identityuserrole"),
                new Tuple<string, string>(schemaName, "identityusertoken"),
                new Tuple<string, string>(schemaName, "identityroleclaim"),
            };

            return schemaScript;
        }

        /// <summary>
        /// Builds the script used for any version other than 'AspCore2', with six tables:
        /// identityuserprofile replaces identityusertoken and identityroleclaim. identityuser and
        /// identityrole have fewer columns, with LockoutEndDateUtc instead of LockoutEnd, and
        /// identityuserlogin has no ProviderDisplayName. Index and foreign-key creation follow the
        /// same guarded PREPARE/EXECUTE pattern and schema-name substitution as the other script.
        /// </summary>
        private static string GetAspIdentitySchema2(string schemaName, out Tuple<string, string>[] createdTables)
        {
            var schemaScript = @"
/*SET foreign_key_checks = 0;
DROP TABLE IF EXISTS `schema`.`identityuser`;
DROP TABLE IF EXISTS `schema`.`identityrole`;
DROP TABLE IF EXISTS `schema`.`identityuserclaim`;
DROP TABLE IF EXISTS `schema`.`identityuserlogin`;
DROP TABLE IF EXISTS `schema`.`identityuserrole`;
DROP TABLE IF EXISTS `schema`.`identityuserprofile`;
SET foreign_key_checks = 1;*/

CREATE TABLE IF NOT EXISTS `schema`.`identityuser` 
(
`UserId` INT NOT NULL AUTO_INCREMENT ,
`Email` VARCHAR(256) NULL,
`EmailConfirmed` BIT NOT NULL,
`PasswordHash` LONGTEXT NULL,
`SecurityStamp` LONGTEXT NULL,
`PhoneNumber` LONGTEXT NULL,
`PhoneNumberConfirmed` BIT NOT NULL,
`TwoFactorEnabled` BIT NOT NULL,
`LockoutEndDateUtc` DATETIME NULL,
`LockoutEnabled` BIT NOT NULL,
`AccessFailedCount` INT NOT NULL,
`Username` VARCHAR(256) NOT NULL,
PRIMARY KEY (`UserId`)
);

CREATE TABLE IF NOT EXISTS `schema`.`identityrole` 
(
`Id` INT NOT NULL AUTO_INCREMENT,
`Name` VARCHAR(256) NOT NULL,
PRIMARY KEY (`Id`)
);

CREATE TABLE IF NOT EXISTS `schema`.`identityuserclaim` 
(
`Id` INT NOT NULL AUTO_INCREMENT,
`UserId` INT NULL,
`ClaimType` LONGTEXT NULL,
`ClaimValue` LONGTEXT NULL,  
PRIMARY KEY (`Id`)
);

CREATE TABLE IF NOT EXISTS `schema`.`identityuserlogin` 
(
`LoginProvider` VARCHAR(128) NOT NULL,
`ProviderKey` VARCHAR(128) NOT NULL,
`UserId` INT NOT NULL,
PRIMARY KEY(`LoginProvider`,`ProviderKey`, `UserId`)
);

CREATE TABLE IF NOT EXISTS `schema`.`identityuserprofile` 
(
`UserId` INT NOT NULL,
`FirstName` VARCHAR(50) NOT NULL,
`LastName` VARCHAR(50) NOT NULL,
`FullName` VARCHAR(100) NOT NULL,
PRIMARY KEY(`UserId`)
);

CREATE TABLE IF NOT EXISTS `schema`.`identityuserrole` 
(
`UserId` INT NOT NULL,
`RoleId` INT NOT NULL,
PRIMARY KEY(`UserId`, `RoleId`)
);


set @x := (select count(*) from information_schema.statistics where table_name = 'identityuserrole' and index_name = 'Identityuserrole_identityrole_roleid_idx' and table_schema = 'schema');
set @sql1 := if( @x > 0, 'select ''Index exists.''', 
'ALTER TABLE `schema`.`identityuserrole` 
ADD INDEX `identityuserrole_identityrole_roleid_idx` (`RoleId` ASC)
');
set @sql2 := if( @x > 0, 'select ''Index exists.''', 
'ALTER TABLE `schema`.`identityuserrole` 
ADD CONSTRAINT `identityuserrole_identityuser_userid`
FOREIGN KEY (`UserId`)
  REFERENCES `schema`.`identityuser` (`UserId`)
ON DELETE NO ACTION
ON UPDATE NO ACTION,
ADD CONSTRAINT `identityuserrole_identityrole_roleid` 
FOREIGN KEY (`RoleId`)
  REFERENCES `schema`.`identityrole` (`Id`)
ON DELETE NO ACTION 
ON UPDATE NO ACTION;
');
PREPARE stmt FROM @sql1;
EXECUTE stmt;
PREPARE stmt FROM @sql2;
EXECUTE stmt;


set @x := (select count(*) from information_schema.statistics where table_name = 'identityuserclaim' and index_name = 'identityuserclaim_identityuser_userid_idx' and table_schema = 'schema');
set @sql1 := if( @x > 0, 'select ''Index exists.''', 
'ALTER TABLE `schema`.`identityuserclaim` 
ADD INDEX `identityuserclaim_identityuser_userid_idx` (`UserId` ASC)
');
set @sql2 := if( @x > 0, 'select ''Index exists.''', 
'ALTER TABLE `schema`.`identityuserclaim` 
ADD CONSTRAINT `identityuserclaim_identityuser_userid`
FOREIGN KEY (`UserId`)
  REFERENCES `schema`.`identityuser` (`UserId`)
ON DELETE NO ACTION
ON UPDATE NO ACTION;
');
PREPARE stmt FROM @sql1;
EXECUTE stmt;
PREPARE stmt FROM @sql2;
EXECUTE stmt;


set @x := (select count(*) from information_schema.statistics where table_name = 'identityuserlogin' and index_name = 'identityuserlogin_identityuser_userid_idx' and table_schema = 'schema');
set @sql1 := if( @x > 0, 'select ''Index exists.''', 
'ALTER TABLE `schema`.`identityuserlogin` 
ADD INDEX `identityuserlogin_identityuser_userid_idx` (`UserId` ASC)
');
set @sql2 := if( @x > 0, 'select ''Index exists.''', 
'ALTER TABLE `schema`.`identityuserlogin` 
ADD CONSTRAINT `identityuserlogin_identityuser_userid`
FOREIGN KEY (`UserId`)
  REFERENCES `schema`.`identityuser` (`UserId`)
ON DELETE NO ACTION 
ON UPDATE NO ACTION;
');
PREPARE stmt FROM @sql1;
EXECUTE stmt;
PREPARE stmt FROM @sql2;
EXECUTE stmt;

                ";

            schemaScript = schemaScript.Replace("`schema`", "`" + schemaName + "`");
            schemaScript = schemaScript.Replace("'schema'", "'" + schemaName + "'");
            // Six pairs here, listed whether or not each table already existed.
            createdTables = new Tuple<string, string>[6]
            {
                new Tuple<string, string>(schemaName, "identityuser"),
                new Tuple<string, string>(schemaName, "identityrole"),
                new Tuple<string, string>(schemaName, "identityuserclaim"),
                new Tuple<string, string>(schemaName, "identityuserlogin"),
                new Tuple<string, string>(schemaName, "identityuserrole"),
                new Tuple<string, string>(schemaName, "identityuserprofile")
            };

            return schemaScript;
        }


        /// <summary>
        /// Chooses the script by an exact, case-sensitive comparison with 'AspCore2'; null or any
        /// other text selects the second script. MySqlScript splits the script into statements and
        /// runs them in order on the opened connection. On failure the new Exception carries only
        /// text: the inner exception's message if there is one, else the outer one. DDL commits as
        /// it runs in MySQL, so statements before the failing one stay applied. createdTables is
        /// returned only on success.
        /// </summary>
        public static Tuple<string, string>[] RunAspIdentitySchemaUpdate(string dbConnectionString, string schemaName, string version)
        {
            Tuple<string, string>[] createdTables = null;
            string script = ((version == "AspCore2")
                ? GetAspIdentitySchema(schemaName, out createdTables)
                : GetAspIdentitySchema2(schemaName, out createdTables));

            using (MySqlConnection connection = new MySqlConnection(dbConnectionString))
            {
                connection.Open();
                MySqlScript msContainer = new MySqlScript(connection, script);

                try
                {
                    // and execute the script
                    msContainer.Execute();
                }
                catch (Exception ex)
                {
                    string msg = string.Format("An error has occurred while executing database aspidentity update script \r\n");
                    if (ex.InnerException != null)
                        msg += "Error Message: " + ex.InnerException.Message;
                    else
                        msg += "Error Message: " + ex.Message;

                    throw new Exception(msg);
                }
            }

            return createdTables;
        }

        /// <summary>
        /// Reads the whole script file as text and runs it with MySqlScript on a fresh connection.
        /// A missing file makes OpenText throw before any connection is made. Failures are rethrown
        /// as a new Exception naming the file and giving the inner or outer message. errMsg is
        /// never reassigned, so the return value is always the empty string, and errors arrive only
        /// as exceptions.
        /// </summary>
        public static string RunDatabaseScript(string dbConnectionString, string scriptFileName)
        {
            string encodedData = "";
            string errMsg = "";

            System.IO.FileInfo file = new System.IO.FileInfo(scriptFileName);
            using (System.IO.StreamReader reader = file.OpenText())
            {
                encodedData = reader.ReadToEnd();
            }

            using (MySqlConnection connection = new MySqlConnection(dbConnectionString))
            {
                connection.Open();
                MySqlScript myScript = new MySqlScript(connection, encodedData);
                try
                {
                    myScript.Execute();
                }
                catch (Exception ex)
                {
                    string msg = string.Format("An error has occurred while executing database script \r\n{0}\r\n", scriptFileName);
                    if (ex.InnerException != null)
                        msg += "Error Message: " + ex.InnerException.Message;
                    else
                        msg += "Error Message: " + ex.Message;

                    throw new Exception(msg);
                }
            }

            return errMsg;
        }
    }
}
