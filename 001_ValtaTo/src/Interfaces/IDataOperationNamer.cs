/*
 * Maps schema, entity, operation type, prefix and constraint field to a procedure name.
 */
namespace ValtaTo.Interfaces
{
	public interface IDataOperationNamer
	{
		string GetProcedureName(string schemaName, string entityName, Enums.OperationTypeCode eOpCode, string procedurePrefix, string constraintField);
	}
}
