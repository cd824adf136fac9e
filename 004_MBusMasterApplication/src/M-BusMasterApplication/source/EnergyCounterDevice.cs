/*
 * Describes one energy-counter slave: its nickname, primary and secondary addresses, addressing
 * mode, device type, enquiry delay as text, and its tree view item. The constructor gives every
 * new instance its own random Guid in Uas; the setter can replace it.
 */
using System;

namespace NorveTia.M_BusMasterApplication
{
    public class EnergyCounterDevice
    {
        public enum DeviceTypes
        {
            Unknown,
            Singlephase,
            Threephase,
            EC1M32A
        }

        public enum AddressModes
        {
            Primary,
            Secondary
        }

        public EnergyCounterDevice()
        {
            // Two devices built separately get different Uas values unless one is overwritten.
            this.Uas = Guid.NewGuid();
        }

        public string Nickname
        {
            get;set;
        }

        public Guid Uas
        {
            get; set;
        }

        /// <summary>
        /// Kept as text; the manual-add control stores "253" here when its field is left empty.
        /// </summary>
        public string PrimaryAddress
        {
            get; set; 
        }
        public string PrimaryAddressUserFriendly
        {
            get;set;
        }
        /// <summary>
        /// The manual-add control builds this from four left-padded parts of 8, 4, 2 and 2
        /// characters.
        /// </summary>
        public string SecondaryAddress
        {
            get; set; // 16 digits
        }
        public AddressModes AddressMode
        {
            get;set;
        }
        public DeviceTypes DeviceType
        {
            get; set;
        }
        public string DelayDeviceEnquiry
        {
            get; set;
        }

        public MBusSlaveFunctionsTreeViewItem TreeviewItemDevice
        {
            get;set;
        }

    }
}
