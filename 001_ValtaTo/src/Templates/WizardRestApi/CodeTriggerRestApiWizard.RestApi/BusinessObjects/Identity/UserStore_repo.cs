/*
 * Declares a public UserStore class with no members in the business-objects identity namespace.
 */
namespace CodeTriggerRestApiWizard.BusinessObjects.Identity
{
    public class UserStore
    {
    }
}
