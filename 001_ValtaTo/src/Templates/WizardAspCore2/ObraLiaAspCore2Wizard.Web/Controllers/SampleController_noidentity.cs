/*
 * CanList returns true only when the given context's request reports that it is authenticated, and
 * false otherwise.
 */
namespace ObraLiaAspCore2Wizard.Web.Controllers
{
    public class SampleController
    {
        public bool CanList(Microsoft.AspNetCore.Http.HttpContext HttpContext)
        {
            if (HttpContext.Request.IsAuthenticated)
                return true;
            return false;
        }
    }
}
