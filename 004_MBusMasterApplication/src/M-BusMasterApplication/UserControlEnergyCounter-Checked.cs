using System.Windows;

namespace NorveTia.M_BusMasterApplication
{
	public partial class UserControlEnergyCounter
	{
		private void chkboxLkVAh3L_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh3L.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh3L.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxLkVAh3L.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}

		private void chkboxLkVAhSYSL_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAhSYSL.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAhSYSL.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxLkVAhSYSL.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}



		private void chkboxHkVAh1C_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh1C.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh1C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxHkVAh1C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}

		private void chkboxHkVAh2C_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh2C.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh2C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxHkVAh2C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}

		private void chkboxHkVAh3C_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh3C.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh3C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxHkVAh3C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}

		private void chkboxHkVAhSYSC_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAhSYSC.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAhSYSC.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxHkVAhSYSC.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}




		private void chkboxLkVAh1C_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh1C.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh1C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxLkVAh1C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}

		private void chkboxLkVAh3C_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh3C.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh3C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxLkVAh3C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}

		private void chkboxLkVAh2C_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh2C.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh2C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxLkVAh2C.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}

		}

		private void chkboxLkVAhSYSC_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAhSYSC.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAhSYSC.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveTotal.IsChecked == true)
				{
					chkboxLkVAhSYSC.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveTotal").ToString());

				}
			}
		}



		private void chkboxHkVAh1LT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh1LT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh1LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAh1LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		private void chkboxHkVAh2LT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh2LT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh2LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAh2LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		private void chkboxHkVAh3LT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh3LT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh3LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAh3LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		private void chkboxHkVAhSYSLT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAhSYSLT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAhSYSLT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAhSYSLT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}




		private void chkboxLkVAh1LT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh1LT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh1LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAh1LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		private void chkboxLkVAh2LT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh2LT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh2LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAh2LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		private void chkboxLkVAh3LT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh3LT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh3LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAh3LT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}
		}

		private void chkboxLkVAhSYSLT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAhSYSLT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAhSYSLT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAhSYSLT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}



		private void chkboxHkVAh1CT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh1CT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh1CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAh1CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		private void chkboxHkVAh2CT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh2CT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh2CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAh2CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		private void chkboxHkVAh3CT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh3CT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh3CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAh3CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		private void chkboxHkVAhSYSCT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAhSYSCT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAhSYSCT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxHkVAhSYSCT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}




		private void chkboxLkVAh1CT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh1CT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh1CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAh1CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		private void chkboxLkVAh2CT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh2CT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh2CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAh2CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		private void chkboxLkVAh3CT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh3CT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh3CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAh3CT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}

		}

		private void chkboxLkVAhSYSCT1_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAhSYSCT1.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAhSYSCT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT1.IsChecked == true)
				{
					chkboxLkVAhSYSCT1.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT1IsChecked").ToString());

				}
			}
		}



		private void chkboxHkVAh1LT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh1LT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh1LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxHkVAh1LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());

				}
			}

		}

		private void chkboxHkVAh2LT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh2LT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh2LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxHkVAh2LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());

				}
			}

		}

		private void chkboxHkVAh3LT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAh3LT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAh3LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxHkVAh3LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());

				}
			}

		}

		private void chkboxHkVAhSYSLT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxHkVAhSYSLT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxHkVAhSYSLT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxHkVAhSYSLT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());

				}
			}

		}




		private void chkboxLkVAh1LT2_Checked(object sender, RoutedEventArgs e)
		{
			if (chkboxLkVAh1LT2.IsChecked == true)
			{
				if (IsReactiveEnergySelected())
				{
					chkboxLkVAh1LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_IsReactiveEnergySelected").ToString());

				}
				if (chkboxAllApparentReactiveT2.IsChecked == true)
				{
					chkboxLkVAh1LT2.IsChecked = false;
					_callbackMainWindow.ErrorShow(this.FindResource("Globalization_UserControlEnergyCounter_ErrorShow_chkboxAllApparentReactiveT2IsChecked").ToString());

				}
			}
		}
	}
}
