// Stand-in for an M-Bus energy meter bus on a serial line. It takes MediaHandlerRs232's place
// (connection points Input, Output and InputCommand, bytes carried as chars) and answers as the
// meters on the bus would, each from its own state: SND_NKE, secondary-address selection, REQ_UD2
// with RSP_UD variable data records, and the SND_UD commands of the energy counters. It builds
// its frames itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using log4net;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.UtilityLibrary;

namespace NorveTia.Stubs
{
	/// <summary>
	/// This class implements a module standing in for the M-Bus meters on a serial line.
	/// </summary>
	class MBusMeterStandIn : ModuleBase
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(MBusMeterStandIn));

		#region Connection points
		/// <summary>
		/// Output connection point: what the meters send on the line.
		/// </summary>
		[AttributeConnectionPointOutput("Output")]
		private ConnectionPointOutput<ConnectionPointTypeString> _output = new ConnectionPointOutput<ConnectionPointTypeString>("Output");
		#endregion

		#region Fields
		private const int _delayAnswer = 30;
		private const int _maximumLengthUserData = 252;
		private const long _voltageMillivolt = 230000;
		private const long _frequencyMillihertz = 50000;
		private static readonly byte[] _frameAcknowledge = new byte[] { 0xE5 };

		private List<Meter> _meters;
		private List<byte> _bufferReceived;
		private Queue _queueInputConnectorStream;
		private Thread _thread;
		private AutoResetEvent _eventThreadShutdown;
		private AutoResetEvent _eventOnInput;
		private bool _flagThreadShutdown;
		private volatile int _lineBaudRate;
		#endregion

		#region Configurable parameters
		/// <summary>
		/// The meters on the bus, separated by ';'. Each one is
		/// Kind,PrimaryAddress,SecondaryAddress,BaudRate,ImportedWh,ExportedWh,PowerW: Kind is Threephase
		/// (records read by MeasureDeviceMBusEnergyCounter) or EC1M32A (records read by
		/// MeasureDeviceMBusEnergyCounterEC1M32A); SecondaryAddress is 16 hex digits as MBusSecondaryAddress
		/// parses them: identification number (8), manufacturer (4), version (2), medium (2).
		/// </summary>
		[AttributeConfigurableParameter()]
		public string Meters { get; set; }
		/// <summary>
		/// Bits per second of the line at start.
		/// </summary>
		[AttributeConfigurableParameter()]
		public int BaudRate { get; set; }
		#endregion

		#region Meter state
		/// <summary>
		/// The state of one meter on the bus.
		/// </summary>
		private class Meter
		{
			public bool IsEC1M32A;
			public byte PrimaryAddress;
			public uint Identification;
			public ushort Manufacturer;
			public byte Version;
			public byte Medium;
			public int BaudRate;
			public string SerialNumber;
			public double PowerW;
			/// <summary>Energies by tariff (1, 2).</summary>
			public double[] ImportedWh = new double[2];
			public double[] ExportedWh = new double[2];
			/// <summary>Partial counters by the code the counters' commands carry: 0 active exported, 1 active imported.</summary>
			public double[] PartialWh = new double[2];
			/// <summary>Bit n set: partial counter of code n runs (codes 0 to 10).</summary>
			public int PartialRunning = 0x07FF;
			/// <summary>Published information mask; null: everything is published.</summary>
			public byte[] Published;
			public bool Selected;
			public bool? LastFcbRequest;
			public bool? LastFcbSend;
			public int NextTelegram;
			public byte[] LastTelegram;
			public byte AccessNumber;
			public DateTime TimestampEnergy;
		}
		#endregion

		#region Module
		/// <summary>
		/// Sets the initial state of the object.
		/// </summary>
		public MBusMeterStandIn()
			: base()
		{
			_meters = new List<Meter>();
			_bufferReceived = new List<byte>();
			_queueInputConnectorStream = new Queue();
			_eventThreadShutdown = new AutoResetEvent(false);
			_eventOnInput = new AutoResetEvent(false);
			_flagThreadShutdown = false;
		}

		/// <summary>
		/// Runs this module: builds the meters from their declaration and starts answering.
		/// </summary>
		public override void Run()
		{
			_logger.Info("Started");
			_lineBaudRate = BaudRate;
			foreach (string declaration in Meters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] field = declaration.Split(',').Select(item => item.Trim()).ToArray();
				if (field.Length != 7 || (field[0] != "Threephase" && field[0] != "EC1M32A"))
				{
					throw new ArgumentException("Bad meter declaration: " + declaration);
				}
				Meter meter = new Meter();
				meter.IsEC1M32A = field[0] == "EC1M32A";
				meter.PrimaryAddress = byte.Parse(field[1]);
				meter.Identification = Convert.ToUInt32(field[2].Substring(0, 8), 16);
				meter.Manufacturer = Convert.ToUInt16(field[2].Substring(8, 4), 16);
				meter.Version = Convert.ToByte(field[2].Substring(12, 2), 16);
				meter.Medium = Convert.ToByte(field[2].Substring(14, 2), 16);
				meter.SerialNumber = field[2].Substring(0, 8);
				meter.BaudRate = int.Parse(field[3]);
				meter.ImportedWh[0] = double.Parse(field[4], CultureInfo.InvariantCulture);
				meter.ExportedWh[0] = double.Parse(field[5], CultureInfo.InvariantCulture);
				meter.PowerW = double.Parse(field[6], CultureInfo.InvariantCulture);
				// Partial counters never reset yet: they count from the same start as the totals
				meter.PartialWh[0] = meter.ExportedWh[0];
				meter.PartialWh[1] = meter.ImportedWh[0];
				meter.TimestampEnergy = DateTime.Now;
				_meters.Add(meter);
				_logger.InfoFormat("Meter {0} ({1}) at primary address {2}, secondary address {3}, {4} baud", meter.SerialNumber, field[0], meter.PrimaryAddress, field[2], meter.BaudRate);
			}
			_thread = new Thread(new ThreadStart(ThreadProcedure));
			_thread.Name = this.Name;
			_thread.Start();
		}

		/// <summary>
		/// Shuts down this module.
		/// </summary>
		public override void Shutdown()
		{
			_flagThreadShutdown = true;
			_eventThreadShutdown.Set();
			if (_thread != null)
			{
				_thread.Join(Timeout.Infinite);
			}
			_logger.Info("Stopped");
		}

		/// <summary>
		/// Handles the bytes the master sends on the line.
		/// </summary>
		/// <param name="data">The bytes, as chars.</param>
		/// <param name="sender">Request sender. Can be null.</param>
		[AttributeConnectionPointInput("Input", false)]
		private void OnInput(ConnectionPointTypeString data, ModuleBase sender)
		{
			Queue.Synchronized(_queueInputConnectorStream).Enqueue(data);
			_eventOnInput.Set();
		}

		/// <summary>
		/// Handles the line configuration command, as MediaHandlerRs232 does: ChangeConfiguration with BaudRate.
		/// </summary>
		/// <param name="command">The received command.</param>
		/// <param name="sender">Request sender. Can be null.</param>
		[AttributeConnectionPointInput("InputCommand", false)]
		private void OnInputCommand(ConnectionPointTypeModuleCommand command, ModuleBase sender)
		{
			switch (command.CommandType)
			{
				case ConnectionPointTypeModuleCommand.CommandTypeIdentifier.ChangeConfiguration:
					if (command.CommandParameterCollection != null && command.CommandParameterCollection.ContainsKey(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.BaudRate))
					{
						_lineBaudRate = Convert.ToInt32(command.CommandParameterCollection[ConnectionPointTypeModuleCommand.CommandParameterIdentifier.BaudRate]);
						_logger.InfoFormat("Line at {0} baud", _lineBaudRate);
					}
					break;
			}
		}

		/// <summary>
		/// Waits for the master's bytes and answers them after the meters' turnaround time.
		/// </summary>
		private void ThreadProcedure()
		{
			while (!_flagThreadShutdown)
			{
				if (WaitHandle.WaitAny(new AutoResetEvent[] { _eventThreadShutdown, _eventOnInput }) != 1)
				{
					continue;
				}
				Thread.Sleep(_delayAnswer);
				Queue queueInputConnectorStream = Queue.Synchronized(_queueInputConnectorStream);
				while (queueInputConnectorStream.Count > 0)
				{
					ConnectionPointTypeString data = (ConnectionPointTypeString)queueInputConnectorStream.Dequeue();
					_bufferReceived.AddRange(StringConverter.Hex2ByteArray(StringConverter.Ascii2Hex(data.Buffer)));
				}
				HandleReceivedFrames();
			}
		}
		#endregion

		#region Line
		/// <summary>
		/// Takes the complete frames out of the received bytes and answers each one. Bytes that start no frame
		/// are dropped, frames with a bad checksum are ignored.
		/// </summary>
		private void HandleReceivedFrames()
		{
			while (_bufferReceived.Count > 0)
			{
				int length;
				switch (_bufferReceived[0])
				{
					case 0x10:
						length = 5;
						break;
					case 0x68:
						length = _bufferReceived.Count < 4 ? 4 : _bufferReceived[1] + 6;
						break;
					default:
						_bufferReceived.RemoveAt(0);
						continue;
				}
				if (_bufferReceived.Count < length)
				{
					return;
				}
				byte[] frame = _bufferReceived.GetRange(0, length).ToArray();
				bool isLongFrame = frame[0] == 0x68;
				if (frame[length - 1] != 0x16 || (isLongFrame && (frame[1] != frame[2] || frame[3] != 0x68 || frame[1] < 3)))
				{
					_bufferReceived.RemoveAt(0);
					continue;
				}
				_bufferReceived.RemoveRange(0, length);
				if (Checksum(frame, isLongFrame ? 4 : 1, isLongFrame ? frame[1] : 2) != frame[length - 2])
				{
					_logger.DebugFormat("Ignored frame with bad checksum {0}", BitConverter.ToString(frame));
					continue;
				}
				HandleFrame(frame);
			}
		}

		/// <summary>
		/// Lets every meter at the line's baud rate handle a frame, and sends their answers. Answers of
		/// several meters collide.
		/// </summary>
		/// <param name="frame">A frame from the master.</param>
		private void HandleFrame(byte[] frame)
		{
			_logger.DebugFormat("Received {0} at {1} baud", BitConverter.ToString(frame), _lineBaudRate);
			List<byte[]> answers = new List<byte[]>();
			foreach (Meter meter in _meters)
			{
				if (meter.BaudRate != _lineBaudRate)
				{
					continue;
				}
				byte[] answer = HandleFrameByMeter(meter, frame);
				if (answer != null)
				{
					answers.Add(answer);
				}
			}
			if (answers.Count == 0)
			{
				return;
			}
			byte[] line = answers[0];
			for (int i = 1; i < answers.Count; i++)
			{
				line = Collide(line, answers[i]);
			}
			if (answers.Count > 1)
			{
				_logger.InfoFormat("Collision of {0} meters' answers", answers.Count);
			}
			ConnectionPointTypeString data = new ConnectionPointTypeString();
			data.Buffer = StringConverter.ByteArray2Hex(line, 0, line.Length);
			_output.Send(data, this);
		}

		/// <summary>
		/// What the master receives when two meters answer together: a wired-AND of the two answers sent one
		/// bit time apart, which is no valid frame.
		/// </summary>
		private static byte[] Collide(byte[] first, byte[] second)
		{
			byte[] line = (first.Length >= second.Length ? first : second).ToArray();
			for (int i = 0; i < Math.Min(first.Length, second.Length); i++)
			{
				line[i] = (byte)(first[i] & ((second[i] << 1) | 0x01));
			}
			return line;
		}

		private static byte Checksum(byte[] bytes, int offset, int count)
		{
			int checksum = 0;
			for (int i = offset; i < offset + count; i++)
			{
				checksum += bytes[i];
			}
			return (byte)checksum;
		}
		#endregion

		#region Meter protocol
		/// <summary>
		/// Handles a frame as one meter does.
		/// </summary>
		/// <param name="meter">The meter.</param>
		/// <param name="frame">A frame from the master.</param>
		/// <returns>The meter's answer, or null when it stays silent.</returns>
		private byte[] HandleFrameByMeter(Meter meter, byte[] frame)
		{
			bool isLongFrame = frame[0] == 0x68;
			byte control = frame[isLongFrame ? 4 : 1];
			byte address = frame[isLongFrame ? 5 : 2];
			bool? fcb = (control & 0x10) != 0 ? (control & 0x20) != 0 : (bool?)null;
			if ((control & 0x40) == 0)
			{
				return null;
			}
			// Secondary-address selection: the matching meters are selected, the others deselected
			if (isLongFrame && address == 253 && frame[6] == 0x52 && frame[1] >= 11)
			{
				meter.Selected = IsMatchingSelection(meter, frame);
				if (!meter.Selected)
				{
					return null;
				}
				_logger.DebugFormat("Meter {0} selected", meter.SerialNumber);
				ResetLink(meter);
				return _frameAcknowledge;
			}
			if (address != meter.PrimaryAddress && address != 255 && (address != 253 || !meter.Selected))
			{
				return null;
			}
			byte[] answer = null;
			switch (control & 0x0F)
			{
				case 0x00:
					// SND_NKE
					ResetLink(meter);
					if (address == 253)
					{
						meter.Selected = false;
					}
					answer = _frameAcknowledge;
					break;
				case 0x0B:
					// REQ_UD2
					answer = AnswerRequestUserData2(meter, fcb);
					break;
				case 0x03:
					// SND_UD, not executed again when repeated with the same FCB
					if (isLongFrame)
					{
						if (!fcb.HasValue || fcb != meter.LastFcbSend)
						{
							ExecuteSendUserData(meter, frame);
						}
						meter.LastFcbSend = fcb;
						answer = _frameAcknowledge;
					}
					break;
			}
			return address == 255 ? null : answer;
		}

		private static bool IsMatchingSelection(Meter meter, byte[] frame)
		{
			uint identification = BitConverter.ToUInt32(frame, 7);
			for (int nibble = 0; nibble < 8; nibble++)
			{
				uint digit = (identification >> (4 * nibble)) & 0x0F;
				if (digit != 0x0F && digit != ((meter.Identification >> (4 * nibble)) & 0x0F))
				{
					return false;
				}
			}
			ushort manufacturer = BitConverter.ToUInt16(frame, 11);
			return (manufacturer == 0xFFFF || manufacturer == meter.Manufacturer) &&
				(frame[13] == 0xFF || frame[13] == meter.Version) &&
				(frame[14] == 0xFF || frame[14] == meter.Medium);
		}

		private static void ResetLink(Meter meter)
		{
			meter.LastFcbRequest = null;
			meter.LastFcbSend = null;
			meter.NextTelegram = 0;
			meter.LastTelegram = null;
		}

		/// <summary>
		/// Answers REQ_UD2 with RSP_UD: the same telegram again when the FCB did not toggle, else the next telegram
		/// of the meter's records, built from its state now.
		/// </summary>
		private byte[] AnswerRequestUserData2(Meter meter, bool? fcb)
		{
			if (fcb.HasValue && fcb == meter.LastFcbRequest && meter.LastTelegram != null)
			{
				_logger.InfoFormat("Meter {0} repeats its last telegram", meter.SerialNumber);
				return meter.LastTelegram;
			}
			List<byte[]> telegrams = BuildTelegrams(meter);
			int index = meter.NextTelegram < telegrams.Count ? meter.NextTelegram : 0;
			meter.NextTelegram = (index + 1) % telegrams.Count;
			meter.LastFcbRequest = fcb;

			List<byte> userData = new List<byte>();
			userData.AddRange(BitConverter.GetBytes(meter.Identification));
			userData.AddRange(BitConverter.GetBytes(meter.Manufacturer));
			userData.Add(meter.Version);
			userData.Add(meter.Medium);
			userData.Add(++meter.AccessNumber);
			// Status: what each counter reads as an updated measure (MeasureDeviceMBusEnergyCounter 00, EC1M32A 01); no signature
			userData.AddRange(new byte[] { (byte)(meter.IsEC1M32A ? 0x01 : 0x00), 0x00, 0x00 });
			userData.AddRange(telegrams[index]);

			byte[] frame = new byte[userData.Count + 9];
			frame[0] = 0x68;
			frame[1] = frame[2] = (byte)(userData.Count + 3);
			frame[3] = 0x68;
			frame[4] = 0x08;
			frame[5] = meter.PrimaryAddress;
			frame[6] = 0x72;
			userData.CopyTo(frame, 7);
			frame[frame.Length - 2] = Checksum(frame, 4, frame[1]);
			frame[frame.Length - 1] = 0x16;
			meter.LastTelegram = frame;
			_logger.InfoFormat("Meter {0} sends telegram {1}/{2} ({3} bytes)", meter.SerialNumber, index + 1, telegrams.Count, frame.Length);
			return frame;
		}

		/// <summary>
		/// Builds the meter's variable data records from its state now, as its counter's dispatcher maps them,
		/// and splits them into telegrams of at most 252 bytes of user data; every telegram but the last ends with
		/// DIF 1F (more records follow).
		/// </summary>
		private List<byte[]> BuildTelegrams(Meter meter)
		{
			DateTime now = DateTime.Now;
			double energyWh = meter.PowerW * now.Subtract(meter.TimestampEnergy).TotalHours;
			meter.TimestampEnergy = now;
			meter.ImportedWh[0] += energyWh;
			if ((meter.PartialRunning & 0x02) != 0)
			{
				meter.PartialWh[1] += energyWh;
			}
			// Energies in 100 Wh (VIF 85), power in mW (VIF A8), voltage in mV (VIF FD, VIFE C6), current in mA (VIF FD, VIFE D9)
			long imported = (long)((meter.ImportedWh[0] + meter.ImportedWh[1]) / 100);
			long power = (long)(meter.PowerW * 1000);
			long current = (long)(meter.PowerW * 1000000 / _voltageMillivolt);
			List<byte[]> records = new List<byte[]>();
			if (meter.IsEC1M32A)
			{
				records.Add(Record(imported, 6, 0x06, 0x85, 0xFF, 0x80, 0xFF, 0x00));
				records.Add(Record((long)(meter.PartialWh[1] / 100), 6, 0x06, 0x85, 0xFF, 0x80, 0xFF, 0x82, 0xFF, 0x00));
				if (IsPublished(meter, 1, 0x04))
				{
					records.Add(Record(_voltageMillivolt, 3, 0x03, 0xFD, 0xC6, 0xFF, 0x00));
				}
				if (IsPublished(meter, 1, 0x10))
				{
					records.Add(Record(current, 4, 0x04, 0xFD, 0xD9, 0xFF, 0x00));
				}
				if (IsPublished(meter, 1, 0x20))
				{
					records.Add(Record(1000, 2, 0x02, 0xFF, 0x84, 0xFF, 0x00));
				}
				if (IsPublished(meter, 0, 0x80))
				{
					records.Add(Record(power, 6, 0x06, 0xA8, 0xFF, 0x00));
				}
				if (IsPublished(meter, 1, 0x40))
				{
					records.Add(Record(_frequencyMillihertz, 2, 0x02, 0xFF, 0x94, 0xFF, 0x50));
				}
				records.Add(Record(102, 2, 0x02, 0xFF, 0x58));
				records.Add(Record((meter.PartialRunning >> 1) & 0x01, 2, 0x02, 0xFF, 0x73));
				records.Add(Record(0x0D, 1, 0x01, 0xFF, 0x56));
				records.Add(Record(0x02, 1, 0x01, 0xFF, 0x57));
			}
			else
			{
				// DIFE 00: total, 10: tariff 1, 20: tariff 2; VIFE FF 80: imported, FF 81: exported; last VIFE: phase (0 all)
				for (byte phase = 0; phase <= 3; phase++)
				{
					records.Add(Record(phase == 0 ? imported : imported / 3, 6, 0x86, 0x00, 0x85, 0xFF, 0x80, 0xFF, phase));
				}
				records.Add(Record((long)((meter.ExportedWh[0] + meter.ExportedWh[1]) / 100), 6, 0x86, 0x00, 0x85, 0xFF, 0x81, 0xFF, 0x00));
				for (int tariff = 0; tariff < 2; tariff++)
				{
					records.Add(Record((long)(meter.ImportedWh[tariff] / 100), 6, 0x86, (byte)(0x10 * (tariff + 1)), 0x85, 0xFF, 0x80, 0xFF, 0x00));
					records.Add(Record((long)(meter.ExportedWh[tariff] / 100), 6, 0x86, (byte)(0x10 * (tariff + 1)), 0x85, 0xFF, 0x81, 0xFF, 0x00));
				}
				// Partial: VIFE FF 80 imported (code 1), FF 81 exported (code 0)
				records.Add(Record((long)(meter.PartialWh[1] / 100), 6, 0x06, 0x85, 0xFF, 0x80, 0xFF, 0x82, 0xFF, 0x00));
				records.Add(Record((long)(meter.PartialWh[0] / 100), 6, 0x06, 0x85, 0xFF, 0x81, 0xFF, 0x82, 0xFF, 0x00));
				// Voltage and current: last VIFE 0, 1, 2 for phases 1, 2, 3; power: 0 all phases, 1 to 3 by phase
				for (byte phase = 0; phase < 3; phase++)
				{
					if (IsPublished(meter, 1, 0x04))
					{
						records.Add(Record(_voltageMillivolt, 3, 0x03, 0xFD, 0xC6, 0xFF, phase));
					}
					if (IsPublished(meter, 1, 0x10))
					{
						records.Add(Record(current / 3, 4, 0x04, 0xFD, 0xD9, 0xFF, phase));
					}
				}
				for (byte phase = 0; phase <= 3 && IsPublished(meter, 0, 0x80); phase++)
				{
					records.Add(Record(phase == 0 ? power : power / 3, 6, 0x06, 0xA8, 0xFF, phase));
				}
				if (IsPublished(meter, 1, 0x40))
				{
					records.Add(Record(_frequencyMillihertz, 2, 0x02, 0xFF, 0x94, 0xFF, 0x50));
				}
				records.Add(Record(0x02, 1, 0x01, 0xFF, 0x54)); // actual tariff: the counter reads 02 as tariff 1, where the energies count
				records.Add(Record(0x0102, 2, 0x02, 0xFF, 0x58));
				records.Add(Record(meter.PartialRunning, 2, 0x02, 0xFF, 0x73));
				records.Add(Record(0x04, 1, 0x01, 0xFF, 0x56));
				records.Add(Record(0x00, 1, 0x01, 0xFF, 0x57));
			}
			byte[] serialNumber = Encoding.ASCII.GetBytes(meter.SerialNumber);
			records.Add(new byte[] { 0x0D, 0xFF, 0x55, (byte)serialNumber.Length }.Concat(serialNumber).ToArray());

			List<byte[]> telegrams = new List<byte[]>();
			List<byte> telegram = new List<byte>();
			foreach (byte[] record in records)
			{
				if (12 + telegram.Count + record.Length + 1 > _maximumLengthUserData)
				{
					telegram.Add(0x1F);
					telegrams.Add(telegram.ToArray());
					telegram.Clear();
				}
				telegram.AddRange(record);
			}
			telegrams.Add(telegram.ToArray());
			return telegrams;
		}

		/// <summary>
		/// A record: DIF, DIFEs, VIF and VIFEs, then the value's bytes, least significant first.
		/// </summary>
		private static byte[] Record(long value, int size, params byte[] header)
		{
			byte[] record = new byte[header.Length + size];
			header.CopyTo(record, 0);
			for (int i = 0; i < size; i++)
			{
				record[header.Length + i] = (byte)(value >> (8 * i));
			}
			return record;
		}

		/// <summary>
		/// The published information mask follows the client's check boxes: byte 0 bit 7 powers, byte 1 bit 2
		/// voltages, bit 4 currents, bit 5 power factors, bit 6 frequency. Energies and identification are always published.
		/// </summary>
		private static bool IsPublished(Meter meter, int index, int bit)
		{
			return meter.Published == null || (meter.Published[index] & bit) != 0;
		}

		/// <summary>
		/// Executes a SND_UD: baud rate (CI B8 to BF) or the data send record (CI 51) of an energy counter command.
		/// </summary>
		private void ExecuteSendUserData(Meter meter, byte[] frame)
		{
			byte controlInformation = frame[6];
			byte[] data = new byte[frame[1] - 3];
			Array.Copy(frame, 7, data, 0, data.Length);
			if (controlInformation >= 0xB8 && controlInformation <= 0xBF)
			{
				// Answered at the old baud rate, then changed
				meter.BaudRate = 300 << (controlInformation - 0xB8);
				_logger.InfoFormat("Meter {0} baud rate {1}", meter.SerialNumber, meter.BaudRate);
				return;
			}
			if (controlInformation != 0x51 || data.Length == 0)
			{
				_logger.WarnFormat("Meter {0} ignores SND_UD {1}", meter.SerialNumber, BitConverter.ToString(frame));
				return;
			}
			if (data[0] == 0x7F)
			{
				meter.Published = null;
				_logger.InfoFormat("Meter {0} publishes everything", meter.SerialNumber);
				return;
			}
			// DIF and DIFEs, then VIF and VIFEs, then the value
			int index = 0;
			while ((data[index++] & 0x80) != 0 && index < data.Length)
			{
			}
			int indexVif = index;
			while (index < data.Length && (data[index++] & 0x80) != 0)
			{
			}
			string vif = BitConverter.ToString(data, indexVif, index - indexVif).Replace("-", string.Empty);
			byte[] value = data.Skip(index).ToArray();
			// Partial counter code: 0 to 9 one counter, 0A or none (EC1M32A) all of them
			int partialCounters = value.Length > 0 && value[0] < 0x0A ? 1 << value[0] : 0x07FF;
			switch (vif)
			{
				case "7A":
					meter.PrimaryAddress = value[0];
					break;
				case "79":
					meter.Identification = BitConverter.ToUInt32(value, 0);
					break;
				case "FD0B":
					meter.Published = value;
					break;
				case "FF70":
					for (int tariff = 0; tariff < 2; tariff++)
					{
						if (value.Length == 0 || value[0] == 0x00 || value[0] == 0x03 || value[0] == tariff + 1)
						{
							meter.ImportedWh[tariff] = 0;
							meter.ExportedWh[tariff] = 0;
						}
					}
					break;
				case "FF82FF70":
					for (int counter = 0; counter < 2; counter++)
					{
						if ((partialCounters & (1 << counter)) != 0)
						{
							meter.PartialWh[counter] = 0;
						}
					}
					break;
				case "FF82FF71":
					meter.PartialRunning |= partialCounters;
					break;
				case "FF82FF72":
					meter.PartialRunning &= ~partialCounters;
					break;
				default:
					_logger.WarnFormat("Meter {0} ignores record {1}", meter.SerialNumber, BitConverter.ToString(data));
					return;
			}
			_logger.InfoFormat("Meter {0} executes record {1}: primary address {2}, identification {3:X8}, partial counters running {4:X4}",
				meter.SerialNumber, BitConverter.ToString(data), meter.PrimaryAddress, meter.Identification, meter.PartialRunning);
		}
		#endregion
	}
}
