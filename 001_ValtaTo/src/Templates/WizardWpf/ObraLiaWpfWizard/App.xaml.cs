namespace ObraLiaWpfWizard
{
    public partial class App : System.Windows.Application
    {
    }
}
