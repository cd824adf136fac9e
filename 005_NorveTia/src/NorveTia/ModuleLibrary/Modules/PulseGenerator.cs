/*
 * Run starts a repeating timer, and on each tick a Pulse command carrying this module as sender,
 * the current time and a fresh Guid is built and sent through "Output" to every bound input. Ticks
 * arrive on thread-pool threads, so delivery depends on the output's locking. Shutdown detaches
 * the handler, stops the timer and disposes it.
 */
using System;
using System.Timers;
using NorveTia.ModuleLibrary.ConnectionPoints;

namespace NorveTia.ModuleLibrary.Modules {
  /// <summary>
  /// Generates a pulse, periodically, to synchronize everybody to it.
  /// </summary>
  class PulseGenerator : ModuleBase {

    private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(PulseGenerator));

    private System.Timers.Timer _timerPulse;

    [AttributeConfigurableParameter]
    public int PulseFrequency { get; set;}

    [AttributeConnectionPointOutput("Output")]
    private ConnectionPointOutput<ConnectionPointTypeModuleCommand> _output = new ConnectionPointOutput<ConnectionPointTypeModuleCommand>("Output");

    public override void Run() {
      _logger.Info("Started");

      _timerPulse = new System.Timers.Timer();
      // PulseFrequency is used as the interval in milliseconds, so larger values mean slower
      // pulses: 500 gives about two pulses a second. The timer rejects a value of zero or less.
      _timerPulse.Interval = PulseFrequency;
      _timerPulse.AutoReset = true;
      _timerPulse.Elapsed += new ElapsedEventHandler(OnPulseTimeElapsed);
      _timerPulse.Enabled = true;
    }

    public override void Shutdown() {
      // A new delegate for the same method and target compares equal, so this removes the handler
      // added in Run.
      _timerPulse.Elapsed -= new ElapsedEventHandler(OnPulseTimeElapsed);
      _timerPulse.Enabled = false;
      _timerPulse.Dispose();

      _logger.Info("Stopped");
    }
        
    private void OnPulseTimeElapsed(object source, System.Timers.ElapsedEventArgs e) {
      ConnectionPointTypeModuleCommand pulseCommand = new ConnectionPointTypeModuleCommand();
      pulseCommand.MessageType = ConnectionPointTypeModuleMessage.MessageTypeIdentifier.Command;
      pulseCommand.Sender = this;
      pulseCommand.TimeStamp = DateTime.Now;
      pulseCommand.CommandType = ConnectionPointTypeModuleCommand.CommandTypeIdentifier.Pulse;
      pulseCommand.CommandIdentifier = Guid.NewGuid();
      pulseCommand.CommandParameterCollection = null;
      _output.Send(pulseCommand, this);
    }
  }
}
