/*
 * Code-behind for the Default page; its Page_Load handler runs on each load and does nothing.
 */
namespace CodeTriggerMultiWizard.Web
{
    public partial class Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            //Response.Redirect("ClassicSample/MainFrame.aspx");
        }
    }
}
