/*
 * Turns decoded M-Bus variable data blocks from an energy counter into
 * ConnectionPointTypeDeviceData messages of the EnergyCounterInformation kind. Each of the seven
 * private methods takes an updated-measure flag and one data block, fills the same header fields
 * and MeasureState entry, and tags the information type with MeasureUnit Number. It then adds a
 * single Value string decoded from the block's bytes. Three methods format a version as
 * major.minor, two map one byte to an enum name and throw on any other byte, one spells out bits
 * and one spells out hex digits. The methods only read Uas and return a new message, so they share
 * no state and need no call order.
 */
using System;
using System.Collections.Generic;

using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.UtilityLibrary;

namespace NorveTia.PelsaRex.MBus
{
	public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
	{

		/// <summary>
		/// Builds a hardware release message whose Value is the major.minor version held in the
		/// first two bytes of the block. The block must carry at least two bytes, because Data[0]
		/// and Data[1] are read.
		/// </summary>
		private ConnectionPointTypeDeviceData OnApplicationData_HardwareEnergyCounterRelease(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
		{
			// A new message and a new dictionary are made on every call, so each key is added once
			// and no Add can hit a duplicate key.
			var outMessage = new ConnectionPointTypeDeviceData();
			outMessage.Sender = this;
			// DateTime.Now stamps the decode time in local time, not a time taken from the frame.
			outMessage.TimeStamp = DateTime.Now;
			outMessage.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
			outMessage.UasDevice = Uas;
			outMessage.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;
			outMessage.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
			// Enum.GetName stores the constant's name, so MeasureState holds the text Updated or
			// Old and not a number.
			if (isFrameMadeOfUpdatedMeasure == true)
				outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
			else
				outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterInformationTypes), ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.HardwareRelease));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.Number));
			// Data[1] is the major part, printed with no padding, and Data[0] is the minor part,
			// padded to at least two digits. For example, Data[1]=3 with Data[0]=7 gives "3.07",
			// Data[0]=12 gives "3.12", and Data[0]=150 gives "3.150".
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, data.Data[1].ToString() + "." + data.Data[0].ToString("00"));
			return outMessage;
		}

		/// <summary>
		/// Reports which of two counter value modes the device uses, read from the first byte of
		/// the block, as the name of an EnergyCounterValueModes member.
		/// </summary>
		private ConnectionPointTypeDeviceData OnApplicationData_PrimaryorSecondaryValue(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
		{
			var outMessage = new ConnectionPointTypeDeviceData();
			outMessage.Sender = this;
			outMessage.TimeStamp = DateTime.Now;
			outMessage.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
			outMessage.UasDevice = Uas;
			outMessage.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;
			outMessage.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
			if (isFrameMadeOfUpdatedMeasure == true)
				outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
			else
				outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterInformationTypes), ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.CounterValueMode));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.Number));
			// Only Data[0] is read. Any byte other than 0 or 1 stops the decode with an exception,
			// so no partly filled message is returned.
			switch (data.Data[0])
			{
				case 0:
					outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterValueModes), ConnectionPointTypeDeviceData.EnergyCounterValueModes.Primary));
					break;
				case 1:
					outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterValueModes), ConnectionPointTypeDeviceData.EnergyCounterValueModes.Secondary));
					break;
				default:
					// The exception leaves this method after MeasureState,
					// EnergyCounterInformationType and MeasureUnit were added, but the half-built
					// message is dropped because it is never returned.
					throw new ArgumentOutOfRangeException("Unexpected value for energy counter value mode");
			}
			return outMessage;
		}

		/// <summary>
		/// Maps the first byte of the block to an EnergyCounterErrorCodes name. Here 1 means
		/// NoError and 2 means Error.
		/// </summary>
		private ConnectionPointTypeDeviceData OnApplicationData_ErrorCode(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
		{
			var outMessage = new ConnectionPointTypeDeviceData();
			outMessage.Sender = this;
			outMessage.TimeStamp = DateTime.Now;
			outMessage.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
			outMessage.UasDevice = Uas;
			outMessage.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;
			outMessage.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
			if (isFrameMadeOfUpdatedMeasure == true)
				outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
			else
				outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterInformationTypes), ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.ErrorCode));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.Number));
			// Zero is not accepted here, unlike the value mode decode. Data[0]=0 throws just like
			// any byte above 2.
			switch (data.Data[0])
			{
				case 1:
					outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterErrorCodes), ConnectionPointTypeDeviceData.EnergyCounterErrorCodes.NoError));
					break;
				case 2:
					outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterErrorCodes), ConnectionPointTypeDeviceData.EnergyCounterErrorCodes.Error));
					break;
				default:
					throw new ArgumentOutOfRangeException("Unexpected value for energy counter error code");
			}
			return outMessage;
		}

		/// <summary>
		/// Renders five bytes of the block as one string of '0' and '1' characters, 25 characters
		/// long. The first character comes from Data[0], then 10 bits from Data[1] and Data[2], 6
		/// bits from Data[3] and 8 bits from Data[4]. The block must carry at least five bytes.
		/// </summary>
		private ConnectionPointTypeDeviceData OnApplicationData_OutofRange(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
		{
			var outMessage = new ConnectionPointTypeDeviceData();
			outMessage.Sender = this;
			outMessage.TimeStamp = DateTime.Now;
			outMessage.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
			outMessage.UasDevice = Uas;
			outMessage.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;
			outMessage.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
			if (isFrameMadeOfUpdatedMeasure == true)
				outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
			else
				outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterInformationTypes), ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.OutOfRange));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.Number));

			// The string is built in a fixed order, so the position of each character is its
			// meaning for whoever reads Value.
			string outMessageInformation = String.Empty;
			// Exceeding frequency mask - the most significant bit
			switch (data.Data[0])
			{
				// Data[0] must be exactly 0 or 1. It is copied as one character, not split into
				// bits.
				case 0:
					outMessageInformation += "0";
					break;
				case 1:
					outMessageInformation += "1";
					break;
				default:
					throw new ArgumentOutOfRangeException("Unexpected value for energy counter frequency out of range");
			}
			// Data[1] and Data[2] go into one two-byte array so that a single BitArray can span
			// both bytes.
			byte[] temp = new byte[2];
			temp[0] = data.Data[1];
			temp[1] = data.Data[2];
			// BitArray built from bytes puts bit 0 of temp[0] at index 0 and bit 0 of temp[1] at
			// index 8. Each byte is read from its least significant bit up.
			var bitArrayTemp = new System.Collections.BitArray(temp);
			// Indexes 0 to 7 give all bits of Data[1] starting with the lowest, and indexes 8 and
			// 9 give only the two low bits of Data[2]. The six high bits of Data[2] are not used.
			// For example, Data[1]=0x05 adds "10100000" before the Data[2] bits.
			for (int i = 0; i < 10; i++)
			{
				if (bitArrayTemp[i] == false)
					outMessageInformation += "0";
				else
					outMessageInformation += "1";
			}
			// The low six bits of Data[3] follow. Its two high bits are not used.
			temp = new byte[1];
			temp[0] = data.Data[3];
			bitArrayTemp = new System.Collections.BitArray(temp);
			// The output is least significant bit first, so Data[3]=0x01 adds "100000".
			for (int i = 0; i < 6; i++)
			{
				if (bitArrayTemp[i] == false)
					outMessageInformation += "0";
				else
					outMessageInformation += "1";
			}
			// measure counter
			temp = new byte[1];
			// All eight bits of Data[4] close the string, again lowest bit first. For example,
			// 0x80 adds "00000001".
			temp[0] = data.Data[4];
			bitArrayTemp = new System.Collections.BitArray(temp);
			for (int i = 0; i < 8; i++)
			{
				if (bitArrayTemp[i] == false)
					outMessageInformation += "0";
				else
					outMessageInformation += "1";
			}
			// Value ends up as one character plus 24 bit characters, for 25 characters in all.
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, outMessageInformation);
			return outMessage;
		}

		/// <summary>
		/// Builds the fabrication number from the first four bytes of the block as eight hex-digit
		/// characters, most significant byte first.
		/// </summary>
		private ConnectionPointTypeDeviceData OnApplicationData_FabbricationNumber(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
		{
			var outMessage = new ConnectionPointTypeDeviceData();
			outMessage.Sender = this;
			outMessage.TimeStamp = DateTime.Now;
			outMessage.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
			outMessage.UasDevice = Uas;
			outMessage.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;
			outMessage.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
			if (isFrameMadeOfUpdatedMeasure == true)
				outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
			else
				outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterInformationTypes), ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.FabricationNumber));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.Number));
			string outMessageInformation;
			// The bytes are read from Data[3] down to Data[0], so the last byte of the block is
			// printed first. Within each byte, the high nibble (mask 0xf0 shifted right by 4)
			// comes before the low nibble (mask 0x0f).
			outMessageInformation = StringConverter.HexDigit2String((byte)((data.Data[3] & 0xf0) >> 4));
			outMessageInformation += StringConverter.HexDigit2String((byte)(data.Data[3] & 0x0f));
			outMessageInformation += StringConverter.HexDigit2String((byte)((data.Data[2] & 0xf0) >> 4));
			outMessageInformation += StringConverter.HexDigit2String((byte)(data.Data[2] & 0x0f));
			outMessageInformation += StringConverter.HexDigit2String((byte)((data.Data[1] & 0xf0) >> 4));
			outMessageInformation += StringConverter.HexDigit2String((byte)(data.Data[1] & 0x0f));
			// Each nibble passed to HexDigit2String is in the range 0 to 15. For example,
			// Data[3]=0x12 yields the digits for 1 then 2 at the start, and Data[0]=0x78 yields 7
			// then 8 at the end.
			outMessageInformation += StringConverter.HexDigit2String((byte)((data.Data[0] & 0xf0) >> 4));
			outMessageInformation += StringConverter.HexDigit2String((byte)(data.Data[0] & 0x0f));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, outMessageInformation);
			return outMessage;
		}

		/// <summary>
		/// Builds the M-Bus module firmware release message in the same major.minor form as the
		/// hardware energy counter release. Data[1] is the major part and Data[0] is the minor
		/// part.
		/// </summary>
		private ConnectionPointTypeDeviceData OnApplicationData_MBusModuleFirmwareRelease(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
		{
			var outMessage = new ConnectionPointTypeDeviceData();
			outMessage.Sender = this;
			outMessage.TimeStamp = DateTime.Now;
			outMessage.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
			outMessage.UasDevice = Uas;
			outMessage.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;
			outMessage.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
			if (isFrameMadeOfUpdatedMeasure == true)
				outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
			else
				outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterInformationTypes), ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.MBusModuleFirmwareRelease));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.Number));
			// Only the EnergyCounterInformationType differs from the other two version methods.
			// For example, Data[1]=1 and Data[0]=0 give "1.00".
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, data.Data[1].ToString() + "." + data.Data[0].ToString("00"));
			return outMessage;

		}

		/// <summary>
		/// Builds the M-Bus module hardware release message with the same two-byte major.minor
		/// decoding as the other version methods.
		/// </summary>
		private ConnectionPointTypeDeviceData OnApplicationData_MBusModuleHardwareRelease(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
		{
			var outMessage = new ConnectionPointTypeDeviceData();
			outMessage.Sender = this;
			outMessage.TimeStamp = DateTime.Now;
			outMessage.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
			outMessage.UasDevice = Uas;
			outMessage.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation;
			outMessage.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
			if (isFrameMadeOfUpdatedMeasure == true)
				outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
			else
				outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Old));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterInformationTypes), ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.MBusModuleHardwareRelease));
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.Number));
			// With Data[1]=2 and Data[0]=5 the Value is "2.05". A minor byte of 100 or more prints
			// as three digits, for example "2.100".
			outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, data.Data[1].ToString() + "." + data.Data[0].ToString("00"));
			return outMessage;
		}
	}
}
