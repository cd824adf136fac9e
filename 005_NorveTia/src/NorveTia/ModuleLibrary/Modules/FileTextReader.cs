using System;
using System.IO;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using log4net;
using NorveTia.UtilityLibrary;
using NorveTia.ModuleLibrary.ConnectionPoints;

namespace NorveTia.ModuleLibrary.Modules
{
	/// <summary>
	/// This module reads Ascii string form a file.
	/// </summary>
	class FileTextReader : ModuleBase
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(FileTextReader));

		/// <summary>
		/// Output connection point.
		/// </summary>
		[AttributeConnectionPointOutput("Output")]
		private ConnectionPointOutput<ConnectionPointTypeString> _output = new ConnectionPointOutput<ConnectionPointTypeString>("Output");

		//Data
		private Thread _thread;
		private AutoResetEvent _eventThreadShutdown;
		private bool _flagThreadShutdown;

		/// <summary>
		/// Name of the file to open for reading.
		/// </summary>
		[AttributeConfigurableParameter()]
		public string FileName { get; set; }
		/// <summary>
		/// Flag to loop and continuously read the file.
		/// </summary>
		[AttributeConfigurableParameter()]
		public bool Repetitive { get; set; }
		/// <summary>
		/// Time interval between reading two lines of the file.
		/// </summary>
		[AttributeConfigurableParameter()]
		public int LineReadDelay { get; set; }

		/// <summary>
		/// Sets the initial state of the object.
		/// </summary>
		public FileTextReader()
			: base()
		{
			// Starts unsignaled, so each line wait is a plain delay until shutdown.
			_eventThreadShutdown = new AutoResetEvent(false);
			_flagThreadShutdown = false;
		}

		/// <summary>
		/// Runs the module.
		/// </summary>
		public override void Run()
		{
			_logger.Info("Started");
			_thread = new Thread(new ThreadStart(ThreadProcedure));
			_thread.Name = this.Name;
			_thread.Start();
		}

		/// <summary>
		/// Shuts down the module.
		/// </summary>
		public override void Shutdown()
		{
			//Signal the thread for shutdown
			_eventThreadShutdown.Set();
			// The flag also covers a pass with no lines, where no wait runs to see the event.
			_flagThreadShutdown = true;

			// Returns only after the thread ends. A pending line delay is cut short by the event,
			// so the wait is at most one line send plus the end of the read.
			_thread.Join(Timeout.Infinite);
			_logger.Info("Stopped");
		}

		/// <summary>
		/// Thread procedure used when the module is running.
		/// </summary>
		private void ThreadProcedure()
		{
			while (!_flagThreadShutdown)
			{
				_logger.Info("Start reading file");
				ReadFile();
				_logger.Info("File reading completed");

				// Without repetition the file is read once and the thread ends.
				if (!Repetitive)
				{
					_flagThreadShutdown = true;
				}
			}
		}

		/// <summary>
		/// Reads the file line by line.
		/// </summary>
		private void ReadFile()
		{
			// Opened again on every pass, so each repeat starts at the first line.
			StreamReader readerFile = new StreamReader(FileName);
			string lineRead;

			while ((lineRead = readerFile.ReadLine()) != null)
			{
				ConnectionPointTypeString connectionType = new ConnectionPointTypeString();
				connectionType.Buffer = lineRead;
				_output.Send(connectionType, this);

				//See if the module is shutting down
				if (_eventThreadShutdown.WaitOne(LineReadDelay))
				{
					// The event consumes its signal when this wait returns, so the flag is what
					// stops the outer loop from opening the file again.
					_flagThreadShutdown = true;
					break;
				}
			}

			readerFile.Close();
			readerFile = null;
		}

	}
}
