/*
 * Declares a ManageController class with no members in the REST API namespace.
 */
namespace CodeTriggerRestApiWizard.RestApi
{
    public class ManageController
    {
    }
}
