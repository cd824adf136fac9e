/*
 * Delivers values of type T from one module to every input method bound to it. Binding turns a
 * module method into a delegate on a private event and returns a handle that unbinding takes back.
 * Send holds the output's own lock, takes each registered input lock in a fixed order, raises the
 * event on the caller's thread and releases the locks in reverse.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace NorveTia.ModuleLibrary.ConnectionPoints {
  using NorveTia.ModuleLibrary.Modules;
  using System.Reflection;

  public class ConnectionPointOutput<T>: ConnectionPointOutputBase where T: IConnectionPointType {
    /// <summary>
    /// Signature every bound input method must match: the value received and the module that sent
    /// it.
    /// </summary>
    private delegate void ConnectionPointInputDelegate(T information, ModuleBase sourceModule);

    /// <summary>
    /// Returned to callers as an opaque handle; as a struct it compares by its delegate and
    /// MethodInfo, so a copy passed back to Unbind still finds its dictionary entry.
    /// </summary>
    private struct IdentifierInputConnectionPoint {
      public ConnectionPointOutput<T>.ConnectionPointInputDelegate DelegateInputConnectionPoint { get; set; }
      public MethodInfo MethodInputConnectionPoint { get; set; }
    }

    private event ConnectionPointInputDelegate _event;
    /// <summary>
    /// Maps each binding's handle to the lock supplied for its input method; bindings given a null
    /// lock have no entry.
    /// </summary>
    private Dictionary<object, object> _collectionInputConnectionPointLocks;
    private object _lockEvent = new object();

    public ConnectionPointOutput(string nameConnectionPoint): base(nameConnectionPoint) {
      _collectionInputConnectionPointLocks = new Dictionary<object, object>();
    } // ctor

    public override object BindInputConnectionPoint(object moduleConnectionPoint, MethodInfo methodConnectionPoint, object lockMethodConnectionPoint) {
      if (null == moduleConnectionPoint as ModuleBase) {
        throw new ArgumentException("Argument passed as module instance that owns the input connection point is not a ModuleBase instance");
      }

      // CreateDelegate binds the method to the module instance and throws if its parameters do not
      // match (T, ModuleBase).
      ConnectionPointInputDelegate delegateAssignedToMethodToBindWithTheConnectionPoint = (ConnectionPointInputDelegate)Delegate.CreateDelegate(typeof(ConnectionPointInputDelegate), moduleConnectionPoint, methodConnectionPoint);
      IdentifierInputConnectionPoint identifier = new IdentifierInputConnectionPoint();
      identifier.DelegateInputConnectionPoint = delegateAssignedToMethodToBindWithTheConnectionPoint;
      identifier.MethodInputConnectionPoint = methodConnectionPoint;
      lock(_lockEvent) {
        _event += delegateAssignedToMethodToBindWithTheConnectionPoint;

        if (null != lockMethodConnectionPoint) {
          _collectionInputConnectionPointLocks.Add(identifier, lockMethodConnectionPoint);
        }
      }
      return identifier;
    } // BindInputConnectionPoint

    public override void UnbindInputConnectionPoint(object identifierToUnbind) {
      IdentifierInputConnectionPoint identifier = (IdentifierInputConnectionPoint) identifierToUnbind;

      lock(_lockEvent) {
        _event -= identifier.DelegateInputConnectionPoint;

        if (_collectionInputConnectionPointLocks.ContainsKey(identifier)) {
          _collectionInputConnectionPointLocks.Remove(identifier);
        }
      }
    } // UnbindInputConnectionPoint

    public void Send(T information, ModuleBase sourceModule) {
      // Holding _lockEvent keeps the subscriber list and lock set unchanged while handlers run.
      lock(_lockEvent) { 
        if (null != _event) {
          // Request for exclusive access to conector pins.
          List<object> orderedLocks = GetOrderedLocks();

          foreach (object lockPin in orderedLocks) {
            System.Threading.Monitor.Enter(lockPin);
          }

          try {
            // Now raise event
            _event(information , sourceModule);
          } finally {
            // Release exclusive access to conector pins.
            for (int i = orderedLocks.Count - 1; i >= 0; i--) {
              System.Threading.Monitor.Exit(orderedLocks[i]);
            }
          }
        }
      }
    } // Send

    private List<object> GetOrderedLocks() {
      List<object> locks = new List<object>(_collectionInputConnectionPointLocks.Values);
      // Ordering by identity hash, ignoring any GetHashCode override, lets outputs that share lock
      // objects take them in a consistent order instead of dictionary order.
      locks.Sort((a, b) => RuntimeHelpers.GetHashCode(a).CompareTo(RuntimeHelpers.GetHashCode(b)));
      return locks;
    } // GetOrderedLocks

    public override Type Type {
      get {
        // Reports the carried value type T, where the base class would report the output class
        // itself.
        return typeof(T);
      }
    }
  }
}
