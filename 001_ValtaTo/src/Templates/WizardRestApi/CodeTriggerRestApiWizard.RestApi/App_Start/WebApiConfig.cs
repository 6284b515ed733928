/*
 * Declares an empty WebApiConfig class in the REST API project's namespace.
 */
namespace CodeTriggerRestApiWizard.RestApi
{
    public class WebApiConfig
    {
    }
}
