/*
 * Enforces selection rules among the check boxes of the energy counter control as they are checked
 * or unchecked. A single kVAh box is turned back off right after being checked, with a localized
 * message sent through _callbackMainWindow.ErrorShow, when IsReactiveEnergySelected() returns true
 * or when the "all" box of its group (Total, T1, T2, Partial or Balance) is already checked.
 * Checking one of those "all" boxes clears the single kVAh and kvarh boxes of its group through
 * SetCheckBoxGroup, so the two kinds of selection exclude each other from both directions. The
 * device information boxes and the M-Bus module boxes are tied into groups that are checked and
 * unchecked together, and the remaining handlers change nothing. All of this runs inside WPF
 * Checked and Unchecked events on the UI thread, so a change made by one handler can raise another
 * handler before the first one returns.
 */
using System.Windows;

namespace NorveTia.M_BusMasterApplication
{
	public partial class UserControlEnergyCounter
	{
		/// <summary>
		/// Validates a freshly checked box of the Total group. Two independent tests follow: the
		/// reactive selection test and the Total "all" box test. Each failing test turns the box
		/// back off and shows its own message. The box is left checked only when both tests pass.
		/// Every single-box handler below follows this same shape and differs only in the box it
		/// guards, the "all" box it tests and the message key it uses.
		/// </summary>
		private void chkboxLkVAh3L_Checked(object sender, RoutedEventArgs e)
		{
			// IsChecked is a bool?, so comparing with true excludes both false and null
			// (indeterminate). A Checked event is normally raised with the value true, and this
			// test keeps the handler from acting otherwise.
			if (chkboxLkVAh3L.IsChecked == true)
			{
				// The outcome of IsReactiveEnergySelected() is the only input from outside this
				// handler besides the "all" box, so whatever that helper reads decides whether a
				// kVAh box may be kept.
				if (IsReactiveEnergySelected())
				{
					// Setting IsChecked to false from inside the Checked handler raises the
					// Unchecked event for this box, not Checked, so this handler is not entered
					// again. The box reads false once the handler returns.
					chkboxLkVAh3L.IsChecked = false;
					// FindResource searches the control's resources upward to the application
					// resources and throws if the key is not found, so the key must exist in the
					// loaded resource dictionaries. ToString turns the found resource, normally a
					// string, into the message text passed to the main window.
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// This test runs even when the first test has already turned the box off. For
				// example, with a reactive selection present and the Total box checked, the user
				// sees two messages in a row: the reactive one first, then the Total one.
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxLkVAh3L.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}

		/// <summary>
		/// Same validation as the handler above for this Total-group box: reverted with a message
		/// when reactive energy is selected or when chkboxAllApparentReactiveTotal is checked.
		/// </summary>
		private void chkboxLkVAhSYSL_Checked(object sender, RoutedEventArgs e)
		{
			// Only a transition to true is acted on; null or false leaves the box untouched and
			// shows no message.
			if (chkboxLkVAhSYSL.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					// Reverting here raises this box's Unchecked event, so any logic attached to
					// unchecking runs before ErrorShow is called.
					chkboxLkVAhSYSL.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Tested on its own, without re-reading this box's state, so both messages can
				// appear for one click.
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxLkVAhSYSL.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}



		/// <summary>
		/// Total-group validation for this box, following the same two independent tests as
		/// chkboxLkVAh3L_Checked.
		/// </summary>
		private void chkboxHkVAh1C_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh1C.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					// The rejected box is cleared before the message is shown, so the message
					// appears with the box already off.
					chkboxHkVAh1C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// The Total "all" box and the single boxes of its group are kept mutually
				// exclusive: here from the single-box side, and in
				// chkboxAllApparentReactiveTotal_Checked from the "all" side.
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxHkVAh1C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}

		/// <summary>
		/// Total-group validation for this box: reverted when a reactive energy is selected or the
		/// Total "all" box is checked.
		/// </summary>
		private void chkboxHkVAh2C_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh2C.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh2C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Same Total test and message key as the other Total-group handlers.
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxHkVAh2C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}

		/// <summary>
		/// Total-group validation for this box; a box that passes both tests stays checked with no
		/// message.
		/// </summary>
		private void chkboxHkVAh3C_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh3C.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh3C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// When the Total "all" box is checked, this box cannot stay on. Unchecking the
				// "all" box first lets it be checked again.
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxHkVAh3C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}

