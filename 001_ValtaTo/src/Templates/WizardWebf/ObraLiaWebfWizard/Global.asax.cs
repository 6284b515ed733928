/*
 * Declares the web application's HttpApplication subclass, with no event handlers of its own.
 */
namespace ObraLiaWebfWizard
{
    public class Global : System.Web.HttpApplication
    {
    }
}
