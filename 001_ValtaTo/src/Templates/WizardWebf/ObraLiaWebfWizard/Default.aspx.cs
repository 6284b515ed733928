namespace ObraLiaWebfWizard
{
    public partial class Default : System.Web.UI.Page
    {
    }
}
