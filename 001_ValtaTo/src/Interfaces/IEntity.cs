/*
 * Named, typed schema entity whose field list has a setter, so the whole list can be replaced.
 */
using System.Collections.Generic;

namespace ValtaTo.Interfaces
{
	public interface IEntity
	{
		string								EntitySchemaName		{ get; set; }
		string								EntityName				{ get; set; }
		string								EntityType				{ get; set; }
		List<IEntityField>					Fields					{ get; set; }
	}
}
