/*
 * Builds the outgoing message for four total-tariff energy counter readings taken from an M-Bus
 * variable data block. One handler records exported capacitive apparent energy in VAh, and three
 * record reactive energy in varh: imported inductive, exported inductive and imported capacitive.
 * Each handler fills a new ConnectionPointTypeDeviceData with the same header, then adds a
 * dictionary of string fields in which every enum is stored by its name. The handlers differ only
 * in the energy type, counter measure type and unit they write. In all of them the phase comes
 * from the low four bits of the third VIFE entry, and the value is the first six data bytes as
 * hex. Apart from reading this and Uas, none of them touches instance state, so they can be called
 * in any order.
 */
using NorveTia.ModuleLibrary;
using NorveTia.ModuleLibrary.ConnectionPoints;
using System;
using System.Collections.Generic;
using log4net;
using NorveTia.UtilityLibrary;

namespace NorveTia.PelsaRex.MBus
{
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {

        /// <summary>
        /// Returns a message tagged as Apparent energy, CapacitiveExported, in VAh, and the
        /// caller's flag chooses between Updated and Old. It reads Vife[2] and the first six bytes
        /// of Data, so the block needs at least three VIFE entries. A phase nibble outside 0 to 3
        /// throws before anything is returned.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedCapacitiveApparentEnergy_Total(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData data2Send = new ConnectionPointTypeDeviceData();
            data2Send.Sender = this;
            // DateTime.Now stamps the local time at which the message is built, not a time carried
            // in the frame, so even an Old measure gets the current time.
            data2Send.TimeStamp = DateTime.Now;
            data2Send.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
            data2Send.UasDevice = this.Uas;
            data2Send.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;

            // The dictionary must exist before the adds below. Each field is added with Add, which
            // throws on a repeated key. On every path each identifier is written exactly once, so
            // reordering the adds is harmless, but writing an identifier a second time would
            // throw.
            data2Send.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
            // The flag changes only the MeasureState entry. Enum.GetName stores the member name,
            // so readers of the dictionary see the text Updated or Old rather than a number.
            if (isFrameMadeOfUpdatedMeasure)
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, 
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }

