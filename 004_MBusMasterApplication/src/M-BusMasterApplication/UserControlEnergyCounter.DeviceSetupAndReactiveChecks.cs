/*
 * Handles two kinds of user input on the energy-counter panel: changing how often a device is
 * queried, and ticking per-phase reactive-energy boxes. When the enquiry-period selection differs
 * from the last applied value, the setup button appears. The click handler rebuilds the device
 * from the control's address and identity properties and swaps it out through the main-window
 * callback. Each reactive checkbox handler undoes its own tick and shows a localized error if
 * apparent energy is already selected. It does the same if the matching "all apparent/reactive"
 * aggregate box is ticked.
 */
using System.Windows;
using System.Windows.Controls;


namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Logica di interazione per UserControlEnergyCounter.xaml
    /// </summary>
    public partial class UserControlEnergyCounter : UserControl, IUserControlCommand
    {
        #region UserControl ENGINE

        /// <summary>
        /// Shows the setup button only while the combobox holds a period other than the one last
        /// applied; for example, with "A" stored, picking "B" shows it and picking "A" again hides
        /// it.
        /// </summary>
        private void comboboxDeviceEnquiryPeriod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Until a period has been recorded in _selectedEnquiryPeriod there is no baseline to
            // compare with, so the button's visibility is left exactly as it was.
            if (_selectedEnquiryPeriod == null) return;

            // A cleared selection cannot be applied, so the button is hidden rather than left
            // showing a stale offer.
            if (comboboxDeviceEnquiryPeriod.SelectedItem == null)
            {
                buttonSetupDevice.Visibility = Visibility.Collapsed;
                return;
            }

            // The comparison uses SelectedItem.ToString(), the same form that
            // buttonSetupDevice_Click stores, so both places must keep using the same string form
            // or the button will never hide again.
            if (comboboxDeviceEnquiryPeriod.SelectedItem.ToString() != _selectedEnquiryPeriod) buttonSetupDevice.Visibility = Visibility.Visible;
            else buttonSetupDevice.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Reapplies the device with the newly chosen enquiry period, then makes that choice the
        /// new baseline for comboboxDeviceEnquiryPeriod_SelectionChanged.
        /// </summary>
        private void buttonSetupDevice_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected there is no period to send, so the device is left untouched.
            if (comboboxDeviceEnquiryPeriod.SelectedItem == null) return;

            // The device module is created again on the server with the selected enquiry period (DelayDeviceEnquiry)
            EnergyCounterDevice device = new EnergyCounterDevice();
            // The device's identity and addressing come from this control's current properties, so
            // the replacement matches the existing one except for its enquiry delay.
            device.Uas = UasDevice;
            device.Nickname = Nickname;
            device.PrimaryAddress = PrimaryAddress;
            device.PrimaryAddressUserFriendly = PrimaryAddressUserFriendly;
            device.SecondaryAddress = SecondaryAddress;
            device.AddressMode = AddressMode;
            device.DeviceType = DeviceType;
            // The selected item must be a ComboboxItem, or this cast throws InvalidCastException.
            // The delay sent is its Value, not the text shown in the combobox.
            device.DelayDeviceEnquiry = ((ComboboxItem)comboboxDeviceEnquiryPeriod.SelectedItem).Value.ToString();

            // Removal comes before the add, so the device is registered again under the same
            // Nickname rather than alongside the old entry.
            _callbackMainWindow.DedaloRemoveEnergyCounter(Nickname);
            _callbackMainWindow.DedaloAddEnergyCounter(Nickname, device);

            // Storing the displayed string as the new baseline makes SelectionChanged treat the
            // applied period as unchanged, so the button stays hidden until the user picks a
            // different one.
            _selectedEnquiryPeriod = comboboxDeviceEnquiryPeriod.SelectedItem.ToString();
            buttonSetupDevice.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Rejects a tick on this box when it conflicts with another choice. The IsChecked == true
        /// test treats a null, indeterminate state as not ticked.
        /// </summary>
        private void chkboxHkvarh1L_Checked(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked to false below raises Unchecked, not Checked, so undoing the tick
            // does not re-enter this handler.
            if (chkboxHkvarh1L.IsChecked == true)
            {
                // The two checks are independent, not else-if. With apparent energy selected and
                // the total aggregate box ticked, the first block unticks the box and shows its
                // message. The second block still sees the aggregate ticked, so it shows its own
                // message as well.
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarh1L.IsChecked = false;
                    // FindResource throws if the key cannot be resolved, so these localization
                    // keys must exist in the resources reachable from this control.
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                // The aggregate box covers the totals group, so ticking a single total reactive
                // box alongside it is refused.
                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxHkvarh1L.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule as chkboxHkvarh1L_Checked, applied to chkboxHkvarh2L in the totals group.
        /// </summary>
        private void chkboxHkvarh2L_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarh2L.IsChecked == true)
            {
                // The apparent-energy conflict is tested first, so its message always comes before
                // the aggregate one.
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarh2L.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxHkvarh2L.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule, for chkboxHkvarh3L, checked against the totals aggregate box.
        /// </summary>
        private void chkboxHkvarh3L_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarh3L.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarh3L.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                // This uses the totals aggregate box and its message key, not the T1 pair used by
                // the handlers further down.
                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxHkvarh3L.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule, for the SYS box of this kind in the totals group.
        /// </summary>
        private void chkboxHkvarhSYSL_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarhSYSL.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarhSYSL.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxHkvarhSYSL.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule, for chkboxLkvarh1L. The Lkvarh boxes follow exactly the same pair of checks
        /// as the Hkvarh boxes.
        /// </summary>
        private void chkboxLkvarh1L_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxLkvarh1L.IsChecked == true)
            {
                // A box unticked by this block is ticked again only by the user, because nothing
                // here restores it.
                if (IsApparentEnergySelected() == true)
                {
                    chkboxLkvarh1L.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxLkvarh1L.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule, for chkboxLkvarh2L in the totals group.
        /// </summary>
        private void chkboxLkvarh2L_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxLkvarh2L.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxLkvarh2L.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxLkvarh2L.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule, for chkboxLkvarh3L in the totals group.
        /// </summary>
        private void chkboxLkvarh3L_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxLkvarh3L.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxLkvarh3L.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxLkvarh3L.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule, for chkboxLkvarhSYSL in the totals group.
        /// </summary>
        private void chkboxLkvarhSYSL_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxLkvarhSYSL.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxLkvarhSYSL.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxLkvarhSYSL.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule, for chkboxHkvarh1C. The C-suffixed boxes use the same totals aggregate box as
        /// the L-suffixed ones.
        /// </summary>
        private void chkboxHkvarh1C_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarh1C.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarh1C.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                // Either condition alone is enough to untick this box. Both conditions only add a
                // second error message.
                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxHkvarh1C.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule, for chkboxHkvarh2C in the totals group.
        /// </summary>
        private void chkboxHkvarh2C_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarh2C.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarh2C.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxHkvarh2C.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule, for chkboxHkvarh3C in the totals group.
        /// </summary>
        private void chkboxHkvarh3C_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarh3C.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarh3C.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxHkvarh3C.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule, for chkboxHkvarhSYSC in the totals group.
        /// </summary>
        private void chkboxHkvarhSYSC_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarhSYSC.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarhSYSC.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxHkvarhSYSC.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule, for chkboxLkvarh1C in the totals group.
        /// </summary>
        private void chkboxLkvarh1C_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxLkvarh1C.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxLkvarh1C.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxLkvarh1C.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule, for chkboxLkvarh2C in the totals group.
        /// </summary>
        private void chkboxLkvarh2C_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxLkvarh2C.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxLkvarh2C.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxLkvarh2C.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule, for chkboxLkvarh3C in the totals group.
        /// </summary>
        private void chkboxLkvarh3C_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxLkvarh3C.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxLkvarh3C.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxLkvarh3C.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }
        /// <summary>
        /// Same rule, for chkboxLkvarhSYSC, the last handler checked against the totals aggregate
        /// box.
        /// </summary>
        private void chkboxLkvarhSYSC_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxLkvarhSYSC.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxLkvarhSYSC.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveTotal.IsChecked == true)
                {
                    chkboxLkvarhSYSC.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal")).ToString());
                }
            }
        }

        /// <summary>
        /// From here on the handlers serve the T1 boxes. They keep the same apparent-energy test,
        /// but the aggregate conflict is checked against chkboxAllApparentReactiveT1 and uses its
        /// own message key.
        /// </summary>
        private void chkboxHkvarh1LT1_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarh1LT1.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarh1LT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                // Only the T1 aggregate matters here. A ticked totals aggregate box does not block
                // a T1 box.
                if (chkboxAllApparentReactiveT1.IsChecked == true)
                {
                    chkboxHkvarh1LT1.IsChecked = false;
                    // This key ends in "T1IsChecked", unlike the totals key, so both resource
                    // entries must exist.
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")).ToString());
                }
            }
        }
        /// <summary>
        /// Same T1 rule, for chkboxHkvarh2LT1.
        /// </summary>
        private void chkboxHkvarh2LT1_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarh2LT1.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarh2LT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveT1.IsChecked == true)
                {
                    chkboxHkvarh2LT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")).ToString());
                }
            }
        }
        /// <summary>
        /// Same T1 rule, for chkboxHkvarh3LT1.
        /// </summary>
        private void chkboxHkvarh3LT1_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarh3LT1.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarh3LT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveT1.IsChecked == true)
                {
                    chkboxHkvarh3LT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")).ToString());
                }
            }
        }
        /// <summary>
        /// Same T1 rule, for chkboxHkvarhSYSLT1.
        /// </summary>
        private void chkboxHkvarhSYSLT1_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarhSYSLT1.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarhSYSLT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveT1.IsChecked == true)
                {
                    chkboxHkvarhSYSLT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")).ToString());
                }
            }
        }
        /// <summary>
        /// Same T1 rule, for chkboxLkvarh1LT1.
        /// </summary>
        private void chkboxLkvarh1LT1_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxLkvarh1LT1.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxLkvarh1LT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveT1.IsChecked == true)
                {
                    chkboxLkvarh1LT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")).ToString());
                }
            }
        }
        /// <summary>
        /// Same T1 rule, for chkboxLkvarh2LT1.
        /// </summary>
        private void chkboxLkvarh2LT1_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxLkvarh2LT1.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxLkvarh2LT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveT1.IsChecked == true)
                {
                    chkboxLkvarh2LT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")).ToString());
                }
            }
        }
        /// <summary>
        /// Same T1 rule, for chkboxLkvarhSYSLT1. Its position before the 3LT1 handler has no
        /// effect, because each handler runs only for its own box's event.
        /// </summary>
        private void chkboxLkvarhSYSLT1_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxLkvarhSYSLT1.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxLkvarhSYSLT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveT1.IsChecked == true)
                {
                    chkboxLkvarhSYSLT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")).ToString());
                }
            }
        }
        /// <summary>
        /// Same T1 rule, for chkboxLkvarh3LT1.
        /// </summary>
        private void chkboxLkvarh3LT1_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxLkvarh3LT1.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxLkvarh3LT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveT1.IsChecked == true)
                {
                    chkboxLkvarh3LT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")).ToString());
                }
            }
        }
        /// <summary>
        /// Same T1 rule, for chkboxHkvarh1CT1, the first of the C-suffixed T1 boxes.
        /// </summary>
        private void chkboxHkvarh1CT1_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarh1CT1.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarh1CT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveT1.IsChecked == true)
                {
                    chkboxHkvarh1CT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")).ToString());
                }
            }
        }
        /// <summary>
        /// Same T1 rule, for chkboxHkvarh2CT1.
        /// </summary>
        private void chkboxHkvarh2CT1_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarh2CT1.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarh2CT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveT1.IsChecked == true)
                {
                    chkboxHkvarh2CT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")).ToString());
                }
            }
        }
        /// <summary>
        /// Same T1 rule, for chkboxHkvarh3CT1.
        /// </summary>
        private void chkboxHkvarh3CT1_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarh3CT1.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarh3CT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveT1.IsChecked == true)
                {
                    chkboxHkvarh3CT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")).ToString());
                }
            }
        }
        /// <summary>
        /// Same T1 rule, for chkboxHkvarhSYSCT1.
        /// </summary>
        private void chkboxHkvarhSYSCT1_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxHkvarhSYSCT1.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxHkvarhSYSCT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveT1.IsChecked == true)
                {
                    chkboxHkvarhSYSCT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")).ToString());
                }
            }
        }
        /// <summary>
        /// Same T1 rule, for chkboxLkvarh1CT1.
        /// </summary>
        private void chkboxLkvarh1CT1_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxLkvarh1CT1.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxLkvarh1CT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                if (chkboxAllApparentReactiveT1.IsChecked == true)
                {
                    chkboxLkvarh1CT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")).ToString());
                }
            }
        }
        /// <summary>
        /// Same T1 rule, for chkboxLkvarh2CT1. As in every handler here, a change to the conflict
        /// rules has to be repeated in each copy, because none of them share a helper.
        /// </summary>
        private void chkboxLkvarh2CT1_Checked(object sender, RoutedEventArgs e)
        {
            if (chkboxLkvarh2CT1.IsChecked == true)
            {
                if (IsApparentEnergySelected() == true)
                {
                    chkboxLkvarh2CT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsApparentEnergySelected")).ToString());
                }

                // With both conflicts present this box is set to false twice. The second
                // assignment raises no event because the value is already false, but it still adds
                // the T1 message.
                if (chkboxAllApparentReactiveT1.IsChecked == true)
                {
                    chkboxLkvarh2CT1.IsChecked = false;
                    _callbackMainWindow.ErrorShow((FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked")).ToString());
                }
            }
        }
        #endregion
    }
}
