namespace Norvomex.Assets.Strings {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Norvomex.Assets.Strings.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        public static string AllAvailable {
            get {
                return ResourceManager.GetString("AllAvailable", resourceCulture);
            }
        }
        
        public static string AllRecords {
            get {
                return ResourceManager.GetString("AllRecords", resourceCulture);
            }
        }
        
        public static string AppTitle {
            get {
                return ResourceManager.GetString("AppTitle", resourceCulture);
            }
        }
        
        public static string AutoUpdate_Available {
            get {
                return ResourceManager.GetString("AutoUpdate_Available", resourceCulture);
            }
        }
        
        public static string AutoUpdate_Completed {
            get {
                return ResourceManager.GetString("AutoUpdate_Completed", resourceCulture);
            }
        }
        
        public static string AutoUpdate_Download {
            get {
                return ResourceManager.GetString("AutoUpdate_Download", resourceCulture);
            }
        }
        
        public static string AutoUpdate_DownloadError {
            get {
                return ResourceManager.GetString("AutoUpdate_DownloadError", resourceCulture);
            }
        }
        
        public static string AutoUpdate_DownloadFailed {
            get {
                return ResourceManager.GetString("AutoUpdate_DownloadFailed", resourceCulture);
            }
        }
        
        public static string AutoUpdate_Downloading {
            get {
                return ResourceManager.GetString("AutoUpdate_Downloading", resourceCulture);
            }
        }
        
        public static string AutoUpdate_ManualUpdate {
            get {
                return ResourceManager.GetString("AutoUpdate_ManualUpdate", resourceCulture);
            }
        }
        
        public static string AutoUpdate_NextLaunch {
            get {
                return ResourceManager.GetString("AutoUpdate_NextLaunch", resourceCulture);
            }
        }
        
        public static string AutoUpdate_Notification {
            get {
                return ResourceManager.GetString("AutoUpdate_Notification", resourceCulture);
            }
        }
        
        public static string AutoUpdate_TryLater {
            get {
                return ResourceManager.GetString("AutoUpdate_TryLater", resourceCulture);
            }
        }
        
        public static string AutoUpdate_UpdateNow {
            get {
                return ResourceManager.GetString("AutoUpdate_UpdateNow", resourceCulture);
            }
        }
        
        public static string BroadcastAndReceive {
            get {
                return ResourceManager.GetString("BroadcastAndReceive", resourceCulture);
            }
        }
        
        public static string BroadcastingSignal {
            get {
                return ResourceManager.GetString("BroadcastingSignal", resourceCulture);
            }
        }
        
        public static string BroadcastReceiverSignalError {
            get {
                return ResourceManager.GetString("BroadcastReceiverSignalError", resourceCulture);
            }
        }
        
