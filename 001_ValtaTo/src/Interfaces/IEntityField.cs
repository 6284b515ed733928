/*
 * Column metadata for one entity field: name, SQL type, size, nullability and key flags, plus an
 * optional IForeignKeyReference. The C# and SQL type properties and the two parameter-name methods
 * match IFieldTypeConverter members one for one. Each of those converter members takes the field
 * as an extra argument.
 */
namespace ValtaTo.Interfaces
{
	public interface IEntityField
	{
		string						FieldName							{ get; set; }
		string						TrimmedFieldName					{ get; }
		string						DataType							{ get; set; }
		string						Description							{ get; set; }
		bool						HasUniqueConstraint					{ get; set; }
		bool						IsComputed							{ get; set; }
		bool						IsIdentity							{ get; set; }
		bool						IsConcurrency						{ get; set; }
	    /// <summary>
	    /// Among the column flags in this block, IsOutputable alone has no setter.
	    /// </summary>
	    bool                        IsOutputable                        { get; }
		bool						IsPrimaryKey						{ get; set; }
		bool						IsForeignKey						{ get; set; }
		bool						IsNullable							{ get; set; }
		bool						IsRowGuid							{ get; set; }
		int							Length								{ get; set; }
		int							ByteLength							{ get; set; }
		int							Ordinal								{ get; set; }
		int							Precision							{ get; set; }
		int							Scale								{ get; set; }
		string						DefaultValue						{ get; set; }
		/// <summary>
		/// These are methods rather than properties because each takes a prefix flag.
		/// </summary>
		string						SqlParamName(bool prefix);
		string						SqlParamName2(bool prefix);
		IForeignKeyReference		ForeignKeyReference					{ get; set; }


		string						CsBOVariableDataType				{ get; }
		string						CsVariableDataType					{ get; }
		string						CsDAOVariableDataType				{ get; }
		string						CsDAOVariableInterimCastDataType	{ get; }
		bool						IsCsBOVariableDataTypeParseableFromInputText{ get; }
		bool						IsSearchFilterableAndParseableFromInputText	{ get; }
		bool						IsSearchExactOnly					{ get; }
		string						CsSqlParamDataType					{ get; }
		string						SqlParamDataType					{ get; }
	}
}
