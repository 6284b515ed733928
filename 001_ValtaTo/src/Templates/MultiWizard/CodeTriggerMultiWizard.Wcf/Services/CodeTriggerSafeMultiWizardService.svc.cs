/*
 * Implements the Ping contract by returning the service's name as a fixed string, so a client can
 * see the endpoint answers.
 */
namespace CodeTriggerMultiWizard.Wcf.Services
{
    public class CodeTriggerSafeMultiWizardService : CodeTriggerMultiWizard.Wcf.ServiceInterfaces.ICodeTriggerSafeMultiWizardService
    {
        public string Ping()
        {
            return "CodeTriggerSafeMultiWizardService";
        }
    }
}
