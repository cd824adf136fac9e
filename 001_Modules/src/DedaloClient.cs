using System;
using System.Diagnostics;
using System.Threading;
using System.ServiceModel;
using log4net;
using NorveTia.PelsaRex;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.ModuleLibrary.ConnectionPoints;

#if DEBUG
namespace NorveTia.DedaloClient
{
    public class DedaloWcfProxyServer: ModuleBase
    {
        public interface INotification
        {
            void OnServerConnectionStatusChange(DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus status); 
            void OnServerCommandReply(ConnectionPointTypeModuleCommandReply reply);
            void OnFieldDeviceData(ConnectionPointTypeDeviceData data);
            void OnFieldDeviceCommandReply(ConnectionPointTypeDeviceCommandReply reply);
            void OnFieldDeviceDiagnostic(ConnectionPointTypeDeviceDiagnostic diagnostic);
        }

        [AttributeConfigurableParameter()]
        public string WcfEndpointConfigurationName { get; set; }

        public INotification Listener { get; set; }

        [AttributeConnectionPointOutput("Output")]
        private ConnectionPointOutput<ConnectionPointTypeDeviceMessage> _output = new ConnectionPointOutput<ConnectionPointTypeDeviceMessage>("Output");

        private static readonly ILog _logger = LogManager.GetLogger(typeof(DedaloWcfProxyServer));

        private DedaloWcfProxyServerInterfaceHandler _server;
 
        public override void Run()
        {
            _server = new DedaloWcfProxyServerInterfaceHandler(this);
            _server.WcfEndpointConfigurationName = WcfEndpointConfigurationName;
            _server.ServerConnectionStatusEvent += new DedaloWcfProxyServerInterfaceHandler.ServerConnectionStatusEventHandler(OnServerConnectionStatusChange);
            _server.ConnectServer();
            _logger.Info("Started");
        }

        public override void Shutdown()
        {   
            _server.DisconnectServer();
            _server.ServerConnectionStatusEvent -= new DedaloWcfProxyServerInterfaceHandler.ServerConnectionStatusEventHandler(OnServerConnectionStatusChange);
            _server = null;
            _logger.Info("Stopped");
        }

        public void RegisterListener(INotification listener)
        {
            Listener = listener;
        }

        public void ExecuteCommand(ConnectionPointTypeModuleCommand command)
        {
            if (_server == null)
            {
                throw new MemberAccessException("Unexpected method call");
            }
            _server.ExecuteCommand(command);
        }

        public void ExecuteFieldDeviceCommand(ConnectionPointTypeDeviceCommand command)
        {
            if (_server == null)
            {
                throw new MemberAccessException("Unexpected method call");
            } 
            _server.ExecuteFieldDeviceCommand(command);
        }

