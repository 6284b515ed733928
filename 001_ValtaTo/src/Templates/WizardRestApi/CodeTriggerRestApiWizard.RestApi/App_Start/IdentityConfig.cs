/*
 * Declares an empty IdentityConfig class in the REST API project's namespace.
 */
namespace CodeTriggerRestApiWizard.RestApi
{
    public class IdentityConfig
    {
    }
}
