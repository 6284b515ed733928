/*
 * Declares a public class Class1 with no members in the library namespace.
 */
namespace ObraLiaClassLibWizard
{
    public class Class1
    {
    }
}
