namespace CodeTriggerMultiWizard.Web
{
    public partial class Site
    {
    }
}
