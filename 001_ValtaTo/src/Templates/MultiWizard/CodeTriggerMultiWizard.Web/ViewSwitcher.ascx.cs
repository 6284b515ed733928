namespace CodeTriggerMultiWizard.Web
{
    public partial class ViewSwitcher : System.Web.UI.UserControl
    {
    }
}