        private void OnServerConnectionStatusChange(object sender, DedaloWcfProxyServerConnectionStatusEventArgs e)
        {
            switch (e.StatusServerConnection)
            {
                case DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.NotConnected:
                    {
                        //Notification to listener
                        if (Listener != null) 
                        {
                            Listener.OnServerConnectionStatusChange(DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.NotConnected);                            
                        }
                        break;
                    }   
                case DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.Connected:
                    {
                        //Notification to listener
                        if (Listener != null)
                        {
                            Listener.OnServerConnectionStatusChange(DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.Connected);
                        }

                        //Force a keepalive to server just after connection
                        _server.KeepAlive();

                        break;
                    } 
            }
        }
    }

    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.Single, ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple)]
    public class DedaloWcfProxyServerInterfaceHandler: IPelsaRexNotification
    {
        public enum ConnectionStatus
        {
            NotConnected,
            Connected
        }

        public enum EndpointConnectionRequestType
        {
            Connect,
            Disconnect
        }

        public delegate void ServerConnectionStatusEventHandler(object sender, DedaloWcfProxyServerConnectionStatusEventArgs e);
        public event ServerConnectionStatusEventHandler ServerConnectionStatusEvent;

        private DedaloWcfProxyServer _handlerServerNotification;
        private DuplexChannelFactory<IPelsaRexCommand> _factoryWcfChannelEnvironmentForIPelsaRexCommand;
        private IPelsaRexCommand _proxyIPelsaRexCommand;
        private EndpointConnectionRequestType  _actionEndpointConnection;
        private DedaloWcfProxyServerConnectionStatusEventArgs _statusRemoteEndpointConnection;
        private Object _lockActionEndpointConnection;
        private Object _lockProxyIPelsaRexCommand = new object();
        private Timer _timerKeepAlive;
        private const int _periodKeepAlive = 2000;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DedaloWcfProxyServerInterfaceHandler));

        public string WcfEndpointConfigurationName { get; set; }
        
        public DedaloWcfProxyServerInterfaceHandler(DedaloWcfProxyServer handlerServerNotification)
        {
            _handlerServerNotification = handlerServerNotification;
            _actionEndpointConnection =  EndpointConnectionRequestType.Disconnect;
            _factoryWcfChannelEnvironmentForIPelsaRexCommand = null;
            _proxyIPelsaRexCommand = null;
            _lockActionEndpointConnection = new object();
            _statusRemoteEndpointConnection = new DedaloWcfProxyServerConnectionStatusEventArgs();
            _statusRemoteEndpointConnection.StatusServerConnection = DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.NotConnected;
        }

        //IMPLEMENTATION OF PUBLIC METHODS
        public void ConnectServer()
        {
            _logger.Info("Require to start an asynchronous task to connect remote server endpoint");
            _actionEndpointConnection = EndpointConnectionRequestType.Connect;
            ThreadPool.QueueUserWorkItem(new WaitCallback(ConnectServerAsynchronously), (Object)this); 
        }

        public void DisconnectServer()
        {
            _logger.Info("Require to disconnect remote server endpoint");

            lock(_lockActionEndpointConnection) 
            {
                //Inform connection process that require a disconnection
                _actionEndpointConnection = EndpointConnectionRequestType.Disconnect;

                //Close any current channel
                CloseServerConnection();
            }

            _logger.Info("Remote server endpoint disconnection completed");
        }

        public void ExecuteCommand(ConnectionPointTypeModuleCommand command)
        {
            //Mono mixes up the replies of concurrent calls on one channel
            lock (_lockProxyIPelsaRexCommand)
            {
                _proxyIPelsaRexCommand.ExecuteCommand(command);
            }
        }

        public void ExecuteFieldDeviceCommand(ConnectionPointTypeDeviceCommand command)
        {
            //Mono mixes up the replies of concurrent calls on one channel
            lock (_lockProxyIPelsaRexCommand)
            {
                _proxyIPelsaRexCommand.ExecuteFieldDeviceCommand(command);
            }
        }

        public void KeepAlive()
        {
            //Mono mixes up the replies of concurrent calls on one channel
            lock (_lockProxyIPelsaRexCommand)
            {
                _proxyIPelsaRexCommand.KeepAlive();
            }
        }

        //IMPLEMENTATION OF USER INTERFACE METHODS
        public void OnCommandReply(ConnectionPointTypeModuleCommandReply reply)
        {   
            if (_handlerServerNotification != null)
            {
                if (_handlerServerNotification.Listener != null)
                {
                    _handlerServerNotification.Listener.OnServerCommandReply(reply);
                }
            }
        }

        public void OnFieldDeviceData(ConnectionPointTypeDeviceData data)
        {
            if (_handlerServerNotification != null)
            {
                if (_handlerServerNotification.Listener != null)
                {
                    _handlerServerNotification.Listener.OnFieldDeviceData(data);
                }
            }
        }

        public void OnFieldDeviceDiagnostic(ConnectionPointTypeDeviceDiagnostic diagnostic)
        {
            if (_handlerServerNotification != null)
            {
                if (_handlerServerNotification.Listener != null)
                {
                    _handlerServerNotification.Listener.OnFieldDeviceDiagnostic(diagnostic);
                }
            }
        }

        public void OnFieldDeviceCommandReply(ConnectionPointTypeDeviceCommandReply reply)
        {
            if (_handlerServerNotification != null)
            {
                if (_handlerServerNotification.Listener != null)
                {
                    _handlerServerNotification.Listener.OnFieldDeviceCommandReply(reply);
                }
            }
        }

        //
        // WCF CHANNEL ENVIRONMENT OPENING PHASE
        // 
        // Wcf channel environment opening in progress
        private void OnWcfChannelEnvironmentOpening(Object sender, EventArgs e)
        {
            _logger.Debug("Wcf channel environment for IPelsaRexCommand interface opening in progress");
            //void
        }

        // Wcf channel environment opened
        private void OnWcfChannelEnvironmentOpened(Object sender, EventArgs e)
        {
            _logger.Debug("Wcf channel environment for IPelsaRexCommand interface opened");

            //Registration of events handling for the wcf channel environment
            _factoryWcfChannelEnvironmentForIPelsaRexCommand.Closing += new EventHandler(OnWcfChannelEnvironmentClosing);
            _factoryWcfChannelEnvironmentForIPelsaRexCommand.Closed += new EventHandler(OnWcfChannelEnvironmentClosed);
            _factoryWcfChannelEnvironmentForIPelsaRexCommand.Faulted += new EventHandler(OnWcfChannelEnvironmentFaulted);

            //Preconditions: not acceptable to find a channel
            Debug.Assert(_proxyIPelsaRexCommand == null);

            //Creation of channel
            _proxyIPelsaRexCommand = _factoryWcfChannelEnvironmentForIPelsaRexCommand.CreateChannel();

            //Registration of events handling for the channel
            ((ICommunicationObject)_proxyIPelsaRexCommand).Opening += new EventHandler(OnIPelsaRexCommandChannelOpening);

            ICommunicationObject tmp = (ICommunicationObject)_proxyIPelsaRexCommand;
            try
            {
                _logger.Debug("Require to open a Wcf channel to access to IPelsaRexCommand interface");
                tmp.Open(new TimeSpan(0, 0, 1));
                OnIPelsaRexCommandChannelOpened(tmp, EventArgs.Empty);
            }
            catch (EndpointNotFoundException)
            {
                _logger.Debug("Endpoint not found when try to open a Wcf channel to access to IPelsaRexCommand interface");
                HandleConnectTaskFailure();
            }
            catch (CommunicationException)
            {
                _logger.Debug("Communication error when try to open a Wcf channel to access to IPelsaRexCommand interface");
                HandleConnectTaskFailure();
            }
            catch (TimeoutException)
            {
                _logger.Debug("Timeout when try to open a Wcf channel to access to IPelsaRexCommand interface");
                HandleConnectTaskFailure();
            }
        }

        // Wcf channel environment faulted
        private void OnWcfChannelEnvironmentFaulted(object sender, EventArgs e)
        {
            _logger.Debug("Wcf channel environment for IPelsaRexCommand interface faulted");
            HandleConnectTaskFailure();
        }

        //
        // WCF CHANNEL ENVIRONMENT CLOSING PHASE
        //
        // Wcf channel environment closing in progress
        private void OnWcfChannelEnvironmentClosing(object sender, EventArgs e)
        {
            _logger.Debug("Wcf channel environment for IPelsaRexCommand interface closing in progress");
            //void
        }

        // Wcf channel environment closed
        private void OnWcfChannelEnvironmentClosed(object sender, EventArgs e)
        {
            _logger.Debug("Wcf channel environment for IPelsaRexCommand interface closed");
            HandleConnectTaskFailure();
        }

        //
        // CHANNEL STATUS CHANGE
        //
        // Wcf channel opening in progress
        private void OnIPelsaRexCommandChannelOpening(Object sender, EventArgs e)
        {
            _logger.Debug("IPelsaRexCommand channel opening in progress");
            //void
        }

        // Wcf channel opened
        private void OnIPelsaRexCommandChannelOpened(Object sender, EventArgs e)
        {
            //At this point I can assert to have a channel safe for execution context
            _logger.Debug("Detect IPelsaRexCommand channel opened");

            //Register event relative to communication errors
            ((ICommunicationObject)_proxyIPelsaRexCommand).Closing += new EventHandler(OnIPelsaRexCommandChannelClosing);
            ((ICommunicationObject)_proxyIPelsaRexCommand).Closed += new EventHandler(OnIPelsaRexCommandChannelClosed);
            ((ICommunicationObject)_proxyIPelsaRexCommand).Faulted += new EventHandler(OnIPelsaRexCommandChannelFaulted);

            //Notify connection status
            _statusRemoteEndpointConnection.StatusServerConnection = DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.Connected;
            ServerConnectionStatusEvent(this, _statusRemoteEndpointConnection);

            //Keep the session: a server gone away is seen when a keepalive fails
            _timerKeepAlive = new Timer(new TimerCallback(OnKeepAliveTimeElapsed), null, _periodKeepAlive, _periodKeepAlive);
        }

        private void OnIPelsaRexCommandChannelClosing(object sender, EventArgs e)
        {
            _logger.Debug("IPelsaRexCommand channel closing in progress");
            //void
        }

        // Wcf channel closed
        private void OnIPelsaRexCommandChannelClosed(object sender, EventArgs e)
        {
            _logger.Debug("Detect IPelsaRexCommand channel closure");
            HandleConnectTaskFailure();
        }

        // Wcf channel faulted
        private void OnIPelsaRexCommandChannelFaulted(Object sender, EventArgs e)
        {
            _logger.Debug("Detect IPelsaRexCommand channel fault");
            HandleConnectTaskFailure();
        }

        /* This method start an asynchronous task (EXPECTED HIGHT TIME CONSUMING OPERATION ) to connect the remote server */
        private void ConnectServerAsynchronously(Object stateInfo) 
        {
            DedaloWcfProxyServerInterfaceHandler handler;
            lock (_lockActionEndpointConnection) 
            { 
            
                //Get and check handler agent
                handler = stateInfo as DedaloWcfProxyServerInterfaceHandler;
                if (handler == null)
                { 
                    _logger.Warn("Bad server context");
                    return;
                }

                //Check if require to stop execution
                if (_actionEndpointConnection != EndpointConnectionRequestType.Connect)
                {
                    return;
                }       
                _logger.Debug("Start server connect");

                //Preconditions: not acceptable to find a channel
                Debug.Assert(_factoryWcfChannelEnvironmentForIPelsaRexCommand == null);

                //Create a wcf channel environment
                _factoryWcfChannelEnvironmentForIPelsaRexCommand = new DuplexChannelFactory<IPelsaRexCommand>(this, WcfEndpointConfigurationName);
                _factoryWcfChannelEnvironmentForIPelsaRexCommand.Opening += new EventHandler(OnWcfChannelEnvironmentOpening);
                try
                {
                    _factoryWcfChannelEnvironmentForIPelsaRexCommand.Open(new TimeSpan(0, 0, 1));
                    //Mono raises Opened before the open completes: continue once Open returns
                    OnWcfChannelEnvironmentOpened(_factoryWcfChannelEnvironmentForIPelsaRexCommand, EventArgs.Empty);
                }
                catch (CommunicationObjectFaultedException)
                {
                    _logger.Debug("Communication faulted error when try to open a Wcf channel environment to access to IPelsaRexCommand interface");
                    HandleConnectTaskFailure();
                    return;
                }
                catch (TimeoutException)
                {
                    _logger.Debug("Timeout when try to open a Wcf channel environment to access to IPelsaRexCommand interface");
                    HandleConnectTaskFailure();
                    return;
                }
                catch (System.Net.Sockets.SocketException)
                {
                    //Mono connects when the channel is created
                    _logger.Debug("Endpoint not found when try to create a Wcf channel to access to IPelsaRexCommand interface");
                    HandleConnectTaskFailure();
                    return;
                }
            }
        }

        /* This method close a current server connection or do nothing */
        private void CloseServerConnection()
        {      
            //Stop keepalive (if any)
            if (_timerKeepAlive != null)
            {
                _timerKeepAlive.Dispose();
                _timerKeepAlive = null;
            }

            //Close a current IPelsaRexCommand channel (if any)
            if (_proxyIPelsaRexCommand != null) 
            {  
                //Un-Register event
                ((ICommunicationObject)_proxyIPelsaRexCommand).Opening -= new EventHandler(OnIPelsaRexCommandChannelOpening);
                ((ICommunicationObject)_proxyIPelsaRexCommand).Opened -= new EventHandler(OnIPelsaRexCommandChannelOpened);
                ((ICommunicationObject)_proxyIPelsaRexCommand).Closing -= new EventHandler(OnIPelsaRexCommandChannelClosing);
                ((ICommunicationObject)_proxyIPelsaRexCommand).Closed -= new EventHandler(OnIPelsaRexCommandChannelClosed);
                ((ICommunicationObject)_proxyIPelsaRexCommand).Faulted -= new EventHandler(OnIPelsaRexCommandChannelFaulted);

                //Close the channel
                if ((((ICommunicationObject)_proxyIPelsaRexCommand).State == CommunicationState.Opening) || (((ICommunicationObject)_proxyIPelsaRexCommand).State == CommunicationState.Opened))
                {  
                    ((ICommunicationObject)_proxyIPelsaRexCommand).Abort(); //Close() on a duplex channel times out under Mono
                }
                _proxyIPelsaRexCommand = null;
            }

            //Close current channel environment (if any) 
            if (_factoryWcfChannelEnvironmentForIPelsaRexCommand != null)
            {
                //Un-Register events
                _factoryWcfChannelEnvironmentForIPelsaRexCommand.Opening -= new EventHandler(OnWcfChannelEnvironmentOpening);
                _factoryWcfChannelEnvironmentForIPelsaRexCommand.Opened -= new EventHandler(OnWcfChannelEnvironmentOpened);
                _factoryWcfChannelEnvironmentForIPelsaRexCommand.Closing -= new EventHandler(OnWcfChannelEnvironmentClosing);
                _factoryWcfChannelEnvironmentForIPelsaRexCommand.Closed -= new EventHandler(OnWcfChannelEnvironmentClosed);
                _factoryWcfChannelEnvironmentForIPelsaRexCommand.Faulted -= new EventHandler(OnWcfChannelEnvironmentFaulted);

                //Close the channel environment
                if ((_factoryWcfChannelEnvironmentForIPelsaRexCommand.State == CommunicationState.Opening) || (_factoryWcfChannelEnvironmentForIPelsaRexCommand.State == CommunicationState.Opened))
                {  
                    _factoryWcfChannelEnvironmentForIPelsaRexCommand.Close();
                }
                _factoryWcfChannelEnvironmentForIPelsaRexCommand = null;
            }

            //Notify change of connection status
            if (_statusRemoteEndpointConnection.StatusServerConnection != DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.NotConnected)
            {
                _statusRemoteEndpointConnection.StatusServerConnection = DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.NotConnected;
                ServerConnectionStatusEvent(this, _statusRemoteEndpointConnection);
            }
        }

        /* This method forciby close the server connection if exists */
        private void ForciblyShutdownServerConnection()
        {     
            //Stop keepalive (if any)
            if (_timerKeepAlive != null)
            {
                _timerKeepAlive.Dispose();
                _timerKeepAlive = null;
            }

            //Close a current IPelsaRexCommand channel (if any)
            if (_proxyIPelsaRexCommand != null) 
            {  
                //Un-Register event
                ((ICommunicationObject)_proxyIPelsaRexCommand).Opening -= new EventHandler(OnIPelsaRexCommandChannelOpening);
                ((ICommunicationObject)_proxyIPelsaRexCommand).Opened -= new EventHandler(OnIPelsaRexCommandChannelOpened);
                ((ICommunicationObject)_proxyIPelsaRexCommand).Closing -= new EventHandler(OnIPelsaRexCommandChannelClosing);
                ((ICommunicationObject)_proxyIPelsaRexCommand).Closed -= new EventHandler(OnIPelsaRexCommandChannelClosed);
                ((ICommunicationObject)_proxyIPelsaRexCommand).Faulted -= new EventHandler(OnIPelsaRexCommandChannelFaulted);

                //Abort the channel
                ((ICommunicationObject)_proxyIPelsaRexCommand).Abort();
                _proxyIPelsaRexCommand = null;
            }

            //Close current channel environment (if any)
            if ( _factoryWcfChannelEnvironmentForIPelsaRexCommand != null)
            {
                //Un-Register events
                _factoryWcfChannelEnvironmentForIPelsaRexCommand.Opening -= new EventHandler(OnWcfChannelEnvironmentOpening);
                _factoryWcfChannelEnvironmentForIPelsaRexCommand.Opened -= new EventHandler(OnWcfChannelEnvironmentOpened);
                _factoryWcfChannelEnvironmentForIPelsaRexCommand.Closing -= new EventHandler(OnWcfChannelEnvironmentClosing);
                _factoryWcfChannelEnvironmentForIPelsaRexCommand.Closed -= new EventHandler(OnWcfChannelEnvironmentClosed);
                _factoryWcfChannelEnvironmentForIPelsaRexCommand.Faulted -= new EventHandler(OnWcfChannelEnvironmentFaulted);

                //Abort the channel envirnment
                _factoryWcfChannelEnvironmentForIPelsaRexCommand.Abort();
                _factoryWcfChannelEnvironmentForIPelsaRexCommand = null;
            }

            //Notify change of connection status
            if (_statusRemoteEndpointConnection.StatusServerConnection != DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.NotConnected)
            {
                _statusRemoteEndpointConnection.StatusServerConnection = DedaloWcfProxyServerConnectionStatusEventArgs.ConnectionStatus.NotConnected;
                ServerConnectionStatusEvent(this, _statusRemoteEndpointConnection);
            }
        }

        /* This method keeps the server session and detects a server gone away */
        private void OnKeepAliveTimeElapsed(Object state)
        {
            //Skip while another call is in progress
            if (!Monitor.TryEnter(_lockProxyIPelsaRexCommand))
            {
                return;
            }
            bool failed = false;
            try
            {
                KeepAlive();
            }
            catch (Exception)
            {
                _logger.Debug("Keepalive to IPelsaRexCommand interface failed");
                failed = true;
            }
            finally
            {
                Monitor.Exit(_lockProxyIPelsaRexCommand);
            }
            if (failed)
            {
                HandleConnectTaskFailure();
            }
        }

        /* This method handle some task failure related to server connection */
        private void HandleConnectTaskFailure() 
        {
            lock (_lockActionEndpointConnection)
            {
                //Forcibly close a server connection to reinitialize internal data structures
                ForciblyShutdownServerConnection();   

                //Restart the procedure of connection if
                if (_actionEndpointConnection == EndpointConnectionRequestType.Connect)
                {
                    ConnectServer();
                }     
            }
        }
    }

    public class DedaloWcfProxyServerConnectionStatusEventArgs
    {
        public enum ConnectionStatus { NotConnected, Connected } 

        private ConnectionStatus _status;

        public ConnectionStatus StatusServerConnection
        {
            get 
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }
    }
}

#endif
