/*
 * Handles the send-command click by disabling the button, refreshing its layout, then passing the
 * same sender and arguments to SendSelectedDeviceCommand.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorveTia.M_BusMasterApplication
{
    public partial class UserControlEnergyCounter
      : UserControl, IUserControlCommand
    {
        private void buttonSendCommand_Click(object sender, RoutedEventArgs e)
        {
            // Evitiamo che l'utente invii piú volte lo stesso comando
            buttonSendCommand.IsEnabled = false;
            // Forces a layout update before the send starts.
            buttonSendCommand.UpdateLayout();

            SendSelectedDeviceCommand(sender, e);
        }
    }
}
