/*
 * WPF sample config writer; InsertDataLayerConfig matches IWriterDataLayerConfig's signature, and
 * the things-to-do list is ref.
 */
using System.Collections.Generic;

namespace ValtaTo.Interfaces
{
	public interface IWriterWpfSampleConfig
	{
		void InsertDataLayerConfig(IDataSource dataSource, string projectConfigFile);
		void WriteWpfSampleConfig(IGeneralSettings generalSettings, List<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<ThingsToDoMessage> arrThingsToDo);
	}
}
