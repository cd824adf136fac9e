/*
 * Turns one M-Bus variable-data response from an energy counter into host messages, one message
 * per recognised data record. The handler parses the raw frame, then tests every data block
 * against fixed byte patterns on its data size, DIF, DIFE, VIF and VIFE bytes. Each hit calls a
 * builder that returns a ConnectionPointTypeDeviceData, which is sent on _outputForHost at once.
 * The builders at the end share NewDeviceData for the common header, and NewDeviceMeasure for
 * records tagged with a phase. The frame's status byte is read once and stamped on every record as
 * Updated or Old, and frame.FrameMultiframed is written as a side effect for the caller to read.
 */
using System;
using System.Collections.Generic;

using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.UtilityLibrary;

namespace NorveTia.PelsaRex.MBus
{
    public partial class MeasureDeviceMBusEnergyCounter : MeasureDeviceMBusEnergyCounterBase
    {
        /// <summary>
        /// Entry point for a variable-data-with-header frame. Control runs parse, then the two null
        /// guards, then one pass over the data blocks in frame order. The host therefore gets
        /// records in block order, and for a single block in the order of the if statements below.
        /// The method returns nothing: its results are the messages sent and the FrameMultiframed
        /// flag left on the frame passed in.
        /// </summary>
        private void HandlerFieldToHostControlInformationVariableDataWithHeader(MBusFrame frame)
        {
            // Parse returns null when the frame cannot be read as this application layout. In that
            // case the method leaves at once: no record is sent and FrameMultiframed keeps
            // whatever value it had before the call.
            MBusApplicationFrameUserVariableDataWithHeader applicationFrame = MBusApplicationFrameUserVariableDataWithHeader.Parse(frame);

            if (applicationFrame == null)
                return;

            // Worked mapping: a status byte of 0x00 gives true, which the builders record as
            // MeasureState Updated. Any other value, such as 0x04, gives false and the records say
            // Old. The flag is computed once and passed unchanged to every builder for every block
            // in this frame.
            bool status = (applicationFrame.Status == 0) ? true : false;

            // A null block list also returns without touching FrameMultiframed. An empty list
            // passes this guard, but the loop then runs zero times, so the flag is left untouched
            // in that case too.
            if (applicationFrame.DataBlocks == null)
                return;

            // The pattern tests below are separate if statements, not an else-if chain, so every
            // block is checked against all of them. A block that met two patterns would send two
            // records. Each test puts its SizeDife or SizeVife check before any indexed Dife or
            // Vife read, and && stops at the first false term, so an index is only read once the
            // declared count covers it. New patterns must keep that order.
            foreach (MBusApplicationFrameUserVariableDataWithHeaderDataBlock dataBlock in applicationFrame.DataBlocks)
            {
                // The flag is reset for every block, so after the loop it shows only the last
                // block. For example, blocks [kWh, DIF 1F] leave it true, while [DIF 1F, kWh]
                // leave it false. The marker test reads only Dif and Vif and indexes no array, so
                // it is safe on a block with no extension bytes.
                frame.FrameMultiframed = false;

                // DIF 1FH: more data follows in the next telegram
                if (dataBlock.SizeData == 0 && dataBlock.Dif == 0x1F && dataBlock.SizeDife == 0x00 && dataBlock.Vif == 0x00 && dataBlock.SizeVife == 0x00)
                    frame.FrameMultiframed = true;
                #region 1.3.1.1	THREE PHASE GROUP

                // kWh
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x01 && dataBlock.Dife[0] == 0x00 && dataBlock.SizeVife == 0x04 && dataBlock.Vife[0] == 0xFF && dataBlock.Vife[1] == 0x80 && dataBlock.Vife[2] == 0xFF && (dataBlock.Vife[3] & 0xF0) == 0x00)
                {
                    // The three-phase kWh total is matched by six data bytes, one DIFE of 0x00,
                    // and four VIFEs FF 80 FF x. Only the high nibble of the fourth VIFE is
                    // checked (it must be 0), so its low nibble passes through to the handler
                    // unchecked here. A block with Vife[3] = 0x02 still matches.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Active Energy - Total
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedActiveEnergyTotal = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedActiveEnergy_Total(status, dataBlock);
                        // Send sits inside the try as well. An ArgumentOutOfRangeException from
                        // either the handler or Send is swallowed, and the loop moves on with no
                        // record for this pattern. Any other exception type escapes the loop and
                        // the method, and the remaining blocks of the frame are not processed.
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedActiveEnergyTotal, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                // The exported kWh total differs from the imported one only in the second VIFE,
                // 0x81 instead of 0x80. Both tests run on every block, but one byte cannot hold
                // both values, so at most one of the pair fires.
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x01 && dataBlock.Dife[0] == 0x00 && dataBlock.SizeVife == 0x04 && dataBlock.Vife[0] == 0xFF && dataBlock.Vife[1] == 0x81 && dataBlock.Vife[2] == 0xFF && (dataBlock.Vife[3] & 0xF0) == 0x00)
                {
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Active Energy - Total
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedActiveEnergyTotal = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedActiveEnergy_Total(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedActiveEnergyTotal, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // kVArh
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x10)
                {
                    // The apparent-energy totals use two DIFE bytes, 0x80 then 0x40, and three
                    // VIFEs 91 FF x. The high nibble of the third VIFE selects the variant: 0x10
                    // for this imported inductive case, then 0x20, 0x30 and 0x40 for the three
                    // that follow. Its low nibble is not checked.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Inductive Apparent Energy - Total
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedInductiveApparentEnergyTotal = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedInductiveApparentEnergy_Total(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedInductiveApparentEnergyTotal, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                // A trace: with Vife[2] = 0x23, masking with 0xF0 gives 0x20, so this exported
                // inductive test matches and the other three apparent tests fail. The low 3 is not
                // examined here.
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x20)
                {
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Inductive Apparent Energy - Total
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedInductiveApparentEnergyTotal = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedInductiveApparentEnergy_Total(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedInductiveApparentEnergyTotal, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // The capacitive apparent pair uses nibble 0x30 for imported and 0x40 (next test)
                // for exported. Values 0x00 and 0x50 to 0xF0 match none of the four, and such a
                // block is dropped without any record.
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x30)
                {
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Capacitive Apparent Energy - Total
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedCapacitiveApparentEnergyTotal = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedCapacitiveApparentEnergy_Total(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedCapacitiveApparentEnergyTotal, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                // This is the last of the four apparent totals. All four share every byte except
                // the high nibble of Vife[2], so changing one DIFE or VIFE value means changing it
                // in all four tests.
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x40)
                {
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Capacitive Apparent Energy - Total
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedCapacitiveApparentEnergyTotal = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedCapacitiveApparentEnergy_Total(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedCapacitiveApparentEnergyTotal, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // kVARh
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x10)
                {
                    // The reactive-energy totals are told apart from the apparent ones by two
                    // bytes together: the second DIFE is 0x00 instead of 0x40, and the first VIFE
                    // is 0x93 instead of 0x91. The high nibble of Vife[2] then picks the variant
                    // with the same 0x10 to 0x40 scheme as the apparent group.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Inductive Reactive Energy - Total
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedInductiveReactiveEnergyTotal = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedInductiveReactiveEnergy_Total(status, dataBlock);
                        // As in every branch, the record is sent as soon as it is built, so a
                        // later failure in another pattern for the same block does not withdraw
                        // this one.
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedInductiveReactiveEnergyTotal, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x20)
                {
                    // Exported inductive reactive energy: nibble 0x20 under DIFE 80 00 and first
                    // VIFE 0x93.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Inductive Reactive Energy - Total
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedInductiveReactiveEnergyTotal = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedInductiveReactiveEnergy_Total(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedInductiveReactiveEnergyTotal, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x30)
                {
                    // Imported capacitive reactive energy: nibble 0x30 under the same DIFE and
                    // VIFE prefix as the two before it.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Capacitive Reactive Energy - Total
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedCapacitiveReactiveEnergyTotal = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedCapacitiveReactiveEnergy_Total(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedCapacitiveReactiveEnergyTotal, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x40)
                {
                    // Exported capacitive reactive energy: nibble 0x40. This closes the total
                    // group; the tariff groups below repeat all twelve patterns with only the
                    // first DIFE byte changed.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Capacitive Reactive Energy - Total
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedCapacitiveReactiveEnergyTotal = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedCapacitiveReactiveEnergy_Total(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedCapacitiveReactiveEnergyTotal, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                #endregion TESTED
                #region 1.3.1.2	THREE PHASE GROUP - TARIFF 1

                // kWh
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x01 && dataBlock.Dife[0] == 0x10 && dataBlock.SizeVife == 0x04 && dataBlock.Vife[0] == 0xFF && dataBlock.Vife[1] == 0x80 && dataBlock.Vife[2] == 0xFF && (dataBlock.Vife[3] & 0xF0) == 0x00)
                {
                    // Tariff 1 active energy repeats the total pattern with the single DIFE set to
                    // 0x10 instead of 0x00, and every other byte the same. Tariff 2 below uses
                    // 0x20. So the high nibble of Dife[0] is what separates total, tariff 1 and
                    // tariff 2 for kWh.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Active Energy - Tariff 1
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedActiveEnergyTariff1 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedActiveEnergy_Tariff1(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedActiveEnergyTariff1, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                // Exported active energy for tariff 1: DIFE 0x10 with second VIFE 0x81.
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x01 && dataBlock.Dife[0] == 0x10 && dataBlock.SizeVife == 0x04 && dataBlock.Vife[0] == 0xFF && dataBlock.Vife[1] == 0x81 && dataBlock.Vife[2] == 0xFF && (dataBlock.Vife[3] & 0xF0) == 0x00)
                {
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Active Energy - Tariff 1
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedActiveEnergyTariff1 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedActiveEnergy_Tariff1(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedActiveEnergyTariff1, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // kVArh
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x90 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x10)
                {
                    // Tariff 1 apparent energy moves the first DIFE from 0x80 to 0x90. The second
                    // DIFE (0x40 apparent, 0x00 reactive) and the VIFE nibble scheme stay as in
                    // the total group. Example: DIFE 90 40 with VIFE 91 FF 1x lands here.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Inductive Apparent Energy - Tariff 1
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedInductiveApparentEnergyTariff1 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedInductiveApparentEnergy_Tariff1(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedInductiveApparentEnergyTariff1, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x90 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x20)
                {
                    // Exported inductive apparent energy for tariff 1: nibble 0x20 under DIFE 90
                    // 40.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Inductive Apparent Energy - Tariff 1
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedInductiveApparentEnergyTariff1 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedInductiveApparentEnergy_Tariff1(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedInductiveApparentEnergyTariff1, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x90 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x30)
                {
                    // Imported capacitive apparent energy for tariff 1: nibble 0x30.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Capacitive Apparent Energy - Tariff 1
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedCapacitiveApparentEnergyTariff1 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedCapacitiveApparentEnergy_Tariff1(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedCapacitiveApparentEnergyTariff1, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x90 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x40)
                {
                    // Exported capacitive apparent energy for tariff 1: nibble 0x40.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Capacitive Apparent Energy - Tariff 1
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedCapacitiveApparentEnergyTariff1 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedCapacitiveApparentEnergy_Tariff1(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedCapacitiveApparentEnergyTariff1, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // kVARh
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x90 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x10)
                {
                    // Tariff 1 reactive energy: first DIFE 0x90, second DIFE 0x00, first VIFE
                    // 0x93. Only the tariff byte differs from the matching total pattern.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Inductive Reactive Energy - Tariff 1
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedInductiveReactiveEnergyTariff1 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedInductiveReactiveEnergy_Tariff1(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedInductiveReactiveEnergyTariff1, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x90 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x20)
                {
                    // Exported inductive reactive energy for tariff 1: nibble 0x20.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Inductive Reactive Energy - Tariff 1
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedInductiveReactiveEnergyTariff1 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedInductiveReactiveEnergy_Tariff1(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedInductiveReactiveEnergyTariff1, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x90 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x30)
                {
                    // Imported capacitive reactive energy for tariff 1: nibble 0x30.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Capacitive Reactive Energy - Tariff 1
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedCapacitiveReactiveEnergyTariff1 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedCapacitiveReactiveEnergy_Tariff1(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedCapacitiveReactiveEnergyTariff1, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x90 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x40)
                {
                    // Exported capacitive reactive energy for tariff 1: nibble 0x40.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Capacitive Reactive Energy - Tariff 1
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedCapacitiveReactiveEnergyTariff1 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedCapacitiveReactiveEnergy_Tariff1(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedCapacitiveReactiveEnergyTariff1, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                #endregion TESTED
                #region 1.3.1.3	THREE PHASE GROUP - TARIFF 2

                // kWh
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x01 && dataBlock.Dife[0] == 0x20 && dataBlock.SizeVife == 0x04 && dataBlock.Vife[0] == 0xFF && dataBlock.Vife[1] == 0x80 && dataBlock.Vife[2] == 0xFF && (dataBlock.Vife[3] & 0xF0) == 0x00)
                {
                    // Tariff 2 active energy: single DIFE 0x20. The sequence 0x00, 0x10, 0x20 here
                    // matches 0x80, 0x90, 0xA0 in the two-DIFE groups: in both cases the tariff is
                    // carried in the high nibble of the first DIFE.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Active Energy - Tariff 2
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedActiveEnergyTariff2 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedActiveEnergy_Tariff2(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedActiveEnergyTariff2, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x01 && dataBlock.Dife[0] == 0x20 && dataBlock.SizeVife == 0x04 && dataBlock.Vife[0] == 0xFF && dataBlock.Vife[1] == 0x81 && dataBlock.Vife[2] == 0xFF && (dataBlock.Vife[3] & 0xF0) == 0x00)
                {
                    // Exported active energy for tariff 2: DIFE 0x20 with second VIFE 0x81.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Active Energy - Tariff 2
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedActiveEnergyTariff2 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedActiveEnergy_Tariff2(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedActiveEnergyTariff2, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // kVArh
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0xA0 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x10)
                {
                    // Tariff 2 apparent energy: first DIFE 0xA0, second 0x40. A block with DIFE A0
                    // 40 and VIFE 91 FF 3x would be routed to the imported capacitive handler
                    // below.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Inductive Apparent Energy - Tariff 2
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedInductiveApparentEnergyTariff2 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedInductiveApparentEnergy_Tariff2(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedInductiveApparentEnergyTariff2, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0xA0 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x20)
                {
                    // Exported inductive apparent energy for tariff 2: nibble 0x20.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Inductive Apparent Energy - Tariff 2
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedInductiveApparentEnergyTariff2 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedInductiveApparentEnergy_Tariff2(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedInductiveApparentEnergyTariff2, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0xA0 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x30)
                {
                    // Imported capacitive apparent energy for tariff 2: nibble 0x30.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Capacitive Apparent Energy - Tariff 2
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedCapacitiveApparentEnergyTariff2 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedCapacitiveApparentEnergy_Tariff2(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedCapacitiveApparentEnergyTariff2, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0xA0 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x40)
                {
                    // Exported capacitive apparent energy for tariff 2: nibble 0x40.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Capacitive Apparent Energy - Tariff 2
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedCapacitiveApparentEnergyTariff2 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedCapacitiveApparentEnergy_Tariff2(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedCapacitiveApparentEnergyTariff2, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // kVARh
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0xA0 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x10)
                {
                    // Tariff 2 reactive energy: DIFE A0 00 with first VIFE 0x93.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Inductive Reactive Energy - Tariff 2
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedInductiveReactiveEnergyTariff2 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedInductiveReactiveEnergy_Tariff2(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedInductiveReactiveEnergyTariff2, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0xA0 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x20)
                {
                    // Exported inductive reactive energy for tariff 2: nibble 0x20.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Inductive Reactive Energy - Tariff 2
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedInductiveReactiveEnergyTariff2 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedInductiveReactiveEnergy_Tariff2(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedInductiveReactiveEnergyTariff2, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0xA0 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x30)
                {
                    // Imported capacitive reactive energy for tariff 2: nibble 0x30.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Imported Capacitive Reactive Energy - Tariff 2
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ImportedCapacitiveReactiveEnergyTariff2 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ImportedCapacitiveReactiveEnergy_Tariff2(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ImportedCapacitiveReactiveEnergyTariff2, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0xA0 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x40)
                {
                    // Exported capacitive reactive energy for tariff 2: nibble 0x40.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Exported Capacitive Reactive Energy - Tariff 2
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ExportedCapacitiveReactiveEnergyTariff2 = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ExportedCapacitiveReactiveEnergy_Tariff2(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ExportedCapacitiveReactiveEnergyTariff2, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                #endregion TESTED
                #region 1.3.2.1	SINGLE PHASE GROUP



                // VOLTAGE
                if (dataBlock.SizeData == 0x03 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0xC6 && dataBlock.Vife[1] == 0xFF && ((dataBlock.Vife[2] & 0xF0) == 0x00 && (dataBlock.Vife[2] & 0x0F) >= 0x00 && (dataBlock.Vife[2] & 0x0F) <= 0x03))
                {
                    // Voltage records carry no DIFE and three data bytes. The third VIFE must have
                    // a zero high nibble, and its low nibble must be between 0 and 3 for this
                    // per-phase or three-phase case. Example: VIFE C6 FF 02 matches here, while C6
                    // FF 06 goes to the line-to-line test below.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Voltage
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3Voltage = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_Voltage(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3Voltage, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x03 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0xC6 && dataBlock.Vife[1] == 0xFF && ((dataBlock.Vife[2] & 0xF0) == 0x00 && (dataBlock.Vife[2] & 0x0F) >= 0x05 && (dataBlock.Vife[2] & 0x0F) <= 0x07))
                {
                    // Line-to-line voltage takes low nibbles 5 to 7 of the same VIFE layout. A low
                    // nibble of 4, or of 8 or more, fits neither voltage test, so that block
                    // produces no voltage record and no error.
                    try
                    {
                        // Line12 Line23 Line31 Voltage
                        ConnectionPointTypeDeviceData data_Line12Line23Line31Voltage = OnApplicationData_Line12_Line23_Line31_Voltage(status, dataBlock);
                        _outputForHost.Send(data_Line12Line23Line31Voltage, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }


                // CURRENT
                if ((dataBlock.SizeData == 0x04 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0xD9 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x00))
                {
                    // Current records have four data bytes and VIFEs D9 FF x, with x's high nibble
                    // zero. The low nibble is left free, so it can range over all sixteen values
                    // as far as this test is concerned.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Neutral Current
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3NeutralCurrent = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_NeutralCurrent(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3NeutralCurrent, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x02 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x94 && dataBlock.Vife[1] == 0xFF && dataBlock.Vife[2] == 0x50)
                {
                    // Frequency needs an exact third VIFE of 0x50, with two data bytes. Unlike
                    // most measures here, no nibble is left free in this test.
                    try
                    {
                        // Frequency
                        ConnectionPointTypeDeviceData data_Frequency = OnApplicationData_Frequency(status, dataBlock);
                        _outputForHost.Send(data_Frequency, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // PHASEORDER
                // VIF MFB 51H
                if (dataBlock.SizeData == 0x01 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x51)
                {
                    // The phase-order record is keyed on a single VIFE, with no DIFE and one data
                    // byte. Its builder below fixes the phase to three-phase whatever the block
                    // holds.
                    try
                    {
                        // Phaseorder
                        ConnectionPointTypeDeviceData data_Phaseorder = OnApplicationData_Phaseorder(status, dataBlock);
                        _outputForHost.Send(data_Phaseorder, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x02 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x84 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x00)
                {
                    // Power factor: two data bytes and VIFEs 84 FF x. The builder takes the phase
                    // from x's low nibble, which this test does not bound. A value above 3
                    // therefore passes the match but makes the builder throw, and the catch below
                    // then skips the record.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Power Factor
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3PowerFactor = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_PowerFactor(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3PowerFactor, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x02 && dataBlock.Vife[0] == 0xFF && (dataBlock.Vife[1] & 0xF0) == 0x00)
                {
                    // Active power has no DIFE and only two VIFEs, FF then x. That is why its
                    // builder reads the phase from Vife[1], not Vife[2] as the other power
                    // builders do. Six data bytes are required.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Active Power
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ActivePower = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ActivePower(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ActivePower, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x90 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x00)
                {
                    // Apparent power uses DIFE 80 40 like apparent energy, but its first VIFE is
                    // 0x90 instead of 0x91, and only three VIFEs. The phase nibble comes from
                    // Vife[2].
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Apparent Power
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ApparentPower = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ApparentPower(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ApparentPower, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0x92 && dataBlock.Vife[1] == 0xFF && (dataBlock.Vife[2] & 0xF0) == 0x00)
                {
                    // Reactive power pairs DIFE 80 00 with first VIFE 0x92, one below the 0x93
                    // used for reactive energy.
                    try
                    {
                        // Three Phase Phase1 Phase2 Phase3 Reactive Power
                        ConnectionPointTypeDeviceData data_ThreePhasePhase1Phase2Phase3ReactivePower = OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ReactivePower(status, dataBlock);
                        _outputForHost.Send(data_ThreePhasePhase1Phase2Phase3ReactivePower, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x06 && dataBlock.Vife[0] == 0xFF && (dataBlock.Vife[1] & 0xF0) == 0x80 && dataBlock.Vife[2] == 0xFF && dataBlock.Vife[3] == 0x82 && dataBlock.Vife[4] == 0xFF && dataBlock.Vife[5] == 0x00)
                {
                    try
                    {
                        // The partial active energy record needs no DIFE and six VIFEs: FF, 8x,
                        // FF, 82, FF, 00. In the second VIFE only the high nibble 0x80 is checked,
                        // so 0x80 to 0x8F all match. No existing comment names this record.
                        ConnectionPointTypeDeviceData data_ThreePhaseImportedandExportedActiveEnergyPartial = OnApplicationData_ThreePhase_ImportedandExportedActiveEnergyPartial(status, dataBlock);
                        _outputForHost.Send(data_ThreePhaseImportedandExportedActiveEnergyPartial, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x05 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && dataBlock.Vife[2] == 0x82 && dataBlock.Vife[3] == 0xFF && (dataBlock.Vife[4] & 0x0F) == 0x00 && (dataBlock.Vife[4] & 0xF0) >> 4 >= 0x01 && (dataBlock.Vife[4] & 0xF0) >> 4 <= 0x02)
                {
                    try
                    {
                        // Partial apparent energy reads the fifth VIFE as two nibbles: the low
                        // nibble must be 0, and the high nibble after shifting right by four picks
                        // inductive (1 or 2, here) or capacitive (3 or 4, next test). Example:
                        // 0x20 gives (0x20 & 0xF0) >> 4 = 2, so it matches here, while 0x30 gives
                        // 3 and goes to the capacitive branch.
                        ConnectionPointTypeDeviceData data_ThreePhaseImportedandExportedInductiveApparentEnergyPartial = OnApplicationData_ThreePhase_ImportedandExportedInductiveApparentEnergyPartial(status, dataBlock);
                        _outputForHost.Send(data_ThreePhaseImportedandExportedInductiveApparentEnergyPartial, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x05 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && dataBlock.Vife[2] == 0x82 && dataBlock.Vife[3] == 0xFF && (dataBlock.Vife[4] & 0x0F) == 0x00 && (dataBlock.Vife[4] & 0xF0) >> 4 >= 0x03 && (dataBlock.Vife[4] & 0xF0) >> 4 <= 0x04)
                {
                    try
                    {
                        // Capacitive partial apparent energy takes high nibbles 3 and 4. A fifth
                        // VIFE of 0x50, or any value with a nonzero low nibble, matches neither
                        // partial apparent test.
                        ConnectionPointTypeDeviceData data_ThreePhaseImportedandExportedCapacitiveApparentEnergyPartial = OnApplicationData_ThreePhase_ImportedandExportedCapacitiveApparentEnergyPartial(status, dataBlock);
                        _outputForHost.Send(data_ThreePhaseImportedandExportedCapacitiveApparentEnergyPartial, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x05 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && dataBlock.Vife[2] == 0x82 && dataBlock.Vife[3] == 0xFF && (dataBlock.Vife[4] & 0x0F) == 0x00 && (dataBlock.Vife[4] & 0xF0) >> 4 >= 0x01 && (dataBlock.Vife[4] & 0xF0) >> 4 <= 0x02)
                {
                    try
                    {
                        // Partial reactive energy repeats the apparent layout with DIFE 80 00 and
                        // first VIFE 0x93. High nibbles 1 and 2 of the fifth VIFE come here.
                        ConnectionPointTypeDeviceData data_ThreePhaseImportedandExportedInductiveReactiveEnergyPartial = OnApplicationData_ThreePhase_ImportedandExportedInductiveReactiveEnergyPartial(status, dataBlock);
                        _outputForHost.Send(data_ThreePhaseImportedandExportedInductiveReactiveEnergyPartial, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x05 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && dataBlock.Vife[2] == 0x82 && dataBlock.Vife[3] == 0xFF && (dataBlock.Vife[4] & 0x0F) == 0x00 && (dataBlock.Vife[4] & 0xF0) >> 4 >= 0x03 && (dataBlock.Vife[4] & 0xF0) >> 4 <= 0x04)
                {
                    try
                    {
                        // Capacitive partial reactive energy takes high nibbles 3 and 4, with the
                        // same prefix bytes.
                        ConnectionPointTypeDeviceData data_ThreePhaseImportedandExportedCapacitiveReactiveEnergyPartial = OnApplicationData_ThreePhase_ImportedandExportedCapacitiveReactiveEnergyPartial(status, dataBlock);
                        _outputForHost.Send(data_ThreePhaseImportedandExportedCapacitiveReactiveEnergyPartial, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x04 && dataBlock.Vife[0] == 0xFF && dataBlock.Vife[1] == 0x83 && dataBlock.Vife[2] == 0xFF && dataBlock.Vife[3] == 0x00)
                {
                    try
                    {
                        // The active energy balance differs from the partial pattern in the second
                        // VIFE, which must be exactly 0x83 (not 8x), and there are only four
                        // VIFEs: FF 83 FF 00.
                        ConnectionPointTypeDeviceData data_ThreePhaseActiveEnergyBalance = OnApplicationData_ThreePhase_ActiveEnergyBalance(status, dataBlock);
                        _outputForHost.Send(data_ThreePhaseActiveEnergyBalance, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x40 && dataBlock.SizeVife == 0x05 && dataBlock.Vife[0] == 0x91 && dataBlock.Vife[1] == 0xFF && dataBlock.Vife[2] == 0x83 && dataBlock.Vife[3] == 0xFF && (dataBlock.Vife[4] & 0x0F) == 0x04)
                {
                    try
                    {
                        // The apparent energy balance reverses the nibble test used for partials.
                        // Here the low nibble of the fifth VIFE must be 4 and the high nibble is
                        // not checked, and the third VIFE is 0x83 instead of 0x82.
                        ConnectionPointTypeDeviceData data_ThreePhaseInductiveandCapacitiveApparentEnergyBalance = OnApplicationData_ThreePhase_InductiveandCapacitiveApparentEnergyBalance(status, dataBlock);
                        _outputForHost.Send(data_ThreePhaseInductiveandCapacitiveApparentEnergyBalance, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x02 && dataBlock.Dife[0] == 0x80 && dataBlock.Dife[1] == 0x00 && dataBlock.SizeVife == 0x05 && dataBlock.Vife[0] == 0x93 && dataBlock.Vife[1] == 0xFF && dataBlock.Vife[2] == 0x83 && dataBlock.Vife[3] == 0xFF && (dataBlock.Vife[4] & 0x0F) == 0x04)
                {
                    try
                    {
                        // The reactive energy balance uses the same layout under DIFE 80 00 and
                        // first VIFE 0x93.
                        ConnectionPointTypeDeviceData data_ThreePhaseInductiveandCapacitiveReactiveEnergyBalance = OnApplicationData_ThreePhase_InductiveandCapacitiveReactiveEnergyBalance(status, dataBlock);
                        _outputForHost.Send(data_ThreePhaseInductiveandCapacitiveReactiveEnergyBalance, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                #endregion TESTED
                #region 1.3.3.1	TRANSFORMER RATIOS AND OTHER PARAMETERS

                // CT_VALUE
                if (dataBlock.SizeData == 0x02 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x52)
                {
                    // From here on, most records are keyed on one manufacturer VIFE with no DIFE.
                    // The data size is part of each key: the CT value wants exactly two bytes, so
                    // a 0x52 record of any other length is ignored.
                    try
                    {
                        // CT Value
                        ConnectionPointTypeDeviceData data_CTValue = OnApplicationData_CTValue(status, dataBlock);
                        _outputForHost.Send(data_CTValue, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // FSA ATTACK
                // VIF MFB 64H
                if (dataBlock.SizeData == 0x01 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x03 && dataBlock.Vife[0] == 0xDC && dataBlock.Vife[1] == 0xFF && dataBlock.Vife[2] == 0x64)
                {
                    // The FSA record is the only parameter here with three VIFEs (DC FF 64)
                    // instead of one, so the SizeVife test must stay at 3 for the byte reads to
                    // stay in range.
                    try
                    {
                        // FSA Value
                        ConnectionPointTypeDeviceData data_FSAValue = OnApplicationData_FSAValue(status, dataBlock);
                        _outputForHost.Send(data_FSAValue, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // PT_VALUE
                // VIF MFB 53H
                if (dataBlock.SizeData == 0x03 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x53)
                {
                    // The PT value is keyed on VIFE 0x53 with three data bytes, one more than the
                    // CT value.
                    try
                    {
                        // PT Value
                        ConnectionPointTypeDeviceData data_PTValue = OnApplicationData_PTValue(status, dataBlock);
                        _outputForHost.Send(data_PTValue, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // ACTUAL TARIFF
                // VIF MFB 54H
                if (dataBlock.SizeData == 0x01 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x54)
                {
                    // The active tariff is one data byte under VIFE 0x54.
                    try
                    {
                        // Actual Tariff
                        ConnectionPointTypeDeviceData data_ActualTariff = OnApplicationData_ActualTariff(status, dataBlock);
                        _outputForHost.Send(data_ActualTariff, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // SERIAL NUMBER
                // VIF MFB 55H
                if (dataBlock.SizeData >= 0x00 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x55)
                {
                    // The serial-number test puts no real limit on length: SizeData >= 0x00
                    // accepts any size of zero or more. Only the DIFE count, the VIFE count and
                    // the 0x55 VIFE select this record.
                    try
                    {
                        // Serial Number
                        ConnectionPointTypeDeviceData data_SerialNumber = OnApplicationData_SerialNumber(status, dataBlock);
                        _outputForHost.Send(data_SerialNumber, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // MODEL
                // VIF MFB 56H
                if (dataBlock.SizeData == 0x01 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x56)
                {
                    // Model, type, primary or secondary, error code and wiring mode below all
                    // share the shape of one data byte and one VIFE, so the VIFE value alone tells
                    // them apart.
                    try
                    {
                        // Model
                        ConnectionPointTypeDeviceData data_Model = OnApplicationData_Model(status, dataBlock);
                        _outputForHost.Send(data_Model, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // TYPE
                // VIF MFB 57H
                if (dataBlock.SizeData == 0x01 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x57)
                {
                    // The type record is one data byte under VIFE 0x57.
                    try
                    {
                        // Type
                        ConnectionPointTypeDeviceData data_Type = OnApplicationData_Type(status, dataBlock);
                        _outputForHost.Send(data_Type, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // FIRMWARE ENERGY COUNTER RELEASE
                // VIF MFB 58H
                if (dataBlock.SizeData == 0x02 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x58)
                {
                    // The counter firmware release is two data bytes under VIFE 0x58. The module
                    // firmware release further down uses the same size under 0x0C, so only the
                    // VIFE separates them.
                    try
                    {
                        // Firmware Energy Counter Release
                        ConnectionPointTypeDeviceData data_FirmwareEnergyCounterRelease = OnApplicationData_FirmwareEnergyCounterRelease(status, dataBlock);
                        _outputForHost.Send(data_FirmwareEnergyCounterRelease, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // FIRMWARE ENERGY COUNTER RELEASE 2nd
                // VIF MFB 65H
                if (dataBlock.SizeData == 0x02 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x65)
                {
                    // The second firmware release uses VIFE 0x65 with the same two-byte size as
                    // 0x58.
                    try
                    {
                        // Firmware Energy Counter Release
                        ConnectionPointTypeDeviceData data_FirmwareEnergyCounterRelease2 = OnApplicationData_FirmwareEnergyCounterRelease2(status, dataBlock);
                        _outputForHost.Send(data_FirmwareEnergyCounterRelease2, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // HARDWARE ENERGY COUNTER RELEASE
                // VIF MFB 59H
                if (dataBlock.SizeData == 0x02 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x59)
                {
                    // The hardware release is two data bytes under VIFE 0x59.
                    try
                    {
                        // Hardware Energy Counter Release
                        ConnectionPointTypeDeviceData data_HardwareEnergyCounterRelease = OnApplicationData_HardwareEnergyCounterRelease(status, dataBlock);
                        _outputForHost.Send(data_HardwareEnergyCounterRelease, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // PRIMARY OR SECONDARY
                // VIF MFB 61H
                if (dataBlock.SizeData == 0x01 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x61)
                {
                    // Primary or secondary is one data byte under VIFE 0x61.
                    try
                    {
                        // Primary or Secondary Value
                        ConnectionPointTypeDeviceData data_PrimaryorSecondaryValue = OnApplicationData_PrimaryorSecondaryValue(status, dataBlock);
                        _outputForHost.Send(data_PrimaryorSecondaryValue, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // ERROR CODE
                // VIF MFB 62H
                if (dataBlock.SizeData == 0x01 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x62)
                {
                    // The error code is one data byte under VIFE 0x62.
                    try
                    {
                        // Error Code
                        ConnectionPointTypeDeviceData data_ErrorCode = OnApplicationData_ErrorCode(status, dataBlock);
                        _outputForHost.Send(data_ErrorCode, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }


                // OUT OF RANGE
                // VIF MFB 63H
                if (dataBlock.SizeData == 0x06 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x63)
                {
                    // Out of range is six data bytes under VIFE 0x63. That length sets it apart
                    // from the other single-VIFE parameters, which are one to three bytes long.
                    try
                    {
                        // Out of Range
                        ConnectionPointTypeDeviceData data_OutofRange = OnApplicationData_OutofRange(status, dataBlock);
                        _outputForHost.Send(data_OutofRange, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // FABRICATION NUMBER
                // VIF 78H
                if (dataBlock.SizeData == 0x04 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x00 && dataBlock.Vif == 0x78)
                {
                    // The fabrication number is the one record matched on the primary VIF (0x78)
                    // with no VIFE at all, so it reads no Vife index and relies on Vif alone, with
                    // four data bytes.
                    try
                    {
                        // Fabrication Number
                        ConnectionPointTypeDeviceData data_FabbricationNumber = OnApplicationData_FabbricationNumber(status, dataBlock);
                        _outputForHost.Send(data_FabbricationNumber, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // MODULE FIRMWARE RELEASE
                // VIF MFB 0CH
                if (dataBlock.SizeData == 0x02 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x0C)
                {
                    // The module firmware release is two data bytes under VIFE 0x0C.
                    try
                    {
                        // MBus Module Firmware Relase
                        ConnectionPointTypeDeviceData data_MBusModuleFirmwareRelease = OnApplicationData_MBusModuleFirmwareRelease(status, dataBlock);
                        _outputForHost.Send(data_MBusModuleFirmwareRelease, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // MODULE HARDWARE RELEASE
                // VIF MFB 0DH
                if (dataBlock.SizeData == 0x02 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x0D)
                {
                    // The module hardware release is two data bytes under VIFE 0x0D, next to the
                    // firmware release at 0x0C.
                    try
                    {
                        // MBus Module Hardware Relase
                        ConnectionPointTypeDeviceData data_MBusModuleHardwareRelease = OnApplicationData_MBusModuleHardwareRelease(status, dataBlock);
                        _outputForHost.Send(data_MBusModuleHardwareRelease, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // PARTIAL COUNTER STATUS
                // VIF MFB 73H
                if (dataBlock.SizeData == 0x02 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x73)
                {
                    // The partial counter status is two data bytes under VIFE 0x73.
                    try
                    {
                        // Partial Counter Status
                        ConnectionPointTypeDeviceData data_PartialCounterStatus = OnApplicationData_PartialCounterStatus(status, dataBlock);
                        _outputForHost.Send(data_PartialCounterStatus, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }

                // WIRING MODE
                // VIF MFB 60H
                if (dataBlock.SizeData == 0x01 && dataBlock.SizeDife == 0x00 && dataBlock.SizeVife == 0x01 && dataBlock.Vife[0] == 0x60)
                {
                    // Wiring mode is one data byte under VIFE 0x60. Its builder rejects byte
                    // values that are not defined in the wiring-mode enum by throwing
                    // ArgumentOutOfRangeException, so an unknown mode is skipped here with no
                    // record sent.
                    try
                    {
                        // WiringMode 
                        ConnectionPointTypeDeviceData data_WiringMode = OnApplicationData_WiringMode(status, dataBlock);
                        _outputForHost.Send(data_WiringMode, this);
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // skip parsing
                    }
                }
                #endregion TESTED

            }
        }

        /// <summary>
        /// Phase order record.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_Phaseorder(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Passing 0 as the phase byte means the phase index is always 0, so phase order is
            // always tagged ThreePhase. The value is the hex of the single data byte that the
            // handler required.
            return NewDeviceMeasure(isFrameMadeOfUpdatedMeasure, data, ConnectionPointTypeDeviceData.EnergyTypes.Electric, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.PhaseOrder, ConnectionPointTypeDeviceData.MeasureUnitTypes.Number, 1, 0);
        }

        /// <summary>
        /// Power factor record, three phase or by phase.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_PowerFactor(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Phase comes from the low nibble of Vife[2]. For example, 0x01 gives Phase1 and 0x03
            // gives Phase3, while 0x04 to 0x0F throw in NewDeviceMeasure and the handler drops the
            // record. Two bytes are rendered as the value, which matches the handler's SizeData of
            // 2.
            return NewDeviceMeasure(isFrameMadeOfUpdatedMeasure, data, ConnectionPointTypeDeviceData.EnergyTypes.Electric, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.PowerFactor, ConnectionPointTypeDeviceData.MeasureUnitTypes.Number, 2, data.Vife[2]);
        }

        /// <summary>
        /// Active power record, three phase or by phase.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ActivePower(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Vife[1] is the last VIFE in this two-VIFE pattern and holds the phase nibble. Six
            // bytes are rendered as hex with unit mW. The energy type is Active, which sets this
            // apart from the apparent and reactive builders that share measure type Power.
            return NewDeviceMeasure(isFrameMadeOfUpdatedMeasure, data, ConnectionPointTypeDeviceData.EnergyTypes.Active, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Power, ConnectionPointTypeDeviceData.MeasureUnitTypes.mW, 6, data.Vife[1]);
        }

        /// <summary>
        /// Apparent power record, three phase or by phase.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ApparentPower(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Apparent power shares the Power measure type and the six-byte value with active
            // power. Only the energy type, the unit and the VIFE index used for the phase differ.
            return NewDeviceMeasure(isFrameMadeOfUpdatedMeasure, data, ConnectionPointTypeDeviceData.EnergyTypes.Apparent, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Power, ConnectionPointTypeDeviceData.MeasureUnitTypes.mVA, 6, data.Vife[2]);
        }

        /// <summary>
        /// Reactive power record, three phase or by phase.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_ThreePhase_Phase1_Phase2_Phase3_ReactivePower(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Reactive power follows the apparent layout: phase from Vife[2], six bytes, energy
            // type Reactive and unit mvar.
            return NewDeviceMeasure(isFrameMadeOfUpdatedMeasure, data, ConnectionPointTypeDeviceData.EnergyTypes.Reactive, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes.Power, ConnectionPointTypeDeviceData.MeasureUnitTypes.mvar, 6, data.Vife[2]);
        }

        /// <summary>
        /// Wiring mode record.
        /// </summary>
        private ConnectionPointTypeDeviceData OnApplicationData_WiringMode(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data)
        {
            // Data[0] is widened to int before the check. For example, a byte value that the enum
            // does not define fails here, so no record is built from a mode that cannot be named.
            if (!Enum.IsDefined(typeof(ConnectionPointTypeDeviceData.EnergyCounterWiringModes), (int)data.Data[0]))
            {
                // This is the exception type that the handler's catch swallows. Throwing it
                // therefore means the record is skipped rather than the frame aborted; any other
                // exception type would end processing of the remaining blocks.
                throw new ArgumentOutOfRangeException("Unexpected value for energy counter wiring mode");
            }
            // Wiring mode is sent as an information record, not a measure. It carries no energy
            // type, phase or tariff keys, only the info type, the unit and the value.
            ConnectionPointTypeDeviceData output = NewDeviceData(isFrameMadeOfUpdatedMeasure, ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterInformation);
            output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterInformationType, ConnectionPointTypeDeviceData.EnergyCounterInformationTypes.WiringMode.ToString());
            output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, ConnectionPointTypeDeviceData.MeasureUnitTypes.String.ToString());
            // Unlike measure records, the value here is the enum member's name, not a hex dump.
            // The cast is safe from an unnamed result because the IsDefined check above already
            // passed.
            output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, ((ConnectionPointTypeDeviceData.EnergyCounterWiringModes)data.Data[0]).ToString());
            return output;
        }

        /// <summary>
        /// A measure record whose VIFE low nibble tells the phase: 0 three phase, 1 to 3 by phase.
        /// </summary>
        private ConnectionPointTypeDeviceData NewDeviceMeasure(bool isFrameMadeOfUpdatedMeasure, MBusApplicationFrameUserVariableDataWithHeaderDataBlock data,
                                                               ConnectionPointTypeDeviceData.EnergyTypes energyType, ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes measureType,
                                                               ConnectionPointTypeDeviceData.MeasureUnitTypes measureUnit, int sizeData, byte vifePhase)
        {
            // The array order defines the mapping from nibble to phase: 0 ThreePhase, 1 Phase1, 2
            // Phase2, 3 Phase3. Reordering it would silently change the phase tag on every power
            // and power-factor record.
            ConnectionPointTypeDeviceData.EnergyPhaseTypes[] phases = { ConnectionPointTypeDeviceData.EnergyPhaseTypes.ThreePhase, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase1,
                                                                        ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase2, ConnectionPointTypeDeviceData.EnergyPhaseTypes.Phase3 };
            // Only the low nibble is used, so the high nibble of the passed byte is ignored. For
            // example, 0x12 maps to Phase2 the same way 0x02 does, while 0x05 fails this bound
            // because 5 >= 4.
            if ((vifePhase & 0x0F) >= phases.Length)
            {
                throw new ArgumentOutOfRangeException("Unexpected value for energy phase type");
            }
            // Each key is added once here, and MeasureState was added by NewDeviceData.
            // Dictionary.Add throws ArgumentException on a repeated key, and the handler does not
            // catch that type, so adding an existing key here would stop the whole frame.
            ConnectionPointTypeDeviceData output = NewDeviceData(isFrameMadeOfUpdatedMeasure, ConnectionPointTypeDeviceData.DataTypeIdentifier.EnergyCounterMeasure);
            output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyType, energyType.ToString());
            output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyCounterMeasureType, measureType.ToString());
            output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyPhase, phases[vifePhase & 0x0F].ToString());
            // The tariff is always NotSpecified in this builder. That fits its callers: power,
            // power factor and phase order come from patterns with no tariff DIFE.
            output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.EnergyTariff, ConnectionPointTypeDeviceData.EnergyTariffTypes.NotSpecified.ToString());
            output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureUnit, measureUnit.ToString());
            // The value is the raw data rendered as hex from index 0 for sizeData bytes, not a
            // decoded number. Each caller passes the same size that the handler's pattern
            // required, so the full matched data field is rendered.
            output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.Value, StringConverter.ByteArray2Hex(data.Data, 0, sizeData));
            return output;
        }

        /// <summary>
        /// This builds the common header that every record from this file starts with. Both
        /// NewDeviceMeasure and the wiring-mode builder add their own keys to the dictionary it
        /// returns.
        /// </summary>
        private ConnectionPointTypeDeviceData NewDeviceData(bool isFrameMadeOfUpdatedMeasure, ConnectionPointTypeDeviceData.DataTypeIdentifier dataType)
        {
            ConnectionPointTypeDeviceData output = new ConnectionPointTypeDeviceData();
            output.Sender = this;
            // The timestamp is the local time at which the record is built while the frame is
            // parsed, so all records from one frame carry nearly equal times.
            output.TimeStamp = DateTime.Now;
            output.MessageType = ConnectionPointTypeDeviceMessage.MessageTypeIdentifier.Data;
            // Sender and UasDevice tie each record to this counter instance, so the host can tell
            // apart records from several counters sharing the same output.
            output.UasDevice = Uas;
            output.DataType = dataType;
            // A fresh dictionary for each record means records built from the same frame never
            // share or overwrite each other's keys.
            output.DataCollection = new Dictionary<ConnectionPointTypeDeviceData.DataIdentifier, string>();
            // The flag from the frame's status byte becomes the text Updated when it is true and
            // Old when it is false, as the name of each enum member.
            output.DataCollection.Add(ConnectionPointTypeDeviceData.DataIdentifier.MeasureState, isFrameMadeOfUpdatedMeasure ? ConnectionPointTypeDeviceData.MeasureStateTypes.Updated.ToString() : ConnectionPointTypeDeviceData.MeasureStateTypes.Old.ToString());
            return output;
        }
    }
}
