/*
 * Decodes an M-Bus variable-data-with-header frame into header fields and a list of data blocks.
 * Parse checks the frame and reads the header bytes at fixed offsets. It then walks the user data
 * from offset 12 with a state machine that fills one block at a time: DIF, any DIF extensions,
 * VIF, any VIF extensions, then the data bytes. Each finished block is appended, and the machine
 * goes back to reading a DIF. A malformed block makes Parse return null instead of a partial
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

namespace NorveTia.PelsaRex.MBus
{
	public class MBusApplicationFrameUserVariableDataWithHeader
	{
		private enum VariableDataParsingPhase
		{
			GetDif,
			GetDife,
			GetVif,
			GetVife,
			GetData
		}

		private List<MBusApplicationFrameUserVariableDataWithHeaderDataBlock> _dataBlocks;

		public static MBusApplicationFrameUserVariableDataWithHeader Parse(MBusFrame frame)
		{
			if ((frame.FrameInformationFunctionCode != MBusFrame.MBusControlInformationFieldFunctionCode.VariableDataWithHeader) ||
				(frame.FrameUserData == null) ||
				(frame.FrameUserData.Count() < 12))
			{
				return (null);
			}

			MBusApplicationFrameUserVariableDataWithHeader applicationFrame = new MBusApplicationFrameUserVariableDataWithHeader();

			applicationFrame.AccessNumber = frame.FrameUserData[8];
			applicationFrame.Status = frame.FrameUserData[9];
			// Byte 10 is the high byte, so 0x12 followed by 0x34 gives 0x1234.
			applicationFrame.Signature = (UInt16)((frame.FrameUserData[10] << 8) | (frame.FrameUserData[11]));

			if (frame.FrameUserData.Count() > 12)
			{
				// This is checked only when bytes follow the header; a last byte of 0x1F sets the
				// flag, and otherwise it stays false.
				applicationFrame.MultiframeData = (frame.FrameUserData[frame.FrameUserData.Count() - 1] == (0x1F)) ? true : false;
			}

			int iterator = 12;

			/*
			 * Variable Data Parser
			 */
			VariableDataParsingPhase phase = VariableDataParsingPhase.GetDif;

			MBusApplicationFrameUserVariableDataWithHeaderDataBlock dataBlock = null;

			// If the bytes run out partway through a block, the loop ends and that incomplete
			// block is not added, while the blocks already finished are still returned.
			while (iterator < frame.FrameUserData.Count())
			{
				switch (phase)
				{
					case VariableDataParsingPhase.GetDif:
						dataBlock = new MBusApplicationFrameUserVariableDataWithHeaderDataBlock();
						dataBlock.Dif = frame.FrameUserData[iterator];
						iterator++;
						if (dataBlock.DifExtension)
						{
							phase = VariableDataParsingPhase.GetDife;
						}
						else
						{
							phase = VariableDataParsingPhase.GetVif;
						}
						break;
					// Extension bytes continue while bit 7 is set: a single DIFE 0x01 is stored at
					// index 0, its clear bit 7 moves on to the VIF, and SizeDife becomes 1.
					case VariableDataParsingPhase.GetDife:
						dataBlock.Dife[dataBlock.SizeDife] = frame.FrameUserData[iterator];
						if ((dataBlock.Dife[dataBlock.SizeDife] & 0x80) == 0x00)
						{
							phase = VariableDataParsingPhase.GetVif;
						}
						dataBlock.SizeDife++;
						// A tenth extension byte makes the whole parse fail.
						if (dataBlock.SizeDife >= 10)
						{
							// Error.
							return (null);
						}
						iterator++;
						break;
					case VariableDataParsingPhase.GetVif:
						dataBlock.Vif = frame.FrameUserData[iterator];
						iterator++;
						if (dataBlock.VifExtension)
						{
							phase = VariableDataParsingPhase.GetVife;
						}
						else
						{
							phase = VariableDataParsingPhase.GetData;
						}
						break;
					case VariableDataParsingPhase.GetVife:
						dataBlock.Vife[dataBlock.SizeVife] = frame.FrameUserData[iterator];
						if ((dataBlock.Vife[dataBlock.SizeVife] & 0x80) == 0x00)
						{
							phase = VariableDataParsingPhase.GetData;
						}
						dataBlock.SizeVife++;
						if (dataBlock.SizeVife >= 10)
						{
							// Error.
							return (null);
						}
						iterator++;
						break;
					case VariableDataParsingPhase.GetData:
						try
						{
							// Variable-length data takes its size from the next byte, which is
							// consumed; other codings use a fixed size, and a coding without one
							// throws NotImplementedException, which becomes null.
							if (dataBlock.DifDataCoding == MBusApplicationFrameUserVariableDataWithHeaderDataBlock.DifDataCodings.VariableLength)
							{
								dataBlock.SizeData = (byte)frame.FrameUserData[iterator];
								iterator++;
							}
							else
							{
								dataBlock.SizeData = (byte)MBusApplicationFrameUserVariableDataWithHeaderDataBlock.GetDataSizeByDataCoding(dataBlock.DifDataCoding);
							}
						}
						catch (NotImplementedException)
						{
							return (null);
						}
						// This checks both the remaining frame and the block's buffer: with 20
						// bytes and iterator at 15, a size of 6 exceeds the 5 bytes left and
						// fails.
						if ((dataBlock.SizeData > frame.FrameUserData.Count() - iterator) ||
							(dataBlock.SizeData > dataBlock.Data.Count()))
						{
							// Error.
							return (null);
						}
						for (byte i = 0; i < dataBlock.SizeData; i++)
						{
							dataBlock.Data[i] = frame.FrameUserData[iterator];

							iterator++;
						}
						// DataBlocks stays null when no block completes.
						if (applicationFrame.DataBlocks == null)
						{
							applicationFrame.DataBlocks = new List<MBusApplicationFrameUserVariableDataWithHeaderDataBlock>();
						}
						applicationFrame.DataBlocks.Add(dataBlock);
						phase = VariableDataParsingPhase.GetDif;
						break;
				}
			}

			return(applicationFrame);
		}

		public byte AccessNumber
		{
			get;
			set;
		}

		public byte Status
		{
			get;
			set;
		}

		public UInt16 Signature
		{
			get;
			set;
		}

		public bool MultiframeData
		{
			get;
			set;
		}

		public List<MBusApplicationFrameUserVariableDataWithHeaderDataBlock> DataBlocks
		{
			get { return _dataBlocks; }
			set { _dataBlocks = value; }
		}
	}
}