            // The energy type and the counter measure type together identify the quantity. Pairing
            // Apparent with CapacitiveExported is what separates this reading from the three
            // handlers below, which share the same phase, tariff and value handling.
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Apparent));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, 
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveExported));
            // Only the low nibble of the third VIFE entry selects the phase, and the upper bits
            // are ignored. For example, 0x12 masks to 2 and gives Phase2, while 0x30 masks to 0
            // and gives ThreePhase.
            switch (data.Vife[2] & 0x0F)
            {
                case 0:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
                break;
                case 1:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                break;
                case 2:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                break;
                case 3:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                break;
                // Nibble values 4 to 15 have no phase mapping and throw. For example, 0x05 masks
                // to 5, so the method exits without returning a message and the fields already
                // added are discarded with the unreturned object.
                default:
                {
                    throw new System.ArgumentOutOfRangeException("Unexpected value for energy phase type");
                }
            }
            // The tariff is always Total in these handlers, whatever the frame holds, so a caller
            // cannot get a per-tariff reading from them.
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh));
            // The value is passed on as hex text of the six bytes starting at offset 0 of Data. No
            // scaling, sign handling or unit conversion is applied here, so interpreting those
            // bytes is left to whoever reads the Value field.
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                                         StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return data2Send;

        }
        /// <summary>
        /// Builds the same message as the apparent-energy handler, but tagged Reactive,
        /// InductiveImported, in varh. The header, phase nibble rule, Total tariff and six-byte hex
        /// value are identical, so a change to one of these shared steps has to be repeated in all
        /// four handlers to keep their output consistent.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedInductiveReactiveEnergy_Total(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData data2Send = new ConnectionPointTypeDeviceData();
            data2Send.Sender = this;
            // As in every handler, the timestamp reflects when this object is created, not when
            // the meter took the reading.
            data2Send.TimeStamp = DateTime.Now;
            data2Send.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
            data2Send.UasDevice = this.Uas;
            data2Send.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
            
            data2Send.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
            // Updated marks a fresh measure and Old marks a repeated one. The key and value format
            // match the other handlers, so receivers can filter on this field the same way for
            // every energy kind.
            if (isFrameMadeOfUpdatedMeasure)
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, 
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }

            // Reactive with InductiveImported is the pairing that distinguishes this handler from
            // the exported inductive one, whose other fields are identical.
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Reactive));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, 
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveImported));
            // The phase is decoded exactly as in the other handlers. For example, a Vife[2] of
            // 0x21 masks to 1 and records Phase1.
            switch (data.Vife[2] & 0x0F)
            {
                case 0:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
                break;
                case 1:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                break;
                case 2:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                break;
                case 3:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                break;
                // An unmapped nibble throws here, after the state, energy type and measure type
                // entries were already added. Because nothing is returned, the half-filled object
                // is never seen by the caller.
                default:
                {
                    throw new System.ArgumentOutOfRangeException("Unexpected value for energy phase type");
                }
            }
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));
            // The unit is varh for all three reactive handlers. Only the apparent-energy handler
            // uses VAh.
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.varh));
            // The same six raw bytes from offset 0 are hex-encoded, so the reported value has the
            // same fixed width, twelve hex digits if the converter writes two per byte, whatever
            // the phase or measure type.
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                                         StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return data2Send;

        }
        /// <summary>
        /// Builds the message for exported inductive reactive energy. It differs from the imported
        /// inductive handler only in the InductiveExported measure type, and it needs the same Vife
        /// and Data layout.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedInductiveReactiveEnergy_Total(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData data2Send = new ConnectionPointTypeDeviceData();
            data2Send.Sender = this;
            // Local time at construction, as in the other handlers.
            data2Send.TimeStamp = DateTime.Now;
            data2Send.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
            data2Send.UasDevice = this.Uas;
            data2Send.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
            
            data2Send.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
            // The caller decides whether the frame held an updated measure, and this handler only
            // records that decision as text.
            if (isFrameMadeOfUpdatedMeasure)
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, 
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }
            
            
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Reactive));
            // InductiveExported is the sole field that separates this output from the imported
            // inductive handler above, so swapping these two values would silently relabel the
            // readings.
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, 
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveExported));
            // Low nibble of the third VIFE entry: 0 is three-phase, and 1 to 3 select a single
            // phase.
            switch (data.Vife[2] & 0x0F)
            {
                case 0:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
                break;
                case 1:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                break;
                case 2:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                break;
                case 3:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                break;
                // Values 4 to 15 throw ArgumentOutOfRangeException, so a frame whose nibble, for
                // example 0x0F, is outside the map produces no message at all.
                default:
                {
                    throw new System.ArgumentOutOfRangeException("Unexpected value for energy phase type");
                }
            }
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));
            // Reactive energy is reported in varh, matching the EnergyType entry written above.
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.varh));
            // The first six bytes of Data are sent unchanged as hex text.
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                                         StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return data2Send;

        }
        /// <summary>
        /// Builds the message for imported capacitive reactive energy. It uses Reactive,
        /// CapacitiveImported and varh, with the same Total tariff, phase decoding and six-byte hex
        /// value as the other three handlers.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedCapacitiveReactiveEnergy_Total(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData data2Send = new ConnectionPointTypeDeviceData();
            data2Send.Sender = this;
            // The timestamp is taken when the message is built, not read from the frame.
            data2Send.TimeStamp = DateTime.Now;
            data2Send.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
            data2Send.UasDevice = this.Uas;
            data2Send.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
            
            data2Send.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
            // Either branch adds the MeasureState key once, so the later adds never collide with
            // it.
            if (isFrameMadeOfUpdatedMeasure)
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, 
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }
            
            
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Reactive));
            // CapacitiveImported, together with the Reactive type, distinguishes this reading from
            // the apparent capacitive export handled first.
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, 
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveImported));
            // The phase is decoded the same way here. For example, 0x43 masks to 3 and gives
            // Phase3.
            switch (data.Vife[2] & 0x0F)
            {
                case 0:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
                break;
                case 1:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                break;
                case 2:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                break;
                case 3:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                break;
                // Any nibble above 3 ends the call with an exception instead of a message.
                default:
                {
                    throw new System.ArgumentOutOfRangeException("Unexpected value for energy phase type");
                }
            }
            // Tariff Total, as in every handler here.
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.varh));
            // The six-byte hex value follows the same format as in the other handlers, so
            // downstream parsing can treat all four kinds alike.
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                                         StringConverter.ByteArray2Hex(data.Data, 0, 6));

            // A newly built object is returned on each call, so callers do not share dictionaries
            // between messages.
            return data2Send;

        }
    }
}
