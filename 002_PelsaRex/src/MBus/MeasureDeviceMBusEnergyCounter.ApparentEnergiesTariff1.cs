/*
 * Builds the device data messages for four tariff-1 energy records of an M-Bus variable data
 * block: exported inductive, imported capacitive and exported capacitive apparent energy, and
 * imported inductive reactive energy. Each method fills a fresh ConnectionPointTypeDeviceData with
 * sender, time stamp, message type, device and data type, then adds text entries for measure
 * state, energy type, measure type, phase, tariff, unit and value, and returns it. The four
 * methods differ only in energy type, measure type and unit. The phase always comes from the low
 * nibble of Vife[2] and the value from the first six bytes of Data. Nothing is shared between
 * calls except the module's Uas, which every message reads.
 */
using System;
using System.Collections.Generic;

using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.UtilityLibrary;


namespace NorveTia.PelsaRex.MBus
{
  public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
  {
    /// <summary>
    /// Turns one data block into a message for exported inductive apparent energy, tariff 1. The
    /// caller says whether the frame holds an updated measure, and the block supplies the phase and
    /// the reading. A phase nibble above 3 throws, so no message comes back for such a block.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedInductiveApparentEnergy_Tariff1(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData outMessage = new ConnectionPointTypeDeviceData();
      // DedaloWcfProxyClient copies messages like this one and sets the copy's Sender to null
      // before notifying its clients.
      outMessage.Sender = this;
      // Local clock time when the message is built, not a time read from the frame.
      outMessage.TimeStamp = DateTime.Now;
      outMessage.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
      outMessage.UasDevice = this.Uas;
      outMessage.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
      // A new dictionary for each message, so each identifier below is added exactly once and
      // Dictionary.Add never meets a duplicate key.
      outMessage.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
      // True marks the reading Updated and false marks it Old; like every value in the collection,
      // the state is stored as the enum member's name in text.
      if (isFrameMadeOfUpdatedMeasure == true)
        outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      else
        outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Apparent.ToString());
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveExported.ToString());
      // Only the low nibble of the third VIFE selects the phase, and the high nibble is ignored.
      // For example, Vife[2] = 0x12 gives 0x02 and Phase2, and 0x30 gives 0x00 and ThreePhase.
      switch (data.Vife[2] & 0x0F)
      {
        case (byte)0x00:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase.ToString());
          break;
        case (byte)0x01:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1.ToString());
          break;
        case (byte)0x02:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2.ToString());
          break;
        case (byte)0x03:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3.ToString());
          break;
        // Nibbles 4 to 15 name no phase.
        default:
          // Throwing here leaves before the tariff, unit and value are added, so no half-filled
          // message is returned.
          throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
      }
      // The tariff is fixed by the method, not read from the block.
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff1.ToString());
      // The value below is passed on unscaled, so this entry names only the unit, with no
      // multiplier.
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh.ToString());
      // Only the first six bytes of Data, starting at offset 0, become the value text; any later
      // bytes are not part of the reading.
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
      // The message now holds seven entries: state, energy type, measure type, phase, tariff, unit
      // and value.
      return outMessage;
    }



    /// <summary>
    /// Same steps and failures as the exported inductive builder above; only the measure type
    /// changes, to imported capacitive apparent energy in VAh for tariff 1.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedCapacitiveApparentEnergy_Tariff1(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData outMessage = new ConnectionPointTypeDeviceData();
      outMessage.Sender = this;
      outMessage.TimeStamp = DateTime.Now;
      outMessage.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
      outMessage.UasDevice = this.Uas;
      outMessage.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
      outMessage.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
      if (isFrameMadeOfUpdatedMeasure == true)
        outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      else
        outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Apparent.ToString());
      // This entry is the only one that sets the method apart from its apparent-energy neighbours.
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveImported.ToString());
      // Same phase rule: low nibble 0 is three-phase, 1 to 3 are single phases, and anything else
      // throws. For example, 0x21 gives Phase1.
      switch (data.Vife[2] & 0x0F)
      {
        case (byte)0x00:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase.ToString());
          break;
        case (byte)0x01:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1.ToString());
          break;
        case (byte)0x02:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2.ToString());
          break;
        case (byte)0x03:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3.ToString());
          break;
        default:
          throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
      }
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff1.ToString());
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh.ToString());
      // As in the other builders, the value is the first six bytes of Data in hex text.
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
      return outMessage;
    }



    /// <summary>
    /// Exported capacitive apparent energy for tariff 1, built with the same steps as the two
    /// builders above, including the throw on an unknown phase nibble.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedCapacitiveApparentEnergy_Tariff1(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData outMessage = new ConnectionPointTypeDeviceData();
      outMessage.Sender = this;
      outMessage.TimeStamp = DateTime.Now;
      outMessage.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
      outMessage.UasDevice = this.Uas;
      outMessage.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
      outMessage.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
      if (isFrameMadeOfUpdatedMeasure == true)
        outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      else
        outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Apparent.ToString());
      // Capacitive and exported: the one entry that differs from the imported capacitive builder.
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.CapacitiveExported.ToString());
      // Phase from the low nibble of Vife[2]; for example, 0x03 gives Phase3.
      switch (data.Vife[2] & 0x0F)
      {
        case (byte)0x00:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase.ToString());
          break;
        case (byte)0x01:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1.ToString());
          break;
        case (byte)0x02:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2.ToString());
          break;
        case (byte)0x03:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3.ToString());
          break;
        default:
          throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
      }
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff1.ToString());
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.VAh.ToString());
      // Six bytes from offset 0, as in every builder here.
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
      return outMessage;
    }



    /// <summary>
    /// Differs from the three apparent-energy builders in two entries: the energy type is Reactive
    /// and the unit is varh. The measure type is imported inductive, for tariff 1.
    /// </summary>
    private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedInductiveReactiveEnergy_Tariff1(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
    {
      ConnectionPointTypeDeviceData outMessage = new ConnectionPointTypeDeviceData();
      outMessage.Sender = this;
      outMessage.TimeStamp = DateTime.Now;
      outMessage.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
      outMessage.UasDevice = this.Uas;
      outMessage.DataType = ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure;
      outMessage.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
      if (isFrameMadeOfUpdatedMeasure == true)
        outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString());
      else
        outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
      // Reactive here, where the three methods above use Apparent.
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, ConnectionPointTypeDeviceData.EnergyTypes.Reactive.ToString());
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.InductiveImported.ToString());
      // The phase rule is unchanged; for example, Vife[2] = 0x10 gives 0x00 and ThreePhase.
      switch (data.Vife[2] & 0x0F)
      {
        case (byte)0x00:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase.ToString());
          break;
        case (byte)0x01:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1.ToString());
          break;
        case (byte)0x02:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2.ToString());
          break;
        case (byte)0x03:
          outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3.ToString());
          break;
        default:
          // As above, an unknown phase nibble stops the build before tariff, unit and value are
          // added.
          throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
      }
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.Tariff1.ToString());
      // varh rather than VAh, matching the Reactive energy type set above.
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.varh.ToString());
      // The reading is taken from the same six bytes as for apparent energy; only the unit entry
      // tells the two apart.
      outMessage.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, 6));
      return outMessage;
    }
  }
}
