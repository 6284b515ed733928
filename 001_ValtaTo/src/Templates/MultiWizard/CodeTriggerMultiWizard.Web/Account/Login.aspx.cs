namespace CodeTriggerMultiWizard.Web.Account
{
    public partial class Login : System.Web.UI.Page
    {
    }
}
