/*
 * WCF config writer with two overloads, one naming the config file and one without; the
 * things-to-do list is ref in both.
 */
using System.Collections.Generic;


namespace ValtaTo.Interfaces
{
	public interface IWriterWcfServiceConfig
	{
		void WriteWcfServiceConfig(IGeneralSettings generalSettings, string configFileName, List<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<ThingsToDoMessage> arrThingsToDo);
		void WriteWcfServiceConfig(IGeneralSettings generalSettings, List<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<ThingsToDoMessage> arrThingsToDo);
	}
}
