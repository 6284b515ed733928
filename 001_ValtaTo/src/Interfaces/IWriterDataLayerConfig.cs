/*
 * Inserts data layer configuration for one data source into a named config file.
 */
namespace ValtaTo.Interfaces
{
	public interface IWriterDataLayerConfig
	{
		void InsertDataLayerConfig(IDataSource dataSource, string projectConfigFile);
	}
}
