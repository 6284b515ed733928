/*
 * WCF service contract exposing a single Ping operation that returns text.
 */
using System.ServiceModel;

namespace CodeTriggerMultiWizard.Wcf.ServiceInterfaces
{
    [ServiceContract]
    public interface ICodeTriggerSafeMultiWizardService
    {
        [OperationContract]
        string Ping();
    }
}
