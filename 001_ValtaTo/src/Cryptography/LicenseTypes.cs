using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Cryptography
{
    [Flags]
    internal enum Edition { None = 0, Standard = 1, Professional = 2 }

    /// <summary>
    /// Which fields and checks a licence carries; BuildLicenseData writes the set as an int.
    /// </summary>
    [Flags]
    internal enum LicenseFlags
    {
        AllowDesignTime = 1 << 0, AllowRuntime = 1 << 1, HasActivationDate = 1 << 2, HasExpirationDate = 1 << 3,
        HasMachineCode = 1 << 4, HasUserData = 1 << 5, HasEdition = 1 << 6, HasFeatureBits = 1 << 7,
        TrialTracking = 1 << 8, HasMaxUsers = 1 << 9, HasMaxActivations = 1 << 10, HasMaxVersion = 1 << 11,
        HasTrialDays = 1 << 12, HasGraceDays = 1 << 13, HasMaxDays = 1 << 14, HasUserCount = 1 << 15,
        HasMaxMachines = 1 << 16, NetworkCheck = 1 << 17, DeactivationPending = 1 << 18, HardwareBound = 1 << 19,
        UsageModeCheck = 1 << 20, AssemblyBound = 1 << 21, StrictMode = 1 << 22, ServerValidated = 1 << 23,
        HasServerEndpoint = 1 << 24, TimeChecked = 1 << 25, ServerTimeChecked = 1 << 26, HasTrialSpan = 1 << 27,
        HasDynamicKey = 1 << 28, HasProductName = 1 << 29
    }

    internal enum LicenseStatus { Unknown, Valid, Invalid }

    /// <summary>
    /// Validation results; each FlagN (value N) marks one failed check, Flag1 means "not validated yet".
    /// </summary>
    [Flags]
    internal enum StateFlags
    {
        None = 0, Flag1 = 1, Flag4 = 4, Flag8 = 8, Flag16 = 16, Flag32 = 32, Flag64 = 64, Flag128 = 128,
        Flag256 = 256, Flag512 = 512, Flag1024 = 1024, Flag2048 = 2048, Flag4096 = 4096, Flag8192 = 8192,
        Flag16384 = 16384, Flag32768 = 32768, Flag65536 = 65536, Flag131072 = 131072, Flag262144 = 262144,
        Flag524288 = 524288, Flag1048576 = 1048576, Flag2097152 = 2097152, Flag4194304 = 4194304,
        Composite = 0x7FFFFC // every failure flag, Flag4 to Flag4194304
    }

    [Flags]
    internal enum AssemblyMatchFlags
    {
        None = 0, Name = 1, Major = 2, Minor = 4, Build = 8, Revision = 16, PublicKeyToken = 32,
        Default = Name | Major | Minor | Build | Revision | PublicKeyToken
    }

    internal enum LicenseStorageMode { FromFile, FromRegistry, FromAssembly }

    /// <summary>
    /// ValidateSerial's result: Option0 a licence code was obtained, Option1 the service failed, Option2 not a serial.
    /// </summary>
    internal enum ModeOption { Option0, Option1, Option2 }

    /// <summary>
    /// Off shows the licence dialog only when the licence is not usable; On always shows it.
    /// </summary>
    internal enum ToggleState { Off, On }

    /// <summary>
    /// Marker base of the cipher parameters (BoolFlag, KeyPairBlob, RsaPrivateKey).
    /// </summary>
    internal class FlagBase
    {
    }

    internal delegate void TimerCompletionCallback(IntPtr parameter, int timerOrWaitFired);

    internal static class NativeMethods
    {
        internal static readonly IntPtr NullHandle = IntPtr.Zero;

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CreateTimerQueueTimer(ref IntPtr newTimer, IntPtr timerQueue, TimerCompletionCallback callback, IntPtr parameter, uint dueTime, uint period, uint flags);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool DeleteTimerQueueTimer(IntPtr timerQueue, IntPtr timer, IntPtr completionEvent);

        [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool StrongNameSignatureVerificationEx(string filePath, [MarshalAs(UnmanagedType.U1)] bool forceVerification, [MarshalAs(UnmanagedType.U1)] ref bool wasVerified);
    }

    /// <summary>
    /// Named semaphore that counts the running instances of one licence.
    /// </summary>
    internal sealed class SemaphoreWaitHandle
    {
        private readonly Semaphore semaphore;

        internal SemaphoreWaitHandle(int initialCount, int maximumCount, string name)
        {
            semaphore = new Semaphore(initialCount, maximumCount, name);
        }

        internal bool WaitOne(int millisecondsTimeout, bool exitContext) => semaphore.WaitOne(millisecondsTimeout, exitContext);

        internal int Release(int releaseCount) => semaphore.Release(releaseCount);

        internal void Close() => semaphore.Close();
    }

    internal static class DebuggerDetector
    {
        internal static bool IsDebuggerDetected() => Debugger.IsAttached;
    }

    /// <summary>
    /// What PromptForLicense hands to its dialog. No dialog exists (nothing calls PromptForLicense), so ShowDialog
    /// leaves DialogResult at Cancel and the prompt refuses.
    /// </summary>
    internal sealed class LicenseDialogArgs
    {
        internal string Caption;
        internal string Message;
        internal ToggleState Mode;
        internal bool IsSubscription;
        internal DialogResult DialogResult = DialogResult.Cancel;
        internal SoftwareLicense License;

        internal LicenseDialogArgs(SoftwareLicense license)
        {
            License = license;
        }

        internal void ShowDialog()
        {
        }
    }
}
