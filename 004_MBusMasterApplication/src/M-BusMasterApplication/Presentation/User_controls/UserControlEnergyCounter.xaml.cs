#region

using DedaloClient;
using System.Collections;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UtilityLibrary;
using ModuleLibrary.Bridge;
using ModuleLibrary.Bridge.AyPatch;

#endregion

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    ///     Logica di interazione per UserControlEnergyCounter.xaml
    /// </summary>
    public partial class UserControlEnergyCounter : UserControl, IUserControlCommand
    {
        #region Event Handler

        private void buttonClearFieldDeviceData_Click(object sender, RoutedEventArgs e)
        {
            this._observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Clear();
            this._mapListPositionObservableFieldDeviceData.Clear();
        }

        #endregion

        #region Private Methods
        private void ApplyApplicationCustomizationResaleSpecificCustomer()
        {
            var clientCustomization = (Hashtable)ConfigurationManager.GetSection("ClientCustomizationForCustomerReselling");
            if (clientCustomization == null) return;

            var windowsBackgroundColorUserControlsSetting = clientCustomization["WindowsBackgroundColorUserControls"] as string;
            var windowsBackgroundGradientUserControlsSetting = clientCustomization["WindowsBackgroundGradientUserControls"] as string;
            var windowsItemsBorderColorSetting = clientCustomization["WindowsItemsBorderColor"] as string;
            var windowsBackgroundGradientStraightSetting = clientCustomization["WindowsBackgroundGradientStraight"] as string;

            if (windowsBackgroundGradientUserControlsSetting == "Yes")
            {
                var backgroundGradientBrush = new LinearGradientBrush();
                backgroundGradientBrush.StartPoint = new Point(0, 0);
                backgroundGradientBrush.EndPoint = new Point(0, 1);

                var colorFromString = (Color)ColorConverter.ConvertFromString(windowsBackgroundColorUserControlsSetting);
                var colorStraight = windowsBackgroundGradientStraightSetting == "Yes" ? colorFromString : Colors.White;

                backgroundGradientBrush.GradientStops.Add(new GradientStop(colorStraight, 0.0));
                backgroundGradientBrush.GradientStops.Add(new GradientStop(Colors.White, 1.0));
                backgroundGradientBrush.GradientStops.Add(new GradientStop(colorFromString, 0.1));

                stackDeviceInformation.Background = backgroundGradientBrush;
                stackDeviceSetup.Background = backgroundGradientBrush;
                stackDeviceCommands.Background = backgroundGradientBrush;
                stackDeviceData.Background = backgroundGradientBrush;
                tabSchede.Background = backgroundGradientBrush;
                gridMain.Background = backgroundGradientBrush;

                var backgroundBrushInputElementsBorder = new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString(windowsItemsBorderColorSetting));

                textBlockSelectMeasures.Background = backgroundBrushInputElementsBorder;
                listFieldDeviceData.BorderBrush = backgroundBrushInputElementsBorder;
            }
            else
            {
                var backgroundBrush = new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString(windowsBackgroundColorUserControlsSetting));

                stackDeviceInformation.Background = backgroundBrush;
                stackDeviceSetup.Background = backgroundBrush;
                stackDeviceCommands.Background = backgroundBrush;
                stackDeviceData.Background = backgroundBrush;
                tabSchede.Background = backgroundBrush;
                gridMain.Background = backgroundBrush;

                textBlockSelectMeasures.Background = backgroundBrush;
                listFieldDeviceData.BorderBrush = backgroundBrush;
            }
        }

        private void InitializeAvailableDeviceCommands()
        {
            comboboxDeviceCommandType.Items.Clear();

            switch (this.DeviceType)
            {
                case EnergyCounterDevice.DeviceTypes.EC1M32A:
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry0").ToString(),
                            (int)CommandType.ModuleQuery));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry1").ToString(),
                            (int)CommandType.ModuleSetup));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry2").ToString(),
                            (int)CommandType.InstantaneousFlowRealtimeParameter));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry3").ToString(),
                            (int)CommandType.InstantaneousFlow));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry4").ToString(),
                            (int)CommandType.EnergyCurrentParameter));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry5").ToString(),
                            (int)CommandType.EnergyCumulatedValue));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry6").ToString(),
                            (int)CommandType.EnergyCurveValue));
                    break;
                case EnergyCounterDevice.DeviceTypes.Singlephase:
                case EnergyCounterDevice.DeviceTypes.Threephase:
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry0").ToString(),
                            (int)CommandType.ModuleQuery));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry1").ToString(),
                            (int)CommandType.ModuleSetup));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry2").ToString(),
                            (int)CommandType.InstantaneousFlowRealtimeParameter));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry3").ToString(),
                            (int)CommandType.InstantaneousFlow));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry4").ToString(),
                            (int)CommandType.EnergyCurrentParameter));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry5").ToString(),
                            (int)CommandType.EnergyCumulatedValue));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry6").ToString(),
                            (int)CommandType.EnergyCurveValue));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry7").ToString(),
                            (int)CommandType.EnergyRealtimeSetup));
                    break;
            }

            if (comboboxDeviceCommandType.Items.Count > 0) comboboxDeviceCommandType.SelectedIndex = 0;
        }

        private void InitializeAvailableEnergyTypes()
        {
            comboboxParameterDeviceEnergyType.Items.Clear();
            comboboxParameterDeviceEnergyType.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyType_Entry0").ToString(),
                    (int)EnergyType.ElectricEnergy));
            comboboxParameterDeviceEnergyType.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyType_Entry1").ToString(),
                    (int)EnergyType.ElectricActiveEnergy));
            comboboxParameterDeviceEnergyType.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyType_Entry2").ToString(),
                   (int)EnergyType.ElectricReactiveEnergy));
            comboboxParameterDeviceEnergyType.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyType_Entry3").ToString(),
                   (int)EnergyType.ElectricApparentEnergy));
            comboboxParameterDeviceEnergyType.SelectedIndex = 0;
        }

        private void InitializeAvailableEnergyCounters()
        {
            comboboxParameterDeviceEnergyCounter.Items.Clear();
            comboboxParameterDeviceEnergyCounter.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyCounter_Entry0").ToString(),
                    (int)Counter.CfUomCounter));
            comboboxParameterDeviceEnergyCounter.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyCounter_Entry1").ToString(),
                    (int)Counter.CfTt));
            comboboxParameterDeviceEnergyCounter.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyCounter_Entry2").ToString(),
                    (int)Counter.CfXt));
            comboboxParameterDeviceEnergyCounter.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyCounter_Entry3").ToString(),
                   (int)Counter.Nu));
            comboboxParameterDeviceEnergyCounter.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyCounter_Entry4").ToString(),
                   (int)Counter.Nu1));
            comboboxParameterDeviceEnergyCounter.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyCounter_Entry5").ToString(),
                   (int)Counter.Nu2));
            comboboxParameterDeviceEnergyCounter.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyCounter_Entry6").ToString(),
                   (int)Counter.Kc));
            comboboxParameterDeviceEnergyCounter.SelectedIndex = 0;
            
            this._observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Clear();
            this._mapListPositionObservableFieldDeviceData.Clear();
        }

        private void InitializeAvailableEnergyTariffs()
        {
            comboboxParameterDeviceEnergyTariff.Items.Clear();
            comboboxParameterDeviceEnergyTariff.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyTariff_Entry0").ToString(),
                   (int)Tariff.All));
            comboboxParameterDeviceEnergyTariff.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyTariff_Entry1").ToString(),
                   (int)Tariff.T1));
            comboboxParameterDeviceEnergyTariff.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyTariff_Entry2").ToString(),
                   (int)Tariff.T2));
            comboboxParameterDeviceEnergyTariff.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyTariff_Entry3").ToString(),
                   (int)Tariff.Bilinear));
            comboboxParameterDeviceEnergyTariff.SelectedIndex = 0;
        }

        private void InitializeAvailableBaudrates()
        {
            comboboxParameterDeviceBaudrate.Items.Clear();

            switch (DeviceType)
            {
                case EnergyCounterDevice.DeviceTypes.EC1M32A:
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("300", 300));
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("2400", 2400));
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("9600", 9600));
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("19200", 19200));
                    break;
                case EnergyCounterDevice.DeviceTypes.Singlephase:
                case EnergyCounterDevice.DeviceTypes.Threephase:
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("300", 300));
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("600", 600));
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("1200", 1200));
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("2400", 2400));
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("4800", 4800));
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("9600", 9600));
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("19200", 19200));
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("38400", 38400));
                    break;
            }

            if (comboboxParameterDeviceBaudrate.Items.Count > 0) comboboxParameterDeviceBaudrate.SelectedIndex = 0;
        }

        private void InitializeAvailableDeviceDataPublishingProfiles()
        {
            comboboxParameterDeviceDataPublishingProfile.Items.Clear();
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry0").ToString(),
                    (int)DataPublishingProfile.VrmsCurrent));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry1").ToString(),
                    (int)DataPublishingProfile.VrmsInstantF));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry2").ToString(),
                   (int)DataPublishingProfile.VrmsInstantIC));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry3").ToString(),
                   (int)DataPublishingProfile.VrmsInstantaneousCurrent));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry4").ToString(),
                   (int)DataPublishingProfile.ActualWorkingActivePower));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry5").ToString(),
                   (int)DataPublishingProfile.ActualWorkingReactivePower));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry6").ToString(),
                   (int)DataPublishingProfile.ApparentActualPower));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry7").ToString(),
                   (int)DataPublishingProfile.ActiveWhIntegratedEnergy));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry8").ToString(),
                   (int)DataPublishingProfile.ReactiveWhIntegratedEnergy));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry9").ToString(),
                   (int)DataPublishingProfile.ApparentVAhIntegratedEnergy));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry10").ToString(),
                   (int)DataPublishingProfile.DReactiveActiveE_L));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry11").ToString(),
                   (int)DataPublishingProfile.DReactiveActiveE_I));
            comboboxParameterDeviceDataPublishingProfile.SelectedIndex = 0;
        }

        private void InitializeAvailableDeviceEnquiryPeriods()
        {
            comboboxDeviceEnquiryPeriod.Items.Clear();
            comboboxDeviceEnquiryPeriod.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceEnquiryPeriod_Entry0").ToString(),
                   (int)EnquiryPeriod.Off));
            comboboxDeviceEnquiryPeriod.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceEnquiryPeriod_Entry1").ToString(),
                   (int)EnquiryPeriod.Every10Secs));
            comboboxDeviceEnquiryPeriod.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceEnquiryPeriod_Entry2").ToString(),
                   (int)EnquiryPeriod.Every30Secs));
            comboboxDeviceEnquiryPeriod.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceEnquiryPeriod_Entry3").ToString(),
                   (int)EnquiryPeriod.Every268435455MilliSeconds));
            comboboxDeviceEnquiryPeriod.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceEnquiryPeriod_Entry4").ToString(),
                   (int)EnquiryPeriod.Every268435455MilliSeconds));
            comboboxDeviceEnquiryPeriod.SelectedIndex = 0;

            if (_selectedEnquiryPeriod == null)
            {
                // Save the selected enquiry period
                _selectedEnquiryPeriod = comboboxDeviceEnquiryPeriod.SelectedItem.ToString();
            }
        }

        private bool IsApparentEnergySelected()
        {
            if (chkboxHkVAh1L.IsChecked == true && chkboxHkVAh1L.IsChecked != null) return true;
            if (chkboxHkVAh2L.IsChecked == true && chkboxHkVAh2L.IsChecked != null) return true;
            if (chkboxHkVAh3L.IsChecked == true && chkboxHkVAh3L.IsChecked != null) return true;
            if (chkboxHkVAhSYSL.IsChecked == true && chkboxHkVAhSYSL.IsChecked != null) return true;
            if (chkboxLkVAh1L.IsChecked == true && chkboxLkVAh1L.IsChecked != null) return true;
            if (chkboxLkVAh2L.IsChecked == true && chkboxLkVAh2L.IsChecked != null) return true;
            if (chkboxLkVAh3L.IsChecked == true && chkboxLkVAh3L.IsChecked != null) return true;
            if (chkboxLkVAhSYSL.IsChecked == true && chkboxLkVAhSYSL.IsChecked != null) return true;
            if (chkboxHkVAh1C.IsChecked == true && chkboxHkVAh1C.IsChecked != null) return true;
            if (chkboxHkVAh2C.IsChecked == true && chkboxHkVAh2C.IsChecked != null) return true;
            if (chkboxHkVAh3C.IsChecked == true && chkboxHkVAh3C.IsChecked != null) return true;
            if (chkboxHkVAhSYSC.IsChecked == true && chkboxHkVAhSYSC.IsChecked != null) return true;
            if (chkboxLkVAh1C.IsChecked == true && chkboxLkVAh1C.IsChecked != null) return true;
            if (chkboxLkVAh2C.IsChecked == true && chkboxLkVAh2C.IsChecked != null) return true;
            if (chkboxLkVAh3C.IsChecked == true && chkboxLkVAh3C.IsChecked != null) return true;
            if (chkboxLkVAhSYSC.IsChecked == true && chkboxLkVAhSYSC.IsChecked != null) return true;
            if (chkboxHkVAh1LT1.IsChecked == true && chkboxHkVAh1LT1.IsChecked != null) return true;
            if (chkboxHkVAh2LT1.IsChecked == true && chkboxHkVAh2LT1.IsChecked != null) return true;
            if (chkboxHkVAh3LT1.IsChecked == true && chkboxHkVAh3LT1.IsChecked != null) return true;
            if (chkboxHkVAhSYSLT1.IsChecked == true && chkboxHkVAhSYSLT1.IsChecked != null) return true;
            if (chkboxLkVAh1LT1.IsChecked == true && chkboxLkVAh1LT1.IsChecked != null) return true;
            if (chkboxLkVAh2LT1.IsChecked == true && chkboxLkVAh2LT1.IsChecked != null) return true;
            if (chkboxLkVAh3LT1.IsChecked == true && chkboxLkVAh3LT1.IsChecked != null) return true;
            if (chkboxLkVAhSYSLT1.IsChecked == true && chkboxLkVAhSYSLT1.IsChecked != null) return true;
            if (chkboxHkVAh1CT1.IsChecked == true && chkboxHkVAh1CT1.IsChecked != null) return true;
            if (chkboxHkVAh2CT1.IsChecked == true && chkboxHkVAh2CT1.IsChecked != null) return true;
            if (chkboxHkVAh3CT1.IsChecked == true && chkboxHkVAh3CT1.IsChecked != null) return true;
            if (chkboxHkVAhSYSCT1.IsChecked == true && chkboxHkVAhSYSCT1.IsChecked != null) return true;
            if (chkboxLkVAh1CT1.IsChecked == true && chkboxLkVAh1CT1.IsChecked != null) return true;
            if (chkboxLkVAh2CT1.IsChecked == true && chkboxLkVAh2CT1.IsChecked != null) return true;
            if (chkboxLkVAh3CT1.IsChecked == true && chkboxLkVAh3CT1.IsChecked != null) return true;
            if (chkboxLkVAhSYSCT1.IsChecked == true && chkboxLkVAhSYSCT1.IsChecked != null) return true;
            if (chkboxHkVAh1LT2.IsChecked == true && chkboxHkVAh1LT2.IsChecked != null) return true;
            if (chkboxHkVAh2LT2.IsChecked == true && chkboxHkVAh2LT2.IsChecked != null) return true;
            if (chkboxHkVAh3LT2.IsChecked == true && chkboxHkVAh3LT2.IsChecked != null) return true;
            if (chkboxHkVAhSYSLT2.IsChecked == true && chkboxHkVAhSYSLT2.IsChecked != null) return true;
            if (chkboxLkVAh1LT2.IsChecked == true && chkboxLkVAh1LT2.IsChecked != null) return true;
            if (chkboxLkVAh2LT2.IsChecked == true && chkboxLkVAh2LT2.IsChecked != null) return true;
            if (chkboxLkVAh3LT2.IsChecked == true && chkboxLkVAh3LT2.IsChecked != null) return true;
            if (chkboxLkVAhSYSLT2.IsChecked == true && chkboxLkVAhSYSLT2.IsChecked != null) return true;
            if (chkboxHkVAh1CT2.IsChecked == true && chkboxHkVAh1CT2.IsChecked != null) return true;
            if (chkboxHkVAh2CT2.IsChecked == true && chkboxHkVAh2CT2.IsChecked != null) return true;
            if (chkboxHkVAh3CT2.IsChecked == true && chkboxHkVAh3CT2.IsChecked != null) return true;
            if (chkboxHkVAhSYSCT2.IsChecked == true && chkboxHkVAhSYSCT2.IsChecked != null) return true;
            if (chkboxLkVAh1CT2.IsChecked == true && chkboxLkVAh1CT2.IsChecked != null) return true;
            if (chkboxLkVAh2CT2.IsChecked == true && chkboxLkVAh2CT2.IsChecked != null) return true;
            if (chkboxLkVAh3CT2.IsChecked == true && chkboxLkVAh3CT2.IsChecked != null) return true;
            if (chkboxLkVAhSYSCT2.IsChecked == true && chkboxLkVAhSYSCT2.IsChecked != null) return true;
            if (chkboxHkVAhSYSLPAR.IsChecked == true && chkboxHkVAhSYSLPAR.IsChecked != null) return true;
            if (chkboxLkVAhSYSLPAR.IsChecked == true && chkboxLkVAhSYSLPAR.IsChecked != null) return true;
            if (chkboxHkVAhSYSCPAR.IsChecked == true && chkboxHkVAhSYSCPAR.IsChecked != null) return true;
            if (chkboxLkVAhSYSCPAR.IsChecked == true && chkboxLkVAhSYSCPAR.IsChecked != null) return true;
            if (chkboxkVAhSYSLBIL.IsChecked == true && chkboxkVAhSYSLBIL.IsChecked != null) return true;
            if (chkboxkVAhSYSCBIL.IsChecked == true && chkboxkVAhSYSCBIL.IsChecked != null) return true;

            return false;
        }
        #endregion
    }
}
