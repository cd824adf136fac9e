/*
 * Non-generic base that lets code hold outputs of any carried type by name and bind or unbind
 * input methods through reflection without knowing T. The object returned by
 * BindInputConnectionPoint is an opaque handle, passed unchanged to UnbindInputConnectionPoint.
 */
using System;

using NorveTia.ModuleLibrary.Modules;
using NorveTia.ModuleLibrary.ConnectionPoints;
using System.Reflection;

namespace NorveTia.ModuleLibrary.ConnectionPoints {
  public abstract class ConnectionPointOutputBase {
    private string _name;

    public ConnectionPointOutputBase(string nameConnectionPoint) {
      _name = nameConnectionPoint;
    } // ctor

    public string Name {
      get {
        return _name;
      }

      set {
        _name = value;
      }
    }

    public virtual Type Type {
      get {
        return GetType();
      }
    }

    public abstract object BindInputConnectionPoint(object moduleConnectionPoint, MethodInfo methodConnectionPoint, object lockMethodConnectionPoint);

    public abstract void UnbindInputConnectionPoint(object identifierToUnbind);     
  }
}
