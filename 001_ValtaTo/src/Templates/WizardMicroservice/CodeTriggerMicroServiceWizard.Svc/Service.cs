/*
 * Declares a Service class whose Run method returns immediately and does no work.
 */
namespace CodeTriggerMicroServiceWizard.Svc
{
    public class Service
    {
        public void Run()
        {
        }
    }
}
