/*
 * Defines string keys used as messenger tokens, so that a sender and its receivers pair on the
 * same value. The messenger matches tokens by their value, not by the constant's name. Editing a
 * string here therefore stays consistent only where both sides use the constant. SettingViewModel
 * sends the literals "TempPasswordChanged" and "SetPathToken", which equal TempPasswordChanged and
 * SetPath.
 */
namespace Norvomex.ViewModel
{
    public class Tokens
    {
        public const string BindedPhoneConnect = "BindedPhoneConnectToken";
        public const string Connected = "ConnectedToken";
        public const string Rejected = "RejectedToken";
        public const string NeedConfirmRequest = "NeedConfirmRequestToken";
        public const string RemoteViewRequest = "RemoteViewRequestToken";
        public const string CancelRemoteViewRequest = "CancelRemoteViewRequestToken";
        public const string PlayPhoto = "PlayPhotoToken";
        public const string EscPlayPhoto = "EscPlayPhotoToken";
        /// <summary>
        /// Unlike most entries, this value carries no Token suffix, and neither does
        /// TempPasswordChanged. Receivers match on the value, not on the name.
        /// </summary>
        public const string PlayPhotoTransferRate = "PlayPhotoTransferRate";
        public const string SendFiles = "SendFilesToken";
        public const string Disconnected = "DisconnectedToken";
        public const string SetPath = "SetPathToken";
        public const string TempPasswordChanged = "TempPasswordChanged";
        public const string RecievedFiles = "RecievedFilesToken";
        public const string WindowClose = "WindowCloseToken";
        public const string ConfirmDisconnect = "ConfirmDisconnectToken";
        public const string PasswordRequest = "PasswordRequestToken";
        public const string CryptoUserCanceled = "CryptoUserCanceledToken";
        public const string EasyModeDetected = "EasyModeDetectedToken";
        public const string SetLocalPassword = "SetLocalPasswordToken";
        public const string Connecting = "ConnectingToken";
        public const string CancelConnecting = "CancelConnectingToken";
        public const string ConnectFailed = "ConnectFailedToken";
        public const string CreateResult = "CreateResultToken";
        public const string ConnectedNetworkName = "ConnectedNetworkNameToken";
        /// <summary>
        /// For these entries the constant name and its value are the same string.
        /// </summary>
        public const string TCPListenerPortOccupiedToken = "TCPListenerPortOccupiedToken";
        public const string PopupToggleButtonCheckToken = "PopupToggleButtonCheckToken";
        public const string AutoConnectToken = "AutoConnectToken";
        public const string AutoConnectPreviousToken = "AutoConnectPreviousToken";

        /// <summary>
        /// These upper-case names map to mixed-case values. Matching uses the exact string, so
        /// letter case matters.
        /// </summary>
        public const string DECIDE_CHEVRONW_VISIBILITY_TOKEN = "Decide_Chevronw_Visibility_Token";
        public const string HOTSPOT_ARRIVED_TOKEN = "Hotspot_Arrived_Token";
        public const string HOTSPOT_LEAVED_TOKEN = "Hotspot_Leaved_Token";

        public const string FEEDBACK_SUCCESS_TOKEN = "Feedback_Success_Token";
        public const string FEEDBACK_FAIL_TOKEN = "Feedback_Fail_Token";
        public const string FEEDBACK_CLOSE_TOKEN = "Feedback_Close_Token";
    }
}
