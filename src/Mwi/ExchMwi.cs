/*
 * Holds one immutable voicemail waiting state for a user: the waiting flag plus unread and read
 * voicemail counts. TryParse builds it from the attributes of an XML document element, and
 * GetRfc3842MwiNotificationBody renders it as a message-summary body. Equality compares all four
 * values, which is how repeated identical states are recognised.
 */
using NLog;
using System;
using System.Xml;

namespace TorroVo.Mwi
{
    class ExchMwi
    {
        public const string MwiEventPackageName = "message-summary";
        public const string MwiContentTypeName = "application/simple-message-summary";

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly string _user;
        private readonly bool _messageWaiting;
        private readonly int _unreadVoiceMailCount;
        private readonly int _readVoiceMailCount;

        public string User { get { return _user; } }
        public bool MessageWaiting { get { return _messageWaiting; } }
        public int UnreadVoiceMailCount { get { return _unreadVoiceMailCount; } }
        public int ReadVoiceMailCount { get { return _readVoiceMailCount; } }

        /// <summary>
        /// Private, so instances come only from TryParse, which has already checked both arguments.
        /// </summary>
        private ExchMwi(string user, bool messageWaiting, int unreadVoiceMailCount, int readVoiceMailCount)
        {
            if (string.IsNullOrEmpty(user))
            {
                throw new ArgumentException("user");
            }

            _user = user;
            _messageWaiting = messageWaiting;
            _unreadVoiceMailCount = unreadVoiceMailCount;
            _readVoiceMailCount = readVoiceMailCount;
        }

        /// <summary>
        /// Empty arguments throw, and XML that does not parse makes LoadXml throw; only a missing
        /// or unparsable attribute returns false with exchMwi left null.
        /// </summary>
        public static bool TryParse(string mwiXml, string user, out ExchMwi exchMwi)
        {
            if (string.IsNullOrEmpty(mwiXml))
            {
                throw new ArgumentException("mwiXml");
            }
            if (string.IsNullOrEmpty(user))
            {
                throw new ArgumentException("user");
            }

            exchMwi = null;
            var doc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the input are not
            // fetched.
            doc.XmlResolver = null;
            doc.LoadXml(mwiXml);
            var docEl = doc.DocumentElement;

            if (docEl == null || docEl.Attributes == null)
            {
                log.Error("Can't find mwi DocumentElement or attributes");
                return false;
            }

            var mwiAttr = docEl.Attributes["messageWaiting"];
            bool mw;
            // bool.TryParse accepts "true" or "false" in any letter case, so a value such as "yes"
            // fails here.
            if (mwiAttr == null || string.IsNullOrEmpty(mwiAttr.Value) || !bool.TryParse(mwiAttr.Value, out mw))
            {
                log.Error("error getting messageWaiting value");
                return false;
            }

            mwiAttr = docEl.Attributes["unreadVoiceMailCount"];
            int unreadVoiceMailCount;
            // Any value int.TryParse accepts is kept as is, with no further range check.
            if (mwiAttr == null || string.IsNullOrEmpty(mwiAttr.Value) || !int.TryParse(mwiAttr.Value, out unreadVoiceMailCount))
            {
                log.Error("error getting unreadVoiceMailCount value");
                return false;
            }

            mwiAttr = docEl.Attributes["readVoiceMailCount"];
            int readVoiceMailCount;
            if (mwiAttr == null || string.IsNullOrEmpty(mwiAttr.Value) || !int.TryParse(mwiAttr.Value, out readVoiceMailCount))
            {
                log.Error("error getting readVoiceMailCount value");
                return false;
            }

            exchMwi = new ExchMwi(user, mw, unreadVoiceMailCount, readVoiceMailCount);
            return true;
        }

        /// <summary>
        /// The counts are written as unread/read, and the parenthesised pair is always zeros. For
        /// example, waiting true, 2 unread and 5 read with account "sip:user@host" gives
        /// "Messages-Waiting: yes", "Message-Account: sip:user@host" and "Voice-Message: 2/5
        /// (0/0)", each line ending in CRLF, followed by a closing blank line.
        /// </summary>
        public string GetRfc3842MwiNotificationBody(string accountName)
        {
            if (string.IsNullOrEmpty(accountName))
            {
                throw new ArgumentException("accountName");
            }

            return $"Messages-Waiting: {(_messageWaiting ? "yes" : "no")}\r\n" +
                      $"Message-Account: {accountName}\r\n" +
                      $"Voice-Message: {_unreadVoiceMailCount}/{_readVoiceMailCount} (0/0)\r\n\r\n";
        }

        public override string ToString()
        {
            return $"'{_user}' messageWaiting: {_messageWaiting}, unreadVoiceMailCount: {_unreadVoiceMailCount}, readVoiceMailCount: {_readVoiceMailCount}";
        }

        public override bool Equals(object obj)
        {
            var other = obj as ExchMwi;
            if (other == null)
            {
                return false;
            }

            // Passes the work to the overloaded == operator, so Equals and == always agree.
            return other == this;
        }

        public override int GetHashCode()
        {
            // XOR of the four field hashes, consistent with == because equal field values give
            // equal hashes.
            return _user.GetHashCode() ^ _messageWaiting.GetHashCode() ^ _unreadVoiceMailCount.GetHashCode() ^ _readVoiceMailCount.GetHashCode();
        }

        public static bool operator ==(ExchMwi x, ExchMwi y)
        {
            // Same reference, including both null, is equal before any field is read.
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (((object)x == null) || ((object)y == null))
            {
                return false;
            }

            return x._user == y._user && x._messageWaiting == y._messageWaiting && x._unreadVoiceMailCount == y._unreadVoiceMailCount && x._readVoiceMailCount == y._readVoiceMailCount; 
        }

        public static bool operator !=(ExchMwi x, ExchMwi y)
        {
            return !(x == y);
        }
    }
}
