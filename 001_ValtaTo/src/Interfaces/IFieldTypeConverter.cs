/*
 * Takes an IEntityField and returns C# and SQL type names, parameter names and search or parse
 * flags. It also creates error code, error message and named concurrency fields. The server
 * version is held both as a string and as an int, and each can be set.
 */
namespace ValtaTo.Interfaces
{
	public interface IFieldTypeConverter
	{
		string ServerVersion { get; set; }
		int ServerVersionMacro { get; set; }

		string CsBOVariableDataType(IEntityField entityField);
		string CsVariableDataType(IEntityField entityField);
		string CsDAOVariableDataType(IEntityField entityField);
		string CsDAOVariableInterimCastDataType(IEntityField entityField);
		string CsSqlParamDataType(IEntityField entityField);
		string SqlParamDataType(IEntityField entityField);
		string SqlParamName(bool prefix, IEntityField entityField);
		string SqlParamName2(bool prefix, IEntityField entityField);
		bool IsCsBOVariableDataTypeParseableFromInputText(IEntityField entityField);
		bool IsSearchFilterableAndParseableFromInputText(IEntityField entityField);
		bool IsSearchExactOnly(IEntityField entityField);


		IEntityField CreateErrorCodeField();
		IEntityField CreateErrorMsgField();
		IEntityField CreateConcurrencyField(string fieldName);
	}
}
