/*
 * Console entry point: creates a Service and runs it, so the process ends when Run returns.
 */
namespace CodeTriggerMicroServiceWizard.Svc
{
    public class Program
    {
        public static void Main(string[] args)
        {
            new Service().Run();
        }
    }
}
