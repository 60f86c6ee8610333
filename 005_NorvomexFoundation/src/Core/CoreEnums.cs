namespace Norvomex.Foundation.Core
{
    /// <summary>
    /// Avatars are sent as Int32; the client draws an image for each value from Male1 up to,
    /// but not including, Outperson.
    /// </summary>
    public enum CoreAvatar
    {
        ID_UNKNOWN = 0,
        Male1,
        Boy,
        Avatar01,
        Avatar02,
        Avatar03,
        Avatar04,
        Avatar05,
        Avatar06,
        Avatar07,
        Avatar08,
        Outperson,
        More
    }

    /// <summary>
    /// The client's names and the core's names for the same states share their values.
    /// </summary>
    public enum CoreItemStatus
    {
        None = 0,
        Pending,
        Transferring,
        Receiving = Transferring,
        Paused,
        Transferred,
        Canceled,
        Cancelled = Canceled,
        Error,
        Failed = Error
    }

    /// <summary>
    /// Parsed by name, ignoring case, from the file type of the wire messages.
    /// </summary>
    public enum CoreFileType
    {
        File,
        Photo,
        Picture,
        PPT,
        Apk,
        Music,
        Video,
        Other
    }

    public enum CoreDeviceStatus
    {
        Online,
        Live = Online,
        Offline,
        Absence = Offline,
        Connected
    }

    /// <summary>
    /// Sent as a number in "share_type".
    /// </summary>
    public enum CoreShareType
    {
        Send,
        Outbound = Send,
        Receive,
        Received = Receive
    }

    /// <summary>
    /// Sent as a number in "record_type".
    /// </summary>
    public enum CoreItemType
    {
        File,
        Directory
    }

    public enum CoreContextStatus
    {
        Connecting,
        SecureConnecting,
        SecuredConnected,
        Connected,
        LosingConnection,
        Disconnected,
        Canceled,
        FailClose = Canceled,
        Failed,
        ConnectFailed = Failed,
        Rejected
    }

    /// <summary>
    /// Sent as a number in "error_code".
    /// </summary>
    public enum ErrorType
    {
        None,
        DownloadError
    }

    /// <summary>
    /// Parsed by name, ignoring case, from the device type of the presence message.
    /// </summary>
    public enum CoreDeviceType
    {
        Unknown,
        Android,
        Iphone,
        Winphone,
        Desktop,
        Notebook,
        AllinOne,
        Pad,
        WIN8,
        WIN10,
        MacOS,
        ANDROID_WIFIAP
    }

    public enum CoreWirelessState
    {
        Unknown,
        Connected,
        Disconnected
    }

    public enum CoreNetworkType
    {
        Unknown,
        Ethernet,
        Wireless
    }

    /// <summary>
    /// Pending and Transferring come before the end states, which are compared as greater.
    /// Completed is the client's name for Successful.
    /// </summary>
    public enum CoreSessionStatus
    {
        Pending,
        Transferring,
        Successful,
        Completed = Successful,
        Failed,
        Cancelled
    }

    public enum CoreSecurityTransferMode
    {
        None,
        Ecdh,
        AESEncrypt
    }

    /// <summary>
    /// Int32 on the secure channel.
    /// </summary>
    public enum CoreSecureErrorCode
    {
        Success,
        UserCanceled,
        UserBusy,
        VerificationError
    }

    /// <summary>
    /// Int32 in the secure message header.
    /// </summary>
    public enum CoreSecureMessageType
    {
        Prepare = 1,
        Challenge,
        Response,
        Verify,
        Exception
    }

    public enum CoreNetworkConnectionStatus
    {
        NotConnected,
        Connectable,
        Connecting,
        Connected,
        Disconnectting,
        Disconnected,
        Failed,
        Lossed
    }

    public enum CoreMyPhoneBindingStatus
    {
        Unbinded,
        Binded
    }

    /// <summary>
    /// Which scroll arrows of a list are shown; the list sends the second set of names, the page
    /// acts on the first.
    /// </summary>
    public enum ChevronVi
    {
        Left,
        LeftRight,
        Right,
        RightLeft,
        RightLeftRight,
        LeftRightLeft,
        HiddenAll = LeftRightLeft,
        VisibleAll = RightLeftRight,
        VisibleLeft = LeftRight,
        HiddenRight = Right,
        VisibleRight = RightLeft,
        HiddenLeft = Left
    }

    /// <summary>
    /// Kind of a telemetry event; its number is sent.
    /// </summary>
    public enum EventType
    {
        Custom = 1
    }
}
