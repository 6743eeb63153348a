using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Record for one friend invite mail entry; friendUserId can be set only inside the assembly.
    /// </summary>
    public struct MailData
    {
        /// <summary>
        /// Type of invite mail - sending, receiving, newfriendJoined - when sending invites, when accepting invites and when a person that has been invited joins the game
        /// </summary>
        public string mailType;

        /// <summary>
        /// Profile pic of the friend
        /// </summary>
        public Sprite profilePic;

        /// <summary>
        /// Message ID of the Invite message
        /// </summary>
        public string mailId;

        /// <summary>
        /// Friend name
        /// </summary>
        public string friendName;

        /// <summary>
        ///     User id of the friend
        /// </summary>
        public string friendUserId { get; internal set; }

        /// <summary>
        /// FB message type of the message
        /// </summary>
        public Inbox.MessageType mailMessageType;
    }
}
