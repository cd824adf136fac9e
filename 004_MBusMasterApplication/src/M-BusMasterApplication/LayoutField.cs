/*
 * Holds one device reading in two forms: descriptive strings (data, information, energy type,
 * phase, tariff, measure type and unit, plus timestamp and value) and the enum values the device
 * reported. A copy constructor duplicates every property. GetCustomHashCode builds a string key
 * from the seven descriptive fields, and an overload appends one more caller-supplied field. The
 * timestamp, the measured value and the raw enums never enter the key, so readings that differ
 * only in those produce the same key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using NorveTia.ModuleLibrary.ConnectionPoints;
using NorveTia.M_BusMasterApplication;

namespace NorveTia.M_BusMasterApplication
{
    /// <summary>
    /// Plain property bag with no validation; any string property may be null or empty, and the raw
    /// enums start at their default values.
    /// </summary>
    public class LayoutFieldDeviceData
    {
        /// <summary>
        /// Leaves every string null and every raw enum at its default, so GetCustomHashCode on a
        /// fresh instance gives "null" seven times in a row.
        /// </summary>
        public LayoutFieldDeviceData()
        {
            return;
        }

        /// <summary>
        /// Copies all sixteen properties, including TimeStamp, MeasureValue and every raw enum.
        /// Strings are immutable, so changing the copy never affects the source. A null argument
        /// throws NullReferenceException at the first read.
        /// </summary>
        public LayoutFieldDeviceData(LayoutFieldDeviceData data)
        {
            TimeStamp = data.TimeStamp;

            DataType = data.DataType;

            InformationType = data.InformationType;

            EnergyType = data.EnergyType;
            EnergyPhase = data.EnergyPhase;
            EnergyTariff = data.EnergyTariff;

            MeasureType = data.MeasureType;
            MeasureUnit = data.MeasureUnit;

            MeasureValue = data.MeasureValue;

            RawDataType = data.RawDataType;

            RawInformationType = data.RawInformationType;

            RawEnergyType = data.RawEnergyType;
            RawEnergyPhase = data.RawEnergyPhase;
            RawEnergyTariff = data.RawEnergyTariff;

            RawMeasureType = data.RawMeasureType;
            RawMeasureUnit = data.RawMeasureUnit;

            return;
        }

        /// <summary>
        /// Concatenates DataType, InformationType, EnergyType, EnergyPhase, EnergyTariff,
        /// MeasureType and MeasureUnit in that fixed order with no separator, writing "null" for
        /// each null or empty one. For example, DataType "A" and MeasureUnit "kWh" with the rest
        /// empty gives "Anullnullnullnullnullkwh" with "kWh" at the end: "Anullnullnullnullnull"
        /// followed by "kWh".
        /// </summary>
        public string GetCustomHashCode()
        {
            // 03/03/2015 - Purtroppo non ho trovato niente di meglio
            string customHashCode = string.Format("{0}{1}{2}{3}{4}{5}{6}",
                                                  string.IsNullOrEmpty(this.DataType) ? "null" : this.DataType,
                                                  string.IsNullOrEmpty(this.InformationType) ? "null" : this.InformationType,
                                                  string.IsNullOrEmpty(this.EnergyType) ? "null" : this.EnergyType,
                                                  string.IsNullOrEmpty(this.EnergyPhase) ? "null" : this.EnergyPhase,
                                                  string.IsNullOrEmpty(this.EnergyTariff) ? "null" : this.EnergyTariff,
                                                  string.IsNullOrEmpty(this.MeasureType) ? "null" : this.MeasureType,
                                                  string.IsNullOrEmpty(this.MeasureUnit) ? "null" : this.MeasureUnit);

            return customHashCode;
        }

        /// <summary>
        /// Same seven-field prefix with additionalHashCodeField appended unchanged. String.Format
        /// renders a null argument as an empty string, so passing null returns exactly what the
        /// parameterless overload returns.
        /// </summary>
        public string GetCustomHashCode(string additionalHashCodeField)
        {
            // 03/03/2015 - Purtroppo non ho trovato niente di meglio
            string customHashCode = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}",
                                                  string.IsNullOrEmpty(this.DataType) ? "null" : this.DataType,
                                                  string.IsNullOrEmpty(this.InformationType) ? "null" : this.InformationType,
                                                  string.IsNullOrEmpty(this.EnergyType) ? "null" : this.EnergyType,
                                                  string.IsNullOrEmpty(this.EnergyPhase) ? "null" : this.EnergyPhase,
                                                  string.IsNullOrEmpty(this.EnergyTariff) ? "null" : this.EnergyTariff,
                                                  string.IsNullOrEmpty(this.MeasureType) ? "null" : this.MeasureType,
                                                  string.IsNullOrEmpty(this.MeasureUnit) ? "null" : this.MeasureUnit,
                                                  additionalHashCodeField);

            return customHashCode;
        }

        /// <summary>
        /// Neither key method includes this, so two readings taken at different times can share a
        /// key.
        /// </summary>
        public string TimeStamp
        {
            get;
            set;
        }

        public string DataType
        {
            get;
            set;
        }

        public string InformationType
        {
            get;
            set;
        }

        // Potenza, Energia
        public string EnergyType
        {
            get;
            set;
        }

        // Totale, L1, L2, L3
        public string EnergyPhase
        {
            get;
            set;
        }

        // Tariffa 1, Tariffa 2, Tariffa 3, Tariffa 4
        public string EnergyTariff
        {
            get;
            set;
        }

        // Istantaneo, da 7 giorni, da 1 mese, da 1 anno
        public string MeasureType
        {
            get;
            set;
        }

        public string MeasureUnit
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as text and excluded from the key, so successive values of the same quantity map to
        /// one key.
        /// </summary>
        public string MeasureValue
        {
            get;
            set;
        }

        // Raw value

        /// <summary>
        /// Tipo dati inviato da device
        /// </summary>
        public ConnectionPointTypeDeviceData.DataTypeIdentifier RawDataType
        {
            get;
            set;
        }

        /// <summary>
        /// Tipo info inviato da device
        /// </summary>
        public ConnectionPointTypeDeviceData.EnergyCounterInformationTypes RawInformationType
        {
            get;
            set;
        }

        /// <summary>
        /// Tipo energia inviato da device
        /// </summary>
        public ConnectionPointTypeDeviceData.EnergyTypes RawEnergyType
        {
            get;
            set;
        }

        /// <summary>
        /// Fase energia inviata da device
        /// </summary>
        public ConnectionPointTypeDeviceData.EnergyPhaseTypes RawEnergyPhase
        {
            get;
            set;
        }

        /// <summary>
        /// Tariffa inviata da device
        /// </summary>
        public ConnectionPointTypeDeviceData.EnergyTariffTypes RawEnergyTariff
        {
            get;
            set;
        }

        /// <summary>
        /// Tipo misura inviata da device
        /// </summary>
        public ConnectionPointTypeDeviceData.EnergyCounterMeasureTypes RawMeasureType
        {
            get;
            set;
        }

        /// <summary>
        /// Unita misura inviata da device
        /// </summary>
        public ConnectionPointTypeDeviceData.MeasureUnitTypes RawMeasureUnit
        {
            get;
            set;
        }
    }
}
