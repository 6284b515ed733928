namespace ValtaTo.Common
{
    /// <summary>
    /// Creates a WPF application project on disk from the packaged template, then renames the
    /// template's namespaces and project GUID to the new project.
    /// </summary>
    public sealed class WizardWriterWpf : WizardWriterBase
    {
        private const string PROJECT_NAME = "ObraLiaWpfWizard";
        private const string TemplateZipFile = @"\WizardWpf.zip";
        private const string WPF_PROJECT_GUID = "7A256175-675F-4B8C-BCB4-35865C092920";

        public static string WriteProject(WizardDataWpf wizardData, ref string projectPaths)
        {
            return WriteSingleProject(wizardData.ProjectWorkingFolder, wizardData.ProjectName, wizardData.CreateSolutionFolder, wizardData.IsNewSolution,
                wizardData.CodeEnvironment, TemplateZipFile, PROJECT_NAME, WPF_PROJECT_GUID,
                new string[] { "Properties\\Assemblyinfo.cs", "App.xaml", "App.xaml.cs", "MainWindow.xaml", "MainWindow.xaml.cs" }, ref projectPaths);
        }
    }
}
