/*
 * Business object writer with the same parameters as IWriterDataObject.WriteDataLayerClasses; both
 * lists are passed by ref.
 */
using System.Collections.Generic;

namespace ValtaTo.Interfaces
{
	public interface IWriterBusinessObject
	{
		void WriteBusinessObjects(IDataSource dataSource, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrNewProjectIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo, bool forceWriteReferenceObjects);
	}
}
