/*
 * Bundle of five WCF writers: project file, config, markup, objects and interfaces, each get-only.
 */
namespace ValtaTo.Interfaces
{
	public interface IWriterWcfService
	{
		IWriterProjectFile				ProjectFileWriter							{ get; }
		IWriterWcfServiceConfig			WcfServiceConfigWriter						{ get; }
		IWriterWcfServiceMarkup			WcfServiceMarkupWriter						{ get; }
		IWriterWcfServiceObjects		WcfServiceObjectsWriter						{ get; }
		IWriterWcfServiceInterfaces		WcfServiceInterfacesWriter					{ get; }
	}
}
