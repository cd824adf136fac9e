/*
 * Fills the energy-counter control's combo boxes with their choices and applies optional colour
 * settings from the application configuration. Each Initialize method clears its combo box, adds
 * localized text from FindResource paired with an integer from an enum, then selects an entry. The
 * command and baud-rate lists depend on DeviceType, so they must be rebuilt whenever the device
 * type changes. The field-device data collection and its position map are cleared together, both
 * by the clear button and when the energy-counter list is rebuilt. IsApparentEnergySelected scans
 * the apparent-energy check boxes and reports whether any of them is ticked.
 */
#region

using NorveTia.DedaloClient;
using System.Collections;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.UtilityLibrary;

#endregion

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    ///     Logica di interazione per UserControlEnergyCounter.xaml
    /// </summary>
    public partial class UserControlEnergyCounter : UserControl, IUserControlCommand
    {
        #region Inner types

        /// <summary>
        ///     Data publishing profiles of comboboxParameterDeviceDataPublishingProfile
        /// </summary>
        private enum PostOperationDataProfile
        {
            /// <summary>
            /// Members take the implicit values 0 to 11 in declaration order.
            /// InitializeAvailableDeviceDataPublishingProfiles adds them in that same order as
            /// Entry0 to Entry11, so each item's integer equals its position in the list.
            /// Reordering or inserting members changes the number stored for existing entries.
            /// </summary>
            ALL3P_PHASEDCOUNTER_EVOLUTION,
            ALL1P_PHASEDCOUNTER_EVOLUTION,
            T1_PHASEDCOUNTER_EVOLUTION,
            T2_PHASEDCOUNTER_EVOLUTION,
            ALLGENERICPHASE_PHASEDCOUNTER_EVOLUTION,
            ALLFULL3P_REALTIMEMEASURES,
            ALLPARTIAL_COUNTERS,
            ALLFULL1P_REALTIMEMEASURES,
            ALLREACTIVE_COUNTERS,
            ALLAPPARENT_COUNTERS,
            CUSTOMPRIM,
            DEVICESPECIFIC
        }

        /// <summary>
        ///     Enquiry periods of comboboxDeviceEnquiryPeriod: the device module's DelayDeviceEnquiry, in milliseconds
        /// </summary>
        private enum EnquiryPeriod
        {
            /// <summary>
            /// The values are the integers stored in the combo box items, so Off stores 0 and
            /// Every30Secs stores 30000.
            /// </summary>
            Off = 0,
            Every10Secs = 10000,
            Every30Secs = 30000,
            /// <summary>
            /// InitializeAvailableDeviceEnquiryPeriods assigns this value to two entries, Entry3
            /// and Entry4, so code that reads only the item's integer gets the same number for
            /// either one.
            /// </summary>
            Every268435455MilliSeconds = 268435455
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Empties the list of received field-device values and the map paired with it. Clearing
        /// only one of them would leave the map holding entries that the collection no longer has.
        /// </summary>
        private void buttonClearFieldDeviceData_Click(object sender, RoutedEventArgs e)
        {
            // The collection reached through this property is the one the data list shows, so
            // clearing it empties the view at once.
            this._observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Clear();
            this._mapListPositionObservableFieldDeviceData.Clear();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Recolours the panels and the data list from the ClientCustomizationForCustomerReselling
        /// section. If that section is absent, the built-in colours stay unchanged. Otherwise a
        /// gradient or a solid brush is chosen and one brush instance is shared by all the panels
        /// it is applied to.
        /// </summary>
        private void ApplyApplicationCustomizationResaleSpecificCustomer()
        {
            // GetSection returns null when the section is not declared. The cast requires a
            // handler that yields a Hashtable.
            var clientCustomization = (Hashtable)ConfigurationManager.GetSection("ClientCustomizationForCustomerReselling");
            if (clientCustomization == null) return;

            // Reading with "as string" makes a missing key, or a value that is not a string, come
            // back as null instead of throwing.
            var windowsBackgroundColorUserControlsSetting = clientCustomization["WindowsBackgroundColorUserControls"] as string;
            var windowsBackgroundGradientUserControlsSetting = clientCustomization["WindowsBackgroundGradientUserControls"] as string;
            var windowsItemsBorderColorSetting = clientCustomization["WindowsItemsBorderColor"] as string;
            var windowsBackgroundGradientStraightSetting = clientCustomization["WindowsBackgroundGradientStraight"] as string;

            // The comparison is ordinal and case-sensitive. For example, "yes" or a missing key
            // both fall through to the solid-colour branch.
            if (windowsBackgroundGradientUserControlsSetting == "Yes")
            {
                // The start point (0,0) and end point (0,1) run the gradient vertically, top to
                // bottom, over each element's bounds.
                var backgroundGradientBrush = new LinearGradientBrush();
                backgroundGradientBrush.StartPoint = new Point(0, 0);
                backgroundGradientBrush.EndPoint = new Point(0, 1);

                // The setting must be a string that ColorConverter understands, such as a named
                // colour or "#RRGGBB". The cast to Color assumes it parses to a colour.
                var colorFromString = (Color)ColorConverter.ConvertFromString(windowsBackgroundColorUserControlsSetting);
                // When WindowsBackgroundGradientStraight is "Yes", the top edge already has the
                // configured colour. Otherwise the top starts white.
                var colorStraight = windowsBackgroundGradientStraightSetting == "Yes" ? colorFromString : Colors.White;

                // WPF places gradient stops by their Offset, not by the order they were added. The
                // stop at 0.1 therefore sits between these two stops.
                backgroundGradientBrush.GradientStops.Add(new GradientStop(colorStraight, 0.0));
                backgroundGradientBrush.GradientStops.Add(new GradientStop(Colors.White, 1.0));
                // Worked example with "Straight" not "Yes": the panel is white at the top, reaches
                // the configured colour 10% of the way down, then fades back to white at the
                // bottom. With "Yes", it is solid colour for the top 10% and then fades to white.
                backgroundGradientBrush.GradientStops.Add(new GradientStop(colorFromString, 0.1));

                // The same brush object is assigned to all six containers, so they share one
                // gradient instead of each getting a copy.
                stackDeviceInformation.Background = backgroundGradientBrush;
                stackDeviceSetup.Background = backgroundGradientBrush;
                stackDeviceCommands.Background = backgroundGradientBrush;
                stackDeviceData.Background = backgroundGradientBrush;
                tabSchede.Background = backgroundGradientBrush;
                gridMain.Background = backgroundGradientBrush;

                // In gradient mode only, WindowsItemsBorderColor sets the selection caption
                // background and the data list border, separate from the panel colour.
                var backgroundBrushInputElementsBorder = new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString(windowsItemsBorderColorSetting));

                textBlockSelectMeasures.Background = backgroundBrushInputElementsBorder;
                listFieldDeviceData.BorderBrush = backgroundBrushInputElementsBorder;
            }
            else
            {
                // Without a gradient, one solid brush of WindowsBackgroundColorUserControls is
                // used for every element, including the caption and the list border.
                var backgroundBrush = new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString(windowsBackgroundColorUserControlsSetting));

                stackDeviceInformation.Background = backgroundBrush;
                stackDeviceSetup.Background = backgroundBrush;
                stackDeviceCommands.Background = backgroundBrush;
                stackDeviceData.Background = backgroundBrush;
                tabSchede.Background = backgroundBrush;
                gridMain.Background = backgroundBrush;

                // In this branch the caption and list border share the panel colour, unlike the
                // gradient branch, which uses the border colour setting for them.
                textBlockSelectMeasures.Background = backgroundBrush;
                listFieldDeviceData.BorderBrush = backgroundBrush;
            }
        }

        /// <summary>
        /// Builds the command list for the current DeviceType. Each item's integer is a
        /// CommandTypeIdentifier value, and its text is the localized resource with the matching
        /// EntryN key.
        /// </summary>
        private void InitializeAvailableDeviceCommands()
        {
            // Items are cleared first, so calling this again after a device-type change does not
            // duplicate entries.
            comboboxDeviceCommandType.Items.Clear();

            // Device types not named below get an empty list.
            switch (this.DeviceType)
            {
                // EC1M32A gets seven commands, Entry0 to Entry6, from setting the physical address
                // through stopping the partial counters.
                case EnergyCounterDevice.DeviceTypes.EC1M32A:
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry0").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePhysicalAddress));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry1").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceLogicalAddress));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry2").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceBaudRate));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry3").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDeviceEnergyCounter));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry4").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDevicePartialEnergyCounters));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry5").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StartDevicePartialEnergyCounters));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry6").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StopDevicePartialEnergyCounters));
                    break;
                // Singlephase and Threephase share one branch and get the same seven commands as
                // EC1M32A, plus SetDevicePublishedInformation.
                case EnergyCounterDevice.DeviceTypes.Singlephase:
                case EnergyCounterDevice.DeviceTypes.Threephase:
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry0").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePhysicalAddress));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry1").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceLogicalAddress));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry2").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDeviceBaudRate));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry3").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDeviceEnergyCounter));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry4").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.ResetDevicePartialEnergyCounters));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry5").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StartDevicePartialEnergyCounters));
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry6").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.StopDevicePartialEnergyCounters));
                    // This is the only command present for Singlephase and Threephase but absent
                    // for EC1M32A.
                    comboboxDeviceCommandType.Items.Add(new ComboboxItem(
                        FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceCommandType_Entry7").ToString(),
                            (int)ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.SetDevicePublishedInformation));
                    break;
            }

            // The guard leaves nothing selected when the device type produced no items, rather
            // than selecting index 0 in an empty list.
            if (comboboxDeviceCommandType.Items.Count > 0) comboboxDeviceCommandType.SelectedIndex = 0;
        }

        /// <summary>
        /// Lists the energy types Active, Reactive, Apparent and All, and selects Active.
        /// </summary>
        private void InitializeAvailableEnergyTypes()
        {
            comboboxParameterDeviceEnergyType.Items.Clear();
            // FindResource throws when a key is not found in the resource lookup, so every EntryN
            // key used here must exist in the loaded resources.
            comboboxParameterDeviceEnergyType.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyType_Entry0").ToString(),
                    (int)ConnectionPointTypeDeviceCommand.EnergyTypes.Active));
            comboboxParameterDeviceEnergyType.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyType_Entry1").ToString(),
                    (int)ConnectionPointTypeDeviceCommand.EnergyTypes.Reactive));
            comboboxParameterDeviceEnergyType.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyType_Entry2").ToString(),
                   (int)ConnectionPointTypeDeviceCommand.EnergyTypes.Apparent));
            comboboxParameterDeviceEnergyType.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyType_Entry3").ToString(),
                   (int)ConnectionPointTypeDeviceCommand.EnergyTypes.All));
            // Index 0 is the first entry added, Active.
            comboboxParameterDeviceEnergyType.SelectedIndex = 0;
        }

        /// <summary>
        /// Lists the seven counter kinds, ending with All, and selects Imported. Rebuilding this
        /// list also empties the field-device data.
        /// </summary>
        private void InitializeAvailableEnergyCounters()
        {
            comboboxParameterDeviceEnergyCounter.Items.Clear();
            comboboxParameterDeviceEnergyCounter.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyCounter_Entry0").ToString(),
                    (int)ConnectionPointTypeDeviceCommand.EnergyCounterTypes.Imported));
            comboboxParameterDeviceEnergyCounter.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyCounter_Entry1").ToString(),
                    (int)ConnectionPointTypeDeviceCommand.EnergyCounterTypes.Exported));
            comboboxParameterDeviceEnergyCounter.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyCounter_Entry2").ToString(),
                    (int)ConnectionPointTypeDeviceCommand.EnergyCounterTypes.InductiveImported));
            comboboxParameterDeviceEnergyCounter.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyCounter_Entry3").ToString(),
                   (int)ConnectionPointTypeDeviceCommand.EnergyCounterTypes.InductiveExported));
            comboboxParameterDeviceEnergyCounter.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyCounter_Entry4").ToString(),
                   (int)ConnectionPointTypeDeviceCommand.EnergyCounterTypes.CapacitiveImported));
            comboboxParameterDeviceEnergyCounter.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyCounter_Entry5").ToString(),
                   (int)ConnectionPointTypeDeviceCommand.EnergyCounterTypes.CapacitiveExported));
            comboboxParameterDeviceEnergyCounter.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyCounter_Entry6").ToString(),
                   (int)ConnectionPointTypeDeviceCommand.EnergyCounterTypes.All));
            // Selects the first entry, Imported.
            comboboxParameterDeviceEnergyCounter.SelectedIndex = 0;
            
            // Calling this method therefore discards any values already collected, together with
            // their position map, in the same way as the clear button.
            this._observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Clear();
            this._mapListPositionObservableFieldDeviceData.Clear();
        }

        /// <summary>
        /// Lists the tariffs Total, Tariff1, Tariff2 and All, and selects Total.
        /// </summary>
        private void InitializeAvailableEnergyTariffs()
        {
            comboboxParameterDeviceEnergyTariff.Items.Clear();
            comboboxParameterDeviceEnergyTariff.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyTariff_Entry0").ToString(),
                   (int)ConnectionPointTypeDeviceCommand.EnergyTariffTypes.Total));
            comboboxParameterDeviceEnergyTariff.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyTariff_Entry1").ToString(),
                   (int)ConnectionPointTypeDeviceCommand.EnergyTariffTypes.Tariff1));
            comboboxParameterDeviceEnergyTariff.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyTariff_Entry2").ToString(),
                   (int)ConnectionPointTypeDeviceCommand.EnergyTariffTypes.Tariff2));
            comboboxParameterDeviceEnergyTariff.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceEnergyTariff_Entry3").ToString(),
                   (int)ConnectionPointTypeDeviceCommand.EnergyTariffTypes.All));
            // Index 0 is Total.
            comboboxParameterDeviceEnergyTariff.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds the baud-rate choices for the current DeviceType. Each item shows the rate as
        /// text and carries the same number as its integer value.
        /// </summary>
        private void InitializeAvailableBaudrates()
        {
            comboboxParameterDeviceBaudrate.Items.Clear();

            // Device types other than the three handled get no rates and no selection.
            switch (DeviceType)
            {
                // EC1M32A offers four rates: 300, 2400, 9600 and 19200.
                case EnergyCounterDevice.DeviceTypes.EC1M32A:
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("300", 300));
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("2400", 2400));
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("9600", 9600));
                    comboboxParameterDeviceBaudrate.Items.Add(new ComboboxItem("19200", 19200));
                    break;
                // Singlephase and Threephase offer eight rates, from 300 up to 38400.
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

            // When items exist, the lowest rate, 300, becomes the default because it is added
            // first in both branches.
            if (comboboxParameterDeviceBaudrate.Items.Count > 0) comboboxParameterDeviceBaudrate.SelectedIndex = 0;
        }

        /// <summary>
        /// Adds all twelve publishing profiles in enum order and selects the first. Each item's
        /// integer is the PostOperationDataProfile value.
        /// </summary>
        private void InitializeAvailableDeviceDataPublishingProfiles()
        {
            comboboxParameterDeviceDataPublishingProfile.Items.Clear();
            // Entry0 carries value 0. The pattern continues, so EntryN always pairs with the enum
            // member whose value is N.
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry0").ToString(),
                    (int)PostOperationDataProfile.ALL3P_PHASEDCOUNTER_EVOLUTION));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry1").ToString(),
                    (int)PostOperationDataProfile.ALL1P_PHASEDCOUNTER_EVOLUTION));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry2").ToString(),
                   (int)PostOperationDataProfile.T1_PHASEDCOUNTER_EVOLUTION));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry3").ToString(),
                   (int)PostOperationDataProfile.T2_PHASEDCOUNTER_EVOLUTION));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry4").ToString(),
                   (int)PostOperationDataProfile.ALLGENERICPHASE_PHASEDCOUNTER_EVOLUTION));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry5").ToString(),
                   (int)PostOperationDataProfile.ALLFULL3P_REALTIMEMEASURES));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry6").ToString(),
                   (int)PostOperationDataProfile.ALLPARTIAL_COUNTERS));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry7").ToString(),
                   (int)PostOperationDataProfile.ALLFULL1P_REALTIMEMEASURES));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry8").ToString(),
                   (int)PostOperationDataProfile.ALLREACTIVE_COUNTERS));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry9").ToString(),
                   (int)PostOperationDataProfile.ALLAPPARENT_COUNTERS));
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry10").ToString(),
                   (int)PostOperationDataProfile.CUSTOMPRIM));
            // DEVICESPECIFIC is last, with value 11.
            comboboxParameterDeviceDataPublishingProfile.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxParameterDeviceDataPublishingProfile_Entry11").ToString(),
                   (int)PostOperationDataProfile.DEVICESPECIFIC));
            // The default is ALL3P_PHASEDCOUNTER_EVOLUTION, value 0.
            comboboxParameterDeviceDataPublishingProfile.SelectedIndex = 0;
        }

        /// <summary>
        /// Lists five enquiry periods and selects Off. On the first call it also records the
        /// selected item's text in _selectedEnquiryPeriod.
        /// </summary>
        private void InitializeAvailableDeviceEnquiryPeriods()
        {
            comboboxDeviceEnquiryPeriod.Items.Clear();
            // Off carries 0. Every10Secs and Every30Secs carry 10000 and 30000.
            comboboxDeviceEnquiryPeriod.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceEnquiryPeriod_Entry0").ToString(),
                   (int)EnquiryPeriod.Off));
            comboboxDeviceEnquiryPeriod.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceEnquiryPeriod_Entry1").ToString(),
                   (int)EnquiryPeriod.Every10Secs));
            comboboxDeviceEnquiryPeriod.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceEnquiryPeriod_Entry2").ToString(),
                   (int)EnquiryPeriod.Every30Secs));
            // This entry and the next both store the same integer and differ only in their
            // displayed text.
            comboboxDeviceEnquiryPeriod.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceEnquiryPeriod_Entry3").ToString(),
                   (int)EnquiryPeriod.Every268435455MilliSeconds));
            // Entry4 reuses the same enum member as Entry3.
            comboboxDeviceEnquiryPeriod.Items.Add(new ComboboxItem(
                FindResource("Globalization_UserControlEnergyCounter_comboboxDeviceEnquiryPeriod_Entry4").ToString(),
                   (int)EnquiryPeriod.Every268435455MilliSeconds));
            // Selecting index 0 makes Off the current entry before the saved value is read below.
            comboboxDeviceEnquiryPeriod.SelectedIndex = 0;

            // _selectedEnquiryPeriod is set only while it is still null, so later calls keep the
            // value saved the first time. It takes the string form of the Off item because of the
            // selection made just above.
            if (_selectedEnquiryPeriod == null)
            {
                // Save the selected enquiry period
                _selectedEnquiryPeriod = comboboxDeviceEnquiryPeriod.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Returns true as soon as it finds a ticked apparent-energy check box, and false only when
        /// all 54 are unticked. Checking stops at the first match, so the order of the tests does
        /// not change the result.
        /// </summary>
        private bool IsApparentEnergySelected()
        {
            // IsChecked is a nullable bool. A box in the indeterminate (null) state fails "==
            // true" and counts as not selected.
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
            // The PAR boxes come after the 48 boxes for the base, T1 and T2 name groups. These
            // four have only the SYS variant, one for each H/L and L/C combination.
            if (chkboxHkVAhSYSLPAR.IsChecked == true && chkboxHkVAhSYSLPAR.IsChecked != null) return true;
            if (chkboxLkVAhSYSLPAR.IsChecked == true && chkboxLkVAhSYSLPAR.IsChecked != null) return true;
            if (chkboxHkVAhSYSCPAR.IsChecked == true && chkboxHkVAhSYSCPAR.IsChecked != null) return true;
            if (chkboxLkVAhSYSCPAR.IsChecked == true && chkboxLkVAhSYSCPAR.IsChecked != null) return true;
            // The two BIL boxes have neither an H nor an L prefix. They are the last ones tested.
            if (chkboxkVAhSYSLBIL.IsChecked == true && chkboxkVAhSYSLBIL.IsChecked != null) return true;
            if (chkboxkVAhSYSCBIL.IsChecked == true && chkboxkVAhSYSCBIL.IsChecked != null) return true;

            // Reached only when none of the 54 boxes is ticked, including when every one is
            // indeterminate.
            return false;
        }
        #endregion
    }
}
