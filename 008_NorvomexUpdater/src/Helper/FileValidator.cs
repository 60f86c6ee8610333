using System;
using System.IO;
using System.Runtime.InteropServices;

using NLog;

namespace Norvomex.Updater.Helper
{
    /// <summary>
    /// Checks the Authenticode signature of a file (the downloaded setup) with WinVerifyTrust, as
    /// Windows does: the file must carry a valid signature that chains to a trusted root.
    /// </summary>
    public static class FileValidator
    {
        private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The members of XMLFileValidator.TrustStatus that a signature check of a file can give.
        /// </summary>
        public enum TrustStatus
        {
            FileTrusted,
            FileNotTrusted,
            FileNotSigned,
            FileNotFound,
            ExceptionThrown,
            FileNameNullOrEmpty,
            NotSignedWithTrustedCertificate,
        }

        public static TrustStatus GetTrustStatus(string filename)
        {
            TrustStatus status = TrustStatus.FileNotTrusted;

            try
            {
                if (string.IsNullOrEmpty(filename))
                {
                    status = TrustStatus.FileNameNullOrEmpty;
                }
                else if (!File.Exists(filename))
                {
                    status = TrustStatus.FileNotFound;
                }
                else
                {
                    switch (_VerifyFile(Path.GetFullPath(filename)))
                    {
                        case 0:
                            status = TrustStatus.FileTrusted;
                            break;
                        case TRUST_E_NOSIGNATURE:
                            status = TrustStatus.FileNotSigned;
                            break;
                        case CERT_E_UNTRUSTEDROOT:
                        case CERT_E_CHAINING:
                            status = TrustStatus.NotSignedWithTrustedCertificate;
                            break;
                        default:
                            status = TrustStatus.FileNotTrusted;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                status = TrustStatus.ExceptionThrown;
                _Logger.Error(e);
            }

            return status;
        }

        private static uint _VerifyFile(string filePath)
        {
            var fileInfo = new WinTrustFileInfo { FilePath = filePath };
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                var data = new WinTrustData { FileInfo = pFile };
                return WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, data);
            }
            finally
            {
                Marshal.DestroyStructure(pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(pFile);
            }
        }

        private const uint TRUST_E_NOSIGNATURE = 0x800B0100;
        private const uint CERT_E_UNTRUSTEDROOT = 0x800B0109;
        private const uint CERT_E_CHAINING = 0x800B010A;

        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustFileInfo
        {
            public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
            [MarshalAs(UnmanagedType.LPWStr)]
            public string FilePath;
            public IntPtr File = IntPtr.Zero;
            public IntPtr KnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class WinTrustData
        {
            public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
            public IntPtr PolicyCallbackData = IntPtr.Zero;
            public IntPtr SIPClientData = IntPtr.Zero;
            public uint UIChoice = 2;               // WTD_UI_NONE
            public uint RevocationChecks = 0;       // WTD_REVOKE_NONE
            public uint UnionChoice = 1;            // WTD_CHOICE_FILE
            public IntPtr FileInfo;
            public uint StateAction = 0;            // WTD_STATEACTION_IGNORE
            public IntPtr StateData = IntPtr.Zero;
            public IntPtr URLReference = IntPtr.Zero;
            public uint ProvFlags = 0;
            public uint UIContext = 0;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false)]
        private static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, [In] WinTrustData pWVTData);
    }
}
