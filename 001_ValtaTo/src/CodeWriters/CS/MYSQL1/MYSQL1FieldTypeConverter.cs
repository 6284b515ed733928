/*
 * Maps MySQL column types to the C# type names used for business-object and DAO members, and to
 * the MySqlDbType names used for command parameters, always as strings for generated code. It also
 * answers questions the templates ask about a column: whether its value can be parsed from input
 * text, whether it can be used in search filters, and whether it can only be searched exactly.
 * Several of these predicates call CsBOVariableDataType and test the string it returns, so
 * changing that mapping changes their answers too. The static members build DbEntityField objects
 * for extra generated parameters such as dynamic clauses, error outputs and concurrency columns.
 */
using System;
using System.Data.SqlClient;
using ValtaTo.Common;
using ValtaTo.DataSources;
using ValtaTo.Interfaces;
using Conversions = System.Convert;

namespace ValtaTo.CodeWriters.CS.MYSQL1
{
	#region class MYSQL1FieldTypeConverter
	/// <summary>
	/// Maps MySQL column types to the C# and MySqlDbType names used by the
	/// code-generation templates, and creates the helper fields they need.
	/// </summary>
	public sealed class MYSQL1FieldTypeConverter : IFieldTypeConverter 
	{
		#region members
		/// <summary>
		/// Starts as "UNKNOWN" and -1 until set; within this class both values are only stored and
		/// returned.
		/// </summary>
		private string _serverVersion = "UNKNOWN";
		private int _serverVersionMacro = -1;
		#endregion

		#region constructors
		public MYSQL1FieldTypeConverter () 
		{ 
		}
		#endregion
		
		#region public interface
		public string ServerVersion
		{
			get { return _serverVersion;}
			set { _serverVersion = value; }
		}

		public int ServerVersionMacro 
		{
			get { return _serverVersionMacro;}
			set { _serverVersionMacro = value; }
		}

		/// <summary>
		/// DataType is upper-cased first, so "int" and "INT" map the same way. BINARY and BLOB are
		/// tested as substrings, so VARBINARY or LONGBLOB also give byte[]. Every other case needs
		/// an exact match. Value types come back nullable. Anything unmatched, such as VARCHAR,
		/// TEXT or ENUM, falls through to "string".
		/// </summary>
		public string CsBOVariableDataType(IEntityField entityField)
		{
			string dt = entityField.DataType.ToUpper();
			if (   dt.Contains("BINARY") 
				|| dt.Contains("BLOB"))
				return "byte[]";
			else if (dt == "DATETIME")
				return "DateTime?";
			else if (dt == "DATE")
				return "DateTime?";
			else if (dt == "TIME")
				return "TimeSpan?";
			else if (dt == "TIMESTAMP")
				return "DateTime?";
			else if (dt == "YEAR")
				return "Int32?";
			else if (dt == "LONG")
				return "Int64?";
			else if (dt == "BIGINT")
				return "Int64?";
			else if (dt == "INT")
				return "Int32?";
			else if (dt == "MEDIUMINT")
				return "Int32?";
			else if (dt == "SMALLINT")
				return "Int16?";
			else if (dt == "TINYINT")
			{
				// Description carries the full column type text, like the "smallint(5)" set in
				// NewConcurrencyField. The "(1)" test runs before the unsigned test, so
				// "tinyint(1) unsigned" still maps to bool?.
				if (entityField.Description.Contains("(1)"))
					return "bool?";

				if (entityField.Description.Contains("unsigned"))
					return "Byte?";

				return "SByte?";
			}
			else if (dt == "DECIMAL")
				return "decimal?";
			else if (dt == "DOUBLE")
				return "double?";
			else if (dt == "FLOAT")
				return "float?";
			else if (dt == "BIT")
			{
				// BIT(1) is treated as a flag; any wider BIT column becomes UInt64?.
				if (entityField.Description.Contains("(1)"))
					return "bool?";
				else
					return "UInt64?";
			}
			else
				return "string";
		}

