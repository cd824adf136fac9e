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
            var message = new ConnectionPointTypeDeviceData();
            message.Sender = this;
            message.TimeStamp = DateTime.Now;
            message.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.MBusApplicationFrame;

            message.UasDevice = Uas;
            message.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.Measure;
            message.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, String>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.StateValid));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.StateBlocked));
            }
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes),
                    ConnectionPointTypeDeviceData.EnergyTypes.EnergyTypeActive));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.BalanceRegistering));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes),
                    ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhaseType));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariffType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes),
                    ConnectionPointTypeDeviceData.EnergyTariffTypes.WindowValueA));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnitType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.KWh));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureValue,
                StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return message;
        }

        // ReSharper disable once InconsistentNaming
        // ReSharper disable once UnusedParameter.Local
        /// <summary>
        /// Actualize ConnectionPointTypeDeviceMessage with MeasurementData
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_InductiveandCapacitiveApparentEnergyBalance(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var message = new ConnectionPointTypeDeviceData();
            message.Sender = this;
            message.TimeStamp = DateTime.Now;
            message.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.MBusApplicationFrame;

            message.UasDevice = Uas;
            message.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.Measure;
            message.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, String>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.StateValid));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.StateBlocked));
            }
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTypes),
                    ConnectionPointTypeDeviceData.EnergyTypes.EnergyTypeApparent));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes),
                    ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhaseType));
            switch ((data.Vife[4] & 0x0F0)>>4)
            {
                case 2:
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveRegistering));
                    break;
                case 4:
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveRegistering));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase");
            }
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariffType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes),
                    ConnectionPointTypeDeviceData.EnergyTariffTypes.WindowValueA));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnitType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.kWh));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureValue,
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
            var message = new ConnectionPointTypeDeviceData();
            message.Sender = this;
            message.TimeStamp = DateTime.Now;
            message.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.MBusApplicationFrame;

            message.UasDevice = Uas;
            message.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.Measure;
            message.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, String>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.StateValid));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.StateBlocked));
            }
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes),
                    ConnectionPointTypeDeviceData.EnergyTypes.EnergyTypeReactive));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes),
                    ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhaseType));
            switch ((data.Vife[4] & 0x0F0) >> 4)
            {
                case 2:
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveRegistering));
                    break;
                case 4:
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveRegistering));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase");
            }
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariffType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes),
                    ConnectionPointTypeDeviceData.EnergyTariffTypes.WindowValueA));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnitType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.kvar));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureValue,
                StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return message;
        }

        /// <summary>
        /// Actualize ConnectionPointTypeDeviceMessage with CTValue
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_CTValue(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var message = new ConnectionPointTypeDeviceData();
            message.Sender = this;
            message.TimeStamp = DateTime.Now;
            message.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.MBusApplicationFrame;

            message.UasDevice = Uas;
            message.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.Measure;
            message.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, String>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.StateValid));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.StateBlocked));
            }
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes),
                    ConnectionPointTypeDeviceData.EnergyTypes.EnergyTypeCT));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Instantaneous));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes),
                    ConnectionPointTypeDeviceData.EnergyPhaseTypes.OnePhaseType));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariffType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes),
                    ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnitType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.Unit));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureValue,
                StringConverter.ByteArray2Hex(data.Data, 0, 2));

            return message;
        }

        /// <summary>
        /// Actualize ConnectionPointTypeDeviceMessage with FSAValue
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_FSAValue(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var message = new ConnectionPointTypeDeviceData();
            message.Sender = this;
            message.TimeStamp = DateTime.Now;
            message.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.MBusApplicationFrame;

            message.UasDevice = Uas;
            message.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.ConfigurationValueDeviceInstallationType;
            message.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, String>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.StateValid));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.StateBlocked));
            }

            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Balance));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnitType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.vt));

            switch (data.Data[0])
            {
                case 0x00:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureValue,
                        Enum.GetName(typeof(ConnectionPointTypeDeviceData.FSAValueModes),
                            ConnectionPointTypeDeviceData.FSAValueModes.FlazAB));
                    break;
                case 0x01:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureValue,
                        Enum.GetName(typeof(ConnectionPointTypeDeviceData.FSAValueModes),
                            ConnectionPointTypeDeviceData.FSAValueModes.FlazCB));
                    break;
                case 0x02:
                    message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureValue,
                        Enum.GetName(typeof(ConnectionPointTypeDeviceData.FSAValueModes),
                            ConnectionPointTypeDeviceData.FSAValueModes.FlazAC));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for FSA");
            }

            return message;
        }

        /// <summary>
        /// Actualize ConnectionPointTypeDeviceMessage with PTValue
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_PTValue(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var message = new ConnectionPointTypeDeviceData();
            message.Sender = this;
            message.TimeStamp = DateTime.Now;
            message.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.MBusApplicationFrame;

            message.UasDevice = Uas;
            message.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.Measure;
            message.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, String>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.StateValid));
            }
            else
            {
                message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes),
                        ConnectionPointTypeDeviceData.MeasureStateTypes.StateBlocked));
            }

            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes),
                    ConnectionPointTypeDeviceData.EnergyTypes.EnergyTypeCT));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes),
                    ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.PTValue));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes),
                    ConnectionPointTypeDeviceData.EnergyPhaseTypes.OnePhaseType));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariffType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes),
                    ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnitType,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes),
                    ConnectionPointTypeDeviceData.MeasureUnitTypes.Unit));
            message.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureValue,
                StringConverter.ByteArray2Hex(data.Data, 0, 3));

            return message;
        }
        #endregion
    }
}
