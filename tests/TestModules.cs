/*
 * A test module that the loader creates from XML like any other: its outputs let a test inject
 * messages into a wiring, its inputs record whatever arrives, and its properties cover string,
 * int, bool and Encoding. Input handlers run on the modules' threads and append to Received under
 * its lock, pulsing waiters; WaitFor blocks a test thread on the same lock until enough messages
 * of a type have arrived. Dynamic outputs that the loader adds or removes for '?' wires are
 * tracked by target nickname.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;

// The modules run on timers and thread-pool threads: tests that block while they wait must not starve them.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace NorveTia.Tests {
  /// <summary>
  /// Records what reaches its inputs, sends on its outputs what a test asks, and holds configurable properties of several kinds.
  /// </summary>
  public class ProbeModule : ModuleBase {
    /// <summary>
    /// Every message in arrival order, of any type; also the monitor that Record pulses and WaitFor
    /// waits on, so access goes through lock(Received).
    /// </summary>
    public readonly List<IConnectionPointType> Received = new List<IConnectionPointType>();
    /// <summary>
    /// Keyed by target nickname, so a second dynamic wire to the same target would make
    /// Dictionary.Add throw.
    /// </summary>
    public readonly Dictionary<string, ConnectionPointOutputDynamic> DynamicOutputs = new Dictionary<string, ConnectionPointOutputDynamic>();

    [AttributeConfigurableParameter]
    public string Text { get; set; }
    [AttributeConfigurableParameter]
    public int Number { get; set; }
    [AttributeConfigurableParameter]
    public bool Flag { get; set; }
    [AttributeConfigurableParameter]
    public Encoding TextEncoding { get; set; }

    /// <summary>
    /// Each output's attribute name is what a Wire's sourceConnectionPoint refers to.
    /// </summary>
    [AttributeConnectionPointOutput("OutputString")]
    public ConnectionPointOutput<ConnectionPointTypeString> OutputString = new ConnectionPointOutput<ConnectionPointTypeString>("OutputString");

    [AttributeConnectionPointOutput("OutputModuleCommand")]
    public ConnectionPointOutput<ConnectionPointTypeModuleCommand> OutputModuleCommand = new ConnectionPointOutput<ConnectionPointTypeModuleCommand>("OutputModuleCommand");

    [AttributeConnectionPointOutput("OutputModuleCommandReply")]
    public ConnectionPointOutput<ConnectionPointTypeModuleCommandReply> OutputModuleCommandReply = new ConnectionPointOutput<ConnectionPointTypeModuleCommandReply>("OutputModuleCommandReply");

    [AttributeConnectionPointOutput("OutputDeviceMessage")]
    public ConnectionPointOutput<ConnectionPointTypeDeviceMessage> OutputDeviceMessage = new ConnectionPointOutput<ConnectionPointTypeDeviceMessage>("OutputDeviceMessage");

    [AttributeConnectionPointOutput("OutputDeviceCommand")]
    public ConnectionPointOutput<ConnectionPointTypeDeviceCommand> OutputDeviceCommand = new ConnectionPointOutput<ConnectionPointTypeDeviceCommand>("OutputDeviceCommand");

    /// <summary>
    /// Each input handler only records the message; the attribute name is what a Wire's
    /// targetConnectionPoint refers to.
    /// </summary>
    [AttributeConnectionPointInput("InputModuleCommandReply", false)]
    private void OnInputModuleCommandReply(ConnectionPointTypeModuleCommandReply data, ModuleBase sender) { Record(data); }

    [AttributeConnectionPointInput("InputDeviceMessage", false)]
    private void OnInputDeviceMessage(ConnectionPointTypeDeviceMessage data, ModuleBase sender) { Record(data); }

    [AttributeConnectionPointInput("InputDeviceCommand", false)]
    private void OnInputDeviceCommand(ConnectionPointTypeDeviceCommand data, ModuleBase sender) { Record(data); }

    [AttributeConnectionPointInput("InputString", false)]
    private void OnInputString(ConnectionPointTypeString data, ModuleBase sender) { Record(data); }

    [AttributeConnectionPointInput("InputCommand", false)]
    private void OnInputCommand(ConnectionPointTypeModuleCommand data, ModuleBase sender) { Record(data); }

    public override void OnDynamicOutputConnectionPointAdded(ConnectionPointOutputDynamic objectDynamicOutputConnectionPoint, string nameConnectionPoint, ModuleBase moduleTarget, string nameTargetConnectionPoint, string nameTypeRequiredOutputConnectionPoint) {
      DynamicOutputs.Add(moduleTarget.Name, objectDynamicOutputConnectionPoint);
    }

    public override void OnDynamicOutputConnectionPointRemoved(ConnectionPointOutputDynamic objectDynamicOutputConnectionPoint, string nameConnectionPoint) {
      // The removed name has the form target nickname, '?', type name, so the part before '?' is
      // the key added above; a name without '?' gives IndexOf -1 and Substring throws.
      DynamicOutputs.Remove(nameConnectionPoint.Substring(0, nameConnectionPoint.IndexOf('?')));
    }

    /// <summary>
    /// The probe has no work of its own, so starting and stopping do nothing.
    /// </summary>
    public override void Run() { }
    public override void Shutdown() { }

    private void Record(IConnectionPointType data) {
      lock (Received) {
        Received.Add(data);
        // PulseAll, since several WaitFor callers for different types may be waiting at once.
        Monitor.PulseAll(Received);
      }
    }

    /// <summary>
    /// Waits until count messages arrived, or the timeout.
    /// </summary>
    public List<T> WaitFor<T>(int count, int timeoutMilliseconds = 5000) where T : IConnectionPointType {
      lock (Received) {
        // Re-counts after every wake-up, because a pulse may come from a message of another type.
        while (Received.FindAll(item => item is T).Count < count) {
          // Wait returns false on timeout; each wake-up restarts the full timeout, so steady
          // unrelated traffic can stretch the wait.
          if (!Monitor.Wait(Received, timeoutMilliseconds)) {
            break;
          }
        }
        // Returns every item of type T so far, which may be more or fewer than count, so callers
        // check the count.
        return Received.FindAll(item => item is T).ConvertAll(item => (T)item);
      }
    }
  }
}
