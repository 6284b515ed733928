/*
 * Supplies four writers; IDataSource.ShootAsync receives an ICodeWriter as a parameter.
 */
namespace ValtaTo.Interfaces
{
	public interface ICodeWriter
	{
		IWriterDataObject				GetDataObjectWriter();
		IWriterBusinessObject			GetBusinessObjectWriter();
		IWriterDataLayerConfig			GetDataLayerConfigWriter();
		IWriterProjectFile				GetProjectFileWriter();
	}
}
