/*
 * Startup variant whose UseIdentity property always returns false.
 */
namespace ObraLiaAspCore2Wizard.Web
{
    public class Startup
    {
        public bool UseIdentity { get { return false; } }
    }
}
