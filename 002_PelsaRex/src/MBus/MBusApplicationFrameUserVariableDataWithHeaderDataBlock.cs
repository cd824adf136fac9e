/*
 * Holds one variable data block as raw bytes: a DIF byte, a VIF byte, and fixed buffers for DIFE,
 * VIFE and data bytes, each paired with a separate count of used bytes. The bit properties read
 * and write single fields inside the DIF and VIF bytes and leave the other bits as they are, so
 * they can be set in any order. GetDataSizeByDataCoding turns the DIF data coding into a byte
 * count for the data part. Nothing ties the counts to the array lengths, so callers keep them
 * consistent.
 */
using System;

namespace NorveTia.PelsaRex.MBus
{
	public class MBusApplicationFrameUserVariableDataWithHeaderDataBlock
	{
		/// <summary>
		/// Each value equals the low four bits of the DIF byte, so the getter and setter of
		/// DifDataCoding map 0x0 to 0xF one to one.
		/// </summary>
		public enum DifDataCodings
		{
			NoData = 0,
			Integer8Bit = 1,
			Integer16Bit = 2,
			Integer24Bit = 3,
			Integer32Bit = 4,
			Real32Bit = 5,
			Integer48Bit = 6,
			Integer64Bit = 7,
			SelectionForReadout = 8,
			Bcd2Digit = 9,
			Bcd4Digit = 10,
			Bcd6Digit = 11,
			Bcd8Digit = 12,
			VariableLength = 13,
			Bcd12Digit = 14,
			SpecialFunctions = 15
		}

		/// <summary>
		/// Each value equals DIF bits 4 and 5 shifted down by four.
		/// </summary>
		public enum DifFunctions
		{
			InstantaneousValue = 0,
			MaximumValue = 1,
			MinimumValue = 2,
			ValueDuringErrorState = 3
		}

		/// <summary>
		/// Starting at zero means no extension bit, no storage bit, instantaneous value and no
		/// data.
		/// </summary>
		private byte _dif = 0x00;
		/// <summary>
		/// Ten-byte buffer whose used length is _sizeDife; the Dife setter may replace it with an
		/// array of any length, and SizeDife is not checked against it.
		/// </summary>
		private byte[] _dife = new byte[10];
		private byte _sizeDife;
		private byte _vif;
		private byte[] _vife = new byte[10];
		private byte _sizeVife;
		private byte[] _data = new byte[10];
		private byte _sizeData;

