/*
 * Declares a public class Class1 with no members in the library namespace.
 */
namespace CodeTriggerNetCore2ClassLibWizard
{
    public class Class1
    {
    }
}
