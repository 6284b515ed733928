/*
 * Collects results and a numbered to-do list for display. Both append methods queue the text
 * update onto the control's dispatcher, so they can be called from other threads and return
 * without waiting.
 */
using System;
using System.Collections;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ValtaTo.UI
{
    public sealed partial class ResultsForm : UserControl
    {
        private readonly ArrayList _thingsToDo = new ArrayList();
        public ResultsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Also empties the duplicate list, so to-do numbering restarts at 1.
        /// </summary>
        public void ClearResults()
        {
            ResultsTextBox.Clear();
            ThingsToDoTextBox.Clear();
            _thingsToDo.Clear();
            ThingsToDoTab.Visibility = System.Windows.Visibility.Hidden;
            ResultsTabControl.SelectedItem = SummaryTab;
        }

        public void AppendResultAsync(string resultLine)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(
                    () =>
                    {
                        ResultsTextBox.Text += resultLine;
                    })); 
        }
        public void AppendThingstoDoAsync(string thingToDo)
        {
            // The duplicate check and the numbering happen on the calling thread before dispatch.
            // A second distinct item becomes "(2) item" followed by two line breaks, and a repeat
            // of an earlier item is dropped.
            if (_thingsToDo.Contains(thingToDo)) return;
            _thingsToDo.Add(thingToDo);
            thingToDo = "(" + _thingsToDo.Count + ") " + thingToDo + "\r\n\r\n";

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(
                    () =>
                    {
                        ThingsToDoTextBox.Text += thingToDo;
                        ThingsToDoTab.Visibility = System.Windows.Visibility.Visible;
                    })); 
        } 
    }
}
