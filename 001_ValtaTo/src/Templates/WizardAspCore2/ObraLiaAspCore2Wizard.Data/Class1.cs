/*
 * Declares a public class Class1 with no members in the data namespace.
 */
namespace ObraLiaAspCore2Wizard.Data
{
    public class Class1
    {
    }
}
