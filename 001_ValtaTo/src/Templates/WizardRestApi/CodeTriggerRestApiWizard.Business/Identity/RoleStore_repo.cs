/*
 * Declares a public RoleStore class with no members in the business identity namespace.
 */
namespace CodeTriggerRestApiWizard.Business.Identity
{
    public class RoleStore
    {
    }
}
