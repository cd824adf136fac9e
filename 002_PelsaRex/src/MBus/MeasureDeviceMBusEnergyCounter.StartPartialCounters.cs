/*
 * Builds the M-Bus request frame for a host command that starts a device's partial energy
 * counters. The payload is a six-byte block picked from the command's energy type and counter
 * type. The handler parses three string parameters from the command into enums and decides whether
 * the frame carries the secondary address. It then formats a SendDataToSlave/DataSend frame
 * through MBusFrame.FormatMBusFrame. It reads the instance's addressing fields but never changes
 * them. A pair of types with no matching payload gets an immediate Refused reply on _outputForHost
 * and produces no frame.
 */
using System;
using System.ServiceModel;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.ModuleLibrary.ConnectionPoints;

namespace NorveTia.PelsaRex.MBus
{
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {
        /// <summary>
        /// Returns the formatted request frame, or null when the energy/counter combination has no
        /// payload. A null return comes either after a Refused reply has already been sent to the
        /// host, or when the energy type matches none of the four outer cases.
        /// </summary>
        private MBusFrame HandlerHostToFieldStartDevicePartialEnergyCounters(ConnectionPointTypeDeviceCommand command)
        {
            // Starts false so that plain primary addressing is the default when neither condition
            // below applies.
            Boolean addressingUsingSecondaryAddress = false;
            // The parameter value is parsed by enum name or numeric string; Enum.Parse throws
            // instead of returning a default if the text matches neither, so a malformed command
            // ends the handler before any frame or reply is produced.
            ConnectionPointTypeDeviceCommand.CommandAddressingModes addressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]);
            
            // Either the module's configured mode or the command's own addressing request switches
            // the secondary address and its FCB into the frame. For example, a module in Primary
            // mode receiving a DeviceLogicalAddress command still sends the secondary address.
            if ((_addressingInUseMode == AddressingMode.Secondary) || (addressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress))
            {
                addressingUsingSecondaryAddress = true;
            }

