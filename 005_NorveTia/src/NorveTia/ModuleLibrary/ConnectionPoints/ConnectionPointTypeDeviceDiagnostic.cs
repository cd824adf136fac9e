/*
 * Describes a diagnostic device message: a diagnostic kind plus a map of string parameters keyed
 * by parameter identifier, added to the message kind, timestamp and sender inherited from the
 * device message base.
 */
using System.Collections.Generic;

namespace NorveTia.ModuleLibrary.ConnectionPoints {
	public class ConnectionPointTypeDeviceDiagnostic: ConnectionPointTypeDeviceMessage {
    public enum DiagnosticTypeIdentifier {
      DiscoveredSerialLineFieldDevice,
      SearchingSerialLineFieldDevice
    }

    public enum DiagnosticParameterIdentifier {
      DeviceHandlerType,
      DevicePhysicalAddress,
      DevicePhysicalAddressUserFriendly,
      DeviceLogicalAddress,
			DeviceBaudRate
    }

    public ConnectionPointTypeDeviceDiagnostic()
      : base() {
    }

    /// <summary>
    /// Copies the base values, then builds a new dictionary from the source's entries, so later
    /// edits to either map leave the other unchanged; the source map must not be null, since the
    /// dictionary constructor throws on null and the parameterless constructor leaves the map
    /// unset.
    /// </summary>
    public ConnectionPointTypeDeviceDiagnostic(ConnectionPointTypeDeviceDiagnostic anotherConnectionPointTypeDeviceDiagnostic): base(anotherConnectionPointTypeDeviceDiagnostic) {
      DiagnosticType = anotherConnectionPointTypeDeviceDiagnostic.DiagnosticType;
      DiagnosticParameterCollection = new Dictionary<DiagnosticParameterIdentifier, string>(anotherConnectionPointTypeDeviceDiagnostic.DiagnosticParameterCollection); 
    }

    public DiagnosticTypeIdentifier DiagnosticType { get; set; }

    public Dictionary<DiagnosticParameterIdentifier, string> DiagnosticParameterCollection { get; set; }
  }
}
