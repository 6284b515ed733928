/*
 * One operation on an entity: schema, operation and procedure names, its OperationTypeCode, and
 * input, output, select and exclusively-input field lists. Lookups return the error code, error
 * message, identity or a named field. Unlike IDataObject, IsLocked here has a setter.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ValtaTo.Interfaces
{
	public interface IDataObjectOperation
	{
		// methods
		IEntityField GetErrorCodeField();
		IEntityField GetErrorMsgField();
		IEntityField GetIdentityField();
		IEntityField GetFieldByFieldName(string fieldName);

		// properties
		string SchemaName { get; set; }
		string OperationName { get; set; }
		string ProcedureName { get; set; }
		Enums.OperationTypeCode OperationTypeCode { get; set; }
		string Description { get; set; }
		string ExtendedDescription { get; }
		bool Selected { get; set; }
		bool IsLocked { get; set; }
		List<IEntityField> InputFields { get; }
		List<IEntityField> OutputFields { get; }
		List<IEntityField> SelectFields { get; }
		List<IEntityField> ExclusivelyInputFields { get; }

		// events
		event PropertyChangedEventHandler PropertyChanged;
	}
}
