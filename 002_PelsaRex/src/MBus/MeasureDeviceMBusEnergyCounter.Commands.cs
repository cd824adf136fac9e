/*
 * Turns device commands from the host into outgoing M-Bus SendDataToSlave frames for an energy
 * counter: setting its primary address, its secondary address or its baud rate, and resetting its
 * total or partial energy counters. Every command handler follows the same path: it parses the
 * command's addressing mode, decides whether to address the device by secondary address, parses
 * further string parameters, fills a fixed-layout payload and passes it to
 * MBusFrame.FormatMBusFrame. The handler returns the frame rather than sending it. The handlers
 * read shared class state: the addressing mode in use, the stored primary and secondary addresses,
 * and separate FCB values for primary and secondary addressing. A null return means no frame was
 * built, and only the partial-counter handler also sends the host a Refused reply.
 */
using System;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.UtilityLibrary;

namespace NorveTia.PelsaRex.MBus
{
	public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
	{
	    /// <summary>
	    /// Frames of this kind are accepted and ignored, because the body is empty and nothing is
	    /// read from the frame.
	    /// </summary>
	    private void HandlerFieldToHostControlInformationVariableResponseWithoutHeader(MBusFrame frame)
	    {
	    }

	    /// <summary>
	    /// Like the handler above, the body is empty, so a variable response with header causes no
	    /// change of state and no reply.
	    /// </summary>
	    private void HandlerFieldToHostControlInformationVariableResponseWithHeader(MBusFrame frame)
	    {
	    }

	    /// <summary>
	    /// Builds a frame that writes a new primary address into the device, taken from the
	    /// command's DevicePhysicalAddress parameter. The new address travels in a three-byte
	    /// payload. The frame itself is addressed with the currently stored addresses, not with the
	    /// new one.
	    /// </summary>
	    private MBusFrame HandlerHostToFieldSetDevicePhysicalAddress(ConnectionPointTypeDeviceCommand command)
	    {
	    	// This flag starts false. It becomes true when the module is already in secondary
	    	// addressing, or when the command asks for logical-address mode. When true, the frame
	    	// carries the stored secondary address and uses the secondary FCB value.
	    	bool useSecondaryAddress = false;
	    	// Enum.Parse turns the parameter string into the enum by member name or numeric text.
	    	// A string that matches neither throws ArgumentException, so a malformed command fails
	    	// here before any frame is built.
	    	ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]);
	    	
	    	// verifico qual è la modalità di indirizzamento che devo usare
            // considero prioritaria quella specificata nel comando rispetto quella indicata dall'ultimo indirizzamento
	    	if ((_addressingInUseMode == AddressingMode.Secondary) || (commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress))
	    	{
	    		useSecondaryAddress = true;
	    	}
	    	
