/*
 * Defines the shape shared by device messages passed between modules: a message kind, a timestamp
 * and the sending module, with a copy constructor.
 */
using System;

namespace NorveTia.ModuleLibrary.ConnectionPoints {
  using NorveTia.ModuleLibrary.Modules;

	public abstract class ConnectionPointTypeDeviceMessage: ConnectionPointTypeBase {
    
    public enum MessageTypeIdentifier {
      Diagnostic,
      Command,
      CommandReply,
      Data
    }

    public ConnectionPointTypeDeviceMessage()
			: base() {
    }

    /// <summary>
    /// Copies the three values one by one; Sender is a reference, so the copy points at the same
    /// module instance as the source.
    /// </summary>
    public ConnectionPointTypeDeviceMessage(ConnectionPointTypeDeviceMessage anotherConnectionPointTypeDeviceMessage) {
      MessageType = anotherConnectionPointTypeDeviceMessage.MessageType;
      TimeStamp = anotherConnectionPointTypeDeviceMessage.TimeStamp;
      Sender = anotherConnectionPointTypeDeviceMessage.Sender;
    }

    public MessageTypeIdentifier MessageType { get; set; }

    public DateTime TimeStamp { get; set; }

    public ModuleBase Sender { get; set; }
  }
}
