/*
 * Declares an AdminViewModel class with no members.
 */
namespace ObraLiaAspCore2Wizard.Web.ViewModels
{
    public class AdminViewModel
    {
    }
}
