/*
 * Bundles five writers for a WCF service's pieces (project file, config, markup, objects and
 * interfaces) behind one IWriterWcfService object; the constructor stores each writer once, and
 * the read-only properties hand those same instances back to callers.
 */
namespace ValtaTo.CodeWriters.CS
{
    using Interfaces;

    /// <summary>
    /// Sealed, and all its fields are readonly, so the writer set is fixed once built and cannot be
    /// swapped afterwards.
    /// </summary>
    public sealed class CsWriterWcfService : IWriterWcfService
    {
        private readonly IWriterProjectFile _projectFileWriter;

        private readonly IWriterWcfServiceConfig _wcfServiceConfigWriter;

        private readonly IWriterWcfServiceMarkup _wcfServiceMarkupWriter;

        private readonly IWriterWcfServiceObjects _wcfServiceObjectsWriter;

        private readonly IWriterWcfServiceInterfaces _wcfServiceInterfacesWriter;

        /// <summary>
        /// Each argument is stored as given with no checks, so a null passed here comes back
        /// unchanged from the matching property.
        /// </summary>
        public CsWriterWcfService(IWriterProjectFile projectFileWriter,
            IWriterWcfServiceConfig wcfServiceConfigWriter,
            IWriterWcfServiceMarkup wcfServiceMarkupWriter,
            IWriterWcfServiceObjects wcfServiceObjectsWriter,
            IWriterWcfServiceInterfaces wcfServiceInterfacesWriter)
        {
            _projectFileWriter = projectFileWriter;
            _wcfServiceConfigWriter = wcfServiceConfigWriter;
            _wcfServiceMarkupWriter = wcfServiceMarkupWriter;
            _wcfServiceObjectsWriter = wcfServiceObjectsWriter;
            _wcfServiceInterfacesWriter = wcfServiceInterfacesWriter;
        }

        /// <summary>
        /// Like the four properties below, this getter only returns the stored field.
        /// </summary>
        public IWriterProjectFile ProjectFileWriter
        {
            get { return _projectFileWriter; }
        }

        public IWriterWcfServiceConfig WcfServiceConfigWriter
        {
            get { return _wcfServiceConfigWriter; }
        }

        public IWriterWcfServiceMarkup WcfServiceMarkupWriter
        {
            get { return _wcfServiceMarkupWriter; }
        }

        public IWriterWcfServiceObjects WcfServiceObjectsWriter
        {
            get { return _wcfServiceObjectsWriter; }
        }

        public IWriterWcfServiceInterfaces WcfServiceInterfacesWriter
        {
            get { return _wcfServiceInterfacesWriter; }
        }
    }
}
