/*
 * Translates SQL Server column type names held on an IEntityField into the strings a code
 * generator writes into C# source: nullable and plain C# type names, SqlDbType member names, and
 * SQL parameter declarations with length, precision or scale. Every lookup is a case-sensitive
 * switch on the field's DataType, so names outside the tables fall to a default of string,
 * SqlDbType.VarChar or userdefined_type. The parse and filter checks sit on top of
 * CsBOVariableDataType and depend on the exact text it returns. Static factories build fresh
 * helper fields (error code, error message, concurrency, dynamic query clauses), each bound to a
 * newly made converter of this class.
 */
using System;
using ValtaTo.Interfaces;

namespace ValtaTo.CodeWriters.CS.MSQL1
{
    /// <summary>
    /// Implements IFieldTypeConverter; an instance holds only the two version properties, and no
    /// mapping method reads them, so any instance gives the same answer for a given field.
    /// </summary>
    public sealed class MSQL1FieldTypeConverter : IFieldTypeConverter
    {
        //======================================
        //В этом классе представлены методы для 
        //случая сервера MS SQL версии 1.0
        //======================================

        //Версия сервера БД
        private string serverVersion = "UNKNOWN"; //Взято из базы данных
        /// <summary>
        /// Plain read/write wrapper; the value stays "UNKNOWN" until a caller sets it.
        /// </summary>
        public string ServerVersion
        {
            get { return serverVersion; }
            set { serverVersion = value; }
        }

        /// <summary>
        /// An integer kept alongside the text version; neither property is derived from the other
        /// here, so a caller that sets one must set the other itself.
        /// </summary>
        private int serverVersionMacro = -1; // -1 для неизвестной, иначе macro для версии 10000, 11000 и т.д.
        public int ServerVersionMacro
        {
            get { return serverVersionMacro; }
            set { serverVersionMacro = value; }
        }

        /// <summary>
        /// Empty constructor; the static factories below call it to give each new field its own
        /// converter.
        /// </summary>
        public MSQL1FieldTypeConverter()
        {
            
        }

