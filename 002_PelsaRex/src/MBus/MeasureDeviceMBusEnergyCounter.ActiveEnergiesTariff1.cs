/*
 * Four private handlers each turn one decoded M-Bus variable data block into a
 * ConnectionPointTypeDeviceData message for an energy counter reading. Each handler creates a new
 * message stamped with the local time, with this device as sender and its Uas. It then fills a
 * fresh dictionary, keyed by DataIdentifier, with string values: measure state, energy type,
 * counter direction, phase, tariff, unit and the raw value as hex. Most of these values are fixed
 * per handler. The state comes from the caller's flag, the phase from the low four bits of one
 * Vife byte, and the value from data.Data. The handlers share no state beyond reading Uas, and
 * they return the message without sending it.
 */
using System;
using System.Collections.Generic;
using NorveTia.PelsaRex.MBus;
using log4net;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.UtilityLibrary;

namespace NorveTia.PelsaRex.MBus
{
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {

        #region M-Bus Device Data Handlers

        /// <summary>
        /// Builds the message for exported capacitive reactive energy, total tariff, in varh. The
        /// phase comes from data.Vife[2], so the block must carry at least three VIFE bytes, or the
        /// indexing throws IndexOutOfRangeException before any message is returned.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedCapacitiveReactiveEnergy_Total(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // A new dictionary is created on every call. Every key is added with Add, which throws
            // on a duplicate key, so sharing one collection across calls would fail on the second
            // reading.
            ConnectionPointTypeDeviceData deviceData = new ConnectionPointTypeDeviceData
                {
                    Sender = this,
                    TimeStamp = System.DateTime.Now,
                    MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                    UasDevice = Uas,
                    DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                    DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
                };

            // The flag only picks the MeasureState text. Enum.GetName yields the constant's name,
            // so the stored value is the name Updated or Old rather than its number.
            if (isFrameMadeOfUpdatedMeasure)
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }
            // Energy type and counter direction are fixed for this handler; only the phase below
            // is read from the frame.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Reactive));
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveExported));

            // Only the low nibble of the third VIFE byte selects the phase, and the high bits are
            // masked off. For example, 0x42 & 0x0F = 0x02 gives Phase3, and 0x13 & 0x0F = 0x03
            // gives ThreePhase.
            switch ((byte)(data.Vife[2] & 0x0F))
            {
                case 0x00: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1)); break;
                case 0x01: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2)); break;
                case 0x02: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3)); break;
                case 0x03: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase)); break;
                // Nibble values 0x04 to 0x0F map to no phase, so the handler throws and the partly
                // filled message is never returned.
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            // Tariff and unit are constants here: Total and varh.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.varh));

            // The reading is stored as hex text made by StringConverter.ByteArray2Hex from
            // data.Data with the arguments 0 and 6. Nothing here decodes it into a number or
            // applies a scale, so consumers receive the hex form of the raw bytes.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));

            // The returned message holds exactly seven entries: state, energy type, measure type,
            // phase, tariff, unit and value.
            return deviceData;
        }

        /// <summary>
        /// Builds the message for imported active energy on tariff 1, in Wh. Unlike the reactive
        /// and apparent handlers, it reads the phase from data.Vife[3], so the block needs at least
        /// four VIFE bytes.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedActiveEnergy_Tariff1(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData deviceData = new ConnectionPointTypeDeviceData
                {
                    Sender = this,
                    TimeStamp = System.DateTime.Now,
                    MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                    UasDevice = Uas,
                    DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                    DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
                };

            if (isFrameMadeOfUpdatedMeasure)
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Active));
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Imported));
            // The low nibble of the fourth VIFE byte picks the phase: 0x00 to 0x03 map to Phase1,
            // Phase2, Phase3 and ThreePhase. For example, 0x21 & 0x0F = 0x01 gives Phase2, while
            // 0x0A throws.
            switch ((byte)(data.Vife[3] & 0x0F))
            {
                case 0x00: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1)); break;
                case 0x01: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2)); break;
                case 0x02: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3)); break;
                case 0x03: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase)); break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }
            // Tariff1 and Wh are fixed. The exported active handler uses the same pair, so the two
            // messages differ only in EnergyCounterMeasureType and in the frame-derived state,
            // phase and value.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff1));
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.Wh));

            // The hex conversion of data.Data matches the other handlers, so all four produce
            // values in one format.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return deviceData;
        }

        /// <summary>
        /// Builds the message for exported active energy on tariff 1, in Wh. Apart from Exported in
        /// place of Imported, it matches the imported active handler, including the phase read from
        /// data.Vife[3].
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedActiveEnergy_Tariff1(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData deviceData = new ConnectionPointTypeDeviceData
                {
                    Sender = this,
                    TimeStamp = System.DateTime.Now,
                    MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                    UasDevice = Uas,
                    DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                    DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
                };

            if (isFrameMadeOfUpdatedMeasure)
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Active));
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Exported));
            // The phase comes from the low nibble of the fourth VIFE byte; any value above 0x03
            // throws before a message is returned.
            switch ((byte)(data.Vife[3] & 0x0F))
            {
                case 0x00: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1)); break;
                case 0x01: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2)); break;
                case 0x02: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3)); break;
                case 0x03: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase)); break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            // Tariff and unit are fixed for active energy: Tariff1 and Wh.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff1));
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.Wh));

            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return deviceData;
        }

        /// <summary>
        /// Builds the message for imported inductive apparent energy on tariff 1, in VAh. Like the
        /// reactive handler, it reads the phase from data.Vife[2].
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedInductiveApparentEnergy_Tariff1(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData deviceData = new ConnectionPointTypeDeviceData
                {
                    Sender = this,
                    TimeStamp = System.DateTime.Now,
                    MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                    UasDevice = Uas,
                    DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                    DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
                };

            // MeasureState follows the caller's flag: true stores the Updated name, false the Old
            // name.
            if (isFrameMadeOfUpdatedMeasure)
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }else
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }
            // Apparent energy with the InductiveImported direction; both values are fixed.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Apparent));
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveImported));
            // The third VIFE byte is read again. For example, 0xF3 & 0x0F = 0x03 gives ThreePhase
            // even though the high nibble is set, because only the low four bits are tested.
            switch ((byte)(data.Vife[2] & 0x0F))
            {
                case 0x00: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1)); break;
                case 0x01: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2)); break;
                case 0x02: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3)); break;
                case 0x03: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase)); break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff1));
            // Tariff1 and VAh set this reading apart from the total-tariff reactive one, which
            // uses varh.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh));

            // The raw hex value from data.Data is built the same way as in every handler above.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));

            // Returns the filled message; nothing in this method sends or stores it.
            return deviceData;
        }
        #endregion
    }
}
