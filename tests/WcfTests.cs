/*
 * Runs the WCF proxy pair in one process: the loader hosts the endpoint module, and the client
 * module, created in the same loader, reports every event to this class as its listener, collected
 * in _received. xUnit builds a new instance per test, so each test gets a fresh loader and
 * connection and ends with Dispose. Commands go out through the client and Execute waits for the
 * matching reply; field-device traffic flows between the endpoint and a ProbeModule added and
 * wired by those same commands. WaitFor blocks on _received as ProbeModule.WaitFor does on its
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NorveTia.DedaloClient;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;
using Xunit;

namespace NorveTia.Tests {
  /// <summary>
  /// The client module DedaloWcfProxyServer and the server endpoint DedaloWcfProxyClient, over net.tcp on 127.0.0.1 (Tests.dll.config).
  /// </summary>
  public class WcfTests : DedaloWcfProxyServer.INotification, IDisposable {
    /// <summary>
    /// Every callback of any kind, in arrival order; guarded by its own lock and used as the
    /// monitor for WaitFor.
    /// </summary>
    private readonly List<object> _received = new List<object>();
    private readonly ModuleLoader _loader;
    private readonly DedaloWcfProxyServer _client;

    public WcfTests() {
      // Only the endpoint comes from the configuration; the client is added afterwards so that it
      // can be cast and given a listener.
      _loader = new ModuleLoader(ModuleLibraryTests.WriteConfiguration(ModuleLibraryTests.NewDirectory(),
        "<Module assembly=\"PelsaRex\" type=\"NorveTia.PelsaRex.DedaloWcfProxyClient\" nickname=\"DedaloWcfProxyClient\"/>", ""));
      // The endpoint configuration name selects binding and address from the test assembly's
      // config file.
      _client = (DedaloWcfProxyServer)_loader.CreateModule("<Module assembly=\"DedaloClient\" type=\"NorveTia.DedaloClient.DedaloWcfProxyServer\" nickname=\"DedaloWcfProxyServer\"><Configuration><Property name=\"WcfEndpointConfigurationName\" value=\"PelsaRexEndpoint_IPelsaRexCommand\"/></Configuration></Module>", true);
      _client.RegisterListener(this);
      // Blocks until the first connection status, up to 20 s; Single expects exactly one by then.
      Assert.Single(WaitFor<DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus>(1, 20000));
      // The client sends KeepAlive right after telling its listener: under Mono two concurrent two-way calls on one channel mix up their replies.
      Thread.Sleep(1000);
    }

    public void Dispose() {
      _loader.Dispose();
    }

    public void OnServerConnectionStatusChange(DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus status) { Record(status); }
    public void OnServerCommandReply(ConnectionPointTypeModuleCommandReply reply) { Record(reply); }
    public void OnFieldDeviceData(ConnectionPointTypeDeviceData data) { Record(data); }
    public void OnFieldDeviceCommandReply(ConnectionPointTypeDeviceCommandReply reply) { Record(reply); }
    public void OnFieldDeviceDiagnostic(ConnectionPointTypeDeviceDiagnostic diagnostic) { Record(diagnostic); }

    private void Record(object item) {
      lock (_received) {
        _received.Add(item);
        Monitor.PulseAll(_received);
      }
    }

    private List<T> WaitFor<T>(int count, int timeoutMilliseconds = 10000) {
      lock (_received) {
        // Stops as soon as count is reached or a Wait times out; with count 0 it returns at once.
        while (_received.OfType<T>().Count() < count && Monitor.Wait(_received, timeoutMilliseconds)) {
        }
        return _received.OfType<T>().ToList();
      }
    }

    /// <summary>
    /// parameters are name, value pairs, each name parsed into CommandParameterIdentifier, so
    /// ("InstanceNickname", "Probe") adds one entry; an unknown name makes Enum.Parse throw and an
    /// odd count fails on parameters[i + 1].
    /// </summary>
    private static ConnectionPointTypeModuleCommand Command(ConnectionPointTypeModuleCommand.CommandTypeIdentifier type, params string[] parameters) {
      ConnectionPointTypeModuleCommand command = new ConnectionPointTypeModuleCommand();
      command.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
      command.CommandIdentifier = Guid.NewGuid();
      command.CommandType = type;
      command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
      for (int i = 0; i < parameters.Length; i += 2) {
        command.CommandParameterCollection.Add((ConnectionPointTypeModuleCommand.CommandParameterIdentifier)Enum.Parse(typeof(ConnectionPointTypeModuleCommand.CommandParameterIdentifier), parameters[i]), parameters[i + 1]);
      }
      return command;
    }

    private ConnectionPointTypeModuleCommandReply.CommandExecutionState Execute(ConnectionPointTypeModuleCommand command) {
      // Counts the replies already present, so the wait below is for exactly one more.
      int before = WaitFor<ConnectionPointTypeModuleCommandReply>(0).Count;
      _client.ExecuteCommand(command);
      // Takes the newest reply and checks it belongs to this command, which holds because these
      // commands run one at a time.
      ConnectionPointTypeModuleCommandReply reply = WaitFor<ConnectionPointTypeModuleCommandReply>(before + 1).Last();
      Assert.Equal(command.CommandIdentifier, reply.CommandIdentifier);
      return reply.CommandState;
    }

    private ConnectionPointTypeModuleCommand AddProbe() {
      // ModuleConfiguration carries only the Property elements, without a Configuration wrapper.
      return Command(ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleInstance, "ModuleAssembly", "Tests", "ModuleType", "NorveTia.Tests.ProbeModule", "InstanceNickname", "Probe",
        "ModuleConfiguration", "<Property name=\"Text\" value=\"-\"/><Property name=\"Number\" value=\"1\"/><Property name=\"Flag\" value=\"true\"/><Property name=\"TextEncoding\" value=\"utf-8\"/>");
    }

    [Fact]
    public void EndpointExecutesModuleCommandsAndRefusesTheOnesThatFail() {
      Assert.Equal(ConnectionPointTypeModuleCommandReply.CommandExecutionState.Executed, Execute(AddProbe()));
      Assert.Equal(ConnectionPointTypeModuleCommandReply.CommandExecutionState.Executed, Execute(Command(ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire,
        "WireConfiguration", "<Wire sourceModuleNickname=\"DedaloWcfProxyClient\" sourceConnectionPoint=\"ClientFieldDeviceCommand\" targetModuleNickname=\"Probe\" targetConnectionPoint=\"InputDeviceCommand\"/>")));
      ModuleBase probe = _loader.FindModule("Probe");
      Assert.Single(probe.GetWiresInputConnectionPoints());

      // Removing the probe also removes its wire from the endpoint's outputs.
      Assert.Equal(ConnectionPointTypeModuleCommandReply.CommandExecutionState.Executed, Execute(Command(ConnectionPointTypeModuleCommand.CommandTypeIdentifier.RemoveModuleInstance, "InstanceNickname", "Probe")));
      Assert.Null(_loader.FindModule("Probe"));
      Assert.Empty(_loader.FindModule("DedaloWcfProxyClient").GetWiresOutputConnectionPoints());

      // Refused cases: an unknown module type, a probe already removed, and a Pulse, which the
      // test expects the endpoint to refuse.
      Assert.Equal(ConnectionPointTypeModuleCommandReply.CommandExecutionState.Refused, Execute(Command(ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleInstance,
        "ModuleAssembly", "PelsaRex", "ModuleType", "NorveTia.PelsaRex.NoSuchModule", "InstanceNickname", "Unknown", "ModuleConfiguration", "")));
      Assert.Equal(ConnectionPointTypeModuleCommandReply.CommandExecutionState.Refused, Execute(Command(ConnectionPointTypeModuleCommand.CommandTypeIdentifier.RemoveModuleInstance, "InstanceNickname", "Probe")));
      Assert.Equal(ConnectionPointTypeModuleCommandReply.CommandExecutionState.Refused, Execute(Command(ConnectionPointTypeModuleCommand.CommandTypeIdentifier.Pulse)));
    }

    [Fact]
    public void ClientReconnectsWhenTheServerGoesAwayAndComesBack() {
      // Destroying the endpoint should make the client report NotConnected, its second status
      // after the first Connected.
      _loader.DestroyModule(_loader.FindModule("DedaloWcfProxyClient"), true);
      Assert.Equal(2, WaitFor<DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus>(2, 20000).Count);
      // Recreating the endpoint under the same nickname lets the client connect again.
      _loader.CreateModule("<Module assembly=\"PelsaRex\" type=\"NorveTia.PelsaRex.DedaloWcfProxyClient\" nickname=\"DedaloWcfProxyClient\"/>", true);

      Assert.Equal(new[] { DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.Connected, DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.NotConnected, DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.Connected },
                   WaitFor<DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus>(3, 20000).Take(3).ToArray());
      // Same pause as in the constructor before the next two-way call.
      Thread.Sleep(1000);
      Assert.Equal(ConnectionPointTypeModuleCommandReply.CommandExecutionState.Executed, Execute(AddProbe()));
    }

    [Fact]
    public void EndpointSendsFieldDeviceCommandsAndCallsClientsBackByMessageType() {
      Assert.Equal(ConnectionPointTypeModuleCommandReply.CommandExecutionState.Executed, Execute(AddProbe()));
      Execute(Command(ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire,
        "WireConfiguration", "<Wire sourceModuleNickname=\"DedaloWcfProxyClient\" sourceConnectionPoint=\"ClientFieldDeviceCommand\" targetModuleNickname=\"Probe\" targetConnectionPoint=\"InputDeviceCommand\"/>"));
      // The second wire takes the probe's device messages back into the endpoint, which passes
      // them on to the client.
      Execute(Command(ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire,
        "WireConfiguration", "<Wire sourceModuleNickname=\"Probe\" sourceConnectionPoint=\"OutputDeviceMessage\" targetModuleNickname=\"DedaloWcfProxyClient\" targetConnectionPoint=\"InputFieldDeviceMessage\"/>"));
      ProbeModule probe = (ProbeModule)_loader.FindModule("Probe");
      Guid uas = Guid.NewGuid();

      // The command travels from the client through the endpoint to the probe, keeping its UAS and
      // parameters.
      _client.ExecuteFieldDeviceCommand(new ConnectionPointTypeDeviceCommand { CommandIdentifier = Guid.NewGuid(), UasDevice = uas, CommandType = ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePhysicalAddress,
        CommandParameterCollection = new Dictionary<ConnectionPointTypeDeviceCommand.CommandParameterIdentifier, string> { { ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DevicePhysicalAddress, "7" } } });
      ConnectionPointTypeDeviceCommand command = probe.WaitFor<ConnectionPointTypeDeviceCommand>(1).Single();
      Assert.Equal(uas, command.UasDevice);
      Assert.Equal("7", command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DevicePhysicalAddress]);

      // Data, diagnostic and command reply all leave on one output; the client should hand each to
      // the callback for its message type.
      probe.OutputDeviceMessage.Send(new ConnectionPointTypeDeviceData { Sender = probe, UasDevice = uas, DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string> { { ConnectionPointTypeDeviceData.DataIdentifier.Value, "\u00E8\u0003\u0000\u0000" } } }, probe);
      probe.OutputDeviceMessage.Send(new ConnectionPointTypeDeviceDiagnostic { Sender = probe, DiagnosticType = ConnectionPointTypeDeviceDiagnostic.DiagnosticTypeIdentifier.DiscoveredSerialLineFieldDevice, DiagnosticParameterCollection = new Dictionary<ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier, string>() }, probe);
      probe.OutputDeviceMessage.Send(new ConnectionPointTypeDeviceCommandReply { Sender = probe, CommandIdentifier = command.CommandIdentifier, CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Executed }, probe);

      // The value string, zero characters included, arrives unchanged.
      Assert.Equal("\u00E8\u0003\u0000\u0000", WaitFor<ConnectionPointTypeDeviceData>(1).Single().DataCollection[ConnectionPointTypeDeviceData.DataIdentifier.Value]);
      Assert.Equal(ConnectionPointTypeDeviceDiagnostic.DiagnosticTypeIdentifier.DiscoveredSerialLineFieldDevice, WaitFor<ConnectionPointTypeDeviceDiagnostic>(1).Single().DiagnosticType);
      Assert.Equal(command.CommandIdentifier, WaitFor<ConnectionPointTypeDeviceCommandReply>(1).Single().CommandIdentifier);
    }
  }
}