		/// <summary>
		/// Total-group validation for this box, using the same reactive test and Total test as its
		/// siblings.
		/// </summary>
		private void chkboxHkVAhSYSC_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAhSYSC.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAhSYSC.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// The second message key refers to the Total "all" box, matching the box tested
				// just above.
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxHkVAhSYSC.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}




		/// <summary>
		/// Total-group validation for this box. Like every single-box handler here, it reacts only
		/// to checking; unchecking it is not handled in this method.
		/// </summary>
		private void chkboxLkVAh1C_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh1C.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh1C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Run after the reactive test, so the message order is fixed: the reactive message
				// first, then the Total message.
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxLkVAh1C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}

		/// <summary>
		/// Total-group validation for this box, reverting it on either failed test.
		/// </summary>
		private void chkboxLkVAh3C_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh3C.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh3C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Example: the user checks chkboxAllApparentReactiveTotal, which clears this box;
				// a later click on this box lands here and is undone with the Total message.
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxLkVAh3C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}

		/// <summary>
		/// Total-group validation for this box, identical in steps to chkboxLkVAh3L_Checked.
		/// </summary>
		private void chkboxLkVAh2C_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh2C.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh2C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Checked regardless of the result of the reactive test above.
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxLkVAh2C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}

		/// <summary>
		/// Last Total-group handler; same two tests and the same two message keys.
		/// </summary>
		private void chkboxLkVAhSYSC_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAhSYSC.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAhSYSC.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Clears this box again whenever the Total "all" box is on.
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxLkVAhSYSC.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}
		}



		/// <summary>
		/// First handler of the T1 group. The steps match the Total group, but the second test
		/// reads chkboxAllApparentReactiveT1 and shows the T1 message key, so the T1 boxes are tied
		/// only to their own "all" box.
		/// </summary>
		private void chkboxHkVAh1LT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh1LT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh1LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Only the T1 "all" box is tested here; the Total, T2, Partial and Balance "all"
				// boxes do not block a T1 box.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAh1LT1.IsChecked = false;
					// The T1 key differs from the Total key, so each group can show its own
					// wording.
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		/// <summary>
		/// T1-group validation for this box: reverted when a reactive energy is selected or when
		/// the T1 "all" box is checked.
		/// </summary>
		private void chkboxHkVAh2LT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh2LT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh2LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Runs independently of the reactive test, so two messages are possible for one
				// click.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAh2LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		/// <summary>
		/// T1-group validation for this box, same two tests as chkboxHkVAh1LT1_Checked.
		/// </summary>
		private void chkboxHkVAh3LT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh3LT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh3LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Keeps this box off while chkboxAllApparentReactiveT1 is on.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAh3LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		/// <summary>
		/// T1-group validation for this box.
		/// </summary>
		private void chkboxHkVAhSYSLT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAhSYSLT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAhSYSLT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Pairs with chkboxAllApparentReactiveT1_Checked, which clears this box when the
				// "all" box is checked.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAhSYSLT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}




		/// <summary>
		/// T1-group validation for this box, following the shared two-test pattern.
		/// </summary>
		private void chkboxLkVAh1LT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh1LT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh1LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// The T1 "all" box wins: this box is turned off and the T1 message is shown.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAh1LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		/// <summary>
		/// T1-group validation for this box.
		/// </summary>
		private void chkboxLkVAh2LT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh2LT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh2LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Same T1 test and key as the other T1 handlers.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAh2LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		/// <summary>
		/// T1-group validation for this box; reverted on either failed test.
		/// </summary>
		private void chkboxLkVAh3LT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh3LT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh3LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Tested after the reactive test and without depending on its result.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAh3LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}
		}

		/// <summary>
		/// T1-group validation for this box.
		/// </summary>
		private void chkboxLkVAhSYSLT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAhSYSLT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAhSYSLT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Blocks this box while the T1 "all" box is checked.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAhSYSLT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}



		/// <summary>
		/// T1-group validation for this box, using the same steps as the other T1 handlers.
		/// </summary>
		private void chkboxHkVAh1CT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh1CT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh1CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Same T1 rule: this box may be on only while chkboxAllApparentReactiveT1 is off.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAh1CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		/// <summary>
		/// T1-group validation for this box.
		/// </summary>
		private void chkboxHkVAh2CT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh2CT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh2CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// T1 "all" box test with the T1 message key.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAh2CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		/// <summary>
		/// T1-group validation for this box.
		/// </summary>
		private void chkboxHkVAh3CT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh3CT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh3CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Reverts the box and reports the T1 message when the T1 "all" box is on.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAh3CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		/// <summary>
		/// T1-group validation for this box.
		/// </summary>
		private void chkboxHkVAhSYSCT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAhSYSCT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAhSYSCT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Same T1 test; both messages can follow one click when both tests fail.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAhSYSCT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}




		/// <summary>
		/// T1-group validation for this box.
		/// </summary>
		private void chkboxLkVAh1CT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh1CT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh1CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// The T1 "all" box check, as in the other T1 handlers.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAh1CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		/// <summary>
		/// T1-group validation for this box.
		/// </summary>
		private void chkboxLkVAh2CT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh2CT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh2CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Turns this box off again while the T1 "all" box is checked.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAh2CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		/// <summary>
		/// T1-group validation for this box.
		/// </summary>
		private void chkboxLkVAh3CT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh3CT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh3CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Same T1 test and key.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAh3CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		/// <summary>
		/// Last T1-group handler; same two tests as the others in the group.
		/// </summary>
		private void chkboxLkVAhSYSCT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAhSYSCT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAhSYSCT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// The T1 "all" box test closes the T1 group's rules from the single-box side.
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAhSYSCT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}
		}



		/// <summary>
		/// First handler of the T2 group. The steps match the Total and T1 groups, but the second
		/// test reads chkboxAllApparentReactiveT2 and uses the T2 message key.
		/// </summary>
		private void chkboxHkVAh1LT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh1LT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh1LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Only the T2 "all" box blocks the T2 boxes; the other groups' "all" boxes play no
				// part here.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxHkVAh1LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());

				}
			}

		}

		/// <summary>
		/// T2-group validation for this box: reverted when a reactive energy is selected or when
		/// the T2 "all" box is checked.
		/// </summary>
		private void chkboxHkVAh2LT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh2LT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh2LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Independent of the reactive test above, so both messages can be shown.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxHkVAh2LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());

				}
			}

		}

		/// <summary>
		/// T2-group validation for this box.
		/// </summary>
		private void chkboxHkVAh3LT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh3LT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh3LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Keeps this box off while chkboxAllApparentReactiveT2 is on.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxHkVAh3LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());

				}
			}

		}

		/// <summary>
		/// T2-group validation for this box.
		/// </summary>
		private void chkboxHkVAhSYSLT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAhSYSLT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAhSYSLT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// Pairs with chkboxAllApparentReactiveT2_Checked, which clears this box from the
				// other side.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxHkVAhSYSLT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());

				}
			}

		}




		/// <summary>
		/// T2-group validation for this box, with the shared two-test pattern.
		/// </summary>
		private void chkboxLkVAh1LT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh1LT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh1LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				// T2 "all" box test with the T2 message key.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxLkVAh1LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());

				}
			}
		}

		/// <summary>
		/// T2-group validation for this box.
		/// </summary>
		private void chkboxLkVAh2LT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh2LT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh2LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// Reverts the box and reports the T2 message when the T2 "all" box is on.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxLkVAh2LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// T2-group validation for this box.
		/// </summary>
		private void chkboxLkVAh3LT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh3LT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh3LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// Same T2 test as its siblings.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxLkVAh3LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// T2-group validation for this box.
		/// </summary>
		private void chkboxLkVAhSYSLT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAhSYSLT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAhSYSLT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// Blocks this box while the T2 "all" box is checked.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxLkVAhSYSLT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// T2-group validation for this box.
		/// </summary>
		private void chkboxHkVAh1CT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh1CT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh1CT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// T2 "all" box test; it runs even if the box was already reverted above.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxHkVAh1CT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// T2-group validation for this box.
		/// </summary>
		private void chkboxHkVAh2CT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh2CT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh2CT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// Same T2 rule and key.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxHkVAh2CT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// T2-group validation for this box.
		/// </summary>
		private void chkboxHkVAh3CT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh3CT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh3CT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// Turns this box off again while chkboxAllApparentReactiveT2 is on.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxHkVAh3CT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// T2-group validation for this box.
		/// </summary>
		private void chkboxHkVAhSYSCT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAhSYSCT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAhSYSCT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// T2 "all" box test with the T2 message key.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxHkVAhSYSCT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// T2-group validation for this box.
		/// </summary>
		private void chkboxLkVAh1CT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh1CT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh1CT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// Same T2 test as the other T2 handlers.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxLkVAh1CT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// T2-group validation for this box.
		/// </summary>
		private void chkboxLkVAh2CT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh2CT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh2CT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// Reverts the box when the T2 "all" box is checked.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxLkVAh2CT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// T2-group validation for this box.
		/// </summary>
		private void chkboxLkVAh3CT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh3CT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh3CT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// T2 "all" box test; two messages follow one click when both tests fail.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxLkVAh3CT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// Last T2-group handler, same steps as the others.
		/// </summary>
		private void chkboxLkVAhSYSCT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAhSYSCT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAhSYSCT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// Closes the T2 group's rules from the single-box side.
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxLkVAhSYSCT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// First handler of the Partial group. It has the same two tests, but the second reads
		/// chkboxAllApparentReactivePartial and uses the Partial message key. The Partial group has
		/// only these four SYS kVAh boxes.
		/// </summary>
		private void chkboxHkVAhSYSLPAR_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAhSYSLPAR.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAhSYSLPAR.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// Only the Partial "all" box is tested for the Partial boxes.
				if (chkboxAllApparentReactivePartial.IsChecked == true)
				{
					chkboxHkVAhSYSLPAR.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactivePartialIsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// Partial-group validation for this box: reverted when a reactive energy is selected or
		/// the Partial "all" box is checked.
		/// </summary>
		private void chkboxLkVAhSYSLPAR_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAhSYSLPAR.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAhSYSLPAR.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// Pairs with chkboxAllApparentReactivePartial_Checked, which clears this box when
				// the "all" box is checked.
				if (chkboxAllApparentReactivePartial.IsChecked == true)
				{
					chkboxLkVAhSYSLPAR.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactivePartialIsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// Partial-group validation for this box.
		/// </summary>
		private void chkboxHkVAhSYSCPAR_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAhSYSCPAR.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAhSYSCPAR.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// Same Partial test and key.
				if (chkboxAllApparentReactivePartial.IsChecked == true)
				{
					chkboxHkVAhSYSCPAR.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactivePartialIsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// Last Partial-group handler, with the same two independent tests.
		/// </summary>
		private void chkboxLkVAhSYSCPAR_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAhSYSCPAR.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAhSYSCPAR.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// Keeps this box off while the Partial "all" box is on.
				if (chkboxAllApparentReactivePartial.IsChecked == true)
				{
					chkboxLkVAhSYSCPAR.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactivePartialIsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// First of the two Balance-group handlers. The second test reads
		/// chkboxAllApparentReactiveBalance, and the failing case shows the message stored under
		/// the chkboxkvarhSYSLBILIsChecked key.
		/// </summary>
		private void chkboxkVAhSYSLBIL_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxkVAhSYSLBIL.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxkVAhSYSLBIL.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// Only the Balance "all" box is tested here.
				if (chkboxAllApparentReactiveBalance.IsChecked == true)
				{
					chkboxkVAhSYSLBIL.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxkvarhSYSLBILIsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// Balance-group validation for this box, with the same steps and the same two message keys
		/// as chkboxkVAhSYSLBIL_Checked.
		/// </summary>
		private void chkboxkVAhSYSCBIL_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxkVAhSYSCBIL.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxkVAhSYSCBIL.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());
				}
				// Turns this box off again while chkboxAllApparentReactiveBalance is on.
				if (chkboxAllApparentReactiveBalance.IsChecked == true)
				{
					chkboxkVAhSYSCBIL.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxkvarhSYSLBILIsChecked").ToString());
				}
			}
		}

		/// <summary>
		/// Clears the 32 single boxes of the Total group: 16 kVAh and 16 kvarh. Setting them to
		/// false raises their Unchecked events, not Checked, so the validators above do not run and
		/// no message is shown. Example: with chkboxLkVAh3L on, checking this box turns it off; a
		/// later click on chkboxLkVAh3L reaches chkboxLkVAh3L_Checked, finds this box on and
		/// reverts it with the Total message. Only checking is handled here, so unchecking this box
		/// leaves the single boxes off.
		/// </summary>
		private void chkboxAllApparentReactiveTotal_Checked(object sender, RoutedEventArgs e)
		{
			// All the apparent and reactive energies are published: the single ones are cleared
			SetCheckBoxGroup(false,
				chkboxHkVAh1L, chkboxHkVAh2L, chkboxHkVAh3L, chkboxHkVAhSYSL,
				chkboxLkVAh1L, chkboxLkVAh2L, chkboxLkVAh3L, chkboxLkVAhSYSL,
				chkboxHkVAh1C, chkboxHkVAh2C, chkboxHkVAh3C, chkboxHkVAhSYSC,
				chkboxLkVAh1C, chkboxLkVAh2C, chkboxLkVAh3C, chkboxLkVAhSYSC,
				chkboxHkvarh1L, chkboxHkvarh2L, chkboxHkvarh3L, chkboxHkvarhSYSL,
				chkboxLkvarh1L, chkboxLkvarh2L, chkboxLkvarh3L, chkboxLkvarhSYSL,
				chkboxHkvarh1C, chkboxHkvarh2C, chkboxHkvarh3C, chkboxHkvarhSYSC,
				chkboxLkvarh1C, chkboxLkvarh2C, chkboxLkvarh3C, chkboxLkvarhSYSC);
		}

		/// <summary>
		/// Same clearing as the Total handler, for the 32 T1 boxes; the T1 single-box handlers then
		/// refuse to be checked while this box stays on.
		/// </summary>
		private void chkboxAllApparentReactiveT1_Checked(object sender, RoutedEventArgs e)
		{
			// All the apparent and reactive energies are published: the single ones are cleared
			SetCheckBoxGroup(false,
				chkboxHkVAh1LT1, chkboxHkVAh2LT1, chkboxHkVAh3LT1, chkboxHkVAhSYSLT1,
				chkboxLkVAh1LT1, chkboxLkVAh2LT1, chkboxLkVAh3LT1, chkboxLkVAhSYSLT1,
				chkboxHkVAh1CT1, chkboxHkVAh2CT1, chkboxHkVAh3CT1, chkboxHkVAhSYSCT1,
				chkboxLkVAh1CT1, chkboxLkVAh2CT1, chkboxLkVAh3CT1, chkboxLkVAhSYSCT1,
				chkboxHkvarh1LT1, chkboxHkvarh2LT1, chkboxHkvarh3LT1, chkboxHkvarhSYSLT1,
				chkboxLkvarh1LT1, chkboxLkvarh2LT1, chkboxLkvarh3LT1, chkboxLkvarhSYSLT1,
				chkboxHkvarh1CT1, chkboxHkvarh2CT1, chkboxHkvarh3CT1, chkboxHkvarhSYSCT1,
				chkboxLkvarh1CT1, chkboxLkvarh2CT1, chkboxLkvarh3CT1, chkboxLkvarhSYSCT1);
		}

		/// <summary>
		/// Same clearing for the 32 T2 boxes, which the T2 single-box handlers guard against while
		/// this box is on.
		/// </summary>
		private void chkboxAllApparentReactiveT2_Checked(object sender, RoutedEventArgs e)
		{
			// All the apparent and reactive energies are published: the single ones are cleared
			SetCheckBoxGroup(false,
				chkboxHkVAh1LT2, chkboxHkVAh2LT2, chkboxHkVAh3LT2, chkboxHkVAhSYSLT2,
				chkboxLkVAh1LT2, chkboxLkVAh2LT2, chkboxLkVAh3LT2, chkboxLkVAhSYSLT2,
				chkboxHkVAh1CT2, chkboxHkVAh2CT2, chkboxHkVAh3CT2, chkboxHkVAhSYSCT2,
				chkboxLkVAh1CT2, chkboxLkVAh2CT2, chkboxLkVAh3CT2, chkboxLkVAhSYSCT2,
				chkboxHkvarh1LT2, chkboxHkvarh2LT2, chkboxHkvarh3LT2, chkboxHkvarhSYSLT2,
				chkboxLkvarh1LT2, chkboxLkvarh2LT2, chkboxLkvarh3LT2, chkboxLkvarhSYSLT2,
				chkboxHkvarh1CT2, chkboxHkvarh2CT2, chkboxHkvarh3CT2, chkboxHkvarhSYSCT2,
				chkboxLkvarh1CT2, chkboxLkvarh2CT2, chkboxLkvarh3CT2, chkboxLkvarhSYSCT2);
		}

		/// <summary>
		/// Clears the 8 Partial boxes, 4 kVAh and 4 kvarh; the Partial single-box handlers then
		/// reject new checks while this box is on.
		/// </summary>
		private void chkboxAllApparentReactivePartial_Checked(object sender, RoutedEventArgs e)
		{
			// All the apparent and reactive energies are published: the single ones are cleared
			SetCheckBoxGroup(false,
				chkboxHkVAhSYSLPAR, chkboxLkVAhSYSLPAR, chkboxHkVAhSYSCPAR, chkboxLkVAhSYSCPAR,
				chkboxHkvarhSYSLPAR, chkboxLkvarhSYSLPAR, chkboxHkvarhSYSCPAR, chkboxLkvarhSYSCPAR);
		}

		/// <summary>
		/// Clears the 4 Balance boxes, two kVAh and two kvarh, matching the Balance single-box
		/// handlers above.
		/// </summary>
		private void chkboxAllApparentReactiveBalance_Checked(object sender, RoutedEventArgs e)
		{
			// All the apparent and reactive energies are published: the single ones are cleared
			SetCheckBoxGroup(false,
				chkboxkVAhSYSLBIL, chkboxkVAhSYSCBIL, chkboxkvarhSYSLBIL, chkboxkvarhSYSCBIL);
		}

		/// <summary>
		/// Checks all five information boxes. Setting a box that is already true raises no Checked
		/// event, so the handlers nest but stop. Trace: checking SN runs this handler;
		/// SetCheckBoxGroup skips SN, sets MODEL, which enters chkboxMODEL_Checked, which sets
		/// TYPE, and so on down to HWVERRC. The innermost call finds all five already true, so each
		/// level unwinds with nothing left to change.
		/// </summary>
		private void chkboxSN_Checked(object sender, RoutedEventArgs e)
		{
			// the energy counter information is published as a whole
			SetCheckBoxGroup(true, chkboxSN, chkboxMODEL, chkboxTYPE, chkboxFWRELEC, chkboxHWVERRC);
		}

		/// <summary>
		/// Unchecks all five information boxes; the same nesting happens as for checking, each box
		/// raising Unchecked once as it goes from true to false.
		/// </summary>
		private void chkboxSN_Unchecked(object sender, RoutedEventArgs e)
		{
			// Turning any one box off turns the whole group off, so the five boxes are kept either
			// all on or all off.
			SetCheckBoxGroup(false, chkboxSN, chkboxMODEL, chkboxTYPE, chkboxFWRELEC, chkboxHWVERRC);
		}

		/// <summary>
		/// Same group rule as chkboxSN_Checked, entered from the MODEL box or from a cascade that
		/// started at another box.
		/// </summary>
		private void chkboxMODEL_Checked(object sender, RoutedEventArgs e)
		{
			// the energy counter information is published as a whole
			SetCheckBoxGroup(true, chkboxSN, chkboxMODEL, chkboxTYPE, chkboxFWRELEC, chkboxHWVERRC);
		}

		/// <summary>
		/// Same group rule as chkboxSN_Unchecked, entered from the MODEL box.
		/// </summary>
		private void chkboxMODEL_Unchecked(object sender, RoutedEventArgs e)
		{
			// Boxes already false raise no event, so the cascade stops after each box has changed
			// once.
			SetCheckBoxGroup(false, chkboxSN, chkboxMODEL, chkboxTYPE, chkboxFWRELEC, chkboxHWVERRC);
		}

		/// <summary>
		/// Same group rule, entered from the TYPE box.
		/// </summary>
		private void chkboxTYPE_Checked(object sender, RoutedEventArgs e)
		{
			// the energy counter information is published as a whole
			SetCheckBoxGroup(true, chkboxSN, chkboxMODEL, chkboxTYPE, chkboxFWRELEC, chkboxHWVERRC);
		}

		/// <summary>
		/// Same group rule for unchecking, entered from the TYPE box.
		/// </summary>
		private void chkboxTYPE_Unchecked(object sender, RoutedEventArgs e)
		{
			// Clears the five information boxes together.
			SetCheckBoxGroup(false, chkboxSN, chkboxMODEL, chkboxTYPE, chkboxFWRELEC, chkboxHWVERRC);
		}

		/// <summary>
		/// Same group rule, entered from the FWRELEC box.
		/// </summary>
		private void chkboxFWRELEC_Checked(object sender, RoutedEventArgs e)
		{
			// the energy counter information is published as a whole
			SetCheckBoxGroup(true, chkboxSN, chkboxMODEL, chkboxTYPE, chkboxFWRELEC, chkboxHWVERRC);
		}

		/// <summary>
		/// Same group rule for unchecking, entered from the FWRELEC box.
		/// </summary>
		private void chkboxFWRELEC_Unchecked(object sender, RoutedEventArgs e)
		{
			// Clears the five information boxes together.
			SetCheckBoxGroup(false, chkboxSN, chkboxMODEL, chkboxTYPE, chkboxFWRELEC, chkboxHWVERRC);
		}

		/// <summary>
		/// Same group rule, entered from the HWVERRC box.
		/// </summary>
		private void chkboxHWVERRC_Checked(object sender, RoutedEventArgs e)
		{
			// the energy counter information is published as a whole
			SetCheckBoxGroup(true, chkboxSN, chkboxMODEL, chkboxTYPE, chkboxFWRELEC, chkboxHWVERRC);
		}

		/// <summary>
		/// Same group rule for unchecking, entered from the HWVERRC box.
		/// </summary>
		private void chkboxHWVERRC_Unchecked(object sender, RoutedEventArgs e)
		{
			// The last of the five information boxes; the list and its order match the other group
			// calls, so any box may start the cascade.
			SetCheckBoxGroup(false, chkboxSN, chkboxMODEL, chkboxTYPE, chkboxFWRELEC, chkboxHWVERRC);
		}

		/// <summary>
		/// Empty handler: toggling this box changes no other box and shows no message.
		/// </summary>
		private void chkboxCTVALUE_Checked(object sender, RoutedEventArgs e)
		{
			// The check box is read on its own when the published information is set
		}

		/// <summary>
		/// Empty handler for the same box; unchecking has no immediate effect either.
		/// </summary>
		private void chkboxCTVALUE_Unchecked(object sender, RoutedEventArgs e)
		{
			// The check box is read on its own when the published information is set
		}

		/// <summary>
		/// Empty handler: this box is not tied to any group or validation in this file.
		/// </summary>
		private void chkboxFSAVALUE_Checked(object sender, RoutedEventArgs e)
		{
			// The check box is read on its own when the published information is set
		}

		/// <summary>
		/// Empty handler; unchecking this box has no immediate effect.
		/// </summary>
		private void chkboxFSAVALUE_Unchecked(object sender, RoutedEventArgs e)
		{
			// The check box is read on its own when the published information is set
		}

		/// <summary>
		/// Empty handler: this box stands alone, with no group or validation.
		/// </summary>
		private void chkboxFWREL2_Checked(object sender, RoutedEventArgs e)
		{
			// The check box is read on its own when the published information is set
		}

		/// <summary>
		/// Empty handler; unchecking this box has no immediate effect.
		/// </summary>
		private void chkboxFWREL2_Unchecked(object sender, RoutedEventArgs e)
		{
			// The check box is read on its own when the published information is set
		}

		/// <summary>
		/// Empty handler: toggling this box changes no other control.
		/// </summary>
		private void chkboxWiringMode_Checked(object sender, RoutedEventArgs e)
		{
			// The check box is read on its own when the published information is set
		}

		/// <summary>
		/// Empty handler; unchecking has no immediate effect.
		/// </summary>
		private void chkboxWiringMode_Unchecked(object sender, RoutedEventArgs e)
		{
			// The check box is read on its own when the published information is set
		}

		/// <summary>
		/// Checks all three M-Bus module boxes. The cascade is like the information group but only
		/// three deep: checking FWRELMBUSMODULE sets HWRELMBUSMODULE, whose handler sets
		/// FABRICATIONNUMBER, whose handler finds all three already on.
		/// </summary>
		private void chkboxFWRELMBUSMODULE_Checked(object sender, RoutedEventArgs e)
		{
			// the M-Bus module information is published as a whole
			SetCheckBoxGroup(true, chkboxFWRELMBUSMODULE, chkboxHWRELMBUSMODULE, chkboxFABRICATIONNUMBER);
		}

		/// <summary>
		/// Unchecks all three M-Bus module boxes, so the group is either fully on or fully off.
		/// </summary>
		private void chkboxFWRELMBUSMODULE_Unchecked(object sender, RoutedEventArgs e)
		{
			// Boxes already false raise no Unchecked, which ends the cascade after each box has
			// changed once.
			SetCheckBoxGroup(false, chkboxFWRELMBUSMODULE, chkboxHWRELMBUSMODULE, chkboxFABRICATIONNUMBER);
		}

		/// <summary>
		/// Same M-Bus module group rule, entered from the HWRELMBUSMODULE box.
		/// </summary>
		private void chkboxHWRELMBUSMODULE_Checked(object sender, RoutedEventArgs e)
		{
			// the M-Bus module information is published as a whole
			SetCheckBoxGroup(true, chkboxFWRELMBUSMODULE, chkboxHWRELMBUSMODULE, chkboxFABRICATIONNUMBER);
		}

		/// <summary>
		/// Same group rule for unchecking, entered from the HWRELMBUSMODULE box.
		/// </summary>
		private void chkboxHWRELMBUSMODULE_Unchecked(object sender, RoutedEventArgs e)
		{
			// Clears the three M-Bus module boxes together.
			SetCheckBoxGroup(false, chkboxFWRELMBUSMODULE, chkboxHWRELMBUSMODULE, chkboxFABRICATIONNUMBER);
		}

		/// <summary>
		/// Same M-Bus module group rule, entered from the FABRICATIONNUMBER box.
		/// </summary>
		private void chkboxFABRICATIONNUMBER_Checked(object sender, RoutedEventArgs e)
		{
			// the M-Bus module information is published as a whole
			SetCheckBoxGroup(true, chkboxFWRELMBUSMODULE, chkboxHWRELMBUSMODULE, chkboxFABRICATIONNUMBER);
		}

		/// <summary>
		/// Same group rule for unchecking, entered from the FABRICATIONNUMBER box.
		/// </summary>
		private void chkboxFABRICATIONNUMBER_Unchecked(object sender, RoutedEventArgs e)
		{
			// Clears the three M-Bus module boxes together.
			SetCheckBoxGroup(false, chkboxFWRELMBUSMODULE, chkboxHWRELMBUSMODULE, chkboxFABRICATIONNUMBER);
		}

		/// <summary>
		/// Empty handler: choosing this radio button changes nothing else in this control.
		/// </summary>
		private void radiobuttonDeviceCommandAddressingModePrimary_Checked(object sender, RoutedEventArgs e)
		{
			// The addressing mode is read when the command is sent (SendSelectedDeviceCommand)
		}

		/// <summary>
		/// Empty handler, the counterpart of the primary addressing mode handler.
		/// </summary>
		private void radiobuttonDeviceCommandAddressingModeSecondary_Checked(object sender, RoutedEventArgs e)
		{
			// The addressing mode is read when the command is sent (SendSelectedDeviceCommand)
		}

		/// <summary>
		/// Sets every box passed in to the same state and is used by both the "all" handlers and
		/// the grouped boxes. An empty list does nothing. A null element throws a
		/// NullReferenceException at the point it is reached, after the earlier boxes have already
		/// been set.
		/// </summary>
		private static void SetCheckBoxGroup(bool isChecked, params System.Windows.Controls.CheckBox[] group)
		{
			// Boxes are set in the order given. Each change raises its Checked or Unchecked event
			// synchronously, so other handlers, including ones that call this method again, run in
			// the middle of the loop.
			foreach (System.Windows.Controls.CheckBox checkBox in group)
			{
				// Setting a box to the value it already holds raises no event, which is what lets
				// the grouped handlers call this method on their own members without looping
				// forever.
				checkBox.IsChecked = isChecked;
			}
		}
	}
}