        /// <summary>
        /// Maps the SQL type name to a nullable C# type for business-object members, so a database
        /// NULL can be held; reference types (string, byte[], object) carry no question mark.
        /// Matching is exact and case-sensitive, so "INT" lands in default. Example: "smallmoney"
        /// gives "decimal?", "time" gives "TimeSpan?". A null DataType also reaches default, since
        /// a C# string switch sends null there; a null entityField throws NullReferenceException.
        /// </summary>
        public string CsBOVariableDataType(IEntityField entityField)
        {
            switch (entityField.DataType)
            {

                //SQL SERVER DATA TYPES (2008)

                //Exact numerics:
                case "bigint": //int64
                    return "Int64?";
                case "bit": //bool
                    return "bool?";
                case "decimal": //decimal
                    return "decimal?";
                case "int": //Int32
                    return "Int32?";
                case "money": //decimal
                    return "decimal?";
                case "numeric": //decimal
                    return "decimal?";
                case "smallint": //Int16
                    return "Int16?";
                case "smallmoney": //decimal
                    return "decimal?";
                case "tinyint": //byte
                    return "byte?";

                //Approximate numerics:
                case "float": //double
                    return "double?";
                case "real": //float
                    return "float?";

                //Date and time:
                case "datetime": //DateTime
                    return "DateTime?";
                case "smalldatetime": //DateTime
                    return "DateTime?";
                // timestamp is SQL Server's row-version binary value, not a date, so it maps to
                // byte[] like the binary types.
                case "timestamp": //array of Byte
                    return "byte[]";
                case "date":
                    return "DateTime?";
                case "time":
                    return "TimeSpan?";
                case "datetime2":
                    return "DateTime?";
                case "datetimeoffset":
                    return "DateTimeOffset?";

                //Character and strings:
                case "char": //string
                    return "string";
                case "nchar": //string
                    return "string";
                case "nvarchar": //string
                    return "string";
                case "varchar": //string
                    return "string";
                case "text": //string
                    return "string";
                case "ntext": //string
                    return "string";


                //Binary Strings:
                case "binary": //array of Byte
                    return "byte[]";
                case "image": //array of Byte
                    return "byte[]";
                case "varbinary": //array of Byte
                    return "byte[]";

                //Other data types:
                case "sql_variant": //object
                    // sql_variant can hold values of many SQL types, so only object fits;
                    // IsCsBOVariableDataTypeParseableFromInputText therefore returns false for it.
                    return "object";
                case "xml": //string
                    return "string";
                case "uniqueidentifier":
                    return "Guid?";

                //V1
                case "sysname": //string
                    return "string";


                //V1-2
                default:
                    // Any unlisted name, including user-defined types and differently cased names,
                    // is treated as text; SqlParamDataType gives "userdefined_type" for the same
                    // names.
                    return "string";
            }
        }

       
        /// <summary>
        /// Same table as CsBOVariableDataType but with non-nullable value types, e.g. "bigint"
        /// gives "Int64" instead of "Int64?"; reference types are unchanged. Adding or changing a
        /// case here without the matching case in the BO and DAO methods makes the generated
        /// members for one field disagree.
        /// </summary>
        public string CsVariableDataType(IEntityField entityField)
        {
            //Ситуация:
            //В Си Шарп надо выбрать как тип для данных:

            switch (entityField.DataType)
            {

                //SQL SERVER DATA TYPES (2008)

                //Exact numerics:
                case "bigint": //int64
                    return "Int64";
                case "bit": //bool
                    return "bool";
                case "decimal": //decimal
                    return "decimal";
                case "int": //Int32
                    return "Int32";
                case "money": //decimal
                    return "decimal";
                case "numeric": //decimal
                    return "decimal";
                case "smallint": //Int16
                    return "Int16";
                case "smallmoney": //decimal
                    return "decimal";
                case "tinyint": //byte
                    return "byte";

                //Approximate numerics:
                case "float": //double
                    return "double";
                case "real": //float
                    return "float";

                //Date and time:
                case "datetime": //DateTime
                    return "DateTime";
                case "smalldatetime": //DateTime
                    return "DateTime";
                case "timestamp": //array of Byte
                    return "byte[]";
                case "date": //V1
                    return "DateTime";
                case "time": //V1
                    return "TimeSpan";
                case "datetime2": //V2
                    return "DateTime";
                case "datetimeoffset": //V1
                    return "DateTimeOffset";

                //Character and strings:
                case "char": //string
                    return "string";
                case "nchar": //string
                    return "string";
                case "nvarchar": //string
                    return "string";
                case "varchar": //string
                    return "string";
                case "text": //string
                    return "string";
                case "ntext": //string
                    return "string";


                //Binary Strings:
                case "binary": //array of Byte
                    return "byte[]";
                case "image": //array of Byte
                    return "byte[]";
                case "varbinary": //array of Byte
                    return "byte[]";

                //Other data types:
                case "sql_variant": //object
                    return "object";
                case "xml": //string - XML умеет хранить только текст, как мне кажется
                    return "string";
                case "uniqueidentifier":
                    return "Guid";

                //V1
                case "sysname": //string
                    return "string";


                //V1-2
                default:
                    // Falls back to string, as the nullable variants do.
                    return "string";
            }


        }
        
        /// <summary>
        /// Decides from the BO type text whether generated code can turn user-entered text into the
        /// value. Any type not in the list is rejected; given CsBOVariableDataType's outputs, only
        /// "byte[]" (timestamp, binary, image, varbinary) and "object" (sql_variant) give false.
        /// Example: "uniqueidentifier" yields "Guid?", which is listed, so true; "image" yields
        /// "byte[]", so false. A new output type added to CsBOVariableDataType needs an entry here
        /// or it reads as not parseable.
        /// </summary>
        public bool IsCsBOVariableDataTypeParseableFromInputText(IEntityField entityField)
        {
            // Calls the BO mapping rather than reading DataType directly, so this check follows
            // whatever that method returns.
            string entDataType = CsBOVariableDataType(entityField); //C#
            if (entDataType != "string"
                && entDataType != "Int64?" && entDataType != "Int32?" && entDataType != "Int16?"
                && entDataType != "bool?"
                && entDataType != "DateTime?" && entDataType != "TimeSpan?" && entDataType != "DateTimeOffset?"
                && entDataType != "float?" && entDataType != "decimal?" && entDataType != "float?" && entDataType != "double?"
                && entDataType != "byte?"
                && entDataType != "Guid?"
                && entDataType != "TimeSpan?"
                )
                return false;
            return true;
        }

