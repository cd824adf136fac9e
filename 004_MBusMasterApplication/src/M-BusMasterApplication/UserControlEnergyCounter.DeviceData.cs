/*
 * Turns one device-data message from a connection point into rows of the energy counter's data
 * list, with one row per measurement key so that a later reading replaces the earlier one in
 * place. HandleDeviceData first decodes every entry of the message into raw enum values and
 * localized labels. It then adjusts the value and unit text according to the measure type, the
 * tariff and the device type. Rows, and the dictionary that maps each row key to its index in the
 * observable collection, change only inside Dispatcher.BeginInvoke callbacks, so those changes run
 * later on the UI thread in the order they were queued. For two information types, a string of
 * flag characters is expanded into one row per flag position.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.UtilityLibrary;
using System.Net.NetworkInformation;
using System.ComponentModel;
using NorveTia.ModuleLibrary;
using System.Threading;
using log4net;
using System.Windows.Threading;

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Lógica de interacción para UserControlEnergyCounter.xaml
    /// </summary>
    public partial class UserControlEnergyCounter : UserControl, IUserControlCommand
    {
        #region CONNECTION POINT DATA MANGEMENT METHODS
        /// <summary>
        /// Builds one LayoutFieldDeviceData from the message and hands it, or a set of copies for
        /// flag-type information, to the UI thread. The work runs in three phases. A loop decodes
        /// each DataCollection entry, a chain of steps then adjusts the row using combinations of
        /// raw values, and a final switch schedules the list update. Parse and conversion errors
        /// from Enum.Parse and Convert.To* are not caught here and propagate to the caller. Any UI
        /// updates queued before such a failure still run.
        /// </summary>
        public void HandleDeviceData(ConnectionPointTypeDeviceData data)
        {
            #region LOGIC FILTER
            // Only messages for the device this control is bound to are processed. Any other
            // message returns before any field, callback or UI change.
            if (data.UasDevice != UasDevice)
                return;
            #endregion

            #region NATIVE CLASSIC MANAGEMENT
            LayoutFieldDeviceData dataToShow = new LayoutFieldDeviceData();

            // Every text column starts as "-", so a message that lacks a given key shows a
            // placeholder rather than an empty cell. The Raw* fields keep whatever
            // LayoutFieldDeviceData gives them until a matching key is read.
            dataToShow.InformationType = "-";
            dataToShow.MeasureUnit = "-";
            dataToShow.EnergyType = "-";
            dataToShow.EnergyPhase = "-";
            dataToShow.EnergyTariff = "-";
            dataToShow.MeasureType = "-";

            dataToShow.TimeStamp = data.TimeStamp.ToString();
            // The raw data type is kept next to its localized label because later steps test the
            // enum, not the text.
            dataToShow.RawDataType = data.DataType;
            // Only these two data types get a label; for any other DataType the DataType text is
            // not set here. FindResource throws when a resource key is missing, and that applies
            // to every lookup in this method.
            switch (data.DataType)
            {
                case ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure:
                    dataToShow.DataType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_DataType_EnergyCounterMeasure").ToString();
                    break;
                case ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation:
                    dataToShow.DataType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_DataType_EnergyCounterInformation").ToString();
                    break;
            }

            ConnectionPointTypeDeviceData.MeasureStateTypes mstate = ConnectionPointTypeDeviceData.MeasureStateTypes.Updated;
            // Entries are handled in the collection's enumeration order. The three-phase label
            // reads RawMeasureType, which is set by a different entry, so that order matters
            // there. Two cases return from the method in mid-loop, which discards the whole
            // message.
            foreach (KeyValuePair<ConnectionPointTypeDeviceData.DataIdentifier, string> d in data.DataCollection)
            {
                switch (d.Key)
                {
                    case ConnectionPointTypeDeviceData.DataIdentifier.MeasureState:
                        // Enum.Parse accepts a defined name or a numeric string. Any other text
                        // throws ArgumentException and aborts the whole message, and the same
                        // holds for every Enum.Parse call below.
                        mstate = (ConnectionPointTypeDeviceData.MeasureStateTypes)Enum.Parse(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), d.Value);
                        // An Old measure state marks the device unreachable and turns the whole
                        // list red; any other state marks it reachable and black. Both branches
                        // make the connection status visible and notify the main window directly
                        // on the calling thread. Only the brush change is queued to the UI thread,
                        // because the list belongs to it.
                        if(mstate == ConnectionPointTypeDeviceData.MeasureStateTypes.Old)
                        {
                            _isFieldDeviceReachable = false;
                            _isFieldDeviceConnectionStatusVisible = true;
                            _callbackMainWindow.FieldDeviceConnectionStatusChange(_isFieldDeviceReachable);
                            // The lock only serializes the queuing call with other users of
                            // _lockDispatcher. The lambda runs later on the UI thread, outside the
                            // lock.
                            lock(_lockDispatcher)
                            {
                                this.Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    listFieldDeviceData.Foreground = Brushes.Red;
                                }
                                ));
                            }
                        }
                        else
                        {
                            _isFieldDeviceReachable = true;
                            _isFieldDeviceConnectionStatusVisible = true;
                            _callbackMainWindow.FieldDeviceConnectionStatusChange(_isFieldDeviceReachable);
                            lock (_lockDispatcher)
                            {
                                this.Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    listFieldDeviceData.Foreground = Brushes.Black;
                                }
                                ));
                            }
                        }
                        break;
                    case ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType:
                        // The raw information type is stored first. The final switch of the method
                        // uses it to choose between flag expansion (OutOfRange,
                        // StatusPartialCounters) and a single plain row.
                        ConnectionPointTypeDeviceData.EnergyCounterInformationTypes informationType = (ConnectionPointTypeDeviceData.EnergyCounterInformationTypes)Enum.Parse(typeof(ConnectionPointTypeDeviceData.EnergyCounterInformationTypes), d.Value);
                        dataToShow.RawInformationType = informationType;
                        switch (informationType)
                        {
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.ActualTariff:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_ActualTariff").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.SerialNumber:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_SerialNumber").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.Model:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_Model").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.Type:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_Type").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.FirmwareRelease:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_FirmwareRelease").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.HardwareRelease:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_HardwareRelease").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.CounterValueMode:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_CounterValueMode").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.ErrorCode:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_ErrorCode").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.OutOfRange:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_OutOfRange").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.FabricationNumber:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_FabricationNumber").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.MBusModuleFirmwareRelease:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_MBusModuleFirmwareRelease").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.MBusModuleHardwareRelease:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_MBusModuleHardwareRelease").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.StatusPartialCounters:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_StatusPartialCounters").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.OemCode:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_OemCode").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.S0Status:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_S0Status").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.FirmwareRelease2:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_FirmwareRelease2").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.WiringMode:
                                dataToShow.InformationType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterInformationTypes_WiringMode").ToString();
                                break;
                            // A numeric string that parses to an undefined enum value ends up
                            // here. It is shown as "-", while the raw value stays stored.
                            default:
                                dataToShow.InformationType = "-";
                                break;
                        }
                        break;
                    case ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType:
                        // Only PhaseOrder sets isToDrop. The check after the switch then returns,
                        // rather than breaks, so a single-phase device gets no row for phase-order
                        // readings at all.
                        bool isToDrop = false;
                        ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes measureType = (ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes)Enum.Parse(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), d.Value);
                        // RawMeasureType drives most of the later processing: sign conversion,
                        // scaling by 1000, the frequency divisor, and which columns are blanked.
                        dataToShow.RawMeasureType = measureType;
                        switch (measureType)
                        {
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Imported:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_Imported").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Exported:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_Exported").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveImported:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_InductiveImported").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveExported:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_InductiveExported").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveImported:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_CapacitiveImported").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveExported:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_CapacitiveExported").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Voltage:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_Voltage").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.NeutralCurrent:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_NeutralCurrent").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Frequency:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_Frequency").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.PhaseOrder:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_PhaseOrder").ToString();
                                isToDrop = true;
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.PowerFactor:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_PowerFactor").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Power:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_Power").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Inductive:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_Inductive").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Capacitive:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_Capactive").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CT:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_CT").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.FSA:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_FSA").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.PT:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_PT").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.All:
                                dataToShow.MeasureType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyCounterMeasureTypes_All").ToString();
                                break;
                            default:
                                dataToShow.MeasureType = "-";
                                break;
                        }
                        // Returning here skips the rest of the loop and all later processing.
                        // Connection-status changes made earlier in the same loop still take
                        // effect.
                        if (isToDrop && DeviceType == EnergyCounterDevice.DeviceTypes.Singlephase)
                            return;
                        break;
                    case ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase:
                        // Neutral, single phases and line-to-line values set isToDropIt, while All
                        // and ThreePhase leave it false. Combined with the check after the switch,
                        // a single-phase device only shows readings that are not tied to one phase
                        // or line.
                        bool isToDropIt = false;
                        ConnectionPointTypeDeviceData.EnergyPhaseTypes energyPhase = (ConnectionPointTypeDeviceData.EnergyPhaseTypes)Enum.Parse(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), d.Value);
                        // RawEnergyPhase is read again after the loop for the French balance
                        // label.
                        dataToShow.RawEnergyPhase = energyPhase;
                        switch (energyPhase)
                        {
                            case ConnectionPointTypeDeviceData.EnergyPhaseTypes.All:
                                dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_All").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyPhaseTypes.Neutral:
                                dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_Neutral").ToString();
                                isToDropIt = true;
                                break;
                            case ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1:
                                dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_Phase1").ToString();
                                isToDropIt = true;
                                break;
                            case ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2:
                                dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_Phase2").ToString();
                                isToDropIt = true;
                                break;
                            case ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3:
                                dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_Phase3").ToString();
                                isToDropIt = true;
                                break;
                            case ConnectionPointTypeDeviceData.EnergyPhaseTypes.Line12:
                                dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_Line12").ToString();
                                isToDropIt = true;
                                break;
                            case ConnectionPointTypeDeviceData.EnergyPhaseTypes.Line23:
                                dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_Line23").ToString();
                                isToDropIt = true;
                                break;
                            case ConnectionPointTypeDeviceData.EnergyPhaseTypes.Line31:
                                dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_Line31").ToString();
                                isToDropIt = true;
                                break;
                            case ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase:
                                // In the fr-FR culture the three-phase label is chosen by
                                // RawMeasureType. That value reflects the message only if its
                                // EnergyCounterMeasureType entry was enumerated before this entry;
                                // otherwise the value RawMeasureType holds at this point decides.
                                // The culture string must match "fr-FR" exactly, so any other
                                // French variant takes the generic label.
                                if(_callbackMainWindow.GetCurrentCulture() == "fr-FR")
                                {
                                    switch(dataToShow.RawMeasureType)
                                    {
                                        case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Imported:
                                            dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_ThreePhase_MeasureTypesImported").ToString();
                                            break;
                                        case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Exported:
                                            dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_ThreePhase_MeasureTypesExported").ToString();
                                            break;
                                        case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveImported:
                                            dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_ThreePhase_MeasureTypesInductiveImported").ToString();
                                            break;
                                        case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveExported:
                                            dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_ThreePhase_MeasureTypesInductiveExported").ToString();
                                            break;
                                        case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveImported:
                                            dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_ThreePhase_MeasureTypesCapacitiveImported").ToString();
                                            break;
                                        case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveExported:
                                            dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_ThreePhase_MeasureTypesCapacitiveExported").ToString();
                                            break;
                                        case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Voltage:
                                            dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_ThreePhase_MeasureTypesVoltage").ToString();
                                            break;
                                        case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.NeutralCurrent:
                                            dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_ThreePhase_MeasureTypesNeutralCurrent").ToString();
                                            break;
                                        case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.PowerFactor:
                                            dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_ThreePhase_MeasureTypesPowerFactor").ToString();
                                            break;
                                        case ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Power:
                                            dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_ThreePhase_MeasureTypesPower").ToString();
                                            break;
                                        // Measure types without a dedicated label (for example
                                        // Frequency or PhaseOrder) fall back to the generic
                                        // three-phase text.
                                        default:
                                            dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_ThreePhase").ToString();
                                            break;
                                    }
                                }
                                else 
                                {
                                    dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_ThreePhase").ToString();
                                }
                                // Resetting the flag guarantees that three-phase rows are kept
                                // even on a single-phase device.
                                isToDropIt = false;
                                break;
                            default:
                                dataToShow.EnergyPhase = "-";
                                break;
                        }
                        // Same whole-message drop as for phase order. It returns from the method
                        // for any per-phase or per-line reading when the control represents a
                        // single-phase device.
                        if (isToDropIt && DeviceType == EnergyCounterDevice.DeviceTypes.Singlephase)
                            return;
                        break;
                    case ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff:
                        ConnectionPointTypeDeviceData.EnergyTariffTypes energyTariff = (ConnectionPointTypeDeviceData.EnergyTariffTypes)Enum.Parse(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), d.Value);
                        // RawEnergyTariff later decides the 48-bit sign handling (Balance), the
                        // division by 10 of measure values, the French balance label and whether
                        // the measure-type column is blanked.
                        dataToShow.RawEnergyTariff = energyTariff;
                        switch (energyTariff)
                        {
                            case ConnectionPointTypeDeviceData.EnergyTariffTypes.Total:
                                dataToShow.EnergyTariff = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyTariffTypes_Total").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff1:
                                dataToShow.EnergyTariff = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyTariffTypes_Tariff1").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff2:
                                dataToShow.EnergyTariff = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyTariffTypes_Tariff2").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyTariffTypes.Partial:
                                dataToShow.EnergyTariff = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyTariffTypes_Partial").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyTariffTypes.Balance:
                                dataToShow.EnergyTariff = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyTariffTypes_Balance").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyTariffTypes.All:
                                dataToShow.EnergyTariff = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyTariffTypes_All").ToString();
                                break;
                            default:
                                dataToShow.EnergyTariff = "-";
                                break;
                        }
                        break;
                    case ConnectionPointTypeDeviceData.DataIdentifier.EnergyType:
                        ConnectionPointTypeDeviceData.EnergyTypes energyType = (ConnectionPointTypeDeviceData.EnergyTypes)Enum.Parse(typeof(ConnectionPointTypeDeviceData.EnergyTypes), d.Value);
                        // The raw energy type is only read later, to blank the measure type of
                        // active-energy balance rows.
                        dataToShow.RawEnergyType = energyType;
                        switch (energyType)
                        {
                            case ConnectionPointTypeDeviceData.EnergyTypes.Active:
                                dataToShow.EnergyType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyTypes_Active").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyTypes.Reactive:
                                dataToShow.EnergyType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyTypes_Reactive").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyTypes.Apparent:
                                dataToShow.EnergyType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyTypes_Apparent").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.EnergyTypes.All:
                                dataToShow.EnergyType = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyTypes_All").ToString();
                                break;
                            default:
                                dataToShow.EnergyType = "-";
                                break;
                        }
                        break;
                    case ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit:
                        ConnectionPointTypeDeviceData.MeasureUnitTypes measureUnitType = (ConnectionPointTypeDeviceData.MeasureUnitTypes)Enum.Parse(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), d.Value);
                        // The raw unit is later tested for Number and String, which blank the unit
                        // column. When a value is scaled, the localized text of a milli unit loses
                        // its leading "m". That step relies on the resource text for those units
                        // starting with "m".
                        dataToShow.RawMeasureUnit = measureUnitType;
                        switch (measureUnitType)
                        {
                            case ConnectionPointTypeDeviceData.MeasureUnitTypes.Boolean:
                                dataToShow.MeasureUnit = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureUnitTypes_Boolean").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.MeasureUnitTypes.Number:
                                dataToShow.MeasureUnit = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureUnitTypes_Number").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.MeasureUnitTypes.String:
                                dataToShow.MeasureUnit = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureUnitTypes_String").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.MeasureUnitTypes.FlagString:
                                dataToShow.MeasureUnit = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureUnitTypes_FlagString").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.MeasureUnitTypes.Wh:
                                dataToShow.MeasureUnit = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureUnitTypes_Wh").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh:
                                dataToShow.MeasureUnit = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureUnitTypes_VAh").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.MeasureUnitTypes.varh:
                                dataToShow.MeasureUnit = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureUnitTypes_varh").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.MeasureUnitTypes.mV:
                                dataToShow.MeasureUnit = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureUnitTypes_mV").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.MeasureUnitTypes.mA:
                                dataToShow.MeasureUnit = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureUnitTypes_mA").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.MeasureUnitTypes.mW:
                                dataToShow.MeasureUnit = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureUnitTypes_mW").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.MeasureUnitTypes.mVA:
                                dataToShow.MeasureUnit = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureUnitTypes_mVA").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.MeasureUnitTypes.mvar:
                                dataToShow.MeasureUnit = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureUnitTypes_mvar").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.MeasureUnitTypes.mHz:
                                dataToShow.MeasureUnit = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureUnitTypes_mHz").ToString();
                                break;
                            case ConnectionPointTypeDeviceData.MeasureUnitTypes.A:
                                dataToShow.MeasureUnit = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureUnitTypes_A").ToString();
                                break;
                            default:
                                dataToShow.MeasureUnit = "-";
                                break;
                        }
                        break;
                    // How the value is decoded depends only on the message's DataType, not on
                    // other entries, so it does not depend on enumeration order. For any other
                    // DataType, MeasureValue is left as the row type initialized it.
                    case ConnectionPointTypeDeviceData.DataIdentifier.Value:
                        switch (data.DataType)
                        {
                            case ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure:
                                {
                                    // The two StringConverter helpers turn the value string into a
                                    // byte array. That array is then read as an unsigned 64-bit
                                    // integer.
                                    string textAscii = NorveTia.UtilityLibrary.StringConverter.Ascii2Hex(d.Value); ;
                                    byte[] textByteArray = NorveTia.UtilityLibrary.StringConverter.Hex2ByteArray(textAscii);
                                    // A zeroed 8-byte buffer pads shorter inputs with zero bytes.
                                    // BitConverter reads it in machine byte order, so on
                                    // little-endian hardware the first byte is the lowest.
                                    // Example: bytes 10 27 become 10 27 00 00 00 00 00 00 and read
                                    // as 0x2710 = 10000. Input longer than 8 bytes makes BlockCopy
                                    // throw ArgumentException.
                                    byte[] textUintValue = new byte[8];
                                    System.Buffer.BlockCopy(textByteArray, 0, textUintValue, 0, textByteArray.Length);
                                    ulong textUint64Value = BitConverter.ToUInt64(textUintValue, 0);
                                    // The decimal text of the unsigned number is what every later
                                    // numeric step parses again.
                                    dataToShow.MeasureValue = textUint64Value.ToString();
                                }
                                break;
                            case ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation:
                                // Information values stay as text, and only the listed codes are
                                // swapped for localized text. The checks run one after another, so
                                // each compares against the possibly already replaced value.
                                dataToShow.MeasureValue = d.Value;
                                if (dataToShow.MeasureValue == "Model46P" || dataToShow.MeasureValue == "Model46U" || dataToShow.MeasureValue == "Model46E" || dataToShow.MeasureValue == "Model36U" || dataToShow.MeasureValue == "Model36P" || dataToShow.MeasureValue == "Model36E")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation0").ToString();
                                if (dataToShow.MeasureValue == "Model48U" || dataToShow.MeasureValue == "Model48E" || dataToShow.MeasureValue == "Model38U" || dataToShow.MeasureValue == "Model38E")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation1").ToString();
                                if (dataToShow.MeasureValue == "Model18U" || dataToShow.MeasureValue == "Model18E")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation2").ToString();
                                if (dataToShow.MeasureValue == "Model13U" || dataToShow.MeasureValue == "Model13E")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation10").ToString();
                                if (dataToShow.MeasureValue == "UEC32_2BA")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation11").ToString();
                                if (dataToShow.MeasureValue == "UEC32_2MA")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation12").ToString();
                                if (dataToShow.MeasureValue == "UEC32_2SA")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation13").ToString();
                                if (dataToShow.MeasureValue == "UEC32_2TA")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation14").ToString();
                                if (dataToShow.MeasureValue == "NoMidYesReset")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation3").ToString();
                                if (dataToShow.MeasureValue == "NoMidNoReset")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation4").ToString();
                                if (dataToShow.MeasureValue == "PhaseSequenceError")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation5").ToString();
                                if (dataToShow.MeasureValue == "MemoryError")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation6").ToString();
                                if (dataToShow.MeasureValue == "EepromError")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation7").ToString();
                                if (dataToShow.MeasureValue == "RamError")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation8").ToString();
                                if (dataToShow.MeasureValue == "CsError")
                                    dataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformation9").ToString();
                                // The word forms of these three numbers are shown as digits.
                                if (dataToShow.MeasureValue == "one")
                                    dataToShow.MeasureValue = "1";
                                if (dataToShow.MeasureValue == "five")
                                    dataToShow.MeasureValue = "5";
                                if (dataToShow.MeasureValue == "eighty")
                                    dataToShow.MeasureValue = "80";
                                break;
                        }
                        break;
                }
            }

            // From here on, the decoded row is adjusted, and the order of steps matters: signed
            // reinterpretation first, then scaling, then blanking columns. PowerFactor text is
            // read as 16 bits and reinterpreted as signed. Example: "64586" becomes UInt16 64586,
            // then short -950, then "-950", and the later division by 1000 gives "-0.95".
            // Convert.ToUInt16 throws for text outside 0..65535, including "" when no Value entry
            // arrived.
            if (dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.PowerFactor)
            {
                dataToShow.MeasureValue = ((short)Convert.ToUInt16(dataToShow.MeasureValue)).ToString();
            }
            // Same reinterpretation for neutral current at 32 bits. Example: "4294967295" becomes
            // int -1, then "-1", and the later division by 1000 gives "-0.001".
            if (dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.NeutralCurrent)
            {
                dataToShow.MeasureValue = ((int)Convert.ToUInt32(dataToShow.MeasureValue)).ToString();
            }
            // Power readings and every Balance-tariff value are treated as 48-bit two's-complement
            // numbers, where bit 47 (0x800000000000) marks a negative value. Values with that bit
            // clear keep their text unchanged.
            if (dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Power || dataToShow.RawEnergyTariff == ConnectionPointTypeDeviceData.EnergyTariffTypes.Balance)
            {
                if ((Convert.ToUInt64(dataToShow.MeasureValue) & 0x800000000000) != 0x000000000000)
                {
                    // The negation is done in 64 bits. Example: v = 0xFFFFFFFFFFFF (48 bits all
                    // set). ~v is 0xFFFF000000000000, and adding 1 gives 0xFFFF000000000001.
                    ulong value48 = ~Convert.ToUInt64(dataToShow.MeasureValue) + 0x000000000001;

                    // The text is rebuilt from scratch: an optional "-" from the next check, then
                    // the magnitude.
                    dataToShow.MeasureValue = "";
                    if ((value48 & 8000000000000000) != 0x000000000000)
                    {
                        dataToShow.MeasureValue = "-";
                    }
                    // Masking to the low 48 bits drops the high 16 bits set by the 64-bit
                    // negation. In the example above this leaves a magnitude of 1.
                    dataToShow.MeasureValue += (value48 & 0x0000FFFFFFFFFFFF).ToString();
                }
            }
            // Readings of these four types arrive in thousandths. The sign is split off, the
            // digits are divided by 1000 and the sign is put back. Example: "230150" with unit
            // "mV" becomes "230.15" and "V". double.ToString uses the current culture, so in fr-FR
            // the separator is a comma.
            if (dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Voltage ||
               dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.NeutralCurrent ||
               dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.PowerFactor ||
               dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Power)
            {
                if (dataToShow.MeasureValue.Length > 0)
                {
                    string tmpVoltage;
                    if (dataToShow.MeasureValue.StartsWith("-"))
                    {
                        tmpVoltage = dataToShow.MeasureValue.Substring(1);
                        dataToShow.MeasureValue = "-";
                    }
                    else
                    {
                        tmpVoltage = dataToShow.MeasureValue;
                        dataToShow.MeasureValue = "";
                    }
                    dataToShow.MeasureValue += ((double)(Convert.ToDouble(tmpVoltage) / 1000.0)).ToString();
                    // Once the value is scaled up by 1000, the milli prefix no longer applies, so
                    // only the first character of the unit label is removed.
                    if (dataToShow.MeasureUnit.StartsWith("m"))
                        dataToShow.MeasureUnit = dataToShow.MeasureUnit.Remove(0, 1);
                }
            }
            // The frequency divisor depends on the device type. EC1M32A divides by 10 and
            // Singlephase/Threephase divide by 1000. Example: "500" on EC1M32A gives "50", and
            // "50000" on Threephase gives "50". For any other DeviceType nothing is appended, so
            // MeasureValue stays "" or "-".
            if (dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Frequency)
            {
                if (dataToShow.MeasureValue.Length > 0)
                {
                    string tmpFrequency;
                    if (dataToShow.MeasureValue.StartsWith("-"))
                    {
                        tmpFrequency = dataToShow.MeasureValue.Substring(1);
                        dataToShow.MeasureValue = "-";
                    }
                    else
                    {
                        tmpFrequency = dataToShow.MeasureValue;
                        dataToShow.MeasureValue = "";
                    }
                    switch (this.DeviceType)
                    {
                        case EnergyCounterDevice.DeviceTypes.EC1M32A:
                                dataToShow.MeasureValue += ((double)(Convert.ToDouble(tmpFrequency) / 10.0)).ToString();
                            break;
                        case EnergyCounterDevice.DeviceTypes.Singlephase:
                        case EnergyCounterDevice.DeviceTypes.Threephase:
                                dataToShow.MeasureValue += ((double)(Convert.ToDouble(tmpFrequency) / 1000.0)).ToString();
                            break;
                    }
                    // The unit loses its "m" prefix for every device type, including the one
                    // divided by 10.
                    if (dataToShow.MeasureUnit.StartsWith("m"))
                        dataToShow.MeasureUnit = dataToShow.MeasureUnit.Remove(0, 1);
                }
            }
            if (dataToShow.RawDataType == ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure)
            {
                if (dataToShow.RawEnergyTariff == ConnectionPointTypeDeviceData.EnergyTariffTypes.Balance ||
                    dataToShow.RawEnergyTariff == ConnectionPointTypeDeviceData.EnergyTariffTypes.Partial ||
                    dataToShow.RawEnergyTariff == ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff1 ||
                    dataToShow.RawEnergyTariff == ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff2 ||
                    dataToShow.RawEnergyTariff == ConnectionPointTypeDeviceData.EnergyTariffTypes.Total)
                {
                    if (dataToShow.MeasureValue.Length > 0)
                    {
                        string tmpValue;
                        if (dataToShow.MeasureValue.StartsWith("-"))
                        {
                            tmpValue = dataToShow.MeasureValue.Substring(1);
                            dataToShow.MeasureValue = "-";
                        }
                        else
                        {
                            tmpValue = dataToShow.MeasureValue;
                            dataToShow.MeasureValue = "";
                        }
                        dataToShow.MeasureValue += ((double)(Convert.ToDouble(tmpValue) / 10.0)).ToString();
                        if (dataToShow.MeasureUnit.StartsWith("m"))
                            dataToShow.MeasureUnit = dataToShow.MeasureUnit.Remove(0, 1);
                    }
                }
            }
            // Number-unit values are plain counts, so unit, energy type and tariff columns are
            // blanked whatever the message carried.
            if (dataToShow.RawMeasureUnit == ConnectionPointTypeDeviceData.MeasureUnitTypes.Number)
            {
                dataToShow.MeasureUnit = "-";
                dataToShow.EnergyType = "-";
                dataToShow.EnergyTariff = "-";
            }
            // This French balance label is applied after the loop. Unlike the three-phase label
            // inside the loop, it does not depend on entry order and overrides that label.
            if (dataToShow.RawDataType == ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure &&
                    dataToShow.RawEnergyTariff == ConnectionPointTypeDeviceData.EnergyTariffTypes.Balance &&
                    dataToShow.RawEnergyPhase == ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase &&
                    _callbackMainWindow.GetCurrentCulture() == "fr-FR")
            {
                dataToShow.EnergyPhase = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_EnergyPhaseTypes_ThreePhase_MeasureTypesBalance").ToString();
            }
            // A phase order of 0 is shown as "-". Convert.ToInt32 throws when the text is empty or
            // not an integer.
            if (dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.PhaseOrder)
            {
                int order = Convert.ToInt32(dataToShow.MeasureValue);
                if (order == 0)
                    dataToShow.MeasureValue = "-";
            }
            // Text values have no unit to show.
            if (dataToShow.RawMeasureUnit == ConnectionPointTypeDeviceData.MeasureUnitTypes.String)
                dataToShow.MeasureUnit = "-";
            // CT readings are not split by phase, so the phase column is blanked.
            if (dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CT)
                dataToShow.EnergyPhase = "-";
            // A frequency applies to the whole device, so energy type, tariff and phase columns
            // are all blanked.
            if (dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Frequency)
            {
                dataToShow.EnergyType = "-";
                dataToShow.EnergyTariff = "-";
                dataToShow.EnergyPhase = "-";
            }
            // Voltage keeps its phase column but has no energy type or tariff.
            if (dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Voltage)
            {
                dataToShow.EnergyType = "-";
                dataToShow.EnergyTariff = "-";
            }
            // Neutral current likewise keeps only its phase column.
            if (dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.NeutralCurrent)
            {
                dataToShow.EnergyType = "-";
                dataToShow.EnergyTariff = "-";
            }
            // Power readings are not split by tariff.
            if (dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Power)
                dataToShow.EnergyTariff = "-";
            // The phase column of phase-order rows is blanked here; on single-phase devices these
            // rows were already dropped in the loop.
            if (dataToShow.RawMeasureType == ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.PhaseOrder)
                dataToShow.EnergyPhase = "-";
            // For active-energy balance rows the tariff and energy type describe the row, so the
            // measure-type column is blanked.
            if (dataToShow.RawEnergyTariff == ConnectionPointTypeDeviceData.EnergyTariffTypes.Balance &&
                    dataToShow.RawEnergyType == ConnectionPointTypeDeviceData.EnergyTypes.Active)
            {
                dataToShow.MeasureType = "-";
            }
            // OutOfRange and StatusPartialCounters carry a string of characters where position i
            // is flag i. Each position becomes its own row, keyed by its label: a row is added or
            // updated for '1' and removed for any other character. Every other message becomes a
            // single row keyed by GetCustomHashCode().
            switch (dataToShow.RawInformationType)
            {
                // Flag rows have no unit.
                case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.OutOfRange:
                    dataToShow.MeasureUnit = "-";
                    // Example: "101" adds or updates the rows for labels 0 and 2, and removes the
                    // row for label 1 if it exists. Positions beyond 24 get no label, so their
                    // clone keeps the whole flag string as both value and key.
                    for (int i=0; i < dataToShow.MeasureValue.Length; i++)
                    {
                        if (dataToShow.MeasureValue[i] == '1')
                        {
                            // Each position needs its own clone, because the queued lambda runs
                            // later on the UI thread and captures this instance. Reusing
                            // dataToShow would make all callbacks see the last label.
                            LayoutFieldDeviceData cloneDataToShow = new LayoutFieldDeviceData(dataToShow);
                            int j = i;
                            switch (j)
                            {
                                case 0:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange0").ToString();
                                    break;
                                case 1:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange1").ToString();
                                    break;
                                case 2:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange2").ToString();
                                    break;
                                case 3:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange3").ToString();
                                    break;
                                case 4:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange4").ToString();
                                    break;
                                case 5:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange5").ToString();
                                    break;
                                case 6:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange6").ToString();
                                    break;
                                case 7:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange7").ToString();
                                    break;
                                case 8:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange8").ToString();
                                    break;
                                case 9:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange9").ToString();
                                    break;
                                case 10:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange10").ToString();
                                    break;
                                case 11:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange11").ToString();
                                    break;
                                case 12:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange12").ToString();
                                    break;
                                case 13:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange13").ToString();
                                    break;
                                case 14:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange14").ToString();
                                    break;
                                case 15:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange15").ToString();
                                    break;
                                case 16:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange16").ToString();
                                    break;
                                case 17:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange17").ToString();
                                    break;
                                case 18:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange18").ToString();
                                    break;
                                case 19:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange19").ToString();
                                    break;
                                case 20:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange20").ToString();
                                    break;
                                case 21:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange21").ToString();
                                    break;
                                case 22:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange22").ToString();
                                    break;
                                case 23:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange23").ToString();
                                    break;
                                case 24:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange24").ToString();
                                    break;
                            }
                            lock (_lockDispatcher)
                            {
                                this.Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    // The key is GetCustomHashCode of the label, so each flag
                                    // keeps a stable row. A new key is appended and its index
                                    // recorded as Count - 1. A known key replaces the row at its
                                    // recorded index. This keeps the invariant that every map
                                    // value is the index of its row in the collection.
                                    if (!_mapListPositionObservableFieldDeviceData.ContainsKey(cloneDataToShow.GetCustomHashCode(cloneDataToShow.MeasureValue)))
                                    {
                                        _observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Add(cloneDataToShow);
                                        _mapListPositionObservableFieldDeviceData.Add(cloneDataToShow.GetCustomHashCode(cloneDataToShow.MeasureValue), _observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Count - 1);
                                    }
                                    else
                                    {
                                        _observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData[_mapListPositionObservableFieldDeviceData[cloneDataToShow.GetCustomHashCode(cloneDataToShow.MeasureValue)]] = cloneDataToShow;
                                    }
                                }
                                ));
                            }
                        }
                        else
                        {
                            // A cleared flag builds the same clone and label as a set flag, only
                            // to compute the key of the row to remove.
                            LayoutFieldDeviceData cloneDataToShow = new LayoutFieldDeviceData(dataToShow);
                            int j = i;
                            switch (j)
                            {
                                case 0:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange0").ToString();
                                    break;
                                case 1:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange1").ToString();
                                    break;
                                case 2:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange2").ToString();
                                    break;
                                case 3:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange3").ToString();
                                    break;
                                case 4:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange4").ToString();
                                    break;
                                case 5:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange5").ToString();
                                    break;
                                case 6:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange6").ToString();
                                    break;
                                case 7:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange7").ToString();
                                    break;
                                case 8:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange8").ToString();
                                    break;
                                case 9:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange9").ToString();
                                    break;
                                case 10:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange10").ToString();
                                    break;
                                case 11:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange11").ToString();
                                    break;
                                case 12:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange12").ToString();
                                    break;
                                case 13:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange13").ToString();
                                    break;
                                case 14:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange14").ToString();
                                    break;
                                case 15:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange15").ToString();
                                    break;
                                case 16:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange16").ToString();
                                    break;
                                case 17:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange17").ToString();
                                    break;
                                case 18:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange18").ToString();
                                    break;
                                case 19:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange19").ToString();
                                    break;
                                case 20:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange20").ToString();
                                    break;
                                case 21:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange21").ToString();
                                    break;
                                case 22:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange22").ToString();
                                    break;
                                case 23:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange23").ToString();
                                    break;
                                case 24:
                                    cloneDataToShow.MeasureValue = this.FindResource("Globalization_UserControlEnergyCounter_dataToShow_MeasureValue_EnergyCounterInformationOutOfRange24").ToString();
                                    break;
                            }
                            lock (_lockDispatcher)
                            {
                                this.Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    // When no row exists for a cleared flag, nothing happens.
                                    if (_mapListPositionObservableFieldDeviceData.ContainsKey(cloneDataToShow.GetCustomHashCode(cloneDataToShow.MeasureValue)))
                                    {
                                        string value = cloneDataToShow.MeasureValue;
                                        // pos is the index of the row being removed, and the loop
                                        // below uses it as the starting point for shifting
                                        // indices.
                                        int pos = _mapListPositionObservableFieldDeviceData[cloneDataToShow.GetCustomHashCode(value)];
                                        // After this removal, every row that followed it sits one
                                        // index lower, so the map has to be corrected.
                                        _observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Remove(_observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData[_mapListPositionObservableFieldDeviceData[cloneDataToShow.GetCustomHashCode(value)]]);
                                        _mapListPositionObservableFieldDeviceData.Remove(cloneDataToShow.GetCustomHashCode(value));
                                        bool updateTable = false;
                                        // Finds the key mapped to pos + 1, moves it to pos and
                                        // advances pos; each pass repeats this for the next index.
                                        // The foreach is left with break after every write,
                                        // because changing a Dictionary invalidates its
                                        // enumerator. Example: {A:0, B:1, C:2} with A removed (pos
                                        // 0): B goes from 1 to 0, C from 2 to 1, and no key holds
                                        // 3, so the loop ends. It stops at the first index not
                                        // found in the map.
                                        do
                                        {
                                            updateTable = false;
                                            foreach (KeyValuePair<string, int> d2 in _mapListPositionObservableFieldDeviceData)
                                            {
                                                if (d2.Value == pos + 1)
                                                {
                                                    _mapListPositionObservableFieldDeviceData[d2.Key] = d2.Value - 1;
                                                    updateTable = true;
                                                    pos++;
                                                    break;
                                                }
                                            }
                                        } while (updateTable);
                                    }
                                    
                                }
                                ));
                            }
                        }
                    }
                    // Blocks the calling thread for 100 ms after queuing all flag callbacks. Those
                    // callbacks run on the UI thread and may still be pending when the method
                    // returns.
                    Thread.Sleep(100);
                    break;
                // Same add, update and remove scheme as OutOfRange, with fixed labels for
                // positions 0 to 9. A later position keeps the whole flag string as its value and
                // key.
                case ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.StatusPartialCounters:
                    dataToShow.MeasureUnit = "-";
                    for (int i = 0; i < dataToShow.MeasureValue.Length; i++)
                    {
                        if (dataToShow.MeasureValue[i] == '1')
                        {
                            LayoutFieldDeviceData cloneDataToShow = new LayoutFieldDeviceData(dataToShow);
                            int j = i;
                            switch (j)
                            {
                                case 0:
                                    cloneDataToShow.MeasureValue = "+kWhSYS-PAR";
                                    break;
                                case 1:
                                    cloneDataToShow.MeasureValue = "-kWhSYS-PAR";
                                    break;
                                case 2:
                                    cloneDataToShow.MeasureValue = "+kVAhSYS-L-PAR";
                                    break;
                                case 3:
                                    cloneDataToShow.MeasureValue = "-kVAhSYS-L-PAR";
                                    break;
                                case 4:
                                    cloneDataToShow.MeasureValue = "+kVAhSYS-C-PAR";
                                    break;
                                case 5:
                                    cloneDataToShow.MeasureValue = "-kVAhSYS-C-PAR";
                                    break;
                                case 6:
                                    cloneDataToShow.MeasureValue = "+kvarhSYS-L-PAR";
                                    break;
                                case 7:
                                    cloneDataToShow.MeasureValue = "-kvarhSYS-L-PAR";
                                    break;
                                case 8:
                                    cloneDataToShow.MeasureValue = "+kvarhSYS-C-PAR";
                                    break;
                                case 9:
                                    cloneDataToShow.MeasureValue = "-kvarhSYS-C-PAR";
                                    break;
                            }
                            lock (_lockDispatcher)
                            {
                                this.Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    // Rows are keyed by the fixed label of their position, so each
                                    // partial counter keeps one row.
                                    if (!_mapListPositionObservableFieldDeviceData.ContainsKey(cloneDataToShow.GetCustomHashCode(cloneDataToShow.MeasureValue)))
                                    {
                                        _observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Add(cloneDataToShow);
                                        _mapListPositionObservableFieldDeviceData.Add(cloneDataToShow.GetCustomHashCode(cloneDataToShow.MeasureValue), _observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Count - 1);
                                    }
                                    else
                                    {
                                        _observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData[_mapListPositionObservableFieldDeviceData[cloneDataToShow.GetCustomHashCode(cloneDataToShow.MeasureValue)]] = cloneDataToShow;
                                    }
                                }
                                ));
                            }
                        }
                        else
                        {
                            // The clone only serves to build the key of the row to remove for a
                            // cleared position.
                            LayoutFieldDeviceData cloneDataToShow = new LayoutFieldDeviceData(dataToShow);
                            int j = i;
                            switch (j)
                            {
                                case 0:
                                    cloneDataToShow.MeasureValue = "+kWhSYS-PAR";
                                    break;
                                case 1:
                                    cloneDataToShow.MeasureValue = "-kWhSYS-PAR";
                                    break;
                                case 2:
                                    cloneDataToShow.MeasureValue = "+kVAhSYS-L-PAR";
                                    break;
                                case 3:
                                    cloneDataToShow.MeasureValue = "-kVAhSYS-L-PAR";
                                    break;
                                case 4:
                                    cloneDataToShow.MeasureValue = "+kVAhSYS-C-PAR";
                                    break;
                                case 5:
                                    cloneDataToShow.MeasureValue = "-kVAhSYS-C-PAR";
                                    break;
                                case 6:
                                    cloneDataToShow.MeasureValue = "+kvarhSYS-L-PAR";
                                    break;
                                case 7:
                                    cloneDataToShow.MeasureValue = "-kvarhSYS-L-PAR";
                                    break;
                                case 8:
                                    cloneDataToShow.MeasureValue = "+kvarhSYS-C-PAR";
                                    break;
                                case 9:
                                    cloneDataToShow.MeasureValue = "-kvarhSYS-C-PAR";
                                    break;
                            }
                            lock (_lockDispatcher)
                            {
                                this.Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    // Same removal and index shift as for OutOfRange, which keeps
                                    // the invariant that each map value is the index of its row.
                                    if (_mapListPositionObservableFieldDeviceData.ContainsKey(cloneDataToShow.GetCustomHashCode(cloneDataToShow.MeasureValue)))
                                    {
                                        string value = cloneDataToShow.MeasureValue;
                                        int pos = _mapListPositionObservableFieldDeviceData[cloneDataToShow.GetCustomHashCode(value)];
                                        _observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Remove(_observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData[_mapListPositionObservableFieldDeviceData[cloneDataToShow.GetCustomHashCode(value)]]);
                                        _mapListPositionObservableFieldDeviceData.Remove(cloneDataToShow.GetCustomHashCode(value));
                                        bool updateTable = false;
                                        do
                                        {
                                            updateTable = false;
                                            // Restarts the enumeration after every write, exactly
                                            // like the shift loop above.
                                            foreach (KeyValuePair<string, int> d2 in _mapListPositionObservableFieldDeviceData)
                                            {
                                                if (d2.Value == pos + 1)
                                                {
                                                    _mapListPositionObservableFieldDeviceData[d2.Key] = d2.Value - 1;
                                                    updateTable = true;
                                                    pos++;
                                                    break;
                                                }
                                            }
                                        } while (updateTable);
                                    }
                                }
                                ));
                            }
                        }
                    }
                    // The same 100 ms pause as after the OutOfRange rows.
                    Thread.Sleep(100);
                    break;
                // All other messages become a single row. dataToShow itself is captured rather
                // than cloned, because nothing modifies it after this point.
                default:
                    lock (_lockDispatcher)
                    {
                        this.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            // The parameterless GetCustomHashCode() keys the whole row. A matching
                            // key replaces the existing row at its index, so each measurement
                            // keeps its position in the list and shows its latest reading.
                            if (!_mapListPositionObservableFieldDeviceData.ContainsKey(dataToShow.GetCustomHashCode()))
                            {
                                _observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Add(dataToShow);
                                _mapListPositionObservableFieldDeviceData.Add(dataToShow.GetCustomHashCode(), _observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData.Count - 1);
                            }
                            else {
                                // Assigning through the indexer replaces the row in place, so the
                                // recorded indices stay valid without any shifting.
                                _observableCollectionFieldDeviceData.ObservableCollectionFieldDeviceData[_mapListPositionObservableFieldDeviceData[dataToShow.GetCustomHashCode()]] = dataToShow;
                            }
                        }
                        ));
                    } 
                    break;
            }
            #endregion
        }
        #endregion
    }
}
