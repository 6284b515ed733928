/*
 * Keeps solution-wide settings over a collection of project settings, reads them from and writes
 * them to an XML configuration file, and raises change notifications for a bound UI. Load reads
 * the version first; files older than 5.0 are handed to an upgrade routine, and newer ones have
 * their solution fields read, their name and location corrected from the file's own path, and each
 * child of the projects node turned into a ProjectSettings. Save writes the same element layout to
 * SolutionFileName, passing the open writer to each project so it writes its own element. Setting
 * SolutionLocation pushes the folder into every current project and its linked projects. Dispose
 * saves only when every project's output paths pass validation.
 */
using ValtaTo.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml;

namespace ValtaTo.Common
{
    public sealed class SolutionSettings : INotifyPropertyChanged, IDisposable, ISolutionSettings, IProjectSettingParent
    {
        public SolutionSettings(License ctLicense, Enums.Environment environment)
        {
            _license = ctLicense;
            _environment = environment;
            _projects = new ObservableCollection<IProjectSettings>();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler OnSelectedProjectChanged;

        /// <summary>
        /// Saving is skipped at the first project whose output paths fail validation. Any
        /// exception, including one from Save, is swallowed, so disposing never throws.
        /// </summary>
        public void Dispose()
        {
            string msg = "";
            try
            {
                foreach (var project in _projects)
                {
                    if (!project.ValidateOutputFilePaths(ref msg)) { return; }
                }
                Save();
            }
            catch { }
        }

        /// <summary>
        /// Writes the elements in the same nesting that Load reads back: configuration, then
        /// version and solution, then the solution fields and projects.
        /// </summary>
        public void Save()
        {
            try
            {
                using (XmlTextWriter writer = new XmlTextWriter(SolutionFileName, System.Text.Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    // write the header           
                    writer.WriteStartDocument();
                    writer.WriteStartElement("configuration");
                    writer.WriteElementString("version", _configurationVersion);
                    writer.WriteStartElement("solution");
                    writer.WriteElementString("solutionname", SolutionName);
                    writer.WriteElementString("solutionlocation", SolutionLocation);
                    // bool.ToString gives "True" or "False", which Load compares against
                    // bool.TrueString, so the flags survive a round trip.
                    writer.WriteElementString("buildsolution", BuildSolution.ToString());
                    writer.WriteElementString("refreshservices", RefreshServices.ToString());

                    writer.WriteStartElement("projects");
                    foreach (var project in _projects)
                    {
                        // Each project writes its own element into the shared writer, inside the
                        // projects element that was opened above.
                        project.Save(writer);
                    }
                    // These closes must stay in order: projects first, then solution, then
                    // configuration.
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();
                }
            }
            catch (UnauthorizedAccessException) { }
            catch { throw; }
        }

        public void Load(string configurationFile, bool forceUpgrade)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(configurationFile);
                _loadedFile = configurationFile;

                XmlNode xmlNode = doc.SelectSingleNode("configuration/version");
                // The version is parsed with en-US culture so that "5.0" reads correctly on
                // machines whose decimal separator is a comma.
                decimal version = Decimal.Parse(xmlNode.InnerText, CultureInfo.GetCultureInfo("en-US"));

                // For example, a file with version "4.9" is loaded wholly by the upgrade routine,
                // and none of the parsing below runs.
                if (version < new decimal(5.0))
                {
                    UtilitiesUpgrade.LoadFromOldSettingsFile49(this, _license, _environment, configurationFile);
                    return;
                }

				XmlNode solutionNode = doc.SelectSingleNode("configuration/solution/solutionname");
				if (solutionNode != null) { this.SolutionName = solutionNode.InnerText; }
				
				solutionNode					= doc.SelectSingleNode("configuration/solution/solutionlocation");
				if (solutionNode != null) { this.SolutionLocation = solutionNode.InnerText; }

				// The file's real folder and name take precedence over the stored values, so a
				// moved or renamed file loads under its current location. Because the comparison
				// is case-insensitive, values that differ only in case are kept as stored.
				FileInfo info = new FileInfo(configurationFile);
                string folder = info.DirectoryName;
                if (folder.ToLower() != this.SolutionLocation.ToLower()) { this.SolutionLocation = folder; }
                
                // For example, "Shop.cdp" gives "Shop".
                string name = info.Name.Replace(info.Extension, "");
                if (name.ToLower() != SolutionName.ToLower()) { this.SolutionName = name; }

                solutionNode					= doc.SelectSingleNode("configuration/solution/buildsolution");
				// Only the exact text "True" sets a flag; any other text, such as "true", sets it
				// to false.
				if (solutionNode != null) { this.BuildSolution = solutionNode.InnerText == bool.TrueString; }

				solutionNode					= doc.SelectSingleNode("configuration/solution/refreshservices");
				if (solutionNode != null) { this.RefreshServices = solutionNode.InnerText == bool.TrueString; }

                XmlNode projectNode = doc.SelectSingleNode("configuration/solution/projects");
                
                // The collection is not cleared first, so loading into an instance that already
                // has projects appends to it. Each project gets the already-corrected
                // SolutionLocation through its own Load call, because the SolutionLocation setter
                // only reaches projects that already exist.
                foreach (XmlNode node in projectNode)
                {
                    var ps = new ProjectSettings(this, _license, this.Environment);
                    ps.Load(this.SolutionLocation, node);
                    this.Projects.Add(ps);
                }
            }
            catch { throw; }
        }

