namespace CodeTriggerMultiWizard.Web
{
    public partial class ViewSwitcher
    {
    }
}
