/*
 * Holds the identification strings read from the SD card information block: manufacturer, model,
 * date, hardware and firmware revision, and an optional serial number. All values are set once
 * through the constructor and are read-only afterwards, since the setters are private.
 */
using JetBrains.Annotations;

namespace Brimeto.Rw.Core.IMU.Models.Config
{
    /// <summary>
    /// SD card IMU information block.
    /// </summary>
    public class ImuSdInformation
    {
        /// <summary>
        /// Manufacturer ID.
        /// </summary>
        [NotNull] public string Manufacturerid { get; private set; }

        /// <summary>
        /// Model name.
        /// </summary>
        [NotNull] public string ModelName { get; private set; }

        /// <summary>
        /// Manufacturing date.
        /// </summary>
        [NotNull] public string Date { get; private set; }

        /// <summary>
        /// IMU hardware revision.
        /// </summary>
        [NotNull] public string HardwareRevision { get; private set; }

        /// <summary>
        /// Firmware revision of the IMU.
        /// </summary>
        [NotNull] public string FirmwareRevision { get; private set; }

        /// <summary>
        /// Serial number of the IMU.
        /// </summary>
        [CanBeNull] public string SdSerialNumber { get; private set; }

        /// <summary>
        /// Constructor for the SD IMU information.
        /// </summary>
        /// <param name="manufacturerId">manufacturer ID</param>
        /// <param name="name">model name</param>
        /// <param name="date">manufacturing date</param>
        /// <param name="hardwareRevision">IMU hardware revision</param>
        /// <param name="firmwareRevision">IMU firmware revision</param>
        /// <param name="serialNumber">IMU serialnumber (can be null)</param>
        public ImuSdInformation(
            [NotNull] string manufacturerId,
            [NotNull] string name,
            [NotNull] string date,
            [NotNull] string hardwareRevision,
            [NotNull] string firmwareRevision,
            [CanBeNull] string serialNumber)
        {
            // Values are stored as given. The NotNull and CanBeNull attributes only guide static
            // analysis, so no null check happens at run time, and a null passed for a NotNull
            // parameter is kept.
            Manufacturerid = manufacturerId;
            ModelName = name;
            Date = date;
            HardwareRevision = hardwareRevision;
            FirmwareRevision = firmwareRevision;
            // SdSerialNumber is the only property callers should expect to be null.
            SdSerialNumber = serialNumber;
        }
    }
}