        public Enums.Environment Environment
        {
            get { return _environment; }
        }

        public bool IsVisualStudioEnvironment
        {
            get
            {
                // Only the six listed environment values count; any other value gives false.
                return _environment == Enums.Environment.VisualStudio2010 || _environment == Enums.Environment.VisualStudio2012 || _environment == Enums.Environment.VisualStudio2013 || _environment == Enums.Environment.VisualStudio2014 || _environment == Enums.Environment.VisualStudio2015 || _environment == Enums.Environment.VisualStudio2017;
            }
        }

        public string SolutionName
        {
            get { return _solutionName; }
            set 
            { 
                _solutionName = value;
                if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("SolutionName")); }
            }
        }

        public string SolutionLocation
        {
            get { return _solutionLocation; }
            // Changing the location also resets each project's root folder and the root folder of
            // each of its linked projects, so all of them move together.
            set 
            { 
                _solutionLocation = value;
                foreach (var project in this.Projects) 
                { 
                    project.ProjectRootFolder = value; 
                    foreach(ILinkedProjectSettings linkedProject in project.GeneralSettings.LinkedProjects)
                    {
                        linkedProject.ProjectRootFolder = _solutionLocation;
                    }
                }
                if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("SolutionLocation")); }
            }
        }

        public string SolutionFileName
        {
            get
            {
                // Builds location, a backslash separator, then name plus ".cdp". For example,
                // location "C:\Sln" and name "Shop" give "C:\Sln\Shop.cdp".
                string filename = _solutionLocation;
                if (!string.IsNullOrEmpty(_solutionLocation)) { filename += "\\"; }
                if (!string.IsNullOrEmpty(_solutionName)) { filename += _solutionName + ".cdp"; }
                return filename;
            }
        }

        public bool CanDeleteProject
        {
            // A solution must keep at least one project, and DeleteProjectSettings relies on this
            // check.
            get { return this.Projects.Count > 1; }
        }

        public IProjectSettings SelectedProject
        {
            get 
            { 
                return _selectedProject; 
            }
            // Raises PropertyChanged and then OnSelectedProjectChanged, which passes null event
            // args.
            set 
            { 
                _selectedProject = value;
                if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedProject")); }
                if (this.OnSelectedProjectChanged != null) { this.OnSelectedProjectChanged(this, null); }
            }
        }

        public ObservableCollection<IProjectSettings> Projects
        {
            get { return _projects; }
        }

        public bool BuildSolution
        {
            get { return _buildActions; }
            set 
            { 
                _buildActions = value;
                if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("BuildSolution")); }
            }    
        }

        public bool RefreshServices
        {
            get 
            { 
                // The stored flag only takes effect when BuildSolution is on and some project
                // links a Wcf project. For example, a stored true with BuildSolution off reads as
                // false, and because Save writes this getter, the stored true is saved as False.
                if (_refreshServices)
                {
                    return (BuildSolution && _projects.Any(p => p.GeneralSettings.HasLinkedProjectOfType(LinkedProjectType.Wcf)));                    
                }
                return false;
            }
            set 
            { 
                _refreshServices = value; 
                if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("RefreshServices")); }
            }
        }

        public string DefaultFolder
        {
            get { return this.SolutionLocation; }
        }

        public string LicenseDisplay
        {
            get { return _license.LicenseDisplay; }
        }

        public bool IsNonTrialLicense
        {
            // A license counts as trial whenever it is neither standard nor professional.
            get { return this.IsStandardLicense || this.IsProfessionalLicense; }
        }

        public bool IsTrialLicense
        {
            get { return !this.IsNonTrialLicense; }
        }

        public bool IsStandardLicense
        {
            get { return _license.IsStandard; }
        }

        public bool IsProfessionalLicense
        {
            get { return _license.IsProfessional; }
        }

        public License Licence
        {
            get { return _license; }
        }

        /// <summary>
        /// msg is reset, and the first project that fails stops the loop, leaving that project's
        /// message in msg.
        /// </summary>
        public bool ValidateOutputFilePaths(ref string msg)
        {
            msg = "";
            foreach (var project in _projects)
            {
                if (!project.ValidateOutputFilePaths(ref msg)) { return false; }
            }
            return true;
        }

        public void DeleteProjectSettings(IProjectSettings project)
        {
            if (!CanDeleteProject) { return; }

            // The selection moves to the first remaining project before removal, so it never
            // points at a removed item. The setter already raises SelectedProject, so that
            // notification fires twice.
            if (_selectedProject == project)
            {
                this.SelectedProject = (from p in this.Projects
                                        where p != project
                                        select p).First();
                if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedProject")); }
            }

            // Projects and CanDeleteProject notifications are raised after removal even if the
            // project was not in the collection.
            this.Projects.Remove(project);

            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("Projects"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("CanDeleteProject"));
            }
        }

        /// <summary>
        /// Reports whether a file's version is older than _configurationVersion. A missing version
        /// node throws. An older file with more than one datasource under configuration/project
        /// also throws rather than returning, so a true result means the file can be upgraded
        /// automatically.
        /// </summary>
        public bool ProjectUpgradeRequired(string configurationFile)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(configurationFile);

                XmlNode xmlNode = doc.SelectSingleNode("configuration/version");
                if (xmlNode == null) { throw new Exception(configurationFile + " is an invalid version of CodeTrigger config file and cannot be loaded"); }
                
                // For example, a file with version "4.9" against "5.0" takes this branch, while a
                // file with version "5.0" returns false.
                if (xmlNode != null && Decimal.Parse(xmlNode.InnerText, CultureInfo.GetCultureInfo("en-US")) < Decimal.Parse(_configurationVersion, CultureInfo.GetCultureInfo("en-US")))
                {
                    XmlNode projectDataSourceNode = doc.SelectSingleNode("configuration/project/datasources");
                    if( projectDataSourceNode.ChildNodes.Count > 1 ) 
                    { 
                        throw new Exception(configurationFile + " is an old version of CodeTrigger config file and has a project containing more than one datasource therefore cannot be automatically upgraded. Consider removing all but one datasource from the old CodeTigger project before attempting migration, or contact support."); 
                    }
                    return true;
                }
                return false;
            }
            catch { throw; }
        }

        /// <summary>
        /// Passes the license change on to each project so each can refresh its own
        /// license-dependent state.
        /// </summary>
        public void LicenseUpdated()
        {
            foreach (IProjectSettings prj in _projects)
            {
                prj.LicenseUpdated();
            }
        }

        /// <summary>
        /// Save writes this value as the version, and ProjectUpgradeRequired compares file versions
        /// against it.
        /// </summary>
        private string _configurationVersion = "5.0";
        private string _solutionName;
        private string _solutionLocation;
        private bool _buildActions;
        private bool _refreshServices;
        private License _license;
        private IProjectSettings _selectedProject;
        private ObservableCollection<IProjectSettings> _projects;
        private Enums.Environment _environment;
        private string _loadedFile = "";
    }
}
