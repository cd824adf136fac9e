/*
 * Defines a duplex WCF contract: clients call the command operations, and the service pushes
 * replies, device data and diagnostics back over the callback channel.
 */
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
        /// <summary>
        /// One-way callbacks let the service send without waiting for a reply message, so faults
        /// raised in the client's handlers are not returned to the service.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnCommandReply(ConnectionPointTypeModuleCommandReply reply);
        [OperationContract(IsOneWay = true)]
        void OnFieldDeviceData(ConnectionPointTypeDeviceData data);
        [OperationContract(IsOneWay = true)]
        void OnFieldDeviceDiagnostic(ConnectionPointTypeDeviceDiagnostic diagnostic);
        [OperationContract(IsOneWay = true)]
        void OnFieldDeviceCommandReply(ConnectionPointTypeDeviceCommandReply reply);
    }
}
