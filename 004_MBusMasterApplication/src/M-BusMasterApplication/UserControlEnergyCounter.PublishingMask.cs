/*
 * Packs the on/off state of this control's checkboxes into eight bitmask bytes, maskP0 to maskP7,
 * where each bit stands for one group of checkboxes. The single method starts every byte at zero
 * and then only ORs bits in. A bit therefore ends up set when at least one box of its group is
 * checked, and the order of the checks does not change the result. No state is kept between calls:
 * each call rebuilds the bytes from the current IsChecked values. Because it reads WPF controls,
 * it must run on the thread that owns them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Interop;

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Logica di interazione per UserControlEnergyCounter.xaml
    /// </summary>
    public partial class UserControlEnergyCounter : UserControl, IUserControlCommand
    {
        /// <summary>
        /// Fills the eight out bytes from the current checkbox states; the caller gets a fresh mask
        /// each time, never one merged with an earlier result. In the counter groups the per-phase
        /// 1, 2 and 3 boxes share one bit, with the SYS box on the next bit up, so a set bit does
        /// not tell which box of its group was checked. The kVAh boxes set their bit in maskP4 to
        /// maskP7 and also a flag in maskP0, while the matching kvarh boxes set only the shared
        /// bit.
        /// </summary>
        private void ConvertCheckboxToMask(out byte maskP0, out byte maskP1, out byte maskP2, out byte maskP3, out byte maskP4, out byte maskP5, out byte maskP6, out byte maskP7)
        {
            // C# requires each out parameter to be assigned before return; starting at zero also
            // means every bit set below comes from a checked box, so with nothing checked all
            // eight bytes stay 0.
            maskP0 = 0;
            maskP1 = 0;
            maskP2 = 0;
            maskP3 = 0;
            maskP4 = 0;
            maskP5 = 0;
            maskP6 = 0;
            maskP7 = 0;

            // IsChecked is a nullable bool, so comparing with true treats both false and the
            // indeterminate null state as unchecked. The five AllApparentReactive boxes fill
            // maskP0 bits 0x04 to 0x40, one bit each.
            if (chkboxAllApparentReactiveT1.IsChecked == true)
                maskP0 |= 0x04;
            if (chkboxAllApparentReactiveTotal.IsChecked == true)
                maskP0 |= 0x08;
            if (chkboxAllApparentReactiveBalance.IsChecked == true)
                maskP0 |= 0x10;
            if (chkboxAllApparentReactivePartial.IsChecked == true)
                maskP0 |= 0x20;
            if (chkboxAllApparentReactiveT2.IsChecked == true)
                maskP0 |= 0x40;
            // The three V?N boxes and VSYS share maskP1 bit 0x04, so checking only chkboxV2N gives
            // maskP1 = 0x04, the same as checking all four.
            if (chkboxV1N.IsChecked == true)
                maskP1 |= 0x04;
            if (chkboxV2N.IsChecked == true)
                maskP1 |= 0x04;
            if (chkboxV3N.IsChecked == true)
                maskP1 |= 0x04;
            // The line-to-line boxes V12, V23 and V31 share bit 0x08.
            if (chkboxV12.IsChecked == true)
                maskP1 |= 0x08;
            if (chkboxV23.IsChecked == true)
                maskP1 |= 0x08;
            if (chkboxV31.IsChecked == true)
                maskP1 |= 0x08;
            if (chkboxVSYS.IsChecked == true)
                maskP1 |= 0x04;
            // The A1, A2, A3, AN and ASYS boxes all set 0x10; PF1 to PFSYS below share 0x20.
            if (chkboxA1.IsChecked == true)
                maskP1 |= 0x10;
            if (chkboxA2.IsChecked == true)
                maskP1 |= 0x10;
            if (chkboxA3.IsChecked == true)
                maskP1 |= 0x10;
            if (chkboxAN.IsChecked == true)
                maskP1 |= 0x10;
            if (chkboxASYS.IsChecked == true)
                maskP1 |= 0x10;
            if (chkboxPF1.IsChecked == true)
                maskP1 |= 0x20;
            if (chkboxPF2.IsChecked == true)
                maskP1 |= 0x20;
            if (chkboxPF3.IsChecked == true)
                maskP1 |= 0x20;
            if (chkboxPFSYS.IsChecked == true)
                maskP1 |= 0x20;
            // The P group writes into maskP0, not maskP1: any of P1, P2, P3 or PSYS sets its top
            // bit 0x80.
            if (chkboxP1.IsChecked == true)
                maskP0 |= 0X80;
            if (chkboxP2.IsChecked == true)
                maskP0 |= 0X80;
            if (chkboxP3.IsChecked == true)
                maskP0 |= 0X80;
            if (chkboxPSYS.IsChecked == true)
                maskP0 |= 0X80;
            // S boxes set maskP1 bit 0x01 and Q boxes bit 0x02, filling the two low bits left free
            // by the groups above.
            if (chkboxS1.IsChecked == true)
                maskP1 |= 0x01;
            if (chkboxS2.IsChecked == true)
                maskP1 |= 0x01;
            if (chkboxS3.IsChecked == true)
                maskP1 |= 0x01;
            if (chkboxSSYS.IsChecked == true)
                maskP1 |= 0x01;
            if (chkboxQ1.IsChecked == true)
                maskP1 |= 0x02;
            if (chkboxQ2.IsChecked == true)
                maskP1 |= 0x02;
            if (chkboxQ3.IsChecked == true)
                maskP1 |= 0x02;
            if (chkboxQSYS.IsChecked == true)
                maskP1 |= 0x02;


            // F and PHASESEQ take the two top bits 0x40 and 0x80, so every bit of maskP1 now has a
            // group; for example chkboxF and chkboxQ1 alone give 0x40 | 0x02 = 0x42.
            if (chkboxF.IsChecked == true)
                maskP1 |= 0x40;
            if (chkboxPHASESEQ.IsChecked == true)
                maskP1 |= 0x80;

            // maskP3 holds the kWh counters in pairs: per-phase boxes on one bit and the SYS box
            // on the next, here 0x01 and 0x02 for HkWh.
            if (chkboxHkWh1.IsChecked == true)
                maskP3 |= 0x01;
            if (chkboxHkWh2.IsChecked == true)
                maskP3 |= 0x01;
            if (chkboxHkWh3.IsChecked == true)
                maskP3 |= 0x01;
            if (chkboxHkWhSYS.IsChecked == true)
                maskP3 |= 0x02;

            // LkWh uses the next pair, 0x04 for phases and 0x08 for SYS.
            if (chkboxLkWh1.IsChecked == true)
                maskP3 |= 0x04;
            if (chkboxLkWh2.IsChecked == true)
                maskP3 |= 0x04;
            if (chkboxLkWh3.IsChecked == true)
                maskP3 |= 0x04;
            if (chkboxLkWhSYS.IsChecked == true)
                maskP3 |= 0x08;

            // Each HkVAh L box sets the shared maskP4 bit and also maskP0 bit 0x01; that maskP0
            // flag is set only by the kVAh boxes with an L in their name, here and in the LT1 and
            // LT2 groups.
            if (chkboxHkVAh1L.IsChecked == true)
            {
                maskP4 |= 0x40;
                maskP0 |= 0x01;
            }

            if (chkboxHkVAh2L.IsChecked == true)
            {
                maskP4 |= 0x40;
                maskP0 |= 0x01;
            }

            if (chkboxHkVAh3L.IsChecked == true)
            {
                maskP4 |= 0x40;
                maskP0 |= 0x01;
            }
            if (chkboxHkVAhSYSL.IsChecked == true)
            {
                maskP4 |= 0x80;
                maskP0 |= 0x01;
            }

            // LkVAh L moves to maskP5, phases on 0x01 and SYS on 0x02, still raising maskP0 0x01.
            if (chkboxLkVAh1L.IsChecked == true)
            {
                maskP5 |= 0x01;
                maskP0 |= 0x01;
            }
            if (chkboxLkVAh2L.IsChecked == true)
            {
                maskP5 |= 0x01;
                maskP0 |= 0x01;
            }
            if (chkboxLkVAh3L.IsChecked == true)
            {
                maskP5 |= 0x01;
                maskP0 |= 0x01;
            }
            if (chkboxLkVAhSYSL.IsChecked == true)
            {
                maskP5 |= 0x02;
                maskP0 |= 0x01;
            }

            // The C variants use maskP6 and raise maskP0 bit 0x02 instead of 0x01; for example
            // chkboxHkVAh1C alone gives maskP6 = 0x04 and maskP0 = 0x02.
            if (chkboxHkVAh1C.IsChecked == true)
            {
                maskP6 |= 0x04;
                maskP0 |= 0x02;
            }
            if (chkboxHkVAh2C.IsChecked == true)
            {
                maskP6 |= 0x04;
                maskP0 |= 0x02;
            }
            if (chkboxHkVAh3C.IsChecked == true)
            {
                maskP6 |= 0x04;
                maskP0 |= 0x02;
            }
            if (chkboxHkVAhSYSC.IsChecked == true)
            {
                maskP6 |= 0x08;
                maskP0 |= 0x02;
            }

            if (chkboxLkVAh1C.IsChecked == true)
            {
                maskP6 |= 0x10;
                maskP0 |= 0x02;
            }
            if (chkboxLkVAh2C.IsChecked == true)
            {
                maskP6 |= 0x10;
                maskP0 |= 0x02;
            }
            if (chkboxLkVAh3C.IsChecked == true)
            {
                maskP6 |= 0x10;
                maskP0 |= 0x02;
            }
            if (chkboxLkVAhSYSC.IsChecked == true)
            {
                maskP6 |= 0x20;
                maskP0 |= 0x02;
            }
            // The kvarh boxes reuse exactly the bits of the kVAh boxes above but never touch
            // maskP0. Checking only chkboxHkvarh1L gives maskP4 = 0x40 with maskP0 = 0, while
            // chkboxHkVAh1L gives maskP4 = 0x40 with maskP0 = 0x01, so maskP0 is what tells the
            // two apart.
            if (chkboxHkvarh1L.IsChecked == true)
            {
                maskP4 |= 0x40;
            }

            if (chkboxHkvarh2L.IsChecked == true)
            {
                maskP4 |= 0x40;
            }

            if (chkboxHkvarh3L.IsChecked == true)
            {
                maskP4 |= 0x40;
            }

            if (chkboxHkvarhSYSL.IsChecked == true)
            {
                maskP4 |= 0x80;
            }


            // Same layout as LkVAh L: maskP5 0x01 for phases, 0x02 for SYS.
            if (chkboxLkvarh1L.IsChecked == true)
            {
                maskP5 |= 0x01;
            }
            if (chkboxLkvarh2L.IsChecked == true)
            {
                maskP5 |= 0x01;
            }
            if (chkboxLkvarh3L.IsChecked == true)
            {
                maskP5 |= 0x01;
            }
            if (chkboxLkvarhSYSL.IsChecked == true)
            {
                maskP5 |= 0x02;
            }

            // Mirrors the HkVAh C and LkVAh C bits in maskP6, again without the maskP0 flag.
            if (chkboxHkvarh1C.IsChecked == true)
            {
                maskP6 |= 0x04;
            }
            if (chkboxHkvarh2C.IsChecked == true)
            {
                maskP6 |= 0x04;
            }
            if (chkboxHkvarh3C.IsChecked == true)
            {
                maskP6 |= 0x04;
            }
            if (chkboxHkvarhSYSC.IsChecked == true)
            {
                maskP6 |= 0x08;
            }

            if (chkboxLkvarh1C.IsChecked == true)
            {
                maskP6 |= 0x10;
            }
            if (chkboxLkvarh2C.IsChecked == true)
            {
                maskP6 |= 0x10;
            }
            if (chkboxLkvarh3C.IsChecked == true)
            {
                maskP6 |= 0x10;
            }
            if (chkboxLkvarhSYSC.IsChecked == true)
            {
                maskP6 |= 0x20;
            }

            // Tariff T1 kWh counters fill the upper half of maskP3: HkWh phases 0x10, SYS 0x20.
            if (chkboxHkWh1T1.IsChecked == true)
                maskP3 |= 0x10;
            if (chkboxHkWh2T1.IsChecked == true)
                maskP3 |= 0x10;
            if (chkboxHkWh3T1.IsChecked == true)
                maskP3 |= 0x10;
            if (chkboxHkWhSYST1.IsChecked == true)
                maskP3 |= 0x20;

            // LkWh T1 takes the last pair of maskP3, 0x40 and 0x80.
            if (chkboxLkWh1T1.IsChecked == true)
                maskP3 |= 0x40;
            if (chkboxLkWh2T1.IsChecked == true)
                maskP3 |= 0x40;
            if (chkboxLkWh3T1.IsChecked == true)
                maskP3 |= 0x40;
            if (chkboxLkWhSYST1.IsChecked == true)
                maskP3 |= 0x80;

            // T1 kVAh L boxes continue maskP5 after the LkVAh L pair: HkVAh phases 0x04, SYS 0x08,
            // each also setting maskP0 0x01.
            if (chkboxHkVAh1LT1.IsChecked == true)
            {
                maskP5 |= 0x04;
                maskP0 |= 0x01;
            }
            if (chkboxHkVAh2LT1.IsChecked == true)
            {
                maskP5 |= 0x04;
                maskP0 |= 0x01;
            }
            if (chkboxHkVAh3LT1.IsChecked == true)
            {
                maskP5 |= 0x04;
                maskP0 |= 0x01;
            }
            if (chkboxHkVAhSYSLT1.IsChecked == true)
            {
                maskP5 |= 0x08;
                maskP0 |= 0x01;
            }


            // LkVAh LT1 uses maskP5 0x10 and 0x20.
            if (chkboxLkVAh1LT1.IsChecked == true)
            {
                maskP5 |= 0x10;
                maskP0 |= 0x01;
            }

            if (chkboxLkVAh2LT1.IsChecked == true)
            {
                maskP5 |= 0x10;
                maskP0 |= 0x01;
            }
            if (chkboxLkVAh3LT1.IsChecked == true)
            {
                maskP5 |= 0x10;
                maskP0 |= 0x01;
            }
            if (chkboxLkVAhSYSLT1.IsChecked == true)
            {
                maskP5 |= 0x20;
                maskP0 |= 0x01;
            }

            // In the T1 C variants HkVAh sits at the top of maskP6 (0x40, 0x80) and sets maskP0
            // 0x02.
            if (chkboxHkVAh1CT1.IsChecked == true)
            {
                maskP6 |= 0x40;
                maskP0 |= 0x02;
            }
            if (chkboxHkVAh2CT1.IsChecked == true)
            {
                maskP6 |= 0x40;
                maskP0 |= 0x02;
            }
            if (chkboxHkVAh3CT1.IsChecked == true)
            {
                maskP6 |= 0x40;
                maskP0 |= 0x02;
            }
            if (chkboxHkVAhSYSCT1.IsChecked == true)
            {
                maskP6 |= 0x80;
                maskP0 |= 0x02;
            }

            
            // The LkVAh CT1 pair spills into maskP7, bits 0x01 and 0x02.
            if (chkboxLkVAh1CT1.IsChecked == true)
            {
                maskP7 |= 0x01;
                maskP0 |= 0x02;
            }
            if (chkboxLkVAh2CT1.IsChecked == true)
            {
                maskP7 |= 0x01;
                maskP0 |= 0x02;
            }
            if (chkboxLkVAh3CT1.IsChecked == true)
            {
                maskP7 |= 0x01;
                maskP0 |= 0x02;
            }
            if (chkboxLkVAhSYSCT1.IsChecked == true)
            {
                maskP7 |= 0x02;
                maskP0 |= 0x02;
            }

            // T1 kvarh boxes share the LT1 and CT1 kVAh bits in maskP5, maskP6 and maskP7 and do
            // not set maskP0.
            if (chkboxHkvarh1LT1.IsChecked == true)
            {
                maskP5 |= 0x04;
              
            }
            if (chkboxHkvarh2LT1.IsChecked == true)
            {
                maskP5 |= 0x04;
            }
            if (chkboxHkvarh3LT1.IsChecked == true)
            {
                maskP5 |= 0x04;
            }
            if (chkboxHkvarhSYSLT1.IsChecked == true)
            {
                maskP5 |= 0x08;
            }


            // Without braces only the next statement is conditional, so this single OR belongs to
            // the if just as in the braced blocks.
            if (chkboxLkvarh1LT1.IsChecked == true)
                maskP5 |= 0x10;

            if (chkboxLkvarh2LT1.IsChecked == true)
            {
                maskP5 |= 0x10;
            }
            if (chkboxLkvarh3LT1.IsChecked == true)
            {
                maskP5 |= 0x10;
            }
            if (chkboxLkvarhSYSLT1.IsChecked == true)
            {
                maskP5 |= 0x20;
            }

            // Shares maskP6 0x40 and 0x80 with HkVAh CT1.
            if (chkboxHkvarh1CT1.IsChecked == true)
            {
                maskP6 |= 0x40;
            }
            if (chkboxHkvarh2CT1.IsChecked == true)
            {
                maskP6 |= 0x40;
            }
            if (chkboxHkvarh3CT1.IsChecked == true)
            {
                maskP6 |= 0x40;
            }
            if (chkboxHkvarhSYSCT1.IsChecked == true)
            {
                maskP6 |= 0x80;
            }


            // Shares maskP7 0x01 and 0x02 with LkVAh CT1.
            if (chkboxLkvarh1CT1.IsChecked == true)
                maskP7 |= 0x01;

            if (chkboxLkvarh2CT1.IsChecked == true)
            {
                maskP7 |= 0x01;
            }
            if (chkboxLkvarh3CT1.IsChecked == true)
            {
                maskP7 |= 0x01;
            }
            if (chkboxLkvarhSYSCT1.IsChecked == true)
            {
                maskP7 |= 0x02;
            }

            // Tariff T2 kWh counters fill the low nibble of maskP4: HkWh phases 0x01, SYS 0x02.
            if (chkboxHkWh1T2.IsChecked == true)
                maskP4 |= 0x01;
            if (chkboxHkWh2T2.IsChecked == true)
                maskP4 |= 0x01;
            if (chkboxHkWh3T2.IsChecked == true)
                maskP4 |= 0x01;
            if (chkboxHkWhSYST2.IsChecked == true)
                maskP4 |= 0x02;

            // LkWh T2 uses maskP4 0x04 and 0x08; 0x10 and 0x20 are taken later by the BIL and PAR
            // boxes.
            if (chkboxLkWh1T2.IsChecked == true)
                maskP4 |= 0x04;
            if (chkboxLkWh2T2.IsChecked == true)
                maskP4 |= 0x04;
            if (chkboxLkWh3T2.IsChecked == true)
                maskP4 |= 0x04;
            if (chkboxLkWhSYST2.IsChecked == true) 
                maskP4 |= 0x08;

            // T2 kVAh L boxes take the top pair of maskP5, 0x40 and 0x80, setting maskP0 0x01.
            if (chkboxHkVAh1LT2.IsChecked == true)
            {
                maskP5 |= 0x40;
                maskP0 |= 0x01;
            }
            if (chkboxHkVAh2LT2.IsChecked == true)
            {
                maskP5 |= 0x40;
                maskP0 |= 0x01;
            }
            if (chkboxHkVAh3LT2.IsChecked == true)
            {
                maskP5 |= 0x40;
                maskP0 |= 0x01;
            }
            if (chkboxHkVAhSYSLT2.IsChecked == true)
            {
                maskP5 |= 0x80;
                maskP0 |= 0x01;
            }


            // LkVAh LT2 moves to maskP6 0x01 and 0x02.
            if (chkboxLkVAh1LT2.IsChecked == true)
            {
                maskP6 |= 0x01;
                maskP0 |= 0x01;
            }

            if (chkboxLkVAh2LT2.IsChecked == true)
            {
                maskP6 |= 0x01;
                maskP0 |= 0x01;
            }
            if (chkboxLkVAh3LT2.IsChecked == true)
            {
                maskP6 |= 0x01;
                maskP0 |= 0x01;
            }
            if (chkboxLkVAhSYSLT2.IsChecked == true)
            {
                maskP6 |= 0x02;
                maskP0 |= 0x01;
            }

            // HkVAh CT2 uses maskP7 0x04 and 0x08 with maskP0 0x02.
            if (chkboxHkVAh1CT2.IsChecked == true)
            {
                maskP7 |= 0x04;
                maskP0 |= 0x02;
            }
            if (chkboxHkVAh2CT2.IsChecked == true)
            {
                maskP7 |= 0x04;
                maskP0 |= 0x02;
            }
            if (chkboxHkVAh3CT2.IsChecked == true)
            {
                maskP7 |= 0x04;
                maskP0 |= 0x02;
            }
            if (chkboxHkVAhSYSCT2.IsChecked == true)
            {
                maskP7 |= 0x08;
                maskP0 |= 0x02;
            }


            // LkVAh CT2 uses maskP7 0x10 and 0x20.
            if (chkboxLkVAh1CT2.IsChecked == true)
            {
                maskP7 |= 0x10;
                maskP0 |= 0x02;
            }

            if (chkboxLkVAh2CT2.IsChecked == true)
            {
                maskP7 |= 0x10;
                maskP0 |= 0x02;
            }
            if (chkboxLkVAh3CT2.IsChecked == true)
            {
                maskP7 |= 0x10;
                maskP0 |= 0x02;
            }
            if (chkboxLkVAhSYSCT2.IsChecked == true)
            {
                maskP7 |= 0x20;
                maskP0 |= 0x02;
            }

            // T2 kvarh boxes share the LT2 and CT2 kVAh bits without setting maskP0.
            if (chkboxHkvarh1LT2.IsChecked == true)
            {
                maskP5 |= 0x40;
            }
            if (chkboxHkvarh2LT2.IsChecked == true)
            {
                maskP5 |= 0x40;
            }
            if (chkboxHkvarh3LT2.IsChecked == true)
            {
                maskP5 |= 0x40;
            }
            if (chkboxHkvarhSYSLT2.IsChecked == true)
            {
                maskP5 |= 0x80;
            }


            if (chkboxLkvarh1LT2.IsChecked == true)
            {
                maskP6 |= 0x01;
            }

            if (chkboxLkvarh2LT2.IsChecked == true)
            {
                maskP6 |= 0x01;
            }
            if (chkboxLkvarh3LT2.IsChecked == true)
            {
                maskP6 |= 0x01;
            }
            if (chkboxLkvarhSYSLT2.IsChecked == true) 
            {
                maskP6 |= 0x02;
            }

            if (chkboxHkvarh1CT2.IsChecked == true)
            {
                maskP7 |= 0x04;
            }
            if (chkboxHkvarh2CT2.IsChecked == true)
            {
                maskP7 |= 0x04;
            }
            if (chkboxHkvarh3CT2.IsChecked == true)
            {
                maskP7 |= 0x04;
            }
            if (chkboxHkvarhSYSCT2.IsChecked == true)
            {
                maskP7 |= 0x08;
            }


            if (chkboxLkvarh1CT2.IsChecked == true)
            {
                maskP7 |= 0x10;
            }
            if (chkboxLkvarh2CT2.IsChecked == true)
            {
                maskP7 |= 0x10;
            }
            if (chkboxLkvarh3CT2.IsChecked == true)
            {
                maskP7 |= 0x10;
            }
            if (chkboxLkvarhSYSCT2.IsChecked == true)
            {
                maskP7 |= 0x20;
            }

            // Both SYSPAR kWh boxes map to maskP4 0x20, so either one alone gives the same bit.
            if (chkboxHkWhSYSPAR.IsChecked == true)
                maskP4 |= 0x20;
            if (chkboxLkWhSYSPAR.IsChecked == true)
                maskP4 |= 0x20;
           
            // The four kVAh PAR boxes, L and C alike, share maskP7 0x80 and all raise maskP0 0x02,
            // not 0x01.
            if (chkboxHkVAhSYSLPAR.IsChecked == true)
            {
                maskP7 |= 0x80;
                maskP0 |= 0x02;
            }
            if (chkboxLkVAhSYSLPAR.IsChecked == true)
            {
                maskP7 |= 0x80;
                maskP0 |= 0x02;
            }
            if (chkboxHkVAhSYSCPAR.IsChecked == true)
            {
                maskP7 |= 0x80;
                maskP0 |= 0x02;
            }
            if (chkboxLkVAhSYSCPAR.IsChecked == true)
            {
                maskP7 |= 0x80;
                maskP0 |= 0x02;
            }

            // The kvarh PAR boxes share maskP7 0x80 too, leaving maskP0 as it is.
            if (chkboxHkvarhSYSLPAR.IsChecked == true)
            {
                maskP7 |= 0x80;
               
            }
            if (chkboxLkvarhSYSLPAR.IsChecked == true)
            {
                maskP7 |= 0x80;
            }
            if (chkboxHkvarhSYSCPAR.IsChecked == true)
            {
                maskP7 |= 0x80;
            }
            if (chkboxLkvarhSYSCPAR.IsChecked == true)
            {
                maskP7 |= 0x80;
            }

            // The BIL kWh box sets maskP4 0x10, its only bit.
            if (chkboxkWhSYSBIL.IsChecked == true)
                maskP4 |= 0x10;

            // Both kVAh BIL boxes set maskP7 0x40 and maskP0 0x02, whether L or C.
            if (chkboxkVAhSYSLBIL.IsChecked == true)
            {
                maskP7 |= 0x40;
                maskP0 |= 0x02;
            }
            if (chkboxkVAhSYSCBIL.IsChecked == true)
            {
                maskP7 |= 0x40;
                maskP0 |= 0x02;
            }
            // The kvarh BIL boxes set maskP7 0x40 only.
            if (chkboxkvarhSYSLBIL.IsChecked == true)
            {
                maskP7 |= 0x40;
               
            }
            if (chkboxkvarhSYSCBIL.IsChecked == true)
            {
                maskP7 |= 0x40;
            }
            

            // SN, MODEL, TYPE, FWRELEC and HWVERRC all share maskP2 bit 0x40.
            if (chkboxSN.IsChecked == true)
                maskP2 |= 0x40;
            if (chkboxMODEL.IsChecked == true)
                maskP2 |= 0x40;
            if (chkboxTYPE.IsChecked == true)
                maskP2 |= 0x40;
            if (chkboxFWRELEC.IsChecked == true)
                maskP2 |= 0x40;
            if (chkboxHWVERRC.IsChecked == true) 
                maskP2 |= 0x40;
            // These five boxes each own a single maskP2 bit, from 0x01 up to 0x10.
            if (chkboxACTUALTARIFF.IsChecked == true)
                maskP2 |= 0x01;
            if (chkboxCTVALUE.IsChecked == true)
                maskP2 |= 0x02;
            if (chkboxPRISECVALUE.IsChecked == true)
                maskP2 |= 0x04;
            if (chkboxERRORCODE.IsChecked == true)
                maskP2 |= 0x08;
            if (chkboxOUTOFRANGE.IsChecked == true)
                maskP2 |= 0x10;
            // FWRELMBUSMODULE, HWRELMBUSMODULE and FABRICATIONNUMBER share the top bit 0x80.
            if (chkboxFWRELMBUSMODULE.IsChecked == true)
                maskP2 |= 0x80;
            if (chkboxHWRELMBUSMODULE.IsChecked == true)
                maskP2 |= 0x80;
            if (chkboxFABRICATIONNUMBER.IsChecked == true)
                maskP2 |= 0x80;
           
            // PARTIALEC fills the last free maskP2 bit, 0x20; with every box in this block
            // checked, maskP2 becomes 0xFF.
            if (chkboxPARTIALEC.IsChecked == true)
                maskP2 |= 0x20;


        }


    }
}
