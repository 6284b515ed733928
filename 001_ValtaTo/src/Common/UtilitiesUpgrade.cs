/*
 * Upgrades an older XML configuration file by reading it into a caller-supplied SolutionSettings
 * instead of returning a new object. Solution-level values (name, location, code language and two
 * build flags) are read first. The location is replaced by the folder holding the configuration
 * file whenever the two differ. Each child element of configuration/project/datasources then
 * becomes one ProjectSettings, whose general settings and linked-project entries all come from the
 * single shared generalsettings element. That project is appended to the solution, and a data
 * source controller chosen by the element name loads the child and has its paths and license flags
 * adjusted.
 */
using System;
using ValtaTo.CodeWriters;
using ValtaTo.DataSources;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;
using System.IO;
using System.Xml;

namespace ValtaTo.Common
{
    /// <summary>
    /// Holds no state; the loader and its path helper are static, so no instance is needed to use
    /// them.
    /// </summary>
    public sealed class UtilitiesUpgrade
    {

        #region Constructors

        public UtilitiesUpgrade() { }

        #endregion

        #region Methods

        /// <summary>
        /// Mutates solutionSettings in place: it sets SolutionName, SolutionLocation, BuildSolution
        /// and RefreshServices and appends one Projects entry per data source element. ctLicense
        /// and environment are only passed on to each new ProjectSettings. An exception thrown
        /// partway leaves the settings partly filled.
        /// </summary>
        public static void LoadFromOldSettingsFile49(SolutionSettings solutionSettings, License ctLicense, Enums.Environment environment, string configurationFile)
        {
            //loads old settings files (configuration files) for CodeTrigger 4.9+.  This method does NOT return a SolutionSettings object.
            //it loads into the provided SolutionSettings object (rather it is incompatible with the previous CTCode3 SolutionSettings object) 
            XmlDocument settingsXml = new XmlDocument();
            // XmlDocument.Load throws if the file is missing or is not well-formed XML, before any
            // setting has been touched.
            settingsXml.Load(configurationFile);

            //project setup
            XmlNode projNodeProjName = settingsXml.SelectSingleNode("configuration/project/projectname");
            // A missing optional element leaves the existing value on solutionSettings unchanged;
            // every optional node below uses the same null-check pattern.
            if (projNodeProjName != null)
            {
                solutionSettings.SolutionName = projNodeProjName.InnerText;
            }

            XmlNode projNodeProjLoc = settingsXml.SelectSingleNode("configuration/project/projectlocation");
            if (projNodeProjLoc != null)
            {
                solutionSettings.SolutionLocation = projNodeProjLoc.InnerText;
            }

            //check the root path against where the user just selected the config file
            FileInfo sourceConfigFile = new FileInfo(configurationFile);
            string sourceFolder = sourceConfigFile.DirectoryName;
            // The comparison ignores case, so "C:\Work\App" against "c:\work\app" keeps the stored
            // value, while a file opened from "D:\Copy" replaces it with "D:\Copy". This runs
            // before any RelativePath call, so every later path is made relative to the folder the
            // file actually sits in.
            if (sourceFolder.ToLower() != solutionSettings.SolutionLocation.ToLower())
            {
                solutionSettings.SolutionLocation = sourceFolder;
            }

            XmlNode projNodeLang = settingsXml.SelectSingleNode("configuration/project/codelanguage");
            // Unlike the elements above, codelanguage and generalsettings are required: if either
            // is absent, the following InnerText or SelectSingleNode call throws
            // NullReferenceException.
            string codeLanguage = projNodeLang.InnerText;

            //project GENERAL SETTINGS
            XmlNode projNodeGenSettings = settingsXml.SelectSingleNode("configuration/project/generalsettings");

            //changes how ty, vs.net solution files will be generated
            XmlNode tmpProjNode = projNodeGenSettings.SelectSingleNode("buildsolution");
            if (tmpProjNode != null)
            {
                // Booleans are read by ordinal comparison with true.ToString(), which is "True".
                // So "True" gives true, while "true", "1" or "TRUE" all give false; the same rule
                // applies to every flag in this method.
                solutionSettings.BuildSolution = tmpProjNode.InnerText == true.ToString();
            }

            tmpProjNode = projNodeGenSettings.SelectSingleNode("refreshservices");
            if (tmpProjNode != null)
            {
                solutionSettings.RefreshServices = tmpProjNode.InnerText == true.ToString();
            }

            //first lets look for any data sources
            XmlNode dsNode = settingsXml.SelectSingleNode("configuration/project/datasources");
            // With no datasources element the method ends after the solution-level values and adds
            // no projects.
            if (dsNode != null)
            {
                // Every child of datasources is treated as one project, and its element name later
                // decides the data source type.
                foreach (XmlNode dn in dsNode.ChildNodes)
                {
                    //EACH NODE MEANS A PROJECT

                    //first doing stuff with the project only - no data source specific stuff...

                    //create a project and do the root level project settings...
                    ProjectSettings p = new ProjectSettings(solutionSettings, ctLicense, environment)
                    {
                        ProjectName = solutionSettings.SolutionName,
                        CodeLanguage = codeLanguage,
                    };

                    //data source stuff
                    XmlNode tmpNode = projNodeGenSettings.SelectSingleNode("automaticallymodifyprojectfiles");
                    // All settings in this loop are read from the shared generalsettings node, not
                    // from dn. Every project created from one file therefore gets identical
                    // general settings and the same ProjectName, the solution name.
                    if (tmpNode != null)
                    {
                        p.GeneralSettings.AutomaticallyModifyProjectFiles = tmpNode.InnerText == true.ToString();
                    }

                    tmpNode = projNodeGenSettings.SelectSingleNode("automaticallymodifyprojectconfigfiles");
                    if (tmpNode != null)
                    {
                        p.GeneralSettings.AutomaticallyModifyProjectConfigFiles = tmpNode.InnerText == true.ToString();
                    }

                    tmpNode = projNodeGenSettings.SelectSingleNode("geninterfacedefinitions");
                    if (tmpNode != null)
                    {
                        p.GeneralSettings.GenerateInterfaceDefinitions = tmpNode.InnerText == true.ToString();
                    }

                    tmpNode = projNodeGenSettings.SelectSingleNode("genconcurrencymanagement");
                    if (tmpNode != null)
                    {
                        p.GeneralSettings.GenerateConcurrencyManagement = tmpNode.InnerText == true.ToString();
                    }

                    tmpNode = projNodeGenSettings.SelectSingleNode("genrepositorypattern");
                    if (tmpNode != null)
                    {
                        p.GeneralSettings.GenerateRepositoryPattern = tmpNode.InnerText == true.ToString();
                    }

                    tmpNode = projNodeGenSettings.SelectSingleNode("geninjectionattributes");
                    if (tmpNode != null)
                    {
                        p.GeneralSettings.GenerateInjectionAttributes = tmpNode.InnerText == true.ToString();
                    }

                    tmpNode = projNodeGenSettings.SelectSingleNode("genloggingsupport");
                    if (tmpNode != null)
                    {
                        p.GeneralSettings.GenerateLoggingSupport = tmpNode.InnerText == true.ToString();
                    }

                    tmpNode = projNodeGenSettings.SelectSingleNode("genexceptionhandlingsupport");
                    if (tmpNode != null)
                    {
                        p.GeneralSettings.GenerateExceptionHandlingSupport = tmpNode.InnerText == true.ToString();
                    }

                    tmpNode = projNodeGenSettings.SelectSingleNode("genunitofworkpattern");
                    if (tmpNode != null)
                    {
                        p.GeneralSettings.GenerateUnitOfWorkPattern = tmpNode.InnerText == true.ToString();
                    }

                    tmpNode = projNodeGenSettings.SelectSingleNode("gensamples");
                    if (tmpNode != null)
                    {
                        p.GeneralSettings.GenerateSamples = tmpNode.InnerText == true.ToString();
                    }

                    XmlNode efNode = projNodeGenSettings.SelectSingleNode("escapedfiles");
                    if (efNode != null)
                    {
                        // When escapedfiles is present, each child's text is converted to a
                        // root-relative path and appended to EscapedFilenames in document order,
                        // whatever the child element is called.
                        foreach (XmlNode n in efNode.ChildNodes)
                        {
                            //ESCAPED FILE
                            p.GeneralSettings.EscapedFilenames.Add(RelativePath(n.InnerText, solutionSettings.SolutionLocation));
                        }
                    }

                    //create placeholders for linked project types
                    LinkedProjectSettingsWcf lpWcf = new LinkedProjectSettingsWcf(solutionSettings.SolutionLocation)
                    {
                        ProjectRootFolder = solutionSettings.SolutionLocation
                    };
                    // Each linked-project object is created with the solution location as root
                    // before any value is read, so an entry whose elements are absent keeps
                    // whatever its constructor set.
                    XmlNode tmpNode1 = projNodeGenSettings.SelectSingleNode("genwcf");
                    if (tmpNode1 != null)
                    {
                        lpWcf.Generate = tmpNode1.InnerText == true.ToString();
                    }

                    tmpNode1 = projNodeGenSettings.SelectSingleNode("wcfsingleservice");
                    if (tmpNode1 != null)
                    {
                        lpWcf.WcfSingleService = tmpNode1.InnerText == true.ToString();
                    }

                    tmpNode1 = projNodeGenSettings.SelectSingleNode("wcfsingleservicename");
                    if (tmpNode1 != null)
                    {
                        // Text values such as the service name and namespace are stored verbatim,
                        // while the folder and file-name elements below are converted with
                        // RelativePath.
                        lpWcf.WcfSingleServiceName = tmpNode1.InnerText;
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("wcfnamespace");
                    if (tmpNode1 != null)
                    {
                        lpWcf.ProjectNamespace = tmpNode1.InnerText;
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("wcffilepath");
                    if (tmpNode1 != null)
                    {
                        lpWcf.ProjectFolder = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("wcfprojectfilename");
                    if (tmpNode1 != null)
                    {
                        lpWcf.ProjectFileName = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("wcfconfigfilename");
                    if (tmpNode1 != null)
                    {
                        lpWcf.ProjectConfigFileName = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    // WCF, MVC and console entries are kept when generation is on or a namespace
                    // was given; otherwise the placeholder is dropped and none of its values are
                    // stored.
                    if (lpWcf.Generate || !string.IsNullOrEmpty(lpWcf.ProjectNamespace))
                    {
                        p.GeneralSettings.LinkedProjects.Add(lpWcf);
                    }

                    // usemvvm applies only to the WPF entry and plays no part in deciding whether
                    // that entry is kept.
                    LinkedProjectSettingsWpf lpWpf = new LinkedProjectSettingsWpf(solutionSettings.SolutionLocation)
                    {
                        ProjectRootFolder = solutionSettings.SolutionLocation
                    };
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("genwpf");
                    if (tmpNode1 != null)
                    {
                        lpWpf.Generate = tmpNode1.InnerText == true.ToString();
                    }

                    tmpNode1 = projNodeGenSettings.SelectSingleNode("usemvvm");
                    if (tmpNode1 != null)
                    {
                        lpWpf.UseMvvm = tmpNode1.InnerText == true.ToString();
                    }

                    tmpNode1 = projNodeGenSettings.SelectSingleNode("wpfnamespace");
                    if (tmpNode1 != null)
                    {
                        lpWpf.ProjectNamespace = tmpNode1.InnerText;
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("wpffilepath");
                    if (tmpNode1 != null)
                    {
                        lpWpf.ProjectFolder = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("wpfprojectfilename");
                    if (tmpNode1 != null)
                    {
                        lpWpf.ProjectFileName = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("wpfconfigfilename");
                    if (tmpNode1 != null)
                    {
                        lpWpf.ProjectConfigFileName = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    // WPF, Windows Forms and web entries also need Generate or a namespace, but an
                    // entry whose namespace and folder both equal the default pair is dropped.
                    // Example: genwpf "False", namespace "WpfApplication1" and folder
                    // "~\WpfApplication1" after RelativePath gives no entry, while the same
                    // namespace with folder "~\Client" is kept.
                    if (lpWpf.Generate || (
                            !string.IsNullOrEmpty(lpWpf.ProjectNamespace)
                                && (lpWpf.ProjectNamespace != "WpfApplication1" || lpWpf.ProjectFolder != "~\\WpfApplication1")
                           )
                       )
                    {
                        p.GeneralSettings.LinkedProjects.Add(lpWpf);
                    }

                    LinkedProjectSettingsMvc lpMvc = new LinkedProjectSettingsMvc(solutionSettings.SolutionLocation)
                    {
                        ProjectRootFolder = solutionSettings.SolutionLocation
                    };
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("genmvc");
                    if (tmpNode1 != null)
                    {
                        lpMvc.Generate = tmpNode1.InnerText == true.ToString();
                    }

                    tmpNode1 = projNodeGenSettings.SelectSingleNode("genmvcrepo");
                    // This flag can only turn GenerateRepositoryPattern on, never off. With
                    // genrepositorypattern "False" and genmvcrepo "True" the result is true, while
                    // genmvcrepo "False" keeps the earlier value.
                    if (tmpNode1 != null && tmpNode1.InnerText == true.ToString())
                    {
                        p.GeneralSettings.GenerateRepositoryPattern = true;
                    }

                    tmpNode1 = projNodeGenSettings.SelectSingleNode("mvcnamespace");
                    if (tmpNode1 != null)
                    {
                        lpMvc.ProjectNamespace = tmpNode1.InnerText;
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("mvcfilepath");
                    if (tmpNode1 != null)
                    {
                        lpMvc.ProjectFolder = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("mvcprojectfilename");
                    if (tmpNode1 != null)
                    {
                        lpMvc.ProjectFileName = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("mvcconfigfilename");
                    if (tmpNode1 != null)
                    {
                        lpMvc.ProjectConfigFileName = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    if (lpMvc.Generate || !string.IsNullOrEmpty(lpMvc.ProjectNamespace))
                    {
                        p.GeneralSettings.LinkedProjects.Add(lpMvc);
                    }

                    // Windows Forms, web and console use the base settings class and differ only
                    // in the LinkedProjectType passed to the constructor.
                    LinkedProjectSettingsBase lpWinf = new LinkedProjectSettingsBase(
                        solutionSettings.SolutionLocation,
                        LinkedProjectType.Winf)
                    {
                        ProjectRootFolder = solutionSettings.SolutionLocation
                    };
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("genwinf");
                    if (tmpNode1 != null)
                    {
                        lpWinf.Generate = tmpNode1.InnerText == true.ToString();
                    }

                    tmpNode1 = projNodeGenSettings.SelectSingleNode("winfnamespace");
                    if (tmpNode1 != null)
                    {
                        lpWinf.ProjectNamespace = tmpNode1.InnerText;
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("winffilepath");
                    if (tmpNode1 != null)
                    {
                        lpWinf.ProjectFolder = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("winfprojectfilename");
                    if (tmpNode1 != null)
                    {
                        lpWinf.ProjectFileName = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }

                    tmpNode1 = projNodeGenSettings.SelectSingleNode("winfconfigfilename");
                    if (tmpNode1 != null)
                    {
                        lpWinf.ProjectConfigFileName = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    // Same default-pair rule as WPF, here with namespace
                    // "WindowsFormsApplication1" and folder "~\WindowsFormsApplication1".
                    if (lpWinf.Generate || (
                            !string.IsNullOrEmpty(lpWinf.ProjectNamespace)
                                && (lpWinf.ProjectNamespace != "WindowsFormsApplication1" || lpWinf.ProjectFolder != "~\\WindowsFormsApplication1")
                           )
                       )
                    {
                        p.GeneralSettings.LinkedProjects.Add(lpWinf);
                    }

                    LinkedProjectSettingsBase lpWebf = new LinkedProjectSettingsBase(
                        solutionSettings.SolutionLocation,
                        LinkedProjectType.Webf)
                    {
                        ProjectRootFolder = solutionSettings.SolutionLocation
                    };
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("genwebf");
                    if (tmpNode1 != null)
                    {
                        lpWebf.Generate = tmpNode1.InnerText == true.ToString();
                    }

                    tmpNode1 = projNodeGenSettings.SelectSingleNode("webfnamespace");
                    if (tmpNode1 != null)
                    {
                        lpWebf.ProjectNamespace = tmpNode1.InnerText;
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("webffilepath");
                    if (tmpNode1 != null)
                    {
                        lpWebf.ProjectFolder = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("webfprojectfilename");
                    if (tmpNode1 != null)
                    {
                        lpWebf.ProjectFileName = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("webfconfigfilename");
                    if (tmpNode1 != null)
                    {
                        lpWebf.ProjectConfigFileName = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    // Same default-pair rule again, with "WebApplication1" as both the namespace
                    // and the folder name.
                    if (lpWebf.Generate || (
                            !string.IsNullOrEmpty(lpWebf.ProjectNamespace)
                                && (lpWebf.ProjectNamespace != "WebApplication1" || lpWebf.ProjectFolder != "~\\WebApplication1")
                           )
                       )
                    {
                        p.GeneralSettings.LinkedProjects.Add(lpWebf);
                    }

                    LinkedProjectSettingsBase lpConsole = new LinkedProjectSettingsBase(
                        solutionSettings.SolutionLocation,
                        LinkedProjectType.Console)
                    {
                        ProjectRootFolder = solutionSettings.SolutionLocation
                    };
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("genconsole");
                    if (tmpNode1 != null)
                    {
                        lpConsole.Generate = tmpNode1.InnerText == true.ToString();
                    }

                    tmpNode1 = projNodeGenSettings.SelectSingleNode("consolenamespace");
                    if (tmpNode1 != null)
                    {
                        lpConsole.ProjectNamespace = tmpNode1.InnerText;
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("consolefilepath");
                    if (tmpNode1 != null)
                    {
                        lpConsole.ProjectFolder = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("consoleprojectfilename");
                    if (tmpNode1 != null)
                    {
                        lpConsole.ProjectFileName = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    tmpNode1 = projNodeGenSettings.SelectSingleNode("consoleconfigfilename");
                    if (tmpNode1 != null)
                    {
                        lpConsole.ProjectConfigFileName = RelativePath(tmpNode1.InnerText, solutionSettings.SolutionLocation);
                    }
                    // There is no default-pair check here, so any non-empty console namespace
                    // keeps the entry.
                    if (lpConsole.Generate || !string.IsNullOrEmpty(lpConsole.ProjectNamespace))
                    {
                        p.GeneralSettings.LinkedProjects.Add(lpConsole);
                    }

                    // The project is added before its data source is built. An unknown element
                    // name below therefore throws NotImplementedException with this project
                    // already in Projects and no data source attached to it.
                    solutionSettings.Projects.Add(p);

                   
                    //NOW ready to deal with datasource parts
                    IDataSource currDS = null;

                    //identify the data source type if supplied...

                    switch (dn.Name)
                    {
                        // Each recognised element name picks a controller type and the matching
                        // DataSourceType for its field type converter. The converter also depends
                        // on the project's CodeLanguageEnum, and all four controllers get the
                        // solution location and this project's general settings.
                        case "msql1datasource":
                            currDS = new MSQL1_DataSourceController(solutionSettings.SolutionLocation,
                                p.GeneralSettings,
                                CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.MSSQLSERVER, p.CodeLanguageEnum)
                                );
                            break;
                        case "oraclesql1datasource":
                            currDS = new OracleSQL1_DataSourceController(solutionSettings.SolutionLocation,
                                p.GeneralSettings,
                                CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.ORACLEGENERIC, p.CodeLanguageEnum)
                                );
                            break;
                        case "mysql1datasource":
                            currDS = new MYSQL1_DataSourceController(solutionSettings.SolutionLocation,
                                p.GeneralSettings,
                                CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.MYSQL55, p.CodeLanguageEnum)
                                );
                            break;
                        case "xmlfiledatasource":
                            currDS = new XmlFile_DataSourceController(solutionSettings.SolutionLocation,
                                p.GeneralSettings,
                                CodeWriterFactory.GetFieldTypeConverter(Enums.DataSourceType.XMLFILE, p.CodeLanguageEnum)
                                );
                            break;
                        default:
                            // Any other element name stops the whole load; projects built from
                            // earlier children stay in solutionSettings.
                            throw new NotImplementedException("Unknown data source type: " + dn.Name);
                    }
                    // The controller reads its own settings from the data source element itself.
                    // The path conversion comes after this call so it applies to the values in
                    // place once loading has finished.
                    currDS.LoadSettings(dn);

                    BOPreferences bop = currDS.BOPreferences;
                    // Class output paths and project file names of both preference sets are
                    // rewritten relative to the solution location, like the linked-project paths
                    // above.
                    bop.ClassOutputFilePath = RelativePath(bop.ClassOutputFilePath, solutionSettings.SolutionLocation);
                    bop.ProjectFileName = RelativePath(bop.ProjectFileName, solutionSettings.SolutionLocation);

                    IDAOPreferences daop = currDS.DAOPreferences;
                    daop.ClassOutputFilePath = RelativePath(daop.ClassOutputFilePath, solutionSettings.SolutionLocation);
                    daop.ProjectFileName = RelativePath(daop.ProjectFileName, solutionSettings.SolutionLocation);

                    // Registered follows IsNonTrialLicense, while professional features are on for
                    // either a trial or a professional license. For example, a license that is
                    // neither trial nor professional leaves ProfessionalFeaturesEnabled false.
                    currDS.Registered = solutionSettings.IsNonTrialLicense;
                    currDS.ProfessionalFeaturesEnabled = solutionSettings.IsTrialLicense
                        || solutionSettings.IsProfessionalLicense;

                    // Each pass of the loop attaches exactly one controller, to the project
                    // created in that same pass.
                    p.ListDataSources.Add(currDS);
                }
            }
        }

        /// <summary>
        /// The default-pair checks above compare against whatever form
        /// FilePathUtilities.GetRootRelativePath returns for the given path and root.
        /// </summary>
        static String RelativePath(string path, string root)
        {
            return FilePathUtilities.GetRootRelativePath(path, root);
        }


        #endregion

    }
}
