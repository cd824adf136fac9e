/*
 * Turns one decoded M-Bus variable data block into a ConnectionPointTypeDeviceData message that
 * reports a tariff 2 energy counter reading. There are four private builders: exported capacitive
 * apparent energy, and imported inductive, exported inductive and imported capacitive reactive
 * energy. Each builder first stamps the message header from this instance. It then fills a new
 * dictionary of string values, keyed by DataIdentifier, with measure state, energy type, counter
 * type, phase, tariff, unit and the raw value. Only the energy type, counter type and unit differ
 * between builders; the phase comes from the block's VIFE bytes and the value from its data bytes.
 * Nothing is stored on the instance, so the builders can be called in any order.
 */
using System;
using System.Collections.Generic;
using log4net;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.UtilityLibrary;

namespace NorveTia.PelsaRex.MBus
{
    /// <summary>
    ///  Energy counters such as exported/imported capacitive/inductive apparent energy and exported/imported capacitive/inductive reactive energy.
    /// </summary>
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {
        #region Methods - threephase tariff 2

        /// <summary>  Di seguito la lista delle grandezze previste      
        /// E. Elettrica
        ///        POTENZA ATTIVA:
        ///        00 01     + Wh     Attiva positiva         Totale:  tariffa 1
        ///        01 01     + Wh     Attiva positiva         Totale:  tariffa 2 
        ///        ...          ...     ...                    ...      ...
        ///        POTENZA INDUTTIVA:
        ///        19 01     + Wh     Induttiva positiva      Totale:  tariffa 1
        ///        1F 11     + Wh     Induttiva positiva      F1:      tariffa 1
        ///        ...          ...     ...                    ...      ...
        ///        POTENZA CAPACITIVA:
        ///        29 01     + Wh     Capacitiva positiva     Totale:  tariffa 1
        ///        2B 11     - Wh     Capacitiva negativa     F1:      tariffa 1
        ///        ...          ...     ...                    ...      ...
        ///        POTENZA APPARENTE:
        ///        39 01     + Wh     Apparente positiva      Totale:  tariffa 1
        ///        4F 10     - Wh     Apparente negativa      F0:      tariffa 1
        ///        ...          ...     ...                    ...      ...
        /// 
        /// POTENZA REATTIVA:
        /// 400 0A -    000 a=1   Reattiva negativa L1
        /// 440 0A -    000 a=1   Reattiva negativa L2
        /// 480 0A -    000 a=1   Reattiva negativa L3
        /// 500 0A -    000 a=1   Reattiva negativa L1-L2-L3
        /// 700 0A +      0 a=1   Reattiva positiva L1
        /// 740 0A +      0 a=1   Reattiva positiva L2
        /// 780 0A +      0 a=1   Reattiva positiva L3
        /// 7C0 0A +      0 a=1   Reattiva positiva L1-L2-L3
        /// 2000 0A +    0 a=1   Induttiva positiva L1
        /// 2040 0A +    0 a=1   Induttiva positiva L2
        /// 2080 0A +    0 a=1   Induttiva positiva L3
        /// 20C0 0A +    0 a=1   Induttiva positiva L1-L2-L3
        /// 2400 0A +    0 a=1   Capacitiva positiva L1
        /// 2440 0A +    0 a=1   Capacitiva positiva L2
        /// 2480 0A +    0 a=1   Capacitiva positiva L3
        /// 24C0 0A +    0 a=1   Capacitiva positiva L1-L2-L3
        /// 1000 0A +    0 a=1   Reattiva positiva L1-L2-L3 Q2
        /// 2C00 0A +    0 a=1   Reattiva negativa L1-L2-L3 Q3
        /// 3400 0A +    0 a=1   Reattiva positiva L1-L2-L3 Q4
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedCapacitiveApparentEnergy_Tariff2(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Each call creates its own message, so a returned object is never shared with a later
            // reading and the caller owns it.
            ConnectionPointTypeDeviceData deviceData = new ConnectionPointTypeDeviceData();
            // The as-cast yields null instead of throwing if this instance is not a
            // ModuleLibrary.Modules.ModuleBase, so Sender is either this module or null.
            deviceData.Sender = (this as ModuleLibrary.Modules.ModuleBase);
            // The timestamp is the local clock when the message is built, not a time read from the
            // meter frame, so two blocks from one frame built moments apart get slightly different
            // stamps.
            deviceData.TimeStamp = DateTime.Now;
            deviceData.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
            // Uas is copied from this instance, so the message is tied to the device this counter
            // object belongs to, not to anything carried in the frame.
            deviceData.UasDevice = Uas;
            deviceData.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
            // The dictionary starts empty, and Dictionary.Add throws on a duplicate key. This
            // method adds each DataIdentifier once, so adding a field a second time while editing
            // would throw rather than overwrite.
            deviceData.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            #region DataIdentifier.MeasureState
            // The flag only picks the state label and the value is sent either way, so a reading
            // that is not updated is still forwarded but marked Old. Enum.GetName stores the
            // member's name as text, for example "Updated", not its number.
            if (isFrameMadeOfUpdatedMeasure == true)
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                                       Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                       Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }
            #endregion

            #region DataIdentifier.Energy
            // Unlike the three reactive builders below, this builder tags the reading as Apparent
            // energy, with counter type CapacitiveExported and unit Wh.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                       Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Apparent));
            #endregion

            #region DataIdentifier.EnergyCounterMeasureType
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                                          Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveExported));
            #endregion

            #region DataIdentifier.EnergyPhaseType
            // Only the low four bits of the third VIFE byte choose the phase; the high nibble is
            // ignored. For example, Vife[2] = 0x13 masks to 3 and gives ThreePhase, and 0x21 masks
            // to 1 and gives Phase2. The block must carry at least three VIFE bytes for this index
            // to exist.
            switch (data.Vife[2] & 0x0F) // take the last word of the byte - vedi 8.12 Coding of VIF (3rd byte) pagina 195 manuale Elettra
            {
                // Codes 0 to 3 map in order to Phase1, Phase2, Phase3 and ThreePhase; each case
                // adds exactly one EnergyPhase entry before breaking.
                case 0: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1)); break;
                case 1: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2)); break;
                case 2: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3)); break;
                case 3: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase)); break;
                // Codes 4 to 15 throw here. By then state, energy type and counter type are in the
                // dictionary, but tariff, unit and value are not. The exception leaves the method,
                // so no half-filled message is ever returned.
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }
            #endregion

            #region DataIdentifier.EnergyTariffType
            // The tariff is fixed by which builder was chosen and is not read from the block; all
            // four builders here report Tariff2.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                          Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff2));
            #endregion

            #region DataIdentifier.MeasureUnit
            // The unit label is set by the builder, not decoded from the block's VIF, so it stays
            // Wh whatever unit coding the block carries.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                          Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.Wh));
            #endregion

            #region DataIdentifier.MeasureValue
            // The value is passed on as the hex text that StringConverter.ByteArray2Hex produces
            // from data.Data with arguments 0 and 6, not as a number. This method applies no
            // scaling of its own, so whoever reads the Value entry must decode it.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                          StringConverter.ByteArray2Hex(data.Data, 0, 6));
            #endregion

            // Seven entries have been added by this point, one per identifier: state, energy type,
            // counter type, phase, tariff, unit and value.
            return deviceData;
        }

        /// <summary>  Di seguito la lista delle grandezze previste      
        /// E. Elettrica
        ///        920 068    107-89+ Wh    Attiva positiva         Totale:  tariffa 2 
        /// 100 0A    238,33+ varh  Reattiva positiva L1-L2-L3 Q2 
        ///  200 012    207,33+  VAr   Induttiva positiva
        /// 1040 0C    93+  VAr   Induttiva positiva L1
        /// 1080 0C    66,67+  VAr   Induttiva positiva L2
        /// 10C0 0C    71+  VAr   Induttiva positiva L3
        /// 
        /// 
        /// 20040 012   30,25- VAr Induttiva negativa
        /// 2041 0C    18,67- VAr Induttiva negativa L1
        /// 2081 0C    11,58- VAr Induttiva negativa L2
        /// 20C1 0C    4,17- VAr Induttiva negativa L3‚ 
        /// 
        /// 40 0B    Reattiva negativa
        /// 400 0A    Reattiva negativa L1  
        /// 440 0A    Reattiva negativa L2 
        /// 480 0A    Reattiva negativa L3 
        /// 500 0A    Reattiva negativa L1-L2-L3
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedInductiveReactiveEnergy_Tariff2(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Built in the same way as the apparent energy message above, but this builder labels
            // the reading as imported reactive energy in varh.
            ConnectionPointTypeDeviceData deviceData = new ConnectionPointTypeDeviceData();
            deviceData.Sender = (this as ModuleLibrary.Modules.ModuleBase);
            // This is the local build time again; if the message is queued, consumers see when it
            // was built, not when the meter measured.
            deviceData.TimeStamp = DateTime.Now;
            deviceData.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
            deviceData.UasDevice = Uas;
            deviceData.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
            deviceData.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            #region DataIdentifier.MeasureState
            // Comparing with true behaves the same as testing the flag directly; false, meaning
            // the frame is not made of updated measures, yields Old.
            if (isFrameMadeOfUpdatedMeasure == true)
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                                       Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                       Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }
            #endregion

            #region DataIdentifier.Energy
            // Reactive here, together with Imported below, is what separates this message from the
            // exported inductive one, which pairs Reactive with Exported. The two messages are
            // otherwise built alike, so a consumer can tell them apart only by the counter type
            // entry.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                       Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Reactive));
            #endregion

            #region DataIdentifier.EnergyCounterMeasureType
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                                          Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Imported));
            #endregion

            #region DataIdentifier.EnergyPhaseType
            // The phase is decoded from the low nibble as above. For example, Vife[2] = 0x10 masks
            // to 0 and gives Phase1, while 0x0C masks to 12 and falls through to the default
            // throw.
            switch (data.Vife[2] & 0x0F) // take the last word of the byte - vedi 8.12 Coding of VIF (3rd byte) pagina 195 manuale Elettra
            {
                case 0: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1)); break;
                case 1: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2)); break;
                case 2: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3)); break;
                case 3: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase)); break;
                // Nothing in this builder catches the exception, so an unexpected phase code
                // aborts the whole reading and the exception reaches whoever called this builder.
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }
            #endregion

            #region DataIdentifier.EnergyTariffType
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                          Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff2));
            #endregion

            #region DataIdentifier.MeasureUnit
            // varh is set by the builder, so a block routed here is reported in varh whatever its
            // own VIF says.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                          Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.varh));
            #endregion

            #region DataIdentifier.MeasureValue
            // The value is extracted as raw hex, the same as in the other builders. ByteArray2Hex
            // always gets data.Data with 0 and 6; no length coding in the block is consulted here.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                          StringConverter.ByteArray2Hex(data.Data, 0, 6));
            #endregion

            // The caller receives a complete message with all seven entries, or an exception from
            // the phase switch, and never a partial message.
            return deviceData;
        }

        /// <summary>  Di seguito la lista delle grandezze previste      
        /// E. Elettrica
        ///        20 068    20/34+ Wh    Attiva positiva         Totale:  tariffa 2 
        /// 40 0b    238,33+ varh  Reattiva positiva L1-L2-L3 Q2 
        ///  60 011    207,33+  VAr   Induttiva positiva
        /// 
        /// 
        /// 60040 012   30,25- VAr Induttiva negativa
        /// 2041 0C    18,67- VAr Induttiva negativa L1
        /// 2081 0C    11,58- VAr Induttiva negativa L2
        /// 20C1 0C    4,17- VAr Induttiva negativa L3‚ 
        /// 
        /// 40 0B    Reattiva negativa
        /// 400 0A    Reattiva negativa L1  
        /// 440 0A    Reattiva negativa L2 
        /// 480 0A    Reattiva negativa L3 
        /// 500 0A    Reattiva negativa L1-L2-L3
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedInductiveReactiveEnergy_Tariff2(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // This is the exported counterpart of the builder above: same header, phase and value
            // handling, but with counter type Exported.
            ConnectionPointTypeDeviceData deviceData = new ConnectionPointTypeDeviceData();
            deviceData.Sender = (this as ModuleLibrary.Modules.ModuleBase);
            deviceData.TimeStamp = DateTime.Now;
            deviceData.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
            deviceData.UasDevice = Uas;
            deviceData.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
            deviceData.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            #region DataIdentifier.MeasureState
            // The state entry is added first here as well, so it is present even if the phase
            // switch later throws and the message is discarded.
            if (isFrameMadeOfUpdatedMeasure == true)
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                                       Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                       Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }
            #endregion

            #region DataIdentifier.Energy
            // Energy type is Reactive, as in the imported builders. No entry in this message names
            // the inductive direction; only Reactive together with Exported describes the reading.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                       Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Reactive));
            #endregion

            #region DataIdentifier.EnergyCounterMeasureType
            // This is the only entry that differs from the imported inductive message.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                                          Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Exported));
            #endregion

            #region DataIdentifier.EnergyPhaseType
            // For example, Vife[2] = 0x02 masks to 2 and gives Phase3, and 0xF2 gives the same
            // result because the high nibble is dropped.
            switch (data.Vife[2] & 0x0F) // take the last word of the byte - vedi 8.12 Coding of VIF (3rd byte) pagina 195 manuale Elettra
            {
                case 0: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1)); break;
                case 1: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2)); break;
                case 2: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3)); break;
                case 3: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase)); break;
                // As in the other builders, codes outside 0 to 3 throw before tariff, unit and
                // value are added.
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }
            #endregion

            #region DataIdentifier.EnergyTariffType
            // Tariff2 is a constant of this builder, so tariff 1 readings need a different builder
            // even when every other field matches.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                          Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff2));
            #endregion

            #region DataIdentifier.MeasureUnit
            // varh is set here, unlike the Wh used by the apparent energy builder.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                          Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.varh));
            #endregion

            #region DataIdentifier.MeasureValue
            // The same hex extraction is used here, so the value format matches the other three
            // builders.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                          StringConverter.ByteArray2Hex(data.Data, 0, 6));
            #endregion

            // This returns the fully populated exported reactive message.
            return deviceData;
        }

        /// <summary>  Di seguito la lista delle grandezze previste      
        /// E. Elettrica
        ///        40 068    20/34+ Wh    Attiva positiva         Totale:  tariffa 2 
        /// 80 0b    238,33+ varh  Reattiva positiva L1-L2-L3 Q2    
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedCapacitiveReactiveEnergy_Tariff2(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // This builder handles imported capacitive reactive energy. It shares the header,
            // state, phase, tariff, unit and value steps with the builders above.
            ConnectionPointTypeDeviceData deviceData = new ConnectionPointTypeDeviceData();
            deviceData.Sender = (this as ModuleLibrary.Modules.ModuleBase);
            deviceData.TimeStamp = DateTime.Now;
            deviceData.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
            deviceData.UasDevice = Uas;
            deviceData.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
            deviceData.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            #region DataIdentifier.MeasureState
            // true gives Updated and false gives Old, the same mapping as in the other builders.
            if (isFrameMadeOfUpdatedMeasure == true)
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                                       Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                       Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }
            #endregion

            #region DataIdentifier.Energy
            // Energy type is Reactive, the same as in the two inductive builders; the counter type
            // below is what marks this reading as capacitive.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                       Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Reactive));
            #endregion

            #region DataIdentifier.EnergyCounterMeasureType
            // Counter type Capacitive carries no import or export direction in its name, unlike
            // CapacitiveExported in the apparent energy builder.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                                          Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Capacitive));
            #endregion

            #region DataIdentifier.EnergyPhaseType
            // For example, Vife[2] = 0x03 masks to 3 and gives ThreePhase, meaning the reading
            // covers all three phases together.
            switch (data.Vife[2] & 0x0F) // take the last word of the byte - vedi 8.12 Coding of VIF (3rd byte) pagina 195 manuale Elettra
            {
                case 0: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1)); break;
                case 1: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2)); break;
                case 2: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3)); break;
                case 3: deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                                                      Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase)); break;
                // Phase codes 4 to 15 are rejected here in the same way as in the other three
                // builders.
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }
            #endregion

            #region DataIdentifier.EnergyTariffType
            // Tariff2 is fixed here as well.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                          Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff2));
            #endregion

            #region DataIdentifier.MeasureUnit
            // The unit is varh, matching the other reactive builders.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                          Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.varh));
            #endregion

            #region DataIdentifier.MeasureValue
            // The value is the raw hex from data.Data with 0 and 6, left undecoded for whoever
            // reads the Value entry.
            deviceData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                          StringConverter.ByteArray2Hex(data.Data, 0, 6));
            #endregion

            // This returns the imported capacitive reactive message with its seven entries.
            return deviceData;
        }
        #endregion
    }
}
