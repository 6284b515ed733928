/*
 * Maps Oracle column descriptions (DataType, Length, Precision, Scale on an IEntityField) to the
 * text that generated code needs: C# type names, nullable business-object type names, and
 * OracleDbType parameter names. Each mapping first runs substring checks for parameterised names
 * such as "TIMESTAMP(6) WITH TIME ZONE" or "INTERVAL DAY(2) TO SECOND(6)", then falls to an
 * exact-match switch. NUMBER is split by precision and scale in two helpers. The filter and parse
 * predicates reuse the business-object type text. Static factories build DbEntityField instances
 * bound to this converter for fixed generated parameters such as dynamic clauses, error outputs
 * and concurrency columns.
 */
using System.Linq;
using System;
using System.Windows.Forms;
using System.Data.Common;
using System.Data.SqlClient;
using ValtaTo.Interfaces;

namespace ValtaTo.CodeWriters.CS.OracleSQL1
{
    public sealed class OracleSQL1FieldTypeConverter : IFieldTypeConverter
    {
		/// <summary>
		/// Defaults to "UNKNOWN" and is only stored and returned here; none of the type mappings
		/// read it.
		/// </summary>
		string _serverVersion = "UNKNOWN";
		/// <summary>
		/// Starts at -1 and, like _serverVersion, is not consulted by any mapping in this class.
		/// </summary>
		int _serverVersionMacro = -1;

		public OracleSQL1FieldTypeConverter()
        {
        }

		public string ServerVersion
		{
			get
			{
				return _serverVersion;
			}
			set
			{
				_serverVersion = value;
			}
		}

		public int ServerVersionMacro
		{
			get
			{
				return _serverVersionMacro;
			}
			set
			{
				_serverVersionMacro = value;
			}
		}

		/// <summary>
		/// Builds the business-object property type; value types get a "?" suffix, while byte[] and
		/// string stay as they are. Example: "TIMESTAMP(6) WITH LOCAL TIME ZONE" fails the two
		/// INTERVAL checks and matches "TIMESTAMP", giving "DateTime?".
		/// </summary>
		public string CsBOVariableDataType(IEntityField entityField)
		{
			// Contains is used because Oracle reports interval and timestamp types with precision
			// inside the name, which no exact switch label would match.
			if (entityField.DataType.Contains("INTERVAL YEAR"))
				return "Int64?";
			else if (entityField.DataType.Contains("INTERVAL DAY"))
				return "TimeSpan?";
			else if (entityField.DataType.Contains("TIMESTAMP"))
				return "DateTime?";
			else if (entityField.DataType == "DATE")
				return "DateTime?";
			else
			{
				switch (entityField.DataType)
				{
					case "FLOAT":
					case "REAL":
						return "float?";
					case "BINARY_FLOAT":
						return "float?";
					case "BINARY_DOUBLE":
						return "double?";
					case "BLOB":
						return "byte[]";
					case "RAW":
						// Only a RAW of exactly 16 bytes becomes Guid?, and any other RAW length
						// stays byte[]; this relies on Length holding the byte size.
						if (entityField.Length == 16)            // RAW(16) is best represented as Guid
							return "Guid?";
						else
							return "byte[]";
					case "LONG RAW":
						return "byte[]";
					case "NUMBER":
						{
							// CsNullModifier drops the "?" only for NUMBER(1,0), the one case
							// where CsNumberDataType returns "object", so "object?" is never
							// produced. Example: NUMBER(10,0) gives "Int64" plus "?", which is
							// "Int64?".
							string nullability;
							nullability = CsNullModifier(entityField);
							return CsNumberDataType(entityField) + nullability;
						}
					case "CHAR":
					case "NCHAR":
					case "VARCHAR2":
					case "NVARCHAR2":
					case "CLOB":
					case "NCLOB":
					case "ROWID":
					case "UROWID":
					case "XMLTYPE":
					case "LONG":
						return "string";
					// Any type name not listed, including an empty one, maps to string.
					default:
						return "string";
				}
			}
		}

