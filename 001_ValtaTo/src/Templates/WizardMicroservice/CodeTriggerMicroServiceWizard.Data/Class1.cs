/*
 * Declares a public class Class1 with no members in the data namespace.
 */
namespace CodeTriggerMicroServiceWizard.Data
{
    public class Class1
    {
    }
}