        /// <summary>
        /// True only when the BO type is one of the parseable names and the field's own
        /// SqlParamDataType is none of text, ntext, image, sql_variant or xml. The second test
        /// drops text, ntext and xml columns, whose BO type string would pass the first; image and
        /// sql_variant already fail the first test. Example: a varchar field gives "string" and,
        /// with a SqlParamDataType such as "varchar(50)", is filterable; an ntext field also gives
        /// "string" but is excluded by the second test.
        /// </summary>
        public bool IsSearchFilterableAndParseableFromInputText(IEntityField entityField)
        {
            string entDataType = CsBOVariableDataType(entityField); //C#
            if (
                    (
                     entDataType == "string" ||
                     entDataType == "Int64?" || entDataType == "Int32?" || entDataType == "Int16?" ||
                     entDataType == "bool?" ||
                     entDataType == "DateTime?" || entDataType == "TimeSpan?" || entDataType == "DateTimeOffset?"
                     || entDataType == "float?" || entDataType == "decimal?" || entDataType == "float?" || entDataType == "double?" ||
                     entDataType == "byte?"
                     || entDataType == "Guid?"
                    )
                    &&
                    (
                        entityField.SqlParamDataType != "text"
                        && entityField.SqlParamDataType != "ntext"
                        && entityField.SqlParamDataType != "image"
                        && entityField.SqlParamDataType != "sql_variant"
                        && entityField.SqlParamDataType != "xml"
                    )


                ) 
                return true;
            return false;
        }

        /// <summary>
        /// Returns false for every field, so no type here is limited to exact-match search.
        /// </summary>
        public bool IsSearchExactOnly(IEntityField entityField)
        {
            return false;
        }

        /// <summary>
        /// Returns the same nullable names as CsBOVariableDataType, case for case, for data-access
        /// members; the two tables are separate, so a change to one does not reach the other.
        /// </summary>
        public string CsDAOVariableDataType(IEntityField entityField)
        {
            switch (entityField.DataType)
            {

                //SQL SERVER DATA TYPES (2008)

                //Exact numerics:
                case "bigint": //int64
                    return "Int64?";
                case "bit": //bool
                    return "bool?";
                case "decimal": //decimal
                    return "decimal?";
                case "int": //Int32
                    return "Int32?";
                case "money": //decimal
                    return "decimal?";
                case "numeric": //decimal
                    return "decimal?";
                case "smallint": //Int16
                    return "Int16?";
                case "smallmoney": //decimal
                    return "decimal?";
                case "tinyint": //byte
                    return "byte?";

                //Approximate numerics:
                case "float": //double
                    return "double?";
                case "real": //float
                    return "float?";

                //Date and time:
                case "datetime": //DateTime
                    return "DateTime?";
                case "smalldatetime": //DateTime
                    return "DateTime?";
                case "timestamp": //array of Byte
                    return "byte[]";
                case "date": //V1
                    return "DateTime?";
                case "time": //V1
                    return "TimeSpan?";
                case "datetime2": //V2
                    return "DateTime?";
                case "datetimeoffset": //V1
                    return "DateTimeOffset?";

                //Character and strings:
                case "char": //string
                    return "string";
                case "nchar": //string
                    return "string";
                case "nvarchar": //string
                    return "string";
                case "varchar": //string
                    return "string";
                case "text": //string
                    return "string";
                case "ntext": //string
                    return "string";


                //Binary Strings:
                case "binary": //array of Byte
                    return "byte[]";
                case "image": //array of Byte
                    return "byte[]";
                case "varbinary": //array of Byte
                    return "byte[]";

                //Other data types:
                case "sql_variant": //object
                    return "object";
                case "xml": //string
                    return "string";
                case "uniqueidentifier":
                    return "Guid?";

                //V1
                case "sysname": //string
                    return "string";


                //V1-2
                default:
                    return "string";
            }
        }

        /// <summary>
        /// Returns an empty string for every field; callers get no interim cast type from this
        /// converter.
        /// </summary>
        public string CsDAOVariableInterimCastDataType(IEntityField entityField)
        {
            string returnObj = "";

            return returnObj;
        }

