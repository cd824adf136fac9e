/*
 * Turns decoded M-Bus data blocks that identify an energy counter into device-data messages: the
 * tariff in use, the serial number, the model, the type and two firmware releases. Every handler
 * builds a new ConnectionPointTypeDeviceData, stamps it with this counter as sender, the local
 * clock and this.Uas, and fills its dictionary with four entries: measure state, information kind,
 * unit and a value decoded from data.Data. The handlers change no instance state, so they can be
 * called in any order and each call returns its own message. Table-driven handlers throw
 * ArgumentOutOfRangeException on codes they do not know. Blocks must hold at least one byte, or
 * two for firmware releases.
 */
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

            // Builds the message for the tariff currently in use. A new object is created on each
            // call, so the returned message is not shared with any other handler or earlier call.
            ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData boardMessage =
                new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData();
            // The sender is this counter instance itself, which tells the receiver which meter
            // point produced the message.
            boardMessage.Sender = this;
            // DateTime.Now is local time taken when the message is built, not a time carried in
            // the frame, so handlers run for the same frame get slightly different stamps.
            boardMessage.TimeStamp = DateTime.Now;
            // Every handler in this class marks its message as plain data. The data type set below
            // then narrows it down.
            boardMessage.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            // The device's Uas is read at build time, so a message built after Uas changes carries
            // the new value.
            boardMessage.UasDevice = this.Uas;
            // All six handlers use the same EnergyCounterInformation data type. Only the
            // EnergyCounterInformationType entry added below tells a tariff message apart from a
            // serial number, model, type or firmware message.
            boardMessage.DataType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;
            // The dictionary must exist before any Add below. Dictionary.Add throws on a repeated
            // key, so every path adds each key once.
            boardMessage.DataCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier, string>();

            // The flag only selects between the Updated and Old names. Enum.GetName stores member
            // names as text, for example "Updated", rather than numbers, so consumers compare
            // strings.
            if (isFrameMadeOfUpdatedMeasure)
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            else
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Old));


            // Tags the entry as ActualTariff, which is the key field receivers use to interpret
            // the Value entry of this message.
            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.ActualTariff));

             // The unit is Number even though the Value entry added below is a tariff name such as
             // "Tariff1", not digits.
             boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes.Number));


            // Only the first byte of the block is examined and the rest is ignored. An empty Data
            // array makes this index throw before any Value entry is added.
            switch (data.Data[0])
            {
                // Code 0x01 maps to Tariff2, not Tariff1. For example, a block starting with 0x01
                // yields Value "Tariff2".
                case 0x01:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                         Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyTariffTypes),
                         ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff2));
                    break;
                // Code 0x02 yields "Tariff1", the reverse of the numeric order of the two codes.
                case 0x02:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                         Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyTariffTypes),
                         ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff1));
                    break;
                // Any other first byte, including 0x00 and anything from 0x03 up, throws. The
                // half-filled message is dropped and the exception reaches the caller instead of a
                // return value.
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy counter tariff");
            } 

            // On success the dictionary holds exactly four entries: MeasureState,
            // EnergyCounterInformationType, MeasureUnit and Value.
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

            // Builds the serial number message. Unlike the table-driven handlers, it has no
            // unknown-code case and accepts any byte content. It is also the only handler that
            // takes a length from the block.
            ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData boardMessage =
                new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData();
            // Sender, timestamp, message type, Uas and data type are set the same way as in every
            // other handler here, so receivers can route all identification messages alike.
            boardMessage.Sender = this;
            boardMessage.TimeStamp = DateTime.Now;
            boardMessage.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            boardMessage.UasDevice = this.Uas;
            boardMessage.DataType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;
            boardMessage.DataCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier, string>();

            // Measure state follows the same Updated/Old rule as the other handlers. It depends
            // only on the flag, not on the bytes.
            if (isFrameMadeOfUpdatedMeasure)
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            else
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Old));


            // Tags the entry as SerialNumber so the text in Value is read as an identifier, not a
            // measurement.
            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.SerialNumber));

             // The unit is String because Value here is text decoded from the block, not a member
             // name from an enum table.
             boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes.String));

            // Decodes the first SizeData bytes as ASCII, in stored order and without trimming. For
            // example, bytes 0x31 0x32 0x33 with SizeData 3 give "123". Bytes above 0x7F become
            // '?', padding bytes stay in the string, and a SizeData beyond the array length makes
            // GetString throw.
            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                Encoding.ASCII.GetString(data.Data, 0, data.SizeData));

            // The returned message holds the same four keys as the other handlers, with a
            // free-form string in Value.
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

            // Builds the model message. The first byte is a code from 0x01 to 0x0C, looked up in a
            // fixed table of EnergyCounterModels members whose names become the Value text.
            ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData boardMessage =
                new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData();
            boardMessage.Sender = this;
            boardMessage.TimeStamp = DateTime.Now;
            boardMessage.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            boardMessage.UasDevice = this.Uas;
            boardMessage.DataType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;
            boardMessage.DataCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            else
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Old));


            // Tags the entry as Model so receivers read Value as a model name.
            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.Model));

             // The unit is Number although Value holds a model member name such as "Model46P".
             boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes.Number));

            // Only the first byte is used, so the block needs at least one byte. The codes are
            // contiguous, with no gaps between 0x01 and 0x0C.
            switch (data.Data[0])
            {
                // The codes come in groups. Codes 0x01–0x03 are the 46 models and 0x04–0x06 the 36
                // models, each in P, U, E order. For example, 0x06 gives "Model36E".
                case 0x01:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.Model46P));
                    break;
                case 0x02:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.Model46U));
                    break;
                case 0x03:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.Model46E));
                    break;
                case 0x04:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.Model36P));
                    break;
                case 0x05:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.Model36U));
                    break;
                case 0x06:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.Model36E));
                    break;
                // From 0x07 on, the models come in U, E pairs: 48, then 38, then 18. For example,
                // 0x09 gives "Model38U" and 0x0C gives "Model18E".
                case 0x07:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.Model48U));
                    break;
                case 0x08:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.Model48E));
                    break;
                case 0x09:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.Model38U));
                    break;
                case 0x0A:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.Model38E));
                    break;
                case 0x0B:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.Model18U));
                    break;
                case 0x0C:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels),
                        ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterModels.Model18E));
                    break;
                // A first byte of 0x00, or anything above 0x0C, throws. No message is returned for
                // it.
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy counter model");
            }

            // Returns a message with the four standard entries, Value being the member name of the
            // matched model.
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

            // Builds the type message. Unlike the tariff and model handlers, Value is a literal
            // feature label written here, not an enum member name, so consumers must match these
            // exact strings.
            ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData boardMessage =
                new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData();
            boardMessage.Sender = this;
            boardMessage.TimeStamp = DateTime.Now;
            boardMessage.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            boardMessage.UasDevice = this.Uas;
            boardMessage.DataType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;
            boardMessage.DataCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            else
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Old));


            // Tags the entry as Type, so receivers know Value is one of the feature labels below.
            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.Type));

             // The unit stays Number even though every Value written below is comma-separated
             // text.
             boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes.Number));

            // Only the first byte is read. Valid codes run from 0x00 to 0x0B, twelve in all.
            switch (data.Data[0])
            {
                // Unlike the tariff and model tables, 0x00 is a valid code here and yields "NoMID,
                // with RESET".
                case 0x00:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        "NoMID, with RESET");
                    break;
                case 0x01:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        "NoMID");
                    break;
                case 0x02:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        "MID");
                    break;                
                // Labels list feature words in no fixed order across codes. For example, 0x04
                // gives "NoMID, DispProfiles, Wiring" while 0x09 gives "MID, Wiring", so splitting
                // on ", " is needed to test single features.
                case 0x03:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        "NoMID, Wiring");
                    break;
                case 0x04:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        "NoMID, DispProfiles, Wiring");
                    break;
                // Codes 0x05 and 0x0A are the only ones that carry "NoReactive", and both are MID
                // variants.
                case 0x05:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        "MID, NoReactive");
                    break;
                case 0x06:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        "NoMID, DispProfiles");
                    break;
                case 0x07:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        "MID, DispProfiles, Wiring");
                    break;
                case 0x08:
                     boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        "MID, DispProfiles");
                    break;
                case 0x09:
                     boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        "MID, Wiring");
                     break;
                case 0x0A:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        "MID, Wiring, NoReactive");
                    break;
                // Code 0x0B adds Wiring to the 0x00 label. Changing any label text changes what
                // receivers get for that code.
                case 0x0B:
                    boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                        "NoMID, with RESET, Wiring");
                    break;
                // Codes from 0x0C up throw, and no partial message is returned.
                default:
                    throw new ArgumentOutOfRangeException("Unexpected value for energy counter type");
            }

            // Returns a message with the four standard entries, Value holding one of the twelve
            // labels.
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

            // Builds the firmware release message from two bytes of the block. No lookup table is
            // used, so no code is rejected, but the block must hold at least two bytes.
            ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData boardMessage =
                new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData();
            boardMessage.Sender = this;
            boardMessage.TimeStamp = DateTime.Now;
            boardMessage.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            boardMessage.UasDevice = this.Uas;
            boardMessage.DataType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;
            boardMessage.DataCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier, string>();

            if (isFrameMadeOfUpdatedMeasure)
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            else
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Old));


            // Tags the entry as FirmwareRelease, which is the sole difference from the
            // FirmwareRelease2 message built further down.
            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.FirmwareRelease));

             // The unit is String because Value is a dotted version text built from the bytes.
             boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes.String));

            // The second byte goes before the dot, printed as is. The first byte goes after it,
            // padded to at least two digits. For example, bytes {0x05, 0x01} give "1.05", {0x0C,
            // 0x02} give "2.12", and a first byte of 0xFF gives "1.255"-style three digits.
            // SizeData is not consulted.
            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                data.Data[1].ToString() + "." + data.Data[0].ToString("00"));

            // Returns a message with the four standard entries and the formatted version in Value.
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
            // Builds the second firmware release message. Its byte layout and formatting match
            // FirmwareEnergyCounterRelease, so which of the two handlers is called decides the
            // information tag receivers see.
            ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData boardMessage =
                new ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData();
            boardMessage.Sender = this;
            boardMessage.TimeStamp = DateTime.Now;
            boardMessage.MessageType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            boardMessage.UasDevice = this.Uas;
            boardMessage.DataType = ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;
            boardMessage.DataCollection = new Dictionary<ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier, string>();

            // The same flag-to-state rule as every other handler applies. The state does not
            // depend on the version bytes.
            if (isFrameMadeOfUpdatedMeasure)
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
            else
                boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureState,
                    Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes),
                    ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureStateTypes.Old));


            // The FirmwareRelease2 tag is the only entry that differs from the first firmware
            // handler's output.
            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.FirmwareRelease2));

             // The unit is String, matching the other firmware handler, since Value is formatted
             // text.
             boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit,
                Enum.GetName(typeof(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes),
                ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.MeasureUnitTypes.String));

            // Formatting matches the first firmware handler. For example, bytes {0x00, 0x03} give
            // "3.00". The block needs at least two bytes, or the Data[1] access throws.
            boardMessage.DataCollection.Add(ModuleLibrary.ConnectionPoints.ConnectionPointTypeDeviceData.DataIdentifier.Value,
                data.Data[1].ToString() + "." + data.Data[0].ToString("00"));

            // Returns the message with MeasureState, EnergyCounterInformationType, MeasureUnit and
            // Value filled in.
            return boardMessage;
        }

        #endregion
    }
}
