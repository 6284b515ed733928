namespace ValtaTo.Common
{
    /// <summary>
    /// Creates a Windows Forms application project on disk from the packaged template, then
    /// renames the template's namespaces and project GUID to the new project.
    /// </summary>
    public sealed class WizardWriterWinf : WizardWriterBase
    {
        private const string PROJECT_NAME = "ObraLiaWinfWizard";
        private const string TemplateZipFile = @"\WizardWinf.zip";
        private const string WINF_PROJECT_GUID = "1EFE6134-AA3A-4478-A75A-D0E2EE52171B";

        public static string WriteProject(WizardDataWinforms wizardData, ref string projectPaths)
        {
            return WriteSingleProject(wizardData.ProjectWorkingFolder, wizardData.ProjectName, wizardData.CreateSolutionFolder, wizardData.IsNewSolution,
                wizardData.CodeEnvironment, TemplateZipFile, PROJECT_NAME, WINF_PROJECT_GUID,
                new string[] { "Properties\\Assemblyinfo.cs", "Program.cs", "Form1.cs", "Form1.Designer.cs" }, ref projectPaths);
        }
    }
}
