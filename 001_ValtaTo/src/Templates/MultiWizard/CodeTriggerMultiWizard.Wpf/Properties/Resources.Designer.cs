namespace CodeTriggerMultiWizard.Wpf.Properties
{
    public class Resources
    {
    }
}
