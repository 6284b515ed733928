/*
 * Generates a microservice project on disk from a packaged zip template, then renames its contents
 * to the user's chosen name. WriteProject works out the target folder, creates it if needed,
 * extracts the template into it, and then hands off to UpdateMSUsingIntermediaryNaming. That
 * method rewrites the service project first. It then either strips out the data and business
 * projects or renames them, and finally updates the solution file. Project file paths come back
 * through the ref parameter, joined by "|". The return value is the solution path, or an empty
 * string when no new solution is wanted.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using ValtaTo.Common;


namespace ValtaTo.Common
{
	public sealed class WizardWriterMicroservice : WizardWriterBase
	{
		/// <summary>
		/// Template name inside the zip; every case-sensitive occurrence in the generated service
		/// files is replaced with the user's project name.
		/// </summary>
		private const string ProjectName = "CodeTriggerMicroServiceWizard";
		private const string ZipFileName = @"\WizardMicroservice.zip";
		/// <summary>
		/// Template project GUIDs; each is paired with a freshly generated GUID as
		/// "template|replacement" before being handed to ReplaceGuids.
		/// </summary>
		private const string ServiceProjectGuid = "DEB23486-D727-4819-94E6-C88B41848DBA";
		private const string BusinessProjectGuid = "A060DAF9-EB43-4A2D-94CB-3A9567FC4C65";
		private const string DataProjectGuid = "83D3A5ED-D9EC-4D49-BCA1-1265030BACCE";

		public WizardWriterMicroservice()
		{
		}

		public static string WriteProject(WizardDataMicroservice wizardData, ref string projectPaths)
		{
			string projectName = wizardData.ProjectName;
			string sGeneratedProjectFolderWithBackSlash = wizardData.ProjectWorkingFolder;
			// For example, folder C:\Work and name Shop give C:\Work\Shop when
			// CreateSolutionFolder is set, and just C:\Work otherwise.
			sGeneratedProjectFolderWithBackSlash = sGeneratedProjectFolderWithBackSlash + (wizardData.CreateSolutionFolder ? @"\" + projectName : "");
			DirectoryInfo di;

			//create a new folder

			di = new DirectoryInfo(sGeneratedProjectFolderWithBackSlash);
			// Only a new per-project subfolder must not exist yet; without a solution folder, an
			// existing working folder is reused.
			if (wizardData.CreateSolutionFolder)
			{
				if (di.Exists)
					throw new System.Exception("Error creating project. Folder already exists on disk. Please select a different project name or location");
			}

			// Name the folder with the project name
			try
			{
				if (!di.Exists)
					di.Create();
			}
			catch (System.Exception e)
			{
				// The original exception is kept as the inner exception so the real cause is not
				// lost.
				throw new System.Exception("Error creating project. Error creating folder: " + di + ". Possible invalid foldername", e);
			}

			//copy .zip file to destination directory
			string zipExeFile = GetZipExe();
			string sLocalFile = GetMultiWizardZipFile(ZipFileName);
			CopyAndExtractMultiTierSample(zipExeFile, sLocalFile, sGeneratedProjectFolderWithBackSlash);

			//update the solution name and other stuff
			return UpdateMSUsingIntermediaryNaming(sGeneratedProjectFolderWithBackSlash, wizardData.ProjectName, wizardData.CodeEnvironment, wizardData.MultiTierProject, wizardData.IsNewSolution, ref projectPaths);
		}

		/// <summary>
		/// Update the project and file names.
		/// </summary>
		/// <param name="GeneratedProjectFolder"></param>
		/// <param name="projectName"></param>
		/// <returns></returns>
		private static string UpdateMSUsingIntermediaryNaming(string GeneratedProjectFolder, string projectName, Enums.Environment theEnv, bool multiTier, bool newSol, ref string projectPaths)
		{
			// New GUIDs are made on every run, so each generated project gets its own identity.
			string strDataGuid = Guid.NewGuid().ToString().ToUpper();
			string strBusinessGuid = Guid.NewGuid().ToString().ToUpper();
			string strServiceGuid = Guid.NewGuid().ToString().ToUpper();

			string[] guids = {  DataProjectGuid + "|" + strDataGuid,
								  BusinessProjectGuid + "|" + strBusinessGuid,
								  ServiceProjectGuid + "|" + strServiceGuid
								};

			Console.WriteLine("Updating service layer project file");
			// The constant ProjectName (the template name) and the parameter projectName (the
			// user's name) differ only in case; swapping them would break the renaming. The
			// service path is assigned here, so any earlier value of projectPaths is discarded.
			projectPaths = UpdateServiceLayerNamespace(GeneratedProjectFolder, ProjectName, projectName, guids, theEnv);
			Console.WriteLine("Updated service layer project file");
			// In a single-tier project the data and business projects are removed, so projectPaths
			// holds only the service project path.
			if (!multiTier)
			{
				Console.WriteLine("Removing data layer project..");
				RemoveDataProject(GeneratedProjectFolder, ProjectName, ProjectName + "Solution", DataProjectGuid);
				Console.WriteLine("Removing data layer project");

				Console.WriteLine("Removing business layer project..");
				RemoveBusinessProject(GeneratedProjectFolder, ProjectName, ProjectName + "Solution", BusinessProjectGuid);
				Console.WriteLine("Removing data layer project");

				Console.WriteLine("Removing business layer project reference");
				RemoveBusinessProjectReference(GeneratedProjectFolder, ProjectName, projectName, "Svc", strBusinessGuid);
				Console.WriteLine("Removing business layer project reference");
			}
			else
			{
				Console.WriteLine("Updating data layer project file");
				// Each further tier's project path is appended after a "|" separator, for example
				// "svc.csproj|data.csproj|bus.csproj".
				projectPaths = projectPaths + "|" + UpdateDataLayerNamespace(GeneratedProjectFolder, ProjectName, projectName, guids, theEnv);
				Console.WriteLine("Updated data layer project file");


				Console.WriteLine("Updating business layer project file");
				projectPaths = projectPaths + "|" + UpdateBusinessLayerNamespace(GeneratedProjectFolder, ProjectName, projectName, guids, theEnv);
				Console.WriteLine("Updated business layer project file");

				RemoveBusinessAndDataFolders(GeneratedProjectFolder, ProjectName, projectName, "Svc");
			}

			Console.WriteLine("Updating solution file");
			string sln = UpdateSolutionNamespace(GeneratedProjectFolder, ProjectName, projectName, guids, theEnv);
			Console.WriteLine("Updated solution file");
			// When adding to an existing solution, the generated .sln file is deleted and an empty
			// string is returned in its place.
			if (!newSol)
			{
				System.IO.File.Delete(sln);
				sln = "";
			}
			return sln;
		}

		/// <summary>
		/// Rename the service project folder and file, replace the template name in its files,
		/// and update the project guids. Returns the path of the service project file.
		/// </summary>
		private static string UpdateServiceLayerNamespace(string generatedProjectFolder, string templateProjectName, string projectName, string[] guids, Enums.Environment theEnv)
		{
			//move the old project folder to the new name
			string oldServiceFolder = generatedProjectFolder + @"\" + templateProjectName + ".Svc";
			string newServiceFolder = generatedProjectFolder + @"\" + projectName + ".Svc";
			string oldProjectFile = templateProjectName + ".Svc.csProj";
			string newProjectFile = projectName + ".Svc.csproj";
			// Directory.Move throws if the target folder already exists, so a repeated run on the
			// same folder fails here.
			System.IO.Directory.Move(oldServiceFolder, newServiceFolder);

			//rename the project file within
			System.IO.File.Move(newServiceFolder + @"\" + oldProjectFile, newServiceFolder + @"\" + newProjectFile);

			string[] serviceGenFiles = { newProjectFile,
									@"Properties\Assemblyinfo.cs",
									@"Program.cs",
									@"Service.cs",
									@"App.config",
								   };

			foreach (string genFile in serviceGenFiles)
			{
				string textFilePath = newServiceFolder + "\\" + genFile;
				string fileContents = System.IO.File.ReadAllText(textFilePath);
				// Regex.Replace treats the template name as a pattern; it has no regex
				// metacharacters, so it works as a plain, case-sensitive text replacement.
				fileContents = Regex.Replace(fileContents, templateProjectName, projectName);
				System.IO.File.WriteAllText(textFilePath, fileContents);
			}

			string projectFilePath = newServiceFolder + "\\" + newProjectFile;
			// GUID replacement is applied only to the project file, not to the other files
			// processed above.
			ReplaceGuids(new string[] { projectFilePath }, guids);
			DowngradeProjectToVersion(projectFilePath, theEnv);
			return projectFilePath;
		}

		public static string PostProcess(WizardDataMicroservice wizardData)
		{
			return null;
		}
	}
}
