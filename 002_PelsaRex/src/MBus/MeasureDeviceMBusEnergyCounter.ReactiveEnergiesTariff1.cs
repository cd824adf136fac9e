/*
 * Turns one decoded M-Bus variable data block from an energy counter into a
 * ConnectionPointTypeDeviceData measure record and returns it to the caller. The four private
 * handlers all follow the same steps: create a new record stamped with this instance, its Uas and
 * the current local time; fill a dictionary with the measure state, energy type and direction,
 * phase, tariff, unit and the value string; then return the record. The first three handle
 * reactive energy for tariff 1 and read the phase code from Vife[2]. The fourth handles imported
 * active energy for tariff 2 and reads it from Vife[3]. Calls need no set order and write to no
 * shared state.
 */
using System;
using System.Collections.Generic;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.UtilityLibrary;

namespace NorveTia.PelsaRex.MBus
{
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {
        /// <summary>
        /// Three phases: Phase1, Phase2 and Phase3
        /// Exported inductive reactive energy (QIII+QIV)
        /// Tariff 1
        /// </summary>
        /// <param name="isFrameMadeOfUpdatedMeasure"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedInductiveReactiveEnergy_Tariff1(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Each call creates a new record and an empty dictionary, so records returned by
            // earlier calls are never reused or changed here. TimeStamp is the local clock when
            // this method runs, not a time taken from the frame.
            ConnectionPointTypeDeviceData result = new ConnectionPointTypeDeviceData()
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>(),
            };

            // The flag only chooses between the Updated and Old labels. MeasureState is added
            // exactly once on each path, and the dictionary starts empty, so none of the later Add
            // calls can hit a duplicate key.
            if (isFrameMadeOfUpdatedMeasure)
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
            else
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
            // Energy type and direction are fixed by which handler was called; nothing in the
            // frame is checked to confirm them.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Reactive.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveExported.ToString());

            // The mask keeps only the low four bits of the third Vife entry and ignores its upper
            // bits. For example, 0x12 & 0x0f = 0x02 selects Phase3. Vife must hold at least three
            // entries, or indexing throws IndexOutOfRangeException before any phase is added.
            switch (data.Vife[2] & 0x0f)    // PUSFFFF
            {
                case 0x00:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1.ToString());
                    break;
                case 0x01:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2.ToString());
                    break;
                case 0x02:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3.ToString());
                    break;
                // Code 3 is the only value that reports all phases together instead of a single
                // phase.
                case 0x03:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase.ToString());
                    break;
                // Codes 4 through 15 land here. The exception leaves the method before the return,
                // so a record missing its phase never reaches the caller.
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            // The tariff comes from the handler chosen, not from the frame bytes.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff1.ToString());
            // The unit label is a constant here; the code does not compare it with any unit coding
            // in the frame.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.varh.ToString());
            // The value is whatever StringConverter.ByteArray2Hex returns for data.Data with
            // arguments 0 and 6. No scaling, sign handling or unit conversion happens in this
            // method, so consumers get the raw encoding as text.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            // The record is only returned; sending or storing it is left to the caller.
            return result;
        }

        /// <summary>
        /// Three phases: Phase1, Phase2 and Phase3
        /// Imported capacitive reactive energy (QI+QII)
        /// Tariff 1
        /// </summary>
        /// <param name="isFrameMadeOfUpdatedMeasure"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedCapacitiveReactiveEnergy_Tariff1(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // This handler has the same layout as the exported inductive one. Only the
            // EnergyCounterMeasureType value differs, so any change to the shared steps must be
            // made in every handler.
            ConnectionPointTypeDeviceData result = new ConnectionPointTypeDeviceData()
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>(),
            };

            // The measure state is added once, on whichever branch runs, in the same way as the
            // other handlers.
            if (isFrameMadeOfUpdatedMeasure)
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
            else
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Reactive.ToString());
            // CapacitiveImported is the only label that sets this handler's output apart from the
            // other tariff 1 reactive records.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveImported.ToString());

            // The phase code again comes from the low nibble of Vife[2]. For example, 0x00 gives
            // Phase1, and 0x07 falls through to the throwing default.
            switch (data.Vife[2] & 0x0f)    // PUSFFFF
            {
                case 0x00:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1.ToString());
                    break;
                case 0x01:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2.ToString());
                    break;
                case 0x02:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3.ToString());
                    break;
                case 0x03:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase.ToString());
                    break;
                // Codes above 3 abort the call, as in the other handlers.
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff1.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.varh.ToString());
            // The value string is produced in the same way as in every other handler, with the
            // same 0 and 6 arguments.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            return result;
        }

        /// <summary>
        /// Three phases: Phase1, Phase2 and Phase3
        /// Exported capacitive reactive energy (QII+QIII)
        /// Tariff 1
        /// </summary>
        /// <param name="isFrameMadeOfUpdatedMeasure"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedCapacitiveReactiveEnergy_Tariff1(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // The record header is identical to the other handlers; only the direction label below
            // sets this one apart.
            ConnectionPointTypeDeviceData result = new ConnectionPointTypeDeviceData()
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>(),
            };

            if (isFrameMadeOfUpdatedMeasure)
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
            else
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Reactive.ToString());
            // CapacitiveExported marks this record, while energy type, tariff and unit match the
            // other tariff 1 reactive handlers.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveExported.ToString());

            // Example: a Vife[2] of 0x21 masks to 0x01, which gives Phase2.
            switch (data.Vife[2] & 0x0f)    // PUSFFFF
            {
                case 0x00:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1.ToString());
                    break;
                case 0x01:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2.ToString());
                    break;
                case 0x02:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3.ToString());
                    break;
                case 0x03:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase.ToString());
                    break;
                // Any unmapped code throws, so no record is returned for that block.
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            // Tariff1 is hard-coded here, as in the other two reactive handlers.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff1.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.varh.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            return result;
        }

        /// <summary>
        /// Three phases: Phase1, Phase2 and Phase3
        /// Imported active energy (E+)
        /// Tariff 2
        /// </summary>
        /// <param name="isFrameMadeOfUpdatedMeasure"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedActiveEnergy_Tariff2(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // This handler is for active energy on tariff 2, yet it builds the record header
            // exactly like the reactive handlers.
            ConnectionPointTypeDeviceData result = new ConnectionPointTypeDeviceData()
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>(),
            };

            if (isFrameMadeOfUpdatedMeasure)
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
            else
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
            // Active energy with the Imported direction is what separates this record from the
            // three reactive ones above.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Active.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Imported.ToString());

            // Unlike the reactive handlers, this one reads the fourth Vife entry, so Vife must
            // hold at least four entries. Example: 0x13 & 0x0f = 0x03 gives ThreePhase.
            switch (data.Vife[3] & 0x0f)    // PUSFFFF
            {
                case 0x00:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1.ToString());
                    break;
                case 0x01:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2.ToString());
                    break;
                case 0x02:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3.ToString());
                    break;
                case 0x03:
                    result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase.ToString());
                    break;
                // Codes 4 through 15 in Vife[3] throw, just as the reactive handlers do for
                // Vife[2].
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            // Tariff2 is hard-coded and not read from the frame.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff2.ToString());
            // The unit label is Wh instead of the varh used by the reactive handlers; the value
            // string below is not converted either way.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.Wh.ToString());
            // The raw value text is built with the same converter call and arguments as the
            // reactive handlers.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            return result;
        }
    }
}
