/*
 * Scans an M-Bus serial line for field devices and reports each one found to the host as a
 * diagnostic message. After Run, a one-shot scheduling timer starts a scan. The scan is a set of
 * nested state machines: a top-level phase moves from probing every primary address, to a
 * secondary-address wildcard search, to an unconfigured-device step that finishes at once, and
 * then back to Idle with the scheduling timer re-armed. Each step is driven by a Pulse command or
 * by the one-shot reply timeout; device input only adds to a buffer that the next step parses. A
 * frame goes out on OutputForDevice, and only its matching echo on InputCallbackSendToDevice moves
 * a WaitForSend phase to its reply wait and arms the reply timer. The command, device-input,
 * send-callback and reply-timeout handlers take one lock before touching the shared phase fields,
 * buffer and timers.
 */
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.UtilityLibrary;
using log4net;
using System;
using System.Collections.Generic;
using System.Timers;

namespace NorveTia.PelsaRex.MBus
{
    /// <summary>
    /// Its lifecycle is: the constructor, then Run, which builds the baud list and arms the
    /// scheduler, then Shutdown, which stops both timers.
    /// </summary>
    public class MeasureDeviceMBusNetworkDiscover : ModuleBase
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MeasureDeviceMBusNetworkDiscover));

        /// <summary>
        /// Reply timeout in milliseconds, used as the System.Timers.Timer interval for each wait.
        /// Enquiry waits use four times this value, so 500 becomes 2000 ms. It must be positive,
        /// because Timer.Interval rejects zero or less.
        /// </summary>
        [AttributeConfigurableParameter]
        public int TimeoutWaitDeviceReply
        {
            get;
            set;
        }
        /// <summary>
        /// Delay in milliseconds between Run, or the end of a scan, and the start of the next scan.
        /// The scheduling timer is one-shot and is re-armed only when the top-level phase reaches
        /// Completed.
        /// </summary>
        [AttributeConfigurableParameter]
        public int PeriodSchedulingNetworkDiscovery
        {
            get;
            set;
        }
        /// <summary>
        /// Fixed baud rate as decimal text. An empty string makes Run try the default list instead;
        /// any other text is parsed with Convert.ToInt32, which throws on non-numeric text.
        /// </summary>
        [AttributeConfigurableParameter]
        public string BaudRate
        {
            get;
            set;
        }
        /// <summary>
        /// Baud rates scanned in order. Both scans start at index 0 and move to the next entry only
        /// after they have used up every address or pattern at the current one.
        /// </summary>
        private List<int> _listBaudrateToTryNetworkDiscover;
        /// <summary>
        /// Set by the reply-timeout handler and cleared each time the reply timer is started. The
        /// wait phases check it first to choose between giving up on the current target and parsing
        /// received data.
        /// </summary>
        private bool _isTimedoutWaitForDeviceReply;
        /// <summary>
        /// Rate that the current probe belongs to, as opposed to _currentBaudrate, which is the
        /// rate last commanded to the serial line.
        /// </summary>
        private int _currentBaudrateToTryNetworkDiscover;
        /// <summary>
        /// Starts at 0, so the first SetupSerialLineBaudrate call issues a command for any nonzero
        /// rate.
        /// </summary>
        private int _currentBaudrate;
        /// <summary>
        /// Primary address being probed, stepped one at a time from
        /// MBusPrimaryAddress.PrimaryAddressLowBound up to PrimaryAddressUpBound.
        /// </summary>
        private byte _currentPrimaryAddressToTryNetworkDiscover;
        /// <summary>
        /// Pattern sent in select frames. It is created when the secondary scan starts and then
        /// changed in place by the decrement and reset calls.
        /// </summary>
        private MBusSecondaryAddress _currentSecondaryAddressToTryNetworkDiscover;
        /// <summary>
        /// Top-level phase. Its default value is Idle, so nothing is probed until the scheduling
        /// timer fires.
        /// </summary>
        private NetworkDiscoverPhase _phaseNetworkDiscover;
        /// <summary>
        /// Primary-scan sub-phase. It stays at Completed once that scan ends, so the send-callback
        /// switch on it matches nothing during the secondary scan.
        /// </summary>
        private NetworkDiscoverByPrimaryAddressPhase _phaseNetworkDiscoverByPrimaryAddress;
        /// <summary>
        /// Secondary-scan sub-phase. It holds StartNetworkDiscover before the first secondary scan
        /// and Completed after each one, and the send callback reacts to neither.
        /// </summary>
        private NetworkDiscoverBySecondaryAddressPhase _phaseNetworkDiscoverBySecondaryAddress;
        /// <summary>
        /// Characters received since the last send. It is cleared before each frame goes out, and
        /// each parse trims the characters it consumed, so an incomplete frame stays for the next
        /// step.
        /// </summary>
        private string _bufferReceivedFieldData;
        /// <summary>
        /// Serialized text of the last frame sent. Each send callback is compared with it, so only
        /// the echo of that frame can advance a phase.
        /// </summary>
        private string _lastDataSentToFieldDevice;
        /// <summary>
        /// Set when a wildcard select draws a reply that is not a single-character frame, or one
        /// that parses to null. On timeout it makes the search narrow or step the pattern with the
        /// flag set, rather than treat the select as unanswered.
        /// </summary>
        private bool _isNetworkConflictWaitForSecondaryAddressWildcardReply;
        /// <summary>
        /// One-shot reply timer, recreated on every start and disposed on every stop, so null means
        /// no wait is running.
        /// </summary>
        private Timer _timerWaitDeviceReply;
        /// <summary>
        /// One-shot timer that starts the next scan. It is disposed when it fires and created again
        /// by Run or when a scan completes.
        /// </summary>
        private Timer _timerSchedulingNetworkDiscovery;

        /// <summary>
        /// Private connection point, not automatically instantiated
        /// </summary>
        [AttributeConnectionPointOutput("OutputCommand")]
        private ConnectionPointOutput<ConnectionPointTypeModuleCommand> _outputCommand = new ConnectionPointOutput<ConnectionPointTypeModuleCommand>("OutputCommand");
        /// <summary>
        /// Private connection point, not automatically instantiated
        /// </summary>
        [AttributeConnectionPointOutput("OutputForDevice")]
        private ConnectionPointOutput<ConnectionPointTypeString> _outputForFieldDevice = new ConnectionPointOutput<ConnectionPointTypeString>("OutputForDevice");
        /// <summary>
        /// Private connection point, not automatically instantiated
        /// </summary>
        [AttributeConnectionPointOutput("OutputForHost")]
        private ConnectionPointOutput<ConnectionPointTypeDeviceMessage> _outputForHost = new ConnectionPointOutput<ConnectionPointTypeDeviceMessage>("OutputForHost");

        /// <summary>
        /// Private connection point, not automatically instantiated
        /// </summary>
        [AttributeConnectionPointInput("InputCommand",
                                       false)]
        private void OnInputCommand(ConnectionPointTypeModuleCommand command,
                                    ModuleBase sender)
        {
            // Only Pulse acts; every other command type is ignored. A pulse runs one step of the
            // discovery state machine, and this is how buffered device data gets parsed, since
            // device input alone only stores it.
            switch (command.CommandType)
            {
                default:
                    break;

                case ConnectionPointTypeModuleCommand.CommandTypeIdentifier.Pulse:
                    {
                        // perform processing locked
                        lock (_lockPerformNetworkDiscoverMethod)
                        {
                            PerformNetworkDiscover();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Private connection point, not automatically instantiated
        /// </summary>
        [AttributeConnectionPointInput("InputFromDevice",
                                       false)]
        private void OnInputFromDevice(ConnectionPointTypeString data,
                                       ModuleBase sender)
        {
            // store received data locked
            lock (_lockPerformNetworkDiscoverMethod)
            {
                // Appends only. The data is parsed by the next pulse or reply timeout, not here.
                StoreReceivedFieldData(data,
                                       sender);
            }
        }

        /// <summary>
        /// Private connection point, not automatically instantiated
        /// </summary>
        [AttributeConnectionPointInput("InputCallbackSendToDevice",
                                       false)]
        private void OnInputCallbackSendToDevice(ConnectionPointTypeString data,
                                                 ModuleBase sender)
        {
            // perform processing locked
            lock (_lockPerformNetworkDiscoverMethod)
            {
                // A callback for any text other than the last frame sent is ignored, so an older
                // or unrelated echo cannot move a phase.
                if (data.Buffer != _lastDataSentToFieldDevice)
                {
                    return;
                }
                // Both sub-machines are checked. Only the one that is running can be in a
                // WaitForSend phase; the other sits at StartNetworkDiscover or Completed and
                // matches no case.
                switch (_phaseNetworkDiscoverByPrimaryAddress)
                {
                    case NetworkDiscoverByPrimaryAddressPhase.WaitForSendPrimaryAddress:
                        {
                            // The searching diagnostic goes out only once a probe has actually
                            // been sent, and only for probes, not enquiries.
                            OnSearchingMBusFieldDevice(_currentBaudrateToTryNetworkDiscover,
                                                       _currentPrimaryAddressToTryNetworkDiscover,
                                                       null);
                            // In the primary scan this is the first time the reply timer is armed
                            // for the probe, so the wait is timed from the echo, not from the
                            // send.
                            StartTimerWaitDeviceReply();
                            _phaseNetworkDiscoverByPrimaryAddress = NetworkDiscoverByPrimaryAddressPhase.WaitForPrimaryAddressReply;
                        }
                        break;

                    case NetworkDiscoverByPrimaryAddressPhase.WaitForSendEnquiryDiscoveredAddress:
                        {
                            // This must run before the phase change. The timer gets four times the
                            // reply timeout only while the phase is still
                            // WaitForSendEnquiryDiscoveredAddress; for example, 500 ms becomes
                            // 2000 ms.
                            StartTimerWaitDeviceReply();
                            _phaseNetworkDiscoverByPrimaryAddress = NetworkDiscoverByPrimaryAddressPhase.WaitEnquiryDiscoveredAddress;
                        }
                        break;
                }
                switch (_phaseNetworkDiscoverBySecondaryAddress)
                {
                    case NetworkDiscoverBySecondaryAddressPhase.WaitForSendSecondaryAddressWildcard:
                        {
                            // The select frame was addressed through the secondary-address
                            // selection primary address, so that address is reported along with
                            // the current pattern as the logical address.
                            OnSearchingMBusFieldDevice(_currentBaudrateToTryNetworkDiscover,
                                                       MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                       _currentSecondaryAddressToTryNetworkDiscover);
                            // Replaces the timer armed just before the send, so the reply wait is
                            // timed from the echo.
                            StartTimerWaitDeviceReply();
                            _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.WaitForSecondaryAddressWildcardReply;
                        }
                        break;

                    case NetworkDiscoverBySecondaryAddressPhase.WaitForSendEnquirySecondaryAddressWildcard:
                        {
                            // Called while the phase is still
                            // WaitForSendEnquirySecondaryAddressWildcard, so the new timer gets
                            // the fourfold interval in place of the base one armed before the
                            // send.
                            StartTimerWaitDeviceReply();
                            _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.WaitForSecondaryAddressWildcardEnquiryReply;
                        }
                        break;
                }
            }
        }

        public override void Run()
        {
            _logger.Info("Started");

            // if setup do not contains the network master baudrate value, then we use a specific default sequence
            if (this.BaudRate == string.Empty)
            {
                // Eight rates from 300 to 38400, tried in ascending order. The full address scan
                // is repeated at every rate, so a device is found at whichever rate it answers.
                _listBaudrateToTryNetworkDiscover.Add(300);
                _listBaudrateToTryNetworkDiscover.Add(600);
                _listBaudrateToTryNetworkDiscover.Add(1200);
                _listBaudrateToTryNetworkDiscover.Add(2400);
                _listBaudrateToTryNetworkDiscover.Add(4800);
                _listBaudrateToTryNetworkDiscover.Add(9600);
                _listBaudrateToTryNetworkDiscover.Add(19200);
                _listBaudrateToTryNetworkDiscover.Add(38400);
            }
            else
            {
                // A configured rate gives a one-entry list, so each scan ends after its addresses
                // or patterns at that single rate.
                _listBaudrateToTryNetworkDiscover.Add(Convert.ToInt32(this.BaudRate));
            }

            // Only the scheduler is armed here. The first scan is primed after
            // PeriodSchedulingNetworkDiscovery milliseconds, and pulses before then hit Idle and
            // do nothing.
            StartTimerSchedulingNetworkDiscovery();
        }

        public override void Shutdown()
        {
            // Both timers are stopped, unhooked and disposed, so they raise no new Elapsed events
            // after shutdown.
            StopTimerSchedulingNetworkDiscovery();
            StopTimerWaitDeviceReply();

            _logger.Info("Stopped");
        }

        /// <summary>
        /// Guards the phase fields, receive buffer and reply timer. Input handlers and the reply
        /// timer's Elapsed, which runs on a thread-pool thread, can arrive at the same time.
        /// Monitor locks are re-entrant, so a callback delivered on the same thread inside a locked
        /// call can still enter.
        /// </summary>
        private object _lockPerformNetworkDiscoverMethod = new object();

        /// <summary>
        /// The baud list stays empty until Run fills it. The scan reads its first entry, and no
        /// scan can be primed before Run arms the scheduler.
        /// </summary>
        public MeasureDeviceMBusNetworkDiscover()
        {
            this._listBaudrateToTryNetworkDiscover = new List<int>();
            this._bufferReceivedFieldData = string.Empty;
        }

        /// <summary>
        /// Order is DiscoverDeviceByPrimaryAddress, DiscoverDeviceBySecondaryAddress,
        /// DiscoverUnconfiguredDevice, Completed, then Idle. Idle is listed first, so a fresh field
        /// starts idle.
        /// </summary>
        private enum NetworkDiscoverPhase
        {
            Idle,
            DiscoverDeviceByPrimaryAddress,
            DiscoverDeviceBySecondaryAddress,
            DiscoverUnconfiguredDevice,
            Completed
        }
        /// <summary>
        /// Cycle per address: LookFor sends a probe, WaitForSend waits for its echo, and the reply
        /// wait expects a single-character answer. The Enquiry trio then requests data and waits
        /// for a long frame from that address.
        /// </summary>
        private enum NetworkDiscoverByPrimaryAddressPhase
        {
            StartNetworkDiscover,
            LookForPrimaryAddress,
            WaitForSendPrimaryAddress,
            WaitForPrimaryAddressReply,
            EnquiryDiscoveredAddress,
            WaitForSendEnquiryDiscoveredAddress,
            WaitEnquiryDiscoveredAddress,
            Completed
        }
        /// <summary>
        /// Mirrors the primary cycle, except that the probe is a select frame carrying a pattern,
        /// and the enquiry must draw exactly one long frame.
        /// </summary>
        private enum NetworkDiscoverBySecondaryAddressPhase
        {
            StartNetworkDiscover,
            LookForSecondaryAddressWildcard,
            WaitForSendSecondaryAddressWildcard,
            WaitForSecondaryAddressWildcardReply,
            EnquirySecondaryAddressWildcard,
            WaitForSendEnquirySecondaryAddressWildcard,
            WaitForSecondaryAddressWildcardEnquiryReply,
            Completed
        }

        private void OnWaitDeviceReplyTimeElapsed(Object source,
                                                  ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread when the one-shot reply timer fires.
            _logger.Info("Timeout waiting reply to last sent command");

            // perform other processing logic locked
            lock (_lockPerformNetworkDiscoverMethod)
            {
                // timeout is an inbound event to handle
                _isTimedoutWaitForDeviceReply = true;
                // Runs the same step a pulse would. That step sees the flag and abandons or
                // narrows the current target.
                PerformNetworkDiscover();
            }
        }

        private void OnSchedulingNetworkDiscoveryTimeElapsed(Object source,
                                                             ElapsedEventArgs e)
        {
            // Only primes the phases. The first probe is sent by the next Pulse command, not by
            // this timer.
            _logger.Info("Begin a new network discovery task");

            // The timer is disposed here and recreated only when the scan reaches Completed, so no
            // second scan is scheduled while this one runs.
            StopTimerSchedulingNetworkDiscovery();
            _phaseNetworkDiscover = NetworkDiscoverPhase.DiscoverDeviceByPrimaryAddress;
            // The secondary sub-phase is reset later, when the primary scan completes.
            _phaseNetworkDiscoverByPrimaryAddress = NetworkDiscoverByPrimaryAddressPhase.StartNetworkDiscover;
        }

        private void SetupSerialLineBaudrate(int baudrate)
        {
            // skip if there is not a baudrate change
            if (baudrate == _currentBaudrate)
            {
                return;
            }

            // Builds a ChangeConfiguration command with the rate as decimal text for whatever
            // listens on OutputCommand. For example, moving from 300 to 600 sends one command, and
            // later probes at 600 send none.
            ConnectionPointTypeModuleCommand command = new ConnectionPointTypeModuleCommand();
            command.CommandIdentifier = Guid.NewGuid();
            command.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.ChangeConfiguration;
            command.CommandParameterCollection = new Dictionary<ConnectionPointTypeModuleCommand.CommandParameterIdentifier, string>();
            command.CommandParameterCollection.Add(ConnectionPointTypeModuleCommand.CommandParameterIdentifier.BaudRate, baudrate.ToString());
            command.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
            command.Sender = this;
            command.TimeStamp = DateTime.Now;
            _outputCommand.Send(command,
                                this);

            // Recorded after sending, so the next call with the same rate is skipped. It reflects
            // what was commanded, not a confirmation.
            _currentBaudrate = baudrate;
        }

        private void SendToFieldDevice(MBusFrame frameMBus)
        {
            // The serialized text is both sent and kept, because the send callback is matched
            // against this exact string.
            string dataFrameMBus = frameMBus.Serialize();

            ConnectionPointTypeString data = new ConnectionPointTypeString();
            data.Buffer = dataFrameMBus;

            _lastDataSentToFieldDevice = dataFrameMBus;

            _outputForFieldDevice.Send(data,
                                       this);
        }

        private void StoreReceivedFieldData(ConnectionPointTypeString data,
                                            ModuleBase sender)
        {
            // Plain concatenation. The wait phases clear the buffer before each send and trim what
            // they parse.
            _bufferReceivedFieldData += data.Buffer;
        }

        private void StartTimerWaitDeviceReply()
        {
            // Stopping first keeps at most one reply timer alive, so re-arming from the send
            // callback replaces the timer armed before sending.
            StopTimerWaitDeviceReply();

            // Cleared before arming, so the new wait starts without a timeout flag left over from
            // an earlier wait.
            _isTimedoutWaitForDeviceReply = false;

            _timerWaitDeviceReply = new Timer();
            _timerWaitDeviceReply.Interval = TimeoutWaitDeviceReply;

            // extend waiting time to look for secondary address wildcard or primary address enquiry
            if (_phaseNetworkDiscoverByPrimaryAddress == NetworkDiscoverByPrimaryAddressPhase.WaitForSendEnquiryDiscoveredAddress ||
                _phaseNetworkDiscoverBySecondaryAddress == NetworkDiscoverBySecondaryAddressPhase.WaitForSendEnquirySecondaryAddressWildcard)
            {
                // Fourfold wait for enquiries, for example 500 becomes 2000 ms. The phase check
                // works only because callers arm the timer before switching to the reply-wait
                // phase.
                _timerWaitDeviceReply.Interval = TimeoutWaitDeviceReply * 4;
            }

            // One-shot, so each wait produces at most one timeout.
            _timerWaitDeviceReply.AutoReset = false;
            _timerWaitDeviceReply.Elapsed += new ElapsedEventHandler(OnWaitDeviceReplyTimeElapsed);

            _timerWaitDeviceReply.Enabled = true;
        }

        private void StopTimerWaitDeviceReply()
        {
            if (_timerWaitDeviceReply == null)
            {
                return;
            }

            _timerWaitDeviceReply.Enabled = false;
            // Detaches the handler before disposing, so this timer's events no longer reach the
            // module.
            _timerWaitDeviceReply.Elapsed -= new ElapsedEventHandler(OnWaitDeviceReplyTimeElapsed);
            _timerWaitDeviceReply.Dispose();
            _timerWaitDeviceReply = null;
        }

        private void StartTimerSchedulingNetworkDiscovery()
        {
            _timerSchedulingNetworkDiscovery = new Timer();
            // One-shot delay of PeriodSchedulingNetworkDiscovery milliseconds before the next scan
            // is primed.
            _timerSchedulingNetworkDiscovery.Interval = PeriodSchedulingNetworkDiscovery;

            _timerSchedulingNetworkDiscovery.AutoReset = false;
            _timerSchedulingNetworkDiscovery.Elapsed += new ElapsedEventHandler(OnSchedulingNetworkDiscoveryTimeElapsed);

            _timerSchedulingNetworkDiscovery.Enabled = true;
        }

        private void StopTimerSchedulingNetworkDiscovery()
        {
            if (_timerSchedulingNetworkDiscovery == null)
            {
                return;
            }

            _timerSchedulingNetworkDiscovery.Enabled = false;
            _timerSchedulingNetworkDiscovery.Elapsed -= new ElapsedEventHandler(OnSchedulingNetworkDiscoveryTimeElapsed);
            _timerSchedulingNetworkDiscovery.Dispose();
            _timerSchedulingNetworkDiscovery = null;
        }

        private void PerformNetworkDiscover()
        {
            // Each call runs at most one sub-phase step, so a scan advances one step per pulse or
            // reply timeout. The sub-scan's last step is where completion is noticed, and the next
            // top-level phase begins on the following call.
            switch (_phaseNetworkDiscover)
            {
                default:
                    break;

                case NetworkDiscoverPhase.DiscoverDeviceByPrimaryAddress:
                    {
                        if (PerformNetworkDiscoverByPrimaryAddress() == true)
                        {
                            // The secondary sub-phase is reset here, so the next call starts the
                            // wildcard search from its first pattern.
                            _phaseNetworkDiscover = NetworkDiscoverPhase.DiscoverDeviceBySecondaryAddress;
                            _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.StartNetworkDiscover;
                        }
                    }
                    break;

                case NetworkDiscoverPhase.DiscoverDeviceBySecondaryAddress:
                    {
                        if (PerformNetworkDiscoverBySecondaryAddress() == true)
                        {
                            _phaseNetworkDiscover = NetworkDiscoverPhase.DiscoverUnconfiguredDevice;
                        }
                    }
                    break;

                case NetworkDiscoverPhase.DiscoverUnconfiguredDevice:
                    {
                        // That step reports completion at once, so the scan moves straight to
                        // Completed.
                        if (PerformNetworkDiscoverUnconfiguredDevice() == true)
                        {
                            _phaseNetworkDiscover = NetworkDiscoverPhase.Completed;
                        }
                    }
                    break;

                case NetworkDiscoverPhase.Completed:
                    {
                        // Re-arms the scheduler for the next scan and parks in Idle, where pulses
                        // do nothing until it fires.
                        StartTimerSchedulingNetworkDiscovery();
                        _phaseNetworkDiscover = NetworkDiscoverPhase.Idle;
                    }
                    break;

                case NetworkDiscoverPhase.Idle:
                    break;
            }
        }

        private bool PerformNetworkDiscoverByPrimaryAddress()
        {
            // Returns true once the sub-phase is Completed. Each branch sends a frame, parses
            // buffered input or handles a timeout, then waits for the next echo, data or timeout.
            switch (_phaseNetworkDiscoverByPrimaryAddress)
            {
                default:
                    break;

                case NetworkDiscoverByPrimaryAddressPhase.StartNetworkDiscover:
                    {
                        // A scan always starts at the low bound and the first listed rate, and a
                        // baud command is sent only if the line is on another rate.
                        _currentPrimaryAddressToTryNetworkDiscover = MBusPrimaryAddress.PrimaryAddressLowBound;
                        _currentBaudrateToTryNetworkDiscover = _listBaudrateToTryNetworkDiscover[0];
                        SetupSerialLineBaudrate(_currentBaudrateToTryNetworkDiscover);
                        _phaseNetworkDiscoverByPrimaryAddress = NetworkDiscoverByPrimaryAddressPhase.LookForPrimaryAddress;
                    }
                    break;

                case NetworkDiscoverByPrimaryAddressPhase.LookForPrimaryAddress:
                    {
                        // Slave-initialization probe to the current primary address.
                        MBusFrame frameMBus = MBusFrame.FormatMBusFrame(_currentPrimaryAddressToTryNetworkDiscover,
                                                                        null,
                                                                        MBusFrame.MBusControlFieldFunctionCode.SlaveInitialization,
                                                                        MBusFrame.MBusControlInformationFieldFunctionCode.NoValue,
                                                                        null,
                                                                        null);

                        _logger.InfoFormat("Look for MBus slave using primary address {0}",
                                           frameMBus.FramePrimaryAddress);

                        // Clearing before sending drops leftover characters, so the reply wait
                        // parses only what arrives after this probe.
                        _bufferReceivedFieldData = string.Empty;

                        // Set before sending so the echo finds the WaitForSend phase whenever it
                        // arrives. In this scan the reply timer is armed only by that echo.
                        _phaseNetworkDiscoverByPrimaryAddress = NetworkDiscoverByPrimaryAddressPhase.WaitForSendPrimaryAddress;

                        SendToFieldDevice(frameMBus);
                    }
                    break;

                case NetworkDiscoverByPrimaryAddressPhase.WaitForPrimaryAddressReply:
                    {
                        List<MBusFrame> frames = null;
                        // A timeout means no single-character answer came at this address and
                        // rate, so the scan moves on.
                        if (_isTimedoutWaitForDeviceReply)
                        {
                            _logger.InfoFormat("Timeout looking for MBus slave using primary address {0}",
                                               _currentPrimaryAddressToTryNetworkDiscover);

                            StopTimerWaitDeviceReply();

                            // False means the up bound was reached at the last listed rate, which
                            // ends the primary scan.
                            if (SelectNextPrimaryAddressToDiscover() == false)
                            {
                                _phaseNetworkDiscoverByPrimaryAddress = NetworkDiscoverByPrimaryAddressPhase.Completed;
                            }
                            else
                            {
                                // Sends a baud command only when
                                // SelectNextPrimaryAddressToDiscover moved to a new rate, which
                                // happens after the up bound.
                                SetupSerialLineBaudrate(_currentBaudrateToTryNetworkDiscover);

                                _phaseNetworkDiscoverByPrimaryAddress = NetworkDiscoverByPrimaryAddressPhase.LookForPrimaryAddress;
                            }
                        }
                        else
                        {
                            // The buffered characters are turned into bytes through a hex string
                            // and parsed. The leading characters the parser consumed are removed,
                            // and any incomplete tail stays for the next pulse.
                            byte[] byteReceiveFromFieldDevice = StringConverter.Hex2ByteArray(StringConverter.Ascii2Hex(_bufferReceivedFieldData));
                            int processedChars = 0;
                            frames = MBusFrame.Parse(byteReceiveFromFieldDevice,
                                                     out processedChars);
                            _bufferReceivedFieldData = _bufferReceivedFieldData.Remove(0,
                                                                                       processedChars);
                            MBusFrame frameMBus = null;
                            // Any single-character frame among those parsed counts as an answer;
                            // other frame types are ignored. With none, the phase stays and waits
                            // for more data or the timeout.
                            if (frames != null)
                            {
                                foreach (MBusFrame framesAvailable in frames)
                                {
                                    switch (framesAvailable.FrameType)
                                    {
                                        case MBusFrame.MBusFrameType.SingleCharacter:
                                            {
                                                frameMBus = framesAvailable;
                                            }
                                            break;
                                    }
                                }
                            }

                            if (frameMBus != null)
                            {
                                // The timer is stopped on success, so the enquiry that follows
                                // arms its own wait.
                                StopTimerWaitDeviceReply();

                                _phaseNetworkDiscoverByPrimaryAddress = NetworkDiscoverByPrimaryAddressPhase.EnquiryDiscoveredAddress;
                            }
                        }
                    }
                    break;

                case NetworkDiscoverByPrimaryAddressPhase.EnquiryDiscoveredAddress:
                    {
                        // Class 2 data request to the address that answered the probe.
                        MBusFrame frameMBus = MBusFrame.FormatMBusFrame(_currentPrimaryAddressToTryNetworkDiscover,
                                                                        null,
                                                                        MBusFrame.MBusControlFieldFunctionCode.RequestClass2DataToSlave,
                                                                        MBusFrame.MBusControlInformationFieldFunctionCode.NoValue,
                                                                        true,
                                                                        null);

                        _logger.InfoFormat("Enquiry for MBus slave using primary address {0}",
                                           frameMBus.FramePrimaryAddress);

                        _bufferReceivedFieldData = string.Empty;

                        // As with the probe, the phase is set before the send, so the echo finds
                        // it and arms the fourfold wait.
                        _phaseNetworkDiscoverByPrimaryAddress = NetworkDiscoverByPrimaryAddressPhase.WaitForSendEnquiryDiscoveredAddress;

                        SendToFieldDevice(frameMBus);
                    }
                    break;

                case NetworkDiscoverByPrimaryAddressPhase.WaitEnquiryDiscoveredAddress:
                    {
                        List<MBusFrame> frames = null;
                        // On timeout the address is skipped without a report, even though it
                        // answered the probe.
                        if (_isTimedoutWaitForDeviceReply)
                        {
                            _logger.InfoFormat("Timeout looking for MBus slave using primary address {0}",
                                               _currentPrimaryAddressToTryNetworkDiscover);

                            StopTimerWaitDeviceReply();

                            if (SelectNextPrimaryAddressToDiscover() == false)
                            {
                                _phaseNetworkDiscoverByPrimaryAddress = NetworkDiscoverByPrimaryAddressPhase.Completed;
                            }
                            else
                            {
                                SetupSerialLineBaudrate(_currentBaudrateToTryNetworkDiscover);

                                _phaseNetworkDiscoverByPrimaryAddress = NetworkDiscoverByPrimaryAddressPhase.LookForPrimaryAddress;
                            }
                        }
                        else
                        {
                            byte[] byteReceiveFromFieldDevice = StringConverter.Hex2ByteArray(StringConverter.Ascii2Hex(_bufferReceivedFieldData));
                            int processedChars = 0;
                            frames = MBusFrame.Parse(byteReceiveFromFieldDevice,
                                                     out processedChars);
                            _bufferReceivedFieldData = _bufferReceivedFieldData.Remove(0,
                                                                                       processedChars);
                            MBusFrame frameMBus = null;
                            if (frames != null)
                            {
                                foreach (MBusFrame framesAvailable in frames)
                                {
                                    // Only a long frame whose primary address equals the probed
                                    // one is taken, and the first match wins.
                                    if (framesAvailable.FrameType == MBusFrame.MBusFrameType.LongFrame &&
                                        framesAvailable.FramePrimaryAddress == _currentPrimaryAddressToTryNetworkDiscover)
                                    {
                                        frameMBus = framesAvailable;
                                        break;
                                    }
                                }
                            }

                            if (frameMBus != null)
                            {
                                StopTimerWaitDeviceReply();

                                // The primary address is passed as both the physical and the
                                // user-friendly address. The secondary address is taken from the
                                // long frame.
                                OnDiscoveredMBusFieldDevice(_currentBaudrateToTryNetworkDiscover,
                                                            frameMBus.FramePrimaryAddress,
                                                            frameMBus.FramePrimaryAddress,
                                                            frameMBus.FrameType == MBusFrame.MBusFrameType.LongFrame ? frameMBus.FrameSecondaryAddress : null);

                                // After a report, the scan goes on to the next address exactly as
                                // it does after a timeout.
                                if (SelectNextPrimaryAddressToDiscover() == false)
                                {
                                    _phaseNetworkDiscoverByPrimaryAddress = NetworkDiscoverByPrimaryAddressPhase.Completed;
                                }
                                else
                                {
                                    SetupSerialLineBaudrate(_currentBaudrateToTryNetworkDiscover);

                                    _phaseNetworkDiscoverByPrimaryAddress = NetworkDiscoverByPrimaryAddressPhase.LookForPrimaryAddress;
                                }
                            }
                        }
                    }
                    break;
            }

            return _phaseNetworkDiscoverByPrimaryAddress == NetworkDiscoverByPrimaryAddressPhase.Completed;
        }

        private bool PerformNetworkDiscoverBySecondaryAddress()
        {
            // Returns true once the secondary sub-phase is Completed. The search sends a select
            // frame with a pattern, then uses the reply, collisions and timeouts to decide whether
            // to enquire, narrow the pattern or step it.
            switch (_phaseNetworkDiscoverBySecondaryAddress)
            {
                default:
                    break;

                case NetworkDiscoverBySecondaryAddressPhase.StartNetworkDiscover:
                    {
                        _currentSecondaryAddressToTryNetworkDiscover = new MBusSecondaryAddress();
                        // Starting pattern. The same four values are reloaded when the search
                        // moves to the next rate.
                        _currentSecondaryAddressToTryNetworkDiscover.SectionIdentificationNumber = 0x9FFFFFFF;
                        _currentSecondaryAddressToTryNetworkDiscover.SectionManufacturer = 0xFFFF;
                        _currentSecondaryAddressToTryNetworkDiscover.SectionVersion = 0xFF;
                        _currentSecondaryAddressToTryNetworkDiscover.SectionDeviceType = 0xFF;
                        // Like the primary scan, the search restarts at the first listed rate.
                        _currentBaudrateToTryNetworkDiscover = _listBaudrateToTryNetworkDiscover[0];
                        SetupSerialLineBaudrate(_currentBaudrateToTryNetworkDiscover);
                        _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.LookForSecondaryAddressWildcard;
                    }
                    break;

                case NetworkDiscoverBySecondaryAddressPhase.LookForSecondaryAddressWildcard:
                    {
                        // Select frame sent to the secondary-address selection primary address,
                        // carrying the current pattern.
                        MBusFrame frameMBus = MBusFrame.FormatMBusFrame(MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                                        _currentSecondaryAddressToTryNetworkDiscover,
                                                                        MBusFrame.MBusControlFieldFunctionCode.SendDataToSlave,
                                                                        MBusFrame.MBusControlInformationFieldFunctionCode.SelectionSlaves,
                                                                        true,
                                                                        null);

                        _bufferReceivedFieldData = string.Empty;

                        // Here the timer is armed before the send, unlike in the primary scan, and
                        // the echo re-arms it. The phase is still LookFor at this point, so both
                        // arms use the base interval.
                        StartTimerWaitDeviceReply();

                        _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.WaitForSendSecondaryAddressWildcard;
                        // Cleared for each new select, so a collision seen for the previous
                        // pattern does not carry over.
                        _isNetworkConflictWaitForSecondaryAddressWildcardReply = false;

                        SendToFieldDevice(frameMBus);
                    }
                    break;

                case NetworkDiscoverBySecondaryAddressPhase.WaitForSecondaryAddressWildcardReply:
                    {
                        // A collision decides nothing until the timer runs out. Silence steps to
                        // the next pattern with the flag false; a collision either narrows a
                        // wildcard pattern or steps with the flag true.
                        if (_isTimedoutWaitForDeviceReply)
                        {
                            StopTimerWaitDeviceReply();

                            if (_isNetworkConflictWaitForSecondaryAddressWildcardReply)
                            {
                                // ResetSingleWildcardSecondaryAddressToDiscover changes the
                                // pattern in place and keeps the current rate, so that path needs
                                // no baud command.
                                if (IsWildcardSecondaryAddressToDiscover() == true)
                                {
                                    ResetSingleWildcardSecondaryAddressToDiscover();
                                }
                                else
                                {
                                    if (SelectNextSecondaryAddressToDiscover(true) == false)
                                    {
                                        _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.Completed;
                                        // Leaves the switch at once, so the LookFor assignment
                                        // below does not overwrite Completed.
                                        break;
                                    }
                                    SetupSerialLineBaudrate(_currentBaudrateToTryNetworkDiscover);
                                }
                            }
                            else
                            {
                                if (SelectNextSecondaryAddressToDiscover(false) == false)
                                {
                                    _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.Completed;
                                    break;
                                }
                                SetupSerialLineBaudrate(_currentBaudrateToTryNetworkDiscover);
                            }

                            _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.LookForSecondaryAddressWildcard;
                        }
                        else
                        {
                            List<MBusFrame> frames = null;
                            // An empty buffer means no reply yet, so nothing changes and the wait
                            // goes on.
                            if (_bufferReceivedFieldData.Length > 0)
                            {
                                byte[] byteReceiveFromFieldDevice = StringConverter.Hex2ByteArray(StringConverter.Ascii2Hex(_bufferReceivedFieldData));
                                int processedChars = 0;
                                frames = MBusFrame.Parse(byteReceiveFromFieldDevice,
                                                         out processedChars);
                                _bufferReceivedFieldData = _bufferReceivedFieldData.Remove(0,
                                                                                           processedChars);
                                bool isDataFrame = false;
                                if (frames != null)
                                {
                                    // only the first received frame is evaluated
                                    foreach (MBusFrame framesAvailable in frames)
                                    {
                                        // A single-character first frame counts as a device
                                        // acknowledging the select; any other first frame marks a
                                        // collision.
                                        if (framesAvailable.FrameType == MBusFrame.MBusFrameType.SingleCharacter)
                                        {
                                            isDataFrame = true;
                                        }
                                        else
                                        {
                                            _isNetworkConflictWaitForSecondaryAddressWildcardReply = true;
                                        }
                                        break;
                                    }
                                }
                                else
                                {
                                    // Data present but a null parse result is also treated as a
                                    // collision.
                                    _isNetworkConflictWaitForSecondaryAddressWildcardReply = true;
                                }

                                // Only an acknowledgement ends the wait early. After a collision
                                // the timer keeps running, and its timeout picks the next action,
                                // unless a later parse finds an acknowledgement.
                                if (isDataFrame)
                                {
                                    StopTimerWaitDeviceReply();

                                    _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.EnquirySecondaryAddressWildcard;
                                }
                            }
                        }
                    }
                    break;

                case NetworkDiscoverBySecondaryAddressPhase.EnquirySecondaryAddressWildcard:
                    {
                        // Class 2 data request to the selected device, again sent through the
                        // selection primary address with the same pattern.
                        MBusFrame frameMBus = MBusFrame.FormatMBusFrame(MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                                        _currentSecondaryAddressToTryNetworkDiscover,
                                                                        MBusFrame.MBusControlFieldFunctionCode.RequestClass2DataToSlave,
                                                                        MBusFrame.MBusControlInformationFieldFunctionCode.SelectionSlaves,
                                                                        true,
                                                                        null);

                        _bufferReceivedFieldData = string.Empty;

                        // The phase is still EnquirySecondaryAddressWildcard here, so this arm
                        // uses the base interval; the echo re-arms it at four times that value.
                        StartTimerWaitDeviceReply();

                        _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.WaitForSendEnquirySecondaryAddressWildcard;
                        _isNetworkConflictWaitForSecondaryAddressWildcardReply = false;

                        SendToFieldDevice(frameMBus);
                    }
                    break;

                case NetworkDiscoverBySecondaryAddressPhase.WaitForSecondaryAddressWildcardEnquiryReply:
                    {
                        // A timeout on the enquiry is handled like a collision: narrow a wildcard
                        // pattern, or step the pattern with the flag true.
                        if (_isTimedoutWaitForDeviceReply)
                        {
                            StopTimerWaitDeviceReply();

                            if (IsWildcardSecondaryAddressToDiscover() == true)
                            {
                                ResetSingleWildcardSecondaryAddressToDiscover();
                            }
                            else
                            {
                                if (SelectNextSecondaryAddressToDiscover(true) == false)
                                {
                                    _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.Completed;
                                    break;
                                }
                                SetupSerialLineBaudrate(_currentBaudrateToTryNetworkDiscover);
                            }

                            _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.LookForSecondaryAddressWildcard;
                        }
                        else
                        {
                            List<MBusFrame> frames = null;
                            if (_bufferReceivedFieldData.Length > 0)
                            {
                                byte[] byteReceiveFromFieldDevice = StringConverter.Hex2ByteArray(StringConverter.Ascii2Hex(_bufferReceivedFieldData));
                                int processedChars = 0;
                                frames = MBusFrame.Parse(byteReceiveFromFieldDevice,
                                                         out processedChars);
                                _bufferReceivedFieldData = _bufferReceivedFieldData.Remove(0,
                                                                                           processedChars);
                                // Counts long frames. The first one is kept, and a second one
                                // stops the loop and marks that more than one device answered.
                                MBusFrame frameMBus = null;
                                bool isDataFrameMoreThanOne = false;
                                if (frames != null)
                                {
                                    foreach (MBusFrame framesAvailable in frames)
                                    {
                                        if (framesAvailable.FrameType == MBusFrame.MBusFrameType.LongFrame)
                                        {
                                            if (frameMBus != null)
                                            {
                                                isDataFrameMoreThanOne = true;
                                                break;
                                            }
                                            frameMBus = framesAvailable;
                                        }
                                    }
                                }

                                // With no long frame yet, the wait continues until more data
                                // arrives or the timeout fires.
                                if (frameMBus != null)
                                {
                                    StopTimerWaitDeviceReply();

                                    if (isDataFrameMoreThanOne == false)
                                    {
                                        // Reported with the selection primary address as the
                                        // physical address, so the device is reached through its
                                        // secondary address, and with the frame's own primary
                                        // address as the user-friendly one.
                                        OnDiscoveredMBusFieldDevice(_currentBaudrateToTryNetworkDiscover,
                                                                    MBusPrimaryAddress.PrimaryAddressSelectSecondaryAddress,
                                                                    frameMBus.FramePrimaryAddress,
                                                                    frameMBus.FrameSecondaryAddress);

                                        // A single answer means this pattern is done, so the
                                        // search steps with the flag false, as after silence.
                                        if (SelectNextSecondaryAddressToDiscover(false) == false)
                                        {
                                            _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.Completed;
                                        }
                                        else
                                        {
                                            SetupSerialLineBaudrate(_currentBaudrateToTryNetworkDiscover);
                                            _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.LookForSecondaryAddressWildcard;
                                        }
                                    }
                                    else
                                    {
                                        // Two or more long frames mean the pattern matched several
                                        // devices, which is handled like a collision.
                                        if (IsWildcardSecondaryAddressToDiscover() == true)
                                        {
                                            ResetSingleWildcardSecondaryAddressToDiscover();
                                        }
                                        else
                                        {
                                            if (SelectNextSecondaryAddressToDiscover(true) == false)
                                            {
                                                _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.Completed;
                                                break;
                                            }
                                            SetupSerialLineBaudrate(_currentBaudrateToTryNetworkDiscover);
                                        }

                                        _phaseNetworkDiscoverBySecondaryAddress = NetworkDiscoverBySecondaryAddressPhase.LookForSecondaryAddressWildcard;
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            return _phaseNetworkDiscoverBySecondaryAddress == NetworkDiscoverBySecondaryAddressPhase.Completed;
        }

        private bool PerformNetworkDiscoverUnconfiguredDevice()
        {
            // Reports completion at once, so this top-level phase lasts one call.
            return true;
        }

        /// <summary>
        /// Steps the address and rolls over to the next rate at the up bound. With the default
        /// list, the up bound at 300 baud leads to the low bound at 600, and false comes only after
        /// the up bound at 38400.
        /// </summary>
        private bool SelectNextPrimaryAddressToDiscover()
        {
            if (_currentPrimaryAddressToTryNetworkDiscover != MBusPrimaryAddress.PrimaryAddressUpBound)
            {
                _currentPrimaryAddressToTryNetworkDiscover++;
                return true;
            }

            // IndexOf finds where the current rate sits in the list, so the following entry can be
            // taken.
            int indexCurrentBaudrate = _listBaudrateToTryNetworkDiscover.IndexOf(_currentBaudrateToTryNetworkDiscover);
            if (indexCurrentBaudrate != _listBaudrateToTryNetworkDiscover.Count - 1)
            {
                _currentPrimaryAddressToTryNetworkDiscover = MBusPrimaryAddress.PrimaryAddressLowBound;
                _currentBaudrateToTryNetworkDiscover = _listBaudrateToTryNetworkDiscover[indexCurrentBaudrate + 1];
                return true;
            }

            return false;
        }

        /// <summary>
        /// First asks the pattern to step itself through DecrementIdentificationNumber, passing the
        /// flag through. When that reports no further pattern, the search reloads the starting
        /// pattern at the next rate; it returns false only after the last rate.
        /// </summary>
        private bool SelectNextSecondaryAddressToDiscover(bool useLsbWildcardWhenMsbZero)
        {
            if (_currentSecondaryAddressToTryNetworkDiscover.DecrementIdentificationNumber(true,
                                                                                           useLsbWildcardWhenMsbZero) == true)
            {
                return true;
            }

            int indexCurrentBaudrate = _listBaudrateToTryNetworkDiscover.IndexOf(_currentBaudrateToTryNetworkDiscover);
            if (indexCurrentBaudrate != _listBaudrateToTryNetworkDiscover.Count - 1)
            {
                _currentSecondaryAddressToTryNetworkDiscover.SectionIdentificationNumber = 0x9FFFFFFF;
                _currentSecondaryAddressToTryNetworkDiscover.SectionManufacturer = 0xFFFF;
                _currentSecondaryAddressToTryNetworkDiscover.SectionVersion = 0xFF;
                _currentSecondaryAddressToTryNetworkDiscover.SectionDeviceType = 0xFF;
                _currentBaudrateToTryNetworkDiscover = _listBaudrateToTryNetworkDiscover[indexCurrentBaudrate + 1];
                return true;
            }

            return false;
        }

        private void ResetSingleWildcardSecondaryAddressToDiscover()
        {
            // Narrows the current pattern in place; the narrowing itself is done by
            // MBusSecondaryAddress.
            _currentSecondaryAddressToTryNetworkDiscover.ResetSingleWildcardSecondaryAddress();
        }

        private bool IsWildcardSecondaryAddressToDiscover()
        {
            // Callers use the result to choose between
            // ResetSingleWildcardSecondaryAddressToDiscover and
            // SelectNextSecondaryAddressToDiscover.
            return _currentSecondaryAddressToTryNetworkDiscover.IsWildcardSecondaryAddress();
        }

        /// <summary>
        /// Sends the host a DiscoveredSerialLineFieldDevice diagnostic naming
        /// MeasureDeviceMBusEnergyCounter as the handler type. It carries the physical, friendly
        /// and logical addresses and the rate, all as text, and a null secondary address becomes an
        /// empty string.
        /// </summary>
        private void OnDiscoveredMBusFieldDevice(int discoveredBaudrate,
                                                 byte discoveredPrimaryAddress,
                                                 byte friendlyPrimaryAddress,
                                                 MBusSecondaryAddress discoveredSecondaryAddress)
        {
            _logger.InfoFormat("Discovered a new MBus field device. It is working at {0} baud and has primary address {1} secondary address {2}",
                               discoveredBaudrate,
                               discoveredPrimaryAddress,
                               discoveredSecondaryAddress != null ? discoveredSecondaryAddress.ToString() : "none");

            // Created as the diagnostic subtype and cast for each parameter; the base-typed
            // variable is what goes to OutputForHost.
            ConnectionPointTypeDeviceMessage deviceDiscovered = new ConnectionPointTypeDeviceDiagnostic();
            deviceDiscovered.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Diagnostic;

            deviceDiscovered.Sender = this;
            deviceDiscovered.TimeStamp = DateTime.Now;
            (deviceDiscovered as ConnectionPointTypeDeviceDiagnostic).DiagnosticType = ConnectionPointTypeDeviceDiagnostic.DiagnosticTypeIdentifier.DiscoveredSerialLineFieldDevice;

            (deviceDiscovered as ConnectionPointTypeDeviceDiagnostic).DiagnosticParameterCollection = new Dictionary<ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier, string>();
            (deviceDiscovered as ConnectionPointTypeDeviceDiagnostic).DiagnosticParameterCollection.Add(ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DeviceHandlerType, typeof(MeasureDeviceMBusEnergyCounter).ToString());
            (deviceDiscovered as ConnectionPointTypeDeviceDiagnostic).DiagnosticParameterCollection.Add(ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DevicePhysicalAddress, discoveredPrimaryAddress.ToString());
            (deviceDiscovered as ConnectionPointTypeDeviceDiagnostic).DiagnosticParameterCollection.Add(ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DevicePhysicalAddressUserFriendly, friendlyPrimaryAddress.ToString());
            (deviceDiscovered as ConnectionPointTypeDeviceDiagnostic).DiagnosticParameterCollection.Add(ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DeviceLogicalAddress, discoveredSecondaryAddress != null ? discoveredSecondaryAddress.ToString() : string.Empty);
            (deviceDiscovered as ConnectionPointTypeDeviceDiagnostic).DiagnosticParameterCollection.Add(ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DeviceBaudRate, discoveredBaudrate.ToString());
            _outputForHost.Send(deviceDiscovered,
                                this);
        }

        /// <summary>
        /// Tells the host which target a probe has just been sent to, as a
        /// SearchingSerialLineFieldDevice diagnostic carrying the physical and logical addresses.
        /// </summary>
        private void OnSearchingMBusFieldDevice(int searchingBaudrate,
                                                byte searchingPrimaryAddress,
                                                MBusSecondaryAddress searchingSecondaryAddress)
        {
            ConnectionPointTypeDeviceMessage deviceDiscovering = new ConnectionPointTypeDeviceDiagnostic();
            deviceDiscovering.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Diagnostic;

            deviceDiscovering.Sender = this;
            deviceDiscovering.TimeStamp = DateTime.Now;
            (deviceDiscovering as ConnectionPointTypeDeviceDiagnostic).DiagnosticType = ConnectionPointTypeDeviceDiagnostic.DiagnosticTypeIdentifier.SearchingSerialLineFieldDevice;

            (deviceDiscovering as ConnectionPointTypeDeviceDiagnostic).DiagnosticParameterCollection = new Dictionary<ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier, string>();
            (deviceDiscovering as ConnectionPointTypeDeviceDiagnostic).DiagnosticParameterCollection.Add(ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DevicePhysicalAddress, searchingPrimaryAddress.ToString());
            (deviceDiscovering as ConnectionPointTypeDeviceDiagnostic).DiagnosticParameterCollection.Add(ConnectionPointTypeDeviceDiagnostic.DiagnosticParameterIdentifier.DeviceLogicalAddress, searchingSecondaryAddress != null ? searchingSecondaryAddress.ToString() : string.Empty);
            _outputForHost.Send(deviceDiscovering,
                                this);
        }
    }
}
