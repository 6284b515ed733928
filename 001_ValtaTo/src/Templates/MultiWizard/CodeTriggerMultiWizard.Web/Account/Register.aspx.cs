namespace CodeTriggerMultiWizard.Web.Account
{
    public partial class Register : System.Web.UI.Page
    {
    }
}
