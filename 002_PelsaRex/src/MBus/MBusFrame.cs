/*
 * Parses, builds and serializes M-Bus link-layer frames of three kinds: single-character, short
 * and long. Parse walks a received byte buffer with a state machine, one phase per field. It
 * returns the frames whose delimiters and checksum check out, and reports how many leading bytes
 * the caller may discard. FormatMBusFrame builds master-to-slave request frames from a function
 * code, a CI code, addresses and user data, and Serialize turns a frame back into a string holding
 * one char per byte. The direction, function code and FCB/FCV flags are not stored separately:
 * they are bits of the single control byte, so setting one property changes what the others read.
 */
using System;
using System.Collections.Generic;

namespace NorveTia.PelsaRex.MBus
{
    /// <summary>
    /// One frame's fields; parsed frames get their values from Parse, outgoing ones from
    /// FormatMBusFrame or the property setters.
    /// </summary>
    public class MBusFrame
    {
        /// <summary>
        /// Selects which serializer Serialize uses; because SingleCharacter is the first member, a
        /// new frame is single-character until FrameType is assigned.
        /// </summary>
        public enum MBusFrameType
        {
            SingleCharacter,
            ShortFrame,
            LongFrame
        };

        /// <summary>
        /// Not stored on its own: it maps to bit 0x40 of the control byte, set for Master2Slave and
        /// clear for Slave2Master.
        /// </summary>
        public enum MBusFrameDirection
        {
            Master2Slave,
            Slave2Master
        };

        /// <summary>
        /// Values are matched against the low four bits of the control byte. Only the first four
        /// can be written through FrameFunctionCode; SendDataToMaster can only be read back from a
        /// received control byte.
        /// </summary>
        public enum MBusControlFieldFunctionCode
        {
           SlaveInitialization = 0x00,
           SendDataToSlave = 0x03,
           RequestClass2DataToSlave = 0x0B,
           RequestClass1DataToSlave = 0x0A,
           SendDataToMaster = 0x08,
        };

        /// <summary>
        /// Matched against the whole CI byte; any value not listed makes
        /// FrameInformationFunctionCode throw, while FrameControlInformation still returns the raw
        /// byte.
        /// </summary>
        public enum MBusControlInformationFieldFunctionCode
        {
            NoValue = 0x00,
            ApplicationReset = 0x50,
            DataSend = 0x51,
            SelectionSlaves = 0x52,
            Synchronize = 0x5C,
            SetBaudrate300 = 0xB8,
            SetBaudrate600 = 0xB9,
            SetBaudrate1200 = 0xBA,
            SetBaudrate2400 = 0xBB,
            SetBaudrate4800 = 0xBC,
            SetBaudrate9600 = 0xBD,
            SetBaudrate19200 = 0xBE,
            SetBaudrate38400 = 0xBF,
            ApplicationErrors = 0x70,
            Alarms = 0x71,
            VariableDataWithHeader = 0x72,
            VariableResponseWithoutHeader = 0x78,
            VariableResponseWithHeader = 0x7A,
        };

        /// <summary>
        /// Delimiter bytes for the three frame layouts; Parse compares against the same literal
        /// values.
        /// </summary>
        const byte _delimiterMBusSingleCharacterFrame = 0xE5;

        const byte _delimiterMBusShortFrameBegin = 0x10;
        const byte _delimiterMBusShortFrameEnd = 0x16;

        /// <summary>
        /// The long-frame start and body-start delimiters are the same byte, and Parse checks for
        /// it at both positions.
        /// </summary>
        const byte _delimiterMBusLongFrameBegin = 0x68;
        const byte _delimiterMBusLongFrameBodyBegin = 0x68;
        const byte _delimiterMBusLongFrameEnd = 0x16;

        MBusFrameType _frameType;
        /// <summary>
        /// Packed control byte: low nibble is the function code, 0x10 is FCV/DFC, 0x20 is FCB/ACD
        /// and 0x40 is the direction bit.
        /// </summary>
        byte _fieldControl = 0;
        byte _fieldPrimaryAddress = 0;
        /// <summary>
        /// Stays null unless Parse finds at least eight user-data bytes or a caller assigns it.
        /// </summary>
        MBusSecondaryAddress _fieldSecondaryAddress = null;
        byte _fieldControlInformation = 0;
        /// <summary>
        /// Counts the C, A and CI bytes plus the user data, excluding delimiters and checksum, so a
        /// long frame has at least 3; FormatMBusFrame leaves it 0 for short frames.
        /// </summary>
        byte _fieldLength = 0;
        /// <summary>
        /// Null when the frame carries no user data, which is the case for short frames and long
        /// frames of length 3.
        /// </summary>
        byte[] _fieldUserData = null;
        byte _frameChecksum = 0;
        bool _frameMultiframed = false;