            // Energy type and counter type are parsed the same way as the addressing mode and
            // select, together, which payload byte block is sent.
            ConnectionPointTypeDeviceCommand.EnergyTypes commandEnergyType = (ConnectionPointTypeDeviceCommand.EnergyTypes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.EnergyTypes), command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyType]);
            ConnectionPointTypeDeviceCommand.EnergyCounterTypes commandEnergyCounterType = (ConnectionPointTypeDeviceCommand.EnergyCounterTypes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.EnergyCounterTypes), command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyCounter]);

            // Stays null on every path that sends a refusal, and on an energy type not listed
            // below, since the outer switch has no default.
            MBusFrame request = null;
            // Each outer case accepts only its own subset of counter types; a counter type valid
            // in one energy case can be refused in another.
            switch (commandEnergyType)
            {
                case ConnectionPointTypeDeviceCommand.EnergyTypes.Active:
                    // Active energy accepts only Exported and Imported; the inductive and
                    // capacitive counter types fall to the refusal.
                    switch (commandEnergyCounterType)
                    {
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.Exported:
                            // All eleven payloads share the first five bytes and differ only in
                            // the last byte, which runs from 0x00 to 0x0A across the cases. A new
                            // combination therefore needs a new final byte, not a different block
                            // layout.
                            Byte[] buffer1 = new Byte[6];
                            buffer1[0] = 0x01;
                            buffer1[1] = 0xFF;
                            buffer1[2] = 0x82;
                            buffer1[3] = 0xFF;
                            buffer1[4] = 0x71;
                            // Final byte 0x00 is used only for Active/Exported.
                            buffer1[5] = 0x00;

                            // The address arguments resolve three ways. Primary mode with a
                            // non-logical command gives _mbusPrimaryAddress, null secondary and
                            // the primary FCB. Primary mode with a DeviceLogicalAddress command
                            // gives _mbusPrimaryAddress plus _mbusSecondaryAddress and the
                            // secondary FCB. Secondary mode gives
                            // PrimaryAddressSelectSecondaryAddress plus _mbusSecondaryAddress and
                            // the secondary FCB.
                            request = MBusFrame.FormatMBusFrame(
                                (Int32)_addressingInUseMode == (Int32)AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddress : null,
                                MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB,
                                buffer1);

                            // Only the inner switch is left here; the outer case's own break
                            // follows.
                            break;

                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.Imported:

                            Byte[] buffer2 = new Byte[6];
                            buffer2[0] = 0x01;
                            buffer2[1] = 0xFF;
                            buffer2[2] = 0x82;
                            buffer2[3] = 0xFF;
                            buffer2[4] = 0x71;
                            // Final byte 0x01 marks Active/Imported, one above the Exported
                            // payload.
                            buffer2[5] = 0x01;

                            request = MBusFrame.FormatMBusFrame(
                                (Int32)_addressingInUseMode == (Int32)AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddress : null,
                                MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB,
                                buffer2);

                            break;

                        // Any counter type other than Exported or Imported ends here, leaving
                        // request null and telling the host the command was refused.
                        default:

                            // The refusal is built and sent from this method itself, so the host
                            // hears about the rejection even though no frame is returned.
                            ConnectionPointTypeDeviceCommandReply errorMessageCommand = new ConnectionPointTypeDeviceCommandReply();
                            errorMessageCommand.Sender = this;
                            // DateTime.Now stamps the reply with local time at the moment of
                            // refusal.
                            errorMessageCommand.TimeStamp = DateTime.Now;
                            errorMessageCommand.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;
                            errorMessageCommand.UasDevice = Uas;
                            // Copying the incoming CommandIdentifier is what ties this reply to
                            // the command being refused.
                            errorMessageCommand.CommandIdentifier = command.CommandIdentifier;
                            // Refused with a null DataCollection means the reply carries only the
                            // state, not counter data.
                            errorMessageCommand.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Refused;
                            errorMessageCommand.DataCollection = null;
                            // The reply goes out synchronously before the method returns null, so
                            // the refusal is sent before the caller receives the result.
                            _outputForHost.Send(errorMessageCommand, this);
                            break;
                    }

                    // Leaves the outer switch; request holds either a frame or null from the inner
                    // switch.
                    break;

                case ConnectionPointTypeDeviceCommand.EnergyTypes.Reactive:
                    // Reactive and Apparent accept the same four counter types, but Reactive uses
                    // final bytes 0x02 to 0x05 while Apparent uses 0x06 to 0x09.
                    switch (commandEnergyCounterType)
                    {
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.InductiveImported:

                            // Names like buffer1 can repeat here because each inner switch block
                            // is its own scope; within one inner switch every case needs a
                            // distinct name.
                            Byte[] buffer1 = new Byte[6];
                            buffer1[0] = 0x01;
                            buffer1[1] = 0xFF;
                            buffer1[2] = 0x82;
                            buffer1[3] = 0xFF;
                            buffer1[4] = 0x71;
                            // Final byte 0x02 is used only for Reactive/InductiveImported.
                            buffer1[5] = 0x02;

                            request = MBusFrame.FormatMBusFrame(
                                (Int32)_addressingInUseMode == (Int32)AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddress : null,
                                MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB,
                                buffer1);

                            break;

                        // Imported sits before Exported in the inductive pair, the reverse of the
                        // Active case order.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.InductiveExported:

                            Byte[] buffer2 = new Byte[6];
                            buffer2[0] = 0x01;
                            buffer2[1] = 0xFF;
                            buffer2[2] = 0x82;
                            buffer2[3] = 0xFF;
                            buffer2[4] = 0x71;
                            // Final byte 0x03 is used only for Reactive/InductiveExported.
                            buffer2[5] = 0x03;

                            request = MBusFrame.FormatMBusFrame(
                                (Int32)_addressingInUseMode == (Int32)AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddress : null,
                                MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB,
                                buffer2);

                            break;

                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.CapacitiveImported:

                            Byte[] buffer3 = new Byte[6];
                            buffer3[0] = 0x01;
                            buffer3[1] = 0xFF;
                            buffer3[2] = 0x82;
                            buffer3[3] = 0xFF;
                            buffer3[4] = 0x71;
                            // Final byte 0x04 is used only for Reactive/CapacitiveImported.
                            buffer3[5] = 0x04;

                            request = MBusFrame.FormatMBusFrame(
                                (Int32)_addressingInUseMode == (Int32)AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddress : null,
                                MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB,
                                buffer3);

                            break;

                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.CapacitiveExported:

                            Byte[] buffer4 = new Byte[6];
                            buffer4[0] = 0x01;
                            buffer4[1] = 0xFF;
                            buffer4[2] = 0x82;
                            buffer4[3] = 0xFF;
                            buffer4[4] = 0x71;
                            // Final byte 0x05 is used only for Reactive/CapacitiveExported, the
                            // last Reactive value before Apparent starts at 0x06.
                            buffer4[5] = 0x05;

                            request = MBusFrame.FormatMBusFrame(
                                (Int32)_addressingInUseMode == (Int32)AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddress : null,
                                MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB,
                                buffer4);

                            break;

                        // Exported, Imported and All are refused for Reactive energy; the reply is
                        // identical to the Active refusal.
                        default:

                            ConnectionPointTypeDeviceCommandReply errorMessageCommand = new ConnectionPointTypeDeviceCommandReply();
                            errorMessageCommand.Sender = this;
                            errorMessageCommand.TimeStamp = DateTime.Now;
                            errorMessageCommand.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;
                            errorMessageCommand.UasDevice = Uas;
                            errorMessageCommand.CommandIdentifier = command.CommandIdentifier;
                            errorMessageCommand.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Refused;
                            errorMessageCommand.DataCollection = null;
                            _outputForHost.Send(errorMessageCommand, this);
                            break;
                    }

                    break;

                case ConnectionPointTypeDeviceCommand.EnergyTypes.Apparent:
                    // Same four accepted counter types as Reactive, with the final byte shifted up
                    // by four for each.
                    switch (commandEnergyCounterType)
                    {
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.InductiveImported:

                            Byte[] buffer1 = new Byte[6];
                            buffer1[0] = 0x01;
                            buffer1[1] = 0xFF;
                            buffer1[2] = 0x82;
                            buffer1[3] = 0xFF;
                            buffer1[4] = 0x71;
                            // Final byte 0x06 marks Apparent/InductiveImported, four above the
                            // matching Reactive payload 0x02.
                            buffer1[5] = 0x06;

                            request = MBusFrame.FormatMBusFrame(
                                (Int32)_addressingInUseMode == (Int32)AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddress : null,
                                MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB,
                                buffer1);

                            break;

                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.InductiveExported:

                            Byte[] buffer2 = new Byte[6];
                            buffer2[0] = 0x01;
                            buffer2[1] = 0xFF;
                            buffer2[2] = 0x82;
                            buffer2[3] = 0xFF;
                            buffer2[4] = 0x71;
                            // Final byte 0x07 marks Apparent/InductiveExported, four above
                            // Reactive's 0x03.
                            buffer2[5] = 0x07;

                            request = MBusFrame.FormatMBusFrame(
                                (Int32)_addressingInUseMode == (Int32)AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddress : null,
                                MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB,
                                buffer2);

                            break;

                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.CapacitiveImported:

                            Byte[] buffer3 = new Byte[6];
                            buffer3[0] = 0x01;
                            buffer3[1] = 0xFF;
                            buffer3[2] = 0x82;
                            buffer3[3] = 0xFF;
                            buffer3[4] = 0x71;
                            // Final byte 0x08 marks Apparent/CapacitiveImported, four above
                            // Reactive's 0x04.
                            buffer3[5] = 0x08;

                            request = MBusFrame.FormatMBusFrame(
                                (Int32)_addressingInUseMode == (Int32)AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddress : null,
                                MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB,
                                buffer3);

                            break;

                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.CapacitiveExported:

                            Byte[] buffer4 = new Byte[6];
                            buffer4[0] = 0x01;
                            buffer4[1] = 0xFF;
                            buffer4[2] = 0x82;
                            buffer4[3] = 0xFF;
                            buffer4[4] = 0x71;
                            // Final byte 0x09 marks Apparent/CapacitiveExported, four above
                            // Reactive's 0x05.
                            buffer4[5] = 0x09;

                            request = MBusFrame.FormatMBusFrame(
                                (Int32)_addressingInUseMode == (Int32)AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddress : null,
                                MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB,
                                buffer4);

                            break;

                        // Any Apparent counter type outside the four inductive and capacitive ones
                        // is refused with the same reply layout.
                        default:

                            ConnectionPointTypeDeviceCommandReply errorMessageCommand = new ConnectionPointTypeDeviceCommandReply();
                            errorMessageCommand.Sender = this;
                            errorMessageCommand.TimeStamp = DateTime.Now;
                            errorMessageCommand.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;
                            errorMessageCommand.UasDevice = Uas;
                            errorMessageCommand.CommandIdentifier = command.CommandIdentifier;
                            errorMessageCommand.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Refused;
                            errorMessageCommand.DataCollection = null;
                            _outputForHost.Send(errorMessageCommand, this);
                            break;
                    }

                    break;

                // The All energy type is valid only when paired with the All counter type; pairing
                // it with a specific counter is refused.
                case ConnectionPointTypeDeviceCommand.EnergyTypes.All:
                    switch (commandEnergyCounterType)
                    {
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.All:

                            Byte[] buffer1 = new Byte[6];
                            buffer1[0] = 0x01;
                            buffer1[1] = 0xFF;
                            buffer1[2] = 0x82;
                            buffer1[3] = 0xFF;
                            buffer1[4] = 0x71;
                            // Final byte 0x0A is the highest payload value and is used only for
                            // the All/All combination.
                            buffer1[5] = 0x0A;

                            request = MBusFrame.FormatMBusFrame(
                                (Int32)_addressingInUseMode == (Int32)AddressingMode.Primary ? _mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddress : null,
                                MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                addressingUsingSecondaryAddress ? _mbusSecondaryAddressMaster2SlaveFrameFCB : _mbusPrimaryAddressMaster2SlaveFrameFCB,
                                buffer1);

                            break;

                        // For example, All energy with Exported counter lands here and is refused,
                        // because the individual Active payloads are not reachable through All.
                        default:

                            ConnectionPointTypeDeviceCommandReply errorMessageCommand = new ConnectionPointTypeDeviceCommandReply();
                            errorMessageCommand.Sender = this;
                            errorMessageCommand.TimeStamp = DateTime.Now;
                            errorMessageCommand.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;
                            errorMessageCommand.UasDevice = Uas;
                            errorMessageCommand.CommandIdentifier = command.CommandIdentifier;
                            errorMessageCommand.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Refused;
                            errorMessageCommand.DataCollection = null;
                            _outputForHost.Send(errorMessageCommand, this);
                            break;
                    }

                    break;
            }

            // The caller receives the frame for a valid combination, or null when a refusal was
            // already sent or the energy type was unmatched.
            return request;
        }
    }
}
