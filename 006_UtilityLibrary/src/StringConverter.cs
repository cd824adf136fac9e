/*
 * Static, stateless converters between text, hexadecimal strings and byte arrays. Ascii2Hex writes
 * two lowercase hex digits per character, and Hex2ByteArray reads such pairs back into bytes.
 * ByteArray2Hex turns a slice of bytes back into characters.
 */
using System;

namespace NorveTia.UtilityLibrary
{
    public class StringConverter
    {
        public static string Ascii2Hex(string stringAscii)
        {
            string stringHex = string.Empty;

            foreach (char singleChar in stringAscii)
            {
                int intAscii = singleChar;
                // The character code goes through a decimal string and back to an unsigned int
                // before "x2" formatting; for example 'A' (65) gives "41".
                string stringHexTemp = string.Format("{0:x2}", Convert.ToUInt32(intAscii.ToString()));
                // Only the last two digits are kept, so a code above 0xFF loses its high digits:
                // 0x263A gives "3a".
                stringHex += stringHexTemp.Substring(stringHexTemp.Length - 2);
            }
            return stringHex;
        }

        public static byte[] Hex2ByteArray(string stringHex)
        {
            // An odd-length input makes the last Substring(i, 2) throw. For example, "4142" gives
            // {0x41, 0x42}, and both upper- and lowercase digits parse.
            byte[] bytesHex = new byte[stringHex.Length / 2];

            for (int i = 0; i < stringHex.Length; i += 2)
            {
                bytesHex[i / 2] = Convert.ToByte(stringHex.Substring(i, 2), 16);
            }
            return bytesHex;
        }

        public static string ByteArray2Hex(byte[] streamHex, int offset, int lengthHex)
        {
            string stringAscii = string.Empty;
            for (int i = offset; i < offset + lengthHex; i++)
            {
                // Each byte becomes the character with that code, so 0x41 gives 'A'. The bytes
                // read are offset through offset + lengthHex - 1.
                stringAscii += Convert.ToChar(streamHex[i]);
            }
            return stringAscii;
        }

        public static byte Hex2Byte(string stringHex)
        {
            // Only the first two characters are parsed and the rest are ignored; a shorter string
            // throws.
            byte bytesHex = Convert.ToByte(stringHex.Substring(0, 2), 16);
            return bytesHex;
        }   

        public static string HexDigit2String(byte hexValue)
        {
            switch (hexValue)
            {
                case 0x0:
                    return "0";
                case 0x1:
                    return "1";
                case 0x2:
                    return "2";
                case 0x3:
                    return "3";
                case 0x4:
                    return "4";
                case 0x5:
                    return "5";
                case 0x6:
                    return "6";
                case 0x7:
                    return "7";
                case 0x8:
                    return "8";
                case 0x9:
                    return "9";
                case 0xA:
                    return "A";
                case 0xB:
                    return "B";
                case 0xC:
                    return "C";
                case 0xD:
                    return "D";
                case 0xE:
                    return "E";
                case 0xF:
                    return "F";
                // Values 0x0 through 0xF map to one uppercase digit; anything else returns null.
                default:
                    return null;
            }
        }
    }
}
