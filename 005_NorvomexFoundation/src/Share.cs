/*
 * Wraps the AnyShare and Controller singletons behind one process-wide object. Outgoing file and
 * folder sends and cancellations go down to AnyShare, and its send and receive callbacks come back
 * up. There they are converted into NorvoMexemInformation records or progress arguments and
 * re-raised as this class's events. Each transfer direction keeps one set of ParameterHelper
 * fields: a start callback (OnSendStart or OnReceive) creates and starts them, and a result
 * callback (OnSendResult or OnReceiveResult) stops and clears them, so these callbacks are
 * expected in start-then-result order. Failed results are routed by error code to the cancel,
 * not-enough-space or general exception events, and Controller's image-viewer and browser-request
 * events are forwarded unchanged.
 */
using Norvomex.Common.Data;
using Norvomex.Common.Log;
using Norvomex.Share.Adapter;
using NorvomexSdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WrappedReaper;

namespace Norvomex.Foundation
{
  /// <summary>
  /// The only instance is reached through Current. The private constructor keeps other code from
  /// creating a second instance, which would subscribe to the same AnyShare and Controller
  /// callbacks again and raise every event twice.
  /// </summary>
  public class Share : IShare
  {
    /// <summary>
    /// Backing delegates for the public events below. The add and remove accessors replace each one
    /// as a whole, and the transfer raisers copy it into a local before the null check.
    /// </summary>
    private EventHandler<ITransfersStatusChangedEventArgs> SendStatusEvent;
    private EventHandler<ITransfersStatusChangedEventArgs> ReceiveStatusEvent;
    private EventHandler<CancelTransferReceivedEventArgs> CancelTransferReceivedEvent;
    private EventHandler<NotEnoughSpaceReceivedEventArgs> NotEnoughSpaceReceivedEvent;
    private EventHandler<ShareExceptionReceivedEventArgs> ShareExceptionReceivedEvent;
    private ImageChangedEventHandler ImageChangedEvent;
    private ImageWindowShownEventHandler ImageWindowShownEvent;
    private BrowserRequestReceivedEventHandler BrowserRequestReceivedEvent;
    private EventHandler<ImageSavedEventArgs> ImageSavedEvent;
    /// <summary>
    /// Metric helpers for the send in progress. OnSendStart replaces all five with newly started
    /// instances. OnSendResult stops each one that is not null and sets it back to null, so these
    /// fields are null between a result and the next start.
    /// </summary>
    private ParameterHelper ph_SendActionResult;
    private ParameterHelper ph_SpeedSendGeneralAP;
    private ParameterHelper ph_SpeedSendGeneralLAN;
    private ParameterHelper ph_SpeedSendActualAP;
    private ParameterHelper ph_SpeedSendActualLAN;
    /// <summary>
    /// Metric helpers for the incoming batch. OnReceive replaces all five with started instances,
    /// and OnReceiveResult stops and clears them in the same way as the send set.
    /// </summary>
    private ParameterHelper ph_ReceivedActionResult;
    private ParameterHelper ph_SpeedReceivedGeneralAP;
    private ParameterHelper ph_SpeedReceivedGeneralLAN;
    private ParameterHelper ph_SpeedReceivedActualAP;
    private ParameterHelper ph_SpeedReceivedActualLAN;

    /// <summary>
    /// Set once by the static constructor and never reassigned in this class. The first read runs
    /// that constructor, which wires every callback.
    /// </summary>
    public static Share Current { get; private set; }

    /// <summary>
    /// Runs once, on first use of the type, so the instance and its subscriptions exist before any
    /// caller can reach Current.
    /// </summary>
    static Share()
    {
      Share.Current = new Share();
    }

    /// <summary>
    /// Subscribes to every AnyShare transfer callback and every Controller viewer callback. Nothing
    /// in this class unsubscribes, so the single instance keeps receiving them from then on.
    /// </summary>
    private Share()
    {
      AnyShare.Current.Receive += new Action<Array>(this.OnReceive);
      AnyShare.Current.ReceiveProgress += new Action<IRecord, ulong, ulong>(this.OnReceiveProgress);
      AnyShare.Current.ReceiveResult += new Action<IRecord, bool, int, bool>(this.OnReceiveResult);
      AnyShare.Current.Send += new Action<Array>(this.OnSend);
      AnyShare.Current.SendProgress += new Action<IRecord, ulong, ulong>(this.OnSendProgress);
      AnyShare.Current.SendResult += new Action<IRecord, bool, int>(this.OnSendResult);
      AnyShare.Current.SendStart += new Action<IRecord, ulong>(this.OnSendStart);
      Controller.Current.ImageChanged += new ImageChangedEventHandler(this.OnImageChanged);
      Controller.Current.ImageWindowShown += new ImageWindowShownEventHandler(this.OnImageWindowShown);
      Controller.Current.BrowserRequestReceived += new BrowserRequestReceivedEventHandler(this.OnBrowserRequestReceived);
      Controller.Current.ImageSaved += new EventHandler<ImageSavedEventArgs>(this.OnImageSaved);
    }

    /// <summary>
    /// Splits the items by Type into file paths and folder paths, and hands each non-empty group to
    /// AnyShare in a single call, folders first. Items of any other Type are dropped. Example: two
    /// files and one folder give SendFoldersAsync with one path, then SendFilesAsync with two. Any
    /// exception, including one from a null sequence, is logged and not rethrown, so the caller
    /// gets no failure signal.
    /// </summary>
    public void SendFiles(IEnumerable<NorvoMexemInformation> norvoMexems, DeviceInfo device)
    {
      try
      {
        // norvoMexems is enumerated here and twice more below, so a lazy sequence is evaluated
        // three times. An empty one returns before any call reaches AnyShare.
        if (Enumerable.Count<NorvoMexemInformation>(norvoMexems) <= 0)
          return;
        List<string> list1 = Enumerable.ToList<string>(Enumerable.Select<NorvoMexemInformation, string>(Enumerable.Where<NorvoMexemInformation>(norvoMexems, item => item.Type == NorvoMexemType.File), item => item.Path));
        List<string> list2 = Enumerable.ToList<string>(Enumerable.Select<NorvoMexemInformation, string>(Enumerable.Where<NorvoMexemInformation>(norvoMexems, item => item.Type == NorvoMexemType.Folder), item => item.Path));
        // Folders are sent before files. If SendFoldersAsync throws, the catch below ends the
        // method and the files are not sent.
        if (list2.Count > 0)
        {
          Logger.Log(string.Format("Call _userChannelImp.SendFoldersAsync(folderlist, device.UId) to send {0} folders to User {1}", list2.Count, device.Name), LOGSEVERITY.DEBUG);
          AnyShare.Current.SendFoldersAsync(list2, device);
        }
        if (list1.Count <= 0)
          return;
        Logger.Log(string.Format("Call _userChannelImp.SendFilesAsync(filelist, device.UId) to send {0} files to User {1}", list1.Count, device.Name), LOGSEVERITY.DEBUG);
        AnyShare.Current.SendFilesAsync(list1, device);
      }
      catch (Exception ex)
      {
        Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
      }
    }

