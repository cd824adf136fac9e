using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO.Ports;
using log4net;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.UtilityLibrary;
namespace NorveTia.ModuleLibrary.Modules
{
	/// <summary>
	/// This class implements a module to handle the RS232 communication port.
	/// </summary>
	class MediaHandlerRs232 : ModuleBase
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(MediaHandlerRs232));

		/// <summary>
		/// Output connection point.
		/// </summary>
		[AttributeConnectionPointOutput("Output")]
		private ConnectionPointOutput<ConnectionPointTypeString> _output = new ConnectionPointOutput<ConnectionPointTypeString>("Output");

		//Data
		private Queue _queueInputConnectorStream;
		private Thread _thread;
		private AutoResetEvent _eventThreadShutdown;
		private AutoResetEvent _eventOnInput;
		private int _threadSleepTime = 50;
		private bool _flagThreadShutdown;
		private SerialPort _deviceSerialPort;
		private int _timeoutSerialPortWrite = 2000;

		/// <summary>
		/// Name of the serial port used for RS-232 communication.
		/// </summary>
		[AttributeConfigurableParameter()]
		public string PortName { get; set; }
		/// <summary>
		/// Bits per second.
		/// </summary>
		[AttributeConfigurableParameter()]
		public int BaudRate { get; set; }
		/// <summary>
		/// Parity bit schema.
		/// </summary>
		[AttributeConfigurableParameter()]
		public string Parity { get; set; }
		/// <summary>
		/// Number of stop bits.
		/// </summary>
		[AttributeConfigurableParameter()]
		public byte StopBits { get; set; }
		/// <summary>
		/// Data bits length.
		/// </summary>
		[AttributeConfigurableParameter()]
		public byte DataBits { get; set; }
		/// <summary>
		/// Data encoding format.
		/// </summary>
		[AttributeConfigurableParameter()]
		public Encoding DataEncoding { get; set; }

		/// <summary>
		/// Sets the initial state of the object.
		/// </summary>
		public MediaHandlerRs232()
			: base()
		{
			_queueInputConnectorStream = new Queue();
			_eventThreadShutdown = new AutoResetEvent(false);
			_eventOnInput = new AutoResetEvent(false);
			_flagThreadShutdown = false;
			_deviceSerialPort = new SerialPort();
		}

		/// <summary>
		/// Handler for the received data event from the serial port.
		/// </summary>
		private void OnSerialPortDataReceived(Object sender, SerialDataReceivedEventArgs args)
		{
			ReadSerialPort();
		}

		/// <summary>
		/// Handler for the error event from the serial port.
		/// </summary>
		private void OnSerialPortError(Object sender, SerialErrorReceivedEventArgs args)
		{
			switch (args.EventType)
			{
				case SerialError.Frame:
					_logger.WarnFormat("Serial communication port {0} error: the hardware detected a framing error", PortName);
					break;
				case SerialError.Overrun:
					_logger.WarnFormat("Serial communication port {0} error: a character buffer overrun has occured. The next character is lost", PortName);
					break;
				case SerialError.RXOver:
					_logger.WarnFormat("Serial communication port {0} error: an input buffer ovrflow has occured. There is either no room in the input buffer or a character was received after the end-of-file character", PortName);
					break;
				case SerialError.RXParity:
					_logger.WarnFormat("Serial communication port {0} error: the hardware detected a parity error", PortName);
					break;
				case SerialError.TXFull:
					_logger.WarnFormat("Serial communication port {0} error: the application tries to transmit a character but the output buffer is full", PortName);
					break;
			}
		}

		/// <summary>
		/// Handler for the signal changed event from the serial port.
		/// </summary>
		private void OnSerialPortPinChanged(Object sender, SerialPinChangedEventArgs args)
		{
			switch (args.EventType)
			{
				case SerialPinChange.Break:
					_logger.InfoFormat("Serial communication port {0} pin changed event: a break was detected in input", PortName);
					break;
				case SerialPinChange.CDChanged:
					_logger.InfoFormat("Serial communication port {0} pin changed event: Carrier Detect changed", PortName);
					break;
				case SerialPinChange.CtsChanged:
					_logger.InfoFormat("Serial communication port {0} pin changed event: Clear To Send changed", PortName);
					break;
				case SerialPinChange.DsrChanged:
					_logger.InfoFormat("Serial communication port {0} pin changed event: Data Set Ready changed", PortName);
					break;
				case SerialPinChange.Ring:
					_logger.InfoFormat("Serial communication port {0} pin changed event: Ring changed", PortName);
					break;
			}
		}

		/// <summary>
		/// This thread procedure is responsible of triggering input
		/// data to the serial port adapter.
		/// </summary>
		private void ThreadProcedure()
		{
			while (!_flagThreadShutdown)
			{
				// The order in the array sets the return value: 0 is shutdown and 1 is input. If
				// both are signalled, WaitAny reports the lowest index, so shutdown takes
				// priority. The timeout makes the loop re-check _flagThreadShutdown at least every
				// _threadSleepTime ms.
				int wakeupReason = WaitHandle.WaitAny(new AutoResetEvent[] { _eventThreadShutdown, _eventOnInput }, TimeSpan.FromMilliseconds(_threadSleepTime));

				switch (wakeupReason)
				{
					case WaitHandle.WaitTimeout:
						break;
					case 0:
						//Shutdown
						break;
					case 1:
						if (_deviceSerialPort.IsOpen)
						{
							HandleQueuedInputConnectionStream();
						}
						else
						{
							// The port is closed, so the event is signalled again. The queued data
							// stays queued and is retried on a later wake instead of being lost.
							_eventOnInput.Set();
						}
						break;
					default:
						throw new ArgumentOutOfRangeException(string.Format("Unexpected wakeup reason {0}", wakeupReason));
				}

			}
			// The port is closed on this thread after the loop ends, so Shutdown's Join returns
			// only once the port is closed.
			CloseSerialPort();
		}

		/// <summary>
		/// Validates and sets the values of the serial port communication
		/// parameters.
		/// </summary>
		/// <param name="baud">Bits per second.</param>
		/// <param name="parity">Parity bit schema.</param>
		/// <param name="bitData">Number of data bits.</param>
		/// <param name="bitStop">Number of stop bits</param>
		/// <returns>Nothing is returned.</returns>
		private void ConfigureSerialPort(int baud, string parity, byte bitData, byte bitStop)
		{
			// Each setting is compared first. The port is closed, reconfigured and reopened only
			// if at least one differs. An unlisted parity string or a stop-bits value above 3
			// neither marks a change nor alters the port.
			bool flagChangeConfiguration = false;
			bool flagSerialPortOpen;
			//Port name
			if (_deviceSerialPort.PortName != PortName)
			{
				flagChangeConfiguration = true;
			}
			//Baud rate
			if (_deviceSerialPort.BaudRate != baud)
			{
				flagChangeConfiguration = true;
			}
			//Parity
			switch (parity)
			{
				case "Even":
					if (_deviceSerialPort.Parity != System.IO.Ports.Parity.Even)
					{
						flagChangeConfiguration = true;
					}
					break;
				case "Mark":
					if (_deviceSerialPort.Parity != System.IO.Ports.Parity.Mark)
					{
						flagChangeConfiguration = true;
					}
					break;
				case "None":
					if (_deviceSerialPort.Parity != System.IO.Ports.Parity.None)
					{
						flagChangeConfiguration = true;
					}
					break;
				case "Odd":
					if (_deviceSerialPort.Parity != System.IO.Ports.Parity.Odd)
					{
						flagChangeConfiguration = true;
					}
					break;
				case "Space":
					if (_deviceSerialPort.Parity != System.IO.Ports.Parity.Space)
					{
						flagChangeConfiguration = true;
					}
					break;
			}
			//Data bits
			if (_deviceSerialPort.DataBits != bitData)
			{
				flagChangeConfiguration = true;
			}
			//Stop bits
			switch (bitStop)
			{
				case 0:
					if (_deviceSerialPort.StopBits != System.IO.Ports.StopBits.None)
					{
						flagChangeConfiguration = true;
					}
					break;
				case 1:
					if (_deviceSerialPort.StopBits != System.IO.Ports.StopBits.One)
					{
						flagChangeConfiguration = true;
					}
					break;
				case 2:
					if (_deviceSerialPort.StopBits != System.IO.Ports.StopBits.Two)
					{
						flagChangeConfiguration = true;
					}
					break;
				// A configured value of 3 selects OnePointFive. It is not a count of three stop
				// bits.
				case 3:
					if (_deviceSerialPort.StopBits != System.IO.Ports.StopBits.OnePointFive)
					{
						flagChangeConfiguration = true;
					}
					break;
			}
			//Data encoding
			if (_deviceSerialPort.Encoding != DataEncoding)
			{
				flagChangeConfiguration = true;
			}
			//Write timeout
			if (_deviceSerialPort.WriteTimeout != _timeoutSerialPortWrite)
			{
				flagChangeConfiguration = true;
			}


			if (!flagChangeConfiguration)
			{
				return;
			}

			// The port is reopened only if it was open on entry. During Run it is still closed
			// here, and Run opens it afterwards.
			flagSerialPortOpen = _deviceSerialPort.IsOpen;
			if (flagSerialPortOpen)
			{
				CloseSerialPort();
			}

			_deviceSerialPort.PortName = PortName;
			_deviceSerialPort.BaudRate = baud;
			switch (parity)
			{
				case "Even":
					_deviceSerialPort.Parity = System.IO.Ports.Parity.Even;
					break;
				case "Mark":
					_deviceSerialPort.Parity = System.IO.Ports.Parity.Mark;
					break;
				case "None":
					_deviceSerialPort.Parity = System.IO.Ports.Parity.None;
					break;
				case "Odd":
					_deviceSerialPort.Parity = System.IO.Ports.Parity.Odd;
					break;
				case "Space":
					_deviceSerialPort.Parity = System.IO.Ports.Parity.Space;
					break;
			}
			_deviceSerialPort.DataBits = bitData;
			switch (bitStop)
			{
				case 0:
					_deviceSerialPort.StopBits = System.IO.Ports.StopBits.None;
					break;
				case 1:
					_deviceSerialPort.StopBits = System.IO.Ports.StopBits.One;
					break;
				case 2:
					_deviceSerialPort.StopBits = System.IO.Ports.StopBits.Two;
					break;
				case 3:
					_deviceSerialPort.StopBits = System.IO.Ports.StopBits.OnePointFive;
					break;
			}
			_deviceSerialPort.Encoding = DataEncoding;
			_deviceSerialPort.WriteTimeout = _timeoutSerialPortWrite;

			if (flagSerialPortOpen)
			{
				OpenSerialPort();
			}


		}

		/// <summary>
		/// Opens the serial port.
		/// </summary>
		private void OpenSerialPort()
		{
			_deviceSerialPort.Open();

			//Discard previouse data
			_deviceSerialPort.DiscardInBuffer();
			_deviceSerialPort.DiscardOutBuffer();

		}

		/// <summary>
		/// Handles new connection point command.
		/// </summary>
		/// <param name="command">The received command.</param>
		/// <param name="sender">Request sender. Can be null.</param>
		[AttributeConnectionPointInput("InputCommand", false)]
		private void OnInputCommand(ConnectionPointTypeModuleCommand command, ModuleBase sender)
		{
			switch (command.CommandType)
			{
				case ConnectionPointTypeModuleCommand.CommandTypeIdentifier.ChangeConfiguration:
					if (command.CommandParameterCollection == null)
					{
						break;
					}
					if (command.CommandParameterCollection.Keys.Contains(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.BaudRate))
					{
						string baudRate;
						baudRate = command.CommandParameterCollection[ConnectionPointTypeModuleCommand.CommandParameterIdentifier.BaudRate];
						// Only the baud rate comes from the command. The other settings come from
						// the configured properties. A null value converts to 0, and non-numeric
						// text throws FormatException.
						ConfigureSerialPort(Convert.ToInt32(baudRate), this.Parity, this.DataBits, this.StopBits);
					}
					break;
				case ConnectionPointTypeModuleCommand.CommandTypeIdentifier.RestoreDefaultConfiguration:
					ConfigureSerialPort(this.BaudRate, this.Parity, this.DataBits, this.StopBits);
					break;
			}
		}

		/// <summary>
		/// Handles new connection point input signal from a specified module.
		/// </summary>
		/// <param name="data">The object containing the information.</param>
		/// <param name="sender">Request sender. Can be null.</param>
		[AttributeConnectionPointInput("Input", false)]
		private void OnInput(ConnectionPointTypeString data, ModuleBase sender)
		{
			// Every Synchronized wrapper locks the same SyncRoot, so this enqueue is serialized
			// with the worker's Peek and Dequeue.
			Queue queueInputConnectionStream = Queue.Synchronized(_queueInputConnectorStream);
			queueInputConnectionStream.Enqueue(data);

			_eventOnInput.Set();
		}


		/// <summary>
		/// Writes data to the serial port.
		/// </summary>
		/// <param name="data">Data stream.</param>
		private bool WriteSerialPort(string data)
		{
			// False is returned only for a closed port. A write that times out is logged and still
			// returns true, so the caller dequeues that item and does not retry it.
			if (!_deviceSerialPort.IsOpen)
			{
				return false;
			}

			try
			{

				string strFormattedString;
				byte[] dataToWrite;
				// Each char becomes its low byte. "Hi" gives "4869" and then {0x48, 0x69}. A char
				// 0x0141 keeps only 0x41. The port's Encoding plays no part, because raw bytes are
				// written.
				strFormattedString = StringConverter.Ascii2Hex(data);
				dataToWrite = StringConverter.Hex2ByteArray(strFormattedString);

				_deviceSerialPort.Write(dataToWrite, 0, dataToWrite.Count());

				_logger.InfoFormat("{0} Sended data: {1}", PortName, data);

			}
			catch (TimeoutException ex)
			{
				_logger.WarnFormat("Serial communication port {0} error: {1}", PortName, ex.Message);
			}

			return true;

		}

		/// <summary>
		/// Read data available in the serial port input buffer.
		/// </summary>
		private void ReadSerialPort()
		{
			//Byte to read
			int bytesAvailable = _deviceSerialPort.BytesToRead;
			// The event can fire after an earlier call has already drained the buffer. In that
			// case nothing is sent.
			if (bytesAvailable == 0)
			{
				return;
			}

			byte[] data = new byte[bytesAvailable];
			//Read all available bytes
			for (int i = 0; i < bytesAvailable; i++)
			{
				data[i] = Convert.ToByte(_deviceSerialPort.ReadByte());
				_logger.InfoFormat("{0} Received data: {1}", PortName, data[i].ToString("X2"));
			}

			ConnectionPointTypeString connectionPointType;
			connectionPointType = new ConnectionPointTypeString();
			// Buffer holds one char per received byte, with the same code. For example, {0x41,
			// 0x0D} gives "A\r".
			connectionPointType.Buffer = StringConverter.ByteArray2Hex(data, 0, bytesAvailable);
			// This runs on the thread that raised DataReceived, not on the module's worker thread.
			_output.Send(connectionPointType, this);

			//Wait for a reply
			Thread.Sleep(20);
		}

		/// <summary>
		/// Close serial port.
		/// </summary>
		private void CloseSerialPort()
		{
			_deviceSerialPort.Close();
		}

		/// <summary>
		/// Dequeues all available input data
		/// </summary>
		private void HandleQueuedInputConnectionStream()
		{
			Queue queueInputConnectionStream = Queue.Synchronized(_queueInputConnectorStream);
			ConnectionPointTypeString nextTypeString;

			if (queueInputConnectionStream.Count == 0)
			{
				return;
			}

			//Do not dequeue, if the write buffer had less than 50% of space
			//for sending the data
			if (_deviceSerialPort.BytesToWrite > (_deviceSerialPort.WriteBufferSize / 2))
			{
				_eventOnInput.Set();
				return;
			}

			//Peek next data in the queue
			nextTypeString = (ConnectionPointTypeString)queueInputConnectionStream.Peek();

			if (WriteSerialPort(nextTypeString.Buffer))
			{
				//Dequeue
				nextTypeString = (ConnectionPointTypeString)queueInputConnectionStream.Dequeue();
			}

			// One item is written per wake. Re-signalling drains the rest over later iterations,
			// and a pending shutdown still wins each wait.
			if (queueInputConnectionStream.Count > 0)
			{
				_eventOnInput.Set();
			}

		}

		/// <summary>
		/// Runs this module.
		/// </summary>
		public override void Run()
		{
			_logger.Info("Started");
			// The port is configured while still closed, so ConfigureSerialPort does not open it.
			// Handlers are attached before Open so that no early event is missed.
			ConfigureSerialPort(this.BaudRate, this.Parity, this.DataBits, this.StopBits);
			_deviceSerialPort.DataReceived += new SerialDataReceivedEventHandler(OnSerialPortDataReceived);
			_deviceSerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(OnSerialPortError);
			_deviceSerialPort.PinChanged += new SerialPinChangedEventHandler(OnSerialPortPinChanged);
			OpenSerialPort();
			_thread = new Thread(new ThreadStart(ThreadProcedure));
			// The thread is named after the module so that it can be identified in logs.
			_thread.Name = this.Name;
			_thread.Start();
		}

		/// <summary>
		/// Shuts down this module.
		/// </summary>
		public override void Shutdown()
		{
			// Removing a new delegate works because delegates compare equal by target and method.
			_deviceSerialPort.DataReceived -= new SerialDataReceivedEventHandler(OnSerialPortDataReceived);
			_deviceSerialPort.ErrorReceived -= new SerialErrorReceivedEventHandler(OnSerialPortError);
			_deviceSerialPort.PinChanged -= new SerialPinChangedEventHandler(OnSerialPortPinChanged);
			//Signals the event to shutdown the thread
			_eventThreadShutdown.Set();

			//Set the flag to shutdown the thread
			_flagThreadShutdown = true;

			// If Run was never called, _thread is null and this method does not close the port.
			if (_thread != null)
			{
				// There is no time limit. If the thread woke on the event before the flag was set,
				// its wait timeout brings it back to the flag check within _threadSleepTime ms.
				_thread.Join(Timeout.Infinite);
			}
			_logger.Info("Stopped");
		}
	}
}
