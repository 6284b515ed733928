using System.Windows.Controls;

namespace CodeTriggerVSE
{
    /// <summary>
    /// The control the tool window shows; it hosts MainCtrl as mainCtrl.
    /// </summary>
    public partial class ToolWindowControl : UserControl
    {
        public ToolWindowControl()
        {
            InitializeComponent();
        }
    }
}