		/// <summary>
		/// Returns the data length in bytes for fixed-size codings: Real32Bit takes 4 like
		/// Integer32Bit, and BCD codings pack two digits per byte, so Bcd12Digit gives 6.
		/// SelectionForReadout, VariableLength and SpecialFunctions throw NotSupportedException, so
		/// callers must handle those codings before asking. Values cast from outside 0 to 15 throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static byte GetDataSizeByDataCoding(DifDataCodings code)
		{
			switch (code)
			{
				case DifDataCodings.NoData:
					return 0;
				case DifDataCodings.Integer8Bit:
					return 1;
				case DifDataCodings.Integer16Bit:
					return 2;
				case DifDataCodings.Integer24Bit:
					return 3;
				case DifDataCodings.Integer32Bit:
					return 4;
				case DifDataCodings.Real32Bit:
					return 4;
				case DifDataCodings.Integer48Bit:
					return 6;
				case DifDataCodings.Integer64Bit:
					return 8;
				case DifDataCodings.SelectionForReadout:
					throw new NotSupportedException();
				case DifDataCodings.Bcd2Digit:
					return 1;
				case DifDataCodings.Bcd4Digit:
					return 2;
				case DifDataCodings.Bcd6Digit:
					return 3;
				case DifDataCodings.Bcd8Digit:
					return 4;
				case DifDataCodings.VariableLength:
					throw new NotSupportedException();
				case DifDataCodings.Bcd12Digit:
					return 6;
				case DifDataCodings.SpecialFunctions:
					throw new NotSupportedException();
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		#region DIF

		public byte Dif
		{
			get => _dif;
			set => _dif = value;
		}

		/// <summary>
		/// Bit 7 of the DIF; the setter changes only that bit, so 0x04 set to true becomes 0x84.
		/// </summary>
		public bool DifExtension
		{
			get => (_dif & 0x80) != 0;
			set
			{
				if (value)
					_dif = (byte)(_dif | 0x80);
				else
					_dif = (byte)(_dif & 0x7F);
			}
		}

		/// <summary>
		/// Bit 6 of the DIF, changed without touching the other bits.
		/// </summary>
		public bool DifStorageNumber
		{
			get => (_dif & 0x40) != 0;
			set
			{
				if (value)
					_dif = (byte)(_dif | 0x40);
				else
					_dif = (byte)(_dif & 0xBF);
			}
		}

		public DifFunctions DifFunction
		{
			get
			{
				// Masking with 0x30 and shifting by four always gives 0 to 3, so the default
				// branch cannot be reached.
				switch ((_dif & 0x30) >> 4)
				{
					case 0: return DifFunctions.InstantaneousValue;
					case 1: return DifFunctions.MaximumValue;
					case 2: return DifFunctions.MinimumValue;
					case 3: return DifFunctions.ValueDuringErrorState;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			set
			{
				// Each case clears bits 4 and 5 before setting them, so the old function never
				// mixes in. For example, 0x8F set to MinimumValue becomes 0xAF. An undefined enum
				// value matches no case and leaves the byte unchanged.
				switch (value)
				{
					case DifFunctions.InstantaneousValue:
						_dif = (byte)(_dif & (0xFF - 0x30));
						break;
					case DifFunctions.MaximumValue:
						_dif = (byte)(_dif & (0xFF - 0x30));
						_dif = (byte)(_dif | 0x10);
						break;
					case DifFunctions.MinimumValue:
						_dif = (byte)(_dif & (0xFF - 0x30));
						_dif = (byte)(_dif | 0x20);
						break;
					case DifFunctions.ValueDuringErrorState:
						_dif = (byte)(_dif & (0xFF - 0x30));
						_dif = (byte)(_dif | 0x30);
						break;
				}
			}
		}

		public DifDataCodings DifDataCoding
		{
			get
			{
				// The low nibble has exactly sixteen values and all are handled, so the default
				// branch cannot be reached.
				switch ((_dif & 0x0F))
				{
					case 0x00:
						return DifDataCodings.NoData;
					case 0x01:
						return DifDataCodings.Integer8Bit;
					case 0x02:
						return DifDataCodings.Integer16Bit;
					case 0x03:
						return DifDataCodings.Integer24Bit;
					case 0x04:
						return DifDataCodings.Integer32Bit;
					case 0x05:
						return DifDataCodings.Real32Bit;
					case 0x06:
						return DifDataCodings.Integer48Bit;
					case 0x07:
						return DifDataCodings.Integer64Bit;
					case 0x08:
						return DifDataCodings.SelectionForReadout;
					case 0x09:
						return DifDataCodings.Bcd2Digit;
					case 0x0A:
						return DifDataCodings.Bcd4Digit;
					case 0x0B:
						return DifDataCodings.Bcd6Digit;
					case 0x0C:
						return DifDataCodings.Bcd8Digit;
					case 0x0D:
						return DifDataCodings.VariableLength;
					case 0x0E:
						return DifDataCodings.Bcd12Digit;
					case 0x0F:
						return DifDataCodings.SpecialFunctions;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			set
			{
				// Clears the low nibble and then ORs in the code, keeping the upper four bits. For
				// example, 0x30 set to Bcd8Digit becomes 0x3C. Undefined enum values leave the
				// byte unchanged.
				switch (value)
				{
					case DifDataCodings.NoData:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						break;
					case DifDataCodings.Integer8Bit:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x01);
						break;
					case DifDataCodings.Integer16Bit:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x02);
						break;
					case DifDataCodings.Integer24Bit:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x03);
						break;
					case DifDataCodings.Integer32Bit:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x04);
						break;
					case DifDataCodings.Real32Bit:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x05);
						break;
					case DifDataCodings.Integer48Bit:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x06);
						break;
					case DifDataCodings.Integer64Bit:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x07);
						break;
					case DifDataCodings.SelectionForReadout:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x08);
						break;
					case DifDataCodings.Bcd2Digit:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x09);
						break;
					case DifDataCodings.Bcd4Digit:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x0A);
						break;
					case DifDataCodings.Bcd6Digit:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x0B);
						break;
					case DifDataCodings.Bcd8Digit:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x0C);
						break;
					case DifDataCodings.VariableLength:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x0D);
						break;
					case DifDataCodings.Bcd12Digit:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x0E);
						break;
					case DifDataCodings.SpecialFunctions:
						_dif = (byte)(_dif & (byte)(0xFF - 0x0F));
						_dif = (byte)(_dif | 0x0F);
						break;
				}
			}
		}

		public byte[] Dife
		{
			get => _dife;
			set => _dife = value;
		}

		public byte SizeDife
		{
			get => _sizeDife;
			set => _sizeDife = value;
		}
		#endregion

		#region VIF
		/// <summary>
		/// VIF.
		/// </summary>
		public byte Vif
		{
			get => _vif;
			set => _vif = value;
		}

		public bool VifExtension
		{
			// Bit 7 of the VIF, handled the same way as DifExtension.
			get => (_vif & 0x80) != 0;
			set
			{
				if (value)
					_vif = (byte)(_vif | 0x80);
				else
					_vif = (byte)(_vif & 0x7F);
			}
		}

		public byte VifMultiplier
		{
			// Returns the low seven bits, without the extension bit.
			get => (byte)(_vif & 0x7F);
			set
			{
				// Keeps only the extension bit before merging. Because & binds tighter than |, bit
				// 7 of the new value is dropped: with _vif 0x80 and value 0x93, the result is 0x80
				// | 0x13 = 0x93.
				_vif = (byte)(_vif & 0x80);
				_vif = (byte)(_vif | value & 0x7F);
			}
		}

		/// <summary>
		/// VIFE.
		/// </summary>
		public byte[] Vife
		{
			get => _vife;
			set => _vife = value;
		}

		public byte SizeVife
		{
			get => _sizeVife;
			set => _sizeVife = value;
		}

		#endregion

		#region DATA
		/// <summary>
		/// Same pattern as Dife: a ten-byte buffer whose used length is given by SizeData, which is
		/// neither checked against the array nor derived from DifDataCoding.
		/// </summary>
		public byte[] Data
		{
			get => _data;
			set => _data = value;
		}

		public byte SizeData
		{
			get => _sizeData;
			set => _sizeData = value;
		}
		#endregion
	}
}
