using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;
using log4net;

namespace NorveTia.PelsaRex
{
	/// <summary>
	/// Module to exchange messages with the STD field device.
	/// </summary>
	public class MeasureDeviceProtocolSTD: ModuleBase
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(MeasureDeviceProtocolSTD));

		/// <summary>
		/// Callback function when connection points gathers data to transfer to the field device.
		/// </summary>
		/// <remarks>
		/// The request is framed with the ASCII STX character (02h) at the start and the ASCII ETX character (03h) at the end,
		/// then the block check character is appended.
		/// </remarks>
		/// <param name="data">Request to the field device.</param>
		/// <param name="module">Backoffice module delivering the message.</param>
		[AttributeConnectionPointInput("InputFromHost", false)]
		private void OnInputFromHost(ConnectionPointTypeString data, ModuleBase module)
		{
			ConnectionPointTypeString tmpOutputFromHost = new ConnectionPointTypeString(data);

			char bcc = '\0';

			tmpOutputFromHost.Buffer = data.Buffer.Insert(0, "\x02");
			tmpOutputFromHost.Buffer += "\x03";

			for (int i = 0; i < tmpOutputFromHost.Buffer.Length; i++)
			{
				bcc = (char)(bcc ^ tmpOutputFromHost.Buffer[i]);
			}
			tmpOutputFromHost.Buffer = tmpOutputFromHost.Buffer + bcc;
			_outputForField.Send(tmpOutputFromHost, this);
		}

		/// <summary>
		/// Callback function when connection points gathers data to transfer to the backoffice.
		/// </summary>
		/// <remarks>
		/// The datagram is cleaned by remove the ASCII STX, ASCII ETX and the check character. The check character is verified.
		/// Datagram are forwarded only if the check confirms.
		/// </remarks>
		/// <param name="data">Datagram to forward to the backoffice.</param>
		/// <param name="module">Field device module delivering the datagram.</param>
		[AttributeConnectionPointInput("InputFromDevice", false)]
		private void OnInputFromDevice(ConnectionPointTypeString data, ModuleBase module)
		{
			ConnectionPointTypeString tmpOutputFromDevice = new ConnectionPointTypeString(data);

			char bcc = '\0';

			if (tmpOutputFromDevice.Buffer.StartsWith("\x02"))
			{
				tmpOutputFromDevice.Buffer = data.Buffer.Remove(0, 1);
			}
			if (tmpOutputFromDevice.Buffer.Contains("\x03"))
			{
				tmpOutputFromDevice.Buffer = tmpOutputFromDevice.Buffer.Substring(0, tmpOutputFromDevice.Buffer.IndexOf("\x03"));
			}

			if (data.Buffer.Length < tmpOutputFromDevice.Buffer.Length + 3)
			{
				_logger.Warn("BCC Missing: " + data.Buffer);
				return;
			}

			string controlString = "\x02" + tmpOutputFromDevice.Buffer + "\x03";
			for (int i = 0; i < controlString.Length; i++)
			{
				bcc = (char)(bcc ^ controlString[i]);
			}
			if (bcc.ToString() != data.Buffer.Substring(data.Buffer.IndexOf("\x03") + 1, 1))
			{
				_logger.Warn("BCC Error: " + data.Buffer);
				return;
			}

			_outputForHost.Send(tmpOutputFromDevice, this);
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
		/// Instance of output connection point used to deliver requests to the field device.
		/// </summary>
		[AttributeConnectionPointOutput("OutputForDevice")]
		private ConnectionPointOutput<ConnectionPointTypeString> _outputForField = new ConnectionPointOutput<ConnectionPointTypeString>("OutputForDevice");

		/// <summary>
		/// Instance of output connection point used to deliver responses to the backoffice.
		/// </summary>
		[AttributeConnectionPointOutput("OutputForHost")]
		private ConnectionPointOutput<ConnectionPointTypeString> _outputForHost = new ConnectionPointOutput<ConnectionPointTypeString>("OutputForHost");
	}
}