        /// <summary>
        /// Maps the SQL type name to the text of a SqlDbType member for generated parameter code.
        /// Several names share a member: numeric becomes SqlDbType.Decimal, datetime2 becomes
        /// SqlDbType.DateTime, and xml, sysname and any unknown name become SqlDbType.VarChar.
        /// Unlike the C# type methods, the default here is a parameter type, not string.
        /// </summary>
        public string CsSqlParamDataType(IEntityField entityField)
        {
         
            switch (entityField.DataType)
            {

                //Exact numerics:
                case "bigint":
                    return "SqlDbType.BigInt";
                case "bit":
                    return "SqlDbType.Bit";
                case "decimal":
                    return "SqlDbType.Decimal";
                case "int":
                    return "SqlDbType.Int";
                case "money":
                    return "SqlDbType.Money";
                case "numeric":
                    return "SqlDbType.Decimal";                    
                case "smallint":
                    return "SqlDbType.SmallInt";
                case "smallmoney":
                    return "SqlDbType.SmallMoney";
                case "tinyint":
                    return "SqlDbType.TinyInt";

                //Approximate numerics:
                case "float":
                    return "SqlDbType.Float";
                case "real":
                    return "SqlDbType.Real";
                    
                //Date and time:
                case "datetime":
                    return "SqlDbType.DateTime";
                case "smalldatetime":
                    return "SqlDbType.SmallDateTime";
                case "timestamp":
                    return "SqlDbType.Timestamp";
                case "date":
                    return "SqlDbType.Date";
                case "time":
                    return "SqlDbType.Time";
                case "datetime2":
                    return "SqlDbType.DateTime";
                case "datetimeoffset":
                    return "SqlDbType.DateTimeOffset";

                //Character and strings:
                case "char":  
                    return "SqlDbType.Char";
                case "nchar":
                    return "SqlDbType.NChar";
                case "nvarchar":
                    return "SqlDbType.NVarChar";
                case "varchar":
                    return "SqlDbType.VarChar";
                case "text":
                    return "SqlDbType.Text";
                case "ntext":
                    return "SqlDbType.NText";


                //Binary Strings:
                case "binary":
                    return "SqlDbType.Binary";
                case "image":
                    return "SqlDbType.Image";                
                case "varbinary":
                    return "SqlDbType.VarBinary";

                //Other data types:
                case "sql_variant":
                    return "SqlDbType.Variant";
           
                case "uniqueidentifier":
                    return "SqlDbType.UniqueIdentifier";
                case "xml":
                    return "SqlDbType.VarChar";

                //V1
                case "sysname":
                    return "SqlDbType.VarChar"; 


                //V1
                default:
                    return "SqlDbType.VarChar";
            }
        }

       
        /// <summary>
        /// Builds the SQL declaration text for a parameter of this field, adding size details from
        /// the field where the type needs them; types without a size return DataType unchanged.
        /// Example: nvarchar with Length 50 gives "nvarchar(50)", with Length -1 gives
        /// "nvarchar(max)"; decimal with Precision 18 and Scale 2 gives "decimal(18, 2)"; float
        /// with Precision 53 gives "float(53)". An unlisted name returns the fixed text
        /// "userdefined_type", not the name itself.
        /// </summary>
        public string SqlParamDataType(IEntityField entityField)
        {

            switch (entityField.DataType)
            {
                //V2

                //Exact numerics:
                case "bigint":
                    return entityField.DataType;
                case "bit":
                    return entityField.DataType;
                case "int":
                    return entityField.DataType;
                case "money":
                    return entityField.DataType;                    
                case "smallint":
                    return entityField.DataType;
                case "smallmoney":
                    return entityField.DataType;                    
                case "tinyint":
                    return entityField.DataType;       

                    //Approximate numerics:
                case "real":
                    return entityField.DataType;

                    //Date and time:
                case "datetime":
                    return entityField.DataType;
                case "smalldatetime":
                    return entityField.DataType;
                case "timestamp":
                    return entityField.DataType;
                case "date":
                    return entityField.DataType;
                case "time":
                    return entityField.DataType;
                case "datetime2":
                    return entityField.DataType;
                case "datetimeoffset":
                    return entityField.DataType;
                    

                    //Character and strings:
                case "char":
                    // char and nchar always write the numeric Length; only the variable-length
                    // types below have a max form.
                    return entityField.DataType + "(" + entityField.Length + ")";
                case "nchar":
                    return entityField.DataType + "(" + entityField.Length + ")";
                case "nvarchar":
                    // A Length of -1 selects max here; the + "" turns the number into text so both
                    // branches of the conditional are strings.
                    return entityField.DataType + "(" + 
                        (
                        entityField.Length == -1 ? "max"
                        :
                        entityField.Length + "") + ")";
                case "varchar":
                return entityField.DataType + "(" + (
                    entityField.Length == -1 ? "max"
                    :
                    entityField.Length + "") + ")";
                case "text":
                    return entityField.DataType;
                case "ntext":
                    return entityField.DataType;

                //Binary Strings:
                case "binary":
                    // The binary types test for Int32.MaxValue instead of -1 to select max, so the
                    // field must carry that value to get varbinary(max). Example: Length 16 gives
                    // "binary(16)".
                    return entityField.DataType + "(" +
                        (
                        entityField.Length == Int32.MaxValue ? "max"
                        :
                        entityField.Length + "") + ")";
                case "image":
                    return entityField.DataType;
                case "varbinary":
                    return entityField.DataType + "(" +
                        (
                        entityField.Length == Int32.MaxValue ? "max"
                        :
                        entityField.Length + "") + ")";

                    //Other data types:
                case "sql_variant":
                    return entityField.DataType;

                case "uniqueidentifier":
                    return entityField.DataType;
                case "xml":
                    return entityField.DataType;


                //V1
                case "sysname":
                    return entityField.DataType;

                //V2
                case "decimal":
                    // Precision and Scale are written as stored, with a comma and a space between
                    // them.
                    return
                        entityField.DataType + "(" + (entityField.Precision) + ", " + (entityField.Scale) + ")";

                case "numeric":
                    return
                        entityField.DataType + "(" + (entityField.Precision) + ", " + (entityField.Scale) + ")";

                // Only Precision is written for float, which SQL Server reads as the number of
                // mantissa bits.
                case "float":
                    return
                        entityField.DataType + "(" + (entityField.Precision) + ")";


                //V3
                default:
                    return
                        "userdefined_type"; 
            }
          
        }