    /// <summary>
    /// Cancels each item in turn, on the send or receive side as chosen by isSender. A sent item is
    /// cancelled only when it has a UniqueId; one without it is logged and skipped. The whole loop
    /// sits in one try, so an exception on one item stops all items after it and is only logged.
    /// </summary>
    public void CancelFile(bool isSender, params NorvoMexemInformation[] norvomexems)
    {
      try
      {
        foreach (NorvoMexemInformation norvomexem in norvomexems)
        {
          if (isSender)
          {
            if (!string.IsNullOrEmpty(norvomexem.UniqueId))
              AnyShare.Current.CancelSendFileAsync(norvomexem.UniqueId);
            else
              Logger.Log(string.Format("Call _userChannelImp.CancelSendFileAsync(norvomexem.UniqueId) to cancel item {0}.", norvomexem.Path), LOGSEVERITY.DEBUG);
          }
          else
          {
            // The receive side passes UniqueId on as it is, without the emptiness check used for
            // sends.
            Logger.Log(string.Format("Call _userChannelImp.CancelReceiveFileAsync(norvomexem.UniqueId) to cancel item {0}.", norvomexem.UniqueId), LOGSEVERITY.DEBUG);
            AnyShare.Current.CancelReceiveFileAsync(norvomexem.UniqueId);
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
      }
    }

    /// <summary>
    /// Passes the dictionary straight to Controller; this class keeps no copy of it.
    /// </summary>
    public void SetLangString(IDictionary<string, string> langDic)
    {
      Controller.Current.SetLangString(langDic);
    }

    /// <summary>
    /// Reads and writes go straight to Controller.Current, so the value is shared with anything
    /// else that sets it there.
    /// </summary>
    public ShareControlType ControlType
    {
      get
      {
        return Controller.Current.ControlType;
      }
      set
      {
        Controller.Current.ControlType = value;
      }
    }

    /// <summary>
    /// Subscription uses a lock-free loop. It reads the current delegate, builds the combined one,
    /// and swaps it in with Interlocked.CompareExchange only if the field still holds what was
    /// read. If another add or remove changed the field in the meantime, the loop retries with the
    /// new value. Every event accessor below follows the same pattern.
    /// </summary>
    public event EventHandler<ITransfersStatusChangedEventArgs> SendStatusChanged
    {
      add
      {
        EventHandler<ITransfersStatusChangedEventArgs> statusChangedEventHandler = this.SendStatusEvent;
        EventHandler<ITransfersStatusChangedEventArgs> comparand;
        do
        {
          comparand = statusChangedEventHandler;
          EventHandler<ITransfersStatusChangedEventArgs> statusChangedEventArgs = (EventHandler<ITransfersStatusChangedEventArgs>) Delegate.Combine(comparand, value);
          statusChangedEventHandler = Interlocked.CompareExchange<EventHandler<ITransfersStatusChangedEventArgs>>(ref this.SendStatusEvent, statusChangedEventArgs, comparand);
        }
        while (statusChangedEventHandler != comparand);
      }
      // Delegate.Remove drops the last matching entry of value. Removing a handler that was never
      // added leaves the field unchanged, so the exchange succeeds on the first pass.
      remove
      {
        EventHandler<ITransfersStatusChangedEventArgs> statusChangedEventHandler = this.SendStatusEvent;
        EventHandler<ITransfersStatusChangedEventArgs> comparand;
        do
        {
          comparand = statusChangedEventHandler;
          EventHandler<ITransfersStatusChangedEventArgs> statusChangedEventArgs = (EventHandler<ITransfersStatusChangedEventArgs>) Delegate.Remove(comparand, value);
          statusChangedEventHandler = Interlocked.CompareExchange<EventHandler<ITransfersStatusChangedEventArgs>>(ref this.SendStatusEvent, statusChangedEventArgs, comparand);
        }
        while (statusChangedEventHandler != comparand);
      }
    }

    /// <summary>
    /// Same compare-and-swap pattern as SendStatusChanged, on ReceiveStatusEvent. It is raised by
    /// OnReceive with a list, and by OnReceiveProgress and OnReceiveResult with per-record
    /// progress.
    /// </summary>
    public event EventHandler<ITransfersStatusChangedEventArgs> ReceiveStatusChanged
    {
      add
      {
        EventHandler<ITransfersStatusChangedEventArgs> statusChangedEventHandler = this.ReceiveStatusEvent;
        EventHandler<ITransfersStatusChangedEventArgs> comparand;
        do
        {
          comparand = statusChangedEventHandler;
          EventHandler<ITransfersStatusChangedEventArgs> statusChangedEventArgs = (EventHandler<ITransfersStatusChangedEventArgs>) Delegate.Combine(comparand, value);
          statusChangedEventHandler = Interlocked.CompareExchange<EventHandler<ITransfersStatusChangedEventArgs>>(ref this.ReceiveStatusEvent, statusChangedEventArgs, comparand);
        }
        while (statusChangedEventHandler != comparand);
      }
      remove
      {
        EventHandler<ITransfersStatusChangedEventArgs> statusChangedEventHandler = this.ReceiveStatusEvent;
        EventHandler<ITransfersStatusChangedEventArgs> comparand;
        do
        {
          comparand = statusChangedEventHandler;
          EventHandler<ITransfersStatusChangedEventArgs> statusChangedEventArgs = (EventHandler<ITransfersStatusChangedEventArgs>) Delegate.Remove(comparand, value);
          statusChangedEventHandler = Interlocked.CompareExchange<EventHandler<ITransfersStatusChangedEventArgs>>(ref this.ReceiveStatusEvent, statusChangedEventArgs, comparand);
        }
        while (statusChangedEventHandler != comparand);
      }
    }

    /// <summary>
    /// Raised from both OnSendResult and OnReceiveResult when a record with Failed status carries
    /// error code 8.
    /// </summary>
    public event EventHandler<CancelTransferReceivedEventArgs> CancelTransferReceived
    {
      add
      {
        EventHandler<CancelTransferReceivedEventArgs> receivedEventHandler = this.CancelTransferReceivedEvent;
        EventHandler<CancelTransferReceivedEventArgs> comparand;
        do
        {
          comparand = receivedEventHandler;
          EventHandler<CancelTransferReceivedEventArgs> receivedEventArgs = (EventHandler<CancelTransferReceivedEventArgs>) Delegate.Combine(comparand, value);
          receivedEventHandler = Interlocked.CompareExchange<EventHandler<CancelTransferReceivedEventArgs>>(ref this.CancelTransferReceivedEvent, receivedEventArgs, comparand);
        }
        while (receivedEventHandler != comparand);
      }
      remove
      {
        EventHandler<CancelTransferReceivedEventArgs> receivedEventHandler = this.CancelTransferReceivedEvent;
        EventHandler<CancelTransferReceivedEventArgs> comparand;
        do
        {
          comparand = receivedEventHandler;
          EventHandler<CancelTransferReceivedEventArgs> receivedEventArgs = (EventHandler<CancelTransferReceivedEventArgs>) Delegate.Remove(comparand, value);
          receivedEventHandler = Interlocked.CompareExchange<EventHandler<CancelTransferReceivedEventArgs>>(ref this.CancelTransferReceivedEvent, receivedEventArgs, comparand);
        }
        while (receivedEventHandler != comparand);
      }
    }

    /// <summary>
    /// Raised from both OnSendResult and OnReceiveResult when a record with Failed status carries
    /// error code 7.
    /// </summary>
    public event EventHandler<NotEnoughSpaceReceivedEventArgs> NotEnoughSpaceReceived
    {
      add
      {
        EventHandler<NotEnoughSpaceReceivedEventArgs> receivedEventHandler = this.NotEnoughSpaceReceivedEvent;
        EventHandler<NotEnoughSpaceReceivedEventArgs> comparand;
        do
        {
          comparand = receivedEventHandler;
          EventHandler<NotEnoughSpaceReceivedEventArgs> receivedEventArgs = (EventHandler<NotEnoughSpaceReceivedEventArgs>) Delegate.Combine(comparand, value);
          receivedEventHandler = Interlocked.CompareExchange<EventHandler<NotEnoughSpaceReceivedEventArgs>>(ref this.NotEnoughSpaceReceivedEvent, receivedEventArgs, comparand);
        }
        while (receivedEventHandler != comparand);
      }
      remove
      {
        EventHandler<NotEnoughSpaceReceivedEventArgs> receivedEventHandler = this.NotEnoughSpaceReceivedEvent;
        EventHandler<NotEnoughSpaceReceivedEventArgs> comparand;
        do
        {
          comparand = receivedEventHandler;
          EventHandler<NotEnoughSpaceReceivedEventArgs> receivedEventArgs = (EventHandler<NotEnoughSpaceReceivedEventArgs>) Delegate.Remove(comparand, value);
          receivedEventHandler = Interlocked.CompareExchange<EventHandler<NotEnoughSpaceReceivedEventArgs>>(ref this.NotEnoughSpaceReceivedEvent, receivedEventArgs, comparand);
        }
        while (receivedEventHandler != comparand);
      }
    }

    /// <summary>
    /// Raised for any other failure code in either direction, and always with
    /// ShareTransferExceptionType.SendError.
    /// </summary>
    public event EventHandler<ShareExceptionReceivedEventArgs> ShareExceptionReceived
    {
      add
      {
        EventHandler<ShareExceptionReceivedEventArgs> receivedEventHandler = this.ShareExceptionReceivedEvent;
        EventHandler<ShareExceptionReceivedEventArgs> comparand;
        do
        {
          comparand = receivedEventHandler;
          EventHandler<ShareExceptionReceivedEventArgs> receivedEventArgs = (EventHandler<ShareExceptionReceivedEventArgs>) Delegate.Combine(comparand, value);
          receivedEventHandler = Interlocked.CompareExchange<EventHandler<ShareExceptionReceivedEventArgs>>(ref this.ShareExceptionReceivedEvent, receivedEventArgs, comparand);
        }
        while (receivedEventHandler != comparand);
      }
      remove
      {
        EventHandler<ShareExceptionReceivedEventArgs> receivedEventHandler = this.ShareExceptionReceivedEvent;
        EventHandler<ShareExceptionReceivedEventArgs> comparand;
        do
        {
          comparand = receivedEventHandler;
          EventHandler<ShareExceptionReceivedEventArgs> receivedEventArgs = (EventHandler<ShareExceptionReceivedEventArgs>) Delegate.Remove(comparand, value);
          receivedEventHandler = Interlocked.CompareExchange<EventHandler<ShareExceptionReceivedEventArgs>>(ref this.ShareExceptionReceivedEvent, receivedEventArgs, comparand);
        }
        while (receivedEventHandler != comparand);
      }
    }

    /// <summary>
    /// Fed by OnImageChanged, which passes on Controller's path and rotation unchanged.
    /// </summary>
    public event ImageChangedEventHandler ImageChanged
    {
      add
      {
        ImageChangedEventHandler imageChangedEventHandler = this.ImageChangedEvent;
        ImageChangedEventHandler comparand;
        do
        {
          comparand = imageChangedEventHandler;
          ImageChangedEventHandler imageChangedEventArgs = (ImageChangedEventHandler) Delegate.Combine(comparand, value);
          imageChangedEventHandler = Interlocked.CompareExchange<ImageChangedEventHandler>(ref this.ImageChangedEvent, imageChangedEventArgs, comparand);
        }
        while (imageChangedEventHandler != comparand);
      }
      remove
      {
        ImageChangedEventHandler imageChangedEventHandler = this.ImageChangedEvent;
        ImageChangedEventHandler comparand;
        do
        {
          comparand = imageChangedEventHandler;
          ImageChangedEventHandler imageChangedEventArgs = (ImageChangedEventHandler) Delegate.Remove(comparand, value);
          imageChangedEventHandler = Interlocked.CompareExchange<ImageChangedEventHandler>(ref this.ImageChangedEvent, imageChangedEventArgs, comparand);
        }
        while (imageChangedEventHandler != comparand);
      }
    }

    /// <summary>
    /// Fed by OnImageWindowShown with Controller's show flag.
    /// </summary>
    public event ImageWindowShownEventHandler ImageWindowShown
    {
      add
      {
        ImageWindowShownEventHandler windowShownEventHandler = this.ImageWindowShownEvent;
        ImageWindowShownEventHandler comparand;
        do
        {
          comparand = windowShownEventHandler;
          ImageWindowShownEventHandler windowShownEventArgs = (ImageWindowShownEventHandler) Delegate.Combine(comparand, value);
          windowShownEventHandler = Interlocked.CompareExchange<ImageWindowShownEventHandler>(ref this.ImageWindowShownEvent, windowShownEventArgs, comparand);
        }
        while (windowShownEventHandler != comparand);
      }
      remove
      {
        ImageWindowShownEventHandler windowShownEventHandler = this.ImageWindowShownEvent;
        ImageWindowShownEventHandler comparand;
        do
        {
          comparand = windowShownEventHandler;
          ImageWindowShownEventHandler windowShownEventArgs = (ImageWindowShownEventHandler) Delegate.Remove(comparand, value);
          windowShownEventHandler = Interlocked.CompareExchange<ImageWindowShownEventHandler>(ref this.ImageWindowShownEvent, windowShownEventArgs, comparand);
        }
        while (windowShownEventHandler != comparand);
      }
    }

    /// <summary>
    /// The handler returns a value through an out parameter. With several subscribers, the value
    /// Controller gets is the one written by the last subscriber invoked.
    /// </summary>
    public event BrowserRequestReceivedEventHandler BrowserRequestReceived
    {
      add
      {
        BrowserRequestReceivedEventHandler receivedEventHandler = this.BrowserRequestReceivedEvent;
        BrowserRequestReceivedEventHandler comparand;
        do
        {
          comparand = receivedEventHandler;
          BrowserRequestReceivedEventHandler receivedEventArgs = (BrowserRequestReceivedEventHandler) Delegate.Combine(comparand, value);
          receivedEventHandler = Interlocked.CompareExchange<BrowserRequestReceivedEventHandler>(ref this.BrowserRequestReceivedEvent, receivedEventArgs, comparand);
        }
        while (receivedEventHandler != comparand);
      }
      remove
      {
        BrowserRequestReceivedEventHandler receivedEventHandler = this.BrowserRequestReceivedEvent;
        BrowserRequestReceivedEventHandler comparand;
        do
        {
          comparand = receivedEventHandler;
          BrowserRequestReceivedEventHandler receivedEventArgs = (BrowserRequestReceivedEventHandler) Delegate.Remove(comparand, value);
          receivedEventHandler = Interlocked.CompareExchange<BrowserRequestReceivedEventHandler>(ref this.BrowserRequestReceivedEvent, receivedEventArgs, comparand);
        }
        while (receivedEventHandler != comparand);
      }
    }

    /// <summary>
    /// Fed by OnImageSaved, which substitutes this instance as the sender.
    /// </summary>
    public event EventHandler<ImageSavedEventArgs> ImageSaved
    {
      add
      {
        EventHandler<ImageSavedEventArgs> imageSavedEventHandler = this.ImageSavedEvent;
        EventHandler<ImageSavedEventArgs> comparand;
        do
        {
          comparand = imageSavedEventHandler;
          EventHandler<ImageSavedEventArgs> imageSavedEventArgs = (EventHandler<ImageSavedEventArgs>) Delegate.Combine(comparand, value);
          imageSavedEventHandler = Interlocked.CompareExchange<EventHandler<ImageSavedEventArgs>>(ref this.ImageSavedEvent, imageSavedEventArgs, comparand);
        }
        while (imageSavedEventHandler != comparand);
      }
      remove
      {
        EventHandler<ImageSavedEventArgs> imageSavedEventHandler = this.ImageSavedEvent;
        EventHandler<ImageSavedEventArgs> comparand;
        do
        {
          comparand = imageSavedEventHandler;
          EventHandler<ImageSavedEventArgs> imageSavedEventArgs = (EventHandler<ImageSavedEventArgs>) Delegate.Remove(comparand, value);
          imageSavedEventHandler = Interlocked.CompareExchange<EventHandler<ImageSavedEventArgs>>(ref this.ImageSavedEvent, imageSavedEventArgs, comparand);
        }
        while (imageSavedEventHandler != comparand);
      }
    }

    /// <summary>
    /// Turns the COM record array into NorvoMexemInformation objects. ITEM records become Files
    /// with the item's file path, COLLECTION records become Folders with the collection path, and
    /// any other type is skipped. Size and UniqueId come from the record itself for both kinds.
    /// Null or empty input gives an empty list, and the method never returns null.
    /// </summary>
    private IList<NorvoMexemInformation> StorageRecordList(Array ppRecords)
    {
      List<NorvoMexemInformation> norvoMexemInformationList = new List<NorvoMexemInformation>();
      try
      {
        if (ppRecords != null && ppRecords.Length > 0)
        {
          // The array is cast and copied before the loop starts. An element that is not an IRecord
          // therefore throws here and yields an empty list, while a failure inside the loop
          // returns the records converted so far.
          foreach (IRecord pRecord in Enumerable.ToList<IRecord>(Enumerable.Cast<IRecord>(ppRecords)))
          {
            NorvoMexemInformation itemInformation = new NorvoMexemInformation();
            if (pRecord.RecordType == RecordType.ITEM)
            {
              IItem ppItem;
              pRecord.GetItem(out ppItem);
              itemInformation.Name = ppItem.DisplayName;
              itemInformation.Path = ppItem.FilePath;
              itemInformation.Type = NorvoMexemType.File;
            }
            else
            {
              // Records that are neither ITEM nor COLLECTION are left out, so the list can be
              // shorter than the array.
              if (pRecord.RecordType != RecordType.COLLECTION)
                continue;
              ICollection ppCollection;
              pRecord.GetCollection(out ppCollection);
              itemInformation.Name = ppCollection.DisplayName;
              itemInformation.Path = ppCollection.CollectionPath;
              itemInformation.Type = NorvoMexemType.Folder;
            }
            itemInformation.Size = (long) pRecord.Size;
            itemInformation.UniqueId = pRecord.UniqueId;
            norvoMexemInformationList.Add(itemInformation);
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
      }
      return norvoMexemInformationList;
    }

    /// <summary>
    /// Handles AnyShare's list of records about to be sent. It converts the list and raises
    /// SendStatusChanged once with the whole list. The conversion runs even when nobody is
    /// subscribed.
    /// </summary>
    private void OnSend(Array ppRecords)
    {
      try
      {
        IList<NorvoMexemInformation> list = this.StorageRecordList(ppRecords);
        // Copying the field to a local means a concurrent unsubscribe cannot make it null between
        // the check and the call.
        EventHandler<ITransfersStatusChangedEventArgs> statusChangedEventHandler = this.SendStatusEvent;
        if (statusChangedEventHandler == null)
          return;
        ShareListTransfersStatusChangedEventArgs transfersEventArgs = new ShareListTransfersStatusChangedEventArgs(list);
        statusChangedEventHandler(this, transfersEventArgs);
      }
      catch (Exception ex)
      {
        Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
      }
    }

    /// <summary>
    /// Starts the metrics for one outgoing record. For an ITEM, path and size come from the item;
    /// for a COLLECTION, the size comes from the record. For any other type, path and size stay
    /// empty and 0, but the helpers are still started. The action-result helper gets total, and the
    /// four speed helpers get both size and total.
    /// </summary>
    private void OnSendStart(IRecord pRecord, ulong total)
    {
      try
      {
        string path = string.Empty;
        long num1 = 0L;
        if (pRecord.RecordType == RecordType.ITEM)
        {
          IItem ppItem;
          pRecord.GetItem(out ppItem);
          path = ppItem.FilePath;
          num1 = ppItem.FileSize;
        }
        else if (pRecord.RecordType == RecordType.COLLECTION)
        {
          ICollection ppCollection;
          pRecord.GetCollection(out ppCollection);
          path = ppCollection.CollectionPath;
          num1 = (long) pRecord.Size;
        }
        Logger.Log(string.Format("recordtype={0}, path={1}, size={2}, deviceName={3}", pRecord.RecordType.ToString(), path, num1, pRecord.DeviceName), LOGSEVERITY.DEBUG);
        // These fields hold one send at a time. A new start replaces whatever helpers are there,
        // whether or not they were stopped.
        string deviceModel = "pc_to_phone_android";
        this.ph_SendActionResult = new ParameterHelper(AnyShareAction.PC_TO_PHONE);
        this.ph_SpeedSendGeneralAP = new ParameterHelper(AnyShareAction.SEND_GENERAL_AP);
        this.ph_SpeedSendGeneralLAN = new ParameterHelper(AnyShareAction.SEND_GENERAL_LAN);
        this.ph_SpeedSendActualAP = new ParameterHelper(AnyShareAction.SEND_ACTUAL_AP);
        this.ph_SpeedSendActualLAN = new ParameterHelper(AnyShareAction.SEND_ACTUAL_LAN);
        this.ph_SendActionResult.Start(deviceModel, total, null);
        this.ph_SpeedSendGeneralAP.Start(deviceModel, num1, total);
        this.ph_SpeedSendGeneralLAN.Start(deviceModel, num1, total);
        this.ph_SpeedSendActualAP.Start(deviceModel, num1, total);
        this.ph_SpeedSendActualLAN.Start(deviceModel, num1, total);
      }
      catch (Exception ex)
      {
        Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
      }
    }

    /// <summary>
    /// Reports byte progress for one outgoing record through SendStatusChanged. completed is passed
    /// through unchanged. The total given to listeners is the item's file size or the collection
    /// record's size, not the callback's total argument. A null record or an unknown type returns
    /// without an event. The final flag stays false here; only OnSendResult sets it to true.
    /// </summary>
    private void OnSendProgress(IRecord pRecord, ulong total, ulong completed)
    {
      try
      {
        if (pRecord == null)
          return;
        string path = string.Empty;
        long num;
        if (pRecord.RecordType == RecordType.ITEM)
        {
          IItem ppItem;
          pRecord.GetItem(out ppItem);
          path = ppItem.FilePath;
          num = ppItem.FileSize;
        }
        else
        {
          if (pRecord.RecordType != RecordType.COLLECTION)
            return;
          ICollection ppCollection;
          pRecord.GetCollection(out ppCollection);
          path = ppCollection.CollectionPath;
          num = (long) pRecord.Size;
        }
        EventHandler<ITransfersStatusChangedEventArgs> statusChangedEventHandler = this.SendStatusEvent;
        if (statusChangedEventHandler == null)
          return;
        ShareDataTransfersStatusChangedEventArgs transfersEventArgs = new ShareDataTransfersStatusChangedEventArgs(path, pRecord.DeviceName, (long) completed, num, pRecord.UniqueId, false);
        statusChangedEventHandler(this, transfersEventArgs);
      }
      catch (Exception ex)
      {
        Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
      }
    }

    /// <summary>
    /// Closes one outgoing transfer. It stops and clears the five send helpers, then notifies
    /// listeners according to the record's Status. Success raises a final SendStatusChanged with
    /// completed equal to total. Failed routes on errorCode to exactly one of the cancel,
    /// not-enough-space or general exception events, and any other Status raises nothing.
    /// </summary>
    private void OnSendResult(IRecord pRecord, bool succeeded, int errorCode)
    {
      try
      {
        Logger.Log(string.Format("RecordStatus={0}, succeeded={1}, errorcode={2}", pRecord.Status.ToString(), succeeded.ToString(), errorCode.ToString()), LOGSEVERITY.DEBUG);
        string path = string.Empty;
        long num1 = 0L;
        long actionNum = 1;
        // reason is 0 on success and 1 on failure, and every helper's Stop receives it. It follows
        // the succeeded flag, whereas the event branch below follows pRecord.Status.
        int reason = succeeded ? 0 : 1;
        if (pRecord.RecordType == RecordType.ITEM)
        {
          IItem ppItem;
          pRecord.GetItem(out ppItem);
          path = ppItem.FilePath;
          num1 = ppItem.FileSize;
          actionNum = 1L;
        }
        else
        {
          // An unknown record type returns before any helper is stopped. The send helpers then
          // stay in place until the next OnSendStart replaces them.
          if (pRecord.RecordType != RecordType.COLLECTION)
            return;
          ICollection ppCollection;
          pRecord.GetCollection(out ppCollection);
          path = ppCollection.CollectionPath;
          num1 = (long) pRecord.Size;
          actionNum = ppCollection.ItemCount;
        }
        // Each helper is set to null right after Stop, so a repeated result for the same send
        // skips it. Only the action-result helper gets the item count: a failed collection with
        // ItemCount 5 gives Stop(1, 5), while the speed helpers get Stop(1, null).
        if (this.ph_SendActionResult != null)
        {
          this.ph_SendActionResult.Stop(reason, actionNum);
          this.ph_SendActionResult = null;
        }
        if (this.ph_SpeedSendGeneralAP != null)
        {
          this.ph_SpeedSendGeneralAP.Stop(reason, (object) null);
          this.ph_SpeedSendGeneralAP = null;
        }
        if (this.ph_SpeedSendGeneralLAN != null)
        {
          this.ph_SpeedSendGeneralLAN.Stop(reason, (object) null);
          this.ph_SpeedSendGeneralLAN = null;
        }
        if (this.ph_SpeedSendActualAP != null)
        {
          this.ph_SpeedSendActualAP.Stop(reason, (object) null);
          this.ph_SpeedSendActualAP = null;
        }
        if (this.ph_SpeedSendActualLAN != null)
        {
          this.ph_SpeedSendActualLAN.Stop(reason, (object) null);
          this.ph_SpeedSendActualLAN = null;
        }
        if (pRecord.Status == ShareStatus.Success)
        {
          Logger.Log(string.Format("Sent record {0} successfully and notify callback register.", pRecord.UniqueId), LOGSEVERITY.DEBUG);
          EventHandler<ITransfersStatusChangedEventArgs> statusChangedEventHandler = this.SendStatusEvent;
          // Completed and total are both num1, so listeners see the record as fully transferred.
          if (statusChangedEventHandler != null)
            statusChangedEventHandler(this, new ShareDataTransfersStatusChangedEventArgs(path, pRecord.DeviceName, num1, num1, pRecord.UniqueId, true));
          // This separate helper is started and stopped at once to count one finished send of num1
          // bytes. It does not depend on the fields above.
          ParameterHelper sentHelper = new ParameterHelper(AnyShareAction.PHONE_TO_PC);
          sentHelper.Start("pc_to_pad_android", num1, null);
          sentHelper.Stop(0, (object) null);
        }
        else if (pRecord.Status == ShareStatus.Failed)
        {
          Logger.Log(string.Format("Sent record {0} failed with errorcode {1}.", pRecord.UniqueId, errorCode.ToString()), LOGSEVERITY.DEBUG);
          // Example: a failed record with errorCode 8 raises only CancelTransferReceived, 7 raises
          // only NotEnoughSpaceReceived, and 3 raises only ShareExceptionReceived.
          if (errorCode == 8)
          {
            Logger.Log(string.Format("Sent record {0} was cancelled and notify callback register.", pRecord.UniqueId), LOGSEVERITY.DEBUG);
            EventHandler<CancelTransferReceivedEventArgs> receivedEventHandler = this.CancelTransferReceivedEvent;
            if (receivedEventHandler != null)
              receivedEventHandler(this, new CancelTransferReceivedEventArgs(pRecord.DeviceName, pRecord.DeviceId, path, pRecord.UniqueId));
          }
          else if (errorCode == 7)
          {
            Logger.Log(string.Format("Sent record {0} with NotEnoughSpace exceptions and notify callback register.", pRecord.UniqueId), LOGSEVERITY.DEBUG);
            EventHandler<NotEnoughSpaceReceivedEventArgs> receivedEventHandler = this.NotEnoughSpaceReceivedEvent;
            if (receivedEventHandler != null)
              receivedEventHandler(this, new NotEnoughSpaceReceivedEventArgs(pRecord.DeviceName, pRecord.DeviceId, path, pRecord.UniqueId));
          }
          else
          {
            Logger.Log(string.Format("Sent record {0} with exceptions and notify callback register.", pRecord.UniqueId), LOGSEVERITY.DEBUG);
            EventHandler<ShareExceptionReceivedEventArgs> receivedEventHandler = this.ShareExceptionReceivedEvent;
            if (receivedEventHandler != null)
              receivedEventHandler(this, new ShareExceptionReceivedEventArgs(pRecord.DeviceName, pRecord.DeviceId, path, pRecord.UniqueId, ShareTransferExceptionType.SendError));
          }
          // Every failure, cancellations included, is also counted with the code converted to its
          // AnyShareErrorCodes name. A code with no member in that enum is formatted as its
          // number.
          ParameterHelper errorHelper = new ParameterHelper(AnyShareAction.PHONE_TO_PC_ERROR);
          errorHelper.Start("pc_to_pad_android", null, null);
          errorHelper.Stop(1, ((AnyShareErrorCodes)errorCode).ToString());
        }
      }
      catch (Exception ex)
      {
        Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
      }
    }

    /// <summary>
    /// Handles the list of records announced for receiving. It raises ReceiveStatusChanged with the
    /// converted list, then creates and starts the five receive helpers. Unlike OnSend, null or
    /// empty input returns before any event is raised.
    /// </summary>
    private void OnReceive(Array ppRecords)
    {
      try
      {
        long num = 0;
        if (ppRecords == null || ppRecords.Length <= 0)
          return;
        // length is the number of records announced, counted before StorageRecordList drops
        // unknown types. It can therefore exceed the size of the list given to listeners.
        int length = ppRecords.Length;
        IList<NorvoMexemInformation> list = this.StorageRecordList(ppRecords);
        Logger.Log(string.Format("Receive record list and notify callback register."), LOGSEVERITY.DEBUG);
        EventHandler<ITransfersStatusChangedEventArgs> statusChangedEventHandler = this.ReceiveStatusEvent;
        if (statusChangedEventHandler != null)
        {
          ShareListTransfersStatusChangedEventArgs transfersEventArgs = new ShareListTransfersStatusChangedEventArgs(list);
          statusChangedEventHandler(this, transfersEventArgs);
        }
        // These fields hold one incoming batch. A new announcement replaces any helpers still
        // held, stopped or not.
        string deviceModel = "pc_to_phone_android";
        this.ph_ReceivedActionResult = new ParameterHelper(AnyShareAction.PC_TO_PHONE_CHECK);
        this.ph_SpeedReceivedGeneralAP = new ParameterHelper(AnyShareAction.REC_GENERAL_AP);
        this.ph_SpeedReceivedGeneralLAN = new ParameterHelper(AnyShareAction.REC_GENERAL_LAN);
        this.ph_SpeedReceivedActualAP = new ParameterHelper(AnyShareAction.REC_ACTUAL_AP);
        this.ph_SpeedReceivedActualLAN = new ParameterHelper(AnyShareAction.REC_ACTUAL_LAN);
        this.ph_ReceivedActionResult.Start(deviceModel, length, null);
        // The byte total for the speed helpers is summed over every record, whatever its type.
        // Example: three records of 100, 200 and 300 bytes start each speed helper with 600 and 3.
        List<IRecord> list1 = Enumerable.ToList<IRecord>(Enumerable.Cast<IRecord>(ppRecords));
        for (int index = 0; index < list1.Count; ++index)
          num += (long) list1[index].Size;
        this.ph_SpeedReceivedGeneralAP.Start(deviceModel, num, length);
        this.ph_SpeedReceivedGeneralLAN.Start(deviceModel, num, length);
        this.ph_SpeedReceivedActualAP.Start(deviceModel, num, length);
        this.ph_SpeedReceivedActualLAN.Start(deviceModel, num, length);
      }
      catch (Exception ex)
      {
        Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
      }
    }

    /// <summary>
    /// Reports incoming progress through ReceiveStatusChanged, passing the callback's total and
    /// completed straight through. Null records and unknown types return without an event. Errors
    /// here are logged with their own message rather than the generic one.
    /// </summary>
    private void OnReceiveProgress(IRecord pRecord, ulong total, ulong completed)
    {
      try
      {
        if (pRecord == null)
          return;
        string path = string.Empty;
        if (pRecord.RecordType == RecordType.ITEM)
        {
          IItem ppItem;
          pRecord.GetItem(out ppItem);
          path = ppItem.FilePath;
        }
        else
        {
          if (pRecord.RecordType != RecordType.COLLECTION)
            return;
          ICollection ppCollection;
          pRecord.GetCollection(out ppCollection);
          path = ppCollection.CollectionPath;
        }
        EventHandler<ITransfersStatusChangedEventArgs> statusChangedEventHandler = this.ReceiveStatusEvent;
        if (statusChangedEventHandler == null)
          return;
        ShareDataTransfersStatusChangedEventArgs transfersEventArgs = new ShareDataTransfersStatusChangedEventArgs(path, pRecord.DeviceName, (long) completed, (long) total, pRecord.UniqueId, false);
        statusChangedEventHandler(this, transfersEventArgs);
      }
      catch (Exception ex)
      {
        Logger.Log("Share IReceiveListener OnReceiveProgress Get Exception: " + ex.Message, LOGSEVERITY.ERROR);
      }
    }

    /// <summary>
    /// Closes one incoming record. It stops and clears the receive helpers, then raises a final or
    /// failure event by Status, in the same way as OnSendResult. After that it records one more
    /// PC_TO_PHONE_CHECK measurement for every result, whatever its Status. isThumbnail is only
    /// logged.
    /// </summary>
    private void OnReceiveResult(IRecord pRecord, bool succeeded, int errorCode, bool isThumbnail)
    {
      try
      {
        Logger.Log(string.Format("RecordStatus={0}, succeeded={1}, errorcode={2}, isThumbnail={3}", pRecord.Status.ToString(), succeeded.ToString(), errorCode.ToString(), isThumbnail.ToString()), LOGSEVERITY.DEBUG);
        string path = string.Empty;
        // actionNum is 1 for an item or the collection's ItemCount, and it goes only to the
        // action-result helper.
        int actionNum = 1;
        int reason = succeeded ? 0 : 1;
        if (pRecord.RecordType == RecordType.ITEM)
        {
          IItem ppItem;
          pRecord.GetItem(out ppItem);
          path = ppItem.FilePath;
          actionNum = 1;
        }
        else
        {
          // An unknown record type returns before the helpers are stopped and before the trailing
          // check measurement is made.
          if (pRecord.RecordType != RecordType.COLLECTION)
            return;
          ICollection ppCollection;
          pRecord.GetCollection(out ppCollection);
          path = ppCollection.CollectionPath;
          actionNum = ppCollection.ItemCount;
        }
        // The helpers belong to the whole batch started by OnReceive, but the first result of the
        // batch stops and clears them. Later results in the same batch find them null and skip
        // them.
        if (this.ph_ReceivedActionResult != null)
        {
          this.ph_ReceivedActionResult.Stop(reason, actionNum);
          this.ph_ReceivedActionResult = null;
        }
        if (this.ph_SpeedReceivedGeneralAP != null)
        {
          this.ph_SpeedReceivedGeneralAP.Stop(reason, (object) null);
          this.ph_SpeedReceivedGeneralAP = null;
        }
        if (this.ph_SpeedReceivedGeneralLAN != null)
        {
          this.ph_SpeedReceivedGeneralLAN.Stop(reason, (object) null);
          this.ph_SpeedReceivedGeneralLAN = null;
        }
        if (this.ph_SpeedReceivedActualAP != null)
        {
          this.ph_SpeedReceivedActualAP.Stop(reason, (object) null);
          this.ph_SpeedReceivedActualAP = null;
        }
        if (this.ph_SpeedReceivedActualLAN != null)
        {
          this.ph_SpeedReceivedActualLAN.Stop(reason, (object) null);
          this.ph_SpeedReceivedActualLAN = null;
        }
        if (pRecord.Status == ShareStatus.Success)
        {
          Logger.Log(string.Format("Received record {0} successfully and notify callback register.", pRecord.UniqueId), LOGSEVERITY.DEBUG);
          EventHandler<ITransfersStatusChangedEventArgs> statusChangedEventHandler = this.ReceiveStatusEvent;
          // Completed and total are both the record's size, so listeners see the record as fully
          // received.
          if (statusChangedEventHandler != null)
            statusChangedEventHandler(this, new ShareDataTransfersStatusChangedEventArgs(path, pRecord.DeviceName, (long)pRecord.Size, (long)pRecord.Size, pRecord.UniqueId, true));
          ParameterHelper receivedHelper = new ParameterHelper(AnyShareAction.PC_RECEIVE);
          receivedHelper.Start("pc_to_phone_android", (long)pRecord.Size, null);
          receivedHelper.Stop(0, (object) null);
        }
        else if (pRecord.Status == ShareStatus.Failed)
        {
          Logger.Log(string.Format("Sent record {0} failed with errorcode {1}.", pRecord.UniqueId, errorCode.ToString()), LOGSEVERITY.DEBUG);
          // Failure codes are routed the same way as for sends: 8 to CancelTransferReceived, 7 to
          // NotEnoughSpaceReceived, and anything else to ShareExceptionReceived.
          if (errorCode == 8)
          {
            Logger.Log(string.Format("Sent record {0} was cancelled and notify callback register.", pRecord.UniqueId), LOGSEVERITY.DEBUG);
            EventHandler<CancelTransferReceivedEventArgs> receivedEventHandler = this.CancelTransferReceivedEvent;
            if (receivedEventHandler != null)
              receivedEventHandler(this, new CancelTransferReceivedEventArgs(pRecord.DeviceName, pRecord.DeviceId, path, pRecord.UniqueId));
          }
          else if (errorCode == 7)
          {
            Logger.Log(string.Format("Sent record {0} with NotEnoughSpace exceptions and notify callback register.", pRecord.UniqueId), LOGSEVERITY.DEBUG);
            EventHandler<NotEnoughSpaceReceivedEventArgs> receivedEventHandler = this.NotEnoughSpaceReceivedEvent;
            if (receivedEventHandler != null)
              receivedEventHandler(this, new NotEnoughSpaceReceivedEventArgs(pRecord.DeviceName, pRecord.DeviceId, path, pRecord.UniqueId));
          }
          else
          {
            Logger.Log(string.Format("Sent record {0} with exceptions and notify callback register.", pRecord.UniqueId), LOGSEVERITY.DEBUG);
            EventHandler<ShareExceptionReceivedEventArgs> receivedEventHandler = this.ShareExceptionReceivedEvent;
            if (receivedEventHandler != null)
              receivedEventHandler(this, new ShareExceptionReceivedEventArgs(pRecord.DeviceName, pRecord.DeviceId, path, pRecord.UniqueId, ShareTransferExceptionType.SendError));
          }
          // Counted as a receive error under the code's AnyShareErrorCodes name, with reason 1.
          ParameterHelper errorHelper = new ParameterHelper(AnyShareAction.PC_RECEIVE_ERROR);
          errorHelper.Start("pc_to_phone_android", null, null);
          errorHelper.Stop(1, ((AnyShareErrorCodes)errorCode).ToString());
        }
        // This check measurement runs for every result that gets this far, unlike the
        // action-result helper above, which is cleared after the first result of a batch. Example:
        // a failed collection of 4 items starts it with 4 and stops it with 1.
        ParameterHelper parameterHelper = new ParameterHelper(AnyShareAction.PC_TO_PHONE_CHECK);
        int reason1 = succeeded ? 0 : 1;
        int actionNum1 = 1;
        string deviceModel = "pc_to_phone_android";
        // The collection is fetched a second time here because the earlier local is scoped to the
        // branch above.
        if (pRecord.RecordType == RecordType.COLLECTION)
        {
          ICollection ppCollection;
          pRecord.GetCollection(out ppCollection);
          actionNum1 = ppCollection.ItemCount;
        }
        parameterHelper.Start(deviceModel, actionNum1, null);
        parameterHelper.Stop(reason1, (object) null);
      }
      catch (Exception ex)
      {
        Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
      }
    }

    /// <summary>
    /// Forwards Controller's flag unchanged. With no subscribers the call is dropped.
    /// </summary>
    private void OnImageWindowShown(bool toShow)
    {
      if (this.ImageWindowShownEvent == null)
        return;
      this.ImageWindowShownEvent(toShow);
    }

    /// <summary>
    /// Forwards the path and rotation unchanged. With no subscribers the call is dropped.
    /// </summary>
    private void OnImageChanged(string imageFilePath, int rotate)
    {
      if (this.ImageChangedEvent == null)
        return;
      this.ImageChangedEvent(imageFilePath, rotate);
    }

    /// <summary>
    /// Controller always needs a value back through the out parameter. With no subscribers it gets
    /// 0; otherwise it gets what the subscribers write, and the last one invoked takes precedence.
    /// </summary>
    private void OnBrowserRequestReceived(out int responseValue)
    {
      if (this.BrowserRequestReceivedEvent != null)
      {
        this.BrowserRequestReceivedEvent(out responseValue);
      }
      else
      {
        int num = 0;
        responseValue = num;
      }
    }

    /// <summary>
    /// Re-raises Controller's ImageSaved with this instance as the sender. The arguments object is
    /// passed on as it is.
    /// </summary>
    private void OnImageSaved(object sender, ImageSavedEventArgs e)
    {
      EventHandler<ImageSavedEventArgs> imageSavedEventHandler = this.ImageSavedEvent;
      if (imageSavedEventHandler == null)
        return;
      imageSavedEventHandler(this, e);
    }
  }
}
