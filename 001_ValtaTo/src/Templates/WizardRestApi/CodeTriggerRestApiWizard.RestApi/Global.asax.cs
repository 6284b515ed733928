/*
 * Web API application class whose Application_Start, called once when the application starts, does
 * nothing.
 */
namespace CodeTriggerRestApiWizard.RestApi
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
        }
    }
}
