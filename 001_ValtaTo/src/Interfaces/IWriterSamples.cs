/*
 * Writes WPF, WINF, WEBF, MVC and AspCore2 samples from the general settings and data sources,
 * reporting lines through a delegate. The project file writer, the data layer config writer and
 * two sample config writers are exposed as get-only properties.
 */
using System.Collections.Generic;

namespace ValtaTo.Interfaces
{
	public interface IWriterSamples
	{
		IWriterProjectFile			ProjectFileWriter			{ get; }
		IWriterDataLayerConfig		DataLayerConfigWriter		{ get; }
		IWriterWpfSampleConfig		WpfSampleConfigWriter		{ get; }
		IWriterWinfSampleConfig		WinfSampleConfigWriter		{ get; }

		/// <summary>
		/// The five Write methods share one parameter list. The dependency file and things-to-do
		/// lists are ref, so each call can add to or replace the caller's lists, and the same lists
		/// can be passed through successive calls.
		/// </summary>
		void WriteWPFSample(IGeneralSettings generalSettings, IEnumerable<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<DependencyIncludeFile> arrDependencyIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo);
		void WriteWINFSample(IGeneralSettings generalSettings, IEnumerable<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<DependencyIncludeFile> arrDependencyIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo);
		void WriteWEBFSample(IGeneralSettings generalSettings, IEnumerable<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<DependencyIncludeFile> arrDependencyIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo);
		void WriteMVCSample(IGeneralSettings generalSettings, IEnumerable<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<DependencyIncludeFile> arrDependencyIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo);
		void WriteAspCore2Sample(IGeneralSettings generalSettings, IEnumerable<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<DependencyIncludeFile> arrDependencyIncludeCompileFiles, ref List<ThingsToDoMessage> arrThingsToDo);
	}
}
