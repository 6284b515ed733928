/*
 * WCF markup writer; unlike its sibling writers, it takes no ref lists.
 */
using System.Collections.Generic;


namespace ValtaTo.Interfaces
{
	public interface IWriterWcfServiceMarkup
	{
		void WriteWcfServiceMarkup(IGeneralSettings generalSettings, List<IDataSource> dataSources, ReportResultLineDelegate reportResultLineDelegate);
	}
}