		/// <summary>
		/// Mirrors CsBOVariableDataType case for case, but returns non-nullable type names. The two
		/// methods must be kept in step.
		/// </summary>
		public string CsVariableDataType(IEntityField entityField)
		{
			string dt = entityField.DataType.ToUpper();
			if (   dt.Contains("BINARY") 
				|| dt.Contains("BLOB"))
				return "byte[]";
			else if (dt == "DATETIME")
				return "DateTime";
			else if (dt == "DATE")
				return "DateTime";
			else if (dt == "TIME")
				return "TimeSpan";
			else if (dt == "TIMESTAMP")
				return "DateTime";
			else if (dt == "YEAR")
				return "Int32";
			else if (dt == "LONG")
				return "Int64";
			else if (dt == "BIGINT")
				return "Int64";
			else if (dt == "INT")
				return "Int32";
			else if (dt == "MEDIUMINT")
				return "Int32";
			else if (dt == "SMALLINT")
				return "Int16";
			else if (dt == "TINYINT")
			{
				if (entityField.Description.Contains("(1)"))
					return "bool";

				if (entityField.Description.Contains("unsigned"))
					return "Byte";

				return "SByte";
			}
			else if (dt == "DECIMAL")
				return "decimal";
			else if (dt == "DOUBLE")
				return "double";
			else if (dt == "FLOAT")
				return "float";
			else if (dt == "BIT")
			{
				if (entityField.Description.Contains("(1)"))
					return "bool";
				else
					return "UInt64";
			}
			else
				return "string";
		}

		/// <summary>
		/// Every test here is an exact match, so each BLOB and TEXT variant has its own branch.
		/// Unlike the C# mappings, TINYINT(1) has no bool case: it gets Byte, or UByte when
		/// unsigned. Unmatched types default to VarChar.
		/// </summary>
		public string CsSqlParamDataType(IEntityField entityField)
		{
			string dt = entityField.DataType.ToUpper();

			if (dt == "BINARY")
				return "MySqlDbType.Binary";
			else if (dt == "VARBINARY")
				return "MySqlDbType.VarBinary";
			else if (dt == "BLOB")
				return "MySqlDbType.Blob";
			else if (dt == "LONGBLOB")
				return "MySqlDbType.LongBlob";
			else if (dt == "MEDIUMBLOB")
				return "MySqlDbType.MediumBlob";
			else if (dt == "TINYBLOB")
				return "MySqlDbType.TinyBlob";
			else if (dt == "DATETIME")
				return "MySqlDbType.DateTime";
			else if (dt == "DATE")
				return "MySqlDbType.Date";
			else if (dt == "TIME")
				return "MySqlDbType.Time";
			else if (dt == "TIMESTAMP")
				return "MySqlDbType.Timestamp";
			else if (dt == "YEAR")
				return "MySqlDbType.Year";
			else if (dt == "LONG")
				return "MySqlDbType.Int64";
			else if (dt == "BIGINT")
				return "MySqlDbType.Int64";
			else if (dt == "INT")
				return "MySqlDbType.Int32";
			else if (dt == "MEDIUMINT")
				return "MySqlDbType.Int32";
			else if (dt == "SMALLINT")
				return "MySqlDbType.Int16";
			else if (dt == "TINYINT")
			{
				if (entityField.Description.Contains("unsigned"))
					return "MySqlDbType.UByte";

				return "MySqlDbType.Byte";
			}
			else if (dt == "DECIMAL")
				return "MySqlDbType.Decimal";
			else if (dt == "DOUBLE")
				return "MySqlDbType.Double";
			else if (dt == "FLOAT")
				return "MySqlDbType.Float";
			else if (dt == "TEXT")
				return "MySqlDbType.Text";
			else if (dt == "LONGTEXT")
				return "MySqlDbType.LongText";
			else if (dt == "MEDIUMTEXT")
				return "MySqlDbType.MediumText";
			else if (dt == "TINYTEXT")
				return "MySqlDbType.TinyText";
			else if (dt == "BIT")
				return "MySqlDbType.Bit";
			else
				return "MySqlDbType.VarChar";
		}

