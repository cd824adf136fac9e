/*
 * Runs the command-sending and secondary-address-selection phases of one M-Bus device's network
 * protocol state machine. Each handler does the work of one phase, sets _phaseNetworkProtocol to
 * the next phase and returns; the waiting handlers drain the received-frame queue and move on only
 * when a single-character acknowledge arrives. Selection by secondary address is coordinated
 * through owner fields holding a Uas, each guarded by its own lock object: one records who holds
 * the selection exchange, another which device is currently the selected target.
 * _phaseOnReplySelectDeviceBySecondaryAddress stores the phase to resume once a selection is
 * acknowledged, so sending a command can detour through selection and then continue.
 */
using System;
using System.Collections;
using log4net;
using NorveTia.ModuleLibrary;
using NorveTia.ModuleLibrary.ConnectionPoints;
using System.ServiceModel;

namespace NorveTia.PelsaRex.MBus
{
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {
        #region Private network protocol phase handlers

        #region HandleNetworkProtocolSendDeviceCommand
        private void HandleNetworkProtocolSendDeviceCommand()
        {
            var sharedQueueDeviceCommand = Queue.Synchronized(_queueCommandAddressedMeasureDevice);

            // Peek rather than Dequeue keeps the command at the head of the queue while a
            // selection detour runs, so it is still there when
            // SendDeviceCommandToSecondaryAddressSelectedDevice follows; Peek throws if the queue
            // is empty, so the queue must hold a command when this phase runs.
            ConnectionPointTypeDeviceCommand deviceCommandStandard = (ConnectionPointTypeDeviceCommand)sharedQueueDeviceCommand.Peek();
            _outstandingStandardCommand = deviceCommandStandard;
            // Enum.Parse throws an ArgumentException when the stored parameter text matches no
            // addressing mode.
            var commandAddressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)
                 Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), deviceCommandStandard.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]);

            // Selection is needed when the device uses secondary addressing or the command asks
            // for logical addressing, unless this Uas is already recorded as the selected target.
            if (_addressingInUseMode == AddressingMode.Secondary || commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress)
            {
                lock (_lockOwnerSelectedDeviceAsTargetForSecondaryAddressMessages)
                {
                    if (_ownerSelectedDeviceAsTargetForSecondaryAddressMessages == null ||
                        _ownerSelectedDeviceAsTargetForSecondaryAddressMessages.Value != Uas)
                    {
                        _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.SendDeviceCommandToSecondaryAddressSelectedDevice;
                        _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
                        return;
                    }
                }
            }

            // The command is removed only here; if the conversion below fails it is logged and
            // dropped, not retried.
            deviceCommandStandard = (ConnectionPointTypeDeviceCommand)sharedQueueDeviceCommand.Dequeue();

            MBusFrame deviceCommand = ConvertDeviceCommandToMBusFrame(deviceCommandStandard);
            if (deviceCommand == null)
            {
                _logger.WarnFormat("Device {0} (Uas {1}) unable to get the native command for standard command {2}", Name, Uas.ToString(), deviceCommandStandard.CommandType);
                // A command that cannot be converted still returns the machine to standard data
                // enquiry, going through selection first in secondary mode.
                if (_addressingInUseMode == AddressingMode.Primary)
                    _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
                else
                {
                    _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
                    _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
                }
                return;
            }

            _logger.DebugFormat("Device {0} (Uas {1}) Send command to field device (SND_UD)", Name, Uas.ToString());

            // Clearing the text buffer and frame queue before sending keeps frames from an earlier
            // exchange from being taken as this command's reply.
            _bufferReceivedFieldData = string.Empty;
            var sharedQueueFrameFromFieldDevice = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
            sharedQueueFrameFromFieldDevice.Clear();

            SendToFieldDevice(deviceCommand);

            // The error counter restarts for each new transmission.
            _counterTransmissionError = 0;

            StartTimerWaitDeviceReply();
            _phaseNetworkProtocol = NetworkProtocolPhase.WaitReplyDeviceCommand;

        }
        #endregion

        #region HandleNetworkProtocolWaitReplyDeviceCommand
        /// <summary>
        /// The loop ends once the acknowledge clears _outstandingStandardCommand, so frames
        /// arriving after it stay queued for the next phase; frames of other types are dequeued and
        /// discarded.
        /// </summary>
        private void HandleNetworkProtocolWaitReplyDeviceCommand()
        {
            Queue sharedQueueFromFieldDevice = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
            while (sharedQueueFromFieldDevice.Count > 0 && _outstandingStandardCommand != null)
            {
                MBusFrame reply = (MBusFrame)sharedQueueFromFieldDevice.Dequeue();

                if (reply.FrameType == MBusFrame.MBusFrameType.SingleCharacter)
                {
                    _logger.DebugFormat("Device {0} (Uas {1}) Receive acknowledge reply for device command transmission", Name, Uas.ToString());

                    StopTimerWaitDeviceReply();

                    // This call must come before the outstanding fields are cleared below, because
                    // it receives them as arguments.
                    OnFieldDeviceAcknowledgeToSentCommand(_outstandingStandardCommand, _outstandingNativeCommand);

                    bool baudRateChanged = false;

                    if (_outstandingStandardCommand.CommandType == ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceBaudRate)
                        baudRateChanged = true;

                    _outstandingNativeCommand = null;
                    _outstandingStandardCommand = null;

                    // The frame count bit is flipped after each acknowledged send, with a separate
                    // bit per addressing mode; for example a bit that is true before this send is
                    // false for the next one.
                    if (_addressingInUseMode == AddressingMode.Primary)
                        _mbusPrimaryAddressMaster2SlaveFrameFCB = (!_mbusPrimaryAddressMaster2SlaveFrameFCB);
                    else
                        _mbusSecondaryAddressMaster2SlaveFrameFCB = (!_mbusSecondaryAddressMaster2SlaveFrameFCB);

                    // Ownership is released only if this Uas holds it, so a claim made by another
                    // Uas is left untouched.
                    lock (_lockOwnerActiveDeviceSelectionBySecondaryAddress)
                    {
                        if (_ownerActiveDeviceSelectionBySecondaryAddress != null &&
                            _ownerActiveDeviceSelectionBySecondaryAddress.Value == Uas)
                        {
                            _ownerActiveDeviceSelectionBySecondaryAddress = null;
                        }

                    }

                    lock (_lockOwnerExclusiveEnquireMultiframeData)
                    {
                        if (_ownerExclusiveEnquireMultiframeData != null &&
                            _ownerExclusiveEnquireMultiframeData.Value == Uas)
                        {
                            _ownerExclusiveEnquireMultiframeData = null;
                        }

                    }


                    // The timestamp marks when the baud rate changed, for the phase that waits
                    // before enquiring again.
                    if (baudRateChanged)
                    {
                        _timestampBaudRateChangeCommand = DateTime.Now;
                        _phaseNetworkProtocol = NetworkProtocolPhase.WaitSendEnquiryAfterBaudChange;
                    }
                    else
                    {
                        if (_addressingInUseMode == AddressingMode.Primary)
                            _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
                        else
                        {
                            _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
                            _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
                        }
                    }

                }
            }
        }
        #endregion

        #region HandleNetworkProtocolSelectDeviceBySecondaryAddress
        /// <summary>
        /// When DelayDeviceEnquiry is positive, the phase waits that many milliseconds after the
        /// last enquiry: with a delay of 500 and an enquiry 200 ms ago it returns at once and is
        /// retried on a later call, with the phase unchanged.
        /// </summary>
        private void HandleNetworkProtocolSelectDeviceBySecondaryAddress()
        {
            if (DelayDeviceEnquiry > 0 && _timestampLastDeviceEnquiry != null)
            {
                var timeElapsed = DateTime.Now.Subtract(_timestampLastDeviceEnquiry.Value);
                if (timeElapsed.TotalMilliseconds < DelayDeviceEnquiry)
                    return;
            }

            // Only one Uas may hold the selection exchange; if another holds it, the handler
            // returns without changing phase and tries again later.
            lock(_lockOwnerActiveDeviceSelectionBySecondaryAddress)
            {
                if (_ownerActiveDeviceSelectionBySecondaryAddress != null)
                    return;
                _ownerActiveDeviceSelectionBySecondaryAddress = Uas;
            }

            // Clearing the timestamp means the enquiry delay is not applied again until a new
            // enquiry time is recorded.
            _timestampLastDeviceEnquiry = null;

            _logger.DebugFormat("Device {0} (Uas {1}) Send device selection by secondary address", Name, Uas.ToString());

            _bufferReceivedFieldData = string.Empty;
            Queue sharedQueueFromFieldDevice = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
            sharedQueueFromFieldDevice.Clear();

            lock(_lockOwnerActiveDeviceSelectionBySecondaryAddress)
            {
                _ownerActiveDeviceSelectionBySecondaryAddress = Uas;
            }

            // The selection frame goes to the reserved selection primary address and carries this
            // device's secondary address, so only the matching slave answers.
            MBusFrame frameToSent = MBusFrame.FormatMBusFrame(
                MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                _mbusSecondaryAddress,
                MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                MBusFrame.MBusControlInformationFieldFunctionCode.SelectionSlaves,
                true,
                null);

            SendToFieldDevice(frameToSent);

            _counterTransmissionError = 0;

            StartTimerWaitDeviceReply();
            _phaseNetworkProtocol = NetworkProtocolPhase.WaitReplySelectDeviceBySecondaryAddress;
        }
        #endregion

        #region HandleNetworkProtocolWaitReplySelectDeviceBySecondaryAddress
        /// <summary>
        /// Ownership of the selection exchange is not released here; in the code shown it is
        /// cleared when a later device command is acknowledged.
        /// </summary>
        private void HandleNetworkProtocolWaitReplySelectDeviceBySecondaryAddress()
        {
            Queue sharedQueueFromFieldDevice = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
            while (sharedQueueFromFieldDevice.Count > 0)
            {
                MBusFrame reply = (MBusFrame)sharedQueueFromFieldDevice.Dequeue();
                // Only a single-character acknowledge completes the selection; other frames are
                // dequeued and ignored.
                if (reply.FrameType == MBusFrame.MBusFrameType.SingleCharacter)
                {
                    _logger.DebugFormat("Device {0} (Uas {1}) Receive reply for device selection by secondary address", Name, Uas.ToString());

                    StopTimerWaitDeviceReply();

                    _outstandingNativeCommand = null;

                    // After a fresh selection both frame count bits restart at true.
                    _mbusSecondaryAddressMaster2SlaveFrameFCB = true;
                    _mbusSecondaryAddressSlave2MasterFrameFCB = true;

                    lock (_lockOwnerSelectedDeviceAsTargetForSecondaryAddressMessages)
                    {
                        _ownerSelectedDeviceAsTargetForSecondaryAddressMessages = Uas;
                    }

                    // Control resumes in the phase stored before the selection, such as standard
                    // data enquiry or sending the queued command.
                    _phaseNetworkProtocol = _phaseOnReplySelectDeviceBySecondaryAddress;
                }
            }
        }
        #endregion

        #endregion

        #region Metodi privati

        #region Handlers Control information

        private void HandlerFieldToHostControlInformationApplicationErrors(MBusFrame frame)
        {

        }


        private void HandlerFieldToHostControlInformationAlarms(MBusFrame frame)
        {
            
        }

        #endregion
        #endregion
    }
}
