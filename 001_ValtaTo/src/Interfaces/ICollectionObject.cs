/*
 * Ties an IEntity to an IBusinessObject and a primary and foreign key field pair; every member
 * except Entity is settable.
 */
namespace ValtaTo.Interfaces
{
	public interface ICollectionObject
	{
		IEntity						Entity						{ get; }
		string						Notifications				{ get; set; }
		bool						Selected					{ get; set; }

		IEntityField				PrimaryKeyField				{ get; set; }
		IEntityField				ForeignKeyField				{ get; set; }

		IBusinessObject				BusinessObject				{ get; set; }
	}
}
