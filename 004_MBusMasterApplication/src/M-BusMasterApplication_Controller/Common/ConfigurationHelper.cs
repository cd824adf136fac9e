using System;
using System.IO;
using System.Reflection;
using System.Configuration;
using System.Linq;

namespace NorveTia.M_BusMasterApplication {

   /// <summary>
   /// Class for core Codes related to management of App and user configuration
   /// </summary>
   public class ConfigurationHelper {

      /// <summary>
      /// gets the .config file representing the list of managed devices
      /// </summary>
      /// <returns>.config File</returns>
      public static Configuration getDevicesFromConfFile() {
         Configuration configuration = null;

         //Get the .config file path based on the executing environment
         string devicesConfigFile = getDeviceConfFilePath();

         //open with custom ConfigurationFileMap
         //for non-default conf file
         //warning: the configuration file uses default section names, as the configuration manager
         //BE CAREFUL!
         ExeConfigurationFileMap configMapForCustomFile = new ExeConfigurationFileMap();
         configMapForCustomFile.ExeConfigFilename = devicesConfigFile;
         configuration = ConfigurationManager.OpenMappedExeConfiguration(configMapForCustomFile, ConfigurationUserLevel.None);

         return configuration;
      }

      /// <summary>
      /// Gets the device conf file path.
      /// </summary>
      /// <returns>string</returns>
      private static string getDeviceConfFilePath() {
         Uri uri = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase));
         string sectionPath = uri.LocalPath;
         string value = sectionPath + "\\Configuration\\Devices.config";
         return value;
      }

      /// <summary>
      /// Adds the devices from configuration file (as EnergyCounterDevice) calling event given as param.
      /// </summary>
      /// <param name="AddDevice">The add device.</param>
      public static void addDevicesFromConfig(Action<EnergyCounterDevice> AddDevice) {
         Configuration conf;

         try {
            conf = getDevicesFromConfFile();
         } catch (ConfigurationErrorsException) {
            return; //do nothing
         }

         //collects the nicknames of the managed devices
         String[] nicknames = conf.AppSettings.Settings.AllKeys.Where(s => s.IndexOf("Nickname_") == 0).ToArray();
         foreach (string nickname in nicknames.Select(s => s.Substring(9))) {
            EnergyCounterDevice device = new EnergyCounterDevice();

            //proceed to controls and filling the device object

            //check device primary address
            int intOut;
            if (!(int.TryParse(conf.AppSettings.Settings["PrimaryAddress_" + nickname].Value, out intOut) && intOut >= 0 && (intOut <= 250 || intOut == 253)))
               continue; //skip to the next iteration

            //check device secondary address
            string secondaryAddress = conf.AppSettings.Settings["SecondaryAddress_" + nickname].Value;
            RegexStringValidator regexValidator = new RegexStringValidator("^[0-9A-Fa-f]{16}$");
            try {
               regexValidator.Validate(secondaryAddress);
            } catch (ArgumentException) {
               continue; //skip to the next iteration
            }

            int deviceType;
            if (int.TryParse(conf.AppSettings.Settings["DeviceType_" + nickname].Value, out deviceType)) {
               try {
                  device.DeviceType = (EnergyCounterDevice.DeviceTypes)deviceType;
               } catch (Exception) {
                  continue; //skip to the next iteration
               }

               device.SecondaryAddress = secondaryAddress;
               device.Nickname = nickname;
               device.PrimaryAddress = intOut.ToString(); //actually saves the value ok
               device.PrimaryAddressUserFriendly = device.PrimaryAddress;
               device.AddressMode = EnergyCounterDevice.AddressModes.Primary;
               device.DelayDeviceEnquiry = "0";

               //calls action interface to real tree of devices appending element to Item data context
               AddDevice.Invoke(device);
            }
         }
      }

      /// <summary>
      /// Saves the added device to configuration file.
      /// </summary>
      /// <param name="device">The device.</param>
      public static void saveAddedDeviceToConfigFile(EnergyCounterDevice device) {
         Configuration devicesConfig;

         try {
            devicesConfig = getDevicesFromConfFile();
         } catch (ConfigurationErrorsException) {
            return; //do nothing
         }

         //add keys of the device
         devicesConfig.AppSettings.Settings.Add("Nickname_" + device.Nickname, device.Nickname);
         devicesConfig.AppSettings.Settings.Add("PrimaryAddress_" + device.Nickname, device.PrimaryAddress);
         devicesConfig.AppSettings.Settings.Add("SecondaryAddress_" + device.Nickname, device.SecondaryAddress);
         devicesConfig.AppSettings.Settings.Add("DeviceType_" + device.Nickname, ((int)device.DeviceType).ToString());

         //Save
         devicesConfig.Save();
      }

      /// <summary>
      /// Removes the device from configuration file.
      /// </summary>
      /// <param name="nickName">Name of the nick.</param>
      public static void removeDeviceFromConfFile(string nickName) {
         Configuration conf;

         try {
            conf = getDevicesFromConfFile();
         } catch (ConfigurationErrorsException) {
            return; //do nothing
         }

         conf.AppSettings.Settings.Remove("Nickname_" + nickName);
         conf.AppSettings.Settings.Remove("PrimaryAddress_" + nickName);
         conf.AppSettings.Settings.Remove("SecondaryAddress_" + nickName);
         conf.AppSettings.Settings.Remove("DeviceType_" + nickName);

         //Save
         conf.Save(ConfigurationSaveMode.Minimal);
      }
   }
}
