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

        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedActiveEnergy_Tariff2(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var result = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.DATA,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.METER,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.STATE,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.REALTIME)
                    );
            }
            else
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.STATE,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.RECORDED)
                    );
            }


            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_TYPE,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.ACTIVE)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_COUNTER_TYPE,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CUMULATIVE)
                );

            switch (data.Vife[3] & 0x0F)
            {
                case 0:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ONE)
                        );
                    break;
                case 1:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.TWO)
                        );
                    break;
                case 2:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.THREE)
                        );
                    break;
                case 3:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.THREE_PHASE_SYSTEM)
                        );
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_TARIFF_TYPE,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.TWO)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.MEASURE_UNIT_TYPE,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.kWh)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.MEASURE,
                StringConverter.ByteArray2Hex(data.Data, 0, 6)
                );


            return result;
        }


        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedInductiveApparentEnergy_Tariff2(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var result = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.DATA,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.METER,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.STATE,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.REALTIME)
                    );
            }
            else
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.STATE,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.RECORDED)
                    );
            }


            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_TYPE,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.REACTIVE)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_COUNTER_TYPE,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.APPARENT)
                );

            switch (data.Vife[2] & 0x0F)
            {
                case 0:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ONE)
                        );
                    break;
                case 1:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.TWO)
                        );
                    break;
                case 2:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.THREE)
                        );
                    break;
                case 3:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.THREE_PHASE_SYSTEM)
                        );
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_TARIFF_TYPE,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.TWO)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.MEASURE_UNIT_TYPE,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.kVArh)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.MEASURE,
                StringConverter.ByteArray2Hex(data.Data, 0, 6)
                );


            return result;
        }


        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedInductiveApparentEnergy_Tariff2(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var result = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.DATA,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.METER,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.STATE,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.REALTIME)
                    );
            }
            else
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.STATE,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.RECORDED)
                    );
            }


            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_TYPE,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.REACTIVE)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_COUNTER_TYPE,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.APPARENT_CYCLE)
                );

            switch (data.Vife[2] & 0x0F)
            {
                case 0:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ONE)
                        );
                    break;
                case 1:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.TWO)
                        );
                    break;
                case 2:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.THREE)
                        );
                    break;
                case 3:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.THREE_PHASE_SYSTEM)
                        );
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_TARIFF_TYPE,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.TWO)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.MEASURE_UNIT_TYPE,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.kVArh)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.MEASURE,
                StringConverter.ByteArray2Hex(data.Data, 0, 6)
                );


            return result;
        }


        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedCapacitiveApparentEnergy_Tariff2(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            var result = new ConnectionPointTypeDeviceData
            {
                Sender = this,
                TimeStamp = DateTime.Now,
                MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.DATA,
                UasDevice = Uas,
                DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.METER,
                DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>()
            };

            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.STATE,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.REALTIME)
                    );
            }
            else
            {
                result.DataCollection.Add(
                    ConnectionPointTypeDeviceData.DataIdentifier.STATE,
                    Enum.GetName(typeof (ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.RECORDED)
                    );
            }


            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_TYPE,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.REACTIVE)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_COUNTER_TYPE,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.APPARENT_CAPACITIVE)
                );

            switch (data.Vife[2] & 0x0F)
            {
                case 0:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ONE)
                        );
                    break;
                case 1:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.TWO)
                        );
                    break;
                case 2:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.THREE)
                        );
                    break;
                case 3:
                    result.DataCollection.Add(
                        ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_PHASE_TYPE,
                        Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.THREE_PHASE_SYSTEM)
                        );
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.ENERGY_TARIFF_TYPE,
                Enum.GetName(typeof (ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.TWO)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.MEASURE_UNIT_TYPE,
                Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.kVArh)
                );

            result.DataCollection.Add(
                ConnectionPointTypeDeviceData.DataIdentifier.MEASURE,
                StringConverter.ByteArray2Hex(data.Data, 0, 6)
                );


            return result;
        }

        #endregion
    }
}
