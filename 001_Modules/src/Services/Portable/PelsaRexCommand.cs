using System.ServiceModel;
using NorveTia.ModuleLibrary.ConnectionPoints;

namespace NorveTia.PelsaRex
{
    [ServiceContract(CallbackContract = typeof(IPelsaRexNotification))]
    public interface IPelsaRexCommand
    {
        [OperationContract]
        void KeepAlive();
        [OperationContract]
        void ExecuteCommand(ConnectionPointTypeModuleCommand command);
        [OperationContract]
        void ExecuteFieldDeviceCommand(ConnectionPointTypeDeviceCommand command);
    }

    public interface IPelsaRexNotification
    {
        [OperationContract]
        void OnCommandReply(ConnectionPointTypeModuleCommandReply reply);
        [OperationContract]
        void OnFieldDeviceData(ConnectionPointTypeDeviceData data);
        [OperationContract]
        void OnFieldDeviceDiagnostic(ConnectionPointTypeDeviceDiagnostic diagnostic);
        [OperationContract]
        void OnFieldDeviceCommandReply(ConnectionPointTypeDeviceCommandReply reply);
    }
}
