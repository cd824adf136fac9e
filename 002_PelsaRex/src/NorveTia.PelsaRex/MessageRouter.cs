using NorveTia.ModuleLibrary.Modules;
using log4net;
using NorveTia.ModuleLibrary.ConnectionPoints;

namespace NorveTia.PelsaRex
{
	/// <summary>
	/// Message router for PelsaRex traffic.
	/// </summary>
	/// 
	/// <remarks>
	/// This module handles traffic from:
	/// <list type="bullet">
	/// <item>
	/// <description>
	/// Field device master to the field device.
	/// </description>
	/// </item>
	/// <item>
	/// <description>
	/// Field device to field device master.
	/// </description>
	/// </item>
	/// <item>
	/// <description>
	/// Field device master to measure point module.
	/// </description>
	/// </item>
	/// <item>
	/// <description>
	/// Measure point module to field device master.
	/// </description>
	/// </item>
	/// <item>
	/// <description>
	/// Measure point module to backoffice.
	/// </description>
	/// </item>
	/// <item>
	/// <description>
	/// Backoffice to measure point module.
	/// </description>
	/// </item>
	/// </list>
	/// </remarks>
	public class MessageRouter: ModuleBase
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(MessageRouter));

		/// <summary>
		/// Callback function when connection points gathers data to transfer to the measure point module.
		/// </summary>
		/// <param name="data">Message to deliver to the measure point module.</param>
		/// <param name="module">Module that delivered the message.</param>
		[AttributeConnectionPointInput("InputFieldDeviceMessage", false)]
		private void OnInputFieldDeviceMessage(ConnectionPointTypeDeviceMessage data, ModuleBase module)
		{
			_outputFieldDeviceMessage.Send(data, this);
		}

		/// <summary>
		/// Callback function when connection points gathers data to transfer to the field device master.
		/// </summary>
		/// <param name="data">Module command reply to deliver to the field device master.</param>
		/// <param name="module">Module that delivered the message.</param>
		[AttributeConnectionPointInput("InputModuleCommandReply", false)]
		private void OnInputModuleCommandReply(ConnectionPointTypeModuleCommandReply data, ModuleBase module)
		{
			_outputModuleCommandReply.Send(data, this);
		}

		/// <summary>
		/// Callback function when connection points gathers data to transfer to the measure point module.
		/// </summary>
		/// <param name="data">Module command to deliver to the measure point module.</param>
		/// <param name="module">Module that delivered the module command.</param>
		[AttributeConnectionPointInput("InputModuleCommand", false)]
		private void OnInputModuleCommand(ConnectionPointTypeModuleCommand data, ModuleBase module)
		{
			_outputModuleCommand.Send(data, this);
		}

		/// <summary>
		/// Callback function when connection points gathers data to transfer to the field device.
		/// </summary>
		/// <param name="data">Field command to deliver to the field device.</param>
		/// <param name="module">Module that delivered the field command.</param>
		[AttributeConnectionPointInput("InputFieldDeviceCommand", false)]
		private void OnInputFieldDeviceCommand(ConnectionPointTypeDeviceMessage data, ModuleBase module)
		{
			_outputFieldDeviceCommand.Send(data, this);
		}

		/// <summary>
		/// Run function of the module.
		/// </summary>
		public override void Run()
		{
			_logger.Info("Started");
		}

		/// <summary>
		/// Shutdown function of the module.
		/// </summary>
		public override void Shutdown()
		{
			_logger.Info("Stopped");
		}

		/// <summary>
		/// Instance of output connection point used to deliver measure point module messages to the field device master.
		/// </summary>
		[AttributeConnectionPointOutput("OutputFieldDeviceMessage")]
		private ConnectionPointOutput<ConnectionPointTypeDeviceMessage> _outputFieldDeviceMessage = new ConnectionPointOutput<ConnectionPointTypeDeviceMessage>("OutputFieldDeviceMessage");

		/// <summary>
		/// Instance of output connection point used to deliver module command replies to the measure point module.
		/// </summary>
		[AttributeConnectionPointOutput("OutputModuleCommandReply")]
		private ConnectionPointOutput<ConnectionPointTypeModuleCommandReply> _outputModuleCommandReply = new ConnectionPointOutput<ConnectionPointTypeModuleCommandReply>("OutputModuleCommandReply");

		/// <summary>
		/// Instance of output connection point used to deliver module commands to the field device master.
		/// </summary>
		[AttributeConnectionPointOutput("OutputModuleCommand")]
		private ConnectionPointOutput<ConnectionPointTypeModuleCommand> _outputModuleCommand = new ConnectionPointOutput<ConnectionPointTypeModuleCommand>("OutputModuleCommand");

		/// <summary>
		/// Instance of output connection point used to deliver field commands to field device master.
		/// </summary>
		[AttributeConnectionPointOutput("OutputFieldDeviceCommand")]
		private ConnectionPointOutput<ConnectionPointTypeDeviceMessage> _outputFieldDeviceCommand = new ConnectionPointOutput<ConnectionPointTypeDeviceMessage>("OutputFieldDeviceCommand");

	}
}
