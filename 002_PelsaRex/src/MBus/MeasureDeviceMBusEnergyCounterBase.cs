/*
 * Defines the common base for the M-Bus counter modules, derived from ModuleBase with empty Run
 * and Shutdown bodies. It holds the configurable addressing and timing parameters, static
 * ownership slots shared by every instance, each paired with its own lock object, and the protocol
 * phase enum. It also provides one helper that turns the first two data bytes of a record into a
 * 16-character bit string and wraps it in a device data message for the Uas device.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;

namespace NorveTia.PelsaRex.MBus
{
	/// <summary>
    /// Classe base per i contatori mbus
	/// </summary>
    public class MeasureDeviceMBusEnergyCounterBase : ModuleBase
    {
        /// <summary>
        /// Shutdown
        /// </summary>
        public override void Shutdown()
        {

        }

        /// <summary>
        /// Run
        /// </summary>
        public override void Run()
        {

        }

        #region constructor and protected variables
        public MeasureDeviceMBusEnergyCounterBase()
		{
		}

        //variabili condivise
        protected static Guid? _ownerActiveDeviceSelectionBySecondaryAddress = null;        
        /// <summary>
        /// Static, so one value is shared by every instance of this class and its subclasses. Each
        /// nullable Guid slot has a lock object beside it, and it starts as null.
        /// </summary>
        protected static Object _lockOwnerActiveDeviceSelectionBySecondaryAddress = new Object();

        protected static Guid? _ownerExclusiveEnquireMultiframeData = null;
        protected static Object _lockOwnerExclusiveEnquireMultiframeData = new Object();

        protected static Guid? _ownerSelectedDeviceAsTargetForSecondaryAddressMessages = null;        
        protected static Object _lockOwnerSelectedDeviceAsTargetForSecondaryAddressMessages = new Object();

        /// <summary>
        /// A shared list of Guids, also static. It starts empty and has its own lock object on the
        /// next line.
        /// </summary>
        protected static List<Guid> _listRoundRobinOrder = new List<Guid>();        
        protected static Object _lockListRoundRobinOrder = new Object();
        #endregion

        #region configurable parameters and shared types
        /// <summary>
        /// The value is copied into UasDevice on each message built by
        /// OnApplicationData_PartialCounterStatus.
        /// </summary>
        [AttributeConfigurableParameter]
        public Guid Uas { get; set; }

        [AttributeConfigurableParameter]
        public Byte PrimaryAddress { get; set; }

        [AttributeConfigurableParameter]
        public String SecondaryAddress { get; set; }

        [AttributeConfigurableParameter]
        public string AddressMode { get; set; }

        [AttributeConfigurableParameter]
        public int TimeoutWaitDeviceReply { get; set; }

        [AttributeConfigurableParameter]
        public int DelayDeviceEnquiry { get; set; }

        [AttributeConfigurableParameter]
        public bool ExclusiveEnquireMultiframeData { get; set; }

        protected enum AddressingMode { Primary, Secondary, Both };

        protected delegate MBusFrame ConverterDedaloCommandToFieldDeviceCommand(ConnectionPointTypeDeviceCommand command);

        protected delegate void HandlerFieldToHostControlInformation(MBusFrame frame);

        /// <summary>
        /// Most request phases are followed by a matching WaitReply phase. SendDeviceCommand and
        /// SendDeviceCommandToSecondaryAddressSelectedDevice both share WaitReplyDeviceCommand.
        /// </summary>
        protected enum NetworkProtocolPhase
        {
            InitializeFieldDevice,
            WaitReplyInitializeFieldDevice,
            EnquireTimeCriticalData,
            WaitReplyEnquireTimeCriticalData,
            EnquireStandardData,
            WaitReplyEnquireStandardData,
            SendDeviceCommand,
            SendDeviceCommandToSecondaryAddressSelectedDevice,
            WaitReplyDeviceCommand,
            WaitSendEnquiryAfterBaudChange,
            SelectDeviceBySecondaryAddress,
            WaitReplySelectDeviceBySecondaryAddress,
        }
        #endregion

        /// <summary>
        /// Partial counters status record: the state of the partial counters as a string of bits.
        /// </summary>
        protected ConnectionPointTypeDeviceData OnApplicationData_PartialCounterStatus(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // A new message object is built on every call and stamped with the local time, not
            // UTC.
            ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();

            output.Sender = this;
            output.TimeStamp = DateTime.Now;

            output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

            output.UasDevice = Uas;
            output.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;

            output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();

            // The caller's flag selects the MeasureState. True gives Updated and false gives Old.
            if (isFrameMadeOfUpdatedMeasure)
            {
                output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
            }
            else
            {
                output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
            }

            output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.StatusPartialCounters.ToString());
            output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.Boolean.ToString());

            string dataValue = string.Empty;

            // Only the first two bytes of data.Data are read, so it must hold at least two bytes.
            // Any further bytes are ignored.
            byte[] specificDataByte = new byte[2];
            specificDataByte[0] = data.Data[0];
            specificDataByte[1] = data.Data[1];

            // BitArray orders bits from the least significant bit of byte 0 up to the most
            // significant bit of byte 1. That gives exactly 16 positions.
            BitArray bitArrayData = new BitArray(specificDataByte);

            // Example: bytes 0x05 and 0x80 give "10100000" for the first byte and "00000001" for
            // the second. The result is "1010000000000001".
            for (int index = 0; index < bitArrayData.Length; index++)
            {
                if (bitArrayData[index] == false)
                {
                    dataValue += "0";
                }
                else
                {
                    dataValue += "1";
                }
            }

            // The bit string is stored as the Value entry, with the unit already set to Boolean
            // above.
            output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, dataValue);

            return output;
        }
    }
}
