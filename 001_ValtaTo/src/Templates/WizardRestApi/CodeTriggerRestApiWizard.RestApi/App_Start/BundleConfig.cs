/*
 * Declares an empty BundleConfig class in the REST API project's namespace.
 */
namespace CodeTriggerRestApiWizard.RestApi
{
    public class BundleConfig
    {
    }
}
