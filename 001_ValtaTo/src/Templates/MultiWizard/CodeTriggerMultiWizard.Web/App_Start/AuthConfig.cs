/*
 * Declares an empty AuthConfig class in the web project's root namespace.
 */
namespace CodeTriggerMultiWizard.Web
{
    public class AuthConfig
    {
    }
}
