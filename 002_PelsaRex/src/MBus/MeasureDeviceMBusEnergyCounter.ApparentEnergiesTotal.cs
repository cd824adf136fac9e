/*
 * Builds energy-counter messages of type ConnectionPointTypeDeviceData from a decoded data block.
 * Each method fills a new dictionary with text tags for measure state, energy type, counter
 * direction, phase, tariff and unit, and then adds the raw value. The four methods differ only in
 * the energy type, direction, unit and which Vife entry they read for the phase. They share no
 * mutable state, read only this and this.Uas, and need no call order. The phase is taken from the
 * low four bits of one Vife byte, and an unsupported code throws instead of returning a partial
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;

using NorveTia.ModuleLibrary.Modules;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.UtilityLibrary;

namespace NorveTia.PelsaRex.MBus
{
    public partial class MeasureDeviceMBusEnergyCounter:MeasureDeviceMBusEnergyCounterBase
    {
        /// <summary>
        /// Builds an exported active-energy total in Wh, even though the other methods here
        /// describe apparent energy. Unlike them, it reads the phase from Vife[3] rather than
        /// Vife[2]. The flag only decides whether the measure is tagged Updated or Old; the
        /// returned object belongs to the caller.
        /// </summary>
        ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedActiveEnergy_Total(Boolean isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Header fields are the same in every method: the sender is this device, the timestamp
            // is local time when this method runs (not when the frame arrived), and an empty
            // dictionary is created here for the tags added below.
            var measure = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = this.Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            // Exactly one MeasureState entry is added on either branch. Dictionary.Add throws on a
            // duplicate key, so each key must be added only once per message.
            if (isFrameMadeOfUpdatedMeasure)
            {
                // Enum.GetName stores the member name as text, so the value is the string
                // "Updated" and not a number.
                measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }

            // Active energy is tagged here, matching the Wh unit set further down.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTypes),
                    ConnectionPointTypeDeviceData.EnergyTypes.Active));

            // The counter direction is fixed to Exported for this block, whatever bytes it
            // carries.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Exported));

            // Only the low nibble of the fourth Vife entry (index 3) selects the phase; the high
            // nibble is ignored. For example, 0x12 & 0x0f = 0x02 selects Phase2, and 0xF0 & 0x0f =
            // 0x00 selects ThreePhase.
            switch (data.Vife[3] & 0x0f )
            {
                // A low nibble of 0 means the total over all three phases rather than a single
                // phase.
                case 0x00: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
                    break;
                case 0x01: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                    break;
                case 0x02: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                    break;
                case 0x03: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                    break;
                // Codes 0x04 to 0x0F end up here. The exception leaves the method before the
                // tariff, unit and value are added, so no partly filled message is returned.
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            // This method always reports the all-tariff total and never a per-tariff register.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTariffTypes),
                        ConnectionPointTypeDeviceData.EnergyTariffTypes.All));

            // Wh is paired with the Active energy type set above.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, 
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.Wh));

            // The value is stored as text produced by StringConverter.ByteArray2Hex from data.Data
            // with offset 0 and count 6, not as a number. This step needs data.Data to hold the
            // bytes that call reads.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));

            // At this point the dictionary holds seven keys: MeasureState, EnergyType,
            // EnergyCounterMeasureType, EnergyPhase, EnergyTariff, MeasureUnit and Value.
            return measure;
        }

        /// <summary>
        /// Builds an imported inductive apparent-energy total in VAh. Apart from the tags, it
        /// follows the same steps as the method above, but it takes the phase from Vife[2].
        /// </summary>
        ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedInductiveApparentEnergy_Total(Boolean isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var measure = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = this.Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            // The same Updated/Old choice as above; exactly one MeasureState key is added.
            if (isFrameMadeOfUpdatedMeasure)
            {
                measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }

            // Apparent energy is tagged here, which goes with the VAh unit below.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes),
                    ConnectionPointTypeDeviceData.EnergyTypes.Apparent));

            // InductiveImported combines the direction and the reactive character in a single tag
            // value.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveImported));

            // This reads the third Vife entry (index 2), not index 3. For example, Vife[2] = 0x31
            // gives 0x31 & 0x0f = 0x01, which is Phase1.
            switch (data.Vife[2] & 0x0f)
            {
                case 0x00: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
                    break;
                case 0x01: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                    break;
                case 0x02: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                    break;
                case 0x03: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                    break;
                // Low-nibble values 4 to 15 throw before anything is returned.
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes),
                        ConnectionPointTypeDeviceData.EnergyTariffTypes.All));

            // VAh rather than Wh because the energy type is Apparent.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh));

            // The value is encoded the same way as in every method here, from data.Data with
            // arguments 0 and 6.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return measure;
        }

        /// <summary>
        /// Builds an exported inductive apparent-energy total in VAh. It differs from the imported
        /// inductive method only in the counter-direction tag.
        /// </summary>
        ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedInductiveApparentEnergy_Total(Boolean isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var measure = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = this.Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            // Only the MeasureState text depends on the flag; every other tag is fixed by the
            // method.
            if (isFrameMadeOfUpdatedMeasure)
            {
                measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }

            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes),
                    ConnectionPointTypeDeviceData.EnergyTypes.Apparent));

            // InductiveExported is the only difference from the imported inductive method above.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveExported));

            // The phase comes from the low nibble of Vife[2], as in the other apparent-energy
            // methods. For example, 0x03 gives Phase3.
            switch (data.Vife[2] & 0x0f)
            {
                case 0x00: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
                    break;
                case 0x01: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                    break;
                case 0x02: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                    break;
                case 0x03: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                    break;
                // An unsupported phase code throws here, so callers must expect an exception
                // instead of a null result.
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes),
                        ConnectionPointTypeDeviceData.EnergyTariffTypes.All));

            // VAh is used, consistent with the Apparent energy type.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh));

            // The raw bytes are turned into text and stored unchanged, with no scaling or
            // conversion to a number.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return measure;
        }

        /// <summary>
        /// Builds an imported capacitive apparent-energy total in VAh. It has the same layout as
        /// the two inductive methods and differs only in the direction tag.
        /// </summary>
        ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedCapacitiveApparentEnergy_Total(Boolean isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var measure = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = this.Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            // Tags the measure as Updated or Old; the flag has no other effect on the output.
            if (isFrameMadeOfUpdatedMeasure)
            {
                measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }

            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes),
                    ConnectionPointTypeDeviceData.EnergyTypes.Apparent));

            // CapacitiveImported is the only tag that tells this message apart from the imported
            // inductive one.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveImported));

            // The low nibble of Vife[2] selects the phase. For example, 0x20 & 0x0f = 0x00 gives
            // ThreePhase.
            switch (data.Vife[2] & 0x0f)
            {
                case 0x00: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
                    break;
                case 0x01: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                    break;
                case 0x02: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                    break;
                case 0x03: measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                    break;
                // Low-nibble codes above 0x03 are rejected with an exception, as in the other
                // methods.
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes),
                        ConnectionPointTypeDeviceData.EnergyTariffTypes.All));

            // VAh matches the Apparent energy type set earlier in this method.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh));

            // The value is stored as the text returned by ByteArray2Hex over data.Data with
            // arguments 0 and 6, like all the other methods here.
            measure.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));

            // The caller receives a fresh object with the same seven keys as the other methods.
            return measure;
        }
    }
}
