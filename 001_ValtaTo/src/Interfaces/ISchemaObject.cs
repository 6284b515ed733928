/*
 * Selectable schema entry; SchemaAndEntityName is get-only beside its two settable parts.
 */
namespace ValtaTo.Interfaces
{
	public interface ISchemaObject
	{
		string SchemaName						{ get; set; }
		string EntityName						{ get; set; }
		string SchemaAndEntityName				{ get; }
		string EntityType						{ get; set; }

		bool Selected							{ get; set; }		
	}
}
