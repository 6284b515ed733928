/*
 * WCF client proxy: a service contract with one Ping operation returning a string, and a
 * ClientBase-derived client that implements that contract.
 */
namespace CodeTriggerMultiWizard.Web.ServiceReference1
{
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName = "ServiceReference1.ICodeTriggerSafeMultiWizardService")]
    public interface ICodeTriggerSafeMultiWizardService
    {
        [System.ServiceModel.OperationContractAttribute]
        string Ping();
    }

    public partial class CodeTriggerSafeMultiWizardServiceClient : System.ServiceModel.ClientBase<ICodeTriggerSafeMultiWizardService>, ICodeTriggerSafeMultiWizardService
    {
        public string Ping()
        {
            // Sends the call through the channel ClientBase creates and returns the service's
            // string reply unchanged.
            return base.Channel.Ping();
        }
    }
}
