/*
 * Holds one include file's name and type, plus an optional file it depends on and that file's
 * type. Each constructor sets a different subset of these values, and the read-only properties
 * expose them unchanged after construction.
 */
namespace ValtaTo.Interfaces
{
    public sealed class DependencyIncludeFile
    {
        /// <summary>
        /// Only the two constructors that take includeFileType assign this; otherwise it keeps the
        /// enum's default value.
        /// </summary>
        private DependencyFileType _includeType;

        private string _fileName = "";
        /// <summary>
        /// An empty string means no dependent-upon file, but arguments are stored as passed, so a
        /// null stays null.
        /// </summary>
        private string _dependentFileName = "";
        /// <summary>
        /// Defaults to Content, so DependencyFileType reports Content even when no dependent file
        /// was given.
        /// </summary>
        private DependencyFileType _dependentFileType = DependencyFileType.Content;

        public DependencyIncludeFile(string includeFile)
        {
            _fileName = includeFile;
        }

        public DependencyIncludeFile(string includeFile, string dependentUponContentFile)
        {
            _fileName = includeFile;
            _dependentFileName = dependentUponContentFile;
        }


        public DependencyIncludeFile(string includeFile, DependencyFileType includeFileType)
        {
            _fileName = includeFile;
            _includeType = includeFileType;
        }


        /// <summary>
        /// The type here is the dependent file's, so the include file's type stays at the enum
        /// default.
        /// </summary>
        public DependencyIncludeFile(string includeFile, string dependentUponContentFile, DependencyFileType dependencyFileType)
        {
            _fileName = includeFile;
            _dependentFileName = dependentUponContentFile;
            _dependentFileType = dependencyFileType;
        }

        public DependencyIncludeFile(string includeFile, DependencyFileType includeFileType, string dependentUponContentFile, DependencyFileType dependencyFileType)
        {
            _fileName = includeFile;
            _includeType = includeFileType;
            _dependentFileName = dependentUponContentFile;
            _dependentFileType = dependencyFileType;
        }

        public string IncludeFileName { get { return _fileName; } }

        public DependencyFileType IncludeFileType { get { return _includeType; } }

        public string DependentUponFileName { get { return _dependentFileName; } }

        public DependencyFileType DependencyFileType { get { return _dependentFileType; } }
    }
}
