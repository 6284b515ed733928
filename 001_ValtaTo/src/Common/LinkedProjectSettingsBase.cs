/*
 * Holds the output settings of one linked project and persists them to and from XML. The
 * constructor and LoadSettings both call Init, which resets the path fields and replaces the
 * attribute dictionary. LoadSettings then refills the settings through the property setters, so
 * listeners get PropertyChanged notifications for the loaded elements. Path properties hold text
 * relative to the root folder, and the ...Local properties join that text to the root to form full
 * paths, which ValidateOutputFilePaths checks on disk. Subclasses seed extra keys in the attribute
 * dictionary, which SaveSettings writes as child elements and LoadSettings reads back as strings.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;
using System.IO;

using System.Windows;

using ValtaTo.Common;

using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;

using ValtaTo.Interfaces;

namespace ValtaTo.Common
{
    /// <summary>
    /// Container for linked project output generation settings.
    /// </summary>
	public class LinkedProjectSettingsBase : INotifyPropertyChanged, ILinkedProjectSettings
    {	
        #region Private settings fields
        private LinkedProjectType fLinkedProjectType;
        private bool fGenerate;
        /// <summary>
        /// Init does not clear this, so a LoadSettings call without a dotnetversion element keeps
        /// the previous value.
        /// </summary>
        private string fDotNetVersion;
        /// <summary>
        /// Extra settings keyed by lower-case name; subclasses seed defaults, and after
        /// LoadSettings every value is the string read from XML.
        /// </summary>
        private Dictionary<string, object> fAdditionalAttributes;
        #endregion

        #region Events

        /// <summary>
        /// Event handler for when the generate flag changed.
        /// </summary>
        public event EventHandler OnGenerateCheckedChanged;

        /// <summary>
        /// Event handler for standard property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Paths start as empty strings, so the ...Local getters can call TrimStart before anything
        /// is loaded.
        /// </summary>
        private string fProjectNamespace = "";
        private string fProjectFolder = "";
        private string fProjectFileName = "";
        private string fProjectConfigFileName = "";
        private string fProjectDbConfigFileName = "";
        /// <summary>
        /// Init leaves this alone and SaveSettings never writes it, so it keeps the constructor
        /// value across LoadSettings.
        /// </summary>
        private string fProjectRootFolder = "";

        /// <summary>
        /// Assigns the root field directly, so the setter's trimming and notifications are skipped;
        /// no handler can be attached yet anyway.
        /// </summary>
        internal LinkedProjectSettingsBase(string projectRootFolder, LinkedProjectType type)
        {
            this.LinkedProjectType = type;
            this.fProjectRootFolder = projectRootFolder;

            Init();
        }

        #region Initialisation

        /// <summary>
        /// Assigns fields directly rather than through setters, so it raises no PropertyChanged or
        /// OnGenerateCheckedChanged events. Replacing the dictionary discards any keys a subclass
        /// added in its constructor.
        /// </summary>
        private void Init()
        {
            fGenerate = false;
            fProjectNamespace = "";
            fProjectFolder = "";
            fProjectFileName = "";
            fProjectConfigFileName = "";
            fProjectDbConfigFileName = "";
            
            fAdditionalAttributes = new Dictionary<string, object>();
        }

        #endregion

        #region Save / Load settings

        /// <summary>
        /// Saves the settings of the linked project instance.
        /// </summary>
        /// <param name="applicationConfiguration">XML text writer.</param>
        public virtual void SaveSettings(XmlTextWriter applicationConfiguration)
        {
            // Writes only child elements; the caller must open and close the enclosing element,
            // and LoadSettings expects that same element as its node. The type is written as the
            // enum name so Enum.Parse can read it back.
            applicationConfiguration.WriteElementString("linkedprojecttype", LinkedProjectType.ToString());
            applicationConfiguration.WriteStartElement("additionalattributes");
            // Keys are written lower-cased, matching how Attribute looks them up, and must be
            // valid XML element names; ToString is called on each value, so a null value throws.
            foreach (var item in fAdditionalAttributes.Keys)
            {
                applicationConfiguration.WriteElementString(item.ToLower(), fAdditionalAttributes[item].ToString());
            }
            applicationConfiguration.WriteEndElement();
            // bool.ToString gives "True" or "False", the exact text LoadSettings compares against.
            applicationConfiguration.WriteElementString("generate", Generate.ToString());
            applicationConfiguration.WriteElementString("projectnamespace", ProjectNamespace);
            applicationConfiguration.WriteElementString("projectfolder", ProjectFolder);
            applicationConfiguration.WriteElementString("projectfilename", ProjectFileName);
            applicationConfiguration.WriteElementString("projectconfigfilename", ProjectConfigFileName);
            applicationConfiguration.WriteElementString("projectdbconfigfilename", ProjectDbConfigFileName);
            applicationConfiguration.WriteElementString("dotnetversion", DotNetVersion);
        }

        /// <summary>
        /// Loads the settings of the linked project instance.
        /// </summary>
        /// <param name="node"></param>
        public virtual void LoadSettings(XmlNode node)
        {
            // Resets to defaults first, so elements missing from the XML leave empty paths rather
            // than earlier values; DotNetVersion is the exception, since Init does not touch it.
            Init();

            // The type element is required: if it is missing, typeNode is null and the next line
            // throws, and an unknown name makes Enum.Parse throw.
            XmlNode typeNode = node.SelectSingleNode("linkedprojecttype");
            LinkedProjectType = (LinkedProjectType)Enum.Parse(typeof(LinkedProjectType), typeNode.InnerText);

            XmlNode additionalAttributesNode = node.SelectSingleNode("additionalattributes");
            if (additionalAttributesNode != null)
            {
                foreach (XmlNode additionalAttributesChildNode in additionalAttributesNode.ChildNodes)
                {
                    // Element names become keys and inner text becomes string values; Add throws
                    // if the same element name appears twice.
                    fAdditionalAttributes.Add(additionalAttributesChildNode.Name, additionalAttributesChildNode.InnerText);
                }
            }

            XmlNode genNode = node.SelectSingleNode("generate");
            if (genNode != null)
            {
                // Only the exact text "True" yields true, so "true" or "1" load as false.
                // Assigning through the property raises the Generate notifications and
                // OnGenerateCheckedChanged.
                Generate = genNode.InnerText == true.ToString() ? true : false;
            }

            // Each remaining element is optional and goes through its setter, which trims the text
            // and raises PropertyChanged.
            XmlNode projectNamespaceNode = node.SelectSingleNode("projectnamespace");
            if (projectNamespaceNode != null)
            {
                ProjectNamespace = projectNamespaceNode.InnerText;
            }

            XmlNode folderNode = node.SelectSingleNode("projectfolder");
            if (folderNode != null)
            {
                ProjectFolder = folderNode.InnerText;
            }

            XmlNode filenameNode = node.SelectSingleNode("projectfilename");
            if (filenameNode != null)
            {
                ProjectFileName = filenameNode.InnerText;
            }

            XmlNode configNode = node.SelectSingleNode("projectconfigfilename");
            if (configNode != null)
            {
                ProjectConfigFileName = configNode.InnerText;
            }

            XmlNode dbConfigNode = node.SelectSingleNode("projectdbconfigfilename");
            if (dbConfigNode != null)
            {
                ProjectDbConfigFileName = dbConfigNode.InnerText;
            }

            XmlNode dotNetVersionNode = node.SelectSingleNode("dotnetversion");
            if (dotNetVersionNode != null)
            {
                DotNetVersion = dotNetVersionNode.InnerText;
            }
        }

        /// <summary>
        /// Returns true at once when generation is off; otherwise ProjectFolderLocal must exist as
        /// a directory, and, when requested, the project and config files must exist. errMsg is
        /// written only when false is returned, and the db config file is not checked here.
        /// </summary>
        public bool ValidateOutputFilePaths(bool includeProject, bool includeConfig, ref string errMsg)
        {

            if (!this.Generate)
            {
                return true;
            }

            // Any exception while building or probing the paths, such as a null path or text the
            // Uri constructor rejects, becomes a false result with a generic message.
            try
            {
                if (!String.IsNullOrEmpty(this.ProjectFolderLocal) && (new DirectoryInfo(this.ProjectFolderLocal).Exists))
                {
                    if (includeProject)
                    {
                        if (String.IsNullOrEmpty(this.ProjectFileName) || !new FileInfo(this.ProjectFileNameLocal).Exists)
                        {
                            errMsg = "Invalid " + this.ProjectNamespace + " Project file path. Have you created the Visual Studio project? Create the project on disk at the specified location.";
                            return false;
                        }
                    }
                    if (includeConfig)
                    {
                        if (String.IsNullOrEmpty(this.ProjectConfigFileName) || !new FileInfo(this.ProjectConfigFileNameLocal).Exists)
                        {
                            errMsg = "Invalid " + this.ProjectNamespace + " Project config file path. Have you added a config file to the Visual Studio project? Add the relevant config file to the project.";
                            return false;
                        }
                    }
                }
                else
                {
                    errMsg = "Invalid " + this.ProjectNamespace + " project output file path. Have you created the Visual Studio project? Create the project on disk at the specified location.";
                    return false;
                }
            }
            catch
            {
                errMsg = "Error occurred while validating " + this.ProjectNamespace + " file paths. Please check file paths given are valid.";
                return false;
            }


            return true;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Raises no PropertyChanged, unlike the other path and flag settings.
        /// </summary>
        public string DotNetVersion { get { return fDotNetVersion; } set { fDotNetVersion = value; } }

        /// <summary>
        /// Flag indicating whether this linked project should be generated.
        /// </summary>
        public virtual bool Generate
        {
            get
            {
                return fGenerate;
            }
            set
            {
                // Also announces ProjectFileNameRequired and ConfigFileNameRequired because their
                // getters depend on Generate; every event fires even when the value is unchanged.
                fGenerate = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Generate"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectFileNameRequired"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ConfigFileNameRequired"));
                    PropertyChanged(this, new PropertyChangedEventArgs("OperationsConfigurable"));
                }
                if (OnGenerateCheckedChanged != null)
                {
                    // Raised with null event args.
                    OnGenerateCheckedChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Root namespace of linked project.
        /// </summary>
        public virtual string ProjectNamespace
        {
            get
            {
                return fProjectNamespace;
            }
            set
            {
                // Null or empty values are stored as given; anything else loses leading and
                // trailing whitespace.
                fProjectNamespace = value;
                if (!String.IsNullOrEmpty(fProjectNamespace))
                {
                    fProjectNamespace = fProjectNamespace.Trim();
                }
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ProjectNamespace"));
            }
        }

        /// <summary>
        /// Project folder of linked project.
        /// </summary>
        public virtual string ProjectFolder
        {
            get
            {
                return fProjectFolder;
            }
            set
            {
                fProjectFolder = value;
                if (!String.IsNullOrEmpty(fProjectFolder))
                {
                    fProjectFolder = fProjectFolder.Trim();
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectFolder"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectFolderLocal"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectFileNameLocal"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectConfigFileNameLocal"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectDbConfigFileNameLocal"));
                }
            }
        }

        /// <summary>
        /// Root folder of linked project.
        /// </summary>
        public virtual string ProjectRootFolder
        {
            get
            {
                return fProjectRootFolder;
            }
            set
            {
                // Same trimming rule as the other path setters.
                fProjectRootFolder = value;
                if (!String.IsNullOrEmpty(fProjectRootFolder))
                {
                    fProjectRootFolder = fProjectRootFolder.Trim();
                }
                // Every ...Local property is built from the root folder, so all of them are
                // announced as changed.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectRootFolder"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectFolderLocal"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectFileNameLocal"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectConfigFileNameLocal"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectDbConfigFileNameLocal"));
                }
            }
        }

        public string ProjectFolderLocal
        {
            get 
            {
                // Strips leading '~' and '\' characters from the relative folder and joins it to
                // the root with one backslash. Example: root "C:\Src" and folder "~\Web" give
                // "C:\Src\Web".
                string[] locs = new string[1];
                locs[0] = this.fProjectRootFolder + "\\" + this.ProjectFolder.TrimStart('~', '\\');

                // Path.Combine with a single element returns it as is; the Uri round trip turns
                // the text into a local path and throws if it is not an absolute URI.
                return new System.Uri(Path.Combine(locs)).LocalPath;
            }
        }

        /// <summary>
        /// File name of project file of linked project.
        /// </summary>
        public virtual string ProjectFileName
        {
            get
            {
                return fProjectFileName;
            }
            set
            {
                fProjectFileName = value;
                if (!String.IsNullOrEmpty(fProjectFileName))
                {
                    fProjectFileName = fProjectFileName.Trim();
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectFileName"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectFileNameLocal"));
                }
            }
        }

        /// <summary>
        /// Resolved against the root folder, not ProjectFolder, so the stored file name must
        /// include the project folder part; a null file name makes TrimStart throw.
        /// </summary>
        public virtual string ProjectFileNameLocal 
        {
            get 
            {
                string[] locs = new string[1];
                locs[0] = this.fProjectRootFolder + "\\" + this.ProjectFileName.TrimStart('~', '\\');
                return new System.Uri(Path.Combine(locs)).LocalPath;
            }   
        }

        /// <summary>
        /// File name of config file of linked project.
        /// </summary>
        public virtual string ProjectConfigFileName
        {
            get
            {
                return fProjectConfigFileName;
            }
            set
            {
                fProjectConfigFileName = value;
                if (!String.IsNullOrEmpty(fProjectConfigFileName))
                {
                    fProjectConfigFileName = fProjectConfigFileName.Trim();
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectConfigFileName"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectConfigFileNameLocal"));
                }
            }
        }

        /// <summary>
        /// Built the same way as ProjectFileNameLocal, directly under the root folder.
        /// </summary>
        public virtual string ProjectConfigFileNameLocal
        {
            get
            {
                string[] locs = new string[1];
                locs[0] = this.fProjectRootFolder + "\\" + this.ProjectConfigFileName.TrimStart('~', '\\');
                return new System.Uri(Path.Combine(locs)).LocalPath;
            }
        }

        /// <summary>
        /// File name of db config file of linked project.
        /// </summary>
        public virtual string ProjectDbConfigFileName
        {
            get
            {
                return fProjectDbConfigFileName;
            }
            set
            {
                fProjectDbConfigFileName = value;
                if (!String.IsNullOrEmpty(fProjectDbConfigFileName))
                {
                    fProjectDbConfigFileName = fProjectDbConfigFileName.Trim();
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectDbConfigFileName"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ProjectDbConfigFileNameLocal"));
                }
            }
        }

        /// <summary>
        /// Built the same way as ProjectFileNameLocal, directly under the root folder.
        /// </summary>
        public virtual string ProjectDbConfigFileNameLocal
        {
            get
            {
                string[] locs = new string[1];
                locs[0] = this.fProjectRootFolder + "\\" + this.ProjectDbConfigFileName.TrimStart('~', '\\');
                return new System.Uri(Path.Combine(locs)).LocalPath;
            }
        }

        /// <summary>
        /// Kept apart from Generate; the public getter reports it only while Generate is true.
        /// Example: flag true and Generate false reads as false.
        /// </summary>
        private bool fProjectFileNameRequired = false;

        /// <summary>
        /// True if visual studio project file name is required.
        /// </summary>
        public bool ProjectFileNameRequired
        {
            get { return fProjectFileNameRequired && Generate; }
            set
            {
                fProjectFileNameRequired = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ProjectFileNameRequired"));
            }
        }

        /// <summary>
        /// Gated by Generate in the same way as fProjectFileNameRequired.
        /// </summary>
        private bool fProjectConfigFileNameRequired = false;

        /// <summary>
        /// True if config file name is required.
        /// </summary>
        public bool ConfigFileNameRequired
        {
            get { return fProjectConfigFileNameRequired && Generate; }
            set
            {
                fProjectConfigFileNameRequired = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ConfigFileNameRequired"));
            }
        }

        /// <summary>
        /// Changed without notification; LoadSettings overwrites it from the XML.
        /// </summary>
        public LinkedProjectType LinkedProjectType
        {
            get { return fLinkedProjectType; }
            set { fLinkedProjectType = value; }
        }


        /// <summary>
        /// Returns the live dictionary that SaveSettings writes; LoadSettings replaces it with a
        /// new instance, so a reference taken earlier stops reflecting the settings.
        /// </summary>
        public Dictionary<string, object> AdditionalAttributes
        {
            get { return fAdditionalAttributes; }
        }

        /// <summary>
        /// Lower-cases the key before lookup, so "MvcVersion" finds "mvcversion", but keys stored
        /// with upper-case letters are never found; a missing key returns null and a null key
        /// throws.
        /// </summary>
        public object Attribute(string key)
        {
            if (fAdditionalAttributes.ContainsKey(key.ToLower()))
            {
                return fAdditionalAttributes[key.ToLower()];
            }
            return null;
        }
        #endregion

    }
}
