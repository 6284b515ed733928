/*
 * Groups four C# writers (data object, business object, data layer config and project file) into
 * one ICodeWriter. The constructor stores each reference once, and the four getters hand back
 * those same instances, so callers pull the writer they need from this single object.
 */
using ValtaTo;using ValtaTo.Interfaces;

namespace ValtaTo.CodeWriters.CS
{
    #region Class CsCodeWriter
    /// <summary>
    /// Class that that contain the composite of writers
    /// </summary>
    public sealed class CsCodeWriterComposite : CsWriterBase, ICodeWriter
    {
        /// <summary>
        /// These fields are readonly and the constructor is their only assignment, so each writer
        /// stays fixed for the life of this object.
        /// </summary>
        private readonly IWriterDataObject _iWriterDataObject;
        private readonly IWriterBusinessObject _iWriterBusinessObject;
        private readonly IWriterDataLayerConfig _iWriterDataLayerConfig;
        private readonly IWriterProjectFile _iWriterProjectFile;

        #region public Constructor
        /// <summary>
        /// Stores the arguments as given, with no null check, so a null writer passed here is
        /// returned as null by its getter.
        /// </summary>
        public CsCodeWriterComposite(IWriterDataObject iWriterDataObject, IWriterBusinessObject iWriterBusinessObject, IWriterDataLayerConfig iWriterDataLayerConfig, IWriterProjectFile iWriterProjectFile)
        {
            _iWriterDataObject = iWriterDataObject;
            _iWriterBusinessObject = iWriterBusinessObject;
            _iWriterDataLayerConfig = iWriterDataLayerConfig;
            _iWriterProjectFile = iWriterProjectFile;
        }
        #endregion

        #region public Method for Writers
        public IWriterDataObject GetDataObjectWriter()
        {
            return _iWriterDataObject;
        }

        public IWriterBusinessObject GetBusinessObjectWriter()
        {
            return _iWriterBusinessObject;
        }

        public IWriterDataLayerConfig GetDataLayerConfigWriter()
        {
            return _iWriterDataLayerConfig;
        }

        public IWriterProjectFile GetProjectFileWriter()
        {
            return _iWriterProjectFile;
        }
        #endregion
    }
    #endregion
}
