/*
 * Drives code generation from a saved project file without the UI. The constructor evaluates the
 * licence once, and LoadProject must run next, because it builds the solution settings that
 * Generate, the writer factories and the Settings property all read. Generate picks a project by
 * name, refreshes and validates its data sources, and marks the requested objects as selected. It
 * then builds domain objects and writes code for one data source at a time, blocking on each one's
 * progress flags, optionally on separate STA threads. Afterwards it writes the linked WCF service
 * code and updates project files when settings allow, with progress going to the console.
 */
using ValtaTo.CodeWriters.CS;
using ValtaTo.CodeWriters.CS.MSQL1;
using ValtaTo.CodeWriters.CS.OracleSQL1;
using ValtaTo.CodeWriters.CS.MYSQL1;
using ValtaTo.CodeWriters;
using ValtaTo.Interfaces;
using ValtaTo.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms.Integration;

namespace ValtaTo.Common
{
    /// <summary>
    /// Api for CodeTrigger
    /// </summary>
    public sealed class Api
    {
        /// <summary>
        /// Null until LoadProject runs; every other member except InstallLicense dereferences it,
        /// so calling them first throws NullReferenceException.
        /// </summary>
        private ISolutionSettings m_Settings;
        /// <summary>
        /// Built once in the constructor and shared with SolutionSettings and the upgrade routine;
        /// LoadProject reads its IsTrial and IsProfessional flags to gate access.
        /// </summary>
        private License license;
        /// <summary>
        /// Replaced with a fresh list at the start of each Generate, then passed by ref to the code
        /// and WCF writers, which add entries that GenerateWcfAdditionalCode later marks as
        /// handled.
        /// </summary>
        private List<ThingsToDoMessage> m_ThingsToDoMessages;

        /// <summary>
        /// Constructor for CodeTrigger API:  Will perform licensing checks based on installation/Trial expiry
        /// </summary>
        public Api()
        {
            // Out values filled by the evaluation call and copied into the License object below;
            // none of them are kept as fields.
            int tempDaysLeft;
            bool isRegistered, isPersonalEdition, isProfEdition;
            string licenseInfo;
            // EvaluationScenario returns true when use is allowed (as MainCtrl reads it), so isValid
            // holds its negation. The licence is a trial when use is allowed and none is registered.
            bool isValid = !Scenarios.EvaluationScenario(out isRegistered, out isProfEdition, out isPersonalEdition, out tempDaysLeft, out licenseInfo);
            // The first argument is the trial flag. For example, if evaluation reports use allowed
            // and isRegistered is false, isValid is false and the licence is created as a trial;
            // once registered, the trial flag is false whatever the evaluation result.
            this.license = new License(!isValid && !isRegistered, isProfEdition, isPersonalEdition, tempDaysLeft, licenseInfo);
        }

        /// <summary>
        /// Static, so it is shared by every Api instance; each LoadProject replaces it with a new
        /// instance filled from the selected project's data sources.
        /// </summary>
        static BindingUtilities bindingsUtil = new BindingUtilities();
        