		public string SqlParamDataType(IEntityField entityField)
		{
			return entityField.Description;
		}

		/// <summary>
		/// Passes when the nullable business-object type is in the allow-list below and the field's
		/// SqlParamDataType is none of the listed large or special types. byte[] is not in the
		/// list, so binary and blob columns always return false. The type-name comparisons are
		/// case-sensitive.
		/// </summary>
		public bool IsCsBOVariableDataTypeParseableFromInputText(IEntityField entityField)
		{
			string testType = this.CsBOVariableDataType(entityField);
			if (   testType == "string"
				|| testType == "SByte?"
				|| testType == "Int64?"
				|| testType == "Int32?"
				|| testType == "Int16?"
				|| testType == "UInt64?"
				|| testType == "UInt32?"
				|| testType == "UInt16?"
				|| testType == "bool?"
				|| testType == "DateTime?"
				|| testType == "TimeSpan?"
				|| testType == "DateTimeOffset?"
				|| testType == "float?"
				|| testType == "double?"
				|| testType == "decimal?"
				|| testType == "float?"
				|| testType == "Byte?"
				|| testType == "Guid?"
				)
			{
				if (entityField.SqlParamDataType != "text" 
					&& entityField.SqlParamDataType != "ntext" 
					&& entityField.SqlParamDataType != "image"
					&& entityField.SqlParamDataType != "sql_variant"
					&& entityField.SqlParamDataType != "xml"
					)
					return true;
			}

			return false;
		}

		public bool IsSearchFilterableAndParseableFromInputText(IEntityField entityField)
		{
			// These three checks use DataType exactly as given, without the upper-casing the
			// mappings apply. DATE returns true before the allow-list is consulted.
			if (entityField.DataType.Contains("TIMESTAMP"))
				return false;
			if (entityField.DataType.Contains("INTERVAL"))
				return false;
			if (entityField.DataType == "DATE")
				return true;

			string testType = this.CsBOVariableDataType(entityField);
			if (   testType != "string"
				&& testType != "SByte?"
				&& testType != "Int64?"
				&& testType != "Int32?"
				&& testType != "Int16?"
				&& testType != "UInt64?"
				&& testType != "UInt32?"
				&& testType != "UInt16?"
				&& testType != "bool?"
				&& testType != "DateTime?"
				&& testType != "TimeSpan?"
				&& testType != "DateTimeOffset?"
				&& testType != "float?"
				&& testType != "double?"
				&& testType != "decimal?"
				&& testType != "float?"
				&& testType != "Byte?"
				&& testType != "SByte?"
				&& testType != "Guid?"
				)
				return false;
			return true;
		}

		public bool IsSearchExactOnly(IEntityField entityField)
		{
			string testType = this.CsBOVariableDataType(entityField);
			// Only string columns return false here; every other mapped type is exact-match only.
			return (testType == "string") ? false : true;
		}



		public string CsDAOVariableDataType(IEntityField entityField)
		{
			return CsBOVariableDataType(entityField);
		}

		/// <summary>
		/// Supplies an intermediate cast the DAO applies when reading a column. The unsigned tests
		/// come before the "signed" test because "unsigned" contains "signed". The
		/// Convert.ToBoolean results are templates whose # stands for the value expression. A null
		/// result means no interim cast.
		/// </summary>
		public string CsDAOVariableInterimCastDataType(IEntityField entityField)
		{
			string dt = entityField.DataType.ToUpper();
			string descr = entityField.Description;
			if (dt == "INT" && descr.Contains("unsigned")) return "uint?";
			if (dt == "MEDIUMINT" && descr.Contains("unsigned")) return "uint?";
			if (dt == "SMALLINT" && descr.Contains("unsigned")) return "ushort?";
			if (dt == "SMALLINT" && descr.Contains("signed")) return "short?";
			if (dt == "BIT" && descr.Contains("(1)")) return "Convert.ToBoolean(#)";
			if (dt == "TINYINT" && descr.Contains("(1)")) return "Convert.ToBoolean(#)";
			return null;
		}

