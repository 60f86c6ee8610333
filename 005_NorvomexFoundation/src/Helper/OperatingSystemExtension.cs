using System;
using Norvomex.Foundation.Native;

namespace Norvomex.Foundation.Helper
{
    /// <summary>
    /// Windows version checks. Without a compatibility manifest .NET reports Windows 8 and later
    /// as 6.2, so the version is read from the kernel; any other platform is never Windows.
    /// </summary>
    public static class OperatingSystemExtension
    {
        /// <summary>
        /// Windows 7 or later, the systems that have libraries (Pictures, Music).
        /// </summary>
        public static bool IsWindows7(this OperatingSystem os)
        {
            return os.IsWindows7OrAbove();
        }

        public static bool IsWindows7OrAbove(this OperatingSystem os)
        {
            Version version = GetWindowsVersion(os);
            return version != null && version >= new Version(6, 1);
        }

        public static bool IsWindows10(this OperatingSystem os)
        {
            Version version = GetWindowsVersion(os);
            return version != null && version.Major >= 10;
        }

        /// <summary>
        /// Returns null when the system is not Windows NT.
        /// </summary>
        private static Version GetWindowsVersion(OperatingSystem os)
        {
            if (os == null || os.Platform != PlatformID.Win32NT)
            {
                return null;
            }
            try
            {
                var info = new NativeMethods.OsVersionInfoEx();
                info.dwOSVersionInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.OsVersionInfoEx));
                if (NativeMethods.RtlGetVersion(ref info) == 0)
                {
                    return new Version(info.dwMajorVersion, info.dwMinorVersion, info.dwBuildNumber);
                }
            }
            catch (Exception)
            {
            }
            return os.Version;
        }
    }
}
