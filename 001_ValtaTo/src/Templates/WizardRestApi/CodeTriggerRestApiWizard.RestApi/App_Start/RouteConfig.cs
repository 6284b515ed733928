/*
 * Declares an empty RouteConfig class in the REST API project's namespace.
 */
namespace CodeTriggerRestApiWizard.RestApi
{
    public class RouteConfig
    {
    }
}
