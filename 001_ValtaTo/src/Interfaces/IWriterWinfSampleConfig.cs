/*
 * WINF sample config writer; InsertDataLayerConfig matches IWriterDataLayerConfig's signature, and
 * the things-to-do list is ref.
 */
using System.Collections.Generic;

namespace ValtaTo.Interfaces
{
	public interface IWriterWinfSampleConfig
	{
		void InsertDataLayerConfig(IDataSource dataSource, string projectConfigFile);
		void WriteWinfSampleConfig(IGeneralSettings generalSettings, List<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<ThingsToDoMessage> arrThingsToDo);
	}
}
