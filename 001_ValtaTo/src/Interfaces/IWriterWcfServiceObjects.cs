/*
 * WCF objects writer that takes both the dependency compile file list and the things-to-do list by
 * ref.
 */
using System.Collections.Generic;


namespace ValtaTo.Interfaces
{
	public interface IWriterWcfServiceObjects
	{
		void WriteWcfServiceObjects(IGeneralSettings generalSettings, List<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<DependencyIncludeFile> arrDependencyIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo);
	}
}
