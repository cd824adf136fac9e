/*
 * Turns the device command picked in a combobox into a ConnectionPointTypeDeviceCommand for this
 * energy-counter control and hands it to the main window callback's ExecuteFieldDeviceCommand.
 * Parameters are filled from the control's textboxes, comboboxes and addressing radio button.
 * Every command gets a fresh Guid, a local timestamp, a null Sender, the control's UasDevice and a
 * CommandAddressingMode parameter. When a check fails, a localized message goes to ErrorShow, the
 * send button is re-enabled and the handler stops without sending. The address and
 * published-information commands also leave their identifier and requested values in instance
 * fields, set just before dispatch, where the rest of the class can read them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Windows.Threading;

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Interaction logic for UserControlEnergyCounter.xaml
    /// </summary>
    public partial class UserControlEnergyCounter : UserControl, IUserControlCommand
    {
        /// <summary>
        /// Routed-event handler whose sender and e are never read; all input comes from the
        /// control's own elements. Each path through it ends in at most one call to
        /// ExecuteFieldDeviceCommand, so one activation sends at most one command.
        /// </summary>
        private void SendSelectedDeviceCommand(object sender, RoutedEventArgs e)
        {
            // The selected item's Value is an Int32, since it is also read that way for the
            // profile combobox, and is cast to the command-type enum. An item must be selected
            // here. A command type with no matching case leaves the switch with nothing sent and
            // no message shown.
            switch ((ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier)(((ComboboxItem)comboboxDeviceCommandType.SelectedItem).Value))
            {
                case ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePhysicalAddress:
                    // Empty text is turned away here with its own message, before any parsing.
                    // This keeps an empty string away from Int32.Parse and from the
                    // duplicate-address lookup below.
                    if (textboxParameterDevicePrimaryAddress.Text.Length == 0)
                    {
                        // The message text comes from a resource looked up by key with
                        // FindResource, so the key must exist in a resource dictionary reachable
                        // from this control.
                        _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_textboxParameterDevicePrimaryAddressLength").ToString());
                        buttonSendCommand.IsEnabled = true;   // Force to enable the button because the comand can't be sended
                        return;
                    }

                    #region 1.5.0.0 - Resolving problems in insertion of primary address incorrect
                    // The try block covers only the parse and the range test. A failure in either
                    // ends the case before the reachability check and before any other device is
                    // changed.
                    try
                    {
                        // Int32.Parse with the default integer style also accepts surrounding
                        // whitespace and a leading sign, so " 42" parses to 42. Only the range is
                        // taken from the parsed number; the original text is what later goes into
                        // the command and into _temporaryPrimaryAddress.
                        Int32 temporaryPrimaryAddress = Int32.Parse(textboxParameterDevicePrimaryAddress.Text);
                        // Accepts 0 through 250 inclusive. For example, 250 passes, while 251 and
                        // -1 both get the range message.
                        if (temporaryPrimaryAddress < 0 || temporaryPrimaryAddress > 250)
                        {
                            _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_textboxParameterDevicePrimaryAddressRange").ToString());
                            buttonSendCommand.IsEnabled = true;   // Force to enable the button because the comand can't be sended
                            // This break leaves the outer command switch. Nothing follows that
                            // switch, so the handler ends here just as it would with return.
                            break;
                        }
                    }
                    catch (OverflowException)
                    {
                        _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_textboxParameterDevicePrimaryAddressRange").ToString());
                        buttonSendCommand.IsEnabled = true;   // Force to enable the button because the comand can't be sended
                        break;
                    }
                    #endregion

                    // Reachability is tested only after the address has passed its format and
                    // range checks. A malformed address is therefore reported even when the device
                    // is also unreachable.
                    if (!_isFieldDeviceReachable)
                    {
                        _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_isFieldDeviceReachable").ToString());
                        buttonSendCommand.IsEnabled = true;    // Force to enable the button because the comand can't be sended
                        return;
                    }
                    // Looks for a known device holding both the new primary text and this device's
                    // current SecondaryAddress. A match aborts the case before any other device's
                    // addressing mode is touched.
                    if (_callbackMainWindow.ExistDeviceAddress(textboxParameterDevicePrimaryAddress.Text, SecondaryAddress))
                    {
                        _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_ExistDeviceAddress").ToString());
                        buttonSendCommand.IsEnabled = true;    // Force to enable the button because the comand can't be sended
                        return;
                    }

                    // Ends up true when at least one known device already answers to the new
                    // primary text, whatever that device's own mode is. It decides the
                    // DeviceAddressingMode parameter and the value stored in
                    // _temporaryAddressMode.
                    bool temporaryAddressMode = false;
                    // The lookup is by the raw textbox text, so it matches on the same string that
                    // is later sent in the command.
                    List<EnergyCounterDevice> temporaryEnergyCounterDeviceCollection = _callbackMainWindow.GetDevicesByAddress(textboxParameterDevicePrimaryAddress.Text);
                    foreach (EnergyCounterDevice temporaryEnergyCounterDevice in temporaryEnergyCounterDeviceCollection)
                    {
                        // Worked cases: if address "5" is held by a device in Primary mode, that
                        // device is switched to Secondary and the flag becomes true. If it is held
                        // only by a device already in Secondary mode, that device is left alone,
                        // but the flag still becomes true. If no device holds it, the loop body
                        // never runs, and the flag stays false, so the mode is Primary.
                        if (temporaryEnergyCounterDevice.AddressMode == EnergyCounterDevice.AddressModes.Primary)    // Take only devices that are primary
                        {
                            // This mode change is requested here, before the command is built or
                            // sent. It is not tied to the outcome of ExecuteFieldDeviceCommand.
                            _callbackMainWindow.SetDeviceAddressingMode(temporaryEnergyCounterDevice, EnergyCounterDevice.AddressModes.Secondary);
                        }
                        temporaryAddressMode = true;
                    }

                    // This envelope is filled the same way in every case: Command message type,
                    // null Sender and the current local time.
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand temporaryConnectionPointTypeDeviceCommandAddress = new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand();
                    temporaryConnectionPointTypeDeviceCommandAddress.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Command;
                    temporaryConnectionPointTypeDeviceCommandAddress.Sender = null;
                    temporaryConnectionPointTypeDeviceCommandAddress.TimeStamp = DateTime.Now;

                    // A new Guid for each send gives every command its own identifier, even when
                    // the same command is sent twice in a row.
                    temporaryConnectionPointTypeDeviceCommandAddress.CommandIdentifier = Guid.NewGuid();
                    temporaryConnectionPointTypeDeviceCommandAddress.CommandType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePhysicalAddress;
                    // Each command gets its own new parameter dictionary. Every key is added only
                    // once, because Dictionary.Add throws on a duplicate key.
                    temporaryConnectionPointTypeDeviceCommandAddress.CommandParameterCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier, String>();
                    // The address goes out exactly as typed, so "007" is sent as "007" rather than
                    // as 7.
                    temporaryConnectionPointTypeDeviceCommandAddress.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DevicePhysicalAddress, textboxParameterDevicePrimaryAddress.Text);
                    // IsChecked is a nullable bool, so comparing it with true maps both unchecked
                    // and indeterminate (null) to "DeviceLogicalAddress". The same choice is
                    // repeated in every later case.
                    temporaryConnectionPointTypeDeviceCommandAddress.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode, ((radiobuttonDeviceCommandAddressingModePrimary.IsChecked == true) ? "DevicePhysicalAddress" : "DeviceLogicalAddress"));
                    // Carries the mode worked out above: "Secondary" when the new primary address
                    // was already in use, and "Primary" otherwise.
                    temporaryConnectionPointTypeDeviceCommandAddress.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceAddressingMode, (temporaryAddressMode ? "Secondary" : "Primary"));
                    temporaryConnectionPointTypeDeviceCommandAddress.UasDevice = UasDevice;

                    // The identifier is stored before dispatch, so it is already in place while
                    // ExecuteFieldDeviceCommand runs. The next set-primary-address send overwrites
                    // it, so only the latest one is kept.
                    _identifierCommandSetPrimaryAddress = temporaryConnectionPointTypeDeviceCommandAddress.CommandIdentifier;

                    // Keeps the requested address text and the chosen mode alongside the
                    // identifier. These values are held past the end of this handler, and they are
                    // set only on this successful path.
                    _temporaryPrimaryAddress = textboxParameterDevicePrimaryAddress.Text;
                    // Uses the same flag as the DeviceAddressingMode parameter, so the stored mode
                    // and the sent mode always agree.
                    _temporaryAddressMode = temporaryAddressMode ? EnergyCounterDevice.AddressModes.Secondary : EnergyCounterDevice.AddressModes.Primary;

                    _callbackMainWindow.ExecuteFieldDeviceCommand(temporaryConnectionPointTypeDeviceCommandAddress);
                    break;
                // Sets the device's logical (secondary) address, built from four separate
                // textboxes.
                case ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceLogicalAddress:
                    // Only two input shapes set this to true: all four fields empty, or all four
                    // fields filled.
                    Boolean goodSecondaryAddress = false;
                    // All four fields empty is accepted. Each one is then padded to zeros of its
                    // width below.
                    if (textboxParameterDeviceSecondaryAddressIdentificationNumber.Text.Length == 0 &&
                        textboxParameterDeviceSecondaryAddressManufacturer.Text.Length == 0 &&
                        textboxParameterDeviceSecondaryAddressVersion.Text.Length == 0 &&
                        textboxParameterDeviceSecondaryAddressType.Text.Length == 0)
                    {
                        goodSecondaryAddress = true;
                    }
                    // All four fields non-empty is accepted. A mixed entry, such as an
                    // identification number with an empty manufacturer, matches neither test and
                    // gets the secondary-address message.
                    if (textboxParameterDeviceSecondaryAddressIdentificationNumber.Text.Length > 0 &&
                        textboxParameterDeviceSecondaryAddressManufacturer.Text.Length > 0 &&
                        textboxParameterDeviceSecondaryAddressVersion.Text.Length > 0 &&
                        textboxParameterDeviceSecondaryAddressType.Text.Length > 0)
                    {
                        goodSecondaryAddress = true;
                    }
                    if (!goodSecondaryAddress)
                    {
                        _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_isGoodSecondaryAddress").ToString());
                        buttonSendCommand.IsEnabled = true;    // Force to enable the button because the comand can't be sended
                        return;
                    }

                    // As in the primary-address case, the shape of the input is checked before
                    // reachability.
                    if (!_isFieldDeviceReachable)
                    {
                        _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_isFieldDeviceReachable").ToString());
                        buttonSendCommand.IsEnabled = true;   // Force to enable the button because the comand can't be sended
                        return;
                    }

                    // Each part is left-padded with '0' to 8, 4, 2 and 2 characters. For example,
                    // "1234", "AB", "1" and "7" give "00001234" + "00AB" + "01" + "07" =
                    // "0000123400AB0107". PadLeft never shortens its input, so a 9-character
                    // identification number makes the whole string 17 characters long.
                    String temporarySecondaryAddress = textboxParameterDeviceSecondaryAddressIdentificationNumber.Text.PadLeft(8, '0') +
                                                       textboxParameterDeviceSecondaryAddressManufacturer.Text.PadLeft(4, '0') +
                                                       textboxParameterDeviceSecondaryAddressVersion.Text.PadLeft(2, '0') +
                                                       textboxParameterDeviceSecondaryAddressType.Text.PadLeft(2, '0');

                    // Pairs this device's current PrimaryAddress with the candidate secondary
                    // address. The command is sent only if no known device already holds that
                    // combination.
                    if (_callbackMainWindow.ExistDeviceAddress(this.PrimaryAddress, temporarySecondaryAddress))
                    {
                        _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_ExistDeviceAddress").ToString());
                        buttonSendCommand.IsEnabled = true;   // Force to enable the button because the comand can't be sended
                        return;
                    }

                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand temporaryConnectionPointTypeDeviceCommandSecondaryAddress = new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand();
                    temporaryConnectionPointTypeDeviceCommandSecondaryAddress.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Command;
                    temporaryConnectionPointTypeDeviceCommandSecondaryAddress.Sender = null;
                    temporaryConnectionPointTypeDeviceCommandSecondaryAddress.TimeStamp = DateTime.Now;

                    temporaryConnectionPointTypeDeviceCommandSecondaryAddress.CommandIdentifier = Guid.NewGuid();
                    temporaryConnectionPointTypeDeviceCommandSecondaryAddress.CommandType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceLogicalAddress;
                    temporaryConnectionPointTypeDeviceCommandSecondaryAddress.CommandParameterCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier, String>();
                    // The composed string is sent, not the four separate fields. Unlike the
                    // primary-address case, no DeviceAddressingMode parameter is added here.
                    temporaryConnectionPointTypeDeviceCommandSecondaryAddress.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceLogicalAddress, temporarySecondaryAddress);
                    temporaryConnectionPointTypeDeviceCommandSecondaryAddress.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode, ((radiobuttonDeviceCommandAddressingModePrimary.IsChecked == true) ? "DevicePhysicalAddress" : "DeviceLogicalAddress"));
                    temporaryConnectionPointTypeDeviceCommandSecondaryAddress.UasDevice = UasDevice;

                    // The identifier and the composed address are kept together in instance
                    // fields, set before dispatch. A later send of this command type replaces
                    // both.
                    _identifierCommandSetSecondaryAddress = temporaryConnectionPointTypeDeviceCommandSecondaryAddress.CommandIdentifier;
                    _temporarySecondaryAddress = temporarySecondaryAddress;

                    _callbackMainWindow.ExecuteFieldDeviceCommand(temporaryConnectionPointTypeDeviceCommandSecondaryAddress);
                    break;
                // Sets the device's baud rate. Only reachability is checked, and the value comes
                // straight from the baud-rate combobox.
                case ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceBaudRate:
                    if (!_isFieldDeviceReachable)
                    {
                        _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_isFieldDeviceReachable").ToString());
                        buttonSendCommand.IsEnabled = true;   // Force to enable the button because the comand can't be sended
                        return;
                    }

                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand temporaryConnectionPointTypeDeviceCommandSetBaudrate = new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand();
                    temporaryConnectionPointTypeDeviceCommandSetBaudrate.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Command;
                    temporaryConnectionPointTypeDeviceCommandSetBaudrate.Sender = null;
                    temporaryConnectionPointTypeDeviceCommandSetBaudrate.TimeStamp = DateTime.Now;

                    temporaryConnectionPointTypeDeviceCommandSetBaudrate.CommandIdentifier = Guid.NewGuid();
                    temporaryConnectionPointTypeDeviceCommandSetBaudrate.CommandType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceBaudRate;
                    temporaryConnectionPointTypeDeviceCommandSetBaudrate.CommandParameterCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier, String>();
                    // The item's Int32 Value is sent as its decimal text. The baud-rate combobox
                    // must have an item selected.
                    temporaryConnectionPointTypeDeviceCommandSetBaudrate.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceBaudRate, ((ComboboxItem)comboboxParameterDeviceBaudrate.SelectedItem).Value.ToString());
                    temporaryConnectionPointTypeDeviceCommandSetBaudrate.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode, ((radiobuttonDeviceCommandAddressingModePrimary.IsChecked == true) ? "DevicePhysicalAddress" : "DeviceLogicalAddress"));
                    temporaryConnectionPointTypeDeviceCommandSetBaudrate.UasDevice = UasDevice;

                    _callbackMainWindow.ExecuteFieldDeviceCommand(temporaryConnectionPointTypeDeviceCommandSetBaudrate);
                    break;
                // Resets the device's energy counter. The parameters depend on the control's
                // DeviceType.
                case ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDeviceEnergyCounter:
                    if (!_isFieldDeviceReachable)
                    {
                        _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_isFieldDeviceReachable").ToString());
                        buttonSendCommand.IsEnabled = true;   // Force to enable the button because the comand can't be sended
                        return;
                    }

                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand temporaryConnectionPointTypeDeviceCommandResetEnergyCounter = new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand();
                    temporaryConnectionPointTypeDeviceCommandResetEnergyCounter.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Command;
                    temporaryConnectionPointTypeDeviceCommandResetEnergyCounter.Sender = null;
                    temporaryConnectionPointTypeDeviceCommandResetEnergyCounter.TimeStamp = DateTime.Now;

                    temporaryConnectionPointTypeDeviceCommandResetEnergyCounter.CommandIdentifier = Guid.NewGuid();
                    temporaryConnectionPointTypeDeviceCommandResetEnergyCounter.CommandType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDeviceEnergyCounter;
                    temporaryConnectionPointTypeDeviceCommandResetEnergyCounter.CommandParameterCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier, String>();
                    // Only Singlephase and Threephase devices get an EnergyTariff parameter from
                    // the tariff combobox. Any other device type is sent just the
                    // CommandAddressingMode parameter.
                    if (DeviceType == EnergyCounterDevice.DeviceTypes.Singlephase || DeviceType == EnergyCounterDevice.DeviceTypes.Threephase)
                    {
                        temporaryConnectionPointTypeDeviceCommandResetEnergyCounter.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyTariff, ((ComboboxItem)comboboxParameterDeviceEnergyTariff.SelectedItem).Value.ToString());
                    }
                    temporaryConnectionPointTypeDeviceCommandResetEnergyCounter.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode, ((radiobuttonDeviceCommandAddressingModePrimary.IsChecked == true) ? "DevicePhysicalAddress" : "DeviceLogicalAddress"));
                    temporaryConnectionPointTypeDeviceCommandResetEnergyCounter.UasDevice = UasDevice;

                    _callbackMainWindow.ExecuteFieldDeviceCommand(temporaryConnectionPointTypeDeviceCommandResetEnergyCounter);
                    break;
                // Resets partial energy counters. This case has the same structure as the start
                // and stop cases that follow, and differs from them only in CommandType.
                case ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDevicePartialEnergyCounters:
                    if (!_isFieldDeviceReachable)
                    {
                        _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_isFieldDeviceReachable").ToString());
                        buttonSendCommand.IsEnabled = true;   // Force to enable the button because the comand can't be sended
                        return;
                    }

                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand temporaryConnectionPointTypeDeviceCommandResetPartialEnergyCounters = new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand();
                    temporaryConnectionPointTypeDeviceCommandResetPartialEnergyCounters.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Command;
                    temporaryConnectionPointTypeDeviceCommandResetPartialEnergyCounters.Sender = null;
                    temporaryConnectionPointTypeDeviceCommandResetPartialEnergyCounters.TimeStamp = DateTime.Now;

                    temporaryConnectionPointTypeDeviceCommandResetPartialEnergyCounters.CommandIdentifier = Guid.NewGuid();
                    temporaryConnectionPointTypeDeviceCommandResetPartialEnergyCounters.CommandType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDevicePartialEnergyCounters;
                    temporaryConnectionPointTypeDeviceCommandResetPartialEnergyCounters.CommandParameterCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier, String>();
                    // For Singlephase and Threephase devices, both the energy type and the counter
                    // selection are sent, and both comboboxes must have an item selected. Other
                    // device types send neither parameter.
                    if (DeviceType == EnergyCounterDevice.DeviceTypes.Singlephase || DeviceType == EnergyCounterDevice.DeviceTypes.Threephase)
                    {
                        temporaryConnectionPointTypeDeviceCommandResetPartialEnergyCounters.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyType, ((ComboboxItem)comboboxParameterDeviceEnergyType.SelectedItem).Value.ToString());
                        temporaryConnectionPointTypeDeviceCommandResetPartialEnergyCounters.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyCounter, ((ComboboxItem)comboboxParameterDeviceEnergyCounter.SelectedItem).Value.ToString());
                    }
                    temporaryConnectionPointTypeDeviceCommandResetPartialEnergyCounters.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode, ((radiobuttonDeviceCommandAddressingModePrimary.IsChecked == true) ? "DevicePhysicalAddress" : "DeviceLogicalAddress"));
                    temporaryConnectionPointTypeDeviceCommandResetPartialEnergyCounters.UasDevice = UasDevice;

                    _callbackMainWindow.ExecuteFieldDeviceCommand(temporaryConnectionPointTypeDeviceCommandResetPartialEnergyCounters);
                    break;
                // Starts partial energy counters, with the same checks and parameter rules as the
                // reset above.
                case ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StartDevicePartialEnergyCounters:
                    if (!_isFieldDeviceReachable)
                    {
                        _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_isFieldDeviceReachable").ToString());
                        buttonSendCommand.IsEnabled = true;   // Force to enable the button because the comand can't be sended
                        return;
                    }

                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand temporaryConnectionPointTypeDeviceCommandStartPartialEnergyCounters = new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand();
                    temporaryConnectionPointTypeDeviceCommandStartPartialEnergyCounters.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Command;
                    temporaryConnectionPointTypeDeviceCommandStartPartialEnergyCounters.Sender = null;
                    temporaryConnectionPointTypeDeviceCommandStartPartialEnergyCounters.TimeStamp = DateTime.Now;

                    temporaryConnectionPointTypeDeviceCommandStartPartialEnergyCounters.CommandIdentifier = Guid.NewGuid();
                    temporaryConnectionPointTypeDeviceCommandStartPartialEnergyCounters.CommandType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StartDevicePartialEnergyCounters;
                    temporaryConnectionPointTypeDeviceCommandStartPartialEnergyCounters.CommandParameterCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier, String>();
                    // The same device-type rule as in the reset case decides whether EnergyType
                    // and EnergyCounter are included.
                    if (DeviceType == EnergyCounterDevice.DeviceTypes.Singlephase || DeviceType == EnergyCounterDevice.DeviceTypes.Threephase)
                    {
                        temporaryConnectionPointTypeDeviceCommandStartPartialEnergyCounters.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyType, ((ComboboxItem)comboboxParameterDeviceEnergyType.SelectedItem).Value.ToString());
                        temporaryConnectionPointTypeDeviceCommandStartPartialEnergyCounters.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyCounter, ((ComboboxItem)comboboxParameterDeviceEnergyCounter.SelectedItem).Value.ToString());
                    }
                    temporaryConnectionPointTypeDeviceCommandStartPartialEnergyCounters.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode, ((radiobuttonDeviceCommandAddressingModePrimary.IsChecked == true) ? "DevicePhysicalAddress" : "DeviceLogicalAddress"));
                    temporaryConnectionPointTypeDeviceCommandStartPartialEnergyCounters.UasDevice = UasDevice;

                    _callbackMainWindow.ExecuteFieldDeviceCommand(temporaryConnectionPointTypeDeviceCommandStartPartialEnergyCounters);
                    break;
                // Stops partial energy counters, again with the same checks and parameter rules as
                // reset and start.
                case ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StopDevicePartialEnergyCounters:
                    if (!_isFieldDeviceReachable)
                    {
                        _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_isFieldDeviceReachable").ToString());
                        buttonSendCommand.IsEnabled = true;   // Force to enable the button because the comand can't be sended
                        return;
                    }

                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand temporaryConnectionPointTypeDeviceCommandStopPartialEnergyCounters = new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand();
                    temporaryConnectionPointTypeDeviceCommandStopPartialEnergyCounters.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Command;
                    temporaryConnectionPointTypeDeviceCommandStopPartialEnergyCounters.Sender = null;
                    temporaryConnectionPointTypeDeviceCommandStopPartialEnergyCounters.TimeStamp = DateTime.Now;

                    temporaryConnectionPointTypeDeviceCommandStopPartialEnergyCounters.CommandIdentifier = Guid.NewGuid();
                    temporaryConnectionPointTypeDeviceCommandStopPartialEnergyCounters.CommandType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StopDevicePartialEnergyCounters;
                    temporaryConnectionPointTypeDeviceCommandStopPartialEnergyCounters.CommandParameterCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier, String>();
                    // As in the reset and start cases, only Singlephase and Threephase devices
                    // carry the energy type and counter parameters.
                    if (DeviceType == EnergyCounterDevice.DeviceTypes.Singlephase || DeviceType == EnergyCounterDevice.DeviceTypes.Threephase)
                    {
                        temporaryConnectionPointTypeDeviceCommandStopPartialEnergyCounters.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyType, ((ComboboxItem)comboboxParameterDeviceEnergyType.SelectedItem).Value.ToString());
                        temporaryConnectionPointTypeDeviceCommandStopPartialEnergyCounters.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.EnergyCounter, ((ComboboxItem)comboboxParameterDeviceEnergyCounter.SelectedItem).Value.ToString());
                    }
                    temporaryConnectionPointTypeDeviceCommandStopPartialEnergyCounters.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode, ((radiobuttonDeviceCommandAddressingModePrimary.IsChecked == true) ? "DevicePhysicalAddress" : "DeviceLogicalAddress"));
                    temporaryConnectionPointTypeDeviceCommandStopPartialEnergyCounters.UasDevice = UasDevice;

                    _callbackMainWindow.ExecuteFieldDeviceCommand(temporaryConnectionPointTypeDeviceCommandStopPartialEnergyCounters);
                    break;
                // Sets what the device publishes. The branch taken depends on the Int32 Value of
                // the selected data-publishing profile item.
                case ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePublishedInformation:
                    Int32 dataPublishingProfile = ((ComboboxItem)comboboxParameterDeviceDataPublishingProfile.SelectedItem).Value;
                    // Both branches build the same kind of command with the same parameter keys.
                    // They differ only in the names given to the eight mask bytes.
                    switch (dataPublishingProfile)
                    {
                        // A profile Value of 11 takes this branch. Every other value goes to the
                        // default branch below.
                        case 11:

                            Byte dif1 = 0;
                            Byte dif2 = 0;
                            Byte dif3 = 0;
                            Byte dif4 = 0;
                            Byte dif5 = 0;
                            Byte dif6 = 0;
                            Byte dif7 = 0;
                            Byte dif8 = 0;
                            // ConvertCheckboxToMask fills all eight bytes through out parameters
                            // from the control's checkbox states. The zero assignments above are
                            // replaced by whatever it writes.
                            ConvertCheckboxToMask(out dif1, out dif2, out dif3, out dif4, out dif5, out dif6, out dif7, out dif8);

                            ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand temporaryConnectionPointTypeDeviceCommandDataPublishingProfile = new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand();
                            temporaryConnectionPointTypeDeviceCommandDataPublishingProfile.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Command;
                            temporaryConnectionPointTypeDeviceCommandDataPublishingProfile.Sender = null;
                            temporaryConnectionPointTypeDeviceCommandDataPublishingProfile.TimeStamp = DateTime.Now;

                            temporaryConnectionPointTypeDeviceCommandDataPublishingProfile.CommandIdentifier = Guid.NewGuid();
                            temporaryConnectionPointTypeDeviceCommandDataPublishingProfile.CommandType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePublishedInformation;
                            temporaryConnectionPointTypeDeviceCommandDataPublishingProfile.CommandParameterCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier, String>();
                            // Each byte becomes two uppercase hex digits, joined by commas in
                            // order dif1 to dif8. For example, bytes 10, 255, 0, 0, 0, 0, 0, 1
                            // give "0A,FF,00,00,00,00,00,01". The result is always 23 characters:
                            // 8 times 2 digits plus 7 commas.
                            temporaryConnectionPointTypeDeviceCommandDataPublishingProfile.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceRequiredPublishInformation, String.Format("{0:X2}", dif1) + "," + String.Format("{0:X2}", dif2) + "," + String.Format("{0:X2}", dif3) + "," + String.Format("{0:X2}", dif4) + "," + String.Format("{0:X2}", dif5) + "," + String.Format("{0:X2}", dif6) + "," + String.Format("{0:X2}", dif7) + "," + String.Format("{0:X2}", dif8));
                            temporaryConnectionPointTypeDeviceCommandDataPublishingProfile.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode, ((radiobuttonDeviceCommandAddressingModePrimary.IsChecked == true) ? "DevicePhysicalAddress" : "DeviceLogicalAddress"));
                            temporaryConnectionPointTypeDeviceCommandDataPublishingProfile.UasDevice = UasDevice;

                            // Both profile branches write the same field. It therefore holds the
                            // identifier of the latest published-information command, whichever
                            // branch sent it.
                            _identifierCommandSetPublishedInformation = temporaryConnectionPointTypeDeviceCommandDataPublishingProfile.CommandIdentifier;

                            _callbackMainWindow.ExecuteFieldDeviceCommand(temporaryConnectionPointTypeDeviceCommandDataPublishingProfile);
                            break;

                        // Every profile Value other than 11 lands here. It calls the same
                        // ConvertCheckboxToMask with the bytes named as four management flags
                        // followed by four publish flags.
                        default:
                            Byte managementFlag1 = 0;
                            Byte managementFlag2 = 0;
                            Byte managementFlag3 = 0;
                            Byte managementFlag4 = 0;
                            Byte publishFlag1 = 0;
                            Byte publishFlag2 = 0;
                            Byte publishFlag3 = 0;
                            Byte publishFlag4 = 0;
                            // The out parameters are given in the same order as in the profile-11
                            // branch. The first four bytes here therefore match dif1 to dif4, and
                            // the last four match dif5 to dif8.
                            ConvertCheckboxToMask(out managementFlag1, out managementFlag2, out managementFlag3, out managementFlag4, out publishFlag1, out publishFlag2, out publishFlag3, out publishFlag4);

                            ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand temporaryConnectionPointTypeDeviceCommandDataPublishingFlag = new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand();
                            temporaryConnectionPointTypeDeviceCommandDataPublishingFlag.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Command;
                            temporaryConnectionPointTypeDeviceCommandDataPublishingFlag.Sender = null;
                            temporaryConnectionPointTypeDeviceCommandDataPublishingFlag.TimeStamp = DateTime.Now;

                            temporaryConnectionPointTypeDeviceCommandDataPublishingFlag.CommandIdentifier = Guid.NewGuid();
                            temporaryConnectionPointTypeDeviceCommandDataPublishingFlag.CommandType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePublishedInformation;
                            temporaryConnectionPointTypeDeviceCommandDataPublishingFlag.CommandParameterCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier, String>();
                            // The string is built exactly as in the profile-11 branch, with eight
                            // comma-separated two-digit hex bytes. As a result, the receiver sees
                            // the same parameter layout whichever branch ran.
                            temporaryConnectionPointTypeDeviceCommandDataPublishingFlag.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.DeviceRequiredPublishInformation, String.Format("{0:X2}", managementFlag1) + "," + String.Format("{0:X2}", managementFlag2) + "," + String.Format("{0:X2}", managementFlag3) + "," + String.Format("{0:X2}", managementFlag4) + "," + String.Format("{0:X2}", publishFlag1) + "," + String.Format("{0:X2}", publishFlag2) + "," + String.Format("{0:X2}", publishFlag3) + "," + String.Format("{0:X2}", publishFlag4));
                            temporaryConnectionPointTypeDeviceCommandDataPublishingFlag.CommandParameterCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceCommand.CommandParameterIdentifier.CommandAddressingMode, ((radiobuttonDeviceCommandAddressingModePrimary.IsChecked == true) ? "DevicePhysicalAddress" : "DeviceLogicalAddress"));
                            temporaryConnectionPointTypeDeviceCommandDataPublishingFlag.UasDevice = UasDevice;

                            // This overwrites the same identifier field as the profile-11 branch,
                            // before the command is dispatched.
                            _identifierCommandSetPublishedInformation = temporaryConnectionPointTypeDeviceCommandDataPublishingFlag.CommandIdentifier;

                            _callbackMainWindow.ExecuteFieldDeviceCommand(temporaryConnectionPointTypeDeviceCommandDataPublishingFlag);
                            break;
                    }
                    // Ends the published-information case once the inner profile switch has sent
                    // its command.
                    break;
            }
        }
    }
}
