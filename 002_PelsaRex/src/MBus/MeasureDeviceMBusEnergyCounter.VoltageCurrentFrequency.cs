/*
 * Builds device-data messages from decoded M-Bus variable data blocks, one builder per measure:
 * per-phase voltage, line-to-line voltage, phase or neutral current, frequency, and tariff-2
 * exported capacitive reactive energy. Each builder creates a fresh ConnectionPointTypeDeviceData
 * stamped with this device, its Uas and the local time, then fills its dictionary with the same
 * seven keys in the same order. Those keys are measure state, energy type, measure type, phase,
 * tariff, unit and the raw value as hex. Only the phase is read from the frame, from the low four
 * bits of the third VIFE byte. The other descriptive entries are fixed by which builder runs. The
 * builders share no mutable state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.UtilityLibrary;
using log4net;

namespace NorveTia.PelsaRex.MBus
{
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {
        #region Public properties


        #endregion

        #region Private methods

        /// <summary>
        /// Describes a tariff-2 exported capacitive reactive energy reading for one phase or for
        /// all three; an unrecognised phase code throws before any message is returned.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedCapacitiveReactiveEnergy_Tariff2(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // A new message and dictionary are made on every call, so no entries carry over
            // between frames; TimeStamp is the local clock when the message is built, not a time
            // taken from the frame.
            var message = new ConnectionPointTypeDeviceData
                {
                    Sender = this,
                    TimeStamp = DateTime.Now,
                    MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                    UasDevice = Uas,
                    DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                    DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
                };

            // Exactly one MeasureState entry is added, Updated or Old, chosen only by the caller's
            // flag; Enum.GetName stores the member's name, so every dictionary value is text
            // rather than a number.
            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }

            // Energy type and measure type are constants of this builder and are not checked
            // against the frame, so this method must only receive blocks that really carry this
            // measure.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Reactive));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveExported));

            // Masking with 15 keeps the low four bits, giving 0 to 15; for example a third VIFE
            // byte of 0x12 gives 2 and so Phase3. Vife must hold at least three entries for this
            // read to succeed.
            switch (data.Vife[2] & 15)
            {
                case 0:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                    break;
                case 1:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                    break;
                case 2:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                    break;
                // Code 3 stands for the three phases together rather than a single phase.
                case 3:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
                    break;
                // Codes 4 to 15 land here; the exception leaves the method before return, so the
                // caller never gets a half-filled message.
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            // The tariff is fixed to Tariff2 by this builder rather than read from the frame.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff2));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.varh));
            // The value is the first six bytes of the block as a hex string, passed on unscaled;
            // the varh unit entry is the only hint to consumers about how to read it.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return message;
        }

        /// <summary>
        /// Describes a phase-to-neutral voltage reading for phase 1, 2, 3 or all phases, with the
        /// value in millivolts.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_Voltage(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Built the same way as the other messages, so the dictionary again receives exactly
            // seven keys; adding any key twice would make Dictionary.Add throw.
            var message = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }

            // Voltage is tagged as Electric energy type even though it is not an energy amount,
            // matching the current and frequency builders.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Electric));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Voltage));
            
            // Same phase mapping as the reactive energy builder: 0 to 3 are accepted, and a 4 is
            // rejected here although the current builder accepts it.
            switch (data.Vife[2] & 15)
            {
                case 0:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                    break;
                case 1:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                    break;
                case 2:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                    break;
                case 3:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            // Voltage has no tariff, so NotSpecified keeps the tariff key present and the message
            // shape the same as for energy readings.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.NotSpecified));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.mV));
            // Three bytes are turned into hex for voltage, half the width used for the reactive
            // energy counter; the mV unit entry travels with it.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 3));

            return message;
        }

        /// <summary>
        /// Describes a line-to-line voltage, which uses a separate set of phase codes from the
        /// per-phase voltage builder.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_Line12_Line23_Line31_Voltage(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var message = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }

            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Electric));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Voltage));

            // Only codes 5, 6 and 7 are valid; a block with codes 0 to 3 belongs to the per-phase
            // voltage builder and would throw here.
            switch (data.Vife[2] & 15)
            {
                // Example: a third VIFE byte of 0x36 masks to 6, so the phase is Line23; 0x35
                // gives Line12 and 0x37 gives Line31.
                case 5:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Line12));
                    break;
                case 6:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Line23));
                    break;
                case 7:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Line31));
                    break;
                // Any other code, including the single-phase codes 0 to 4, raises the exception
                // and no message is produced.
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            // Tariff, unit and value width are the same as for per-phase voltage, so consumers can
            // treat both kinds of voltage alike apart from the phase name.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.NotSpecified));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.mV));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 3));

            return message;
        }

        /// <summary>
        /// Describes a current reading for phase 1, 2, 3, all phases, or the neutral conductor,
        /// with the value in amperes.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_NeutralCurrent(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var message = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }

            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Electric));
            // NeutralCurrent is the measure type even when the phase code names phase 1, 2 or 3,
            // so consumers must look at the phase entry to tell the conductor.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.NeutralCurrent));
            
            // This is the only builder that accepts code 4; codes 5 to 15 still throw.
            switch (data.Vife[2] & 15)
            {
                case 0:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                    break;
                case 1:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                    break;
                case 2:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                    break;
                case 3:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
                    break;
                // Code 4 maps to the neutral conductor; for example a third VIFE byte of 0x24
                // masks to 4.
                case 4:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Neutral));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            // No tariff applies to current, so the key is present with NotSpecified.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.NotSpecified));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.A));
            // Four bytes are turned into hex for current, paired with the A unit entry added just
            // above.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 4));

            return message;
        }

        /// <summary>
        /// Describes a grid frequency reading; it is the one builder that does not read Vife at
        /// all, so it cannot throw over a phase code.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_Frequency(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var message = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
            }

            // Energy type and measure type are fixed as Electric and Frequency, the same pattern
            // as the voltage and current builders.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Electric));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Frequency));
            // Phase and tariff are both NotSpecified so the message still carries all seven keys
            // that the other builders produce.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.NotSpecified));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.NotSpecified));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.mHz));
            // Two bytes are turned into hex, the narrowest value of these builders, with mHz as
            // the unit entry.
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 2));

            return message;
        }

        #endregion
    }
}
