/*
 * Declares an empty RouteConfig class in the web project's root namespace.
 */
namespace CodeTriggerMultiWizard.Web
{
    public class RouteConfig
    {
    }
}
