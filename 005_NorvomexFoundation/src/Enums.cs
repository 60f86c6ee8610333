/*
 * Declares enumerations for file-sharing error results, control keys, slide-show commands and
 * frame states, and string resource identifiers; no logic.
 */
namespace Norvomex.Foundation
{
    internal enum AnyShareErrorCodes
    {
        /// <summary>
        /// Success is -1, so the default zero value of this enum is GeneralError rather than
        /// Success.
        /// </summary>
        Success = -1,
        GeneralError = 0,
        NetworkError = 1,
        DownloadError = 2,
        UploadError = 3,
        BadFile = 4,
        FileNotFound = 5,
        PeerDisconnected = 6,
        NotEnoughSpace = 7,
        Canceled = 8,
        TargetNotSupportReceiveCollection = 9,
        TooManyFiles = 10,
        TargetNotSupportFileType = 11
    }

    internal enum ControlKeyFlag
    {
        Unknown = 0,
        Esc = 0x1b,
        Left = 0x25,
        Right = 0x27,
        F5 = 0x74
    }

    public enum PPTControlCommand
    {
        /// <summary>
        /// Play is implicitly 0; 1 and 3 have no name, so casting them gives unnamed values.
        /// </summary>
        Play,
        Pause = 2,
        Escape = 4,
        Next = 5,
        Previous = 6
    }

    public enum PPTFrameStatus
    {
        /// <summary>
        /// NotAvailable is 0 and therefore the default value.
        /// </summary>
        NotAvailable,
        Foreground,
        Background
    }

    internal enum StringID
    {
        IDS_DIR_MUSIC = 0x75,
        IDS_DIR_PICTURE = 0x77,
        IDS_DIR_OWNER_PUBLIC = 0xc4,
        IDS_DIR_OWNER_PRIVATE = 0xc5,
        IDS_DIR_DRIVE = 0xc6,
        IDS_DIR_REMOVABLE = 0xc9,
        IDS_DIR_CDROM = 0xca
    }
}
