/*
 * Turns host commands into M-Bus send-data frames for an energy counter device, and turns one kind
 * of decoded device record into a host data message. Both command handlers first choose primary or
 * secondary addressing from the instance's _addressingInUseMode and the command's addressing-mode
 * parameter. They then build a data block and pass it to MBusFrame.FormatMBusFrame with the
 * matching address and frame-count field. Each handler returns the formatted frame, or null when
 * it built none; the stop handler also sends an Unsupported reply through _outputForHost when it
 * does not handle the counter type. The data handler takes the phase from a VIFE byte and the
 * counter value from the first six data bytes, and returns the message to its caller instead of
 * sending it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.UtilityLibrary;
using log4net;

namespace NorveTia.PelsaRex.MBus
{
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {
        #region Methods
        #region Methods Handler (Commands)

        /// <summary>
        /// Builds the frame that asks the device to stop one partial energy counter, chosen by the
        /// command's EnergyType and EnergyCounter parameters. Every handled pair gets the same
        /// six-byte data block except for its last byte, so that byte alone tells the device which
        /// counter is meant. For a pair it does not handle, the method returns null, and the caller
        /// has to cope with a null frame.
        /// </summary>
        private MBusFrame HandlerHostToFieldStopDevicePartialEnergyCounters(ConnectionPointTypeDeviceCommand command)
        {
            //Primary Addressing or Secondary Addressing?
            bool isSecondayAddressingMode = false;
            // The parameter is looked up by key and parsed by name with Enum.Parse. Text that
            // matches no member name and is not numeric throws ArgumentException. A numeric string
            // parses even when no member has that value, and such a value then falls through the
            // switches below.
            ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode =
                (ConnectionPointTypeDeviceCommand.CommandAddressingModes) 
                Enum.Parse(typeof (ConnectionPointTypeDeviceCommand.CommandAddressingModes),
                           command.CommandParameterCollection[
                               ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.
                                   CommandAddressingMode]);
            // Secondary addressing is used when the instance is set up for it, or when the command
            // asks for DeviceLogicalAddress even though the instance runs in primary mode. The
            // flag then decides whether the secondary address and the secondary frame-count field
            // go into FormatMBusFrame.
            if ((_addressingInUseMode == AddressingMode.Secondary) || 
                (commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress))
            {
                // The flag only ever moves from false to true, so either condition alone is enough
                // to switch the frame to secondary addressing.
                isSecondayAddressingMode = true;
            }

            //Get Energy Type & Energy Counter Type
               ConnectionPointTypeDeviceCommand.EnergyTypes energyType;
            // Both parameters are parsed like the addressing mode. A failed parse throws before
            // any frame or reply is built, so unreadable parameter text reaches the host as an
            // exception from this method, not as an Unsupported reply.
            energyType = (ConnectionPointTypeDeviceCommand.EnergyTypes)
                         Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.EnergyTypes),
                                    command.CommandParameterCollection[
                                    ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyType]);
               ConnectionPointTypeDeviceCommand.EnergyCounterTypes energyCounterType;
               // The counter type is parsed whatever the energy type is, so a command must carry
               // an EnergyCounter parameter even for energy type All.
               energyCounterType = (ConnectionPointTypeDeviceCommand.EnergyCounterTypes)
                                   Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.EnergyCounterTypes),
                                     command.CommandParameterCollection[
                                     ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyCounter]);

            //Format Frame 
            MBusFrame frameToSend = null;

            // The outer switch selects the energy type and an inner switch selects the counter
            // type. An energy type other than Active, Reactive, Apparent or All matches no case.
            // frameToSend then stays null and, unlike in the inner default branches, no reply goes
            // to the host.
            switch (energyType)
            { 
                // Active energy accepts only Exported and Imported; these map to selector bytes
                // 0x00 and 0x01.
                case ConnectionPointTypeDeviceCommand.EnergyTypes.Active:
                    switch (energyCounterType)
                    { 
                        #region Case: energy counter type is "Exported" (commad with energy type "Active")
                        // Example: Active with Exported gives a block whose byte 5 is 0x00, after
                        // the same five header bytes that every case in this method uses.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.Exported:
                        {
                            // Each case fills a new six-byte block. Bytes 0 to 4 are the same
                            // header throughout, and byte 5 is the only byte that changes from
                            // case to case.
                            byte[] dataBlock = new byte[6];
                            dataBlock[0] = 0x01; //DIF Length & Encoding
                            dataBlock[1] = 0xFF; //VIF Extension (MFG-Specific)
                            dataBlock[2] = 0x82; //VIF Extension Type
                            dataBlock[3] = 0xFF; //VIF Extension
                            dataBlock[4] = 0x72; //VIF Extension Type (value passed by application in the dataBlock)
                            dataBlock[5] = 0x00; //Used to carry energy type "Active" & counter type "Exported" (commad with energy type "Active")
                            // In primary mode the first argument is the device's primary address.
                            // Otherwise it is the select-secondary-address value cast to a byte.
                            // The secondary address is passed only when the flag is set (null
                            // otherwise), and the frame-count field follows the same flag.
                            frameToSend = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress : 
                                                               (byte) MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                               !isSecondayAddressingMode ? null : _mbusSecondaryAddress,
                                                               MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                                               MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, 
                                                               !isSecondayAddressingMode ? _mbusPrimaryAddressMaster2SlaveFrameFCB :
                                                                                           _mbusSecondaryAddressMaster2SlaveFrameFCB,
                                                               dataBlock);
                            // This break leaves only the inner switch; the outer break below then
                            // falls through to the single return at the end.
                            break;
                        }
                        #endregion
                        #region Case: energy counter type is "Imported" (commad with energy type "Active")
                        // Active with Imported uses the same layout as Exported and differs only
                        // by selector 0x01.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.Imported:
                        {
                            byte[] dataBlock = new byte[6];
                            dataBlock[0] = 0x01; //DIF Length & Encoding
                            dataBlock[1] = 0xFF; //VIF Extension (MFG-Specific)
                            dataBlock[2] = 0x82; //VIF Extension Type
                            dataBlock[3] = 0xFF; //VIF Extension
                            dataBlock[4] = 0x72; //VIF Extension Type (value passed by application in the dataBlock)
                            dataBlock[5] = 0x01; //Used to carry energy type "Active" & counter type "Imported" (commad with energy type "Active")
                            frameToSend = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress :
                                                               (byte)MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                               !isSecondayAddressingMode ? null : _mbusSecondaryAddress,
                                                               MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                                               MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                                               !isSecondayAddressingMode ? _mbusPrimaryAddressMaster2SlaveFrameFCB :
                                                                                           _mbusSecondaryAddressMaster2SlaveFrameFCB,
                                                               dataBlock);
                            break;
                        }
                        #endregion
                        #region Case: energy counter type is other than "Exported" or "Imported" (commad with energy type "Active")
                        // Any other counter type under Active energy, such as the quadrant types
                        // or All, is answered at once with an Unsupported reply. No frame is
                        // built, so the method returns null after the host has been told.
                        default:
                        {
                            //Build the outup message to signal the "stop device partial energy counters" command execution outcome
                            ConnectionPointTypeDeviceCommandReply deviceCommandReply = new ConnectionPointTypeDeviceCommandReply();
                            deviceCommandReply.Sender = this;
                            // The timestamp is local time at the moment the reply is built.
                            deviceCommandReply.TimeStamp = DateTime.Now;
                            deviceCommandReply.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;
                            deviceCommandReply.UasDevice = Uas;
                            deviceCommandReply.CommandIdentifier = command.CommandIdentifier;
                            // The reply carries the command's own identifier, which ties this
                            // outcome to the request. DataCollection is null because the refusal
                            // carries no values.
                            deviceCommandReply.CommandState =ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Unsupported;
                            deviceCommandReply.DataCollection = null;

                            //Send the "stop device partial energy counters" command outcome to the higher layer
                            _outputForHost.Send(deviceCommandReply, this);
                            // The reply is sent here, inside the handler. By the time the caller
                            // receives null, the host already has an outcome for this command.
                            break;
                        }
                        #endregion
                    }
                    // Without this break, C# would reject the fall-through into the Reactive case,
                    // so every outer case ends the same way.
                    break; 
                // Reactive energy accepts the four quadrant counter types and maps them to 0x02 to
                // 0x05. The order is InductiveImported, InductiveExported, CapacitiveImported,
                // CapacitiveExported, which the region comments label Q1 to Q4.
                case ConnectionPointTypeDeviceCommand.EnergyTypes.Reactive:
                    switch (energyCounterType)
                    {
                        #region Case: energy counter type is "Q1" (commad with energy type "Reactive")
                        // Example: Reactive with InductiveImported sends 0x02 in byte 5. Apart
                        // from that byte, the frame is identical to the Active frames above.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.InductiveImported:
                        {
                            byte[] dataBlock = new byte[6];
                            dataBlock[0] = 0x01; //DIF Length & Encoding
                            dataBlock[1] = 0xFF; //VIF Extension (MFG-Specific)
                            dataBlock[2] = 0x82; //VIF Extension Type
                            dataBlock[3] = 0xFF; //VIF Extension
                            dataBlock[4] = 0x72; //VIF Extension Type (value passed by application in the dataBlock)
                            dataBlock[5] = 0x02; //Used to carry energy type "Reactive" & counter type "Q1" (commad with energy type "Reactive")
                            frameToSend = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress :
                                                               (byte)MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                               !isSecondayAddressingMode ? null : _mbusSecondaryAddress,
                                                               MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                                               MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                                               !isSecondayAddressingMode ? _mbusPrimaryAddressMaster2SlaveFrameFCB :
                                                                                           _mbusSecondaryAddressMaster2SlaveFrameFCB,
                                                               dataBlock);
                            break;
                        }
                        #endregion
                        #region Case: energy counter type is "Q2" (commad with energy type "Reactive")
                        // Reactive with InductiveExported uses selector 0x03.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.InductiveExported:
                        {
                            byte[] dataBlock = new byte[6];
                            dataBlock[0] = 0x01; //DIF Length & Encoding
                            dataBlock[1] = 0xFF; //VIF Extension (MFG-Specific)
                            dataBlock[2] = 0x82; //VIF Extension Type
                            dataBlock[3] = 0xFF; //VIF Extension
                            dataBlock[4] = 0x72; //VIF Extension Type (value passed by application in the dataBlock)
                            dataBlock[5] = 0x03; //Used to carry energy type "Reactive" & counter type "Q2" (commad with energy type "Reactive")
                            frameToSend = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress :
                                                               (byte)MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                               !isSecondayAddressingMode ? null : _mbusSecondaryAddress,
                                                               MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                                               MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                                               !isSecondayAddressingMode ? _mbusPrimaryAddressMaster2SlaveFrameFCB :
                                                                                           _mbusSecondaryAddressMaster2SlaveFrameFCB,
                                                               dataBlock);
                            break;
                        }
                        #endregion
                        #region Case: energy counter type is "Q3" (commad with energy type "Reactive")
                        // Reactive with CapacitiveImported uses selector 0x04.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.CapacitiveImported:
                        {
                            byte[] dataBlock = new byte[6];
                            dataBlock[0] = 0x01; //DIF Length & Encoding
                            dataBlock[1] = 0xFF; //VIF Extension (MFG-Specific)
                            dataBlock[2] = 0x82; //VIF Extension Type
                            dataBlock[3] = 0xFF; //VIF Extension
                            dataBlock[4] = 0x72; //VIF Extension Type (value passed by application in the dataBlock)
                            dataBlock[5] = 0x04; //Used to carry energy type "Reactive" & counter type "Q3" (commad with energy type "Reactive")
                            frameToSend = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress :
                                                               (byte)MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                               !isSecondayAddressingMode ? null : _mbusSecondaryAddress,
                                                               MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                                               MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                                               !isSecondayAddressingMode ? _mbusPrimaryAddressMaster2SlaveFrameFCB :
                                                                                           _mbusSecondaryAddressMaster2SlaveFrameFCB,
                                                               dataBlock);
                            break;
                        }
                        #endregion
                        #region Case: energy counter type is "Q4" (commad with energy type "Reactive")
                        // Reactive with CapacitiveExported uses selector 0x05, the last of the
                        // reactive range.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.CapacitiveExported:
                        {
                            byte[] dataBlock = new byte[6];
                            dataBlock[0] = 0x01; //DIF Length & Encoding
                            dataBlock[1] = 0xFF; //VIF Extension (MFG-Specific)
                            dataBlock[2] = 0x82; //VIF Extension Type
                            dataBlock[3] = 0xFF; //VIF Extension
                            dataBlock[4] = 0x72; //VIF Extension Type (value passed by application in the dataBlock)
                            dataBlock[5] = 0x05; //Used to carry energy type "Reactive" & counter type "Q4" (commad with energy type "Reactive")
                            frameToSend = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress :
                                                               (byte)MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                               !isSecondayAddressingMode ? null : _mbusSecondaryAddress,
                                                               MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                                               MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                                               !isSecondayAddressingMode ? _mbusPrimaryAddressMaster2SlaveFrameFCB :
                                                                                           _mbusSecondaryAddressMaster2SlaveFrameFCB,
                                                               dataBlock);
                            break;
                        }
                        #endregion
                        #region Case: energy counter type is other than "Q1", "Q2", "Q3" or "Q4" (commad with energy type "Reactive")
                        // Exported, Imported and All under Reactive energy land here and are
                        // refused with an Unsupported reply, as in the Active branch.
                        default:
                        {
                            //Build the outup message to signal the "stop device partial energy counters" command execution outcome
                            ConnectionPointTypeDeviceCommandReply deviceCommandReply = new ConnectionPointTypeDeviceCommandReply();
                            deviceCommandReply.Sender = this;
                            deviceCommandReply.TimeStamp = DateTime.Now;
                            deviceCommandReply.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;
                            deviceCommandReply.UasDevice = Uas;
                            deviceCommandReply.CommandIdentifier = command.CommandIdentifier;
                            deviceCommandReply.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Unsupported;
                            deviceCommandReply.DataCollection = null;

                            //Send the "stop device partial energy counters" command outcome to the higher layer
                            _outputForHost.Send(deviceCommandReply, this);
                            break;
                        }
                        #endregion
                    }
                    break; 
                // Apparent energy accepts the same four quadrant counter types as Reactive but
                // uses selectors 0x06 to 0x09. The same counter type therefore yields a different
                // byte depending on the energy type: CapacitiveImported gives 0x04 under Reactive
                // and 0x08 here. The region comments call this type "Potential".
                case ConnectionPointTypeDeviceCommand.EnergyTypes.Apparent:
                    switch (energyCounterType)
                    {
                        #region Case: energy counter type is "Q1" (commad with energy type "Potential")
                        // Apparent with InductiveImported uses selector 0x06.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.InductiveImported:
                        {
                            byte[] dataBlock = new byte[6];
                            dataBlock[0] = 0x01; //DIF Length & Encoding
                            dataBlock[1] = 0xFF; //VIF Extension (MFG-Specific)
                            dataBlock[2] = 0x82; //VIF Extension Type
                            dataBlock[3] = 0xFF; //VIF Extension
                            dataBlock[4] = 0x72; //VIF Extension Type (value passed by application in the dataBlock)
                            dataBlock[5] = 0x06; //Used to carry energy type "Potential" & counter type "Q1" (commad with energy type "Potential")
                            frameToSend = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress :
                                                               (byte)MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                               !isSecondayAddressingMode ? null : _mbusSecondaryAddress,
                                                               MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                                               MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                                               !isSecondayAddressingMode ? _mbusPrimaryAddressMaster2SlaveFrameFCB :
                                                                                           _mbusSecondaryAddressMaster2SlaveFrameFCB,
                                                               dataBlock);
                            break;
                        }
                        #endregion
                        #region Case: energy counter type is "Q2" (commad with energy type "Potential")
                        // Apparent with InductiveExported uses selector 0x07.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.InductiveExported:
                        {
                            byte[] dataBlock = new byte[6];
                            dataBlock[0] = 0x01; //DIF Length & Encoding
                            dataBlock[1] = 0xFF; //VIF Extension (MFG-Specific)
                            dataBlock[2] = 0x82; //VIF Extension Type
                            dataBlock[3] = 0xFF; //VIF Extension
                            dataBlock[4] = 0x72; //VIF Extension Type (value passed by application in the dataBlock)
                            dataBlock[5] = 0x07; //Used to carry energy type "Potential" & counter type "Q2" (commad with energy type "Potential")
                            frameToSend = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress :
                                                               (byte)MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                               !isSecondayAddressingMode ? null : _mbusSecondaryAddress,
                                                               MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                                               MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                                               !isSecondayAddressingMode ? _mbusPrimaryAddressMaster2SlaveFrameFCB :
                                                                                           _mbusSecondaryAddressMaster2SlaveFrameFCB,
                                                               dataBlock);
                            break;
                        }
                        #endregion
                        #region Case: energy counter type is "Q3" (commad with energy type "Potential")
                        // Apparent with CapacitiveImported uses selector 0x08.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.CapacitiveImported:
                        {
                            byte[] dataBlock = new byte[6];
                            dataBlock[0] = 0x01; //DIF Length & Encoding
                            dataBlock[1] = 0xFF; //VIF Extension (MFG-Specific)
                            dataBlock[2] = 0x82; //VIF Extension Type
                            dataBlock[3] = 0xFF; //VIF Extension
                            dataBlock[4] = 0x72; //VIF Extension Type (value passed by application in the dataBlock)
                            dataBlock[5] = 0x08; //Used to carry energy type "Potential" & counter type "Q3" (commad with energy type "Potential")
                            frameToSend = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress :
                                                               (byte)MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                               !isSecondayAddressingMode ? null : _mbusSecondaryAddress,
                                                               MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                                               MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                                               !isSecondayAddressingMode ? _mbusPrimaryAddressMaster2SlaveFrameFCB :
                                                                                           _mbusSecondaryAddressMaster2SlaveFrameFCB,
                                                               dataBlock);
                            break;
                        }
                        #endregion
                        #region Case: energy counter type is "Q4" (commad with energy type "Potential")
                        // Apparent with CapacitiveExported uses selector 0x09.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.CapacitiveExported:
                        {
                            byte[] dataBlock = new byte[6];
                            dataBlock[0] = 0x01; //DIF Length & Encoding
                            dataBlock[1] = 0xFF; //VIF Extension (MFG-Specific)
                            dataBlock[2] = 0x82; //VIF Extension Type
                            dataBlock[3] = 0xFF; //VIF Extension
                            dataBlock[4] = 0x72; //VIF Extension Type (value passed by application in the dataBlock)
                            dataBlock[5] = 0x09; //Used to carry energy type "Potential" & counter type "Q4" (commad with energy type "Potential")
                            frameToSend = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress :
                                                               (byte)MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                               !isSecondayAddressingMode ? null : _mbusSecondaryAddress,
                                                               MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                                               MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                                               !isSecondayAddressingMode ? _mbusPrimaryAddressMaster2SlaveFrameFCB :
                                                                                           _mbusSecondaryAddressMaster2SlaveFrameFCB,
                                                               dataBlock);
                            break;
                        }
                        #endregion
                        #region Case: energy counter type is other than "Q1", "Q2", "Q3" or "Q4" (commad with energy type "Potential")
                        // Exported, Imported and All under Apparent energy are refused here with
                        // an Unsupported reply and a null return.
                        default:
                        {
                            //Build the outup message to signal the "stop device partial energy counters" command execution outcome
                            ConnectionPointTypeDeviceCommandReply deviceCommandReply = new ConnectionPointTypeDeviceCommandReply();
                            deviceCommandReply.Sender = this;
                            deviceCommandReply.TimeStamp = DateTime.Now;
                            deviceCommandReply.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;
                            deviceCommandReply.UasDevice = Uas;
                            deviceCommandReply.CommandIdentifier = command.CommandIdentifier;
                            deviceCommandReply.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Unsupported;
                            deviceCommandReply.DataCollection = null;

                            //Send the "stop device partial energy counters" command outcome to the higher layer
                            _outputForHost.Send(deviceCommandReply, this);
                            break;
                        }
                        #endregion
                    }
                    break; 
                // Energy type All accepts only counter type All. That pair gets selector 0x0A, the
                // last of the eleven selector values 0x00 to 0x0A used in this method, each tied
                // to exactly one energy and counter pair.
                case ConnectionPointTypeDeviceCommand.EnergyTypes.All:
                    switch (energyCounterType)
                    {
                        #region Case: energy counter type is "Total" (commad with energy type "Nominal")
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.All:
                        {
                            byte[] dataBlock = new byte[6];
                            dataBlock[0] = 0x01; //DIF Length & Encoding
                            dataBlock[1] = 0xFF; //VIF Extension (MFG-Specific)
                            dataBlock[2] = 0x82; //VIF Extension Type
                            dataBlock[3] = 0xFF; //VIF Extension
                            dataBlock[4] = 0x72; //VIF Extension Type (value passed by application in the dataBlock)
                            dataBlock[5] = 0x0A; //Used to carry energy type "Nominal" & counter type "Total" (commad with energy type "Nominal")
                            // This call uses the same addressing choices as every other case; only
                            // the data block passed in differs.
                            frameToSend = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress :
                                                           (byte)MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                           !isSecondayAddressingMode ? null : _mbusSecondaryAddress,
                                                           MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                                           MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                                           !isSecondayAddressingMode ? _mbusPrimaryAddressMaster2SlaveFrameFCB :
                                                                                       _mbusSecondaryAddressMaster2SlaveFrameFCB,
                                                           dataBlock);
                            break;
                        }
                        #endregion
                        #region Case: energy counter type is other than "Total" (commad with energy type "Nominal")
                        // Any counter type other than All under energy type All is refused the
                        // same way as in the other branches.
                        default:
                        {
                            //Build the outup message to signal the "stop device partial energy counters" command execution outcome
                            ConnectionPointTypeDeviceCommandReply deviceCommandReply = new ConnectionPointTypeDeviceCommandReply();
                            deviceCommandReply.Sender = this;
                            deviceCommandReply.TimeStamp = DateTime.Now;
                            deviceCommandReply.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;
                            deviceCommandReply.UasDevice = Uas;
                            deviceCommandReply.CommandIdentifier = command.CommandIdentifier;
                            deviceCommandReply.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Unsupported;
                            deviceCommandReply.DataCollection = null;

                            //Send the "stop device partial energy counters" command outcome to the higher layer
                            _outputForHost.Send(deviceCommandReply, this);
                            break;
                        }
                        #endregion
                    }
                    break;
            }
            // The result is a frame for a handled pair; null after an Unsupported reply; or null
            // with no reply when the energy type matched no outer case.
            return frameToSend;
        }
        
        /// <summary>
        /// Builds a frame that programs which energy counters the device publishes. When the
        /// command has no DeviceRequiredPublishInformation parameter, it builds a frame with a
        /// one-byte block that removes all such programming instead. It returns null, without any
        /// reply to the host, when the supplied list does not split into exactly eight items.
        /// </summary>
        private MBusFrame HandlerHostToFieldSetDevicePublishedInformation(ConnectionPointTypeDeviceCommand command)
        {
            //Primary Addressing or Secondary Addressing?
            bool isSecondayAddressingMode = false;
            // The addressing mode is parsed exactly as in the stop handler, and an unparsable
            // value throws before any frame is built.
            ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode =
                (ConnectionPointTypeDeviceCommand.CommandAddressingModes)
                Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes),
                           command.CommandParameterCollection[
                               ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.
                                   CommandAddressingMode]);
            // The addressing decision matches the stop handler, so for the same command and
            // instance state both handlers address the device the same way.
            if ((_addressingInUseMode == AddressingMode.Secondary) ||
                (commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress))
            {
                // Once set, the flag selects the secondary address and the secondary frame-count
                // field in whichever branch below formats the frame.
                isSecondayAddressingMode = true;
            }

            //Build the request frame to send to the device
            MBusFrame frameToSend = null;
            //Check if the command contains the "published energy counters" to program or
            //this command is only to remove all programming
            if (command.CommandParameterCollection.ContainsKey(
                ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceRequiredPublishInformation))
            {
                //Yes, the command contains the "published energy counters" & consider this 
                //command like a new programming not additive regarding the preceding ones
                string strPublishedEnergyCounterObjectsFromCommand = command.CommandParameterCollection[
                    ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceRequiredPublishInformation];
                // The parameter is a comma-separated list of hex byte texts. Split keeps empty
                // entries, so "01,,02" yields an empty middle item that still counts toward the
                // eight.
                string[] strCollectionPublishedEnergyCounterObjectsFromCommand =
                    strPublishedEnergyCounterObjectsFromCommand.Split(',');
                // Exactly eight items are needed to fill bytes 3 to 10 of the eleven-byte block.
                // An empty string splits into a single item, and a trailing comma adds a ninth, so
                // both end here.
                if (strCollectionPublishedEnergyCounterObjectsFromCommand.Count() != 8)
                {
                    // This early return builds no frame and sends no reply to the host, unlike the
                    // unsupported branches of the stop handler.
                    return null;
                }
                //NOTE: Length=11 => Fix lenght (3Bytes) + 8Bytes Parameters 
                byte[] dataBlock = new byte[11];
                dataBlock[0] = 0x07; //CI: Data Send 
                // Bytes 0 to 2 are fixed for every list, so only the eight host-supplied bytes
                // vary between programming frames.
                dataBlock[1] = 0xFD; //IDColl: DIF/VIF TableId 
                dataBlock[2] = 0x0B; //TID: DataIdCode
                //Copy 8 Bytes with parameters (energy type, enegy counter type, enegy counter measure type, 3x phase, tariff) 
                //from the host to the MBus datablock
                int posDataBlock = 3;
                // Items are copied in list order, so the byte converted from the first item lands
                // at index 3 and the one from the eighth item at index 10.
                foreach (string singleByteParameter in strCollectionPublishedEnergyCounterObjectsFromCommand)
                {
                    // Each item is converted separately by StringConverter.Hex2Byte. The earlier
                    // count check keeps posDataBlock from going past index 10.
                    dataBlock[posDataBlock] = StringConverter.Hex2Byte(singleByteParameter);
                    // posDataBlock starts at 3, just after the fixed prefix, and moves forward one
                    // byte for each item.
                    posDataBlock++;
                }
                //Format the MBus frame to send to concentrator
                frameToSend = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress :
                                                         (byte)MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                        !isSecondayAddressingMode ? null : _mbusSecondaryAddress,
                                                        MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                                        MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, 
                                                        !isSecondayAddressingMode ? _mbusPrimaryAddressMaster2SlaveFrameFCB :
                                                                                    _mbusSecondaryAddressMaster2SlaveFrameFCB,
                                                        dataBlock);
            }
            else
            {
                //No, the command does not contains the "published energy counters" so remove all programming
                //NOTE: Length=1 => 1Byte Parameter => remove programming 
                byte[] dataBlock = new byte[1];
                // The removal request's whole payload is this one byte, so the device receives a
                // one-byte block instead of the eleven-byte programming block.
                dataBlock[0] = 0x7F; 
                //Format the MBus frame to send to concentrator
                frameToSend = MBusFrame.FormatMBusFrame(_addressingInUseMode == AddressingMode.Primary ? _mbusPrimaryAddress :
                                                        (byte)MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                        !isSecondayAddressingMode ? null : _mbusSecondaryAddress,
                                                        MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                                        MBusFrame.MBusControlInformationFieldFunctionCode.DataSend,
                                                        !isSecondayAddressingMode ? _mbusPrimaryAddressMaster2SlaveFrameFCB :
                                                                                    _mbusSecondaryAddressMaster2SlaveFrameFCB,
                                                        dataBlock);
            }
            // The frame comes from whichever branch ran; null is returned only by the earlier
            // item-count check.
            return frameToSend;
        }
        #endregion

        #region Methods Handler (Data)
        /// <summary>
        /// Converts one decoded M-Bus record into a host data message for an imported active energy
        /// total, for all three phases or a single phase. Energy type, measure type, tariff and
        /// unit are fixed here; only the measure state, the phase and the value come from the
        /// inputs. The message is returned rather than sent, so the caller decides whether to
        /// forward it.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedActiveEnergy_Total(bool isFrameMadeOfUpdatedMeasure,
                                                                                                                            MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            //Build the outup connection point to send higher
            ConnectionPointTypeDeviceData unitDataToSend = new ConnectionPointTypeDeviceData();
            unitDataToSend.Sender = this;
            // The timestamp is local time when the message is built; no time is read from the
            // record.
            unitDataToSend.TimeStamp = DateTime.Now; 
            unitDataToSend.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
            unitDataToSend.UasDevice = Uas; 
            unitDataToSend.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
            // The collection starts empty and each Add below uses a different key, so no Add
            // throws for a duplicate. Every value is stored as a string: an enum member name from
            // Enum.GetName, or the hex text of the counter.
            unitDataToSend.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            //data to send: MeasureState
            if (isFrameMadeOfUpdatedMeasure)
            {
                // The flag chooses between the Updated and Old measure states, which lets the host
                // tell a fresh reading from one that has already been reported.
                unitDataToSend.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                                                                                                                          ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                unitDataToSend.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                                                                                                                          ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }

            //data to send: EnergyType
            unitDataToSend.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes),
                                                                                                                    ConnectionPointTypeDeviceData.EnergyTypes.Active));

            //data to send: EnergyCounterMeasureType
            unitDataToSend.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                                                                                                                                   ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Imported));

            //data to send: EnergyPhaseType
            switch (data.Vife[3] & 0x0F)
            {
                // The phase comes from the low four bits of the fourth VIFE byte, data.Vife[3];
                // the upper four bits are ignored. Example: 0x32 masks to 2 and gives Phase2, and
                // 0x30 masks to 0 and gives ThreePhase.
                case 0: //VIFE: 0000: phase all
                    unitDataToSend.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes),
                                                                                                                                 ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
                    break;
                // A value of 1 gives Phase1.
                case 1: //VIFE: 0001: phase 1
                    unitDataToSend.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes),
                                                                                                                                 ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                    break;
                case 2: //VIFE: 0010: phase 2
                    unitDataToSend.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes),
                                                                                                                                 ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                    break;
                // A value of 3 gives Phase3, the highest phase value this switch accepts.
                case 3: //VIFE: 0011: phase 3
                    unitDataToSend.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes),
                                                                                                                                 ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                    break;
                default:
                    // Masked values 4 to 15 match no phase and throw ArgumentOutOfRangeException.
                    // No message is returned for such a record, and the exception passes to the
                    // caller with the partly filled collection discarded.
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            //data to send: EnergyTariffType
            unitDataToSend.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes),
                                                                                                                          ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));

            //data to send: MeasureUnitType
            unitDataToSend.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                                                                                                                          ConnectionPointTypeDeviceData.MeasureUnitTypes.Wh));

            //data to send: MeasureCumulativeValue
            //data bytes used to represent the counter value: data: bytes from 0(LSB) to 5(MSB)
            unitDataToSend.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            // The value is the hex text that StringConverter.ByteArray2Hex produces from six bytes
            // of data.Data starting at index 0. The unit is always Wh and the tariff always Total,
            // whatever the record's VIF says.
            return unitDataToSend;
        }
        #endregion
        #endregion
    }
}
