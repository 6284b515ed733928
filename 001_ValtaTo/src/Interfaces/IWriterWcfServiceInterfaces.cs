/*
 * Writes WCF service interfaces, taking a ref list of new compile files.
 */
using System.Collections.Generic;

namespace ValtaTo.Interfaces
{
	public interface IWriterWcfServiceInterfaces
	{
		void WriteWcfServiceInterfaces(IGeneralSettings generalSettings, List<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate, ref List<string> arrNewProjectIncludeCompileFiles);
	}
}
