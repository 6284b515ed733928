/*
 * Describes one database column as settable properties. Every C# type, SQL type and parameter-name
 * member passes this object to the IFieldTypeConverter given at construction, so those answers
 * depend on that converter and on the field's property values at the moment of the call.
 */
namespace ValtaTo.Interfaces
{
    /// <summary>
    /// A column read from the database. The Cs* and Sql* members ask the field type converter of
    /// the data source.
    /// </summary>
    public sealed class DbEntityField : IEntityField
    {
        private readonly IFieldTypeConverter _converter;

        public DbEntityField(IFieldTypeConverter converter)
        {
            // The converter is stored without any check, so with a null converter every
            // converter-backed member throws when read.
            _converter = converter;
        }

        public string FieldName { get; set; }
        /// <summary>
        /// Trim removes whitespace at both ends, so " Name " gives "Name". FieldName must be set
        /// before this is read.
        /// </summary>
        public string TrimmedFieldName { get { return FieldName.Trim(); } }
        public string DataType { get; set; }
        public string Description { get; set; }
        public bool HasUniqueConstraint { get; set; }
        public bool IsComputed { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsConcurrency { get; set; }
        /// <summary>
        /// Identity and computed values are set by the database, so insert and update return them.
        /// </summary>
        public bool IsOutputable { get { return IsIdentity || IsComputed; } }
        public bool IsPrimaryKey { get; set; }
        public bool IsForeignKey { get; set; }
        public bool IsNullable { get; set; }
        public bool IsRowGuid { get; set; }
        public int Length { get; set; }
        public int ByteLength { get; set; }
        public int Ordinal { get; set; }
        public int Precision { get; set; }
        public int Scale { get; set; }
        public string DefaultValue { get; set; }
        public IForeignKeyReference ForeignKeyReference { get; set; }

        /// <summary>
        /// The prefix flag is passed through to the converter, together with this field.
        /// </summary>
        public string SqlParamName(bool prefix) { return _converter.SqlParamName(prefix, this); }
        public string SqlParamName2(bool prefix) { return _converter.SqlParamName2(prefix, this); }

        public string CsBOVariableDataType { get { return _converter.CsBOVariableDataType(this); } }
        public string CsVariableDataType { get { return _converter.CsVariableDataType(this); } }
        public string CsDAOVariableDataType { get { return _converter.CsDAOVariableDataType(this); } }
        public string CsDAOVariableInterimCastDataType { get { return _converter.CsDAOVariableInterimCastDataType(this); } }
        public bool IsCsBOVariableDataTypeParseableFromInputText { get { return _converter.IsCsBOVariableDataTypeParseableFromInputText(this); } }
        public bool IsSearchFilterableAndParseableFromInputText { get { return _converter.IsSearchFilterableAndParseableFromInputText(this); } }
        public bool IsSearchExactOnly { get { return _converter.IsSearchExactOnly(this); } }
        public string CsSqlParamDataType { get { return _converter.CsSqlParamDataType(this); } }
        public string SqlParamDataType { get { return _converter.SqlParamDataType(this); } }
    }
}
