/*
 * The main window of an M-Bus master client. It starts a local server process if one is
 * configured, and loads a proxy module through ModuleLoader. The proxy forwards module and wire
 * commands to that server and calls this window back with connection status, device data, command
 * replies and diagnostics. Known energy counters are kept in a dictionary keyed by their Uas GUID
 * and are mirrored into the ContextData of tree view nodes. Selecting a tree node swaps a cached
 * user control into the working area and feeds it that context. Device data is queued and drained
 * by a background thread, while replies and diagnostics run on thread-pool workers. On the first
 * Connected callback, the pulse generator, device selector and RS232 handler are added before any
 * device.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Configuration;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NorveTia.DedaloClient;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.ModuleLibrary.ConnectionPoints;
using log4net;
using log4net.Config;

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Logica di interazione per WindowMain.xaml
    /// </summary>
    public partial class WindowMain : Window, DedaloWcfProxyServer.INotification, IUserControlNotification
    {
        #region Inner structures

        /// <summary>
        /// Pairs a module built by the ModuleLoader with the wires attached to it.
        /// RemoveModuleDedaloWcfProxyServer destroys every listed wire before it destroys the
        /// module itself. The list starts empty in AddModuleDedaloWcfProxyServer.
        /// </summary>
        private struct DynamicModuleContext
        {
            /// <summary>
            /// The proxy instance; callers cast it to DedaloWcfProxyServer before sending commands.
            /// </summary>
            public ModuleBase module;
            public List<Wire> wires;
        }

        /// <summary>
        /// Each value is cast to int and stored as a tree node Identifier, then cast back when a
        /// node is selected, to look up its user control. Network and Devices map to null handlers,
        /// so selecting those group nodes leaves the current view as it is.
        /// </summary>
        private enum MBusSlaveFunctions
        {
            ApplicationSetup,
            Network,
            NetworkDiscover,
            NetworkManuallyAddSlave,
            Devices,
            EnergyCounter            
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Set when a field device command times out. OnFieldDeviceCommandReply then drops the next
        /// reply it receives and clears the flag.
        /// </summary>
        private bool _hasTimeoutLastRequest;

        /// <summary>
        /// modules loader
        /// </summary>
        private static ModuleLoader _loader;

        /// <summary>
        /// DedaloWcfProxyServer
        /// </summary>
        private DynamicModuleContext _contextModuleDedaloWcfProxyServer;

        /// <summary>
        /// The control now shown in the working area. It is read from the UI thread, the background
        /// data thread and thread-pool workers. Window_Closing sets it to null so that late
        /// callbacks have nothing to call.
        /// </summary>
        private UserControl _currentShowedUserControl;
        /// <summary>
        /// Updated only when the newly selected node has a non-null handler. The delete handler and
        /// UpdateDictionaryUasDevice read its Identifier to find the matching control.
        /// </summary>
        private MBusSlaveFunctionsTreeViewItem _currentSelectedTreeViewItem;

        /// <summary>
        /// Holds one control instance per function, reused on every selection. All device nodes
        /// therefore share a single UserControlEnergyCounter, which the selection handler reloads
        /// from the chosen node's ContextData.
        /// </summary>
        private Dictionary<MBusSlaveFunctions, UserControl> _dictionaryTreeMBusSlaveFunctionsHandler;
        /// <summary>
        /// Keyed by each device's Uas. Every entry's TreeviewItemDevice.ContextData must stay in
        /// step with the entry's own fields, because the tree node, not the entry, feeds the energy
        /// counter control.
        /// </summary>
        private Dictionary<Guid, EnergyCounterDevice> _dictionaryFieldDevices;

        /// <summary>
        /// Non-null only when StartServerProcess found a configured executable path.
        /// StopServerProcess kills it on close.
        /// </summary>
        private Process _serverProcess;

        /// <summary>
        /// StartServerProcess sets this to true whether or not it launches a process. The first
        /// Connected callback performs the one-off server setup and then clears it, so
        /// reconnections do not add the base modules or the devices a second time.
        /// </summary>
        private bool _isFirstConnection;
        /// <summary>
        /// Passed to each control's Start and UpdateServerConnectionStatus calls, so a control
        /// shown while disconnected knows it.
        /// </summary>
        private bool _isServerReachable;

        /// <summary>
        /// Taken around each HandleDeviceData call made by the background data thread.
        /// </summary>
        private object _lockHandleFieldDeviceData = new object();
        /// <summary>
        /// Shared between OnFieldDeviceData, which runs on the proxy's callback thread, and the
        /// background thread that drains it. Both sides reach it through Queue.Synchronized
        /// wrappers.
        /// </summary>
        private Queue _queueFieldDeviceData = new Queue();

        /// <summary>
        /// Both settings are first read from the app settings in Window_Loaded and are replaced by
        /// SetupSerialPort. The baud rate is handed to the discover control whenever it is shown.
        /// </summary>
        private string _portName;
        private string _portBaudrate;

        /// <summary>
        /// Started as the last step of Window_Loaded and aborted in Window_Closing, since its loop
        /// has no exit of its own.
        /// </summary>
        private Thread _threadFieldDeviceData;

        /// <summary>
        /// The culture name last applied, for example "it-IT". It stays null until
        /// ApplyApplicationCulture or ChangeApplicationLanguage succeeds.
        /// </summary>
        private string _culture;

        #endregion

        #region Public properties

        /// <summary>
        /// Written by ExecuteFieldDeviceCommand on timeout and read and cleared by
        /// OnFieldDeviceCommandReply.
        /// </summary>
        public bool HasTimeoutLastRequest
        {
            get
            {
                return _hasTimeoutLastRequest;
            }
            set
            {
                _hasTimeoutLastRequest = value;
            }
        }

        
        #endregion

        #region Public methods

        /// <summary>
        /// The caption comes from the current string resources. MessageBoxImage.Hand shows the same
        /// icon as Error and Stop.
        /// </summary>
        public void ErrorShow(string description)
        {
            MessageBox.Show(description, this.FindResource("Globalization_WindowMain_MessageBoxErrorShow_Caption").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);            
        }

        /// <summary>
        /// May be called from any thread. BeginInvoke queues the change on the UI thread and
        /// returns without waiting. The status bar content is replaced by a new panel of icon and
        /// text each time, never edited in place.
        /// </summary>
        public void FieldDeviceConnectionStatusChange(bool isReachable)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                                                   {
                                                       // Reachable uses the reachable icon with green text;
                                                       // otherwise the unreachable icon with red text. Both
                                                       // panels have the same layout.
                                                       if (isReachable)
                                                       {
                                                           StackPanel sp = new StackPanel();
                                                           sp.Orientation = Orientation.Horizontal;
                                                           Image im = new Image();
                                                           im.Height = 16;
                                                           im.Source = new BitmapImage(new Uri("Icons/IconEnergyCounterReachable.ico", UriKind.Relative));
                                                           sp.Children.Add(im);
                                                           TextBlock tb = new TextBlock();
                                                           tb.FontSize = 12;
                                                           tb.FontWeight = FontWeights.ExtraBold;
                                                           tb.Text = this.FindResource("Globalization_WindowMain_statusBar_FieldDeviceConnectionStatusReachable").ToString();
                                                           tb.Foreground = Brushes.Green;
                                                           tb.Margin = new Thickness(5, 0, 0, 0);
                                                           tb.VerticalAlignment = VerticalAlignment.Center;
                                                           sp.Children.Add(tb);
                                                           statusbarMainPanelFieldDeviceConnectionStatus.Content = sp;
                                                       }
                                                       else
                                                       {
                                                           StackPanel sp = new StackPanel();
                                                           sp.Orientation = Orientation.Horizontal;
                                                           Image im = new Image();
                                                           im.Height = 16;
                                                           im.Source = new BitmapImage(new Uri("Icons/IconEnergyCounterUnreachable.ico", UriKind.Relative));
                                                           sp.Children.Add(im);
                                                           TextBlock tb = new TextBlock();
                                                           tb.FontSize = 12;
                                                           tb.FontWeight = FontWeights.ExtraBold;
                                                           tb.Text = this.FindResource("Globalization_WindowMain_statusBar_FieldDeviceConnectionStatusUnreachable").ToString();
                                                           tb.Foreground = Brushes.Red;
                                                           tb.Margin = new Thickness(5, 0, 0, 0);
                                                           tb.VerticalAlignment = VerticalAlignment.Center;
                                                           sp.Children.Add(tb);
                                                           statusbarMainPanelFieldDeviceConnectionStatus.Content = sp;
                                                       }
                                                   }), null);
        }

        #region IToUserControl Members

        /// <summary>
        /// Every exception from the proxy is swallowed and nothing is returned. A multi-command
        /// sequence, such as adding a device, therefore goes on sending its later commands even if
        /// an earlier one failed.
        /// </summary>
        public void ExecuteServerCommand(ConnectionPointTypeModuleCommand command)
        {
            try
            {
                ((DedaloWcfProxyServer)_contextModuleDedaloWcfProxyServer.module).ExecuteCommand(command);                
            }
            catch   
            {               
            }            
        }

        /// <summary>
        /// Only TimeoutException is handled here; any other exception reaches the caller. On
        /// timeout, the user is told the command was refused, the energy counter control's send
        /// button is enabled again, and the timeout flag is set so that a late reply to this
        /// command is ignored.
        /// </summary>
        public void ExecuteFieldDeviceCommand(ConnectionPointTypeDeviceCommand command)
        {
            try
            {
                ((DedaloWcfProxyServer)_contextModuleDedaloWcfProxyServer.module).ExecuteFieldDeviceCommand(command);                
            }
            catch (TimeoutException)
            {
                // Once InitializeMBusSlaveFunctionsHandlers has run, the handler map holds a
                // UserControlEnergyCounter under EnergyCounter, and the cast below relies on that.
                UserControl tempUserControl;
                _dictionaryTreeMBusSlaveFunctionsHandler.TryGetValue(MBusSlaveFunctions.EnergyCounter, out tempUserControl);
                
                MessageBox.Show(Application.Current.MainWindow,
                                this.FindResource("Globalization_UserControlEnergyCounter_MessageBoxCommandResult_Refused").ToString(),
                                this.FindResource("Globalization_UserControlEnergyCounter_MessageBoxCommandResult_Caption").ToString(),
                                MessageBoxButton.OK, MessageBoxImage.Exclamation);

                ((UserControlEnergyCounter)tempUserControl).buttonSendCommand.IsEnabled = true;

                HasTimeoutLastRequest = true;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException if deviceUas is not in the dictionary. The node's
        /// ContextData is updated as well, so that reselecting the node loads the new address into
        /// the energy counter control.
        /// </summary>
        public void UpdateDevicePrimaryAddress(Guid deviceUas, string newPrimaryAddress)
        {
            _dictionaryFieldDevices[deviceUas].PrimaryAddress = newPrimaryAddress;

            //update contextdata treeview
            _dictionaryFieldDevices[deviceUas].TreeviewItemDevice.ContextData["PrimaryAddress"] = newPrimaryAddress;
            // The friendly form receives the same raw value that was passed in.
            _dictionaryFieldDevices[deviceUas].TreeviewItemDevice.ContextData["PrimaryAddressUserFriendly"] = newPrimaryAddress;
        }

        /// <summary>
        /// Same pattern as the primary address update: the dictionary entry and then the node's
        /// ContextData. An unknown Uas throws.
        /// </summary>
        public void UpdateDeviceSecondaryAddress(Guid deviceUas, string newSecondaryAddress)
        {
            _dictionaryFieldDevices[deviceUas].SecondaryAddress = newSecondaryAddress;

            //update contextdata treeview
            _dictionaryFieldDevices[deviceUas].TreeviewItemDevice.ContextData["SecondaryAddress"] = newSecondaryAddress;
            
        }

        /// <summary>
        /// Changes only the local record and the tree node. The server module keeps its old
        /// AddressMode until it is re-created, as SetDeviceAddressingMode does.
        /// </summary>
        public void UpdateDeviceAddressingMode(Guid deviceUas, EnergyCounterDevice.AddressModes newAddressingMode)
        {
            _dictionaryFieldDevices[deviceUas].AddressMode = newAddressingMode;

            //update contextdata treeview
            _dictionaryFieldDevices[deviceUas].TreeviewItemDevice.ContextData["AddressMode"] = newAddressingMode;

        }

        /// <summary>
        /// A linear scan using exact, case-sensitive string equality. It returns false for an empty
        /// dictionary and true as soon as any device matches.
        /// </summary>
        public bool ExistDeviceNickname(string nickname)
        {
            foreach (KeyValuePair<Guid, EnergyCounterDevice> device in _dictionaryFieldDevices)
            {
                if (device.Value.Nickname == nickname)
                {
                    return true;
                }
            }

            return false;            
        }

        /// <summary>
        /// Both addresses must match on the same device. A device that shares only the primary
        /// address does not count.
        /// </summary>
        public bool ExistDeviceAddress(string primaryAddress, string secondaryAddress)
        {
            foreach (KeyValuePair<Guid, EnergyCounterDevice> device in _dictionaryFieldDevices)
            {
                if (device.Value.PrimaryAddress == primaryAddress && device.Value.SecondaryAddress == secondaryAddress)
                {
                    return true;
                }
            }

            return false;            
        }

        /// <summary>
        /// Always returns a list, which is empty when nothing matches. AddDevice and the delete
        /// handler use its Count to detect devices sharing a primary address, which must then be
        /// reached by secondary address.
        /// </summary>
        public List<EnergyCounterDevice> GetDevicesByAddress(string primaryAddress)
        {

            // A fresh list each call, so callers may change it without touching the dictionary.
            List<EnergyCounterDevice> returnValue = new List<EnergyCounterDevice>();

            foreach (KeyValuePair<Guid, EnergyCounterDevice> device in _dictionaryFieldDevices)
            {
                if (device.Value.PrimaryAddress == primaryAddress)
                {
                    returnValue.Add(device.Value);
                }
            }
            
            return returnValue;
        }
        

        //Primary and secondary address
        public void AddDevice(EnergyCounterDevice device)
        {
            // Registers a new device on the server, in the dictionary and under the tree's Devices
            // node. Only fontWeightDevices is used below. Before registering, every existing
            // device with the same primary address is re-created in Secondary mode, and the new
            // device is forced to Secondary whenever at least one such device exists. Example:
            // meter A has primary "5" in Primary mode; adding B with primary "5" moves A to
            // Secondary through SetDeviceAddressingMode and sets B to Secondary. A device with a
            // unique primary address keeps the mode it came with.
            Hashtable confData = (Hashtable)ConfigurationManager.GetSection("ClientCustomizationForCustomerReselling");
            FontWeight fontWeightNetworkNodes = FontWeights.ExtraBold;
            FontWeight fontWeightDevices = FontWeights.Bold;            
            if (confData != null)
            {
                string fontConfiguration = confData["TreeMBusSlaveFunctionsFontWeight"] as string;
                // A missing section, a missing key or any value other than "Bold" or "Normal"
                // keeps the defaults, ExtraBold and Bold.
                switch (fontConfiguration)
                {
                    case "Bold":
                        fontWeightNetworkNodes = FontWeights.ExtraBold;
                        fontWeightDevices = FontWeights.Bold;
                        break;
                    case "Normal":
                        fontWeightNetworkNodes = FontWeights.Normal;
                        fontWeightDevices = FontWeights.Normal;
                        break;
                }
            }

            List<EnergyCounterDevice> devices = GetDevicesByAddress(device.PrimaryAddress);
            foreach (EnergyCounterDevice d in devices)
            {
                if (d.AddressMode == EnergyCounterDevice.AddressModes.Primary)
                {
                    SetDeviceAddressingMode(d, EnergyCounterDevice.AddressModes.Secondary);
                }
                // This runs once per clashing device, but each pass sets the same value, so the
                // outcome depends only on whether the list is empty.
                device.AddressMode = EnergyCounterDevice.AddressModes.Secondary;
            }
            
            // The server command is sent before the dictionary insert. A duplicate Uas makes Add
            // throw after the server module already exists.
            DedaloAddModuleMeasureDeviceMBusEnergyCounter(device.Nickname, device);
            _dictionaryFieldDevices.Add(device.Uas, device);

            // Only the top-level node whose Identifier is Devices matches, so the device node is
            // attached once.
            foreach (MBusSlaveFunctionsTreeViewItem item in treeMBusSlaveFunctions.Items)
            {
                if (item.Identifier == (int)MBusSlaveFunctions.Devices)
                {
                    //There's one or more device
                    MBusSlaveFunctionsTreeViewItem itemDevice = null;

                    // Device nodes carry the EnergyCounter identifier, so selecting any of them
                    // shows the shared energy counter control.
                    itemDevice = new MBusSlaveFunctionsTreeViewItem();
                    itemDevice.Identifier = (int)MBusSlaveFunctions.EnergyCounter;
                    itemDevice.Name = device.Nickname;
                    itemDevice.Description = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeDeviceDescription").ToString() + " " + device.Nickname;
                    itemDevice.ParentItem = item;
                    // These keys must match the ones read in
                    // treeMBusSlaveFunctions_SelectedItemChanged and rewritten by the Update
                    // methods and SetDeviceAddressingMode. A missing key would throw when the node
                    // is selected.
                    itemDevice.ContextData = new Dictionary<string, object>();
                    itemDevice.ContextData.Add("PrimaryAddress", device.PrimaryAddress);
                    itemDevice.ContextData.Add("PrimaryAddressUserFriendly", device.PrimaryAddressUserFriendly);
                    itemDevice.ContextData.Add("SecondaryAddress", device.SecondaryAddress);
                    itemDevice.ContextData.Add("Uas", device.Uas);
                    itemDevice.ContextData.Add("Nickname", device.Nickname);
                    itemDevice.ContextData.Add("AddressMode", device.AddressMode);
                    itemDevice.ContextData.Add("DeviceType", device.DeviceType);
                    itemDevice.Cursor = Cursors.Hand;

                    // The header holds the icon at Children[0] and the text at Children[1]. For
                    // device nodes, ChangeApplicationLanguage updates only the tooltip and leaves
                    // the nickname text unchanged.
                    StackPanel panelHeader = new StackPanel();
                    panelHeader.Orientation = Orientation.Horizontal;
                    panelHeader.ToolTip = itemDevice.Description;
                    Image imageHeader = new Image();
                    imageHeader.Height = 16;
                    imageHeader.Source = new BitmapImage(new Uri("Icons/IconMBusSlaveFunction.ico", UriKind.Relative));
                    panelHeader.Children.Add(imageHeader);
                    TextBlock textHeader = new TextBlock();
                    textHeader.FontSize = 12;
                    textHeader.FontWeight = fontWeightDevices;
                    textHeader.Text = itemDevice.Name;
                    textHeader.Margin = new Thickness(5, 0, 0, 0);
                    textHeader.VerticalAlignment = VerticalAlignment.Center;
                    panelHeader.Children.Add(textHeader);                    
                    itemDevice.Header = panelHeader;

                    item.Items.Add(itemDevice);

                    // This back-reference lets the update, addressing-mode and delete paths find
                    // and edit the node from the dictionary entry.
                    device.TreeviewItemDevice = itemDevice;
                }
            }            
        }

        /// <summary>
        /// The RS232 handler always uses the nickname "MediaHandlerRs232", so the old instance is
        /// removed before a new one with the new port settings and wires is added. The stored
        /// values are the ones later handed to the discover control.
        /// </summary>
        public void SetupSerialPort(string portName, string portBaudrate)
        {
            DedaloRemoveModuleDedaloMediaHandlerRs232();
            DedaloAddModuleMediaHandlerRs232(portName, portBaudrate);

            _portName = portName;
            _portBaudrate = portBaudrate;
        }

        /// <summary>
        /// A public entry point to the private device-module builder, used by
        /// SetDeviceAddressingMode; it does not touch the dictionary or the tree.
        /// </summary>
        public void DedaloAddEnergyCounter(string deviceInstanceNickname, EnergyCounterDevice device)
        {
            DedaloAddModuleMeasureDeviceMBusEnergyCounter(deviceInstanceNickname, device);
        }

        /// <summary>
        /// Removes only the server instance with that nickname; the dictionary and the tree stay as
        /// they are.
        /// </summary>
        public void DedaloRemoveEnergyCounter(string deviceInstanceNickname)
        {
            DedaloRemoveModuleMeasureDeviceMBusEnergyCounter(deviceInstanceNickname);
        }

        /// <summary>
        /// Changes a device's addressing mode everywhere. It builds a copy carrying the new mode
        /// and rewrites every ContextData key on the shared tree node. It then copies the fields
        /// onto the dictionary entry, and finally removes and re-adds the server module under the
        /// same nickname, because AddressMode is part of the module's configuration string.
        /// device.Uas must be present in the dictionary.
        /// </summary>
        public void SetDeviceAddressingMode(EnergyCounterDevice device, EnergyCounterDevice.AddressModes requiredAddressingMode)
        {
            EnergyCounterDevice newDevice = new EnergyCounterDevice();
            newDevice.AddressMode = requiredAddressingMode;
            newDevice.DelayDeviceEnquiry = device.DelayDeviceEnquiry;
            newDevice.DeviceType = device.DeviceType;
            newDevice.Nickname = device.Nickname;
            newDevice.PrimaryAddress = device.PrimaryAddress;
            newDevice.PrimaryAddressUserFriendly = device.PrimaryAddressUserFriendly;
            newDevice.SecondaryAddress = device.SecondaryAddress;
            // The copy shares the same TreeViewItem object, so the ContextData writes below change
            // the node actually shown in the tree.
            newDevice.TreeviewItemDevice = device.TreeviewItemDevice;
            newDevice.Uas = device.Uas;

            newDevice.TreeviewItemDevice.ContextData["PrimaryAddress"] = newDevice.PrimaryAddress;
            newDevice.TreeviewItemDevice.ContextData["PrimaryAddressUserFriendly"] = newDevice.PrimaryAddressUserFriendly;
            newDevice.TreeviewItemDevice.ContextData["SecondaryAddress"] = newDevice.SecondaryAddress;
            newDevice.TreeviewItemDevice.ContextData["Uas"] = newDevice.Uas;
            newDevice.TreeviewItemDevice.ContextData["Nickname"] = newDevice.Nickname;
            newDevice.TreeviewItemDevice.ContextData["AddressMode"] = requiredAddressingMode;
            newDevice.TreeviewItemDevice.ContextData["DeviceType"] = newDevice.DeviceType;

            // The entry is updated in place, so any other reference to the same device object sees
            // the new mode too.
            _dictionaryFieldDevices[newDevice.Uas].AddressMode = requiredAddressingMode;
            _dictionaryFieldDevices[newDevice.Uas].Nickname = newDevice.Nickname;
            _dictionaryFieldDevices[newDevice.Uas].PrimaryAddress = newDevice.PrimaryAddress;
            _dictionaryFieldDevices[newDevice.Uas].PrimaryAddressUserFriendly = newDevice.PrimaryAddressUserFriendly;
            _dictionaryFieldDevices[newDevice.Uas].SecondaryAddress = newDevice.SecondaryAddress;
            _dictionaryFieldDevices[newDevice.Uas].TreeviewItemDevice = newDevice.TreeviewItemDevice;

            // The old instance is removed first because the new one is added under the same
            // nickname.
            DedaloRemoveEnergyCounter(device.Nickname);
            DedaloAddEnergyCounter(newDevice.Nickname, newDevice);
        }

        /// <summary>
        /// Returns null until a culture has been applied by the constructor or by a language
        /// change.
        /// </summary>
        public string GetCurrentCulture()
        {
            return _culture;
        }

        #endregion

        #region Server callbacks

        //DedaloWcfProxyServer callbacks
        public void OnServerConnectionStatusChange(DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus status)
        {

            // Called by the proxy on connection changes. Only the first Connected event builds the
            // server-side pipeline; later ones just update reachability.
            switch (status)
            {
                case DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.Connected:
                    // Order matters. PulseGenerator and DeviceSelector must exist before the RS232
                    // handler wires itself to DeviceSelector, and before each device's wires refer
                    // to both of them. The RS232 port settings come from the app settings here,
                    // not from _portName.
                    if (_isFirstConnection)
                    {
                        DedaloAddModulePulseGenerator();
                        DedaloAddModuleDeviceSelector();
                        
                        DedaloAddModuleMediaHandlerRs232(ConfigurationManager.AppSettings["SerialPortName"], ConfigurationManager.AppSettings["SerialPortBaudrate"]);

                        // The extra thread lets this callback return at once. Dispatcher.Invoke
                        // then runs the device loading on the UI thread, which AddDevice needs
                        // because it creates tree items and looks up resources.
                        Thread t = new Thread(() => this.Dispatcher.Invoke(() =>
                        {
                            //Add all devices in the configuration file ClientConfiguration.xml
                            ConfigurationHelper.addDevicesFromConfig(AddDevice);
                        }));
                        t.SetApartmentState(ApartmentState.STA);
                        t.Start();


                        // Cleared right after the loading thread starts, so a later reconnect does
                        // not repeat the setup above.
                        _isFirstConnection = false;
                    }
                    
                    // Set on every Connected event, including the first, and forwarded to the
                    // shown control, if any.
                    _isServerReachable = true;

                    if (_currentShowedUserControl != null)
                    {
                        ((IUserControlCommand)_currentShowedUserControl).UpdateServerConnectionStatus(_isServerReachable);
                    }

                    break;
                // Only the flag changes and the shown control is told; server modules and local
                // devices stay as they are. Any other status value leaves state unchanged.
                case DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.NotConnected:
                    _isServerReachable = false;

                    if (_currentShowedUserControl != null)
                    {
                        ((IUserControlCommand)_currentShowedUserControl).UpdateServerConnectionStatus(_isServerReachable);
                    }

                    break;
            }
        }

        //DedaloWcfProxyServer callbacks
		public void OnFieldDeviceData(ConnectionPointTypeDeviceData data)
        {            
            // Only enqueues, so the proxy's callback returns at once. The background thread
            // handles items in arrival order, with up to about 100 ms of delay from its sleep.
            Queue queue = Queue.Synchronized(_queueFieldDeviceData);
            queue.Enqueue(data);
		}

        //DedaloWcfProxyServer callbacks
        public void OnFieldDeviceCommandReply(ConnectionPointTypeDeviceCommandReply reply)
        {
            // Exactly one reply is dropped per timeout: the first one to arrive after it, which is
            // then taken to be the late reply. For example, a command times out, the user sees the
            // refusal, and the late reply arrives and is discarded with the flag cleared; the next
            // reply is handled normally. Other replies go to a thread-pool worker.
            if (HasTimeoutLastRequest)
            {
                HasTimeoutLastRequest = false;  
                return;
            }

            //Dalegate to thread pool task
            ThreadPool.QueueUserWorkItem(new WaitCallback(OnFieldDeviceCommandReplyAsynchronousProcess), reply);            
        }

        //DedaloWcfProxyServer callbacks
        public void OnFieldDeviceDiagnostic(ConnectionPointTypeDeviceDiagnostic diagnostic)
        {
            //Dalegate to thread pool task
            ThreadPool.QueueUserWorkItem(new WaitCallback(OnFieldDeviceDiagnosticAsynchronousProcess), diagnostic);            
        }

        //DedaloWcfProxyServer callbacks
        public void OnServerCommandReply(ConnectionPointTypeModuleCommandReply reply)
        {
            //Doesn't handle server command reply
        }

        #endregion

        #endregion

        #region Construction\finalization

        /// <summary>
        /// ApplyApplicationCulture runs before InitializeComponent so that resources resolved while
        /// the XAML loads come from the dictionary for the saved language.
        /// </summary>
        public WindowMain()
        {
            ApplyApplicationCulture();
            InitializeComponent();

            // The handler map created here is replaced by InitializeMBusSlaveFunctionsHandlers in
            // Window_Loaded.
            _dictionaryFieldDevices = new Dictionary<Guid, EnergyCounterDevice>();
            _dictionaryTreeMBusSlaveFunctionsHandler = new Dictionary<MBusSlaveFunctions, UserControl>();

            //Configure log4net from log configuration file
            FileInfo applicationFile = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);
            // The logging configuration file sits next to the executable. ConfigureAndWatch also
            // reloads it whenever the file changes while the application runs.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(applicationFile.DirectoryName + @"\" + "LoggerConfiguration.xml"));            
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Startup order: launch the server process, build the loader from ClientConfiguration.xml,
        /// create the proxy (which needs the loader), build the tree and its handlers, then select
        /// the first node. The data thread starts last, after everything it reads exists.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartServerProcess();
            
            FileInfo applicationFile = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);
            
            _loader = new ModuleLoader(applicationFile.DirectoryName + @"\" + "ClientConfiguration.xml");
            _portName = ConfigurationManager.AppSettings["SerialPortName"];
            _portBaudrate = ConfigurationManager.AppSettings["SerialPortBaudrate"];

            AddModuleDedaloWcfProxyServer();

            InitializeTreeMBusSlaveFunctions();
            // Handlers must be registered before IsSelected is set on the first node, because that
            // raises SelectedItemChanged, which looks them up.
            InitializeMBusSlaveFunctionsHandlers();

            ((MBusSlaveFunctionsTreeViewItem)treeMBusSlaveFunctions.Items[0]).IsSelected = true;

            // The delete button stays disabled until an energy counter node is selected.
            toolbarButtonEnergyCounterDelete.IsEnabled = false;
            toolbarButtonEnergyCounterDelete.Content = this.FindResource("icontoolbarEnergyCounterDeleteDisabled");

            // The order English, Italian, French, German, Spanish fixes indices 0 to 4, which the
            // switch below, the menu handlers and
            // toolbarComboboxApplicationLanguage_SelectionChanged all assume.
            toolbarComboboxApplicationLanguage.Items.Add(this.FindResource("Globalization_WindowMain_menuMain_ApplicationLanguageEnglish").ToString());
            toolbarComboboxApplicationLanguage.Items.Add(this.FindResource("Globalization_WindowMain_menuMain_ApplicationLanguageItalian").ToString());
            toolbarComboboxApplicationLanguage.Items.Add(this.FindResource("Globalization_WindowMain_menuMain_ApplicationLanguageFrench").ToString());
            toolbarComboboxApplicationLanguage.Items.Add(this.FindResource("Globalization_WindowMain_menuMain_ApplicationLanguageGerman").ToString());
            toolbarComboboxApplicationLanguage.Items.Add(this.FindResource("Globalization_WindowMain_menuMain_ApplicationLanguageSpanish").ToString());

            // Setting SelectedIndex raises SelectionChanged, which calls
            // ChangeApplicationLanguage; that relabels the tree and rewrites culture.cfg with the
            // same value. A culture string matching no case, including one read with a trailing
            // newline, falls back to English.
            switch (ConfigurationLoadApplicationCulture())
            {
                case "en-US":
                    toolbarComboboxApplicationLanguage.SelectedIndex = 0;
                    break;
                case "it-IT":
                    toolbarComboboxApplicationLanguage.SelectedIndex = 1;
                    break;
                case "fr-FR":
                    toolbarComboboxApplicationLanguage.SelectedIndex = 2;
                    break;
                case "de-DE":
                    toolbarComboboxApplicationLanguage.SelectedIndex = 3;
                    break;
                case "es-ES":
                    toolbarComboboxApplicationLanguage.SelectedIndex = 4;
                    break;
                default:
                    toolbarComboboxApplicationLanguage.SelectedIndex = 0;
                    break;
            }

            // Runs after the tree is built, because it may recolor the tree and remove toolbar
            // items.
            ApplyApplicationCustomizationResaleSpecificCustomer();

            // Device data queued before this point waits in the queue until the thread's first
            // pass.
            _threadFieldDeviceData = new Thread(OnFieldDeviceDataAsynchronousProcess);
            _threadFieldDeviceData.Start();
        }

        /// <summary>
        /// Loops forever and ends only when Window_Closing aborts the thread. Each pass drains the
        /// queue and then sleeps 100 ms. HandleDeviceData runs on this thread, not the UI thread.
        /// Items dequeued while no control is shown are discarded.
        /// </summary>
        private void OnFieldDeviceDataAsynchronousProcess()
        {
            while (true)
            {
                Queue queue = Queue.Synchronized(_queueFieldDeviceData);
                while (queue.Count > 0)
                {
                    ConnectionPointTypeDeviceData data = (ConnectionPointTypeDeviceData)queue.Dequeue();

                    // The control is checked for each item, so data arriving during a view change
                    // reaches whichever control is current when it is dequeued.
                    if (_currentShowedUserControl != null)
                    {
                        lock (_lockHandleFieldDeviceData)
                        {
                            ((IUserControlCommand)_currentShowedUserControl).HandleDeviceData(data);
                        }
                    }
                }

                Thread.Sleep(100);
            }
        }

        //Used by thread pool
        private void OnFieldDeviceCommandReplyAsynchronousProcess(object state)
        {
            // Runs on a thread-pool thread. The reply goes to whichever control is shown when the
            // worker runs, and is dropped if none is.
            ConnectionPointTypeDeviceCommandReply reply = (ConnectionPointTypeDeviceCommandReply)state;

            if (_currentShowedUserControl == null)
            {
                return;
            }

            ((IUserControlCommand)_currentShowedUserControl).HandleDeviceCommandReply(reply);
        }
                        
        //Used by thread pool
        private void OnFieldDeviceDiagnosticAsynchronousProcess(object state)
        {            
            // Runs on a thread-pool thread, queued by OnFieldDeviceDiagnostic. Only the two
            // serial-line diagnostic types are handled; any other type is ignored.
            ConnectionPointTypeDeviceDiagnostic diagnostic = (ConnectionPointTypeDeviceDiagnostic)state;

            switch (diagnostic.DiagnosticType)
            {
                case ConnectionPointTypeDeviceDiagnostic.DiagnosticTypeIdentifier.DiscoveredSerialLineFieldDevice:
                    HandleServerDiagnosticDiscoveredSerialLineFieldDevice(diagnostic);
                    break;
                case ConnectionPointTypeDeviceDiagnostic.DiagnosticTypeIdentifier.SearchingSerialLineFieldDevice:
                    HandleServerDiagnosticSearchingSerialLineFieldDevice(diagnostic);
                    break;
            }           
        }

        /// <summary>
        /// Scan progress is forwarded only while the discover control is shown, and dropped
        /// otherwise.
        /// </summary>
        private void HandleServerDiagnosticSearchingSerialLineFieldDevice(ConnectionPointTypeDeviceDiagnostic diagnostic)
        {
            UserControlNetworkDiscover userControlNetworkDiscover = _currentShowedUserControl as UserControlNetworkDiscover;
            if (_currentShowedUserControl == null || userControlNetworkDiscover == null)
            {
                return;
            }

            //Forwarding to show network
            ((IUserControlCommand)_currentShowedUserControl).HandleDiagnostic(diagnostic);            
        }

        /// <summary>
        /// Forwards a discovered device to the discover control only when it is not already known.
        /// A known device matches on the physical address first. Then, if the diagnostic carries no
        /// logical address, that match alone suppresses it; if it carries one, the secondary
        /// address must match too. Example: with a known device at primary "3" and secondary
        /// "12345678", a report of physical "3" with logical "87654321" is forwarded, while
        /// physical "3" with no logical address is not.
        /// </summary>
        private void HandleServerDiagnosticDiscoveredSerialLineFieldDevice(ConnectionPointTypeDeviceDiagnostic diagnostic)
        {
            foreach (KeyValuePair<Guid, EnergyCounterDevice> device in _dictionaryFieldDevices)
            {
                if (device.Value.PrimaryAddress == diagnostic.DiagnosticParameterCollection[ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DevicePhysicalAddress])
                {
                    if (!diagnostic.DiagnosticParameterCollection.ContainsKey(ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DeviceLogicalAddress) ||
                        device.Value.SecondaryAddress == diagnostic.DiagnosticParameterCollection[ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DeviceLogicalAddress])
                    {
                        return;
                    }
                }
            }

            // The known-device check runs first, so repeat reports are dropped even when the
            // discover control is shown.
            UserControlNetworkDiscover userControlNetworkDiscover = _currentShowedUserControl as UserControlNetworkDiscover;
            if (_currentShowedUserControl == null || userControlNetworkDiscover == null)
            {
                return;
            }

            //Forwarding to show network
            ((IUserControlCommand)_currentShowedUserControl).HandleDiagnostic(diagnostic);            
        }
        
        /// <summary>
        /// Shutdown order: stop the shown control, destroy the proxy module (which needs the
        /// loader), dispose the loader, kill the server process, then abort the data thread.
        /// Clearing the shown control first makes pending data items and pool workers find nothing
        /// to call.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_currentShowedUserControl != null)
            {
                ((IUserControlCommand)_currentShowedUserControl).Stop();
                _currentShowedUserControl = null;
            }
            
            RemoveModuleDedaloWcfProxyServer();

            // _loader is static; setting it to null after Dispose stops a second Dispose if this
            // runs twice.
            if (_loader != null)
            {
                _loader.Dispose();
                _loader = null;
            }
            
            StopServerProcess();
            if (_threadFieldDeviceData != null)
            {
                _threadFieldDeviceData.Abort();
            }            
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void menuMain_ApplicationExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void menuMain_ApplicationInformation_Click(object sender, RoutedEventArgs e)
        {
            Hashtable confData = (Hashtable)ConfigurationManager.GetSection("ClientCustomizationForCustomerReselling");
            if (confData == null)
            {
                return;
            }

            string applicationTitle = confData["ApplicationTitle"] as string;
            string applicationCopyright = confData["ApplicationCopyright"] as string;

            MessageBox.Show(applicationTitle + "\n" + applicationCopyright,
                            this.FindResource("Globalization_WindowMain_menuMain_ApplicationInformationToolTip").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);

        }

        private void menuMain_Help_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each language menu item only moves the combo box; the actual switch happens in its
        /// SelectionChanged handler.
        /// </summary>
        private void menuMain_ApplicationLanguageEnglish_Click(object sender, RoutedEventArgs e)
        {
            toolbarComboboxApplicationLanguage.SelectedIndex = 0;
        }

        private void menuMain_ApplicationLanguageItalian_Click(object sender, RoutedEventArgs e)
        {
            toolbarComboboxApplicationLanguage.SelectedIndex = 1;
        }

        private void menuMain_ApplicationLanguageFrench_Click(object sender, RoutedEventArgs e)
        {
            toolbarComboboxApplicationLanguage.SelectedIndex = 2;
        }

        private void menuMain_ApplicationLanguageGerman_Click(object sender, RoutedEventArgs e)
        {
            toolbarComboboxApplicationLanguage.SelectedIndex = 3;
        }

        private void menuMain_ApplicationLanguageSpanish_Click(object sender, RoutedEventArgs e)
        {
            toolbarComboboxApplicationLanguage.SelectedIndex = 4;
        }

        /// <summary>
        /// Maps combo box indices to culture names. Index -1, which occurs when nothing is
        /// selected, matches no case and changes nothing.
        /// </summary>
        private void toolbarComboboxApplicationLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch ((sender as ComboBox).SelectedIndex)
            {
                case 0:
                    ChangeApplicationLanguage("en-US");
                    break;
                case 1:
                    ChangeApplicationLanguage("it-IT");
                    break;
                case 2:
                    ChangeApplicationLanguage("fr-FR");
                    break;
                case 3:
                    ChangeApplicationLanguage("de-DE");
                    break;
                case 4:
                    ChangeApplicationLanguage("es-ES");
                    break;
            }           
        }

        /// <summary>
        /// Selecting the node raises SelectedItemChanged, which shows the add-slave control.
        /// Nothing happens if the Network node or its child is missing.
        /// </summary>
        private void menuMain_EnergyCounterAdd_Click(object sender, RoutedEventArgs e)
        {
            //Navigate to "add slave manually"
            foreach (MBusSlaveFunctionsTreeViewItem deviceFunctionNode in this.treeMBusSlaveFunctions.Items)
            {
                if (deviceFunctionNode.Identifier == (int) MBusSlaveFunctions.Network)
                {
                    foreach (MBusSlaveFunctionsTreeViewItem subNode in deviceFunctionNode.Items)
                    {
                        if (subNode.Identifier == (int)MBusSlaveFunctions.NetworkManuallyAddSlave)
                        {
                            subNode.IsSelected = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The toolbar and menu delete share the context menu's logic. The null event args are
        /// never read there.
        /// </summary>
        private void menuMain_EnergyCounterDelete_Click(object sender, RoutedEventArgs e)
        {            
            //Move logic into context menu handler
            OnContextMenuItemDeleteClick(this, null);                        
        }
        
        /// <summary>
        /// The delete button is disabled first and enabled again only when an energy counter ends
        /// up shown. Group nodes whose handler is null return early, so the previous control stays
        /// shown and running. Otherwise the old control is stopped before the new one replaces it.
        /// </summary>
        private void treeMBusSlaveFunctions_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            toolbarButtonEnergyCounterDelete.IsEnabled = false;
            toolbarButtonEnergyCounterDelete.Content = this.FindResource("icontoolbarEnergyCounterDeleteDisabled");

            if (!ExistMBusSlaveFunctionsHandler((MBusSlaveFunctions)(((MBusSlaveFunctionsTreeViewItem)e.NewValue).Identifier)))
            {
                return;
            }

            //Exit from current user control
            if (_currentShowedUserControl != null)
            {
                ((IUserControlCommand)_currentShowedUserControl).Stop();
            }

            // Recorded before the control is shown, because the delete and UAS-update paths read
            // it later.
            _currentSelectedTreeViewItem = ((MBusSlaveFunctionsTreeViewItem)e.NewValue);

            ShowMBusSlaveFunctionsHandler((MBusSlaveFunctions)(((MBusSlaveFunctionsTreeViewItem)e.NewValue).Identifier));

            // The discover control receives the current baud rate each time it is shown, including
            // a value changed through SetupSerialPort.
            if (_currentShowedUserControl is UserControlNetworkDiscover)
            {
                ((UserControlNetworkDiscover)_currentShowedUserControl).SerialPortBaudrate = _portBaudrate;
            }

            // The field device status panel is visible only while an energy counter is shown.
            statusbarMainPanelFieldDeviceConnectionStatus.Visibility = Visibility.Hidden;

            // The shared energy counter control is loaded with the selected device's values from
            // ContextData. Casts are unchecked, so each key must hold the type written by
            // AddDevice.
            if (_currentShowedUserControl is UserControlEnergyCounter)
            {
                statusbarMainPanelFieldDeviceConnectionStatus.Visibility = Visibility.Visible;

                ((UserControlEnergyCounter)_currentShowedUserControl).PrimaryAddress = (string)((MBusSlaveFunctionsTreeViewItem)e.NewValue).ContextData["PrimaryAddress"];
                ((UserControlEnergyCounter) _currentShowedUserControl).PrimaryAddressUserFriendly = (string)((MBusSlaveFunctionsTreeViewItem)e.NewValue).ContextData["PrimaryAddressUserFriendly"];
                ((UserControlEnergyCounter)_currentShowedUserControl).SecondaryAddress = (string)((MBusSlaveFunctionsTreeViewItem)e.NewValue).ContextData["SecondaryAddress"];
                ((UserControlEnergyCounter)_currentShowedUserControl).UasDevice = (Guid)((MBusSlaveFunctionsTreeViewItem)e.NewValue).ContextData["Uas"];
                ((UserControlEnergyCounter)_currentShowedUserControl).Nickname = (string)((MBusSlaveFunctionsTreeViewItem)e.NewValue).ContextData["Nickname"];
                ((UserControlEnergyCounter)_currentShowedUserControl).AddressMode = (EnergyCounterDevice.AddressModes)((MBusSlaveFunctionsTreeViewItem)e.NewValue).ContextData["AddressMode"];
                ((UserControlEnergyCounter)_currentShowedUserControl).DeviceType = (EnergyCounterDevice.DeviceTypes)((MBusSlaveFunctionsTreeViewItem)e.NewValue).ContextData["DeviceType"];

                toolbarButtonEnergyCounterDelete.IsEnabled = true;
                toolbarButtonEnergyCounterDelete.Content = this.FindResource("icontoolbarEnergyCounterDelete");
            }

            // Start runs after all properties are set, so the control starts with the right device
            // and the current reachability.
            if (_currentShowedUserControl != null)
            {
                //Init user control
                ((IUserControlCommand)_currentShowedUserControl).Start(_isServerReachable);
            }
        }

        /// <summary>
        /// A new context menu is built on each right-click while an energy counter is shown. It is
        /// attached to _currentSelectedTreeViewItem, the node last selected, not to the node under
        /// the pointer.
        /// </summary>
        private void treeMBusSlaveFunctions_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(_currentShowedUserControl is UserControlEnergyCounter))
            {
                return;
            }

            ContextMenu contextMenu = new ContextMenu();
            contextMenu.Background = Brushes.White;
            contextMenu.BorderBrush = Brushes.Green;            
            
            Image imageDelete = new Image();
            imageDelete.Height = 16;
            imageDelete.Source = new BitmapImage(new Uri("Icons/IconEnergyCounterDeletePopupMenu.ico", UriKind.Relative));
            
            System.Windows.Controls.MenuItem deleteMenuItem = new System.Windows.Controls.MenuItem();
            deleteMenuItem.Header = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_DeleteCounter").ToString();
            deleteMenuItem.Icon = imageDelete;
            deleteMenuItem.Click += OnContextMenuItemDeleteClick;
            contextMenu.Items.Add(deleteMenuItem);

            _currentSelectedTreeViewItem.ContextMenu = contextMenu;            
        }

        /// <summary>
        /// Deletes the device shown in the energy counter control. If more than one device shares
        /// its primary address, the user is warned and may cancel. The server module is removed,
        /// and a lone remaining partner is returned to Primary mode. Finally the device is removed
        /// from the configuration file, the tree and the dictionary. When the selected node has no
        /// handler, or its handler is not an energy counter, nothing happens.
        /// </summary>
        private void OnContextMenuItemDeleteClick(object sender, RoutedEventArgs e)
        {
            UserControl userControlTemp = null;

            if (!_dictionaryTreeMBusSlaveFunctionsHandler.TryGetValue((MBusSlaveFunctions)_currentSelectedTreeViewItem.Identifier, out userControlTemp))
            {
                //No user control handler needed for this menu item
                return;
            }
                        
            UserControlEnergyCounter energyCounter = userControlTemp as UserControlEnergyCounter;
            if (energyCounter == null)
            {
                return;
            }

            // The count includes the device being deleted, so more than 1 means at least one other
            // device shares the address.
            List<EnergyCounterDevice> conflictDevices = GetDevicesByAddress(energyCounter.PrimaryAddress);
            if (conflictDevices.Count > 1)
            {
                MessageBoxResult msgResult = MessageBox.Show(Application.Current.MainWindow,
                                                             "To avoid conflicts please switch-off physical device or change its primary address using its secondary",
                                                             "Warning",
                                                             MessageBoxButton.OKCancel,
                                                             MessageBoxImage.Exclamation);
                if (msgResult == MessageBoxResult.Cancel)
                {
                    return;                 
                }
            }

            DedaloRemoveModuleMeasureDeviceMBusEnergyCounter(energyCounter.Nickname);
            // The dictionary still holds the device being deleted, so a count of 2 means exactly
            // one other device will remain. Example: A and B both at primary "5" in Secondary
            // mode; deleting B gives a count of 2, and A is switched back to Primary. With three
            // devices the count is 3, and the survivors stay in Secondary mode.
            conflictDevices = GetDevicesByAddress(energyCounter.PrimaryAddress);
            if (conflictDevices.Count == 2)
            {
                //Reset secondary address mode
                foreach (EnergyCounterDevice device in conflictDevices)
                {
                    // The deleted device is recognized by nickname, not by Uas.
                    if (device.Nickname == energyCounter.Nickname)
                    {
                        //Is the one marked for deleting
                        continue;
                    }
                    if (device.AddressMode == EnergyCounterDevice.AddressModes.Secondary)
                    {
                        SetDeviceAddressingMode(device, EnergyCounterDevice.AddressModes.Primary);
                    }
                }
            }

            //Remove editing tree node
            foreach (MBusSlaveFunctionsTreeViewItem item in treeMBusSlaveFunctions.Items)
            {
                if (item.Identifier == (int)MBusSlaveFunctions.Devices)
                {
                    //Remove the configuration fom Client CLonfiguration
                    ConfigurationHelper.removeDeviceFromConfFile(energyCounter.Nickname);
                    // The node is found through the dictionary entry's back-reference. The entry
                    // is removed only after that, since the lookup needs it.
                    item.Items.Remove(_dictionaryFieldDevices[energyCounter.UasDevice].TreeviewItemDevice);

                    //Remove device from master tree
                    _dictionaryFieldDevices.Remove(energyCounter.UasDevice);

                    break;
                }
            }
        }

        #endregion

        #region Application culture\customization methods

        /// <summary>
        /// Applies the saved culture at startup. The merged dictionaries are copied first, so the
        /// search and the later remove/add work against a fixed list. Without the customization
        /// section it returns before reading culture.cfg, which leaves the thread cultures at their
        /// defaults and _culture null.
        /// </summary>
        public void ApplyApplicationCulture()
        {
            List<ResourceDictionary> mergedDictionaries = new List<ResourceDictionary>();
            foreach (ResourceDictionary rd in Application.Current.Resources.MergedDictionaries)
            {
                mergedDictionaries.Add(rd);
            }
            
            Hashtable confData = (Hashtable)ConfigurationManager.GetSection("ClientCustomizationForCustomerReselling");
            if (confData == null)
            {
                return;
            }

            string requestedCulture = ConfigurationLoadApplicationCulture();
            string requestedCultureResources;

            // en-US uses the base dictionary file; any other culture maps to a suffixed name, for
            // example "it-IT" gives DictionaryStringResources.it-IT.xaml.
            if (requestedCulture == "en-US")
            {
                requestedCultureResources = @"DictionaryStringResources.xaml";
            }
            else
            {
                requestedCultureResources = string.Format(@"DictionaryStringResources.{0}.xaml", requestedCulture);
            }

            ResourceDictionary requestedCultureResourceDictionary = mergedDictionaries.FirstOrDefault(d => d.Source.OriginalString == requestedCultureResources);
            // An unknown culture falls back to the base dictionary, but the thread cultures below
            // are still set to the requested name.
            if (requestedCultureResourceDictionary == null)
            {
                requestedCultureResources = @"DictionaryStringResources.xaml";
                requestedCultureResourceDictionary = mergedDictionaries.FirstOrDefault(d => d.Source.OriginalString == requestedCultureResources);
            }

            if (requestedCultureResourceDictionary == null)
            {
                return;
            }

            // Moving the dictionary to the end of MergedDictionaries makes its keys win, because
            // lookups use the last merged dictionary that defines a key.
            Application.Current.Resources.MergedDictionaries.Remove(requestedCultureResourceDictionary);
            Application.Current.Resources.MergedDictionaries.Add(requestedCultureResourceDictionary);

            // CreateSpecificCulture gives a specific culture for number and date formatting. UI
            // culture accepts the name as given.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(requestedCulture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(requestedCulture);

            _culture = requestedCulture;
        }

        /// <summary>
        /// A static helper that encrypts the customization section in the executable's config file
        /// with the DPAPI-based provider. It does nothing when the section is absent or already
        /// protected. ForceSave with a Full save writes the section even though no value changed,
        /// and RefreshSection makes the next GetSection read the saved file.
        /// </summary>
        public static void EncryptApplicationCustomizationResaleSpecificCustomer()
        {
            Configuration conf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConfigurationSection confCustomers = conf.Sections.Get("ClientCustomizationForCustomerReselling");

            if (confCustomers == null)
            {
                return;
            }

            if (confCustomers.SectionInformation.IsProtected)
            {
                return;
            }

            confCustomers.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
            confCustomers.SectionInformation.ForceSave = true;
            
            conf.Save(ConfigurationSaveMode.Full);

            ConfigurationManager.RefreshSection("ClientCustomizationForCustomerReselling");
        }

        /// <summary>
        /// Runs the same dictionary swap and culture change as ApplyApplicationCulture, without
        /// requiring the customization section. Tree labels were copied as plain strings when the
        /// nodes were built, so they do not follow the swap and are rewritten below. Every cached
        /// control then reloads its resources, and the culture is saved to culture.cfg. If not even
        /// the base dictionary is found, it returns before persisting anything.
        /// </summary>
        private void ChangeApplicationLanguage(string requestedCulture)
        {
            List<ResourceDictionary> mergedDictionaries = new List<ResourceDictionary>();
            foreach (ResourceDictionary rd in Application.Current.Resources.MergedDictionaries)
            {
                mergedDictionaries.Add(rd);
            }

            string requestedCultureResources;
            if (requestedCulture == "en-US")
            {
                requestedCultureResources = @"DictionaryStringResources.xaml";
            }
            else
            {
                requestedCultureResources = string.Format(@"DictionaryStringResources.{0}.xaml", requestedCulture);
            }

            ResourceDictionary requestedCultureResourceDictionary = mergedDictionaries.FirstOrDefault(d => d.Source.OriginalString == requestedCultureResources);
            if (requestedCultureResourceDictionary == null)
            {
                requestedCultureResources = @"DictionaryStringResources.xaml";
                requestedCultureResourceDictionary = mergedDictionaries.FirstOrDefault(d => d.Source.OriginalString == requestedCultureResources);
            }

            if (requestedCultureResourceDictionary == null)
            {
                return;
            }

            Application.Current.Resources.MergedDictionaries.Remove(requestedCultureResourceDictionary);
            Application.Current.Resources.MergedDictionaries.Add(requestedCultureResourceDictionary);

            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(requestedCulture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(requestedCulture);
            
            // Set before the relabeling, so a control that calls GetCurrentCulture during
            // ReloadUserInterfaceResources sees the new value.
            _culture = requestedCulture;
            
            //Change static Main Window strings
            foreach (MBusSlaveFunctionsTreeViewItem item in treeMBusSlaveFunctions.Items)
            {
                #region Tree general
                if (item.Identifier == (int)MBusSlaveFunctions.ApplicationSetup)
                {
                    item.Name = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeApplicationSetup").ToString();
                    item.Description = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeApplicationSetupDescription").ToString();
                    StackPanel headerApplicationNode = item.Header as StackPanel;
                    if (headerApplicationNode != null)
                    {
                        headerApplicationNode.ToolTip = item.Description;
                        // Relies on the header layout from InitializeTreeMBusSlaveFunctions, with
                        // the label TextBlock at Children[1].
                        TextBlock textBlock = (headerApplicationNode.Children[1] as TextBlock);
                        textBlock.Text = item.Name;
                    }
                }
                else if (item.Identifier == (int)MBusSlaveFunctions.Devices)
                {
                    item.Name = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeDevices").ToString();
                    item.Description = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeDevicesDescription").ToString();
                    StackPanel headerApplicationNode = item.Header as StackPanel;
                    if (headerApplicationNode != null)
                    {
                        headerApplicationNode.ToolTip = item.Description;
                        TextBlock textBlock = (headerApplicationNode.Children[1] as TextBlock);
                        textBlock.Text = item.Name;
                    }

                    //Dynamic tree item energy counters
                    foreach (MBusSlaveFunctionsTreeViewItem deviceFunctionNode in item.Items)
                    {
                        // Device nodes keep their nickname as the label; only the translated
                        // description and tooltip are rebuilt around it.
                        deviceFunctionNode.Description =
                            this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeDeviceDescription").ToString() + " " + deviceFunctionNode.Name;                      

                        headerApplicationNode = deviceFunctionNode.Header as StackPanel;
                        if (headerApplicationNode != null)
                        {
                            headerApplicationNode.ToolTip = deviceFunctionNode.Description;
                        }
                    }
                }
                else if (item.Identifier == (int)MBusSlaveFunctions.Network)
                {
                    item.Name = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeNetwork").ToString();
                    item.Description = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeNetworkDescription").ToString();
                    StackPanel headerApplicationNode = item.Header as StackPanel;
                    if (headerApplicationNode != null)
                    {
                        headerApplicationNode.ToolTip = item.Description;
                        TextBlock textBlock = (headerApplicationNode.Children[1] as TextBlock);
                        textBlock.Text = item.Name;
                    }


                    // Under Network only the two known child identifiers are relabeled; any other
                    // child is left as it is.
                    foreach (MBusSlaveFunctionsTreeViewItem networkFunctionsNode in item.Items)
                    {
                        if (networkFunctionsNode.Identifier == (int)MBusSlaveFunctions.NetworkManuallyAddSlave)
                        {
                            networkFunctionsNode.Name = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeNetworkAddSlave").ToString();
                            networkFunctionsNode.Description = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeNetworkAddSlaveDescription").ToString();
                            headerApplicationNode = networkFunctionsNode.Header as StackPanel;
                            if (headerApplicationNode != null)
                            {
                                headerApplicationNode.ToolTip = networkFunctionsNode.Description;
                                TextBlock textBlock = (headerApplicationNode.Children[1] as TextBlock);
                                textBlock.Text = networkFunctionsNode.Name;
                            }
                        }

                        if (networkFunctionsNode.Identifier == (int)MBusSlaveFunctions.NetworkDiscover)
                        {
                            networkFunctionsNode.Name = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeNetworkDiscover").ToString();
                            networkFunctionsNode.Description = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeNetworkDiscoverDescription").ToString();
                            headerApplicationNode = networkFunctionsNode.Header as StackPanel;
                            if (headerApplicationNode != null)
                            {
                                headerApplicationNode.ToolTip = networkFunctionsNode.Description;
                                TextBlock textBlock = (headerApplicationNode.Children[1] as TextBlock);
                                textBlock.Text = networkFunctionsNode.Name;
                            }
                        }
                    }
                }
                #endregion
            }

            // Group functions map to null controls, which the as-cast turns into a skip.
            foreach (KeyValuePair<MBusSlaveFunctions, UserControl> pair in _dictionaryTreeMBusSlaveFunctionsHandler)
            {
                IUserControlCommand userControlCommand = pair.Value as IUserControlCommand;
                if (userControlCommand != null)
                {
                    userControlCommand.ReloadUserInterfaceResources();   
                }
            }

            // Runs on every language change, including the one raised by Window_Loaded at startup.
            ConfigurationSaveApplicationCulture(requestedCulture);            
        }

        /// <summary>
        /// Rebrands the window from the customization section and returns at once if that section
        /// is absent. The logo and icon paths are joined to the current working directory, not to
        /// the executable's folder. Missing keys leave null values, which the "Yes" and "No" checks
        /// treat as neither.
        /// </summary>
        private void ApplyApplicationCustomizationResaleSpecificCustomer()
        {
            Hashtable confData = (Hashtable)ConfigurationManager.GetSection("ClientCustomizationForCustomerReselling");
            if (confData == null)
            {
                return;
            }
                        
            //Logo image
            string logoImageFilename = Directory.GetCurrentDirectory() + @"\" + (confData["LogoFilename"] as string);
            BitmapImage imageLogoImageSource = new BitmapImage();
            imageLogoImageSource.BeginInit();
            imageLogoImageSource.UriSource = new Uri(logoImageFilename, UriKind.RelativeOrAbsolute);
            imageLogoImageSource.EndInit();
            imageLogo.Source = imageLogoImageSource;
                    
            //Application icon
            string applicationIconFilename = Directory.GetCurrentDirectory() + @"\" + (confData["ApplicationIconFilename"] as string);
            // The icon file must exist and be a valid .ico; the window uses its first frame.
            IconBitmapDecoder applicationIconSourceDecoder = new IconBitmapDecoder(new FileStream(applicationIconFilename, FileMode.Open), BitmapCreateOptions.None, BitmapCacheOption.Default);
            this.Icon = applicationIconSourceDecoder.Frames[0];

            //Application title
            string applicationTitle = confData["ApplicationTitle"] as string;
            this.Title = applicationTitle;

            //Application copyright        
            string applicationCopyright = confData["ApplicationCopyright"] as string;
            this.labelCopyright.Content = applicationCopyright;            

            //Application backgrounds color
            string windowsBackgroundColor = confData["WindowsBackgroundColor"] as string;

            //Application gradient enabled
            string windowsBackgroundColorGradientEnabled = confData["WindowsBackgroundGradient"] as string;
            
            //Application gradient straight enabled
            string windowsBackgroundColorGradientStraightEnabled = confData["WindowsBackgroundGradientStraight"] as string;
            
            // WindowsBackgroundColor must be a string ColorConverter accepts, such as "#FF336699"
            // or "LightBlue", because it is converted in both branches.
            if (windowsBackgroundColorGradientEnabled == "Yes")
            {
                // A vertical gradient from the top edge (0,0) to the bottom edge (0,1).
                LinearGradientBrush windowBackgroundGradientBrushTemp = new LinearGradientBrush();
                windowBackgroundGradientBrushTemp.StartPoint = new Point(0, 0);
                windowBackgroundGradientBrushTemp.EndPoint = new Point(0, 1);
                Color requestedColor = (Color)ColorConverter.ConvertFromString(windowsBackgroundColor);
                Color lateralWindowBackgroundEndColor;
                if (windowsBackgroundColorGradientStraightEnabled == "Yes")
                {
                    lateralWindowBackgroundEndColor = requestedColor;
                }
                else
                {
                    lateralWindowBackgroundEndColor = Colors.White;
                }
                // By offset, the stops run: 0.0 is the requested color in straight mode and white
                // otherwise, 0.1 is the requested color, and 1.0 is white. So straight mode is
                // solid color at the top fading to white, while the other mode adds a short white
                // band above the color.
                windowBackgroundGradientBrushTemp.GradientStops.Add(new GradientStop(lateralWindowBackgroundEndColor, 0.0));
                windowBackgroundGradientBrushTemp.GradientStops.Add(new GradientStop(Colors.White, 1.0));
                windowBackgroundGradientBrushTemp.GradientStops.Add(new GradientStop(requestedColor, 0.1));

                // The tree and the working area share one brush object.
                treeMBusSlaveFunctions.Background = windowBackgroundGradientBrushTemp;
                gridWorkingAreaMBusSlave.Background = windowBackgroundGradientBrushTemp;
            }
            else
            {
                SolidColorBrush windowBackgroundColorBrushTemp = new SolidColorBrush((Color)ColorConverter.ConvertFromString(windowsBackgroundColor));
                
                treeMBusSlaveFunctions.Background = windowBackgroundColorBrushTemp;
                gridWorkingAreaMBusSlave.Background = windowBackgroundColorBrushTemp;
            }

            //Application main menu
            string showApplicationMainMenu = confData["ShowApplicationMainMenu"] as string;
            // Only the exact string "No" hides an element; any other value, or a missing key,
            // keeps it.
            if (showApplicationMainMenu == "No")
            {
                applicationMainBar.Children.Remove(panelMainMenu);                
            }

            //Application energy counter management
            string showApplicationToolbarDeviceCommands = confData["ShowApplicationToolbarDeviceCommands"] as string;
            //Application language selection
            string showApplicationToolbarLanguageSelection = confData["ShowApplicationToolbarLanguageSelection"] as string;

            if (showApplicationToolbarDeviceCommands == "No")
            {
                toolbarMainApplication.Items.Remove(toolbarButtonEnergyCounterAdd);
                toolbarMainApplication.Items.Remove(toolbarButtonEnergyCounterDelete);
            }
            if (showApplicationToolbarLanguageSelection == "No")
            {
                toolbarMainApplication.Items.Remove(toolbarComboboxApplicationLanguage);
            }            
        }
        
        #endregion

        #region Private methods

        /// <summary>
        /// An empty setting launches nothing but still marks the first connection, so a server
        /// started some other way still gets the one-off setup. Otherwise every running process
        /// whose name starts with the derived name is killed and awaited, and then a fresh one is
        /// started hidden.
        /// </summary>
        private void StartServerProcess()
        {            
            string fullNameServerProcessToStart = ConfigurationManager.AppSettings["FullNameServerProcessToStart"];
            string argumentsServerProcessToStart = ConfigurationManager.AppSettings["ArgumentsServerProcessToStart"];

            if (string.IsNullOrEmpty(fullNameServerProcessToStart))
            {
                _isFirstConnection = true;
                return;
            }

            // The process name is the text after the first backslash, up to the first dot.
            // Example: "Bin\\Host.exe" becomes "Bin\\Host.exe" minus "Bin\\", then "Host".
            string serverProcessName = fullNameServerProcessToStart.Substring((fullNameServerProcessToStart.IndexOf("\\") + 1));
            serverProcessName = serverProcessName.Substring(0, serverProcessName.IndexOf("."));
            
            //Server is already running
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                // StartsWith also matches longer names with the same prefix, for example
                // "HostHelper" for "Host".
                if (process.ProcessName.StartsWith(serverProcessName))
                {
                    process.Kill();
                    // Polls every 100 ms, so the new instance starts only after each old one has
                    // exited.
                    while (!process.HasExited)
                    {
                        Thread.Sleep(100);  
                    }                    
                }
            }

            if (fullNameServerProcessToStart.Length == 0)
            {
                return;
            }
            
            _serverProcess = new Process();
            _serverProcess.StartInfo.Arguments = argumentsServerProcessToStart;
            _serverProcess.StartInfo.FileName = fullNameServerProcessToStart;
            _serverProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            _serverProcess.Start();
            
            _isFirstConnection = true;
        }

        /// <summary>
        /// Kills the process this window started, if it is still running. HasExited and Kill throw
        /// InvalidOperationException in some states, for example when the process exits between the
        /// check and the kill; that exception is ignored.
        /// </summary>
        private void StopServerProcess()
        {
            if (_serverProcess == null)
            {
                return;
            }
            try
            {
                if (!_serverProcess.HasExited)
                {
                    _serverProcess.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Creates the proxy module from an inline XML declaration through the loader, which must
        /// already exist. The endpoint name in the declaration must match a client endpoint in the
        /// application config. RegisterListener makes this window receive the INotification
        /// callbacks.
        /// </summary>
        private void AddModuleDedaloWcfProxyServer()
        {
            _contextModuleDedaloWcfProxyServer = new DynamicModuleContext();

            _contextModuleDedaloWcfProxyServer.wires = new List<Wire>();   
            
            string moduleDeclaration =
                @"<Module assembly=""DedaloClient"" type=""NorveTia.DedaloClient.DedaloWcfProxyServer"" nickname=""DedaloWcfProxyServer""><Configuration><Property name=""WcfEndpointConfigurationName"" value=""PelsaRexEndpoint_IPelsaRexCommand""/></Configuration></Module>";

            _contextModuleDedaloWcfProxyServer.module = _loader.CreateModule(moduleDeclaration, true);

            //INotification interface
            ((DedaloWcfProxyServer)_contextModuleDedaloWcfProxyServer.module).RegisterListener(this);
        }

        /// <summary>
        /// Destroys the proxy's wires and then the module. The wires check covers the case where
        /// AddModuleDedaloWcfProxyServer never ran and the struct is still default.
        /// </summary>
        private void RemoveModuleDedaloWcfProxyServer()
        {
            if (_contextModuleDedaloWcfProxyServer.wires != null)
            {
                foreach (Wire wire in _contextModuleDedaloWcfProxyServer.wires)
                {
                    _loader.DestroyWire(wire);
                }
            }

            if (_loader != null)
            {
                _loader.DestroyModule(_contextModuleDedaloWcfProxyServer.module, true);
            }            
        }

        /// <summary>
        /// Sends six commands that create a measuring module for one device and connect it into the
        /// server pipeline. The module type depends on DeviceType. Its configuration is built by
        /// concatenating the device's Uas, addresses, enquiry delay and AddressMode name, for
        /// example "Secondary". Wires refer to other modules by nickname, so these strings must
        /// match the nicknames used when PulseGenerator and DeviceSelector were created. Any
        /// failing command is swallowed by ExecuteServerCommand.
        /// </summary>
        private void DedaloAddModuleMeasureDeviceMBusEnergyCounter(string deviceInstanceNickname, EnergyCounterDevice device)
        {
            ConnectionPointTypeModuleCommand command1 = new ConnectionPointTypeModuleCommand();
            command1.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command1.Sender = null;
            command1.TimeStamp = DateTime.Now;

            command1.CommandIdentifier = Guid.NewGuid();
            //Create Module Command
            command1.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            command1.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleAssembly, "PelsaRex"); //Pelsarex module library
            // EC1M32A devices get their own module type; every other device type uses the generic
            // energy counter module.
            if (device.DeviceType == (EnergyCounterDevice.DeviceTypes.EC1M32A))
            {
                command1.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleType, "NorveTia.PelsaRex.MBus.MeasureDeviceMBusEnergyCounterEC1M32A");
            }
            else
            {
                command1.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleType, "NorveTia.PelsaRex.MBus.MeasureDeviceMBusEnergyCounter");    
            }                                                               //Pelsarex module
            // The nickname is the server-side identity of the instance; removal and re-creation
            // address it by this string.
            command1.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.InstanceNickname,             deviceInstanceNickname);
            command1.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleConfiguration,
                                                    "<Property name=\"Uas\" value=\"" + device.Uas.ToString() + "\"/>" +
                                                    "<Property name=\"PrimaryAddress\" value=\"" + device.PrimaryAddress + "\"/>" +
                                                    "<Property name=\"SecondaryAddress\" value=\"" + device.SecondaryAddress + "\"/>" +
                                                    "<Property name=\"TimeoutWaitDeviceReply\" value=\"10000\"/>" +
                                                    "<Property name=\"DelayDeviceEnquiry\" value=\"" + device.DelayDeviceEnquiry + "\"/>" +
                                                    "<Property name=\"AddressMode\" value=\"" + Enum.GetName(typeof(EnergyCounterDevice.AddressModes), device.AddressMode) + "\"/>" +
                                                    "<Property name=\"ExclusiveEnquireMultiframeData\" value=\"true\"/>");
            // This instance command must run before any wire that names deviceInstanceNickname.
            command1.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleInstance;
                         

            //Wire Pulse generator output to device input
            ConnectionPointTypeModuleCommand command2 = new ConnectionPointTypeModuleCommand();
            command2.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command2.Sender = null;
            command2.TimeStamp = DateTime.Now;

            command2.CommandIdentifier = Guid.NewGuid();
            command2.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            // Connects PulseGenerator's output to the device's command input.
            command2.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration, "<Wire sourceModuleNickname=\"PulseGenerator\" sourceConnectionPoint=\"Output\" targetModuleNickname=\"" + deviceInstanceNickname + "\" targetConnectionPoint=\"InputCommand\"/>");
            command2.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire;


            //Wire Wcf client output to device input
            ConnectionPointTypeModuleCommand command3 = new ConnectionPointTypeModuleCommand();
            command3.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command3.Sender = null;
            command3.TimeStamp = DateTime.Now;

            command3.CommandIdentifier = Guid.NewGuid();
            command3.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            // Connects commands from the proxy client to the device.
            command3.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration, "<Wire sourceModuleNickname=\"DedaloWcfProxyClient\" sourceConnectionPoint=\"ClientFieldDeviceCommand\" targetModuleNickname=\"" + deviceInstanceNickname + "\" targetConnectionPoint=\"InputFromHost\"/>");
            command3.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire;


            //Wire device output to device selector selection
            ConnectionPointTypeModuleCommand command4 = new ConnectionPointTypeModuleCommand();
            command4.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command4.Sender = null;
            command4.TimeStamp = DateTime.Now;

            command4.CommandIdentifier = Guid.NewGuid();
            command4.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            // Connects the device's outgoing frames to DeviceSelector, which the RS232 handler is
            // wired to.
            command4.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration, "<Wire sourceModuleNickname=\"" + deviceInstanceNickname + "\" sourceConnectionPoint=\"OutputForDevice\" targetModuleNickname=\"DeviceSelector\" targetConnectionPoint=\"InputFromHost\"/>");
            command4.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire;


            //Wire device selector output selection to device input selection
            ConnectionPointTypeModuleCommand command5 = new ConnectionPointTypeModuleCommand();
            command5.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command5.Sender = null;
            command5.TimeStamp = DateTime.Now;

            command5.CommandIdentifier = Guid.NewGuid();
            command5.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            // Connects DeviceSelector's replies back to the device.
            command5.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration, "<Wire sourceModuleNickname=\"DeviceSelector\" sourceConnectionPoint=\"?NorveTia.ModuleLibrary.ConnectionPoints.ConnectionPointTypeString\" targetModuleNickname=\"" + deviceInstanceNickname + "\" targetConnectionPoint=\"InputFromDevice\"/>");
            command5.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire;


            //Wire device output to wcf client input
            ConnectionPointTypeModuleCommand command6 = new ConnectionPointTypeModuleCommand();
            command6.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command6.Sender = null;
            command6.TimeStamp = DateTime.Now;

            command6.CommandIdentifier = Guid.NewGuid();
            command6.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            // Connects the device's results back to the proxy client, which is the route by which
            // device data reaches OnFieldDeviceData.
            command6.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration, "<Wire sourceModuleNickname=\"" + deviceInstanceNickname + "\" sourceConnectionPoint=\"OutputForHost\" targetModuleNickname=\"DedaloWcfProxyClient\" targetConnectionPoint=\"InputFieldDeviceMessage\"/>");
            command6.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire;
            
            // The execution order differs from the build order: the instance goes first and the
            // PulseGenerator wire goes last. The device is therefore connected to the proxy client
            // and DeviceSelector before pulses from PulseGenerator reach it.
            ExecuteServerCommand(command1);
            ExecuteServerCommand(command3);
            ExecuteServerCommand(command4);
            ExecuteServerCommand(command5);
            ExecuteServerCommand(command6);
            ExecuteServerCommand(command2);            
        }

        /// <summary>
        /// Sends a single RemoveModuleInstance command naming the instance; a nickname the server
        /// does not know fails silently through ExecuteServerCommand.
        /// </summary>
        private void DedaloRemoveModuleMeasureDeviceMBusEnergyCounter(string deviceInstanceNickname)
        {
            ConnectionPointTypeModuleCommand command = new ConnectionPointTypeModuleCommand();
            command.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command.Sender = null;
            command.TimeStamp = DateTime.Now;

            command.CommandIdentifier = Guid.NewGuid();
            command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.InstanceNickname, deviceInstanceNickname); //Module to destroy
            command.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.RemoveModuleInstance;    
        
            ExecuteServerCommand(command);
        }

        /// <summary>
        /// Creates the shared PulseGenerator instance once, on first connection. Its nickname must
        /// stay "PulseGenerator", because each device's wire names it.
        /// </summary>
        private void DedaloAddModulePulseGenerator()
        {
            ConnectionPointTypeModuleCommand command = new ConnectionPointTypeModuleCommand();
            command.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command.Sender = null;
            command.TimeStamp = DateTime.Now;

            command.CommandIdentifier = Guid.NewGuid();
            //Create Module Command
            command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleAssembly, "ModuleLibrary");
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleType, "NorveTia.ModuleLibrary.Modules.PulseGenerator");            
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.InstanceNickname, "PulseGenerator");
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleConfiguration,
                                                   @"<Property name=""PulseFrequency"" value=""20""/>");
            command.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleInstance;            
            
            ExecuteServerCommand(command);
        }

        /// <summary>
        /// Creates the shared DeviceSelector. It sits between all device modules and the RS232
        /// handler, and every device's wires and the RS232 wires name it by "DeviceSelector".
        /// </summary>
        private void DedaloAddModuleDeviceSelector()
        {            
            ConnectionPointTypeModuleCommand command1 = new ConnectionPointTypeModuleCommand();
            command1.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command1.Sender = null;
            command1.TimeStamp = DateTime.Now;

            command1.CommandIdentifier = Guid.NewGuid();
            //Create Module Command
            command1.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            command1.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleAssembly, "PelsaRex"); //Pelsarex module library
            command1.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleType, "NorveTia.PelsaRex.MeasureDeviceSelector");            //Pelsarex module
            command1.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.InstanceNickname,             "DeviceSelector");
            command1.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleConfiguration,
                                                    @"<Property name=""TimeoutWaitMeasureDeviceReply"" value=""3000""/>"
                                                    + "<Property name=\"TimeoutWaitMeasureDeviceNextDataReply\" value=\"500\"/>");
            command1.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleInstance;  
        
            ExecuteServerCommand(command1);
        }

        /// <summary>
        /// Creates the serial media handler with 8 data bits, even parity, 1 stop bit and ASCII
        /// encoding. The port name and baud rate are inserted into the XML unchanged. It is then
        /// wired to DeviceSelector in both directions, so DeviceSelector must already exist.
        /// </summary>
        private void DedaloAddModuleMediaHandlerRs232(string portName, string portBaudrate)
        {
            ConnectionPointTypeModuleCommand command = new ConnectionPointTypeModuleCommand();
            command.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command.Sender = null;
            command.TimeStamp = DateTime.Now;

            command.CommandIdentifier = Guid.NewGuid();
            //Create Module Command
            command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleAssembly, "ModuleLibrary"); //Module library
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleType, "NorveTia.ModuleLibrary.Modules.MediaHandlerRs232");            //Module class
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.InstanceNickname,             "MediaHandlerRs232");
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleConfiguration,
                                                    @"<Property name=""PortName"" value=""" + portName + @"""/>"
                                                  + @"<Property name=""BaudRate"" value=""" + portBaudrate + @"""/>"
                                                  + @"<Property name=""Parity"" value=""Even""/>"
                                                  + @"<Property name=""StopBits"" value=""1""/>"
                                                  + @"<Property name=""DataBits"" value=""8""/>"
                                                    //Encoding to use
                                                  + @"<Property name=""DataEncoding"" value=""us-ascii""/>");
                                                                            

            command.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleInstance;

            //Wire serial port as field devices
            ConnectionPointTypeModuleCommand command1 = new ConnectionPointTypeModuleCommand();
            command1.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command1.Sender = null;
            command1.TimeStamp = DateTime.Now;

            command1.CommandIdentifier = Guid.NewGuid();
            command1.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            command1.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration, "<Wire sourceModuleNickname=\"DeviceSelector\" sourceConnectionPoint=\"OutputForDevice\" targetModuleNickname=\"MediaHandlerRs232\" targetConnectionPoint=\"Input\"/>");
            command1.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire;

            //Wire serial ports from field devices
            ConnectionPointTypeModuleCommand command2 = new ConnectionPointTypeModuleCommand();
            command2.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command2.Sender = null;
            command2.TimeStamp = DateTime.Now;

            command2.CommandIdentifier = Guid.NewGuid();
            command2.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            command2.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration, "<Wire sourceModuleNickname=\"MediaHandlerRs232\" sourceConnectionPoint=\"Output\" targetModuleNickname=\"DeviceSelector\" targetConnectionPoint=\"InputFromDevice\"/>");
            command2.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire;    
        
            // The instance is sent before the two wires that name it.
            ExecuteServerCommand(command);
            ExecuteServerCommand(command1);
            ExecuteServerCommand(command2);
        }

        /// <summary>
        /// Removes the RS232 instance by its fixed nickname. SetupSerialPort calls this before
        /// adding a new one under the same name.
        /// </summary>
        private void DedaloRemoveModuleDedaloMediaHandlerRs232()
        {
            ConnectionPointTypeModuleCommand command = new ConnectionPointTypeModuleCommand();
            command.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command.Sender = null;
            command.TimeStamp = DateTime.Now;

            command.CommandIdentifier = Guid.NewGuid();
            //Create Module Command
            command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.InstanceNickname, "MediaHandlerRs232"); //Module to destory
            command.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.RemoveModuleInstance;    
        
            ExecuteServerCommand(command);
        }
        
        /// <summary>
        /// Builds a fresh map with one control instance per function. Each control receives this
        /// window for callbacks. Group nodes map to null, so ExistMBusSlaveFunctionsHandler reports
        /// false for them and selecting them changes nothing.
        /// </summary>
        private void InitializeMBusSlaveFunctionsHandlers()
        {
            _dictionaryTreeMBusSlaveFunctionsHandler = new Dictionary<MBusSlaveFunctions, UserControl>();

            _dictionaryTreeMBusSlaveFunctionsHandler.Add(MBusSlaveFunctions.ApplicationSetup, new UserControlApplicationSetup(this));
            _dictionaryTreeMBusSlaveFunctionsHandler.Add(MBusSlaveFunctions.Network, null);
            _dictionaryTreeMBusSlaveFunctionsHandler.Add(MBusSlaveFunctions.NetworkDiscover, new UserControlNetworkDiscover(this));
            _dictionaryTreeMBusSlaveFunctionsHandler.Add(MBusSlaveFunctions.NetworkManuallyAddSlave, new UserControlAddSlaveManually(this));
            _dictionaryTreeMBusSlaveFunctionsHandler.Add(MBusSlaveFunctions.Devices, null);          
            _dictionaryTreeMBusSlaveFunctionsHandler.Add(MBusSlaveFunctions.EnergyCounter, new UserControlEnergyCounter(this));            
        }

        /// <summary>
        /// An unknown function clears the working area. A known key shows its control even when the
        /// value is null, but the selection handler calls this only after
        /// ExistMBusSlaveFunctionsHandler has ruled null out.
        /// </summary>
        private void ShowMBusSlaveFunctionsHandler(MBusSlaveFunctions function)
        {
            UserControl uc = null;
            if (!_dictionaryTreeMBusSlaveFunctionsHandler.TryGetValue(function, out uc))
            {
                contentWorkingAreaMBusSlave.Content = null;
                _currentShowedUserControl = null;
                return;
            }

            #region Update user controls
            
            contentWorkingAreaMBusSlave.Content = uc;
            _currentShowedUserControl = uc;

            #endregion
        }

        /// <summary>
        /// Returns false for a function that is either missing from the map or mapped to null.
        /// </summary>
        private bool ExistMBusSlaveFunctionsHandler(MBusSlaveFunctions function)
        {
            if (!_dictionaryTreeMBusSlaveFunctionsHandler.ContainsKey(function))
            {
                return false;
            }

            UserControl uc = null;
            if (!_dictionaryTreeMBusSlaveFunctionsHandler.TryGetValue(function, out uc))
            {
                return false;
            }

            if (uc == null)
            {
                return false;
            }

            return true;   
        }

        /// <summary>
        /// Builds the fixed tree: Application setup; Network with its Discover and Add-slave
        /// children; and Devices, which AddDevice fills later. Top-level labels use
        /// fontWeightNetworkNodes and child labels use fontWeightDevices. Window_Loaded selects
        /// Items[0], so the application setup node must stay first.
        /// </summary>
        private void InitializeTreeMBusSlaveFunctions()
        {
            Hashtable confData = (Hashtable)ConfigurationManager.GetSection("ClientCustomizationForCustomerReselling");
            FontWeight fontWeightNetworkNodes = FontWeights.ExtraBold;
            FontWeight fontWeightDevices = FontWeights.Bold;
            if (confData != null)
            {
                string fontConfiguration = confData["TreeMBusSlaveFunctionsFontWeight"] as string;
                switch (fontConfiguration)
                {
                    case "Bold":
                        fontWeightNetworkNodes = FontWeights.ExtraBold;
                        fontWeightDevices = FontWeights.Bold;
                        break;
                    case "Normal":
                        fontWeightNetworkNodes = FontWeights.Normal;
                        fontWeightDevices = FontWeights.Normal;
                        break;
                }
            }
            
            #region Application configuration            
            // Only nodes that open a view get a hand cursor; the Network and Devices group nodes
            // do not.
            MBusSlaveFunctionsTreeViewItem itemApplicationSetupNode = new MBusSlaveFunctionsTreeViewItem();
            itemApplicationSetupNode.Identifier = (int)MBusSlaveFunctions.ApplicationSetup;
            itemApplicationSetupNode.Name = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeApplicationSetup").ToString();
            itemApplicationSetupNode.Description = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeApplicationSetupDescription").ToString();
            itemApplicationSetupNode.ParentItem = null;
            itemApplicationSetupNode.Cursor = Cursors.Hand;
            
            StackPanel panelApplicationNodeHeader = new StackPanel();
                panelApplicationNodeHeader.Orientation = Orientation.Horizontal;
                panelApplicationNodeHeader.ToolTip = itemApplicationSetupNode.Description;
                Image imageApplicationNodeHeader = new Image();
                    imageApplicationNodeHeader.Height = 16;
                    imageApplicationNodeHeader.Source = new BitmapImage(new Uri("Icons/IconMBusSlaveFunction.ico", UriKind.Relative));
                        panelApplicationNodeHeader.Children.Add(imageApplicationNodeHeader);
                    TextBlock textApplicationNodeHeader = new TextBlock();
                        textApplicationNodeHeader.FontSize = 12;
                        textApplicationNodeHeader.FontWeight = fontWeightNetworkNodes;
                        textApplicationNodeHeader.Text = itemApplicationSetupNode.Name;
                        textApplicationNodeHeader.Margin = new Thickness(5, 0, 0, 0);
                        textApplicationNodeHeader.VerticalAlignment = VerticalAlignment.Center;
                        panelApplicationNodeHeader.Children.Add(textApplicationNodeHeader);
            // Every header uses the icon-then-text layout that ChangeApplicationLanguage indexes
            // into.
            itemApplicationSetupNode.Header = panelApplicationNodeHeader;

            treeMBusSlaveFunctions.Items.Add(itemApplicationSetupNode);

            // All three top-level nodes start expanded.
            itemApplicationSetupNode.IsExpanded = true;

            #endregion

            #region Network and master functions

            MBusSlaveFunctionsTreeViewItem itemNetworkNode = new MBusSlaveFunctionsTreeViewItem();
            itemNetworkNode.Identifier = (int)MBusSlaveFunctions.Network;
            itemNetworkNode.Name = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeNetwork").ToString();
            itemNetworkNode.Description = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeNetworkDescription").ToString();
            itemNetworkNode.ParentItem = null;

            StackPanel panelNetworkNodeHeader = new StackPanel();
                panelNetworkNodeHeader.Orientation = Orientation.Horizontal;
                panelNetworkNodeHeader.ToolTip = itemNetworkNode.Description;
                Image imageNetworkNodeHeader = new Image();
                    imageNetworkNodeHeader.Height = 16;
                    imageNetworkNodeHeader.Source = new BitmapImage(new Uri("Icons/IconMBusSlaveFunctionsGroup.ico", UriKind.Relative));
                        panelNetworkNodeHeader.Children.Add(imageNetworkNodeHeader);
                    TextBlock textNetworkNodeHeader = new TextBlock();
                        textNetworkNodeHeader.FontSize = 12;
                        textNetworkNodeHeader.FontWeight = fontWeightNetworkNodes;
                        textNetworkNodeHeader.Text = itemNetworkNode.Name;
                        textNetworkNodeHeader.Margin = new Thickness(5, 0, 0, 0);
                        textNetworkNodeHeader.VerticalAlignment = VerticalAlignment.Center;
                        panelNetworkNodeHeader.Children.Add(textNetworkNodeHeader);
            itemNetworkNode.Header = panelNetworkNodeHeader;

            treeMBusSlaveFunctions.Items.Add(itemNetworkNode);

            itemNetworkNode.IsExpanded = true;

            // ParentItem links the child to its group node; top-level nodes use null.
            MBusSlaveFunctionsTreeViewItem itemNetworkDiscoverNode = new MBusSlaveFunctionsTreeViewItem();
            itemNetworkDiscoverNode.Identifier = (int)MBusSlaveFunctions.NetworkDiscover;
            itemNetworkDiscoverNode.Name = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeNetworkDiscover").ToString();
            itemNetworkDiscoverNode.Description = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeNetworkDiscoverDescription").ToString();
            itemNetworkDiscoverNode.ParentItem = itemNetworkNode;
            itemNetworkDiscoverNode.Cursor = Cursors.Hand;

            StackPanel panelNetworkDiscoverNodeHeader = new StackPanel();
                panelNetworkDiscoverNodeHeader.Orientation = Orientation.Horizontal;
                panelNetworkDiscoverNodeHeader.ToolTip = itemNetworkDiscoverNode.Description;
                Image imageNetworkDiscoverNodeHeader = new Image();
                    imageNetworkDiscoverNodeHeader.Height = 16;
                    imageNetworkDiscoverNodeHeader.Source = new BitmapImage(new Uri("Icons/IconMBusSlaveFunction.ico", UriKind.Relative));
                        panelNetworkDiscoverNodeHeader.Children.Add(imageNetworkDiscoverNodeHeader);
                    TextBlock textNetworkDiscoverNodeHeader = new TextBlock();
                        textNetworkDiscoverNodeHeader.FontSize = 12;
                        textNetworkDiscoverNodeHeader.FontWeight = fontWeightDevices;
                        textNetworkDiscoverNodeHeader.Text = itemNetworkDiscoverNode.Name;
                        textNetworkDiscoverNodeHeader.Margin = new Thickness(5, 0, 0, 0);
                        textNetworkDiscoverNodeHeader.VerticalAlignment = VerticalAlignment.Center;
                        panelNetworkDiscoverNodeHeader.Children.Add(textNetworkDiscoverNodeHeader);
            itemNetworkDiscoverNode.Header = panelNetworkDiscoverNodeHeader;

            itemNetworkNode.Items.Add(itemNetworkDiscoverNode);

            MBusSlaveFunctionsTreeViewItem itemAddSlaveManuallyNode = new MBusSlaveFunctionsTreeViewItem();
            itemAddSlaveManuallyNode.Identifier = (int)MBusSlaveFunctions.NetworkManuallyAddSlave;
            itemAddSlaveManuallyNode.Name = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeNetworkAddSlave").ToString();
            itemAddSlaveManuallyNode.Description = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeNetworkAddSlaveDescription").ToString();
            itemAddSlaveManuallyNode.ParentItem = itemNetworkNode;
            itemAddSlaveManuallyNode.Cursor = Cursors.Hand;

            StackPanel panelAddSlaveManuallyNodeHeader = new StackPanel();
                panelAddSlaveManuallyNodeHeader.Orientation = Orientation.Horizontal;
                panelAddSlaveManuallyNodeHeader.ToolTip = itemAddSlaveManuallyNode.Description;
                Image imageAddSlaveManuallyNodeHeader = new Image();
                    imageAddSlaveManuallyNodeHeader.Height = 16;
                    imageAddSlaveManuallyNodeHeader.Source = new BitmapImage(new Uri("Icons/IconMBusSlaveFunction.ico", UriKind.Relative));
                        panelAddSlaveManuallyNodeHeader.Children.Add(imageAddSlaveManuallyNodeHeader);
                    TextBlock textAddSlaveManuallyNodeHeader = new TextBlock();
                        textAddSlaveManuallyNodeHeader.FontSize = 12;
                        textAddSlaveManuallyNodeHeader.FontWeight = fontWeightDevices;
                        textAddSlaveManuallyNodeHeader.Text = itemAddSlaveManuallyNode.Name;
                        textAddSlaveManuallyNodeHeader.Margin = new Thickness(5, 0, 0, 0);
                        textAddSlaveManuallyNodeHeader.VerticalAlignment = VerticalAlignment.Center;
                        panelAddSlaveManuallyNodeHeader.Children.Add(textAddSlaveManuallyNodeHeader);
            itemAddSlaveManuallyNode.Header = panelAddSlaveManuallyNodeHeader;

            itemNetworkNode.Items.Add(itemAddSlaveManuallyNode);

            #endregion

            #region Devices
            // Device nodes are added under this node at run time; AddDevice and the delete handler
            // find it by its Devices identifier.
            MBusSlaveFunctionsTreeViewItem itemDevicesNode = new MBusSlaveFunctionsTreeViewItem();
            itemDevicesNode.Identifier = (int)MBusSlaveFunctions.Devices;
            itemDevicesNode.Name = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeDevices").ToString();
            itemDevicesNode.Description = this.FindResource("Globalization_WindowMain_treeMBusSlaveFunctions_NodeDevicesDescription").ToString();
            itemDevicesNode.ParentItem = null;

            StackPanel panelDevicesNodeHeader = new StackPanel();
                panelDevicesNodeHeader.Orientation = Orientation.Horizontal;
                panelDevicesNodeHeader.ToolTip = itemDevicesNode.Description;
                Image imageDevicesNodeHeader = new Image();
                    imageDevicesNodeHeader.Height = 16;
                    imageDevicesNodeHeader.Source = new BitmapImage(new Uri("Icons/IconMBusSlaveFunctionsGroup.ico", UriKind.Relative));
                        panelDevicesNodeHeader.Children.Add(imageDevicesNodeHeader);
                    TextBlock textDevicesNodeHeader = new TextBlock();
                        textDevicesNodeHeader.FontSize = 12;
                        textDevicesNodeHeader.FontWeight = fontWeightNetworkNodes;
                        textDevicesNodeHeader.Text = itemDevicesNode.Name;
                        textDevicesNodeHeader.Margin = new Thickness(5, 0, 0, 0);
                        textDevicesNodeHeader.VerticalAlignment = VerticalAlignment.Center;
                        panelDevicesNodeHeader.Children.Add(textDevicesNodeHeader);
            itemDevicesNode.Header = panelDevicesNodeHeader;

            treeMBusSlaveFunctions.Items.Add(itemDevicesNode);

            itemDevicesNode.IsExpanded = true;

            #endregion   
            

        }
        
        /// <summary>
        /// Overwrites culture.cfg in the Configuration folder next to the executing assembly, with
        /// the culture name and no newline.
        /// </summary>
        private void ConfigurationSaveApplicationCulture(string culture)
        {
            string codeBaseAssemblyFullName = Path.GetDirectoryName((Assembly.GetExecutingAssembly()).GetName().CodeBase);
            StreamWriter culturePersistence = new StreamWriter((codeBaseAssemblyFullName + "\\Configuration\\culture.cfg").Remove(0, 6), false);
            culturePersistence.Write(culture);
            culturePersistence.Close();
        }

        /// <summary>
        /// Returns the whole file content unchanged. A trailing newline or space would stop the
        /// value matching the exact culture names used elsewhere. A missing file or folder makes
        /// the reader constructor throw.
        /// </summary>
        private string ConfigurationLoadApplicationCulture()
        {
            string codeBaseAssemblyFullName = Path.GetDirectoryName((Assembly.GetExecutingAssembly()).GetName().CodeBase);
            StreamReader culturePersistence = new StreamReader((codeBaseAssemblyFullName + "\\Configuration\\culture.cfg").Remove(0, 6), false);
            string culture = culturePersistence.ReadToEnd();
            culturePersistence.Close();
            return culture;
        }

        #endregion

        #region Public methods helpers

        /// <summary>
        /// Re-keys a device from its old Uas to a new one, in the dictionary and in its node's
        /// ContextData. UasDeviceOld must exist; if UasDeviceNew already exists, Add throws after
        /// the old entry has been removed. The shared energy counter control is updated only when
        /// the selected node's function maps to that control.
        /// </summary>
        public void UpdateDictionaryUasDevice(Guid UasDeviceOld, Guid UasDeviceNew)
        {
            // The same device object is kept and moved under the new key, so its tree node
            // reference stays valid.
            EnergyCounterDevice tempEnergyCounter = _dictionaryFieldDevices[UasDeviceOld];
            tempEnergyCounter.TreeviewItemDevice.ContextData["Uas"] = UasDeviceNew;
            tempEnergyCounter.Uas = UasDeviceNew;
            _dictionaryFieldDevices.Remove(UasDeviceOld);
            _dictionaryFieldDevices.Add(UasDeviceNew, tempEnergyCounter);
            
            UserControl userControlTemp = null;

            if (!_dictionaryTreeMBusSlaveFunctionsHandler.TryGetValue((MBusSlaveFunctions)_currentSelectedTreeViewItem.Identifier, out userControlTemp))
            {
                //No user control handler needed for this menu item
                return;
            }

            UserControlEnergyCounter energyCounter = userControlTemp as UserControlEnergyCounter;
            if (energyCounter == null)
            {
                return;
            }

            // The control shown for the device now holds the new Uas, so later commands and
            // deletes find the entry under its new key.
            energyCounter.UasDevice = UasDeviceNew;
        }


        #endregion
    }
}
