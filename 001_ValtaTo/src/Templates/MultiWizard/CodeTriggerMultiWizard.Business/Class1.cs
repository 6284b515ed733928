/*
 * Empty placeholder class in the business-layer project template.
 */
namespace CodeTriggerMultiWizard.Business
{
    public class Class1
    {
    }
}
