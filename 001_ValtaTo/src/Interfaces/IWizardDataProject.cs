/*
 * Wizard inputs: safe project name, project type, licence, environment, language, and a settings
 * factory that takes a configure flag.
 */
namespace ValtaTo.Interfaces
{
	public interface IWizardDataProject
	{
	    string SafeProjectName { get; }
        IProjectSettings GetProjectSettings(bool configure);

	    WizardProjectType WizardProjectType { get; }

		ValtaTo.Common.License License { get; }

        Enums.Environment Environment { get; }

        Enums.CodeLanguage eCodeLanguage { get; }
	}
}
