/*
 * Serializes requests from several host modules to one measuring device and routes each reply back
 * to the module that sent the request. The host and device input handlers only enqueue data on the
 * caller's thread and signal auto-reset events. A worker thread started by Run owns the state
 * machine in ThreadProcedure. It takes one request at a time and sends it on the device output. It
 * then waits on a one-shot timer for the first reply and keeps forwarding reply fragments to the
 * sender's dynamic output until a gap timer expires. Dynamic outputs are tracked per target module
 * under a lock, because they change on other threads while the worker reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using log4net;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.ModuleLibrary.ConnectionPoints;
using Timer = System.Timers.Timer;



namespace NorveTia.PelsaRex
{
    public class MeasureDeviceSelector : ModuleBase
    {
        static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MeasureDeviceSelector));

        /// <summary>
        /// Maps a dynamic output name to its target module; used only to find which module entry to
        /// drop when a connection point is removed by name.
        /// </summary>
        Dictionary<string, ModuleBase> _collectionConsumerModulesByOutputName;
        /// <summary>
        /// Maps a target module to the dynamic output that reaches it; replies are routed by
        /// looking up the request's sender here, so a host gets replies only if a dynamic output
        /// targets it.
        /// </summary>
        Dictionary<ModuleBase, ConnectionPointOutputDynamic> _collectionOutputByConsumerModule;

        /// <summary>
        /// Single output that carries every host request to the device, one request at a time.
        /// </summary>
        [AttributeConnectionPointOutput("OutputForDevice")]        
        ConnectionPointOutput< ConnectionPointTypeString> _outputForField = new ConnectionPointOutput< ConnectionPointTypeString>("OutputForDevice");
               
        /// <summary>
        /// Shared between the input callbacks and the worker; every access goes through
        /// Queue.Synchronized, whose wrappers lock the underlying queue's SyncRoot, so a new
        /// wrapper per call still serializes access. Holds ContextDataAddressedMeasureDevice items.
        /// </summary>
        Queue _queueDataAddressedMeasureDevice;
        /// <summary>
        /// Holds raw ConnectionPointTypeString replies from the device until the worker forwards or
        /// discards them.
        /// </summary>
        Queue _queueDataIncomingMeasureDevice;

        Thread _thread;
        AutoResetEvent _eventThreadShutdown;
        /// <summary>
        /// Tested at the top of each worker pass; the shutdown event only wakes a wait, and the
        /// loop ends once this flag is seen.
        /// </summary>
        bool _flagThreadShutdown;
        /// <summary>
        /// Timeout in milliseconds of the Idle wait, so an idle worker re-checks the request queue
        /// and the shutdown flag at least every 50 ms.
        /// </summary>
        int _threadSleepTime = 50;
        /// <summary>
        /// Set by the one-shot timer callback when a first-reply or next-fragment wait expires.
        /// </summary>
        AutoResetEvent _eventOnTimeoutInputFromDevice;
        AutoResetEvent _eventOnInputFromHost;
        AutoResetEvent _eventOnInputFromDevice;

        object _lockCollectionDynamicOutputConnectionPoints = new object(); 

        /// <summary>
        /// Milliseconds to wait for the first reply after a request is sent; it is assigned to
        /// System.Timers.Timer.Interval, which rejects zero or negative values, so it must be
        /// configured positive.
        /// </summary>
        [AttributeConfigurableParameter]
        public int TimeoutWaitMeasureDeviceReply { get; set; }

        /// <summary>
        /// Milliseconds of device silence after a reply fragment that ends the current exchange;
        /// the same positive-value requirement applies.
        /// </summary>
        [AttributeConfigurableParameter]
        public int TimeoutWaitMeasureDeviceNextDataReply { get; set; }

        /// <summary>
        /// Worker states: Idle, then OnDataForDevice, then WaitDeviceReply, then either
        /// OnDataFromDevice (repeated per fragment) or OnTimeoutWaitingDataFromDevice, both
        /// returning to Idle.
        /// </summary>
        enum WorkingPhase
        {
            Idle,
            OnDataForDevice,
            WaitDeviceReply,
            OnDataFromDevice,
            OnTimeoutWaitingDataFromDevice
        }
        /// <summary>
        /// Read and written only by the worker thread.
        /// </summary>
        WorkingPhase _phase;

        /// <summary>
        /// Pairs a request with the module that sent it, so the reply can be routed back to that
        /// module.
        /// </summary>
        struct ContextDataAddressedMeasureDevice
        {
            public ConnectionPointTypeString data;
            public ModuleBase sender;
        }
        /// <summary>
        /// Request currently in progress; set when Idle dequeues it and read by later phases for
        /// logging and reply routing.
        /// </summary>
        ContextDataAddressedMeasureDevice _contextOutstandingDeviceData;

        public MeasureDeviceSelector()
        {
            _eventThreadShutdown = new AutoResetEvent(false);
            _eventOnInputFromHost = new AutoResetEvent(false);
            _eventOnTimeoutInputFromDevice = new AutoResetEvent(false);
            _eventOnInputFromDevice = new AutoResetEvent(false);
            _flagThreadShutdown = false;

            _queueDataAddressedMeasureDevice = new Queue();
            _queueDataIncomingMeasureDevice = new Queue();

            _collectionOutputByConsumerModule = new Dictionary<ModuleBase, ConnectionPointOutputDynamic>();
            _collectionConsumerModulesByOutputName = new Dictionary<string, ModuleBase>();

            _phase = WorkingPhase.Idle;

        }
        

       

        [AttributeConnectionPointInput("InputFromHost", false)]
        void OnInputFromHost(ConnectionPointTypeString data, ModuleBase sender)
        {
            ContextDataAddressedMeasureDevice context = new ContextDataAddressedMeasureDevice();
            context.data = data;
            context.sender = sender;
            
            _logger.DebugFormat("Enqueue data incoming from module {0} addressed to field measure device", sender.Name );
            
            Queue q = Queue.Synchronized(_queueDataAddressedMeasureDevice);
            q.Enqueue(context);
            // Signal only on the empty-to-one transition; a busy worker finds further items by
            // checking Count when it returns to Idle, so one signal per transition is enough.
            if (q.Count == 1)
            {
                _eventOnInputFromHost.Set();
            }
        }

        [AttributeConnectionPointInput("InputFromDevice", false)]
        void OnInputFromDevice(ConnectionPointTypeString data, ModuleBase sender)
        {
            _logger.Debug("Enqueue data incoming from field measure device");
          
            Queue q = Queue.Synchronized(_queueDataIncomingMeasureDevice);
            q.Enqueue(data);
            // Data is queued even when no request is outstanding; the worker drains all queued
            // fragments at once in OnDataFromDevice or drops them in Idle.
            if (q.Count == 1)
            {
                _eventOnInputFromDevice.Set();
            }
        }

        
        public override void Run()
        {
            _logger.Info("Started");
            // The worker runs ThreadProcedure on a thread named after the module's Name.
            _thread = new Thread(new ThreadStart(ThreadProcedure));
            _thread.Name = Name;
            _thread.Start();
        }

        /// <summary>
        /// Requires Run to have been called, since _thread is created there. The event cuts short
        /// the worker's current wait and the flag ends its loop; Join then blocks with no timeout
        /// until the worker returns.
        /// </summary>
        public override void Shutdown()
        {
            _eventThreadShutdown.Set();
            _flagThreadShutdown = true;
            _thread.Join(-1);
            _logger.Info("Stopped");            
        }

        public override void OnDynamicOutputConnectionPointAdded(ConnectionPointOutputDynamic objectDynamicOutputConnectionPoint, string nameConnectionPoint, ModuleBase  moduleTarget, string nameTargetConnectionPoint, string nameTypeRequiredOutputConnectionPoint)
        {
            _logger.InfoFormat("Add dynamic output connector {0} for module {1}", nameConnectionPoint,moduleTarget.Name );
            base.OnDynamicOutputConnectionPointAdded(objectDynamicOutputConnectionPoint, nameConnectionPoint, moduleTarget, nameTargetConnectionPoint, nameTypeRequiredOutputConnectionPoint);

            lock (_lockCollectionDynamicOutputConnectionPoints)
            {
             
                // Dictionary.Add throws on a duplicate key, so each target module may have only
                // one dynamic output and each name must be unique.
                _collectionOutputByConsumerModule.Add(moduleTarget, objectDynamicOutputConnectionPoint);
                _collectionConsumerModulesByOutputName.Add(nameConnectionPoint, moduleTarget);
            }
        }

        public override void OnDynamicOutputConnectionPointRemoved(ConnectionPointOutputDynamic objectDynamicOutputConnectionPoint, string nameConnectionPoint)
        {
            base.OnDynamicOutputConnectionPointRemoved(objectDynamicOutputConnectionPoint, nameConnectionPoint);

            lock (_lockCollectionDynamicOutputConnectionPoints)
            {
                ModuleBase moduleTarget = null;
                // Unknown names are ignored; cleaning both maps stops the worker from routing
                // replies to that module.
                if (_collectionConsumerModulesByOutputName.TryGetValue(nameConnectionPoint, out moduleTarget ))
                {
                    _logger.InfoFormat("Remove dynamic output connector {0} for module {1}", nameConnectionPoint, moduleTarget.Name);
                    _collectionConsumerModulesByOutputName.Remove(nameConnectionPoint);                    
                    _collectionOutputByConsumerModule.Remove(moduleTarget);
                }
            }
        }
        

        private void ThreadProcedure()
        {
            // Waiting phases block inside the switch, so shutdown is only noticed after the
            // current wait returns.
            while (!_flagThreadShutdown)
            {
                switch (_phase)
                {

                    //
                    //--- Anything but data from/to field device outstanding ---
                    //

                    case WorkingPhase.Idle:
                        {
                            Queue q = Queue.Synchronized(_queueDataAddressedMeasureDevice);
                            // Pending requests are taken before any wait, so requests that arrived
                            // during an earlier exchange are served without a new signal.
                            if (q.Count > 0)
                            {
                                _contextOutstandingDeviceData = (ContextDataAddressedMeasureDevice)q.Dequeue();
                                _logger.DebugFormat("Phase Idle: dequeue data incoming from module {0} addressed to field measure device", _contextOutstandingDeviceData.sender.Name);
                                _phase = WorkingPhase.OnDataForDevice;
                            }
                            else
                            {
                                // WaitAny returns the lowest index among signalled handles, so
                                // shutdown wins over simultaneous inputs.
                                int wakeUpFlag = WaitHandle.WaitAny(new AutoResetEvent[] { _eventThreadShutdown, _eventOnInputFromHost, _eventOnInputFromDevice }, TimeSpan.FromMilliseconds(_threadSleepTime));
                                switch (wakeUpFlag)
                                {
                                    case 0: /* _eventThreadShutdown */
                                    case 1: /* _eventOnInputFromHost */
                                    // Host input, shutdown and timeout just let the next pass
                                    // re-check the queue and the flag.
                                    case WaitHandle.WaitTimeout:
                                        {
                                            break;
                                        }

                                    case 2: /* _eventOnInputFromDevice */
                                        {
                                            _logger.DebugFormat("Phase idle: Ignore data because no request/reply is in progress");
                                            // With no request outstanding the device data has no
                                            // sender to go to, so everything queued is dropped.
                                            Queue qd = Queue.Synchronized(_queueDataIncomingMeasureDevice);
                                            qd.Clear();
                                            break;
                                        }

                                    default:
                                        {
                                            throw new ArgumentOutOfRangeException(string.Format("Unexpected wakeup reason {0}", wakeUpFlag));
                                        }
                                }
                            }

                            break;
                        }

                    //
                    //--- Dispatch Data to Device ---
                    //
                    case WorkingPhase.OnDataForDevice:
                        _logger.DebugFormat("Phase OnDataForDevice: dispatch data incoming from module {0} to field measure device", _contextOutstandingDeviceData.sender.Name );
                        // A reply arriving during Send stays queued and keeps its event set, so
                        // the wait in the next phase still sees it.
                        _outputForField.Send(_contextOutstandingDeviceData.data, this); 
                        _phase = WorkingPhase.WaitDeviceReply;
                        break;

                    //
                    //--- Waiting Data from Device ---
                    //
                    case WorkingPhase.WaitDeviceReply:
                        {
                            // A fresh one-shot timer per wait; its Elapsed runs on a thread-pool
                            // thread and sets the timeout event. The WaitAny below has no timeout
                            // of its own and relies on this timer.
                            Timer timer = new Timer();
                            timer.Interval = TimeoutWaitMeasureDeviceReply;
                            timer.AutoReset = false;
                            timer.Elapsed += OnWaitDeviceReplyTimeElapsed;
                            timer.Enabled = true;

                            int waitFlag = WaitHandle.WaitAny(new AutoResetEvent[] { _eventThreadShutdown, _eventOnInputFromDevice,_eventOnTimeoutInputFromDevice }, -1);
                            switch (waitFlag)
                            {
                                // The phase is left unchanged; the loop then tests the shutdown
                                // flag.
                                case 0: /* _eventThreadShutdown */
                                    {
                                        break;
                                    }

                                case 1: /* _eventOnInputFromDevice */
                                    {
                                        // Detach and dispose the timer once the reply has arrived,
                                        // so it does not signal a timeout into a later wait.
                                        timer.Elapsed -= OnWaitDeviceReplyTimeElapsed;
                                        timer.Enabled = false;
                                        timer.Dispose();

                                        _phase = WorkingPhase.OnDataFromDevice;
                                        _logger.DebugFormat("Phase WaitDeviceReply: Input from field measure device");
                                        break;
                                    }

                                case 2: /* _eventOnTimeoutInputFromDevice  */
                                    {
                                        timer.Elapsed -= OnWaitDeviceReplyTimeElapsed;
                                        timer.Enabled = false;
                                        timer.Dispose();

                                        _phase = WorkingPhase.OnTimeoutWaitingDataFromDevice;
                                        _logger.DebugFormat("Phase WaitDeviceReply: Timeout waiting for data incoming from field measure device");
                                        break;
                                    }

                                default:
                                    {
                                        throw new ArgumentOutOfRangeException(string.Format("Unexpected wakeup reason {0}", waitFlag));
                                    }
                            }

                            break;
                        }

                    //
                    //--- Dispatch Data from Device ---
                    //
                    case WorkingPhase.OnDataFromDevice:
                        {
                            ConnectionPointOutputDynamic hostModuleDynamicConnectionPoint = null;
                            // The lookup is done under the lock because outputs may be added or
                            // removed concurrently; sending happens outside it.
                            lock (_lockCollectionDynamicOutputConnectionPoints)
                            {
                                if (!_collectionOutputByConsumerModule.TryGetValue(_contextOutstandingDeviceData.sender, out hostModuleDynamicConnectionPoint))
                                {
                                    _logger.Warn("Unable to dispatch data incoming from field measure device because handler is unknown");                                       
                                }
                            }

                            Queue qd = Queue.Synchronized(_queueDataIncomingMeasureDevice);
                            // Drains every queued fragment in arrival order, e.g. three telegrams
                            // queued before the worker woke are all forwarded in one pass; if the
                            // sender has no output they are still dequeued and dropped.
                            while (qd.Count > 0)
                            {
                                ConnectionPointTypeString reply = (ConnectionPointTypeString)qd.Dequeue();
                                if (hostModuleDynamicConnectionPoint != null)
                                {
                                    _logger.DebugFormat("Phase OnDataFromDevice: dispatch reply to data incoming from module {0}", _contextOutstandingDeviceData.sender.Name );

                                    hostModuleDynamicConnectionPoint.Send(reply, this);
                                }
                            }

                            //answer to this command (telegram) maybe divided in severals subsequential senses (telegrams)
                            //so let wait for next one
                            Timer timer = new Timer();
                            // Gap timer. Each new fragment restarts this wait, so an exchange ends
                            // only after a full TimeoutWaitMeasureDeviceNextDataReply with no
                            // device input.
                            timer.Interval = TimeoutWaitMeasureDeviceNextDataReply;
                            timer.AutoReset = false;
                            timer.Elapsed += OnWaitDeviceReplyTimeElapsed;
                            timer.Enabled = true;

                            int waitFlag = WaitHandle.WaitAny(new AutoResetEvent[] { _eventThreadShutdown, _eventOnInputFromDevice, _eventOnTimeoutInputFromDevice }, -1);
                            switch (waitFlag)
                            {
                                case 0: /* _eventThreadShutdown */
                                    {
                                        break;
                                    }

                                case 1: /* _eventOnInputFromDevice */
                                    {
                                        timer.Elapsed -= OnWaitDeviceReplyTimeElapsed;
                                        timer.Enabled = false;
                                        timer.Dispose();

                                        // The phase stays OnDataFromDevice, so the next pass
                                        // forwards the new fragment and starts a fresh gap timer.
                                        _logger.DebugFormat("Phase OnDataFromDevice: Input from field measure device");
                                        break;
                                    }

                                case 2: /* _eventOnTimeoutInputFromDevice  */
                                    {
                                        timer.Elapsed -= OnWaitDeviceReplyTimeElapsed;
                                        timer.Enabled = false;
                                        timer.Dispose();

                                        _logger.DebugFormat("Phase OnDataFromDevice: Timeout waiting for next data incoming from field measure device");
                                        // Drops device data left when the gap expired, then
                                        // returns to Idle so the next queued request can be sent.
                                        qd.Clear();
                                        _phase = WorkingPhase.Idle;
                                        break;
                                    }

                                default:
                                    {
                                        throw new ArgumentOutOfRangeException(string.Format("Unexpected wakeup reason {0}", waitFlag));
                                    }
                            }


                            break;
                        }

                    //
                    //--- Timeout Waiting Data from Device ---
                    //
                    case WorkingPhase.OnTimeoutWaitingDataFromDevice:
                        {
                            // The request is not resent; queued device data is dropped and the
                            // worker returns to Idle to take the next request.
                            _logger.WarnFormat(String.Format("Timeout waiting reply from field measure device to data outstanding from module {0}", _contextOutstandingDeviceData.sender.Name ));
                            
                            Queue qd = Queue.Synchronized(_queueDataIncomingMeasureDevice);
                            qd.Clear();

                            _phase = WorkingPhase.Idle;
                            break;
                        }
                }
            }
        }


        /// <summary>
        /// Both timers use this handler, and it only sets the event; which wait timed out follows
        /// from the phase the worker is in.
        /// </summary>
        void OnWaitDeviceReplyTimeElapsed(object source, ElapsedEventArgs e)
        {
            _eventOnTimeoutInputFromDevice.Set();
        }      
	}
}
