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

        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedCapacitiveApparentEnergy_Total(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData data2Send = new ConnectionPointTypeDeviceData();
            data2Send.Sender = this;
            data2Send.TimeStamp = DateTime.Now;
            data2Send.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.MeasureData;
            data2Send.UasDevice = this.Uas;
            data2Send.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.ActiveMeasure;

            data2Send.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
            if (isFrameMadeOfUpdatedMeasure)
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, 
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.MeasureUpdated));
            }
            else
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.MeasureNotUpdated));
            }

            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.EnergyCounter));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, 
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.ExportedCapacitiveApparentEnergy));
            switch (data.Vife[2] & 0x0F)
            {
                case 0:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.NotApplicable));
                break;
                case 1:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                break;
                case 2:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                break;
                case 3:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                break;
                default:
                {
                    throw new System.ArgumentOutOfRangeException("Unexpected value for energy phase type");
                }
            }
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariffType,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.VarH));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureValue,
                                         StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return data2Send;

        }
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedInductiveReactiveEnergy_Total(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData data2Send = new ConnectionPointTypeDeviceData();
            data2Send.Sender = this;
            data2Send.TimeStamp = DateTime.Now;
            data2Send.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.MeasureData;
            data2Send.UasDevice = this.Uas;
            data2Send.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.ActiveMeasure;
            
            data2Send.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
            if (isFrameMadeOfUpdatedMeasure)
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, 
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.MeasureUpdated));
            }
            else
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.MeasureNotUpdated));
            }

            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.InductiveReactiveEnergy));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, 
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.ImportedInductiveReactiveEnergy));
            switch (data.Vife[2] & 0x0F)
            {
                case 0:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.NotApplicable));
                break;
                case 1:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                break;
                case 2:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                break;
                case 3:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                break;
                default:
                {
                    throw new System.ArgumentOutOfRangeException("Unexpected value for energy phase type");
                }
            }
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariffType,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.VarAh));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureValue,
                                         StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return data2Send;

        }
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedInductiveReactiveEnergy_Total(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData data2Send = new ConnectionPointTypeDeviceData();
            data2Send.Sender = this;
            data2Send.TimeStamp = DateTime.Now;
            data2Send.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.MeasureData;
            data2Send.UasDevice = this.Uas;
            data2Send.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.ActiveMeasure;
            
            data2Send.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
            if (isFrameMadeOfUpdatedMeasure)
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, 
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.MeasureUpdated));
            }
            else
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.MeasureNotUpdated));
            }
            
            
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.InductiveReactiveEnergy));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, 
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.ExportedInductiveReactiveEnergy));
            switch (data.Vife[2] & 0x0F)
            {
                case 0:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.NotApplicable));
                break;
                case 1:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                break;
                case 2:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                break;
                case 3:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                break;
                default:
                {
                    throw new System.ArgumentOutOfRangeException("Unexpected value for energy phase type");
                }
            }
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariffType,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.VarAh));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureValue,
                                         StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return data2Send;

        }
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedCapacitiveReactiveEnergy_Total(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData data2Send = new ConnectionPointTypeDeviceData();
            data2Send.Sender = this;
            data2Send.TimeStamp = DateTime.Now;
            data2Send.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.MeasureData;
            data2Send.UasDevice = this.Uas;
            data2Send.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.ActiveMeasure;
            
            data2Send.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
            if (isFrameMadeOfUpdatedMeasure)
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, 
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.MeasureUpdated));
            }
            else
            {
                data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                                             Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.MeasureNotUpdated));
            }
            
            
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.InductiveReactiveEnergy));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, 
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.ImportedCapacitiveReactiveEnergy));
            switch (data.Vife[2] & 0x0F)
            {
                case 0:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.NotApplicable));
                break;
                case 1:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1));
                break;
                case 2:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2));
                break;
                case 3:
                    data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhaseType,
                                                 Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3));
                break;
                default:
                {
                    throw new System.ArgumentOutOfRangeException("Unexpected value for energy phase type");
                }
            }
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariffType,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                                         Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.VarAh));
            data2Send.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureValue,
                                         StringConverter.ByteArray2Hex(data.Data, 0, 6));

            return data2Send;

        }
    }
}
