/*
 * Declares a public IdentityUser class with no members in the business-objects identity namespace.
 */
namespace ObraLiaAspCore2Wizard.BusinessObjects.Identity
{
    public class IdentityUser
    {
    }
}
