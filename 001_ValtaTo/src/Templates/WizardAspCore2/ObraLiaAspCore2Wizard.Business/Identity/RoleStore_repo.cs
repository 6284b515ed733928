/*
 * Declares a public RoleStore class with no members in the business identity namespace.
 */
namespace ObraLiaAspCore2Wizard.Business.Identity
{
    public class RoleStore
    {
    }
}
