namespace CodeTriggerMultiWizard.Web.Account
{
    public partial class Manage
    {
    }
}
