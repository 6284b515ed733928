namespace CodeTriggerMultiWizard.Web
{
    public partial class Contact : System.Web.UI.Page
    {
    }
}
