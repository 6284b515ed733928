/*
 * Data-access view of one IEntity: a list of operations, a loader flagged by includeQueryApi, and
 * a lookup by OperationTypeCode. As in IBusinessObject, IsLocked has no setter, so LockSelection
 * and UnlockSelection are the interface's way to change it.
 */
using System.Collections.Generic;

namespace ValtaTo.Interfaces
{
	public interface IDataObject
	{
		void LoadOperationCollection(bool includeQueryApi);

		string					MemberVariableName { get; }
		string					ParameterName { get; }
		string					ClassName { get; }
		IEntity					Entity { get; }
		string					StrippedEntityName { get; }
		List<IDataObjectOperation> Operations { get; }
		bool					HasForeignKeys { get; }
		List<string>			ForeignKeys { get; }
		bool					HasSinglePrimaryKey { get; }
		string					SinglePrimaryKey { get; }

		bool HasOperation(Enums.OperationTypeCode opType);

		void LockSelection();
		void UnlockSelection();
		bool IsLocked { get; }
		bool Selected { get; set; }
	}
}
