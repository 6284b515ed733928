/*
 * Declares a class named Class with no members in the REST API namespace.
 */
namespace CodeTriggerRestApiWizard.RestApi
{
    public class Class
    {
    }
}
