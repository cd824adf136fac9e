/*
 * Drives one energy counter on an M-Bus link as a phase state machine. Each Pulse on InputCommand
 * runs one step of HandleNetworkProtocol: a send phase clears stale input, transmits a frame, arms
 * a one-shot reply timer and moves to a wait phase. Text arriving on InputFromDevice is buffered,
 * parsed into frames and queued, and the wait phases drain that queue on later pulses. Long-frame
 * data blocks become measure messages on OutputForHost, and the next enquiry, secondary-address
 * selection or queued host command is chosen from the reply. A round-robin list and owner fields
 * holding a Uas decide when this device may act; Run must precede pulses and Shutdown releases
 * what this device holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;

using log4net;

using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;

using NorveTia.UtilityLibrary;

namespace NorveTia.PelsaRex.MBus
{
  /// <summary>
  /// Each instance keeps its own command and frame queues, outstanding command, phase, FCB flags
  /// and timers. The settings read in Run and the handlers (PrimaryAddress, SecondaryAddress,
  /// AddressMode, DelayDeviceEnquiry, TimeoutWaitDeviceReply, ExclusiveEnquireMultiframeData) are
  /// inherited, as are the round-robin list and the owner fields with their lock objects. The owner
  /// fields hold a Uas or null, and comparing them with this device's Uas decides whether it may
  /// proceed.
  /// </summary>
  public class MeasureDeviceMBusEnergyCounterEC1M32A : MeasureDeviceMBusEnergyCounterBase
  {
    /// <summary>
    /// Only empty queues, cleared counters and the two dispatch tables are prepared here.
    /// Addresses, addressing mode and the starting phase are left for Run, because they depend on
    /// configuration that is read only there.
    /// </summary>
    public MeasureDeviceMBusEnergyCounterEC1M32A()
    {
      _queueCommandAddressedMeasureDevice = new Queue();
      _queueFrameReceivedFromMeasureDevice = new Queue();
      _outstandingNativeCommand = null;
      _outstandingStandardCommand = null;
      _counterTransmissionError = 0;
      _timestampLastDeviceEnquiry = null;

      // Both tables must exist before ConvertDeviceCommandToMBusFrame or OnFieldDeviceData looks
      // anything up. Both tables are filled with Dictionary.Add, so a duplicate key would throw
      // here at construction rather than later.
      InitializeVocabularyCommand();
      InitializeBindingHandlersFieldToHostControlInformation();

      // Received text accumulates here across InputFromDevice calls until ParseReceivedFieldData
      // removes the prefix it consumed.
      _bufferReceivedFieldData = string.Empty;
    }  

    /// <summary>
    /// Entry point for the scheduler's pulses. Each accepted Pulse advances the protocol by exactly
    /// one step, so the pulse rate sets how fast frames are sent and replies are examined.
    /// </summary>
    [AttributeConnectionPointInput("InputCommand", false)]
    void OnInputCommand(ConnectionPointTypeModuleCommand command, ModuleBase sender)
    {
      // Every command type except Pulse is ignored here.
      switch (command.CommandType)
      {
        case ConnectionPointTypeModuleCommand.CommandTypeIdentifier.Pulse:
          break;
        default:
          return;
      }

      // While another device holds the exclusive multiframe claim, this device gives up its pulse
      // so the owner can keep requesting continuation frames without interleaved traffic. If this
      // Uas holds it or nobody does, the pulse goes on.
      lock(_lockOwnerExclusiveEnquireMultiframeData)
      {
        if (_ownerExclusiveEnquireMultiframeData != null)
        {
          if (_ownerExclusiveEnquireMultiframeData != Uas)
          {
            return;
          }
        }
      }

      // With no secondary-address selection in progress, the pulse is honoured only on this
      // device's round-robin turn. While any Uas holds the selection claim, the turn check is
      // skipped entirely and every device runs its step; the selection and enquiry handlers then
      // hold back on their own.
      lock(_lockOwnerActiveDeviceSelectionBySecondaryAddress)
      {
        if (_ownerActiveDeviceSelectionBySecondaryAddress == null)
        {
          lock(_lockListRoundRobinOrder)
          {
            // Reading index 0 throws ArgumentOutOfRangeException on an empty list; Run inserts
            // this Uas so the list holds at least this entry until Shutdown removes it.
            if (_listRoundRobinOrder[0] != Uas)
            {
              return;
            }
            else
            {
              // The head moves to the tail so the next pulse belongs to the following Uas.
              // Example: list [5, 7, 9] and Uas 5 runs this step; the list becomes [7, 9, 5]. A
              // device with Uas 7 that receives the same pulse returns above without acting.
              _listRoundRobinOrder.RemoveAt(0);
              _listRoundRobinOrder.Add(Uas);
            }
          }
        }
      }

      // At most one phase handler runs per accepted pulse.
      HandleNetworkProtocol();
    }

    /// <summary>
    /// Host commands are accepted only when UasDevice equals this device's Uas; all others are
    /// dropped silently. Accepted commands wait in the queue until a wait phase sees a reply and
    /// routes to SendDeviceCommand.
    /// </summary>
    [AttributeConnectionPointInput("InputFromHost", false)]
    private void OnInputFromHost(ConnectionPointTypeDeviceCommand command, ModuleBase sender)
    {
      if (command.UasDevice != Uas)
      {
        return;
      }

      // Every access to the command queue goes through Queue.Synchronized, and such wrappers lock
      // on the underlying queue's SyncRoot, so enqueueing here and peeking or dequeueing in the
      // protocol steps stay consistent even from different threads.
      Queue queue = Queue.Synchronized(_queueCommandAddressedMeasureDevice);
      queue.Enqueue(command);
    }
    
    /// <summary>
    /// Field data may arrive split across several calls. Storing before parsing lets a frame that
    /// is only partly received stay in the buffer and complete on a later call.
    /// </summary>
    [AttributeConnectionPointInput("InputFromDevice", false)]
    private void OnInputFromDevice(ConnectionPointTypeString data, ModuleBase sender)
    {
      StoreReceivedFieldData(data, sender);
      ParseReceivedFieldData(sender);
    }

    /// <summary>
    /// Prepares this device for polling: derives which addressing modes are usable and which is in
    /// use, picks the first protocol phase, and joins the round-robin order. Pulses that arrive
    /// before this has run find no entry for this Uas in the list.
    /// </summary>
    public override void Run()
    {
      _logger.InfoFormat("Device {0} (Uas {1}) Started", Name, Uas.ToString());

      // The working primary address can later be replaced by an acknowledged
      // SetDevicePhysicalAddress command; the configured value is read only here.
      _mbusPrimaryAddress = PrimaryAddress;

      // An empty SecondaryAddress leaves _mbusSecondaryAddress null, which the checks below treat
      // as no secondary address configured.
      if (SecondaryAddress != string.Empty)
      {
        _mbusSecondaryAddress = new MBusSecondaryAddress(SecondaryAddress);
      }

      // Three combinations are decided here. A real primary address plus a secondary address gives
      // supported Both and in-use Primary; a primary address alone gives Primary for both; the
      // select-by-secondary primary value plus a secondary address gives Secondary for both. When
      // the primary is the select value and no secondary address exists, no branch assigns and
      // both fields keep their previous values.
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

      // A non-empty AddressMode can switch the in-use mode, but only to a mode the configuration
      // supports. Example: supported Both with "Secondary" gives in-use Secondary; supported
      // Primary with "Secondary" leaves Primary. The comparison is an exact, case-sensitive string
      // match, and any other text changes nothing.
      if (AddressMode.Length > 0)
      {
        if (AddressMode == "Primary")
        {
          if (_addressingSupportedMode == AddressingMode.Both || _addressingSupportedMode == AddressingMode.Primary)
          {
            _addressingInUseMode = AddressingMode.Primary;
          }
        }

        if (AddressMode == "Secondary")
        {
          if (_addressingSupportedMode == AddressingMode.Both || _addressingSupportedMode == AddressingMode.Secondary)
          {
            _addressingInUseMode = AddressingMode.Secondary;
          }
        }
      }

      // Primary addressing starts with the SND_NKE initialization. Otherwise the device is first
      // selected by secondary address, and the stored continuation phase sends it straight to the
      // class 2 enquiry without an initialization step.
      if (_addressingInUseMode == AddressingMode.Primary || _addressingInUseMode == AddressingMode.Both)
      {
        _phaseNetworkProtocol = NetworkProtocolPhase.InitializeFieldDevice;
      }
      else
      {
        _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
        _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
      }
     
      // Inserting at the head gives this device the very next pulse.
      lock(_lockListRoundRobinOrder)
      {
        _listRoundRobinOrder.Insert(0, Uas);
      }
    }

    /// <summary>
    /// Detaches this device from the bus cycle: stops both timers, releases every owner claim that
    /// holds this Uas, and removes it from the round-robin order so the remaining devices keep
    /// receiving turns.
    /// </summary>
    public override void Shutdown()
    {
      _logger.InfoFormat("Device {0} (Uas {1}) Stopped", Name, Uas.ToString());

      // A pending reply timeout or fault delay is cancelled first, so neither callback resends a
      // frame or changes the phase after the claims are released.
      StopTimerWaitDeviceReply();
      StopTimerDelayAfterCommunicationFault();

      // The release pattern used here and throughout the class clears an owner field only when it
      // equals this Uas, so a claim held by another device is never disturbed.
      lock(_lockOwnerSelectedDeviceAsTargetForSecondaryAddressMessages)
      {
        if (_ownerSelectedDeviceAsTargetForSecondaryAddressMessages != null)
        {
          if (_ownerSelectedDeviceAsTargetForSecondaryAddressMessages == Uas)
          {
            _ownerSelectedDeviceAsTargetForSecondaryAddressMessages = null;
          }
        }
      }

      lock(_lockOwnerActiveDeviceSelectionBySecondaryAddress)
      {
        if (_ownerActiveDeviceSelectionBySecondaryAddress != null)
        {
          if (_ownerActiveDeviceSelectionBySecondaryAddress == Uas)
          {
            _ownerActiveDeviceSelectionBySecondaryAddress = null;
          }
        }
      }

      lock(_lockOwnerExclusiveEnquireMultiframeData)
      {
        if (_ownerExclusiveEnquireMultiframeData != null)
        {
          if (_ownerExclusiveEnquireMultiframeData == Uas)
          {
            _ownerExclusiveEnquireMultiframeData = null;
          }
        }
      }

      // List.Remove deletes only the first matching entry; Run inserts one entry per call.
      lock(_lockListRoundRobinOrder)
      {
        _listRoundRobinOrder.Remove(Uas);
      }
    }

    /// <summary>
    /// Serialized frames for the field device leave through this port as text.
    /// </summary>
    [AttributeConnectionPointOutput("OutputForDevice")]
    ConnectionPointOutput<ConnectionPointTypeString> _outputForFieldDevice =
      new ConnectionPointOutput<ConnectionPointTypeString>("OutputForDevice");

    /// <summary>
    /// Measure data and command replies for the host leave through this port.
    /// </summary>
    [AttributeConnectionPointOutput("OutputForHost")]
    ConnectionPointOutput<ConnectionPointTypeDeviceMessage> _outputForHost =
      new ConnectionPointOutput<ConnectionPointTypeDeviceMessage>("OutputForHost");

    private static readonly ILog _logger = LogManager.GetLogger(typeof(MeasureDeviceMBusEnergyCounterEC1M32A));

    /// <summary>
    /// The timeout handler increments the error counter before comparing it with this value. Worked
    /// example: timeouts one and two resend the frame, timeout three gives up, so a frame is
    /// transmitted at most three times in total before the communication fault path runs.
    /// </summary>
    private const int _maximumNumberTransmissionRetries = 3;

    /// <summary>
    /// Filled by OnInputFromHost, peeked and dequeued by the send-command phases, and its count
    /// decides after every reply whether a host command goes next.
    /// </summary>
    private Queue _queueCommandAddressedMeasureDevice;
    /// <summary>
    /// Filled by ParseReceivedFieldData and drained by the wait phases. Each send phase clears it
    /// first, so frames left from an earlier exchange are never taken as the reply to the new
    /// frame.
    /// </summary>
    private Queue _queueFrameReceivedFromMeasureDevice;

    /// <summary>
    /// The last frame sent, kept so the timeout handler can resend it unchanged. Every accepted
    /// reply sets it back to null, which also stops any further resend attempts.
    /// </summary>
    private MBusFrame _outstandingNativeCommand;
    /// <summary>
    /// The host command in flight. Its CommandIdentifier is echoed in the Executed or Refused reply
    /// to the host, and its type decides the baud-rate follow-up.
    /// </summary>
    private ConnectionPointTypeDeviceCommand _outstandingStandardCommand;

    /// <summary>
    /// Maps each supported host command type to the method that builds its frame; any type missing
    /// here is refused with a warning in ConvertDeviceCommandToMBusFrame.
    /// </summary>
    private Dictionary<ConnectionPointTypeDeviceCommand.CommandTypeIdentifier, ConverterDedaloCommandToFieldDeviceCommand> _dictionaryHandlersCommand;

    /// <summary>
    /// Written by the phase handlers and by both timer callbacks; read once per accepted pulse in
    /// HandleNetworkProtocol.
    /// </summary>
    private NetworkProtocolPhase _phaseNetworkProtocol;

    /// <summary>
    /// What the configuration allows; it limits which AddressMode values Run will accept.
    /// </summary>
    private AddressingMode _addressingSupportedMode;
    /// <summary>
    /// The mode actually used to build frames and filter replies. An acknowledged
    /// SetDevicePhysicalAddress can change it at run time.
    /// </summary>
    private AddressingMode _addressingInUseMode;

    /// <summary>
    /// One-shot reply timer; a new instance is created for every transmission that expects a reply.
    /// </summary>
    private System.Timers.Timer _timerWaitDeviceReply;

    /// <summary>
    /// One-shot delay after the retries are exhausted, before the protocol restarts.
    /// </summary>
    private System.Timers.Timer _timerDelayAfterCommunicationFault;

    /// <summary>
    /// Received characters not yet consumed by MBusFrame.Parse.
    /// </summary>
    private string _bufferReceivedFieldData;

    /// <summary>
    /// Reset to zero before each new transmission and incremented on each reply timeout.
    /// </summary>
    private int _counterTransmissionError;

    /// <summary>
    /// Sent as the frame's primary address whenever primary addressing is in use.
    /// </summary>
    private Byte _mbusPrimaryAddress;
    /// <summary>
    /// Null when no secondary address is configured; replaced by an acknowledged
    /// SetDeviceLogicalAddress command.
    /// </summary>
    private MBusSecondaryAddress _mbusSecondaryAddress;

    /// <summary>
    /// The Master2Slave pair supplies the FCB for host commands and is toggled on each acknowledged
    /// command. Only the pair matching the mode the frame is built in is used.
    /// </summary>
    private bool _mbusPrimaryAddressMaster2SlaveFrameFCB;
    private bool _mbusSecondaryAddressMaster2SlaveFrameFCB;

    /// <summary>
    /// The Slave2Master pair supplies the FCB for class 1 and class 2 enquiries and is toggled on
    /// each long-frame data reply. All four flags become true after initialization; selection by
    /// secondary address resets only the secondary pair.
    /// </summary>
    private bool _mbusPrimaryAddressSlave2MasterFrameFCB;
    private bool _mbusSecondaryAddressSlave2MasterFrameFCB;

    /// <summary>
    /// Maps the control information code of a received long frame to its decoder. The indexer
    /// lookup in OnFieldDeviceData throws KeyNotFoundException for any code not registered here.
    /// </summary>
    private Dictionary<MBusFrame.MBusControlInformationFieldFunctionCode, HandlerFieldToHostControlInformation> _dictionaryHandlersFieldToHostControlInformation;

    /// <summary>
    /// Phase to enter once the secondary-address selection is acknowledged; every transition into
    /// SelectDeviceBySecondaryAddress sets this first.
    /// </summary>
    private NetworkProtocolPhase _phaseOnReplySelectDeviceBySecondaryAddress;

    /// <summary>
    /// Marks when the last poll cycle completed. The enquiry and selection phases wait until
    /// DelayDeviceEnquiry milliseconds have passed since this moment, and clear it when they
    /// actually send.
    /// </summary>
    private DateTime? _timestampLastDeviceEnquiry;

    /// <summary>
    /// Time at which a baud-rate change was acknowledged; the WaitSendEnquiryAfterBaudChange phase
    /// counts its five seconds from here.
    /// </summary>
    private DateTime? _timestampBaudRateChangeCommand;

    /// <summary>
    /// Registers the five control information codes this device handles. Two of their decoders are
    /// empty, and only VariableDataWithHeader produces host messages.
    /// </summary>
    private void InitializeBindingHandlersFieldToHostControlInformation()
    {
      _dictionaryHandlersFieldToHostControlInformation = new Dictionary<MBusFrame.MBusControlInformationFieldFunctionCode, HandlerFieldToHostControlInformation>();
      _dictionaryHandlersFieldToHostControlInformation.Add(MBusFrame.MBusControlInformationFieldFunctionCode.ApplicationErrors, HandlerFieldToHostControlInformationApplicationErrors);
      _dictionaryHandlersFieldToHostControlInformation.Add(MBusFrame.MBusControlInformationFieldFunctionCode.Alarms, HandlerFieldToHostControlInformationAlarms);
      _dictionaryHandlersFieldToHostControlInformation.Add(MBusFrame.MBusControlInformationFieldFunctionCode.VariableDataWithHeader, HandlerFieldToHostControlInformationVariableDataWithHeader);
      _dictionaryHandlersFieldToHostControlInformation.Add(MBusFrame.MBusControlInformationFieldFunctionCode.VariableResponseWithoutHeader, HandlerFieldToHostControlInformationVariableResponseWithoutHeader);
      _dictionaryHandlersFieldToHostControlInformation.Add(MBusFrame.MBusControlInformationFieldFunctionCode.VariableResponseWithHeader, HandlerFieldToHostControlInformationVariableResponseWithHeader);
    }

    /// <summary>
    /// Registers the seven host command types this device can turn into frames.
    /// </summary>
    private void InitializeVocabularyCommand()
    {
      _dictionaryHandlersCommand = new Dictionary<ConnectionPointTypeDeviceCommand.CommandTypeIdentifier, ConverterDedaloCommandToFieldDeviceCommand>();
      _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDeviceEnergyCounter, HandlerHostToFieldResetDeviceEnergyCounter);
      _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDevicePartialEnergyCounters, HandlerHostToFieldResetDevicePartialEnergyCounters);
      _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceBaudRate, HandlerHostToFieldSetDeviceBaudRate);
      _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceLogicalAddress, HandlerHostToFieldSetDeviceLogicalAddress);
      _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePhysicalAddress, HandlerHostToFieldSetDevicePhysicalAddress);
      _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StartDevicePartialEnergyCounters, HandlerHostToFieldStartDevicePartialEnergyCounters);
      _dictionaryHandlersCommand.Add(ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StopDevicePartialEnergyCounters, HandlerHostToFieldStopDevicePartialEnergyCounters);
    }

    /// <summary>
    /// Serializes and transmits a frame. It does not arm the reply timer; every caller resets the
    /// error counter and starts the timer itself right after this call.
    /// </summary>
    private void SendToFieldDevice(MBusFrame frameMBus)
    {
      string frameMBusNative = frameMBus.Serialize();
      // Stored before sending so that a reply timeout can resend exactly this frame.
      _outstandingNativeCommand = frameMBus;

      ConnectionPointTypeString data = new ConnectionPointTypeString();
      data.Buffer = frameMBusNative;

      _outputForFieldDevice.Send(data, this);
    }

    /// <summary>
    /// Returns null when the command type is not in the vocabulary or when its converter itself
    /// returns null, for example for an unsupported baud rate. Callers then drop the command and go
    /// back to polling.
    /// </summary>
    private MBusFrame ConvertDeviceCommandToMBusFrame(ConnectionPointTypeDeviceCommand command)
    {
      // An unsupported type is logged and yields null rather than throwing, so one bad host
      // command does not stop polling.
      if (!_dictionaryHandlersCommand.Keys.Contains(command.CommandType))
      {
        _logger.WarnFormat("Device {0} (Uas {1}) does not support command {2}", Name, Uas.ToString(), command.CommandType);
        return null;
      }

      return _dictionaryHandlersCommand[command.CommandType](command);
    }

    /// <summary>
    /// Runs when the post-fault delay expires and restarts the cycle from scratch. Only an in-use
    /// mode of exactly Primary repeats the SND_NKE initialization; every other mode goes through
    /// selection by secondary address followed by a class 2 enquiry.
    /// </summary>
    private void OnDelayAfterCommunicationFaultElapsed(Object source, ElapsedEventArgs e)
    {
      if (_addressingInUseMode == AddressingMode.Primary)
      {
        _phaseNetworkProtocol = NetworkProtocolPhase.InitializeFieldDevice;
        return;
      }
      else
      {
        _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
        _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
        return;
      }
    }

    /// <summary>
    /// Raised by the one-shot reply timer. With no SynchronizingObject set, System.Timers.Timer
    /// raises Elapsed on a thread-pool thread, so this handler runs outside the pulse path that
    /// drives the phases.
    /// </summary>
    private void OnWaitDeviceReplyTimeElapsed(Object source, ElapsedEventArgs e)
    {
      _logger.WarnFormat("Device {0} (Uas {1}) timeout waiting reply to last sent command", Name, Uas.ToString());

      // The counter is incremented before the comparison, so the first timeout already counts as
      // one error.
      _counterTransmissionError++;

      // A resend needs both a remaining retry and a frame still marked outstanding. If a reply has
      // already cleared the frame, the code goes straight to the give-up branch.
      if (_counterTransmissionError < _maximumNumberTransmissionRetries && _outstandingNativeCommand != null)
      {
        _logger.WarnFormat("Device {0} (Uas {1}) Try again oustanding command transmission (retry counter {2})", Name, Uas.ToString(), _counterTransmissionError);
        SendToFieldDevice(_outstandingNativeCommand);
        // A fresh one-shot timer covers the resent frame.
        StartTimerWaitDeviceReply();
      }
      else
      {
        // Giving up: the host is told Refused only for commands it issued itself. Enquiry and
        // initialization types produce no reply, because the host never waits on them.
        if (_outstandingStandardCommand != null)
        {
          if (_outstandingStandardCommand.CommandType != ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.EnquiryDeviceMeasure
              && _outstandingStandardCommand.CommandType != ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.InitializeDevice)
          {
            ConnectionPointTypeDeviceCommandReply output = new ConnectionPointTypeDeviceCommandReply();

            output.Sender = this;
            output.TimeStamp = DateTime.Now;

            output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;

            output.UasDevice = Uas;
            output.CommandIdentifier = _outstandingStandardCommand.CommandIdentifier;
            output.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Refused;
            output.DataCollection = null;

            _outputForHost.Send(output, this);
          }
        }

        // Clearing both prevents any further resend and detaches the refused command from a late
        // acknowledgement.
        _outstandingNativeCommand = null;
        _outstandingStandardCommand = null;

        // A device that stopped answering must not keep the bus claims, or the other devices would
        // stay blocked in their selection step and in OnInputCommand.
        lock(_lockOwnerSelectedDeviceAsTargetForSecondaryAddressMessages)
        {
          if (_ownerSelectedDeviceAsTargetForSecondaryAddressMessages != null)
          {
            if (_ownerSelectedDeviceAsTargetForSecondaryAddressMessages == Uas)
            {
              _ownerSelectedDeviceAsTargetForSecondaryAddressMessages = null;
            }
          }
        }

        lock(_lockOwnerActiveDeviceSelectionBySecondaryAddress)
        {
          if (_ownerActiveDeviceSelectionBySecondaryAddress != null)
          {
            if (_ownerActiveDeviceSelectionBySecondaryAddress == Uas)
            {
              _ownerActiveDeviceSelectionBySecondaryAddress = null;
            }
          }
        }

        lock(_lockOwnerExclusiveEnquireMultiframeData)
        {
          if (_ownerExclusiveEnquireMultiframeData != null)
          {
            if (_ownerExclusiveEnquireMultiframeData == Uas)
            {
              _ownerExclusiveEnquireMultiframeData = null;
            }
          }
        }

        // Only the delay timer is started here. The phase is left as it is until the delay
        // elapses, so pulses that arrive in the meantime keep running the current wait handler.
        OnFieldDeviceCommunicationFault();
      }
    }

    /// <summary>
    /// Appends the new chunk; parsing and trimming happen in ParseReceivedFieldData.
    /// </summary>
    private void StoreReceivedFieldData(ConnectionPointTypeString data, ModuleBase sender)
    {
      _bufferReceivedFieldData += data.Buffer;
    }

    /// <summary>
    /// Converts the whole buffer to bytes with StringConverter, extracts every complete frame and
    /// queues those relevant to this device. Consumed input is removed from the buffer even when no
    /// frame results.
    /// </summary>
    private void ParseReceivedFieldData(ModuleBase sender)
    {
      byte[] bufferBytes = StringConverter.Hex2ByteArray(StringConverter.Ascii2Hex(_bufferReceivedFieldData));

      // Builds a space-separated hex dump for the debug log only; for example, bytes 0x10 and 0x40
      // become "10 40 ".
      string msg = string.Empty;
      foreach (byte singleByte in bufferBytes)
      {
        msg += singleByte.ToString("X2") + " ";
      }
      _logger.DebugFormat("Device {0} (Uas {1}) Parse received data {2}", Name, Uas.ToString(), msg);

      // MBusFrame.Parse reports through numberBytesProcessed how many leading bytes it consumed.
      int numberBytesProcessed = 0;
      List<MBusFrame> listMBusFifthLayerFrame = MBusFrame.Parse(bufferBytes, out numberBytesProcessed);

      _logger.DebugFormat("Device {0} (Uas {1}) Parse received data has treated {2} bytes, remove them", Name, Uas.ToString(), numberBytesProcessed);
      // The same count is removed from the text buffer, which relies on one character per byte.
      // The consumed prefix is dropped and any partial frame stays for the next chunk.
      _bufferReceivedFieldData = _bufferReceivedFieldData.Remove(0, numberBytesProcessed);

      // A null list means no complete frame was found; the remaining bytes wait for more data.
      if (listMBusFifthLayerFrame == null)
      {
        return;
      }

      // Only short and long frames carry an address, so only they are filtered. Single-character
      // acknowledgements are always queued, because they cannot be attributed to a device.
      // Example: in Primary mode with address 5, a long frame from address 7 is skipped.
      Queue queue = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
      foreach (MBusFrame frameMbus in listMBusFifthLayerFrame)
      {
        if (frameMbus.FrameType == MBusFrame.MBusFrameType.ShortFrame || frameMbus.FrameType == MBusFrame.MBusFrameType.LongFrame)
        {
          if (_addressingInUseMode == AddressingMode.Primary && frameMbus.FramePrimaryAddress != _mbusPrimaryAddress)
          {
            continue;
          }

          // Secondary addresses are compared through their ToString text, not by reference.
          if (_addressingInUseMode == AddressingMode.Secondary && frameMbus.FrameSecondaryAddress.ToString() != _mbusSecondaryAddress.ToString())
          {
            continue;
          }
        }

        queue.Enqueue(frameMbus);
      }
    }

    /// <summary>
    /// Dispatches a long frame to its decoder by control information code. A decoder may set
    /// FrameMultiframed on the frame, which the caller reads afterwards.
    /// </summary>
    private void OnFieldDeviceData(MBusFrame frame)
    {
      _logger.DebugFormat("Device {0} (Uas {1}) Received an MBus long frame from field device", Name, Uas.ToString());
      _dictionaryHandlersFieldToHostControlInformation[frame.FrameInformationFunctionCode](frame);
    }

    /// <summary>
    /// Logs the fault and schedules a restart in 100 ms through
    /// OnDelayAfterCommunicationFaultElapsed.
    /// </summary>
    private void OnFieldDeviceCommunicationFault()
    {
      _logger.WarnFormat("Device {0} (Uas {1}) communication fault", Name, Uas.ToString());

      StartTimerDelayAfterCommunicationFault();
    }

    /// <summary>
    /// Called once a host command is acknowledged. Address changes are applied locally only after
    /// the device has confirmed them, so later frames use the new address, and the host then
    /// receives an Executed reply for the command.
    /// </summary>
    private void OnFieldDeviceAcknowledgeToSentCommand(ConnectionPointTypeDeviceCommand sentStandardCommand, MBusFrame sentNativeCommand)
    {
      if (sentStandardCommand != null)
      {
        switch (sentStandardCommand.CommandType)
        {
          // The new primary address is taken from the command, and DeviceAddressingMode selects
          // the mode: exactly "Primary" chooses primary addressing, any other text chooses
          // Secondary.
          case ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePhysicalAddress:
            _mbusPrimaryAddress = Convert.ToByte(sentStandardCommand.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DevicePhysicalAddress]);
            if (sentStandardCommand.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceAddressingMode] == "Primary")
            {
              _addressingInUseMode = AddressingMode.Primary;
            }
            else
            {
              _addressingInUseMode = AddressingMode.Secondary;
            }
            break;
          // The new secondary address replaces the old one, so later selection frames and reply
          // filtering use it.
          case ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceLogicalAddress:
            _mbusSecondaryAddress = new MBusSecondaryAddress(sentStandardCommand.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceLogicalAddress]);
            break;
          default:
            break;
        }

        // Other command types change no local state but still get the Executed reply.
        ConnectionPointTypeDeviceCommandReply output = new ConnectionPointTypeDeviceCommandReply();

        output.Sender = this;
        output.TimeStamp = DateTime.Now;

        output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;

        output.UasDevice = Uas;
        output.CommandIdentifier = sentStandardCommand.CommandIdentifier;
        output.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Executed;
        output.DataCollection = null;

        _outputForHost.Send(output, this);
      }
    }

    /// <summary>
    /// Creates a new one-shot timer (AutoReset false) that fires once after TimeoutWaitDeviceReply
    /// milliseconds. The previous reference is overwritten, not stopped, so callers stop the old
    /// timer on each reply before starting another.
    /// </summary>
    private void StartTimerWaitDeviceReply()
    {
      _timerWaitDeviceReply = new System.Timers.Timer();
      _timerWaitDeviceReply.Interval = TimeoutWaitDeviceReply;
      _timerWaitDeviceReply.AutoReset = false;
      _timerWaitDeviceReply.Elapsed += new ElapsedEventHandler(OnWaitDeviceReplyTimeElapsed);
      _timerWaitDeviceReply.Enabled = true;
    }

    /// <summary>
    /// Unhooks, disposes and forgets the timer, but only while it is enabled. Because the timer
    /// does not auto-reset, once it has fired Enabled is false and this call leaves it as it is.
    /// </summary>
    private void StopTimerWaitDeviceReply()
    {
      if (_timerWaitDeviceReply != null)
      {
        if (_timerWaitDeviceReply.Enabled)
        {
          _timerWaitDeviceReply.Enabled = false;
          _timerWaitDeviceReply.Elapsed -= new ElapsedEventHandler(OnWaitDeviceReplyTimeElapsed);
          _timerWaitDeviceReply.Dispose();
          _timerWaitDeviceReply = null;
        }
      }
    }

    /// <summary>
    /// Fixed 100 ms one-shot pause before OnDelayAfterCommunicationFaultElapsed restarts the cycle.
    /// </summary>
    private void StartTimerDelayAfterCommunicationFault()
    {
      _timerDelayAfterCommunicationFault = new System.Timers.Timer();
      _timerDelayAfterCommunicationFault.Interval = 100;
      _timerDelayAfterCommunicationFault.AutoReset = false;
      _timerDelayAfterCommunicationFault.Elapsed += new ElapsedEventHandler(OnDelayAfterCommunicationFaultElapsed);
      _timerDelayAfterCommunicationFault.Enabled = true;
    }

    /// <summary>
    /// Same rule as StopTimerWaitDeviceReply: it acts only on an enabled timer.
    /// </summary>
    private void StopTimerDelayAfterCommunicationFault()
    {
      if (_timerDelayAfterCommunicationFault != null)
      {
        if (_timerDelayAfterCommunicationFault.Enabled)
        {
          _timerDelayAfterCommunicationFault.Enabled = false;
          _timerDelayAfterCommunicationFault.Elapsed -= new ElapsedEventHandler(OnDelayAfterCommunicationFaultElapsed);
          _timerDelayAfterCommunicationFault.Dispose();
          _timerDelayAfterCommunicationFault = null;
        }
      }
    }

    /// <summary>
    /// Runs exactly one phase handler per accepted pulse. Send phases transmit and move to a wait
    /// phase; wait phases consume queued frames and choose the next phase. A phase with no matching
    /// case does nothing.
    /// </summary>
    private void HandleNetworkProtocol()
    {
      switch (_phaseNetworkProtocol)
      {
        case NetworkProtocolPhase.InitializeFieldDevice:
          HandleNetworkProtocolInitializeFieldDevice();
          break;
        case NetworkProtocolPhase.WaitReplyInitializeFieldDevice:
          HandleNetworkProtocolWaitReplyInitializeFieldDevice();
          break;
        case NetworkProtocolPhase.EnquireTimeCriticalData:
          HandleNetworkProtocolEnquireTimeCriticalData();
          break;
        case NetworkProtocolPhase.WaitReplyEnquireTimeCriticalData:
          HandleNetworkProtocolWaitReplyEnquireTimeCriticalData();
          break;
        case NetworkProtocolPhase.EnquireStandardData:
          HandleNetworkProtocolEnquireStandardData();
          break;
        case NetworkProtocolPhase.WaitReplyEnquireStandardData:
          HandleNetworkProtocolWaitReplyEnquireStandardData();
          break;
        case NetworkProtocolPhase.SendDeviceCommand:
          HandleNetworkProtocolSendDeviceCommand();
          break;
        case NetworkProtocolPhase.SendDeviceCommandToSecondaryAddressSelectedDevice:
          HandleNetworkProtocolSendDeviceCommandToSecondaryAddressSelectedDevice();
          break;
        case NetworkProtocolPhase.WaitReplyDeviceCommand:
          HandleNetworkProtocolWaitReplyDeviceCommand();
          break;
        // After an acknowledged baud-rate change, polling is held off for more than five seconds.
        // Example: acknowledged at t = 0; pulses at 3 s and 5 s do nothing, and the first pulse
        // after 5 s resumes with a class 2 enquiry, through selection when not in Primary mode.
        // Without a timestamp the phase stays as it is.
        case NetworkProtocolPhase.WaitSendEnquiryAfterBaudChange:
          if (_timestampBaudRateChangeCommand != null)
          {
            TimeSpan interval = DateTime.Now.Subtract(_timestampBaudRateChangeCommand.Value);

            if (interval.TotalSeconds > 5)
            {
              _timestampBaudRateChangeCommand = null;

              if (_addressingInUseMode == AddressingMode.Primary)
              {
                _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
              }
              else
              {
                _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
                _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
              }
            }
          }
          break;
        case NetworkProtocolPhase.SelectDeviceBySecondaryAddress:
          HandleNetworkProtocolSelectDeviceBySecondaryAddress();
          break;
        case NetworkProtocolPhase.WaitReplySelectDeviceBySecondaryAddress:
          HandleNetworkProtocolWaitReplySelectDeviceBySecondaryAddress();
          break;
      }
    }

    /// <summary>
    /// Sends SND_NKE. Buffered text and queued frames are discarded first, so only a reply to this
    /// frame can complete the phase. The configured primary address is always used, and the
    /// secondary address is included whenever the in-use mode is not Primary.
    /// </summary>
    private void HandleNetworkProtocolInitializeFieldDevice()
    {
      _bufferReceivedFieldData = string.Empty;

      Queue queue = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
      queue.Clear();

      _logger.DebugFormat("Device {0} (Uas {1}) Send field device initialization command (SND_NKE)", Name, Uas.ToString());
      MBusFrame mbusFrame = MBusFrame.FormatMBusFrame(_mbusPrimaryAddress, (_addressingInUseMode == AddressingMode.Primary ? null : _mbusSecondaryAddress), MBusFrame.MBusControlFieldFunctionCode.SlaveInitialization, MBusFrame.MBusControlInformationFieldFunctionCode.NoValue, null, null);
      SendToFieldDevice(mbusFrame);

      // The counter is reset before the timer starts, giving this frame the full retry allowance.
      _counterTransmissionError = 0;
      StartTimerWaitDeviceReply();
      _phaseNetworkProtocol = NetworkProtocolPhase.WaitReplyInitializeFieldDevice;
    }

    /// <summary>
    /// Any single-character frame counts as the acknowledgement, and other frame types are dequeued
    /// and discarded. On acknowledgement all four FCB flags restart at true and polling begins with
    /// a class 2 enquiry.
    /// </summary>
    private void HandleNetworkProtocolWaitReplyInitializeFieldDevice()
    {
      Queue queue = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);

      while (queue.Count > 0)
      {
        MBusFrame receivedFrame = (MBusFrame)queue.Dequeue();

        if (receivedFrame.FrameType == MBusFrame.MBusFrameType.SingleCharacter)
        {
          _logger.DebugFormat("Device {0} (Uas {1}) Receive reply for field device initialization command", Name, Uas.ToString());

          StopTimerWaitDeviceReply();
          _outstandingNativeCommand = null;

          // After initialization both sides start from a known FCB value, so the next request in
          // each direction carries true.
          _mbusPrimaryAddressMaster2SlaveFrameFCB = true;
          _mbusSecondaryAddressMaster2SlaveFrameFCB = true;
          _mbusPrimaryAddressSlave2MasterFrameFCB = true;
          _mbusSecondaryAddressSlave2MasterFrameFCB = true;

          _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
        }
      }
    }

    /// <summary>
    /// Sends a class 1 request (REQ_UD1). When DelayDeviceEnquiry is positive and a previous cycle
    /// ended less than that many milliseconds ago, the step returns and the next pulse tries again.
    /// Example: a delay of 1000 with the last cycle 400 ms ago means no frame is sent; a delay of 0
    /// never throttles.
    /// </summary>
    private void HandleNetworkProtocolEnquireTimeCriticalData()
    {
      if (DelayDeviceEnquiry > 0)
      {
        if (_timestampLastDeviceEnquiry != null)
        {
          TimeSpan interval = DateTime.Now.Subtract(_timestampLastDeviceEnquiry.Value);

          if (interval.TotalMilliseconds < DelayDeviceEnquiry)
          {
            return;
          }
        }
      }

      // Clearing the timestamp here means the delay applies once per cycle, not on every later
      // send.
      _timestampLastDeviceEnquiry = null;

      _bufferReceivedFieldData = string.Empty;

      Queue queue = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
      queue.Clear();

      _logger.DebugFormat("Device {0} (Uas {1}) Send enquiry class 1 data (REQ_UD1)", Name, Uas.ToString());
      // In Primary mode the frame goes to the device's primary address with no secondary address.
      // Otherwise it goes to the select-by-secondary primary value together with the secondary
      // address. The FCB comes from the Slave2Master flag of the mode in use.
      MBusFrame mbusFrame = MBusFrame.FormatMBusFrame((_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress), (_addressingInUseMode == AddressingMode.Primary ? null : _mbusSecondaryAddress), MBusFrame.MBusControlFieldFunctionCode.RequestClass1DataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.NoValue, (_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddressSlave2MasterFrameFCB : _mbusSecondaryAddressSlave2MasterFrameFCB), null);
      SendToFieldDevice(mbusFrame);

      _counterTransmissionError = 0;
      StartTimerWaitDeviceReply();
      _phaseNetworkProtocol = NetworkProtocolPhase.WaitReplyEnquireTimeCriticalData;
    }

    /// <summary>
    /// Handles the reply to the class 1 request. A single character means no data was returned; a
    /// long frame carries data that is decoded and then used to choose the next step. Other frame
    /// types are dequeued and ignored.
    /// </summary>
    private void HandleNetworkProtocolWaitReplyEnquireTimeCriticalData()
    {
      Queue queue = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);

      while (queue.Count > 0)
      {
        MBusFrame receivedFrame = (MBusFrame)queue.Dequeue();

        switch (receivedFrame.FrameType)
        {
          case MBusFrame.MBusFrameType.SingleCharacter:
            _logger.DebugFormat("Device {0} (Uas {1}) Receive acknowledge reply for class 1 enquiry", Name, Uas.ToString());
            StopTimerWaitDeviceReply();
            _outstandingNativeCommand = null;
            // The cycle for this device ends here, so its selection and exclusive claims are
            // released for the other devices.
            lock(_lockOwnerActiveDeviceSelectionBySecondaryAddress)
            {
              if (_ownerActiveDeviceSelectionBySecondaryAddress != null)
              {
                if (_ownerActiveDeviceSelectionBySecondaryAddress == Uas)
                {
                  _ownerActiveDeviceSelectionBySecondaryAddress = null;
                }
              }
            }
            lock(_lockOwnerExclusiveEnquireMultiframeData)
            {
              if (_ownerExclusiveEnquireMultiframeData != null)
              {
                if (_ownerExclusiveEnquireMultiframeData == Uas)
                {
                  _ownerExclusiveEnquireMultiframeData = null;
                }
              }
            }
            // A queued host command goes next, through selection first when not in Primary mode.
            // Otherwise polling returns to the class 2 enquiry and the timestamp starts the
            // DelayDeviceEnquiry wait.
            Queue queueAddressedToSelf = Queue.Synchronized(_queueCommandAddressedMeasureDevice);
            if (queueAddressedToSelf.Count > 0)
            {
              if (_addressingInUseMode == AddressingMode.Primary)
              {
                _phaseNetworkProtocol = NetworkProtocolPhase.SendDeviceCommand;
              }
              else
              {
                _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.SendDeviceCommand;
                _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
              }
            }
            else
            {
              if (_addressingInUseMode == AddressingMode.Primary)
              {
                _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
                _timestampLastDeviceEnquiry = DateTime.Now;
              }
              else
              {
                _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
                _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
                _timestampLastDeviceEnquiry = DateTime.Now;
              }
            }
            break;
          case MBusFrame.MBusFrameType.LongFrame:
            // A long frame for another secondary address is skipped; continue moves to the next
            // queued frame, so the wait phase stays active.
            if (_addressingInUseMode == AddressingMode.Secondary && receivedFrame.FrameSecondaryAddress.ToString() != _mbusSecondaryAddress.ToString())
              continue;
            StopTimerWaitDeviceReply();
            _outstandingNativeCommand = null;
            _logger.DebugFormat("Device {0} (Uas {1}) Receive reply with data for class 1 enquiry", Name, Uas.ToString());

            // The Slave2Master FCB is toggled after each data reply, so the next request in the
            // same mode carries the alternate bit.
            if (_addressingInUseMode == AddressingMode.Primary)
            {
              _mbusPrimaryAddressSlave2MasterFrameFCB = !_mbusPrimaryAddressSlave2MasterFrameFCB;
            }
            else
            {
              _mbusSecondaryAddressSlave2MasterFrameFCB = !_mbusSecondaryAddressSlave2MasterFrameFCB;
            }

            // The frame is decoded before the multiframe check below, because the
            // VariableDataWithHeader decoder is what sets FrameMultiframed.
            OnFieldDeviceData(receivedFrame);

            // A multiframed reply with exclusive mode enabled makes this Uas the exclusive owner,
            // so OnInputCommand turns away other devices' pulses until the last frame has arrived.
            // Otherwise the exclusive claim is cleared whichever Uas held it, and this device's
            // selection claim is released.
            if (receivedFrame.FrameMultiframed && ExclusiveEnquireMultiframeData)
            {
              lock(_lockOwnerExclusiveEnquireMultiframeData)
              {
                _ownerExclusiveEnquireMultiframeData = Uas;
              }
            }
            else
            {
              lock(_lockOwnerExclusiveEnquireMultiframeData)
              {
                _ownerExclusiveEnquireMultiframeData = null;
              }
              lock(_lockOwnerActiveDeviceSelectionBySecondaryAddress)
              {
                if (_ownerActiveDeviceSelectionBySecondaryAddress != null)
                {
                  if (_ownerActiveDeviceSelectionBySecondaryAddress == Uas)
                  {
                    _ownerActiveDeviceSelectionBySecondaryAddress = null;
                  }
                }
              }
            }
            // While this device owns the exclusive claim it requests the next class 1 frame at
            // once; the break leaves the switch, skipping the routing below, and the loop goes on
            // to any further queued frame.
            lock(_lockOwnerExclusiveEnquireMultiframeData)
              if (_ownerExclusiveEnquireMultiframeData != null)
                if (_ownerExclusiveEnquireMultiframeData == Uas)
                {
                  _phaseNetworkProtocol = NetworkProtocolPhase.EnquireTimeCriticalData;
                  break;
                }
            // Routing after a data reply. When a host command is queued and DFC is clear, the
            // command goes next. Otherwise ACD set leads to another class 1 request, and ACD clear
            // returns to class 2 with the delay timestamp. Example: one queued command with DFC
            // true and ACD true gives EnquireTimeCriticalData, and the command waits.
            Queue queueAddressedToDevice = Queue.Synchronized(_queueCommandAddressedMeasureDevice);
            if (queueAddressedToDevice.Count > 0 && !receivedFrame.FrameDFC)
            {
              if (_addressingInUseMode == AddressingMode.Primary)
              {
                _phaseNetworkProtocol = NetworkProtocolPhase.SendDeviceCommand;
              }
              else
              {
                _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.SendDeviceCommand;
                _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
              }
            }
            else
            {
              if (receivedFrame.FrameACD)
              {
                if (_addressingInUseMode == AddressingMode.Primary)
                {
                  _phaseNetworkProtocol = NetworkProtocolPhase.EnquireTimeCriticalData;
                }
                else
                {
                  _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireTimeCriticalData;
                  _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
                }
              }
              else
              {
                if (_addressingInUseMode == AddressingMode.Primary)
                {
                  _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
                  _timestampLastDeviceEnquiry = DateTime.Now;
                }
                else
                {
                  _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
                  _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
                  _timestampLastDeviceEnquiry = DateTime.Now;
                }
              }
            }
            break;
        }
      }
    }

    /// <summary>
    /// Sends a class 2 request (REQ_UD2), the normal polling frame. The throttle, buffer clearing,
    /// addressing and FCB choice follow the same rules as the class 1 request, with only the
    /// control function differing.
    /// </summary>
    private void HandleNetworkProtocolEnquireStandardData()
    {
      if (DelayDeviceEnquiry > 0)
      {
        if (_timestampLastDeviceEnquiry != null)
        {
          TimeSpan interval = DateTime.Now.Subtract(_timestampLastDeviceEnquiry.Value);

          if (interval.TotalMilliseconds < DelayDeviceEnquiry)
          {
            return;
          }
        }
      }

      _timestampLastDeviceEnquiry = null;

      _bufferReceivedFieldData = string.Empty;

      Queue queue = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
      queue.Clear();

      _logger.DebugFormat("Device {0} (Uas {1}) Send enquiry class 2 data (REQ_UD2)", Name, Uas.ToString());
      MBusFrame mbusFrame = MBusFrame.FormatMBusFrame((_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress), (_addressingInUseMode == AddressingMode.Primary ? null : _mbusSecondaryAddress), MBusFrame.MBusControlFieldFunctionCode.RequestClass2DataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.NoValue, (_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddressSlave2MasterFrameFCB : _mbusSecondaryAddressSlave2MasterFrameFCB), null);
      SendToFieldDevice(mbusFrame);

      _counterTransmissionError = 0;
      StartTimerWaitDeviceReply();
      _phaseNetworkProtocol = NetworkProtocolPhase.WaitReplyEnquireStandardData;
    }

    /// <summary>
    /// Mirrors the class 1 wait phase for class 2 replies. The single difference is that an
    /// exclusive multiframe owner stays on class 2 to fetch its next frame.
    /// </summary>
    private void HandleNetworkProtocolWaitReplyEnquireStandardData()
    {
      Queue queue = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);

      while (queue.Count > 0)
      {
        MBusFrame receivedFrame = (MBusFrame)queue.Dequeue();

        switch (receivedFrame.FrameType)
        {
          // An acknowledgement without data still ends this device's cycle and releases its
          // claims, as a data reply does.
          case MBusFrame.MBusFrameType.SingleCharacter:
            _logger.DebugFormat("Device {0} (Uas {1}) Receive acknowledge reply for class 2 enquiry", Name, Uas.ToString());
            StopTimerWaitDeviceReply();
            _outstandingNativeCommand = null;
            lock(_lockOwnerActiveDeviceSelectionBySecondaryAddress)
            {
              if (_ownerActiveDeviceSelectionBySecondaryAddress != null)
              {
                if (_ownerActiveDeviceSelectionBySecondaryAddress == Uas)
                {
                  _ownerActiveDeviceSelectionBySecondaryAddress = null;
                }
              }
            }
            lock(_lockOwnerExclusiveEnquireMultiframeData)
            {
              if (_ownerExclusiveEnquireMultiframeData != null)
              {
                if (_ownerExclusiveEnquireMultiframeData == Uas)
                {
                  _ownerExclusiveEnquireMultiframeData = null;
                }
              }
            }

            Queue queueAddressedToSelf = Queue.Synchronized(_queueCommandAddressedMeasureDevice);
            if (queueAddressedToSelf.Count > 0)
            {
              if (_addressingInUseMode == AddressingMode.Primary)
              {
                _phaseNetworkProtocol = NetworkProtocolPhase.SendDeviceCommand;
              }
              else
              {
                _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.SendDeviceCommand;
                _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
              }
            }
            else
            {
              if (_addressingInUseMode == AddressingMode.Primary)
              {
                _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
                _timestampLastDeviceEnquiry = DateTime.Now;
              }
              else
              {
                _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
                _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
                _timestampLastDeviceEnquiry = DateTime.Now;
              }
            }
            break;
          // The same routing as for class 1 applies: the frame is decoded, the FCB toggled, the
          // multiframe claim set or cleared, and then DFC and ACD with the command queue pick the
          // next phase.
          case MBusFrame.MBusFrameType.LongFrame:
            if (_addressingInUseMode == AddressingMode.Secondary && receivedFrame.FrameSecondaryAddress.ToString() != _mbusSecondaryAddress.ToString())
              continue;
            StopTimerWaitDeviceReply();
            _outstandingNativeCommand = null;
            _logger.DebugFormat("Device {0} (Uas {1}) Receive reply with data for class 2 enquiry", Name, Uas.ToString());

            if (_addressingInUseMode == AddressingMode.Primary)
            {
              _mbusPrimaryAddressSlave2MasterFrameFCB = !_mbusPrimaryAddressSlave2MasterFrameFCB;
            }
            else
            {
              _mbusSecondaryAddressSlave2MasterFrameFCB = !_mbusSecondaryAddressSlave2MasterFrameFCB;
            }

            OnFieldDeviceData(receivedFrame);

            if (receivedFrame.FrameMultiframed && ExclusiveEnquireMultiframeData)
            {
              lock(_lockOwnerExclusiveEnquireMultiframeData)
              {
                _ownerExclusiveEnquireMultiframeData = Uas;
              }
            }
            else
            {
              lock(_lockOwnerExclusiveEnquireMultiframeData)
              {
                _ownerExclusiveEnquireMultiframeData = null;
              }
              lock(_lockOwnerActiveDeviceSelectionBySecondaryAddress)
              {
                if (_ownerActiveDeviceSelectionBySecondaryAddress != null)
                {
                  if (_ownerActiveDeviceSelectionBySecondaryAddress == Uas)
                  {
                    _ownerActiveDeviceSelectionBySecondaryAddress = null;
                  }
                }
              }
            }
            // While this device owns the exclusive claim, the next class 2 frame is requested at
            // once, and the break skips the routing below.
            lock(_lockOwnerExclusiveEnquireMultiframeData)
              if (_ownerExclusiveEnquireMultiframeData != null)
              {
                if (_ownerExclusiveEnquireMultiframeData == Uas)
                {
                  _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
                  break;
                }
              }

            // A queued host command goes next only when DFC is clear; otherwise ACD selects class
            // 1, or the delayed class 2 enquiry follows.
            Queue queueAddressedToDevice = Queue.Synchronized(_queueCommandAddressedMeasureDevice);
            if (queueAddressedToDevice.Count > 0 && !receivedFrame.FrameDFC)
            {
              if (_addressingInUseMode == AddressingMode.Primary)
              {
                _phaseNetworkProtocol = NetworkProtocolPhase.SendDeviceCommand;
              }
              else
              {
                _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.SendDeviceCommand;
                _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
              }
            }
            else
            {
              if (receivedFrame.FrameACD)
              {
                if (_addressingInUseMode == AddressingMode.Primary)
                {
                  _phaseNetworkProtocol = NetworkProtocolPhase.EnquireTimeCriticalData;
                }
                else
                {
                  _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireTimeCriticalData;
                  _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
                }
              }
              else
              {
                if (_addressingInUseMode == AddressingMode.Primary)
                {
                  _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
                  _timestampLastDeviceEnquiry = DateTime.Now;
                }
                else
                {
                  _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
                  _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
                  _timestampLastDeviceEnquiry = DateTime.Now;
                }
              }
            }
            break;
        }
      }
    }

    /// <summary>
    /// Reached only after a successful secondary-address selection made for a command that
    /// SendDeviceCommand had peeked, so the command queue is non-empty; Dequeue would throw
    /// InvalidOperationException on an empty queue.
    /// </summary>
    private void HandleNetworkProtocolSendDeviceCommandToSecondaryAddressSelectedDevice()
    {
      Queue queue = Queue.Synchronized(_queueCommandAddressedMeasureDevice);

      ConnectionPointTypeDeviceCommand command = (ConnectionPointTypeDeviceCommand)queue.Dequeue();
      _outstandingStandardCommand = command;

      MBusFrame mbusFrame = ConvertDeviceCommandToMBusFrame(command);
      // A command that cannot be converted is dropped with a warning, no reply goes to the host,
      // and polling resumes with class 2 through the addressing path in use.
      if (mbusFrame == null)
      {
        _logger.WarnFormat("Device {0} (Uas {1}) unable to get the native command for standard command {2}", Name, Uas.ToString(), command.CommandType);

        if (_addressingInUseMode == AddressingMode.Primary)
        {
          _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
        }
        else
        {
          _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
          _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
        }

        return;
      }

      _logger.DebugFormat("Device {0} (Uas {1}) Send command to field device (SND_UD)", Name, Uas.ToString());

      // Old input is discarded just before sending, so the acknowledgement matched in
      // WaitReplyDeviceCommand belongs to this frame.
      _bufferReceivedFieldData = string.Empty;

      queue = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
      queue.Clear();

      SendToFieldDevice(mbusFrame);

      _counterTransmissionError = 0;
      StartTimerWaitDeviceReply();
      _phaseNetworkProtocol = NetworkProtocolPhase.WaitReplyDeviceCommand;
    }

    /// <summary>
    /// Every transition into this phase follows a check that the command queue was non-empty. The
    /// command is only peeked first, because it may need a secondary-address selection before it
    /// can be sent; in that case it stays queued and the selected-device phase dequeues it later.
    /// </summary>
    private void HandleNetworkProtocolSendDeviceCommand()
    {
      Queue queue = Queue.Synchronized(_queueCommandAddressedMeasureDevice);

      ConnectionPointTypeDeviceCommand command = (ConnectionPointTypeDeviceCommand)queue.Peek();
      _outstandingStandardCommand = command;

      // Enum.Parse throws when the CommandAddressingMode parameter text is not a member name of
      // CommandAddressingModes.
      ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), (command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]));

      // Selection is needed when the in-use mode is Secondary or the command asks for
      // DeviceLogicalAddress, unless this Uas already holds the selected-target claim. Example:
      // Primary mode, a DeviceLogicalAddress command and the claim held by another Uas means
      // selection first, then SendDeviceCommandToSecondaryAddressSelectedDevice.
      if (_addressingInUseMode == AddressingMode.Secondary || commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress)
      {
        lock(_lockOwnerSelectedDeviceAsTargetForSecondaryAddressMessages)
        {
          if (_ownerSelectedDeviceAsTargetForSecondaryAddressMessages == null || _ownerSelectedDeviceAsTargetForSecondaryAddressMessages != Uas)
          {
            _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.SendDeviceCommandToSecondaryAddressSelectedDevice;
            _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
            return;
          }
        }
      }

      // No selection is needed, so the peeked command is removed now and sent directly.
      command = (ConnectionPointTypeDeviceCommand)queue.Dequeue();

      MBusFrame mbusFrame = ConvertDeviceCommandToMBusFrame(command);
      if (mbusFrame == null)
      {
        _logger.WarnFormat("Device {0} (Uas {1}) unable to get the native command for standard command {2}", Name, Uas.ToString(), command.CommandType);

        if (_addressingInUseMode == AddressingMode.Primary)
        {
          _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
        }
        else
        {
          _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
          _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
        }

        return;
      }

      _logger.DebugFormat("Device {0} (Uas {1}) Send command to field device (SND_UD)", Name, Uas.ToString());

      _bufferReceivedFieldData = string.Empty;

      queue = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
      queue.Clear();

      SendToFieldDevice(mbusFrame);

      _counterTransmissionError = 0;
      StartTimerWaitDeviceReply();
      _phaseNetworkProtocol = NetworkProtocolPhase.WaitReplyDeviceCommand;
    }

    /// <summary>
    /// Waits for the single-character acknowledgement of a host command and ignores other frame
    /// types. The loop stops as soon as the outstanding command is cleared, whether by this handler
    /// or by the timeout handler, leaving later frames queued until the next send clears them.
    /// </summary>
    private void HandleNetworkProtocolWaitReplyDeviceCommand()
    {
      Queue queue = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);

      while (queue.Count > 0 && _outstandingStandardCommand != null)
      {
        MBusFrame receivedFrame = (MBusFrame)queue.Dequeue();

        if (receivedFrame.FrameType == MBusFrame.MBusFrameType.SingleCharacter)
        {
          _logger.DebugFormat("Device {0} (Uas {1}) Receive acknowledge reply for device command transmission", Name, Uas.ToString());

          StopTimerWaitDeviceReply();

          // Runs before the outstanding fields are cleared, because it reads the command's
          // parameters and identifier to build the host reply.
          OnFieldDeviceAcknowledgeToSentCommand(_outstandingStandardCommand, _outstandingNativeCommand);

          // The command type is captured here because _outstandingStandardCommand is set to null
          // just below.
          bool isChangeBaudRateCommand = false;

          if (_outstandingStandardCommand.CommandType == ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceBaudRate)
          {
            isChangeBaudRateCommand = true;
          }

          _outstandingNativeCommand = null;
          _outstandingStandardCommand = null;

          // The Master2Slave FCB is toggled only after an acknowledgement, so a resend after a
          // timeout keeps the same bit.
          if (_addressingInUseMode == AddressingMode.Primary)
          {
            _mbusPrimaryAddressMaster2SlaveFrameFCB = !_mbusPrimaryAddressMaster2SlaveFrameFCB;
          }
          else
          {
            _mbusSecondaryAddressMaster2SlaveFrameFCB = !_mbusSecondaryAddressMaster2SlaveFrameFCB;
          }

          lock(_lockOwnerActiveDeviceSelectionBySecondaryAddress)
          {
            if (_ownerActiveDeviceSelectionBySecondaryAddress != null)
            {
              if (_ownerActiveDeviceSelectionBySecondaryAddress == Uas)
              {
                _ownerActiveDeviceSelectionBySecondaryAddress = null;
              }
            }
          }

          lock(_lockOwnerExclusiveEnquireMultiframeData)
          {
            if (_ownerExclusiveEnquireMultiframeData != null)
            {
              if (_ownerExclusiveEnquireMultiframeData == Uas)
              {
                _ownerExclusiveEnquireMultiframeData = null;
              }
            }
          }

          // A baud-rate change holds polling for more than five seconds. Any other command returns
          // straight to class 2 without setting the enquiry timestamp, so no DelayDeviceEnquiry
          // wait follows.
          if (isChangeBaudRateCommand)
          {
            _timestampBaudRateChangeCommand = DateTime.Now;
            _phaseNetworkProtocol = NetworkProtocolPhase.WaitSendEnquiryAfterBaudChange;
          }
          else
          {
            if (_addressingInUseMode == AddressingMode.Primary)
            {
              _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
            }
            else
            {
              _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
              _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
            }
          }
        }
      }
    }

    /// <summary>
    /// Sends the selection frame for this device's secondary address. Only one device at a time may
    /// hold the active-selection claim, and it is kept until this device's next enquiry or command
    /// gets its reply.
    /// </summary>
    private void HandleNetworkProtocolSelectDeviceBySecondaryAddress()
    {
      // While any Uas holds the selection claim, this step returns without sending; the phase is
      // unchanged, so a later pulse retries.
      lock(_lockOwnerActiveDeviceSelectionBySecondaryAddress)
      {
        if (_ownerActiveDeviceSelectionBySecondaryAddress != null)
        {
          return;
        }
      }

      // The same DelayDeviceEnquiry throttle as the enquiry phases applies, so going through
      // selection does not shorten the pause between cycles.
      if (DelayDeviceEnquiry > 0)
      {
        if (_timestampLastDeviceEnquiry != null)
        {
          TimeSpan interval = DateTime.Now.Subtract(_timestampLastDeviceEnquiry.Value);

          if (interval.TotalMilliseconds < DelayDeviceEnquiry)
          {
            return;
          }
        }
      }

      // Past the throttle, the timestamp, text buffer and frame queue are cleared even if the
      // claim check below then returns.
      _timestampLastDeviceEnquiry = null;

      _logger.DebugFormat("Device {0} (Uas {1}) Send device selection by secondary address", Name, Uas.ToString());

      _bufferReceivedFieldData = string.Empty;

      Queue queue = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
      queue.Clear();

      // The claim is checked again inside the same lock that takes it, so it is set only if still
      // free at that moment.
      lock(_lockOwnerActiveDeviceSelectionBySecondaryAddress)
      {
        if (_ownerActiveDeviceSelectionBySecondaryAddress != null)
        {
          return;
        }
        _ownerActiveDeviceSelectionBySecondaryAddress = Uas;
      }

      // The selection frame always goes to the select-by-secondary primary value with a fixed FCB
      // of true and no payload; the SelectionSlaves control information carries the secondary
      // address.
      MBusFrame mbusFrame = MBusFrame.FormatMBusFrame(MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.SelectionSlaves, true, null);
      SendToFieldDevice(mbusFrame);

      _counterTransmissionError = 0;
      StartTimerWaitDeviceReply();
      _phaseNetworkProtocol = NetworkProtocolPhase.WaitReplySelectDeviceBySecondaryAddress;
    }

    /// <summary>
    /// Waits for the single-character acknowledgement of the selection. Once it arrives, this
    /// device becomes the selected target and continues with the phase stored before selection; the
    /// active-selection claim is not released here.
    /// </summary>
    private void HandleNetworkProtocolWaitReplySelectDeviceBySecondaryAddress()
    {
      Queue queue = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);

      while (queue.Count > 0)
      {
        MBusFrame receivedFrame = (MBusFrame)queue.Dequeue();

        if (receivedFrame.FrameType == MBusFrame.MBusFrameType.SingleCharacter)
        {
          _logger.DebugFormat("Device {0} (Uas {1}) Receive reply for device selection by secondary address", Name, Uas.ToString());

          StopTimerWaitDeviceReply();
          _outstandingNativeCommand = null;
          // A freshly selected device starts both secondary FCB flags at true, so the first
          // following frame in each direction carries true.
          _mbusSecondaryAddressMaster2SlaveFrameFCB = true;
          _mbusSecondaryAddressSlave2MasterFrameFCB = true;
          // Recording this Uas as the selected target lets SendDeviceCommand skip a second
          // selection while the claim stays with this device.
          lock(_lockOwnerSelectedDeviceAsTargetForSecondaryAddressMessages)
          {
            _ownerSelectedDeviceAsTargetForSecondaryAddressMessages = Uas;
          }

          // The stored continuation is EnquireStandardData, EnquireTimeCriticalData,
          // SendDeviceCommand or SendDeviceCommandToSecondaryAddressSelectedDevice, depending on
          // which step requested the selection.
          _phaseNetworkProtocol = _phaseOnReplySelectDeviceBySecondaryAddress;
        }
      }
    }

    /// <summary>
    /// Frames with this control information are accepted and produce no host output.
    /// </summary>
    private void HandlerFieldToHostControlInformationApplicationErrors(MBusFrame frame)
    {
    }

    /// <summary>
    /// Frames with this control information are accepted and produce no host output.
    /// </summary>
    private void HandlerFieldToHostControlInformationAlarms(MBusFrame frame)
    {
    }

    /// <summary>
    /// Decodes a variable-data long frame into host messages, one per recognised data block. Each
    /// block is matched on SizeData, SizeDife, SizeVife and its Vife bytes; a match is built by one
    /// OnApplicationData_ method and sent at once. A null parse result or null block list produces
    /// nothing.
    /// </summary>
    private void HandlerFieldToHostControlInformationVariableDataWithHeader(MBusFrame frame)
    {
      MBusApplicationFrameUserVariableDataWithHeader userVariableDataWithHeader = MBusApplicationFrameUserVariableDataWithHeader.Parse(frame);

      if (userVariableDataWithHeader == null)
      {
        return;
      }

      // Status equal to 1 marks every message from this frame as Updated; any other status marks
      // them Old.
      bool isFrameMadeOfUpdatedMeasure =  (userVariableDataWithHeader.Status == 1);

      if (userVariableDataWithHeader.DataBlocks == null)
      {
        return;
      }

      foreach (MBusApplicationFrameUserVariableDataWithHeaderDataBlock dataBlock in userVariableDataWithHeader.DataBlocks)
      {
        // The flag is reset at every block, so after the loop it reflects only the last block.
        // Example: blocks [measure, marker] leave it true; blocks [marker, measure] leave it
        // false.
        frame.FrameMultiframed = false;

        // The block with no data, no DIFE, no VIFE and these DIF and VIF values is the one that
        // marks the frame as multiframed.
        if (dataBlock.SizeData == 0 && dataBlock.Dif == 0x1F && dataBlock.SizeDife == 0 && dataBlock.Vif == 0x00 && dataBlock.SizeVife == 0)
        {
          frame.FrameMultiframed = true;
        }

        // Each condition tests SizeVife before indexing Vife, and the && operator stops at the
        // first false test, so Vife is read only within the size just checked.
        if (dataBlock.SizeData == 3 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 3 && dataBlock.Vife[0] == 198 && dataBlock.Vife[1] == 255 && dataBlock.Vife[2] == 0)
        {
          // An ArgumentOutOfRangeException from a builder is swallowed, so an unrecognised value
          // drops only that one block while the remaining blocks of the frame are still decoded.
          try { ConnectionPointTypeDeviceData output = OnApplicationData_Voltage(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        if (dataBlock.SizeData == 4 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 3 && dataBlock.Vife[0] == 217 && dataBlock.Vife[1] == 255 && dataBlock.Vife[2] == 0)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_Current(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        if (dataBlock.SizeData == 2 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 3 && dataBlock.Vife[0] == 132 && dataBlock.Vife[1] == 255 && dataBlock.Vife[2] == 0)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_PowerFactor(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        if (dataBlock.SizeData == 6 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 2 && dataBlock.Vife[0] == 255 && dataBlock.Vife[1] == 0)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_Power(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        if (dataBlock.SizeData == 6 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 4 && dataBlock.Vife[0] == 255 && dataBlock.Vife[1] == 128 && dataBlock.Vife[2] == 255 && dataBlock.Vife[3] == 0)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_ImportedActiveEnergy_Total(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        if (dataBlock.SizeData == 6 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 6 && dataBlock.Vife[0] == 255 && dataBlock.Vife[1] == 128 && dataBlock.Vife[2] == 255 && dataBlock.Vife[3] == 130 && dataBlock.Vife[4] == 255 && dataBlock.Vife[5] == 0)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_ImportedActiveEnergy_Partial(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        if (dataBlock.SizeData == 2 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 3 && dataBlock.Vife[0] == 148 && dataBlock.Vife[1] == 255 && dataBlock.Vife[2] == 80)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_Frequency(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        // SizeData >= 0 lets this layout match any data length; the serial number is then read as
        // that many ASCII characters.
        if (dataBlock.SizeData >= 0 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 1 && dataBlock.Vife[0] == 85)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_SerialNumber(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        if (dataBlock.SizeData == 2 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 1 && dataBlock.Vife[0] == 88)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_FirmwareEnergyCounterRelease(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        if (dataBlock.SizeData == 2 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 1 && dataBlock.Vife[0] == 89)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_HardwareEnergyCounterRelease(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        if (dataBlock.SizeData == 1 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 1 && dataBlock.Vife[0] == 98)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_ErrorCode(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        if (dataBlock.SizeData == 2 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 1 && dataBlock.Vife[0] == 115)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_PartialCounterStatus(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        if (dataBlock.SizeData == 1 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 1 && dataBlock.Vife[0] == 86)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_Model(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        if (dataBlock.SizeData == 1 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 1 && dataBlock.Vife[0] == 87)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_Type(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        // Like the serial number, the OEM code accepts any data length and is read as that many
        // ASCII characters.
        if (dataBlock.SizeData >= 0 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 1 && dataBlock.Vife[0] == 101)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_OemCode(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }

        if (dataBlock.SizeData == 1 && dataBlock.SizeDife == 0 && dataBlock.SizeVife == 1 && dataBlock.Vife[0] == 102)
        {
          try { ConnectionPointTypeDeviceData output = OnApplicationData_S0Status(isFrameMadeOfUpdatedMeasure, dataBlock); _outputForHost.Send(output, this); }
          catch (ArgumentOutOfRangeException) { };
        }
      }
    }

    /// <summary>
    /// Frames with this control information are accepted and produce no host output.
    /// </summary>
    private void HandlerFieldToHostControlInformationVariableResponseWithoutHeader(MBusFrame frame)
    {
    }

    /// <summary>
    /// Frames with this control information are accepted and produce no host output.
    /// </summary>
    private void HandlerFieldToHostControlInformationVariableResponseWithHeader(MBusFrame frame)
    {
    }

    /// <summary>
    /// Builds the frame that sets a new primary address. All seven converters share one addressing
    /// rule: Primary mode puts the device's primary address in the frame, any other mode the
    /// select-by-secondary value, and the secondary address plus its Master2Slave FCB are used when
    /// the mode is Secondary or the command asks for DeviceLogicalAddress.
    /// </summary>
    private MBusFrame HandlerHostToFieldSetDevicePhysicalAddress(ConnectionPointTypeDeviceCommand command)
    {
      bool operateOnSecondaryAddressingMode = false;

      ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), (command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]));

      // Example: Primary mode with a DeviceLogicalAddress command gives a frame carrying both the
      // primary address and the secondary address, with the secondary Master2Slave FCB.
      if (_addressingInUseMode == AddressingMode.Secondary || commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress)
      {
        operateOnSecondaryAddressingMode = true;
      }

      byte[] frameData = new byte[3];
      frameData[0] = 0x01;
      frameData[1] = 0x7A;
      // Convert.ToByte throws FormatException for non-numeric text and OverflowException for
      // values above 255.
      frameData[2] = Convert.ToByte(command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DevicePhysicalAddress]);

      // The local primary address is not changed here; OnFieldDeviceAcknowledgeToSentCommand
      // applies it once the device confirms.
      MBusFrame frameMBus = MBusFrame.FormatMBusFrame((_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress), (operateOnSecondaryAddressingMode ? _mbusSecondaryAddress : null), MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, (operateOnSecondaryAddressingMode ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB), frameData);

      return frameMBus;
    }

    /// <summary>
    /// Builds the frame that sets a new secondary address, using the addressing rule described for
    /// the physical-address converter.
    /// </summary>
    private MBusFrame HandlerHostToFieldSetDeviceLogicalAddress(ConnectionPointTypeDeviceCommand command)
    {
      bool operateOnSecondaryAddressingMode = false;

      ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), (command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]));

      if (_addressingInUseMode == AddressingMode.Secondary || commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress)
      {
        operateOnSecondaryAddressingMode = true;
      }

      // The new address text is parsed into an MBusSecondaryAddress, and its first four bytes fill
      // the payload after the two fixed header bytes.
      MBusSecondaryAddress mbusSecondaryAddress = new MBusSecondaryAddress(command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceLogicalAddress]);
      byte[] secondaryAddress = mbusSecondaryAddress.ConvertToArray();

      byte[] frameData = new byte[6];
      frameData[0] = 0x0C;
      frameData[1] = 0x79;
      frameData[2] = secondaryAddress[0];
      frameData[3] = secondaryAddress[1];
      frameData[4] = secondaryAddress[2];
      frameData[5] = secondaryAddress[3];

      // The local secondary address is not changed here; OnFieldDeviceAcknowledgeToSentCommand
      // applies it once the device confirms.
      MBusFrame frameMBus = MBusFrame.FormatMBusFrame((_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress), (operateOnSecondaryAddressingMode ? _mbusSecondaryAddress : null), MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, (operateOnSecondaryAddressingMode ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB), frameData);

      return frameMBus;
    }

    /// <summary>
    /// Builds a baud-rate change, carried in the control information field with no payload. Only
    /// the eight listed rates are accepted. Example: "9600" maps to SetBaudrate9600, while "57600"
    /// returns null, so the command is dropped and polling resumes.
    /// </summary>
    private MBusFrame HandlerHostToFieldSetDeviceBaudRate(ConnectionPointTypeDeviceCommand command)
    {
      bool operateOnSecondaryAddressingMode = false;

      ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), (command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]));

      if (_addressingInUseMode == AddressingMode.Secondary || commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress)
      {
        operateOnSecondaryAddressingMode = true;
      }

      // int.Parse throws FormatException on non-numeric text and OverflowException outside the
      // Int32 range.
      int commandParameterBaudRate = int.Parse(command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceBaudRate]);

      MBusFrame.MBusControlInformationFieldFunctionCode commandParameterBaudRateNative;

      switch (commandParameterBaudRate)
      {
        case 300:
          commandParameterBaudRateNative = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate300;
          break;
        case 600:
          commandParameterBaudRateNative = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate600;
          break;
        case 1200:
          commandParameterBaudRateNative = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate1200;
          break;
        case 2400:
          commandParameterBaudRateNative = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate2400;
          break;
        case 4800:
          commandParameterBaudRateNative = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate4800;
          break;
        case 9600:
          commandParameterBaudRateNative = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate9600;
          break;
        case 19200:
          commandParameterBaudRateNative = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate19200;
          break;
        case 38400:
          commandParameterBaudRateNative = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate38400;
          break;
        // A null result is treated by the send phases as an unconvertible command.
        default:
          return null;
      }

      MBusFrame frameMBus = MBusFrame.FormatMBusFrame((_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress), (operateOnSecondaryAddressingMode ? _mbusSecondaryAddress : null), MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, commandParameterBaudRateNative, (operateOnSecondaryAddressingMode ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB), null);
 
      return frameMBus;
    }

    /// <summary>
    /// Builds the counter reset as a DataSend frame with a fixed three-byte payload, using the same
    /// addressing rule as the other converters.
    /// </summary>
    private MBusFrame HandlerHostToFieldResetDeviceEnergyCounter(ConnectionPointTypeDeviceCommand command)
    {
      bool operateOnSecondaryAddressingMode = false;

      ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), (command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]));

      if (_addressingInUseMode == AddressingMode.Secondary || commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress)
      {
        operateOnSecondaryAddressingMode = true;
      }

      MBusFrame frameMBus = null;

      byte[] frameData = new byte[3];
      frameData[0] = 0x00;
      frameData[1] = 0xFF;
      frameData[2] = 0x70;
      frameMBus = MBusFrame.FormatMBusFrame((_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress), (operateOnSecondaryAddressingMode ? _mbusSecondaryAddress : null), MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, (operateOnSecondaryAddressingMode ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB), frameData);

      return frameMBus;
    }

    /// <summary>
    /// Builds the partial counter reset. The reset, start and stop payloads for partial counters
    /// share their first four bytes and differ only in the last byte: 0x70, 0x71 and 0x72.
    /// </summary>
    private MBusFrame HandlerHostToFieldResetDevicePartialEnergyCounters(ConnectionPointTypeDeviceCommand command)
    {
      bool operateOnSecondaryAddressingMode = false;

      ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), (command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]));

      if (_addressingInUseMode == AddressingMode.Secondary || commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress)
      {
        operateOnSecondaryAddressingMode = true;
      }

      MBusFrame frameMBus = null;

      byte[] frameData = new byte[5];
      frameData[0] = 0x00;
      frameData[1] = 0xFF;
      frameData[2] = 0x82;
      frameData[3] = 0xFF;
      frameData[4] = 0x70;
      frameMBus = MBusFrame.FormatMBusFrame((_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress), (operateOnSecondaryAddressingMode ? _mbusSecondaryAddress : null), MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, (operateOnSecondaryAddressingMode ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB), frameData);

      return frameMBus;
    }

    /// <summary>
    /// Same framing as the partial reset; only the last payload byte differs.
    /// </summary>
    private MBusFrame HandlerHostToFieldStartDevicePartialEnergyCounters(ConnectionPointTypeDeviceCommand command)
    {
      bool operateOnSecondaryAddressingMode = false;

      ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), (command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]));

      if (_addressingInUseMode == AddressingMode.Secondary || commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress)
      {
        operateOnSecondaryAddressingMode = true;
      }

      MBusFrame frameMBus = null;

      byte[] frameData = new byte[5];
      frameData[0] = 0x00;
      frameData[1] = 0xFF;
      frameData[2] = 0x82;
      frameData[3] = 0xFF;
      frameData[4] = 0x71;
      frameMBus = MBusFrame.FormatMBusFrame((_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress), (operateOnSecondaryAddressingMode ? _mbusSecondaryAddress : null), MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, (operateOnSecondaryAddressingMode ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB), frameData);

      return frameMBus;
    }

    /// <summary>
    /// Same framing as the partial reset; only the last payload byte differs.
    /// </summary>
    private MBusFrame HandlerHostToFieldStopDevicePartialEnergyCounters(ConnectionPointTypeDeviceCommand command)
    {
      bool operateOnSecondaryAddressingMode = false;

      ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), (command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]));

      if (_addressingInUseMode == AddressingMode.Secondary || commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress)
      {
        operateOnSecondaryAddressingMode = true;
      }

      MBusFrame frameMBus = null;

      byte[] frameData = new byte[5];
      frameData[0] = 0x00;
      frameData[1] = 0xFF;
      frameData[2] = 0x82;
      frameData[3] = 0xFF;
      frameData[4] = 0x72;
      frameMBus = MBusFrame.FormatMBusFrame((_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress), (operateOnSecondaryAddressingMode ? _mbusSecondaryAddress : null), MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, (operateOnSecondaryAddressingMode ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB), frameData);

      return frameMBus;
    }

    /// <summary>
    /// Each OnApplicationData_ builder fills a fresh message with sender, time, Uas and data type,
    /// then a MeasureState key from the status flag and the keys specific to the measure. The value
    /// here is the hex text of the first three data bytes with unit mV; no numeric conversion
    /// happens in this class.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_Voltage(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Electric.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Voltage.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.NotSpecified.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.mV.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 3));

      return output;
    }

    /// <summary>
    /// Reported in A as the hex text of the first four data bytes.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_Current(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Electric.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Current.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.NotSpecified.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.A.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 4));

      return output;
    }

    /// <summary>
    /// Reported as a plain Number from the hex text of the first two data bytes.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_PowerFactor(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Electric.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.PowerFactor.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.NotSpecified.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.Number.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 2));

      return output;
    }

    /// <summary>
    /// Reported in mW as the hex text of all six data bytes.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_Power(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Electric.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Power.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.NotSpecified.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.mW.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));

      return output;
    }

    /// <summary>
    /// Active imported energy with tariff Total, in Wh, from the hex text of all six data bytes.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_ImportedActiveEnergy_Total(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Active.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Imported.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Total.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.Wh.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));

      return output;
    }

    /// <summary>
    /// Identical to the total builder except for the tariff key, which is Partial.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_ImportedActiveEnergy_Partial(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Active.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Imported.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Partial.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.Wh.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));

      return output;
    }

    /// <summary>
    /// Reported in mHz from the hex text of the first two data bytes. This is the only measure
    /// builder that also adds an EnergyPhase key.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_Frequency(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Electric.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Frequency.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.NotSpecified.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.NotSpecified.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.mHz.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 2));

      return output;
    }

    /// <summary>
    /// The serial number is the data bytes read as ASCII text, SizeData characters long.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_SerialNumber(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.SerialNumber.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.String.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, Encoding.ASCII.GetString(data.Data, 0, (int) data.SizeData));

      return output;
    }

    /// <summary>
    /// Reported as the text "major.minor" taken from a little-endian 16-bit value.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_FirmwareEnergyCounterRelease(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.FirmwareRelease.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.String.ToString());

      // Data[0] is the low byte. Example: Data[0] = 0x0A and Data[1] = 0x01 give 0x010A, which is
      // 266.
      UInt16 firmwareRelease = (UInt16)(data.Data[1] << 8 | data.Data[0]);

      // Hundreds become the major part and the remainder is padded to two digits. Example: 266
      // gives "2.66", and 205 gives "2.05".
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, ((UInt16)(firmwareRelease / 100)).ToString() + "." + ((UInt16)(firmwareRelease % 100)).ToString("00"));

      return output;
    }

    /// <summary>
    /// Decoded exactly as the firmware release: a little-endian 16-bit value shown as hundreds, a
    /// dot, and two digits.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_HardwareEnergyCounterRelease(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.HardwareRelease.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.String.ToString());

      UInt16 hardwareRelease = (UInt16)(data.Data[1] << 8 | data.Data[0]);

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, ((UInt16)(hardwareRelease / 100)).ToString() + "." + ((UInt16)(hardwareRelease % 100)).ToString("00"));

      return output;
    }

    /// <summary>
    /// Only the lowest set bit among bits 0, 1 and 2 is reported. Example: 0x06 has bits 1 and 2
    /// set and reports FlameItemTooMuchDown. A byte with none of these three bits set throws, and
    /// the caller then skips the block.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_ErrorCode(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.ErrorCode.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.Number.ToString());

      if ((data.Data[0] & 0x01) != 0)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, ConnectionPointTypeDeviceData.EnergyCounterErrorCodes.SupplyFootItemTooMuchUnderVoltage.ToString());
      }
      else if ((data.Data[0] & 0x02) != 0)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, ConnectionPointTypeDeviceData.EnergyCounterErrorCodes.FlameItemTooMuchDown.ToString());
      }
      else if ((data.Data[0] & 0x04) != 0)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, ConnectionPointTypeDeviceData.EnergyCounterErrorCodes.TemperatureItemTooMuchHigh.ToString());
      }
      else
      {
        throw new ArgumentOutOfRangeException("Unexpected value for energy counter error code");
      }

      return output;
    }

    /// <summary>
    /// Maps the first data byte to a model name; 0x0D and 0x0E are the only accepted values, and
    /// any other value throws.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_Model(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.Model.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.Number.ToString());

      switch (data.Data[0])
      {
        case 0x0D:
          output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, ConnectionPointTypeDeviceData.EnergyCounterModels.Model13U.ToString());
          break;
        case 0x0E:
          output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, ConnectionPointTypeDeviceData.EnergyCounterModels.Model13E.ToString());
          break;
        default:
          throw new ArgumentOutOfRangeException("Unexpected value for energy counter model");
      }

      return output;
    }

    /// <summary>
    /// Maps the first data byte, 0 to 11, to a fixed feature description string, and any other
    /// value throws.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_Type(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.Type.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.Number.ToString());

      switch (data.Data[0])
      {
        case 0:
          output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, "NoMID, with RESET");
          break;
        case 1:
          output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, "NoMID");
          break;
        case 2:
          output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, "MID");
          break;
        case 3:
          output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, "NoMID, Wiring");
          break;
        case 4:
          output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, "NoMID, DispProfiles, Wiring");
          break;
        case 5:
          output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, "MID, NoReactive");
          break;
        case 6:
          output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, "NoMID, DispProfiles");
          break;
        case 7:
          output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, "MID, DispProfiles, Wiring");
          break;
        case 8:
          output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, "MID, DispProfiles");
          break;
        case 9:
          output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, "MID, Wiring");
          break;
        case 10:
          output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, "MID, Wiring, NoReactive");
          break;
        case 11:
          output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, "NoMID, with RESET, Wiring");
          break;
        default:
          throw new ArgumentOutOfRangeException("Unexpected value for energy counter type");
      }

      return output;
    }

    /// <summary>
    /// The OEM code is the data bytes read as ASCII text, SizeData characters long.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_OemCode(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.OemCode.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.String.ToString());

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, Encoding.ASCII.GetString(data.Data, 0, (int) data.SizeData));

      return output;
    }

    /// <summary>
    /// Reports a single bit as "0" or "1" with unit Boolean.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_S0Status(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

      output.Sender = this;
      output.TimeStamp = DateTime.Now;

      output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

      output.UasDevice = Uas;
      output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;

      output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

      if (isFrameMadeOfUpdatedMeasure)
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      }
      else
      {
        output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.S0Status.ToString());
      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.Boolean.ToString());

      string dataValue = string.Empty;

      byte[] specificDataByte = new byte[1];
      specificDataByte[0] = data.Data[0];

      // BitArray built from a byte puts its least significant bit at index 0.
      BitArray bitArrayData = new BitArray(specificDataByte);

      // The loop runs only for index 0, so only bit 0 is reported. Example: 0x03 gives "1" and
      // 0x02 gives "0".
      for (int index = 0; index < 1; index++)
      {
        if (bitArrayData[index] == false)
        {
          dataValue += "0";
        }
        else
        {
          dataValue += "1";
        }
      }

      output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, dataValue);

      return output;
    }
  }
}
