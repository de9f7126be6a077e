/*
 * Serializable notification record holding its kind, a title and a content text each with an
 * integer alignment, and a generation tick count.
 */
using System;

namespace pelreNo
{
    [Serializable]
    public class ConnectNoti
    {
        public enum NotiType
        {
            Noti,
            ConnectBan
        }
        public NotiType notiType;
        public string title;
        public int aligmentTitle;
        public string content;
        public int aligmentContent;
        public long generateTick;
    }
    
}
