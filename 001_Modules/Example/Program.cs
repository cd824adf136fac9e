/*
 * Runs a console client that loads its own modules from ClientConfiguration.xml, adds the
 * DedaloWcfProxyServer module and registers itself as that module's listener. On the first
 * Connected status, it sends the server the module commands that create and wire one meter's
 * modules. After that, it prints each notification. A pool thread blocks until the tenth device
 * data message has arrived, then sends one device command that sets the meter's primary address to
 * 6. The two threads share the data counter and the event that joins them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.UtilityLibrary;

namespace NorveTia.DedaloClient.Example
{
    /// <summary>
    /// Example of the DedaloClient library: connects to the PelsaRex server, builds on it the module graph
    /// for one meter as M-Bus Master does (with the meter stand-in in MediaHandlerRs232's place),
    /// prints what the server notifies and sends one device command.
    /// </summary>
    internal class Program : DedaloWcfProxyServer.INotification
    {
        /// <summary>
        /// The same Guid goes into the EnergyCounter's Uas property and into the device command's
        /// UasDevice.
        /// </summary>
        private static readonly Guid _uasMeter = new Guid("0b6c6f3e-5d1a-4c47-9a61-2f0e5a7c1001");

        private DedaloWcfProxyServer _client;
        /// <summary>
        /// The graph is built on the first Connected status only; a later reconnection prints its
        /// status but sends no module commands again.
        /// </summary>
        private bool _isFirstConnection = true;
        /// <summary>
        /// Counts device data messages, which may arrive on several threads; only the step to 10
        /// releases the command thread.
        /// </summary>
        private int _counterData;
        /// <summary>
        /// Manual reset, so once set it stays set; the command thread waits on it just once.
        /// </summary>
        private readonly ManualResetEvent _eventDataReceived = new ManualResetEvent(false);

        private static void Main(string[] args)
        {
            // The constructor already creates, wires and runs every module the file declares.
            ModuleLoader loader = new ModuleLoader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClientConfiguration.xml"));

            Program program = new Program();
            // Created through the same loader with run set to true, so it runs at once. Dispose at
            // the end also shuts it down, and first, since it is the last module created.
            program._client = (DedaloWcfProxyServer)loader.CreateModule(@"<Module assembly=""DedaloClient"" type=""NorveTia.DedaloClient.DedaloWcfProxyServer"" nickname=""DedaloWcfProxyServer""><Configuration><Property name=""WcfEndpointConfigurationName"" value=""PelsaRexEndpoint_IPelsaRexCommand""/></Configuration></Module>", true);
            // Registered only after _client is set, because the status callback calls
            // BuildMeterGraph, which sends through _client.
            program._client.RegisterListener(program);
            Console.WriteLine("Connecting to the PelsaRex server, press ENTER to quit");

            // Once some data arrived, change the meter's primary address from 5 to 6
            ThreadPool.QueueUserWorkItem(state =>
            {
                // If ENTER comes before ten data messages, this wait never ends; the pool thread
                // is a background thread, so it does not keep the process alive.
                program._eventDataReceived.WaitOne();
                ConnectionPointTypeDeviceCommand command = new ConnectionPointTypeDeviceCommand();
                command.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Command;
                command.TimeStamp = DateTime.Now;
                command.CommandIdentifier = Guid.NewGuid();
                command.UasDevice = _uasMeter;
                command.CommandType = ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePhysicalAddress;
                command.CommandParameterCollection = new Dictionary<ConnectionPointTypeDeviceCommand.CommandParameterIdentifier, string>();
                command.CommandParameterCollection.Add(ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode, ConnectionPointTypeDeviceCommand.CommandAddressingModes.DevicePhysicalAddress.ToString());
                // Parameter values are text; 6 replaces the PrimaryAddress 5 given to
                // EnergyCounter in BuildMeterGraph.
                command.CommandParameterCollection.Add(ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DevicePhysicalAddress, "6");
                command.CommandParameterCollection.Add(ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceAddressingMode, "Primary");
                Console.WriteLine("Device command {0} {1}: primary address 6", command.CommandType, command.CommandIdentifier);
                // The server sends it on its ClientFieldDeviceCommand output, which
                // BuildMeterGraph wired to EnergyCounter.InputFromHost.
                program._client.ExecuteFieldDeviceCommand(command);
            });

            Console.ReadLine();
            // Unbinds every wire, then shuts the modules down, the last created first.
            loader.Dispose();
        }

        public void OnServerConnectionStatusChange(DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus status)
        {
            Console.WriteLine("Server connection: {0}", status);
            if (status == DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.Connected && _isFirstConnection)
            {
                _isFirstConnection = false;
                BuildMeterGraph();
            }
        }

        public void OnServerCommandReply(ConnectionPointTypeModuleCommandReply reply)
        {
            // The state is Executed, or Refused when the server caught an exception, such as a
            // wire naming a module not yet created.
            Console.WriteLine("Module command {0}: {1}", reply.CommandIdentifier, reply.CommandState);
        }

        public void OnFieldDeviceData(ConnectionPointTypeDeviceData data)
        {
            string measure = string.Empty;
            foreach (KeyValuePair<ConnectionPointTypeDeviceData.DataIdentifier, string> item in data.DataCollection)
            {
                // Only the Value item is printed as the hex text of its chars; the other items are
                // printed as they are.
                measure += string.Format(" {0}={1}", item.Key, item.Key == ConnectionPointTypeDeviceData.DataIdentifier.Value ? StringConverter.Ascii2Hex(item.Value) : item.Value);
            }
            Console.WriteLine("Data {0} {1}:{2}", data.UasDevice, data.DataType, measure);
            // Interlocked.Increment returns the new count, so exactly one notification sees 10 and
            // sets the event; later ones only print.
            if (Interlocked.Increment(ref _counterData) == 10)
            {
                _eventDataReceived.Set();
            }
        }

        public void OnFieldDeviceCommandReply(ConnectionPointTypeDeviceCommandReply reply)
        {
            Console.WriteLine("Device command reply {0} {1}: {2}", reply.UasDevice, reply.CommandIdentifier, reply.CommandState);
        }

        public void OnFieldDeviceDiagnostic(ConnectionPointTypeDeviceDiagnostic diagnostic)
        {
            Console.WriteLine("Diagnostic {0}", diagnostic.DiagnosticType);
        }

        /// <summary>
        /// Sends the module commands with which M-Bus Master builds the graph of one meter.
        /// </summary>
        private void BuildMeterGraph()
        {
            // Order matters: each wire names nicknames created by earlier commands, and the
            // server's CreateWire throws for an unknown nickname, which comes back as a Refused
            // reply.
            AddModuleInstance("ModuleLibrary", "NorveTia.ModuleLibrary.Modules.PulseGenerator", "PulseGenerator",
                              @"<Property name=""PulseFrequency"" value=""20""/>");
            AddModuleInstance("PelsaRex", "NorveTia.PelsaRex.MeasureDeviceSelector", "DeviceSelector",
                              @"<Property name=""TimeoutWaitMeasureDeviceReply"" value=""3000""/><Property name=""TimeoutWaitMeasureDeviceNextDataReply"" value=""500""/>");
            // Meters declares one meter: kind Threephase, primary address 5, secondary address
            // 123456783AD40102 (identification 12345678, manufacturer 3AD4, version 01, medium
            // 02), 2400 baud, 1250000 Wh imported, 30000 Wh exported, 2300 W. Its baud rate must
            // equal the line's BaudRate 2400, or the meter ignores every frame.
            AddModuleInstance("MBusMeterStandIn", "NorveTia.Stubs.MBusMeterStandIn", "MediaHandlerRs232",
                              @"<Property name=""Meters"" value=""Threephase,5,123456783AD40102,2400,1250000,30000,2300""/><Property name=""BaudRate"" value=""2400""/>");
            // These two wires form a loop: frames go to the meter's Input, and its answers come
            // back from Output to InputFromDevice.
            AddModuleWire("DeviceSelector", "OutputForDevice", "MediaHandlerRs232", "Input");
            AddModuleWire("MediaHandlerRs232", "Output", "DeviceSelector", "InputFromDevice");
            // PrimaryAddress and SecondaryAddress match the meter declared above; that meter
            // answers only its primary address, or 253 once selected, and stays silent on 255.
            AddModuleInstance("PelsaRex", "NorveTia.PelsaRex.MBus.MeasureDeviceMBusEnergyCounter", "EnergyCounter",
                              "<Property name=\"Uas\" value=\"" + _uasMeter + "\"/>" +
                              "<Property name=\"PrimaryAddress\" value=\"5\"/>" +
                              "<Property name=\"SecondaryAddress\" value=\"123456783AD40102\"/>" +
                              "<Property name=\"TimeoutWaitDeviceReply\" value=\"10000\"/>" +
                              "<Property name=\"DelayDeviceEnquiry\" value=\"1000\"/>" +
                              "<Property name=\"AddressMode\" value=\"Primary\"/>" +
                              "<Property name=\"ExclusiveEnquireMultiframeData\" value=\"true\"/>");
            // No command here creates DedaloWcfProxyClient, so this wire and the one to its
            // InputFieldDeviceMessage are refused unless the server already has a module with that
            // nickname.
            AddModuleWire("DedaloWcfProxyClient", "ClientFieldDeviceCommand", "EnergyCounter", "InputFromHost");
            AddModuleWire("EnergyCounter", "OutputForDevice", "DeviceSelector", "InputFromHost");
            AddModuleWire("DeviceSelector", "?NorveTia.ModuleLibrary.ConnectionPoints.ConnectionPointTypeString", "EnergyCounter", "InputFromDevice");
            AddModuleWire("EnergyCounter", "OutputForHost", "DedaloWcfProxyClient", "InputFieldDeviceMessage");
            AddModuleWire("PulseGenerator", "Output", "EnergyCounter", "InputCommand");
        }

        private void AddModuleInstance(string assembly, string type, string nickname, string properties)
        {
            ConnectionPointTypeModuleCommand command = NewModuleCommand(ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleInstance);
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleAssembly, assembly);
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleType, type);
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.InstanceNickname, nickname);
            // The server puts properties unchanged between the Configuration tags. It reads only
            // this parameter with TryGetValue; the other three are required, and a missing one
            // makes the command Refused.
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleConfiguration, properties);
            Console.WriteLine("Module command {0} {1}: {2}", command.CommandType, command.CommandIdentifier, nickname);
            _client.ExecuteCommand(command);
        }

        private void AddModuleWire(string source, string output, string target, string input)
        {
            ConnectionPointTypeModuleCommand command = NewModuleCommand(ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire);
            // The server hands this element to ModuleLoader.CreateWire, which looks up both
            // nicknames before binding the named connection points.
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration,
                string.Format("<Wire sourceModuleNickname=\"{0}\" sourceConnectionPoint=\"{1}\" targetModuleNickname=\"{2}\" targetConnectionPoint=\"{3}\"/>", source, output, target, input));
            Console.WriteLine("Module command {0} {1}: {2}.{3} -> {4}.{5}", command.CommandType, command.CommandIdentifier, source, output, target, input);
            _client.ExecuteCommand(command);
        }

        /// <summary>
        /// Each command gets a fresh Guid and an empty parameter dictionary. The server copies
        /// CommandIdentifier into its reply, so the identifier OnServerCommandReply prints matches
        /// the line printed when the command was sent.
        /// </summary>
        private static ConnectionPointTypeModuleCommand NewModuleCommand(ConnectionPointTypeModuleCommand.CommandTypeIdentifier type)
        {
            ConnectionPointTypeModuleCommand command = new ConnectionPointTypeModuleCommand();
            command.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command.TimeStamp = DateTime.Now;
            command.CommandIdentifier = Guid.NewGuid();
            command.CommandType = type;
            command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            return command;
        }
    }
}
