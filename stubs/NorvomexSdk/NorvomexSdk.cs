// Stand-in for the NorvomexSdk COM interop library (the share-channel server of the second-generation
// client), which is not available. It holds only the members Foundation's adapter stack calls; the
// classes accept every call and never connect, send or raise a callback.
using System;

namespace NorvomexSdk
{
    public enum RecordType
    {
        ITEM,
        COLLECTION
    }

    public enum ShareStatus
    {
        Success,
        Failed
    }

    public enum ShareType
    {
        SHARE_TYPE_FILE = 1,
        SHARE_TYPE_SCRENSHARE,
        SHARE_TYPE_CALING,
        SoftAp,
        SoftApAndWifi
    }

    public enum UserEventType
    {
        USER_CONNECTED,
        USER_DISCONNECTED,
        USER_INFO_UPDATE,
        USER_AUTHED,
        USER_PENDING_AUTH
    }

    public enum ContentType
    {
        App,
        Contact,
        Document,
        Music,
        Picture,
        Ppt,
        Video
    }

    public interface IItem
    {
        string DisplayName { get; }
        string FilePath { get; }
        long FileSize { get; }
    }

    public interface ICollection
    {
        string DisplayName { get; }
        string CollectionPath { get; }
        int ItemCount { get; }
    }

    public interface IRecord
    {
        RecordType RecordType { get; }
        ulong Size { get; }
        string UniqueId { get; }
        string DeviceName { get; }
        string DeviceId { get; }
        ShareStatus Status { get; }
        void GetItem(out IItem item);
        void GetCollection(out ICollection collection);
    }

    public interface IUserInfo
    {
        string UserName { get; }
        string UserId { get; }
        bool Pending { get; }
        int UserIcon { get; }
        string DeviceType { get; }
        string DeviceModel { get; }
        string OsType { get; }
        string OsVer { get; }
    }

    public interface IRemoteFileStore
    {
        string GetRemoteItemDir(ContentType type, string fileName);
        string GetRemoteItemThumbnail(string deviceId, ContentType type, string itemId);
        string GetStoreRoot();
        string CreateTempFileName(string suggestName);
        string GetTempDir();
        string GetThumbnailDir();
    }

    public interface ISendListener
    {
        void OnSend(Array ppRecords);
        void OnSendStart(IRecord pRecord, ulong total);
        void OnSendProgress(IRecord pRecord, ulong total, ulong completed);
        void OnSendResult(IRecord pRecord, bool succeeded, int errorCode);
    }

    public interface IReceiveListener
    {
        void OnReceive(Array ppRecords);
        void OnReceiveProgress(IRecord pRecord, ulong total, ulong completed);
        void OnReceiveResult(IRecord pRecord, bool succeeded, int errorCode, bool isThumbnail);
    }

    public interface IUserListener
    {
        void OnLocalUserChanged(UserEventType type, IUserInfo userInfo);
        void OnRemoteUserChanged(UserEventType type, IUserInfo userInfo);
    }

    public interface IShareChannel
    {
        void InitLog(int logTypes);
        void Init(IRemoteFileStore store);
        void SetRemoteFileStore(IRemoteFileStore store);
        void StartServer(bool start);
        void StopServer();
        bool ConnectToServer(string peerIp, string localIp);
        void DisconnectFrom(string userId);
        void AcceptUser(string userId, bool accept);
        void SendItems(string[] files, string receiverId);
        void SendFolders(string[] folders, string receiverId);
        void SendVirtualFolder(string name, string[] folders, string[] files, string receiverId);
        void CancelSendingShareRecord(string uniqueId);
        void CancelReceivingShareRecord(string uniqueId);
        void AddSendListener(ISendListener listener);
        void RemoveSendListener(ISendListener listener);
        void AddReceiveListener(IReceiveListener listener);
        void RemoveReceiveListener(IReceiveListener listener);
    }

    public class ShareChannelClass : IShareChannel
    {
        public void InitLog(int logTypes) { }
        public void Init(IRemoteFileStore store) { }
        public void SetRemoteFileStore(IRemoteFileStore store) { }
        public void StartServer(bool start) { }
        public void StopServer() { }
        public bool ConnectToServer(string peerIp, string localIp) { return false; }
        public void DisconnectFrom(string userId) { }
        public void AcceptUser(string userId, bool accept) { }
        public void SendItems(string[] files, string receiverId) { }
        public void SendFolders(string[] folders, string receiverId) { }
        public void SendVirtualFolder(string name, string[] folders, string[] files, string receiverId) { }
        public void CancelSendingShareRecord(string uniqueId) { }
        public void CancelReceivingShareRecord(string uniqueId) { }
        public void AddSendListener(ISendListener listener) { }
        public void RemoveSendListener(ISendListener listener) { }
        public void AddReceiveListener(IReceiveListener listener) { }
        public void RemoveReceiveListener(IReceiveListener listener) { }
    }

    public interface UserManager
    {
        void Init(string id, string name, int avatar, string package, int version, int versionCode, int screenWidth, int screenHeight, string category, string model, string channel);
        void RegisterUserListener(IUserListener listener);
        void UnregisterUserListener(IUserListener listener);
        void Exit();
    }

    public class UserManagerClass : UserManager
    {
        public void Init(string id, string name, int avatar, string package, int version, int versionCode, int screenWidth, int screenHeight, string category, string model, string channel) { }
        public void RegisterUserListener(IUserListener listener) { }
        public void UnregisterUserListener(IUserListener listener) { }
        public void Exit() { }
    }

    public interface ILocalUserManager
    {
        void SetLocalUserSsid(string ssid, string ip);
        void SetLocalUserStatus(ShareType status);
        void SetLocalUserIcon(int icon);
        void SetLocalUserName(string name);
    }

    public class LocalUserManagerClass : ILocalUserManager
    {
        public void SetLocalUserSsid(string ssid, string ip) { }
        public void SetLocalUserStatus(ShareType status) { }
        public void SetLocalUserIcon(int icon) { }
        public void SetLocalUserName(string name) { }
    }
}
