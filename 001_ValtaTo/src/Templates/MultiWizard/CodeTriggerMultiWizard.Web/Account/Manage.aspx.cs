namespace CodeTriggerMultiWizard.Web.Account
{
    public partial class Manage : System.Web.UI.Page
    {
    }
}
