/*
 * Declares a public IdentityUser class with no members in the business identity namespace.
 */
namespace CodeTriggerRestApiWizard.Business.Identity
{
    public class IdentityUser
    {
    }
}
