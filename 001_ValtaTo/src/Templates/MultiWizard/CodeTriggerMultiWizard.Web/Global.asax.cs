/*
 * Declares the web application's HttpApplication subclass, with no event handlers of its own.
 */
namespace CodeTriggerMultiWizard.Web
{
    public class Global : System.Web.HttpApplication
    {
    }
}
