/*
 * Declares a public IdentityUser class with no members in the business-objects identity namespace.
 */
namespace CodeTriggerRestApiWizard.BusinessObjects.Identity
{
    public class IdentityUser
    {
    }
}