		/// <summary>
		/// Upper-cases the trimmed field name and strips spaces and dots. For example, "order id"
		/// gives "P_ORDERID" and "first.name" gives "P_FIRSTNAME".
		/// </summary>
		public string SqlParamName(bool prefix, IEntityField entityField)
		{
			string pname = "P_" + entityField.TrimmedFieldName.ToUpper().Replace(" ","").Replace(".","");
			return pname;
		}

		public string SqlParamName2(bool prefix, IEntityField entityField)
		{
			// Prefixes the name with "?", so "order id" becomes "?P_ORDERID".
			string pname = "?" + this.SqlParamName(prefix, entityField);
			return pname;
		}


		#endregion
		#region static methods
		/// <summary>
		/// Each read builds a new field with its own new converter, so callers never share an
		/// instance.
		/// </summary>
		public static IEntityField NewDynamicFieldsField
		{
			get
			{
				return new DbEntityField(new MYSQL1FieldTypeConverter())
				{ 
					FieldName = "FieldsField", 
					DataType = "varchar(500)", 
					Length = 500, 
					Precision = 0, 
					Scale = 0
				};
			}
		}

		public static IEntityField NewDynamicWhereField
		{
			get
			{
				return new DbEntityField(new MYSQL1FieldTypeConverter())
				{ 
					FieldName = "WhereClause", 
					DataType = "varchar(500)", 
					Length = 500, 
					Precision = 0, 
					Scale = 0
				};
			}
		}

		public static IEntityField NewDynamicOrderField
		{
			get
			{
				return new DbEntityField(new MYSQL1FieldTypeConverter() ) 
				{ 
					FieldName = "OrderClause", 
					DataType = "varchar(500)", 
					Length = 500, 
					Precision = 0, 
					Scale = 0
				};
			}
		}

		public static IEntityField NewDynamicSkipField
		{
			get
			{
				return new DbEntityField(new MYSQL1FieldTypeConverter() )
				{ 
					FieldName = "SkipClause", 
					DataType = "varchar(50)", 
					Length = 50, 
					Precision = 0, 
					Scale = 0
				};
			}
		}

		public static IEntityField NewDynamicTakeField
		{
			get
			{
				return new DbEntityField(new MYSQL1FieldTypeConverter() )
				{ 
					FieldName = "TakeClause", 
					DataType = "varchar(50)", 
					Length = 50, 
					Precision = 0, 
					Scale = 0
				};
			}
		}

		/// <summary>
		/// Instance wrapper over the static property, letting callers work through the interface.
		/// </summary>
		public IEntityField CreateErrorCodeField()
		{
			return NewErrorCodeField;
		}

		public static IEntityField NewErrorCodeField
		{
			get
			{
				return new DbEntityField(new MYSQL1FieldTypeConverter())
				{ 
					FieldName = "ErrorCode", 
					DataType = "int", 
					Length = 4, 
					Precision = 8, 
					Scale = 0
				};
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
				return new DbEntityField(new MYSQL1FieldTypeConverter())
				{ 
					FieldName = "ErrorMsg", 
					DataType = "varchar(200)", 
					Length = 100, 
					Precision = 0, 
					Scale = 0
				};
			}
		}


		public IEntityField CreateConcurrencyField(string fieldName)
		{
			return NewConcurrencyField(fieldName);
		}

		/// <summary>
		/// The column type is smallint(5), so CsBOVariableDataType yields Int16?.
		/// CsDAOVariableInterimCastDataType returns null, because "smallint(5)" contains neither
		/// "unsigned" nor "signed".
		/// </summary>
		public static IEntityField NewConcurrencyField(string fieldName)
		{
			return new DbEntityField(new MYSQL1FieldTypeConverter())
			{ 
				IsConcurrency = true,
				FieldName = fieldName, 
				Description = "smallint(5)", 
				DataType = "smallint", 
				Length = 5, 
				Precision = 5, 
				Scale = 0
			};

		}


		#endregion
	}
	#endregion
}
