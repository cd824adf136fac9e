/*
 * Defines the payload classes that connection points carry: commands to modules and devices,
 * replies to those commands, device data records and a plain string buffer. Each class keeps its
 * fields behind plain get/set properties. Each class also nests the enums that name its keys and
 * values, so one enum name (DataIdentifier, CommandExecutionState, EnergyTariffTypes,
 * EnergyCounterTypes) is a different type with different numbers in each class. Commands and
 * replies carry a Guid CommandIdentifier and hold their values as strings in dictionaries keyed by
 * those enums. The copy constructors differ on whether they clone or share that dictionary, and
 * the two reply classes and the data class add another instance's entries to their own through
 * Merge.
 */
using System;
using System.Collections.Generic;

namespace NorveTia.ModuleLibrary.ConnectionPoints {
  /// <summary>
  /// Command sent to a module. After parameterless construction CommandType is Pulse (0),
  /// CommandIdentifier is Guid.Empty and CommandParameterCollection is null until a dictionary is
  /// assigned.
  /// </summary>
  public class ConnectionPointTypeModuleCommand : ConnectionPointTypeModuleMessage {
    #region Fields definition
    private CommandTypeIdentifier _commandType;
    /// <summary>
    /// Every parameter value is stored as text whatever it means, keyed by the nested
    /// CommandParameterIdentifier; a BaudRate entry, for instance, holds its number as a string.
    /// </summary>
    private Dictionary<CommandParameterIdentifier, string> _commandParameterCollection;
    private Guid _commandIdentifier;

    #endregion

    #region APIs definition
    public ConnectionPointTypeModuleCommand() : base() {
    }
    /// <summary>
    /// Copies the base part through the base copy constructor and then the three fields. The
    /// parameter dictionary is assigned by reference, so the copy and the original share one
    /// dictionary: a parameter added through either is seen by both, and a null collection stays
    /// null.
    /// </summary>
    public ConnectionPointTypeModuleCommand(ConnectionPointTypeModuleCommand anotherConnectionPointTypeModuleCommand) : base(anotherConnectionPointTypeModuleCommand) {
      CommandIdentifier = anotherConnectionPointTypeModuleCommand.CommandIdentifier;
      CommandType = anotherConnectionPointTypeModuleCommand.CommandType;
      CommandParameterCollection = anotherConnectionPointTypeModuleCommand.CommandParameterCollection;
    } 
    #endregion

