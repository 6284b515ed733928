/*
 * Creates a class-library project on disk from a zipped template, using the data gathered by
 * WizardDataClassLib. WriteProject works out and creates the target folder and extracts the
 * template into it. ProcessWizardSettings then replaces the template's project name and GUID in
 * the project and solution files. The returned solution path is empty when the project joins an
 * existing solution.
 */
using System;
using System.IO;

namespace ValtaTo.Common
{
    public sealed class WizardWriterClassLib : WizardWriterBase
    {
        // class members
        private const string PROJECT_NAME = "ObraLiaClassLibWizard";
        private const string MultiTierTemplateZipFile = @"\WizardClassLib.zip";

        // project type guid constants
        private const string CLASS_LIB_PROJECT_GUID = "4546CCB3-8B28-4E53-946A-A50D0B5530B6";

        public WizardWriterClassLib ()
        {
        }

        // static methods
        public static string WriteProject(WizardDataClassLib wizardData, ref string projectPaths)
        {
            // set class members
            string projectName = wizardData.ProjectName;
            // Matches the folder SetProjectDefaults builds: the project name is appended only when
            // a solution folder is wanted.
            string parentFolder = wizardData.ProjectWorkingFolder + (wizardData.CreateSolutionFolder ? @"\" + projectName : "");

            // other members
            string extractFilePath, solutionFileName;
            Guid projectGuid = Guid.NewGuid();
            string projectGuidString = projectGuid.ToString().ToUpper();
            string slnGuidStr = Guid.NewGuid().ToString();

            DirectoryInfo projectRoot = new DirectoryInfo(parentFolder);

            // A new solution folder must not already exist; without one, an existing working
            // folder is reused and the template is extracted into it.
            if (wizardData.CreateSolutionFolder)
            {
                if (projectRoot.Exists)
                    throw new Exception("Error creating project. Folder already exists on disk. Please select a different project name or location");
            }

            // make sure project directory exists
            try
            {
                // if it doesn't exist, create it
                if (!projectRoot.Exists)
                    projectRoot.Create();
            }
            catch (Exception ex)
            {
                // Creation failures are rethrown with the folder path, keeping the original as the
                // inner exception.
                throw new Exception("Error creating project. Error creating folder: " + projectRoot + ". Possible invalid foldername", ex);
            }

            extractFilePath = GetZipExe();
            var tmpltWizardTemplateZipFile = GetMultiWizardZipFile(MultiTierTemplateZipFile);

            // copy sample solution, multi-tier, layout, etc
            CopyAndExtractMultiTierSample(extractFilePath, tmpltWizardTemplateZipFile, parentFolder);

            // projectPaths is filled by ProcessWizardSettings through the ref parameter and handed
            // back to the caller the same way.
            solutionFileName = ProcessWizardSettings(parentFolder, projectName, wizardData.CodeEnvironment, wizardData.IsNewSolution, ref projectPaths);

            return solutionFileName;
        }

        private static string ProcessWizardSettings(string projectWorkingFolder, string projectName, Enums.Environment env, bool isNewSolution, ref string projectPaths)
        {
            // generate new guids for part class lib project
            Random r = new Random();
            int rInt = r.Next(10000, 60000);
            rInt.ToString();
            // Each entry pairs a GUID found in the template with a fresh uppercase one, separated
            // by "|", so every generated project gets its own project GUID.
            string[] replacementString = new string[]
            {
                CLASS_LIB_PROJECT_GUID + "|" + Guid.NewGuid().ToString().ToUpper(),
            };

            //
            // update Project Namespace (access class)
            Console.WriteLine("Updating class lib project file");
            // The project file is updated before the solution file, and both calls get the same
            // replacement list, so the same new GUID is used in each.
            projectPaths = UpdateClassLibNamespace(projectWorkingFolder, PROJECT_NAME, projectName, replacementString, env);
            Console.WriteLine("Updated data layer project file");

            // update the solution namespace
            Console.WriteLine("Updating solution file");
            string solutionFileName = UpdateSolutionNamespace(projectWorkingFolder, PROJECT_NAME, projectName, replacementString, env);
            Console.WriteLine("Updated solution file");

            // When adding to an existing solution, the solution file just updated is deleted and
            // an empty name is returned, so callers get no solution to open.
            if (!isNewSolution)
            {
                File.Delete(solutionFileName);
                solutionFileName = string.Empty;
            }

            return solutionFileName;
        }

        /// <summary>
        /// Returns null for every input; no post-processing is done for class libraries.
        /// </summary>
        public static string PostProcess(WizardDataClassLib wizardData)
        {
            return null;
        }
    }
}
