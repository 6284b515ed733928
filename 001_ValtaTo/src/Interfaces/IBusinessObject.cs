/*
 * Contract for a selectable, lockable business object that wraps an IDataObject and gathers
 * ICollectionObject children. Children are added one at a time through AddCollectionObject and
 * read back only as an enumeration. Foreign key references and PropertyChanged notification
 * complete the shape.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ValtaTo.Interfaces
{
	public interface IBusinessObject
	{
		// Methods
		void AddCollectionObject(ICollectionObject colObject);
		void CheckRenegade();
		void LockSelection();
		void UnlockSelection();
		// Properties
		bool HasChildren { get; }
		bool HasForeignKeys { get; }
		bool HasChildrenOrForeignKeys { get; }
		bool Selected { get; set; }
		bool IsLocked { get; }
		string ClassName { get; }
		string Notifications { get; }
		string MemberVariableName { get; }
		string ParameterName { get; }
		IDataObject DataObject { get; }
		IEnumerable<ICollectionObject> EntityCollections { get; }
		IEnumerable<IForeignKeyReference> ForeignKeyCollection { get; }
		event PropertyChangedEventHandler PropertyChanged;
	}
}
