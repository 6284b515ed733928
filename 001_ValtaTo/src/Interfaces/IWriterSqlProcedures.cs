/*
 * Writes stored procedure scripts to a StreamEscapedWriter that the caller passes to every method,
 * with open and close steps per data source and writes per data object.
 */
using ValtaTo.Common;

namespace ValtaTo.Interfaces
{
	public interface IWriterSqlProcedures
	{
		void OpenSpFileForWriting(IDataSource iDataSource, StreamEscapedWriter spStreamW);
		void CloseSpFileForWriting(IDataSource iDataSource, StreamEscapedWriter spStreamW);

		void WriteConcurrencySchemaUpdate(IDataObject iDataObject, StreamEscapedWriter spStreamW, string columnName);
		void WriteOperations(IDataSource iDataSource, IDataObject iDataObject, StreamEscapedWriter spStreamW, bool forcedWrite);
	}
}
