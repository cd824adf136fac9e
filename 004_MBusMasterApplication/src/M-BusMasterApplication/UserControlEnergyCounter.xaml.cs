using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using System.Globalization;

using System.Resources;

using Dedalo;
using EnergyCounterDevice;

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Logica di interazione per UserControlEnergyCounter.xaml
    /// </summary>
    public partial class UserControlEnergyCounter : System.Windows.Controls.UserControl, IUserControlCommand
    {
        private IUserControlNotification _callbackMainWindow;

        private ViewModelCollectionFieldDeviceData _observableCollectionFieldDeviceData;
        
        private string _selectedEnquiryPeriod;

        private Dictionary<string, int> _mapListPositionObservableFieldDeviceData;

        private Guid _identifierCommandSetPublishedInformation;
        private Guid _identifierCommandSetPrimaryAddress;
        private Guid _identifierCommandSetSecondaryAddress;

        // Device property variation management/handling, required to properly handle
        // primary/secondary address switching.
        private string _temporaryPrimaryAddress;
        private EnergyCounterDevice.AddressModes _temporaryAddressMode;
        private string _temporarySecondaryAddress;

        private bool _isFieldDeviceReachable;
        private bool _isServerReachable;
        private bool _isFieldDeviceConnectionStatusVisible;

        internal Grid gridMain;
        internal TabControl tabSchede;
        internal StackPanel stackDeviceInformation;
        internal StackPanel stackDeviceInformationDescription;
        internal Label labelDeviceFriendlyName;
        internal Label labelDeviceFriendlyNameValue;
        internal StackPanel stackDeviceInformationType;
        internal Label labelDeviceType;
        internal Label labelDeviceTypeValue;
        internal StackPanel stackDeviceInformationPrimaryAddress;
        internal Label labelDevicePrimaryAddress;
        internal Label labelDevicePrimaryAddressValue;
        internal StackPanel stackDeviceInformationSecondaryAddress;
        internal Label labelDeviceSecondaryAddress;
        internal Label labelDeviceSecondaryAddressIdentificationNumber;
        internal Label labelDeviceSecondaryAddressIdentificationNumberValue;
        internal Label labelDeviceSecondaryAddressManufacturer;
        internal Label labelDeviceSecondaryAddressManufacturerValue;
        internal Label labelDeviceSecondaryAddressVersion;
        internal Label labelDeviceSecondaryAddressVersionValue;
        internal Label labelDeviceSecondaryAddressType;
        internal Label labelDeviceSecondaryAddressTypeValue;
        internal StackPanel stackDeviceSetup;
        internal StackPanel stackDeviceEnquiry;
        internal Label labelDeviceEnquiryPeriod;
        internal ComboBox comboboxDeviceEnquiryPeriod;
        internal Button buttonSetupDevice;
        internal StackPanel stackDeviceCommands;
        internal StackPanel stackDeviceCommandAddressingMode;
        internal Label labelDeviceCommandAddressingMode;
        internal RadioButton radiobuttonDeviceCommandAddressingModePrimary;
        internal RadioButton radiobuttonDeviceCommandAddressingModeSecondary;
        internal StackPanel stackDeviceCommandCommandType;
        internal Label labelDeviceCommandType;
        internal ComboBox comboboxDeviceCommandType;
        internal StackPanel stackDeviceCommandParameterDevicePrimaryAddress;
        internal Label labelParameterDevicePrimaryAddress;
        internal TextBox textboxParameterDevicePrimaryAddress;
        internal StackPanel stackDeviceCommandParameterDeviceSecondaryAddressIdentificationNumber;
        internal Label labelParameterDeviceSecondaryAddressIdentificationNumber;
        internal TextBox textboxParameterDeviceSecondaryAddressIdentificationNumber;
        internal StackPanel stackDeviceCommandParameterDeviceSecondaryAddressManufacturer;
        internal Label labelParameterDeviceSecondaryAddressManufacturer;
        internal TextBox textboxParameterDeviceSecondaryAddressManufacturer;
        internal StackPanel stackDeviceCommandParameterDeviceSecondaryAddressVersion;
        internal Label labelParameterDeviceSecondaryAddressVersion;
        internal TextBox textboxParameterDeviceSecondaryAddressVersion;
        internal StackPanel stackDeviceCommandParameterDeviceSecondaryAddressType;
        internal Label labelParameterDeviceSecondaryAddressType;
        internal TextBox textboxParameterDeviceSecondaryAddressType;
        internal StackPanel stackDeviceCommandParameterEnergyType;
        internal Label labelParameterDeviceEnergyType;
        internal ComboBox comboboxParameterDeviceEnergyType;
        internal StackPanel stackDeviceCommandParameterEnergyCounter;
        internal Label labelParameterDeviceEnergyCounter;
        internal ComboBox comboboxParameterDeviceEnergyCounter;
        internal StackPanel stackDeviceCommandParameterEnergyTariff;
        internal Label labelParameterDeviceEnergyTariff;
        internal ComboBox comboboxParameterDeviceEnergyTariff;
        internal StackPanel stackDeviceCommandParameterBaudrate;
        internal Label labelParameterDeviceBaudrate;
        internal ComboBox comboboxParameterDeviceBaudrate;
        internal StackPanel stackDeviceCommandParameterEnergyProfile;
        internal Label labelParameterDeviceDataPublishingProfile;
        internal ComboBox comboboxParameterDeviceDataPublishingProfile;
        internal Button buttonSendCommand;
        internal StackPanel stackDeviceCommandParameterEnergyProfileCustomization;
        internal TextBlock textBlockSelectMeasures;
        internal ListBox listboxSelectionMeasures;
        internal StackPanel stackRealTimeLabel;
        internal StackPanel stackSelectionMeasuresVxN;
        internal CheckBox chkboxV1N;
        internal CheckBox chkboxV2N;
        internal CheckBox chkboxV3N;
        internal StackPanel stackSelectionMeasuresVx;
        internal CheckBox chkboxV12;
        internal CheckBox chkboxV23;
        internal CheckBox chkboxV31;
        internal CheckBox chkboxVSYS;
        internal StackPanel stackSelectionMeasuresAx;
        internal CheckBox chkboxA1;
        internal CheckBox chkboxA2;
        internal CheckBox chkboxA3;
        internal CheckBox chkboxAN;
        internal CheckBox chkboxASYS;
        internal StackPanel stackSelectionMeasuresPFx;
        internal CheckBox chkboxPF1;
        internal CheckBox chkboxPF2;
        internal CheckBox chkboxPF3;
        internal CheckBox chkboxPFSYS;
        internal StackPanel stackSelectionMeasuresPx;
        internal CheckBox chkboxP1;
        internal CheckBox chkboxP2;
        internal CheckBox chkboxP3;
        internal CheckBox chkboxPSYS;
        internal StackPanel stackSelectionMeasuresSx;
        internal CheckBox chkboxS1;
        internal CheckBox chkboxS2;
        internal CheckBox chkboxS3;
        internal CheckBox chkboxSSYS;
        internal StackPanel stackSelectionMeasuresQx;
        internal CheckBox chkboxQ1;
        internal CheckBox chkboxQ2;
        internal CheckBox chkboxQ3;
        internal CheckBox chkboxQSYS;
        internal StackPanel stackSelectionMeasuresFx;
        internal CheckBox chkboxF;
        internal StackPanel stackSelectionMeasuresPhaseOrder;
        internal CheckBox chkboxPHASESEQ;
        internal StackPanel stackTotalLabel;
        internal StackPanel stackSelectionMeasuresHkWhx;
        internal CheckBox chkboxHkWh1;
        internal CheckBox chkboxHkWhSYS;
        internal CheckBox chkboxHkWh2;
        internal CheckBox chkboxHkWh3;
        internal StackPanel stackSelectionMeasuresLkWhx;
        internal CheckBox chkboxLkWh1;
        internal CheckBox chkboxLkWhSYS;
        internal CheckBox chkboxLkWh2;
        internal CheckBox chkboxLkWh3;
        internal StackPanel stackSelectionMeasuresHkVAhxL;
        internal CheckBox chkboxHkVAh1L;
        internal CheckBox chkboxHkVAhSYSL;
        internal CheckBox chkboxHkVAh2L;
        internal CheckBox chkboxHkVAh3L;
        internal StackPanel stackSelectionMeasuresLkVAhxL;
        internal CheckBox chkboxLkVAh1L;
        internal CheckBox chkboxLkVAhSYSL;
        internal CheckBox chkboxLkVAh2L;
        internal CheckBox chkboxLkVAh3L;
        internal StackPanel stackSelectionMeasuresHkVAhxC;
        internal CheckBox chkboxHkVAh1C;
        internal CheckBox chkboxHkVAhSYSC;
        internal CheckBox chkboxHkVAh2C;
        internal CheckBox chkboxHkVAh3C;
        internal StackPanel stackSelectionMeasuresLkVAhxC;
        internal CheckBox chkboxLkVAh1C;
        internal CheckBox chkboxLkVAhSYSC;
        internal CheckBox chkboxLkVAh2C;
        internal CheckBox chkboxLkVAh3C;
        internal StackPanel stackSelectionMeasuresHkvarhxL;
        internal CheckBox chkboxHkvarh1L;
        internal CheckBox chkboxHkvarhSYSL;
        internal CheckBox chkboxHkvarh2L;
        internal CheckBox chkboxHkvarh3L;
        internal StackPanel stackSelectionMeasuresLkvarhxL;
        internal CheckBox chkboxLkvarh1L;
        internal CheckBox chkboxLkvarhSYSL;
        internal CheckBox chkboxLkvarh2L;
        internal CheckBox chkboxLkvarh3L;
        internal StackPanel stackSelectionMeasuresHkvarhxC;
        internal CheckBox chkboxHkvarh1C;
        internal CheckBox chkboxHkvarhSYSC;
        internal CheckBox chkboxHkvarh2C;
        internal CheckBox chkboxHkvarh3C;
        internal StackPanel stackSelectionMeasuresLkvarhxC;
        internal CheckBox chkboxLkvarh1C;
        internal CheckBox chkboxLkvarhSYSC;
        internal CheckBox chkboxLkvarh2C;
        internal CheckBox chkboxLkvarh3C;
        internal StackPanel stackSelectionMeasuresAllApparentReactiveTotal;
        internal CheckBox chkboxAllApparentReactiveTotal;
        internal StackPanel stackTariff1Label;
        internal StackPanel stackSelectionMeasuresHkWhxT1;
        internal CheckBox chkboxHkWh1T1;
        internal CheckBox chkboxHkWhSYST1;
        internal CheckBox chkboxHkWh2T1;
        internal CheckBox chkboxHkWh3T1;
        internal StackPanel stackSelectionMeasuresLkWhxT1;
        internal CheckBox chkboxLkWh1T1;
        internal CheckBox chkboxLkWhSYST1;
        internal CheckBox chkboxLkWh2T1;
        internal CheckBox chkboxLkWh3T1;
        internal StackPanel stackSelectionMeasuresHkVAhxLT1;
        internal CheckBox chkboxHkVAh1LT1;
        internal CheckBox chkboxHkVAhSYSLT1;
        internal CheckBox chkboxHkVAh2LT1;
        internal CheckBox chkboxHkVAh3LT1;
        internal StackPanel stackSelectionMeasuresLkVAhxLT1;
        internal CheckBox chkboxLkVAh1LT1;
        internal CheckBox chkboxLkVAhSYSLT1;
        internal CheckBox chkboxLkVAh2LT1;
        internal CheckBox chkboxLkVAh3LT1;
        internal StackPanel stackSelectionMeasuresHkVAhxCT1;
        internal CheckBox chkboxHkVAh1CT1;
        internal CheckBox chkboxHkVAhSYSCT1;
        internal CheckBox chkboxHkVAh2CT1;
        internal CheckBox chkboxHkVAh3CT1;
        internal StackPanel stackSelectionMeasuresLkVAhxCT1;
        internal CheckBox chkboxLkVAh1CT1;
        internal CheckBox chkboxLkVAhSYSCT1;
        internal CheckBox chkboxLkVAh2CT1;
        internal CheckBox chkboxLkVAh3CT1;
        internal StackPanel stackSelectionMeasuresHkvarhxLT1;
        internal CheckBox chkboxHkvarh1LT1;
        internal CheckBox chkboxHkvarhSYSLT1;
        internal CheckBox chkboxHkvarh2LT1;
        internal CheckBox chkboxHkvarh3LT1;
        internal StackPanel stackSelectionMeasuresLkvarhxLT1;
        internal CheckBox chkboxLkvarh1LT1;
        internal CheckBox chkboxLkvarhSYSLT1;
        internal CheckBox chkboxLkvarh2LT1;
        internal CheckBox chkboxLkvarh3LT1;
        internal StackPanel stackSelectionMeasuresHkvarhxCT1;
        internal CheckBox chkboxHkvarh1CT1;
        internal CheckBox chkboxHkvarhSYSCT1;
        internal CheckBox chkboxHkvarh2CT1;
        internal CheckBox chkboxHkvarh3CT1;
        internal StackPanel stackSelectionMeasuresLkvarhxCT1;
        internal CheckBox chkboxLkvarh1CT1;
        internal CheckBox chkboxLkvarhSYSCT1;
        internal CheckBox chkboxLkvarh2CT1;
        internal CheckBox chkboxLkvarh3CT1;
        internal StackPanel stackSelectionMeasuresAllApparentReactiveT1;
        internal CheckBox chkboxAllApparentReactiveT1;
        internal StackPanel stackTariff2Label;
        internal StackPanel stackSelectionMeasuresHkWhxT2;
        internal CheckBox chkboxHkWh1T2;
        internal CheckBox chkboxHkWhSYST2;
        internal CheckBox chkboxHkWh2T2;
        internal CheckBox chkboxHkWh3T2;
        internal StackPanel stackSelectionMeasuresLkWhxT2;
        internal CheckBox chkboxLkWh1T2;
        internal CheckBox chkboxLkWhSYST2;
        internal CheckBox chkboxLkWh2T2;
        internal CheckBox chkboxLkWh3T2;
        internal StackPanel stackSelectionMeasuresHkVAhxLT2;
        internal CheckBox chkboxHkVAh1LT2;
        internal CheckBox chkboxHkVAhSYSLT2;
        internal CheckBox chkboxHkVAh2LT2;
        internal CheckBox chkboxHkVAh3LT2;
        internal StackPanel stackSelectionMeasuresLkVAhxLT2;
        internal CheckBox chkboxLkVAh1LT2;
        internal CheckBox chkboxLkVAhSYSLT2;
        internal CheckBox chkboxLkVAh2LT2;
        internal CheckBox chkboxLkVAh3LT2;
        internal StackPanel stackSelectionMeasuresHkVAhxCT2;
        internal CheckBox chkboxHkVAh1CT2;
        internal CheckBox chkboxHkVAhSYSCT2;
        internal CheckBox chkboxHkVAh2CT2;
        internal CheckBox chkboxHkVAh3CT2;
        internal StackPanel stackSelectionMeasuresLkVAhxCT2;
        internal CheckBox chkboxLkVAh1CT2;
        internal CheckBox chkboxLkVAhSYSCT2;
        internal CheckBox chkboxLkVAh2CT2;
        internal CheckBox chkboxLkVAh3CT2;
        internal StackPanel stackSelectionMeasuresHkvarhxLT2;
        internal CheckBox chkboxHkvarh1LT2;
        internal CheckBox chkboxHkvarhSYSLT2;
        internal CheckBox chkboxHkvarh2LT2;
        internal CheckBox chkboxHkvarh3LT2;
        internal StackPanel stackSelectionMeasuresLkvarhxLT2;
        internal CheckBox chkboxLkvarh1LT2;
        internal CheckBox chkboxLkvarhSYSLT2;
        internal CheckBox chkboxLkvarh2LT2;
        internal CheckBox chkboxLkvarh3LT2;
        internal StackPanel stackSelectionMeasuresHkvarhxCT2;
        internal CheckBox chkboxHkvarh1CT2;
        internal CheckBox chkboxHkvarhSYSCT2;
        internal CheckBox chkboxHkvarh2CT2;
        internal CheckBox chkboxHkvarh3CT2;
        internal StackPanel stackSelectionMeasuresLkvarhxCT2;
        internal CheckBox chkboxLkvarh1CT2;
        internal CheckBox chkboxLkvarhSYSCT2;
        internal CheckBox chkboxLkvarh2CT2;
        internal CheckBox chkboxLkvarh3CT2;
        internal StackPanel stackSelectionMeasuresAllApparentReactiveT2;
        internal CheckBox chkboxAllApparentReactiveT2;
        internal StackPanel stackPartialLabel;
        internal StackPanel stackSelectionMeasuresHkWhSYSPAR;
        internal CheckBox chkboxHkWhSYSPAR;
        internal CheckBox chkboxLkWhSYSPAR;
        internal StackPanel stackSelectionMeasuresHkVAhSYSLPAR;
        internal CheckBox chkboxHkVAhSYSLPAR;
        internal CheckBox chkboxLkVAhSYSLPAR;
        internal StackPanel stackSelectionMeasuresHkvarhSYSLPAR;
        internal CheckBox chkboxHkvarhSYSLPAR;
        internal CheckBox chkboxLkvarhSYSLPAR;
        internal StackPanel stackSelectionMeasuresAllApparentReactivePAR;
        internal CheckBox chkboxAllApparentReactivePartial;
        internal StackPanel stackBalanceLabel;
        internal StackPanel stackSelectionMeasureskWhSYSBIL;
        internal CheckBox chkboxkWhSYSBIL;
        internal StackPanel stackSelectionMeasureskVAhSYSLBIL;
        internal CheckBox chkboxkVAhSYSLBIL;
        internal CheckBox chkboxkVAhSYSCBIL;
        internal StackPanel stackSelectionMeasureskvarhSYSLBIL;
        internal CheckBox chkboxkvarhSYSLBIL;
        internal CheckBox chkboxkvarhSYSCBIL;
        internal StackPanel stackSelectionMeasuresAllApparentReactiveBAL;
        internal CheckBox chkboxAllApparentReactiveBalance;
        internal StackPanel stackECInfoLabel;
        internal StackPanel stackSelectionMeasuresSN;
        internal CheckBox chkboxSN;
        internal CheckBox chkboxMODEL;
        internal CheckBox chkboxTYPE;
        internal CheckBox chkboxFWRELEC;
        internal CheckBox chkboxHWVERRC;
        internal StackPanel stackSelectionMeasuresACTUALTARIFF;
        internal CheckBox chkboxACTUALTARIFF;
        internal CheckBox chkboxCTVALUE;
        internal CheckBox chkboxFSAVALUE;
        internal CheckBox chkboxFWREL2;
        internal CheckBox chkboxPRISECVALUE;
        internal StackPanel stackSelectionMeasuresERRORCODE;
        internal CheckBox chkboxERRORCODE;
        internal CheckBox chkboxOUTOFRANGE;
        internal CheckBox chkboxPARTIALEC;
        internal CheckBox chkboxWiringMode;
        internal StackPanel stackMBUSInfoLabel;
        internal StackPanel stackSelectionMeasuresFWRELMBUSMODULE;
        internal CheckBox chkboxFWRELMBUSMODULE;
        internal CheckBox chkboxHWRELMBUSMODULE;
        internal CheckBox chkboxFABRICATIONNUMBER;
        internal StackPanel stackSelectionMeasuresHkVAhSYSCPAR;
        internal CheckBox chkboxHkVAhSYSCPAR;
        internal CheckBox chkboxLkVAhSYSCPAR;
        internal StackPanel stackSelectionMeasuresHkvarhSYSCPAR;
        internal CheckBox chkboxHkvarhSYSCPAR;
        internal CheckBox chkboxLkvarhSYSCPAR;
        internal StackPanel stackDeviceData;
        internal ListView listFieldDeviceData;
        internal Button buttonClearFieldDeviceData;

        public void Start(bool isReachable)
        {
            _isServerReachable = isReachable;

            labelDeviceFriendlyNameValue.Content = Nickname;

            // Mostro il tipo di Dispositivo
            switch (DeviceType)
            {
                case DeviceTypes.EC1M32A:
                    {
                        labelDeviceTypeValue.Content = FindResource("Globalization_UserControlEnergyCounter_DeviceTypesEC1M32A").ToString();
                    } break;
                case DeviceTypes.Singlephase:
                    {
                        labelDeviceTypeValue.Content = FindResource("Globalization_UserControlEnergyCounter_DeviceTypesSinglephase").ToString();
                    } break;
                case DeviceTypes.Threephase:
                    {
                        labelDeviceTypeValue.Content = FindResource("Globalization_UserControlEnergyCounter_DeviceTypesThreephase").ToString();
                    } break;
            }


            // Mostro i due indirizzi
            labelDevicePrimaryAddressValue.Content = PrimaryAddressUserFriendly;
            if (SecondaryAddress.ToString().Length > 0)
            {
                // Interpreto la stringa formata dall'unione dei byte relativi ai secondary address
                // suddividendola in: ID, Manifacturer ID, Versione, Tipo.
                labelDeviceSecondaryAddressIdentificationNumberValue.Content =
                    SecondaryAddress.ToString().Substring(0, 8);
                textboxParameterDeviceSecondaryAddressIdentificationNumber.Text =
                    SecondaryAddress.ToString().Substring(0, 8);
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
            comboboxDeviceEnquiryPeriod_SelectionChanged(this, null);

            // Pulisco le strutture dati dei parametri letti
            _observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Clear();
            _mapListPositionObservableFieldDeviceData.Clear();
        }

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
            Dispatcher.Invoke(new Action(() =>
                {
                    this.buttonSendCommand.IsEnabled = _isServerReachable;
                }));
        }
    }
}
