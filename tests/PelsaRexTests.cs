/*
 * Tests the PelsaRex field-device code: M-Bus frame building and parsing, and modules that frame,
 * route or poll device traffic. The module tests load a configuration through ModuleLibraryTests'
 * helpers, with ProbeModule instances standing in for host and device and wired both ways to the
 * module under test, so a test sends on one probe's output and reads what reaches the other with
 * WaitFor. Several tests dispose the loader before asserting, relying on the probes keeping what
 * they recorded. Reply timeouts on the modules are short, so that sleeps can push a module past
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.PelsaRex.MBus;
using NorveTia.UtilityLibrary;
using Xunit;

namespace NorveTia.Tests {
  public class PelsaRexTests {
    /// <summary>
    /// Same template as in ModuleLibraryTests but with neutral values, since these tests use only
    /// the probe's connection points.
    /// </summary>
    private const string Probe = @"<Module assembly=""Tests"" type=""NorveTia.Tests.ProbeModule"" nickname=""{0}""><Configuration><Property name=""Text"" value=""-""/><Property name=""Number"" value=""0""/><Property name=""Flag"" value=""False""/><Property name=""TextEncoding"" value=""utf-8""/></Configuration></Module>";

    /// <summary>
    /// Arguments go in Wire element order: source nickname, source output, target nickname, target
    /// input.
    /// </summary>
    private static string Wire(string source, string output, string target, string input) {
      return string.Format("<Wire sourceModuleNickname=\"{0}\" sourceConnectionPoint=\"{1}\" targetModuleNickname=\"{2}\" targetConnectionPoint=\"{3}\"/>", source, output, target, input);
    }

    /// <summary>
    /// Turns each character's code into one byte by way of hex, so a frame serialized as a string
    /// becomes its raw bytes.
    /// </summary>
    private static byte[] Bytes(string chars) {
      return StringConverter.Hex2ByteArray(StringConverter.Ascii2Hex(chars));
    }

    /// <summary>
    /// parsed receives how many bytes the parser consumed; the list is null when a frame is
    /// refused, as the checksum test shows.
    /// </summary>
    private static List<MBusFrame> Parse(byte[] bytes, out int parsed) {
      return MBusFrame.Parse(bytes, out parsed);
    }

    [Fact]
    public void MBusFrameBuiltIsParsedBackAndABadChecksumIsRefused() {
      // A short frame for primary address 5 with slave initialization and no CI value; the
      // expected bytes are start, control, address, checksum and stop, with checksum 0x45 = 0x40 +
      // 0x05.
      byte[] sndNke = Bytes(MBusFrame.FormatMBusFrame(5, null, MBusFrame.MBusControlFieldFunctionCode.SlaveInitialization, MBusFrame.MBusControlInformationFieldFunctionCode.NoValue).Serialize());
      int parsed;

      Assert.Equal(new byte[] { 0x10, 0x40, 0x05, 0x45, 0x16 }, sndNke);
      MBusFrame frame = Parse(sndNke, out parsed).Single();
      Assert.Equal(MBusFrame.MBusFrameType.ShortFrame, frame.FrameType);
      Assert.Equal(5, frame.FramePrimaryAddress);
      Assert.Equal(MBusFrame.MBusControlFieldFunctionCode.SlaveInitialization, frame.FrameFunctionCode);

      // Inverts the checksum byte, 0x45 becoming 0xBA, so the frame no longer adds up.
      sndNke[3] ^= 0xFF;
      // The frame is refused with a null list, yet parsed still counts all five bytes.
      Assert.Null(Parse(sndNke, out parsed));
      Assert.Equal(5, parsed);
      // 0xE5 parses as a single-character frame, and Single shows the zero byte before it yields
      // no frame of its own.
      Assert.Equal(MBusFrame.MBusFrameType.SingleCharacter, Parse(new byte[] { 0x00, 0xE5 }, out parsed).Single().FrameType);
    }

    [Fact]
    public void VariableDataLongFrameIsParsedIntoItsRecordsAndSecondaryAddress() {
      // The first eight bytes are the secondary address, as the ConvertToArray assertion confirms;
      // the parser is expected to find the access number and two data records in the rest.
      byte[] userData = { 0x78, 0x56, 0x34, 0x12, 0x2D, 0x2C, 0x01, 0x02, 0x05, 0x00, 0x00, 0x00,
                          0x04, 0x03, 0xE8, 0x03, 0x00, 0x00,
                          0x02, 0xFD, 0x48, 0xE6, 0x00 };
      // L appears twice and covers the control, address and CI bytes plus the user data: 23 + 3 =
      // 26.
      List<byte> rspUd = new List<byte> { 0x68, (byte)(userData.Length + 3), (byte)(userData.Length + 3), 0x68, 0x08, 0x05, 0x72 };
      rspUd.AddRange(userData);
      // Sums every byte after the four-byte header, from the control byte to the last user-data
      // byte; the cast to byte keeps the sum modulo 256.
      rspUd.Add((byte)rspUd.Skip(4).Sum(b => b));
      rspUd.Add(0x16);
      int parsed;

      MBusFrame frame = Parse(rspUd.ToArray(), out parsed).Single();
      MBusApplicationFrameUserVariableDataWithHeader application = MBusApplicationFrameUserVariableDataWithHeader.Parse(frame);

      // parsed covers the whole frame, checksum and stop byte included.
      Assert.Equal(rspUd.Count, parsed);
      Assert.Equal("123456782C2D0102", frame.FrameSecondaryAddress.ToString());
      Assert.Equal(5, application.AccessNumber);
      Assert.Equal(2, application.DataBlocks.Count);
      Assert.Equal(0x03, application.DataBlocks[0].Vif);
      // Data is compared only up to SizeData, so its buffer may be longer than the record's value.
      Assert.Equal(new byte[] { 0xE8, 0x03, 0x00, 0x00 }, application.DataBlocks[0].Data.Take(application.DataBlocks[0].SizeData));
      Assert.Equal(0xFD, application.DataBlocks[1].Vif);
      // The second record has an extension byte after its VIF, held in Vife.
      Assert.Equal(0x48, application.DataBlocks[1].Vife[0]);
      Assert.Equal(2, application.DataBlocks[1].SizeData);

      // Parsing the textual address gives back the eight raw bytes from the frame and the
      // identification number 0x12345678.
      MBusSecondaryAddress address = new MBusSecondaryAddress("123456782C2D0102");
      Assert.Equal(userData.Take(8), address.ConvertToArray());
      Assert.Equal(0x12345678u, address.SectionIdentificationNumber);
      Assert.False(address.IsWildcardSecondaryAddress());
    }

    [Fact]
    public void ProtocolSTDFramesRequestsAndDropsRepliesWithABadBcc() {
      // Std sits between the probes: Host feeds InputFromHost, OutputForDevice feeds Device,
      // Device feeds InputFromDevice and OutputForHost feeds Host.
      ModuleLoader loader = new ModuleLoader(ModuleLibraryTests.WriteConfiguration(ModuleLibraryTests.NewDirectory(),
        string.Format(Probe, "Host") + string.Format(Probe, "Device") + "<Module assembly=\"PelsaRex\" type=\"NorveTia.PelsaRex.MeasureDeviceProtocolSTD\" nickname=\"Std\"/>",
        Wire("Host", "OutputString", "Std", "InputFromHost") + Wire("Std", "OutputForDevice", "Device", "InputString") +
        Wire("Device", "OutputString", "Std", "InputFromDevice") + Wire("Std", "OutputForHost", "Host", "InputString")));
      ProbeModule host = (ProbeModule)loader.FindModule("Host");
      ProbeModule device = (ProbeModule)loader.FindModule("Device");

      // The request "AB" should reach the device as STX, payload, ETX and a block check character
      // equal to the XOR of all of them, as asserted below.
      host.OutputString.Send(new ConnectionPointTypeString { Buffer = "AB" }, host);
      device.OutputString.Send(new ConnectionPointTypeString { Buffer = "\x02OK\x03" + (char)(0x02 ^ 'O' ^ 'K' ^ 0x03) }, device);
      // 'K' ^ 'O' is 0x04 and with STX and ETX the check should be 0x05, so the trailing zero
      // makes this reply invalid and it is dropped.
      device.OutputString.Send(new ConnectionPointTypeString { Buffer = "\x02KO\x03\x00" }, device);
      // No check character at all: also dropped.
      device.OutputString.Send(new ConnectionPointTypeString { Buffer = "\x02OK\x03" }, device);
      // The payload characters XOR to 0x02, STX cancels that to 0x00 and ETX gives 0x03, which
      // matches the last character, so this reply passes.
      device.OutputString.Send(new ConnectionPointTypeString { Buffer = "\x02S42R63\x03\x03" }, device);
      loader.Dispose();

      Assert.Equal("\x02" + "AB\x03" + (char)(0x02 ^ 'A' ^ 'B' ^ 0x03), device.WaitFor<ConnectionPointTypeString>(1).Single().Buffer);
      // Only the payloads of the two valid replies reach the host, in the order sent, without STX,
      // ETX or check character.
      Assert.Equal(new[] { "OK", "S42R63" }, host.WaitFor<ConnectionPointTypeString>(2).Select(reply => reply.Buffer));
    }

    [Fact]
    public void MessageRouterForwardsEachInputToItsOutputOfTheSameKind() {
      ModuleLoader loader = new ModuleLoader(ModuleLibraryTests.WriteConfiguration(ModuleLibraryTests.NewDirectory(),
        string.Format(Probe, "Probe") + "<Module assembly=\"PelsaRex\" type=\"NorveTia.PelsaRex.MessageRouter\" nickname=\"Router\"/>",
        Wire("Probe", "OutputDeviceMessage", "Router", "InputFieldDeviceMessage") + Wire("Router", "OutputFieldDeviceMessage", "Probe", "InputDeviceMessage") +
        Wire("Probe", "OutputModuleCommandReply", "Router", "InputModuleCommandReply") + Wire("Router", "OutputModuleCommandReply", "Probe", "InputModuleCommandReply") +
        Wire("Probe", "OutputModuleCommand", "Router", "InputModuleCommand") + Wire("Router", "OutputModuleCommand", "Probe", "InputCommand") +
        Wire("Probe", "OutputDeviceMessage", "Router", "InputFieldDeviceCommand") + Wire("Router", "OutputFieldDeviceCommand", "Probe", "InputDeviceMessage")));
      ProbeModule probe = (ProbeModule)loader.FindModule("Probe");
      ConnectionPointTypeDeviceData data = new ConnectionPointTypeDeviceData();
      ConnectionPointTypeModuleCommandReply reply = new ConnectionPointTypeModuleCommandReply();
      ConnectionPointTypeModuleCommand command = new ConnectionPointTypeModuleCommand();

      probe.OutputDeviceMessage.Send(data, probe);
      probe.OutputModuleCommandReply.Send(reply, probe);
      probe.OutputModuleCommand.Send(command, probe);
      loader.Dispose();

      // data appears twice because its output has two wires into the router; Received is read
      // directly after Dispose, so the test expects every message handled by then, in the order
      // sent.
      Assert.Equal(new IConnectionPointType[] { data, data, reply, command }, probe.Received);
    }

    [Fact]
    public void MeasureDeviceSendsTheCommandAndRepliesWhenTheDeviceAnswersOrGoesOnAfterATimeout() {
      ModuleLoader loader = new ModuleLoader(ModuleLibraryTests.WriteConfiguration(ModuleLibraryTests.NewDirectory(),
        string.Format(Probe, "Host") + string.Format(Probe, "Device") +
        "<Module assembly=\"PelsaRex\" type=\"NorveTia.PelsaRex.MeasureDevice\" nickname=\"Meter\"><Configuration><Property name=\"Uas\" value=\"" + Guid.NewGuid() + "\"/><Property name=\"DeviceSerialNumber\" value=\"42\"/><Property name=\"TimeoutWaitDeviceReply\" value=\"200\"/></Configuration></Module>",
        Wire("Host", "OutputDeviceCommand", "Meter", "InputFromHost") + Wire("Meter", "OutputForDevice", "Device", "InputString") +
        Wire("Device", "OutputString", "Meter", "InputFromDevice") + Wire("Meter", "OutputForHost", "Host", "InputDeviceMessage") +
        Wire("Host", "OutputModuleCommand", "Meter", "InputCommand")));
      ProbeModule host = (ProbeModule)loader.FindModule("Host");
      ProbeModule device = (ProbeModule)loader.FindModule("Device");
      ConnectionPointTypeDeviceCommand command = new ConnectionPointTypeDeviceCommand { CommandIdentifier = Guid.NewGuid(), CommandType = ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.InitializeDevice };

      host.OutputDeviceCommand.Send(command, host);
      Assert.Equal("S42R63", device.WaitFor<ConnectionPointTypeString>(1).Single().Buffer);
      // The device's answer completes the initialize command, and the host's reply carries the
      // serial number from the configuration.
      device.OutputString.Send(new ConnectionPointTypeString { Buffer = "R63OK" }, device);
      ConnectionPointTypeDeviceCommandReply reply = host.WaitFor<ConnectionPointTypeDeviceCommandReply>(1).Single();
      Assert.Equal(command.CommandIdentifier, reply.CommandIdentifier);
      Assert.Equal(ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Executed, reply.CommandState);
      Assert.Equal("42", reply.DataCollection[ConnectionPointTypeDeviceCommandReply.DataIdentifier.DeviceSerialNumber]);

      // A pulse, a measure enquiry and the same initialize command go out together; the test
      // expects only one more string at the device before it answers, two in all.
      host.OutputModuleCommand.Send(new ConnectionPointTypeModuleCommand { CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.Pulse }, host);
      host.OutputDeviceCommand.Send(new ConnectionPointTypeDeviceCommand { CommandIdentifier = Guid.NewGuid(), CommandType = ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.EnquiryDeviceMeasure }, host);
      host.OutputDeviceCommand.Send(command, host);
      Assert.Equal(2, device.WaitFor<ConnectionPointTypeString>(2).Count);
      device.OutputString.Send(new ConnectionPointTypeString { Buffer = "R63OK" }, device);
      // This answer reaches the host as alarm data rather than as a command reply.
      Assert.Equal(ConnectionPointTypeDeviceData.DataTypeIdentifier.Alarms, host.WaitFor<ConnectionPointTypeDeviceData>(1).Single().DataType);
      // Once the device has answered, the next queued request goes out.
      Assert.Equal(3, device.WaitFor<ConnectionPointTypeString>(3).Count);
      // 400 ms is twice the timeout, so the pending request is given up and new work accepted.
      System.Threading.Thread.Sleep(400);
      host.OutputDeviceCommand.Send(command, host);
      Assert.Equal(4, device.WaitFor<ConnectionPointTypeString>(4).Count);
      loader.Dispose();
      // Only the first initialize produced a command reply; the later requests left none.
      Assert.Single(host.WaitFor<ConnectionPointTypeDeviceCommandReply>(1));
    }

    [Fact]
    public void ModBusEnergyCounterPollsOnPulseAndSendsTheReplyOrStartsAgainAfterATimeout() {
      ModuleLoader loader = new ModuleLoader(ModuleLibraryTests.WriteConfiguration(ModuleLibraryTests.NewDirectory(),
        string.Format(Probe, "Host") + string.Format(Probe, "Device") +
        "<Module assembly=\"PelsaRex\" type=\"NorveTia.PelsaRex.ModBus.MeasureDeviceModBusEnergyCounter\" nickname=\"Counter\"><Configuration><Property name=\"Uas\" value=\"" + Guid.NewGuid() + "\"/><Property name=\"TimeoutWaitDeviceReply\" value=\"100\"/></Configuration></Module>",
        Wire("Host", "OutputModuleCommand", "Counter", "InputCommand") + Wire("Counter", "OutputForDevice", "Device", "InputString") +
        Wire("Device", "OutputString", "Counter", "InputFromDevice") + Wire("Counter", "OutputForHost", "Host", "InputDeviceMessage")));
      ProbeModule host = (ProbeModule)loader.FindModule("Host");
      ProbeModule device = (ProbeModule)loader.FindModule("Device");
      ConnectionPointTypeModuleCommand pulse = new ConnectionPointTypeModuleCommand { CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.Pulse };

      // The first pulse sends "Hello!" to the device, which does not answer.
      host.OutputModuleCommand.Send(pulse, host);
      // 300 ms is past the 100 ms timeout, so the next pulse polls again.
      System.Threading.Thread.Sleep(300);
      host.OutputModuleCommand.Send(pulse, host);
      // This answer reaches the host as device data whose Value is the reply text unchanged.
      device.OutputString.Send(new ConnectionPointTypeString { Buffer = "123456" }, device);
      host.OutputModuleCommand.Send(pulse, host);
      loader.Dispose();

      // The test expects exactly two requests: the last pulse sends none.
      Assert.Equal(new[] { "Hello!", "Hello!" }, device.WaitFor<ConnectionPointTypeString>(2).Select(request => request.Buffer));
      Assert.Equal("123456", host.WaitFor<ConnectionPointTypeDeviceData>(1).Single().DataCollection[ConnectionPointTypeDeviceData.DataIdentifier.Value]);
    }
  }
}
