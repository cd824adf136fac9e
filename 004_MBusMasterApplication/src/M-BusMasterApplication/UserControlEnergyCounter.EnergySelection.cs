/*
 * Answers, for the energy-counter user control, whether any checkbox in a named group is ticked,
 * and also implements the IUserControlCommand properties and a handler that keeps a list
 * unselected. Each predicate reads IsChecked, which is a nullable bool on WPF checkboxes, and
 * compares it with true, so false and null (indeterminate) both count as unticked. Each predicate
 * returns as soon as it finds one ticked box and returns false only after every box in its group
 * fails the test. The groups overlap: each kvarh box also belongs to one of the apparent/reactive
 * groups, so a single ticked box can make two predicates return true at once. The predicates only
 * read checkbox state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Interaction logic for UserControlEnergyCounter.xaml
    /// </summary>
    public partial class UserControlEnergyCounter : UserControl, IUserControlCommand
    {
        /// <summary>
        /// Scans all 54 kvarh checkboxes: 16 without a suffix, 16 with T1, 16 with T2, 4 with PAR
        /// and 2 with BIL. No kVAh box is read here, so ticking only kVAh boxes leaves the result
        /// false.
        /// </summary>
        private bool IsReactiveEnergySelected()
        {
            // The order of the checks does not change the result, because the result is a logical
            // OR. It only decides how many boxes are read before the first ticked one ends the
            // scan.
            if (chkboxHkvarh1L.IsChecked == true)
                return true;
            if (chkboxHkvarh2L.IsChecked == true)
                return true;
            if (chkboxHkvarh3L.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSL.IsChecked == true)
                return true;
            if (chkboxLkvarh1L.IsChecked == true)
                return true;
            if (chkboxLkvarh2L.IsChecked == true)
                return true;
            if (chkboxLkvarh3L.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSL.IsChecked == true)
                return true;
            if (chkboxHkvarh1C.IsChecked == true)
                return true;
            if (chkboxHkvarh2C.IsChecked == true)
                return true;
            if (chkboxHkvarh3C.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSC.IsChecked == true)
                return true;
            if (chkboxLkvarh1C.IsChecked == true)
                return true;
            if (chkboxLkvarh2C.IsChecked == true)
                return true;
            if (chkboxLkvarh3C.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSC.IsChecked == true)
                return true;
            // T1 block: the same 16 H/L, 1/2/3/SYS and L/C combinations as the block above, with
            // the T1 suffix. IsApparentReactiveTariff1EnergySelected checks these same boxes too.
            if (chkboxHkvarh1LT1.IsChecked == true)
                return true;
            if (chkboxHkvarh2LT1.IsChecked == true)
                return true;
            if (chkboxHkvarh3LT1.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSLT1.IsChecked == true)
                return true;
            if (chkboxLkvarh1LT1.IsChecked == true)
                return true;
            if (chkboxLkvarh2LT1.IsChecked == true)
                return true;
            if (chkboxLkvarh3LT1.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSLT1.IsChecked == true)
                return true;
            if (chkboxHkvarh1CT1.IsChecked == true)
                return true;
            if (chkboxHkvarh2CT1.IsChecked == true)
                return true;
            if (chkboxHkvarh3CT1.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSCT1.IsChecked == true)
                return true;
            if (chkboxLkvarh1CT1.IsChecked == true)
                return true;
            if (chkboxLkvarh2CT1.IsChecked == true)
                return true;
            if (chkboxLkvarh3CT1.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSCT1.IsChecked == true)
                return true;
            // T2 block, laid out like the T1 block. IsApparentReactiveTariff2EnergySelected checks
            // these same boxes too.
            if (chkboxHkvarh1LT2.IsChecked == true)
                return true;
            if (chkboxHkvarh2LT2.IsChecked == true)
                return true;
            if (chkboxHkvarh3LT2.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSLT2.IsChecked == true)
                return true;
            if (chkboxLkvarh1LT2.IsChecked == true)
                return true;
            if (chkboxLkvarh2LT2.IsChecked == true)
                return true;
            if (chkboxLkvarh3LT2.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSLT2.IsChecked == true)
                return true;
            if (chkboxHkvarh1CT2.IsChecked == true)
                return true;
            if (chkboxHkvarh2CT2.IsChecked == true)
                return true;
            if (chkboxHkvarh3CT2.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSCT2.IsChecked == true)
                return true;
            if (chkboxLkvarh1CT2.IsChecked == true)
                return true;
            if (chkboxLkvarh2CT2.IsChecked == true)
                return true;
            if (chkboxLkvarh3CT2.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSCT2.IsChecked == true)
                return true;
            // The PAR group exists only in SYS form, so it has four boxes here instead of sixteen.
            // The same four are also read by IsApparentReactivePartialEnergySelected.
            if (chkboxHkvarhSYSLPAR.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSLPAR.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSCPAR.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSCPAR.IsChecked == true)
                return true;
            // The BIL group has just two kvarh boxes, with no H/L prefix. The same two are also
            // read by IsApparentReactiveBalanceEnergySelected.
            if (chkboxkvarhSYSLBIL.IsChecked == true)
                return true;
            if (chkboxkvarhSYSCBIL.IsChecked == true)
                return true;
            
            // Reached only when none of the 54 boxes has IsChecked equal to true. A box left
            // indeterminate (null) therefore ends up here just like an unticked one.
            return false;
        }

        /// <summary>
        /// Covers the group without a tariff suffix. It checks the 16 kVAh boxes first, then the
        /// same 16 unsuffixed kvarh boxes that open IsReactiveEnergySelected. Example: if only
        /// chkboxHkvarh1L is ticked, the kVAh block finds nothing, the kvarh block returns true at
        /// its first check, and IsReactiveEnergySelected also returns true.
        /// </summary>
        private bool IsApparentReactiveTotalEnergySelected()
        {
            if (chkboxHkVAh1L.IsChecked == true)
                return true;
            if (chkboxHkVAh2L.IsChecked == true)
                return true;
            if (chkboxHkVAh3L.IsChecked == true)
                return true;
            if (chkboxHkVAhSYSL.IsChecked == true)
                return true;
            if (chkboxLkVAh1L.IsChecked == true)
                return true;
            if (chkboxLkVAh2L.IsChecked == true)
                return true;
            if (chkboxLkVAh3L.IsChecked == true)
                return true;
            if (chkboxLkVAhSYSL.IsChecked == true)
                return true;
            if (chkboxHkVAh1C.IsChecked == true)
                return true;
            if (chkboxHkVAh2C.IsChecked == true)
                return true;
            if (chkboxHkVAh3C.IsChecked == true)
                return true;
            if (chkboxHkVAhSYSC.IsChecked == true)
                return true;
            if (chkboxLkVAh1C.IsChecked == true)
                return true;
            if (chkboxLkVAh2C.IsChecked == true)
                return true;
            if (chkboxLkVAh3C.IsChecked == true)
                return true;
            if (chkboxLkVAhSYSC.IsChecked == true)
                return true;

            // Without this second block the method would report only kVAh selections. A user who
            // ticked just kvarh boxes would then get false here while IsReactiveEnergySelected
            // still returned true.
            if (chkboxHkvarh1L.IsChecked == true)
                return true;
            if (chkboxHkvarh2L.IsChecked == true)
                return true;
            if (chkboxHkvarh3L.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSL.IsChecked == true)
                return true;
            if (chkboxLkvarh1L.IsChecked == true)
                return true;
            if (chkboxLkvarh2L.IsChecked == true)
                return true;
            if (chkboxLkvarh3L.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSL.IsChecked == true)
                return true;
            if (chkboxHkvarh1C.IsChecked == true)
                return true;
            if (chkboxHkvarh2C.IsChecked == true)
                return true;
            if (chkboxHkvarh3C.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSC.IsChecked == true)
                return true;
            if (chkboxLkvarh1C.IsChecked == true)
                return true;
            if (chkboxLkvarh2C.IsChecked == true)
                return true;
            if (chkboxLkvarh3C.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSC.IsChecked == true)
                return true;

            // False only when all 32 boxes (16 kVAh and 16 kvarh, none with a suffix) are not
            // ticked. T1, T2, PAR and BIL boxes never affect this result.
            return false;
        }

        /// <summary>
        /// Same shape as the total check, but limited to boxes with the T1 suffix: 16 kVAh followed
        /// by 16 kvarh. Ticking a T2 or unsuffixed box does not make this return true.
        /// </summary>
        private bool IsApparentReactiveTariff1EnergySelected()
        {
            if (chkboxHkVAh1LT1.IsChecked == true)
                return true;
            if (chkboxHkVAh2LT1.IsChecked == true)
                return true;
            if (chkboxHkVAh3LT1.IsChecked == true)
                return true;
            if (chkboxHkVAhSYSLT1.IsChecked == true)
                return true;
            if (chkboxLkVAh1LT1.IsChecked == true)
                return true;
            if (chkboxLkVAh2LT1.IsChecked == true)
                return true;
            if (chkboxLkVAh3LT1.IsChecked == true)
                return true;
            if (chkboxLkVAhSYSLT1.IsChecked == true)
                return true;
            if (chkboxHkVAh1CT1.IsChecked == true)
                return true;
            if (chkboxHkVAh2CT1.IsChecked == true)
                return true;
            if (chkboxHkVAh3CT1.IsChecked == true)
                return true;
            if (chkboxHkVAhSYSCT1.IsChecked == true)
                return true;
            if (chkboxLkVAh1CT1.IsChecked == true)
                return true;
            if (chkboxLkVAh2CT1.IsChecked == true)
                return true;
            if (chkboxLkVAh3CT1.IsChecked == true)
                return true;
            if (chkboxLkVAhSYSCT1.IsChecked == true)
                return true;

            // These 16 kvarh T1 boxes are the same ones in the T1 block of
            // IsReactiveEnergySelected. Ticking one of them makes both methods return true.
            if (chkboxHkvarh1LT1.IsChecked == true)
                return true;
            if (chkboxHkvarh2LT1.IsChecked == true)
                return true;
            if (chkboxHkvarh3LT1.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSLT1.IsChecked == true)
                return true;
            if (chkboxLkvarh1LT1.IsChecked == true)
                return true;
            if (chkboxLkvarh2LT1.IsChecked == true)
                return true;
            if (chkboxLkvarh3LT1.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSLT1.IsChecked == true)
                return true;
            if (chkboxHkvarh1CT1.IsChecked == true)
                return true;
            if (chkboxHkvarh2CT1.IsChecked == true)
                return true;
            if (chkboxHkvarh3CT1.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSCT1.IsChecked == true)
                return true;
            if (chkboxLkvarh1CT1.IsChecked == true)
                return true;
            if (chkboxLkvarh2CT1.IsChecked == true)
                return true;
            if (chkboxLkvarh3CT1.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSCT1.IsChecked == true)
                return true;

            return false;
        }

        /// <summary>
        /// Tariff 2 counterpart of the T1 check, reading the 32 boxes with the T2 suffix in the
        /// same order: kVAh first, then kvarh.
        /// </summary>
        private bool IsApparentReactiveTariff2EnergySelected()
        {
            if (chkboxHkVAh1LT2.IsChecked == true)
                return true;
            if (chkboxHkVAh2LT2.IsChecked == true)
                return true;
            if (chkboxHkVAh3LT2.IsChecked == true)
                return true;
            if (chkboxHkVAhSYSLT2.IsChecked == true)
                return true;
            if (chkboxLkVAh1LT2.IsChecked == true)
                return true;
            if (chkboxLkVAh2LT2.IsChecked == true)
                return true;
            if (chkboxLkVAh3LT2.IsChecked == true)
                return true;
            if (chkboxLkVAhSYSLT2.IsChecked == true)
                return true;
            if (chkboxHkVAh1CT2.IsChecked == true)
                return true;
            if (chkboxHkVAh2CT2.IsChecked == true)
                return true;
            if (chkboxHkVAh3CT2.IsChecked == true)
                return true;
            if (chkboxHkVAhSYSCT2.IsChecked == true)
                return true;
            if (chkboxLkVAh1CT2.IsChecked == true)
                return true;
            if (chkboxLkVAh2CT2.IsChecked == true)
                return true;
            if (chkboxLkVAh3CT2.IsChecked == true)
                return true;
            if (chkboxLkVAhSYSCT2.IsChecked == true)
                return true;

            // The kvarh T2 boxes shared with IsReactiveEnergySelected. Adding a new T2 kvarh box
            // means adding it in both places to keep the two results consistent.
            if (chkboxHkvarh1LT2.IsChecked == true)
                return true;
            if (chkboxHkvarh2LT2.IsChecked == true)
                return true;
            if (chkboxHkvarh3LT2.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSLT2.IsChecked == true)
                return true;
            if (chkboxLkvarh1LT2.IsChecked == true)
                return true;
            if (chkboxLkvarh2LT2.IsChecked == true)
                return true;
            if (chkboxLkvarh3LT2.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSLT2.IsChecked == true)
                return true;
            if (chkboxHkvarh1CT2.IsChecked == true)
                return true;
            if (chkboxHkvarh2CT2.IsChecked == true)
                return true;
            if (chkboxHkvarh3CT2.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSCT2.IsChecked == true)
                return true;
            if (chkboxLkvarh1CT2.IsChecked == true)
                return true;
            if (chkboxLkvarh2CT2.IsChecked == true)
                return true;
            if (chkboxLkvarh3CT2.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSCT2.IsChecked == true)
                return true;

            return false;
        }

        /// <summary>
        /// Reads only the eight SYS boxes with the PAR suffix: four kVAh, then four kvarh. There
        /// are no per-phase 1/2/3 PAR boxes in this group.
        /// </summary>
        private bool IsApparentReactivePartialEnergySelected()
        {
            if (chkboxHkVAhSYSLPAR.IsChecked == true)
                return true;
            if (chkboxLkVAhSYSLPAR.IsChecked == true)
                return true;
            if (chkboxHkVAhSYSCPAR.IsChecked == true)
                return true;
            if (chkboxLkVAhSYSCPAR.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSLPAR.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSLPAR.IsChecked == true)
                return true;
            if (chkboxHkvarhSYSCPAR.IsChecked == true)
                return true;
            if (chkboxLkvarhSYSCPAR.IsChecked == true)
                return true;

            return false;
        }

        /// <summary>
        /// Smallest group: the kVAh and kvarh boxes with the SYS…BIL names, in L and C variants,
        /// four boxes in all. The two kvarh ones also count toward IsReactiveEnergySelected.
        /// </summary>
        private bool IsApparentReactiveBalanceEnergySelected()
        {
            if (chkboxkVAhSYSLBIL.IsChecked == true)
                return true;
            if (chkboxkVAhSYSCBIL.IsChecked == true)
                return true;
            if (chkboxkvarhSYSLBIL.IsChecked == true)
                return true;
            if (chkboxkvarhSYSCBIL.IsChecked == true)
                return true;

            return false;
        }

        #region IUserControlCommand members

        /// <summary>
        /// These interface members are plain auto-properties with no validation. Any string,
        /// including null or an empty string, is stored as given, and the string ones stay null
        /// until something assigns them.
        /// </summary>
        public string PrimaryAddress { get; set; }
        public string PrimaryAddressUserFriendly { get; set; }
        public string SecondaryAddress { get; set; }
        /// <summary>
        /// Holds whichever EnergyCounterDevice.AddressModes value was last assigned. Nothing in
        /// this part of the class checks it against PrimaryAddress or SecondaryAddress.
        /// </summary>
        public EnergyCounterDevice.AddressModes AddressMode { get; set; }
        public EnergyCounterDevice.DeviceTypes DeviceType { get; set; }
        /// <summary>
        /// A Guid auto-property, so it reads as Guid.Empty until it is set.
        /// </summary>
        public Guid UasDevice { get; set; }
        public string Nickname { get; set; }

        #endregion 

        /// <summary>
        /// Undoes any selection the user makes in listFieldDeviceData, so the list only displays
        /// data and never keeps a highlighted item.
        /// </summary>
        private void listFieldDeviceData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection raises SelectionChanged once more and re-enters this handler.
            // On that second pass the index is already -1, so nothing changes and no further event
            // follows.
            listFieldDeviceData.SelectedIndex = -1;
        }

    }
}
