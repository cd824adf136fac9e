using System;
using System.Collections.Generic;
using System.Text;

using log4net;


namespace NorveTia.PelsaRex.MBus
{
    /// <summary>
    /// Represent an M-Bus energy counter's meter point.
    /// </summary>
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {
        #region MBus event management

        /// <summary>
        /// M-Bus value update management.
        /// </summary>
        /// <param name="isFrameMadeOfUpdatedMeasure">False if it's a first level control message.</param>
        /// <param name="data">Instance of raw data.</param>
        private ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData OnApplicationData_ActualTariff(
            bool isFrameMadeOfUpdatedMeasure,
            MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {

            ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData boardMessage =
                new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData();
            boardMessage.Sender = this;
            boardMessage.TimeStamp = DateTime.Now;
            boardMessage.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            boardMessage.UasDevice = this.Uas;
            boardMessage.DataType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataTypeIdentifier.Process;
            boardMessage.DataCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            else
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.OutOfService));


            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalInformations,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.ActualTariff));

             boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes.None));


            switch (data.Data[0])
            {
                case 0x01:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                         Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyTariffTypes),
                         ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyTariffTypes.OffPeak));
                    break;
                case 0x02:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                         Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyTariffTypes),
                         ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyTariffTypes.Peak));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy counter tariff");
            } 

            return boardMessage;
        }

        /// <summary>
        /// M-Bus value update management.
        /// </summary>
        /// <param name="isFrameMadeOfUpdatedMeasure">False if it's a first level control message.</param>
        /// <param name="data">Instance of raw data.</param>
        private ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData OnApplicationData_SerialNumber(
            bool isFrameMadeOfUpdatedMeasure,
            MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {

            ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData boardMessage =
                new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData();
            boardMessage.Sender = this;
            boardMessage.TimeStamp = DateTime.Now;
            boardMessage.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            boardMessage.UasDevice = this.Uas;
            boardMessage.DataType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataTypeIdentifier.Process;
            boardMessage.DataCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            else
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.OutOfService));


            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalInformations,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.SerialNumber));

             boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes.String));

            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                Encoding.ASCII.GetString(data.Data, 0, data.Data.Length));

            return boardMessage;
        }

        /// <summary>
        /// M-Bus value update management.
        /// </summary>
        /// <param name="isFrameMadeOfUpdatedMeasure">False if it's a first level control message.</param>
        /// <param name="data">Instance of raw data.</param>
        private ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData OnApplicationData_Model(
            bool isFrameMadeOfUpdatedMeasure,
            MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {

            ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData boardMessage =
                new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData();
            boardMessage.Sender = this;
            boardMessage.TimeStamp = DateTime.Now;
            boardMessage.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            boardMessage.UasDevice = this.Uas;
            boardMessage.DataType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataTypeIdentifier.Process;
            boardMessage.DataCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            else
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.OutOfService));


            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalInformations,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.Model));

             boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes.None));

            switch (data.Data[0])
            {
                case 0x01:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.Unknown));
                    break;
                case 0x02:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.EnergaEVftt));
                    break;
                case 0x03:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.EnergaEVqttt));
                    break;
                case 0x04:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.EnergyCDsRAy));
                    break;
                case 0x05:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.EnergyCDqRAy));
                    break;
                case 0x06:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.EnergyCDqtttRAy));
                    break;
                case 0x07:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.EnergyCSks270cqc2rvRax));
                    break;
                case 0x08:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.EnergyCSks270cqc2qtttRax));
                    break;
                case 0x09:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.EnergyCHckShksRax));
                    break;
                case 0x0A:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.EnergyCQc2E350hwdrR100Max));
                    break;
                case 0x0B:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.EnergyE350hwdrR100));
                    break;
                case 0x0C:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.EnergyQtttHwdrR100));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy counter model");
            }

            return boardMessage;
        }

        /// <summary>
        /// M-Bus value update management.
        /// </summary>
        /// <param name="isFrameMadeOfUpdatedMeasure">False if it's a first level control message.</param>
        /// <param name="data">Instance of raw data.</param>
        private ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData OnApplicationData_Type(
            bool isFrameMadeOfUpdatedMeasure,
            MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {

            ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData boardMessage =
                new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData();
            boardMessage.Sender = this;
            boardMessage.TimeStamp = DateTime.Now;
            boardMessage.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            boardMessage.UasDevice = this.Uas;
            boardMessage.DataType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataTypeIdentifier.Process;
            boardMessage.DataCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            else
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.OutOfService));


            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalInformations,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.Type));

             boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes.None));

            switch (data.Data[0])
            {
                case 0x00:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        "NoMID, with RESET");
                    break;
                case 0x01:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        "NoMID");
                    break;
                case 0x02:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        "MID");
                    break;                
                case 0x03:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        "NoMID, Wiring");
                    break;
                case 0x04:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        "NoMID, DispProfiles, Wiring");
                    break;
                case 0x05:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        "MID, NoReactive");
                    break;
                case 0x06:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        "NoMID, DispProfiles");
                    break;
                case 0x07:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        "MID, DispProfiles, Wiring");
                    break;
                case 0x08:
                     boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        "MID, DispProfiles");
                    break;
                case 0x09:
                     boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        "MID, Wiring");
                     break;
                case 0x0A:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        "MID, Wiring, NoReactive");
                    break;
                case 0x0B:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                        "NoMID, with RESET, Wiring");
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy counter type");
            }

            return boardMessage;
        }

        /// <summary>
        /// M-Bus value update management.
        /// </summary>
        /// <param name="isFrameMadeOfUpdatedMeasure">False if it's a first level control message.</param>
        /// <param name="data">Instance of raw data.</param>
        private ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData OnApplicationData_FirmwareEnergyCounterRelease(
            bool isFrameMadeOfUpdatedMeasure,
            MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {

            ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData boardMessage =
                new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData();
            boardMessage.Sender = this;
            boardMessage.TimeStamp = DateTime.Now;
            boardMessage.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            boardMessage.UasDevice = this.Uas;
            boardMessage.DataType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataTypeIdentifier.Process;
            boardMessage.DataCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            else
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.OutOfService));


            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalInformations,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.FirmwareRelease));

             boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes.String));

            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                data.Data[1].ToString() + "." + data.Data[0].ToString("00"));

            return boardMessage;
        }

        /// <summary>
        /// M-Bus value update management.
        /// </summary>
        /// <param name="isFrameMadeOfUpdatedMeasure">False if it's a first level control message.</param>
        /// <param name="data">Instance of raw data.</param>
        private ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData OnApplicationData_FirmwareEnergyCounterRelease2(
            bool isFrameMadeOfUpdatedMeasure,
            MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData boardMessage =
                new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData();
            boardMessage.Sender = this;
            boardMessage.TimeStamp = DateTime.Now;
            boardMessage.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            boardMessage.UasDevice = this.Uas;
            boardMessage.DataType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataTypeIdentifier.Process;
            boardMessage.DataCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            else
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.OutOfService));


            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalInformations,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.FirmwareRelease2));

             boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes.String));

            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.SignalValue,
                data.Data[1].ToString() + "." + data.Data[0].ToString("00"));

            return boardMessage;
        }

        #endregion
    }
}
