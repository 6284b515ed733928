/*
 * Declares an empty Startup class in the REST API project's namespace.
 */
namespace CodeTriggerRestApiWizard.RestApi
{
    public class Startup
    {
    }
}
