/*
 * Lists the calls a user control makes back into its host window. It can show errors, report
 * field-device reachability, send server and field-device commands, and add devices or change a
 * device's addresses and addressing mode by its Uas Guid. It can also check for duplicate
 * nicknames or addresses, set up the serial port, add or remove counters by nickname, and read the
 * current culture.
 */
using System;
using System.Collections.Generic;

using NorveTia.ModuleLibrary.ConnectionPoints;

namespace NorveTia.M_BusMasterApplication
{
    public interface IUserControlNotification
    {
        void ErrorShow(string description);
        void FieldDeviceConnectionStatusChange(bool isReachable);
        bool HasTimeoutLastRequest { get; set; }
        void ExecuteServerCommand(ConnectionPointTypeModuleCommand command);
        void ExecuteFieldDeviceCommand(ConnectionPointTypeDeviceCommand command);
        void AddDevice(EnergyCounterDevice device);
        void UpdateDevicePrimaryAddress(Guid deviceUas, string newPrimaryAddress);
        void UpdateDeviceSecondaryAddress(Guid deviceUas, string newSecondaryAddress);
        void UpdateDeviceAddressingMode(Guid deviceUas, EnergyCounterDevice.AddressModes newAddressingMode);
        bool ExistDeviceNickname(string nickname);
        /// <summary>
        /// UserControlAddSlaveManually passes the raw primary text, which may be empty, and the
        /// 16-character secondary address it composed.
        /// </summary>
        bool ExistDeviceAddress(string primaryAddress, string  secondaryAddress);
        List<EnergyCounterDevice> GetDevicesByAddress(string primaryAddress);
        void SetupSerialPort(string portName, string portBaudrate);
        void DedaloAddEnergyCounter(string deviceInstanceNickname, EnergyCounterDevice device);
        void DedaloRemoveEnergyCounter(string deviceInstanceNickname);
        void SetDeviceAddressingMode(EnergyCounterDevice device, EnergyCounterDevice.AddressModes requiredAddressingMode);
        string GetCurrentCulture();
        void UpdateDictionaryUasDevice(Guid UasDeviceOld, Guid UasDeviceNew);
    }
}
