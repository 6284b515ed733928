namespace CodeTriggerMultiWizard.Web
{
    public partial class Site : System.Web.UI.MasterPage
    {
    }
}
