using System;
using System.Collections.Generic;
using System.ServiceModel;
using log4net;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;

namespace NorveTia.PelsaRex
{
	/// <summary>
	/// PelsaRex server endpoint: the module that stands for the connected clients.
	/// </summary>
	/// <remarks>
	/// It hosts the IPelsaRexCommand service (configured in the host program's configuration file),
	/// executes the clients' module commands through the module loader that created it,
	/// sends their field device commands on ClientFieldDeviceCommand, and calls every connected client back
	/// with the device messages that reach InputFieldDeviceMessage.
	/// </remarks>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class DedaloWcfProxyClient : ModuleBase, IPelsaRexCommand
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(DedaloWcfProxyClient));

		private ServiceHost _serviceHost;
		private Dictionary<string, IPelsaRexNotification> _clients = new Dictionary<string, IPelsaRexNotification>();

		/// <summary>
		/// Instance of output connection point used to deliver the clients' field device commands.
		/// </summary>
		[AttributeConnectionPointOutput("ClientFieldDeviceCommand")]
		private ConnectionPointOutput<ConnectionPointTypeDeviceCommand> _outputClientFieldDeviceCommand = new ConnectionPointOutput<ConnectionPointTypeDeviceCommand>("ClientFieldDeviceCommand");

		/// <summary>
		/// Callback function when connection points gathers a device message to deliver to the clients.
		/// </summary>
		/// <param name="message">Device data, diagnostic or command reply.</param>
		/// <param name="module">Module that delivered the message.</param>
		[AttributeConnectionPointInput("InputFieldDeviceMessage", false)]
		private void OnInputFieldDeviceMessage(ConnectionPointTypeDeviceMessage message, ModuleBase module)
		{
			if (message is ConnectionPointTypeDeviceData)
			{
				ConnectionPointTypeDeviceData data = new ConnectionPointTypeDeviceData((ConnectionPointTypeDeviceData)message);
				data.Sender = null;
				NotifyClients(client => client.OnFieldDeviceData(data));
			}
			else if (message is ConnectionPointTypeDeviceDiagnostic)
			{
				ConnectionPointTypeDeviceDiagnostic diagnostic = new ConnectionPointTypeDeviceDiagnostic((ConnectionPointTypeDeviceDiagnostic)message);
				diagnostic.Sender = null;
				NotifyClients(client => client.OnFieldDeviceDiagnostic(diagnostic));
			}
			else if (message is ConnectionPointTypeDeviceCommandReply)
			{
				ConnectionPointTypeDeviceCommandReply reply = new ConnectionPointTypeDeviceCommandReply((ConnectionPointTypeDeviceCommandReply)message);
				reply.Sender = null;
				NotifyClients(client => client.OnFieldDeviceCommandReply(reply));
			}
		}

		/// <summary>
		/// Keeps the calling client's session and registers it for the notifications.
		/// </summary>
		public void KeepAlive()
		{
			RegisterClient();
		}

		/// <summary>
		/// Executes a module command: creates an instance, creates a wire or destroys an instance, then replies to the client.
		/// </summary>
		/// <param name="command">The module command.</param>
		public void ExecuteCommand(ConnectionPointTypeModuleCommand command)
		{
			IPelsaRexNotification client = RegisterClient();

			ConnectionPointTypeModuleCommandReply reply = new ConnectionPointTypeModuleCommandReply();
			reply.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.CommandReply;
			reply.TimeStamp = DateTime.Now;
			reply.CommandIdentifier = command.CommandIdentifier;
			reply.CommandState = ConnectionPointTypeModuleCommandReply.CommandExecutionState.Executed;
			try
			{
				Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string> parameters = command.CommandParameterCollection;
				switch (command.CommandType)
				{
					case ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleInstance:
						string configuration;
						parameters.TryGetValue(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleConfiguration, out configuration);
						Loader.CreateModule(string.Format("<Module assembly=\"{0}\" type=\"{1}\" nickname=\"{2}\"><Configuration>{3}</Configuration></Module>",
						                                  parameters[ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleAssembly],
						                                  parameters[ConnectionPointTypeModuleCommand.CommandParameterIdentifier.ModuleType],
						                                  parameters[ConnectionPointTypeModuleCommand.CommandParameterIdentifier.InstanceNickname],
						                                  configuration), true);
						break;
					case ConnectionPointTypeModuleCommand.CommandTypeIdentifier.AddModuleWire:
						Loader.CreateWire(parameters[ConnectionPointTypeModuleCommand.CommandParameterIdentifier.WireConfiguration]);
						break;
					case ConnectionPointTypeModuleCommand.CommandTypeIdentifier.RemoveModuleInstance:
						ModuleBase module = Loader.FindModule(parameters[ConnectionPointTypeModuleCommand.CommandParameterIdentifier.InstanceNickname]);
						if (null == module)
						{
							throw new ArgumentException("Unknown module " + parameters[ConnectionPointTypeModuleCommand.CommandParameterIdentifier.InstanceNickname]);
						}
						Loader.DestroyModule(module, true);
						break;
					default:
						throw new NotSupportedException("Unsupported module command " + command.CommandType);
				}
				_logger.InfoFormat("Module command {0} {1} executed", command.CommandType, command.CommandIdentifier);
			}
			catch (Exception ex)
			{
				_logger.WarnFormat("Module command {0} {1} refused: {2}", command.CommandType, command.CommandIdentifier, ex.Message);
				reply.CommandState = ConnectionPointTypeModuleCommandReply.CommandExecutionState.Refused;
			}

			try
			{
				client.OnCommandReply(reply);
			}
			catch (Exception ex)
			{
				_logger.WarnFormat("Client unreachable: {0}", ex.Message);
				UnregisterClient(client);
			}
		}

		/// <summary>
		/// Sends a field device command to the device modules.
		/// </summary>
		/// <param name="command">The field device command.</param>
		public void ExecuteFieldDeviceCommand(ConnectionPointTypeDeviceCommand command)
		{
			RegisterClient();
			_outputClientFieldDeviceCommand.Send(command, this);
		}

		/// <summary>
		/// Run function of the module: opens the service.
		/// </summary>
		public override void Run()
		{
			_serviceHost = new ServiceHost(this);
			_serviceHost.Open();
			_logger.Info("Started");
		}

		/// <summary>
		/// Shutdown function of the module: closes the service.
		/// </summary>
		public override void Shutdown()
		{
			_serviceHost.Abort();
			_serviceHost = null;
			_logger.Info("Stopped");
		}

		private IPelsaRexNotification RegisterClient()
		{
			string session = OperationContext.Current.SessionId;
			IPelsaRexNotification client;
			lock (_clients)
			{
				if (!_clients.TryGetValue(session, out client))
				{
					client = OperationContext.Current.GetCallbackChannel<IPelsaRexNotification>();
					_clients.Add(session, client);
					((ICommunicationObject)client).Closed += (sender, e) => UnregisterClient(client);
					((ICommunicationObject)client).Faulted += (sender, e) => UnregisterClient(client);
					_logger.Info("Client connected");
				}
			}
			return client;
		}

		private void UnregisterClient(IPelsaRexNotification client)
		{
			lock (_clients)
			{
				foreach (KeyValuePair<string, IPelsaRexNotification> pair in _clients)
				{
					if (pair.Value == client)
					{
						_clients.Remove(pair.Key);
						_logger.Info("Client disconnected");
						break;
					}
				}
			}
		}

		private void NotifyClients(Action<IPelsaRexNotification> notification)
		{
			IPelsaRexNotification[] clients;
			lock (_clients)
			{
				clients = new IPelsaRexNotification[_clients.Count];
				_clients.Values.CopyTo(clients, 0);
			}
			foreach (IPelsaRexNotification client in clients)
			{
				try
				{
					notification(client);
				}
				catch (Exception ex)
				{
					_logger.WarnFormat("Client unreachable: {0}", ex.Message);
					UnregisterClient(client);
				}
			}
		}
	}
}
