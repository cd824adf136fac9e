/*
 * Builds this control's whole visual tree in code, with no markup: a Grid holds a TabControl with
 * four scrolling tabs for device information, setup, commands and collected data.
 * InitializeComponent calls one builder per tab, and each builder nests small factory helpers for
 * rows, columns, labels, buttons, radio buttons, combo boxes, text boxes and check boxes. Every
 * created control is stored in an internal field as it is built, so the rest of the class can
 * reach it by name. The factories also attach the class's event handlers when they create each
 * control, so all wiring happens in that one pass. The fields stay null until InitializeComponent
 * has run, and UserControl_Loaded is only subscribed here, not called.
 */
using NorveTia.UtilityLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Interaction logic for UserControlEnergyCounter.xaml
    /// </summary>
    public partial class UserControlEnergyCounter : UserControl, IUserControlCommand
    {
        #region fields

        /// <summary>
        /// Root of the control: a Grid whose only child is tabSchede. Both are assigned at the end
        /// of InitializeComponent, and the Grid becomes the control's Content.
        /// </summary>
        internal Grid gridMain;
        internal TabControl tabSchede;

        /// <summary>
        /// Device information tab, assigned inside CreateDeviceInformationLayout. Each ...Value
        /// label is created with empty content next to a fixed caption label, and each row panel
        /// groups one caption with its value.
        /// </summary>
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
        /// <summary>
        /// The secondary address row holds its own caption plus four caption/value pairs, so this
        /// one horizontal panel carries nine labels.
        /// </summary>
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

        /// <summary>
        /// Device setup tab: one row with the enquiry period combo box, then the setup button below
        /// it. All are assigned in CreateDeviceSetupLayout.
        /// </summary>
        internal StackPanel stackDeviceSetup;
        internal StackPanel stackDeviceEnquiry;
        internal Label labelDeviceEnquiryPeriod;
        internal ComboBox comboboxDeviceEnquiryPeriod;
        internal Button buttonSetupDevice;

        /// <summary>
        /// Device commands tab, all assigned in CreateDeviceCommandsLayout. Each parameter row is
        /// its own StackPanel, so its label and input can be shown or hidden together through the
        /// panel field.
        /// </summary>
        internal StackPanel stackDeviceCommands;
        internal StackPanel stackDeviceCommandAddressingMode;
        internal Label labelDeviceCommandAddressingMode;
        /// <summary>
        /// Both radio buttons sit in the same row panel, which is what makes them one exclusive
        /// group.
        /// </summary>
        internal RadioButton radiobuttonDeviceCommandAddressingModePrimary;
        internal RadioButton radiobuttonDeviceCommandAddressingModeSecondary;
        internal StackPanel stackDeviceCommandCommandType;
        internal Label labelDeviceCommandType;
        internal ComboBox comboboxDeviceCommandType;
        /// <summary>
        /// Ten parameter rows follow. The five address parts use text boxes with key and text
        /// filters, and the energy type, counter, tariff, baudrate and publishing profile use combo
        /// boxes.
        /// </summary>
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
        /// <summary>
        /// The send button is placed between the last parameter row and the measure selection area,
        /// in the same order as it appears in the column.
        /// </summary>
        internal Button buttonSendCommand;
        /// <summary>
        /// A caption plus the list box. Its items are the measure group panels declared below,
        /// added one by one with AddItems rather than through a binding.
        /// </summary>
        internal StackPanel stackDeviceCommandParameterEnergyProfileCustomization;
        internal TextBlock textBlockSelectMeasures;
        internal ListBox listboxSelectionMeasures;

        /// <summary>
        /// Real time group of the measure list: a heading row followed by nine rows with 30
        /// checkboxes in all, built in CreateRealTimeMeasures. None of these checkboxes has a
        /// handler attached.
        /// </summary>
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

        /// <summary>
        /// Total group. The HkWh and LkWh checkboxes have no handler, while each kVAh and kvarh
        /// checkbox, and the "All apparent and reactive" one, is created with a Checked handler
        /// only.
        /// </summary>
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

        /// <summary>
        /// Tariff 1 group, with the same shape and handler pattern as the Total group and a T1
        /// suffix on every field name and caption.
        /// </summary>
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

        /// <summary>
        /// Tariff 2 group, mirroring Tariff 1 with a T2 suffix.
        /// </summary>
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

        /// <summary>
        /// Partial group: two checkboxes per row, all with SYS in the name. The kVAh and kvarh ones
        /// carry Checked handlers. The ...SYSCPAR rows of this family are declared further down and
        /// built in CreateInfoMeasures.
        /// </summary>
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

        /// <summary>
        /// Balance group: one kWh checkbox without a handler, then kVAh and kvarh checkboxes in L
        /// and C variants, each with a Checked handler.
        /// </summary>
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

        /// <summary>
        /// Energy counter information group of 14 checkboxes. Nine have both Checked and Unchecked
        /// handlers. Actual tariff, Primary/secondary value, Error code, Out of range and Partial
        /// counters have none.
        /// </summary>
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

        /// <summary>
        /// M-Bus module information group: three checkboxes, each wired to both a Checked and an
        /// Unchecked handler.
        /// </summary>
        internal StackPanel stackMBUSInfoLabel;
        internal StackPanel stackSelectionMeasuresFWRELMBUSMODULE;
        internal CheckBox chkboxFWRELMBUSMODULE;
        internal CheckBox chkboxHWRELMBUSMODULE;
        internal CheckBox chkboxFABRICATIONNUMBER;

        /// <summary>
        /// HkVAhSYSCPAR and HkvarhSYSCPAR rows. They are created at the end of CreateInfoMeasures,
        /// so they are the last two items of the list box and sit after the M-Bus module row.
        /// </summary>
        internal StackPanel stackSelectionMeasuresHkVAhSYSCPAR;
        internal CheckBox chkboxHkVAhSYSCPAR;
        internal CheckBox chkboxLkVAhSYSCPAR;
        internal StackPanel stackSelectionMeasuresHkvarhSYSCPAR;
        internal CheckBox chkboxHkvarhSYSCPAR;
        internal CheckBox chkboxLkvarhSYSCPAR;

        /// <summary>
        /// Device data tab: a ListView whose rows come from a binding, and a Clear button under it.
        /// </summary>
        internal StackPanel stackDeviceData;
        internal ListView listFieldDeviceData;
        internal Button buttonClearFieldDeviceData;

        #endregion

        #region layout

        /// <summary>
        /// Builds the tree in a fixed order. It subscribes Loaded, creates the TabControl, adds the
        /// information, setup, commands and data tabs in that order, then puts the TabControl in
        /// gridMain and makes gridMain the Content. Each builder assigns its fields while returning
        /// its panel, so every control field is non-null once this returns. Loaded is raised later,
        /// when the control joins a live tree, so UserControl_Loaded finds the fields set. Each
        /// call builds a fresh tree and adds one more Loaded subscription.
        /// </summary>
        public void InitializeComponent()
        {
            Loaded += UserControl_Loaded;

            tabSchede = new TabControl();
            tabSchede.Items.Add(CreateTab("Device information", CreateDeviceInformationLayout()));
            tabSchede.Items.Add(CreateTab("Device setup", CreateDeviceSetupLayout()));
            tabSchede.Items.Add(CreateTab("Device commands", CreateDeviceCommandsLayout()));
            tabSchede.Items.Add(CreateTab("Device data", CreateDeviceDataLayout()));

            gridMain = new Grid();
            gridMain.Children.Add(tabSchede);
            Content = gridMain;
        }

        /// <summary>
        /// Stacks four caption/value rows vertically: friendly name, type, primary address, and the
        /// secondary address with its four parts in one line.
        /// </summary>
        private UIElement CreateDeviceInformationLayout()
        {
            // Each nested assignment stores a field and hands the same control on as an argument,
            // because a C# assignment expression yields the assigned value. Arguments are
            // evaluated left to right, so the fields are set in top-to-bottom order before the
            // enclosing panel is created.
            stackDeviceInformation = CreateColumn(
                stackDeviceInformationDescription = CreateRow(
                    labelDeviceFriendlyName = CreateLabel("Friendly name:"),
                    labelDeviceFriendlyNameValue = CreateLabel(string.Empty)),
                stackDeviceInformationType = CreateRow(
                    labelDeviceType = CreateLabel("Type:"),
                    labelDeviceTypeValue = CreateLabel(string.Empty)),
                stackDeviceInformationPrimaryAddress = CreateRow(
                    labelDevicePrimaryAddress = CreateLabel("Primary address:"),
                    labelDevicePrimaryAddressValue = CreateLabel(string.Empty)),
                stackDeviceInformationSecondaryAddress = CreateRow(
                    labelDeviceSecondaryAddress = CreateLabel("Secondary address:"),
                    labelDeviceSecondaryAddressIdentificationNumber = CreateLabel("Identification number:"),
                    labelDeviceSecondaryAddressIdentificationNumberValue = CreateLabel(string.Empty),
                    labelDeviceSecondaryAddressManufacturer = CreateLabel("Manufacturer:"),
                    labelDeviceSecondaryAddressManufacturerValue = CreateLabel(string.Empty),
                    labelDeviceSecondaryAddressVersion = CreateLabel("Version:"),
                    labelDeviceSecondaryAddressVersionValue = CreateLabel(string.Empty),
                    labelDeviceSecondaryAddressType = CreateLabel("Type:"),
                    labelDeviceSecondaryAddressTypeValue = CreateLabel(string.Empty)));
            // The returned object is stackDeviceInformation itself. CreateTab then places it
            // inside a ScrollViewer, which becomes its parent.
            return stackDeviceInformation;
        }

        /// <summary>
        /// Builds the setup tab: the enquiry row, and below it the setup button, which CreateButton
        /// left-aligns so it does not stretch across the column.
        /// </summary>
        private UIElement CreateDeviceSetupLayout()
        {
            // The combo box starts with no items, because CreateComboBox only gives it a width, a
            // margin and the selection handler. A selection, and so its handler, can only happen
            // after items are added.
            stackDeviceSetup = CreateColumn(
                stackDeviceEnquiry = CreateRow(
                    labelDeviceEnquiryPeriod = CreateLabel("Enquiry period:"),
                    comboboxDeviceEnquiryPeriod = CreateComboBox(comboboxDeviceEnquiryPeriod_SelectionChanged)),
                buttonSetupDevice = CreateButton("Setup device", buttonSetupDevice_Click));
            return stackDeviceSetup;
        }

        /// <summary>
        /// Builds the commands tab as one vertical column: addressing mode, command choice, ten
        /// parameter rows, the send button and finally a column holding a caption and the measures
        /// list box. The list box is filled after the column exists.
        /// </summary>
        private UIElement CreateDeviceCommandsLayout()
        {
            // Neither radio button has a GroupName, so WPF groups them by their shared parent row,
            // and checking one clears the other. Both start unchecked, so neither Checked handler
            // runs during construction.
            stackDeviceCommands = CreateColumn(
                stackDeviceCommandAddressingMode = CreateRow(
                    labelDeviceCommandAddressingMode = CreateLabel("Addressing mode:"),
                    radiobuttonDeviceCommandAddressingModePrimary = CreateRadioButton("Primary", radiobuttonDeviceCommandAddressingModePrimary_Checked),
                    radiobuttonDeviceCommandAddressingModeSecondary = CreateRadioButton("Secondary", radiobuttonDeviceCommandAddressingModeSecondary_Checked)),
                stackDeviceCommandCommandType = CreateRow(
                    labelDeviceCommandType = CreateLabel("Command:"),
                    comboboxDeviceCommandType = CreateComboBox(comboboxDeviceCommandType_SelectionChanged)),
                stackDeviceCommandParameterDevicePrimaryAddress = CreateRow(
                    labelParameterDevicePrimaryAddress = CreateLabel("Primary address:"),
                    textboxParameterDevicePrimaryAddress = CreateTextBox(textboxDevicePrimaryAddress_PreviewKeyDown, textboxDevicePrimaryAddress_PreviewTextInput)),
                stackDeviceCommandParameterDeviceSecondaryAddressIdentificationNumber = CreateRow(
                    labelParameterDeviceSecondaryAddressIdentificationNumber = CreateLabel("Identification number:"),
                    textboxParameterDeviceSecondaryAddressIdentificationNumber = CreateTextBox(textboxDeviceSecondaryAddressIdentificationNumber_PreviewKeyDown, textboxDeviceSecondaryAddressIdentificationNumber_PreviewTextInput)),
                stackDeviceCommandParameterDeviceSecondaryAddressManufacturer = CreateRow(
                    labelParameterDeviceSecondaryAddressManufacturer = CreateLabel("Manufacturer:"),
                    textboxParameterDeviceSecondaryAddressManufacturer = CreateTextBox(textboxDeviceSecondaryAddressManufacturer_PreviewKeyDown, textboxDeviceSecondaryAddressManufacturer_PreviewTextInput)),
                stackDeviceCommandParameterDeviceSecondaryAddressVersion = CreateRow(
                    labelParameterDeviceSecondaryAddressVersion = CreateLabel("Version:"),
                    textboxParameterDeviceSecondaryAddressVersion = CreateTextBox(textboxDeviceSecondaryAddressVersion_PreviewKeyDown, textboxDeviceSecondaryAddressVersion_PreviewTextInput)),
                stackDeviceCommandParameterDeviceSecondaryAddressType = CreateRow(
                    labelParameterDeviceSecondaryAddressType = CreateLabel("Type:"),
                    textboxParameterDeviceSecondaryAddressType = CreateTextBox(textboxDeviceSecondaryAddressType_PreviewKeyDown, textboxDeviceSecondaryAddressType_PreviewTextInput)),
                stackDeviceCommandParameterEnergyType = CreateRow(
                    labelParameterDeviceEnergyType = CreateLabel("Energy type:"),
                    comboboxParameterDeviceEnergyType = CreateComboBox(comboboxParameterDeviceEnergyType_SelectionChanged)),
                stackDeviceCommandParameterEnergyCounter = CreateRow(
                    labelParameterDeviceEnergyCounter = CreateLabel("Energy counter:"),
                    comboboxParameterDeviceEnergyCounter = CreateComboBox(comboboxParameterDeviceEnergyCounter_SelectionChanged)),
                stackDeviceCommandParameterEnergyTariff = CreateRow(
                    labelParameterDeviceEnergyTariff = CreateLabel("Tariff:"),
                    comboboxParameterDeviceEnergyTariff = CreateComboBox(comboboxParameterDeviceEnergyTariff_SelectionChanged)),
                stackDeviceCommandParameterBaudrate = CreateRow(
                    labelParameterDeviceBaudrate = CreateLabel("Baudrate:"),
                    comboboxParameterDeviceBaudrate = CreateComboBox(comboboxParameterDeviceBaudrate_SelectionChanged)),
                stackDeviceCommandParameterEnergyProfile = CreateRow(
                    labelParameterDeviceDataPublishingProfile = CreateLabel("Data publishing profile:"),
                    comboboxParameterDeviceDataPublishingProfile = CreateComboBox(comboboxParameterDeviceDataPublishingProfile_SelectionChanged)),
                buttonSendCommand = CreateButton("Send command", buttonSendCommand_Click),
                stackDeviceCommandParameterEnergyProfileCustomization = CreateColumn(
                    textBlockSelectMeasures = new TextBlock { Text = "Select measures", Margin = new Thickness(2) },
                    listboxSelectionMeasures = new ListBox()));

            // Items are appended in this order, which is their top-to-bottom order in the list:
            // real time, total, tariff 1, tariff 2, partial and balance, then information. Each
            // array element becomes one list box item, heading rows included, for 64 items in all.
            AddItems(listboxSelectionMeasures, CreateRealTimeMeasures());
            // The Total array has twelve elements: the heading, ten rows of four checkboxes and
            // the single "All apparent and reactive" row.
            AddItems(listboxSelectionMeasures, CreateTotalMeasures());
            // The Tariff 1 and Tariff 2 arrays each add twelve elements, the same count as Total.
            AddItems(listboxSelectionMeasures, CreateTariff1Measures());
            AddItems(listboxSelectionMeasures, CreateTariff2Measures());
            // Partial and balance come from one builder, so both groups arrive in a single array
            // of ten elements, five per group.
            AddItems(listboxSelectionMeasures, CreatePartialAndBalanceMeasures());
            // The info builder returns eight elements: two headings, four checkbox rows under
            // them, and the two ...SYSCPAR rows at the end.
            AddItems(listboxSelectionMeasures, CreateInfoMeasures());

            // The list box sits in a vertical StackPanel, which measures it with unlimited height.
            // The list therefore grows to show all its items, and the tab's outer ScrollViewer
            // does the scrolling rather than the list.
            return stackDeviceCommands;
        }

        /// <summary>
        /// Returns ten elements: the "Real time" heading and nine checkbox rows. Rows hold three,
        /// four, five, four, four, four, four, one and one checkboxes, 30 in all, and where a SYS
        /// checkbox is present it comes last in its row.
        /// </summary>
        private UIElement[] CreateRealTimeMeasures()
        {
            // The heading is a Label wrapped in its own row, so it becomes a list item like the
            // measure rows. Only the row is kept in a field; the Label itself has none.
            return new UIElement[]
            {
                stackRealTimeLabel = CreateRow(CreateLabel("Real time")),
                stackSelectionMeasuresVxN = CreateRow(
                    chkboxV1N = CreateCheckBox("V1N"),
                    chkboxV2N = CreateCheckBox("V2N"),
                    chkboxV3N = CreateCheckBox("V3N")),
                stackSelectionMeasuresVx = CreateRow(
                    chkboxV12 = CreateCheckBox("V12"),
                    chkboxV23 = CreateCheckBox("V23"),
                    chkboxV31 = CreateCheckBox("V31"),
                    chkboxVSYS = CreateCheckBox("VSYS")),
                stackSelectionMeasuresAx = CreateRow(
                    chkboxA1 = CreateCheckBox("A1"),
                    chkboxA2 = CreateCheckBox("A2"),
                    chkboxA3 = CreateCheckBox("A3"),
                    chkboxAN = CreateCheckBox("AN"),
                    chkboxASYS = CreateCheckBox("ASYS")),
                stackSelectionMeasuresPFx = CreateRow(
                    chkboxPF1 = CreateCheckBox("PF1"),
                    chkboxPF2 = CreateCheckBox("PF2"),
                    chkboxPF3 = CreateCheckBox("PF3"),
                    chkboxPFSYS = CreateCheckBox("PFSYS")),
                stackSelectionMeasuresPx = CreateRow(
                    chkboxP1 = CreateCheckBox("P1"),
                    chkboxP2 = CreateCheckBox("P2"),
                    chkboxP3 = CreateCheckBox("P3"),
                    chkboxPSYS = CreateCheckBox("PSYS")),
                stackSelectionMeasuresSx = CreateRow(
                    chkboxS1 = CreateCheckBox("S1"),
                    chkboxS2 = CreateCheckBox("S2"),
                    chkboxS3 = CreateCheckBox("S3"),
                    chkboxSSYS = CreateCheckBox("SSYS")),
                stackSelectionMeasuresQx = CreateRow(
                    chkboxQ1 = CreateCheckBox("Q1"),
                    chkboxQ2 = CreateCheckBox("Q2"),
                    chkboxQ3 = CreateCheckBox("Q3"),
                    chkboxQSYS = CreateCheckBox("QSYS")),
                stackSelectionMeasuresFx = CreateRow(
                    chkboxF = CreateCheckBox("F")),
                stackSelectionMeasuresPhaseOrder = CreateRow(
                    chkboxPHASESEQ = CreateCheckBox("Phase sequence"))
            };
        }

        /// <summary>
        /// Returns twelve elements: the "Total" heading, ten rows of four checkboxes and one "All
        /// apparent and reactive" row. In each four-checkbox row the SYS box sits second, so the
        /// visual order is 1, SYS, 2, 3, unlike the real-time rows where SYS is last.
        /// </summary>
        private UIElement[] CreateTotalMeasures()
        {
            // The first two rows, HkWh and LkWh, get no handler. In the eight rows after them and
            // in the final row, each checkbox is wired to its own Checked handler named after its
            // field. No Unchecked handler is attached anywhere in this group, so clearing one of
            // these boxes runs no handler code.
            return new UIElement[]
            {
                stackTotalLabel = CreateRow(CreateLabel("Total")),
                stackSelectionMeasuresHkWhx = CreateRow(
                    chkboxHkWh1 = CreateCheckBox("HkWh1"),
                    chkboxHkWhSYS = CreateCheckBox("HkWhSYS"),
                    chkboxHkWh2 = CreateCheckBox("HkWh2"),
                    chkboxHkWh3 = CreateCheckBox("HkWh3")),
                stackSelectionMeasuresLkWhx = CreateRow(
                    chkboxLkWh1 = CreateCheckBox("LkWh1"),
                    chkboxLkWhSYS = CreateCheckBox("LkWhSYS"),
                    chkboxLkWh2 = CreateCheckBox("LkWh2"),
                    chkboxLkWh3 = CreateCheckBox("LkWh3")),
                stackSelectionMeasuresHkVAhxL = CreateRow(
                    chkboxHkVAh1L = CreateCheckBox("HkVAh1L", chkboxHkVAh1L_Checked),
                    chkboxHkVAhSYSL = CreateCheckBox("HkVAhSYSL", chkboxHkVAhSYSL_Checked),
                    chkboxHkVAh2L = CreateCheckBox("HkVAh2L", chkboxHkVAh2L_Checked),
                    chkboxHkVAh3L = CreateCheckBox("HkVAh3L", chkboxHkVAh3L_Checked)),
                stackSelectionMeasuresLkVAhxL = CreateRow(
                    chkboxLkVAh1L = CreateCheckBox("LkVAh1L", chkboxLkVAh1L_Checked),
                    chkboxLkVAhSYSL = CreateCheckBox("LkVAhSYSL", chkboxLkVAhSYSL_Checked),
                    chkboxLkVAh2L = CreateCheckBox("LkVAh2L", chkboxLkVAh2L_Checked),
                    chkboxLkVAh3L = CreateCheckBox("LkVAh3L", chkboxLkVAh3L_Checked)),
                stackSelectionMeasuresHkVAhxC = CreateRow(
                    chkboxHkVAh1C = CreateCheckBox("HkVAh1C", chkboxHkVAh1C_Checked),
                    chkboxHkVAhSYSC = CreateCheckBox("HkVAhSYSC", chkboxHkVAhSYSC_Checked),
                    chkboxHkVAh2C = CreateCheckBox("HkVAh2C", chkboxHkVAh2C_Checked),
                    chkboxHkVAh3C = CreateCheckBox("HkVAh3C", chkboxHkVAh3C_Checked)),
                stackSelectionMeasuresLkVAhxC = CreateRow(
                    chkboxLkVAh1C = CreateCheckBox("LkVAh1C", chkboxLkVAh1C_Checked),
                    chkboxLkVAhSYSC = CreateCheckBox("LkVAhSYSC", chkboxLkVAhSYSC_Checked),
                    chkboxLkVAh2C = CreateCheckBox("LkVAh2C", chkboxLkVAh2C_Checked),
                    chkboxLkVAh3C = CreateCheckBox("LkVAh3C", chkboxLkVAh3C_Checked)),
                stackSelectionMeasuresHkvarhxL = CreateRow(
                    chkboxHkvarh1L = CreateCheckBox("Hkvarh1L", chkboxHkvarh1L_Checked),
                    chkboxHkvarhSYSL = CreateCheckBox("HkvarhSYSL", chkboxHkvarhSYSL_Checked),
                    chkboxHkvarh2L = CreateCheckBox("Hkvarh2L", chkboxHkvarh2L_Checked),
                    chkboxHkvarh3L = CreateCheckBox("Hkvarh3L", chkboxHkvarh3L_Checked)),
                stackSelectionMeasuresLkvarhxL = CreateRow(
                    chkboxLkvarh1L = CreateCheckBox("Lkvarh1L", chkboxLkvarh1L_Checked),
                    chkboxLkvarhSYSL = CreateCheckBox("LkvarhSYSL", chkboxLkvarhSYSL_Checked),
                    chkboxLkvarh2L = CreateCheckBox("Lkvarh2L", chkboxLkvarh2L_Checked),
                    chkboxLkvarh3L = CreateCheckBox("Lkvarh3L", chkboxLkvarh3L_Checked)),
                stackSelectionMeasuresHkvarhxC = CreateRow(
                    chkboxHkvarh1C = CreateCheckBox("Hkvarh1C", chkboxHkvarh1C_Checked),
                    chkboxHkvarhSYSC = CreateCheckBox("HkvarhSYSC", chkboxHkvarhSYSC_Checked),
                    chkboxHkvarh2C = CreateCheckBox("Hkvarh2C", chkboxHkvarh2C_Checked),
                    chkboxHkvarh3C = CreateCheckBox("Hkvarh3C", chkboxHkvarh3C_Checked)),
                stackSelectionMeasuresLkvarhxC = CreateRow(
                    chkboxLkvarh1C = CreateCheckBox("Lkvarh1C", chkboxLkvarh1C_Checked),
                    chkboxLkvarhSYSC = CreateCheckBox("LkvarhSYSC", chkboxLkvarhSYSC_Checked),
                    chkboxLkvarh2C = CreateCheckBox("Lkvarh2C", chkboxLkvarh2C_Checked),
                    chkboxLkvarh3C = CreateCheckBox("Lkvarh3C", chkboxLkvarh3C_Checked)),
                stackSelectionMeasuresAllApparentReactiveTotal = CreateRow(
                    chkboxAllApparentReactiveTotal = CreateCheckBox("All apparent and reactive", chkboxAllApparentReactiveTotal_Checked))
            };
        }

        /// <summary>
        /// Builds the same twelve-element layout as CreateTotalMeasures, with every caption, field
        /// and Checked handler carrying the T1 suffix. The two builders, and the Tariff 2 one, have
        /// to be kept in step when any of them changes.
        /// </summary>
        private UIElement[] CreateTariff1Measures()
        {
            // As in the Total group, only the kVAh, kvarh and "All apparent and reactive"
            // checkboxes are given Checked handlers. The HkWh and LkWh rows have none.
            return new UIElement[]
            {
                stackTariff1Label = CreateRow(CreateLabel("Tariff 1")),
                stackSelectionMeasuresHkWhxT1 = CreateRow(
                    chkboxHkWh1T1 = CreateCheckBox("HkWh1T1"),
                    chkboxHkWhSYST1 = CreateCheckBox("HkWhSYST1"),
                    chkboxHkWh2T1 = CreateCheckBox("HkWh2T1"),
                    chkboxHkWh3T1 = CreateCheckBox("HkWh3T1")),
                stackSelectionMeasuresLkWhxT1 = CreateRow(
                    chkboxLkWh1T1 = CreateCheckBox("LkWh1T1"),
                    chkboxLkWhSYST1 = CreateCheckBox("LkWhSYST1"),
                    chkboxLkWh2T1 = CreateCheckBox("LkWh2T1"),
                    chkboxLkWh3T1 = CreateCheckBox("LkWh3T1")),
                stackSelectionMeasuresHkVAhxLT1 = CreateRow(
                    chkboxHkVAh1LT1 = CreateCheckBox("HkVAh1LT1", chkboxHkVAh1LT1_Checked),
                    chkboxHkVAhSYSLT1 = CreateCheckBox("HkVAhSYSLT1", chkboxHkVAhSYSLT1_Checked),
                    chkboxHkVAh2LT1 = CreateCheckBox("HkVAh2LT1", chkboxHkVAh2LT1_Checked),
                    chkboxHkVAh3LT1 = CreateCheckBox("HkVAh3LT1", chkboxHkVAh3LT1_Checked)),
                stackSelectionMeasuresLkVAhxLT1 = CreateRow(
                    chkboxLkVAh1LT1 = CreateCheckBox("LkVAh1LT1", chkboxLkVAh1LT1_Checked),
                    chkboxLkVAhSYSLT1 = CreateCheckBox("LkVAhSYSLT1", chkboxLkVAhSYSLT1_Checked),
                    chkboxLkVAh2LT1 = CreateCheckBox("LkVAh2LT1", chkboxLkVAh2LT1_Checked),
                    chkboxLkVAh3LT1 = CreateCheckBox("LkVAh3LT1", chkboxLkVAh3LT1_Checked)),
                stackSelectionMeasuresHkVAhxCT1 = CreateRow(
                    chkboxHkVAh1CT1 = CreateCheckBox("HkVAh1CT1", chkboxHkVAh1CT1_Checked),
                    chkboxHkVAhSYSCT1 = CreateCheckBox("HkVAhSYSCT1", chkboxHkVAhSYSCT1_Checked),
                    chkboxHkVAh2CT1 = CreateCheckBox("HkVAh2CT1", chkboxHkVAh2CT1_Checked),
                    chkboxHkVAh3CT1 = CreateCheckBox("HkVAh3CT1", chkboxHkVAh3CT1_Checked)),
                stackSelectionMeasuresLkVAhxCT1 = CreateRow(
                    chkboxLkVAh1CT1 = CreateCheckBox("LkVAh1CT1", chkboxLkVAh1CT1_Checked),
                    chkboxLkVAhSYSCT1 = CreateCheckBox("LkVAhSYSCT1", chkboxLkVAhSYSCT1_Checked),
                    chkboxLkVAh2CT1 = CreateCheckBox("LkVAh2CT1", chkboxLkVAh2CT1_Checked),
                    chkboxLkVAh3CT1 = CreateCheckBox("LkVAh3CT1", chkboxLkVAh3CT1_Checked)),
                stackSelectionMeasuresHkvarhxLT1 = CreateRow(
                    chkboxHkvarh1LT1 = CreateCheckBox("Hkvarh1LT1", chkboxHkvarh1LT1_Checked),
                    chkboxHkvarhSYSLT1 = CreateCheckBox("HkvarhSYSLT1", chkboxHkvarhSYSLT1_Checked),
                    chkboxHkvarh2LT1 = CreateCheckBox("Hkvarh2LT1", chkboxHkvarh2LT1_Checked),
                    chkboxHkvarh3LT1 = CreateCheckBox("Hkvarh3LT1", chkboxHkvarh3LT1_Checked)),
                stackSelectionMeasuresLkvarhxLT1 = CreateRow(
                    chkboxLkvarh1LT1 = CreateCheckBox("Lkvarh1LT1", chkboxLkvarh1LT1_Checked),
                    chkboxLkvarhSYSLT1 = CreateCheckBox("LkvarhSYSLT1", chkboxLkvarhSYSLT1_Checked),
                    chkboxLkvarh2LT1 = CreateCheckBox("Lkvarh2LT1", chkboxLkvarh2LT1_Checked),
                    chkboxLkvarh3LT1 = CreateCheckBox("Lkvarh3LT1", chkboxLkvarh3LT1_Checked)),
                stackSelectionMeasuresHkvarhxCT1 = CreateRow(
                    chkboxHkvarh1CT1 = CreateCheckBox("Hkvarh1CT1", chkboxHkvarh1CT1_Checked),
                    chkboxHkvarhSYSCT1 = CreateCheckBox("HkvarhSYSCT1", chkboxHkvarhSYSCT1_Checked),
                    chkboxHkvarh2CT1 = CreateCheckBox("Hkvarh2CT1", chkboxHkvarh2CT1_Checked),
                    chkboxHkvarh3CT1 = CreateCheckBox("Hkvarh3CT1", chkboxHkvarh3CT1_Checked)),
                stackSelectionMeasuresLkvarhxCT1 = CreateRow(
                    chkboxLkvarh1CT1 = CreateCheckBox("Lkvarh1CT1", chkboxLkvarh1CT1_Checked),
                    chkboxLkvarhSYSCT1 = CreateCheckBox("LkvarhSYSCT1", chkboxLkvarhSYSCT1_Checked),
                    chkboxLkvarh2CT1 = CreateCheckBox("Lkvarh2CT1", chkboxLkvarh2CT1_Checked),
                    chkboxLkvarh3CT1 = CreateCheckBox("Lkvarh3CT1", chkboxLkvarh3CT1_Checked)),
                stackSelectionMeasuresAllApparentReactiveT1 = CreateRow(
                    chkboxAllApparentReactiveT1 = CreateCheckBox("All apparent and reactive", chkboxAllApparentReactiveT1_Checked))
            };
        }

        /// <summary>
        /// Builds the Tariff 2 counterpart of CreateTariff1Measures: twelve elements, with T2 on
        /// every caption, field and handler name.
        /// </summary>
        private UIElement[] CreateTariff2Measures()
        {
            // The handler pattern matches Tariff 1 and Total: the two kWh rows have no handlers,
            // and the remaining 33 checkboxes each have a Checked handler.
            return new UIElement[]
            {
                stackTariff2Label = CreateRow(CreateLabel("Tariff 2")),
                stackSelectionMeasuresHkWhxT2 = CreateRow(
                    chkboxHkWh1T2 = CreateCheckBox("HkWh1T2"),
                    chkboxHkWhSYST2 = CreateCheckBox("HkWhSYST2"),
                    chkboxHkWh2T2 = CreateCheckBox("HkWh2T2"),
                    chkboxHkWh3T2 = CreateCheckBox("HkWh3T2")),
                stackSelectionMeasuresLkWhxT2 = CreateRow(
                    chkboxLkWh1T2 = CreateCheckBox("LkWh1T2"),
                    chkboxLkWhSYST2 = CreateCheckBox("LkWhSYST2"),
                    chkboxLkWh2T2 = CreateCheckBox("LkWh2T2"),
                    chkboxLkWh3T2 = CreateCheckBox("LkWh3T2")),
                stackSelectionMeasuresHkVAhxLT2 = CreateRow(
                    chkboxHkVAh1LT2 = CreateCheckBox("HkVAh1LT2", chkboxHkVAh1LT2_Checked),
                    chkboxHkVAhSYSLT2 = CreateCheckBox("HkVAhSYSLT2", chkboxHkVAhSYSLT2_Checked),
                    chkboxHkVAh2LT2 = CreateCheckBox("HkVAh2LT2", chkboxHkVAh2LT2_Checked),
                    chkboxHkVAh3LT2 = CreateCheckBox("HkVAh3LT2", chkboxHkVAh3LT2_Checked)),
                stackSelectionMeasuresLkVAhxLT2 = CreateRow(
                    chkboxLkVAh1LT2 = CreateCheckBox("LkVAh1LT2", chkboxLkVAh1LT2_Checked),
                    chkboxLkVAhSYSLT2 = CreateCheckBox("LkVAhSYSLT2", chkboxLkVAhSYSLT2_Checked),
                    chkboxLkVAh2LT2 = CreateCheckBox("LkVAh2LT2", chkboxLkVAh2LT2_Checked),
                    chkboxLkVAh3LT2 = CreateCheckBox("LkVAh3LT2", chkboxLkVAh3LT2_Checked)),
                stackSelectionMeasuresHkVAhxCT2 = CreateRow(
                    chkboxHkVAh1CT2 = CreateCheckBox("HkVAh1CT2", chkboxHkVAh1CT2_Checked),
                    chkboxHkVAhSYSCT2 = CreateCheckBox("HkVAhSYSCT2", chkboxHkVAhSYSCT2_Checked),
                    chkboxHkVAh2CT2 = CreateCheckBox("HkVAh2CT2", chkboxHkVAh2CT2_Checked),
                    chkboxHkVAh3CT2 = CreateCheckBox("HkVAh3CT2", chkboxHkVAh3CT2_Checked)),
                stackSelectionMeasuresLkVAhxCT2 = CreateRow(
                    chkboxLkVAh1CT2 = CreateCheckBox("LkVAh1CT2", chkboxLkVAh1CT2_Checked),
                    chkboxLkVAhSYSCT2 = CreateCheckBox("LkVAhSYSCT2", chkboxLkVAhSYSCT2_Checked),
                    chkboxLkVAh2CT2 = CreateCheckBox("LkVAh2CT2", chkboxLkVAh2CT2_Checked),
                    chkboxLkVAh3CT2 = CreateCheckBox("LkVAh3CT2", chkboxLkVAh3CT2_Checked)),
                stackSelectionMeasuresHkvarhxLT2 = CreateRow(
                    chkboxHkvarh1LT2 = CreateCheckBox("Hkvarh1LT2", chkboxHkvarh1LT2_Checked),
                    chkboxHkvarhSYSLT2 = CreateCheckBox("HkvarhSYSLT2", chkboxHkvarhSYSLT2_Checked),
                    chkboxHkvarh2LT2 = CreateCheckBox("Hkvarh2LT2", chkboxHkvarh2LT2_Checked),
                    chkboxHkvarh3LT2 = CreateCheckBox("Hkvarh3LT2", chkboxHkvarh3LT2_Checked)),
                stackSelectionMeasuresLkvarhxLT2 = CreateRow(
                    chkboxLkvarh1LT2 = CreateCheckBox("Lkvarh1LT2", chkboxLkvarh1LT2_Checked),
                    chkboxLkvarhSYSLT2 = CreateCheckBox("LkvarhSYSLT2", chkboxLkvarhSYSLT2_Checked),
                    chkboxLkvarh2LT2 = CreateCheckBox("Lkvarh2LT2", chkboxLkvarh2LT2_Checked),
                    chkboxLkvarh3LT2 = CreateCheckBox("Lkvarh3LT2", chkboxLkvarh3LT2_Checked)),
                stackSelectionMeasuresHkvarhxCT2 = CreateRow(
                    chkboxHkvarh1CT2 = CreateCheckBox("Hkvarh1CT2", chkboxHkvarh1CT2_Checked),
                    chkboxHkvarhSYSCT2 = CreateCheckBox("HkvarhSYSCT2", chkboxHkvarhSYSCT2_Checked),
                    chkboxHkvarh2CT2 = CreateCheckBox("Hkvarh2CT2", chkboxHkvarh2CT2_Checked),
                    chkboxHkvarh3CT2 = CreateCheckBox("Hkvarh3CT2", chkboxHkvarh3CT2_Checked)),
                stackSelectionMeasuresLkvarhxCT2 = CreateRow(
                    chkboxLkvarh1CT2 = CreateCheckBox("Lkvarh1CT2", chkboxLkvarh1CT2_Checked),
                    chkboxLkvarhSYSCT2 = CreateCheckBox("LkvarhSYSCT2", chkboxLkvarhSYSCT2_Checked),
                    chkboxLkvarh2CT2 = CreateCheckBox("Lkvarh2CT2", chkboxLkvarh2CT2_Checked),
                    chkboxLkvarh3CT2 = CreateCheckBox("Lkvarh3CT2", chkboxLkvarh3CT2_Checked)),
                stackSelectionMeasuresAllApparentReactiveT2 = CreateRow(
                    chkboxAllApparentReactiveT2 = CreateCheckBox("All apparent and reactive", chkboxAllApparentReactiveT2_Checked))
            };
        }

        /// <summary>
        /// Returns ten elements in two groups of five. Each group is a heading row, a kWh row
        /// without handlers, a kVAh row and a kvarh row whose checkboxes have Checked handlers, and
        /// an "All apparent and reactive" row.
        /// </summary>
        private UIElement[] CreatePartialAndBalanceMeasures()
        {
            // Partial rows pair an H and an L checkbox, and only the ...SYSL... partial rows are
            // built here. Balance rows pair L and C variants, except the kWhSYSBIL checkbox, which
            // stands alone in its row.
            return new UIElement[]
            {
                stackPartialLabel = CreateRow(CreateLabel("Partial")),
                stackSelectionMeasuresHkWhSYSPAR = CreateRow(
                    chkboxHkWhSYSPAR = CreateCheckBox("HkWhSYSPAR"),
                    chkboxLkWhSYSPAR = CreateCheckBox("LkWhSYSPAR")),
                stackSelectionMeasuresHkVAhSYSLPAR = CreateRow(
                    chkboxHkVAhSYSLPAR = CreateCheckBox("HkVAhSYSLPAR", chkboxHkVAhSYSLPAR_Checked),
                    chkboxLkVAhSYSLPAR = CreateCheckBox("LkVAhSYSLPAR", chkboxLkVAhSYSLPAR_Checked)),
                stackSelectionMeasuresHkvarhSYSLPAR = CreateRow(
                    chkboxHkvarhSYSLPAR = CreateCheckBox("HkvarhSYSLPAR", chkboxHkvarhSYSLPAR_Checked),
                    chkboxLkvarhSYSLPAR = CreateCheckBox("LkvarhSYSLPAR", chkboxLkvarhSYSLPAR_Checked)),
                stackSelectionMeasuresAllApparentReactivePAR = CreateRow(
                    chkboxAllApparentReactivePartial = CreateCheckBox("All apparent and reactive", chkboxAllApparentReactivePartial_Checked)),
                stackBalanceLabel = CreateRow(CreateLabel("Balance")),
                stackSelectionMeasureskWhSYSBIL = CreateRow(
                    chkboxkWhSYSBIL = CreateCheckBox("kWhSYSBIL")),
                stackSelectionMeasureskVAhSYSLBIL = CreateRow(
                    chkboxkVAhSYSLBIL = CreateCheckBox("kVAhSYSLBIL", chkboxkVAhSYSLBIL_Checked),
                    chkboxkVAhSYSCBIL = CreateCheckBox("kVAhSYSCBIL", chkboxkVAhSYSCBIL_Checked)),
                stackSelectionMeasureskvarhSYSLBIL = CreateRow(
                    chkboxkvarhSYSLBIL = CreateCheckBox("kvarhSYSLBIL", chkboxkvarhSYSLBIL_Checked),
                    chkboxkvarhSYSCBIL = CreateCheckBox("kvarhSYSCBIL", chkboxkvarhSYSCBIL_Checked)),
                stackSelectionMeasuresAllApparentReactiveBAL = CreateRow(
                    chkboxAllApparentReactiveBalance = CreateCheckBox("All apparent and reactive", chkboxAllApparentReactiveBalance_Checked))
            };
        }

        /// <summary>
        /// Returns eight elements: the "Energy counter information" heading and three rows, the
        /// "M-Bus module information" heading and one row, and then the HkVAhSYSCPAR and
        /// HkvarhSYSCPAR rows.
        /// </summary>
        private UIElement[] CreateInfoMeasures()
        {
            // Most handlers here come in Checked and Unchecked pairs, so unlike the energy groups,
            // clearing one of these boxes also runs code. Actual tariff, Primary/secondary value,
            // Error code, Out of range and Partial counters are created without handlers. The last
            // two rows carry Checked handlers only.
            return new UIElement[]
            {
                stackECInfoLabel = CreateRow(CreateLabel("Energy counter information")),
                stackSelectionMeasuresSN = CreateRow(
                    chkboxSN = CreateCheckBox("Serial number", chkboxSN_Checked, chkboxSN_Unchecked),
                    chkboxMODEL = CreateCheckBox("Model", chkboxMODEL_Checked, chkboxMODEL_Unchecked),
                    chkboxTYPE = CreateCheckBox("Type", chkboxTYPE_Checked, chkboxTYPE_Unchecked),
                    chkboxFWRELEC = CreateCheckBox("Firmware release", chkboxFWRELEC_Checked, chkboxFWRELEC_Unchecked),
                    chkboxHWVERRC = CreateCheckBox("Hardware version", chkboxHWVERRC_Checked, chkboxHWVERRC_Unchecked)),
                stackSelectionMeasuresACTUALTARIFF = CreateRow(
                    chkboxACTUALTARIFF = CreateCheckBox("Actual tariff"),
                    chkboxCTVALUE = CreateCheckBox("CT value", chkboxCTVALUE_Checked, chkboxCTVALUE_Unchecked),
                    chkboxFSAVALUE = CreateCheckBox("FSA value", chkboxFSAVALUE_Checked, chkboxFSAVALUE_Unchecked),
                    chkboxFWREL2 = CreateCheckBox("Firmware release 2", chkboxFWREL2_Checked, chkboxFWREL2_Unchecked),
                    chkboxPRISECVALUE = CreateCheckBox("Primary/secondary value")),
                stackSelectionMeasuresERRORCODE = CreateRow(
                    chkboxERRORCODE = CreateCheckBox("Error code"),
                    chkboxOUTOFRANGE = CreateCheckBox("Out of range"),
                    chkboxPARTIALEC = CreateCheckBox("Partial counters"),
                    chkboxWiringMode = CreateCheckBox("Wiring mode", chkboxWiringMode_Checked, chkboxWiringMode_Unchecked)),
                stackMBUSInfoLabel = CreateRow(CreateLabel("M-Bus module information")),
                stackSelectionMeasuresFWRELMBUSMODULE = CreateRow(
                    chkboxFWRELMBUSMODULE = CreateCheckBox("Firmware release", chkboxFWRELMBUSMODULE_Checked, chkboxFWRELMBUSMODULE_Unchecked),
                    chkboxHWRELMBUSMODULE = CreateCheckBox("Hardware release", chkboxHWRELMBUSMODULE_Checked, chkboxHWRELMBUSMODULE_Unchecked),
                    chkboxFABRICATIONNUMBER = CreateCheckBox("Fabrication number", chkboxFABRICATIONNUMBER_Checked, chkboxFABRICATIONNUMBER_Unchecked)),
                stackSelectionMeasuresHkVAhSYSCPAR = CreateRow(
                    chkboxHkVAhSYSCPAR = CreateCheckBox("HkVAhSYSCPAR", chkboxHkVAhSYSCPAR_Checked),
                    chkboxLkVAhSYSCPAR = CreateCheckBox("LkVAhSYSCPAR", chkboxLkVAhSYSCPAR_Checked)),
                stackSelectionMeasuresHkvarhSYSCPAR = CreateRow(
                    chkboxHkvarhSYSCPAR = CreateCheckBox("HkvarhSYSCPAR", chkboxHkvarhSYSCPAR_Checked),
                    chkboxLkvarhSYSCPAR = CreateCheckBox("LkvarhSYSCPAR", chkboxLkvarhSYSCPAR_Checked))
            };
        }

        /// <summary>
        /// Builds the data tab: a ListView with its items bound to a collection and its columns
        /// defined in code, plus the Clear button.
        /// </summary>
        private UIElement CreateDeviceDataLayout()
        {
            // Unlike the other controls, the ListView is created and wired directly, because it
            // needs a binding and a view that no factory helper sets up.
            listFieldDeviceData = new ListView();
            listFieldDeviceData.SelectionChanged += listFieldDeviceData_SelectionChanged;
            // The path is resolved against the ListView's DataContext, which it inherits through
            // the tree. Nothing in these layout methods sets a DataContext, so the list stays
            // empty until one is set that exposes a property named
            // ObservableCollectionFieldDeviceData. A misspelt path fails silently, showing up only
            // as a binding error in the debug output.
            listFieldDeviceData.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ObservableCollectionFieldDeviceData"));
            // Each column binds relative to a single item, so the items must expose the nine
            // property names listed in CreateDeviceDataColumns.
            listFieldDeviceData.View = CreateDeviceDataColumns();

            // Inside a vertical StackPanel the ListView gets unlimited height, so it grows with
            // every item and the tab's ScrollViewer scrolls the whole page. The Clear button
            // therefore moves down as rows accumulate.
            stackDeviceData = CreateColumn(
                listFieldDeviceData,
                buttonClearFieldDeviceData = CreateButton("Clear", buttonClearFieldDeviceData_Click));
            return stackDeviceData;
        }

        /// <summary>
        /// Builds nine GridView columns from a table of header and property pairs. Each table row
        /// gives the column header in slot 0 and the binding path on the item in slot 1.
        /// </summary>
        private static GridView CreateDeviceDataColumns()
        {
            // A rectangular 9 by 2 string array. Adding a column means adding one header/path
            // pair, and the order of the pairs is the left-to-right order of the columns.
            var columns = new[,]
            {
                { "Time", "TimeStamp" }, { "Data", "DataType" }, { "Information", "InformationType" },
                { "Energy", "EnergyType" }, { "Phase", "EnergyPhase" }, { "Tariff", "EnergyTariff" },
                { "Measure", "MeasureType" }, { "Value", "MeasureValue" }, { "Unit", "MeasureUnit" }
            };
            var gridView = new GridView();
            // GetLength(0) is the number of table rows, 9, not the total element count of 18. For
            // example, i = 7 gives the header "Value" bound to MeasureValue, and i = 0 gives
            // "Time" bound to TimeStamp.
            for (int i = 0; i < columns.GetLength(0); i++)
                gridView.Columns.Add(new GridViewColumn { Header = columns[i, 0], DisplayMemberBinding = new Binding(columns[i, 1]) });
            return gridView;
        }

        /// <summary>
        /// Wraps a tab's content in a ScrollViewer, so a panel taller than the tab can be scrolled;
        /// with Auto, the vertical bar appears only when it is needed. Horizontal scrolling is left
        /// at the ScrollViewer default, which is disabled, so the content is measured to the width
        /// of the tab.
        /// </summary>
        private static TabItem CreateTab(string header, UIElement content)
        {
            // The content gets the ScrollViewer as its parent, so it must not already belong to
            // another panel.
            return new TabItem
            {
                Header = header,
                Content = new ScrollViewer { Content = content, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }
            };
        }

        /// <summary>
        /// Lays the given elements out left to right in a new StackPanel, in argument order. A call
        /// with no arguments gives an empty panel, and a null element reaches Children.Add, which
        /// throws ArgumentNullException.
        /// </summary>
        private static StackPanel CreateRow(params UIElement[] children)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            // A WPF element can have only one parent, so adding a control that already sits in
            // another panel throws InvalidOperationException. Every child passed here must be
            // freshly created, as it is in the builders above.
            foreach (var child in children)
                panel.Children.Add(child);
            return panel;
        }

        /// <summary>
        /// Vertical counterpart of CreateRow, with the same rules for order, empty input, null
        /// elements and single parents.
        /// </summary>
        private static StackPanel CreateColumn(params UIElement[] children)
        {
            var panel = new StackPanel { Orientation = Orientation.Vertical };
            foreach (var child in children)
                panel.Children.Add(child);
            return panel;
        }

        /// <summary>
        /// Appends each element to Items in array order. Items cannot be modified while ItemsSource
        /// is set on the control, which would throw InvalidOperationException, and the list box
        /// filled here has no ItemsSource. A ListBox wraps each UIElement added this way in its own
        /// ListBoxItem, so a whole row can be selected like any item.
        /// </summary>
        private static void AddItems(ItemsControl itemsControl, UIElement[] items)
        {
            foreach (var item in items)
                itemsControl.Items.Add(item);
        }

        /// <summary>
        /// Creates a Label with the given content and default styling. The value labels are created
        /// with string.Empty and keep their field, so their text can be set afterwards.
        /// </summary>
        private static Label CreateLabel(string content)
        {
            return new Label { Content = content };
        }

        /// <summary>
        /// Creates a button with a 2-unit margin, left-aligned so it does not stretch to the full
        /// width of a vertical StackPanel, and attaches its click handler.
        /// </summary>
        private static Button CreateButton(string content, RoutedEventHandler clickHandler)
        {
            var button = new Button { Content = content, Margin = new Thickness(2), HorizontalAlignment = HorizontalAlignment.Left };
            // Unlike CreateCheckBox, this does not filter out a null handler. The routed-event add
            // goes through AddHandler, which rejects null with ArgumentNullException.
            button.Click += clickHandler;
            return button;
        }

        private static RadioButton CreateRadioButton(string content, RoutedEventHandler checkedHandler)
        {
            // Vertical centring keeps the radio button lined up with the labels in the same
            // horizontal row.
            var radioButton = new RadioButton { Content = content, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
            // Only Checked is hooked, so the handler runs when this button becomes selected, not
            // when its partner is chosen and this one is cleared.
            radioButton.Checked += checkedHandler;
            return radioButton;
        }

        private static ComboBox CreateComboBox(SelectionChangedEventHandler selectionChangedHandler)
        {
            // MinWidth 120 keeps an empty or short-item combo box at a usable width. A horizontal
            // StackPanel would otherwise size it to its content alone.
            var comboBox = new ComboBox { MinWidth = 120, Margin = new Thickness(2) };
            // SelectionChanged is raised for changes made in code as well as by the user, so
            // filling the items and then setting a selection also runs the handler.
            comboBox.SelectionChanged += selectionChangedHandler;
            return comboBox;
        }

        private static TextBox CreateTextBox(KeyEventHandler previewKeyDownHandler, TextCompositionEventHandler previewTextInputHandler)
        {
            // Uses the same 120 minimum width as the combo boxes, so the inputs in the parameter
            // rows start at the same width.
            var textBox = new TextBox { MinWidth = 120, Margin = new Thickness(2) };
            // PreviewKeyDown tunnels to the handler before the TextBox acts on the key. Setting
            // Handled there can stop keys such as Delete or Backspace, which produce no text
            // input.
            textBox.PreviewKeyDown += previewKeyDownHandler;
            // PreviewTextInput carries the typed text before it is inserted, so setting Handled
            // rejects those characters. Text pasted from the clipboard does not pass through this
            // event.
            textBox.PreviewTextInput += previewTextInputHandler;
            return textBox;
        }

        /// <summary>
        /// Both handlers are optional, and only non-null ones are attached. This is how the
        /// builders express the three patterns used in the measure groups: no handler, Checked
        /// only, or Checked and Unchecked.
        /// </summary>
        private static CheckBox CreateCheckBox(string content, RoutedEventHandler checkedHandler = null, RoutedEventHandler uncheckedHandler = null)
        {
            // IsChecked starts false and IsThreeState keeps its default of false, so no Checked
            // event is raised while the tree is built. The Indeterminate event is not hooked.
            var checkBox = new CheckBox { Content = content, Margin = new Thickness(2) };
            // The null checks are needed because a routed-event add with a null handler throws
            // ArgumentNullException.
            if (checkedHandler != null)
                checkBox.Checked += checkedHandler;
            // Unchecked is raised when IsChecked goes from true to false, including when code
            // clears the box, so the paired handler also runs on programmatic resets.
            if (uncheckedHandler != null)
                checkBox.Unchecked += uncheckedHandler;
            return checkBox;
        }

        #endregion
    }
}
