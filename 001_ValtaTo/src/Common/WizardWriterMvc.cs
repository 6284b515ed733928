/*
 * Builds an ASP.NET MVC solution on disk from a zipped template. WriteProject prepares the target
 * folder, extracts the archive into it, and hands off to UpdateProjectFiles. UpdateProjectFiles
 * renames template folders, project files and namespaces from the stub name to the chosen solution
 * name, editing each file by reading it whole, applying Regex.Replace and writing it back. Three
 * fresh GUIDs per run are paired with fixed template GUIDs and applied to every project file and
 * to the solution file. The options for single or multi tier, ASP.NET Identity, repository stores
 * and MySQL decide which template files are kept, swapped, deleted or respelled.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ValtaTo.Common;
using System.Runtime.CompilerServices;
using COM=System.Runtime.InteropServices.ComTypes;


namespace ValtaTo.Common
{
    /// <summary>
    /// Apart from the empty constructor, every member is static and all data travels through
    /// parameters, so separate runs share nothing except the files on disk.
    /// </summary>
    public sealed class WizardWriterMvc: WizardWriterBase
    {
        /// <summary>
        /// Marker text that appears in the template's folder names, file names and namespaces. Each
        /// Update method below replaces it with the chosen solution name.
        /// </summary>
        private const string WizardStubName = "CodeTriggerRestApiWizard";
        /// <summary>
        /// Passed with its leading backslash to GetMultiWizardZipFile, which yields the archive
        /// path used for extraction.
        /// </summary>
        private const string WizardZipFile = "\\WizardRestApi.zip";
        private const string DataProjectGuid = "6069F08E-1105-4A44-82AA-1E767A08905E";//guid for the data layer project
        private const string BusinessProjectGuid = "C27CF111-7543-4116-97E0-952A58748C5C";//guid for the business layer project
        private const string MvcProjectGuid = "27EE7E3D-5C6B-4651-83DE-BCAAB1284BC5";//GUID for MVC project

        

        public WizardWriterMvc()
        {

        }


        /// <summary>
        /// Entry point. It returns the solution file path, or an empty string when the output is
        /// added to an existing solution. It also fills projectPaths with pipe-separated project
        /// file paths. A target folder that already exists when a new one was requested, or a
        /// folder that cannot be created, is reported by throwing an Exception.
        /// </summary>
        public static string WriteProject(WizardDataMvc wizardData, ref string projectPaths)
        {

            string solutionName = wizardData.ProjectName;
            // For working folder C:\Work and name Foo, the target is C:\Work\Foo when
            // CreateSolutionFolder is set and C:\Work otherwise.
            string solutionFolder = wizardData.ProjectWorkingFolder + (wizardData.CreateSolutionFolder ? "\\" + solutionName : "");
            DirectoryInfo solutionDir;

            string zipExe;
            string zipFile;

            solutionDir = new DirectoryInfo(solutionFolder);

            // A fresh solution folder must not exist yet. When building into the working folder
            // itself, an existing folder is accepted and the template is extracted into it.
            if (wizardData.CreateSolutionFolder)
            {
                if (solutionDir.Exists)
                {
                    throw new Exception("Error creating project. Folder already exists on disk. Please select a different project name or location");
                }
            }
            else
            {
                //build into existing folder
            }
            try
            {
                // Creation is skipped for a folder that is already there. Any failure is rethrown
                // with the folder path, and the original exception is kept as the inner exception.
                if (!solutionDir.Exists)
                {
                    solutionDir.Create();
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Error creating project. Error creating folder: " + solutionDir + ". Possible invalid foldername", exc);
            }

            // The template must be fully extracted before UpdateProjectFiles runs, because every
            // later step moves or edits the extracted template files.
            zipExe = GetZipExe();
            zipFile = GetMultiWizardZipFile(WizardZipFile);

            //extract wizard solution to the appropriate location.
            CopyAndExtractMultiTierSample(zipExe,
                zipFile,
                solutionFolder);


            // The result of UpdateProjectFiles is returned unchanged, and projectPaths is passed
            // on by ref so the caller receives the paths it collects.
            return UpdateProjectFiles(wizardData,
                solutionFolder, solutionName,
                wizardData.CodeEnvironment, wizardData.MultiTierProject, wizardData.IsNewSolution,
                ref projectPaths);
        }
        /// <summary>
        /// Runs the renaming steps in a fixed order. The Mvc project comes first, then either the
        /// single-tier cleanup or the Business and Data project updates, and the solution file
        /// last. The single-tier steps depend on the Mvc folder already carrying its new name, and
        /// they still refer to the solution file by its stub name.
        /// </summary>
        private static string UpdateProjectFiles(WizardDataMvc wizardData,
            string extractLocation, string solutionName,
            Enums.Environment environment, bool multiTier, bool isNewSolution,
            ref string projectPaths)
        {
            // Guid.ToString gives lowercase hex, so each GUID is upper-cased to the same form as
            // the template constants, for example 6069F08E-1105-....
            Guid mvcGuid = Guid.NewGuid();
            string mvcGuidString = mvcGuid.ToString().ToUpper();
            Guid businessGuid = Guid.NewGuid();
            string businessGuidString = businessGuid.ToString().ToUpper();
            Guid dataGuid = Guid.NewGuid();
            string dataGuidString = dataGuid.ToString().ToUpper();


            // Each entry joins a template GUID to its fresh replacement with a pipe, in the form
            // TEMPLATEGUID|NEWGUID. The same array goes to every ReplaceGuids call, so all project
            // files and the solution file receive the same new GUIDs.
            string[] guidConcats = new string[] { MvcProjectGuid + "|" + mvcGuidString
                , BusinessProjectGuid + "|" + businessGuidString, DataProjectGuid + "|" + dataGuidString};


            // UpdateMvcProject's return value sets projectPaths, so anything the caller passed in
            // is discarded. In the multi-tier branch the Data and then the Business project paths
            // are appended, giving for example
            // C:\Work\Foo\Foo.Mvc\Foo.Mvc.csproj|...\Foo.Data.csproj|...\Foo.Business.csproj.
            Console.WriteLine("Updating mvc layer project file");
            //Update MVC project file
            projectPaths = UpdateMvcProject(extractLocation,
                WizardStubName, solutionName,
                guidConcats, environment,
                wizardData.DataSourceType, wizardData.UseRepository, wizardData.UseAspIdentity,
                wizardData.MultiTierProject
                );
            Console.WriteLine("Updated mvc layer project file");

            // In single-tier mode the Business and Data code lives in the Mvc project under
            // BusinessObjects and DataObjects. The separate projects are handled by base class
            // helpers that receive the stub-based solution name, because the .sln file is only
            // renamed later in UpdateSolutionNamespace.
            if (!multiTier)
            {
                Console.WriteLine("Removing data layer project..");
                //remove Data project
                RemoveDataProject(extractLocation,
                    WizardStubName, WizardStubName + "Solution", MvcProjectGuid);
                Console.WriteLine("Removing data layer project");

                Console.WriteLine("Removing business layer project..");
                //remove Business project
                RemoveBusinessProject(extractLocation,
                    WizardStubName, WizardStubName + "Solution", BusinessProjectGuid);
                Console.WriteLine("Removing data layer project");

                // The fresh business GUID is passed here rather than the template constant,
                // because UpdateMvcProject has already run ReplaceGuids on the Mvc project file.
                // The folder is addressed through solutionName and the Mvc suffix because it was
                // renamed in that same step.
                Console.WriteLine("Removing business layer project reference");
                //remove Business project references from Mvc project
                RemoveBusinessProjectReference(extractLocation,
                    WizardStubName, solutionName, "Mvc", businessGuidString);
                // These run after UpdateMvcProject because they open files under solutionName.Mvc,
                // a folder that exists only once that step has moved the template folder.
                Console.WriteLine("Removing business layer project reference");
                //Update business objects within Mvc project
                UpdateMvcBusinessObjects(extractLocation,
                    WizardStubName, solutionName,
                    wizardData.DataSourceType, wizardData.UseRepository, wizardData.UseAspIdentity);
                //Update data objects within Mvc project
                UpdateMvcDataObjects(extractLocation,
                    WizardStubName, solutionName);
            }
            else
            {
                // Data is processed before Business, and both are processed before the solution
                // file, so their folders and project files carry the new names when the solution
                // text is rewritten.
                Console.WriteLine("Updating data layer project file");
                //Update Data project file
                projectPaths = projectPaths + "|" + UpdateDataProject(extractLocation,
                    WizardStubName, solutionName,
                    guidConcats, environment
                    );
                Console.WriteLine("Updated data layer project file");

                // After the Business project is updated, RemoveBusinessAndDataFolders is called on
                // the Mvc project. In multi-tier mode that code lives in the separate projects.
                Console.WriteLine("Updating business layer project file");
                //Update Business project file
                projectPaths = projectPaths + "|" + UpdateBusinessProject(extractLocation,
                    WizardStubName, solutionName,
                    guidConcats, environment,
                    wizardData.DataSourceType, wizardData.UseRepository, wizardData.UseAspIdentity
                    );
                Console.WriteLine("Updated business layer project file");

                //remove Business and Data folders
                RemoveBusinessAndDataFolders(extractLocation,
                    WizardStubName, solutionName, "Mvc");
            }

            // The solution file is edited even when it is deleted right afterwards, so the
            // renaming and the GUID handling run the same way in both cases.
            Console.WriteLine("Updating solution file");
            //Update Solution
            string solutionFile = UpdateSolutionNamespace(extractLocation,
                WizardStubName, solutionName,
                guidConcats, environment);
            Console.WriteLine("Updated solution file");

            // When the output is not a new solution, the rewritten .sln is deleted and an empty
            // string is returned in place of its path.
            if (!isNewSolution)
            {
                File.Delete(solutionFile);
                solutionFile = "";
            }

            return solutionFile;

        }



        /// <summary>
        /// Renames the template solution file to solutionName.sln, then rewrites its text in two
        /// passes. The stub name becomes the solution name first, then .RestApi becomes .Mvc. For
        /// solution Foo, CodeTriggerRestApiWizard.RestApi turns into Foo.RestApi and then into
        /// Foo.Mvc. The second pattern escapes its dot, so only a literal .RestApi matches. Returns
        /// the full path of the renamed file.
        /// </summary>
        protected static string UpdateSolutionNamespace(string extractLocation, string stubName, string solutionName,
            string[] guidConcats, Enums.Environment environment)
        {
            //rename the sln file to the new solution name
            string oldName = stubName + "Solution.sln";
            string newName = solutionName + ".sln";
            // File.Move throws if solutionName.sln already exists in the folder. That can happen
            // when building into an existing folder without creating a solution folder.
            File.Move(extractLocation + "\\" + oldName, extractLocation + "\\" + newName);
            //read all text from the solution file
            
            File.WriteAllText(extractLocation + "\\" + newName, 
                Regex.Replace(File.ReadAllText(extractLocation + "\\" + newName)
                , stubName, solutionName));
            //replace the namespace name in the solution
            File.WriteAllText(extractLocation + "\\" + newName,
                Regex.Replace(File.ReadAllText(extractLocation + "\\" + newName)
                , "\\.RestApi", ".Mvc"));
            ReplaceGuids(new string[] { extractLocation + "\\" + newName },
                guidConcats);

            // Runs after the GUID replacement, so it receives the fully rewritten solution file.
            // The same order is used for every project file below.
            DowngradeProjectToVersion(extractLocation + "\\" + newName, environment);

            return extractLocation + "\\" + newName;
        }

        /// <summary>
        /// Turns the template web project into solutionName.Mvc and returns the path of its project
        /// file. The template ships paired identity and no-identity variants of the csproj,
        /// Web.config and packages.config. The variant that is not needed is deleted, so exactly
        /// one of each remains under the standard name. Namespaces are then rewritten, identity
        /// artefacts are trimmed or respelled, and the GUID replacement and downgrade run on the
        /// project file.
        /// </summary>
        private static string UpdateMvcProject(string extractLocation,
            string stubName, string solutionName,
            string[] guidConcats, Enums.Environment environment,
            Enums.DataSourceType dataSourceType, bool useRepository, bool useAspIdentity,
            bool multiTier)
        {
            //rename the folder containing the project files
            bool noIdentity = !useAspIdentity;
            //Source folder
            string sourceFolder = extractLocation + "\\" + stubName + ".RestApi";
            //Destination folder
            string destinationFolder = extractLocation + "\\" + solutionName + ".Mvc";

            // The template names use csProj while the new names use csproj. Both the identity and
            // the no-identity variant must be present in the template, because File.Move throws
            // when its source file is missing.
            string oldProjectFile = stubName + ".RestApi.csProj";
            string oldNoIdentityProjectFile = stubName + ".RestApi_noidentity.csProj";
            string projectFile = solutionName + ".Mvc.csproj";
            string noIdentityProjectFile = solutionName + ".Mvc_noidentity.csproj";

            // Directory.Move throws if solutionName.Mvc already exists under the extract location.
            Directory.Move(sourceFolder, destinationFolder);

            //Replace RestApi with Mvc in csproj file names
            File.Move(destinationFolder + "\\" + oldProjectFile,
                destinationFolder + "\\" + projectFile);
            File.Move(destinationFolder + "\\" + oldNoIdentityProjectFile,
                destinationFolder + "\\" + noIdentityProjectFile);

            // Without identity, the identity source files, the account and manage views and the
            // identity variants of the csproj and configs are removed. The no-identity variants
            // are then moved into the standard names.
            if (noIdentity)
            {
                //Handle removal of identity references
                File.Delete(destinationFolder + "\\App_Start\\IdentityConfig.cs");
                File.Delete(destinationFolder + "\\App_Start\\Startup.Auth.cs");
                File.Delete(destinationFolder + "\\Startup.cs");
                File.Delete(destinationFolder + "\\Models\\AccountViewModels.cs");
                File.Delete(destinationFolder + "\\Models\\IdentityModels.cs");
                File.Delete(destinationFolder + "\\Models\\ManageViewModels.cs");
                File.Delete(destinationFolder + "\\Controllers\\AccountController.cs");
                File.Delete(destinationFolder + "\\Controllers\\ManageController.cs");
                File.Delete(destinationFolder + "\\Views\\Shared\\_LoginPartial.cshtml");
                File.Delete(destinationFolder + "\\Views\\Shared\\Lockout.cshtml");


                // DirectoryInfo.Delete with true removes each folder together with its contents.
                // Both folders must exist in the template, or the call throws.
                DirectoryInfo accountViewsDir = new DirectoryInfo(destinationFolder + "\\Views\\Account");
                DirectoryInfo manageViewsDir = new DirectoryInfo(destinationFolder + "\\Views\\Manage");

                accountViewsDir.Delete(true);
                manageViewsDir.Delete(true);

                // The identity project file is deleted before the no-identity file is moved onto
                // its name, because File.Move throws when the destination already exists.
                File.Delete(destinationFolder + "\\" + projectFile);//delete identity csproj file
                File.Delete(destinationFolder + "\\Web.config");//remove identity Web.config file
                File.Delete(destinationFolder + "\\packages.config");//remve packages.config file

                File.Move(destinationFolder + "\\" + noIdentityProjectFile,
                    destinationFolder + "\\" + projectFile);//use noidenity csproj file for wizard main implementation file
                File.Move(destinationFolder + "\\" + "Web_noidentity.config",
                    destinationFolder + "\\" + "Web.config");
                File.Move(destinationFolder + "\\" + "packages_noidentity.config",
                    destinationFolder + "\\" + "packages.config");

            }



            //delete no identity implementation files
            File.Delete(destinationFolder + "\\" + noIdentityProjectFile);
            // In the no-identity case these variant files have already been moved away.
            // File.Delete does nothing for a missing file in an existing folder, so the same three
            // deletes serve both cases.
            File.Delete(destinationFolder + "\\" + "Web_noidentity.config");
            File.Delete(destinationFolder + "\\" + "packages_noidentity.config");



            //Replace namespace in .cs files
            List<string> filesToEdit = new List<string>(new string[] { projectFile, "Properties\\Assemblyinfo.cs",
            "App_Start\\BundleConfig.cs", "App_Start\\FilterConfig.cs", "App_Start\\RouteConfig.cs", "App_Start\\WebApiConfig.cs", "Content\\bootstrap.css", "Content\\bootstrap.min.css", "Content\\site.css",
            "Controllers\\HomeController.cs", "Controllers\\SampleController.cs", "Models\\Class.cs", "SampleViews\\Web.config", "Views\\Web.config",
            "Global.asax.cs",
            "Global.asax", "Web.config"});

            // The identity source files are edited only when they were kept. Editing a deleted
            // file would make File.ReadAllText throw.
            if (!noIdentity)
            {
                filesToEdit.AddRange(new string[] {"App_Start\\IdentityConfig.cs", "App_Start\\Startup.Auth.cs", "Controllers\\AccountController.cs",
                    "Controllers\\ManageController.cs", "Models\\AccountViewModels.cs", "Models\\IdentityModels.cs", "Models\\ManageViewModels.cs", "Startup.cs" });
            }


            foreach (string fileName in filesToEdit)
            {
                // Order matters here. The first pass turns "<stub>.RestApi" into "<stub>.Mvc", and
                // the second turns the stub into solutionName. For solution "Foo",
                // "<stub>.RestApi" becomes "Foo.Mvc".
                File.WriteAllText(destinationFolder + "\\" + fileName,
                    Regex.Replace(File.ReadAllText(destinationFolder + "\\" + fileName)
                    , stubName + ".RestApi", stubName + ".Mvc"));
                File.WriteAllText(destinationFolder + "\\" + fileName,
                    Regex.Replace(File.ReadAllText(destinationFolder + "\\" + fileName)
                    , stubName, solutionName));
            }

            // The Web.config step runs once for each list entry whose name contains Web.config,
            // which is three entries. After the first pass the identity namespace line is already
            // gone, so later passes find nothing to replace.
            foreach (string fileName in filesToEdit)
            {
                // The namespace line is matched after the earlier loop has rewritten the stub, so
                // the pattern uses solutionName, for example Foo.Business.Identity.
                if (noIdentity && fileName.Contains("Web.config"))
                {
                    string identityNamespace = "<add namespace=\"" + solutionName + ".Business.Identity\"/>";
                    File.WriteAllText(destinationFolder + "\\" + "Views\\Web.config"
                        , Regex.Replace(File.ReadAllText(destinationFolder + "\\" + "Views\\Web.config")
                        , identityNamespace, ""));
                    File.WriteAllText(destinationFolder + "\\" + "SampleViews\\Web.config"
                        , Regex.Replace(File.ReadAllText(destinationFolder + "\\" + "SampleViews\\Web.config")
                        , identityNamespace, ""));
                }

                // In single-tier mode, references to the separate layers are pointed at the
                // folders inside the Mvc project. For example Foo.Business.Identity becomes
                // Foo.BusinessObjects.Identity, and Foo.Data.X becomes Foo.DataObjects.X. The
                // project file is skipped.
                if (!multiTier && fileName.Contains(".csproj") == false)
                {
                    File.WriteAllText(destinationFolder + "\\" + fileName,
                        Regex.Replace(File.ReadAllText(destinationFolder + "\\" + fileName)
                        , solutionName + ".Business.", solutionName + ".BusinessObjects."));
                    File.WriteAllText(destinationFolder + "\\" + fileName,
                        Regex.Replace(File.ReadAllText(destinationFolder + "\\" + fileName)
                        , solutionName + ".Data.", solutionName + ".DataObjects."));

                }
            }







            // Runs after the namespace passes and only when identity files are kept.
            if (dataSourceType == Enums.DataSourceType.MYSQL55 && !noIdentity)
            {
                foreach (string fileName in filesToEdit)
                {
                    //MySQL explodes when you type identityuserclaim
                    string content = File.ReadAllText(destinationFolder + "\\" + fileName);
                    // The longer names must be replaced before IdentityUser. IdentityUserRole
                    // correctly becomes Identityuserrole, but if IdentityUser ran first it would
                    // become IdentityuserRole, and the IdentityUserRole pattern would no longer
                    // match.
                    content = Regex.Replace(content, "IdentityUserClaim"
                        , "Identityuserclaim");
                    content = Regex.Replace(content, "IdentityUserLogin"
                        , "Identityuserlogin");
                    content = Regex.Replace(content, "IdentityUserProfile"
                        , "Identityuserprofile");
                    content = Regex.Replace(content, "IdentityUserRole"
                        , "Identityuserrole");
                    content = Regex.Replace(content, "IdentityUser"
                        , "Identityuser");
                    content = Regex.Replace(content, "IdentityRole"
                        , "Identityrole");

                    File.WriteAllText(destinationFolder + "\\" + fileName, content);
                }
            }

            {

                // Without identity, these edits drop the remaining login and authentication
                // references from views, the sample controller and both view Web.config files.
                // Each pattern has to match the template text exactly, or the file is written back
                // unchanged.
                if (noIdentity)
                {


                    string fileText = File.ReadAllText(destinationFolder + "\\Views\\Shared\\_Layout.cshtml");
                    fileText = Regex.Replace(fileText, "@Html.Partial\\(\"_LoginPartial\"\\)", "");
                    File.WriteAllText(destinationFolder + "\\Views\\Shared\\_Layout.cshtml", fileText);

                    fileText = File.ReadAllText(destinationFolder + "\\Controllers\\SampleController.cs");
                    // Turning the if line into a comment leaves the statement after it to run
                    // unconditionally.
                    fileText = Regex.Replace(fileText, "if \\(HttpContext.Request.IsAuthenticated\\)", "//if (HttpContext.Request.IsAuthenticated)");
                    File.WriteAllText(destinationFolder + "\\Controllers\\SampleController.cs", fileText);

                    fileText = File.ReadAllText(destinationFolder + "\\SampleViews\\Web.config");
                    fileText = Regex.Replace(fileText, "<add namespace=\"" + solutionName + ".Business.Identity\"/>", "");
                    File.WriteAllText(destinationFolder + "\\SampleViews\\Web.config", fileText);

                    fileText = File.ReadAllText(destinationFolder + "\\Views\\Web.config");
                    fileText = Regex.Replace(fileText, "<add namespace=\"" + solutionName + ".Business.Identity\"/>", "");
                    File.WriteAllText(destinationFolder + "\\Views\\Web.config", fileText);

                    fileText = File.ReadAllText(destinationFolder + "\\Views\\Shared\\_Menu.cshtml");
                    // The opening @using/@if line and the closing brace with its
                    // end-of-authenticate-block marker are removed as a pair. The menu markup
                    // between them then renders for every request, and the Razor braces stay
                    // balanced. Removing only one of them would leave an unmatched brace.
                    fileText = Regex.Replace(fileText, "@using Microsoft.AspNet.Identity @if\\(Request.IsAuthenticated\\){", "");
                    fileText = Regex.Replace(fileText, "}<!--end of authenticate block-->", "");
                    File.WriteAllText(destinationFolder + "\\Views\\Shared\\_Menu.cshtml", fileText);

                }
                // In multi-tier mode these types come from the separate Business and Data
                // projects, so their Compile entries are stripped from the Mvc project file.
                if (multiTier)
                {
                    List<string> compileEntries = new List<string>(new string[] {
                        "<Compile Include=\"BusinessObjects\\\\Identity\\\\IdentityUser.cs\" />",
                        "<Compile Include=\"BusinessObjects\\\\Identity\\\\RoleStore.cs\" />",
                        "<Compile Include=\"BusinessObjects\\\\Identity\\\\UserStore.cs\" />",
                        "<Compile Include=\"BusinessObjects\\\\Interfaces\\\\IQueryableCollection.cs\" />",
                        "<Compile Include=\"BusinessObjects\\\\Interfaces\\\\IUnitOfWork.cs\" />",
                        "<Compile Include=\"BusinessObjects\\\\Interfaces\\\\IUnitOfWorkEntity.cs\" />",
                        "<Compile Include=\"DataObjects\\\\Interfaces\\\\IDataCriterion.cs\" />"
                    });
                    // In the regex each doubled backslash matches one literal backslash, so the
                    // pattern finds text such as <Compile
                    // Include="BusinessObjects\Identity\IdentityUser.cs" /> exactly as it appears
                    // in the csproj.
                    foreach (string compileEntry in compileEntries)
                    {
                        File.WriteAllText(destinationFolder + "\\" + projectFile,
                        Regex.Replace(File.ReadAllText(destinationFolder + "\\" + projectFile)
                        , compileEntry, ""));
                    }

                }
                // GUID replacement and the downgrade run after all text edits, so they act on the
                // final content of the project file.
                ReplaceGuids(new string[] { destinationFolder + "\\" + projectFile }
                    , guidConcats);

                DowngradeProjectToVersion(destinationFolder + "\\" + projectFile, environment);

                return destinationFolder + "\\" + projectFile;
            }
        }

        /// <summary>
        /// Renames the template business project to solutionName.Business and returns its project
        /// file path. Identity handling mirrors UpdateMvcProject. Without identity the Identity
        /// folder goes and the no-identity csproj takes the main name. With identity and a
        /// repository, the _repo versions of RoleStore and UserStore replace the default ones.
        /// useRepository has an effect only when identity is on.
        /// </summary>
        private static string UpdateBusinessProject(string extractLocation,
            string stubName, string solutionName,
            string[] guidConcats, Enums.Environment environment,
            Enums.DataSourceType dataSourceType, bool useRepository, bool useAspIdentity)
        {
            string sourceFolder = extractLocation + "\\" + stubName + ".Business";
            string destinationFolder = extractLocation + "\\" + solutionName + ".Business";

            string oldProjectFile = stubName + ".Business.csProj";
            string oldNoIdentityProjectFile = stubName + ".Business_noidentity.csProj";
            string projectFile = solutionName + ".Business.csproj";
            string noIdentityProjectFile = solutionName + ".Business_noidentity.csproj";
            bool noIdentity = !useAspIdentity;

            // The Business project keeps its suffix, and only the stub part of its name changes.
            // For example CodeTriggerRestApiWizard.Business becomes Foo.Business.
            Directory.Move(sourceFolder, destinationFolder);
            File.Move(destinationFolder + "\\" + oldProjectFile, destinationFolder + "\\" + projectFile);
            File.Move(destinationFolder + "\\" + oldNoIdentityProjectFile,
                    destinationFolder + "\\" + noIdentityProjectFile);

            if (noIdentity)
            {
                DirectoryInfo identityDir = new DirectoryInfo(destinationFolder + "\\Identity");
                identityDir.Delete(true);

                File.Delete(destinationFolder + "\\" + projectFile);
                File.Move(destinationFolder + "\\" + noIdentityProjectFile,
                    destinationFolder + "\\" + projectFile);
            }
            else if (useRepository)
            {
                File.Delete(destinationFolder + "\\" + "Identity\\RoleStore.cs");
                File.Delete(destinationFolder + "\\" + "Identity\\UserStore.cs");
                File.Move(destinationFolder + "\\" + "Identity\\RoleStore_repo.cs",
                    destinationFolder + "\\" + "Identity\\RoleStore.cs");
                File.Move(destinationFolder + "\\" + "Identity\\UserStore_repo.cs",
                    destinationFolder + "\\" + "Identity\\UserStore.cs");
            }

            // File.Delete throws DirectoryNotFoundException when the folder of the path is
            // missing. The Exists check is needed because the no-identity branch has already
            // deleted the Identity folder.
            File.Delete(destinationFolder + "\\" + noIdentityProjectFile);
            DirectoryInfo identityFolder = new DirectoryInfo(destinationFolder + "\\Identity");
            if (identityFolder.Exists)
            {
                File.Delete(destinationFolder + "\\" + "Identity\\RoleStore_repo.cs");
                File.Delete(destinationFolder + "\\" + "Identity\\UserStore_repo.cs");
            }


            // The project file is in the list, so its stub-based names and namespaces are
            // rewritten along with the sources.
            List<string> filesToEdit = new List<string>(new string[] {projectFile
                , "Properties\\Assemblyinfo.cs" , "Interfaces\\IUnitOfWork.cs", "Interfaces\\IQueryableCollection.cs"
                    , "Interfaces\\IUnitOfWorkEntity.cs", "Class1.cs"});

            if (!noIdentity)
            {
                filesToEdit.AddRange(new string[] { "Identity\\IdentityUser.cs", "Identity\\RoleStore.cs", "Identity\\UserStore.cs" });
            }

            // The same two passes as in the Mvc project: .RestApi first, then the stub, so that
            // <stub>.RestApi ends as solutionName.Mvc.
            foreach (string fileName in filesToEdit)
            {
                File.WriteAllText(destinationFolder + "\\" + fileName,
                    Regex.Replace(File.ReadAllText(destinationFolder + "\\" + fileName)
                    , stubName + ".RestApi", stubName + ".Mvc"));

                File.WriteAllText(destinationFolder + "\\" + fileName,
                    Regex.Replace(File.ReadAllText(destinationFolder + "\\" + fileName)
                    , stubName, solutionName));
            }

            // Same case-respelling as in the Mvc project, and for the same reason the longer type
            // names come before IdentityUser.
            if (dataSourceType == Enums.DataSourceType.MYSQL55 && !noIdentity)
            {
                foreach (string fileName in filesToEdit)
                {
                    //MySQL explodes when you type identityuserclaim
                    string content = File.ReadAllText(destinationFolder + "\\" + fileName);
                    content = Regex.Replace(content, "IdentityUserClaim"
                        , "Identityuserclaim");
                    content = Regex.Replace(content, "IdentityUserLogin"
                        , "Identityuserlogin");
                    content = Regex.Replace(content, "IdentityUserProfile"
                        , "Identityuserprofile");
                    content = Regex.Replace(content, "IdentityUserRole"
                        , "Identityuserrole");
                    content = Regex.Replace(content, "IdentityUser"
                        , "Identityuser");
                    content = Regex.Replace(content, "IdentityRole"
                        , "Identityrole");

                    File.WriteAllText(destinationFolder + "\\" + fileName, content);
                }
            }

            // The business project file receives the same GUID pairs as the other projects, so
            // references between the projects stay consistent after replacement.
            ReplaceGuids(new string[] { destinationFolder + "\\" + projectFile },
                guidConcats);

            DowngradeProjectToVersion(destinationFolder + "\\" + projectFile, environment);

            return destinationFolder + "\\" + projectFile;
        }

        /// <summary>
        /// Renames the template data project to solutionName.Data and rewrites the namespaces in
        /// its project file, AssemblyInfo and IDataCriterion. It has no identity or repository
        /// variants. Returns the project file path.
        /// </summary>
        private static string UpdateDataProject(string extractLocation,
            string stubName, string solutionName,
            string[] guidConcats, Enums.Environment environment)
        {
            //rename the folder containing the project files
            string sourceFolder = extractLocation + "\\" + stubName + ".Data";
            string destinationFolder = extractLocation + "\\" + solutionName + ".Data";

            string oldProjectFile = stubName + ".Data.csProj";
            string projectFile = solutionName + ".Data.csproj";

            // As with the other projects, Directory.Move throws if the destination folder exists,
            // and File.Move throws if the template project file is missing.
            Directory.Move(sourceFolder, destinationFolder);
            File.Move(destinationFolder + "\\" + oldProjectFile,
                destinationFolder + "\\" + projectFile);

            //Replace namespace in .cs files
            foreach (string fileName in new string[] { projectFile, "Properties\\Assemblyinfo.cs"
                , "Interfaces\\IDataCriterion.cs" })
            {
                // The .RestApi pass must run before the stub pass. Otherwise <stub>.RestApi would
                // become solutionName.RestApi and no longer match this pattern.
                File.WriteAllText(destinationFolder + "\\" + fileName,
                    Regex.Replace(File.ReadAllText(destinationFolder + "\\" + fileName)
                    , stubName + ".RestApi", stubName + ".Mvc"));

                File.WriteAllText(destinationFolder + "\\" + fileName,
                    Regex.Replace(File.ReadAllText(destinationFolder + "\\" + fileName)
                    , stubName, solutionName));
            }


            // The GUID replacement and the downgrade follow the text edits, as in the other Update
            // methods.
            ReplaceGuids(new string[] { destinationFolder + "\\" + projectFile },
                guidConcats);
            DowngradeProjectToVersion(destinationFolder + "\\" + projectFile, environment);

            return destinationFolder + "\\" + projectFile;
        }
        /// <summary>
        /// Single-tier only. Runs after UpdateMvcProject has renamed the folder to
        /// solutionName.Mvc, and rewrites the stub in the data-object interface kept inside the Mvc
        /// project. No .RestApi pass is applied to this file.
        /// </summary>
        private static void UpdateMvcDataObjects(string extractLocation,
            string stubName, string solutionName)
        {
            string mvcFolder = extractLocation + "\\" + solutionName + ".Mvc";

            //Replace namespace in .cs files
            foreach (string fileName in new string[] { "DataObjects\\Interfaces\\IDataCriterion.cs" })
            {
                File.WriteAllText(mvcFolder + "\\" + fileName,
                    Regex.Replace(File.ReadAllText(mvcFolder + "\\" + fileName)
                    , stubName, solutionName));
            }

        }


        /// <summary>
        /// Single-tier only. Applies the identity and repository choices to the
        /// BusinessObjects\Identity folder inside the Mvc project, then rewrites the stub and, for
        /// MySQL with identity, respells the identity type names. The project file and AssemblyInfo
        /// were already rewritten by UpdateMvcProject, so the stub pass usually finds no match in
        /// them.
        /// </summary>
        private static void UpdateMvcBusinessObjects(string extractLocation,
            string stubName, string solutionName,
            Enums.DataSourceType dataSourceType, bool useRepository, bool useAspIdentity)
        {
            string mvcFolder = extractLocation + "\\" + solutionName + ".Mvc";
            string projectFile = solutionName + ".Mvc.csproj";

            bool noIdentity;

            // The assignment sets noIdentity and tests it in one step, so the variable is
            // definitely assigned before the check that extends filesToEdit.
            if (noIdentity = !useAspIdentity)
            {
                //Delete the Identity folder
                DirectoryInfo identityDir = new DirectoryInfo(mvcFolder + "\\BusinessObjects\\Identity");
                identityDir.Delete(true);
            }
            else if (useRepository)
            {
                // With identity and a repository, the _repo versions replace the default stores
                // under the standard names. The defaults are deleted first because File.Move
                // throws on an existing destination.
                File.Delete(mvcFolder + "\\" + "BusinessObjects\\Identity\\RoleStore.cs");
                File.Delete(mvcFolder + "\\" + "BusinessObjects\\Identity\\UserStore.cs");
                File.Move(mvcFolder + "\\" + "BusinessObjects\\Identity\\RoleStore_repo.cs",
                    mvcFolder + "\\" + "BusinessObjects\\Identity\\RoleStore.cs");
                File.Move(mvcFolder + "\\" + "BusinessObjects\\Identity\\UserStore_repo.cs",
                    mvcFolder + "\\" + "BusinessObjects\\Identity\\UserStore.cs");
            }
            // The check guards against File.Delete throwing for a missing folder after the
            // Identity folder was removed. When the _repo files were already moved, deleting them
            // does nothing.
            if (new DirectoryInfo(mvcFolder + "\\" + "BusinessObjects\\Identity").Exists)
            {
                File.Delete(mvcFolder + "\\" + "BusinessObjects\\Identity\\RoleStore_repo.cs");
                File.Delete(mvcFolder + "\\" + "BusinessObjects\\Identity\\UserStore_repo.cs");
            }

            // The identity files are added only when they were kept, because reading a deleted
            // file would throw.
            List<string> filesToEdit = new List<string>(new string[] { projectFile
                ,"Properties\\Assemblyinfo.cs" , "BusinessObjects\\Interfaces\\IUnitOfWork.cs"
                    , "BusinessObjects\\Interfaces\\IQueryableCollection.cs", "BusinessObjects\\Interfaces\\IUnitOfWorkEntity.cs" });

            if (!noIdentity)
            {
                filesToEdit.AddRange(new string[] { "BusinessObjects\\Identity\\IdentityUser.cs"
                    , "BusinessObjects\\Identity\\RoleStore.cs", "BusinessObjects\\Identity\\UserStore.cs" });
            }

            //Replace namespace in .cs files
            foreach (string fileName in filesToEdit)
            {
                // The stub is replaced directly by solutionName here, with no .RestApi pass,
                // unlike the separate project updates.
                File.WriteAllText(mvcFolder + "\\" + fileName,
                    Regex.Replace(File.ReadAllText(mvcFolder + "\\" + fileName)
                    , stubName, solutionName));
            }
            // The longer names again precede IdentityUser, so that for example IdentityUserClaim
            // becomes Identityuserclaim rather than IdentityuserClaim.
            if (dataSourceType == Enums.DataSourceType.MYSQL55 && !noIdentity)
            {
                foreach (string fileName in filesToEdit)
                {
                    //MySQL explodes when you type identityuserclaim
                    string content = File.ReadAllText(mvcFolder + "\\" + fileName);
                    content = Regex.Replace(content, "IdentityUserClaim"
                        , "Identityuserclaim");
                    content = Regex.Replace(content, "IdentityUserLogin"
                        , "Identityuserlogin");
                    content = Regex.Replace(content, "IdentityUserProfile"
                        , "Identityuserprofile");
                    content = Regex.Replace(content, "IdentityUserRole"
                        , "Identityuserrole");
                    content = Regex.Replace(content, "IdentityUser"
                        , "Identityuser");
                    content = Regex.Replace(content, "IdentityRole"
                        , "Identityrole");

                    File.WriteAllText(mvcFolder + "\\" + fileName, content);
                }
            }
        }

        /// <summary>
        /// Returns null for every input, without reading wizardData.
        /// </summary>
        public static string PostProcess(WizardDataMvc wizardData)
        {
            return null;
        }


    }
}
