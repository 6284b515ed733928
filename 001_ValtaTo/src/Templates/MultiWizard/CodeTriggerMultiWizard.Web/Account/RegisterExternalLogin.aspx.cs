namespace CodeTriggerMultiWizard.Web.Account
{
    public partial class RegisterExternalLogin : System.Web.UI.Page
    {
    }
}
