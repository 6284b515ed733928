/*
 * Declares an AccountController class with no members in the web controllers namespace.
 */
namespace ObraLiaAspCore2Wizard.Web.Controllers
{
    public class AccountController
    {
    }
}
