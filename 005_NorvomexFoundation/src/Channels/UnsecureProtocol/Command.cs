namespace Norvomex.Foundation.Channels.UnsecureProtocol
{
    /// <summary>
    /// The "command" number of a control message. Below 50 are the slide and photo show commands
    /// (the slide ones have the values of PPTControlCommand); from 50 on the remote-view permission.
    /// </summary>
    internal enum Command
    {
        PLAY = 0,
        PAUSE = 2,
        ESCAPE = 4,
        NEXT = 5,
        PREVIOUS = 6,
        REQUEST_PERMIT = 50,
        RESPOND_PERMIT = 51
    }

    /// <summary>
    /// The "status" of a presence message, sent by name: SEND from the side that connects or
    /// broadcasts, RECEIVE from the side that accepts or answers.
    /// </summary>
    public enum PresenceStatus
    {
        SEND,
        RECEIVE
    }
}
