/*
 * Drives M-Bus network discovery on a server and lets the user archive the devices it finds. The
 * Start button clears the discovered list and sends one AddModuleInstance command and six
 * AddModuleWire commands through the main-window callback. The Stop button sends a
 * RemoveModuleInstance command for the same nickname. Server diagnostics arrive through
 * HandleDiagnostic and are handed to the dispatcher: they either update the "searching" label or
 * add unique devices to an observable collection bound to the list. The shared
 * _isDiscoverInProgress flag keeps reachability updates from re-enabling Start while a discovery
 * runs. Adding a device repeats a nickname dialog until the name is unused, then archives and
 * saves the first selected device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Collections;
using System.Windows.Threading;
using System.ServiceModel;
using NorveTia.ModuleLibrary.ConnectionPoints;

namespace NorveTia.M_BusMasterApplication
{
	public partial class UserControlNetworkDiscover : UserControl, IUserControlCommand
	{
		/// <summary>
		/// The list's DataContext is the wrapper object, so XAML bindings reach the devices through
		/// its ObservableCollectionDiscoveredDevices property. Stop and Add start disabled and the
		/// searching panel hidden. The Start button is left as the markup defines it until Start or
		/// UpdateServerConnectionStatus sets it.
		/// </summary>
		public UserControlNetworkDiscover(IUserControlNotification callback)
		{
			this.InitializeComponent();
			_callbackMainWindow = callback;
			_observableCollectionDiscoveredDevices = new ViewModelCollectionDiscoveredDevices();
			this.listDiscoveredDevices.DataContext = this._observableCollectionDiscoveredDevices;
			this.buttonStopNetworkDiscover.IsEnabled = false;
			this.buttonAddDiscoveredDevice.IsEnabled = false;
			this.stackSearchingDevice.Visibility = System.Windows.Visibility.Hidden;
		}

		/// <summary>
		/// Always stores the reachability, but only changes the Start button while no discovery is
		/// running, so a running discovery keeps Start disabled even if the server becomes
		/// reachable. The button change goes through Dispatcher.Invoke so it runs on the control's
		/// UI thread.
		/// </summary>
		public void Start(bool isReachable)
		{
			this._isServerReachable = isReachable;
            if (this._isDiscoverInProgress == false)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.buttonStartNetworkDiscover.IsEnabled = this._isServerReachable;
                }));
            }
		}

        public void Stop()
        {
            // Nothing to do
        }

        public void ReloadUserInterfaceResources()
        {
        }

        /// <summary>
        /// Same logic as Start. For example, isReachable false with no discovery running disables
        /// Start, and a later true enables it again.
        /// </summary>
        public void UpdateServerConnectionStatus(bool isReachable)
        {
            this._isServerReachable = isReachable;
            if (this._isDiscoverInProgress == false)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.buttonStartNetworkDiscover.IsEnabled = this._isServerReachable;
                }));
            }
        }

        public void HandleDeviceData(ConnectionPointTypeDeviceData data)
		{
		}

        /// <summary>
        /// Only the discovered-device and searching-device diagnostic types change this control;
        /// every other type falls through and is ignored.
        /// </summary>
        public void HandleDiagnostic(ConnectionPointTypeDeviceDiagnostic diagnostic)
		{
            switch (diagnostic.DiagnosticType)
            {
                case ConnectionPointTypeDeviceDiagnostic.DiagnosticTypeIdentifier.DiscoveredSerialLineFieldDevice:
                    this.HandleServerDiagnosticDiscoveredSerialLineFieldDevice(diagnostic);
                    break;

                case ConnectionPointTypeDeviceDiagnostic.DiagnosticTypeIdentifier.SearchingSerialLineFieldDevice:
                    this.HandleServerDiagnosticSearchingSerialLineFieldDevice(diagnostic);
                    break;

                default:
                    // Not recognized...do nothing
                    break;
            }
		}

		public void HandleDeviceCommandReply(ConnectionPointTypeDeviceCommandReply reply)
		{
        }

        /// <summary>
        /// Inserted verbatim into the BaudRate property of the module configuration when Start is
        /// clicked, so it must be set before then. A null value concatenates as an empty string,
        /// giving value="".
        /// </summary>
        public string SerialPortBaudrate { get; set; }

        /// <summary>
        /// Customer colours are applied on Loaded rather than in the constructor.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.ApplyApplicationCustomizationResaleSpecificCustomer();
		}

		/// <summary>
		/// The list is cleared before anything else, so results from an earlier run disappear. The
		/// in-progress flag is set before any command is sent, so reachability updates during the
		/// run leave Start disabled.
		/// </summary>
		private void buttonStartNetworkDiscover_Click(object sender, RoutedEventArgs e)
		{
			this._observableCollectionDiscoveredDevices.ObservableCollectionDiscoveredDevices.Clear();
			this.buttonStartNetworkDiscover.IsEnabled = false;
			this.buttonStopNetworkDiscover.IsEnabled = true;
			this.stackSearchingDevice.Visibility = System.Windows.Visibility.Visible;
			this.labelSearchingDevice.Content = string.Empty;
			this._isDiscoverInProgress = true;
			
			ConnectionPointTypeModuleCommand command;
			
			// The discovery module instance is created first, and every wire below names it by the
			// nickname MBusNetworkDiscover. Each command gets its own Guid and the current time,
			// with Sender left null.
			command = new ConnectionPointTypeModuleCommand();
			command.MessageType = ConnectionPointTypeModuleCommand.MessageTypeIdentifier.Command;
			command.Sender = null;
			command.TimeStamp = System.DateTime.Now;
			command.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleInstance;
			command.CommandIdentifier = Guid.NewGuid();
			command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
			command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleAssembly, "PelsaRex");
			command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleType, @"NorveTia.PelsaRex.MBus.MeasureDeviceMBusNetworkDiscover");
			command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.InstanceNickname, @"MBusNetworkDiscover");
			// The module configuration is a string of XML Property elements; only BaudRate varies,
			// taken from SerialPortBaudrate.
			command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleConfiguration, @"<Property name=""PeriodSchedulingNetworkDiscovery"" value=""1000""/>" + @"<Property name=""TimeoutWaitDeviceReply"" value=""3000""/>" + @"<Property name=""BaudRate"" value=""" + this.SerialPortBaudrate + @"""/>" );
			this._callbackMainWindow.ExecuteServerCommand(command);

			// Connects PulseGenerator's Output to the discovery module's InputCommand.
			command = new ConnectionPointTypeModuleCommand();
			command.MessageType = ConnectionPointTypeModuleCommand.MessageTypeIdentifier.Command;
			command.Sender = null;
			command.TimeStamp = System.DateTime.Now;
			command.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire;
			command.CommandIdentifier = System.Guid.NewGuid();
			command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
			command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration, @"<Wire sourceModuleNickname=""PulseGenerator"" sourceConnectionPoint=""Output"" targetModuleNickname=""MBusNetworkDiscover"" targetConnectionPoint=""InputCommand""/>");
			this._callbackMainWindow.ExecuteServerCommand(command);
		
			// Routes the discovery module's OutputCommand to the InputCommand of
			// MediaHandlerRs232.
			command = new ConnectionPointTypeModuleCommand();
			command.MessageType = ConnectionPointTypeModuleCommand.MessageTypeIdentifier.Command;
			command.Sender = null;
			command.TimeStamp = System.DateTime.Now;
			command.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire;
			command.CommandIdentifier = System.Guid.NewGuid();
			command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
			command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration, @"<Wire sourceModuleNickname=""MBusNetworkDiscover"" sourceConnectionPoint=""OutputCommand"" targetModuleNickname=""MediaHandlerRs232"" targetConnectionPoint=""InputCommand""/>");
			this._callbackMainWindow.ExecuteServerCommand(command);

			// Sends what the discovery module addresses to devices on to DeviceSelector's
			// InputFromHost.
			command = new ConnectionPointTypeModuleCommand();
			command.MessageType = ConnectionPointTypeModuleCommand.MessageTypeIdentifier.Command;
			command.Sender = null;
			command.TimeStamp = System.DateTime.Now;
			command.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire;
			command.CommandIdentifier = System.Guid.NewGuid();
			command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
			command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration, @"<Wire sourceModuleNickname=""MBusNetworkDiscover"" sourceConnectionPoint=""OutputForDevice"" targetModuleNickname=""DeviceSelector"" targetConnectionPoint=""InputFromHost""/>");
			this._callbackMainWindow.ExecuteServerCommand(command);
		
			// Returns DeviceSelector's output into the discovery module's InputFromDevice, closing
			// the request and reply loop; the source connection point string is passed exactly as
			// written.
			command = new ConnectionPointTypeModuleCommand();
			command.MessageType = ConnectionPointTypeModuleCommand.MessageTypeIdentifier.Command;
			command.Sender = null;
			command.TimeStamp = System.DateTime.Now;
			command.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire;
			command.CommandIdentifier = System.Guid.NewGuid();
			command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
			command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration, @"<Wire sourceModuleNickname=""DeviceSelector"" sourceConnectionPoint=""?NorveTia.ModuleLibrary.ConnectionPoints.ConnectionPointTypeString"" targetModuleNickname=""MBusNetworkDiscover"" targetConnectionPoint=""InputFromDevice""/>");
			this._callbackMainWindow.ExecuteServerCommand(command);
			
			// Sends the discovery module's host-bound output to DedaloWcfProxyClient. Diagnostics
			// that come back to this control through HandleDiagnostic are handled there.
			command = new ConnectionPointTypeModuleCommand();
			command.MessageType = ConnectionPointTypeModuleCommand.MessageTypeIdentifier.Command;
			command.Sender = null;
			command.TimeStamp = System.DateTime.Now;
			command.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire;
			command.CommandIdentifier = System.Guid.NewGuid();
			command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
			command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration, @"<Wire sourceModuleNickname=""MBusNetworkDiscover"" sourceConnectionPoint=""OutputForHost"" targetModuleNickname=""DedaloWcfProxyClient"" targetConnectionPoint=""InputFieldDeviceMessage""/>");
			this._callbackMainWindow.ExecuteServerCommand(command);

			// Gives the discovery module a callback from DeviceSelector's OutputForDevice on its
			// InputCallbackSendToDevice connection point.
			command = new ConnectionPointTypeModuleCommand();
			command.MessageType = ConnectionPointTypeModuleCommand.MessageTypeIdentifier.Command;
			command.Sender = null;
			command.TimeStamp = System.DateTime.Now;
			command.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire;
			command.CommandIdentifier = System.Guid.NewGuid();
			command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
			command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration, @"<Wire sourceModuleNickname=""DeviceSelector"" sourceConnectionPoint=""OutputForDevice"" targetModuleNickname=""MBusNetworkDiscover"" targetConnectionPoint=""InputCallbackSendToDevice""/>");
			this._callbackMainWindow.ExecuteServerCommand(command);
		}

		/// <summary>
		/// Restores the idle button state and removes the module instance by the nickname used at
		/// start. Only the instance removal is sent. The discovered list is not cleared, so its
		/// devices can still be added after stopping.
		/// </summary>
		private void buttonStopNetworkDiscover_Click(object sender, RoutedEventArgs e)
		{
			this._isDiscoverInProgress = false;
			this.buttonStartNetworkDiscover.IsEnabled = true;
			this.buttonStopNetworkDiscover.IsEnabled = false;
			this.stackSearchingDevice.Visibility = System.Windows.Visibility.Hidden;
		
			ConnectionPointTypeModuleCommand command;
			
			command = new ConnectionPointTypeModuleCommand();
			command.MessageType = ConnectionPointTypeModuleCommand.MessageTypeIdentifier.Command;
			command.Sender = null;
			command.TimeStamp = System.DateTime.Now;
			command.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.RemoveModuleInstance;
			command.CommandIdentifier = Guid.NewGuid();
			command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
			command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.InstanceNickname, @"MBusNetworkDiscover");
			this._callbackMainWindow.ExecuteServerCommand(command);
		}

		/// <summary>
		/// The nickname dialog reopens until ExistDeviceNickname reports the name unused, showing a
		/// localized error after each duplicate. If nothing is selected, the dialog still runs but
		/// nothing is added or saved.
		/// </summary>
		private void buttonAddDiscoveredDevice_Click(object sender, RoutedEventArgs e)
		{
			bool isDeviceAlreadyPresentInArchive = false;
			string deviceNickname = string.Empty;
            EnergyCounterDevice.DeviceTypes deviceType = EnergyCounterDevice.DeviceTypes.Unknown;

			do
			{
				WindowAskDeviceNickname window = new WindowAskDeviceNickname();
				window.Owner = App.Current.MainWindow;
				window.ShowDialog();

				deviceNickname = window.Nickname;
                deviceType = window.DeviceType;

				// The check runs on whatever the dialog returned, including an empty nickname.
				isDeviceAlreadyPresentInArchive = this._callbackMainWindow.ExistDeviceNickname(deviceNickname);
				if (isDeviceAlreadyPresentInArchive == true)
				{
					this._callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlNetworkDiscover_ErrorShow_ExistDeviceNickname").ToString());
				}
			}
			while (isDeviceAlreadyPresentInArchive == true);
			
			//
			// Create device and add to array of device
			//
            List<EnergyCounterDevice> removeCollection = new List<EnergyCounterDevice>();

            // Only the first selected item is handled; the break leaves removeCollection with at
            // most one entry. Removal is done in the second loop, after enumeration of
            // SelectedItems has finished.
            foreach (EnergyCounterDevice item in this.listDiscoveredDevices.SelectedItems)
            {
                // The discovered object itself is updated and passed to AddDevice. That same
                // instance is then saved to the config file and removed from the list.
                item.Nickname = deviceNickname;
                item.DeviceType = deviceType;

                this._callbackMainWindow.AddDevice(item);
                removeCollection.Add(item);
                // only the first selected device is managed
                break;
            }

            foreach (EnergyCounterDevice item in removeCollection)
            {
                //
                // Save device to client settings
                //
			    ConfigurationHelper.saveAddedDeviceToConfigFile(item);

    		    this._observableCollectionDiscoveredDevices.ObservableCollectionDiscoveredDevices.Remove(item);
			}

			//
			// No more devices available in discovered list...
			//
			if (this._observableCollectionDiscoveredDevices.ObservableCollectionDiscoveredDevices.Count == 0)
			{
				// Once the list is empty there is nothing left to add, so the Add button is
				// disabled. A new discovery re-enables it when a device arrives.
				this.buttonAddDiscoveredDevice.IsEnabled = false;
			}
		}

		/// <summary>
		/// Reads the ClientCustomizationForCustomerReselling config section as a Hashtable of
		/// strings. If the section is absent, the colours from the markup stay. Colour values are
		/// parsed with ColorConverter, so they must be strings WPF recognizes as colours.
		/// </summary>
		private void ApplyApplicationCustomizationResaleSpecificCustomer()
		{
			// read customization of customer
			Hashtable ht = (Hashtable)ConfigurationManager.GetSection("ClientCustomizationForCustomerReselling");

			if ( ht == null )
			{
				return;
			}

			string windowsBackgroundColorUserControls = ht["WindowsBackgroundColorUserControls"] as string;
			string windowsBackgroundGradientUserControls = ht["WindowsBackgroundGradientUserControls"] as string;
			string windowsItemsBorderColor = ht["WindowsItemsBorderColor"] as string;
			string windowsBackgroundGradientStraight = ht["WindowsBackgroundGradientStraight"] as string;
			
			if (windowsBackgroundGradientUserControls == "Yes")
			{
				// Vertical gradient from top (0,0) to bottom (0,1).
				LinearGradientBrush gradient = new LinearGradientBrush();
				gradient.StartPoint = new System.Windows.Point(0, 0);
				gradient.EndPoint = new System.Windows.Point(0, 1);

				// highlight color may be turned off or turned on
				Color highlightColor = (Color)ColorConverter.ConvertFromString(windowsBackgroundColorUserControls);
				Color outsideColor;
				
				// With Straight set to "Yes", the band from offset 0.0 to 0.1 is solid highlight
				// colour. Otherwise it fades from white at the top to the highlight colour at 0.1.
				if ( windowsBackgroundGradientStraight == "Yes" )
				{
					outsideColor = highlightColor;
				}
				else
				{
					outsideColor = Colors.White;
				}
				
				// The stops are added out of order, but WPF positions them by offset: outside
				// colour at 0.0, highlight at 0.1, white at 1.0. The background therefore fades
				// from the highlight colour back to white down most of the height.
				gradient.GradientStops.Add(new System.Windows.Media.GradientStop(outsideColor, 0.0));
				gradient.GradientStops.Add(new System.Windows.Media.GradientStop(Colors.White, 1.0));
				gradient.GradientStops.Add(new System.Windows.Media.GradientStop(highlightColor, 0.1));

				this.gridMain.Background = gradient;

				// The list border colour is applied the same way in both branches.
				SolidColorBrush bcolor2 = new SolidColorBrush((Color)ColorConverter.ConvertFromString(windowsItemsBorderColor));
				this.listDiscoveredDevices.BorderBrush = bcolor2;
			}
			else
			{
				SolidColorBrush bcolor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(windowsBackgroundColorUserControls));
				this.gridMain.Background = bcolor;

				SolidColorBrush bcolor2 = new SolidColorBrush((Color)ColorConverter.ConvertFromString(windowsItemsBorderColor));
				this.listDiscoveredDevices.BorderBrush = bcolor2;
			}
		}

		/// <summary>
		/// The primary address is read unconditionally and the secondary address only if present.
		/// Both are copied into locals before the dispatcher lambda captures them.
		/// </summary>
		private void HandleServerDiagnosticSearchingSerialLineFieldDevice(ConnectionPointTypeDeviceDiagnostic diagnostic)
		{
			//
			// Extract parameters
			//
			string PrimaryAddress = diagnostic.DiagnosticParameterCollection[ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DevicePhysicalAddress];
			string SecondaryAddress = string.Empty;
			if (diagnostic.DiagnosticParameterCollection.ContainsKey(ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DeviceLogicalAddress))
			{
				SecondaryAddress = diagnostic.DiagnosticParameterCollection[ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DeviceLogicalAddress];
			}

			this.Dispatcher.Invoke(new Action( () => 
				{
			   	    // The secondary address takes priority in the label. For example, with primary
			   	    // "5" and no secondary, the label shows the primary-address text followed by "
			   	    // 5"; once a secondary arrives, it shows the secondary-address text and that
			   	    // address instead.
			   	    if (SecondaryAddress == string.Empty)
				    {
					    this.labelSearchingDevice.Content = this.FindResource("Globalization_UserControlNetworkDiscover_SearchingSerialLineFieldDeviceByPrimaryAddress").ToString() + " " + PrimaryAddress; 
				    }
				    else
				    {
					    this.labelSearchingDevice.Content = this.FindResource("Globalization_UserControlNetworkDiscover_SearchingSerialLineFieldDeviceBySecondaryAddress").ToString() + " " + SecondaryAddress; 
				    }
				}));
	    }

		/// <summary>
		/// Builds a device record from the diagnostic, defaulting to primary addressing with an
		/// enquiry delay of "0". It adds the record on the UI thread unless an identical entry is
		/// already listed.
		/// </summary>
		private void HandleServerDiagnosticDiscoveredSerialLineFieldDevice(ConnectionPointTypeDeviceDiagnostic diagnostic)
		{
			//
			// New device handling...
			//

			//
			// Extract parameters
			//
			
			EnergyCounterDevice device = new EnergyCounterDevice();
			device.PrimaryAddress = diagnostic.DiagnosticParameterCollection[ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DevicePhysicalAddress];
            // Both the raw physical address and its user-friendly form are required parameters
            // here.
            device.PrimaryAddressUserFriendly = diagnostic.DiagnosticParameterCollection[ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DevicePhysicalAddressUserFriendly];

			//
			// Secondary address is set into diagnostic message only after it is discovered
			//
			if (diagnostic.DiagnosticParameterCollection.ContainsKey(ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DeviceLogicalAddress))
			{
				device.SecondaryAddress = diagnostic.DiagnosticParameterCollection[ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DeviceLogicalAddress];
			}
			device.AddressMode = EnergyCounterDevice.AddressModes.Primary;
			device.DelayDeviceEnquiry = "0";
			
			//
			// Check whether is already in the list of discovered devices...then skip it
			//
			foreach (EnergyCounterDevice myDevice in _observableCollectionDiscoveredDevices.ObservableCollectionDiscoveredDevices)
			{
				// Duplicates are matched on the pair of addresses. A later report with the same
				// primary but a different secondary address counts as a new entry, so one physical
				// device can appear twice.
				if ((myDevice.PrimaryAddress == device.PrimaryAddress) && (myDevice.SecondaryAddress == device.SecondaryAddress))
				{
					return;
				}
			}

			this.Dispatcher.Invoke(new Action( () => 
				{
			        // Adding to the bound ObservableCollection updates the list. The Add button is
			        // enabled with the first device found.
			        _observableCollectionDiscoveredDevices.ObservableCollectionDiscoveredDevices.Add(device);
				    this.buttonAddDiscoveredDevice.IsEnabled = true;
                }));
		}

		/// <summary>
		/// True from a Start click until a Stop click. While it is set, Start and
		/// UpdateServerConnectionStatus leave the Start button alone.
		/// </summary>
		bool _isDiscoverInProgress;
		/// <summary>
		/// The only route for server commands, nickname checks, error display and archiving of
		/// added devices.
		/// </summary>
		IUserControlNotification _callbackMainWindow;
		/// <summary>
		/// Last reported reachability; it decides the Start button state whenever no discovery is
		/// running.
		/// </summary>
		bool _isServerReachable;
		/// <summary>
		/// Created once in the constructor and bound as the list's DataContext. Its collection is
		/// cleared on each Start and filled by discovered-device diagnostics.
		/// </summary>
		ViewModelCollectionDiscoveredDevices _observableCollectionDiscoveredDevices;
	}

	
	/// <summary>
	/// Wrapper that exposes the discovered devices as a bindable property. It raises no
	/// property-change notice, so replacing the collection through the setter would not update
	/// existing bindings; only changes inside the collection reach the view.
	/// </summary>
	public class ViewModelCollectionDiscoveredDevices
	{
		public ViewModelCollectionDiscoveredDevices()
		{
			this.ObservableCollectionDiscoveredDevices = new ObservableCollection<EnergyCounterDevice>();
		}

		public ObservableCollection<EnergyCounterDevice> ObservableCollectionDiscoveredDevices { get; set; }
	}

	/// <summary>
	/// Pairs a display text with an integer value. ToString returns the text, so controls that
	/// display an item through ToString show that text.
	/// </summary>
	public class ComboboxItem
	{
		public ComboboxItem(string text,int value)
		{
			this.Text = text;
			this.Value = value;
		}

		public string Text { get; set; }
		public int Value { get; set; }

		public override string ToString()
		{
			return Text;
		}
	}
}
