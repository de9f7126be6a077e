using System;

namespace ShareDatas
{
    /// <summary>
    /// Kinds of message that the launcher and its apps send each other over the socket.
    /// </summary>
    public enum LauncherMsgType
    {
        Request,
        SelectMode
    }

    [Serializable]
    public class LauncherMsg
    {
        public LauncherMsgType Type;
        public string content;
    }
}
