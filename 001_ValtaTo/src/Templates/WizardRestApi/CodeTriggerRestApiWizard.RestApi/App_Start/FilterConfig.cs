/*
 * Declares an empty FilterConfig class in the REST API project's namespace.
 */
namespace CodeTriggerRestApiWizard.RestApi
{
    public class FilterConfig
    {
    }
}
