namespace ObraLiaWinfWizard
{
    public partial class Form1
    {
        private void InitializeComponent()
        {
            this.Text = "ObraLiaWinfWizard";
        }
    }
}
