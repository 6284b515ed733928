/*
 * Wizard project kinds; Microservice is 0 and the default value.
 */
namespace ValtaTo.Interfaces
{
	public enum WizardProjectType
	{
		Microservice,
		RestApi,
		ClassLib,
		Mvc,
		Webf,
		Wcf,
		Wpf,
		Winf,
		Unknown,
		AspCore2,
        NetCore2ClassLib
	}
}
