/*
 * Lists the calls a host window makes into a user control: start and stop it, report whether the
 * server is reachable, reload interface resources, and pass in device command replies, diagnostics
 * and device data.
 */
using NorveTia.ModuleLibrary.ConnectionPoints;

namespace NorveTia.M_BusMasterApplication
{
    public interface IUserControlCommand
    {
        void Start(bool isReachable);
        void Stop();
        void UpdateServerConnectionStatus(bool isReachable);
        void ReloadUserInterfaceResources();

        void HandleDeviceCommandReply(ConnectionPointTypeDeviceCommandReply reply);

        void HandleDiagnostic(ConnectionPointTypeDeviceDiagnostic diagnostic);

        void HandleDeviceData(ConnectionPointTypeDeviceData data);

    }
}
