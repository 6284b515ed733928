/*
 * Declares the static class UrlHelperExtensions, which holds no members.
 */
namespace ObraLiaAspCore2Wizard.Web.Extensions
{
    public static class UrlHelperExtensions
    {
    }
}
