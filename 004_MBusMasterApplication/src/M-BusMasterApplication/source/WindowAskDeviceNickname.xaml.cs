/*
 * Dialog that asks for a device nickname and a device type, exposed through the Nickname and
 * DeviceType properties that read and write the text box and three radio buttons. The set button
 * is enabled only while the nickname is non-empty, and it just closes the window, so callers read
 * the properties after the dialog closes. On load, the background is taken from the reseller
 * customization section.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Configuration;
using System.Collections;

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Logica di interazione per WindowAskDeviceNickname.xaml
    /// </summary>
    public partial class WindowAskDeviceNickname : Window
    {
        public WindowAskDeviceNickname()
        {
            InitializeComponent();
            // Starts disabled; setting Nickname to non-empty text before showing goes through the
            // text-changed handler and enables it.
            buttonSet.IsEnabled = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyApplicationCustomizationResaleSpecificCustomer();
        }

        public string Nickname
        {
            get
            {
                return textboxDeviceNickname.Text;
            }
            set
            {
                textboxDeviceNickname.Text = value;
            }
        }

        public EnergyCounterDevice.DeviceTypes DeviceType
        {
            get
            {
                if (radioSinglePhase.IsChecked == true)
                {
                    return EnergyCounterDevice.DeviceTypes.Singlephase;
                }
                if (radioTreePhase.IsChecked == true)
                {
                    return EnergyCounterDevice.DeviceTypes.Threephase;
                }
                if (radioEC1M32A.IsChecked == true)
                {
                    return EnergyCounterDevice.DeviceTypes.EC1M32A;
                }
                // When none of the three radios is checked, the type reads as Unknown.
                return EnergyCounterDevice.DeviceTypes.Unknown;
            }
            set
            {
                // Only ever checks a radio: Unknown checks none and leaves the current selection
                // as it was.
                if (value == EnergyCounterDevice.DeviceTypes.Singlephase)
                {
                    radioSinglePhase.IsChecked = true;
                }
                if (value == EnergyCounterDevice.DeviceTypes.Threephase)
                {
                    radioTreePhase.IsChecked = true;
                }
                if (value == EnergyCounterDevice.DeviceTypes.EC1M32A)
                {
                    radioEC1M32A.IsChecked = true;
                }
            }
        }

        private void buttonSet_Click(object sender, RoutedEventArgs e)
        {
            // No DialogResult is set, so ShowDialog returns false here just as it does when the
            // window is closed another way.
            this.Close();
        }

        private void textboxDeviceNickname_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reset first, so clearing the text disables the button again.
            buttonSet.IsEnabled = false;
            if (textboxDeviceNickname.Text.Length > 0)
            {
                buttonSet.IsEnabled = true;
            }
        }

        /// <summary>
        /// Apply customization settings specific to the customer to whom the application is customized
        /// </summary>
        private void ApplyApplicationCustomizationResaleSpecificCustomer()
        {
            // Uses the window-level keys WindowsBackgroundColor and WindowsBackgroundGradient
            // rather than the user-control keys; the straight flag key is the same one the user
            // control reads.
            Hashtable config = (Hashtable)ConfigurationManager.GetSection("ClientCustomizationForCustomerReselling");
            if (config == null) return;
            string firstColor = config["WindowsBackgroundColor"] as string;
            string isGradient = config["WindowsBackgroundGradient"] as string;
            string isStraight = config["WindowsBackgroundGradientStraight"] as string;
            if (isGradient == "Yes")
            {
                LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush();
                myLinearGradientBrush.StartPoint = new Point(0, 0);
                myLinearGradientBrush.EndPoint = new Point(0, 1);
                Color myGradientStart;
                Color myGradientEnd;
                myGradientStart = (Color)System.Windows.Media.ColorConverter.ConvertFromString(firstColor);
                if (isStraight == "Yes")
                {
                    myGradientEnd = myGradientStart;
                }
                else
                {
                    myGradientEnd = Colors.White;
                }
                // Same layout as the user control: offset 0 end color, 0.1 configured color, 1
                // white, so straight gives a solid top tenth fading to white.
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
        }
    }
}
