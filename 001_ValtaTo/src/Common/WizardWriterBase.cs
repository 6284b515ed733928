/*
 * Builds Visual Studio projects and solutions from template archives. The 7z.exe found next to the
 * executing assembly extracts a zip into a target folder. Stub-named folders, project files and
 * the solution are then renamed to the user's names, the stub name is rewritten inside their text,
 * template GUIDs are swapped for new ones, and version markers are lowered for older Visual Studio
 * targets. Every helper is static and edits a file by reading all of it, changing the string and
 * writing it back. Extraction must run before any rename, and a project and its solution must get
 * the same guid pairs so the solution's entries keep matching the renamed projects.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace ValtaTo.Common
{
    public class WizardWriterBase
    {
        /// <summary>
        /// Visual Studio's project-type GUID for C# projects, which appears in the Project("{...}")
        /// line of each solution entry; the shorter Remove overloads pass it on.
        /// </summary>
        private const string CSharpProjectTypeGuid = "FAE04EC0-301F-11D3-BF4B-00C04F79EFBC";

        public WizardWriterBase()
        {
        }

        /// <summary>
        /// Renames the template solution stubName + "Solution.sln" to solutionName.sln, replaces
        /// stubName in its text, applies the guid pairs and the version downgrade, and returns the
        /// new path. File.Move throws if a solution of that name already exists in extractLocation.
        /// </summary>
        protected static string UpdateSolutionNamespace(string extractLocation, string stubName, string solutionName, string[] guidConcats, Enums.Environment environment)
        {
            string slnOrig = stubName + "Solution.sln";
            string slnNew = solutionName + ".sln";
            string slnPath = extractLocation + "\\" + slnNew;

            File.Move(extractLocation + "\\" + slnOrig, slnPath);
            // stubName is used as a regular-expression pattern, so every match in the solution
            // text becomes solutionName, including project names and folder paths in its entries.
            File.WriteAllText(slnPath, Regex.Replace(File.ReadAllText(slnPath), stubName, solutionName));

            ReplaceGuids(new string[] { slnPath }, guidConcats);
            DowngradeProjectToVersion(slnPath, environment);

            return slnPath;
        }

        /// <summary>
        /// Runs the extractor synchronously with no window and returns when it exits; callers pass
        /// the path from GetZipExe and the target folder.
        /// </summary>
        protected static void CopyAndExtractMultiTierSample(string zipExe, string zipSource, string extractLocation)
        {
            string exe = string.Format("\"{0}\"", zipExe);
            // 7-Zip command line: x extracts with full paths, -y answers yes to every prompt so
            // existing files are overwritten, and -o sets the output folder; both paths are quoted
            // so spaces survive.
            string args = string.Format(" x -y -o\"{0}\" \"{1}\"", extractLocation, zipSource);

            try
            {
                var startInfo = new ProcessStartInfo();
                startInfo.RedirectStandardOutput = false;
                startInfo.UseShellExecute = false;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;
                // Unquoted: Mono looks the quoted name up as a file; .NET quotes it itself.
                startInfo.FileName = zipExe;
                startInfo.Arguments = args;

                var process = new Process();
                process.StartInfo = startInfo;
                process.Start();
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                // Any failure to start or wait on the process is rethrown with the quoted exe path
                // and the argument string in the message.
                throw new Exception("CodeTrigger Wizard Extraction Utility:Error:exe:" + exe + ". args:" + args + "." + ex.Message);
            }
        }

        /// <summary>
        /// Turns the extracted stubName folder into projectName by renaming the folder and renaming
        /// stubName.csProj to projectName.csproj. It then replaces stubName in the project file,
        /// Properties\Assemblyinfo.cs and Class1.cs, applies guids and the downgrade, and returns
        /// the project path. All three files must exist or File.ReadAllText throws.
        /// </summary>
        protected static string UpdateClassLibNamespace(string extractLocation, string stubName, string projectName, string[] guidConcats, Enums.Environment environment)
        {
            string folderOrig = extractLocation + "\\" + stubName;
            string folderNew = extractLocation + "\\" + projectName;
            string projFileOrig = stubName + ".csProj";
            string projFileNew = projectName + ".csproj";

            Directory.Move(folderOrig, folderNew);
            File.Move(folderNew + "\\" + projFileOrig, folderNew + "\\" + projFileNew);

            string[] filesToUpdate = { projFileNew, "Properties\\Assemblyinfo.cs", "Class1.cs" };
            foreach (string fileName in filesToUpdate)
            {
                string filePath = folderNew + "\\" + fileName;
                File.WriteAllText(filePath, Regex.Replace(File.ReadAllText(filePath), stubName, projectName));
            }

            string projPath = folderNew + "\\" + projFileNew;
            ReplaceGuids(new string[] { projPath }, guidConcats);
            DowngradeProjectToVersion(projPath, environment);
            return projPath;
        }

        /// <summary>
        /// Same steps as UpdateClassLibNamespace for the folder and project carrying the ".Data"
        /// suffix; for example, stub "Stub" and project "Demo" move Stub.Data\Stub.Data.csProj to
        /// Demo.Data\Demo.Data.csproj.
        /// </summary>
        protected static string UpdateDataLayerNamespace(string extractLocation, string stubName, string projectName, string[] guidConcats, Enums.Environment environment)
        {
            string folderOrig = extractLocation + "\\" + stubName + ".Data";
            string folderNew = extractLocation + "\\" + projectName + ".Data";
            string projFileOrig = stubName + ".Data.csProj";
            string projFileNew = projectName + ".Data.csproj";

            Directory.Move(folderOrig, folderNew);
            File.Move(folderNew + "\\" + projFileOrig, folderNew + "\\" + projFileNew);

            string[] filesToUpdate = { projFileNew, "Properties\\Assemblyinfo.cs", "Class1.cs" };
            foreach (string fileName in filesToUpdate)
            {
                string filePath = folderNew + "\\" + fileName;
                File.WriteAllText(filePath, Regex.Replace(File.ReadAllText(filePath), stubName, projectName));
            }

            string projPath = folderNew + "\\" + projFileNew;
            ReplaceGuids(new string[] { projPath }, guidConcats);
            DowngradeProjectToVersion(projPath, environment);
            return projPath;
        }

        /// <summary>
        /// Same steps again for the ".Business" folder and project.
        /// </summary>
        protected static string UpdateBusinessLayerNamespace(string extractLocation, string stubName, string projectName, string[] guidConcats, Enums.Environment environment)
        {
            string folderOrig = extractLocation + "\\" + stubName + ".Business";
            string folderNew = extractLocation + "\\" + projectName + ".Business";
            string projFileOrig = stubName + ".Business.csProj";
            string projFileNew = projectName + ".Business.csproj";

            Directory.Move(folderOrig, folderNew);
            File.Move(folderNew + "\\" + projFileOrig, folderNew + "\\" + projFileNew);

            string[] filesToUpdate = { projFileNew, "Properties\\Assemblyinfo.cs", "Class1.cs" };
            foreach (string fileName in filesToUpdate)
            {
                string filePath = folderNew + "\\" + fileName;
                File.WriteAllText(filePath, Regex.Replace(File.ReadAllText(filePath), stubName, projectName));
            }

            string projPath = folderNew + "\\" + projFileNew;
            ReplaceGuids(new string[] { projPath }, guidConcats);
            DowngradeProjectToVersion(projPath, environment);
            return projPath;
        }

        /// <summary>
        /// Overload that assumes the data project is a C# project.
        /// </summary>
        protected static void RemoveDataProject(string extractLocation, string stubName, string solutionName, string oldDataProjGuid)
        {
            RemoveDataProject(extractLocation, stubName, solutionName, CSharpProjectTypeGuid, oldDataProjGuid);
        }

        /// <summary>
        /// Strips the data project from solutionName.sln by removing its Project…EndProject block
        /// and its four Debug/Release configuration lines, then deletes the stubName.Data folder
        /// recursively. The block is matched using stubName, so the entry must still carry that
        /// name when this runs. GUID casing must match the file, since string.Replace compares
        /// ordinally.
        /// </summary>
        protected static void RemoveDataProject(string extractLocation, string stubName, string solutionName, string projTypeGuid, string oldDataProjGuid)
        {
            string slnPath = extractLocation + "\\" + solutionName + ".sln";

            // The project block text exactly as it appears in a solution file; Environment.NewLine
            // here and the literal "\r\n" below give the same text on Windows.
            string projectEntry = "Project(\"{" + projTypeGuid + "}\") = \"" + stubName + ".Data\", \"" + stubName + ".Data\\" + stubName
                + ".Data.csproj\", \"{" + oldDataProjGuid + "}\"" + System.Environment.NewLine + "EndProject" + System.Environment.NewLine;
            string debugCfg = "{" + oldDataProjGuid + "}.Debug|Any CPU.ActiveCfg = Debug|Any CPU\r\n";
            string debugBuild = "{" + oldDataProjGuid + "}.Debug|Any CPU.Build.0 = Debug|Any CPU\r\n";
            string releaseCfg = "{" + oldDataProjGuid + "}.Release|Any CPU.ActiveCfg = Release|Any CPU\r\n";
            string releaseBuild = "{" + oldDataProjGuid + "}.Release|Any CPU.Build.0 = Release|Any CPU\r\n";

            string content = File.ReadAllText(slnPath);
            content = content.Replace(projectEntry, "");
            content = content.Replace(debugCfg, "");
            content = content.Replace(debugBuild, "");
            content = content.Replace(releaseCfg, "");
            content = content.Replace(releaseBuild, "");
            File.WriteAllText(slnPath, content);

            // Directory.Delete throws if the folder is missing, and by then the solution has
            // already been rewritten.
            Directory.Delete(extractLocation + "\\" + stubName + ".Data", true);
        }

        /// <summary>
        /// Overload that assumes the business project is a C# project.
        /// </summary>
        protected static void RemoveBusinessProject(string extractLocation, string stubName, string solutionName, string oldBusinessProjGuid)
        {
            RemoveBusinessProject(extractLocation, stubName, solutionName, CSharpProjectTypeGuid, oldBusinessProjGuid);
        }

        /// <summary>
        /// Mirrors the data-project removal for the ".Business" entry, its configuration lines and
        /// its folder.
        /// </summary>
        protected static void RemoveBusinessProject(string extractLocation, string stubName, string solutionName, string projTypeGuid, string oldBusinessProjGuid)
        {
            string slnPath = extractLocation + "\\" + solutionName + ".sln";

            string projectEntry = "Project(\"{" + projTypeGuid + "}\") = \"" + stubName + ".Business\", \"" + stubName + ".Business\\" + stubName
                + ".Business.csproj\", \"{" + oldBusinessProjGuid + "}\"" + System.Environment.NewLine + "EndProject" + System.Environment.NewLine;
            string debugCfg = "{" + oldBusinessProjGuid + "}.Debug|Any CPU.ActiveCfg = Debug|Any CPU\r\n";
            string debugBuild = "{" + oldBusinessProjGuid + "}.Debug|Any CPU.Build.0 = Debug|Any CPU\r\n";
            string releaseCfg = "{" + oldBusinessProjGuid + "}.Release|Any CPU.ActiveCfg = Release|Any CPU\r\n";
            string releaseBuild = "{" + oldBusinessProjGuid + "}.Release|Any CPU.Build.0 = Release|Any CPU\r\n";

            string content = File.ReadAllText(slnPath);
            content = content.Replace(projectEntry, "");
            content = content.Replace(debugCfg, "");
            content = content.Replace(debugBuild, "");
            content = content.Replace(releaseCfg, "");
            content = content.Replace(releaseBuild, "");
            File.WriteAllText(slnPath, content);

            Directory.Delete(extractLocation + "\\" + stubName + ".Business", true);
        }

        /// <summary>
        /// Removes the multi-line ProjectReference to projectName.Business from the project in
        /// folder projectName.projectExtension. The opening tag, Project GUID, Name and closing tag
        /// are deleted as separate line texts, and the indentation before them stays in place.
        /// </summary>
        protected static void RemoveBusinessProjectReference(string extractLocation, string stubName, string projectName, string projectExtension, string busProjectRefGuid)
        {
            string projFolder = extractLocation + "\\" + projectName + "." + projectExtension;
            string projPath = projFolder + "\\" + projectName + "." + projectExtension + ".csproj";

            string referenceStart = "<ProjectReference Include=\"..\\" + projectName + ".Business\\" + projectName + ".Business.csproj\">" + System.Environment.NewLine;
            string referenceProject = "<Project>{" + busProjectRefGuid + "}</Project>" + System.Environment.NewLine;
            string referenceName = "<Name>" + projectName + ".Business</Name>" + System.Environment.NewLine;
            string referenceEnd = "</ProjectReference>" + System.Environment.NewLine;

            string content = File.ReadAllText(projPath);
            content = content.Replace(referenceStart, "");
            content = content.Replace(referenceProject, "");
            content = content.Replace(referenceName, "");
            content = content.Replace(referenceEnd, "");
            File.WriteAllText(projPath, content);
        }

        /// <summary>
        /// Removes a single-line reference. For example, projectName "Demo", projectExtension "Web"
        /// and subProjTypeNameToRemove "Data" edit Demo.Web\Demo.Web.csproj and delete
        /// &lt;ProjectReference Include="..\Demo.Data\Demo.Data.csproj" /&gt;.
        /// </summary>
        protected static void RemoveProjectReference2(string extractLocation, string stubName, string projectName, string projectExtension, string subProjTypeNameToRemove)
        {
            string projFolder = extractLocation + "\\" + projectName + "." + projectExtension;
            string projPath = projFolder + "\\" + projectName + "." + projectExtension + ".csproj";

            string reference = "<ProjectReference Include=\"..\\" + projectName + "." + subProjTypeNameToRemove + "\\"
                + projectName + "." + subProjTypeNameToRemove + ".csproj\" />";

            string content = File.ReadAllText(projPath);
            content = content.Replace(reference, "");
            File.WriteAllText(projPath, content);
        }

        /// <summary>
        /// Drops the BusinessObjects and DataObjects Folder entries from the project file and
        /// deletes both folders; either Directory.Delete throws if its folder is missing.
        /// </summary>
        protected static void RemoveBusinessAndDataFolders(string extractLocation, string stubName, string projectName, string projectExtension)
        {
            string projFolder = extractLocation + "\\" + projectName + "." + projectExtension;
            string projFile = projectName + "." + projectExtension + ".csproj";

            string businessFolderEntry = "<Folder Include=\"BusinessObjects\\\" />";
            string dataFolderEntry = "<Folder Include=\"DataObjects\\\" />";

            string content = File.ReadAllText(projFolder + "\\" + projFile);
            content = content.Replace(businessFolderEntry, "");
            content = content.Replace(dataFolderEntry, "");
            File.WriteAllText(projFolder + "\\" + projFile, content);

            Directory.Delete(projFolder + "\\BusinessObjects", true);
            Directory.Delete(projFolder + "\\DataObjects", true);
        }

        /// <summary>
        /// Each guidconcats entry has the form "old|new". For every file all pairs are applied in
        /// order, and the file is written once at the end. An entry without '|' makes guids[1]
        /// throw IndexOutOfRangeException.
        /// </summary>
        protected static void ReplaceGuids(string[] projFileNames, string[] guidconcats)
        {
            foreach (string projFileName in projFileNames)
            {
                string content = File.ReadAllText(projFileName);
                foreach (string guidConcat in guidconcats)
                {
                    string[] guids = guidConcat.Split('|');
                    content = Regex.Replace(content, guids[0], guids[1]);
                    // A template may write a GUID in either case, so this lower-case pass catches
                    // what the first pass missed; both passes insert the new value as given, and
                    // callers pass it in upper case.
                    content = Regex.Replace(content, guids[0].ToLower(), guids[1]);
                }
                File.WriteAllText(projFileName, content);
            }
        }

        /// <summary>
        /// Applied to both solution and project files. Each Replace only changes text present in
        /// that file, so solution markers are untouched in a project file and project markers in a
        /// solution. Environments other than VisualStudio2010 and VisualStudio2012 leave the file
        /// unchanged.
        /// </summary>
        protected static void DowngradeProjectToVersion(string projFileName, Enums.Environment environment)
        {
            if (environment == Enums.Environment.VisualStudio2010)
            {
                string content = File.ReadAllText(projFileName);
                // For VS2010 the solution gets Format Version 11.00 and loses its
                // VisualStudioVersion line. The project gets ToolsVersion 4.0, loses the
                // Microsoft.Common.props import, and gains ProductVersion and SchemaVersion ahead
                // of FileAlignment.
                content = content.Replace("Microsoft Visual Studio Solution File, Format Version 12.00", "Microsoft Visual Studio Solution File, Format Version 11.00");
                content = content.Replace("# Visual Studio 2013", "# Visual Studio 2010");
                content = content.Replace("VisualStudioVersion = 12.0.21005.1\r\n", "");
                content = content.Replace("ToolsVersion=\"12.0\"", "ToolsVersion=\"4.0\"");
                content = content.Replace("<Import Project=\"$(MSBuildExtensionsPath)\\$(MSBuildToolsVersion)\\Microsoft.Common.props\" Condition=\"Exists('$(MSBuildExtensionsPath)\\$(MSBuildToolsVersion)\\Microsoft.Common.props')\" />", "");
                content = content.Replace("<FileAlignment>512</FileAlignment>", "<ProductVersion>8.0.30703</ProductVersion>\r\n<SchemaVersion>2.0</SchemaVersion>\r\n<FileAlignment>512</FileAlignment>");
                File.WriteAllText(projFileName, content);
                return;
            }

            if (environment == Enums.Environment.VisualStudio2012)
            {
                // VS2012 keeps Format Version 12.00 and the props import; only the header comment,
                // the version line, ToolsVersion and the inserted ProductVersion/SchemaVersion
                // change.
                string content = File.ReadAllText(projFileName);
                content = content.Replace("# Visual Studio 2013", "# Visual Studio 2012");
                content = content.Replace("VisualStudioVersion = 12.0.21005.1\r\n", "");
                content = content.Replace("ToolsVersion=\"12.0\"", "ToolsVersion=\"4.0\"");
                content = content.Replace("<FileAlignment>512</FileAlignment>", "<ProductVersion>8.0.30703</ProductVersion>\r\n<SchemaVersion>2.0</SchemaVersion>\r\n<FileAlignment>512</FileAlignment>");
                File.WriteAllText(projFileName, content);
                return;
            }
        }

        /// <summary>
        /// Writes a one-project template (as the class library wizard does): the stub folder and
        /// project become projectName, the stub name is replaced in the project file and in
        /// filesToUpdate, and the template GUID gets a new one.
        /// </summary>
        protected static string WriteSingleProject(string workingFolder, string projectName, bool createSolutionFolder, bool isNewSolution, Enums.Environment env,
            string zipFileName, string stubName, string projectGuid, string[] filesToUpdate, ref string projectPaths)
        {
            // With createSolutionFolder the project gets its own folder under workingFolder, which
            // must not exist yet; otherwise the template unpacks straight into workingFolder,
            // which may already exist.
            string parentFolder = workingFolder + (createSolutionFolder ? "\\" + projectName : "");
            DirectoryInfo projectRoot = new DirectoryInfo(parentFolder);
            if (createSolutionFolder && projectRoot.Exists)
                throw new Exception("Error creating project. Folder already exists on disk. Please select a different project name or location");
            try
            {
                if (!projectRoot.Exists)
                    projectRoot.Create();
            }
            catch (Exception ex)
            {
                throw new Exception("Error creating project. Error creating folder: " + projectRoot + ". Possible invalid foldername", ex);
            }

            CopyAndExtractMultiTierSample(GetZipExe(), GetMultiWizardZipFile(zipFileName), parentFolder);

            // A single pair maps the template's projectGuid to a fresh upper-case GUID, and the
            // same array goes to both project and solution so the solution's entry matches the
            // renamed project.
            string[] guidConcats = { projectGuid + "|" + Guid.NewGuid().ToString().ToUpper() };
            string folderNew = parentFolder + "\\" + projectName;
            // projectPaths is the caller's output and holds the path of the renamed .csproj.
            projectPaths = folderNew + "\\" + projectName + ".csproj";
            Directory.Move(parentFolder + "\\" + stubName, folderNew);
            File.Move(folderNew + "\\" + stubName + ".csProj", projectPaths);
            foreach (string fileName in filesToUpdate)
            {
                string filePath = folderNew + "\\" + fileName;
                File.WriteAllText(filePath, Regex.Replace(File.ReadAllText(filePath), stubName, projectName));
            }
            // The project file is rewritten separately, so filesToUpdate only needs to list the
            // other files, as paths relative to the project folder.
            File.WriteAllText(projectPaths, Regex.Replace(File.ReadAllText(projectPaths), stubName, projectName));
            ReplaceGuids(new string[] { projectPaths }, guidConcats);
            DowngradeProjectToVersion(projectPaths, env);

            // The stub solution is renamed after the project, to projectName.sln; when adding to
            // an existing solution it is deleted and the empty string is returned instead of its
            // path.
            string solutionFileName = UpdateSolutionNamespace(parentFolder, stubName, projectName, guidConcats, env);
            if (!isNewSolution)
            {
                File.Delete(solutionFileName);
                solutionFileName = string.Empty;
            }
            return solutionFileName;
        }

        /// <summary>
        /// wizardFileName is appended to the assembly's folder with no separator, so it must start
        /// with a backslash, as in @"\WizardNetCore2ClassLib.zip".
        /// </summary>
        protected static string GetMultiWizardZipFile(string wizardFileName)
        {
            // CodeBase is a file URI; Uri.LocalPath turns it into a filesystem path.
            string assemblyPath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            return Path.GetDirectoryName(assemblyPath) + wizardFileName;
        }

        /// <summary>
        /// The extractor is expected as 7z.exe in the same folder as the executing assembly.
        /// </summary>
        protected static string GetZipExe()
        {
            string assemblyPath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            return Path.GetDirectoryName(assemblyPath) + "\\7z.exe";
        }
    }
}
