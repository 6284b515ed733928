/*
 * Declares an IdentityViewModel class with no members.
 */
namespace ObraLiaAspCore2Wizard.Web.ViewModels
{
    public class IdentityViewModel
    {
    }
}