        /// <summary>
        /// Upgrades license for CodeTrigger.  Installation is a one way process - Allowed values - Viewer/Professional/perform LicenseInformation to see Current License type
        /// </summary>
        /// <param name="licensestring">Upgrade File Contents</param>
        /// <param name="result">result of setting license</param>
        /// <returns>True if successful, else False</returns>
        public bool InstallLicense(string licensestring, out string result)
        {
            // Both strings start empty, so a failed upgrade that sets no error text yields just
            // "Invalid license serial code. " with a trailing space.
            result = "";
            string errorInfo = "";

            // The same License object held by this instance is handed to the upgrade routine, so
            // the display text read on success reflects whatever that object reports after the
            // call.
            if (Scenarios.UpgradeProLicense(license, licensestring, ref errorInfo))
            {
                result = "License upgraded to " + license.LicenseDisplay;
                return true;
            }
            else
            {
                // Appends any detail text the upgrade routine wrote into errorInfo.
                result = "Invalid license serial code. " + errorInfo;
                return false;
            }
        }
        /// <summary>
        /// Loads CodeTrigger Project Information from file
        /// </summary>
        /// <param name="fileName">Path to CodeTrigger *.ctp project file</param>
        public void LoadProject(string fileName)
        {
            // Every failure inside, including the licence check just below, is rethrown as a plain
            // Exception whose message is prefixed with "Unable to load codetrigger project file:
            // ", so callers lose the original exception type.
            try
            {
                // Only trial or professional licences may load a project; any other licence throws
                // here before any settings are created.
                if (!license.IsTrial && !license.IsProfessional)
                    throw new Exception("Unable to load codetrigger project file, codetrigger API is only available under the professional license");

                // The field is assigned before Load reads the file, so if loading fails later the
                // Settings property returns this partly loaded object rather than the previous
                // one.
                this.m_Settings = new SolutionSettings(license, Enums.Environment.API);
                this.m_Settings.Load(fileName, true);



                // we should determine where the solution file sits relative to the ctp file, and if its different 
                // we should change the location information to reflect this, this allows customers to move solution files around easily!

                FileInfo ctpFileInfo = new FileInfo(fileName);
                // Compares case-insensitively and, when the directories differ, stores the .ctp
                // file's own directory in lower case, so relative paths resolve from where the
                // project file actually is.
                if (ctpFileInfo.DirectoryName.ToLower() != this.m_Settings.SolutionLocation.ToLower())
                {
                    this.m_Settings.SolutionLocation = ctpFileInfo.DirectoryName.ToLower();
                }

                // automatically assume selected project to the first project..
                this.m_Settings.SelectedProject = m_Settings.Projects[0];


                // Rebuilt on every load so data sources from an earlier project do not stay
                // registered in the shared static instance.
                bindingsUtil = new BindingUtilities();
                foreach (IDataSource dataSource in m_Settings.SelectedProject.ListDataSources)
                {
                    // Registers each data source of the first project, which was just made the
                    // selected one.
                    bindingsUtil.AddBindableDataSource(dataSource, false);
                }

                // copy the excape filenames to the code writer
                StreamEscapedWriter.EscapedFilenames = FilePathUtilities.GetFromRootRelativePath(m_Settings.SelectedProject.GeneralSettings.EscapedFilenames, m_Settings.SolutionLocation).ToList();

            }
            catch (Exception ex)
            {
                throw new Exception("Unable to load codetrigger project file: " + ex.Message);
            }
        }


        /// <summary>
        /// Only ever sets Selected to true and never clears it, so anything already selected stays
        /// selected. With null or empty dbEntities every schema object is selected. Otherwise an
        /// object matches when its entity name equals Item2 ignoring case and Item1 is empty or
        /// equals its schema name ignoring case. For example, ("", "Orders") selects Orders in
        /// every schema, while ("dbo", "Orders") selects only dbo.Orders. The entity names and
        /// Item2 must be non-null, because ToLower is called on them.
        /// </summary>
        private void SetSelected( ref ObservableCollection<ISchemaObject> schemaObjs, Tuple<string, string>[] dbEntities)
        {
            string entityName, schemaName;

            // Duplicate entries in dbEntities are harmless, since a match only sets the flag to
            // true again.
            foreach (ISchemaObject s in schemaObjs)
            {
                if (dbEntities != null && dbEntities.Length > 0)
                {
                    foreach (Tuple<string, string> e in dbEntities)
                    {
                        entityName = s.EntityName;
                        schemaName = s.SchemaName;

                        if (entityName.ToLower() == e.Item2.ToLower())
                        {
                            if (string.IsNullOrEmpty(e.Item1) || string.IsNullOrEmpty(e.Item1) || e.Item1.ToLower() == schemaName.ToLower())
                            {
                                s.Selected = true;
                            }
                        }
                    }
                }
                else
                {
                    s.Selected = true;
                }
            }
        }