        public static string BroadcastSignal {
            get {
                return ResourceManager.GetString("BroadcastSignal", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string Cancelled {
            get {
                return ResourceManager.GetString("Cancelled", resourceCulture);
            }
        }
        
        public static string ChangeNameOrAvatar {
            get {
                return ResourceManager.GetString("ChangeNameOrAvatar", resourceCulture);
            }
        }
        
        public static string CheckWirelessNetwork {
            get {
                return ResourceManager.GetString("CheckWirelessNetwork", resourceCulture);
            }
        }
        
        public static string ChooseReceiver {
            get {
                return ResourceManager.GetString("ChooseReceiver", resourceCulture);
            }
        }
        
        public static string ChooseReceiverTips {
            get {
                return ResourceManager.GetString("ChooseReceiverTips", resourceCulture);
            }
        }
        
        public static string ChooseRole {
            get {
                return ResourceManager.GetString("ChooseRole", resourceCulture);
            }
        }
        
        public static string ChooseYourRole {
            get {
                return ResourceManager.GetString("ChooseYourRole", resourceCulture);
            }
        }
        
        public static string ClearAllRecords {
            get {
                return ResourceManager.GetString("ClearAllRecords", resourceCulture);
            }
        }
        
        public static string ClearAllRecordsQuestion {
            get {
                return ResourceManager.GetString("ClearAllRecordsQuestion", resourceCulture);
            }
        }
        
        public static string ClickForHelp {
            get {
                return ResourceManager.GetString("ClickForHelp", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string Connected {
            get {
                return ResourceManager.GetString("Connected", resourceCulture);
            }
        }
        
        public static string ConnectFailed {
            get {
                return ResourceManager.GetString("ConnectFailed", resourceCulture);
            }
        }
        
        public static string Connecting {
            get {
                return ResourceManager.GetString("Connecting", resourceCulture);
            }
        }
        
        public static string ConnectionLost {
            get {
                return ResourceManager.GetString("ConnectionLost", resourceCulture);
            }
        }
        
        public static string ConnectReceiverError {
            get {
                return ResourceManager.GetString("ConnectReceiverError", resourceCulture);
            }
        }
        
        public static string ConnectSoftApError {
            get {
                return ResourceManager.GetString("ConnectSoftApError", resourceCulture);
            }
        }
        
        public static string Copyright {
            get {
                return ResourceManager.GetString("Copyright", resourceCulture);
            }
        }
        
        public static string CurrentNetwork {
            get {
                return ResourceManager.GetString("CurrentNetwork", resourceCulture);
            }
        }
        
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        public static string DeleteRecord {
            get {
                return ResourceManager.GetString("DeleteRecord", resourceCulture);
            }
        }
        
        public static string DeleteRecordAndFile {
            get {
                return ResourceManager.GetString("DeleteRecordAndFile", resourceCulture);
            }
        }
        
        public static string DeleteRecordAndFolder {
            get {
                return ResourceManager.GetString("DeleteRecordAndFolder", resourceCulture);
            }
        }
        
        public static string DeviceNameMaxLengthTip {
            get {
                return ResourceManager.GetString("DeviceNameMaxLengthTip", resourceCulture);
            }
        }
        
        public static string Disconnected {
            get {
                return ResourceManager.GetString("Disconnected", resourceCulture);
            }
        }
        
        public static string Feedback {
            get {
                return ResourceManager.GetString("Feedback", resourceCulture);
            }
        }
        
        public static string FeedBackBodyContent {
            get {
                return ResourceManager.GetString("FeedBackBodyContent", resourceCulture);
            }
        }
        
        public static string FeedbackLinkText {
            get {
                return ResourceManager.GetString("FeedbackLinkText", resourceCulture);
            }
        }
        
        public static string FeedBackSubjectContent {
            get {
                return ResourceManager.GetString("FeedBackSubjectContent", resourceCulture);
            }
        }
        
        public static string Finish {
            get {
                return ResourceManager.GetString("Finish", resourceCulture);
            }
        }
        
        public static string FriendsNoFind {
            get {
                return ResourceManager.GetString("FriendsNoFind", resourceCulture);
            }
        }
        
        public static string GuidePage1_Detail {
            get {
                return ResourceManager.GetString("GuidePage1_Detail", resourceCulture);
            }
        }
        
        public static string GuidePage1_DoNotShowAgain {
            get {
                return ResourceManager.GetString("GuidePage1_DoNotShowAgain", resourceCulture);
            }
        }
        
        public static string GuidePage1_NextHint {
            get {
                return ResourceManager.GetString("GuidePage1_NextHint", resourceCulture);
            }
        }
        
        public static string GuidePage1_SkipIntroduction {
            get {
                return ResourceManager.GetString("GuidePage1_SkipIntroduction", resourceCulture);
            }
        }
        
        public static string GuidePage1_Title {
            get {
                return ResourceManager.GetString("GuidePage1_Title", resourceCulture);
            }
        }
        
        public static string GuidePage2_Detail1 {
            get {
                return ResourceManager.GetString("GuidePage2_Detail1", resourceCulture);
            }
        }
        
        public static string GuidePage2_Detail2 {
            get {
                return ResourceManager.GetString("GuidePage2_Detail2", resourceCulture);
            }
        }
        
        public static string GuidePage2_QuestionMark {
            get {
                return ResourceManager.GetString("GuidePage2_QuestionMark", resourceCulture);
            }
        }
        
        public static string GuidePage2_Title {
            get {
                return ResourceManager.GetString("GuidePage2_Title", resourceCulture);
            }
        }
        
        public static string GuidePage3_Detail {
            get {
                return ResourceManager.GetString("GuidePage3_Detail", resourceCulture);
            }
        }
        
        public static string GuidePage3_Detail0 {
            get {
                return ResourceManager.GetString("GuidePage3_Detail0", resourceCulture);
            }
        }
        
        public static string GuidePage3_Detail1 {
            get {
                return ResourceManager.GetString("GuidePage3_Detail1", resourceCulture);
            }
        }
        
        public static string GuidePage3_Detail2 {
            get {
                return ResourceManager.GetString("GuidePage3_Detail2", resourceCulture);
            }
        }
        
        public static string GuidePage3_Detail3 {
            get {
                return ResourceManager.GetString("GuidePage3_Detail3", resourceCulture);
            }
        }
        
        public static string GuidePage3_Detail4 {
            get {
                return ResourceManager.GetString("GuidePage3_Detail4", resourceCulture);
            }
        }
        
        public static string GuidePage3_Title {
            get {
                return ResourceManager.GetString("GuidePage3_Title", resourceCulture);
            }
        }
        
        public static string GuidePage4_Detail1 {
            get {
                return ResourceManager.GetString("GuidePage4_Detail1", resourceCulture);
            }
        }
        
        public static string GuidePage4_Detail2 {
            get {
                return ResourceManager.GetString("GuidePage4_Detail2", resourceCulture);
            }
        }
        
        public static string GuidePage4_Title {
            get {
                return ResourceManager.GetString("GuidePage4_Title", resourceCulture);
            }
        }
        
        public static string GuidePage5_Detail {
            get {
                return ResourceManager.GetString("GuidePage5_Detail", resourceCulture);
            }
        }
        
        public static string GuidePage5_NextHint1 {
            get {
                return ResourceManager.GetString("GuidePage5_NextHint1", resourceCulture);
            }
        }
        
        public static string GuidePage5_NextHint2 {
            get {
                return ResourceManager.GetString("GuidePage5_NextHint2", resourceCulture);
            }
        }
        
        public static string GuidePage5_Title {
            get {
                return ResourceManager.GetString("GuidePage5_Title", resourceCulture);
            }
        }
        
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        public static string Help_GoToHelpFile {
            get {
                return ResourceManager.GetString("Help_GoToHelpFile", resourceCulture);
            }
        }
        
        public static string HelpPath {
            get {
                return ResourceManager.GetString("HelpPath", resourceCulture);
            }
        }
        
        public static string History {
            get {
                return ResourceManager.GetString("History", resourceCulture);
            }
        }
        
        public static string InviteFriends {
            get {
                return ResourceManager.GetString("InviteFriends", resourceCulture);
            }
        }
        
        public static string InviteFriendsBodyContent {
            get {
                return ResourceManager.GetString("InviteFriendsBodyContent", resourceCulture);
            }
        }
        
        public static string InviteFriendsLinkText {
            get {
                return ResourceManager.GetString("InviteFriendsLinkText", resourceCulture);
            }
        }
        
        public static string InviteFriendsSubjectContent {
            get {
                return ResourceManager.GetString("InviteFriendsSubjectContent", resourceCulture);
            }
        }
        
        public static string LastMonthRecords {
            get {
                return ResourceManager.GetString("LastMonthRecords", resourceCulture);
            }
        }
        
        public static string LastWeekRecords {
            get {
                return ResourceManager.GetString("LastWeekRecords", resourceCulture);
            }
        }
        
        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        public static string MailClientNoInstall {
            get {
                return ResourceManager.GetString("MailClientNoInstall", resourceCulture);
            }
        }
        
        public static string MailClientStartException {
            get {
                return ResourceManager.GetString("MailClientStartException", resourceCulture);
            }
        }
        
        public static string MakeName {
            get {
                return ResourceManager.GetString("MakeName", resourceCulture);
            }
        }
        
        public static string More {
            get {
                return ResourceManager.GetString("More", resourceCulture);
            }
        }
        
        public static string MoreScanTips {
            get {
                return ResourceManager.GetString("MoreScanTips", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string NoAnyRecords {
            get {
                return ResourceManager.GetString("NoAnyRecords", resourceCulture);
            }
        }
        
        public static string NoBrowser {
            get {
                return ResourceManager.GetString("NoBrowser", resourceCulture);
            }
        }
        
        public static string NoFindFriends {
            get {
                return ResourceManager.GetString("NoFindFriends", resourceCulture);
            }
        }
        
        public static string NoRecordsLastMonth {
            get {
                return ResourceManager.GetString("NoRecordsLastMonth", resourceCulture);
            }
        }
        
        public static string NoRecordsLastWeek {
            get {
                return ResourceManager.GetString("NoRecordsLastWeek", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        public static string OpenFileDlg_ErrorInfo1 {
            get {
                return ResourceManager.GetString("OpenFileDlg_ErrorInfo1", resourceCulture);
            }
        }
        
        public static string OpenFileDlg_ErrorInfo2 {
            get {
                return ResourceManager.GetString("OpenFileDlg_ErrorInfo2", resourceCulture);
            }
        }
        
        public static string OpenFileDlg_ItemLabel {
            get {
                return ResourceManager.GetString("OpenFileDlg_ItemLabel", resourceCulture);
            }
        }
        
        public static string OpenFileDlg_SelectButton {
            get {
                return ResourceManager.GetString("OpenFileDlg_SelectButton", resourceCulture);
            }
        }
        
        public static string OpenLocation {
            get {
                return ResourceManager.GetString("OpenLocation", resourceCulture);
            }
        }
        
        public static string Pending {
            get {
                return ResourceManager.GetString("Pending", resourceCulture);
            }
        }
        
        public static string PickAvatar {
            get {
                return ResourceManager.GetString("PickAvatar", resourceCulture);
            }
        }
        
        public static string PickFiles {
            get {
                return ResourceManager.GetString("PickFiles", resourceCulture);
            }
        }
        
        public static string ReceivedAt {
            get {
                return ResourceManager.GetString("ReceivedAt", resourceCulture);
            }
        }
        
        public static string ReceivedFailed {
            get {
                return ResourceManager.GetString("ReceivedFailed", resourceCulture);
            }
        }
        
        public static string ReceivedFailedPartially {
            get {
                return ResourceManager.GetString("ReceivedFailedPartially", resourceCulture);
            }
        }
        
        public static string ReceivedFilesTips {
            get {
                return ResourceManager.GetString("ReceivedFilesTips", resourceCulture);
            }
        }
        
        public static string ReceivedSuccessfylly {
            get {
                return ResourceManager.GetString("ReceivedSuccessfylly", resourceCulture);
            }
        }
        
        public static string ReceivedSuccessfyllyButDelete {
            get {
                return ResourceManager.GetString("ReceivedSuccessfyllyButDelete", resourceCulture);
            }
        }
        
        public static string ReceiveFiles {
            get {
                return ResourceManager.GetString("ReceiveFiles", resourceCulture);
            }
        }
        
        public static string ReceiveFilesButton {
            get {
                return ResourceManager.GetString("ReceiveFilesButton", resourceCulture);
            }
        }
        
        public static string ReceiveFilesRequest {
            get {
                return ResourceManager.GetString("ReceiveFilesRequest", resourceCulture);
            }
        }
        
        public static string ReceiveFilesRequetQuestion {
            get {
                return ResourceManager.GetString("ReceiveFilesRequetQuestion", resourceCulture);
            }
        }
        
        public static string ReceiverCancel {
            get {
                return ResourceManager.GetString("ReceiverCancel", resourceCulture);
            }
        }
        
        public static string ReceiverPageMoreTips {
            get {
                return ResourceManager.GetString("ReceiverPageMoreTips", resourceCulture);
            }
        }
        
        public static string ReceiverRoleTips {
            get {
                return ResourceManager.GetString("ReceiverRoleTips", resourceCulture);
            }
        }
        
        public static string RejectNotification {
            get {
                return ResourceManager.GetString("RejectNotification", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string ScanAndSend {
            get {
                return ResourceManager.GetString("ScanAndSend", resourceCulture);
            }
        }
        
        public static string Scanning {
            get {
                return ResourceManager.GetString("Scanning", resourceCulture);
            }
        }
        
        public static string ScanRecieverSignalError {
            get {
                return ResourceManager.GetString("ScanRecieverSignalError", resourceCulture);
            }
        }
        
        public static string ScanSoftApError {
            get {
                return ResourceManager.GetString("ScanSoftApError", resourceCulture);
            }
        }
        
        public static string SenderCancel {
            get {
                return ResourceManager.GetString("SenderCancel", resourceCulture);
            }
        }
        
        public static string SenderRoleTips {
            get {
                return ResourceManager.GetString("SenderRoleTips", resourceCulture);
            }
        }
        
        public static string SendFilesButton {
            get {
                return ResourceManager.GetString("SendFilesButton", resourceCulture);
            }
        }
        
        public static string Sending {
            get {
                return ResourceManager.GetString("Sending", resourceCulture);
            }
        }
        
        public static string SendingFiles {
            get {
                return ResourceManager.GetString("SendingFiles", resourceCulture);
            }
        }
        
        public static string SentAt {
            get {
                return ResourceManager.GetString("SentAt", resourceCulture);
            }
        }
        
        public static string SentFailed {
            get {
                return ResourceManager.GetString("SentFailed", resourceCulture);
            }
        }
        
        public static string SentFailedPartially {
            get {
                return ResourceManager.GetString("SentFailedPartially", resourceCulture);
            }
        }
        
        public static string SentSuccesfully {
            get {
                return ResourceManager.GetString("SentSuccesfully", resourceCulture);
            }
        }
        
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        public static string Setup {
            get {
                return ResourceManager.GetString("Setup", resourceCulture);
            }
        }
        
        public static string ShareMore {
            get {
                return ResourceManager.GetString("ShareMore", resourceCulture);
            }
        }
        
        public static string SoftApError {
            get {
                return ResourceManager.GetString("SoftApError", resourceCulture);
            }
        }
        
        public static string TransferHistory {
            get {
                return ResourceManager.GetString("TransferHistory", resourceCulture);
            }
        }
        
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        public static string VersionName {
            get {
                return ResourceManager.GetString("VersionName", resourceCulture);
            }
        }
        
        public static string VersionNumber {
            get {
                return ResourceManager.GetString("VersionNumber", resourceCulture);
            }
        }
        
        public static string WaitingFiles {
            get {
                return ResourceManager.GetString("WaitingFiles", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
    public class SupplementaryResource {
        public SupplementaryResource() {

        }
    }
}
