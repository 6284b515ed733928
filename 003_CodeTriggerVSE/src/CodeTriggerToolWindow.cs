using Microsoft.VisualStudio.Shell;
using System;
using System.Runtime.InteropServices;

namespace CodeTriggerVSE
{
    /// <summary>
    /// This class implements the tool window exposed by this package and hosts a user control.
    ///
    /// In Visual Studio tool windows are composed of a frame (implemented by the shell) and a pane, 
    /// usually implemented by the package implementer.
    ///
    /// This class derives from the ToolWindowPane class provided from the MPF in order to use its 
    /// implementation of the IVsWindowPane interface.
    /// </summary>
    [Guid("5856b322-af68-48c3-ada7-4a44674c1fcb")]
    public class CodeTriggerToolWindow : ToolWindowPane
    {
        // This is the user control hosted by the tool window; it is exposed to the base class 
        // using the Content property. Note that, even if this class implements IDispose, we are
        // not calling Dispose on this object. This is because ToolWindowPane calls Dispose on 
        // the object returned by the Content property.
        private ToolWindowControl _toolWindowControl;

        /// <summary>
		/// Standard constructor for the tool window.
        /// </summary>
        public CodeTriggerToolWindow() :
            base(null)
        {
            // Set the window title reading it from the resources.
            this.Caption = Resources.ToolWindowCaption;
            // This is the user control hosted by the tool window; Note that, even if this class implements IDispose, 
            // we are not calling Dispose on this object. This is because ToolWindowPane calls Dispose on 
            // the object returned by the Content property.
            this._toolWindowControl = new ToolWindowControl();
            // SetupCodeTriggerCtrl casts Content back to ToolWindowControl and reads its mainCtrl,
            // so Content must stay this control type. Swapping it for another element would make
            // that cast throw when the package initializes or when the window is shown.
            base.Content = this._toolWindowControl;
        }
    }
}