        /// <summary>
        /// Uses the same matching rules as the schema overload, but reads names from each business
        /// object's underlying entity. After matching, every business object whose Selected flag is
        /// true, whether set now or earlier, gets all its entity collections selected when
        /// generateCollections is set.
        /// </summary>
        private void SetSelected( ref ObservableCollection<IBusinessObject> busObjs, Tuple<string, string>[] dbEntities, bool generateCollections)
        {
            string entityName, schemaName;
            foreach (IBusinessObject b in busObjs)
            {
                if (dbEntities != null && dbEntities.Length > 0)
                {
                    foreach (Tuple<string, string> e in dbEntities)
                    {
                        entityName = b.DataObject.Entity.EntityName;
                        schemaName = b.DataObject.Entity.EntitySchemaName;

                        if (entityName.ToLower() == e.Item2.ToLower())
                        {
                            if (string.IsNullOrEmpty(e.Item1) || string.IsNullOrEmpty(e.Item1) || e.Item1.ToLower() == schemaName.ToLower())
                            {
                                b.Selected = true;
                            }
                        }
                    }
                }
                else
                {
                    b.Selected = true;
                }
                // Checked after the matching loop, so collections follow the object's final flag,
                // including a flag set before this call.
                if (b.Selected)
                {
                    if (generateCollections)
                    {
                        foreach (ICollectionObject c in b.EntityCollections)
                        {
                            c.Selected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generates Data Access Code for a loaded CodeTrigger project, please use the settings available in the 'Settings' property of the api to modify code generation
        /// </summary>
        /// <param name="projectName">Name of ProjectToGenerate for CodeTrigger project to perform code generation on</param>
        /// <param name="dbEntities">pairs of schema name and entity name to select, all entities are selected if null or empty</param>
        public void Generate(string projectName, bool generateCollections, Tuple<string, string>[] dbEntities, bool STA = false)
        {
            // Project names are compared case-sensitively. An empty name or no match throws the
            // exception below. SingleOrDefault throws InvalidOperationException if two projects
            // share the name, and a missing LoadProject call causes a NullReferenceException here.
            if (!string.IsNullOrEmpty(projectName) &&
                    m_Settings.Projects.SingleOrDefault
                        <IProjectSettings>
                            (
                                delegate(IProjectSettings p) 
                                { 
                                    return p.ProjectName == projectName; 
                                }
                            ) 
                        != null)
            {
                // Searches again to fetch the match, which the check above has already proven to
                // be unique.
                m_Settings.SelectedProject = m_Settings.Projects.Single<IProjectSettings>
                    (
                        delegate(IProjectSettings p) 
                        { 
                            return p.ProjectName == projectName; 
                        }
                    );
            }
            else
            {
                throw new Exception("CodeTrigger.Api.Generate: Invalid Project Name: '" + projectName + "', not found in solution file");
            }

            // Taken before refresh and validation, so the reported time covers the whole run,
            // including the fixed sleeps and one-second polls.
            DateTime startDate = DateTime.Now;

            // no issues shown on screen
            m_ThingsToDoMessages = new List<ThingsToDoMessage>();

            // Collects failure text from every data source rather than stopping at the first, so
            // one exception below reports all problems together.
            string result = "";
            string resultCummative = "";

            // Each data source is refreshed even if an earlier one failed; only failures add text.
            foreach (IDataSource dataSource in m_Settings.SelectedProject.ListDataSources)
            {
                if (!dataSource.RefreshDataSource(out result))
                {
                    resultCummative += result;
                }
            }

            // Cleared so the validation pass starts from an empty string, because
            // ValidateOutputFilePaths takes it by ref.
            result = "";

            foreach (IDataSource dataSource in m_Settings.SelectedProject.ListDataSources)
            {
                // no paths is not considered a problem - they are checked for null at the code writer during output
                if (!dataSource.ValidateOutputFilePaths(ref result))
                {
                    resultCummative += result;
                }
            }

            // Throws before any selection or generation, so nothing is written when any data
            // source fails to refresh or validate.
            if (resultCummative != "")
            {
                throw new Exception(resultCummative);
            }

            // Schema selection happens for all data sources before any domain building starts.
            foreach (IDataSource dataSource in m_Settings.SelectedProject.ListDataSources)
            {
                ObservableCollection<ISchemaObject> colSchObj = dataSource.SchemaObjectCollection;
                SetSelected(ref colSchObj, dbEntities);
            }

            // generate code in Asynchronous mode (as we control the thread), otherwise we could not support repeatable code generation

            foreach (IDataSource dataSource in m_Settings.SelectedProject.ListDataSources)
            {

                ///////////////////////////////////////////////////////
                // Hand off to the database to generate Domain object 
                // collections from selected schema objects 
                // returns an object containing all columns,
                // all parameters and sprocs itemised in 
                // metadata /////////////////////////


                ThreadStart threadStart = null;

                // Only affects the console message; threading is decided by the identical check
                // that follows.
                if (STA)
                {
                    Console.WriteLine("Using STA");
                }

                Console.Write(dataSource.DataSourceName + " - building domain objects..");

                // In STA mode the build runs on a new single-threaded-apartment thread, and the
                // caller sleeps two seconds after starting it, so the first check of
                // DomainBuildingInProgress comes after that pause.
                if (STA)
                {
                
                    Thread th = new Thread(dataSource.GenerateBusinessObjectsAsync);
                    th.SetApartmentState(ApartmentState.STA);
                    th.Start();
                    Thread.Sleep(2000);
                }
                else
                {
                    // Runs on the calling thread; whether it returns before building ends depends
                    // on the data source, and the polling loop below waits either way until the
                    // flag clears.
                    dataSource.GenerateBusinessObjectsAsync();
                }


                // Polls once a second and prints a dot each time; if the flag never clears,
                // Generate never returns.
                while (dataSource.DomainBuildingInProgress)
                {
                    Console.Write(".");
                    Thread.Sleep(1000);
                }

                // Runs over every data source of the project, not only the one just built, so with
                // two data sources the counts are printed and selection is reapplied on both
                // passes, including for a source not yet built.
                foreach (IDataSource d in m_Settings.SelectedProject.ListDataSources)
                {

                    ObservableCollection<IBusinessObject> colObj = d.BusinessObjectCollection;
                    Console.WriteLine(colObj.Count + " business domain objects found");

                    // Business objects are matched by the same dbEntities used for schema objects,
                    // and their collections are selected too when generateCollections is true.
                    SetSelected(ref colObj, dbEntities, generateCollections);

                    // Counts objects whose Selected flag is now true, which can include objects
                    // selected before this call.
                    Console.WriteLine(colObj.Count(c => c.Selected) + " business domain objects selected");
                }

                Console.WriteLine( dataSource.DataSourceName + " - Generating code..");

                // Same threading choice as for domain building: a dedicated STA thread followed by
                // a two-second pause, or a direct call.
                if (STA)
                {
                    if (threadStart == null)
                    {
                        // threadStart is reset to null at the top of each loop pass, so a new
                        // delegate is built for the current data source every time. The third
                        // argument is true when the project is not under a non-trial licence.
                        threadStart = (() => { dataSource.ShootAsync(this.AppendResultAsync, this.CodeWriterFactory(dataSource), !m_Settings.SelectedProject.IsNonTrialLicense, ref this.m_ThingsToDoMessages); });
                    }

                    Thread tho = new Thread(threadStart);
                    tho.SetApartmentState(ApartmentState.STA);

                    tho.Start();

                    Thread.Sleep(2000);
                }
                else
                {
                    // Passes the shared messages list by ref so the writer can add entries to it;
                    // a new code writer is built per data source from its database type.
                    dataSource.ShootAsync(this.AppendResultAsync, this.CodeWriterFactory(dataSource), !m_Settings.SelectedProject.IsNonTrialLicense, ref m_ThingsToDoMessages);
                }

                // Waits for this data source to finish before the next one begins, so data sources
                // are always generated one after another even in STA mode.
                while (dataSource.CodeGenerationInProgress)
                {
                    Console.Write(".");
                    Thread.Sleep(1000);
                }

                Console.WriteLine("Code generation for data source: {0} complete", dataSource.DataSourceName);
            }

            // produce the wcf code
            GenerateWcfAdditionalCode(m_Settings.SelectedProject.ListDataSources.ToList<IDataSource>());


            // TotalSeconds is fractional, so a run of twelve and a half seconds prints "12.5".
            TimeSpan timeDifference = DateTime.Now.Subtract(startDate);

            Console.WriteLine("Code generation complete");
            Console.WriteLine("Time taken: " + timeDifference.TotalSeconds + " seconds.");
            Console.WriteLine("Thank you for using CodeTrigger.");



        }

        ///<summary>
        /// Generates Data Access Code for a loaded CodeTrigger project, please use the settings available in the 'Settings' property of the api to modify code generation
        ///</summary>
        ///<param name="projectName">Name of ProjectToGenerate for CodeTrigger project to perform code generation on</param>
        ///<param name="generateCollections">Generate Collections of entities fo n:1 relationships, causes the data layer to be more verbose with queries</param>
        public void Generate(string projectName, bool generateCollections)
        {
            // Passes null entities, so every schema object and business object in the project is
            // selected; STA stays false, so all work runs on the calling thread.
            Generate(projectName, generateCollections, null);
        }

        /// <summary>
        /// Does nothing unless GenerateLinkedProject returns true for the WCF linked project.
        /// Otherwise, in order, it writes service config, interfaces, markup and data contracts.
        /// When the settings allow, it adds the produced files and project references to the WCF
        /// project file and marks matching to-do messages as handled.
        /// </summary>
        private void GenerateWcfAdditionalCode(List<IDataSource> selectedDataSources)
        {


            // A direct cast, so an InvalidCastException is thrown if the linked project settings
            // are not the WCF type.
            LinkedProjectSettingsWcf wcfSettings = (LinkedProjectSettingsWcf)this.m_Settings.SelectedProject.GeneralSettings.LinkedProject(LinkedProjectType.Wcf);

            var excludeWcfFilesFromProject_Old = this.m_Settings.SelectedProject.GeneralSettings.
                GenerateLinkedProject(LinkedProjectType.Wcf);

            var dependencyFiles = new List<DependencyIncludeFile>();

            if (excludeWcfFilesFromProject_Old)
            {

                List<string> compile_files = new List<string>();

                var wcfWriter = this.WcfWritersFactory();

                // The first config write uses the general settings alone; the one below also
                // targets the WCF project's own config file, but only when automatic config
                // changes are allowed.
                wcfWriter.WcfServiceConfigWriter.WriteWcfServiceConfig(this.m_Settings.SelectedProject.GeneralSettings,
                    selectedDataSources,
                    this.AppendResultAsync, ref m_ThingsToDoMessages);

                if (m_Settings.SelectedProject.GeneralSettings.AutomaticallyModifyProjectConfigFiles)
                {
                    wcfWriter.WcfServiceConfigWriter.WriteWcfServiceConfig(this.m_Settings.SelectedProject.GeneralSettings,
                        wcfSettings.ProjectConfigFileNameLocal,
                        selectedDataSources,
                        this.AppendResultAsync, ref m_ThingsToDoMessages);


                    // issue is done when the state of to do list shows success..
                    foreach (ThingsToDoMessage t in m_ThingsToDoMessages)
                    {
                        // Config-update messages count as done only on this branch, where the
                        // project's config file was written as well.
                        if (t.IsConfigUpdate)
                        {
                            t.Handled = true;
                        }
                    }
                }


                compile_files.Clear();

                // writing wcf service interfaces

                wcfWriter.WcfServiceInterfacesWriter.WriteWcfServiceInterfaces(
                    this.m_Settings.SelectedProject.GeneralSettings,
                    selectedDataSources,
                    this.AppendResultAsync, ref compile_files);

                // now add this file to the wcf project..
                if (this.m_Settings.SelectedProject.GeneralSettings.AutomaticallyModifyProjectFiles)
                {



                    // Adds the interface files collected in compile_files by the interface writer
                    // to the WCF project file.
                    wcfWriter.ProjectFileWriter.IncludeCompileFiles(wcfSettings.ProjectFileNameLocal, compile_files.ToArray(), null);

                    foreach (ThingsToDoMessage t in m_ThingsToDoMessages)
                    {
                        // Marks all project-file-update messages handled, including any added by
                        // earlier code generation, not only those from this step.
                        if (t.IsProjectFileUpdate)
                        {
                            t.Handled = true;
                        }
                    }
                }

                // writing wcf service markup
                wcfWriter.WcfServiceMarkupWriter.WriteWcfServiceMarkup(this.m_Settings.SelectedProject.GeneralSettings,
                    selectedDataSources, this.AppendResultAsync);


                // writing wcf datacontracts
                dependencyFiles.Clear();




                // Fills dependencyFiles with files to include, each with the file it depends on,
                // and may add to-do messages.
                wcfWriter.WcfServiceObjectsWriter.WriteWcfServiceObjects(this.m_Settings.SelectedProject.GeneralSettings,
                    selectedDataSources,
                    this.AppendResultAsync, ref dependencyFiles, ref m_ThingsToDoMessages);

                // File inclusion and project references happen only when automatic project file
                // changes are allowed; otherwise the written files stay out of the WCF project.
                if (this.m_Settings.SelectedProject.GeneralSettings.AutomaticallyModifyProjectFiles)
                {

                    foreach (DependencyIncludeFile depFile in dependencyFiles)
                    {

                        // Each file is included together with its parent, so the project file
                        // records the dependency between the two.
                        wcfWriter.ProjectFileWriter.IncludeFiles(wcfSettings.ProjectFileNameLocal,
                            depFile.IncludeFileName, depFile.IncludeFileType, depFile.DependentUponFileName,
                                depFile.DependencyFileType);
                    }

                    // add the project dependencies (if they dont already exist)
                    foreach (IDataSource ds in selectedDataSources)
                    {
                        // Compared ignoring case, so the WCF project never gets a reference to
                        // itself when the data layer or business layer lives in the same project
                        // file.
                        if (wcfSettings.ProjectFileNameLocal.ToLower() != ds.DAOPreferences.ProjectFileNameLocal.ToLower())
                        {
                            wcfWriter.ProjectFileWriter.IncludeReferenceProjects(wcfSettings.ProjectFileNameLocal,
                                new string[] { ds.DAOPreferences.ProjectFileNameLocal });
                        }

                        if (wcfSettings.ProjectFileNameLocal.ToLower() != ds.BOPreferences.ProjectFileNameLocal.ToLower())
                        {
                            wcfWriter.ProjectFileWriter.IncludeReferenceProjects(wcfSettings.ProjectFileNameLocal,
                                new string[] { ds.BOPreferences.ProjectFileNameLocal });
                        }


                    }

                    // Marks the messages again after references were added, so project-file
                    // messages added by the data contract writer are also handled.
                    foreach (ThingsToDoMessage t in m_ThingsToDoMessages)
                    {
                        if (t.IsProjectFileUpdate)
                        {
                            t.Handled = true;
                        }
                    }

                }


            }


        }

        /// <summary>
        /// A single VisualStudioProjectWriter is shared by the interface writer, the object writer
        /// and the composite, and one ConfigWriter is passed in both config slots.
        /// </summary>
        private IWriterWcfService WcfWritersFactory()
        {
            VisualStudioProjectWriter projFileWriter = new VisualStudioProjectWriter();
            ConfigWriter dataLayerConfigWriter = new ConfigWriter();


            IWriterWcfServiceInterfaces csWcfInterfaces = new CsWriterWcfServiceInterfaces(projFileWriter);
            IWriterWcfServiceObjects csWcfObjects = new CsWriterWcfServiceObjects(projFileWriter);

            IWriterWcfService wcf = new CsWriterWcfService(projFileWriter, dataLayerConfigWriter, dataLayerConfigWriter, csWcfObjects, csWcfInterfaces);

            return wcf;
        }

        /// <summary>
        /// Builds a new writer set on each call from the data source's type. Each branch uses the
        /// repository-pattern business writer when the project asks for it. SQL Server and MySQL
        /// choose between inline-SQL and stored-procedure data writers from the data source's
        /// SPInlineSql preference, while Oracle always uses its stored-procedure writer. Any other
        /// database type returns null.
        /// </summary>
        private ICodeWriter CodeWriterFactory(IDataSource ds)
        {
            Enums.DataSourceType dbType = ds.DataSourceType;

            if (dbType == Enums.DataSourceType.MSSQLSERVER)
            {
                IWriterBusinessObject busObjWriter;
                if (this.m_Settings.SelectedProject.GeneralSettings.GenerateRepositoryPattern)
                {
                    busObjWriter = new CsWriterBusinessObjects_Repo();
                }
                else
                {
                    busObjWriter = new CsWriterBusinessObjects();
                }

                IWriterDataObject dataObjWriter;
                if (ds.DAOPreferences.SPInlineSql)
                {
                    SpWriter_InlineSql spWriter = new SpWriter_InlineSql();
                    dataObjWriter = new CodeWriters.CS.MSQL1.CsWriterDataObjects_InlineSql(spWriter);
                }
                else
                {
                    SpWriter spWriter = new SpWriter();
                    dataObjWriter = new CodeWriters.CS.MSQL1.CsWriterDataObjects(spWriter);
                }

                IWriterDataLayerConfig dataLayerConfigWriter = new ConfigWriter();
                IWriterProjectFile projFileWriter = new VisualStudioProjectWriter();
                ICodeWriter codeWriter = new CsCodeWriterComposite(dataObjWriter, busObjWriter, dataLayerConfigWriter, projFileWriter);

                return codeWriter;

            }

            else if (dbType == Enums.DataSourceType.ORACLEGENERIC)
            {
                IWriterBusinessObject busObjWriter;
                if (this.m_Settings.SelectedProject.GeneralSettings.GenerateRepositoryPattern)
                {
                    busObjWriter = new CsWriterBusinessObjects_Repo();
                }
                else
                {
                    busObjWriter = new CsWriterBusinessObjects();
                }

                OracleSpWriter spWriter = new OracleSpWriter();
                IWriterDataObject dataObjWriter = new CodeWriters.CS.OracleSQL1.CsWriterDataObjects(spWriter);

                IWriterDataLayerConfig dataLayerConfigWriter = new ConfigWriter();
                IWriterProjectFile projFileWriter = new VisualStudioProjectWriter();
                ICodeWriter codeWriter = new CsCodeWriterComposite(dataObjWriter, busObjWriter, dataLayerConfigWriter, projFileWriter);

                return codeWriter;
            }
            else if (dbType == Enums.DataSourceType.MYSQL55)
            {
                IWriterBusinessObject busObjWriter;
                if (this.m_Settings.SelectedProject.GeneralSettings.GenerateRepositoryPattern)
                {
                    busObjWriter = new CsWriterBusinessObjects_Repo();
                }
                else
                {
                    busObjWriter = new CsWriterBusinessObjects();
                }

                IWriterDataObject dataObjWriter;
                if (ds.DAOPreferences.SPInlineSql)
                {
                    MYSQLSpWriter_InlineSql spWriter = new MYSQLSpWriter_InlineSql();
                    dataObjWriter = new CodeWriters.CS.MYSQL1.CsWriterDataObjects_InlineSql(spWriter);
                }
                else
                {
                    MYSQLSpWriter spWriter = new MYSQLSpWriter();
                    dataObjWriter = new CodeWriters.CS.MYSQL1.CsWriterDataObjects(spWriter);
                }

                IWriterDataLayerConfig dataLayerConfigWriter = new ConfigWriter();
                IWriterProjectFile projFileWriter = new VisualStudioProjectWriter();
                ICodeWriter codeWriter = new CsCodeWriterComposite(dataObjWriter, busObjWriter, dataLayerConfigWriter, projFileWriter);

                return codeWriter;

            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Writes a result line to the console
        /// </summary>
        public void AppendResultAsync(string resultLine)
        {
            // Writes synchronously on whichever thread calls it; it is handed to the writers as
            // their output callback, so in STA mode it runs on the worker threads.
            System.Console.WriteLine(resultLine);
        }

        /// <summary>
        /// Property to expose codetrigger settings -  includes a document object model for the contents of a codetrigger project file (*.ctp) XML Format!
        /// </summary>
        public ISolutionSettings Settings
        {
            get
            {
                // Returns the same settings object Generate uses, so changes made through it
                // before Generate affect the output.
                return m_Settings;
            }
        }
    }
}
