/*
 * Defines fixed byte values for M-Bus primary addressing: a 0–250 range plus special addresses
 * 253, 254 and 255.
 */
namespace NorveTia.PelsaRex.MBus
{
    public class MBusPrimaryAddress
    {
        public static byte PrimaryAddressLowBound { get { return 0; } }
        /// <summary>
        /// Inclusive bound; no constant here names 251 or 252.
        /// </summary>
        public static byte PrimaryAddressUpBound { get { return 250; } }
        public static byte PrimaryAddressSelectSecondaryAddress { get { return 253; } }
        public static byte PrimaryAddressDiagnostic { get { return 254; } }
        public static byte PrimaryAddressBroadcast { get { return 255; } }
    }
}
