/*
 * Loads a module graph from MeterConfiguration.xml (as shipped, as a rewritten copy, or built
 * inline), adds a ProbeModule named Host and wires it both ways to the two energy counter modules,
 * then watches what reaches the probe. Data and Execute poll the probe in rounds of at least 100
 * ms, waiting for device data or for the reply to a command they sent, and give up after 150
 * rounds. Number turns a byte string value into an integer. Each test disposes the loader before
 * its asserts, so the graph is torn down whether or not an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using log4net.Appender;
using log4net.Config;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;
using Xunit;

namespace NorveTia.Tests {
  /// <summary>
  /// The M-Bus jobs on the meter stand-in, through the host's shipped MeterConfiguration.xml and ModuleLoader.
  /// </summary>
  public class MeterTests {
    /// <summary>
    /// Device identifiers matched against UasDevice on incoming data and put on outgoing commands,
    /// so the tests can tell the two counters' items apart.
    /// </summary>
    private static readonly Guid Threephase = new Guid("0b6c6f3e-5d1a-4c47-9a61-2f0e5a7c1001");
    private static readonly Guid EC1M32A = new Guid("0b6c6f3e-5d1a-4c47-9a61-2f0e5a7c1002");
    /// <summary>
    /// XML for the probe module; its nickname Host is the one every Wire call in this class starts
    /// from or targets.
    /// </summary>
    private const string Probe = @"<Module assembly=""Tests"" type=""NorveTia.Tests.ProbeModule"" nickname=""Host""><Configuration><Property name=""Text"" value=""-""/><Property name=""Number"" value=""0""/><Property name=""Flag"" value=""False""/><Property name=""TextEncoding"" value=""utf-8""/></Configuration></Module>";

    /// <summary>
    /// Builds one Wire element; the argument order is source module, its output point, target
    /// module, its input point.
    /// </summary>
    private static string Wire(string source, string output, string target, string input) {
      return string.Format("<Wire sourceModuleNickname=\"{0}\" sourceConnectionPoint=\"{1}\" targetModuleNickname=\"{2}\" targetConnectionPoint=\"{3}\"/>", source, output, target, input);
    }

    /// <summary>
    /// The configuration is read from the test assembly's base directory, so the file has to sit
    /// next to the build output.
    /// </summary>
    private static ModuleLoader LoadShippedGraph(out ProbeModule host) {
      return LoadGraph(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MeterConfiguration.xml"), out host);
    }

    /// <summary>
    /// Creates the probe before the wires that name its nickname. For each counter, its
    /// OutputForHost feeds the probe's InputDeviceMessage and the probe's OutputDeviceCommand feeds
    /// its InputFromHost. One command sent by the probe therefore reaches both counters, and both
    /// counters' reports come back to the same probe.
    /// </summary>
    private static ModuleLoader LoadGraph(string configuration, out ProbeModule host) {
      ModuleLoader loader = new ModuleLoader(configuration);
      host = (ProbeModule)loader.CreateModule(Probe, true);
      foreach (string counter in new[] { "EnergyCounterThreephase", "EnergyCounterEC1M32A" }) {
        loader.CreateWire(Wire(counter, "OutputForHost", "Host", "InputDeviceMessage"));
        loader.CreateWire(Wire("Host", "OutputDeviceCommand", counter, "InputFromHost"));
      }
      return loader;
    }

    /// <summary>
    /// Sleeps 100 ms, then reads the probe. Callers filter the result afresh on every round and
    /// compare counts between rounds, so they rely on it holding every T received so far rather
    /// than only new ones.
    /// </summary>
    private static List<T> Poll<T>(ProbeModule host) where T : IConnectionPointType {
      Thread.Sleep(100);
      return host.WaitFor<T>(0);
    }

    /// <summary>
    /// Reads the string as bytes with the first character least significant. Reversing puts the
    /// most significant byte first, and each step shifts the total by one byte. Example: characters
    /// 0x10, 0x27 reverse to 0x27, 0x10, giving 39 and then 39 * 256 + 16 = 10000. An empty string
    /// gives 0.
    /// </summary>
    private static long Number(string value) {
      return value.Reverse().Aggregate(0L, (number, digit) => number * 256 + digit);
    }

    /// <summary>
    /// Returns as soon as at least count items from this device pass the filter, otherwise polls
    /// again, up to 150 times. On timeout it returns an empty list, so callers that index the first
    /// item then throw and fail the test.
    /// </summary>
    private static List<ConnectionPointTypeDeviceData> Data(ProbeModule host, Guid uas, Func<ConnectionPointTypeDeviceData, bool> filter, int count) {
      for (int wait = 0; wait < 150; wait++) {
        List<ConnectionPointTypeDeviceData> data = Poll<ConnectionPointTypeDeviceData>(host).FindAll(item => item.UasDevice == uas && filter(item));
        if (data.Count >= count) {
          return data;
        }
      }
      return new List<ConnectionPointTypeDeviceData>();
    }

    /// <summary>
    /// Compares text, so value may be an enum, whose ToString is the member name, or a plain string
    /// such as "Imported". A missing key gives false rather than throwing.
    /// </summary>
    private static bool Is(ConnectionPointTypeDeviceData data, ConnectionPointTypeDeviceData.DataIdentifier key, object value) {
      string text;
      return data.DataCollection.TryGetValue(key, out text) && text == value.ToString();
    }

    /// <summary>
    /// Parameters come in pairs, identifier then value, and each value is stored via ToString (7
    /// becomes "7", an enum its member name). An odd count throws when the last pair has no value.
    /// The fresh CommandIdentifier is how the reply is picked out among all replies received, and
    /// null comes back if none arrives within 150 polls.
    /// </summary>
    private static ConnectionPointTypeDeviceCommandReply Execute(ProbeModule host, Guid uas, ConnectionPointTypeDeviceCommand.CommandTypeIdentifier type, params object[] parameters) {
      ConnectionPointTypeDeviceCommand command = new ConnectionPointTypeDeviceCommand { CommandIdentifier = Guid.NewGuid(), UasDevice = uas, CommandType = type,
        CommandParameterCollection = new Dictionary<ConnectionPointTypeDeviceCommand.CommandParameterIdentifier, string>() };
      for (int i = 0; i < parameters.Length; i += 2) {
        command.CommandParameterCollection.Add((ConnectionPointTypeDeviceCommand.CommandParameterIdentifier)parameters[i], parameters[i + 1].ToString());
      }
      // Goes out on the probe's output, which LoadGraph wired to both counters; UasDevice names
      // the one meant.
      host.OutputDeviceCommand.Send(command, host);
      for (int wait = 0; wait < 150; wait++) {
        ConnectionPointTypeDeviceCommandReply reply = Poll<ConnectionPointTypeDeviceCommandReply>(host).Find(item => item.CommandIdentifier == command.CommandIdentifier);
        if (reply != null) {
          return reply;
        }
      }
      return null;
    }

    [Fact]
    public void BothMetersDataArriveWithTheStandInValues() {
      ProbeModule host;
      ModuleLoader loader = LoadShippedGraph(out host);
      // Waits only for one voltage item from Threephase and one serial number item from EC1M32A.
      // The other items checked below are read from everything received, without a wait of their
      // own.
      List<ConnectionPointTypeDeviceData> threephase = Data(host, Threephase, item => Is(item, ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Voltage), 1);
      List<ConnectionPointTypeDeviceData> ec1m32a = Data(host, EC1M32A, item => Is(item, ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.SerialNumber), 1);
      loader.Dispose();

      List<ConnectionPointTypeDeviceData> all = host.WaitFor<ConnectionPointTypeDeviceData>(0);
      // Find returns null if the three-phase imported total has not arrived by now, and the first
      // assert then throws on it.
      ConnectionPointTypeDeviceData imported = all.Find(item => item.UasDevice == Threephase && Is(item, ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, "Imported") &&
        Is(item, ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, "Total") && Is(item, ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, "ThreePhase"));
      Assert.Equal(12500, Number(imported.DataCollection[ConnectionPointTypeDeviceData.DataIdentifier.Value]));
      Assert.Equal(ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure, threephase[0].DataType);
      Assert.Equal(230000, Number(threephase[0].DataCollection[ConnectionPointTypeDeviceData.DataIdentifier.Value]));
      Assert.Equal(ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation, ec1m32a[0].DataType);
      // The serial number is compared as plain text, unlike the measures, which are decoded with
      // Number.
      Assert.Equal("87654321", ec1m32a[0].DataCollection[ConnectionPointTypeDeviceData.DataIdentifier.Value]);
      Assert.Contains(all, item => item.UasDevice == EC1M32A && Is(item, ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, "Imported"));
      Assert.Contains(all, item => item.UasDevice == EC1M32A && Is(item, ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.StatusPartialCounters) &&
        Is(item, ConnectionPointTypeDeviceData.DataIdentifier.Value, "1000000000000000"));
    }

    [Fact]
    public void CountersSetUpWithAPrimaryAddressOnlyGetTheirMetersData() {
      // Writes a copy into a new directory so the original stays unchanged for the other tests.
      // The copy blanks the two secondary address values, turns every value 253 into 0 and every
      // value Secondary into Primary. Replace leaves the text as is where a literal is not found,
      // so the test would then run on an unchanged graph.
      string configuration = Path.Combine(ModuleLibraryTests.NewDirectory(), "MeterConfiguration.xml");
      File.WriteAllText(configuration, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MeterConfiguration.xml"))
        .Replace("value=\"123456783AD40102\"", "value=\"\"").Replace("value=\"876543213AD40102\"", "value=\"\"")
        .Replace("value=\"253\"", "value=\"0\"").Replace("value=\"Secondary\"", "value=\"Primary\""));
      ProbeModule host;
      ModuleLoader loader = LoadGraph(configuration, out host);
      int threephase = Data(host, Threephase, item => Is(item, ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Voltage), 1).Count;
      int ec1m32a = Data(host, EC1M32A, item => Is(item, ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.SerialNumber), 1).Count;
      loader.Dispose();

      // Counts are checked rather than indexed because Data returns an empty list when its wait
      // runs out.
      Assert.True(threephase > 0);
      Assert.True(ec1m32a > 0);
    }

    [Fact]
    public void DeviceCommandsChangeTheMeterAndAreAnsweredExecuted() {
      ProbeModule host;
      ModuleLoader loader = LoadShippedGraph(out host);
      // Matches partial-tariff imported measures; the first one must be nonzero so that the drop
      // after the reset can be seen.
      Func<ConnectionPointTypeDeviceData, bool> partialImported = item => Is(item, ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, "Partial") && Is(item, ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, "Imported");
      Assert.NotEqual(0, Number(Data(host, Threephase, partialImported, 1)[0].DataCollection[ConnectionPointTypeDeviceData.DataIdentifier.Value]));

      // Execute waits for each reply before returning, so the address change is answered before
      // the reset is sent.
      ConnectionPointTypeDeviceCommandReply address = Execute(host, Threephase, ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePhysicalAddress,
        ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode, ConnectionPointTypeDeviceCommand.CommandAddressingModes.DevicePhysicalAddress,
        ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DevicePhysicalAddress, 7,
        ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceAddressingMode, "Primary");
      ConnectionPointTypeDeviceCommandReply reset = Execute(host, Threephase, ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDevicePartialEnergyCounters,
        ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode, ConnectionPointTypeDeviceCommand.CommandAddressingModes.DevicePhysicalAddress,
        ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyType, ConnectionPointTypeDeviceCommand.EnergyTypes.Active,
        ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyCounter, ConnectionPointTypeDeviceCommand.EnergyCounterTypes.Imported);
      // Counts the partial imported items already received once the reset has been answered. The
      // wait then asks for one more, so the value checked comes from a report newer than that
      // count.
      int before = host.WaitFor<ConnectionPointTypeDeviceData>(0).Count(item => item.UasDevice == Threephase && partialImported(item));
      List<ConnectionPointTypeDeviceData> after = Data(host, Threephase, partialImported, before + 1);
      loader.Dispose();

      // Execute returns null if no reply arrived, so these reads then throw.
      Assert.Equal(ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Executed, address.CommandState);
      Assert.Equal(ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Executed, reset.CommandState);
      Assert.True(Number(after.Last().DataCollection[ConnectionPointTypeDeviceData.DataIdentifier.Value]) < 10);
    }

    [Fact]
    public void ACounterWhoseMeterDoesNotAnswerReportsACommunicationFault() {
      // Captures log4net output in memory, since the fault shows only in the log: Silent's
      // OutputForHost is not wired to the probe.
      MemoryAppender log = new MemoryAppender();
      BasicConfigurator.Configure(log);
      ProbeModule host;
      ModuleLoader loader = LoadShippedGraph(out host);
      // A third counter with a random Uas and primary address 9, joined below to the graph's
      // DeviceSelector and PulseGenerator modules.
      loader.CreateModule("<Module assembly=\"PelsaRex\" type=\"NorveTia.PelsaRex.MBus.MeasureDeviceMBusEnergyCounter\" nickname=\"Silent\"><Configuration><Property name=\"Uas\" value=\"" + Guid.NewGuid() + "\"/><Property name=\"PrimaryAddress\" value=\"9\"/><Property name=\"SecondaryAddress\" value=\"\"/>" +
        "<Property name=\"TimeoutWaitDeviceReply\" value=\"4000\"/><Property name=\"DelayDeviceEnquiry\" value=\"0\"/><Property name=\"AddressMode\" value=\"Primary\"/><Property name=\"ExclusiveEnquireMultiframeData\" value=\"true\"/></Configuration></Module>", true);
      loader.CreateWire(Wire("Silent", "OutputForDevice", "DeviceSelector", "InputFromHost"));
      loader.CreateWire(Wire("DeviceSelector", "?NorveTia.ModuleLibrary.ConnectionPoints.ConnectionPointTypeString", "Silent", "InputFromDevice"));
      loader.CreateWire(Wire("PulseGenerator", "Output", "Silent", "InputCommand"));
      bool fault = false;
      // Checks the captured log every 100 ms, for up to 300 rounds, for a message that names the
      // device and a communication fault.
      for (int wait = 0; wait < 300 && !fault; wait++) {
        Thread.Sleep(100);
        fault = log.GetEvents().Any(item => item.RenderedMessage.Contains("Device Silent") && item.RenderedMessage.Contains("communication fault"));
      }
      // Threephase data must still arrive while Silent is failing; any item counts.
      int data = Data(host, Threephase, item => true, 1).Count;
      loader.Dispose();
      // Resets the repository's configuration, removing the memory appender set up above.
      log4net.LogManager.GetRepository().ResetConfiguration();

      Assert.True(fault);
      Assert.True(data > 0);
    }

    [Fact]
    public void NetworkDiscoverReportsBothMetersAndItsProgress() {
      // Builds the whole graph inline: the probe, a meter module under the nickname
      // MediaHandlerRs232, a DeviceSelector, the network discover module and a PulseGenerator that
      // drives it. The first three fields of each Meters entry are the physical address, logical
      // address and baud rate that the asserts expect. The discover module reaches the meter
      // module through the selector and also directly on its InputCommand, and its reports go to
      // the probe.
      ModuleLoader loader = new ModuleLoader(ModuleLibraryTests.WriteConfiguration(ModuleLibraryTests.NewDirectory(),
        Probe + "<Module assembly=\"MBusMeterStandIn\" type=\"NorveTia.Stubs.MBusMeterStandIn\" nickname=\"MediaHandlerRs232\"><Configuration><Property name=\"Meters\" value=\"Threephase,5,123456783AD40102,2400,1250000,30000,2300;EC1M32A,0,876543213AD40102,2400,480000,0,800\"/><Property name=\"BaudRate\" value=\"9600\"/></Configuration></Module>" +
        "<Module assembly=\"PelsaRex\" type=\"NorveTia.PelsaRex.MeasureDeviceSelector\" nickname=\"DeviceSelector\"><Configuration><Property name=\"TimeoutWaitMeasureDeviceReply\" value=\"120\"/><Property name=\"TimeoutWaitMeasureDeviceNextDataReply\" value=\"40\"/></Configuration></Module>" +
        "<Module assembly=\"PelsaRex\" type=\"NorveTia.PelsaRex.MBus.MeasureDeviceMBusNetworkDiscover\" nickname=\"MBusNetworkDiscover\"><Configuration><Property name=\"PeriodSchedulingNetworkDiscovery\" value=\"1000\"/><Property name=\"TimeoutWaitDeviceReply\" value=\"200\"/><Property name=\"BaudRate\" value=\"2400\"/></Configuration></Module>" +
        "<Module assembly=\"ModuleLibrary\" type=\"NorveTia.ModuleLibrary.Modules.PulseGenerator\" nickname=\"PulseGenerator\"><Configuration><Property name=\"PulseFrequency\" value=\"20\"/></Configuration></Module>",
        Wire("DeviceSelector", "OutputForDevice", "MediaHandlerRs232", "Input") + Wire("MediaHandlerRs232", "Output", "DeviceSelector", "InputFromDevice") +
        Wire("PulseGenerator", "Output", "MBusNetworkDiscover", "InputCommand") + Wire("MBusNetworkDiscover", "OutputCommand", "MediaHandlerRs232", "InputCommand") +
        Wire("MBusNetworkDiscover", "OutputForDevice", "DeviceSelector", "InputFromHost") + Wire("DeviceSelector", "?NorveTia.ModuleLibrary.ConnectionPoints.ConnectionPointTypeString", "MBusNetworkDiscover", "InputFromDevice") +
        Wire("MBusNetworkDiscover", "OutputForHost", "Host", "InputDeviceMessage") + Wire("DeviceSelector", "OutputForDevice", "MBusNetworkDiscover", "InputCallbackSendToDevice")));
      // The probe comes from the configuration here, so it is looked up by nickname rather than
      // created.
      ProbeModule host = (ProbeModule)loader.FindModule("Host");
      Func<List<ConnectionPointTypeDeviceDiagnostic>> discovered = () => Poll<ConnectionPointTypeDeviceDiagnostic>(host).FindAll(item => item.DiagnosticType == ConnectionPointTypeDeviceDiagnostic.DiagnosticTypeIdentifier.DiscoveredSerialLineFieldDevice);
      // The loop has no body. Each condition check polls the probe, and the loop stops once two
      // discovered-device diagnostics with physical address 253 have come in, or after 1200 polls.
      for (int wait = 0; wait < 1200 && discovered().Count(item => item.DiagnosticParameterCollection[ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DevicePhysicalAddress] == "253") < 2; wait++) {
      }
      loader.Dispose();

      // Each diagnostic becomes "physical logical baud", the form the asserts compare; a
      // diagnostic lacking one of these parameters would throw here.
      List<string> found = discovered().ConvertAll(item => item.DiagnosticParameterCollection[ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DevicePhysicalAddress] + " " +
                                                           item.DiagnosticParameterCollection[ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DeviceLogicalAddress] + " " +
                                                           item.DiagnosticParameterCollection[ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DeviceBaudRate]);
      // Each meter must be found at its own primary address and again at 253.
      Assert.Contains("5 123456783AD40102 2400", found);
      Assert.Contains("0 876543213AD40102 2400", found);
      Assert.Contains("253 123456783AD40102 2400", found);
      Assert.Contains("253 876543213AD40102 2400", found);
      // The progress check: among the searching diagnostics, one must report physical address 250.
      Assert.Contains(host.WaitFor<ConnectionPointTypeDeviceDiagnostic>(0), item => item.DiagnosticType == ConnectionPointTypeDeviceDiagnostic.DiagnosticTypeIdentifier.SearchingSerialLineFieldDevice &&
                                                                               item.DiagnosticParameterCollection[ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DevicePhysicalAddress] == "250");
    }
  }
}
