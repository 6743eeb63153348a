/*
 * Holds incoming heart and heart-request messages fetched as Facebook app requests, keyed by
 * request id, with each message's read flag kept in PlayerPrefs. FetchMessages asks the service
 * for app requests when logged in, and HandleReceivedAppRequests parses the reply. That parser
 * adds only well-formed messages of a known type and skips senders still inside a recent-heart
 * window. Queries filter the stored values lazily. MarkMessageAsRead persists the flag, and
 * DeleteMessage removes a message locally and through the service; otherwise stored messages stay
 * across fetches.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class Inbox
    {
        public class InboxMessage
        {
            public string id { get; set; }
            public MessageType messageType { get; set; }
            public string senderId { get; set; }
            public string senderName { get; set; }
            public bool isRead { get; set; }
        }

        public enum MessageType
        {
            heart = 0,
            heartRequest = 1
        }

        /// <summary>
        /// Prefix for the PlayerPrefs key; a message with id "42" is stored under this prefix
        /// followed by "42".
        /// </summary>
        private const string isReadKey = "Inbox_isRead_";

        private FbService m_facebookService;
        private Dictionary<string, InboxMessage> m_messages;

        public int messageCount
        {
            get
            {
                return m_messages.Count;
            }
        }

        public Inbox(FbService facebookService)
        {
            m_facebookService = facebookService;
            m_messages = new Dictionary<string, InboxMessage>();
        }

        public void FetchMessages(Action callback = null)
        {
            // When logged out, the callback runs at once and the stored messages stay unchanged.
            if (m_facebookService.IsLoggedIn)
            {
                FacebookDelegate<IGraphResult> handleMessagesReceived = result =>
                {
                    HandleReceivedAppRequests(result, callback);
                };
                m_facebookService.GetAppRequests(handleMessagesReceived);
            }
            else if (callback != null)
            {
                callback();
            }
        }

        public IEnumerable<InboxMessage> GetMessages()
        {
            return m_messages.Values;
        }

        /// <summary>
        /// Iterator method: filtering happens while the caller enumerates over the live dictionary,
        /// so calling DeleteMessage during that enumeration throws.
        /// </summary>
        public IEnumerable<InboxMessage> GetMessagesByType(MessageType messageType)
        {
            Dictionary<string, InboxMessage>.ValueCollection messages = m_messages.Values;

            foreach (InboxMessage message in messages)
            {
                if (message.messageType == messageType)
                {
                    yield return message;
                }
            }
        }

        public IEnumerable<InboxMessage> GetUnreadMessages()
        {
            Dictionary<string, InboxMessage>.ValueCollection messages = m_messages.Values;

            foreach (InboxMessage message in messages)
            {
                if (!message.isRead)
                {
                    yield return message;
                }
            }
        }

        public void MarkMessageAsRead(string id)
        {
            InboxMessage foundMessage;

            // Unknown ids are ignored and nothing is written.
            if (m_messages.TryGetValue(id, out foundMessage))
            {
                foundMessage.isRead = true;
                string key = string.Format("{0}{1}", isReadKey, id);
                // Stored as 1 so HandleReceivedAppRequests can restore the flag on a later fetch.
                PlayerPrefs.SetInt(key, 1);
            }
        }

        public void DeleteMessage(string id)
        {
            if (m_messages.ContainsKey(id))
            {
                m_messages.Remove(id);
                // Only ids present locally are passed on to the service.
                m_facebookService.DeleteMessageId(id);
            }
        }

        private void HandleReceivedAppRequests(IGraphResult result, Action callback)
        {
            object data = null;

            if (!result.ResultDictionary.TryGetValue("data", out data))
            {
                return;
            }

            List<object> dataMessages = data as System.Collections.Generic.List<object>;
            if (dataMessages == null)// In case Facebook changes there api (again) we should be null proof
                return;

            for (int x = 0; x < dataMessages.Count; x++)
            {
                // Entries that are not maps, lack a sender with name and id, lack an id or
                // message, or carry an unrecognised "data" type are skipped without stopping the
                // loop.
                Dictionary<string, object> nextMapInToMessage = dataMessages[x] as Dictionary<string, object>;
                if (nextMapInToMessage == null)
                    continue;

                //Fetch from
                object from = null;
                if(!nextMapInToMessage.TryGetValue ("from", out from))
                    continue;

                //Fetch from objects
                Dictionary<string, object> fromData = from as Dictionary<string, object>;
                if(fromData == null)
                    continue;
                if (!(fromData.ContainsKey ("name") && fromData.ContainsKey ("id")))
                    continue;

                // check that the message data contains all the basic requirements for a message
                if (!(nextMapInToMessage.ContainsKey("id") && nextMapInToMessage.ContainsKey("message")))
                    continue;

                // get the message type
                string messageTypeString;
                if(!Facebook.Unity.Utilities.TryGetValue<string>(nextMapInToMessage, "data", out messageTypeString))
                    continue;

                MessageType messageType;
                if(!TryParseMessageType(messageTypeString, out messageType))
                    continue;
            
                InboxMessage newMessage = new InboxMessage();
                newMessage.id = nextMapInToMessage["id"] as string;
                newMessage.senderName = fromData["name"] as string;
                newMessage.senderId = fromData["id"] as string;
                newMessage.messageType = messageType;
                string key = string.Format("{0}{1}", isReadKey, newMessage.id);
                // Read state comes from PlayerPrefs, defaulting to unread when no key exists.
                newMessage.isRead = PlayerPrefs.GetInt(key, 0) == 1;
                    
                if(string.IsNullOrEmpty (newMessage.id) || string.IsNullOrEmpty (newMessage.senderName) || string.IsNullOrEmpty (newMessage.senderId))
                    continue;
                
                // Drops messages from a sender whose recentHeartsRecieved entry is later than now;
                // the lookup uses the sender name, not the id.
                if (SmurfsSaveService.Instance.playerData.recentHeartsRecieved.ContainsKey (newMessage.senderName) && SmurfsSaveService.Instance.playerData.recentHeartsRecieved [newMessage.senderName] > DateTimeOffset.Now)
                    continue;
                // A message already stored under this id is kept and the new copy discarded, so
                // read flags set in memory survive a refetch.
                if (!m_messages.ContainsKey(newMessage.id))
                    m_messages.Add(newMessage.id, newMessage);
            }

            if (callback != null)
            {
                callback();
            }
        }
        private bool TryParseMessageType(string messageTypeString, out MessageType messageType)
        {
            // Only these two strings map to a type; any other value returns false, with heart as
            // the unused out value.
            if (messageTypeString == "SentLife")
            {
                messageType = MessageType.heart;
                return true;
            }

            if (messageTypeString == "RequestLife")
            {
                messageType = MessageType.heartRequest;
                return true;
            }

            messageType = MessageType.heart;
            return false;
        }
    }
}
