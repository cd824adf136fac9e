/*
 * A WPF user control that shows one energy counter device and exposes it to the main window
 * through the IUserControlCommand members. Start fills the labels and parameter text boxes from
 * the device's properties, splits the secondary address into its parts, picks the addressing mode,
 * builds the selection lists and clears any previously read data. ReloadUserInterfaceResources
 * rebuilds the resource-based lists and repeats the last field device status to the main window.
 * UpdateServerConnectionStatus and Start both write _isServerReachable, which decides whether the
 * send button is enabled.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using System.Globalization;

using System.Resources;

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Logica di interazione per UserControlEnergyCounter.xaml
    /// </summary>
    public partial class UserControlEnergyCounter : System.Windows.Controls.UserControl, IUserControlCommand
    {
        /// <summary>
        /// Main window callback; ReloadUserInterfaceResources uses it to report the field device
        /// connection status.
        /// </summary>
        private IUserControlNotification _callbackMainWindow;

        private ViewModelCollectionFieldDeviceData _observableCollectionFieldDeviceData;
        
        private string _selectedEnquiryPeriod;

        /// <summary>
        /// Maps a string key to an int position; Start clears it together with the observable
        /// collection so the two stay in step.
        /// </summary>
        private Dictionary<string, int> _mapListPositionObservableFieldDeviceData;

        private Guid _identifierCommandSetPublishedInformation;
        private Guid _identifierCommandSetPrimaryAddress;
        private Guid _identifierCommandSetSecondaryAddress;

        // Device property variation management/handling, required to properly handle
        // primary/secondary address switching.
        private string _temporaryPrimaryAddress;
        private EnergyCounterDevice.AddressModes _temporaryAddressMode;
        private string _temporarySecondaryAddress;

        /// <summary>
        /// Last known field device reachability, repeated to the main window when the resources are
        /// reloaded.
        /// </summary>
        private bool _isFieldDeviceReachable;
        private bool _isServerReachable;
        /// <summary>
        /// When false, ReloadUserInterfaceResources sends no status to the main window.
        /// </summary>
        private bool _isFieldDeviceConnectionStatusVisible;

        public void Start(bool isReachable)
        {
            // Stored before any UI update so later code in this control sees the current server
            // state.
            _isServerReachable = isReachable;

            labelDeviceFriendlyNameValue.Content = Nickname;

            // Mostro il tipo di Dispositivo
            switch (DeviceType)
            {
                case EnergyCounterDevice.DeviceTypes.EC1M32A:
                    {
                        // Texts come from resources through FindResource, so they follow the
                        // loaded resource dictionaries; a device type with no case leaves the
                        // label as it was.
                        labelDeviceTypeValue.Content = FindResource("Globalization_UserControlEnergyCounter_DeviceTypesEC1M32A").ToString();
                    } break;
                case EnergyCounterDevice.DeviceTypes.Singlephase:
                    {
                        labelDeviceTypeValue.Content = FindResource("Globalization_UserControlEnergyCounter_DeviceTypesSinglephase").ToString();
                    } break;
                case EnergyCounterDevice.DeviceTypes.Threephase:
                    {
                        labelDeviceTypeValue.Content = FindResource("Globalization_UserControlEnergyCounter_DeviceTypesThreephase").ToString();
                    } break;
            }


            // Mostro i due indirizzi
            labelDevicePrimaryAddressValue.Content = PrimaryAddressUserFriendly;
            // The substrings below need at least 16 characters, otherwise Substring throws
            // ArgumentOutOfRangeException. Layout: characters 0-7 identification number, 8-11
            // manufacturer, 12-13 version, 14-15 type.
            if (SecondaryAddress.ToString().Length > 0)
            {
                // Interpreto la stringa formata dall'unione dei byte relativi ai secondary address
                // suddividendola in: ID, Manifacturer ID, Versione, Tipo.
                labelDeviceSecondaryAddressIdentificationNumberValue.Content =
                    SecondaryAddress.ToString().Substring(0, 8);
                textboxParameterDeviceSecondaryAddressIdentificationNumber.Text =
                    SecondaryAddress.ToString().Substring(0, 8);
                // The label shows the decoded manufacturer letters while the text box keeps the
                // raw four hex digits for editing.
                labelDeviceSecondaryAddressManufacturerValue.Content =
                    decodeManifacturerID(SecondaryAddress.ToString().Substring(8, 4));
                textboxParameterDeviceSecondaryAddressManufacturer.Text =
                    SecondaryAddress.ToString().Substring(8, 4);
                labelDeviceSecondaryAddressVersionValue.Content =
                    SecondaryAddress.ToString().Substring(12, 2);
                textboxParameterDeviceSecondaryAddressVersion.Text =
                    SecondaryAddress.ToString().Substring(12, 2);
                labelDeviceSecondaryAddressTypeValue.Content =
                    SecondaryAddress.ToString().Substring(14, 2);
                textboxParameterDeviceSecondaryAddressType.Text =
                    SecondaryAddress.ToString().Substring(14, 2);

            }


            // Facendo riferimento all'indirizzo primario e all'impostazione della modalità di indirizzamento,
            // imposto il comboChooseAddress e abilito/disabilito il modo primario.
            if ((PrimaryAddress == _primaryAddressSelectSecondaryAddress.ToString()) ||
                (AddressMode == EnergyCounterDevice.AddressModes.Secondary))
            {
                // Secondary mode is chosen either by the sentinel primary address or by the device
                // setting, and the chooser is locked so the user cannot switch back to primary.
                radiobuttonDeviceCommandAddressingModeSecondary.IsChecked = true;
                stackDeviceCommandAddressingMode.IsEnabled = false;
            }
            else
            {
                radiobuttonDeviceCommandAddressingModePrimary.IsChecked = true;
                stackDeviceCommandAddressingMode.IsEnabled = true;
            }

            // Inizializzo l'interfaccia con le liste dei parametri
            InitializeAvailableDeviceCommands();
            InitializeAvailableEnergyTypes();
            InitializeAvailableEnergyCounters();
            InitializeAvailableEnergyTariffs();
            InitializeAvailableBaudrates();
            InitializeAvailableDeviceDataPublishingProfiles();
            // The selection handler is called directly with null event args so the enquiry period
            // logic runs once at start without a user change.
            comboboxDeviceEnquiryPeriod_SelectionChanged(this, null);

            // Pulisco le strutture dati dei parametri letti
            _observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Clear();
            _mapListPositionObservableFieldDeviceData.Clear();
        }

        /// <summary>
        /// Parses the four hex digits as a 16-bit value and builds three bytes from shifted bit
        /// fields, each offset by 0x40, then turns them into text with the system default encoding.
        /// </summary>
        private static string decodeManifacturerID(string manID)
        {
            short shrt=short.Parse(manID,NumberStyles.HexNumber);
            byte[] man=new byte[3];
            man[0]=(byte)((shrt>>10) + 0x40);
            man[1] = (byte)(((shrt - (man[0] << 10))>> 5) + 0x40);
            man[2] = (byte)((shrt - (man[0] << 10) - (man[1] << 5)) + 0x40);
            return System.Text.Encoding.Default.GetString(man);
        }
        
        public void Stop()
        {

        }

        /// <summary>
        /// Rebuilds the lists whose texts come from resources, so their content follows the
        /// currently loaded resources.
        /// </summary>
        public void ReloadUserInterfaceResources()
        {
            InitializeAvailableDeviceCommands();
            InitializeAvailableEnergyTypes();
            InitializeAvailableEnergyCounters();
            InitializeAvailableEnergyTariffs();
            InitializeAvailableDeviceDataPublishingProfiles();
            InitializeAvailableDeviceEnquiryPeriods();

            if (_isFieldDeviceConnectionStatusVisible)
            {
                _callbackMainWindow.FieldDeviceConnectionStatusChange(_isFieldDeviceReachable);
            }
        }

        public void UpdateServerConnectionStatus(bool isReachable)
        {
            _isServerReachable = isReachable;
            // Invoke runs the lambda synchronously on the control's UI thread, because WPF
            // controls may only be changed from the thread that owns them and this method may be
            // called from another thread.
            Dispatcher.Invoke(new Action(() =>
                {
                    this.buttonSendCommand.IsEnabled = _isServerReachable;
                }));
        }
    }
}
