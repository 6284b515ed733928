namespace CodeTriggerMultiWizard.Web.Account
{
    public partial class OpenAuthProviders : System.Web.UI.UserControl
    {
    }
}