		/// <summary>
		/// Same mapping as CsBOVariableDataType without nullable suffixes. NUMBER(1,0) yields
		/// "object" here as well.
		/// </summary>
		public string CsVariableDataType(IEntityField entityField)
		{
			if (entityField.DataType.Contains("INTERVAL YEAR"))
				return "Int64";
			else if (entityField.DataType.Contains("INTERVAL DAY"))
				return "TimeSpan";
			else if (entityField.DataType.Contains("TIMESTAMP"))
				return "DateTime";
			else if (entityField.DataType == "DATE")
				return "DateTime";
			else
			{
				switch (entityField.DataType)
				{
					case "FLOAT":
					case "REAL":
						return "float";
					case "BINARY_FLOAT":
						return "float";
					case "BINARY_DOUBLE":
						return "double";
					case "BLOB":
						return "byte[]";
					case "RAW":
						if (entityField.Length == 16)            // RAW(16) is best represented as Guid
							return "Guid";
						else
							return "byte[]";
					case "LONG RAW":
						return "byte[]";
					case "NUMBER":
						{
							return CsNumberDataType(entityField);
						}
					case "CHAR":
					case "NCHAR":
					case "VARCHAR2":
					case "NVARCHAR2":
					case "CLOB":
					case "NCLOB":
					case "ROWID":
					case "UROWID":
					case "XMLTYPE":
					case "LONG":
						return "string";
					default:
						return "string";
				}
			}
		}
		
		public string CsSqlParamDataType(IEntityField entityField)
		{
			// The LOCAL TIME ZONE test must come first, because "WITH LOCAL TIME ZONE" also
			// contains "TIME ZONE" and would otherwise bind as TimeStampTZ.
			if (entityField.DataType.Contains("TIMESTAMP") && entityField.DataType.Contains("LOCAL TIME ZONE"))
				return "OracleDbType.TimeStampLTZ";
			else if (entityField.DataType.Contains("TIMESTAMP") && entityField.DataType.Contains("TIME ZONE"))
				return "OracleDbType.TimeStampTZ";
			else if (entityField.DataType.Contains("TIMESTAMP"))
				return "OracleDbType.TimeStamp";
			else if (entityField.DataType.Contains("INTERVAL YEAR"))
				return "OracleDbType.IntervalYM";
			else if (entityField.DataType.Contains("INTERVAL DAY"))
				return "OracleDbType.IntervalDS";
			else if (entityField.DataType == "DATE")
				return "OracleDbType.Date";
			else
			{
				switch (entityField.DataType)
				{
					case "FLOAT":
					case "REAL":
						return "OracleDbType.Single";
					case "BINARY_FLOAT":
						return "OracleDbType.Single";
					case "BINARY_DOUBLE":
						return "OracleDbType.Double";
					case "BLOB":
						return "OracleDbType.Blob";
					// Unlike the C# mappings, RAW binds as Raw whatever its Length, including the
					// 16-byte Guid case.
					case "RAW":
						return "OracleDbType.Raw";
					case "LONG RAW":
						return "OracleDbType.LongRaw";
					case "NUMBER":
						// NUMBER(1,0) has no "object" branch here and falls into the
						// precision-below-5 bucket, so it binds as Int16.
						return CsSqlParamNumberDataType(entityField);
					case "CHAR":
					case "NCHAR":
					case "VARCHAR2":
					case "NVARCHAR2":
					case "CLOB":
					case "NCLOB":
					case "ROWID":
					case "UROWID":
					case "XMLTYPE":
					case "LONG":
						// Character, text LOB, ROWID, XMLTYPE and LONG types, as well as unknown
						// names, all bind as Varchar2.
						return "OracleDbType.Varchar2";
					default:
						return "OracleDbType.Varchar2";
				}
			}
		}

		/// <summary>
		/// Returns "" only for scale 0 with precision 1; every other NUMBER gets "?".
		/// </summary>
		string CsNullModifier(IEntityField entityField)
		{
			if (entityField.Scale == 0 && entityField.Precision == 1)
			{
				return "";
			}
			return "?";
		}

		/// <summary>
		/// Integer buckets follow decimal digit counts: precision 4 gives Int16, 9 gives Int32, 18
		/// gives Int64, and 19 or more gives decimal. Precision 0 with scale 0 passes the "&lt; 5"
		/// test and gives Int16.
		/// </summary>
		string CsNumberDataType(IEntityField entityField)
		{
			if (entityField.Scale == 0)
			{
				if (entityField.Precision == 1)
					return "object";
				else if (entityField.Precision < 5)
					return "Int16";
				else if (entityField.Precision < 10)
					return "Int32";
				else if (entityField.Precision < 19)
					return "Int64";
				else
					return "decimal";
			}
			else
			{
				// Any non-zero scale, including a negative one, lands here. Example: NUMBER(7,2)
				// gives float, NUMBER(10,2) gives double, and NUMBER(20,4) gives decimal.
				if (entityField.Precision < 8)
					return "float";
				else if (entityField.Precision < 16)
					return "double";
				else
					return "decimal";
			}
		}