        public string SqlParamName(bool prefix, IEntityField entityField)
        {
            string name = entityField.FieldName;
            // Spaces and dots cannot stand in a T-SQL variable name, so they are removed; two
            // fields that differ only by them get the same parameter name.
            name = name.Replace(" ", "").Replace(".", "");
            if (prefix)
                return "@" + Constants.SqlParamPrefix(prefix,entityField.DataType) + name;
            else
                return "@" + name;
        }

        /// <summary>
        /// Gives exactly the same result as SqlParamName for the same arguments.
        /// </summary>
        public string SqlParamName2(bool prefix, IEntityField entityField)
        {
            return SqlParamName(prefix, entityField);
        }

        /// <summary>
        /// Delegates to the static property, so each call returns a new field rather than a shared
        /// one, and callers may change it without affecting later calls.
        /// </summary>
        public IEntityField CreateErrorCodeField()
        {
            return NewErrorCodeField;
        }

        /// <summary>
        /// Each get builds a fresh int field named ErrorCode; Length 4 and Precision 10 match the
        /// byte size and digit count of a SQL int.
        /// </summary>
        public static IEntityField NewErrorCodeField
        {
            get
            {
                // The converter passed in is newly made, so its version properties hold their
                // defaults, "UNKNOWN" and -1, not those of any converter the caller has set up.
                IEntityField errorCode = new DbEntityField(new MSQL1FieldTypeConverter());
                errorCode.FieldName = "ErrorCode";
                errorCode.DataType = "int";
                errorCode.Length = 4;
                errorCode.Precision = 10;
                errorCode.Scale = 0;
                return errorCode;
            }
        }
        /// <summary>
        /// Fresh field named FieldsField, varchar with Length 500, which SqlParamDataType turns
        /// into "varchar(500)".
        /// </summary>
        public static IEntityField NewDynamicFieldsField
        {
            get
            {
                IEntityField dynField = new DbEntityField(new MSQL1FieldTypeConverter());
                dynField.FieldName = "FieldsField";
                dynField.DataType = "varchar";
                dynField.Length = 500;
                dynField.Precision = 0;
                dynField.Scale = 0;
                return dynField;
            }
        }
        /// <summary>
        /// Same shape as NewDynamicFieldsField, named WhereClause, varchar of length 500; a new
        /// instance on every get.
        /// </summary>
        public static IEntityField NewDynamicWhereField
        {
            get
            {
                IEntityField dynField = new DbEntityField(new MSQL1FieldTypeConverter());
                dynField.FieldName = "WhereClause";
                dynField.DataType = "varchar";
                dynField.Length = 500;
                dynField.Precision = 0;
                dynField.Scale = 0;
                return dynField;
            }
            
        }
        /// <summary>
        /// OrderClause, varchar of length 500, built fresh on every get like the other dynamic
        /// fields.
        /// </summary>
        public static IEntityField NewDynamicOrderField
        {
            get
            {
                IEntityField dynField = new DbEntityField(new MSQL1FieldTypeConverter());
                dynField.FieldName = "OrderClause";
                dynField.DataType = "varchar";
                dynField.Length = 500;
                dynField.Precision = 0;
                dynField.Scale = 0;
                return dynField;
            }
            
        }
        /// <summary>
        /// SkipClause is declared shorter, at length 50, giving "varchar(50)" through
        /// SqlParamDataType.
        /// </summary>
        public static IEntityField NewDynamicSkipField
        {
            get
            {
                IEntityField dynField = new DbEntityField(new MSQL1FieldTypeConverter());
                dynField.FieldName = "SkipClause";
                dynField.DataType = "varchar";
                dynField.Length = 50;
                dynField.Precision = 0;
                dynField.Scale = 0;
                return dynField;
            }
            
        }
        /// <summary>
        /// TakeClause, also varchar of length 50, built fresh on every get.
        /// </summary>
        public static IEntityField NewDynamicTakeField
        {
            get
            {
                IEntityField dynField = new DbEntityField(new MSQL1FieldTypeConverter());
                dynField.FieldName = "TakeClause";
                dynField.DataType = "varchar";
                dynField.Length = 50;
                dynField.Precision = 0;
                dynField.Scale = 0;
                return dynField;
            }
            
        }

