/*
 * Declares a HomeController class with no members in the REST API namespace.
 */
namespace CodeTriggerRestApiWizard.RestApi
{
    public class HomeController
    {
    }
}
