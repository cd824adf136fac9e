/*
 * Links an output connection point of one module to an input connection point of another, and
 * undoes the link on Dispose. The constructor resolves both ends by name and requires the input
 * method's first parameter type to equal the output's Type. It then binds them and notifies the
 * source module, then the target module. Dispose unbinds with the binding object kept from
 * construction, sends the unbind notifications in the same order, and lastly removes any dynamic
 * output point the wire created. A source name starting with "?" asks the source module for a
 * dynamic output point; such wires deliver data through a private adapter that invokes the target
 * method under the target's lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using log4net;

using NorveTia.ModuleLibrary.Modules;

namespace NorveTia.ModuleLibrary.ConnectionPoints {
  /////////////////////////////////////////////////////////////////////////
  public class Wire : IDisposable {
    /// <summary>
    /// One logger is shared by all wires; it records each bind and unbind.
    /// </summary>
    private static readonly ILog _logger =
      LogManager.GetLogger(typeof(Wire));
    #region Fields definition
    private ModuleBase _moduleSource;
    private string _nameSourceConnectionPoint;
    /// <summary>
    /// Set only for dynamic wires: the target module's Name followed by the source name, "?"
    /// included.
    /// </summary>
    private string _nameDynamicSourceConnectionPoint;
    private ModuleBase _moduleTarget;
    private string _nameTargetConnectionPoint;
    /// <summary>
    /// Binding handle returned by BindInputConnectionPoint; Dispose must hand this same object back
    /// to UnbindInputConnectionPoint.
    /// </summary>
    private object _objectConnectionPointsBinding;
    private bool _dynamicSourceConnectionPoint;
    /// <summary>
    /// Set only for dynamic wires; InputConnectionPointAdapter reads the target's method, module
    /// and lock from it.
    /// </summary>
    private ModuleBase.InputConnectionPointInfo _infoTargetConnectionPoint;
    #endregion

    #region Methods definition
    /////////////////////////////////////////////////////////////////////////
    public Wire(ModuleBase moduleSource, string nameSourceConnectionPoint,
                ModuleBase moduleTarget, string nameTargetConnectionPoint) {
      ConnectionPointOutputBase connectionPointOutputSource = null;
      ModuleBase.InputConnectionPointInfo connectionPointInputTargetInfo;
      Type connectionPointOutputSourceType;
      Type connectionPointInputTargetType;
      MethodInfo methodInfoInputConverter;
      _moduleSource = moduleSource;
      _nameSourceConnectionPoint = nameSourceConnectionPoint;
      _moduleTarget = moduleTarget;
      _nameTargetConnectionPoint = nameTargetConnectionPoint;
      // Dynamic case. With target module "Meter1" and source "?Voltage", the dynamic point is
      // named "Meter1?Voltage" and "Voltage" (the "?" removed) is passed as the last argument. The
      // target's name is part of the key, so different target modules get separate dynamic points.
      if (_nameSourceConnectionPoint.StartsWith("?")) { 
        _nameDynamicSourceConnectionPoint =
          String.Format("{0}{1}", _moduleTarget.Name, 
                                  _nameSourceConnectionPoint);
        connectionPointOutputSource =
          _moduleSource.AddDynamicOutputConnectionPoint(_nameDynamicSourceConnectionPoint,
                                                        _moduleTarget,
                                                        _nameTargetConnectionPoint,
                                                        _nameSourceConnectionPoint.Remove(0, 1));
        _dynamicSourceConnectionPoint = true;
      }
      else {
        connectionPointOutputSource =
          _moduleSource.GetOutputConnectionPoint(_nameSourceConnectionPoint);
        _dynamicSourceConnectionPoint = false;
      }
      connectionPointInputTargetInfo =
        _moduleTarget.GetInputConnectionPoint(_nameTargetConnectionPoint);
      connectionPointOutputSourceType = connectionPointOutputSource.Type;
      connectionPointInputTargetType = null;
      methodInfoInputConverter = connectionPointInputTargetInfo.Method;
      // The converter's first parameter type is the input's data type, so a method with no
      // parameters cannot be wired.
      if (methodInfoInputConverter.GetParameters().Count() == 0) {
        throw new MissingMethodException("Input connection point " + nameTargetConnectionPoint + " in module " + 
                                         moduleTarget.Name + " has a bad signature");
      }
      connectionPointInputTargetType =
        methodInfoInputConverter.GetParameters()[0].ParameterType;
      // Compares the two Type objects for equality, so a derived type or a type sharing an
      // interface does not count as compatible.
      if (connectionPointOutputSourceType != connectionPointInputTargetType) {
        throw new ArgumentException("Cannot bind output connection point " + nameSourceConnectionPoint + 
                                    " in module " + moduleSource.Name + " to input connection point " +
                                    nameTargetConnectionPoint + " in module " + moduleTarget.Name + 
                                    " due to incompatible type");
      }
      if (_dynamicSourceConnectionPoint) {
        _infoTargetConnectionPoint = connectionPointInputTargetInfo;
        // The output point calls this wire's adapter instead of the target's method, and the lock
        // is passed as null because the adapter takes the target's lock itself.
        _objectConnectionPointsBinding =
          connectionPointOutputSource.BindInputConnectionPoint(this, 
                                                               GetType().GetMethod("InputConnectionPointAdapter",
                                                                                   BindingFlags.NonPublic | 
                                                                                   BindingFlags.Instance),
                                                               null);
        _logger.InfoFormat("Output connection point {0} in module {1} successfully binded to " +
                                          "input connection point {2} in module {3} by adapter",
                                          _nameSourceConnectionPoint, _moduleSource.Name,
                                          _nameTargetConnectionPoint, _moduleTarget.Name);
      }
      else {
        // Static case: the output point is bound straight to the target module's method together
        // with its lock object.
        _objectConnectionPointsBinding =
          connectionPointOutputSource.BindInputConnectionPoint(_moduleTarget, 
                                                               methodInfoInputConverter, 
                                                               connectionPointInputTargetInfo.LockReentrant);
        _logger.InfoFormat("Output connection point {0} in module {1} successfully binded to " +
                                          "input connection point {2} in module {3}",
                                          _nameSourceConnectionPoint, _moduleSource.Name,
                                          _nameTargetConnectionPoint, _moduleTarget.Name);
      }
      // The notifications come only after a successful bind; if any check above throws, neither
      // module is notified.
      _moduleSource.OnOutputConnectionPointWireBind(this);
      _moduleTarget.OnInputConnectionPointWireBind(this);
    }
    /////////////////////////////////////////////////////////////////////////
    public void Dispose() {
      // Looks the output point up again by the name stored at construction and releases the
      // binding kept then.
      if (_dynamicSourceConnectionPoint) {
        _moduleSource.GetDynamicOutputConnectionPoint(
          _nameDynamicSourceConnectionPoint).UnbindInputConnectionPoint(_objectConnectionPointsBinding);
      }
      else {
        _moduleSource.GetOutputConnectionPoint(
          _nameSourceConnectionPoint).UnbindInputConnectionPoint(_objectConnectionPointsBinding);
      }
      _logger.InfoFormat("Output connection point {0} in module {1} successfully unbinded to " +
                                        "input connection point {2} in module {3}",
                                        _nameSourceConnectionPoint, _moduleSource.Name,
                                        _nameTargetConnectionPoint, _moduleTarget.Name);
      _moduleSource.OnOutputConnectionPointWireUnbind(this);
      _moduleTarget.OnInputConnectionPointWireUnbind(this);
      // The dynamic point is removed last, after its binding has been released and both modules
      // have been notified.
      if (_dynamicSourceConnectionPoint) {
        _moduleSource.RemoveDynamicOutputConnectionPoint(_nameDynamicSourceConnectionPoint);
      }
    }
    /////////////////////////////////////////////////////////////////////////
    void InputConnectionPointAdapter(IConnectionPointType data, ModuleBase sender) {
      // Passes data and sender as a two-element argument array, so the target method of a dynamic
      // wire must take exactly these two arguments. MethodInfo.Invoke throws
      // TargetParameterCountException when the counts differ, and it wraps exceptions from the
      // target in TargetInvocationException.
      object[] parameters = new object[2];
      parameters[0] = data;
      parameters[1] = sender;
      // When the target provides a lock object, calls into the target are serialized on it; with a
      // null lock they run without synchronization.
      if (_infoTargetConnectionPoint.LockReentrant != null) {
        lock (_infoTargetConnectionPoint.LockReentrant) {
          _infoTargetConnectionPoint.Method.Invoke(_infoTargetConnectionPoint.Module, parameters);
        }
      }
      else {
        _infoTargetConnectionPoint.Method.Invoke(_infoTargetConnectionPoint.Module, parameters);
      }
    }
    #endregion

    #region Accessors for fields
    /// <summary>
    /// Write-once name. Assigning "A" and then "B" throws InvalidOperationException. Assigning null
    /// while the wire is unnamed leaves it unnamed, and it can still be named later.
    /// </summary>
    public string Name {
      get { return _name; }
      set {

        if (_name !=null) {            
            throw new InvalidOperationException("Wire cannot be renamed. It already has a name: " + _name);
        }

        _name = value;
      }
    }

    private string _name;

    #endregion
  }
  /////////////////////////////////////////////////////////////////////////
}
