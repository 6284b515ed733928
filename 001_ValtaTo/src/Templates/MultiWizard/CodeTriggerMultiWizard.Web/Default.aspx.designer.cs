namespace CodeTriggerMultiWizard.Web
{
    public partial class Default
    {
    }
}
