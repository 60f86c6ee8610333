// Stand-in for the WrappedReaper library (the vendor's action tracker and image-viewer controller
// of the second-generation client), which is not available. Only the members Foundation calls: the
// tracker records nothing and the controller never raises its events.
using System;
using System.Collections.Generic;
using Norvomex.Share.Adapter;

namespace WrappedReaper
{
    public enum AnyShareAction
    {
        Connect,
        DiscoverDeviceAction,
        IPCInitAction,
        PC_RECEIVE,
        PC_RECEIVE_ERROR,
        PC_TO_PHONE,
        PC_TO_PHONE_CHECK,
        PHONE_TO_PC,
        PHONE_TO_PC_ERROR,
        REC_ACTUAL_AP,
        REC_ACTUAL_LAN,
        REC_GENERAL_AP,
        REC_GENERAL_LAN,
        SEND_ACTUAL_AP,
        SEND_ACTUAL_LAN,
        SEND_GENERAL_AP,
        SEND_GENERAL_LAN,
        SoftwareConnect,
        SyncFolder
    }

    public class ParameterHelper
    {
        public ParameterHelper(AnyShareAction action)
        {
            Action = action;
        }

        public AnyShareAction Action { get; private set; }

        public void Start(params object[] parameters)
        {
        }

        public void Stop(int reason, params object[] parameters)
        {
        }
    }

    public class Controller
    {
        private static readonly Controller current = new Controller();

        public static Controller Current
        {
            get { return current; }
        }

        public event ImageChangedEventHandler ImageChanged;

        public event ImageWindowShownEventHandler ImageWindowShown;

        public event BrowserRequestReceivedEventHandler BrowserRequestReceived;

        public event EventHandler<ImageSavedEventArgs> ImageSaved;

        public ShareControlType ControlType { get; set; }

        public void Prepare()
        {
        }

        public void SetLangString(IDictionary<string, string> langStrings)
        {
        }
    }
}
