/*
 * Wraps a Win32 timer-queue timer that invokes the supplied EventHandler after dueTime
 * milliseconds and then every period milliseconds, passing this object as sender. The constructor
 * starts the timer and throws if creation fails, and Unhook or Dispose deletes it.
 */
using System;

namespace Cryptography
{
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal sealed class WinEventHook : IDisposable
    {
        private IntPtr timerHandle;
        /// <summary>
        /// Keeping the delegate in a field keeps it reachable while native code may still call it.
        /// </summary>
        private TimerCompletionCallback timerCallback;
        private EventHandler tickHandler;

        internal WinEventHook(uint dueTime, uint period, EventHandler tickHandler)
        {
            this.tickHandler = tickHandler;
            timerCallback = OnTimerFired;
            if (!NativeMethods.CreateTimerQueueTimer(ref timerHandle, NativeMethods.NullHandle, timerCallback, IntPtr.Zero, dueTime, period, 32u))
            {
                throw new Exception();
            }
        }

        private void OnTimerFired(IntPtr parameter, int timerOrWaitFired)
        {
            if (tickHandler != null)
            {
                tickHandler(this, EventArgs.Empty);
            }
        }

        void IDisposable.Dispose()
        {
            Unhook();
        }

        internal void Unhook()
        {
            if (timerHandle != IntPtr.Zero)
            {
                NativeMethods.DeleteTimerQueueTimer(IntPtr.Zero, timerHandle, IntPtr.Zero);
                // Clearing the handle makes repeated Unhook or Dispose calls do nothing.
                timerHandle = IntPtr.Zero;
            }
        }
    }
}
