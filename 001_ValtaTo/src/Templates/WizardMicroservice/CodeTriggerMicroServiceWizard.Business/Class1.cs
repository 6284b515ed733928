/*
 * Declares a public class Class1 with no members in the business namespace.
 */
namespace CodeTriggerMicroServiceWizard.Business
{
    public class Class1
    {
    }
}
