using System;
using NorveTia.ModuleLibrary.Modules;
 
namespace NorveTia.ModuleLibrary.ConnectionPoints
{
    /// <summary>
    /// Shared base for module messages: whether it is a command or a reply, when it was stamped,
    /// and which module sent it.
    /// </summary>
    public abstract class ConnectionPointTypeModuleMessage : ConnectionPointTypeBase
    {
        ///////////////////
        #region properties 
        /// <summary>
        /// Identify the message - is it a command or a reply to a command
        /// </summary>
        public enum MessageTypeIdentifier
        {
            /// <summary>
            /// Command is the first member, so it is the value MessageType holds until it is set.
            /// </summary>
            Command,
            CommandReply
        }
        private MessageTypeIdentifier _messageType;
        public MessageTypeIdentifier MessageType { get => _messageType; set => _messageType = value; }

        private DateTime _timeStamp;
        public DateTime TimeStamp { get => _timeStamp; set => _timeStamp = value; }

        private ModuleBase _sender;
        /// <summary>
        /// get/set the sender of this message
        /// </summary>
        public ModuleBase Sender { get => _sender; set => _sender = value; }

        #endregion
        ////////////////////


        // constructor support 
        public ConnectionPointTypeModuleMessage()
        {
        }


        /// <summary>
        /// Copies all three fields. Sender ends up referring to the same module object, which is
        /// not cloned.
        /// </summary>
        public ConnectionPointTypeModuleMessage(ConnectionPointTypeModuleMessage anotherConnectionPointTypeModuleMessage)
        {
            // copy ctor
            MessageType = anotherConnectionPointTypeModuleMessage.MessageType;
            TimeStamp   = anotherConnectionPointTypeModuleMessage.TimeStamp;
            Sender      = anotherConnectionPointTypeModuleMessage.Sender;
        }

    } // class ConnectionPointTypeModuleMessage
}  // namespace
