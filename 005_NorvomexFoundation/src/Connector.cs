/*
 * Drives peer connections in two layers: a discovery-level link handled by the nested listener,
 * and the AnyShare data channel opened on top of it. One process-wide instance, created in the
 * static constructor, subscribes to AnyShare and to the listener, and the listener forwards
 * discovery callbacks into OnConnect, OnDisconnect, OnPreConnect and OnPeerConnected. Connect only
 * starts the discovery link. The later OnConnect callback with a remote IP opens the AnyShare
 * channel and marks the peer as connected. That shared flag decides whether a discovery disconnect
 * is reported through DisconnectReceived, and the disconnect and software-exception handlers clear
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norvomex.Share.Adapter;
using Norvomex.Common.Data;
using Norvomex.Common.Log;
using System.Threading;
using System.Runtime.InteropServices;
using Norvomex.Common.Type;
using EasyPlusDiscoveryComLib;
using Norvomex.Discovery.Adapter;
using Norvomex.Common;
using WrappedReaper;

namespace Norvomex.Foundation
{
    public class Connector : IConnector
    {
        /// <summary>
        /// Single shared instance. The parameterless constructor has no access modifier and is
        /// therefore private, so callers reach the connector only through this property.
        /// </summary>
        public static Connector Current { get; private set; }
        private EPDeviceConnectListener _EPDeviceConnectListener;
        /// <summary>
        /// Set once OnConnect has started the AnyShare channel, and cleared by disconnects and
        /// software exceptions. It gates DisconnectReceived so that repeated disconnect callbacks
        /// for one connection raise the event only once.
        /// </summary>
        private bool _isConnectedToPeer = false;
        /// <summary>
        /// Used as a Start/Stop pair around a connect attempt: Connect calls Start with the device
        /// model, and OnConnect calls Stop with the resulting error code.
        /// </summary>
        private ParameterHelper paramHelper;
        /// <summary>
        /// Defaults to false, so AnyShare state changes are dropped until setRegister(true) is
        /// called.
        /// </summary>
        private bool _isRegister;

        public event EventHandler<DisconnectReceivedEventArgs> DisconnectReceived;

        public event EventHandler<ConnectionStatesChangedEventArgs> ConnectionStatesChanged;

        public event EventHandler<ConnectionExceptionReceivedEventArgs> ConnectionExceptionReceived;

        public event EventHandler<PreConnectingEventArgs> PreConnecting;


        static Connector()
        {
            Current = new Connector();
        }

        Connector()
        {
            // Failures are logged and swallowed so the static constructor never throws. Any field
            // assigned after the failing step stays null.
            try
            {
               //获取连接通道对象
				AnyShare anyshare = AnyShare.Current;
				anyshare.ConnectionStatesChanged += new EventHandler<ConnectionStatesChangedEventArgs>(userManagerImp_ConnectionStatesChanged);
				anyshare.SoftwareConnectionExceptionReceived += new EventHandler<ConnectionExceptionReceivedEventArgs>(userChannelImp_SoftwareConnectionExceptionReceived);

                //获取连接管理对象
                _EPDeviceConnectListener = new EPDeviceConnectListener();
                _EPDeviceConnectListener.Connect += new Action<int, ConnectionInfoCom>(OnConnect);
                _EPDeviceConnectListener.Disconnect += new Action<int, string>(OnDisconnect);
                _EPDeviceConnectListener.PreConnect += new Func<bool>(OnPreConnect);
                paramHelper = new ParameterHelper(AnyShareAction.Connect);
				_EPDeviceConnectListener.PeerConnected += new Action<ConnectionInfoCom>(OnPeerConnected);
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Got exception - {0}", ex.Message), Common.Log.LOGSEVERITY.ERROR);
            }
        }

        //主动连接其他NorvoMex用户设备
        public void Connect(DeviceInfo device)
        {
            // Start runs before the request because each OnConnect call ends with
            // paramHelper.Stop, including the synthesized failure call from ConnectToEPDevice.
            paramHelper.Start(device.DeviceModel);
            // Returns before the link exists. The outcome arrives later through the listener's
            // OnConnect callback.
            _EPDeviceConnectListener.ConnectToEPDevice(device);
        }

        //断开和NorvoMex用户设备的连接
        public void Disconnect(DeviceInfo device,bool isReceive=false)
        {
            try
            {
                Logger.Log(string.Format("Connector.Disconnect(DeviceInfo device) to disconnect from {0}", device.DeviceID), LOGSEVERITY.INFO);
                //离开连接通道
                AnyShare.Current.DisconnectAsync(device.DeviceID);
                // When isReceive is true, only the AnyShare channel is left and the discovery link
                // is not torn down from this side.
                if(!isReceive)
                {
                    _EPDeviceConnectListener.DisconnectFromEPDevice(device);
                }
                // With the flag cleared, a later OnDisconnect callback for this link only logs and
                // raises no DisconnectReceived.
                _isConnectedToPeer = false;
            }
            catch(Exception ex)
            {
                Logger.Log(string.Format("Got exception - {0}", ex.Message), Common.Log.LOGSEVERITY.ERROR);
            }
        }

        //响应用户设备的连接通道请求，这里必须发送响应才能继续后面的操作
        public void Accept(DeviceInfo device)
        {
            try
            {
                Logger.Log(string.Format("Connector.Accept(DeviceInfo device) to accept device {0}", device.Name), LOGSEVERITY.INFO);
                // Exceptions while starting the asynchronous accept are logged and not rethrown,
                // so the caller gets no failure signal from this method.
                AnyShare.Current.AcceptAsync(device.DeviceID);
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Got exception - {0}", ex.Message), Common.Log.LOGSEVERITY.ERROR);
            }
        }

        public void Reject(DeviceInfo device)
        {
            try
            {
                Logger.Log(string.Format("Connector.Reject(DeviceInfo device) to reject device {0}", device.Name), LOGSEVERITY.INFO);
                AnyShare.Current.RejectAsync(device.DeviceID);
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Got exception - {0}", ex.Message), Common.Log.LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// Cancelling uses the full Disconnect path: it leaves the AnyShare channel, closes the
        /// discovery link and clears the peer flag.
        /// </summary>
        public void CancelConnect(DeviceInfo device)
        {
            Disconnect(device);
        }

        /// <summary>
        /// Callback for the result of a discovery-level connect. Success needs both EP_OK and a
        /// non-empty remote IP; only then is discovery stopped, the connect type chosen from the
        /// discovery type, and the AnyShare channel opened from localIP to remoteIP. Any other
        /// error code is forwarded to ConnectionExceptionReceived with state Failure.
        /// </summary>
        public void OnConnect(int errorCode, ConnectionInfoCom connectionInfo)
        {
            try
            {
                if (errorCode == (int)EPDiscoveryEnumCode.EP_OK)
                {
                    Logger.Log(string.Format("Connect to EPDevice successfully and now setup socket, localIP={0}, remoteIP={1}, ConnectType={2}", connectionInfo.localIP, connectionInfo.remoteIP,connectionInfo.discoveryType), LOGSEVERITY.INFO);
                    if (!string.IsNullOrEmpty(connectionInfo.remoteIP))
                    {
                        // Discovery is stopped before the channel is opened, and nothing in this
                        // class starts it again.
                        DeviceDiscoveryCreator.DeviceDiscovery.Stop();
                        SetConnectType(connectionInfo);
                        AnyShare.Current.ConnectAsync(connectionInfo.localIP, connectionInfo.remoteIP);
                        // The flag is set as soon as the asynchronous connect has been started,
                        // not when it completes, so OnDisconnect can report a drop while the
                        // channel is still being set up.
                        _isConnectedToPeer = true;
                    }
                    else
                    {
                        // A success without a remote IP is only logged: no event fires and the
                        // peer flag keeps its previous value.
                        Logger.Log("serverIP is null or empty", LOGSEVERITY.INFO);
                    }
                }
                else
                {
                    Logger.Log(string.Format("connect failed with errorcode={0}, localIP={1}, remoteIP={2}",errorCode.ToString(),connectionInfo.localIP,connectionInfo.remoteIP), LOGSEVERITY.INFO);
					if (this.ConnectionExceptionReceived != null)
					{
						this.ConnectionExceptionReceived(this, new ConnectionExceptionReceivedEventArgs(errorCode, ConnectionStatesType.Failure));
					}
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Got exception - {0}", ex.Message), Common.Log.LOGSEVERITY.ERROR);
            }
            // Placed outside the try so that Stop runs for every callback, including failure codes
            // and exceptions thrown above.
            paramHelper.Stop(errorCode);
        }

        /// <summary>
        /// Unlike SetConnectType, this always selects Soft and ignores the discovery type in obj.
        /// </summary>
        private void OnPeerConnected(ConnectionInfoCom obj)
        {
            try
            {
                AnyShare.Current.SetConnectType(ConnectType.Soft);
                Logger.Log("Set connecttype = softip", LOGSEVERITY.INFO);
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Got exception - {0}", ex.Message), Common.Log.LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// Raises DisconnectReceived only while the peer flag is set, then clears the flag. A
        /// second callback for the same link, or one that follows a local Disconnect, is only
        /// logged.
        /// </summary>
        public void OnDisconnect(int errorCode, string DeviceID)
        {
           
            try
            {
                Logger.Log(string.Format("Got errorCode - {0}", errorCode.ToString()), LOGSEVERITY.INFO);
                if (_isConnectedToPeer)
                {
                    Logger.Log(string.Format("Got disconnect notify from EP and notify event register..."), LOGSEVERITY.INFO);
                    if (this.DisconnectReceived != null)
                    {
                        this.DisconnectReceived(this, new DisconnectReceivedEventArgs());
                    }
                    _isConnectedToPeer = false;
                }
            }
            catch(Exception ex)
            {
                Logger.Log(string.Format("Got exception - {0}", ex.Message), LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// Decides whether an incoming discovery connect is accepted. With no subscribers the
        /// answer is false, which the listener turns into REASON_REMOTE_REJECT. All subscribers
        /// share one PreConnectingEventArgs, so with several handlers the Result set by the last
        /// one wins.
        /// </summary>
        public bool OnPreConnect()
        {
            bool ret = false;
            var handler = PreConnecting;
            if (handler != null)
            {
                PreConnectingEventArgs arg = new PreConnectingEventArgs();
                handler(this, arg);
                ret = arg.Result;
            }
            return ret;
        }

        public void setRegister(bool bRegister)
        {
            _isRegister = bRegister;
        }


        /// <summary>
        /// Forwards AnyShare state changes with the original arguments but with this connector as
        /// sender, and only after setRegister(true).
        /// </summary>
        void userManagerImp_ConnectionStatesChanged(object sender, ConnectionStatesChangedEventArgs e)
        {
			var handler = this.ConnectionStatesChanged;
            if (_isRegister && handler != null)
            {
				handler(this, e);
            }
        }

        /// <summary>
        /// Clearing the flag first means that a discovery disconnect following a software exception
        /// is not reported a second time through DisconnectReceived.
        /// </summary>
        void userChannelImp_SoftwareConnectionExceptionReceived(object sender, ConnectionExceptionReceivedEventArgs e)
        {
            _isConnectedToPeer = false;
            var handler = this.ConnectionExceptionReceived;
			if (handler != null)
			{
				handler(this, e);
			}
        }

        /// <summary>
        /// Hotspot links map to Soft and UDP links map to SIP. Any other discovery type leaves the
        /// current AnyShare connect type unchanged.
        /// </summary>
        private void SetConnectType(ConnectionInfoCom connectionInfo)
        {
            if (connectionInfo.discoveryType == EPDiscoveryType.DT_WIFI_HOTSPOT)
            {
                AnyShare.Current.SetConnectType(Common.Type.ConnectType.Soft);
            }
            else if(connectionInfo.discoveryType == EPDiscoveryType.DT_UDP)
            {
                AnyShare.Current.SetConnectType(Common.Type.ConnectType.SIP);
            }
        }

        /// <summary>
        /// Adapter that implements the discovery COM listener interface and turns its ref-parameter
        /// callbacks into plain delegates for Connector. It registers itself with the discovery
        /// connector on construction, and each of its four events is stored in a private delegate
        /// field with lock-free accessors.
        /// </summary>
        private class EPDeviceConnectListener : IEPDeviceConnectListenerCom
        {
			private Action<int, ConnectionInfoCom>   _Connect;
			private Action<int, string> _Disconnect;
			private Func<bool> _PreConnect;
			private Action<ConnectionInfoCom> _PeerConnected;
            private EPDeviceConnectorCom _EPDeviceConnecter;

            public EPDeviceConnectListener()
            {
                try
                {
                    // If no connector is returned, the listener stays unregistered and
                    // _EPDeviceConnecter is null. ConnectToEPDevice then fails into its catch and
                    // reports the failure through OnConnect.
                    _EPDeviceConnecter = EPBaseDiscoveryCreator.EPBaseDiscovery.GetConnector();
                    if (_EPDeviceConnecter != null)
                    {
                        _EPDeviceConnecter.RegisterConnectListener(this);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("Got exception - {0}", ex.Message), Common.Log.LOGSEVERITY.ERROR);
                }
            }

			public event Action<int, ConnectionInfoCom> Connect
			{
                // Lock-free add: read the current delegate, build a combined one, and publish it
                // with CompareExchange only if the field still holds what was read; otherwise
                // retry with the newer value. For example, if two threads add handlers A and B at
                // once, one exchange fails. That thread loops and combines onto the list that
                // already holds the other handler, so both subscriptions survive.
                add
                {
                    Action<int, ConnectionInfoCom> commonAction;
                    Action<int, ConnectionInfoCom> originalAction = _Connect;
                    do
                    {
                        commonAction = originalAction;
                        Action<int, ConnectionInfoCom> newAction = (Action<int, ConnectionInfoCom>)Delegate.Combine(commonAction, value);
                        originalAction = Interlocked.CompareExchange(ref _Connect, newAction, commonAction);
                    }
                    while (originalAction != commonAction);
                }
                // Same retry loop using Delegate.Remove. Removing a handler that is not subscribed
                // produces the same delegate, so the first exchange succeeds and nothing changes.
                remove
                {

                    Action<int, ConnectionInfoCom> commonAction;
                    Action<int, ConnectionInfoCom> originalAction = _Connect;
                    do
                    {
                        commonAction = originalAction;
                        Action<int, ConnectionInfoCom> newAction = (Action<int, ConnectionInfoCom>)Delegate.Remove(commonAction, value);
                        originalAction = Interlocked.CompareExchange(ref _Connect, newAction, commonAction);
                    }
                    while (originalAction != commonAction);
                }
			}
			
			/// <summary>
			/// Same compare-and-swap add and remove as Connect, applied to the disconnect callback
			/// field.
			/// </summary>
			public event Action<int, string> Disconnect
			{
                add
                {
                    Action<int, string> commonAction;
                    Action<int, string> originalAction = _Disconnect;
                    do
                    {
                        commonAction = originalAction;
                        Action<int, string> newAction = (Action<int, string>)Delegate.Combine(commonAction, value);
                        originalAction = Interlocked.CompareExchange(ref _Disconnect, newAction, commonAction);
                    }
                    while (originalAction != commonAction);
                }
                remove
                {

                    Action<int, string> commonAction;
                    Action<int, string> originalAction = _Disconnect;
                    do
                    {
                        commonAction = originalAction;
                        Action<int, string> newAction = (Action<int, string>)Delegate.Remove(commonAction, value);
                        originalAction = Interlocked.CompareExchange(ref _Disconnect, newAction, commonAction);
                    }
                    while (originalAction != commonAction);
                }
			}

			/// <summary>
			/// Same compare-and-swap accessors, for the pre-connect query whose result decides
			/// acceptance.
			/// </summary>
			public event Func<bool> PreConnect
			{
                add
                {
                    Func<bool> commonAction;
                    Func<bool> originalAction = _PreConnect;
                    do
                    {
                        commonAction = originalAction;
                        Func<bool> newAction = (Func<bool>)Delegate.Combine(commonAction, value);
                        originalAction = Interlocked.CompareExchange(ref _PreConnect, newAction, commonAction);
                    }
                    while (originalAction != commonAction);
                }
                remove
                {

                    Func<bool> commonAction;
                    Func<bool> originalAction = _PreConnect;
                    do
                    {
                        commonAction = originalAction;
                        Func<bool> newAction = (Func<bool>)Delegate.Remove(commonAction, value);
                        originalAction = Interlocked.CompareExchange(ref _PreConnect, newAction, commonAction);
                    }
                    while (originalAction != commonAction);
                }
			}

			/// <summary>
			/// Same compare-and-swap accessors, for the peer-connected callback field.
			/// </summary>
			public event Action<ConnectionInfoCom> PeerConnected
			{
                add
                {
                    Action<ConnectionInfoCom> commonAction;
                    Action<ConnectionInfoCom> originalAction = _PeerConnected;
                    do
                    {
                        commonAction = originalAction;
                        Action<ConnectionInfoCom> newAction = (Action<ConnectionInfoCom>)Delegate.Combine(commonAction, value);
                        originalAction = Interlocked.CompareExchange(ref _PeerConnected, newAction, commonAction);
                    }
                    while (originalAction != commonAction);
                }
                remove
                {

                    Action<ConnectionInfoCom> commonAction;
                    Action<ConnectionInfoCom> originalAction = _PeerConnected;
                    do
                    {
                        commonAction = originalAction;
                        Action<ConnectionInfoCom> newAction = (Action<ConnectionInfoCom>)Delegate.Remove(commonAction, value);
                        originalAction = Interlocked.CompareExchange(ref _PeerConnected, newAction, commonAction);
                    }
                    while (originalAction != commonAction);
                }
			}

            /// <summary>
            /// Answers the discovery layer's pre-connect query. status is EP_OK only when the
            /// invoked handlers return true; otherwise, including when nobody subscribed, it is
            /// REASON_REMOTE_REJECT. With several subscribers, Invoke returns the last handler's
            /// result.
            /// </summary>
            public void OnPreConnect(ref PreConnectionInfoCom preConnectInfo, out EPDiscoveryEnumCode status)
			{
                bool ret = false;
                var handler = _PreConnect;
                if (handler != null)
                {
                    ret = handler.Invoke();
                }
                status = ret ? EPDiscoveryEnumCode.EP_OK : EPDiscoveryEnumCode.REASON_REMOTE_REJECT;

			}
			public void OnConnect(int errorCode, ref ConnectionInfoCom connectionInfo)
			{
				// The field is copied to a local so a concurrent remove cannot null it between the
				// check and the call. The other callbacks use the same pattern.
				var onConnect = _Connect;
				if (onConnect != null) onConnect(errorCode, connectionInfo);
			}
			public void OnDisconnect(int errorCode, string DeviceID)
			{
				var onDisconnect = _Disconnect;
				if (onDisconnect != null) onDisconnect(errorCode, DeviceID);
			}
			public void OnPeerConnected(ref ConnectionInfoCom connectionInfo)
			{
				var onPeerConnected = _PeerConnected;
				if (onPeerConnected != null) onPeerConnected(connectionInfo);
			}
			public void OnPeerDisconnected(ref ConnectionInfoCom connectionInfo)
			{

			}

            //触发函数;用于发起设备连通请求;这个函数内部会触发回调，到回调的OnConnect函数
            public void ConnectToEPDevice(DeviceInfo device)
            {
                try
                {
                    Logger.Log(string.Format("EPDeviceConnectListener.ConnectToEPDevice(DeviceInfo device) to connect deviceName={0},SSID={1}", device.Name, device.SSID), LOGSEVERITY.INFO);
                    // Connects by the device's SSID, and the result comes back later through
                    // OnConnect.
                    _EPDeviceConnecter.Connect(device.SSID);
                }
                catch(Exception ex)
                {
                    Logger.Log(string.Format("Got exception - {0}", ex.Message), Common.Log.LOGSEVERITY.ERROR);
                    // On failure, an empty connection info and the exception's HRESULT are fed
                    // into OnConnect. Connector therefore handles this through the same callback
                    // as a discovery-reported result, and paramHelper.Stop still runs.
                    ConnectionInfoCom connectionInfo = new ConnectionInfoCom();
                    OnConnect(Marshal.GetHRForException(ex), ref connectionInfo);
                }
            }

            //触发函数;用于断开设备连通
            public void DisconnectFromEPDevice(DeviceInfo device)
            {
                try
                {
                    Logger.Log(string.Format("EPDeviceConnectListener.DisconnectFromEPDevice(DeviceInfo device) to disconnect from deviceName={0},SSID={1}", device.Name, device.SSID), LOGSEVERITY.INFO);
                    // Unlike the connect path, a failure here is only logged and no callback is
                    // synthesized.
                    _EPDeviceConnecter.Disconnect(device.SSID);
                }
                catch(Exception ex)
                {
                    Logger.Log(string.Format("Got exception - {0}", ex.Message), Common.Log.LOGSEVERITY.ERROR);
                }
            }
        }
    }
}
