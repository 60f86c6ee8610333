/*
 * Defines the data contract between a sharing adapter and its callers: the item description,
 * event-argument classes, enums and interfaces for connecting to a device, sending or receiving
 * items, and reporting progress, cancellation, lack of space and errors. IConnector covers the
 * connection lifecycle and IShare covers transfers, each raising events that carry the argument
 * types declared here. Transfer progress in both directions uses one abstract base tagged with
 * DataType, so a handler reads that tag before casting to the list or data variant. Most
 * event-argument classes take their values in the constructor and expose only private or internal
 * setters, so handlers in other assemblies cannot change them.
 */
using System;
using System.Collections.Generic;

using Norvomex.Common.Data;
using Norvomex.Common.Type;

namespace Norvomex.Share.Adapter
{
    /// <summary>
    /// Information of Share Item
    /// </summary>
    public class NorvoMexemInformation
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// The same string key is carried by the cancel, not-enough-space, exception and
        /// data-progress argument classes, which lets a handler relate those events back to this
        /// item.
        /// </summary>
        public string UniqueId { get; set; }
        public NorvoMexemType Type { get; set; }
    }

    /// <summary>
    /// 连接异常事件参数
    /// </summary>
    public class ConnectionExceptionReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Error is a plain int with no enum behind it here. Type tells a Failure (0) apart from a
        /// System (1) exception.
        /// </summary>
        public ConnectionExceptionReceivedEventArgs(int error, ConnectionStatesType type)
        {
            Error = error;
            Type = type;
        }

        /// <summary>
        /// 异常类型
        /// </summary>
        public int Error { get; private set; }

        public ConnectionStatesType Type { get; private set; }
    }

    /// <summary>
    /// 连接状态异常类型
    /// </summary>
    public enum ConnectionStatesType
    {
        Failure,
        System
    }

    /// <summary>
    /// 用户状态变化时的事件参数
    /// </summary>
    public class ConnectionStatesChangedEventArgs : EventArgs
    {
        /// <summary>
        /// All four values are fixed here. The connect type lands in the lower-case connectType
        /// property through this, which keeps it apart from the parameter name.
        /// </summary>
        public ConnectionStatesChangedEventArgs(DeviceInfo devieInfo, UserStatesType userStates, bool needConfirm, ConnectType type)
        {
            DeviceInfo = devieInfo;
            UserStates = userStates;
            NeedConfirm = needConfirm;
            this.connectType = type;
        }

        /// <summary>
        /// 连接或断开连接的设备信息
        /// </summary>
        public DeviceInfo DeviceInfo { get; private set; }

        /// <summary>
        /// 当前的用户状态
        /// </summary>
        public UserStatesType UserStates { get; private set; }

        /// <summary>
        /// 此次连接是否需要接收方确认
        /// </summary>
        public bool NeedConfirm { get; private set; }

        /// <summary>
        /// 当前建立的连接类型
        /// </summary>
        public ConnectType connectType { get; private set; }
    }

    /// <summary>
    /// 用户状态类型枚举
    /// </summary>
    public enum UserStatesType
    {
        /// <summary>
        /// 用户上线
        /// </summary>
        ONLINE = 1,
        /// <summary>
        /// 用户离线
        /// </summary>
        OFFLINE,
        /// <summary>
        /// 用户被踢出
        /// </summary>
        Reject,
        /// <summary>
        /// 连接成功
        /// </summary>
        DataTransferring,
        /// <summary>
        /// 连接断开
        /// </summary>
        Disconnect
    }

    /// <summary>
    /// 准备建立连接时的事件
    /// </summary>
    public class PreConnectingEventArgs : EventArgs
    {
        /// <summary>
        /// The class holds only Result, which starts as false, the bool default. A handler gives
        /// its answer by setting Result on the same instance that the raiser then reads back.
        /// </summary>
        public PreConnectingEventArgs()
        {
        }

        /// <summary>
        /// 返回值
        /// </summary>
        public bool Result { get; set; }
    }

    public class ImageSavedEventArgs : EventArgs
    {

        /// <summary>
        /// The parameter order is id first and then file, the reverse of the assignment order
        /// below. Both values are fixed after construction.
        /// </summary>
        public ImageSavedEventArgs(string id, string file)
        {
            File = file;
            Id = id;
        }

        public string File { get; private set; }

        public string Id { get; private set; }
    }

    /// <summary>
    /// 取消Share传输的事件参数
    /// </summary>
    public class CancelTransferReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// All four parameters are strings, so passing them out of order still compiles. The order
        /// must stay device name, device ID, file, unique ID. UniqueId keeps an internal setter, so
        /// code in this assembly can change it after construction.
        /// </summary>
        public CancelTransferReceivedEventArgs(string device, string deviceID, string file,string uniqueId)
        {
            Device = device;
            DeviceID = deviceID;
            File = file;
            UniqueId = uniqueId;
        }

        /// <summary>
        /// 被取消文件所属DeviceName
        /// </summary>
        public string Device { get; private set; }

        /// <summary>
        /// 被取消文件所属DeviceID
        /// </summary>
        public string DeviceID { get; private set; }

        /// <summary>
        /// 被取消的文件
        /// </summary>
        public string File { get; private set; }

        /// <summary>
        /// 被取消的UniqueId
        /// </summary>
        public string UniqueId { get; internal set; }
    }

    /// <summary>
    /// Carries no data at all, so a handler learns that a disconnect arrived but not which device
    /// sent it.
    /// </summary>
    public class DisconnectReceivedEventArgs : EventArgs
    {
        public DisconnectReceivedEventArgs()
        {
        }
    }

    /// <summary>
    /// 空间不足的事件参数
    /// </summary>
    public class NotEnoughSpaceReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Same four-string order as the cancel arguments. UniqueId is again the only value that
        /// can be changed later, and only from inside this assembly.
        /// </summary>
        public NotEnoughSpaceReceivedEventArgs(string device, string deviceID, string file,string uniqueId)
        {
            Device = device;
            DeviceID = deviceID;
            File = file;
            UniqueId = uniqueId;
        }

        /// <summary>
        /// 空间不足所属DeviceName
        /// </summary>
        public string Device { get; private set; }

        /// <summary>
        /// 空间不足所属DeviceID
        /// </summary>
        public string DeviceID { get; private set; }

        /// <summary>
        /// 接收者想拒绝的文件，发送方发送提示信息
        /// </summary>
        public string File { get; private set; }

        /// <summary>
        ///唯一ID
        /// </summary>
        public string UniqueId { get; internal set; }
     }

    /// <summary>
    /// AndriodDevice is an alias of Idle, so both equal 0. Implicit numbering continues from the
    /// alias, giving Send 1, Receive 2 and PlayTo 3. Because the two names share a value, a switch
    /// cannot have separate cases for them. Calling ToString on 0 may return either name.
    /// </summary>
    public enum ShareControlType
    {
        Idle,
        AndriodDevice = ShareControlType.Idle,
        Send,
        Receive,
        PlayTo
    }

    public enum NorvoMexemType
    {
        File,
        Folder
    }

    /// <summary>
    /// Backed by uint, with ShareList = 0 and ShareData = 1. This is the tag that the
    /// transfer-status arguments carry.
    /// </summary>
    public enum TransferringDataType : uint
    {
        ShareList,
        ShareData
    }

    /// <summary>
    /// Declares DataType but stores nothing. Each sealed subclass overrides it with its own
    /// auto-property and sets it in its constructor. A handler switches on DataType and then casts:
    /// ShareList to the list arguments, ShareData to the data arguments.
    /// </summary>
    public abstract class ITransfersStatusChangedEventArgs : EventArgs
    {
        public abstract TransferringDataType DataType { get; protected set; }
    }
    public sealed class ShareDataTransfersStatusChangedEventArgs : ITransfersStatusChangedEventArgs
    {
        /// <summary>
        /// The transferred count comes before the total. For example, (…, 512, 2048, …) means 512
        /// of 2048 bytes are done, and 512 * 100 / 2048 gives 25 percent. Neither value is checked,
        /// so a total of 0 makes that long division throw DivideByZeroException.
        /// </summary>
        public ShareDataTransfersStatusChangedEventArgs(string sFileName, string sDeviceName,
            long lFileTransferredByteCount, long lFileByteCount, string uniqueId,bool isFinished)
        {
            DataType = TransferringDataType.ShareData;
            FileName = sFileName;
            DeviceName = sDeviceName;
            FileByteCount = lFileByteCount;
            FileTransferredByteCount = lFileTransferredByteCount;
            UniqueId = uniqueId;
            // IsFinished is taken as given and is not derived from the two counts, so it can be
            // true even when they differ.
            IsFinished = isFinished;
        }

        /// <summary>
        /// Set only by this constructor. The class is sealed and the setter is protected, so
        /// nothing else can change it.
        /// </summary>
        public override TransferringDataType DataType { get; protected set; }
        public string FileName { get; internal set; }
        public string DeviceName { get; internal set; }
        public long FileTransferredByteCount { get; internal set; }
        public long FileByteCount { get; internal set; }

        public string UniqueId { get; internal set; }

        /// <summary>
        /// 一个item是否传输完成
        /// </summary>
        public bool IsFinished { get; internal set; }
    }

    public sealed class ShareListTransfersStatusChangedEventArgs : ITransfersStatusChangedEventArgs
    {
        public ShareListTransfersStatusChangedEventArgs(IEnumerable<NorvoMexemInformation> norvoMexems)
        {
            // The sequence is stored as given and is not copied, so a later change to the source
            // collection shows through NorvoMexems.
            DataType = TransferringDataType.ShareList;
            NorvoMexems = norvoMexems;
        }

        public override TransferringDataType DataType { get; protected set; }

        /// <summary>
        /// Unlike DataType, this property has a public setter, so any handler can replace the
        /// sequence after the event is raised.
        /// </summary>
        public IEnumerable<NorvoMexemInformation> NorvoMexems { get; set; }
    }

    /// <summary>
    /// Unknown is 0, so it is also the value of an uninitialised ShareTransferExceptionType.
    /// </summary>
    public enum ShareTransferExceptionType
    {
        Unknown,
        IOException,
        NetworkException,
        SendError
    }

    public class ShareExceptionReceivedEventArgs : EventArgs
    {
        public ShareExceptionReceivedEventArgs(string device, string deviceID, string file,string uniqueId,ShareTransferExceptionType type)
        {
            Device = device;
            DeviceID = deviceID;
            File = file;
            UniqueId = uniqueId;
            // Despite the plural name, ExceptionTypes holds a single enum value, fixed at
            // construction.
            ExceptionTypes = type;
        }

        /// <summary>
        /// Transfer error Device
        /// </summary>
        public string Device { get; private set; }

        /// <summary>
        /// Transfer Device ID
        /// </summary>
        public string DeviceID { get; private set; }

        /// <summary>
        /// 传输失败的文件
        /// </summary>
        public string File { get; private set; }

        /// <summary> 
        ///传输失败的id
        /// </summary>
        public string UniqueId { get; internal set; }

       /// <summary>
       /// Exception type
       /// </summary>
        public ShareTransferExceptionType ExceptionTypes { get; private set; }
        
    }


    /// <summary>
    /// Interface For Configure
    /// </summary>
    public interface IConfigure
    {
        bool SetDownloadStoragePath(string rootPath);
        string GetDownloadStoragePath();
    }

    /// <summary>
    /// 接收者浏览文件夹或者进度页，消息由发送者转发给Api
    /// </summary>
    /// <param name="responseValue">传出:情境值 传给发送者的view</param>
    public delegate void BrowserRequestReceivedEventHandler(out int responseValue);

    /// <summary>
    /// image事件
    /// </summary>
    /// <param name="imageFilePath">image Path</param>
    /// <param name="rotate">image Rotate</param>
    public delegate void ImageChangedEventHandler(string imageFilePath, int rotate);

    /// <summary>
    /// image窗口事件
    /// </summary>
    /// <param name="toShow">bool 是否show</param>
    public delegate void ImageWindowShownEventHandler(bool toShow);

    #region Interface
    /// <summary>
    /// 连接接口，发现、创建、断开、注销服务。
    /// </summary>

    public interface IConnector
    {
        event EventHandler<ConnectionStatesChangedEventArgs> ConnectionStatesChanged;
        event EventHandler<DisconnectReceivedEventArgs> DisconnectReceived;
        event EventHandler<ConnectionExceptionReceivedEventArgs> ConnectionExceptionReceived;
        /// <summary>
        /// The handler answers through PreConnectingEventArgs.Result, which stays false unless a
        /// handler sets it.
        /// </summary>
        event EventHandler<PreConnectingEventArgs> PreConnecting;
        void Connect(DeviceInfo device);
        /// <summary>
        /// Optional-parameter defaults are taken from the type used at the call site. A call
        /// through IConnector that omits isReceive therefore passes false, even if the implementing
        /// class declares a different default.
        /// </summary>
        void Disconnect(DeviceInfo device,bool isReceive = false);
        void Accept(DeviceInfo device);
        void Reject(DeviceInfo device);
        void setRegister(bool bRegister);
    }

    /// <summary>
    /// NorvoMex数据分享接口，负责分享控件的行为。
    /// </summary>
    public interface IShare
    {
        /// <summary>
        /// 获取或者设置IShare模块的未来行为。
        /// 如果为发送，则可以调用SendFiles方法。
        /// 如果为接收，则不可以调用SendFiles方法。
        /// </summary>
        ShareControlType ControlType { get; set; }
        /// <summary>
        /// 发送可分享的文件，可以多选，Device里包含了IDEVICE与USER
        /// </summary>
        void SendFiles(IEnumerable<NorvoMexemInformation> norvoMexems, DeviceInfo device);
        /// <summary>
        /// 取消ShareFile传输
        /// </summary>
        /// <param name="IsSender">Is Sender</param>
        /// <param name="norvomexem">Share Item</param>
        void CancelFile(bool IsSender, params NorvoMexemInformation[] norvomexem);

        void SetLangString(IDictionary<string,string> langDic);
        /// <summary>
        /// Both directions use the abstract base type, so one handler method can subscribe to
        /// either event and use DataType to tell list announcements from data progress.
        /// </summary>
        event EventHandler<ITransfersStatusChangedEventArgs> SendStatusChanged;

        event EventHandler<ITransfersStatusChangedEventArgs> ReceiveStatusChanged;
        /// <summary>
        /// 发送方接收到cancel事件，（交由发送方数据，RUI转发showSenderFileItem）
        /// </summary>
        event EventHandler<CancelTransferReceivedEventArgs> CancelTransferReceived;

        /// <summary>
        /// 发送方接收到传输空间不足事件，（交由发送方数据，RUI转发showSenderFileItem）
        /// </summary>
        event EventHandler<NotEnoughSpaceReceivedEventArgs> NotEnoughSpaceReceived;

        /// <summary>
        /// Carries device, file, unique ID and a ShareTransferExceptionType, so a handler can tell
        /// which item failed and in which category.
        /// </summary>
        event EventHandler<ShareExceptionReceivedEventArgs> ShareExceptionReceived;

        /// <summary>
        /// 切换显示或者隐藏Image事件
        /// </summary>
        event ImageChangedEventHandler ImageChanged;

        /// <summary>
        /// ImageWindow show事件
        /// </summary>
        event ImageWindowShownEventHandler ImageWindowShown;

        /// <summary>
        /// 接收者浏览文件夹或者进度页，消息由发送者转发给NorvoMexApi
        /// </summary>
        event BrowserRequestReceivedEventHandler BrowserRequestReceived;

        /// <summary>
        /// Image保存成功事件
        /// </summary>
        event EventHandler<ImageSavedEventArgs> ImageSaved;
    }

    #endregion
}
