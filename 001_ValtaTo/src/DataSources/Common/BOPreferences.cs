/*
 * Holds the settings for generating business-object classes and interfaces: on/off switches, a
 * class prefix and namespace, and output paths that are relative to a project root given at
 * construction. Relative settings are resolved when read. ClassOutputFilePathLocal and
 * ProjectFileNameLocal join the root with the stored path. ImplementationFolder and
 * InterfaceFolder then append their subfolders to the class output path, using backslash
 * separators. The root and output-path setters also raise PropertyChanged for the derived local
 * properties. ValidateOutputFilePaths checks the settings only while Enabled is true.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace ValtaTo.DataSources.Common
{
    #region Business Objects Preferences
    public sealed class BOPreferences : INotifyPropertyChanged
    {
        #region Variables
        /// <summary>
        /// Only some setters raise this event; IncludeWcfAttributes, ClassPrefix, ClassNamespace,
        /// both folder setters and ProjectFileName change their fields without notifying listeners.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Defaults to true, so ValidateOutputFilePaths runs its checks unless generation is
        /// switched off.
        /// </summary>
        private bool _enabled = true;
        private bool _interfaceScope = true;
        private bool _implementationScope = true;
        private bool _wcfAttributes = false;
        private string _classPrefix = "BO";
        private string _classNamespace = "BusinessObjects";
        private string _classOutputFolder = "";
        private string _interfaceOutputFolder = "";
        private string _classOutputFilePath = "";
        private string _projectFileName = "";

        /// <summary>
        /// Base for every resolved path; it is set by the constructor as given, and trimmed only
        /// when set through ProjectRootFolder.
        /// </summary>
        private string _projectRootFolder = "";
        #endregion

        #region Constructors
        public BOPreferences(string rootFolder)
        {
            _projectRootFolder = rootFolder;
        }
        #endregion Constructors

        #region Public properties
        public bool Enabled
        {
            set { _enabled = value; if (PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Enabled")); }
            get { return _enabled; }
        }
        public bool InterfaceScope
        {
            set { _interfaceScope = value; if (PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("InterfaceScope")); }
            get { return _interfaceScope; }
        }
        public bool ImplementationScope
        {
            set { _implementationScope = value; if (PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("ImplementationScope")); }
            get { return _implementationScope; }
        }
        public bool IncludeWcfAttributes
        {
            set { _wcfAttributes = value; }
            get { return _wcfAttributes; }
        }
        public string ClassPrefix
        {
            set { _classPrefix = value; }
            get { return _classPrefix; }
        }
        public string ClassNamespace
        {
            // Trimming applies only to non-empty values, so null or empty is stored as is, and
            // ValidateOutputFilePaths then reports the namespace as missing.
            set { _classNamespace = value; if (!String.IsNullOrEmpty(_classNamespace)) _classNamespace = _classNamespace.Trim(); }
            get { return _classNamespace; }
        }
        public string ClassOutputFolder
        {
            set { _classOutputFolder = value; if (!String.IsNullOrEmpty(_classOutputFolder)) _classOutputFolder = _classOutputFolder.Trim(); }
            get { return _classOutputFolder; }
        }
        public string InterfaceOutputFolder
        {
            set { _interfaceOutputFolder = value; if (!String.IsNullOrEmpty(_interfaceOutputFolder)) _interfaceOutputFolder = _interfaceOutputFolder.Trim(); }
            get { return _interfaceOutputFolder; }
        }
        public string ImplementationFolder
        {
            get
            {
                string tmpPath = ClassOutputFolder;
                // Example: ClassOutputFolder "BO" with ClassOutputFilePathLocal "C:\Proj\Out"
                // becomes "\BO", then "C:\Proj\Out\BO", then "C:\Proj\Out\BO\". An empty
                // ClassOutputFolder yields "C:\Proj\Out\".
                if (!String.IsNullOrEmpty(tmpPath) && !tmpPath.StartsWith("\\")) tmpPath = "\\" + tmpPath;
                tmpPath = this.ClassOutputFilePathLocal + tmpPath;
                if (!String.IsNullOrEmpty(tmpPath) && !tmpPath.EndsWith("\\")) tmpPath = tmpPath + "\\";

                return tmpPath;
            }
        }

        public string InterfaceFolder
        {
            get
            {
                string tmpPath = InterfaceOutputFolder;
                // Resolved the same way as ImplementationFolder but from InterfaceOutputFolder, so
                // both subfolders sit under the same class output path.
                if (!String.IsNullOrEmpty(tmpPath) && !tmpPath.StartsWith("\\")) tmpPath = "\\" + tmpPath;
                tmpPath = this.ClassOutputFilePathLocal + tmpPath;
                if (!String.IsNullOrEmpty(tmpPath) && !tmpPath.EndsWith("\\")) tmpPath = tmpPath + "\\";

                return tmpPath;
            }
        }

        public string ProjectRootFolder
        {
            set
            {
                _projectRootFolder = value;
                if (!String.IsNullOrEmpty(_projectRootFolder)) _projectRootFolder = _projectRootFolder.Trim();
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ProjectRootFolder"));
                    // ClassOutputFilePathLocal and ProjectFileNameLocal are computed from the
                    // root, so notices for them are raised here too; listeners re-read those
                    // values instead of caching stale paths.
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ClassOutputFilePathLocal"));
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ProjectFileNameLocal"));
                }
            }
            get { return _projectRootFolder; }
        }

        public string ClassOutputFilePath
        {
            set
            {
                _classOutputFilePath = value; if (!String.IsNullOrEmpty(_classOutputFilePath)) _classOutputFilePath = _classOutputFilePath.Trim();
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ClassOutputFilePath"));
                    // The local path is derived from this field, so listeners are told it may have
                    // changed as well.
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ClassOutputFilePathLocal"));
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ProjectFileNameLocal"));
                }
            }
            get { return _classOutputFilePath; }
        }
        public string ClassOutputFilePathLocal
        {
            // Leading '~' and '\' characters are stripped so a setting like "~\Out" joins cleanly;
            // for example, root "C:\Proj" gives "C:\Proj\Out". Uri.LocalPath turns the joined
            // string back into a local file path.
            get { return new System.Uri(System.IO.Path.Combine(new[] { _projectRootFolder + "\\" + _classOutputFilePath.TrimStart(new char[] { '~', '\\' }) })).LocalPath; }
        }

        public string ProjectFileName
        {
            set
            {
                _projectFileName = value; if (!String.IsNullOrEmpty(_projectFileName)) _projectFileName = _projectFileName.Trim();
            }
            get { return _projectFileName; }
        }
        public string ProjectFileNameLocal
        {
            // Resolved like ClassOutputFilePathLocal, but from the project file name; for example,
            // root "C:\Proj" and "~\App.csproj" give "C:\Proj\App.csproj".
            get { return new System.Uri(System.IO.Path.Combine(new[] { _projectRootFolder + "\\" + _projectFileName.TrimStart(new char[] { '~', '\\' }) })).LocalPath; }
        }
        #endregion Public properties

        #region Validation methods
        /// <summary>
        /// Returns true and leaves errMsg unchanged when generation is disabled or every check
        /// passes. Otherwise it sets errMsg for the first failure and returns false. The checks run
        /// in order: namespace, then prefix, then whether the resolved class output directory
        /// exists on disk.
        /// </summary>
        public bool ValidateOutputFilePaths(ref string errMsg)
        {
            if (!Enabled)
            {
                return true;
            }

            if (String.IsNullOrEmpty(this.ClassNamespace))
            {
                errMsg = "Please enter valid business layer namespace";
                return false;
            }
            if (String.IsNullOrEmpty(this.ClassPrefix))
            {
                errMsg = "Please enter valid business layer class prefix";
                return false;
            }

            // Validate output file path (only local path is checked)
            DirectoryInfo classFilePath = new DirectoryInfo(this.ClassOutputFilePathLocal);
            if (!classFilePath.Exists)
            {
                errMsg = "Invalid file path: " + this.ClassOutputFilePathLocal;
                return false;
            }

            return true;
        }
        #endregion Validation methods
    }
    #endregion Business Objects Preferences
}
