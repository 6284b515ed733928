namespace CodeTriggerMultiWizard.Wpf.Properties
{
    public sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
    }
}
