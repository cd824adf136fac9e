/*
 * Declares three attributes that mark module members: configurable parameter properties, input
 * connection point methods and output connection point fields. The input and output attributes
 * carry a connection point name, and the input attribute also carries a reentrancy flag that the
 * one-argument constructor sets to false. Each may appear only once on a member, and none is
 * inherited by overriding or derived members.
 */
using System;
using System.IO.Ports;
using System.Xml.Serialization;

namespace NorveTia.ModuleLibrary.Modules {
  /// <summary>
  /// Marker with no data; only its presence on a property matters.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property,
                  Inherited = false, AllowMultiple = false)]
  public class AttributeConfigurableParameter : Attribute {
    #region APIs definition
    /////////////////////////////////////////////////////////////////////////
    public AttributeConfigurableParameter() {
    }
    #endregion
  }
  /////////////////////////////////////////////////////////////////////////
  [AttributeUsage(AttributeTargets.Method,
                  Inherited = false, AllowMultiple = false)]
  public class AttributeConnectionPointInput : Attribute {
    #region Fields definition
    /// <summary>
    /// Both values are fixed at construction; the properties below have no setters.
    /// </summary>
    private string _name;
    /// <summary>
    /// Defaults to false when the one-argument constructor is used.
    /// </summary>
    private bool _isReentrant;
    #endregion

    #region APIs definition
    /////////////////////////////////////////////////////////////////////////
    public AttributeConnectionPointInput(string nameConnectionPoint,
                                         bool isReentrantConnectionPoint) {
      _name = nameConnectionPoint;
      _isReentrant = isReentrantConnectionPoint;
    }
    /////////////////////////////////////////////////////////////////////////
    public AttributeConnectionPointInput(string nameConnectionPoint)
      : this(nameConnectionPoint, false) {
    }
    #endregion

    #region Accessors for fields
    /////////////////////////////////////////////////////////////////////////
    public string Name {
      get {
        return _name;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    public bool IsReentrant {
      get {
        return _isReentrant;
      }
    }
    #endregion
  }
  /////////////////////////////////////////////////////////////////////////
  [AttributeUsage(AttributeTargets.Field,
                  Inherited = false, AllowMultiple = false)]
  public class AttributeConnectionPointOutput : Attribute {
    #region Fields definition
    /// <summary>
    /// Name of the output connection point; it is fixed at construction and can only be read.
    /// </summary>
    private string _name;
    #endregion

    #region APIs definition
    /////////////////////////////////////////////////////////////////////////
    public AttributeConnectionPointOutput(string nameConnectionPoint) {
      _name = nameConnectionPoint;
    } 
    #endregion

    #region Accessors for fields
    /////////////////////////////////////////////////////////////////////////
    public string Name {
      get {
        return _name;
      }
    }
    #endregion
  }
  /////////////////////////////////////////////////////////////////////////
}