        /// <summary>
        /// Delegates to NewErrorMsgField, returning a new instance per call.
        /// </summary>
        public IEntityField CreateErrorMsgField()
        {
            return NewErrorMsgField;
        }

        /// <summary>
        /// Builds a fresh ErrorMsg field whose DataType is "string", a name in no switch table
        /// above, so every mapping method takes its default: string for the C# types,
        /// SqlDbType.VarChar for the SqlDbType text, and "userdefined_type" from SqlParamDataType.
        /// </summary>
        public static IEntityField NewErrorMsgField
        {
            get
            {
                IEntityField errorCode = new DbEntityField(new MSQL1FieldTypeConverter());
                errorCode.FieldName = "ErrorMsg";
                errorCode.DataType = "string";
                errorCode.Length = 100;
                errorCode.Precision = 0;
                errorCode.Scale = 0;
                return errorCode;
            }

        }

        /// <summary>
        /// Delegates to NewConcurrencyField with the given name, returning a new field per call.
        /// </summary>
        public IEntityField CreateConcurrencyField(string fieldName)
        {
            return NewConcurrencyField(fieldName);
        }

        /// <summary>
        /// Builds an int field under the caller's name with IsConcurrency set; its sizes match
        /// NewErrorCodeField. fieldName is stored as given, and SqlParamName later strips spaces
        /// and dots from it when naming the parameter.
        /// </summary>
        public static IEntityField NewConcurrencyField(string fieldName)
        {
            IEntityField concurrencyCode = new DbEntityField(new MSQL1FieldTypeConverter());
            concurrencyCode.IsConcurrency = true;
            concurrencyCode.FieldName = fieldName;
            concurrencyCode.DataType = "int";
            concurrencyCode.Length = 4;
            concurrencyCode.Precision = 10;
            concurrencyCode.Scale = 0;
            return concurrencyCode;
        }
    }



}
