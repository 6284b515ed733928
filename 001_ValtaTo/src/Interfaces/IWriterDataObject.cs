/*
 * Data layer class writer; both lists are ref, so callers must pass assigned variables.
 */
using System.Collections.Generic;

namespace ValtaTo.Interfaces
{
	public interface IWriterDataObject
	{
		void WriteDataLayerClasses(IDataSource dataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrNewProjectIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo, bool forceWriteReferenceObjects);
	}
}
