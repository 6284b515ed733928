/*
 * Declares a public class Class1 with no members in the business namespace.
 */
namespace ObraLiaAspCore2Wizard.Business
{
    public class Class1
    {
    }
}
