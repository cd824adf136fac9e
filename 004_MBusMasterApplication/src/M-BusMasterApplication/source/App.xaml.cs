/*
 * Handles startup arguments: when any argument is exactly "/install", it calls WindowMain's
 * customization routine and then asks the application to shut down; with no arguments, startup
 * continues normally.
 */
using System.Windows;

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
            : base()
        {
        }
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ProcessCommandLine(e);
        }

        private void ProcessCommandLine(StartupEventArgs e)
        {
            if (e.Args == null) return;
            if (e.Args.Length == 0) return;
            foreach (var item in e.Args)
            {
                if (item == "/install")
                {
                    WindowMain.EncryptApplicationCustomizationResaleSpecificCustomer();
                    // Shutdown does not end the foreach, so each further "/install" argument runs
                    // the routine again.
                    Application.Current.Shutdown();
                }
            }
        }

    }
}
