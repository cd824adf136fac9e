/*
 * Commands for a measuring device are queued and sent to it one at a time. Commands arrive from
 * the host input or are built locally from a Pulse module command. ProcessDeviceCommand dequeues a
 * command, turns it into a string telegram for the field device, records it as outstanding and
 * starts a one-shot timeout timer. A string from the device, or the timer expiring, clears the
 * outstanding command and calls ProcessDeviceCommand again to send the next one. Replies to
 * locally built commands go to the host as alarm data, and replies to other senders' commands go
 * back as a command reply.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Timers;
using log4net;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.ModuleLibrary.ConnectionPoints;



namespace NorveTia.PelsaRex
{
    public class MeasureDevice : ModuleBase
    {
        /// <summary>
        /// Copied into UasDevice of the alarm data sent to the host.
        /// </summary>
        [AttributeConfigurableParameter ]
        public Guid Uas{ get; set; } 

        [AttributeConfigurableParameter ]
        public string DeviceSerialNumber { get; set; }


        /// <summary>
        /// Used as the reply timeout in milliseconds; System.Timers.Timer rejects zero or negative
        /// intervals when Interval is set in ProcessDeviceCommand.
        /// </summary>
        [AttributeConfigurableParameter ]    
        public int TimeoutWaitDeviceReply { get; set; }

        static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MeasureDevice));

       
        #region --- Module input/output connection points ---

        [AttributeConnectionPointInput("InputCommand", false)]
        void OnInputCommand(ConnectionPointTypeModuleCommand command, ModuleBase sender)
        {
            // Only Pulse is handled; any other module command type is ignored.
            switch (command.CommandType)  
            {
                    //-- Start Power on command --
                case ConnectionPointTypeModuleCommand.CommandTypeIdentifier.Pulse:
                    {
                        //-- Put command in queue  --

                        ConnectionPointTypeDeviceCommand deviceCmd = new ConnectionPointTypeDeviceCommand();
                        deviceCmd.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Command;                       
                        deviceCmd.Sender = this;
                        deviceCmd.TimeStamp = DateTime.Now;
                        deviceCmd.CommandIdentifier = Guid.NewGuid();
                        // No parameters are needed; InitializeDevice is the one type with an entry
                        // in the command vocabulary.
                        deviceCmd.CommandParameterCollection = null;
                        deviceCmd.CommandType = ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.InitializeDevice;

                        // Synchronized wraps the same underlying queue, so the command lands in
                        // the shared queue that ProcessDeviceCommand reads.
                        Queue q = Queue.Synchronized(_queueCommandAddressedMeasureDevice);
                        q.Enqueue(deviceCmd);
                        // If a command is already outstanding this returns at once, and the new
                        // command waits until a reply or timeout restarts processing.
                        ProcessDeviceCommand();

                        break;
                    }
            }
        }

        [AttributeConnectionPointInput("InputFromHost", false)]
        void OnInputFromHost(ConnectionPointTypeDeviceCommand command, ModuleBase sender)
        {
            // Host commands take the same queue-then-process path as locally built ones.
            Queue q = Queue.Synchronized(_queueCommandAddressedMeasureDevice);
            q.Enqueue(command);
            ProcessDeviceCommand();
        }

        [AttributeConnectionPointInput("InputFromDevice", false)]
        void OnInputFromDevice(ConnectionPointTypeString data, ModuleBase sender)
        {
            // Data received while no command is outstanding is dropped.
            if (_outstandingCommand != null)
            {
                // The timer is stopped and disposed first so this command's timeout cannot fire
                // later; ProcessDeviceCommand creates a fresh timer for each command.
                _timerWaitDeviceReply.Elapsed -= OnWaitDeviceReplyTimeElapsed;
                _timerWaitDeviceReply.Enabled = false;
                _timerWaitDeviceReply.Dispose();
                _timerWaitDeviceReply = null;

                //-- Check if command come from the local instance --
                if (_outstandingCommand.Sender == this)
                {
                    // Construct a message of type data and send to own host module
                    ConnectionPointTypeDeviceData alarmData = new ConnectionPointTypeDeviceData();
                    
                    alarmData.Sender = this;
                    alarmData.TimeStamp = DateTime.Now;
                    alarmData.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;

                    alarmData.UasDevice = Uas;
                    alarmData.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.Alarms;

                    alarmData.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
                    // The received string is not parsed; every entry is a fixed enum name or fixed
                    // text.
                    alarmData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.AlarmId,Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyTypes), ConnectionPointTypeDeviceData.EnergyTypes.QualityControlAlarms) );
                    alarmData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.AlarmState, Enum.GetName(typeof(ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes), ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.IgnitionCharge));
                    alarmData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, Enum.GetName(typeof(ConnectionPointTypeDeviceData.MeasureUnitTypes), ConnectionPointTypeDeviceData.MeasureUnitTypes.J));
                    alarmData.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureOriginatorId, "1234");

                    _outputForHost.Send(alarmData, this);
                }
                else
                {
                    //-- Reply to command comes from another module --
                    ConnectionPointTypeDeviceCommandReply cmdReply = new ConnectionPointTypeDeviceCommandReply();

                    cmdReply.Sender = this;
                    cmdReply.TimeStamp = DateTime.Now;
                    cmdReply.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
                    // Echoing the identifier lets the issuer match this reply to the command it
                    // sent.
                    cmdReply.CommandIdentifier = _outstandingCommand.CommandIdentifier;
                    cmdReply.CommandState = ConnectionPointTypeDeviceCommandReply.CommandExecutionState.Executed;
                    cmdReply.DataCollection = new Dictionary<ConnectionPointTypeDeviceCommandReply.DataIdentifier, string>();
                    cmdReply.DataCollection.Add(ConnectionPointTypeDeviceCommandReply.DataIdentifier.DeviceName, Name );
                    cmdReply.DataCollection.Add(ConnectionPointTypeDeviceCommandReply.DataIdentifier.DeviceAddress, "1234");
                    cmdReply.DataCollection.Add(ConnectionPointTypeDeviceCommandReply.DataIdentifier.DeviceSerialNumber, DeviceSerialNumber);
                                      
                    _outputForHost.Send(cmdReply, this);                   
                }
                // Clearing must come before ProcessDeviceCommand, otherwise the next queued
                // command would be held back as if this one were still pending.
                _outstandingCommand = null;
                ProcessDeviceCommand();                                                                                                                                
            }
        }

        [AttributeConnectionPointOutput("OutputForDevice")]
        ConnectionPointOutput<ConnectionPointTypeString> _outputForFieldDevice = new ConnectionPointOutput<ConnectionPointTypeString>("OutputForDevice"); 

        [AttributeConnectionPointOutput("OutputForHost")]
        ConnectionPointOutput<ConnectionPointTypeDeviceMessage> _outputForHost = new ConnectionPointOutput<ConnectionPointTypeDeviceMessage>("OutputForHost"); 


        #endregion

        #region --- Module lifecycle ---
       

        public MeasureDevice()
        {         
            // The queue must exist before any input arrives because its SyncRoot is the lock used
            // by ProcessDeviceCommand.
            _queueCommandAddressedMeasureDevice = new Queue();
            InitializeVocabularyCommand();
            InitializeVocabularyCommandParameter();
        }
              

        public override void Run()
        {
            _logger.Info("Started");
        }


        public override void Shutdown()
        {
            _logger.Info("Stopped");
        }      

		#endregion

        #region --- Vocabulary ---

        void InitializeVocabularyCommand()
        {
            _vocabularyCommand = new Dictionary<ConnectionPointTypeDeviceCommand.CommandTypeIdentifier, string>();
            // Any standard command type without an entry here is logged and skipped by
            // ProcessDeviceCommand.
            _vocabularyCommand.Add( ConnectionPointTypeDeviceCommand.CommandTypeIdentifier.InitializeDevice , "R63");
        }

        void InitializeVocabularyCommandParameter()
        {
            _vocabularyCommandParameter = new Dictionary<ConnectionPointTypeDeviceCommand.CommandParameterIdentifier, string>();
           
        }

        Queue _queueCommandAddressedMeasureDevice;

        //-- one command at time only --
        ConnectionPointTypeDeviceCommand _outstandingCommand;       
        Dictionary<ConnectionPointTypeDeviceCommand.CommandTypeIdentifier, string> _vocabularyCommand;
        Dictionary<ConnectionPointTypeDeviceCommand.CommandParameterIdentifier, string> _vocabularyCommandParameter;

        #endregion

        /// <summary>
        /// Runs under a lock on the queue's SyncRoot and sends at most one command per call. It
        /// returns without action when a command is outstanding or the queue is empty. It is called
        /// after every enqueue, reply and timeout.
        /// </summary>
        void ProcessDeviceCommand()
        {
            lock (_queueCommandAddressedMeasureDevice.SyncRoot)
            {
            if (_outstandingCommand != null)
            {
                //there is an oustanding command, wait until reply received then restart cycle    
                return;
            }

            Queue q =  Queue.Synchronized(_queueCommandAddressedMeasureDevice);
            if (q.Count == 0)
            {
                //no command to process
                return;
            }
                
            ConnectionPointTypeDeviceCommand cmd = (ConnectionPointTypeDeviceCommand)q.Dequeue();

            //-- Translate standard command / parameter to device specific values --
            //--   because it may differentiate from supplier                      --
            string commandVocabulary; 
            // An untranslatable command is discarded and the method recurses to try the next one;
            // the lock is reentrant, so the nested call re-enters it on the same thread.
            if (!_vocabularyCommand.TryGetValue(cmd.CommandType, out commandVocabulary)){
                _logger.WarnFormat("Does not found a device specific command for standard command {0}" ,cmd.CommandType.ToString  ());
                ProcessDeviceCommand();
                return;
            }                
                                                
            ConnectionPointTypeString devTlg = new ConnectionPointTypeString();            
            // For example, serial number "A1" with InitializeDevice gives the telegram "SA1R63".
            devTlg.Buffer = "S" + DeviceSerialNumber + commandVocabulary ;
            _logger.DebugFormat("Device {0} (Serial Number {1}) send command {2}", Name , DeviceSerialNumber , devTlg.Buffer );
            // The command is marked outstanding and its timer is created before Send, so a reply
            // delivered during Send finds both in place.
            _outstandingCommand = cmd;

            //-- set timeout  --
            _timerWaitDeviceReply = new Timer();
            _timerWaitDeviceReply.Interval = TimeoutWaitDeviceReply;
            // With AutoReset false the timer fires once per command.
            _timerWaitDeviceReply.AutoReset = false;
            _timerWaitDeviceReply.Elapsed += OnWaitDeviceReplyTimeElapsed;
            _timerWaitDeviceReply.Enabled = true;
       
            _outputForFieldDevice.Send(devTlg, this);
            }
        }

        private Timer _timerWaitDeviceReply;

        /// <summary>
        /// Runs on a timer thread. The command is abandoned without any reply to the host, and
        /// processing moves on to the next queued command.
        /// </summary>
        void OnWaitDeviceReplyTimeElapsed(object source, ElapsedEventArgs e)
        {
            _logger.WarnFormat("Device {0} (Serial Number {1}) timeout waiting reply to last sent commandsend command", Name, DeviceSerialNumber);
            _outstandingCommand = null;
            ProcessDeviceCommand();
        }
    }
}
