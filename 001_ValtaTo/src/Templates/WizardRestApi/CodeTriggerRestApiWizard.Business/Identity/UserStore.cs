/*
 * Declares a public UserStore class with no members in the business identity namespace.
 */
namespace CodeTriggerRestApiWizard.Business.Identity
{
    public class UserStore
    {
    }
}
