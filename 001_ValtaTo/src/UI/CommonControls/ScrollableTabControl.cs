/*
 * Replaces the tab control's template in code with a DockPanel: the scrolling header strip is
 * docked on top and the selected tab's content fills the rest.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ValtaTo.UI.CommonControls
{
    /// <summary>
    /// Tab control whose headers stay on one row and scroll sideways when they do not fit.
    /// </summary>
    public sealed class ScrollableTabControl : TabControl
    {
        public ScrollableTabControl()
        {
            var panel = new FrameworkElementFactory(typeof(TabPanel));
            // IsItemsHost makes this TabPanel receive the tab items; without it, no headers
            // appear.
            panel.SetValue(Panel.IsItemsHostProperty, true);
            var scroller = new FrameworkElementFactory(typeof(ScrollViewer));
            // Auto scrolling measures the panel with unbounded width, so the TabPanel never wraps
            // headers onto a second row.
            scroller.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scroller.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            scroller.AppendChild(panel);
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentSourceProperty, "SelectedContent");
            var root = new FrameworkElementFactory(typeof(DockPanel));
            scroller.SetValue(DockPanel.DockProperty, Dock.Top);
            root.AppendChild(scroller);
            // As the last child, the content presenter takes the DockPanel's remaining space.
            root.AppendChild(content);
            Template = new ControlTemplate(typeof(TabControl)) { VisualTree = root };
        }
    }
}