        /// <summary>
        /// Used only for debug tracing of each parsing step.
        /// </summary>
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MBusFrame));

        public MBusFrame()
        {
        }

        /// <summary>
        /// One phase per field position; the short-frame and long-frame phases form two separate
        /// chains that both return to LookForFrameStartDelimiter.
        /// </summary>
        private enum MBusFrameParsingPhase
        {
            LookForFrameStartDelimiter,
            LookForShortFrameCField,
            LookForShortFrameAField,
            LookForShortFrameChecksum,
            LookForShortFrameEndDelimiter,
            LookForLongFrameLength,
            LookForLongFrameRepeatedLength,
            LookForLongFrameBodyStartDelimiter,
            LookForLongFrameCField,
            LookForLongFrameAField,
            LookForLongFrameCIField,
            LookForLongFrameUserData,
            LookForLongFrameChecksum,
            LookForLongFrameEndDelimiter
        };

        /// <summary>
        /// Scans bytesToParse from the start and collects each complete, checksum-valid frame in
        /// order of arrival. numberParsedBytes is the index just past the last frame that was
        /// accepted or rejected, so the caller can drop that prefix and keep a trailing partial
        /// frame for the next call. Bytes after an incomplete frame are not consumed.
        /// </summary>
        public static List<MBusFrame> Parse(byte[] bytesToParse, out int numberParsedBytes) 
		{
            // Stays null, not empty, when no frame is completed, so callers must test for null.
            List<MBusFrame> parsedFrames = null;
            // Zero means nothing may be discarded, for example when the buffer holds only the
            // first half of a long frame.
            numberParsedBytes = 0;

            bool abortLoop = false;
            MBusFrameParsingPhase parsingPhase = MBusFrameParsingPhase.LookForFrameStartDelimiter;
            MBusFrame currentMBusFrame = null;
            // frameDelimiterOffset remembers where the current frame's start delimiter sits, so
            // both checksum ranges can be found relative to it.
            int index = 0, frameDelimiterOffset = 0;

            // The loop ends at the buffer's end, or early when the long-frame user data is not
            // fully present yet.
            while (index < bytesToParse.Length && !abortLoop)
            {
                switch (parsingPhase)
                {
                    case MBusFrameParsingPhase.LookForFrameStartDelimiter:
                        // Bytes other than the three start values are skipped here, but
                        // numberParsedBytes is not advanced for them, so leading noise stays in
                        // the caller's prefix until a later frame ends.
                        switch (bytesToParse[index])
                        {
                            case 0x10:
                                _logger.DebugFormat("Found short frame delimiter");
                                frameDelimiterOffset = index; // Offset to compute checksum
                                currentMBusFrame = new MBusFrame();
                                // Provisional only: the received C field overwrites the whole
                                // control byte, and the direction is read back from its bit 0x40.
                                currentMBusFrame.FrameDirection = MBusFrameDirection.Slave2Master;
                                currentMBusFrame.FrameType = MBusFrameType.ShortFrame;
                                parsingPhase = MBusFrameParsingPhase.LookForShortFrameCField;
                                break;
                            case 0x68:
                                _logger.DebugFormat("Found long frame delimiter");
                                frameDelimiterOffset = index; // Offset to compute checksum
                                currentMBusFrame = new MBusFrame();
                                currentMBusFrame.FrameDirection = MBusFrameDirection.Slave2Master;
                                currentMBusFrame.FrameType = MBusFrameType.LongFrame;
                                parsingPhase = MBusFrameParsingPhase.LookForLongFrameLength;
                                break;
                            case 0xE5:
                                _logger.DebugFormat("Found single char frame delimiter");
                                currentMBusFrame = new MBusFrame();
                                currentMBusFrame.FrameDirection = MBusFrameDirection.Slave2Master;
                                currentMBusFrame.FrameType = MBusFrameType.SingleCharacter;
                                // A single 0xE5 is a complete frame, so it is accepted at once
                                // with no checksum.
                                numberParsedBytes = index + 1;
                                if (parsedFrames == null)
                                {
                                    parsedFrames = new List<MBusFrame>();
                                }
                                parsedFrames.Add(currentMBusFrame);
                                break;
                            default:
                                break;
                        }
                        index++;
                        break;
                    case MBusFrameParsingPhase.LookForShortFrameCField:
                        // Assigning the raw byte replaces every packed bit, including the
                        // direction set at the start delimiter.
                        currentMBusFrame.FrameControl = bytesToParse[index];
                        parsingPhase = MBusFrameParsingPhase.LookForShortFrameAField;
                        index++;
                        break;

                    case MBusFrameParsingPhase.LookForShortFrameAField:
                        currentMBusFrame.FramePrimaryAddress = bytesToParse[index];
                        parsingPhase = MBusFrameParsingPhase.LookForShortFrameChecksum;
                        index++;
                        break;

                    case MBusFrameParsingPhase.LookForShortFrameChecksum:
                        currentMBusFrame.FrameChecksum = bytesToParse[index];
                        parsingPhase = MBusFrameParsingPhase.LookForShortFrameEndDelimiter;
                        index++;
                        break;

                    // On a wrong end byte the frame is dropped, and index is not advanced, so the
                    // same byte is examined again as a possible start delimiter.
                    case MBusFrameParsingPhase.LookForShortFrameEndDelimiter:
                        if (bytesToParse[index] != 0x16)
                        {
                            numberParsedBytes = index + 1;
                            parsingPhase = MBusFrameParsingPhase.LookForFrameStartDelimiter;
                        }
                        else
                        {
                            // At this point index equals frameDelimiterOffset + 4, so the length
                            // is 2 and the sum covers C and A only; with C = 0x5B and A = 0x01 the
                            // expected checksum is 0x5C.
                            byte checksum = ComputeChecksum(bytesToParse, frameDelimiterOffset + 1, index - frameDelimiterOffset - 2);
                            // A checksum mismatch discards the frame but still marks its bytes as
                            // consumed.
                            if (checksum != currentMBusFrame.FrameChecksum)
                            {
                                numberParsedBytes = index + 1;
                                parsingPhase = MBusFrameParsingPhase.LookForFrameStartDelimiter;
                            }
                            else
                            {
                                if (parsedFrames == null)
                                {
                                    parsedFrames = new List<MBusFrame>();
                                }
                                parsedFrames.Add(currentMBusFrame);
                                numberParsedBytes = index + 1;
                                parsingPhase = MBusFrameParsingPhase.LookForFrameStartDelimiter;
                            }
                            // Advances past the 0x16 whether the frame was kept or discarded.
                            index++;
                        }
                        break;

                    case MBusFrameParsingPhase.LookForLongFrameLength:
                        // The length byte counts C, A, CI and user data, not the header, checksum
                        // or end byte.
                        currentMBusFrame.FrameLength = (byte)bytesToParse[index];
                        // A length below 3 cannot hold C, A and CI, so the frame is abandoned and
                        // the length byte is counted as consumed.
                        if (currentMBusFrame.FrameLength < 0x03)
                        {
                            numberParsedBytes = index + 1;
                            parsingPhase = MBusFrameParsingPhase.LookForFrameStartDelimiter;
                        }
                        else
                        {
                            _logger.DebugFormat("Found long frame length");
                            parsingPhase = MBusFrameParsingPhase.LookForLongFrameRepeatedLength;
                        }
                        index++;
                        break;

                    case MBusFrameParsingPhase.LookForLongFrameRepeatedLength:
                        // The length must be sent twice; a mismatch abandons the frame, and unlike
                        // the end-delimiter phases index still moves past the offending byte.
                        if (currentMBusFrame.FrameLength != (byte)bytesToParse[index])
                        {
                            numberParsedBytes = index + 1;
                            parsingPhase = MBusFrameParsingPhase.LookForFrameStartDelimiter;
                        }
                        else
                        {
                            _logger.DebugFormat("Found long frame repeated length");
                            parsingPhase = MBusFrameParsingPhase.LookForLongFrameBodyStartDelimiter;
                        }
                        index++;
                        break;

                    case MBusFrameParsingPhase.LookForLongFrameBodyStartDelimiter:
                        // The fourth header byte must again be 0x68, otherwise the frame is
                        // abandoned.
                        if (bytesToParse[index] != 0x68)
                        {
                            numberParsedBytes = index + 1;
                            parsingPhase = MBusFrameParsingPhase.LookForFrameStartDelimiter;
                        }
                        else
                        {
                            _logger.DebugFormat("Found long frame body delimiter");
                            parsingPhase = MBusFrameParsingPhase.LookForLongFrameCField;
                        }
                        index++;
                        break;

                    case MBusFrameParsingPhase.LookForLongFrameCField:
                        currentMBusFrame.FrameControl = bytesToParse[index];
                        parsingPhase = MBusFrameParsingPhase.LookForLongFrameAField;
                        index++;
                        _logger.DebugFormat("Found long frame CField {0}", currentMBusFrame.FrameControl.ToString("X2"));
                        break;

                    case MBusFrameParsingPhase.LookForLongFrameAField:
                        currentMBusFrame.FramePrimaryAddress = bytesToParse[index];
                        parsingPhase = MBusFrameParsingPhase.LookForLongFrameCIField;
                        index++;
                        _logger.DebugFormat("Found long frame AField {0}", currentMBusFrame.FramePrimaryAddress.ToString("X2"));
                        break;

                    case MBusFrameParsingPhase.LookForLongFrameCIField:
                        currentMBusFrame.FrameControlInformation = bytesToParse[index];
                        // A length of exactly 3 means no user data, so parsing moves straight to
                        // the checksum and FrameUserData stays null.
                        if (currentMBusFrame.FrameLength == 0x03)
                        {
                            parsingPhase = MBusFrameParsingPhase.LookForLongFrameChecksum;
                        }
                        else
                        {
                            parsingPhase = MBusFrameParsingPhase.LookForLongFrameUserData;
                        }
                        index++;
                        _logger.DebugFormat("Found long frame CIField {0}", currentMBusFrame.FrameControlInformation.ToString("X2"));
                        break;

                    case MBusFrameParsingPhase.LookForLongFrameUserData:
                        // If fewer than length − 3 bytes remain, parsing stops without consuming
                        // anything of this frame. For example, length 0x1F needs 28 data bytes
                        // from here, and numberParsedBytes still points before the frame's start
                        // so the caller keeps it.
                        if ((bytesToParse.Length - index) < (currentMBusFrame.FrameLength - 0x03))
                        {
                            abortLoop = true;
                            break;
                        }
                        // The user data is copied out in one step and index jumps over it, instead
                        // of reading it byte by byte.
                        currentMBusFrame.FrameUserData = new byte[currentMBusFrame.FrameLength - 0x03];
                        Buffer.BlockCopy(bytesToParse, index, currentMBusFrame.FrameUserData, 0, (currentMBusFrame.FrameLength - 0x03));
                        parsingPhase = MBusFrameParsingPhase.LookForLongFrameChecksum;
                        index += (currentMBusFrame.FrameLength - 0x03);
                        _logger.DebugFormat("Found long frame user data ");
                        break;

                    case MBusFrameParsingPhase.LookForLongFrameChecksum:
                        // Stored for comparison once the end delimiter confirms the frame's
                        // boundary.
                        currentMBusFrame.FrameChecksum = bytesToParse[index];
                        parsingPhase = MBusFrameParsingPhase.LookForLongFrameEndDelimiter;
                        index++;
                        _logger.DebugFormat("Found long frame checksum {0}", currentMBusFrame.FrameChecksum.ToString("X2"));
                        break;

                    case MBusFrameParsingPhase.LookForLongFrameEndDelimiter:
                        // As with short frames, a wrong end byte is not consumed and is retried as
                        // a start delimiter.
                        if (bytesToParse[index] != 0x16)
                        {
                            numberParsedBytes = index + 1;
                            parsingPhase = MBusFrameParsingPhase.LookForFrameStartDelimiter;
                        }
                        else
                        {
                            _logger.DebugFormat("Found long frame end delimiter");
                            // The sum starts at the C field, four bytes after the start delimiter,
                            // and runs over FrameLength bytes: C, A, CI and data. With length 3, C
                            // = 0x08, A = 0x05 and CI = 0x72, the expected checksum is 0x7F.
                            byte checksum = ComputeChecksum(bytesToParse, frameDelimiterOffset + 4, currentMBusFrame.FrameLength);
                            _logger.DebugFormat("Long frame checksum validation {0}{1}", checksum.ToString("X2"), currentMBusFrame.FrameChecksum.ToString("X2"));
                            if (checksum != currentMBusFrame.FrameChecksum)
                            {
                                numberParsedBytes = index + 1;
                                parsingPhase = MBusFrameParsingPhase.LookForFrameStartDelimiter;
                            }
                            else
                            {

                                // A length of 11 or more means at least 8 user-data bytes, and the
                                // first 8 are taken as the secondary address; the user data itself
                                // is left intact.
                                if (currentMBusFrame.FrameLength >= 11 && currentMBusFrame.FrameUserData != null)
                                {
                                    // Save user data up to 8bytes
                                    byte[] secondaryAddress = new byte[8];
                                    Buffer.BlockCopy(currentMBusFrame.FrameUserData, 0, secondaryAddress, 0, 8);
                                    currentMBusFrame._fieldSecondaryAddress = new MBusSecondaryAddress(secondaryAddress);

                                }

                                if (parsedFrames == null)
                                {
                                    parsedFrames = new List<MBusFrame>();
                                }
                                parsedFrames.Add(currentMBusFrame);
                                // Marks everything up to and including the end delimiter as
                                // consumed.
                                numberParsedBytes = index + 1;
                                parsingPhase = MBusFrameParsingPhase.LookForFrameStartDelimiter;

                            }
                            index++;

                        }
                        break;

                    default:
                        break;
                }
            }

            // Returns null when nothing valid was completed, otherwise the frames in buffer order.
            return (parsedFrames);
        }

        /// <summary>
        /// Dispatches on FrameType; the result carries one char per frame byte rather than readable
        /// text.
        /// </summary>
        public string Serialize()
        {
            switch (FrameType)
            {
                case MBusFrameType.SingleCharacter:
                    return (SerializeSingleCharacterMBusFrame());
                case MBusFrameType.ShortFrame:
                    return (SerializeShortMBusFrame());
                case MBusFrameType.LongFrame:
                    return (SerializeLongMBusFrame());
                default:
                    // Reached only when FrameType holds a value cast from an integer outside the
                    // enum.
                    throw new InvalidOperationException("Missed frame type");
            }
        }

        /// <summary>
        /// Convenience overload for int addresses; the cast keeps the low 8 bits in the default
        /// unchecked context, so 256 becomes 0.
        /// </summary>
        public static MBusFrame FormatMBusFrame(int addressPrimary, MBusSecondaryAddress addressSecondary, MBusControlFieldFunctionCode codeFunction, MBusControlInformationFieldFunctionCode codeFunctionInformation, bool? fieldFCB, byte[] arrayFieldUserData)
        {
            return FormatMBusFrame((byte)addressPrimary, addressSecondary, codeFunction, codeFunctionInformation, fieldFCB, arrayFieldUserData);
        }

        /// <summary>
        /// Builds a master-to-slave frame. The function code picks short or long layout, the FCB
        /// argument sets both FCB and FCV, and for long frames the secondary address and user data
        /// are packed into FrameUserData. The secondary address and user data are ignored for short
        /// frames.
        /// </summary>
        public static MBusFrame FormatMBusFrame(byte addressPrimary, MBusSecondaryAddress addressSecondary, MBusControlFieldFunctionCode codeFunction, MBusControlInformationFieldFunctionCode codeFunctionInformation, bool? fieldFCB = null, byte[] arrayFieldUserData = null)
        {
            MBusFrame newFrame = new MBusFrame();

            // SendDataToMaster matches no case, so FrameType keeps its default, and assigning it
            // to FrameFunctionCode below throws ArgumentException.
            switch (codeFunction)
            {
                case MBusControlFieldFunctionCode.RequestClass1DataToSlave:
                    newFrame.FrameType = MBusFrameType.ShortFrame;
                    break;

                case MBusControlFieldFunctionCode.RequestClass2DataToSlave:
                    newFrame.FrameType = MBusFrameType.ShortFrame;
                    break;

                case MBusControlFieldFunctionCode.SendDataToSlave:
                    newFrame.FrameType = MBusFrameType.LongFrame;
                    break;

                case MBusControlFieldFunctionCode.SlaveInitialization:
                    newFrame.FrameType = MBusFrameType.ShortFrame;
                    break;
            }

            // The direction bit is set first; the function-code setter then replaces only the low
            // nibble, so bit 0x40 survives.
            newFrame.FrameDirection = MBusFrameDirection.Master2Slave;
            newFrame.FramePrimaryAddress = addressPrimary;
            newFrame.FrameFunctionCode = codeFunction;
            newFrame.FrameInformationFunctionCode = codeFunctionInformation;
            // FCV is set whenever an FCB value is given. For RequestClass2DataToSlave the control
            // byte becomes 0x7B for true, 0x5B for false and 0x4B for null.
            newFrame.FrameFCB = fieldFCB.HasValue ? fieldFCB.Value : false; 
            newFrame.FrameFCV = fieldFCB.HasValue ? true : false; ;
            // Short frames keep length 0 and no user data; only the long branch below sets them.
            newFrame.FrameLength = 0;
            newFrame.FrameUserData = null;

            if (newFrame.FrameType == MBusFrameType.LongFrame)
            {
                // Long frames start at 3 for the C, A and CI bytes.
                newFrame.FrameLength += 3; // CField + AField + CIField
                if (addressSecondary != null)
                {
                    if (codeFunctionInformation == MBusControlInformationFieldFunctionCode.SelectionSlaves)
                    {
                        // The eight address bytes are counted only for SelectionSlaves; with any
                        // other CI code the secondary address affects just the primary address
                        // byte.
                        newFrame.FrameLength += 8; // Secondary address size
                    }
                }
                if (arrayFieldUserData != null)
                {
                    // The length is a byte, so 3, plus 8, plus the data length must stay within
                    // 255.
                    newFrame.FrameLength += (byte)arrayFieldUserData.Length;
                }

                // User data exists only when something beyond C, A and CI was counted.
                if (newFrame.FrameLength > 3)
                {
                    newFrame.FrameUserData = new byte[newFrame.FrameLength - 3];
                    if (addressSecondary != null)
                    {
                        // Whenever a secondary address is given, the caller's primary address is
                        // replaced by the select-by-secondary-address value.
                        newFrame.FramePrimaryAddress = (byte)MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress;
                        if (codeFunctionInformation == MBusControlInformationFieldFunctionCode.SelectionSlaves)
                        {
                            // Eight bytes are copied from the address's array form into the start
                            // of the user data.
                            Buffer.BlockCopy(addressSecondary.ConvertToArray(), 0, newFrame.FrameUserData, 0, 8);
                        }
                    }
                    if (arrayFieldUserData != null)
                    {
                        // With a selection address present, the caller's data follows it at offset
                        // 8. For example, 4 data bytes give length 15 with the address in bytes
                        // 0–7 and the data in 8–11.
                        if (addressSecondary != null && codeFunctionInformation == MBusControlInformationFieldFunctionCode.SelectionSlaves)
                        {
                            Buffer.BlockCopy(arrayFieldUserData, 0, newFrame.FrameUserData, 8, arrayFieldUserData.Length);
                        }
                        else
                        {
                            // Without a selection address, the data starts at offset 0 and fills
                            // the whole user-data area.
                            Buffer.BlockCopy(arrayFieldUserData, 0, newFrame.FrameUserData, 0, arrayFieldUserData.Length);
                        }
                    }
                }
                else
                {
                    // Even a long frame with no user data gets the select-by-secondary-address
                    // primary address when a secondary address is passed.
                    if (addressSecondary != null)
                    {
                        newFrame.FramePrimaryAddress = (byte)MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress;
                    }
                }
            }

            return (newFrame);
        }

        /// <summary>
        /// A lone 0xE5, with no address, control byte or checksum.
        /// </summary>
        string SerializeSingleCharacterMBusFrame()
        {
            return (Convert.ToChar(DelimiterMBusSingleCharacterFrame).ToString());
        }

        /// <summary>
        /// Five bytes: start, C, A, checksum and end.
        /// </summary>
        string SerializeShortMBusFrame()
        {
            byte[] arraySerializedFrame = new byte[5];

            arraySerializedFrame[0] = DelimiterMBusShortFrameBegin;
            arraySerializedFrame[1] = FrameControl;
            arraySerializedFrame[2] = FramePrimaryAddress;
            // The checksum covers indices 1–2, the C and A bytes only.
            arraySerializedFrame[3] = ComputeChecksum(arraySerializedFrame, 1, 2);
            arraySerializedFrame[4] = DelimiterMBusShortFrameEnd;

            string serializedFrame = string.Empty;
            for (int iLoop = 0; iLoop < arraySerializedFrame.Length; iLoop++)
            {
                // Each byte value 0–255 becomes one char with that code, so the string length
                // equals the frame's byte count.
                serializedFrame += Char.ConvertFromUtf32(arraySerializedFrame[iLoop]);
            }

            return (serializedFrame);
        }

        /// <summary>
        /// Lays out start, length twice, body start, C, A, CI, user data, checksum and end; it
        /// expects FrameLength of at least 3.
        /// </summary>
        string SerializeLongMBusFrame()
        {
            // Four header bytes, FrameLength body bytes, then checksum and end byte; length 3
            // gives 9 bytes.
            byte[] arraySerializedFrame = new byte[6 + FrameLength];

            arraySerializedFrame[0] = DelimiterMBusLongFrameBegin;
            arraySerializedFrame[1] = FrameLength;
            arraySerializedFrame[2] = FrameLength;
            arraySerializedFrame[3] = DelimiterMBusLongFrameBodyBegin;
            arraySerializedFrame[4] = FrameControl;
            arraySerializedFrame[5] = FramePrimaryAddress;
            arraySerializedFrame[6] = FrameControlInformation;
            // If FrameUserData is null while FrameLength exceeds 3, the data area stays
            // zero-filled but is still counted in the checksum.
            if (FrameUserData != null && FrameLength > 3)
            {
                Buffer.BlockCopy(FrameUserData, 0, arraySerializedFrame, 7, (FrameLength - 3));
            }
            // The checksum lands at index 4 + FrameLength, right after the body, and sums the body
            // from index 4; with length 3 it sits at index 7 and the end byte at 8.
            arraySerializedFrame[7 + (FrameLength - 3)] = ComputeChecksum(arraySerializedFrame, 4, FrameLength);
            arraySerializedFrame[8 + (FrameLength - 3)] = DelimiterMBusLongFrameEnd;

            string serializedFrame = string.Empty;
            for (int iLoop = 0; iLoop < arraySerializedFrame.Length; iLoop++)
            {
                serializedFrame += Char.ConvertFromUtf32(arraySerializedFrame[iLoop]);
            }

            return (serializedFrame);
        }

        /// <summary>
        /// Arithmetic sum of the bytes in the range; Parse uses it to validate and the serializers
        /// to emit.
        /// </summary>
        private static byte ComputeChecksum(byte[] bytesToCompute, int offset, int length)
        {
            uint checksum = 0;

            for (int iLoop = 0; iLoop < length; iLoop++)
            {
                checksum += bytesToCompute[offset + iLoop];
            }

            // Only the low 8 bits are kept, so the result is the sum modulo 256; 0x7B + 0xFE =
            // 0x179 gives 0x79.
            return ((byte)(checksum));
        }

        public MBusFrameType FrameType
        {
            get { return (_frameType); }
            set { _frameType = value; }
        }

        /// <summary>
        /// Derived from bit 0x40 of the control byte, so assigning FrameControl also changes the
        /// direction.
        /// </summary>
        public MBusFrameDirection FrameDirection
        {
            get
            {
                if ((_fieldControl & 0x40) != 0x00)
                {
                    return (MBusFrameDirection.Master2Slave);
                }
                else
                {
                    return (MBusFrameDirection.Slave2Master);
                }
            }

            set
            {
                switch (value)
                {
                    case MBusFrameDirection.Master2Slave:
                        _fieldControl |= 0x40;
                        break;
                    case MBusFrameDirection.Slave2Master:
                        // 0xBF clears only bit 0x40 and leaves the function code and flags
                        // unchanged.
                        _fieldControl &= 0xBF;
                        break;
                    default:
                        break;
                }
            }
        }

        public MBusControlFieldFunctionCode FrameFunctionCode
        {
            get
            {
                // Only the low nibble is decoded, so a control byte of 0x7B reads as
                // RequestClass2DataToSlave and 0x08 as SendDataToMaster.
                switch (_fieldControl & 0x0F)
                {
                    case (byte)MBusControlFieldFunctionCode.SlaveInitialization:
                        return (MBusControlFieldFunctionCode.SlaveInitialization);
                    case (byte)MBusControlFieldFunctionCode.SendDataToSlave:
                        return (MBusControlFieldFunctionCode.SendDataToSlave);
                    case (byte)MBusControlFieldFunctionCode.RequestClass2DataToSlave:
                        return (MBusControlFieldFunctionCode.RequestClass2DataToSlave);
                    case (byte)MBusControlFieldFunctionCode.RequestClass1DataToSlave:
                        return (MBusControlFieldFunctionCode.RequestClass1DataToSlave);
                    case (byte)MBusControlFieldFunctionCode.SendDataToMaster:
                        return (MBusControlFieldFunctionCode.SendDataToMaster);
                    // A received control byte whose low nibble is none of the five codes, such as
                    // 0x01, makes this getter throw; the raw byte stays readable through
                    // FrameControl.
                    default:
                        throw new ArgumentException("Unexpected frame function code");
                }
            }
            set
            {
                switch (value)
                {
                    case MBusControlFieldFunctionCode.SlaveInitialization:
                    case MBusControlFieldFunctionCode.SendDataToSlave:
                    case MBusControlFieldFunctionCode.RequestClass1DataToSlave:
                    case MBusControlFieldFunctionCode.RequestClass2DataToSlave:
                        // Clearing the low nibble before the OR keeps the direction and flag bits
                        // while replacing the code.
                        _fieldControl &= 0xF0;
                        _fieldControl |= (byte)((byte)value & 0x0F);
                        break;
                    default:
                        throw new ArgumentException("Unexpected frame function code");
                }
            }
        }

        public MBusControlInformationFieldFunctionCode FrameInformationFunctionCode
        {

            get
            {
                // Exact match on the whole CI byte, so the raw byte must equal one of the enum
                // values.
                switch (_fieldControlInformation)
                {
                    case (byte)MBusControlInformationFieldFunctionCode.NoValue:
                        return (MBusControlInformationFieldFunctionCode.NoValue);
                    case (byte)MBusControlInformationFieldFunctionCode.ApplicationReset:
                        return (MBusControlInformationFieldFunctionCode.ApplicationReset);
                    case (byte)MBusControlInformationFieldFunctionCode.DataSend:
                        return (MBusControlInformationFieldFunctionCode.DataSend);
                    case (byte)MBusControlInformationFieldFunctionCode.SelectionSlaves:
                        return (MBusControlInformationFieldFunctionCode.SelectionSlaves);
                    case (byte)MBusControlInformationFieldFunctionCode.Synchronize:
                        return (MBusControlInformationFieldFunctionCode.Synchronize);
                    case (byte)MBusControlInformationFieldFunctionCode.SetBaudrate300:
                        return (MBusControlInformationFieldFunctionCode.SetBaudrate300);
                    case (byte)MBusControlInformationFieldFunctionCode.SetBaudrate600:
                        return (MBusControlInformationFieldFunctionCode.SetBaudrate600);
                    case (byte)MBusControlInformationFieldFunctionCode.SetBaudrate1200:
                        return (MBusControlInformationFieldFunctionCode.SetBaudrate1200);
                    case (byte)MBusControlInformationFieldFunctionCode.SetBaudrate2400:
                        return (MBusControlInformationFieldFunctionCode.SetBaudrate2400);
                    case (byte)MBusControlInformationFieldFunctionCode.SetBaudrate4800:
                        return (MBusControlInformationFieldFunctionCode.SetBaudrate4800);
                    case (byte)MBusControlInformationFieldFunctionCode.SetBaudrate9600:
                        return (MBusControlInformationFieldFunctionCode.SetBaudrate9600);
                    case (byte)MBusControlInformationFieldFunctionCode.SetBaudrate19200:
                        return (MBusControlInformationFieldFunctionCode.SetBaudrate19200);
                    case (byte)MBusControlInformationFieldFunctionCode.SetBaudrate38400:
                        return (MBusControlInformationFieldFunctionCode.SetBaudrate38400);
                    case (byte)MBusControlInformationFieldFunctionCode.ApplicationErrors:
                        return (MBusControlInformationFieldFunctionCode.ApplicationErrors);
                    case (byte)MBusControlInformationFieldFunctionCode.Alarms:
                        return (MBusControlInformationFieldFunctionCode.Alarms);
                    case (byte)MBusControlInformationFieldFunctionCode.VariableDataWithHeader:
                        return (MBusControlInformationFieldFunctionCode.VariableDataWithHeader);
                    case (byte)MBusControlInformationFieldFunctionCode.VariableResponseWithoutHeader:
                        return (MBusControlInformationFieldFunctionCode.VariableResponseWithoutHeader);
                    case (byte)MBusControlInformationFieldFunctionCode.VariableResponseWithHeader:
                        return (MBusControlInformationFieldFunctionCode.VariableResponseWithHeader);
                    default:
                        throw new ArgumentException("Unexpected frame information function code");
                }

            }
            set
            {
                switch (value)
                {
                    case MBusControlInformationFieldFunctionCode.NoValue:
                    case MBusControlInformationFieldFunctionCode.ApplicationReset:
                    case MBusControlInformationFieldFunctionCode.DataSend:
                    case MBusControlInformationFieldFunctionCode.SelectionSlaves:
                    case MBusControlInformationFieldFunctionCode.Synchronize:
                    case MBusControlInformationFieldFunctionCode.SetBaudrate300:
                    case MBusControlInformationFieldFunctionCode.SetBaudrate600:
                    case MBusControlInformationFieldFunctionCode.SetBaudrate1200:
                    case MBusControlInformationFieldFunctionCode.SetBaudrate2400:
                    case MBusControlInformationFieldFunctionCode.SetBaudrate4800:
                    case MBusControlInformationFieldFunctionCode.SetBaudrate9600:
                    case MBusControlInformationFieldFunctionCode.SetBaudrate19200:
                    case MBusControlInformationFieldFunctionCode.SetBaudrate38400:
                    case MBusControlInformationFieldFunctionCode.ApplicationErrors:
                    case MBusControlInformationFieldFunctionCode.Alarms:
                    case MBusControlInformationFieldFunctionCode.VariableDataWithHeader:
                    case MBusControlInformationFieldFunctionCode.VariableResponseWithoutHeader:
                    case MBusControlInformationFieldFunctionCode.VariableResponseWithHeader:
                        // The enum value is stored directly as the CI byte.
                        _fieldControlInformation = (byte)value;
                        break;
                    default:
                        throw new ArgumentException("Unexpected frame information function code");
                }
            }
        }

        public byte FrameControl
        {
            get { return (_fieldControl); }
            set { _fieldControl = value; }
        }

        /// <summary>
        /// Bit 0x20 of the control byte, the same bit that FrameACD uses.
        /// </summary>
        public bool FrameFCB
        {
            get
            {
                return ((_fieldControl & 0x20) != 0 ? true : false);
            }
            set
            {
                if (value == true)
                {
                    _fieldControl |= 0x20;
                }
                else
                {
                    _fieldControl &= 0xDF;
                }
            }
        }

        /// <summary>
        /// Bit 0x10 of the control byte, the same bit that FrameDFC uses.
        /// </summary>
        public bool FrameFCV
        {
            get
            {
                return ((_fieldControl & 0x10) != 0 ? true : false);
            }
            set
            {
                if (value == true)
                {
                    _fieldControl |= 0x10;
                }
                else
                {
                    _fieldControl &= 0xEF;
                }
            }
        }

        /// <summary>
        /// Reads and writes bit 0x20, so it always equals FrameFCB; setting either one changes
        /// both.
        /// </summary>
        public bool FrameACD
        {
            get
            {
                return ((_fieldControl & 0x20) != 0 ? true : false);
            }
            set
            {
                if (value == true)
                {
                    _fieldControl |= 0x20;
                }
                else
                {
                    _fieldControl &= 0xDF;
                }
            }
        }

        /// <summary>
        /// Reads and writes bit 0x10, so it always equals FrameFCV; setting either one changes
        /// both.
        /// </summary>
        public bool FrameDFC
        {
            get
            {
                return ((_fieldControl & 0x10) != 0 ? true : false);
            }
            set
            {
                if (value == true)
                {
                    _fieldControl |= 0x10;
                }
                else
                {
                    _fieldControl &= 0xEF;
                }
            }
        }

        public byte FramePrimaryAddress
        {
            get { return (_fieldPrimaryAddress); }
            set { _fieldPrimaryAddress = value; }
        }

        /// <summary>
        /// Parse fills this in from the first eight user-data bytes; serialization does not read it
        /// back.
        /// </summary>
        public MBusSecondaryAddress FrameSecondaryAddress
        {
            get { return (_fieldSecondaryAddress); }
            set { _fieldSecondaryAddress = value; }
        }

        public byte FrameControlInformation
        {
            get { return (_fieldControlInformation); }
            set { _fieldControlInformation = value; }
        }

        /// <summary>
        /// Serialization trusts this value rather than FrameUserData's array length to size the
        /// frame.
        /// </summary>
        public byte FrameLength
        {
            get { return (_fieldLength); }
            set { _fieldLength = value; }
        }

        public byte[] FrameUserData
        {
            get { return (_fieldUserData); }
            set { _fieldUserData = value; }
        }

        public byte FrameChecksum
        {
            get { return (_frameChecksum); }
            set { _frameChecksum = value; }
        }

        public bool FrameMultiframed
        {
            get { return (_frameMultiframed); }
            set { _frameMultiframed = value; }
        }

        /// <summary>
        /// Expose the delimiter constants that the serializers write into outgoing frames.
        /// </summary>
        public byte DelimiterMBusSingleCharacterFrame { get { return (_delimiterMBusSingleCharacterFrame); } }
        public byte DelimiterMBusShortFrameBegin { get { return (_delimiterMBusShortFrameBegin); } }
        public byte DelimiterMBusShortFrameEnd { get { return (_delimiterMBusShortFrameEnd); } }
        public byte DelimiterMBusLongFrameBegin { get { return (_delimiterMBusLongFrameBegin); } }
        public byte DelimiterMBusLongFrameBodyBegin { get { return (_delimiterMBusLongFrameBodyBegin); } }
        public byte DelimiterMBusLongFrameEnd { get { return (_delimiterMBusLongFrameEnd); } }

    }
}
