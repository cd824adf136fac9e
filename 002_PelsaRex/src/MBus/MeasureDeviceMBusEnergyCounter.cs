/*
 * Drives one M-Bus energy counter. Host commands for this device's Uas are queued, and bytes from
 * the bus are collected in a string buffer, parsed into MBus frames, filtered by address and
 * queued as received frames. Each Pulse module command runs HandleNetworkProtocol, but only when
 * the round-robin list and the ownership slots allow it. Run picks the addressing mode and first
 * protocol phase and puts the device at the head of the round-robin list, and Shutdown undoes
 * this. Every sent frame is kept as outstanding so a one-shot reply timer can resend it, and after
 * the last retry a 100 ms delay timer resets the protocol phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Timers;
using log4net;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.UtilityLibrary;

namespace NorveTia.PelsaRex.MBus
{
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {
        /// <summary>
        /// One logger for the class; every message carries the device Name and Uas so lines from
        /// several counters can be told apart.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MeasureDeviceMBusEnergyCounter));

        /// <summary>
        /// Serialized MBus frames leave through this output as strings; SendToFieldDevice is the
        /// only sender here.
        /// </summary>
        [AttributeConnectionPointOutput("OutputForDevice")]
        private ConnectionPointOutput<ConnectionPointTypeString> _outputForFieldDevice = new ConnectionPointOutput<ConnectionPointTypeString>("OutputForDevice");
        /// <summary>
        /// Replies to host commands go out here: Executed when the device acknowledges, Refused
        /// after the final reply timeout.
        /// </summary>
        [AttributeConnectionPointOutput("OutputForHost")]
        private ConnectionPointOutput<ConnectionPointTypeDeviceMessage> _outputForHost = new ConnectionPointOutput<ConnectionPointTypeDeviceMessage>("OutputForHost");

        /// <summary>
        /// Compared with _counterTransmissionError after it is incremented. With the counter at 0,
        /// the first two timeouts resend the frame and the third gives up: one send plus two
        /// retries.
        /// </summary>
        private const int _maximumNumberTransmissionRetries = 3;
        /// <summary>
        /// Host commands addressed to this Uas, enqueued by OnInputFromHost through a
        /// Queue.Synchronized wrapper, so readers should also go through a synchronized wrapper.
        /// </summary>
        private Queue _queueCommandAddressedMeasureDevice;
        /// <summary>
        /// Frames from the bus that passed the address filter in ParseReceivedFieldData, in arrival
        /// order.
        /// </summary>
        private Queue _queueFrameReceivedFromMeasureDevice;

        /// <summary>
        /// Last frame given to SendToFieldDevice; the reply timeout resends this same object and
        /// clears it after the last retry.
        /// </summary>
        private MBusFrame _outstandingNativeCommand;
        /// <summary>
        /// Host command whose frame is outstanding; on final timeout its type decides whether a
        /// Refused reply is sent.
        /// </summary>
        private ConnectionPointTypeDeviceCommand _outstandingStandardCommand;

        /// <summary>
        /// Maps each supported host command type to a converter that builds its MBus frame; filled
        /// once in the constructor.
        /// </summary>
        private Dictionary<ConnectionPointTypeDeviceCommand.CommandTypeIdentifier, ConverterDedaloCommandToFieldDeviceCommand>
            _dictionaryHandlersCommand;
        /// <summary>
        /// Current protocol step, set by Run and by the fault delay timer.
        /// </summary>
        private NetworkProtocolPhase _phaseNetworkProtocol;

        /// <summary>
        /// What the configured addresses allow: Primary, Secondary or Both.
        /// </summary>
        private AddressingMode _addressingSupportedMode;
        /// <summary>
        /// Mode actually used: it picks the address filter for received frames and the phase set
        /// after a fault.
        /// </summary>
        private AddressingMode _addressingInUseMode;

        /// <summary>
        /// Both timers are one-shot, and each Start method creates a new instance, so the field
        /// holds the latest one.
        /// </summary>
        private Timer _timerWaitDeviceReply;
        private Timer _timerDelayAfterCommunicationFault;

        /// <summary>
        /// Received characters not yet consumed by MBusFrame.Parse; a partial frame waits here
        /// until more data arrives.
        /// </summary>
        private String _bufferReceivedFieldData;
        /// <summary>
        /// Counts reply timeouts for the outstanding frame; set to 0 in the constructor.
        /// </summary>
        private int _counterTransmissionError;

        private byte _mbusPrimaryAddress;
        private MBusSecondaryAddress _mbusSecondaryAddress;

        private bool _mbusPrimaryAddressMaster2SlaveFrameFCB;
        private bool _mbusSecondaryAddressMaster2SlaveFrameFCB;
        private bool _mbusPrimaryAddressSlave2MasterFrameFCB;
        private bool _mbusSecondaryAddressSlave2MasterFrameFCB;

        /// <summary>
        /// Maps the control information function code of a received frame to its handler; built in
        /// the constructor.
        /// </summary>
        private Dictionary<MBusFrame.MBusControlInformationFieldFunctionCode, HandlerFieldToHostControlInformation>
            _dictionaryHandlersFieldToHostControlInformation;
        /// <summary>
        /// Phase to enter once selection by secondary address is answered; set to
        /// EnquireStandardData wherever the phase is set to SelectDeviceBySecondaryAddress here.
        /// </summary>
        private NetworkProtocolPhase _phaseOnReplySelectDeviceBySecondaryAddress;

        private DateTime? _timestampLastDeviceEnquiry;
        private DateTime? _timestampBaudRateChangeCommand;

        /// <summary>
        /// Only Pulse commands are acted on; any other command type matches no case and does
        /// nothing.
        /// </summary>
        [AttributeConnectionPointInput("InputCommand")]
        private void OnInputCommand(ConnectionPointTypeModuleCommand command, ModuleBase sender)
        {
            switch (command.CommandType)
            {
                case ConnectionPointTypeModuleCommand.CommandTypeIdentifier.Pulse:
                {
                    // Round-robin order: is this device my turn?
                    lock (_lockOwnerExclusiveEnquireMultiframeData)
                    {
                        // If another device holds exclusive multiframe enquiry, this device skips
                        // the pulse; an empty slot or one owned by this Uas lets it continue.
                        if (_ownerExclusiveEnquireMultiframeData.HasValue)
                        {
                            if (_ownerExclusiveEnquireMultiframeData.Value != Uas) {
                                return;
                            }
                        }
                    }
                    lock (_lockOwnerActiveDeviceSelectionBySecondaryAddress)
                    {
                        // While some device holds an active selection by secondary address, the
                        // round-robin check and rotation are skipped, and every device that passed
                        // the multiframe check goes on to handle the pulse.
                        if (!_ownerActiveDeviceSelectionBySecondaryAddress.HasValue)
                        {
                            // The list lock is taken while the selection lock is held, so the
                            // selection check and the rotation happen as one step.
                            lock (_lockListRoundRobinOrder)
                            {
                                // Only the device at the head may go on, and it moves itself to
                                // the tail. Example: with [A, B, C] a pulse for B returns, while a
                                // pulse for A leaves [B, C, A] and A runs the protocol.
                                if (_listRoundRobinOrder[0] != Uas)
                                {
                                    return;
                                }
                                _listRoundRobinOrder.RemoveAt(0);
                                _listRoundRobinOrder.Add(Uas);
                            }
                        }
                    }
                    // Reached only after all checks pass, and called outside the locks.
                    HandleNetworkProtocol();
                    break;
                }
            }
        }

        [AttributeConnectionPointInput("InputFromHost")]
        private void OnInputFromHost(ConnectionPointTypeDeviceCommand command, ModuleBase sender)
        {
            // Commands for any other Uas are dropped, so one host output can feed several devices.
            if (command.UasDevice != Uas)
            {
                return;
            }

            // The wrapper shares the underlying queue, so this enqueue is serialized with other
            // synchronized-wrapper calls made from input or timer threads.
            Queue synchronizedQueueCommandAddressedDevice = Queue.Synchronized(_queueCommandAddressedMeasureDevice);
            synchronizedQueueCommandAddressedDevice.Enqueue(command);
        }

        [AttributeConnectionPointInput("InputFromDevice")]
        private void OnInputFromDevice(ConnectionPointTypeString data, ModuleBase sender)
        {
            // Data is appended before parsing, so a frame split across several inputs is parsed
            // once its last part arrives.
            StoreReceivedFieldData(data, sender);
            ParseReceivedFieldData(sender);
        }

        /// <summary>
        /// Sets the addresses and the first phase and puts the device in the round-robin list;
        /// until then a pulse for this Uas cannot pass the round-robin check.
        /// </summary>
        public override void Run()
        {
            _logger.InfoFormat("Device {0} (Uas {1}) Started", base.Name, Uas.ToString());

            _mbusPrimaryAddress = PrimaryAddress;
            // An empty SecondaryAddress leaves _mbusSecondaryAddress null, which the mode choice
            // below reads as having no secondary address.
            if (SecondaryAddress != String.Empty)
                _mbusSecondaryAddress = new MBusSecondaryAddress(SecondaryAddress);

            // The reserved primary value that selects by secondary address rules out primary
            // addressing. Example: primary 5 with a secondary address gives supported Both and in
            // use Primary; the reserved value with a secondary address gives Secondary for both.
            // The reserved value with no secondary address matches no branch.
            if (_mbusPrimaryAddress != MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress && _mbusSecondaryAddress != null)
            {
                _addressingSupportedMode = AddressingMode.Both;
                _addressingInUseMode = AddressingMode.Primary;
            }
            if (_mbusPrimaryAddress != MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress && _mbusSecondaryAddress == null)
            {
                _addressingSupportedMode = AddressingMode.Primary;
                _addressingInUseMode = AddressingMode.Primary;
            }
            if (_mbusPrimaryAddress == MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress && _mbusSecondaryAddress != null)
            {
                _addressingSupportedMode = AddressingMode.Secondary;
                _addressingInUseMode = AddressingMode.Secondary;
            }
            // A configured AddressMode overrides the choice only when the supported mode allows
            // it; any other text, or a mode that is not supported, keeps the choice made above.
            if (AddressMode.Length > 0)
            {
                if (AddressMode == "Primary")
                {
                    if (_addressingSupportedMode == AddressingMode.Both ||
                        _addressingSupportedMode == AddressingMode.Primary)
                        _addressingInUseMode = AddressingMode.Primary;
                }
                if (AddressMode == "Secondary")
                {
                    if (_addressingSupportedMode == AddressingMode.Both ||
                        _addressingSupportedMode == AddressingMode.Secondary)
                        _addressingInUseMode = AddressingMode.Secondary;
                }
            }

            // Primary use starts by initializing the device; secondary use first selects the
            // device by secondary address and then enquires standard data.
            if (_addressingInUseMode == AddressingMode.Primary || _addressingInUseMode == AddressingMode.Both)
            {
                _phaseNetworkProtocol = NetworkProtocolPhase.InitializeFieldDevice;
            }
            else
            {
                _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
                _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
            }

            // Putting this Uas at index 0 makes it the device the next pulse lets through.
            lock (_lockListRoundRobinOrder)
            {
                _listRoundRobinOrder.Insert(0, Uas);   //insert first in round robin order
            }
        }

        /// <summary>
        /// Stops both timers and clears each ownership slot only if this Uas holds it, so slots
        /// held by other devices stay as they are; then the device leaves the round-robin list.
        /// </summary>
        public override void Shutdown()
        {
            _logger.InfoFormat("Device {0} (Uas {1}) Stopped", base.Name, Uas.ToString());

            StopTimerWaitDeviceReply();
            StopTimerDelayAfterCommunicationFault();

            lock (_lockOwnerSelectedDeviceAsTargetForSecondaryAddressMessages)
            {
                if (_ownerSelectedDeviceAsTargetForSecondaryAddressMessages.HasValue)
                {
                    if (_ownerSelectedDeviceAsTargetForSecondaryAddressMessages.Value == Uas)
                    {
                        _ownerSelectedDeviceAsTargetForSecondaryAddressMessages = null;
                    }
                }
            }

            lock (_lockOwnerActiveDeviceSelectionBySecondaryAddress)
            {
                if (_ownerActiveDeviceSelectionBySecondaryAddress.HasValue)
                {
                    if (_ownerActiveDeviceSelectionBySecondaryAddress.Value == Uas)
                    {
                        _ownerActiveDeviceSelectionBySecondaryAddress = null;
                    }
                }
            }

            lock (_lockOwnerExclusiveEnquireMultiframeData)
            {
                if (_ownerExclusiveEnquireMultiframeData.HasValue)
                {
                    if (_ownerExclusiveEnquireMultiframeData.Value == Uas)
                    {
                        _ownerExclusiveEnquireMultiframeData = null;
                    }
                }
            }

            lock (_lockListRoundRobinOrder)
            {
                _listRoundRobinOrder.Remove(Uas);
            }
        }

        /// <summary>
        /// Queues and both dictionaries are built here, before Run, so inputs that arrive early
        /// find them ready.
        /// </summary>
        public MeasureDeviceMBusEnergyCounter()
        {
            _queueCommandAddressedMeasureDevice = new Queue();
            _queueFrameReceivedFromMeasureDevice = new Queue();

            _outstandingNativeCommand = null;
            _outstandingStandardCommand = null;

            _counterTransmissionError = 0;
            _timestampLastDeviceEnquiry = null;

            InitializeVocabularyCommand();
            InitializeBindingHandlersFieldToHostControlInformation();

            _bufferReceivedFieldData = String.Empty;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each function code can be bound only once;
        /// a code not added here has no handler.
        /// </summary>
        private void InitializeBindingHandlersFieldToHostControlInformation()
        {
            _dictionaryHandlersFieldToHostControlInformation = new Dictionary<MBusFrame.MBusControlInformationFieldFunctionCode, HandlerFieldToHostControlInformation>();

            _dictionaryHandlersFieldToHostControlInformation.Add(MBusFrame.MBusControlInformationFieldFunctionCode.ApplicationErrors, new HandlerFieldToHostControlInformation(HandlerFieldToHostControlInformationApplicationErrors));
            _dictionaryHandlersFieldToHostControlInformation.Add(MBusFrame.MBusControlInformationFieldFunctionCode.Alarms, new HandlerFieldToHostControlInformation(HandlerFieldToHostControlInformationAlarms));
            _dictionaryHandlersFieldToHostControlInformation.Add(MBusFrame.MBusControlInformationFieldFunctionCode.VariableDataWithHeader, new HandlerFieldToHostControlInformation(HandlerFieldToHostControlInformationVariableDataWithHeader));
            _dictionaryHandlersFieldToHostControlInformation.Add(MBusFrame.MBusControlInformationFieldFunctionCode.VariableResponseWithoutHeader, new HandlerFieldToHostControlInformation(HandlerFieldToHostControlInformationVariableResponseWithoutHeader));
            _dictionaryHandlersFieldToHostControlInformation.Add(MBusFrame.MBusControlInformationFieldFunctionCode.VariableResponseWithHeader, new HandlerFieldToHostControlInformation(HandlerFieldToHostControlInformationVariableResponseWithHeader));
        }

        /// <summary>
        /// ConvertDeviceCommandToMBusFrame refuses any command type that is not added here.
        /// </summary>
        private void InitializeVocabularyCommand()
        {
            this._dictionaryHandlersCommand = new Dictionary<ConnectionPointTypeDeviceCommand.CommandTypeIdentifier, ConverterDedaloCommandToFieldDeviceCommand>();

            _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDeviceEnergyCounter, new ConverterDedaloCommandToFieldDeviceCommand(this.HandlerHostToFieldResetDeviceEnergyCounter));
            _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDevicePartialEnergyCounters, new ConverterDedaloCommandToFieldDeviceCommand(this.HandlerHostToFieldResetDevicePartialEnergyCounters));
            _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceBaudRate, new ConverterDedaloCommandToFieldDeviceCommand(this.HandlerHostToFieldSetDeviceBaudRate));
            _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceLogicalAddress, new ConverterDedaloCommandToFieldDeviceCommand(this.HandlerHostToFieldSetDeviceLogicalAddress));
            _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePhysicalAddress, new ConverterDedaloCommandToFieldDeviceCommand(this.HandlerHostToFieldSetDevicePhysicalAddress));
            _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePublishedInformation, new ConverterDedaloCommandToFieldDeviceCommand(this.HandlerHostToFieldSetDevicePublishedInformation));
            _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StartDevicePartialEnergyCounters, new ConverterDedaloCommandToFieldDeviceCommand(this.HandlerHostToFieldStartDevicePartialEnergyCounters));
            _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StopDevicePartialEnergyCounters, new ConverterDedaloCommandToFieldDeviceCommand(this.HandlerHostToFieldStopDevicePartialEnergyCounters));
        }

        /// <summary>
        /// Records the frame as outstanding before sending, so a reply timeout can resend the same
        /// frame. The reply timer is not started here; the timeout path starts it again after
        /// resending.
        /// </summary>
        private void SendToFieldDevice(MBusFrame frameMBus)
        {
            string serializedFrameMBus = frameMBus.Serialize();
            _outstandingNativeCommand = frameMBus;

            ConnectionPointTypeString typeString = new ConnectionPointTypeString();
            typeString.Buffer = serializedFrameMBus;
            _outputForFieldDevice.Send(typeString, this);
        }

        /// <summary>
        /// Logs a warning and returns null for a type with no entry, so callers must check for null
        /// before sending.
        /// </summary>
        private MBusFrame ConvertDeviceCommandToMBusFrame(ConnectionPointTypeDeviceCommand command)
        {
            if (!_dictionaryHandlersCommand.Keys.Contains(command.CommandType))
            {
                _logger.WarnFormat("Device {0} (Uas {1}) does not support command {2}", base.Name, Uas.ToString(), command.CommandType);
                return null;
            }
            return _dictionaryHandlersCommand[command.CommandType](command);
        }

        /// <summary>
        /// Runs 100 ms after a fault. Primary mode restarts with device initialization; Secondary
        /// or Both restarts with selection by secondary address followed by a standard data
        /// enquiry. It only sets the phase, which the next allowed pulse acts on.
        /// </summary>
        private void OnDelayAfterCommunicationFaultElapsed(Object source, ElapsedEventArgs e)
        {
            if (_addressingInUseMode == AddressingMode.Primary)
            {
                this._phaseNetworkProtocol = NetworkProtocolPhase.InitializeFieldDevice;
            }
            else
            {
                _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
                this._phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread of the timer, so it can overlap the input handlers.
        /// </summary>
        private void OnWaitDeviceReplyTimeElapsed(Object source, ElapsedEventArgs e)
        {
            _logger.WarnFormat("Device {0} (Uas {1}) timeout waiting reply to last sent command", base.Name, Uas.ToString());
            _counterTransmissionError++;
            // Retries only while under the limit and while a frame is outstanding. Example: the
            // counter goes from 0 to 1, then to 2, on the first two timeouts, and each time the
            // frame is resent; the third timeout makes it 3 and gives up.
            if (_counterTransmissionError < _maximumNumberTransmissionRetries && _outstandingNativeCommand != null)
            {
                // one or more retries
                _logger.WarnFormat("Device {0} (Uas {1}) Try again oustanding command transmission (retry counter {2})", base.Name, Uas.ToString(), _counterTransmissionError);
                SendToFieldDevice(_outstandingNativeCommand);
                StartTimerWaitDeviceReply();
            }
            else
            {
                // timeout
                _outstandingNativeCommand = null;
                // EnquiryDeviceMeasure and InitializeDevice get no reply on failure; any other
                // outstanding host command is answered Refused, with no data.
                if (_outstandingStandardCommand != null &&
                    _outstandingStandardCommand.CommandType != ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.EnquiryDeviceMeasure &&
                    _outstandingStandardCommand.CommandType != ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.InitializeDevice)
                {
                    ConnectionPointTypeDeviceCommandReply connectionPointTypeDeviceCommandReply =
                        new ConnectionPointTypeDeviceCommandReply();
                    connectionPointTypeDeviceCommandReply.Sender = this;
                    connectionPointTypeDeviceCommandReply.TimeStamp = DateTime.Now;
                    connectionPointTypeDeviceCommandReply.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;
                    connectionPointTypeDeviceCommandReply.UasDevice = Uas;
                    connectionPointTypeDeviceCommandReply.CommandIdentifier = _outstandingStandardCommand.CommandIdentifier;
                    connectionPointTypeDeviceCommandReply.CommandState =
                        ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Refused;
                    connectionPointTypeDeviceCommandReply.DataCollection = null;
                    _outputForHost.Send(connectionPointTypeDeviceCommandReply, this);       
                }
                _outstandingStandardCommand = null;

                // Each ownership slot held by this Uas is released, so other devices are not
                // blocked by a device that stopped answering.
                lock (_lockOwnerSelectedDeviceAsTargetForSecondaryAddressMessages)
                {
                    if (_ownerSelectedDeviceAsTargetForSecondaryAddressMessages.HasValue)
                    {
                        if (_ownerSelectedDeviceAsTargetForSecondaryAddressMessages.Value == Uas)
                        {
                            _ownerSelectedDeviceAsTargetForSecondaryAddressMessages = null;
                        }
                    }
                }

                lock (_lockOwnerActiveDeviceSelectionBySecondaryAddress)
                {
                    if (_ownerActiveDeviceSelectionBySecondaryAddress.HasValue)
                    {
                        if (_ownerActiveDeviceSelectionBySecondaryAddress.Value == Uas)
                        {
                            _ownerActiveDeviceSelectionBySecondaryAddress = null;
                        }
                    }
                }


                lock (_lockOwnerExclusiveEnquireMultiframeData)
                {
                    if (_ownerExclusiveEnquireMultiframeData.HasValue)
                    {
                        if (_ownerExclusiveEnquireMultiframeData.Value == Uas)
                        {
                            _ownerExclusiveEnquireMultiframeData = null;
                        }
                    }
                }

                // Starts the 100 ms delay after which the protocol phase is reset.
                OnFieldDeviceCommunicationFault();
            }
        }

        private void StoreReceivedFieldData(ConnectionPointTypeString data, ModuleBase sender)
        {
            _bufferReceivedFieldData = _bufferReceivedFieldData + data.Buffer;
        }

        private void ParseReceivedFieldData(ModuleBase sender)
        {
            // The string buffer is turned into raw bytes through its hex form before parsing.
            byte[] byteStreamOfFieldData = StringConverter.Hex2ByteArray(StringConverter.Ascii2Hex(this._bufferReceivedFieldData));

            // Hex dump for the debug log only; for example, bytes 10 and 255 give "0A FF ".
            String contentReceivedFieldData = String.Empty;
            foreach (byte aByte in byteStreamOfFieldData)
            {
                contentReceivedFieldData = contentReceivedFieldData + aByte.ToString("X2") + " ";
            }
            _logger.DebugFormat("Device {0} (Uas {1}) Parse received data {2}", base.Name, Uas.ToString(), contentReceivedFieldData);

            int numberOfBytesTreated = 0;
            List<MBusFrame> listReceivedMBusFrame = MBusFrame.Parse(byteStreamOfFieldData, out numberOfBytesTreated);
            _logger.DebugFormat("Device {0} (Uas {1}) Parse received data has treated {2} bytes, remove them", base.Name, Uas.ToString(), numberOfBytesTreated);
            // The consumed prefix is removed before the null check, so consumed data is dropped
            // even when no frame comes back, and an incomplete tail stays for the next call.
            _bufferReceivedFieldData = _bufferReceivedFieldData.Remove(0, numberOfBytesTreated);
            if (listReceivedMBusFrame == null)
            {
                return;
            }

            Queue synchronizedQueueFrameReceivedFromField = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
            foreach (MBusFrame aFrame in listReceivedMBusFrame)
            {
                // Frames that are neither short nor long always pass; short and long frames pass
                // only if their address matches the mode in use. Example: in Primary mode with
                // address 5, a long frame from address 7 is dropped. In Both mode every frame
                // passes.
                if ((aFrame.FrameType != MBusFrame.MBusFrameType.ShortFrame && aFrame.FrameType != MBusFrame.MBusFrameType.LongFrame) ||
                    ((_addressingInUseMode != AddressingMode.Primary || aFrame.FramePrimaryAddress == _mbusPrimaryAddress) &&
                    (_addressingInUseMode != AddressingMode.Secondary || aFrame.FrameSecondaryAddress.ToString() == _mbusSecondaryAddress.ToString())))
                {
                    synchronizedQueueFrameReceivedFromField.Enqueue(aFrame);
                }
            }
        }

        private void OnFieldDeviceData(MBusFrame frame)
        {
            _logger.DebugFormat("Device {0} (Uas {1}) Received an MBus long frame from field device", base.Name, Uas.ToString());
            // Dispatches on the control information function code; a code with no entry makes the
            // dictionary indexer throw KeyNotFoundException.
            _dictionaryHandlersFieldToHostControlInformation[frame.FrameInformationFunctionCode](frame);
        }

        /// <summary>
        /// Logs and starts the delay timer; recovery happens in
        /// OnDelayAfterCommunicationFaultElapsed.
        /// </summary>
        private void OnFieldDeviceCommunicationFault()
        {
            _logger.WarnFormat("Device {0} (Uas {1}) communication fault", base.Name, Uas.ToString());

            StartTimerDelayAfterCommunicationFault();
        }

        /// <summary>
        /// Nothing is sent when there is no host command.
        /// </summary>
        private void OnFieldDeviceAcknowledgeToSentCommand(ConnectionPointTypeDeviceCommand sentStandardCommand, MBusFrame sentNativeCommand)
        {
            if (sentStandardCommand != null)
            {
                switch (sentStandardCommand.CommandType)
                {
                    // Address changes take effect here only after the device acknowledges, so
                    // later frames and the receive filter use the new address.
                    // DeviceAddressingMode "Primary" selects primary addressing; any other value
                    // selects secondary.
                    case ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePhysicalAddress:
                        // Convert.ToByte parses the string and throws for text that is not a
                        // number from 0 to 255.
                        _mbusPrimaryAddress = Convert.ToByte(sentStandardCommand.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DevicePhysicalAddress]);
                        if (sentStandardCommand.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceAddressingMode] == "Primary")
                            _addressingInUseMode = AddressingMode.Primary;
                        else
                            _addressingInUseMode = AddressingMode.Secondary;
                        break;

                    case ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceLogicalAddress:
                        _mbusSecondaryAddress = new MBusSecondaryAddress(sentStandardCommand.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceLogicalAddress]);
                        break;
                }
                // Every acknowledged host command is answered Executed, with no data.
                ConnectionPointTypeDeviceCommandReply connectionPointTypeDeviceCommandReply = new ConnectionPointTypeDeviceCommandReply();
                connectionPointTypeDeviceCommandReply.Sender = this;
                connectionPointTypeDeviceCommandReply.TimeStamp = DateTime.Now;
                connectionPointTypeDeviceCommandReply.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;
                connectionPointTypeDeviceCommandReply.UasDevice = Uas;
                connectionPointTypeDeviceCommandReply.CommandIdentifier = sentStandardCommand.CommandIdentifier;
                connectionPointTypeDeviceCommandReply.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Executed;
                connectionPointTypeDeviceCommandReply.DataCollection = null;
 
                _outputForHost.Send(connectionPointTypeDeviceCommandReply, this);
            }
        }

        /// <summary>
        /// AutoReset false makes the timer fire once; Interval is in milliseconds, taken from
        /// TimeoutWaitDeviceReply.
        /// </summary>
        private void StartTimerWaitDeviceReply()
        {
            _timerWaitDeviceReply = new System.Timers.Timer();
            _timerWaitDeviceReply.Interval = TimeoutWaitDeviceReply;
            _timerWaitDeviceReply.AutoReset = false;
            _timerWaitDeviceReply.Elapsed += OnWaitDeviceReplyTimeElapsed;
            _timerWaitDeviceReply.Enabled = true;
        }

        private void StopTimerWaitDeviceReply()
        {
            // A one-shot timer that has already fired is disabled, so this condition skips it and
            // that instance is not disposed here.
            if (_timerWaitDeviceReply != null && _timerWaitDeviceReply.Enabled)
            {
                _timerWaitDeviceReply.Enabled = false;
                _timerWaitDeviceReply.Elapsed -= OnWaitDeviceReplyTimeElapsed;
                _timerWaitDeviceReply.Dispose();
                _timerWaitDeviceReply = null;
            }
        }

        /// <summary>
        /// A fixed 100 ms one-shot delay before OnDelayAfterCommunicationFaultElapsed resets the
        /// phase.
        /// </summary>
        private void StartTimerDelayAfterCommunicationFault()
        {
            _timerDelayAfterCommunicationFault = new System.Timers.Timer();
            _timerDelayAfterCommunicationFault.Interval = 100;
            _timerDelayAfterCommunicationFault.AutoReset = false;
            _timerDelayAfterCommunicationFault.Elapsed += OnDelayAfterCommunicationFaultElapsed;
            _timerDelayAfterCommunicationFault.Enabled = true;
        }
    }
}
