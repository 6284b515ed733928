namespace CodeTriggerMultiWizard.Wpf
{
    public partial class App : System.Windows.Application
    {
    }
}
