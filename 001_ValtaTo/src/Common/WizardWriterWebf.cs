namespace ValtaTo.Common
{
    /// <summary>
    /// Creates a Web Forms application project on disk from the packaged template, then renames
    /// the template's namespaces and project GUID to the new project.
    /// </summary>
    public sealed class WizardWriterWebf : WizardWriterBase
    {
        private const string PROJECT_NAME = "ObraLiaWebfWizard";
        private const string TemplateZipFile = @"\WizardWebf.zip";
        private const string WEBF_PROJECT_GUID = "86BBDB64-B4F1-4CD2-8153-040A11E5500D";

        public static string WriteProject(WizardDataWebforms wizardData, ref string projectPaths)
        {
            return WriteSingleProject(wizardData.ProjectWorkingFolder, wizardData.ProjectName, wizardData.CreateSolutionFolder, wizardData.IsNewSolution,
                wizardData.CodeEnvironment, TemplateZipFile, PROJECT_NAME, WEBF_PROJECT_GUID,
                new string[] { "Properties\\Assemblyinfo.cs", "Default.aspx", "Default.aspx.cs", "Default.aspx.designer.cs", "Global.asax", "Global.asax.cs" }, ref projectPaths);
        }
    }
}
