/*
 * Turns the extracted ASP.NET Core 2 wizard template into a project with the user's name.
 * WriteProject prepares the target folder, extracts the template zip into it and hands off to
 * WriteSolution. WriteSolution always rewrites the web project. In single-tier mode it then strips
 * the data and business projects; in multi-tier mode it rewrites them. It finishes with the
 * solution file. Each Update* helper renames a layer folder and its .csproj, swaps identity or
 * repository file variants, and replaces the template name and GUIDs in every file. The Remove*
 * helpers work only on paths already renamed to the new project name.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using ValtaTo.Common;
using System.Collections.Generic;

namespace ValtaTo.Common
{
    /// <summary>
    /// Stateless writer; every member is static and relies on helpers inherited from
    /// WizardWriterBase.
    /// </summary>
    public sealed class WizardWriterAspCore2 : WizardWriterBase
    {
        public WizardWriterAspCore2()
            : base()
        {
        }

        /// <summary>
        /// Returns the solution file path, or "" when an existing solution is being extended.
        /// projectPaths receives the .csproj paths that were written, joined by "|".
        /// </summary>
        public static string WriteProject(WizardDataAspCore2 wizardData, ref string projectPaths)
        {
            string projectName = wizardData.ProjectName;
            // For example, working folder "C:\Work" with name "Shop" gives "C:\Work\Shop" when a
            // solution folder is requested, and just "C:\Work" otherwise.
            string projectPath = wizardData.ProjectWorkingFolder + (wizardData.CreateSolutionFolder ? "\\" + projectName : "");

            DirectoryInfo di = new DirectoryInfo(projectPath);

            // A dedicated solution folder must be new, so an existing one is rejected. Without a
            // solution folder, an existing working folder is reused as is.
            if (wizardData.CreateSolutionFolder)
            {
                if (di.Exists)
                    throw new Exception("Error creating project. Folder already exists on disk. Please select a different project name or location");
            }
            else
            { }

            try
            {
                // Creation failures such as illegal characters are rethrown with the folder in the
                // message and the original exception kept as inner.
                if (!di.Exists)
                    di.Create();
            }
            catch (Exception ex)
            {
                throw new Exception("Error creating project. Error creating folder: " + di + ". Possible invalid foldername", ex);
            }

            string zipexe = GetZipExe();
            string wizardZip = GetMultiWizardZipFile("\\WizardAspCore2.zip");

            // The template must be on disk before WriteSolution runs, because every later step
            // moves or edits files extracted here.
            CopyAndExtractMultiTierSample(zipexe, wizardZip, projectPath);

            return WriteSolution(wizardData, projectPath, projectName, wizardData.CodeEnvironment,
                wizardData.MultiTierProject, wizardData.IsNewSolution, ref projectPaths);
        }

        /// <summary>
        /// Placeholder name used throughout the template. It names folders and .csproj files and
        /// appears in file text, and every occurrence is replaced by the new project name.
        /// </summary>
        private const string orgProjectName = "ObraLiaAspCore2Wizard";
        private const string wizardSolutionZipFile = @"\WizardAspCore2.zip";
        /// <summary>
        /// GUIDs embedded in the template. Each org*Guid is paired with a freshly generated GUID in
        /// WriteSolution; wizardTemplateGuid is passed to the Remove*Project helpers.
        /// </summary>
        private const string wizardTemplateGuid = "9A19103F-16F7-4668-BE54-9A1E7A4F7556";
        private const string orgProjectGuid = "FB7B28A2-36BE-4871-81C3-013ED12A6E57";
        private const string orgBusinessProjectGuid = "4391B98A-452B-4259-BB4A-4838F8E27FF0";
        private const string orgDataProjectGuid = "6D6612BC-0DA0-4B78-ABE9-76EB00815E53";
        private const string orgSolutionGuid = "3C56D0D8-6DA3-4654-88E2-762D04AE21BC";


        private static string WriteSolution(WizardDataAspCore2 wizardData, string outputPath, string projectName
            , Enums.Environment env, bool useMultiTier, bool isNewSolution, ref string projectPathId)
        {
            // Each layer and the solution get a new GUID, formatted with hyphens and uppercased to
            // match the style of the template constants.
            Guid dataProjectGuidBase = Guid.NewGuid();
            string dataProjectGuid = dataProjectGuidBase.ToString().ToUpper();

            Guid busProjectGuidBase = Guid.NewGuid();
            string businessProjectGuid = busProjectGuidBase.ToString().ToUpper();

            Guid projectGuidBase = Guid.NewGuid();
            string projectGuid = projectGuidBase.ToString().ToUpper();

            Guid solutionGuidBase = Guid.NewGuid();
            string solutionGuid = solutionGuidBase.ToString().ToUpper();


            // Each entry is "templateGuid|newGuid" and is handed to ReplaceGuids; for example, the
            // data project's entry starts with 6D6612BC-... before the pipe.
            string[] guids = {
                orgDataProjectGuid + "|" + dataProjectGuid,
                orgBusinessProjectGuid + "|" + businessProjectGuid,
                orgProjectGuid + "|" + projectGuid,
                orgSolutionGuid + "|" + solutionGuid
            };

            Console.WriteLine("Updating web layer project file");
            // The web layer is handled first in both modes. Its returned .csproj path seeds
            // projectPathId, and later layers append to it with "|".
            projectPathId = UpdateWebLayerProject(outputPath, orgProjectName, projectName, guids, env
                , wizardData.DataSourceType, wizardData.UseRepository, wizardData.UseAspIdentity, wizardData.MultiTierProject);
            Console.WriteLine("Updated web layer project file");

            // Single-tier: the data and business projects are dropped from the solution and the
            // web project's reference to Business is removed. The BusinessObjects code kept inside
            // the web project is then adjusted.
            if (!useMultiTier)
            {
                Console.WriteLine("Removing data layer project..");
                RemoveDataProject(outputPath, orgProjectName, "ObraLiaAspCore2WizardSolution", wizardTemplateGuid, orgDataProjectGuid);
                Console.WriteLine("Removing data layer project");

                Console.WriteLine("Removing business layer project..");
                RemoveBusinessProject(outputPath, orgProjectName, "ObraLiaAspCore2WizardSolution", wizardTemplateGuid, orgBusinessProjectGuid);
                Console.WriteLine("Removing data layer project");

                Console.WriteLine("Removing business layer project reference");
                RemoveProjectReference2(outputPath, orgProjectName, projectName, "Web", "Business");
                Console.WriteLine("Removing business layer project reference");

                // Must run after UpdateWebLayerProject, since it works in the already renamed
                // "<newname>.Web" folder.
                RemoveClientCsFiles(outputPath, orgProjectName, projectName, wizardData.DataSourceType, wizardData.UseRepository, wizardData.UseAspIdentity);

                RemoveDataAndBusinessDlls(outputPath, orgProjectName, projectName);
            }
            else
            {

                Console.WriteLine("Updating data layer project file");
                // Multi-tier: each layer's .csproj path is appended, so projectPathId ends up as
                // "web|data|business".
                projectPathId = projectPathId + "|" + UpdateDataLayerProject(outputPath, orgProjectName, projectName, guids, env);
                Console.WriteLine("Updated data layer project file");

                Console.WriteLine("Updating business layer project file");
                projectPathId = projectPathId + "|" + UpdateBusinessLayerProject(outputPath, orgProjectName, projectName, guids, env, wizardData.DataSourceType, wizardData.UseRepository, wizardData.UseAspIdentity);
                Console.WriteLine("Updated business layer project file");

                // In multi-tier mode the web project still contains the folders used by
                // single-tier; this call is given the new name and "Web".
                RemoveBusinessAndDataFolders(outputPath, orgProjectName, projectName, "Web");
            }

            Console.WriteLine("Updating solution file");
            // Runs last, after all layer folders and projects have their final names and GUIDs.
            string solutionFilePath = UpdateSolutionNamespace(outputPath, orgProjectName, projectName, guids, env);
            Console.WriteLine("Updated solution file");

            // When adding to an existing solution, the generated .sln is deleted and "" is
            // returned in place of its path.
            if (!isNewSolution)
            {
                File.Delete(solutionFilePath);
                solutionFilePath = "";
            }
            return solutionFilePath;

        }

        private static string UpdateWebLayerProject(string basePath, string orgname, string newname,
            string[] guids, Enums.Environment env, Enums.DataSourceType dstype, bool UseRepository, bool UseAspIdentity, bool useMultiTier)
        {
            // removeIdentity chooses between the identity and "_noidentity" file variants in the
            // template.
            bool removeIdentity = !UseAspIdentity;

            Random random = new Random();
            // Random.Next's upper bound is exclusive, so each port is in 10000..59999. They
            // replace the template's fixed launch ports further down.
            string newPort1 = random.Next(10000, 60000).ToString();
            string newPort2 = random.Next(10000, 60000).ToString();
            string oldPort1 = "53263";
            string oldPort2 = "53264";

            string oldDirectory = basePath + "\\" + orgname + ".Web";
            string newDirectory = basePath + "\\" + newname + ".Web";

            string oldxFileProjFile = orgname + ".Web.csProj";
            string newxFileProjFile = newname + ".Web.csproj";

            // The folder is moved before the .csproj is renamed, so the file is addressed inside
            // newDirectory. ".csProj" becomes ".csproj", which only differs in case.
            Directory.Move(oldDirectory, newDirectory);
            File.Move(newDirectory + "\\" + oldxFileProjFile, newDirectory + "\\" + newxFileProjFile);

            // Without identity, the identity controllers, view models, views and Extensions are
            // deleted. Then the "_noidentity" versions of Startup, SampleController and _Layout
            // take the regular names.
            if (removeIdentity)
            {
                File.Delete(newDirectory + "\\ViewModels\\AdminViewModels.cs");
                File.Delete(newDirectory + "\\ViewModels\\AccountViewModels.cs");
                File.Delete(newDirectory + "\\ViewModels\\IdentityViewModels.cs");
                File.Delete(newDirectory + "\\ViewModels\\ManageViewModels.cs");
                File.Delete(newDirectory + "\\Controllers\\AccountController.cs");
                File.Delete(newDirectory + "\\Controllers\\ManageController.cs");
                File.Delete(newDirectory + "\\Controllers\\AdminController.cs");
                File.Delete(newDirectory + "\\Controllers\\SampleController.cs");
                File.Delete(newDirectory + "\\Views\\Shared\\_LoginPartial.cshtml");
                File.Delete(newDirectory + "\\Views\\Shared\\_Layout.cshtml");
                File.Delete(newDirectory + "\\Startup.cs");

                // Delete(true) removes the folder recursively and throws if it does not exist, so
                // the template must contain all four folders.
                new DirectoryInfo(newDirectory + "\\Views\\Account").Delete(true);
                new DirectoryInfo(newDirectory + "\\Views\\Manage").Delete(true);
                new DirectoryInfo(newDirectory + "\\Views\\Admin").Delete(true);
                new DirectoryInfo(newDirectory + "\\Extensions").Delete(true);

                File.Move(newDirectory + "\\Startup_noidentity.cs", newDirectory + "\\Startup.cs");
                File.Move(newDirectory + "\\Controllers\\SampleController_noidentity.cs", newDirectory + "\\Controllers\\SampleController.cs");
                File.Move(newDirectory + "\\Views\\Shared\\_Layout_noidentity.cshtml", newDirectory + "\\Views\\Shared\\_Layout.cshtml");
            }
            else
            {
                // With identity, the unused "_noidentity" variants are simply discarded.
                File.Delete(newDirectory + "\\Startup_noidentity.cs");
                File.Delete(newDirectory + "\\Controllers\\SampleController_noidentity.cs");
                File.Delete(newDirectory + "\\Views\\Shared\\_Layout_noidentity.cshtml");
            }

            // EnumerateFiles is lazy, so each later foreach over cFiles walks the directory again.
            // Each pass therefore sees the files as they stand at that point.
            IEnumerable<string> cFiles = Directory.EnumerateFiles(newDirectory, "*", SearchOption.AllDirectories);
            foreach (string file in cFiles)
            {
                // orgname is used as a regex pattern; it contains only letters and digits, so it
                // matches literally.
                File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), orgname, newname));
            }

            foreach (string file in cFiles)
            {
                // In single-tier mode, code namespaces "<newname>.Business" and ".Data" become
                // ".BusinessObjects" and ".DataObjects". Project files are skipped. These patterns
                // contain newname, so this pass has to follow the rename pass above.
                if (!useMultiTier && !file.Contains(".csproj"))
                {
                    File.WriteAllText(file, File.ReadAllText(file).Replace(newname + ".Business.", newname + ".BusinessObjects."));
                    File.WriteAllText(file, File.ReadAllText(file).Replace(newname + ".Data.", newname + ".DataObjects."));
                    File.WriteAllText(file, File.ReadAllText(file).Replace(newname + ".Business;", newname + ".BusinessObjects;"));
                    File.WriteAllText(file, File.ReadAllText(file).Replace(newname + ".Data;", newname + ".DataObjects;"));
                }
            }

            // Only launchSettings files carry the template ports 53263 and 53264.
            foreach (string file in cFiles.Where(f => f.Contains("launchSettings")))
            {
                File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), oldPort1, newPort1));
                File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), oldPort2, newPort2));
            }

            // With MySQL and identity, identity type names are rewritten with lower-case tails.
            // The longer names come first: replacing "IdentityUser" first would turn
            // "IdentityUserClaim" into "IdentityuserClaim", and the "IdentityUserClaim" rule would
            // then miss it.
            if (dstype == Enums.DataSourceType.MYSQL55 && !removeIdentity)
            {
                foreach (string file in cFiles)
                {
                    string contents = File.ReadAllText(file);

                    contents = Regex.Replace(contents, "IdentityUserClaim", "Identityuserclaim");
                    contents = Regex.Replace(contents, "IdentityUserLogin", "Identityuserlogin");

                    contents = Regex.Replace(contents, "IdentityUserToken", "Identityusertoken");
                    contents = Regex.Replace(contents, "IdentityUserRole", "Identityuserrole");
                    contents = Regex.Replace(contents, "IdentityRoleClaim", "Identityroleclaim");
                    contents = Regex.Replace(contents, "IdentityUser", "Identityuser");
                    contents = Regex.Replace(contents, "IdentityRole", "Identityrole");

                    File.WriteAllText(file, contents);
                }
            }

            // The no-identity layout and sample controller are the ones renamed above. The login
            // partial call is removed, and the IsAuthenticated check is turned into a comment so
            // that the code below it runs unconditionally.
            if (removeIdentity)
            {
                string contents = File.ReadAllText(newDirectory + "\\Views\\Shared\\_Layout.cshtml");
                contents = Regex.Replace(contents, "@Html.Partial\\(\"_LoginPartial\"\\)", "");
                File.WriteAllText(newDirectory + "\\Views\\Shared\\_Layout.cshtml", contents);

                contents = File.ReadAllText(newDirectory + "\\Controllers\\SampleController.cs");
                contents = Regex.Replace(contents, "if \\(HttpContext.Request.IsAuthenticated\\)", "//if (HttpContext.Request.IsAuthenticated)");
                File.WriteAllText(newDirectory + "\\Controllers\\SampleController.cs", contents);
            }

            // GUIDs are replaced only in the .csproj and the publish profile; other web files keep
            // their template GUIDs.
            ReplaceGuids(new string[] { newDirectory + "\\" + newxFileProjFile }, guids);
            ReplaceGuids(new string[] { newDirectory + "\\Properties\\PublishProfiles\\FolderProfile.pubxml" }, guids);
            // Called after all text edits on the .csproj, with the chosen environment.
            DowngradeProjectToVersion(newDirectory + "\\" + newxFileProjFile, env);

            return newDirectory + "\\" + newxFileProjFile;
        }

        /// <summary>
        /// Same flow as the web layer for "&lt;orgname&gt;.Business". UseRepository decides which
        /// identity store implementation remains.
        /// </summary>
        private static string UpdateBusinessLayerProject(string basePath, string orgname, string newname,
            string[] guids, Enums.Environment env, Enums.DataSourceType dstype, bool UseRepository, bool UseAspIdentity)
        {

            string oldDirectory = basePath + "\\" + orgname + ".Business";
            string newDirectory = basePath + "\\" + newname + ".Business";

            string oldxFileProjFile = orgname + ".Business.csProj";
            string newxFileProjFile = newname + ".Business.csproj";
            bool removeIdentity = !UseAspIdentity;

            Directory.Move(oldDirectory, newDirectory);
            File.Move(newDirectory + "\\" + oldxFileProjFile, newDirectory + "\\" + newxFileProjFile);

            // No identity: the whole Identity folder goes. Identity with a repository: the "_repo"
            // stores replace the default RoleStore and UserStore.
            if (removeIdentity)
            {
                DirectoryInfo di = new DirectoryInfo(newDirectory + "\\Identity");
                di.Delete(true);
            }
            else if (UseRepository)
            {
                File.Delete(newDirectory + "\\Identity\\RoleStore.cs");
                File.Delete(newDirectory + "\\Identity\\UserStore.cs");

                File.Move(newDirectory + "\\Identity\\RoleStore_repo.cs", newDirectory + "\\Identity\\RoleStore.cs");
                File.Move(newDirectory + "\\Identity\\UserStore_repo.cs", newDirectory + "\\Identity\\UserStore.cs");
            }
            {
                // This block runs in every case. If Identity still exists, the leftover "_repo"
                // files are deleted. In the repository case they were already moved, and
                // File.Delete does not throw for a missing file.
                DirectoryInfo di = new DirectoryInfo(newDirectory + "\\Identity");
                if (di.Exists)
                {
                    File.Delete(newDirectory + "\\Identity\\RoleStore_repo.cs");
                    File.Delete(newDirectory + "\\Identity\\UserStore_repo.cs");
                }
            }

            IEnumerable<string> cFiles = Directory.EnumerateFiles(newDirectory, "*", SearchOption.AllDirectories);
            foreach (string file in cFiles)
            {
                File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), orgname, newname));
            }
            // Same MySQL identity renaming as the web layer, in the same longest-name-first order.
            if (dstype == Enums.DataSourceType.MYSQL55 && !removeIdentity)
            {
                foreach (string file in cFiles)
                {
                    string contents = File.ReadAllText(file);

                    contents = Regex.Replace(contents, "IdentityUserClaim", "Identityuserclaim");
                    contents = Regex.Replace(contents, "IdentityUserLogin", "Identityuserlogin");

                    contents = Regex.Replace(contents, "IdentityUserToken", "Identityusertoken");
                    contents = Regex.Replace(contents, "IdentityUserRole", "Identityuserrole");
                    contents = Regex.Replace(contents, "IdentityRoleClaim", "Identityroleclaim");
                    contents = Regex.Replace(contents, "IdentityUser", "Identityuser");
                    contents = Regex.Replace(contents, "IdentityRole", "Identityrole");

                    File.WriteAllText(file, contents);
                }
            }

            // Only the business .csproj gets GUID replacement and environment adjustment.
            ReplaceGuids(new string[] { newDirectory + "\\" + newxFileProjFile }, guids);
            DowngradeProjectToVersion(newDirectory + "\\" + newxFileProjFile, env);

            return newDirectory + "\\" + newxFileProjFile;

        }

        /// <summary>
        /// Simplest layer: rename the folder and .csproj, then replace the template name in every
        /// file, the GUIDs in the .csproj and the environment settings.
        /// </summary>
        private static string UpdateDataLayerProject(string basePath, string orgname, string newname,
            string[] guids, Enums.Environment env)
        {

            string oldDirectory = basePath + "\\" + orgname + ".Data";
            string newDirectory = basePath + "\\" + newname + ".Data";

            string oldxFileProjFile = orgname + ".Data.csProj";
            string newxFileProjFile = newname + ".Data.csproj";

            Directory.Move(oldDirectory, newDirectory);
            File.Move(newDirectory + "\\" + oldxFileProjFile, newDirectory + "\\" + newxFileProjFile);

            IEnumerable<string> cFiles = Directory.EnumerateFiles(newDirectory, "*", SearchOption.AllDirectories);
            foreach (string file in cFiles)
            {
                File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), orgname, newname));
            }

            ReplaceGuids(new string[] { newDirectory + "\\" + newxFileProjFile }, guids);
            DowngradeProjectToVersion(newDirectory + "\\" + newxFileProjFile, env);

            return newDirectory + "\\" + newxFileProjFile;
        }

        /// <summary>
        /// Applies to the web project's BusinessObjects\Identity folder the same identity and
        /// repository choice that UpdateBusinessLayerProject applies in the business project. It is
        /// used only in single-tier mode.
        /// </summary>
        private static void RemoveClientCsFiles(string basePath, string orgname, string newname, Enums.DataSourceType dsType, bool usesRepo, bool UseAspIdentity)
        {

            String webDirectory = basePath + "\\" + newname + ".Web";

            bool removeIdentity = !UseAspIdentity;

            if (removeIdentity)
            {
                DirectoryInfo di = new DirectoryInfo(webDirectory + "\\BusinessObjects\\Identity");
                di.Delete(true);
            }
            else if (usesRepo)
            {
                File.Delete(webDirectory + "\\BusinessObjects\\Identity\\RoleStore.cs");
                File.Delete(webDirectory + "\\BusinessObjects\\Identity\\UserStore.cs");

                File.Move(webDirectory + "\\BusinessObjects\\Identity\\RoleStore_repo.cs", webDirectory + "\\BusinessObjects\\Identity\\RoleStore.cs");
                File.Move(webDirectory + "\\BusinessObjects\\Identity\\UserStore_repo.cs", webDirectory + "\\BusinessObjects\\Identity\\UserStore.cs");
            }

            {
                // Always reached. In the no-identity case the folder has just been deleted and
                // nothing happens; otherwise any "_repo" files that are left are removed.
                DirectoryInfo di = new DirectoryInfo(webDirectory + "\\BusinessObjects\\Identity");
                if (di.Exists)
                {
                    File.Delete(webDirectory + "\\BusinessObjects\\Identity\\RoleStore_repo.cs");
                    File.Delete(webDirectory + "\\BusinessObjects\\Identity\\UserStore_repo.cs");
                }
            }

            // Another rename pass over the whole web folder, followed by the MySQL identity
            // renaming when identity is kept.
            IEnumerable<string> cFiles = Directory.EnumerateFiles(webDirectory, "*", SearchOption.AllDirectories);
            foreach (string file in cFiles)
            {
                File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), orgname, newname));
            }

            if (dsType == Enums.DataSourceType.MYSQL55 && !removeIdentity)
            {
                foreach (string file in cFiles)
                {
                    string contents = File.ReadAllText(file);

                    contents = Regex.Replace(contents, "IdentityUserClaim", "Identityuserclaim");
                    contents = Regex.Replace(contents, "IdentityUserLogin", "Identityuserlogin");

                    contents = Regex.Replace(contents, "IdentityUserToken", "Identityusertoken");
                    contents = Regex.Replace(contents, "IdentityUserRole", "Identityuserrole");
                    contents = Regex.Replace(contents, "IdentityRoleClaim", "Identityroleclaim");
                    contents = Regex.Replace(contents, "IdentityUser", "Identityuser");
                    contents = Regex.Replace(contents, "IdentityRole", "Identityrole");

                    File.WriteAllText(file, contents);
                }
            }

        }

        /// <summary>
        /// Replaces the template name with the new name in every file under the web folder once
        /// more; it touches no DLL files itself.
        /// </summary>
        private static void RemoveDataAndBusinessDlls(string basePath, string orgname, string newname)
        {
            String webDirectory = basePath + "\\" + newname + ".Web";

            IEnumerable<string> cFiles = Directory.EnumerateFiles(webDirectory, "*", SearchOption.AllDirectories);
            foreach (string file in cFiles)
            {
                File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), orgname, newname));
            }
        }

        /// <summary>
        /// No post-processing step exists for this wizard; callers always receive null.
        /// </summary>
        public static string PostProcess(WizardDataAspCore2 wizardData)
        {
            return null;
        }
    }
}
