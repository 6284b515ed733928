/*
 * Creates a .NET Core 2 class library from the WizardNetCore2ClassLib.zip template. WriteProject
 * prepares the target folder and extracts the archive. FinishProject then renames the stub project
 * and solution to the chosen name, gives both one shared new project GUID, and deletes the
 * solution unless a new one was requested. Its own UpdateClassLibNamespace hides the base version
 * and rewrites the stub name in every file under the project folder rather than in a fixed list.
 */
using System;
using System.Text.RegularExpressions;

using ValtaTo.Common;

using System.IO;

namespace ValtaTo.Common
{
    public sealed class WizardWriterNetCore2ClassLib : WizardWriterBase
    {
        private const string stubName = "CodeTriggerNetCore2ClassLibWizard";
        private const string WIZARD_ZIP_FILE = @"\WizardNetCore2ClassLib.zip";

        private const string GUID_DIRTY_NetCore2ClassLib = "1C541519-93ED-4AAC-9050-89D2D60F9F80";

        public WizardWriterNetCore2ClassLib()
        {

        }

        public static string WriteProject(WizardDataNetCore2ClassLib wizardData, ref string projectPaths)
        {
            string projName = wizardData.ProjectName;
            // As in the base WriteSingleProject, CreateSolutionFolder adds a project-named folder
            // that must be new; otherwise an existing working folder is reused.
            string projectLocation =wizardData.ProjectWorkingFolder + (wizardData.CreateSolutionFolder ? "\\" + projName : "");

            var projFolderInfo = new DirectoryInfo(projectLocation);
            var projFolderExists = projFolderInfo.Exists;

            if(wizardData.CreateSolutionFolder && projFolderExists)
            {
                throw new Exception("Error creating project. Folder already exists on disk. Please select a different project name or location");
            }

            // create folder if necessary
            try
            {
                if(!projFolderExists)
                    projFolderInfo.Create();
            }
            catch(Exception e)
            {
                throw new Exception("Error creating project. Error creating folder: " + projFolderInfo + ". Possible invalid foldername", e);
            }


            var zipExe = GetZipExe();
            var zipSource = GetMultiWizardZipFile(WIZARD_ZIP_FILE);

            // extract the wizard's zip file into the project folder
            CopyAndExtractMultiTierSample(zipExe, zipSource,  projectLocation);

            // projectPaths receives the .csproj path; the return value is the solution path or the
            // empty string.
            return FinishProject(projectLocation, projName,  wizardData.CodeEnvironment, wizardData.IsNewSolution, ref projectPaths);
        }

        private static string FinishProject(string location, string projectName, Enums.Environment env , bool returnSln, ref string projPaths)
        {

            // One old|new pair; passing the same array to project and solution keeps the
            // solution's project-entry GUID equal to the project's.
            string[] guidConcatClassLib = new string[] {
                                                    GUID_DIRTY_NetCore2ClassLib   + "|" + Guid.NewGuid().ToString().ToUpper(),
                                                };

            Console.WriteLine("Updating class lib project file");
            projPaths = UpdateClassLibNamespace(location, stubName, projectName, guidConcatClassLib, env);
            Console.WriteLine("Updated data layer project file");


            Console.WriteLine("Updating solution file");
            string slnFile = UpdateSolutionNamespace(location, stubName, projectName, guidConcatClassLib, env);
            Console.WriteLine("Updated solution file");

            // Without a new solution the renamed .sln is removed and "" returned.
            if (!returnSln)
            {
                File.Delete(slnFile);
                slnFile = "";
            }

            return slnFile;
        }
        /// <summary>
        /// Declared new to hide the base helper. Directory.EnumerateFiles with AllDirectories
        /// passes every file through the stubName regex replacement, including the renamed .csproj,
        /// so no file list is needed.
        /// </summary>
        private static new string UpdateClassLibNamespace(string location, string stubName, string projectName, string[] guidConcats, Enums.Environment env)
        {
            string locOrig = location + "\\" + stubName;
            string locNew = location + "\\" + projectName;

            string filePrefixOrig = stubName + ".csProj";
            string filePrefixNew = projectName + ".csproj";

            Directory.Move(locOrig, locNew);

            File.Move(locNew + "\\" + filePrefixOrig, locNew + "\\" + filePrefixNew);

            var sampleFilesToReplaceStubName = Directory.EnumerateFiles(locNew, "*", SearchOption.AllDirectories );

            foreach (var filePath in  sampleFilesToReplaceStubName)
            {
                File.WriteAllText(filePath, Regex.Replace(File.ReadAllText(filePath), stubName, projectName));
            }

            string [] pfnames = { locNew + "\\" + filePrefixNew };
            ReplaceGuids(pfnames, guidConcats);

            DowngradeProjectToVersion(locNew + "\\" + filePrefixNew, env);

            return (locNew + "\\" + filePrefixNew);
        }
        /// <summary>
        /// Returns null, so this template has no post-processing result.
        /// </summary>
        public static string PostProcess(WizardDataNetCore2ClassLib wizardData)
        {
            return null;
        }

    }

}
