namespace CodeTriggerMultiWizard.Web
{
    public partial class About
    {
    }
}
