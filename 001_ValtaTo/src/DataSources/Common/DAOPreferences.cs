/*
 * Holds the settings for generating data access classes and SQL scripts: names, prefixes, output
 * paths and SQL options. Most setters trim string values and raise PropertyChanged, and some also
 * raise it for computed properties that depend on them, so bound views refresh. Output paths are
 * stored in root-relative "~\" form, and the *Local properties resolve them against the project
 * root folder. The SPInlineSql setter switches off options that conflict with inline SQL.
 * ValidateOutputFilePaths checks the settings before generation and may create the scripts folder.
 */
using System;
using System.ComponentModel;
using ValtaTo.Interfaces;
using System.IO;

namespace ValtaTo.DataSources.Common
{
    public sealed class DAOPreferences : INotifyPropertyChanged, IDAOPreferences
    {
        #region Fields & Properties

        private bool _inlineSql = false;
        private bool _autoScriptDatabase = false;
        private bool _includeNoCount = false;
        private bool _includeDropIfExists = true;
        private bool _prefixParameters = false;
        /// <summary>
        /// This is the backing delegate for the custom PropertyChanged accessors. Every setter
        /// checks it for null before raising, because it stays null until someone subscribes.
        /// </summary>
        private event PropertyChangedEventHandler _prefChanged;
        private bool _interfaceOnly = false;
        private bool _implementationOnly = false;
        private bool _isScriptableEnvironment = true;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _prefChanged += value; }
            remove { _prefChanged -= value; }
        }

        /// <summary>
        /// Determines whether to include the data access class into generation
        /// </summary>
        private bool _enabled = true;
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                // The event is raised on every assignment, even when the value is unchanged;
                // SPInlineSql is the only setter that skips unchanged values.
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("Enabled"));
                }
            }
        }

        /// <summary>
        /// Determines whether to include data access interface into generation
        /// </summary>
        private bool _interfaceScope = true;
        public bool InterfaceScope
        {
            get
            {
                return _interfaceScope;
            }
            set
            {
                _interfaceScope = value;
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("InterfaceScope"));
                }
            }
        }

        /// <summary>
        /// Determines whether to include data access implementation into generation
        /// </summary>
        private bool _implementationScope = true;
        public bool ImplementationScope
        {
            get
            {
                return _implementationScope;
            }
            set
            {
                _implementationScope = value;
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("ImplementationScope"));
                }
            }
        }

        /// <summary>
        /// Determines whether to include both interface and implementation
        /// </summary>
        public bool NormalScope
        {
            get
            {
                // This is true only when all three flags are true. For example, with Enabled=true,
                // InterfaceScope=true and ImplementationScope=false, it reads false.
                return this.ImplementationScope && this.InterfaceScope && this.Enabled;
            }
            set
            {
                // Assigning false does nothing, so this property can switch all three flags on but
                // never off. Each of those assignments raises its own notification.
                if (value)
                {
                    this.ImplementationScope = true;
                    this.InterfaceScope = true;
                    this.Enabled = true;
                }
            }
        }

        private bool InterfaceOnly
        {
            get { return _interfaceOnly; }
            set { _interfaceOnly = value; }
        }

        private bool ImplementationOnly
        {
            get { return _implementationOnly; }
            set { _implementationOnly = value; }
        }

        /// <summary>
        /// The default is a comma-separated list. The setter stores it as given, without trimming
        /// or splitting.
        /// </summary>
        private string _tblPrefixesToIgnore = "Tbl, Vw";
        public string TblPrefixesToIgnore
        {
            get
            {
                return _tblPrefixesToIgnore;
            }
            set
            {
                _tblPrefixesToIgnore = value;
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("TblPrefixesToIgnore"));
                }
            }
        }

        private string _classPrefix = "DAO";
        /// <summary>
        /// The prefix attached to generated data table access class
        /// e.g. Order => DAOOrder
        /// </summary>
        public string ClassPrefix
        {
            get
            {
                return _classPrefix;
            }
            set
            {
                _classPrefix = value;
                // Null or empty is stored as given; other values are trimmed, so "  DAO " becomes
                // "DAO". A value of only spaces trims to "", which ValidateOutputFilePaths
                // rejects.
                if (!String.IsNullOrEmpty(_classPrefix))
                {
                    _classPrefix = _classPrefix.Trim();
                }
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("ClassPrefix"));
                }
            }
        }

        private string _classNamespace = "DataObjects";
        /// <summary>
        /// The namespace portion of the DAO class name: namespace + ClassPrefix + CamelCaseProcName
        /// e.g. MyApp + DAO + OrderEntry => MyApp.DAOOrderEntry
        /// </summary>
        public string ClassNamespace
        {
            get
            {
                return _classNamespace;
            }
            set
            {
                _classNamespace = value;
                if (!String.IsNullOrEmpty(_classNamespace))
                {
                    _classNamespace = _classNamespace.Trim();
                }
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("ClassNamespace"));
                }
            }
        }

        private string _classOutputFolder = "";
        /// <summary>
        /// The output class path where the DAO classes are generatred
        /// </summary>
        public string ClassOutputFolder
        {
            get
            {
                return _classOutputFolder;
            }
            set
            {
                // Unlike most setters here, this one and InterfaceOutputFolder's raise no
                // PropertyChanged.
                _classOutputFolder = value;
                if (!String.IsNullOrEmpty(_classOutputFolder))
                {
                    _classOutputFolder = _classOutputFolder.Trim();
                }
            }
        }

        private string _interfaceOutputFolder = "";
        /// <summary>
        /// The output class path where the DAO interfaces are generatred
        /// </summary>
        public string InterfaceOutputFolder
        {
            get
            {
                return _interfaceOutputFolder;
            }
            set
            {
                _interfaceOutputFolder = value;
                if (!String.IsNullOrEmpty(_interfaceOutputFolder))
                {
                    _interfaceOutputFolder = _interfaceOutputFolder.Trim();
                }
            }
        }

        public string ImplementationFolder
        {
            get
            {
                // Example: root C:\proj, ClassOutputFilePath "~\Data" and ClassOutputFolder "Impl"
                // give "\Impl", then C:\proj\Data\Impl, then C:\proj\Data\Impl\. An empty folder
                // gives C:\proj\Data\.
                string path = this.ClassOutputFolder;
                if (!String.IsNullOrEmpty(path) && !path.StartsWith("\\"))
                {
                    path = "\\" + path;
                }
                path = this.ClassOutputFilePathLocal + path;
                if (!String.IsNullOrEmpty(path) && !path.EndsWith("\\"))
                {
                    path += "\\";
                }
                return path;
            }
        }

        public string InterfaceFolder
        {
            get
            {
                // Interface output goes under the class output path, not a separate root, and is
                // built with the same separator rules as ImplementationFolder.
                string path = this.InterfaceOutputFolder;
                if (!String.IsNullOrEmpty(path) && !path.StartsWith("\\"))
                {
                    path = "\\" + path;
                }
                path = this.ClassOutputFilePathLocal + path;
                if (!String.IsNullOrEmpty(path) && !path.EndsWith("\\"))
                {
                    path += "\\";
                }
                return path;
            }
        }

        private string _projectRootFolder = "";
        /// <summary>
        /// The project root folder
        /// </summary>
        public string ProjectRootFolder
        {
            get
            {
                return _projectRootFolder;
            }
            set
            {
                _projectRootFolder = value;
                if (!String.IsNullOrEmpty(_projectRootFolder))
                {
                    _projectRootFolder = _projectRootFolder.Trim();
                }
                if (_prefChanged != null)
                {
                    // These notifications cover the properties computed from the root folder,
                    // which change even though they have no setters of their own.
                    _prefChanged(this, new PropertyChangedEventArgs("ProjectRootFolder"));
                    _prefChanged(this, new PropertyChangedEventArgs("ClassOutputFilePathLocal"));
                    _prefChanged(this, new PropertyChangedEventArgs("ProjectFileNameLocal"));
                    _prefChanged(this, new PropertyChangedEventArgs("SPOutputFilePath"));
                    _prefChanged(this, new PropertyChangedEventArgs("SPOutputFilePathLocal"));
                }
            }
        }

        private string _classOutputFilePath = "";
        /// <summary>
        /// The output file path where the DAO output .cs files are stored
        /// </summary>
        public string ClassOutputFilePath
        {
            get
            {
                return _classOutputFilePath;
            }
            set
            {
                _classOutputFilePath = value;
                if (!String.IsNullOrEmpty(_classOutputFilePath))
                {
                    _classOutputFilePath = _classOutputFilePath.Trim();
                }
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("ClassOutputFilePath"));
                    _prefChanged(this, new PropertyChangedEventArgs("ClassOutputFilePathLocal"));
                    _prefChanged(this, new PropertyChangedEventArgs("ProjectFileNameLocal"));
                    _prefChanged(this, new PropertyChangedEventArgs("SPOutputFilePath"));
                    _prefChanged(this, new PropertyChangedEventArgs("SPOutputFilePathLocal"));
                }
            }
        }

        public string ClassOutputFilePathLocal
        {
            get
            {
                // The leading "~" and backslashes are stripped, the root is prefixed, and
                // Uri.LocalPath normalizes the result, so "~\Data" with root C:\proj gives
                // C:\proj\Data. ClassOutputFilePath must not be null, and the root must be
                // absolute for the Uri constructor to accept it.
                return new Uri(Path.Combine(new string[] { this._projectRootFolder + @"\" + this.ClassOutputFilePath.TrimStart('~', '\\') })).LocalPath;
            }
        }

        private string _projectFileName = "";
        /// <summary>
        /// The project file name, relative to the project root
        /// </summary>
        public string ProjectFileName
        {
            get
            {
                return _projectFileName;
            }
            set
            {
                _projectFileName = value;
                if (!String.IsNullOrEmpty(_projectFileName))
                {
                    _projectFileName = _projectFileName.Trim();
                }
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("ProjectFileName"));
                    _prefChanged(this, new PropertyChangedEventArgs("ProjectFileNameLocal"));
                }
            }
        }

        public string ProjectFileNameLocal
        {
            get
            {
                // This uses the same resolution as ClassOutputFilePathLocal, so "~\App.csproj"
                // with root C:\proj gives C:\proj\App.csproj.
                return new Uri(Path.Combine(new string[] { this._projectRootFolder + @"\" + this.ProjectFileName.TrimStart('~', '\\') })).LocalPath;
            }
        }

        private string _spPrefix = "";
        /// <summary>
        /// The prefix attached to stored procedure names
        /// </summary>
        public string SPPrefix
        {
            get
            {
                return _spPrefix;
            }
            set
            {
                // Unlike the name settings, the prefix is stored without trimming.
                _spPrefix = value;
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("SPPrefix"));
                }
            }
        }

        private bool _spReturnErrorCode = false;
        public bool SPReturnErrorCode
        {
            get
            {
                return _spReturnErrorCode;
            }
            set
            {
                _spReturnErrorCode = value;
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("SPReturnErrorCode"));
                }
            }
        }

        public bool SPPrefixParameters
        {
            get
            {
                return _prefixParameters;
            }
            set
            {
                _prefixParameters = value;
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("SPPrefixParameters"));
                }
            }
        }

        public bool SPIncludeDropIfExists
        {
            get
            {
                return _includeDropIfExists;
            }
            set
            {
                _includeDropIfExists = value;
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("SPIncludeDropIfExists"));
                }
            }
        }

        public bool SPIncludeNoCount
        {
            get
            {
                return _includeNoCount;
            }
            set
            {
                _includeNoCount = value;
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("SPIncludeNoCount"));
                }
            }
        }

        public string SPOutputFilePath
        {
            get
            {
                // The scripts path always comes from ClassOutputFilePath, so "~\Data" gives
                // "~\Data\Scripts", and the setter below discards assignments.
                return this.ClassOutputFilePath + @"\Scripts";
            }
            set { 
            }
        }

        public string SPOutputFilePathLocal
        {
            get
            {
                // Example: with root C:\proj and "~\Data", this gives C:\proj\Data\Scripts, which
                // ValidateOutputFilePaths creates if it is missing.
                return this.ClassOutputFilePathLocal + @"\Scripts";
            }
            set
            { 
            }
        }

        public bool SPAutoScriptDatabase
        {
            get
            {
                // The stored flag is kept but is hidden while scripting isn't valid. For example,
                // with _autoScriptDatabase=true and SPInlineSql=true, this reads false.
                return _autoScriptDatabase && this.IsScriptingOptionValid;
            }
            set
            {
                _autoScriptDatabase = value;
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("SPAutoScriptDatabase"));
                }
            }
        }

        /// <summary>
        /// Inline Sql for data access, as opposed to stored procedures
        /// </summary>
        public bool SPInlineSql
        {
            get { return _inlineSql; }
            set
            {
                // Returning early on an unchanged value avoids repeated notifications and a second
                // run of the cascade below.
                if (value == _inlineSql) return;
                _inlineSql = value;
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("SPInlineSql"));
                    _prefChanged(this, new PropertyChangedEventArgs("IsScriptingOptionValid"));
                }
                // Turning inline SQL on clears auto scripting and drop-if-exists through their
                // setters, so each raises its own notification. Turning inline SQL off doesn't
                // restore them.
                if (_inlineSql && _autoScriptDatabase)
                {
                    this.SPAutoScriptDatabase = false;
                }
                if (_inlineSql && _includeDropIfExists)
                {
                    this.SPIncludeDropIfExists = false;
                }
            }
        }

        public bool IsScriptableEnvironment
        {
            // This property is write-only. It raises notifications for the two getters that read
            // _isScriptableEnvironment.
            set
            {
                _isScriptableEnvironment = value;
                if (_prefChanged != null)
                {
                    _prefChanged(this, new PropertyChangedEventArgs("SPAutoScriptDatabase"));
                    _prefChanged(this, new PropertyChangedEventArgs("IsScriptingOptionValid"));
                }
            }
        }

        /// <summary>
        /// Whether the Sql option is valid e.g. scripting is only valid when using stored procedures
        /// </summary>
        public bool IsScriptingOptionValid
        {
            get
            {
                return _isScriptableEnvironment && !this.SPInlineSql;
            }
        }
        #endregion

        public DAOPreferences(string rootFolder)
        {
            // The root is stored raw, without the trimming or notifications that the
            // ProjectRootFolder setter applies.
            _projectRootFolder = rootFolder;
        }

        /// <summary>
        /// A disabled generator passes with no checks. Otherwise the checks run in order, the first
        /// failure sets errMsg and returns false, and errMsg is left untouched on success.
        /// Resolving the local paths can throw for an invalid root.
        /// </summary>
        public bool ValidateOutputFilePaths(ref string errMsg) 
        {
            if (!this.Enabled) 
            {
                return true;
            }
            if (String.IsNullOrEmpty(this.ClassNamespace))
            {
                errMsg = "Please enter valid data layer namespace";
                return false;
            }
            if (String.IsNullOrEmpty(this.ClassPrefix))
            {
                errMsg = "Please enter valid data layer class prefix";
                return false;
            }
            if (String.IsNullOrEmpty(this.ClassOutputFilePath))
            {
                errMsg = "Please enter valid class output file path";
                return false;
            }
            if (String.IsNullOrEmpty(this.SPOutputFilePath))
            {
                errMsg = "Please enter valid script output file path";
                return false;
            }
            // The class output folder must already exist; unlike the scripts folder, it is never
            // created here.
            DirectoryInfo classDir = new DirectoryInfo(this.ClassOutputFilePathLocal);
            if (!classDir.Exists)
            {
                errMsg = "Invalid file path: " + this.ClassOutputFilePathLocal;
                return false;
            }
            DirectoryInfo spDir = new DirectoryInfo(this.SPOutputFilePathLocal);
            if (!spDir.Exists)
            {
                // A missing scripts folder is created here, so a passing validation can leave a
                // new directory on disk. A failure, such as a permission error, is reported with
                // the exception's message.
                try
                {
                    spDir.Create();
                }
                catch (Exception ex)
                {
                    errMsg = "Invalid file path: " + this.SPOutputFilePathLocal + " - " + ex.Message;
                    return false;
                }
            }
            return true;
        }
    }
}
