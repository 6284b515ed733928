/*
 * Read-only view of the primary-key entity behind a foreign key: its names, key and display
 * fields. IEntityField and IBusinessObject both expose it.
 */
using System.Collections.Generic;

namespace ValtaTo.Interfaces
{
	public interface IForeignKeyReference
	{
		string						PrimaryKeyEntityName			{ get; }
		string						PrimaryKeyStrippedEntityName		{ get; }
		string						PrimaryKeyParameterName			{ get; }
		string						PrimaryKeyField					{ get; }
		string						PrimaryKeyDisplayField			{ get; }
		string						PrimaryKeyDescription			{ get; }
		string						PrimaryKeyBusinessClassName		{ get; }
		IEnumerable<string>			DisplayTextFields				{ get; }
	}
}