		/// <summary>
		/// Uses the same thresholds as CsNumberDataType, so the C# type and the parameter type
		/// agree for every NUMBER except precision 1 with scale 0.
		/// </summary>
		string CsSqlParamNumberDataType(IEntityField entityField)
		{
			if (entityField.Scale == 0)
			{
				if (entityField.Precision < 5)
					return "OracleDbType.Int16";
				else if (entityField.Precision < 10)
					return "OracleDbType.Int32";
				else if (entityField.Precision < 19)
					return "OracleDbType.Int64";
				else
					return "OracleDbType.Decimal";
			}
			else
			{
				if (entityField.Precision < 8)
					return "OracleDbType.Single";
				else if (entityField.Precision < 16)
					return "OracleDbType.Double";
				else
					return "OracleDbType.Decimal";
			}
		}

		/// <summary>
		/// Returns "Unknown" for every field.
		/// </summary>
		public string SqlParamDataType(IEntityField entityField)
        {
			return "Unknown";
        }

        /// <summary>
        /// True only when the business-object type text is in the list. BLOB, LONG RAW and non-16
        /// RAW (byte[]) therefore return false, and so does NUMBER(1,0) ("object").
        /// </summary>
        public bool IsCsBOVariableDataTypeParseableFromInputText(IEntityField entityField)
        {
            string dt = CsBOVariableDataType(entityField);
            if (dt == "string"
                || dt == "Int64?"
                || dt == "Int32?"
                || dt == "Int16?"
                || dt == "bool?"
                || dt == "DateTime?"
                || dt == "TimeSpan?"
                || dt == "DateTimeOffset?"
                || dt == "float?"
				|| dt == "decimal?"
				|| dt == "double?"
				|| dt == "byte?"
                || dt == "Guid?")
                return true;
            else
                return false;
        }

        public bool IsSearchFilterableAndParseableFromInputText(IEntityField entityField)
        {
			// The value representation of TIMESTAMP and INTERVAL types is awkward in Oracle,
			// so these are simply not filterable
			if (entityField.DataType.Contains("TIMESTAMP"))
				return false;
			// This covers both INTERVAL YEAR and INTERVAL DAY, so the "TimeSpan?" entry in the
			// list below is never reached for Oracle types.
			if (entityField.DataType.Contains("INTERVAL"))
				return false;
			// DATE returns true before the LOB check below, without consulting the field's
			// SqlParamDataType.
			if (entityField.DataType == "DATE")
				return true;

			// For the remaining types, the exclusion below compares the field's own
			// SqlParamDataType text against the listed names. For example, CLOB maps to "string"
			// and passes this list.
			string dt = CsBOVariableDataType(entityField);
			if (dt == "string"
				|| dt == "Int64?"
				|| dt == "Int32?"
				|| dt == "Int16?"
				|| dt == "bool?"
				|| dt == "DateTime?"
				|| dt == "TimeSpan?"
				|| dt == "DateTimeOffset?"
				|| dt == "float?"
				|| dt == "double?"
				|| dt == "decimal?"
				|| dt == "float?"
				|| dt == "byte?"
				|| dt == "Guid?")
			{
				// LOB fields are deemed non-filterable, as it's too expensive and probably never useful
				if (entityField.SqlParamDataType != "text" &&
					entityField.SqlParamDataType != "ntext" &&
					entityField.SqlParamDataType != "image" &&
					entityField.SqlParamDataType != "sql_variant" &&
					entityField.SqlParamDataType != "xml")
					return true;
				else
					return false;
			}
			else
				return false;
        }

		/// <summary>
		/// No field is ever restricted to exact-match searching.
		/// </summary>
		public bool IsSearchExactOnly(IEntityField entityField)
		{
			return false;
		}

		/// <summary>
		/// The data-access type is identical to the business-object type.
		/// </summary>
		public string CsDAOVariableDataType(IEntityField entityField)
		{
			return CsBOVariableDataType(entityField);
		}

		/// <summary>
		/// Get special machinations for an interim cast
		/// </summary>
		public string CsDAOVariableInterimCastDataType(IEntityField entityField)
		{
			// An empty result means no interim cast is needed.
			string interimCastDataType = "";
			// The result is lowercased so that "Int16?", "Int32?" and "Int64?" match "int". Every
			// numeric type therefore casts through "decimal?". Example: NUMBER(5,0) gives
			// "int32?", which becomes "decimal?". INTERVAL YEAR ("int64?") is included too, while
			// "datetime?", "guid?", "string" and "object" give "".
			string fieldDataType = CsDAOVariableDataType(entityField).ToLower();

			if (fieldDataType.Contains("int") || fieldDataType.Contains("float") || fieldDataType.Contains("double") || fieldDataType.Contains("decimal"))
			{
				interimCastDataType = "decimal?";
			}

			return interimCastDataType;
		}

