/*
 * Polls a field device over a text link and reports its reply to the host as an energy-counter
 * reading. Each Pulse command advances a two-phase protocol. From Idle it clears the receive
 * buffer, sends a greeting and starts a one-shot timeout. In Wait, each later pulse checks whether
 * the reply has arrived. Text from the device is appended to a buffer between pulses; a
 * six-character reply is forwarded and the phase returns to Idle, which the timeout also does.
 * Host commands carrying this device's Uas are queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

using log4net;

using NorveTia.ModuleLibrary.Modules;
using NorveTia.ModuleLibrary.ConnectionPoints;

namespace NorveTia.PelsaRex.ModBus
{
	public class MeasureDeviceModBusEnergyCounter : ModuleBase
	{
		#region "Classes, Reflection Types And Enums"
		private enum NetworkProtocolPhase
		{
			Idle,
			Wait
		}
		#endregion

		#region "Reflection"
		[AttributeConnectionPointInput("InputCommand", false)]
		void OnInputCommand(ConnectionPointTypeModuleCommand command, ModuleBase sender)
		{
			// Only Pulse commands drive the protocol; every other command type is ignored.
			switch (command.CommandType)
			{
				case ConnectionPointTypeModuleCommand.CommandTypeIdentifier.Pulse:
					HandleNetworkProtocol();
					break;
				default:
					break;
			}
		}

		[AttributeConnectionPointInput("InputFromHost", false)]
		void OnInputFromHost(ConnectionPointTypeDeviceCommand command, ModuleBase sender)
		{
			// Commands carrying another device's Uas are dropped.
			if (command.UasDevice != this.Uas)
			{
				return;
			}

			// The synchronized wrapper serialises access to the underlying queue for this Enqueue
			// call.
			Queue queue = Queue.Synchronized(_queueCommandAddressedMeasureDevice);
			queue.Enqueue(command);
		}

		[AttributeConnectionPointInput("InputFromDevice", false)]
		void OnInputFromDevice(ConnectionPointTypeString data, ModuleBase sender)
		{
			// Text may arrive in pieces; it is only appended here and is examined on the next
			// pulse.
			StoreReceivedFieldData(data, sender);
		}

		[AttributeConnectionPointOutput("OutputForDevice")]
		private ConnectionPointOutput<ConnectionPointTypeString> _outputForFieldDevice = new ConnectionPointOutput<ConnectionPointTypeString>("OutputForDevice");

		[AttributeConnectionPointOutput("OutputForHost")]
		private ConnectionPointOutput<ConnectionPointTypeDeviceMessage> _outputForHost = new ConnectionPointOutput<ConnectionPointTypeDeviceMessage>("OutputForHost");
		#endregion

		#region "Service"
		public override void Run()
		{
			_logger.InfoFormat("Device {0} (Uas {1}) Started", this.Name, this.Uas.ToString());
			_phaseNetworkProtocol = NetworkProtocolPhase.Idle;
		}

		public override void Shutdown()
		{
			_logger.InfoFormat("Device {0} (Uas {1}) Stopped", this.Name, this.Uas.ToString());
		}
		#endregion

		#region "Members"
		[AttributeConfigurableParameter]
		public Guid Uas
		{
			get;
			set;
		}

		[AttributeConfigurableParameter]
		public int TimeoutWaitDeviceReply
		{
			get;
			set;
		}
		#endregion

		#region "Private Members"
		private static readonly ILog _logger = LogManager.GetLogger(typeof(MeasureDeviceModBusEnergyCounter));

		Queue _queueCommandAddressedMeasureDevice;
		NetworkProtocolPhase _phaseNetworkProtocol;
		System.Timers.Timer _timerWaitDeviceReply;
		string _bufferReceivedFieldData;
		#endregion

		#region "Methods"
		public MeasureDeviceModBusEnergyCounter()
		{
			_queueCommandAddressedMeasureDevice = new Queue();

			_bufferReceivedFieldData = String.Empty;
		}

		private void SendToFieldDevice(string frame)
		{
			ConnectionPointTypeString message = new ConnectionPointTypeString();
			message.Buffer = frame;
			_outputForFieldDevice.Send(message, this);
		}

		/// <summary>
		/// Packs the reply as an updated reading of active, imported, three-phase, total-tariff
		/// energy in Wh, with the raw reply text as the value.
		/// </summary>
		private void SendToHost(string frame)
		{
			ConnectionPointTypeDeviceData pointData = new ConnectionPointTypeDeviceData();
			pointData.Sender = this;
			pointData.TimeStamp = DateTime.Now;
			pointData.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
			pointData.UasDevice = this.Uas;
			pointData.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
			pointData.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
			pointData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureStateTypes), ConnectionPointTypeDeviceData.MeasureStateTypes.Updated));
			pointData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.Active));
			pointData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Imported));
			pointData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyPhaseTypes), ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase));
			pointData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTariffTypes), ConnectionPointTypeDeviceData.EnergyTariffTypes.Total));
			pointData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.Wh));
			pointData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, frame);

			_outputForHost.Send(pointData, this);
		}

		private void StoreReceivedFieldData(ConnectionPointTypeString data, ModuleBase sender)
		{
			// Appends without limit; only a pulse in Idle clears the buffer.
			_bufferReceivedFieldData += data.Buffer;
		}

		private void HandleNetworkProtocol()
		{
			switch (_phaseNetworkProtocol)
			{
				case NetworkProtocolPhase.Idle:
					// Clearing before the greeting drops leftover text, so the reply length is
					// counted from empty.
					_bufferReceivedFieldData = String.Empty;
					SendToFieldDevice("Hello!");
					StartTimerWaitDeviceReply();
					_phaseNetworkProtocol = NetworkProtocolPhase.Wait;
					break;
				case NetworkProtocolPhase.Wait:
					// This is an exact length check. With "123456" buffered, the reply is
					// forwarded; with five characters, the next pulse checks again. A longer
					// buffer never matches, so the phase stays in Wait until the timer returns it
					// to Idle.
					if (_bufferReceivedFieldData.Length == 6)
					{
						StopTimerWaitDeviceReply();
						SendToHost(_bufferReceivedFieldData);
						_phaseNetworkProtocol = NetworkProtocolPhase.Idle;
					}
					break;
				default:
					break;
			}
		}

		private void StartTimerWaitDeviceReply()
		{
			_timerWaitDeviceReply = new System.Timers.Timer();
			// Interval is in milliseconds and must be greater than zero, or the setter throws;
			// with AutoReset off, the timer fires only once.
			_timerWaitDeviceReply.Interval = 
				(double)this.TimeoutWaitDeviceReply;
			_timerWaitDeviceReply.AutoReset = false;
			_timerWaitDeviceReply.Elapsed += new ElapsedEventHandler(OnWaitDeviceReplyTimeElapsed);
			_timerWaitDeviceReply.Enabled = true;
		}

		private void StopTimerWaitDeviceReply()
		{
			// Repeated calls return early, as does a call after the one-shot timer has already
			// fired and left Enabled false.
			if ((_timerWaitDeviceReply == null) ||
				(_timerWaitDeviceReply.Enabled == false))
			{
				return;
			}
			_timerWaitDeviceReply.Enabled = false;
			_timerWaitDeviceReply.Elapsed -= new ElapsedEventHandler(OnWaitDeviceReplyTimeElapsed);
			_timerWaitDeviceReply.Dispose();
			_timerWaitDeviceReply = null;
		}

		/// <summary>
		/// This runs on a timer thread; resetting to Idle lets the next pulse send a new greeting.
		/// </summary>
		private void OnWaitDeviceReplyTimeElapsed(object source, ElapsedEventArgs e)
		{
			_logger.WarnFormat("Device {0} (Uas {1}) timeout waiting reply to last sent command",
								this.Name,
								this.Uas.ToString());
			_phaseNetworkProtocol = NetworkProtocolPhase.Idle;
		}
		#endregion
	}
}
