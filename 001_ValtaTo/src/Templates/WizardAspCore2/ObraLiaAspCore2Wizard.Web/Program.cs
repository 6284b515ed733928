/*
 * Entry point of the web project; Main accepts the command-line arguments and returns at once.
 */
namespace ObraLiaAspCore2Wizard.Web
{
    public class Program
    {
        public static void Main(string[] args)
        {
        }
    }
}
