/*
 * Lets the user choose a serial port and baud rate and hands the chosen pair to the main window.
 * Construction fills the port list from the system and the baud list from a fixed set, preselects
 * both from app settings, and records the result as the applied pair. Both selection handlers
 * compare the combos against that pair and show the Apply button only when they differ, enabling
 * it only while the server is reachable. Apply commits the pair and calls back through
 * IUserControlNotification. The Loaded event applies background colours from a configuration
 * section, and the device-data handlers ignore their input.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NorveTia.UtilityLibrary;
using NorveTia.ModuleLibrary.ConnectionPoints;
using log4net;

using NorveTia.DedaloClient;

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Logica di interazione per UserControlApplicationSetup.xaml
    /// </summary>
    public partial class UserControlApplicationSetup : UserControl, IUserControlCommand
    {
        /// <summary>
        /// Set by Start and UpdateServerConnectionStatus and read by every path that shows the
        /// Apply button, so the button's enabled state reflects the most recent report.
        /// </summary>
        private bool _isServerReachable;
        /// <summary>
        /// Receives the committed port and baud rate from buttonApply_Click.
        /// </summary>
        private IUserControlNotification _callbackMainWindow;

        /// <summary>
        /// Resets the baseline to the last applied values and puts the combos back on them,
        /// discarding any unapplied selection. The port combo is only set when it has entries. The
        /// button is hidden afterwards, whatever the selection handlers did while the combos
        /// changed.
        /// </summary>
        public void Start(bool isReachable)
        {
            _isServerReachable = isReachable;

            PreviuosSelectedSerialPortName = SelectedSerialPortName;
            PreviousSelectedSerialPortBaudrate = SelectedSerialPortBaudrate;

            if (comboBoxSerialPort.Items.Count > 0)
            {
                comboBoxSerialPort.SelectedItem = SelectedSerialPortName;
            }
            comboBoxSerialPortBaudrate.SelectedItem = SelectedSerialPortBaudrate;

            buttonApply.Visibility = Visibility.Hidden;

            return;
        }

        public void Stop()
        {
        }

        public void ReloadUserInterfaceResources()
        {
        }

        /// <summary>
        /// May be called off the UI thread, so the update is marshalled synchronously through the
        /// Dispatcher. A hidden button keeps its old enabled state; the selection handlers set it
        /// again whenever they show the button.
        /// </summary>
        public void UpdateServerConnectionStatus(bool isReachable)
        {
            _isServerReachable = isReachable;

            Dispatcher.Invoke(() =>
            {
                if (buttonApply.IsVisible)
                {
                    buttonApply.IsEnabled = _isServerReachable;
                }
            });
        }

        /// <summary>
        /// The device data, diagnostic and command reply handlers are required by
        /// IUserControlCommand and intentionally do nothing.
        /// </summary>
        public void HandleDeviceData(ConnectionPointTypeDeviceData data)
        {
            return;
        }

        public void HandleDiagnostic(ConnectionPointTypeDeviceDiagnostic diagnostic)
        {
            return;
        }

        public void HandleDeviceCommandReply(ConnectionPointTypeDeviceCommandReply reply)
        {
            return;
        }

        /// <summary>
        /// The last committed port name, initially the one preselected from app settings, and null
        /// if nothing was selected.
        /// </summary>
        public string SelectedSerialPortName
        {
            get;
            set;
        }

        public string SelectedSerialPortBaudrate
        {
            get;
            set;
        }

        /// <summary>
        /// The baseline both selection handlers compare against; Start and buttonApply_Click
        /// overwrite it with the committed values.
        /// </summary>
        public string PreviuosSelectedSerialPortName
        {
            get;
            set;
        }

        public string PreviousSelectedSerialPortBaudrate
        {
            get;
            set;
        }

        /// <summary>
        /// Order matters: InitializeComponent creates the combos, InitializeUserInterface fills
        /// them and preselects from settings, and only then are the selections read back as both
        /// current and baseline. A setting that leaves a combo with no selection leaves the
        /// matching pair null.
        /// </summary>
        public UserControlApplicationSetup(IUserControlNotification callback)
        {
            InitializeComponent();

            _callbackMainWindow = callback;

            InitializeUserInterface();

            if (comboBoxSerialPort.SelectedItem != null)
            {
                SelectedSerialPortName = comboBoxSerialPort.SelectedItem.ToString();

                PreviuosSelectedSerialPortName = SelectedSerialPortName;
            }

            if (comboBoxSerialPortBaudrate.SelectedItem != null)
            {
                SelectedSerialPortBaudrate = comboBoxSerialPortBaudrate.SelectedItem.ToString();

                PreviousSelectedSerialPortBaudrate = SelectedSerialPortBaudrate;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyApplicationCustomizationResaleSpecificCustomer();
        }

        /// <summary>
        /// Shows Apply whenever either combo or either baseline is empty, or the selection differs
        /// from the baseline. Otherwise it hides it. For example, with baseline COM3/9600, choosing
        /// COM4 shows the button and choosing COM3 again hides it.
        /// </summary>
        private void comboBoxSerialPort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if ((comboBoxSerialPort.SelectedItem == null) ||
                (comboBoxSerialPortBaudrate.SelectedItem == null) ||
                (PreviuosSelectedSerialPortName == null) || 
                (PreviousSelectedSerialPortBaudrate == null))
            {
                buttonApply.Visibility = Visibility.Visible;
                buttonApply.IsEnabled = _isServerReachable;
                return;
            }

            if ((comboBoxSerialPort.SelectedItem.ToString() != PreviuosSelectedSerialPortName) ||
                (comboBoxSerialPortBaudrate.SelectedItem.ToString() != PreviousSelectedSerialPortBaudrate))
            {
                buttonApply.Visibility = Visibility.Visible;
                buttonApply.IsEnabled = _isServerReachable;
                return;
            }

            buttonApply.Visibility = Visibility.Hidden;

            return;
        }

        /// <summary>
        /// Same comparison as the port handler, so changing either combo gives the same result.
        /// </summary>
        private void comboBoxSerialPortBaudrate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((comboBoxSerialPort.SelectedItem == null) ||
                (comboBoxSerialPortBaudrate.SelectedItem == null) ||
                (PreviuosSelectedSerialPortName == null) ||
                (PreviousSelectedSerialPortBaudrate == null))
            {
                buttonApply.Visibility = Visibility.Visible;
                buttonApply.IsEnabled = _isServerReachable;
                return;
            }

            if ((comboBoxSerialPort.SelectedItem.ToString() != PreviuosSelectedSerialPortName) ||
                (comboBoxSerialPortBaudrate.SelectedItem.ToString() != PreviousSelectedSerialPortBaudrate))
            {
                buttonApply.Visibility = Visibility.Visible;
                buttonApply.IsEnabled = _isServerReachable;
                return;
            }

            buttonApply.Visibility = Visibility.Hidden;

            return;
        }

        /// <summary>
        /// Does nothing unless both combos have a selection. Otherwise it updates the baseline
        /// before calling back, so later selection changes compare against the newly applied pair.
        /// </summary>
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            if ((comboBoxSerialPort.SelectedItem == null) ||
                (comboBoxSerialPortBaudrate.SelectedItem == null))
            {
                return;
            }

            SelectedSerialPortName = comboBoxSerialPort.SelectedItem.ToString();
            SelectedSerialPortBaudrate = comboBoxSerialPortBaudrate.SelectedItem.ToString();

            PreviuosSelectedSerialPortName = SelectedSerialPortName;
            PreviousSelectedSerialPortBaudrate = SelectedSerialPortBaudrate;

            _callbackMainWindow.SetupSerialPort(SelectedSerialPortName, SelectedSerialPortBaudrate);

            buttonApply.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// A missing section returns early and keeps the XAML backgrounds. Gradient mode needs the
        /// exact value "Yes". A missing or unparseable colour string makes ColorConverter throw.
        /// </summary>
        private void ApplyApplicationCustomizationResaleSpecificCustomer()
        {
            Hashtable hashTableCustomization = (Hashtable)System.Configuration.ConfigurationManager.GetSection("ClientCustomizationForCustomerReselling");
            if (hashTableCustomization == null)
            {
                return;
            }

            string windowsBackgroundColorUserControls = hashTableCustomization["WindowsBackgroundColorUserControls"] as string;
            string windowsBackgroundGradientUserControls = hashTableCustomization["WindowsBackgroundGradientUserControls"] as string;
            string windowsItemsBorderColor = hashTableCustomization["WindowsItemsBorderColor"] as string;
            string windowsBackgroundGradientStraight = hashTableCustomization["WindowsBackgroundGradientStraight"] as string;
            
            if (windowsBackgroundGradientUserControls == "Yes")
            {
				LinearGradientBrush linearGradientBrush = new LinearGradientBrush();

				// The gradient runs from top to bottom.
				linearGradientBrush.StartPoint = new Point(0,0);
				linearGradientBrush.EndPoint = new Point(0,1);

				Color colorSelection = (Color)ColorConverter.ConvertFromString(windowsBackgroundColorUserControls);
				Color colorWhite;
				if (windowsBackgroundGradientStraight == "Yes")
				{
					colorWhite = colorSelection;
				}
				else
				{
					colorWhite = Colors.White;
				}

				// Stops render in offset order, not in the order they are added: the top colour at
				// 0, the configured colour at 0.1, and white at 1.0. In straight mode the top
				// colour is the configured one, so the band stays solid down to 0.1.
				linearGradientBrush.GradientStops.Add(new GradientStop(colorWhite,0.0));
				linearGradientBrush.GradientStops.Add(new GradientStop(Colors.White,1.0));
				linearGradientBrush.GradientStops.Add(new GradientStop(colorSelection, 0.1));

				// Both elements share one brush instance.
				gridMain.Background = linearGradientBrush;
				stackSerialPortSetup.Background = linearGradientBrush;
			}
			else
			{
				SolidColorBrush solidColorBrushBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(windowsBackgroundColorUserControls));

				gridMain.Background = solidColorBrushBackground;
				stackSerialPortSetup.Background = solidColorBrushBackground;
			}
		}

        private void InitializeUserInterface()
        {
            // Port names are sorted so that any duplicates are adjacent; comparing each name with
            // the last one added skips them. For example, COM3, COM1, COM3 yields COM1 and COM3.
            // The string sort puts COM10 before COM2.
            string[] ports = SerialPort.GetPortNames();
            Array.Sort(ports);
            string portTemporary = string.Empty;
            foreach (string port in ports)
            {
                if (portTemporary == port)
                {
                    continue;
                }
                comboBoxSerialPort.Items.Add(port);
                portTemporary = port;
            }

            comboBoxSerialPortBaudrate.Items.Add("300");
            comboBoxSerialPortBaudrate.Items.Add("600");
            comboBoxSerialPortBaudrate.Items.Add("1200");
            comboBoxSerialPortBaudrate.Items.Add("2400");
            comboBoxSerialPortBaudrate.Items.Add("4800");
            comboBoxSerialPortBaudrate.Items.Add("9600");
            comboBoxSerialPortBaudrate.Items.Add("19200");
            comboBoxSerialPortBaudrate.Items.Add("38400");

            // The port is preselected from settings only when ports exist; the baud rate is always
            // attempted.
            if (comboBoxSerialPort.Items.Count > 0)
            {
                comboBoxSerialPort.SelectedItem = ConfigurationManager.AppSettings["SerialPortName"];
            }
            comboBoxSerialPortBaudrate.SelectedItem = ConfigurationManager.AppSettings["SerialPortBaudrate"];

            return;
        }
    }
}
