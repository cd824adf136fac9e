/*
 * Turns decoded M-Bus variable data blocks from a three-phase energy counter into
 * ConnectionPointTypeDeviceData records tagged as partial-tariff readings. The five methods share
 * one pattern. Each stamps the sender, time and device, and marks the measure as Updated or Old
 * from the caller's flag. It then fixes the energy type, picks an imported or exported direction
 * from bits of one VIFE entry, and adds phase, tariff, unit and the raw value as hex text. Active
 * energy takes the direction from Vife[1]. The apparent and reactive variants take the high nibble
 * of Vife[4]: inductive builders accept 1 and 2, capacitive ones 3 and 4. No state is kept between
 * calls, and each call returns a fresh record or throws.
 */
using System;
using System.Collections.Generic;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.UtilityLibrary;
using NorveTia.ModuleLibrary.Modules;
using log4net;
using System.Resources;

namespace NorveTia.PelsaRex.MBus
{
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {
        /// <summary>
        /// Builds the active-energy record. The direction comes from Vife[1], so the block must
        /// carry at least two VIFE entries, or the lookup fails before anything is returned.
        /// </summary>
        ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_ImportedandExportedActiveEnergyPartial(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData result = new ConnectionPointTypeDeviceData();
            result.Sender = this;
            // The timestamp is the local clock at the moment the record is built, not a time read
            // from the frame.
            result.TimeStamp = DateTime.Now;
            result.MessageType = ConnectionPointTypeDeviceData.MessageTypeIdentifier.Data;

            // Uas identifies the reporting device to consumers of the record, and it is read from
            // this instance at call time.
            result.UasDevice = this.Uas;
            result.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;

            // A new dictionary is made on each call, so records returned by earlier calls are not
            // altered by later ones.
            result.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            // The caller decides freshness, and this method only records it as the MeasureState
            // entry: Updated for true, Old for false.
            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
            }
            else
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
            }

            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Active.ToString());

            // Masking with 0x7f clears bit 7, so only the low seven bits choose the direction. For
            // example, Vife[1] = 0x81 gives 0x81 & 0x7f = 1, which selects Exported, while 0x00
            // and 0x80 both give 0 and select Imported.
            switch (data.Vife[1] & 0x7f)
            {
                case 0: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Imported.ToString()); break;
                case 1: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Exported.ToString()); break;
                // Any other value aborts the whole record. The exception propagates and the partly
                // filled result is dropped, so callers get either a complete record or none.
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy type");
            }

            // Phase and tariff are constants here, and every method in this file reports
            // three-phase, partial-tariff data.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Partial.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.Wh.ToString());
            // The value stays as hex text built from data.Data with the arguments 0 and 6. No
            // numeric scaling is applied here, so consumers must interpret the digits themselves.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            return result;
        }

        /// <summary>
        /// Has the same layout as the active-energy builder but is tagged Apparent with unit VAh.
        /// The direction comes from Vife[4], so that entry must exist.
        /// </summary>
        ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_ImportedandExportedInductiveApparentEnergyPartial(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData result = new ConnectionPointTypeDeviceData();
            result.Sender = this;
            result.TimeStamp = DateTime.Now;
            result.MessageType = ConnectionPointTypeDeviceData.MessageTypeIdentifier.Data;

            result.UasDevice = this.Uas;
            result.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;

            result.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
            }
            else
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
            }

            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Apparent.ToString());


            // Only the high nibble of Vife[4] counts, and the low four bits are discarded. For
            // example, Vife[4] = 0x2A gives (0x2A & 0xF0) >> 4 = 2, selecting InductiveExported,
            // and 0x25 also gives 2.
            switch ((data.Vife[4] & 0xf0) >> 4)
            {
                case 1: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveImported.ToString()); break;
                case 2: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveExported.ToString()); break;
                // Nibble values 3 and 4 are rejected here even though the capacitive builders
                // accept them, so sending a block to the wrong builder throws instead of
                // mislabeling it.
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy type");
            }


            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Partial.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            return result;
        }

        /// <summary>
        /// Capacitive counterpart of the apparent builder, with the same fields and the VAh unit;
        /// it differs only in which nibble values it accepts.
        /// </summary>
        ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_ImportedandExportedCapacitiveApparentEnergyPartial(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData result = new ConnectionPointTypeDeviceData();
            result.Sender = this;
            result.TimeStamp = DateTime.Now;
            result.MessageType = ConnectionPointTypeDeviceData.MessageTypeIdentifier.Data;

            result.UasDevice = this.Uas;
            result.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;

            result.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
            }
            else
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
            }

            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Apparent.ToString());


            // For example, Vife[4] = 0x40 gives nibble 4 and CapacitiveExported, while 0x10 gives
            // 1, which this builder rejects.
            switch ((data.Vife[4] & 0xf0) >> 4)
            {
                case 3: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveImported.ToString()); break;
                case 4: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveExported.ToString()); break;
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy type");
            }


            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Partial.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            return result;
        }

        /// <summary>
        /// Mirrors the inductive apparent builder, including the same nibble test on Vife[4], and
        /// differs only in EnergyType Reactive and unit varh. This switch cannot tell the two
        /// apart, so the caller must pick the right one.
        /// </summary>
        ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_ImportedandExportedInductiveReactiveEnergyPartial(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData result = new ConnectionPointTypeDeviceData();
            result.Sender = this;
            result.TimeStamp = DateTime.Now;
            result.MessageType = ConnectionPointTypeDeviceData.MessageTypeIdentifier.Data;

            result.UasDevice = this.Uas;
            result.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;

            result.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
            }
            else
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
            }

            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Reactive.ToString());
            // Nibble 1 maps to InductiveImported and 2 to InductiveExported, matching the apparent
            // variant value for value.
            switch ((data.Vife[4] & 0xf0) >> 4)
            {
                case 1: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveImported.ToString()); break;
                case 2: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveExported.ToString()); break;
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy type");
            }


            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Partial.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.varh.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            return result;
        }


        /// <summary>
        /// Reactive counterpart of the capacitive apparent builder: it accepts nibbles 3 and 4 of
        /// Vife[4] and reports varh.
        /// </summary>
        ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_ImportedandExportedCapacitiveReactiveEnergyPartial(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData result = new ConnectionPointTypeDeviceData();
            result.Sender = this;
            result.TimeStamp = DateTime.Now;
            result.MessageType = ConnectionPointTypeDeviceData.MessageTypeIdentifier.Data;

            result.UasDevice = this.Uas;
            result.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;

            result.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
            }
            else
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
            }

            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Reactive.ToString());
            switch ((data.Vife[4] & 0xf0) >> 4)
            {
                case 3: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveImported.ToString()); break;
                case 4: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveExported.ToString()); break;
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy type");
            }


            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Partial.ToString());
            // Unit and energy type are the only fields that separate this record from the
            // capacitive apparent one built from an identical block.
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.varh.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            return result;
        }
    }
}
