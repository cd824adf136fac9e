/*
 * Provides the base for modules. When a module is constructed, reflection over its concrete type
 * registers input connection points (methods carrying the input attribute) and output connection
 * points (fields carrying the output attribute), each keyed by name. Configure then sets the
 * properties marked configurable from an XML fragment of Property name/value pairs. While running,
 * named output points can be added and removed, with overridable hooks called after each change,
 * and wires bound to inputs or outputs are kept in lists. The static point maps are filled only in
 * the constructor and read without locks afterwards; the dynamic map and both wire lists are
 * locked on every access.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using NorveTia.ModuleLibrary.ConnectionPoints;

namespace NorveTia.ModuleLibrary.Modules {
  /// <summary>
  /// A basis for all modules, which hosts connection point and configuration key infrastructure.
  /// </summary>
  public abstract class ModuleBase {
    /// <summary>
    /// This is a struct, so each lookup returns a copy, but Module, Method and LockReentrant are
    /// references shared by every copy.
    /// </summary>
    public struct InputConnectionPointInfo {
      public ModuleBase Module { get; set; }
      public MethodInfo Method { get; set; }
      public bool Reentrant { get; set; }
      /// <summary>
      /// Null for reentrant points; otherwise an object of its own per point, on which calls to a
      /// non-reentrant point can be serialized.
      /// </summary>
      public object LockReentrant { get; set; }
    }

    private string _name;
    /// <summary>
    /// Keyed by the name given in the input attribute, not by the method name.
    /// </summary>
    private Dictionary<string, InputConnectionPointInfo> _collectionInputConnectionPoints;
    private Dictionary<string, ConnectionPointOutputBase> _collectionOutputConnectionPoints;
    private Dictionary<string, ConnectionPointOutputBase> _collectionDynamicOutputConnectionPoints;
    private List<Wire> _collectionOutputConnectionPointWires;
    private List<Wire> _collectionInputConnectionPointWires;

    public abstract void Run();
    public abstract void Shutdown();

    /// <summary>
    /// ctor
    /// </summary>
    public ModuleBase() {
      _collectionOutputConnectionPoints = new Dictionary<string, ConnectionPointOutputBase>();
      _collectionDynamicOutputConnectionPoints = new Dictionary<string, ConnectionPointOutputBase>();
      _collectionInputConnectionPoints = new Dictionary<string, InputConnectionPointInfo>();
      _collectionOutputConnectionPointWires = new List<Wire>();
      _collectionInputConnectionPointWires = new List<Wire>();
      // GetType() yields the concrete derived type, so detection sees the subclass's marked
      // members rather than only this class's.
      DetectInputConnectionPoints();
      DetectOutputConnectionPoints();
    } // ctor

    /// <summary>
    /// Default implementation translates fragment into dictionary and by reflection 
    /// gets the type of each destination property to translate from a normalized data string to it.
    /// </summary>
    /// <param name="moduleConfiguration">The module configuration.</param>
    public void Configure(string moduleConfiguration) {
      System.Xml.XmlDocument documentConfiguration = new System.Xml.XmlDocument();
      // Malformed XML throws here, before any property is set.
      documentConfiguration.LoadXml(moduleConfiguration);

      // The descendant axis finds Property elements at any depth, not only direct children of the
      // root.
      System.Xml.XmlNodeList itemNodeCollection = documentConfiguration.SelectNodes("descendant::Property");

      Dictionary<string, string> itemCollection = new Dictionary<string, string>();
      foreach (System.Xml.XmlNode nodeItem in itemNodeCollection) {
        // Every Property node needs both name and value attributes, or the indexer returns null
        // and reading Value throws; a repeated name makes Add throw.
        itemCollection.Add(nodeItem.Attributes["name"].Value, nodeItem.Attributes["value"].Value);
      }

      // Use reflection, look at instance and set every member which is a property that is configurable from the corresponding line of the configuration recipe
      PropertyInfo[] fieldCollection = this.GetType().GetProperties();
      foreach (PropertyInfo field in fieldCollection) {
        // Properties without the configurable attribute are skipped, so the XML may carry extra
        // names that match no property.
        Attribute attribute = Attribute.GetCustomAttribute(field, typeof(AttributeConfigurableParameter));
        if (null == attribute) {
          continue;
        }

        if (typeof(string) == field.PropertyType) {
          // Each configurable property must have an entry in the XML, or the dictionary lookup
          // throws KeyNotFoundException.
          field.SetValue(this, itemCollection[field.Name], null);
        } else if (typeof(Guid) == field.PropertyType) {
          // Guid is built with its string constructor.
          field.SetValue(this, new Guid(itemCollection[field.Name]), null);
        } else if (typeof(System.Text.Encoding) == field.PropertyType) {

          // Encoding is resolved through its static GetEncoding(string), so the value is an
          // encoding name.
          MethodInfo methodInformation = field.PropertyType.GetMethod("GetEncoding", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string) }, null);
          if (null != methodInformation) {
            object value = methodInformation.Invoke(null, new object[] { itemCollection[field.Name] });
            field.SetValue(this, value, null);
          }          
        } else {
          // Any other type goes through a public static Parse(string); for an int property with
          // value "9600", this calls int.Parse("9600") and sets 9600. A type without such a method
          // is left at its current value.
          MethodInfo methodInformation = field.PropertyType.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string) }, null);
          if (null != methodInformation) {
            object value = methodInformation.Invoke(null, new object[] { itemCollection[field.Name] });
            field.SetValue(this, value, null);
          }          
        }
      }
    }

    /// <summary>
    /// Lookups the output connection point.
    /// </summary>
    /// <param name="nameConnectionPoint">The name connection point.</param>
    /// <returns></returns>
    public ConnectionPointOutputBase GetOutputConnectionPoint(string nameConnectionPoint) {
      // An unknown name throws KeyNotFoundException; no lock is taken because this map only
      // changes during construction.
      return _collectionOutputConnectionPoints[nameConnectionPoint];
    }

    /// <summary>
    /// Lookups the input connection point.
    /// </summary>
    /// <param name="nameConnectionPoint">The name connection point.</param>
    /// <returns></returns>
    public InputConnectionPointInfo GetInputConnectionPoint(string nameConnectionPoint) {
      return _collectionInputConnectionPoints[nameConnectionPoint];      
    }

    /// <summary>
    /// Lookups the dynamic output connection point.
    /// </summary>
    /// <param name="nameConnectionPoint">The name connection point.</param>
    /// <returns></returns>
    public ConnectionPointOutputBase GetDynamicOutputConnectionPoint(string nameConnectionPoint) {
      // Locked because dynamic points can be added or removed on other threads while lookups run.
      lock (_collectionDynamicOutputConnectionPoints) {
        return _collectionDynamicOutputConnectionPoints[nameConnectionPoint];
      }
    }

    /// <summary>
    /// Adds the dynamic output connection point.
    /// </summary>
    /// <param name="nameConnectionPoint">The name connection point.</param>
    /// <param name="moduleTarget">The target module.</param>
    /// <param name="nameTargetConnectionPoint">The name of the target connection point.</param>
    /// <param name="nameTypeRequiredOutputConnectionPoint">The type full name of the required output connection point.</param>
    /// <returns></returns>
    public ConnectionPointOutputBase AddDynamicOutputConnectionPoint(string nameConnectionPoint, ModuleBase moduleTarget, string nameTargetConnectionPoint, string nameTypeRequiredOutputConnectionPoint) {
      // A required type name that matches no loaded type ends in ArgumentException before anything
      // is added.
      Type type = FindConnectionPointTypeByName(nameTypeRequiredOutputConnectionPoint);
      if (null == type) {
        throw new ArgumentException(String.Format("Unknown connector type {0}", nameTypeRequiredOutputConnectionPoint));
      }

      ConnectionPointOutputDynamic connectionPointOutputBase = new ConnectionPointOutputDynamic(nameConnectionPoint, type);
      lock (_collectionDynamicOutputConnectionPoints) {
        // A name already in use makes Add throw inside the lock, so the hook below is not called.
        _collectionDynamicOutputConnectionPoints.Add(nameConnectionPoint, connectionPointOutputBase);
      }
      // The hook runs after the lock is released, so an override may look up dynamic points
      // without blocking.
      OnDynamicOutputConnectionPointAdded(connectionPointOutputBase, nameConnectionPoint, moduleTarget, nameTargetConnectionPoint, nameTypeRequiredOutputConnectionPoint);
      return connectionPointOutputBase;
    }

    /// <summary>
    /// Removes the dynamic output connection point.
    /// </summary>
    /// <param name="nameConnectionPoint">The name connection point.</param>
    public void RemoveDynamicOutputConnectionPoint(string nameConnectionPoint) {
      lock (_collectionDynamicOutputConnectionPoints) {
        // An unknown name throws KeyNotFoundException here; once the lookup succeeds, Remove
        // returns true, and the hook then runs while the lock is still held.
        ConnectionPointOutputBase connectionPointOutputBase = _collectionDynamicOutputConnectionPoints[nameConnectionPoint];
        if (_collectionDynamicOutputConnectionPoints.Remove(nameConnectionPoint)) {
          OnDynamicOutputConnectionPointRemoved((ConnectionPointOutputDynamic)connectionPointOutputBase, nameConnectionPoint);
        }
      }
    }

    public Wire[] GetWiresInputConnectionPoints() {
      lock (_collectionInputConnectionPointWires) {
        // Returns a snapshot array, so callers can iterate while other threads bind or unbind
        // wires.
        return _collectionInputConnectionPointWires.ToArray();
      }
    }

    public Wire[] GetWiresOutputConnectionPoints() {
      lock (_collectionOutputConnectionPointWires) {
        return _collectionOutputConnectionPointWires.ToArray();
      }
    }

    public virtual void OnInputConnectionPointWireBind(Wire wire) {
      lock (_collectionInputConnectionPointWires) {
        // Nothing prevents duplicates; binding the same wire twice stores it twice.
        _collectionInputConnectionPointWires.Add(wire);
      }
    }

    public virtual void OnInputConnectionPointWireUnbind(Wire wire) {
      lock (_collectionInputConnectionPointWires) {
        // List.Remove drops only the first matching entry, so a wire bound twice needs two
        // unbinds.
        _collectionInputConnectionPointWires.Remove(wire);
      }
    }

    public virtual void OnOutputConnectionPointWireBind(Wire wire) {
      lock (_collectionOutputConnectionPointWires) {
        _collectionOutputConnectionPointWires.Add(wire);
      }
    }

    public virtual void OnOutputConnectionPointWireUnbind(Wire wire) {
      lock (_collectionOutputConnectionPointWires) {
        _collectionOutputConnectionPointWires.Remove(wire);
      }
    }

    /// <summary>
    /// Empty hooks, called after a dynamic point is added or removed; derived modules override them
    /// to react.
    /// </summary>
    public virtual void OnDynamicOutputConnectionPointAdded(ConnectionPointOutputDynamic objectDynamicOutputConnectionPoint, string nameConnectionPoint, ModuleBase moduleTarget, string nameTargetConnectionPoint, string nameTypeRequiredOutputConnectionPoint) {
    } // OnDynamicOutputConnectionPointAdded

    public virtual void OnDynamicOutputConnectionPointRemoved(ConnectionPointOutputDynamic objectDynamicOutputConnectionPoint, string nameConnectionPoint) {
    } // OnDynamicOutputConnectionPointRemoved

    /// <summary>
    /// only to be executed in module instance constructor.
    /// </summary>
    private void DetectInputConnectionPoints() {
      // Both public and non-public instance methods can be marked as inputs.
      MethodInfo[] collectionMethodInformation = GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

      foreach (MethodInfo methodInformation in collectionMethodInformation) {
        object attribute = Attribute.GetCustomAttribute(methodInformation, typeof(AttributeConnectionPointInput));
        if (null == attribute) {
          continue;
        }

        InputConnectionPointInfo inputConnectionPointInfo = new InputConnectionPointInfo();
        inputConnectionPointInfo.Module = this;
        inputConnectionPointInfo.Method = methodInformation;
        inputConnectionPointInfo.Reentrant = ((AttributeConnectionPointInput)attribute).IsReentrant;
        inputConnectionPointInfo.LockReentrant = inputConnectionPointInfo.Reentrant ? null : new object();
        // Two methods marked with the same input name make Add throw, which fails construction of
        // the module.
        _collectionInputConnectionPoints.Add(((AttributeConnectionPointInput)attribute).Name, inputConnectionPointInfo);
      }
    } // DetectInputConnectionPoints

    /// <summary>
    /// only to be executed in module instance constructor.
    /// </summary>
    private void DetectOutputConnectionPoints() {
      // Fields are read while the base constructor runs; in C# a derived class's field
      // initializers run before that, but assignments in the derived constructor body do not.
      FieldInfo[] collectionFieldInformation = GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

      foreach (FieldInfo fieldInformation in collectionFieldInformation) {
        object attribute = Attribute.GetCustomAttribute(fieldInformation, typeof(AttributeConnectionPointOutput));
        if (null == attribute) {
          continue;
        }

        // A marked field that is still null makes the Name access below throw, so output fields
        // must be set by their initializers.
        ConnectionPointOutputBase connectionPointOutputBase = (ConnectionPointOutputBase) fieldInformation.GetValue(this);
        // Keyed by the connection point's own Name, not by the field name; equal names throw on
        // Add.
        _collectionOutputConnectionPoints.Add(connectionPointOutputBase.Name, connectionPointOutputBase);
      }
    } // DetectOutputConnectionPoints


    private Type FindConnectionPointTypeByName(string nameTypeRequiredOutputConnectionPoint) {
      Assembly[] collectionAssemblies = AppDomain.CurrentDomain.GetAssemblies();

      foreach (Assembly assembly in collectionAssemblies) {
        // Scans every type in every loaded assembly, so the cost grows with the loaded code.
        Type[] collectionTypes = assembly.GetTypes();

        foreach (Type type in collectionTypes) {
          // Compares full names exactly, namespace included; the first match in assembly order is
          // returned.
          if (nameTypeRequiredOutputConnectionPoint == type.FullName) {
            return type;
          }
        }
      }

      // Null tells AddDynamicOutputConnectionPoint to throw ArgumentException.
      return null ;
    }

    /// <summary>
    /// The loader that created this module.
    /// </summary>
    public ModuleLoader Loader { get; internal set; }

    public string Name {
      get {
        return _name;
      }

      set {
        // Set-once: a second non-null assignment throws; assigning null first leaves the name
        // unset, so a later assignment still succeeds.
        if (null != _name) {
          throw new InvalidOperationException("Module cannot be renamed. It already has a name: " + _name);
        }
        _name = value;
      }
    }
  }
}
