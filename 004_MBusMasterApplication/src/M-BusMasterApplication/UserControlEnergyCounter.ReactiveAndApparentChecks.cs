/*
 * Keeps a set of energy-counter checkboxes consistent: each Checked handler lets its box stay
 * ticked only when no conflicting selection exists, and otherwise clears the tick and shows a
 * localized message through _callbackMainWindow.ErrorShow. Boxes in the T1, T2, partial and
 * balance groups are rejected when IsApparentEnergySelected() returns true, and boxes in the total
 * group when IsReactiveEnergySelected() does. Each group is also rejected while its own
 * chkboxAllApparentReactive box (T1, T2, Partial, Balance or Total) is ticked. The two tests run
 * one after the other with no early return, so one click can raise two messages. The handlers
 * share no state of their own beyond the controls, and each message text is fetched with
 * FindResource only when the error occurs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NorveTia.DedaloClient;


namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Interaction logic for UserControlEnergyCounter.xaml
    /// </summary>
    public partial class UserControlEnergyCounter : UserControl, IUserControlCommand
    {
        /// <summary>
        /// Runs when chkboxLkvarh3CT1 becomes ticked and reverses the tick if
        /// IsApparentEnergySelected() returns true or if chkboxAllApparentReactiveT1 is ticked, so
        /// the box ends ticked only when both tests pass.
        /// </summary>
        private void chkboxLkvarh3CT1_Checked(object sender, RoutedEventArgs e)
        {
            // The cast to bool needs IsChecked to be non-null, as it is for a two-state box. When
            // the Checked event fires the value is already true, so the guarded block is the
            // normal path.
            if (((bool)chkboxLkvarh3CT1.IsChecked) == true)
            {
                // First rule: while IsApparentEnergySelected() reports true, this box may not be
                // ticked.
                if (IsApparentEnergySelected())
                {
                    // Setting IsChecked to false from inside the Checked handler raises the box's
                    // Unchecked event, not Checked, so this handler is not entered again by its
                    // own reset.
                    chkboxLkvarh3CT1.IsChecked = false;
                    // FindResource resolves the key through the control's resource lookup and
                    // throws if no resource has that key. The cast expects the resource to be a
                    // string.
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                // This is not an else branch, so it still runs after the first block has cleared
                // the box. With apparent energy selected and chkboxAllApparentReactiveT1 ticked,
                // the user gets two ErrorShow calls in a row. The test reads the group box, not
                // this box, which is why the reset is repeated.
                if (((bool)chkboxAllApparentReactiveT1.IsChecked) == true)
                {
                    // Clearing again is harmless when the first block already did it, because the
                    // value is already false.
                    chkboxLkvarh3CT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")));
                }
            }
        }


        /// <summary>
        /// Same two-step guard for chkboxLkvarhSYSCT1, checked against the T1 group box with the
        /// same two message keys.
        /// </summary>
        private void chkboxLkvarhSYSCT1_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxLkvarhSYSCT1.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxLkvarhSYSCT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT1.IsChecked) == true)
                {
                    chkboxLkvarhSYSCT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")));
                }
            }
        }

        /// <summary>
        /// First of the T2 handlers. The guard is the same, but the second test reads
        /// chkboxAllApparentReactiveT2 and reports the T2 message key.
        /// </summary>
        private void chkboxHkvarh1LT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxHkvarh1LT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxHkvarh1LT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                // Example: chkboxAllApparentReactiveT2 ticked and IsApparentEnergySelected() false
                // gives one ErrorShow call with the T2 key and leaves chkboxHkvarh1LT2 unticked.
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxHkvarh1LT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxHkvarh2LT2. It is rejected when apparent energy is selected or the T2
        /// group box is ticked.
        /// </summary>
        private void chkboxHkvarh2LT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxHkvarh2LT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxHkvarh2LT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxHkvarh2LT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxHkvarh3LT2, with the same two tests and T2 keys as its neighbours.
        /// </summary>
        private void chkboxHkvarh3LT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxHkvarh3LT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxHkvarh3LT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxHkvarh3LT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxHkvarhSYSLT2. If neither test fires, nothing is shown and the tick
        /// stays.
        /// </summary>
        private void chkboxHkvarhSYSLT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxHkvarhSYSLT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxHkvarhSYSLT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxHkvarhSYSLT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxLkvarh1LT2. Its logic matches the Hkvarh T2 handlers exactly.
        /// </summary>
        private void chkboxLkvarh1LT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxLkvarh1LT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxLkvarh1LT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxLkvarh1LT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxLkvarh2LT2, rejected under the same two T2 conditions.
        /// </summary>
        private void chkboxLkvarh2LT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxLkvarh2LT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxLkvarh2LT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxLkvarh2LT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxLkvarh3LT2. Both messages can appear for one click when both conditions
        /// hold.
        /// </summary>
        private void chkboxLkvarh3LT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxLkvarh3LT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxLkvarh3LT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxLkvarh3LT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxLkvarhSYSLT2, the last of the LT2 boxes, using the same T2 group box.
        /// </summary>
        private void chkboxLkvarhSYSLT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxLkvarhSYSLT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxLkvarhSYSLT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxLkvarhSYSLT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }
        }

        /// <summary>
        /// The CT2 handlers start here. They still test chkboxAllApparentReactiveT2, so the CT2 and
        /// LT2 boxes share one group box.
        /// </summary>
        private void chkboxHkvarh1CT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxHkvarh1CT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxHkvarh1CT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                // Only the tick state of chkboxAllApparentReactiveT2 is read here. Nothing in this
                // method changes that group box.
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxHkvarh1CT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxHkvarh2CT2, with the same apparent-energy and T2 group tests.
        /// </summary>
        private void chkboxHkvarh2CT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxHkvarh2CT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxHkvarh2CT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxHkvarh2CT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxHkvarh3CT2. If both tests fail, the handler ends without touching any
        /// control.
        /// </summary>
        private void chkboxHkvarh3CT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxHkvarh3CT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxHkvarh3CT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxHkvarh3CT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxHkvarhSYSCT2, rejected under the same two conditions as the other T2
        /// boxes.
        /// </summary>
        private void chkboxHkvarhSYSCT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxHkvarhSYSCT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxHkvarhSYSCT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxHkvarhSYSCT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxLkvarh1CT2. The order of the tests decides the order of the messages:
        /// the apparent-energy message comes first.
        /// </summary>
        private void chkboxLkvarh1CT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxLkvarh1CT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxLkvarh1CT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxLkvarh1CT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxLkvarh2CT2, using the same T2 keys.
        /// </summary>
        private void chkboxLkvarh2CT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxLkvarh2CT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxLkvarh2CT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxLkvarh2CT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxLkvarh3CT2. Its body matches chkboxLkvarh2CT2_Checked apart from the box
        /// it resets.
        /// </summary>
        private void chkboxLkvarh3CT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxLkvarh3CT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxLkvarh3CT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxLkvarh3CT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }

        }

        /// <summary>
        /// Guard for chkboxLkvarhSYSCT2, the last T2 box. Like the others, it leaves the tick when
        /// neither condition holds.
        /// </summary>
        private void chkboxLkvarhSYSCT2_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxLkvarhSYSCT2.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxLkvarhSYSCT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveT2.IsChecked) == true)
                {
                    chkboxLkvarhSYSCT2.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked")));
                }
            }

        }

        #region tariffs - partial
        //kvarhSYSL_Partial
        private void chkboxHkvarhSYSLPAR_Checked(object sender, RoutedEventArgs e)
        {
            // The partial-tariff handlers keep the same pattern, but their group test reads
            // chkboxAllApparentReactivePartial and reports the Partial message key.
            if (((bool)chkboxHkvarhSYSLPAR.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxHkvarhSYSLPAR.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                // Example: with IsApparentEnergySelected() true and
                // chkboxAllApparentReactivePartial ticked, ErrorShow runs twice, first with the
                // apparent-energy key and then with the Partial key, and the box ends unticked.
                if (((bool)chkboxAllApparentReactivePartial.IsChecked) == true)
                {
                    chkboxHkvarhSYSLPAR.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactivePartialIsChecked")));
                }
            }
        }
        /// <summary>
        /// Guard for chkboxLkvarhSYSLPAR, using the same partial group box and keys as
        /// chkboxHkvarhSYSLPAR.
        /// </summary>
        private void chkboxLkvarhSYSLPAR_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxLkvarhSYSLPAR.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxLkvarhSYSLPAR.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactivePartial.IsChecked) == true)
                {
                    chkboxLkvarhSYSLPAR.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactivePartialIsChecked")));
                }
            }
        }
        //kvarhSYSC_Partial
        private void chkboxHkvarhSYSCPAR_Checked(object sender, RoutedEventArgs e)
        {
            // Guard for chkboxHkvarhSYSCPAR, rejected when apparent energy is selected or the
            // partial group box is ticked.
            if (((bool)chkboxHkvarhSYSCPAR.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxHkvarhSYSCPAR.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactivePartial.IsChecked) == true)
                {
                    chkboxHkvarhSYSCPAR.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactivePartialIsChecked")));
                }
            }
        }
        /// <summary>
        /// Guard for chkboxLkvarhSYSCPAR, the last handler that tests
        /// chkboxAllApparentReactivePartial.
        /// </summary>
        private void chkboxLkvarhSYSCPAR_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxLkvarhSYSCPAR.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxLkvarhSYSCPAR.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactivePartial.IsChecked) == true)
                {
                    chkboxLkvarhSYSCPAR.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactivePartialIsChecked")));
                }
            }
        }
        #endregion

        #region balance
        /// <summary>
        /// Balance handlers test chkboxAllApparentReactiveBalance. Their group message comes from
        /// the resource key chkboxkvarhSYSLBILIsChecked.
        /// </summary>
        private void chkboxkvarhSYSLBIL_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxkvarhSYSLBIL.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxkvarhSYSLBIL.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                // Only the Balance group box decides this second rejection. The tick on this box
                // has no effect on the group box.
                if (((bool)chkboxAllApparentReactiveBalance.IsChecked) == true)
                {
                    chkboxkvarhSYSLBIL.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxkvarhSYSLBILIsChecked")));
                }
            }
        }
        /// <summary>
        /// Guard for chkboxkvarhSYSCBIL. It reports under the same group resource key as
        /// chkboxkvarhSYSLBIL_Checked, so both balance boxes show identical text for that case.
        /// </summary>
        private void chkboxkvarhSYSCBIL_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxkvarhSYSCBIL.IsChecked) == true)
            {
                if (IsApparentEnergySelected())
                {
                    chkboxkvarhSYSCBIL.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveBalance.IsChecked) == true)
                {
                    chkboxkvarhSYSCBIL.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxkvarhSYSLBILIsChecked")));
                }
            }

        }
        #endregion
        #region total
        /// <summary>
        /// Total handlers reverse the first test: the box is rejected when
        /// IsReactiveEnergySelected() returns true, and reported with the reactive-energy key. The
        /// second test reads chkboxAllApparentReactiveTotal.
        /// </summary>
        private void chkboxHkVAh1L_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxHkVAh1L.IsChecked) == true)
            {
                // This is the mirror rule of the apparent-energy test used above, and it applies
                // only to the total-group boxes in this file.
                if (IsReactiveEnergySelected())
                {
                    chkboxHkVAh1L.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected")));
                }
                // As in the other groups, this runs even after the first reset, so two messages
                // are possible.
                if (((bool)chkboxAllApparentReactiveTotal.IsChecked) == true)
                {
                    chkboxHkVAh1L.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxHkVAh2L, rejected when reactive energy is selected or the Total group
        /// box is ticked.
        /// </summary>
        private void chkboxHkVAh2L_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxHkVAh2L.IsChecked) == true)
            {
                if (IsReactiveEnergySelected())
                {
                    chkboxHkVAh2L.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveTotal.IsChecked) == true)
                {
                    chkboxHkVAh2L.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxHkVAhSYSL, with the same two Total-group conditions and keys.
        /// </summary>
        private void chkboxHkVAhSYSL_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxHkVAhSYSL.IsChecked) == true)
            {
                if (IsReactiveEnergySelected())
                {
                    chkboxHkVAhSYSL.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveTotal.IsChecked) == true)
                {
                    chkboxHkVAhSYSL.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxHkVAh3L. It is declared after the SYSL handler, but its logic is
        /// identical.
        /// </summary>
        private void chkboxHkVAh3L_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxHkVAh3L.IsChecked) == true)
            {
                if (IsReactiveEnergySelected())
                {
                    chkboxHkVAh3L.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveTotal.IsChecked) == true)
                {
                    chkboxHkVAh3L.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxLkVAh1L, using the same reactive-energy and Total tests as the Hk boxes.
        /// </summary>
        private void chkboxLkVAh1L_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxLkVAh1L.IsChecked) == true)
            {
                if (IsReactiveEnergySelected())
                {
                    chkboxLkVAh1L.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveTotal.IsChecked) == true)
                {
                    chkboxLkVAh1L.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")));
                }
            }
        }

        /// <summary>
        /// Guard for chkboxLkVAh2L, the last handler here. If both tests fail, the box stays ticked
        /// and no message is shown.
        /// </summary>
        private void chkboxLkVAh2L_Checked(object sender, RoutedEventArgs e)
        {
            if (((bool)chkboxLkVAh2L.IsChecked) == true)
            {
                if (IsReactiveEnergySelected())
                {
                    chkboxLkVAh2L.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected")));
                }
                if (((bool)chkboxAllApparentReactiveTotal.IsChecked) == true)
                {
                    chkboxLkVAh2L.IsChecked = false;
                    _callbackMainWindow.ErrorShow(((string)FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")));
                }
            }
        }

        #endregion
    }
}