	    	// preparo i dati MBus
            byte[] dataMBusSendDataToSlave = new byte[3];
            // The payload has two fixed bytes followed by the new address. For example, a
            // parameter of "5" gives the payload {0x01, 0x7A, 0x05}.
            dataMBusSendDataToSlave[0] = 0x01;
            dataMBusSendDataToSlave[1] = 0x7A;
           // Convert.ToByte on a string accepts only 0 to 255. "256" throws OverflowException and
           // non-numeric text throws FormatException, so an invalid address never reaches the
           // frame.
           dataMBusSendDataToSlave[2] = Convert.ToByte(command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DevicePhysicalAddress]);
	    	
	    	// preparo il frame M-Bus
	        MBusFrame mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, dataMBusSendDataToSlave);

	    	// The frame is only built and returned here. Sending it is left to the caller.
	    	return mbusFrame;
	    }

	    /// <summary>
	    /// Builds a frame that writes a new secondary address into the device. The address is
	    /// parsed from the command's DeviceLogicalAddress string, and the frame is addressed with
	    /// the currently stored addresses.
	    /// </summary>
	    private MBusFrame HandlerHostToFieldSetDeviceLogicalAddress(ConnectionPointTypeDeviceCommand command)
	    {
	    	// The same rule as in the other handlers decides between primary and secondary
	    	// addressing. The stored addressing mode and the command's own mode can each switch it
	    	// to secondary.
	    	bool useSecondaryAddress = false;
	    	ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]);
	    	
	    	// verifico qual è la modalità di indirizzamento che devo usare
            // considero prioritaria quella specificata nel comando rispetto quella indicata dall'ultimo indirizzamento
	    	if ((_addressingInUseMode == AddressingMode.Secondary) || (commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress))
	    	{
	    		useSecondaryAddress = true;
	    	}

            // The new address is built from the parameter string by MBusSecondaryAddress. Any
            // rejection of a malformed string happens inside that constructor.
            MBusSecondaryAddress secondaryAddress = new MBusSecondaryAddress(command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceLogicalAddress]);
            
	    	// preparo i dati MBus
            byte[] secondaryAddressMBusArray = secondaryAddress.ConvertToArray();
            // The six-byte payload is two fixed bytes followed by four address bytes. Only indexes
            // 0 to 3 of the converted array are copied, so the array must hold at least four
            // bytes.
            byte[] dataMBusSendDataToSlave = new byte[6];
            dataMBusSendDataToSlave[0] = 0x0C;
            dataMBusSendDataToSlave[1] = 0x79;
            // The address bytes are copied in the order ConvertToArray returns them, with no
            // reordering here. Any byte order the device expects must already be produced by
            // ConvertToArray.
            dataMBusSendDataToSlave[2] = secondaryAddressMBusArray[0];
            dataMBusSendDataToSlave[3] = secondaryAddressMBusArray[1];
            dataMBusSendDataToSlave[4] = secondaryAddressMBusArray[2];
            dataMBusSendDataToSlave[5] = secondaryAddressMBusArray[3];
	    	
	    	// preparo il frame M-Bus
	        MBusFrame mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, dataMBusSendDataToSlave);

	    	return mbusFrame;
	    }

	    /// <summary>
	    /// Builds a frame that asks the device to switch baud rate. Unlike the other handlers, the
	    /// rate is carried by the control-information function code itself, not by a data payload.
	    /// </summary>
	    private MBusFrame HandlerHostToFieldSetDeviceBaudRate(ConnectionPointTypeDeviceCommand command)
	    {
	    	bool useSecondaryAddress = false;
	    	ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]);
	    	
	    	// verifico qual è la modalità di indirizzamento che devo usare
            // considero prioritaria quella specificata nel comando rispetto quella indicata dall'ultimo indirizzamento
	    	if ((_addressingInUseMode == AddressingMode.Secondary) || (commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress))
	    	{
	    		useSecondaryAddress = true;
	    	}

            // Int32.Parse throws FormatException for non-numeric text and OverflowException for
            // values outside int, before the switch is reached.
            int baudrate = Int32.Parse(command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceBaudRate]);
            MBusFrame.MBusControlInformationFieldFunctionCode controlInformationFieldFunctionCode;
            // Only the eight listed rates map to a function code. For example, "9600" selects
            // SetBaudrate9600, while "9601" falls to the default case.
            switch (baudrate)
            {
                case 300:
                    controlInformationFieldFunctionCode = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate300;
                    break;
                case 600:
                    controlInformationFieldFunctionCode = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate600;
                    break;
                case 1200:
                    controlInformationFieldFunctionCode = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate1200;
                    break;
                case 2400:
                    controlInformationFieldFunctionCode = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate2400;
                    break;
                case 4800:
                    controlInformationFieldFunctionCode = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate4800;
                    break;
                case 9600:
                    controlInformationFieldFunctionCode = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate9600;
                    break;
                case 19200:
                    controlInformationFieldFunctionCode = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate19200;
                    break;
                case 38400:
                    controlInformationFieldFunctionCode = MBusFrame.MBusControlInformationFieldFunctionCode.SetBaudrate38400;
                    break;
                // Any unlisted rate, such as 115200, returns null straight away. No frame is built
                // and, unlike the refused branches of the partial-counter handler, no reply is
                // sent to the host.
                default:
                    return null;
            }

	    	// preparo il frame M-Bus
	        MBusFrame mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, controlInformationFieldFunctionCode, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, null);

	    	// The frame was built with null data, because the chosen function code alone carries
	    	// the requested rate.
	    	return mbusFrame;
	    }


	    /// <summary>
	    /// Builds a frame that resets the device's energy counter for the tariff named in the
	    /// command's EnergyTariff parameter. The tariff is encoded in the last byte of a four-byte
	    /// payload.
	    /// </summary>
	    private MBusFrame HandlerHostToFieldResetDeviceEnergyCounter(ConnectionPointTypeDeviceCommand command)
	    {
	    	bool useSecondaryAddress = false;
	    	ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]);
	    	
	    	// verifico qual è la modalità di indirizzamento che devo usare
            // considero prioritaria quella specificata nel comando rispetto quella indicata dall'ultimo indirizzamento
	    	if ((_addressingInUseMode == AddressingMode.Secondary) || (commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress))
	    	{
	    		useSecondaryAddress = true;
	    	}

            // The tariff is parsed by name or number, and an unknown value throws
            // ArgumentException here.
            ConnectionPointTypeDeviceCommand.EnergyTariffTypes energyTariff = (ConnectionPointTypeDeviceCommand.EnergyTariffTypes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.EnergyTariffTypes), command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyTariff]);
	    	
	    	// The frame is assigned once, after the payload is complete. It is always built on
	    	// this path, because nothing below returns early.
	    	MBusFrame mbusFrame = null;

            // preparo i dati MBus
            byte[] dataMBusSendDataToSlave = new byte[4];
            // Bytes 0 to 2 are fixed and byte 3 selects the tariff. For example, Tariff2 gives
            // {0x01, 0xFF, 0x70, 0x02}.
            dataMBusSendDataToSlave[0] = 0x01;
            dataMBusSendDataToSlave[1] = 0xFF;
            dataMBusSendDataToSlave[2] = 0x70;
            // The selector values are Total = 0x03, Tariff1 = 0x01, Tariff2 = 0x02 and All = 0x00.
            switch (energyTariff)
            {
                case ConnectionPointTypeDeviceCommand.EnergyTariffTypes.Total:
                    dataMBusSendDataToSlave[3] = (byte)0x03;
                    break;
                case ConnectionPointTypeDeviceCommand.EnergyTariffTypes.Tariff1:
                    dataMBusSendDataToSlave[3] = (byte)0x01;
                    break;
                case ConnectionPointTypeDeviceCommand.EnergyTariffTypes.Tariff2:
                    dataMBusSendDataToSlave[3] = (byte)0x02;
                    break;
                case ConnectionPointTypeDeviceCommand.EnergyTariffTypes.All:
                    dataMBusSendDataToSlave[3] = (byte)0x00;
                    break;
            }

	    	// preparo il frame M-Bus
	        mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, dataMBusSendDataToSlave);

	    	// The reset frame is returned to the caller unsent.
	    	return mbusFrame;
	    }

        /// <summary>
        /// Resets one partial energy counter, chosen by two command parameters: the energy type
        /// selects an outer case and the counter type an inner one. Each supported pair produces a
        /// six-byte payload whose last byte is a selector from 0x00 to 0x0A. An unsupported pair
        /// inside a handled energy type sends a Refused reply to the host and returns null.
        /// </summary>
        private MBusFrame HandlerHostToFieldResetDevicePartialEnergyCounters(ConnectionPointTypeDeviceCommand command)
        {
	    	bool useSecondaryAddress = false;
	    	ConnectionPointTypeDeviceCommand.CommandAddressingModes commandAddressingMode = (ConnectionPointTypeDeviceCommand.CommandAddressingModes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.CommandAddressingModes), command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode]);
	    	
	    	// verifico qual è la modalità di indirizzamento che devo usare
            // considero prioritaria quella specificata nel comando rispetto quella indicata dall'ultimo indirizzamento
	    	if ((_addressingInUseMode == AddressingMode.Secondary) || (commandAddressingMode == ConnectionPointTypeDeviceCommand.CommandAddressingModes.DeviceLogicalAddress))
	    	{
	    		useSecondaryAddress = true;
	    	}
	    	
            // Both parameters are parsed before any dispatch. An invalid name in either one throws
            // ArgumentException and sends nothing.
            ConnectionPointTypeDeviceCommand.EnergyTypes energyType = (ConnectionPointTypeDeviceCommand.EnergyTypes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.EnergyTypes), command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyType]);
            ConnectionPointTypeDeviceCommand.EnergyCounterTypes energyCounterType = (ConnectionPointTypeDeviceCommand.EnergyCounterTypes)Enum.Parse(typeof(ConnectionPointTypeDeviceCommand.EnergyCounterTypes), command.CommandParameterCollection[ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyCounter]);
	    	
	    	// The frame stays null on every refused path. It also stays null for an energy type
	    	// that no case handles, since the switch has no default and such a command gets
	    	// neither a frame nor a reply.
	    	MBusFrame mbusFrame = null;

            // The outer switch handles Active, All, Reactive and Apparent. Each of these cases has
            // its own set of accepted counter types.
            switch (energyType)
            {
                // For Active energy only Exported (selector 0x00) and Imported (selector 0x01) are
                // accepted.
                case ConnectionPointTypeDeviceCommand.EnergyTypes.Active:
                    switch (energyCounterType)
                    {
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.Exported:
                            {
                                // preparo i dati MBus
                                byte[] dataMBusSendDataToSlave = new byte[6];
                                // Every partial-counter payload shares bytes 0 to 4 and differs
                                // only in byte 5. For example, Active with Exported gives {0x01,
                                // 0xFF, 0x82, 0xFF, 0x70, 0x00}.
                                dataMBusSendDataToSlave[0] = 0x01;
                                dataMBusSendDataToSlave[1] = 0xFF;
                                dataMBusSendDataToSlave[2] = 0x82;
                                dataMBusSendDataToSlave[3] = 0xFF;
                                dataMBusSendDataToSlave[4] = 0x70;
                                dataMBusSendDataToSlave[5] = 0x00;

                                // preparo il frame M-Bus
                                mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, dataMBusSendDataToSlave);
                                break;
                            }
                        // This is the same layout with selector 0x01.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.Imported:
                            {
                                // preparo i dati MBus
                                byte[] dataMBusSendDataToSlave = new byte[6];
                                dataMBusSendDataToSlave[0] = 0x01;
                                dataMBusSendDataToSlave[1] = 0xFF;
                                dataMBusSendDataToSlave[2] = 0x82;
                                dataMBusSendDataToSlave[3] = 0xFF;
                                dataMBusSendDataToSlave[4] = 0x70;
                                dataMBusSendDataToSlave[5] = 0x01;

                                // preparo il frame M-Bus
                                mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, dataMBusSendDataToSlave);
                                break;
                            }
                        // The counter type is not valid for Active energy, so the command is
                        // rejected here instead of producing a frame.
                        default:
                            {
                                // comunico al DedaloHost il risultato dell'operazione
                                ConnectionPointTypeDeviceCommandReply connectionPointTypeDeviceCommandReply = new ConnectionPointTypeDeviceCommandReply();
                                connectionPointTypeDeviceCommandReply.Sender = this;
                                // The timestamp is local time from DateTime.Now.
                                connectionPointTypeDeviceCommandReply.TimeStamp = DateTime.Now;
                                connectionPointTypeDeviceCommandReply.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;
                                connectionPointTypeDeviceCommandReply.UasDevice = Uas;
                                // Copying the command's identifier ties this reply to the request
                                // it answers.
                                connectionPointTypeDeviceCommandReply.CommandIdentifier = command.CommandIdentifier;
                                // Refused with a null DataCollection marks the command as not
                                // executed. No data accompanies the reply.
                                connectionPointTypeDeviceCommandReply.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Refused;
                                connectionPointTypeDeviceCommandReply.DataCollection = null;
                                // The reply is sent right away through the host output. The method
                                // then still returns the null frame.
                                _outputForHost.Send(connectionPointTypeDeviceCommandReply, this);

                                break;
                            }
                    }
                    break;
                // For energy type All, the four inductive and capacitive counters map to selectors
                // 0x02 to 0x05.
                case ConnectionPointTypeDeviceCommand.EnergyTypes.All:
                    switch (energyCounterType)
                    {
                        // Under All, InductiveImported selects 0x02.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.InductiveImported:
                            {
                                // preparo i dati MBus
                                byte[] dataMBusSendDataToSlave = new byte[6];
                                dataMBusSendDataToSlave[0] = 0x01;
                                dataMBusSendDataToSlave[1] = 0xFF;
                                dataMBusSendDataToSlave[2] = 0x82;
                                dataMBusSendDataToSlave[3] = 0xFF;
                                dataMBusSendDataToSlave[4] = 0x70;
                                dataMBusSendDataToSlave[5] = 0x02;

                                // preparo il frame M-Bus
                                mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, dataMBusSendDataToSlave);
                                break;
                            }
                        // Under All, InductiveExported selects 0x03.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.InductiveExported:
                            {
                                // preparo i dati MBus
                                byte[] dataMBusSendDataToSlave = new byte[6];
                                dataMBusSendDataToSlave[0] = 0x01;
                                dataMBusSendDataToSlave[1] = 0xFF;
                                dataMBusSendDataToSlave[2] = 0x82;
                                dataMBusSendDataToSlave[3] = 0xFF;
                                dataMBusSendDataToSlave[4] = 0x70;
                                dataMBusSendDataToSlave[5] = 0x03;

                                // preparo il frame M-Bus
                                mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, dataMBusSendDataToSlave);
                                break;
                            }
                        // Under All, CapacitiveImported selects 0x04.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.CapacitiveImported:
                            {
                                // preparo i dati MBus
                                byte[] dataMBusSendDataToSlave = new byte[6];
                                dataMBusSendDataToSlave[0] = 0x01;
                                dataMBusSendDataToSlave[1] = 0xFF;
                                dataMBusSendDataToSlave[2] = 0x82;
                                dataMBusSendDataToSlave[3] = 0xFF;
                                dataMBusSendDataToSlave[4] = 0x70;
                                dataMBusSendDataToSlave[5] = 0x04;

                                // preparo il frame M-Bus
                                mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, dataMBusSendDataToSlave);
                                break;
                            }
                        // Under All, CapacitiveExported selects 0x05.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.CapacitiveExported:
                            {
                                // preparo i dati MBus
                                byte[] dataMBusSendDataToSlave = new byte[6];
                                dataMBusSendDataToSlave[0] = 0x01;
                                dataMBusSendDataToSlave[1] = 0xFF;
                                dataMBusSendDataToSlave[2] = 0x82;
                                dataMBusSendDataToSlave[3] = 0xFF;
                                dataMBusSendDataToSlave[4] = 0x70;
                                dataMBusSendDataToSlave[5] = 0x05;

                                // preparo il frame M-Bus
                                mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, dataMBusSendDataToSlave);
                                break;
                            }
                        // Any other counter type under All, such as Exported or Imported, is
                        // refused with the same reply as the Active case.
                        default:
                            {
                                // comunico al DedaloHost il risultato dell'operazione
                                ConnectionPointTypeDeviceCommandReply connectionPointTypeDeviceCommandReply = new ConnectionPointTypeDeviceCommandReply();
                                connectionPointTypeDeviceCommandReply.Sender = this;
                                connectionPointTypeDeviceCommandReply.TimeStamp = DateTime.Now;
                                connectionPointTypeDeviceCommandReply.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;
                                connectionPointTypeDeviceCommandReply.UasDevice = Uas;
                                connectionPointTypeDeviceCommandReply.CommandIdentifier = command.CommandIdentifier;
                                connectionPointTypeDeviceCommandReply.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Refused;
                                connectionPointTypeDeviceCommandReply.DataCollection = null;
                                // The reply goes out before the method returns null.
                                _outputForHost.Send(connectionPointTypeDeviceCommandReply, this);

                                break;
                            }
                    }
                    break;
                // Reactive accepts the same four counter types as All but maps them to selectors
                // 0x06 to 0x09. For example, InductiveImported gives 0x02 under All but 0x06 here.
                case ConnectionPointTypeDeviceCommand.EnergyTypes.Reactive:
                    switch (energyCounterType)
                    {
                        // Under Reactive, InductiveImported selects 0x06.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.InductiveImported:
                            {
                                // preparo i dati MBus
                                byte[] dataMBusSendDataToSlave = new byte[6];
                                dataMBusSendDataToSlave[0] = 0x01;
                                dataMBusSendDataToSlave[1] = 0xFF;
                                dataMBusSendDataToSlave[2] = 0x82;
                                dataMBusSendDataToSlave[3] = 0xFF;
                                dataMBusSendDataToSlave[4] = 0x70;
                                dataMBusSendDataToSlave[5] = 0x06;

                                // preparo il frame M-Bus
                                mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, dataMBusSendDataToSlave);
                                break;
                            }
                        // Under Reactive, InductiveExported selects 0x07.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.InductiveExported:
                            {
                                // preparo i dati MBus
                                byte[] dataMBusSendDataToSlave = new byte[6];
                                dataMBusSendDataToSlave[0] = 0x01;
                                dataMBusSendDataToSlave[1] = 0xFF;
                                dataMBusSendDataToSlave[2] = 0x82;
                                dataMBusSendDataToSlave[3] = 0xFF;
                                dataMBusSendDataToSlave[4] = 0x70;
                                dataMBusSendDataToSlave[5] = 0x07;

                                // preparo il frame M-Bus
                                mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, dataMBusSendDataToSlave);
                                break;
                            }
                        // Under Reactive, CapacitiveImported selects 0x08.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.CapacitiveImported:
                            {
                                // preparo i dati MBus
                                byte[] dataMBusSendDataToSlave = new byte[6];
                                dataMBusSendDataToSlave[0] = 0x01;
                                dataMBusSendDataToSlave[1] = 0xFF;
                                dataMBusSendDataToSlave[2] = 0x82;
                                dataMBusSendDataToSlave[3] = 0xFF;
                                dataMBusSendDataToSlave[4] = 0x70;
                                dataMBusSendDataToSlave[5] = 0x08;

                                // preparo il frame M-Bus
                                mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, dataMBusSendDataToSlave);
                                break;
                            }
                        // Under Reactive, CapacitiveExported selects 0x09.
                        case ConnectionPointTypeDeviceCommand.EnergyCounterTypes.CapacitiveExported:
                            {
                                // preparo i dati MBus
                                byte[] dataMBusSendDataToSlave = new byte[6];
                                dataMBusSendDataToSlave[0] = 0x01;
                                dataMBusSendDataToSlave[1] = 0xFF;
                                dataMBusSendDataToSlave[2] = 0x82;
                                dataMBusSendDataToSlave[3] = 0xFF;
                                dataMBusSendDataToSlave[4] = 0x70;
                                dataMBusSendDataToSlave[5] = 0x09;

                                // preparo il frame M-Bus
                                mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, dataMBusSendDataToSlave);
                                break;
                            }
                        // Any other counter type under Reactive is refused. The host receives a
                        // reply and the caller receives null.
                        default:
                            {
                                // comunico al DedaloHost il risultato dell'operazione
                                ConnectionPointTypeDeviceCommandReply connectionPointTypeDeviceCommandReply = new ConnectionPointTypeDeviceCommandReply();
                                connectionPointTypeDeviceCommandReply.Sender = this;
                                connectionPointTypeDeviceCommandReply.TimeStamp = DateTime.Now;
                                connectionPointTypeDeviceCommandReply.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;
                                connectionPointTypeDeviceCommandReply.UasDevice = Uas;
                                connectionPointTypeDeviceCommandReply.CommandIdentifier = command.CommandIdentifier;
                                connectionPointTypeDeviceCommandReply.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Refused;
                                connectionPointTypeDeviceCommandReply.DataCollection = null;
                                _outputForHost.Send(connectionPointTypeDeviceCommandReply, this);

                                break;
                            }
                    }
                    break;
                // Apparent energy has one counter in this mapping. It uses an if/else instead of
                // an inner switch.
                case ConnectionPointTypeDeviceCommand.EnergyTypes.Apparent:
                    {
                        // Only counter type All is accepted here, and it gives selector 0x0A, the
                        // highest selector this handler uses.
                        if (energyCounterType == ConnectionPointTypeDeviceCommand.EnergyCounterTypes.All)
                        {
                            // preparo i dati MBus
                            byte[] dataMBusSendDataToSlave = new byte[6];
                            dataMBusSendDataToSlave[0] = 0x01;
                            dataMBusSendDataToSlave[1] = 0xFF;
                            dataMBusSendDataToSlave[2] = 0x82;
                            dataMBusSendDataToSlave[3] = 0xFF;
                            dataMBusSendDataToSlave[4] = 0x70;
                            dataMBusSendDataToSlave[5] = 0x0A;

                            // preparo il frame M-Bus
                            mbusFrame = MBusFrame.FormatMBusFrame((int)_addressingInUseMode == (int)AddressingMode.Primary ? (int)_mbusPrimaryAddress : MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress, !useSecondaryAddress ? null : _mbusSecondaryAddress, MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave, MBusFrame.MBusControlInformationFieldFunctionCode.DataSend, !useSecondaryAddress ? _mbusPrimaryAddressMaster2SlaveFrameFCB : _mbusSecondaryAddressMaster2SlaveFrameFCB, dataMBusSendDataToSlave);
                        }
                        else
                        {
                            // comunico al DedaloHost il risultato dell'operazione
                            ConnectionPointTypeDeviceCommandReply connectionPointTypeDeviceCommandReply = new ConnectionPointTypeDeviceCommandReply();
                            // Any other counter type under Apparent gets the same Refused reply as
                            // the other rejected pairs.
                            connectionPointTypeDeviceCommandReply.Sender = this;
                            connectionPointTypeDeviceCommandReply.TimeStamp = DateTime.Now;
                            connectionPointTypeDeviceCommandReply.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.CommandReply;
                            connectionPointTypeDeviceCommandReply.UasDevice = Uas;
                            connectionPointTypeDeviceCommandReply.CommandIdentifier = command.CommandIdentifier;
                            connectionPointTypeDeviceCommandReply.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Refused;
                            connectionPointTypeDeviceCommandReply.DataCollection = null;
                            // As in the other refusals, the reply is sent here and the null frame
                            // is returned below.
                            _outputForHost.Send(connectionPointTypeDeviceCommandReply, this);
                        }

                        break;
                    }
            }
	    	// The result is a built frame for an accepted pair, or null after a refusal or for an
	    	// unhandled energy type.
	    	return mbusFrame;
        }
	}
}
