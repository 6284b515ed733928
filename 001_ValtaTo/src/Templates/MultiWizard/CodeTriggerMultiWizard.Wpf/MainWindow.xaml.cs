/*
 * Code-behind for the WPF main window; its constructor only loads the XAML-defined layout through
 * InitializeComponent.
 */
namespace CodeTriggerMultiWizard.Wpf
{
    public partial class MainWindow : System.Windows.Window
    {
        public MainWindow()
        {
            InitializeComponent();
            //CodeTriggerMultiWizard.Wpf.ClassicSample.MainFrame sampleForm = new CodeTriggerMultiWizard.Wpf.ClassicSample.MainFrame();
            //sampleForm.ShowDialog();
        }
    }
}
