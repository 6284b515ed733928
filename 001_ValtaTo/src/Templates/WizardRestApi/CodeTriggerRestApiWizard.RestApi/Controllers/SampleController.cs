/*
 * CanList takes a System.Web context and returns true only when its request is authenticated, and
 * false otherwise.
 */
using CodeTriggerRestApiWizard.Business.Interfaces;

namespace CodeTriggerRestApiWizard.RestApi
{
    public class SampleController
    {
        public bool CanList(System.Web.HttpContextBase HttpContext)
        {
            if (HttpContext.Request.IsAuthenticated)
                return true;
            return false;
        }
    }
}
