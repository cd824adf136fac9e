/*
 * Processes replies to commands sent from this energy-counter control and checks what the user
 * types or selects for the next command. HandleDeviceCommandReply compares the reply's
 * CommandIdentifier with the identifiers kept for earlier commands. On an address reply it copies
 * the _temporary values into the address properties, refreshes the labels and text boxes, and
 * passes the new values to the main window through _callbackMainWindow. It then shows a message
 * for the execution state, waits 1.5 seconds and enables the send button again. Keyboard handlers
 * reject spaces and non-digit characters, and the selection handlers show the parameter panels for
 * the chosen command and keep the energy type and energy counter choices consistent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;

using System.Threading;
using System.Windows.Threading;

using log4net;
using NorveTia.ModuleLibrary;
using NorveTia.ModuleLibrary.ConnectionPoints;


namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Interaction logic for UserControlEnergyCounter.xaml
    /// </summary>
    public partial class UserControlEnergyCounter : UserControl, IUserControlCommand
    {
        /// <summary>
        /// Stored as a byte, so it must stay within 0 to 255; this file only initialises it.
        /// </summary>
        private byte   _primaryAddressSelectSecondaryAddress = 253;

        /// <summary>
        /// Initializes a new instance of the UserControlEnergyCounter class.
        /// </summary>
        public UserControlEnergyCounter(IUserControlNotification callback)
        {
            InitializeComponent();

            _callbackMainWindow = callback;

            // The collection and the name-to-position map start empty and are always cleared
            // together, so every stored position refers to a row that still exists.
            _observableCollectionFieldDeviceData = new ViewModelCollectionFieldDeviceData();
            _mapListPositionObservableFieldDeviceData = new Dictionary<string,int>();

            _isFieldDeviceConnectionStatusVisible = false;

            // The list is bound to this instance, so the Clear calls in the reply handler empty
            // the displayed list directly, with no rebinding.
            listFieldDeviceData.DataContext = _observableCollectionFieldDeviceData;

            InitializeAvailableDeviceEnquiryPeriods();
        }

        /// <summary>
        /// Every Dispatcher.Invoke in the reply handler runs inside this lock, so concurrent
        /// replies queue their UI updates one at a time. Invoke is synchronous, so the lock stays
        /// held until the UI thread has finished the delegate.
        /// </summary>
        private object _lockDispatcher = new Object();

        public void HandleDiagnostic(ConnectionPointTypeDeviceDiagnostic diagnostic)
        {
        }

        /// <summary>
        /// The three identifier checks are separate ifs rather than an else chain. Every reply,
        /// known or not, still reaches the message box and the send-button step at the end. UI work
        /// goes through Dispatcher.Invoke, so a thread other than the control's owner can call this
        /// method.
        /// </summary>
        public void HandleDeviceCommandReply(ConnectionPointTypeDeviceCommandReply reply)
        {
            // A published-information reply invalidates the current data rows, so the rows and
            // their position map are emptied in the same UI call.
            if (reply.CommandIdentifier == _identifierCommandSetPublishedInformation)
            {
                lock (_lockDispatcher)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        _observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Clear();
                        _mapListPositionObservableFieldDeviceData.Clear();
                    }));
                }
            }
            if (reply.CommandIdentifier == _identifierCommandSetPrimaryAddress)
            {
                // The rename only happens when exactly two devices share the new address. If this
                // device and one other in secondary mode both use address 5, the other device
                // (different Nickname) is switched to primary mode. With one or three matches
                // nothing is changed.
                List<EnergyCounterDevice> listDevices = _callbackMainWindow.GetDevicesByAddress(PrimaryAddress);
                if (listDevices.Count == 2)
                { 
                    foreach (EnergyCounterDevice device in listDevices)
                    {
                        if ((device.Nickname != Nickname) &&
                             (device.AddressMode == EnergyCounterDevice.AddressModes.Secondary))
                        {
                            _callbackMainWindow.SetDeviceAddressingMode(device, EnergyCounterDevice.AddressModes.Primary);
                        }
                    }
                }
                // The pending values are committed whatever CommandState the reply carries,
                // including Refused or Unsupported.
                PrimaryAddress = _temporaryPrimaryAddress;
                AddressMode = _temporaryAddressMode;

                lock (_lockDispatcher)
                { 
                    Dispatcher.Invoke(new Action(() =>
                    {                         
                        labelDevicePrimaryAddressValue.Content = PrimaryAddress;
                        // Only primary mode updates the radio button and enables the mode panel. A
                        // secondary result leaves both as they were.
                        if (AddressMode == EnergyCounterDevice.AddressModes.Primary)
                        {
                            radiobuttonDeviceCommandAddressingModePrimary.IsChecked = true;
                            stackDeviceCommandAddressingMode.IsEnabled = true;
                        }
                    }));
                }
                // The main window is told only after the labels are refreshed, using the committed
                // PrimaryAddress and AddressMode.
                _callbackMainWindow.UpdateDevicePrimaryAddress(UasDevice, PrimaryAddress);
                _callbackMainWindow.UpdateDeviceAddressingMode(UasDevice, AddressMode);
            }
            if (reply.CommandIdentifier == _identifierCommandSetSecondaryAddress)
            {
                // The secondary address is committed before the UI is updated, and the substrings
                // below are taken from this committed value.
                SecondaryAddress = _temporarySecondaryAddress;

                lock (_lockDispatcher)
                { 
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // A non-empty value must have at least 16 characters: 8 for
                        // identification, then 4, 2 and 2. For example, "1234567801A20104" splits
                        // into "12345678", "01A2", "01" and "04". A shorter non-empty value makes
                        // Substring throw inside the Invoke.
                        if (SecondaryAddress.ToString().Length > 0)
                        { 
                            labelDeviceSecondaryAddressIdentificationNumberValue.Content = SecondaryAddress.ToString().Substring(0, 8);
                            textboxParameterDeviceSecondaryAddressIdentificationNumber.Text = SecondaryAddress.ToString().Substring(0, 8);
                            labelDeviceSecondaryAddressManufacturerValue.Content = SecondaryAddress.ToString().Substring(8, 4);
                            textboxParameterDeviceSecondaryAddressManufacturer.Text = SecondaryAddress.ToString().Substring(8, 4);
                            labelDeviceSecondaryAddressVersionValue.Content = SecondaryAddress.ToString().Substring(12, 2);
                            textboxParameterDeviceSecondaryAddressVersion.Text = SecondaryAddress.ToString().Substring(12, 2);
                            labelDeviceSecondaryAddressTypeValue.Content = SecondaryAddress.ToString().Substring(14, 2);
                            textboxParameterDeviceSecondaryAddressType.Text = SecondaryAddress.ToString().Substring(14, 2);
                        }
                    }));
                }
                // As with the primary address, the main window is updated after the text fields
                // have been filled.
                _callbackMainWindow.UpdateDeviceSecondaryAddress(UasDevice, SecondaryAddress);
            }
            // Executed shows an information icon, while Refused and Unsupported show a warning.
            // Any other state shows no message. MessageBox.Show blocks until closed, so the lock
            // is held for as long as the box stays open.
            lock (_lockDispatcher)
            { 
                Dispatcher.Invoke(new Action(() =>
                {
                    if (reply.CommandState == ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Executed)
                    { 
                        MessageBox.Show(Application.Current.MainWindow,
                                        FindResource("Globalization_UserControlEnergyCounter_MessageBoxCommandResult_Executed").ToString(),
                                        FindResource("Globalization_UserControlEnergyCounter_MessageBoxCommandResult_Caption").ToString(),
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information);                      
                    }
                    if (reply.CommandState == ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Refused)
                    {
                        MessageBox.Show(Application.Current.MainWindow,
                                        FindResource("Globalization_UserControlEnergyCounter_MessageBoxCommandResult_Refused").ToString(),
                                        FindResource("Globalization_UserControlEnergyCounter_MessageBoxCommandResult_Caption").ToString(),
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
                    }
                    if (reply.CommandState == ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Unsupported)
                    {
                        MessageBox.Show(Application.Current.MainWindow,
                                        FindResource("Globalization_UserControlEnergyCounter_MessageBoxCommandResult_Unsupported").ToString(),
                                        FindResource("Globalization_UserControlEnergyCounter_MessageBoxCommandResult_Caption").ToString(),
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
                    }
                }));
            }
            // The calling thread is paused for 1.5 seconds after the message box is closed and
            // before sending is allowed again.
            Thread.Sleep(1500);
            // This uses the application dispatcher outside the lock. Any exception from setting
            // IsEnabled is caught and discarded, so the handler still returns normally.
            Application.Current.Dispatcher.Invoke(new Action(() =>                                                  
            { 
                try
                { 
                    buttonSendCommand.IsEnabled = true;
                }
                catch
                {
                }
            }), null); 
        }

        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is re-added to the
        /// visual tree, so the customization may be applied repeatedly.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyApplicationCustomizationResaleSpecificCustomer();
        }

        /// <summary>
        /// A WPF TextBox does not raise PreviewTextInput for the space key, so spaces must be
        /// blocked here instead of in the text check.
        /// </summary>
        private void textboxDevicePrimaryAddress_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A typed character is accepted only if Int32.Parse reads it as a decimal integer. "7"
        /// passes, while "a" or "-" throws FormatException and is marked handled, so it never
        /// reaches the text box. Pasted text does not raise this event.
        /// </summary>
        private void textboxDevicePrimaryAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try 
            {
                int intText = Int32.Parse(e.Text);              
            } 
            catch (FormatException) 
            {
                e.Handled = true;
            }
        }

        private void textboxDeviceSecondaryAddressIdentificationNumber_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Uses the same decimal-only rule as the primary address, so the identification number
        /// takes digits 0 to 9 only.
        /// </summary>
        private void textboxDeviceSecondaryAddressIdentificationNumber_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try 
            {
                int intText = Int32.Parse(e.Text);              
            } 
            catch (FormatException) 
            {
                e.Handled = true;
            }
        }

        private void textboxDeviceSecondaryAddressManufacturer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// With NumberStyles.HexNumber, "A" or "f" parses and is accepted, while "g" fails and is
        /// dropped. The manufacturer field therefore takes hexadecimal characters.
        /// </summary>
        private void textboxDeviceSecondaryAddressManufacturer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try 
            {
                int intText = Int32.Parse(e.Text, NumberStyles.HexNumber);              
            } 
            catch (FormatException) 
            {
                e.Handled = true;
            }
        }

        private void textboxDeviceSecondaryAddressVersion_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The version field follows the same hexadecimal rule as the manufacturer field.
        /// </summary>
        private void textboxDeviceSecondaryAddressVersion_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try 
            {
                int intText = Int32.Parse(e.Text, NumberStyles.HexNumber);              
            } 
            catch (FormatException) 
            {
                e.Handled = true;
            }
        }

        private void textboxDeviceSecondaryAddressType_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The type field follows the same hexadecimal rule, so it takes 0 to 9 and A to F in
        /// either case.
        /// </summary>
        private void textboxDeviceSecondaryAddressType_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                int intText = Int32.Parse(e.Text, NumberStyles.HexNumber);
            }
            catch (FormatException)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// All eleven parameter panels are hidden first, so a panel shown for an earlier command
        /// never stays visible under a new one.
        /// </summary>
        private void comboboxDeviceCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            stackDeviceCommandParameterDevicePrimaryAddress.Visibility                 = Visibility.Hidden;
            stackDeviceCommandParameterDeviceSecondaryAddressIdentificationNumber.Visibility  = Visibility.Hidden;
            stackDeviceCommandParameterDeviceSecondaryAddressManufacturer.Visibility = Visibility.Hidden;
            stackDeviceCommandParameterDeviceSecondaryAddressType.Visibility          = Visibility.Hidden;
            stackDeviceCommandParameterDeviceSecondaryAddressVersion.Visibility       = Visibility.Hidden;
            stackDeviceCommandParameterEnergyCounter.Visibility                       = Visibility.Hidden;
            stackDeviceCommandParameterEnergyProfile.Visibility                     = Visibility.Hidden;
            stackDeviceCommandParameterEnergyTariff.Visibility                        = Visibility.Hidden;
            stackDeviceCommandParameterEnergyType.Visibility                          = Visibility.Hidden;
            stackDeviceCommandParameterBaudrate.Visibility                            = Visibility.Hidden;
            stackDeviceCommandParameterEnergyProfileCustomization.Visibility          = Visibility.Hidden;

            // Cannot use Value method: selection may be set after having loaded device data and Value member doesn't exist anymore from this user interface event
            if (comboboxDeviceCommandType.SelectedItem == null)
            {
                return;
            }
            // Value is cast straight to the command enum, so every item in this combobox must
            // carry a CommandTypeIdentifier. A command not listed in the switch ends with every
            // panel hidden.
            ConnectionPointTypeDeviceCommand.CommandTypeIdentifier? commandType = (ConnectionPointTypeDeviceCommand.CommandTypeIdentifier)((ComboboxItem)comboboxDeviceCommandType.SelectedItem).Value;
            switch (commandType)
            {
                case ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePhysicalAddress:
                    stackDeviceCommandParameterDevicePrimaryAddress.Visibility = Visibility.Visible;
                    break;
                case ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceLogicalAddress:
                    stackDeviceCommandParameterDeviceSecondaryAddressIdentificationNumber.Visibility = Visibility.Visible;
                    stackDeviceCommandParameterDeviceSecondaryAddressManufacturer.Visibility = Visibility.Visible;
                    stackDeviceCommandParameterDeviceSecondaryAddressVersion.Visibility = Visibility.Visible;
                    stackDeviceCommandParameterDeviceSecondaryAddressType.Visibility = Visibility.Visible;
                    // For a secondary address only the identification number stays editable, and
                    // the other three boxes are grayed out. No other case sets them back to
                    // editable.
                    textboxParameterDeviceSecondaryAddressManufacturer.IsReadOnly = true;
                    textboxParameterDeviceSecondaryAddressManufacturer.Background = Brushes.Gray;
                    textboxParameterDeviceSecondaryAddressVersion.IsReadOnly = true;
                    textboxParameterDeviceSecondaryAddressVersion.Background = Brushes.Gray;
                    textboxParameterDeviceSecondaryAddressType.IsReadOnly = true;
                    textboxParameterDeviceSecondaryAddressType.Background = Brushes.Gray;
                    break;
                case ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceBaudRate:
                    stackDeviceCommandParameterBaudrate.Visibility = Visibility.Visible;
                    break;
                // The tariff panel appears only for single-phase and three-phase devices. For any
                // other device type this command shows no parameters.
                case ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDeviceEnergyCounter:
                    if ((DeviceType == EnergyCounterDevice.DeviceTypes.Singlephase) ||
                        (DeviceType == EnergyCounterDevice.DeviceTypes.Threephase))
                    { 
                       stackDeviceCommandParameterEnergyTariff.Visibility = Visibility.Visible;
                    }
                    break;               
                // The three partial-counter commands share the same rule: the counter and energy
                // type panels appear only for single-phase or three-phase devices.
                case ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDevicePartialEnergyCounters:
                    if ((DeviceType == EnergyCounterDevice.DeviceTypes.Singlephase) || 
                        (DeviceType == EnergyCounterDevice.DeviceTypes.Threephase))
                    { 
                        stackDeviceCommandParameterEnergyCounter.Visibility = Visibility.Visible;
                        stackDeviceCommandParameterEnergyType.Visibility = Visibility.Visible;
                    }
                    break;
                case ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StartDevicePartialEnergyCounters:
                    if ((DeviceType == EnergyCounterDevice.DeviceTypes.Singlephase) ||
                        (DeviceType == EnergyCounterDevice.DeviceTypes.Threephase))
                    { 
                        stackDeviceCommandParameterEnergyCounter.Visibility = Visibility.Visible;
                        stackDeviceCommandParameterEnergyType.Visibility = Visibility.Visible;
                    }
                    break;
                case ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StopDevicePartialEnergyCounters:
                    if ((DeviceType == EnergyCounterDevice.DeviceTypes.Singlephase) ||
                        (DeviceType == EnergyCounterDevice.DeviceTypes.Threephase))
                    {
                        stackDeviceCommandParameterEnergyCounter.Visibility = Visibility.Visible;
                        stackDeviceCommandParameterEnergyType.Visibility = Visibility.Visible;
                    }
                    break;
                // Published information is the only command that shows two profile panels
                // together.
                case ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePublishedInformation:
                    stackDeviceCommandParameterEnergyProfile.Visibility = Visibility.Visible;
                    stackDeviceCommandParameterEnergyProfileCustomization.Visibility = Visibility.Visible;										   
                    break;
            }
         }

        /// <summary>
        /// This works only for the three partial-counter commands. Choosing All moves the counter
        /// combobox to its last item, and leaving All moves it back to its first item. Setting
        /// SelectedIndex here raises the counter handler below, which may set this combobox in
        /// turn. WPF raises a new event only when the index actually changes.
        /// </summary>
        private void comboboxParameterDeviceEnergyType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {           
            if (comboboxParameterDeviceEnergyType.SelectedItem == null)
            {
                return;
            }
            if (comboboxDeviceCommandType.SelectedItem != null)
            {
                // Both Values are cast without a type check, so the items in each combobox must
                // hold the matching enum.
                ConnectionPointTypeDeviceCommand.CommandTypeIdentifier? commandType = (ConnectionPointTypeDeviceCommand.CommandTypeIdentifier)((ComboboxItem)comboboxDeviceCommandType.SelectedItem).Value;
                ConnectionPointTypeDeviceCommand.EnergyTypes? energyType = (ConnectionPointTypeDeviceCommand.EnergyTypes)((ComboboxItem)comboboxParameterDeviceEnergyType.SelectedItem).Value;
                if ((commandType == ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDevicePartialEnergyCounters) ||
                    (commandType == ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StartDevicePartialEnergyCounters) ||
                    (commandType == ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StopDevicePartialEnergyCounters))
                {
                    if (energyType == ConnectionPointTypeDeviceCommand.EnergyTypes.All)
                    {
                        comboboxParameterDeviceEnergyCounter.SelectedIndex = comboboxParameterDeviceEnergyCounter.Items.Count - 1;                                  
                    }
                    else 
                    {
                        // A first selection has no removed item, so the counter is only reset when
                        // the user moves from one item to another and the previous one was All.
                        if (e.RemovedItems.Count == 1)
                        {
                            ConnectionPointTypeDeviceCommand.EnergyTypes? energyTypeRemoved = (ConnectionPointTypeDeviceCommand.EnergyTypes)((ComboboxItem)e.RemovedItems[0]).Value;
                            if (energyTypeRemoved == ConnectionPointTypeDeviceCommand.EnergyTypes.All)
                            {
                                comboboxParameterDeviceEnergyCounter.SelectedIndex = 0;
                            }
                        }
                    }                 
                }
            }
        }

        /// <summary>
        /// This mirrors the energy type handler. Choosing All for the counter selects the last
        /// energy type, and leaving All selects the first energy type.
        /// </summary>
        private void comboboxParameterDeviceEnergyCounter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboboxParameterDeviceEnergyCounter.SelectedItem == null)
            {
                return;
            }
            if (comboboxDeviceCommandType.SelectedItem != null)
            { 
                ConnectionPointTypeDeviceCommand.CommandTypeIdentifier commandType =        (ConnectionPointTypeDeviceCommand.CommandTypeIdentifier)((ComboboxItem)comboboxDeviceCommandType.SelectedItem).Value;
                ConnectionPointTypeDeviceCommand.EnergyCounterTypes    energyCounterType = (ConnectionPointTypeDeviceCommand.EnergyCounterTypes)   ((ComboboxItem)comboboxParameterDeviceEnergyCounter.SelectedItem).Value;
                if ((commandType == ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDevicePartialEnergyCounters) ||
                    (commandType == ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StartDevicePartialEnergyCounters) ||
                    (commandType == ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StopDevicePartialEnergyCounters))
                {
                    if (energyCounterType == ConnectionPointTypeDeviceCommand.EnergyCounterTypes.All)
                    {
                        comboboxParameterDeviceEnergyType.SelectedIndex = comboboxParameterDeviceEnergyType.Items.Count - 1;
                    }
                    else 
                    {
                        // The reset to index 0 only happens on a change away from All, and never
                        // on an initial selection.
                        if (e.RemovedItems.Count == 1)
                        {
                            ConnectionPointTypeDeviceCommand.EnergyCounterTypes energyCounterTypeRemoved = (ConnectionPointTypeDeviceCommand.EnergyCounterTypes)((ComboboxItem)e.RemovedItems[0]).Value;
                            if (energyCounterTypeRemoved == ConnectionPointTypeDeviceCommand.EnergyCounterTypes.All)
                            {
                                comboboxParameterDeviceEnergyType.SelectedIndex = 0;
                            }
                        }
                    }  
                }   
            }             
        }

        /// <summary>
        /// This handler only returns when the selection is cleared. Choosing a tariff does not
        /// change any other control here.
        /// </summary>
        private void comboboxParameterDeviceEnergyTariff_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboboxParameterDeviceEnergyTariff.SelectedItem == null)
            {
                return;
            }
        }

        /// <summary>
        /// Like the tariff handler, this handler has no effect beyond its null check.
        /// </summary>
        private void comboboxParameterDeviceBaudrate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboboxParameterDeviceBaudrate.SelectedItem == null)
            {
                return;
            }
        }      
    }
}
