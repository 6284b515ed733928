/*
 * Declares an empty StartupAuth class in the REST API project's namespace.
 */
namespace CodeTriggerRestApiWizard.RestApi
{
    public class StartupAuth
    {
    }
}
