/*
 * Turns decoded M-Bus variable-data blocks into ConnectionPointTypeDeviceData messages for this
 * energy counter, covering three-phase balance energies (active, apparent, reactive) and the CT,
 * PT and FSA settings. Each private method takes a flag saying whether the frame holds an updated
 * or an old measure, plus the data block. It builds a fresh message stamped with this instance as
 * sender, the local current time and the device's Uas, then fills a dictionary keyed by
 * DataIdentifier with string values. Descriptive fields are fixed per method and stored as enum
 * names, while the reading is hex text of the leading bytes of data.Data, or an enum name in the
 * FSA case. The apparent and reactive methods pick inductive or capacitive from the fifth VIFE
 * byte, and they and the FSA method throw on codes they do not handle.
 */
using System;
using System.Collections.Generic;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.UtilityLibrary;

namespace NorveTia.PelsaRex.MBus
{
    /// <summary>
    /// MBus Measure Device Module (Document  MBus_Connector_Level_MediumExtension_v03.03.pdf)
    /// </summary>
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {
        #region Properties
        /// <summary>
        /// The MBus UAS of this device
        /// </summary>
        #endregion

        #region Deduce ConnectionPointTypeDeviceMessage methods
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once UnusedParameter.Local
        /// <summary>
        /// Actualize ConnectionPointTypeDeviceMessage with MeasurementData
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_ActiveEnergyBalance(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Builds the three-phase active energy balance message; a new object and a new
            // dictionary are made on every call, so messages from different frames never share
            // state.
            var message = new ConnectionPointTypeDeviceData();
            message.Sender = this;
            // The timestamp is the local clock at the moment the message is built, not a time
            // carried in the M-Bus frame, so a frame flagged as holding an old measure still gets
            // the current time.
            message.TimeStamp = DateTime.Now;
            message.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            // The Uas value is read from this instance at call time and tells receivers which
            // device the data belongs to.
            message.UasDevice = Uas;
            message.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
            // Entries are added with Dictionary.Add, which throws ArgumentException on a repeated
            // key, so each DataIdentifier may appear only once per message; keep that rule when
            // adding fields.
            message.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, String>();

            // The flag only chooses the MeasureState entry; every other field and the value are
            // built the same way whether the measure is updated or old.
            if (isFrameMadeOfUpdatedMeasure)
            {
                // Enum.GetName stores the member name as text, for example "Updated", so consumers
                // compare strings, and renaming an enum member changes what they receive.
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes),
                    ConnectionPointTypeDeviceData.EnergyTypes.Active));
            // Active balance has no inductive or capacitive split, so the measure type is fixed to
            // All instead of being read from the VIFE bytes as in the apparent and reactive
            // methods.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.All));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes),
                    ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
            // The tariff slot carries Balance rather than a tariff number, which marks the reading
            // as a balance value.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes),
                    ConnectionPointTypeDeviceData.EnergyTariffTypes.Balance));
            // The unit is only a label here; the value below is not scaled or converted to Wh in
            // this method.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.Wh));
            // The value is the hex text that StringConverter.ByteArray2Hex makes from data.Data
            // with start 0 and length 6; data.Data must hold at least six bytes, and the raw bytes
            // go out without any numeric decoding.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                StringConverter.ByteArray2Hex(data.Data, 0, 6));

            // The message is only returned, not sent; delivering it is left to the caller.
            return message;
        }

        // ReSharper disable once InconsistentNaming
        // ReSharper disable once UnusedParameter.Local
        /// <summary>
        /// Actualize ConnectionPointTypeDeviceMessage with MeasurementData
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_InductiveandCapacitiveApparentEnergyBalance(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Same message layout as the active balance, but for apparent energy in VAh, with the
            // inductive or capacitive part taken from the frame instead of being fixed.
            var message = new ConnectionPointTypeDeviceData();
            message.Sender = this;
            message.TimeStamp = DateTime.Now;
            message.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            message.UasDevice = Uas;
            message.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
            message.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, String>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTypes),
                    ConnectionPointTypeDeviceData.EnergyTypes.Apparent));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes),
                    ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
            // Masks the high nibble of the fifth VIFE byte and shifts it down, so 0x2B becomes
            // 0x20 and then 2 (Inductive), and 0x45 becomes 4 (Capacitive); Vife needs at least
            // five entries or the indexing throws.
            switch ((data.Vife[4] & 0x0F0)>>4)
            {
                case 2:
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Inductive));
                    break;
                case 4:
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Capacitive));
                    break;
                // Any other nibble value aborts the whole method with ArgumentOutOfRangeException
                // before tariff, unit and value are added, so no half-filled message is returned.
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase");
            }
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes),
                    ConnectionPointTypeDeviceData.EnergyTariffTypes.Balance));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh));
            // Same six-byte hex value as the active balance, so data.Data again needs at least six
            // bytes.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return message;
        }


        // ReSharper disable once InconsistentNaming
        // ReSharper disable once UnusedParameter.Local
        /// <summary>
        /// Actualize ConnectionPointTypeDeviceMessage with MeasurementData
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_InductiveandCapacitiveReactiveEnergyBalance(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Reactive counterpart of the apparent balance method: the steps are the same, and
            // only the energy type (Reactive) and the unit (varh) differ.
            var message = new ConnectionPointTypeDeviceData();
            message.Sender = this;
            message.TimeStamp = DateTime.Now;
            message.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            message.UasDevice = Uas;
            message.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
            message.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, String>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes),
                    ConnectionPointTypeDeviceData.EnergyTypes.Reactive));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes),
                    ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
            // Same nibble decoding as in the apparent method, with 2 for Inductive and 4 for
            // Capacitive; the two switches must be kept in step if more codes are supported.
            switch ((data.Vife[4] & 0x0F0) >> 4)
            {
                case 2:
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Inductive));
                    break;
                case 4:
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Capacitive));
                    break;
                default:
                    // An unsupported nibble throws here, so a reactive message either carries a
                    // measure type or is not produced at all.
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase");
            }
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes),
                    ConnectionPointTypeDeviceData.EnergyTariffTypes.Balance));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.varh));
            // The reactive value is likewise the hex of six bytes from index 0 of data.Data.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return message;
        }

        /// <summary>
        /// Actualize ConnectionPointTypeDeviceMessage with CTValue
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_CTValue(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Builds the CT message; unlike the balances it is tagged Electric, Phase1 and Total,
            // and its unit is Number because the stored value is a plain count.
            var message = new ConnectionPointTypeDeviceData();
            message.Sender = this;
            message.TimeStamp = DateTime.Now;
            message.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            message.UasDevice = Uas;
            message.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
            message.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, String>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes),
                    ConnectionPointTypeDeviceData.EnergyTypes.Electric));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CT));
            // Phase1 is fixed here and is not read from the frame.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes),
                    ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes),
                    ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.Number));
            // Only two bytes from index 0 are turned into hex, unlike the six-byte energy values;
            // changing this length changes the width of the string consumers receive.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                StringConverter.ByteArray2Hex(data.Data, 0, 2));

            return message;
        }

        /// <summary>
        /// Actualize ConnectionPointTypeDeviceMessage with FSAValue
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_FSAValue(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Builds the FSA message, which is smaller than the others: it has no EnergyType,
            // EnergyPhase or EnergyTariff entries, so consumers must not expect those keys in it.
            var message = new ConnectionPointTypeDeviceData();
            message.Sender = this;
            message.TimeStamp = DateTime.Now;
            message.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            message.UasDevice = Uas;
            message.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
            message.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, String>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }

            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.FSA));
            // The unit is added before the value is decoded, but if the switch below throws, the
            // whole message is discarded anyway.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.Number));

            // Only the first data byte is read, and it is mapped to an FSAValueModes name instead
            // of hex, so 0x00 gives "one", 0x01 gives "five" and 0x02 gives "eighty"; data.Data
            // must hold at least one byte.
            switch (data.Data[0])
            {
                case 0x00:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ConnectionPointTypeDeviceData.FSAValueModes),
                            ConnectionPointTypeDeviceData.FSAValueModes.one));
                    break;
                case 0x01:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ConnectionPointTypeDeviceData.FSAValueModes),
                            ConnectionPointTypeDeviceData.FSAValueModes.five));
                    break;
                case 0x02:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ConnectionPointTypeDeviceData.FSAValueModes),
                            ConnectionPointTypeDeviceData.FSAValueModes.eighty));
                    break;
                default:
                    // Any other first byte, such as 0x03, throws ArgumentOutOfRangeException and
                    // no FSA message is produced.
                    throw new ArgumentOutOfRangeException("Unexpected value for FSA");
            }

            return message;
        }

        /// <summary>
        /// Actualize ConnectionPointTypeDeviceMessage with PTValue
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_PTValue(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Builds the PT message with the same layout as the CT one: Electric, PT, Phase1,
            // Total and unit Number.
            var message = new ConnectionPointTypeDeviceData();
            message.Sender = this;
            message.TimeStamp = DateTime.Now;
            message.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            message.UasDevice = Uas;
            message.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
            message.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, String>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }

            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes),
                    ConnectionPointTypeDeviceData.EnergyTypes.Electric));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.PT));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes),
                    ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes),
                    ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.Number));
            // Three bytes from index 0 become the hex value, one more than for CT and three fewer
            // than for the balance energies.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value,
                StringConverter.ByteArray2Hex(data.Data, 0, 3));

            return message;
        }
        #endregion
    }
}
