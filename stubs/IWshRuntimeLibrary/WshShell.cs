// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which no registry serves.
// Only what the remote-view list calls: CreateShortcut opens a shell link (.lnk) file and reads the
// local path it points to.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }

        string TargetPath { get; }
    }

    public interface WshShell
    {
        object CreateShortcut(string pathLink);
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private const int HasLinkTargetIdList = 0x1;
        private const int HasLinkInfo = 0x2;

        public WshShortcut(string fullName)
        {
            FullName = fullName;
            TargetPath = File.Exists(fullName) ? ReadLocalBasePath(File.ReadAllBytes(fullName)) : string.Empty;
        }

        public string FullName { get; private set; }

        public string TargetPath { get; private set; }

        /// <summary>
        /// A shell link is a 76-byte header, an optional item-id list and an optional LinkInfo
        /// block whose LocalBasePath is the target on a local volume. Anything else gives "".
        /// </summary>
        private static string ReadLocalBasePath(byte[] link)
        {
            if (link.Length < 76 || BitConverter.ToInt32(link, 0) != 76)
            {
                return string.Empty;
            }
            int flags = BitConverter.ToInt32(link, 20);
            int offset = 76;
            if ((flags & HasLinkTargetIdList) != 0)
            {
                offset += 2 + BitConverter.ToUInt16(link, offset);
            }
            if ((flags & HasLinkInfo) == 0 || offset + 20 > link.Length)
            {
                return string.Empty;
            }
            int start = offset + BitConverter.ToInt32(link, offset + 16);
            int end = Array.IndexOf(link, (byte)0, start);
            return end > start ? Encoding.Default.GetString(link, start, end - start) : string.Empty;
        }
    }
}
