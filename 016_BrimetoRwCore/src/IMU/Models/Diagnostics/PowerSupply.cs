/*
 * Describes a battery or other power supply. It is built either by reading the attribute files of
 * a Linux power-supply sysfs directory or, through FakeSupply, from fixed strings and random
 * numbers. Each attribute is read on its own through SafeReadInt or SafeReadFileContent, so a
 * missing, unreadable or non-numeric file gives a default instead of an exception. Numeric
 * attributes that the kernel class reports in micro-units are scaled to whole units, and
 * temperature is scaled from tenths of a degree. The parameterless constructor leaves every
 * property at its type default.
 */
using System;
using System.Globalization;
using System.IO;

namespace Brimeto.Rw.Core.IMU.Models.Diagnostics
{
    /// <summary>
    /// compare https://www.kernel.org/doc/Documentation/power/power_supply_class.txt
    /// </summary>
    public class PowerSupply
    {

        public static PowerSupply FromLinuxDirectory(string path)
        {
            return new PowerSupply(path);
        }

        /// <summary>
        /// Reads only the capacity file. A missing or non-numeric value returns fallbackValue, 100
        /// by default, whereas the full reader uses -1.
        /// </summary>
        public static int CapacityFromLinuxDirectory(string path, int fallbackValue = 100)
        {
            return SafeReadInt(Path.Combine(path, "capacity"), fallbackValue);
        }

        public static PowerSupply FakeSupply(int capacity)
        {
            return new PowerSupply(capacity);
        }

        [Obsolete("CTOR for JSON deserialization only")]
        public PowerSupply()
        {
        }

        /// <summary>
        /// Capacity is taken as given and Temperature is fixed at 999. The time fields are random
        /// integers from 0 to 998, because the upper bound of Next is exclusive.
        /// </summary>
        private PowerSupply(int capacity)
        {
            var rand = new Random();
            Capacity = capacity;
            ChargeFull = rand.NextDouble();
            ChargeFullDesign = rand.NextDouble();
            ChargeNow = rand.NextDouble();
            CurrentNow = rand.NextDouble();
            EnergyFull = rand.NextDouble();
            EnergyFullDesign = rand.NextDouble();
            EnergyNow = rand.NextDouble();
            Health = "virtually quite ok";
            Manufacturer = "Monster AG";
            ModelName = "Powerbooster60000K";
            IsPresent = true;
            SerialNumber = "qwertzuiop";
            Status = "status pending...";
            Technology = "HaiTech";
            Temperature = 999;
            TimeToEmptyAvg = rand.Next(0, 999);
            TimeToFullAvg = rand.Next(0, 999);
            Type = "MyType";
            VoltageMaxDesign = rand.NextDouble();
            VoltageMinDesign = rand.NextDouble();
            VoltageNow = rand.NextDouble();
        }

        private PowerSupply(string path)
        {
            // Appends a separator so attribute names can be concatenated directly. path must be
            // non-empty, since an empty string makes the index -1 and throws.
            if (path[path.Length - 1] != Path.DirectorySeparatorChar)
                path += Path.DirectorySeparatorChar;

            Capacity = SafeReadInt(path + "capacity", -1);
            // Divides by 1e6 as a double, so a charge_full of 4,400,000 becomes 4.4. A file value
            // above int.MaxValue fails to parse and becomes 0.
            ChargeFull = SafeReadInt(path + "charge_full", 0) / 1000000d;
            ChargeFullDesign = SafeReadInt(path + "charge_full_design", 0) / 1000000d;
            ChargeNow = SafeReadInt(path + "charge_now", 0) / 1000000d;
            CurrentNow = SafeReadInt(path + "current_now", 0) / 1000000d;
            EnergyFull = SafeReadInt(path + "energy_full", 0) / 1000000d;
            EnergyFullDesign = SafeReadInt(path + "energy_full_design", 0) / 1000000d;
            EnergyNow = SafeReadInt(path + "energy_now", 0) / 1000000d;
            Health = SafeReadFileContent(path + "health");
            Manufacturer = SafeReadFileContent(path + "manufacturer");
            ModelName = SafeReadFileContent(path + "model_name");
            // A missing present file reads as empty, which is not "0", so the supply counts as
            // present unless the file says 0.
            IsPresent = SafeReadFileContent(path + "present").Trim() != "0";
            SerialNumber = SafeReadFileContent(path + "serial_number");
            Status = SafeReadFileContent(path + "status");
            Technology = SafeReadFileContent(path + "technology");
            // Tenths of a degree become degrees: 253 gives 25.3, and a missing file gives -1.0
            // from the default of -10.
            Temperature = SafeReadInt(path + "temp", -10) / 10d;
            TimeToEmptyAvg = SafeReadInt(path + "time_to_empty_avg", 0);
            TimeToFullAvg = SafeReadInt(path + "time_to_full_avg", 0);
            Type = SafeReadFileContent(path + "type");
            VoltageMaxDesign = SafeReadInt(path + "voltage_max_design", 0) / 1000000d;
            VoltageMinDesign = SafeReadInt(path + "voltage_min_design", 0) / 1000000d;
            VoltageNow = SafeReadInt(path + "voltage_now", 0) / 1000000d;
        }

        public int Capacity { get; set; }

        public double ChargeFull { get; set; }

        public double ChargeFullDesign { get; set; }

        public double ChargeNow { get; set; }

        public double CurrentNow { get; set; }

        public double EnergyFull { get; set; }

        public double EnergyFullDesign { get; set; }

        public double EnergyNow { get; set; }

        public string Health { get; set; }

        public string Manufacturer { get; set; }

        public string ModelName { get; set; }

        public bool IsPresent { get; set; }

        public string SerialNumber { get; set; }

        public string Status { get; set; }

        public string Technology { get; set; }

        public double Temperature { get; set; }

        public int TimeToEmptyAvg { get; set; }

        public int TimeToFullAvg { get; set; }

        public string Type { get; set; }

        public double VoltageMaxDesign { get; set; }

        public double VoltageMinDesign { get; set; }

        public double VoltageNow { get; set; }

        public override string ToString()
        {
            // A present supply whose capacity file was unreadable prints "-1%".
            if (!IsPresent)
                return "N/A";
            return string.Format(NumberFormatInfo.InvariantInfo, "{0}%", Capacity);
        }

        private static string SafeReadFileContent(string filename)
        {
            // Returning early here means a missing file raises no exception. The catch still
            // covers a file that disappears or cannot be read between this check and the open.
            if (!File.Exists(filename))
                return string.Empty;
            try
            {
                string content;
                using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var streamReader = new StreamReader(fileStream))
                {
                    content = streamReader.ReadToEnd();
                }

                // Trimming strips the trailing newline that sysfs files end with, so the "0"
                // comparison and the string properties see bare values.
                return content.Trim();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static int SafeReadInt(string filename, int defaultValue)
        {
            int value;
            // int.TryParse uses the current culture. Any failure, including the empty string
            // returned for a missing file, yields defaultValue.
            return int.TryParse(SafeReadFileContent(filename), out value) ? value : defaultValue;
        }
    }
}