    #region Accessors for fields
    /////////////////////////////////////////////////////////////////////////
    public CommandTypeIdentifier CommandType {
      get {
        return _commandType;
      }
      set {
        _commandType = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    public Dictionary<CommandParameterIdentifier, string> CommandParameterCollection {
      get {
        return _commandParameterCollection;
      }
      set {
        _commandParameterCollection = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    public Guid CommandIdentifier {
      get {
        return _commandIdentifier;
      }
      set {
        _commandIdentifier = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    #endregion
 
    #region Declaration of I/O identifiers
    /////////////////////////////////////////////////////////////////////////
    public enum CommandParameterIdentifier {
      ModuleAssembly = 0,
      ModuleType = 1,
      InstanceNickname = 2,
      ModuleConfiguration = 3,
      WireConfiguration = 4,
      BaudRate = 5
    };
    /////////////////////////////////////////////////////////////////////////
    public enum CommandTypeIdentifier {
      Pulse = 0,  
      GetSummarySupervisedModuleInstances = 1,
      AddModuleInstance = 2,
      RemoveModuleInstance = 3,
      AddModuleWire = 4,
      RemoveModuleWire = 5,
      ChangeConfiguration = 6,
      RestoreDefaultConfiguration = 7
    };
    #endregion
    /////////////////////////////////////////////////////////////////////////
  }  
  /////////////////////////////////////////////////////////////////////////
  public class ConnectionPointTypeDeviceCommandReply : ConnectionPointTypeDeviceMessage {
    #region Fields definition
    /// <summary>
    /// Reply from a device to a command. Until set, CommandIdentifier and UasDevice are Guid.Empty,
    /// CommandState is Unsupported (0) and DataCollection is null.
    /// </summary>
    private Guid _commandIdentifier;
    private Guid _uasDevice;
    private CommandExecutionState _commandState;
    private Dictionary<DataIdentifier, string> _dataCollection;
    #endregion

    #region APIs definition
    public ConnectionPointTypeDeviceCommandReply() : base() {
    }
    /// <summary>
    /// Unlike the module command copy, this one clones a non-null DataCollection into a new
    /// dictionary, so later changes to either reply's data leave the other unchanged. A null
    /// collection stays null rather than becoming empty.
    /// </summary>
    public ConnectionPointTypeDeviceCommandReply(ConnectionPointTypeDeviceCommandReply anotherConnectionPointTypeDeviceCommandReply) : base(anotherConnectionPointTypeDeviceCommandReply) {
      CommandIdentifier = anotherConnectionPointTypeDeviceCommandReply.CommandIdentifier;
      CommandState = anotherConnectionPointTypeDeviceCommandReply.CommandState;
      if (anotherConnectionPointTypeDeviceCommandReply.DataCollection == null) {
        DataCollection = null;
      }
      else {
        DataCollection = new Dictionary<DataIdentifier, string>(anotherConnectionPointTypeDeviceCommandReply.DataCollection);
      }
      UasDevice = anotherConnectionPointTypeDeviceCommandReply.UasDevice;
    }
    /// <summary>
    /// Adds each entry of the other reply to this reply's DataCollection; both collections must be
    /// non-null. Dictionary.Add throws ArgumentException on a key already present, so merging two
    /// replies that both carry DeviceName fails at that key, and the entries added before it stay
    /// in place. The other reply's CommandIdentifier, CommandState and UasDevice are not used.
    /// </summary>
    public void Merge(ConnectionPointTypeDeviceCommandReply anotherConnectionPointTypeDeviceCommandReply) {
      foreach (KeyValuePair<DataIdentifier, string> KeyValuePair in anotherConnectionPointTypeDeviceCommandReply.DataCollection) {
        DataCollection.Add(KeyValuePair.Key, KeyValuePair.Value);
      }
    }
    #endregion

    #region Accessors for fields
    /////////////////////////////////////////////////////////////////////////
    public Guid CommandIdentifier {
      get {
        return _commandIdentifier;
      }
      set {
        _commandIdentifier = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    public Guid UasDevice {
      get {
        return _uasDevice;
      }
      set {
        _uasDevice = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    public CommandExecutionState CommandState {
      get {
        return _commandState;
      }
      set {
        _commandState = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    public Dictionary<DataIdentifier, string> DataCollection {
      get {
        return _dataCollection;
      }
      set {
        _dataCollection = value;
      }
    }  
    #endregion
 
    #region Declaration of I/O identifiers
    /////////////////////////////////////////////////////////////////////////
    public enum CommandExecutionState { 
      Unsupported = 0,
      Refused = 1,
      Executed = 2,
      Inprogress = 3 
    };
    /////////////////////////////////////////////////////////////////////////
    public enum DataIdentifier { 
      DeviceName = 0,
      VoltageV1 = 1,
      VoltageV2 = 2,
      DeviceAddress = 3,
      DeviceSerialNumber = 4
    }; 
    #endregion
    /////////////////////////////////////////////////////////////////////////
  }
  /////////////////////////////////////////////////////////////////////////
  public class ConnectionPointTypeDeviceData : ConnectionPointTypeDeviceMessage {
    #region Fields definition
    /// <summary>
    /// Data record published by a device. DataType says whether it is a measure, an information or
    /// an alarm record, and DataCollection holds its fields as strings keyed by the nested
    /// DataIdentifier.
    /// </summary>
    private Guid _uasDevice;
    private DataTypeIdentifier _dataType;
    private Dictionary<DataIdentifier, string> _dataCollection;
    #endregion

    #region APIs definition
    public ConnectionPointTypeDeviceData() : base() {
    }
    /// <summary>
    /// Copies DataType and UasDevice, and copies the entries into a new dictionary. There is no
    /// null check here, unlike the device reply copy, so the source's DataCollection must be
    /// non-null or the Dictionary constructor throws ArgumentNullException.
    /// </summary>
    public ConnectionPointTypeDeviceData(ConnectionPointTypeDeviceData anotherConnectionPointTypeDeviceData) : base(anotherConnectionPointTypeDeviceData) {
      DataType = anotherConnectionPointTypeDeviceData.DataType;
      DataCollection = new Dictionary<DataIdentifier, string>(anotherConnectionPointTypeDeviceData.DataCollection);
      UasDevice = anotherConnectionPointTypeDeviceData.UasDevice;
    }
    /// <summary>
    /// Same rules as the device reply Merge: both collections must be non-null, and a key present
    /// in both, such as Value, makes Add throw ArgumentException after the earlier entries have
    /// already been added.
    /// </summary>
    public void Merge(ConnectionPointTypeDeviceData anotherConnectionPointTypeDeviceData) {
      foreach (KeyValuePair<DataIdentifier, string> KeyValuePair in anotherConnectionPointTypeDeviceData.DataCollection) {
        DataCollection.Add(KeyValuePair.Key, KeyValuePair.Value);
      }
    }
    #endregion

    #region Accessors for fields
    /////////////////////////////////////////////////////////////////////////
    public Guid UasDevice {
      get {
        return _uasDevice;
      }
      set {
        _uasDevice = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    public DataTypeIdentifier DataType {
      get {
        return _dataType;
      }
      set {
        _dataType = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    public Dictionary<DataIdentifier, string> DataCollection {
      get {
        return _dataCollection;
      }
      set {
        _dataCollection = value;
      }
    }  
    #endregion
 
    #region Declaration of I/O identifiers
    /////////////////////////////////////////////////////////////////////////
    public enum DataIdentifier {
      EnergyCounterInformationType = 0,
      EnergyType = 1,
      EnergyCounterMeasureType = 2,
      EnergyPhase = 3,
      EnergyTariff = 4,
      MeasureUnit = 5,
      MeasureState = 6,
      Value = 7,
      AlarmId = 8,
      AlarmState = 9,
      MeasureOriginatorId = 10
    };
    /////////////////////////////////////////////////////////////////////////
    public enum DataTypeIdentifier {
      EnergyCounterMeasure = 0,
      EnergyCounterInformation = 1,
      Alarms = 2
    }; 
    /////////////////////////////////////////////////////////////////////////
    public enum EnergyCounterErrorCodes {
      PhaseSequenceError = 0,
      MemoryError = 1,
      EepromError = 2,
      RamError = 3,
      CsError = 4,
      NoError = 5,
      Error = 6,
      SupplyFootItemTooMuchUnderVoltage = 7,
      FlameItemTooMuchDown = 8,
      TemperatureItemTooMuchHigh = 9
    }; 
    /////////////////////////////////////////////////////////////////////////
    public enum EnergyCounterInformationTypes {
      ActualTariff = 0,
      SerialNumber = 1,
      Model = 2,
      Type = 3,
      FirmwareRelease = 4,
      HardwareRelease = 5,
      CounterValueMode = 6,
      ErrorCode = 7,
      OutOfRange = 8,
      FabricationNumber = 9,
      MBusModuleFirmwareRelease = 10,
      MBusModuleHardwareRelease = 11,
      StatusPartialCounters = 12,
      OemCode = 13,
      S0Status = 14,
      FirmwareRelease2 = 15,
      WiringMode = 16
    }; 
    /////////////////////////////////////////////////////////////////////////
    public enum EnergyCounterMeasureTypes {
      Imported = 0,
      Exported = 1,
      InductiveImported = 2,
      InductiveExported = 3,
      CapacitiveImported = 4,
      CapacitiveExported = 5,
      Voltage = 6,
      NeutralCurrent = 7,
      Frequency = 8,
      PhaseOrder = 9,
      PowerFactor = 10,
      Power = 11,
      CT = 12,
      FSA = 13,
      PT = 14,
      Inductive = 15,
      Capacitive = 16,
      All = 17,
      Current = 18,
      IgnitionCharge = 19
    }; 
    /////////////////////////////////////////////////////////////////////////
    public enum EnergyCounterModels {
      Model46P = 0,
      Model46U = 1,
      Model46E = 2,   
      Model36P = 3,
      Model36U = 4,
      Model36E = 5,   
      Model48U = 6,
      Model48E = 7,   
      Model38U = 8,
      Model38E = 9,   
      Model18U = 10,
      Model18E = 11,   
      Model13U = 12,
      Model13E = 13
    }; 
    /////////////////////////////////////////////////////////////////////////
    public enum EnergyCounterTypes {
      NoMidWithReset = 0,
      NoMid = 1,
      MID = 2,
      NoMIDWiring = 3,
      NoMIDDispProfilesWiring = 4,
      MIDNoReactive = 5,
      NoMIDDispProfiles = 6,
      MIDDispProfilesWiring = 7, 
      MIDDispProfiles = 8, 
      MIDWiring = 9,
      MIDWiringNoReactive = 10,
      NoMIDWithResetWiring = 11
    }; 
    /////////////////////////////////////////////////////////////////////////
    public enum EnergyCounterValueModes {
      Primary = 0,
      Secondary = 1
    }; 
    /////////////////////////////////////////////////////////////////////////
    public enum EnergyCounterWiringModes {
      _3Ph_4Wr_3CT = 0,
      _3Ph_3Wr_2CT = 1,
      _1Ph = 2,
      _3Ph_3Wr_3CT = 3
    }; 
    /////////////////////////////////////////////////////////////////////////
    public enum EnergyPhaseTypes {
      ThreePhase = 0,
      Phase1 = 1,
      Phase2 = 2,
      Phase3 = 3,
      Neutral = 4,
      Line12 = 5, 
      Line23 = 6, 
      Line31 = 7, 
      All = 8,
      NotSpecified = 9
    };
    /////////////////////////////////////////////////////////////////////////
    public enum EnergyTariffTypes{
      Total = 0,
      Tariff1 = 1,
      Tariff2 = 2,
      Partial = 3,
      Balance = 4,
      All = 5,
      NotSpecified = 6
    };
    /////////////////////////////////////////////////////////////////////////
    public enum EnergyTypes {
      Active = 0,
      Reactive = 1,
      Apparent = 2,
      All = 3,
      Electric = 4,
      QualityControlAlarms = 5
    }; 
    /////////////////////////////////////////////////////////////////////////
    public enum FSAValueModes {
      one = 0,
      five = 1,
      eighty = 2
    };
    /////////////////////////////////////////////////////////////////////////
    public enum MeasureStateTypes { 
      Old = 0,
      Updated = 1
    };
    /////////////////////////////////////////////////////////////////////////
    public enum MeasureUnitTypes {
      Boolean = 0, 
      Number = 1, 
      String = 2, 
      FlagString = 3, 
      Wh = 4,
      VAh = 5,
      varh = 6, 
      mV = 7, 
      mA = 8, 
      mW = 9, 
      mVA = 10, 
      mvar = 11, 
      mHz = 12,
      A = 13,
      J = 14
    };
    #endregion
    /////////////////////////////////////////////////////////////////////////
  }
  /////////////////////////////////////////////////////////////////////////
public class ConnectionPointTypeString : ConnectionPointTypeBase {
    #region Fields definition
    /// <summary>
    /// Payload consisting only of a text buffer, which is null until assigned.
    /// </summary>
    private string _buffer;
    #endregion

    #region APIs definition
    public ConnectionPointTypeString() : base() {
    }
    /// <summary>
    /// Calls the parameterless base constructor rather than a base copy constructor, so only Buffer
    /// is carried over. Sharing the string reference is enough because strings are immutable.
    /// </summary>
    public ConnectionPointTypeString(ConnectionPointTypeString anotherConnectionPointTypeString)
      : base() {
      Buffer = anotherConnectionPointTypeString.Buffer;
    }
    #endregion

    #region Accessors for fields
    /////////////////////////////////////////////////////////////////////////
    public string Buffer {
      get {
        return _buffer;
      }
      set {
        _buffer = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    #endregion
    /////////////////////////////////////////////////////////////////////////
  }
  /////////////////////////////////////////////////////////////////////////
  public class ConnectionPointTypeDeviceCommand : ConnectionPointTypeDeviceMessage {
    #region Fields definition
    /// <summary>
    /// Command sent to a device. An unset CommandType reads as InitializeDevice (0), and the Guids
    /// are Guid.Empty until assigned.
    /// </summary>
    private CommandTypeIdentifier _commandType;
    private Dictionary<CommandParameterIdentifier, string> _commandParameterCollection;
    private Guid _commandIdentifier;
    private Guid _uasDevice;
    #endregion

    #region APIs definition
    public ConnectionPointTypeDeviceCommand() : base() {
    }
    /// <summary>
    /// Clones the parameter dictionary into a new one, so the copy's parameters are independent of
    /// the source's, the opposite of the module command copy. There is no null check, so the
    /// source's CommandParameterCollection must be non-null.
    /// </summary>
    public ConnectionPointTypeDeviceCommand(ConnectionPointTypeDeviceCommand anotherConnectionPointTypeDeviceCommand) : base(anotherConnectionPointTypeDeviceCommand) {
      CommandIdentifier = anotherConnectionPointTypeDeviceCommand.CommandIdentifier;
      CommandType = anotherConnectionPointTypeDeviceCommand.CommandType;
      CommandParameterCollection = new Dictionary<CommandParameterIdentifier, string>(anotherConnectionPointTypeDeviceCommand.CommandParameterCollection);
      UasDevice = anotherConnectionPointTypeDeviceCommand.UasDevice;
    }
    #endregion

    #region Accessors for fields
    /////////////////////////////////////////////////////////////////////////
    public CommandTypeIdentifier CommandType {
      get {
        return _commandType;
      }
      set {
        _commandType = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    public Dictionary<CommandParameterIdentifier, string> CommandParameterCollection {
      get {
        return _commandParameterCollection;
      }
      set {
        _commandParameterCollection = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    public Guid CommandIdentifier {
      get {
        return _commandIdentifier;
      }
      set {
        _commandIdentifier = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    public Guid UasDevice {
      get {
        return _uasDevice;
      }
      set {
        _uasDevice = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    #endregion

    #region Declaration of I/O identifiers
    /////////////////////////////////////////////////////////////////////////
    public enum CommandAddressingModes { 
      DevicePhysicalAddress = 0,
      DeviceLogicalAddress = 1
    };
    /////////////////////////////////////////////////////////////////////////
    public enum CommandParameterIdentifier { 
      CommandAddressingMode = 0,
      DevicePhysicalAddress = 1,
      DeviceLogicalAddress = 2,
      DeviceBaudRate = 3,
      EnergyType = 4,
      EnergyCounter = 5,
      EnergyTariff = 6,
      DeviceRequiredPublishInformation = 7,
      DeviceAddressingMode = 8
    };
    /////////////////////////////////////////////////////////////////////////
    public enum CommandTypeIdentifier {
      InitializeDevice = 0,
      EnquiryDeviceMeasure = 1,
      SetDevicePhysicalAddress = 2,
      SetDeviceLogicalAddress = 3,
      SetDeviceBaudRate = 4,
      ResetDeviceEnergyCounter = 5,
      ResetDevicePartialEnergyCounters = 6,
      StartDevicePartialEnergyCounters = 7,
      StopDevicePartialEnergyCounters = 8,
      SetDevicePublishedInformation = 9 
    };
    /////////////////////////////////////////////////////////////////////////
    public enum EnergyCounterTypes {
      Imported = 0,
      Exported = 1,
      InductiveImported = 2,
      InductiveExported = 3,
      CapacitiveImported = 4,
      CapacitiveExported = 5,
      All = 6
    };
    /////////////////////////////////////////////////////////////////////////
  public enum EnergyTariffTypes {
      Total = 0,
      Tariff1 = 1,
      Tariff2 = 2,
      All = 3
    };
    /////////////////////////////////////////////////////////////////////////
    public enum EnergyTypes {
      Active = 0,
      Reactive = 1,
      Apparent = 2,
      All = 3
    };
    #endregion
    /////////////////////////////////////////////////////////////////////////
  }
  /////////////////////////////////////////////////////////////////////////
  public class ConnectionPointTypeModuleCommandReply : ConnectionPointTypeModuleMessage {
    #region Fields definition
    /// <summary>
    /// Reply from a module to a command. An unset CommandState is Refused (0), and DataCollection
    /// is null until assigned.
    /// </summary>
    private Guid _commandIdentifier;
    private CommandExecutionState _commandState;
    private Dictionary<DataIdentifier, string> _dataCollection;
    #endregion

    #region APIs definition
    public ConnectionPointTypeModuleCommandReply() : base() {
    }
    /// <summary>
    /// DataCollection is assigned by reference, so the copy and the original share one dictionary.
    /// Merge on the copy therefore also adds the entries to the original reply.
    /// </summary>
    public ConnectionPointTypeModuleCommandReply(ConnectionPointTypeModuleCommandReply anotherConnectionPointTypeModuleCommandReply) : base(anotherConnectionPointTypeModuleCommandReply) {
      CommandIdentifier = anotherConnectionPointTypeModuleCommandReply.CommandIdentifier;
      CommandState = anotherConnectionPointTypeModuleCommandReply.CommandState;
      DataCollection = anotherConnectionPointTypeModuleCommandReply.DataCollection;
    }
    /// <summary>
    /// The only key is ModuleName, so merging two replies that both hold a ModuleName always throws
    /// ArgumentException from Dictionary.Add. Both collections must be non-null.
    /// </summary>
    public void Merge(ConnectionPointTypeModuleCommandReply anotherConnectionPointTypeModuleCommandReply) {
      foreach (KeyValuePair<DataIdentifier, string> KeyValuePair in anotherConnectionPointTypeModuleCommandReply.DataCollection) {
        DataCollection.Add(KeyValuePair.Key, KeyValuePair.Value);
      }
    }
    #endregion

    #region Accessors for fields
    /////////////////////////////////////////////////////////////////////////
    public Guid CommandIdentifier {
      get {
        return _commandIdentifier;
      }
      set {
        _commandIdentifier = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    public CommandExecutionState CommandState {
      get {
        return _commandState;
      }
      set {
        _commandState = value;
      }
    }
    /////////////////////////////////////////////////////////////////////////
    public Dictionary<DataIdentifier, string> DataCollection {
      get {
        return _dataCollection;
      }
      set {
        _dataCollection = value;
      }
    }  
    #endregion
 
    #region Declaration of I/O identifiers
    /////////////////////////////////////////////////////////////////////////
    public enum CommandExecutionState { 
      Refused = 0,
      Executed = 1,
      Inprogress = 2 
    };
    /////////////////////////////////////////////////////////////////////////
    public enum DataIdentifier { 
      ModuleName = 0 
    }; 
    #endregion
    /////////////////////////////////////////////////////////////////////////
  }
  /////////////////////////////////////////////////////////////////////////
}
