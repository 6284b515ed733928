/*
 * Main form; its constructor calls InitializeComponent, which only sets the window title.
 */
namespace ObraLiaWinfWizard
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        public Form1()
        {
            InitializeComponent();
        }
    }
}
