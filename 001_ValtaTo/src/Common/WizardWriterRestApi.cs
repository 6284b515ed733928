/*
 * Generates a REST API solution on disk from a zipped template. WriteProject prepares the target
 * folder and extracts the template into it, then WriteMultilayerProjectFiles renames and rewrites
 * the template's projects. The template's folders, project files and source text carry the token
 * CodeTriggerRestApiWizard, and each writer replaces that token with the chosen project name. Each
 * writer also keeps either the identity or the no-identity variant of a file, or the repository
 * variant, and deletes the others. For a multi-tier project the REST API, Data and Business
 * projects are all kept; otherwise Business and Data are dropped and the REST API project's own
 * BusinessObjects and DataObjects folders are prepared instead. Later steps find folders by the
 * new project name, so they depend on the renames done earlier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Windows.Forms;
using MySql.Data.MySqlClient;

namespace ValtaTo.Common
{
    /// <summary>
    /// Every member is static and works on files in the working folder, so callers need no instance
    /// and no state survives between calls.
    /// </summary>
    public sealed class WizardWriterRestApi : WizardWriterBase
    {
        #region replacement text
        /// <summary>
        /// Template folders, project files and source text contain this token. Each writer renames
        /// paths that start with it and replaces every occurrence in its listed files with the
        /// project name. It has no regex metacharacters, so when used as a Regex pattern it matches
        /// literally.
        /// </summary>
        private const string sReplaceTokenClassName = "CodeTriggerRestApiWizard";
        #endregion

        /// <summary>
        /// Name of the template archive that GetMultiWizardZipFile resolves before extraction.
        /// </summary>
        const string WIZARD_REST_API_ZIP_FILE = @"\WizardRestApi.zip";

        /// <summary>
        /// Each of these three constants is paired with a newly generated GUID in the filter built
        /// by WriteMultilayerProjectFiles. The pairing is one per project (REST API, Business,
        /// Data).
        /// </summary>
        private const string sProjectGuidProject = "6069F08E-1105-4A44-82AA-1E767A08905E";
        private const string sProjectGuidBusiness = "C27CF111-7543-4116-97E0-952A58748C5C";
        private const string sProjectGuidData = "27EE7E3D-5C6B-4651-83DE-BCAAB1284BC5";


        /// <summary>
        /// Empty constructor; all behaviour is in static methods.
        /// </summary>
        public WizardWriterRestApi()
        {
        }

        /// <summary>
        /// This does all the project writing for the writing of the REST API project
        /// </summary>
        /// <param name="wizardData">The data object that contains all the info gathered in the wizard.</param>
        /// <returns></returns>
        public static string WriteProject(WizardDataRestApi wizardData, ref string projectPaths)
        {

            // Example: ProjectWorkingFolder "D:\Work", ProjectName "Shop" and CreateSolutionFolder
            // true give the working folder "D:\Work\Shop". With CreateSolutionFolder false the
            // files go straight into "D:\Work".
            string sProjectName = wizardData.ProjectName;
            string sWorkingDir = wizardData.ProjectWorkingFolder + (wizardData.CreateSolutionFolder ? @"\" + sProjectName : "");
            DirectoryInfo diPath;

            diPath = new DirectoryInfo(sWorkingDir);
            //if creating a solution folder then it of course should not exist
            if (wizardData.CreateSolutionFolder)
            {
                // A new solution folder must not already exist, because the later steps move,
                // delete and overwrite template files by fixed names. An existing folder could
                // lose files or make a Directory.Move fail partway.
                if (diPath.Exists)
                {
                    //we don't want to write to an existing folder because we are potentially removing or modifying files
                    //that already exist on disk.
                    throw (new Exception("Error creating project. Folder already exists on disk. Please select a different project name or location"));
                }
            }

            //make sure folder exists
            try
            {
                // When no solution folder is requested, an existing working folder is accepted and
                // written into. Only creation failures are wrapped here, with the original
                // exception kept as the inner exception.
                if (diPath.Exists == false)
                {
                    diPath.Create();					//create the folder we will write to
                }
            }
            catch (Exception ex)
            {
                throw (new Exception("Error creating project. Error creating folder: " + diPath + ". Possible invalid foldername", ex));
            }

            // The archive tool and the template archive are located first, then the template is
            // extracted into the working folder. Every later step expects the extracted template
            // names to be present on disk.
            var zipFile = GetZipExe();
            var filePath = GetMultiWizardZipFile(WIZARD_REST_API_ZIP_FILE);

            CopyAndExtractMultiTierSample(zipFile, filePath, sWorkingDir);

            // MultiTierProject selects the layered layout, and IsNewSolution decides whether the
            // solution file is kept. The return value is the solution file path, or "" when no
            // solution file is kept.
            return WriteMultilayerProjectFiles(wizardData, sWorkingDir, sProjectName, wizardData.CodeEnvironment, wizardData.MultiTierProject, wizardData.IsNewSolution, ref projectPaths);
        }
        /// <summary>
        /// Drives the rewrite of the extracted template in a fixed order: the REST API project
        /// first, then either the Data and Business projects or the single-tier cleanup, and the
        /// solution file last. projectPaths collects each written project file path.
        /// </summary>
        private static string WriteMultilayerProjectFiles(WizardDataRestApi wizardData, string sWorkingDir, string sProjectName, Enums.Environment environment, bool useData, bool createSolutionFile, ref string projectPaths)
        {
            // New upper-case GUIDs are made for each run, so two generated solutions never share
            // project GUIDs.
            string projectGuid = Guid.NewGuid().ToString().ToUpper();
            string businessProjectGuid = Guid.NewGuid().ToString().ToUpper();
            string dataProjectGuid = Guid.NewGuid().ToString().ToUpper();

            // Each entry has the form "templateGuid|newGuid". The same filter goes to every
            // project file and to the solution file, so references between projects and the
            // solution stay consistent after replacement.
            var projectFilter = new string[]
            {
                sProjectGuidData + "|" + dataProjectGuid,
                sProjectGuidBusiness + "|" + businessProjectGuid,
                sProjectGuidProject + "|" + projectGuid
            };

            Console.WriteLine("Updating restapi project file");
            // The REST API project file path always starts projectPaths, overwriting whatever the
            // caller passed in. Any later paths are appended after a '|' separator.
            projectPaths = WriteRestApiProjectFile(sWorkingDir, sReplaceTokenClassName, sProjectName, projectFilter, environment, wizardData.DataSourceType,wizardData.UseRepository, wizardData.UseAspIdentity, wizardData.MultiTierProject);
            Console.WriteLine("Updated service layer project file");

            // In single-tier mode the REST API project carries its own business and data code. The
            // separate layer projects and every reference to them are removed, and the REST API
            // project's BusinessObjects and DataObjects files are prepared instead.
            if (useData == false)
            {
                //this is a standalone REST API domain project. remove the Business and Data layers
                Console.WriteLine("Removing data layer project..");
                RemoveDataProject(sWorkingDir, sReplaceTokenClassName, "CodeTriggerRestApiWizardSolution", sProjectGuidData);
                Console.WriteLine("Removing data layer project");
                Console.WriteLine("Removing business layer project..");
                RemoveBusinessProject(sWorkingDir, sReplaceTokenClassName, "CodeTriggerRestApiWizardSolution", sProjectGuidBusiness);
                Console.WriteLine("Removing data layer project");
                //then remove the Business project and Data project references
                Console.WriteLine("Removing business layer project reference");
                // The reference is removed by the new business GUID, not the template one. This
                // works only because WriteRestApiProjectFile has already run ReplaceGuids on the
                // REST API project file.
                RemoveBusinessProjectReference(sWorkingDir, sReplaceTokenClassName, sProjectName, "RestApi", businessProjectGuid);
                Console.WriteLine("Removing business layer project reference");
                //Remove the versions of source code that are supporting collections(_repo versions) and remove the extraenous Repositories directory
                RemoveCollectionSupportAndRepositories(sWorkingDir, sReplaceTokenClassName, sProjectName, wizardData.DataSourceType, wizardData.UseRepository, wizardData.UseAspIdentity);
                RemoveBackwardsCompatibilityCodeForFullMvc(sWorkingDir, sReplaceTokenClassName, sProjectName);
            }
            else
            {
                Console.WriteLine("Updating data layer project file");
                // Multi-tier example: projectPaths ends as
                // "…\Shop.RestApi\Shop.RestApi.csproj|…\Shop.Data\Shop.Data.csproj|…\Shop.Business\Shop.Business.csproj".
                // The data project comes before the business project.
                projectPaths = projectPaths + "|" + WriteDataProjectFile(sWorkingDir, sReplaceTokenClassName, sProjectName, projectFilter, environment);
                Console.WriteLine("Updated data layer project file");
                Console.WriteLine("Updating business layer project file");
                projectPaths = projectPaths + "|" + WriteBusinessProjectFile(sWorkingDir, sReplaceTokenClassName, sProjectName, projectFilter, environment, wizardData.DataSourceType, wizardData.UseRepository, wizardData.UseAspIdentity);
                Console.WriteLine("Updated business layer project file");
                //Remove Identity Directories from Business and Data layers
                RemoveBusinessAndDataFolders(sWorkingDir, sReplaceTokenClassName, sProjectName, "RestApi");
            }

            Console.WriteLine("Updating solution file");
            // The solution namespace and GUIDs are updated even when the file is about to be
            // deleted, because UpdateSolutionNamespace is what yields the file name to delete.
            string slnfilename = UpdateSolutionNamespace(sWorkingDir, sReplaceTokenClassName, sProjectName, projectFilter, environment);
            Console.WriteLine("Updated solution file");

            // When adding to an existing solution, the generated .sln is removed and "" is
            // returned, so the caller only receives the project paths.
            if (createSolutionFile != true)
            {
                File.Delete(slnfilename);
                slnfilename = "";
            }


            return slnfilename;
        }

        /// <summary>
        /// Renames the template REST API folder and project file to the project name and keeps
        /// either the identity or the no-identity variants. It replaces the token in the listed
        /// files, applies namespace, MySQL and no-identity text edits, then runs the GUID and
        /// version steps on the project file. useData carries MultiTierProject, and the method
        /// returns the final project file path.
        /// </summary>
        private static string WriteRestApiProjectFile(string sWorkingDir, string sReplaceTokenClassName, string sProjectName, string[] filter, Enums.Environment environment, Enums.DataSourceType dataSourceType,bool useRepository, bool useAspIdentity, bool useData)
        {
            // The "identity groups" mode is simply the opposite of ASP.NET Identity. Every later
            // branch tests one flag or the other, never both independently.
            bool useIdentityGroups = !useAspIdentity;
            string othercstoprojectpath = sWorkingDir + "\\" + sReplaceTokenClassName + ".RestApi";
            string projectpath = sWorkingDir + "\\" + sProjectName + ".RestApi";
            string identityproject = sReplaceTokenClassName + ".RestApi.csProj";
            string identityprojectnoidentity = sReplaceTokenClassName + ".RestApi_noidentity.csProj";
            string codeTriggerProject = sProjectName + ".RestApi.csproj";
            string codeTriggerProjectNoIdentity = sProjectName + ".RestApi_noidentity.csproj";

            // The template folder is moved before any file operation. Every path below is built on
            // projectpath, the new name.
            Directory.Move(othercstoprojectpath, projectpath);
            // Both project variants are renamed so the kept one can later be moved onto the final
            // ".csproj" name. The source uses ".csProj" casing, the targets ".csproj".
            File.Move(projectpath + "\\" + identityproject, projectpath + "\\" + codeTriggerProject);
            File.Move(projectpath + "\\" + identityprojectnoidentity, projectpath + "\\" + codeTriggerProjectNoIdentity);

            // Without ASP.NET Identity, the account and manage code, views and identity startup
            // files are deleted. The no-identity project file, Web.config and packages.config are
            // then moved over the standard names. The deletes of the standard names must come
            // first, because File.Move fails when the target already exists.
            if (!useAspIdentity)
            {
                File.Delete(projectpath + "\\App_Start\\IdentityConfig.cs");
                File.Delete(projectpath + "\\App_Start\\Startup.Auth.cs");
                File.Delete(projectpath + "\\Startup.cs");
                File.Delete(projectpath + "\\Models\\AccountViewModels.cs");
                File.Delete(projectpath + "\\Models\\IdentityModels.cs");
                File.Delete(projectpath + "\\Models\\ManageViewModels.cs");
                File.Delete(projectpath + "\\Controllers\\AccountController.cs");
                File.Delete(projectpath + "\\Controllers\\ManageController.cs");
                File.Delete(projectpath + "\\Views\\Shared\\_LoginPartial.cshtml");
                File.Delete(projectpath + "\\Views\\Shared\\Lockout.cshtml");
                DirectoryInfo accountViewsFolder = new DirectoryInfo(projectpath + "\\Views\\Account");
                accountViewsFolder.Delete(true);
                DirectoryInfo manageViewsFolder = new DirectoryInfo(projectpath + "\\Views\\Manage");
                manageViewsFolder.Delete(true);
                File.Delete(projectpath + "\\" + codeTriggerProject);
                File.Delete(projectpath + "\\Web.config");
                File.Delete(projectpath + "\\packages.config");
                File.Move(projectpath + "\\" + codeTriggerProjectNoIdentity, projectpath + "\\" + codeTriggerProject);
                File.Move(projectpath + "\\Web_noidentity.config", projectpath + "\\Web.config");
                File.Move(projectpath + "\\packages_noidentity.config", projectpath + "\\packages.config");
            }
            // These clear the unused no-identity variants when identity is used. When identity is
            // off, the variants were already moved away, and File.Delete does not throw for a
            // missing file.
            File.Delete(projectpath + "\\" + codeTriggerProjectNoIdentity);
            File.Delete(projectpath + "\\Web_noidentity.config");
            File.Delete(projectpath + "\\packages_noidentity.config");

            // Files in this list get the token replaced. The project file is listed under its
            // lower-case ".csproj" name, which the later Contains(".csproj") test relies on.
            List<string> codeTriggerProjectFilenames = new List<string>
            {
                codeTriggerProject,
                "Properties\\Assemblyinfo.cs",
                "App_Start\\BundleConfig.cs",
                "App_Start\\FilterConfig.cs",
                "App_Start\\RouteConfig.cs",
                "App_Start\\WebApiConfig.cs",
                "Content\\bootstrap.css",
                "Content\\bootstrap.min.css",
                "Content\\site.css",
                "Controllers\\HomeController.cs",
                "Controllers\\SampleController.cs",
                "Models\\Class.cs",
                "SampleViews\\Web.config",
                "Views\\Web.config",
                "Global.asax.cs",
                "Global.asax",
                "Web.config"
            };
            // Identity source files are only listed when they still exist. Reading a file deleted
            // in the no-identity branch would throw.
            if (useAspIdentity)
            {
                codeTriggerProjectFilenames.AddRange(new string[] {
                "App_Start\\IdentityConfig.cs",
                "App_Start\\Startup.Auth.cs",
                "Controllers\\AccountController.cs",
                "Controllers\\ManageController.cs",
                "Models\\AccountViewModels.cs",
                "Models\\IdentityModels.cs",
                "Models\\ManageViewModels.cs",
                "Startup.cs"
                });
            }
            // Every listed file is read and rewritten in full, with each token occurrence replaced
            // by the project name.
            foreach (string file in codeTriggerProjectFilenames)
            {
                File.WriteAllText(projectpath + "\\" + file, Regex.Replace(File.ReadAllText(projectpath + "\\" + file), sReplaceTokenClassName, sProjectName));
            }

            foreach (string file in codeTriggerProjectFilenames)
            {
                // "Web.config" matches three list entries, so both view Web.config files are
                // edited up to three times. After the first pass the namespace line is gone, so
                // the repeats change nothing.
                if (useIdentityGroups && file.Contains("Web.config"))
                {
                    string toreplace = "<add namespace=\"" + sProjectName + ".Business.Identity\"/>";
                    File.WriteAllText(projectpath + "\\Views\\Web.config", Regex.Replace(File.ReadAllText(projectpath + "\\Views\\Web.config"), toreplace, ""));
                    File.WriteAllText(projectpath + "\\SampleViews\\Web.config", Regex.Replace(File.ReadAllText(projectpath + "\\SampleViews\\Web.config"), toreplace, ""));
                }
                //namespaces need to be fixed up with imports for addl layers
                if (useData == false && file.Contains(".csproj") == false)
                {
                    File.WriteAllText(projectpath + "\\" + file, Regex.Replace(File.ReadAllText(projectpath + "\\" + file), sProjectName + ".Business.", sProjectName + ".BusinessObjects."));
                    File.WriteAllText(projectpath + "\\" + file, Regex.Replace(File.ReadAllText(projectpath + "\\" + file), sProjectName + ".Data.", sProjectName + ".DataObjects."));
                }

            }

            //MYSQL and MariaDB fix up. (MariaDB is only supported as Entity Framework Code only since MariaDB does not have our supported ADO.Net provider.)
            //MySQL and MariaDB have pluralization of mysql database tables based on their linux case sensitivity(by default) the pluralizer and singlurizer need help
            if ((dataSourceType == Enums.DataSourceType.MYSQL55) && useIdentityGroups == false)
            {
                foreach (string file in codeTriggerProjectFilenames)
                {
                    string projectFileText = File.ReadAllText(projectpath + "\\" + file);
                    projectFileText = Regex.Replace(projectFileText, "IdentityUserClaim", "Identityuserclaim");
                    projectFileText = Regex.Replace(projectFileText, "IdentityUserLogin", "Identityuserlogin");
                    projectFileText = Regex.Replace(projectFileText, "IdentityUserProfile", "Identityuserprofile");
                    projectFileText = Regex.Replace(projectFileText, "IdentityUserRole", "Identityuserrole");
                    projectFileText = Regex.Replace(projectFileText, "IdentityUser", "Identityuser");
                    projectFileText = Regex.Replace(projectFileText, "IdentityRole", "Identityrole");
                    File.WriteAllText(projectpath + "\\" + file, projectFileText);
                }
            }

            // Without ASP.NET Identity, login UI and authentication checks are removed from the
            // layout, sample controller, view Web.configs and menu.
            if(useIdentityGroups)
            {
                string projectFileText;
                projectFileText = File.ReadAllText(projectpath + "\\Views\\Shared\\_Layout.cshtml");
                projectFileText = Regex.Replace(projectFileText, "@Html.Partial\\(\"_LoginPartial\"\\)", "");
                File.WriteAllText(projectpath + "\\Views\\Shared\\_Layout.cshtml", projectFileText);

                projectFileText = File.ReadAllText(projectpath + "\\Controllers\\SampleController.cs");
                // The authentication check is commented out rather than deleted, so the block
                // after it still compiles and runs unconditionally.
                projectFileText = Regex.Replace(projectFileText, "if \\(HttpContext.Request.IsAuthenticated\\)", "//if (HttpContext.Request.IsAuthenticated)");
                File.WriteAllText(projectpath + "\\Controllers\\SampleController.cs", projectFileText);

                projectFileText = File.ReadAllText(projectpath + "\\SampleViews\\Web.config");
                projectFileText = Regex.Replace(projectFileText, "<add namespace=\"" + sProjectName + ".Business.Identity\"/>", "");
                File.WriteAllText(projectpath + "\\SampleViews\\Web.config", projectFileText);

                projectFileText = File.ReadAllText(projectpath + "\\Views\\Web.config");
                projectFileText = Regex.Replace(projectFileText, "<add namespace=\"" + sProjectName + ".Business.Identity\"/>", "");
                File.WriteAllText(projectpath + "\\Views\\Web.config", projectFileText);

                projectFileText = File.ReadAllText(projectpath + "\\Views\\Shared\\_Menu.cshtml");
                // The opening wrapper and its closing marker are removed separately. Together they
                // keep the menu markup that was inside the authenticated block.
                projectFileText = Regex.Replace(projectFileText, "@using Microsoft.AspNet.Identity @if\\(Request.IsAuthenticated\\){", "");
                projectFileText = Regex.Replace(projectFileText, "}<!--end of authenticate block-->", "");
                File.WriteAllText(projectpath + "\\Views\\Shared\\_Menu.cshtml", projectFileText);
            }



            List<string> fileToRemoveFilenames = new List<string>();
            // In multi-tier mode these files live in the Business and Data projects, so their
            // Compile entries are stripped from the REST API project file. The doubled backslashes
            // in the C# strings become "\\" in the pattern, which regex reads as one literal
            // backslash, matching the Include path.
            if (useData)
            {
                fileToRemoveFilenames = new List<string>
                {
                    "<Compile Include=\"BusinessObjects\\\\Identity\\\\IdentityUser.cs\" />",
                    "<Compile Include=\"BusinessObjects\\\\Identity\\\\RoleStore.cs\" />",
                    "<Compile Include=\"BusinessObjects\\\\Identity\\\\UserStore.cs\" />",
                    "<Compile Include=\"BusinessObjects\\\\Interfaces\\\\IQueryableCollection.cs\" />",
                    "<Compile Include=\"BusinessObjects\\\\Interfaces\\\\IUnitOfWork.cs\" />",
                    "<Compile Include=\"BusinessObjects\\\\Interfaces\\\\IUnitOfWorkEntity.cs\" />",
                    "<Compile Include=\"DataObjects\\\\Interfaces\\\\IDataCriterion.cs\" />",
                };
                foreach (string file in fileToRemoveFilenames)
                {
                    File.WriteAllText(projectpath + "\\" + codeTriggerProject, Regex.Replace(File.ReadAllText(projectpath + "\\" + codeTriggerProject), file, ""));
                }
            }


            // Only the project file is handed to ReplaceGuids and DowngradeProjectToVersion, after
            // all its text edits are done.
            string[] projectFilenames = new[]
            {
                projectpath + "\\" + codeTriggerProject
            };


            ReplaceGuids(projectFilenames, filter);
            DowngradeProjectToVersion(projectpath + "\\" + codeTriggerProject, environment);

            return (projectpath + "\\" + codeTriggerProject);
        }

        /// <summary>
        /// Handles the Business project the same way as the REST API writer does. It renames the
        /// folder and project file, chooses between the identity, no-identity and repository
        /// variants, replaces the token, and applies the MySQL casing fix. It then runs the GUID
        /// and version steps on the project file and returns that file's path.
        /// </summary>
        private static string WriteBusinessProjectFile(string sWorkingDir, string sReplaceTokenClassName, string sProjectName, string[] filter, Enums.Environment environment, Enums.DataSourceType dataSourceType, bool useRepository, bool useAspIdentity)
        {
            string othercstoprojectpath = sWorkingDir + "\\" + sReplaceTokenClassName + ".Business";
            string projectpath = sWorkingDir + "\\" + sProjectName + ".Business";
            string identityproject = sReplaceTokenClassName + ".Business.csProj";
            string identityprojectnoidentity = sReplaceTokenClassName + ".Business_noidentity.csProj";
            string codeTriggerProject = sProjectName + ".Business.csproj";
            string codeTriggerProjectNoIdentity = sProjectName + ".Business_noidentity.csproj";
            bool useIdentityGroups = !useAspIdentity;


            Directory.Move(othercstoprojectpath, projectpath);
            File.Move(projectpath + "\\" + identityproject, projectpath + "\\" + codeTriggerProject);
            File.Move(projectpath + "\\" + identityprojectnoidentity, projectpath + "\\" + codeTriggerProjectNoIdentity);
            // With identity groups, the whole Identity folder goes and the no-identity project
            // file takes the standard name. Otherwise, when repositories are used, the "_repo"
            // stores replace the default RoleStore and UserStore.
            if (useIdentityGroups)
            {
                DirectoryInfo identityfolder = new DirectoryInfo(projectpath + "\\Identity");
                identityfolder.Delete(true);
                File.Delete(projectpath + "\\" + codeTriggerProject);
                File.Move(projectpath + "\\" + codeTriggerProjectNoIdentity, projectpath + "\\" + codeTriggerProject);
            }
            else if (useRepository)
            {
                File.Delete(projectpath + "\\Identity\\RoleStore.cs");
                File.Delete(projectpath + "\\Identity\\UserStore.cs");
                File.Move(projectpath + "\\Identity\\RoleStore_repo.cs", projectpath + "\\Identity\\RoleStore.cs");
                File.Move(projectpath + "\\Identity\\UserStore_repo.cs", projectpath + "\\Identity\\UserStore.cs");

            }
            File.Delete(projectpath + "\\" + codeTriggerProjectNoIdentity);
            // Leftover "_repo" files are deleted only while the Identity folder exists. After the
            // repository swap they are already gone, and File.Delete ignores missing files.
            if (new DirectoryInfo(projectpath + "\\Identity").Exists)
            {
                File.Delete(projectpath + "\\Identity\\RoleStore_repo.cs");
                File.Delete(projectpath + "\\Identity\\UserStore_repo.cs");
            }
            List<string> codeTriggerProjectFilenames = new List<string>
            {
                codeTriggerProject,
                "Properties\\Assemblyinfo.cs",
                "Interfaces\\IUnitOfWork.cs",
                "Interfaces\\IQueryableCollection.cs",
                "Interfaces\\IUnitOfWorkEntity.cs",
                "Class1.cs"
            };
            // Identity files are added to the token list only when the Identity folder was kept.
            if(useIdentityGroups == false)
            {
                codeTriggerProjectFilenames.AddRange(new string[] { "Identity\\IdentityUser.cs", "Identity\\RoleStore.cs", "Identity\\UserStore.cs" });
            }
            foreach (string file in codeTriggerProjectFilenames)
            {
                File.WriteAllText(projectpath + "\\" + file, Regex.Replace(File.ReadAllText(projectpath + "\\" + file), sReplaceTokenClassName, sProjectName));
            }

            //MYSQL and MariaDB fix up. (MariaDB is only supported as Entity Framework Code only since MariaDB does not have our supported ADO.Net provider.)
            //MySQL and MariaDB have pluralization of mysql database tables based on their linux case sensitivity(by default) the pluralizer and singlurizer need help
            if ((dataSourceType == Enums.DataSourceType.MYSQL55) && useIdentityGroups == false)
            {
                foreach (string file in codeTriggerProjectFilenames)
                {
                    string projectFileText = File.ReadAllText(projectpath + "\\" + file);
                    projectFileText = Regex.Replace(projectFileText, "IdentityUserClaim", "Identityuserclaim");
                    projectFileText = Regex.Replace(projectFileText, "IdentityUserLogin", "Identityuserlogin");
                    projectFileText = Regex.Replace(projectFileText, "IdentityUserProfile", "Identityuserprofile");
                    projectFileText = Regex.Replace(projectFileText, "IdentityUserRole", "Identityuserrole");
                    projectFileText = Regex.Replace(projectFileText, "IdentityUser", "Identityuser");
                    projectFileText = Regex.Replace(projectFileText, "IdentityRole", "Identityrole");
                    File.WriteAllText(projectpath + "\\" + file, projectFileText);
                }
            }

            string[] projectFilenames = new[]
            {
                projectpath + "\\" + codeTriggerProject
            };

            ReplaceGuids(projectFilenames, filter);
            DowngradeProjectToVersion(projectpath + "\\" + codeTriggerProject, environment);

            return (projectpath + "\\" + codeTriggerProject);
        }

        /// <summary>
        /// The Data project has no identity or repository variants. It is only renamed,
        /// token-replaced in three files, and passed through the GUID and version steps, and its
        /// project file path is returned.
        /// </summary>
        private static string WriteDataProjectFile(string sWorkingDir, string sReplaceTokenClassName, string sProjectName, string[] filter, Enums.Environment environment)
        {
            string othercstoprojectpath = sWorkingDir + "\\" + sReplaceTokenClassName + ".Data";
            string projectpath = sWorkingDir + "\\" + sProjectName + ".Data";
            string identityproject = sReplaceTokenClassName + ".Data.csProj";
            string codeTriggerProject = sProjectName + ".Data.csproj";

            Directory.Move(othercstoprojectpath, projectpath);
            File.Move(projectpath + "\\" + identityproject, projectpath + "\\" + codeTriggerProject);

            string[] codeTriggerProjectFilenames = new []
            {
                codeTriggerProject,
                "Properties\\Assemblyinfo.cs",
                "Interfaces\\IDataCriterion.cs",

            };
            foreach (string file in codeTriggerProjectFilenames)
            {
                File.WriteAllText(projectpath + "\\" + file, Regex.Replace(File.ReadAllText(projectpath + "\\" + file), sReplaceTokenClassName, sProjectName));
            }

            string[] projectFilenames = new[]
            {
                projectpath + "\\" + codeTriggerProject
            };

            ReplaceGuids(projectFilenames, filter);
            DowngradeProjectToVersion(projectpath + "\\" + codeTriggerProject, environment);

            return (projectpath + "\\" + codeTriggerProject);
        }

        /// <summary>
        /// Single-tier counterpart of the Business writer's identity handling, working in the REST
        /// API project's BusinessObjects folder. It keeps or drops the Identity folder, swaps in
        /// the "_repo" stores when needed, replaces the token, and applies the MySQL casing fix.
        /// </summary>
        private static void RemoveCollectionSupportAndRepositories(string sWorkingDir, string sReplaceTokenClassName, string sProjectName, Enums.DataSourceType dataSourceType, bool useRepository, bool useAspIdentity)
        {
            string projectpath = sWorkingDir + "\\" + sProjectName + ".RestApi";
            string codeTriggerProject = sProjectName + ".RestApi.csproj";
            DirectoryInfo sampleViewsFolder;
            // Without ASP.NET Identity the whole BusinessObjects\Identity folder is deleted. With
            // it and repositories, the "_repo" RoleStore and UserStore replace the default ones.
            if (useAspIdentity == false)
            {
                sampleViewsFolder = new DirectoryInfo(projectpath + "\\BusinessObjects\\Identity");
                sampleViewsFolder.Delete(true);
            }
            else if (useRepository)
            {
                File.Delete(projectpath + "\\BusinessObjects\\Identity\\RoleStore.cs");
                File.Delete(projectpath + "\\BusinessObjects\\Identity\\UserStore.cs");
                File.Move(projectpath + "\\BusinessObjects\\Identity\\RoleStore_repo.cs", projectpath + "\\BusinessObjects\\Identity\\RoleStore.cs");
                File.Move(projectpath + "\\BusinessObjects\\Identity\\UserStore_repo.cs", projectpath + "\\BusinessObjects\\Identity\\UserStore.cs");
            }
            // Clears the unused "_repo" files when the default stores are kept. It is a no-op for
            // files already moved.
            if (new DirectoryInfo(projectpath + "\\BusinessObjects\\Identity").Exists)
            {
                File.Delete(projectpath + "\\BusinessObjects\\Identity\\RoleStore_repo.cs");
                File.Delete(projectpath + "\\BusinessObjects\\Identity\\UserStore_repo.cs");
            }
            List<string> codeTriggerProjectFilenames = new List<string>
            {
                codeTriggerProject,
                "Properties\\Assemblyinfo.cs",
                "BusinessObjects\\Interfaces\\IUnitOfWork.cs",
                "BusinessObjects\\Interfaces\\IQueryableCollection.cs",
                "BusinessObjects\\Interfaces\\IUnitOfWorkEntity.cs"
            };
            if(useAspIdentity)
            {
                // Identity sources are listed only when ASP.NET Identity is on, since the folder
                // is deleted otherwise.
                codeTriggerProjectFilenames.AddRange(new string[] {"BusinessObjects\\Identity\\IdentityUser.cs","BusinessObjects\\Identity\\RoleStore.cs", "BusinessObjects\\Identity\\UserStore.cs" });
            }
            foreach (string file in codeTriggerProjectFilenames)
            {
                File.WriteAllText(projectpath + "\\" + file, Regex.Replace(File.ReadAllText(projectpath + "\\" + file), sReplaceTokenClassName, sProjectName));
            }

            //MYSQL and MariaDB fix up. (MariaDB is only supported as Entity Framework Code only since MariaDB does not have our supported ADO.Net provider.)
            //MySQL and MariaDB have pluralization of mysql database tables based on their linux case sensitivity(by default) the pluralizer and singlurizer need help
            if ((dataSourceType == Enums.DataSourceType.MYSQL55) && useAspIdentity)
            {
                foreach (string file in codeTriggerProjectFilenames)
                {
                    string projectFileText = File.ReadAllText(projectpath + "\\" + file);
                    projectFileText = Regex.Replace(projectFileText, "IdentityUserClaim", "Identityuserclaim");
                    projectFileText = Regex.Replace(projectFileText, "IdentityUserLogin", "Identityuserlogin");
                    projectFileText = Regex.Replace(projectFileText, "IdentityUserProfile", "Identityuserprofile");
                    projectFileText = Regex.Replace(projectFileText, "IdentityUserRole", "Identityuserrole");
                    projectFileText = Regex.Replace(projectFileText, "IdentityUser", "Identityuser");
                    projectFileText = Regex.Replace(projectFileText, "IdentityRole", "Identityrole");
                    File.WriteAllText(projectpath + "\\" + file, projectFileText);
                }
            }
        }

        /// <summary>
        /// Replaces the token in the single-tier DataObjects interface file, which the other
        /// single-tier steps do not list.
        /// </summary>
        private static void RemoveBackwardsCompatibilityCodeForFullMvc(string sWorkingDir, string sReplaceTokenClassName, string sProjectName)
        {
            string projectpath = sWorkingDir + "\\" + sProjectName + ".RestApi";
            string codeTriggerProject = sProjectName + ".RestApi.csproj";

            List<string> codeTriggerProjectFilenames = new List<string>
            {
                "DataObjects\\Interfaces\\IDataCriterion.cs"
            };
            foreach (string file in codeTriggerProjectFilenames)
            {
                File.WriteAllText(projectpath + "\\" + file, Regex.Replace(File.ReadAllText(projectpath + "\\" + file), sReplaceTokenClassName, sProjectName));
            }
        }

        /// <summary>
        /// Returns null for any input and touches no files.
        /// </summary>
        public static string PostProcess(WizardDataRestApi wizardData)
        {
            return null;
        }

    }


}
