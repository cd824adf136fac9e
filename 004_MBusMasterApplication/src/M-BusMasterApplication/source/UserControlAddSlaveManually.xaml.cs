/*
 * Lets the user enter one slave device by hand and hand it to the host window. Key and text-input
 * filters keep the address boxes to decimal or hex digits. The add button is enabled only while
 * the host reports the server as reachable through Start or UpdateServerConnectionStatus. On click
 * the fields are validated, an EnergyCounterDevice with primary addressing is built, passed to the
 * host's AddDevice and saved to the config file, and some fields are cleared. On load, the
 * customer customization section sets the background and fills the manufacturer, version and type
 * fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections;
using System.Globalization;
using System.Configuration;

using NorveTia.ModuleLibrary.ConnectionPoints;

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Interaction logic for UserControlAddSlaveManually.xaml
    /// </summary>
    public partial class UserControlAddSlaveManually : UserControl, IUserControlCommand
    {
        /// <summary>
        /// Last reachability reported by the host; it drives the add button's enabled state.
        /// </summary>
        private bool _isServerReachable;
        /// <summary>
        /// Set once in the constructor; used for error display, duplicate checks and adding the
        /// device.
        /// </summary>
        private IUserControlNotification _callbackMainWindow;

        public void Start(bool isReachable)
        {
            _isServerReachable = isReachable;
            // Dispatcher.Invoke runs the change on the UI thread and waits for it, so the host may
            // call this from another thread.
            this.Dispatcher.Invoke(() =>
            {
                buttonAddDevice.IsEnabled = _isServerReachable;
            });

        }

        public void Stop()
        {
        }

        public void ReloadUserInterfaceResources()
        {
        }

        public void UpdateServerConnectionStatus(bool isReachable)
        {
            _isServerReachable = isReachable;
            this.Dispatcher.Invoke(() =>
            {
                buttonAddDevice.IsEnabled = _isServerReachable;
            });
        }

        /// <summary>
        /// Device data, diagnostics and command replies are ignored by this control.
        /// </summary>
        public void HandleDeviceData(ConnectionPointTypeDeviceData data)
        {
        }

        public void HandleDiagnostic(ConnectionPointTypeDeviceDiagnostic diagnostic)
        {
        }

        public void HandleDeviceCommandReply(ConnectionPointTypeDeviceCommandReply reply)
        {
        }
        public UserControlAddSlaveManually(IUserControlNotification callback)
        {
            InitializeComponent();
            _callbackMainWindow = callback;
            // Manufacturer and type can't be typed into; they get their text only from the
            // customization section at load, and the gray background marks them.
            textboxDeviceSecondaryAddressManufacturer.IsReadOnly = true;
            textboxDeviceSecondaryAddressManufacturer.Background = Brushes.Gray;
            textboxDeviceSecondaryAddressType.IsReadOnly = true;
            textboxDeviceSecondaryAddressType.Background = Brushes.Gray;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyApplicationCustomizationResaleSpecificCustomer();
        }

        #region textbox address

        private void textboxDevicePrimaryAddress_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // WPF text boxes don't raise PreviewTextInput for a space, so the space is blocked
            // here instead.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void textboxDevicePrimaryAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Any input that doesn't parse as a decimal integer is dropped by setting Handled:
                // "7" passes, while "a" or "-" throws FormatException and is rejected.
                int value = int.Parse(e.Text);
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

        private void textboxDeviceSecondaryAddressIdentificationNumber_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Same decimal-only rule; the identification number is padded to 8 digits only
                // when the address is composed.
                int value = int.Parse(e.Text);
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

        private void textboxDeviceSecondaryAddressManufacturer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Parsed as hex, so 0-9, A-F and a-f pass: "F" is accepted, "G" is rejected.
                int value = int.Parse(e.Text, System.Globalization.NumberStyles.HexNumber);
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

        private void textboxDeviceSecondaryAddressVersion_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Same hex-only rule as the manufacturer field; padded to 2 characters later.
                int value = int.Parse(e.Text, System.Globalization.NumberStyles.HexNumber);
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

        private void textboxDeviceSecondaryAddressType_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Same hex-only rule; padded to 2 characters later.
                int value = int.Parse(e.Text, System.Globalization.NumberStyles.HexNumber);
            }
            catch (FormatException)
            {
                e.Handled = true;
            }
        }


        #endregion //end textbox address

        private void buttonAddDevice_Click(object sender, RoutedEventArgs e)
        {
            // Validation has already shown its own error through the host, so a false result only
            // stops here.
            if (!ValidateDeviceInformation()) return;
            EnergyCounterDevice energyCounterDevice = new EnergyCounterDevice();
            energyCounterDevice.Nickname = textboxDeviceNickname.Text;
            // Validation checks the range only when text is present, so an empty field is stored
            // as "253" instead.
            energyCounterDevice.PrimaryAddress = textboxDevicePrimaryAddress.Text == string.Empty ? "253" : textboxDevicePrimaryAddress.Text;
            energyCounterDevice.PrimaryAddressUserFriendly = energyCounterDevice.PrimaryAddress;
            // With each part within its width this gives 16 characters: ID "1234", manufacturer
            // "ABC", version "1", type "2" give "00001234"+"0ABC"+"01"+"02" = "000012340ABC0102".
            // PadLeft never shortens a longer entry.
            energyCounterDevice.SecondaryAddress = textboxDeviceSecondaryAddressIdentificationNumber.Text.PadLeft(8, '0') +
                                                    textboxDeviceSecondaryAddressManufacturer.Text.PadLeft(4, '0') +
                                                    textboxDeviceSecondaryAddressVersion.Text.PadLeft(2, '0') +
                                                    textboxDeviceSecondaryAddressType.Text.PadLeft(2, '0');
            energyCounterDevice.AddressMode = EnergyCounterDevice.AddressModes.Primary;
            // If no radio is checked, DeviceType keeps the enum default, Unknown.
            if (radioSinglePhase.IsChecked == true)
            {
                energyCounterDevice.DeviceType = EnergyCounterDevice.DeviceTypes.Singlephase;
            }
            else if (radioTreePhase.IsChecked == true)
            {
                energyCounterDevice.DeviceType = EnergyCounterDevice.DeviceTypes.Threephase;
            }
            else if (radioEC1M32A.IsChecked == true)
            {
                energyCounterDevice.DeviceType = EnergyCounterDevice.DeviceTypes.EC1M32A;
            }
            energyCounterDevice.DelayDeviceEnquiry = "0";
            // The device is added to the host before it is written to the configuration file.
            _callbackMainWindow.AddDevice(energyCounterDevice);
            ConfigurationHelper.saveAddedDeviceToConfigFile(energyCounterDevice);

            // Manufacturer and type are not cleared, so their customized values carry over to the
            // next entry; version is cleared.
            textboxDeviceNickname.Text = string.Empty;
            textboxDevicePrimaryAddress.Text = string.Empty;
            textboxDeviceSecondaryAddressIdentificationNumber.Text = string.Empty;
            textboxDeviceSecondaryAddressVersion.Text = string.Empty;
        }

        /// <summary>
        /// Apply customization settings specific to the customer to whom the application is customized
        /// </summary>
        private void ApplyApplicationCustomizationResaleSpecificCustomer()
        {
            // When the reseller section is missing, the XAML background stays and the three
            // secondary-address fields keep their XAML text.
            Hashtable config = (Hashtable)ConfigurationManager.GetSection("ClientCustomizationForCustomerReselling");
            if (config == null) return;
            string firstColor = config["WindowsBackgroundColorUserControls"] as string;
            string isGradient = config["WindowsBackgroundGradientUserControls"] as string;
            var borderColor = config["WindowsItemsBorderColor"];
            string isStraight = config["WindowsBackgroundGradientStraight"] as string;
            if (isGradient == "Yes")
            {
                LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush();
                myLinearGradientBrush.StartPoint = new Point(0, 0);
                myLinearGradientBrush.EndPoint = new Point(0, 1);
                Color myGradientStart;
                Color myGradientEnd;
                // The color string goes through ColorConverter, so forms such as "#FF336699" or
                // named colors are accepted.
                myGradientStart = (Color)System.Windows.Media.ColorConverter.ConvertFromString(firstColor);
                if (isStraight == "Yes")
                {
                    myGradientEnd = myGradientStart;
                }
                else
                {
                    myGradientEnd = Colors.White;
                }
                // Stops are placed by offset, not by the order they are added: offset 0 gets the
                // end color, 0.1 the configured color, 1 white. With straight set, the top tenth
                // is solid color fading to white; otherwise it runs white, color at 10 percent,
                // then back to white.
                myLinearGradientBrush.GradientStops.Add(new GradientStop(myGradientEnd, 0.0));
                myLinearGradientBrush.GradientStops.Add(new GradientStop(Colors.White, 1));
                myLinearGradientBrush.GradientStops.Add(new GradientStop(myGradientStart, 0.1));

                gridMain.Background = myLinearGradientBrush;
            }
            else
            {
                SolidColorBrush myHexColorBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(firstColor));
                gridMain.Background = myHexColorBrush;
            }

            // A missing key gives null through the as cast.
            textboxDeviceSecondaryAddressManufacturer.Text = config["MbusSecondaryAddressManufacturer"] as string;
            textboxDeviceSecondaryAddressVersion.Text = config["MbusSecondaryAddressVersion"] as string;
            textboxDeviceSecondaryAddressType.Text = config["MbusSecondaryAddressType"] as string;
        }
        /// <summary>
        /// Checks in order and stops at the first failure, showing a localized message through the
        /// host: the nickname must be non-empty and unused, the primary address must be 0 to 250
        /// when given, all four secondary parts must be filled, and the primary/secondary pair must
        /// be unused.
        /// </summary>
        private bool ValidateDeviceInformation()
        {
            if (textboxDeviceNickname.Text.Length == 0)
            {
                _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlAddSlaveManually_ErrorShow_textboxDeviceNickname").ToString());
                return false;
            }
            if (_callbackMainWindow.ExistDeviceNickname(textboxDeviceNickname.Text))
            {
                _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlAddSlaveManually_ErrorShow_ExistDeviceNickname").ToString());
                return false;
            }
            if (textboxDevicePrimaryAddress.Text.Length > 0)
            {
                try
                {
                    int address = int.Parse(textboxDevicePrimaryAddress.Text);
                    // For example "251" is rejected while "0" and "250" pass; "007" parses to 7.
                    if (address < 0 || address > 250)
                    {
                        _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlAddSlaveManually_ErrorShow_textboxDevicePrimaryAddress").ToString());
                        return false;
                    }
                }
                catch (OverflowException ole)
                {
                    // Input such as "99999999999" overflows int and gets the same message as an
                    // out-of-range value.
                    _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlAddSlaveManually_ErrorShow_textboxDevicePrimaryAddress").ToString());
                    return false;
                }
                catch (FormatException)
                {
                    _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlAddSlaveManually_ErrorShow_textboxDevicePrimaryAddress").ToString());
                    return false;
                }
            }
            bool isGoodSecondaryAddress = false;
            if (textboxDeviceSecondaryAddressIdentificationNumber.Text.Length > 0 &&
                textboxDeviceSecondaryAddressManufacturer.Text.Length > 0 &&
                textboxDeviceSecondaryAddressVersion.Text.Length > 0 &&
                textboxDeviceSecondaryAddressType.Text.Length > 0)
            {
                isGoodSecondaryAddress = true;
            }
            if (!isGoodSecondaryAddress)
            {
                _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlAddSlaveManually_ErrorShow_isGoodSecondaryAddress").ToString());
                return false;
            }

            string secondaryAddress = textboxDeviceSecondaryAddressIdentificationNumber.Text.PadLeft(8, '0') +
                                      textboxDeviceSecondaryAddressManufacturer.Text.PadLeft(4, '0') +
                                      textboxDeviceSecondaryAddressVersion.Text.PadLeft(2, '0') +
                                      textboxDeviceSecondaryAddressType.Text.PadLeft(2, '0');

            // The raw primary text is checked, so an empty field is compared as empty, not as the
            // "253" stored later.
            if (_callbackMainWindow.ExistDeviceAddress(textboxDevicePrimaryAddress.Text, secondaryAddress))
            {
                _callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlAddSlaveManually_ErrorShow_ExistDeviceAddress").ToString());
                return false;
            }
            return true;
        }
    }
}
