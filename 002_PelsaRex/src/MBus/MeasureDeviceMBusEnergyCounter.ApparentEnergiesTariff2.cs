/*
 * Turns one decoded M-Bus variable data block into a ConnectionPointTypeDeviceData energy-counter
 * message for tariff 2. There is one builder for each kind of reading: exported active energy, and
 * imported inductive, exported inductive and imported capacitive apparent energy. Each builder
 * fills the same envelope (this instance as sender, the local clock as timestamp, the Uas device,
 * a new dictionary) and records whether the frame holds an updated or an old measure. It then adds
 * fixed energy type, measure type, tariff and unit entries, takes the phase from the low four bits
 * of one Vife byte, and stores the value as hex text built from data.Data. Every dictionary value
 * except Value is an enum member name from Enum.GetName, so consumers receive strings such as
 * "Updated" or "Phase3" rather than numbers.
 */
using System;
using System.Collections.Generic;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.UtilityLibrary;
using StringConverter = NorveTia.UtilityLibrary.StringConverter;

namespace NorveTia.PelsaRex.MBus
{
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {
        #region Proprietà Pubbliche

        #endregion

        #region Metodi Privati

        /// <summary>
        /// Builds the message for an exported active energy reading on tariff 2, reported in Wh.
        /// Unlike the three apparent-energy builders below, it reads the phase from Vife[3] rather
        /// than Vife[2], so the block must carry an element at index 3 or the indexing throws.
        /// isFrameMadeOfUpdatedMeasure decides only the MeasureState entry; apart from the phase
        /// and the value, every other entry is fixed by which method is called.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedActiveEnergy_Tariff2(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // The timestamp is the local clock when this message is built, not a time read from
            // the frame. DataCollection starts empty, so each Add below inserts a distinct key;
            // adding the same key twice would throw ArgumentException.
            var result = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            // True marks the reading as Updated and false as Old; exactly one of the two branches
            // runs, so MeasureState is always present in the result.
            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated)
                    );
            }
            else
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old)
                    );
            }


            // Energy type and measure type do not depend on the frame contents, only on which of
            // these methods is called.
            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Active)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Exported)
                );

            // Only the low nibble of Vife[3] selects the phase; the upper four bits are masked
            // away. For example, Vife[3] = 0x32 gives 0x32 & 0x0F = 2, which maps to Phase3.
            switch (data.Vife[3] & 0x0F)
            {
                // Nibble values 0, 1 and 2 map in order to Phase1, Phase2 and Phase3, and 3 maps
                // to ThreePhase.
                case 0:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1)
                        );
                    break;
                case 1:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2)
                        );
                    break;
                case 2:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3)
                        );
                    break;
                case 3:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase)
                        );
                    break;
                default:
                    // Nibble values 4 to 15 have no mapping. Throwing here discards the whole
                    // message, including the MeasureState and energy entries already added. The
                    // one-string constructor stores its text as the exception's parameter name.
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            // Tariff and unit are constants of this method: Tariff2 and Wh.
            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff2)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.Wh)
                );

            // The reading is not turned into a number here. Value holds whatever hex text
            // StringConverter.ByteArray2Hex returns for data.Data with arguments 0 and 6, so
            // decoding and scaling are left to whoever reads this entry.
            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.Value,
                StringConverter.ByteArray2Hex(data.Data, 0, 6)
                );


            // On return the dictionary holds seven entries: MeasureState, EnergyType,
            // EnergyCounterMeasureType, EnergyPhase, EnergyTariff, MeasureUnit and Value.
            return result;
        }


        /// <summary>
        /// Builds the message for an imported inductive apparent energy reading on tariff 2, in
        /// VAh. It follows the same sequence as the active-energy builder, but the phase comes from
        /// Vife[2], so only three Vife entries need to be present.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedInductiveApparentEnergy_Tariff2(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Same envelope as the other builders: a fresh dictionary and a timestamp taken at
            // build time.
            var result = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            // The flag only switches the MeasureState value between Updated and Old; the remaining
            // entries are added the same way in both cases.
            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated)
                    );
            }
            else
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old)
                    );
            }


            // Apparent energy combined with InductiveImported is what tells this message apart
            // from the other three builders that share the tariff and unit.
            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Apparent)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveImported)
                );

            // The phase nibble here is Vife[2] & 0x0F. For example, Vife[2] = 0x03 gives 3, which
            // maps to ThreePhase.
            switch (data.Vife[2] & 0x0F)
            {
                case 0:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1)
                        );
                    break;
                case 1:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2)
                        );
                    break;
                case 2:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3)
                        );
                    break;
                // Value 3 is the last accepted nibble; anything above it reaches the default
                // branch.
                case 3:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase)
                        );
                    break;
                default:
                    // Nibble values 4 to 15 abort the build, so no partial message for this
                    // reading leaves the method.
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff2)
                );

            // Apparent-energy readings are labelled VAh rather than the Wh used for active energy.
            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh)
                );

            // The value is carried as hex text built from data.Data with arguments 0 and 6,
            // exactly as in the other builders, so all four produce Value entries in the same
            // format.
            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.Value,
                StringConverter.ByteArray2Hex(data.Data, 0, 6)
                );


            // The caller receives a fully populated dictionary with the same seven keys as every
            // other builder in this class.
            return result;
        }


        /// <summary>
        /// Builds the message for an exported inductive apparent energy reading on tariff 2, in
        /// VAh. It differs from the imported inductive builder only in the EnergyCounterMeasureType
        /// entry, and it also takes the phase from Vife[2].
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedInductiveApparentEnergy_Tariff2(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var result = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            // When the flag is false, the same value is still reported, but marked Old instead of
            // Updated.
            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated)
                    );
            }
            else
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old)
                    );
            }


            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Apparent)
                );

            // InductiveExported is the only entry that separates this message from the one built
            // by the imported inductive method.
            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveExported)
                );

            // Low nibble of Vife[2]. For example, 0x10 & 0x0F = 0 maps to Phase1 and 0x11 & 0x0F =
            // 1 maps to Phase2.
            switch (data.Vife[2] & 0x0F)
            {
                case 0:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1)
                        );
                    break;
                case 1:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2)
                        );
                    break;
                case 2:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3)
                        );
                    break;
                case 3:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase)
                        );
                    break;
                default:
                    // Nibble values 4 to 15 throw before the tariff, unit and value entries are
                    // added; the exception propagates to the caller and no message is returned.
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff2)
                );

            // VAh is shared by all three apparent-energy builders in this file.
            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh)
                );

            // Value is hex text produced by StringConverter.ByteArray2Hex from data.Data with
            // arguments 0 and 6; no unit scaling is applied here.
            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.Value,
                StringConverter.ByteArray2Hex(data.Data, 0, 6)
                );


            return result;
        }


        /// <summary>
        /// Builds the message for an imported capacitive apparent energy reading on tariff 2, in
        /// VAh. The phase comes from Vife[2], as in the inductive builders.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedCapacitiveApparentEnergy_Tariff2(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var result = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            // MeasureState is set from the flag before any frame byte is read, so it is the first
            // entry added to the dictionary.
            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated)
                    );
            }
            else
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old)
                    );
            }


            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Apparent)
                );

            // CapacitiveImported is the entry that distinguishes this reading from the inductive
            // ones.
            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveImported)
                );

            // Masks Vife[2] to its low four bits. For example, 0x2F & 0x0F = 15 has no case and
            // reaches the exception branch.
            switch (data.Vife[2] & 0x0F)
            {
                case 0:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1)
                        );
                    break;
                case 1:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2)
                        );
                    break;
                case 2:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3)
                        );
                    break;
                case 3:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase)
                        );
                    break;
                default:
                    // An unknown phase nibble ends the build here, just as in the other three
                    // builders.
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff2)
                );

            // Same unit as the inductive apparent-energy messages.
            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh)
                );

            // Value holds hex text built from data.Data with arguments 0 and 6, the same way as in
            // every other builder in this file.
            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.Value,
                StringConverter.ByteArray2Hex(data.Data, 0, 6)
                );


            // Returns a message with the same seven keys as the other builders, ready for the
            // caller to pass on.
            return result;
        }

        #endregion
    }
}