		/// <summary>
		/// Calculate the sql param name based on the field name
		/// </summary>
		public string SqlParamName(bool prefix, IEntityField entityField)
		{
			// The prefix flag is ignored. The name is "P_" plus the upper-cased trimmed field name
			// with spaces and dots removed. Example: "Cust No.1" becomes "P_CUSTNO1".
			return "P_" + entityField.TrimmedFieldName.ToUpper().Replace(" ", "").Replace(".", "");
		}

		/// <summary>
		/// Separate overload to handle any special case
		/// </summary>
		public string SqlParamName2(bool prefix, IEntityField entityField)
		{
			// Delegates to SqlParamName, so both currently give the same output.
			return SqlParamName(prefix, entityField);
		}


		/// <summary>
		/// Each read builds a new VARCHAR2(500) field bound to a fresh converter, so callers never
		/// share or mutate a common instance.
		/// </summary>
		public static IEntityField NewDynamicFieldsField
        {
            get
            {
                DbEntityField def = new DbEntityField(new OracleSQL1FieldTypeConverter());
                def.FieldName = "FieldsField";
                def.DataType = "VARCHAR2";
                def.Length = 500;
                def.Precision = 0;
                def.Scale = 0;
                return def;
            }
        }

        public static IEntityField NewDynamicWhereField
        {
            get
            {
                DbEntityField def = new DbEntityField(new OracleSQL1FieldTypeConverter());
                def.FieldName = "WhereClause";
                def.DataType = "VARCHAR2";
                def.Length = 500;
                def.Precision = 0;
                def.Scale = 0;
                return def;
            }
        }

        public static IEntityField NewDynamicOrderField
        {
            get
            {
                DbEntityField def = new DbEntityField(new OracleSQL1FieldTypeConverter());
                def.FieldName = "OrderClause";
                def.DataType = "VARCHAR2";
                def.Length = 500;
                def.Precision = 0;
                def.Scale = 0;
                return def;
            }
        }

        /// <summary>
        /// The skip and take fields are VARCHAR2(50) rather than numeric, so their values are
        /// passed as text.
        /// </summary>
        public static IEntityField NewDynamicSkipField
        {
            get
            {
                DbEntityField def = new DbEntityField(new OracleSQL1FieldTypeConverter());
                def.FieldName = "SkipClause";
                def.DataType = "VARCHAR2";
                def.Length = 50;
                def.Precision = 0;
                def.Scale = 0;
                return def;
            }
        }

        public static IEntityField NewDynamicTakeField
        {
            get
            {
                DbEntityField def = new DbEntityField(new OracleSQL1FieldTypeConverter());
                def.FieldName = "TakeClause";
                def.DataType = "VARCHAR2";
                def.Length = 50;
                def.Precision = 0;
                def.Scale = 0;
                return def;
            }
        }

        /// <summary>
        /// Returns a new instance on each call through the static property.
        /// </summary>
        public IEntityField CreateErrorCodeField()
        {
            return NewErrorCodeField;
        }

        /// <summary>
        /// NUMBER(8,0) resolves through CsNumberDataType to Int32 and through
        /// CsSqlParamNumberDataType to OracleDbType.Int32.
        /// </summary>
        public static IEntityField NewErrorCodeField
        {
            get
            {
				DbEntityField def = new DbEntityField(new OracleSQL1FieldTypeConverter());
                def.FieldName = "ErrorCode";
                def.DataType = "NUMBER";
                def.Length = 4;
                def.Precision = 8;
                def.Scale = 0;
                return def;
            }
        }

        public IEntityField CreateErrorMsgField()
        {
            return NewErrorMsgField;
        }

        public static IEntityField NewErrorMsgField
        {
            get
            {
				DbEntityField def = new DbEntityField(new OracleSQL1FieldTypeConverter());
                def.FieldName = "ErrorMsg";
                def.DataType = "VARCHAR2";
                def.Length = 100;
                def.Precision = 0;
                def.Scale = 0;
                return def;
            }
        }

        public IEntityField CreateConcurrencyField(string fieldName)
        {
            return NewConcurrencyField(fieldName);
        }

        /// <summary>
        /// The name is upper-cased to fit Oracle identifiers; a null fieldName throws
        /// NullReferenceException from ToUpper. Like the error code field, it is NUMBER(8,0), which
        /// maps to Int32.
        /// </summary>
        public static IEntityField NewConcurrencyField(string fieldName)
        {
			DbEntityField def = new DbEntityField(new OracleSQL1FieldTypeConverter());
            def.IsConcurrency = true;
            def.FieldName = fieldName.ToUpper();
            def.DataType = "NUMBER";
            def.Length = 4;
            def.Precision = 8;
            def.Scale = 0;
            return def;
        }


    }
}
