/*
 * Declares an IdentityModels class with no members in the REST API namespace.
 */
namespace CodeTriggerRestApiWizard.RestApi
{
    public class IdentityModels
    {
    }
}
