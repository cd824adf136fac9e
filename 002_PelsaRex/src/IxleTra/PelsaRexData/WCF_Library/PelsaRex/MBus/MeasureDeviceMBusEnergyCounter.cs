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
        ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_ImportedandExportedActiveEnergyPartial(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData result = new ConnectionPointTypeDeviceData();
            result.Sender = this;
            result.TimeStamp = DateTime.Now;
            result.MessageType = ConnectionPointTypeDeviceData.MessageTypeIdentifier.DeviceData;

            result.UasDevice = this.Uas;
            result.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.DataCollection;

            result.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.MeasurementState_1.ToString());
            }
            else
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.MeasurementState_0.ToString());
            }

            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.TypeEnergy, ConnectionPointTypeDeviceData.EnergyTypes.Energy_0.ToString());

            switch (data.Vife[1] & 0x7f)
            {
                case 0: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.ImportedActiveEnergy_0.ToString()); break;
                case 1: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.ExportedActiveEnergy_1.ToString()); break;
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy type");
            }

            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.PhaseEnergy, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhases.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.TariffEnergy, ConnectionPointTypeDeviceData.EnergyTariffTypes.MainTariff_Day.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.kWh.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            return result;
        }

        ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_ImportedandExportedInductiveApparentEnergyPartial(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData result = new ConnectionPointTypeDeviceData();
            result.Sender = this;
            result.TimeStamp = DateTime.Now;
            result.MessageType = ConnectionPointTypeDeviceData.MessageTypeIdentifier.DeviceData;

            result.UasDevice = this.Uas;
            result.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.DataCollection;

            result.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.MeasurementState_1.ToString());
            }
            else
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.MeasurementState_0.ToString());
            }

            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.TypeEnergy, ConnectionPointTypeDeviceData.EnergyTypes.Energy_2.ToString());


            switch ((data.Vife[4] & 0xf0) >> 4)
            {
                case 1: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveApparentEnergy_Import_2.ToString()); break;
                case 2: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveApparentEnergy_Export_3.ToString()); break;
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy type");
            }


            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.PhaseEnergy, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhases.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.TariffEnergy, ConnectionPointTypeDeviceData.EnergyTariffTypes.MainTariff_Day.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.kvarh.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            return result;
        }

        ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_ImportedandExportedCapacitiveApparentEnergyPartial(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData result = new ConnectionPointTypeDeviceData();
            result.Sender = this;
            result.TimeStamp = DateTime.Now;
            result.MessageType = ConnectionPointTypeDeviceData.MessageTypeIdentifier.DeviceData;

            result.UasDevice = this.Uas;
            result.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.DataCollection;

            result.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.MeasurementState_1.ToString());
            }
            else
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.MeasurementState_0.ToString());
            }

            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.TypeEnergy, ConnectionPointTypeDeviceData.EnergyTypes.Energy_2.ToString());


            switch ((data.Vife[4] & 0xf0) >> 4)
            {
                case 3: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveApparentEnergy_Import_4.ToString()); break;
                case 4: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveApparentEnergy_Export_5.ToString()); break;
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy type");
            }


            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.PhaseEnergy, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhases.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.TariffEnergy, ConnectionPointTypeDeviceData.EnergyTariffTypes.MainTariff_Day.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.kvarh.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            return result;
        }

        ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_ImportedandExportedInductiveReactiveEnergyPartial(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData result = new ConnectionPointTypeDeviceData();
            result.Sender = this;
            result.TimeStamp = DateTime.Now;
            result.MessageType = ConnectionPointTypeDeviceData.MessageTypeIdentifier.DeviceData;

            result.UasDevice = this.Uas;
            result.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.DataCollection;

            result.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.MeasurementState_1.ToString());
            }
            else
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.MeasurementState_0.ToString());
            }

            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.TypeEnergy, ConnectionPointTypeDeviceData.EnergyTypes.Energy_1.ToString());
            switch ((data.Vife[4] & 0xf0) >> 4)
            {
                case 1: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveReactiveEnergy_Import_2.ToString()); break;
                case 2: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveReactiveEnergy_Export_3.ToString()); break;
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy type");
            }


            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.PhaseEnergy, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhases.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.TariffEnergy, ConnectionPointTypeDeviceData.EnergyTariffTypes.MainTariff_Day.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.kvarh_Inductive.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            return result;
        }


        ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_ImportedandExportedCapacitiveReactiveEnergyPartial(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ConnectionPointTypeDeviceData result = new ConnectionPointTypeDeviceData();
            result.Sender = this;
            result.TimeStamp = DateTime.Now;
            result.MessageType = ConnectionPointTypeDeviceData.MessageTypeIdentifier.DeviceData;

            result.UasDevice = this.Uas;
            result.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.DataCollection;

            result.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.MeasurementState_1.ToString());
            }
            else
            {
                result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.MeasurementState_0.ToString());
            }

            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.TypeEnergy, ConnectionPointTypeDeviceData.EnergyTypes.Energy_1.ToString());
            switch ((data.Vife[4] & 0xf0) >> 4)
            {
                case 3: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveReactiveEnergy_Import_4.ToString()); break;
                case 4: result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveReactiveEnergy_Export_5.ToString()); break;
                default: throw new ArgumentOutOfRangeException("Unexpected value for energy type");
            }


            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.PhaseEnergy, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhases.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.TariffEnergy, ConnectionPointTypeDeviceData.EnergyTariffTypes.MainTariff_Day.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.kvarh_Inductive.ToString());
            result.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
            return result;
        }
    }
}
