namespace Norvomex.Foundation.Native
{
    using System;
    using System.Security.Permissions;
    using System.Runtime.ConstrainedExecution;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Callers need unmanaged-code permission to use this type or derive from it, since it wraps a
    /// native wireless handle.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true),
     SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    public sealed class WlanHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Passing true makes this handle own the native value, so it is closed on dispose or
        /// finalization.
        /// </summary>
        public WlanHandle() : base(true) { }
        /// <summary>
        /// The contract tells the runtime that release may fail but will not corrupt state, so it
        /// can run during constrained cleanup.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            // SafeHandle calls this at most once, and only for a value other than 0 or -1. A
            // zero native result maps to true here.
            return NativeMethods.WlanCloseHandle(handle, IntPtr.Zero) == 0;
        }
    }
}
