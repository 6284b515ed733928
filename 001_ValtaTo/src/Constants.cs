/*
 * Holds shared helpers for generating SQL: a function that turns a SQL type name into a
 * parameter-name prefix, and a set of Oracle reserved words that column names can be checked
 * against.
 */
using System.Collections.Generic;

namespace ValtaTo
{
    /// <summary>
    /// OracleKeywords uses the default string comparer of HashSet, which is case-sensitive, so a
    /// name must be upper-cased before Contains can match it.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// With prefix set, parameters carry their SQL type in front of the name, e.g. @intOrderId.
        /// </summary>
        public static string SqlParamPrefix(bool prefix, string dataType)
        {
            // Only spaces are removed and the rest is lower-cased, so prefix true with "Big Int"
            // gives "bigint". When prefix is false or dataType is null, the result is the empty
            // string.
            return prefix && dataType != null ? dataType.ToLowerInvariant().Replace(" ", "") : "";
        }

        /// <summary>
        /// Oracle's reserved words, which cannot name a column unless quoted.
        /// </summary>
        public static readonly HashSet<string> OracleKeywords = new HashSet<string>
        {
            "ACCESS", "ADD", "ALL", "ALTER", "AND", "ANY", "AS", "ASC", "AUDIT", "BETWEEN", "BY", "CHAR", "CHECK",
            "CLUSTER", "COLUMN", "COMMENT", "COMPRESS", "CONNECT", "CREATE", "CURRENT", "DATE", "DECIMAL", "DEFAULT",
            "DELETE", "DESC", "DISTINCT", "DROP", "ELSE", "EXCLUSIVE", "EXISTS", "FILE", "FLOAT", "FOR", "FROM",
            "GRANT", "GROUP", "HAVING", "IDENTIFIED", "IMMEDIATE", "IN", "INCREMENT", "INDEX", "INITIAL", "INSERT",
            "INTEGER", "INTERSECT", "INTO", "IS", "LEVEL", "LIKE", "LOCK", "LONG", "MAXEXTENTS", "MINUS", "MLSLABEL",
            "MODE", "MODIFY", "NOAUDIT", "NOCOMPRESS", "NOT", "NOWAIT", "NULL", "NUMBER", "OF", "OFFLINE", "ON",
            "ONLINE", "OPTION", "OR", "ORDER", "PCTFREE", "PRIOR", "PRIVILEGES", "PUBLIC", "RAW", "RENAME", "RESOURCE",
            "REVOKE", "ROW", "ROWID", "ROWNUM", "ROWS", "SELECT", "SESSION", "SET", "SHARE", "SIZE", "SMALLINT",
            "START", "SUCCESSFUL", "SYNONYM", "SYSDATE", "TABLE", "THEN", "TO", "TRIGGER", "UID", "UNION", "UNIQUE",
            "UPDATE", "USER", "VALIDATE", "VALUES", "VARCHAR", "VARCHAR2", "VIEW", "WHENEVER", "WHERE", "WITH"
        };
    }
}
