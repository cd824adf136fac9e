/*
 * Runs the master side of an M-Bus exchange with one energy counter as a phase-driven state
 * machine. Each call to HandleNetworkProtocol runs the step for the current _phaseNetworkProtocol.
 * A step either sends one frame and moves to its wait phase, or drains the received-frame queue
 * and picks the next phase. After a link reset (SND_NKE) the device is polled with class 2
 * (REQ_UD2) and, on request, class 1 (REQ_UD1) enquiries, with queued device commands sent between
 * polls. In secondary addressing mode each step is reached through SelectDeviceBySecondaryAddress,
 * and _phaseOnReplySelectDeviceBySecondaryAddress holds the phase to resume after selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.ServiceModel;
using System.Timers;

using NorveTia.ModuleLibrary;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.UtilityLibrary;

using log4net;

namespace NorveTia.PelsaRex.MBus
{
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {
        #region Services
        /// <summary>
        /// Tears down the delay timer used after a communication fault, but only while it exists
        /// and is running; a timer that exists but is already disabled is left as it is.
        /// </summary>
        private void StopTimerDelayAfterCommunicationFault()
        {
            if (_timerDelayAfterCommunicationFault != null && _timerDelayAfterCommunicationFault.Enabled == true)
            {
                _timerDelayAfterCommunicationFault.Enabled = false;
                // The handler is removed before Dispose so a tick already queued on the timer
                // thread cannot reach OnDelayAfterCommunicationFaultElapsed through this instance.
                // Setting the field to null lets a later start create a fresh timer.
                _timerDelayAfterCommunicationFault.Elapsed -= new ElapsedEventHandler(OnDelayAfterCommunicationFaultElapsed);
                _timerDelayAfterCommunicationFault.Dispose();
                _timerDelayAfterCommunicationFault = null;
            }
        }


        /// <summary>
        /// Dispatches one step of the protocol according to _phaseNetworkProtocol. Each handler
        /// does a bounded amount of work and returns, so the caller must keep invoking this method
        /// for the protocol to advance. Wait phases only poll the receive queue and leave the phase
        /// unchanged when no matching frame has arrived yet.
        /// </summary>
        private void HandleNetworkProtocol()
        {
            switch (_phaseNetworkProtocol)
            {
                case NetworkProtocolPhase.InitializeFieldDevice:
                    {
                        HandleNetworkProtocolInitializeFieldDevice();
                    }
                    break;

                case NetworkProtocolPhase.WaitReplyInitializeFieldDevice:
                    {
                        HandleNetworkProtocolWaitReplyInitializeFieldDevice();
                    }
                    break;

                case NetworkProtocolPhase.EnquireTimeCriticalData:
                    {
                        HandleNetworkProtocolEnquireTimeCriticalData();
                    }
                    break;

                case NetworkProtocolPhase.WaitReplyEnquireTimeCriticalData:
                    {
                        HandleNetworkProtocolWaitReplyEnquireTimeCriticalData();
                    }
                    break;

                case NetworkProtocolPhase.EnquireStandardData:
                    {
                        HandleNetworkProtocolEnquireStandardData();
                    }
                    break;

                case NetworkProtocolPhase.WaitReplyEnquireStandardData:
                    {
                        HandleNetworkProtocolWaitReplyEnquireStandardData();
                    }
                    break;

                case NetworkProtocolPhase.SendDeviceCommand:
                    {
                        HandleNetworkProtocolSendDeviceCommand();
                    }
                    break;

                case NetworkProtocolPhase.SendDeviceCommandToSecondaryAddressSelectedDevice:
                    {
                        HandleNetworkProtocolSendDeviceCommandToSecondaryAddressSelectedDevice();
                    }
                    break;

                case NetworkProtocolPhase.WaitReplyDeviceCommand:
                    {
                        HandleNetworkProtocolWaitReplyDeviceCommand();
                    }
                    break;

                case NetworkProtocolPhase.WaitSendEnquiryAfterBaudChange:
                    {
                        // After a baud rate change command the enquiry is held back until more
                        // than 5 seconds have passed since _timestampBaudRateChangeCommand. The
                        // phase only advances while that timestamp is set.
                        if (_timestampBaudRateChangeCommand.HasValue == true)
                        {
                            TimeSpan timeElapsedFromBaudRateChangeCommand = DateTime.Now.Subtract(_timestampBaudRateChangeCommand.Value);
                            // Example: a change command sent at t = 0 s gives 4.8 s here and the
                            // phase stays put, while 5.2 s moves on. Exactly 5.0 s still waits
                            // because the test is strictly greater.
                            if (timeElapsedFromBaudRateChangeCommand.TotalSeconds > 5)
                            {
                                // The timestamp is cleared so a later pass through this phase
                                // needs a new baud change command to start a new wait.
                                _timestampBaudRateChangeCommand = null;
                                if (_addressingInUseMode == AddressingMode.Primary)
                                {
                                    _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
                                }
                                else
                                {
                                    // In secondary mode the device must be selected again before
                                    // it is addressed, so the target phase is parked in
                                    // _phaseOnReplySelectDeviceBySecondaryAddress and selection
                                    // runs first.
                                    _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
                                    _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
                                }
                            }
                        }
                    }
                    break;

                case NetworkProtocolPhase.SelectDeviceBySecondaryAddress:
                    {
                        HandleNetworkProtocolSelectDeviceBySecondaryAddress();
                    }
                    break;

                case NetworkProtocolPhase.WaitReplySelectDeviceBySecondaryAddress:
                    {
                        HandleNetworkProtocolWaitReplySelectDeviceBySecondaryAddress();
                    }
                    break;

                // Any phase without a case here, for example one handled elsewhere, is a no-op for
                // this call.
                default: return;
            }
        }


        /// <summary>
        /// Sends the link reset (SND_NKE) that starts the session, then moves to
        /// WaitReplyInitializeFieldDevice. The reply timer is started after the send, and the phase
        /// is set last.
        /// </summary>
        private void HandleNetworkProtocolInitializeFieldDevice()
        {
            //
            // Send the command for initialize the field device
            //
            _bufferReceivedFieldData = String.Empty;
            // Queue.Synchronized returns a wrapper whose individual calls take the underlying
            // queue's SyncRoot lock. Each handler builds a wrapper around the same
            // _queueFrameReceivedFromMeasureDevice.
            Queue queueReceiveData = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
            queueReceiveData.Clear();

            _logger.DebugFormat("Device {0} (Uas {1}) Send field device initialization command (SND_NKE)", base.Name, Uas.ToString());
            // Unlike the enquiries, the reset always goes to the device's own primary address. The
            // secondary address is added only when secondary addressing is in use.
            MBusFrame nativeCommand = MBusFrame.FormatMBusFrame(_mbusPrimaryAddress,
                                                                _addressingInUseMode == AddressingMode.Primary ? null : _mbusSecondaryAddress,
                                                                MBusFrame.MBusControlFieldFunctionCode.SlaveInitialization,
                                                                MBusFrame.MBusControlInformationFieldFunctionCode.NoValue);
            SendToFieldDevice(nativeCommand);

            // The transmission error counter restarts at zero for every newly sent frame, so
            // retries are counted per command rather than across the session.
            _counterTransmissionError = 0;
            StartTimerWaitDeviceReply();
            _phaseNetworkProtocol = NetworkProtocolPhase.WaitReplyInitializeFieldDevice;
        }


        /// <summary>
        /// Waits for the single-character acknowledge to the link reset. Any other frame type is
        /// dequeued and dropped, and while no acknowledge has arrived the phase stays
        /// WaitReplyInitializeFieldDevice.
        /// </summary>
        private void HandleNetworkProtocolWaitReplyInitializeFieldDevice()
        {
            //
            // There is a reply
            //
            Queue queueReceiveData = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
            // The whole queue is drained on each call. Frames that follow the acknowledge are
            // consumed in the same pass.
            while (queueReceiveData.Count > 0)
            {
                MBusFrame nativeData = (MBusFrame)queueReceiveData.Dequeue();
                if (nativeData.FrameType == MBusFrame.MBusFrameType.SingleCharacter)
                {
                    _logger.DebugFormat("Device {0} (Uas {1}) Receive reply for field device initialization command", base.Name, Uas.ToString());

                    StopTimerWaitDeviceReply();
                    // Clearing the outstanding command marks the exchange as answered.
                    _outstandingNativeCommand = null;

                    // After a reset all four frame count bit flags start from true. The
                    // slave-to-master ones are passed into the enquiry frames and toggled after
                    // each data reply.
                    _mbusPrimaryAddressMaster2SlaveFrameFCB = true;
                    _mbusSecondaryAddressMaster2SlaveFrameFCB = true;
                    _mbusPrimaryAddressSlave2MasterFrameFCB = true;
                    _mbusSecondaryAddressSlave2MasterFrameFCB = true;

                    // The first poll after a reset is always a class 2 enquiry, reached directly
                    // in primary mode and through secondary selection otherwise.
                    if (_addressingInUseMode == AddressingMode.Primary)
                    {
                        _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
                    }
                    else
                    {
                        _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
                        _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
                    }
                    // The loop continues rather than returning, so a second acknowledge in the
                    // same batch would repeat these steps with the same outcome.
                    continue;
                }
            }
        }


        /// <summary>
        /// Sends a class 1 enquiry (REQ_UD1) and moves to WaitReplyEnquireTimeCriticalData, unless
        /// the minimum gap since the last enquiry has not yet passed.
        /// </summary>
        private void HandleNetworkProtocolEnquireTimeCriticalData()
        {
            //
            // Delay between the enquire commands
            //
            if (DelayDeviceEnquiry > 0 && _timestampLastDeviceEnquiry.HasValue == true)
            {
                // DelayDeviceEnquiry is compared in milliseconds. With a value of 500 and a last
                // enquiry 300 ms ago the method returns without sending and is retried on the next
                // call; at 600 ms it proceeds.
                TimeSpan timeSpan = DateTime.Now.Subtract(_timestampLastDeviceEnquiry.Value);
                if (timeSpan.TotalMilliseconds < DelayDeviceEnquiry)
                {
                    return;
                }
            }
            // The timestamp is cleared once the gap has passed. Only enquiries reached through a
            // branch that sets _timestampLastDeviceEnquiry are delayed, and the follow-up
            // enquiries chosen after ACD or a multiframe reply are not.
            _timestampLastDeviceEnquiry = null;
            //
            // Send the command for enquiry not standard data to the field device
            //
            _bufferReceivedFieldData = String.Empty;
            Queue queueReceiveData = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
            queueReceiveData.Clear();

            _logger.DebugFormat("Device {0} (Uas {1}) Send enquiry class 1 data (REQ_UD1)", base.Name, Uas.ToString());
            // In secondary mode the frame goes to the special select-secondary primary address and
            // carries the secondary address. The frame count bit for the active addressing mode is
            // passed as the last argument.
            MBusFrame nativeCommand = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                                _addressingInUseMode == AddressingMode.Primary ? null : _mbusSecondaryAddress,
                                                                MBusFrame.MBusControlFieldFunctionCode.RequestClass1DataToSlave,
                                                                MBusFrame.MBusControlInformationFieldFunctionCode.NoValue,
                                                                _addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddressSlave2MasterFrameFCB : _mbusSecondaryAddressSlave2MasterFrameFCB);
            SendToFieldDevice(nativeCommand);

            _counterTransmissionError = 0;
            StartTimerWaitDeviceReply();
            // The phase changes only after the frame is sent and the reply timer is running, so
            // the wait handler never runs for an unsent enquiry.
            _phaseNetworkProtocol = NetworkProtocolPhase.WaitReplyEnquireTimeCriticalData;
        }


        /// <summary>
        /// Handles replies to the class 1 enquiry and picks the next phase. A single-character
        /// acknowledge means no data was returned. A long frame carries data and may request more
        /// traffic.
        /// </summary>
        private void HandleNetworkProtocolWaitReplyEnquireTimeCriticalData()
        {
            //
            // There is a reply
            //
            Queue queueReceiveData = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
            while (queueReceiveData.Count > 0)
            {
                MBusFrame nativeData = (MBusFrame)queueReceiveData.Dequeue();
                // Frame types other than SingleCharacter and LongFrame match no case and are
                // dropped.
                switch (nativeData.FrameType)
                {
                    // Not standard data
                    case MBusFrame.MBusFrameType.SingleCharacter:
                        {
                            _logger.DebugFormat("Device {0} (Uas {1}) Receive acknowledge reply for class 1 enquiry", base.Name, Uas.ToString());

                            StopTimerWaitDeviceReply();
                            _outstandingNativeCommand = null;

                            // An acknowledge ends this device's turn. It releases the secondary
                            // selection and the exclusive multiframe claim, but each only if it is
                            // recorded under this device's Uas, so another device's claim is left
                            // alone.
                            lock (_lockOwnerActiveDeviceSelectionBySecondaryAddress)
                            {
                                if (_ownerActiveDeviceSelectionBySecondaryAddress.HasValue == true && _ownerActiveDeviceSelectionBySecondaryAddress.Value == this.Uas)
                                {
                                    _ownerActiveDeviceSelectionBySecondaryAddress = null;
                                }
                            }
                            lock (_lockOwnerExclusiveEnquireMultiframeData)
                            {
                                if (_ownerExclusiveEnquireMultiframeData.HasValue == true && _ownerExclusiveEnquireMultiframeData.Value == this.Uas)
                                {
                                    _ownerExclusiveEnquireMultiframeData = null;
                                }
                            }

                            // A queued command takes priority over the next poll. Otherwise the
                            // class 2 poll is delayed by stamping _timestampLastDeviceEnquiry.
                            Queue queueCommand = Queue.Synchronized(_queueCommandAddressedMeasureDevice);
                            if (queueCommand.Count > 0)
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
                        }
                        break;

                    // Standard data
                    case MBusFrame.MBusFrameType.LongFrame:
                        {
                            // In secondary mode a long frame whose secondary address differs as
                            // text from this device's is skipped. The reply timer keeps running
                            // and the wait continues.
                            if (_addressingInUseMode == AddressingMode.Secondary && nativeData.FrameSecondaryAddress.ToString() != _mbusSecondaryAddress.ToString())
                                continue;

                            StopTimerWaitDeviceReply();
                            _outstandingNativeCommand = null;

                            _logger.DebugFormat("Device {0} (Uas {1}) Receive reply with data for class 1 enquiry", base.Name, Uas.ToString());

                            // The slave-to-master frame count bit for the active addressing mode
                            // flips after each accepted data reply, so the next enquiry carries
                            // the alternate value.
                            if (_addressingInUseMode == AddressingMode.Primary)
                            {
                                _mbusPrimaryAddressSlave2MasterFrameFCB = !_mbusPrimaryAddressSlave2MasterFrameFCB;
                            }
                            else
                            {
                                _mbusSecondaryAddressSlave2MasterFrameFCB = !_mbusSecondaryAddressSlave2MasterFrameFCB;
                            }

                            // The frame is passed on for decoding before any phase decision. Data
                            // is therefore delivered even when the reply also asks for follow-up
                            // traffic.
                            OnFieldDeviceData(nativeData);

                            // When the frame reports that more frames follow and exclusive
                            // multiframe reading is enabled, this device claims the bus under its
                            // Uas. Otherwise the exclusive claim is cleared and the device gives
                            // up its secondary selection if it holds it.
                            if (nativeData.FrameMultiframed == true && ExclusiveEnquireMultiframeData == true)
                            {
                                lock (_lockOwnerExclusiveEnquireMultiframeData)
                                {
                                    _ownerExclusiveEnquireMultiframeData = this.Uas;
                                }
                            }
                            else
                            {
                                lock (_lockOwnerExclusiveEnquireMultiframeData)
                                {
                                    _ownerExclusiveEnquireMultiframeData = null;
                                }
                                lock (_lockOwnerActiveDeviceSelectionBySecondaryAddress)
                                {
                                    if (_ownerActiveDeviceSelectionBySecondaryAddress.HasValue == true && _ownerActiveDeviceSelectionBySecondaryAddress.Value == this.Uas)
                                    {
                                        _ownerActiveDeviceSelectionBySecondaryAddress = null;
                                    }
                                }
                            }
                      
                            // While this device holds the exclusive claim, it goes straight back
                            // to a class 1 enquiry without reselecting, because its secondary
                            // selection was kept. This break leaves the switch, not the while
                            // loop, so remaining queued frames are still drained.
                            lock (_lockOwnerExclusiveEnquireMultiframeData)
                            {
                                if (_ownerExclusiveEnquireMultiframeData.HasValue == true && _ownerExclusiveEnquireMultiframeData.Value == this.Uas)
                                {
                                    _phaseNetworkProtocol = NetworkProtocolPhase.EnquireTimeCriticalData;
                                    break;
                                }
                            }

                            Queue queueCommand = Queue.Synchronized(_queueCommandAddressedMeasureDevice);
                            // Decision order for a data reply: a queued command is sent only if
                            // the frame's DFC bit is clear; in M-Bus a set DFC means the slave
                            // cannot accept more data. Example: one queued command with DFC set
                            // and ACD clear falls through to a delayed class 2 poll, and the
                            // command stays queued.
                            if (queueCommand.Count > 0 && nativeData.FrameDFC == false)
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
                                // A set ACD bit means, in M-Bus, that the slave has class 1 data
                                // waiting, so a class 1 enquiry follows at once with no delay
                                // stamp.
                                if (nativeData.FrameACD == true)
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
                                    // With nothing pending, the device returns to regular class 2
                                    // polling. The timestamp makes the next enquiry wait
                                    // DelayDeviceEnquiry milliseconds.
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
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Class 2 counterpart of HandleNetworkProtocolEnquireTimeCriticalData. It applies the same
        /// delay gate and addressing rules but sends REQ_UD2 and waits in
        /// WaitReplyEnquireStandardData.
        /// </summary>
        private void HandleNetworkProtocolEnquireStandardData()
        {
            //
            // Delay between the enquire commands
            //
            if (DelayDeviceEnquiry > 0 && _timestampLastDeviceEnquiry.HasValue == true)
            {
                TimeSpan timeSpan = DateTime.Now.Subtract(_timestampLastDeviceEnquiry.Value);
                if (timeSpan.TotalMilliseconds < DelayDeviceEnquiry)
                {
                    return;
                }
            }
            // As in the class 1 path, clearing the stamp here means only one delay is applied per
            // stamp.
            _timestampLastDeviceEnquiry = null;
            //
            // Send the command for enquiry standard data to the field device
            //
            _bufferReceivedFieldData = String.Empty;
            Queue queueReceiveData = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
            queueReceiveData.Clear();

            _logger.DebugFormat("Device {0} (Uas {1}) Send enquiry class 2 data (REQ_UD2)", base.Name, Uas.ToString());
            // The class 2 function code is the only difference from the class 1 frame. Address
            // selection and frame count bit choice are the same.
            MBusFrame nativeCommand = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                                _addressingInUseMode == AddressingMode.Primary ? null : _mbusSecondaryAddress,
                                                                MBusFrame.MBusControlFieldFunctionCode.RequestClass2DataToSlave,
                                                                MBusFrame.MBusControlInformationFieldFunctionCode.NoValue,
                                                                _addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddressSlave2MasterFrameFCB : _mbusSecondaryAddressSlave2MasterFrameFCB);
            SendToFieldDevice(nativeCommand);

            _counterTransmissionError = 0;
            StartTimerWaitDeviceReply();
            // Set last, after the send and timer start, like the other send steps.
            _phaseNetworkProtocol = NetworkProtocolPhase.WaitReplyEnquireStandardData;
        }


        /// <summary>
        /// Handles replies to the class 2 enquiry with the same branches as the class 1 wait. The
        /// difference is that a held multiframe claim loops back to EnquireStandardData rather than
        /// to a class 1 enquiry.
        /// </summary>
        private void HandleNetworkProtocolWaitReplyEnquireStandardData()
        {
            //
            // There is a reply
            //
            Queue queueReceiveData = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
            // Each dequeued frame is handled in order. A later frame in the same batch can
            // overwrite the phase chosen for an earlier one.
            while (queueReceiveData.Count > 0)
            {
                MBusFrame nativeData = (MBusFrame)queueReceiveData.Dequeue();
                switch (nativeData.FrameType)
                {
                    // Not standard data
                    case MBusFrame.MBusFrameType.SingleCharacter:
                        {
                            // The acknowledge path releases the claims this device holds and then
                            // sends a queued command or schedules a delayed class 2 poll.
                            _logger.DebugFormat("Device {0} (Uas {1}) Receive acknowledge reply for class 2 enquiry", base.Name, Uas.ToString());

                            StopTimerWaitDeviceReply();
                            _outstandingNativeCommand = null;

                            lock (_lockOwnerActiveDeviceSelectionBySecondaryAddress)
                            {
                                if (_ownerActiveDeviceSelectionBySecondaryAddress.HasValue == true && _ownerActiveDeviceSelectionBySecondaryAddress.Value == this.Uas)
                                {
                                    _ownerActiveDeviceSelectionBySecondaryAddress = null;
                                }
                            }
                            lock (_lockOwnerExclusiveEnquireMultiframeData)
                            {
                                if (_ownerExclusiveEnquireMultiframeData.HasValue == true && _ownerExclusiveEnquireMultiframeData.Value == this.Uas)
                                {
                                    _ownerExclusiveEnquireMultiframeData = null;
                                }
                            }

                            Queue queueCommand = Queue.Synchronized(_queueCommandAddressedMeasureDevice);
                            if (queueCommand.Count > 0)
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
                        }
                        break;

                    // Standard data
                    case MBusFrame.MBusFrameType.LongFrame:
                        {
                            // The secondary address is checked before the timer is stopped, so
                            // frames from other devices do not end this wait.
                            if (_addressingInUseMode == AddressingMode.Secondary && nativeData.FrameSecondaryAddress.ToString() != _mbusSecondaryAddress.ToString())
                                continue;

                            StopTimerWaitDeviceReply();
                            _outstandingNativeCommand = null;

                            _logger.DebugFormat("Device {0} (Uas {1}) Receive reply with data for class 2 enquiry", base.Name, Uas.ToString());

                            if (_addressingInUseMode == AddressingMode.Primary)
                            {
                                _mbusPrimaryAddressSlave2MasterFrameFCB = !_mbusPrimaryAddressSlave2MasterFrameFCB;
                            }
                            else
                            {
                                _mbusSecondaryAddressSlave2MasterFrameFCB = !_mbusSecondaryAddressSlave2MasterFrameFCB;
                            }

                            OnFieldDeviceData(nativeData);

                            // The same multiframe claim and release rules as the class 1 handler
                            // apply, keyed by this device's Uas.
                            if (nativeData.FrameMultiframed == true && ExclusiveEnquireMultiframeData == true)
                            {
                                lock (_lockOwnerExclusiveEnquireMultiframeData)
                                {
                                    _ownerExclusiveEnquireMultiframeData = this.Uas;
                                }
                            }
                            else
                            {
                                lock (_lockOwnerExclusiveEnquireMultiframeData)
                                {
                                    _ownerExclusiveEnquireMultiframeData = null;
                                }
                                lock (_lockOwnerActiveDeviceSelectionBySecondaryAddress)
                                {
                                    if (_ownerActiveDeviceSelectionBySecondaryAddress.HasValue == true && _ownerActiveDeviceSelectionBySecondaryAddress.Value == this.Uas)
                                    {
                                        _ownerActiveDeviceSelectionBySecondaryAddress = null;
                                    }
                                }
                            }

                            // While the claim is held, the next class 2 enquiry follows with no
                            // delay stamp and no reselection, continuing the multiframe read. The
                            // break exits only the switch.
                            lock (_lockOwnerExclusiveEnquireMultiframeData)
                            {
                                if (_ownerExclusiveEnquireMultiframeData.HasValue == true && _ownerExclusiveEnquireMultiframeData.Value == this.Uas)
                                {
                                    _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
                                    break;
                                }
                            }

                            Queue queueCommand = Queue.Synchronized(_queueCommandAddressedMeasureDevice);
                            // Same priority as the class 1 handler: command if DFC is clear, class
                            // 1 enquiry on ACD, otherwise a delayed class 2 poll.
                            if (queueCommand.Count > 0 && nativeData.FrameDFC == false)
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
                                if (nativeData.FrameACD == true)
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
                        }
                        break;
                }
            }         
        }


        /// <summary>
        /// Takes the next queued device command, converts it to an M-Bus frame and sends it
        /// (SND_UD), then waits in WaitReplyDeviceCommand. On a failed conversion it falls back to
        /// a class 2 enquiry.
        /// </summary>
        private void HandleNetworkProtocolSendDeviceCommandToSecondaryAddressSelectedDevice()
        {
            Queue queueCommand = Queue.Synchronized(_queueCommandAddressedMeasureDevice);
            // The command queue must hold at least one entry, because Queue.Dequeue throws
            // InvalidOperationException when the queue is empty. The command is removed before
            // conversion, so a command that cannot be converted is not retried.
            ConnectionPointTypeDeviceCommand standardCommand = (ConnectionPointTypeDeviceCommand)queueCommand.Dequeue();
            // Recorded as outstanding before conversion, so the reply handling can relate the
            // answer to this command.
            _outstandingStandardCommand = standardCommand;

            // A null result means no frame exists for this command type. The warning includes the
            // command type to identify it.
            MBusFrame nativeCommand = ConvertDeviceCommandToMBusFrame(standardCommand);
            if (nativeCommand == null)
            {
                _logger.WarnFormat("Device {0} (Uas {1}) unable to get the native command for standard command {2}", base.Name, Uas.ToString(), standardCommand.CommandType);
                //
                // Goes back for enquiry
                //
                if (_addressingInUseMode == AddressingMode.Primary)
                {
                    // The fallback returns to class 2 polling without stamping
                    // _timestampLastDeviceEnquiry, so that enquiry is sent without the configured
                    // delay.
                    _phaseNetworkProtocol = NetworkProtocolPhase.EnquireStandardData;
                }
                else
                {
                    _phaseOnReplySelectDeviceBySecondaryAddress = NetworkProtocolPhase.EnquireStandardData;
                    _phaseNetworkProtocol = NetworkProtocolPhase.SelectDeviceBySecondaryAddress;
                }
                return;
            }

            //
            // Send the command to the field device
            //
            _logger.DebugFormat("Device {0} (Uas {1}) Send command to field device (SND_UD)", base.Name, Uas.ToString());

            // Stale field data and queued frames are cleared just before the send, as in the other
            // send steps.
            _bufferReceivedFieldData = String.Empty;
            Queue queueReceiveData = Queue.Synchronized(_queueFrameReceivedFromMeasureDevice);
            queueReceiveData.Clear();

            // The frame count bit and addressing are whatever ConvertDeviceCommandToMBusFrame
            // built into the frame; this method sends it unchanged.
            SendToFieldDevice(nativeCommand);

            _counterTransmissionError = 0;
            StartTimerWaitDeviceReply();

            // The reply to the command is handled in WaitReplyDeviceCommand, which
            // HandleNetworkProtocol dispatches on later calls.
            _phaseNetworkProtocol = NetworkProtocolPhase.WaitReplyDeviceCommand;
        }
        #endregion // Services
    }
}
