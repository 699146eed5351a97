/*
 * Describes the system, IMU and board identity that maps to fixed EEPROM entries, and builds
 * validated instances for writing those entries. EepromData checks the four strings with
 * ValidateEepromString and then the board version, and uses the private constructor, which fills
 * only the five EEPROM fields. The public full constructor chains to the same private one and adds
 * the board serial number, build date and versions, all without validation. HasEepromData reports
 * whether those five EEPROM fields are present, treating null or empty strings and a null board
 * version as missing, so an instance fresh from EepromData passes it.
 */
using System;
using System.Linq;

namespace Brimeto.Rw.Core.IMU.Models.Config
{
    /// <summary>
    /// Information about system, IMU and board.
    /// </summary>
    /// <remarks>
    /// Corresponds to predefined entires in the binary EEPROM of the IMU.
    /// </remarks>
    public class ImuSystemInformation
    {
        /// <summary>
        /// Creates <see cref="ImuSystemInformation"/> for writing EEPROM data (EEPROM settings only).
        /// You have to first stop the measurements before doing EEPROM write.
        /// </summary>
        /// <param name="systemSerialNumber">serial number of the system</param>
        /// <param name="imuVendor">the name of the vendor for the IMU</param>
        /// <param name="imuModel">the model name of the IMU</param>
        /// <param name="imuSerialNumber">the serial umber of the IMU</param>
        /// <param name="boardVersion">the board version of the IMU</param>
        /// <returns>a new instance of <see cref="ImuSystemInformation"/></returns>
        /// <exception cref="ArgumentException">some data is missing or does not match.</exception>
        /// <exception cref="ArgumentNullException"><c>null</c> provided somewhere</exception>
        public static ImuSystemInformation EepromData(
            string systemSerialNumber,
            string imuVendor,
            string imuModel,
            string imuSerialNumber,
            Version boardVersion)
        {
            // validate
            // All pre-defined EEPROM strings must contain only one-byte ASCII characters and have at most 32 bytes.
            ValidateEepromString(systemSerialNumber);
            // The strings are checked in parameter order and the first failing one throws, so an
            // invalid vendor is reported even if later values are also bad.
            ValidateEepromString(imuVendor);
            ValidateEepromString(imuModel);
            ValidateEepromString(imuSerialNumber);

            // The board version is checked only after all strings pass, and it is the one case
            // reported as ArgumentNullException; a null string raises a plain ArgumentException
            // from ValidateEepromString.
            if (boardVersion == null)
            {
                throw new ArgumentNullException(nameof(boardVersion));
            }

            return new ImuSystemInformation(
                systemSerialNumber,
                imuVendor,
                imuModel,
                imuSerialNumber,
                boardVersion);
        }

        /// <summary>
        /// Rejects a value that cannot be stored as a one-byte ASCII EEPROM entry. The checks run
        /// in this order: null or blank, non-ASCII, then length. Each throws an ArgumentException
        /// naming the first rule broken.
        /// </summary>
        private static void ValidateEepromString(string s)
        {
            // Trim makes a value of only spaces count as empty, but leading or trailing spaces on
            // a non-blank value are kept and count toward the length.
            if (s == null || s.Trim().Length == 0)
            {
                throw new ArgumentException("null or empty string");
            }

            // Any character above 127 fails, for example "Ä1"; code point 127 itself still passes.
            if (s.Any(c => c > 127))
            {
                throw new ArgumentException("non-ascii: " + s);
            }

            // Every character is now at most 127, so each takes exactly one byte and 32 characters
            // equal the 32-byte limit; a 33-character serial number throws.
            if (s.Length > 32)
            {
                throw new ArgumentException("too long: " + s);
            }
        }

        /// <summary>
        /// Constructor for deserializer only.
        /// </summary>
        [Obsolete("ctor for deserializer only")]
        public ImuSystemInformation()
        {
        }

        /// <summary>
        /// Shared by EepromData and the full constructor. It does no validation itself and leaves
        /// the board serial number, build date and the two versions at their defaults.
        /// </summary>
        private ImuSystemInformation(
            string systemSerialNumber,
            string imuVendor,
            string imuModel,
            string imuSerialNumber,
            Version boardVersion)
        {
            SystemSerialNumber = systemSerialNumber;
            ImuVendor = imuVendor;
            ImuModel = imuModel;
            ImuSerialNumber = imuSerialNumber;
            BoardVersion = boardVersion;
        }

        /// <summary>
        /// Full constructor.
        /// </summary>
        /// <param name="systemSerialNumber">serial number of the system</param>
        /// <param name="imuVendor">the name of the vendor for the IMU</param>
        /// <param name="imuModel">the model name of the IMU</param>
        /// <param name="imuSerialNumber">the serial umber of the IMU</param>
        /// <param name="boardSerialNumber">the serial umber of the IMU board</param>
        /// <param name="boardVersion">the board version of the IMU</param>
        /// <param name="linuxBuildDate">the linux build date</param>
        /// <param name="embeddedVersion">the build version of embedded linux</param>
        /// <param name="firmwareVersion">the version of the firmware</param>
        public ImuSystemInformation(
            string systemSerialNumber,
            string imuVendor,
            string imuModel,
            string imuSerialNumber,
            string boardSerialNumber,
            Version boardVersion,
            DateTimeOffset linuxBuildDate,
            Version embeddedVersion,
            Version firmwareVersion) : this(
            systemSerialNumber,
            imuVendor,
            imuModel,
            imuSerialNumber,
            boardVersion)
        {
            // These four values come only through this constructor or the setters, and they are
            // not part of the check in HasEepromData.
            BoardSerialNumber = boardSerialNumber;
            LinuxBuildDate = linuxBuildDate;
            EmbeddedVersion = embeddedVersion;
            FirmwareVersion = firmwareVersion;
        }

        /// <summary>
        /// Serial number of the system.
        /// </summary>
        public string SystemSerialNumber { get; set; }

        /// <summary>
        /// Vendor.
        /// </summary>
        public string ImuVendor { get; set; }

        /// <summary>
        /// Model.
        /// </summary>
        public string ImuModel { get; set; }

        /// <summary>
        /// Serial number of the IMU.
        /// </summary>
        public string ImuSerialNumber { get; set; }

        /// <summary>
        /// Serial number of the IMU board.
        /// </summary>
        public string BoardSerialNumber { get; set; }

        /// <summary>
        /// Version of the board.
        /// </summary>
        /// <example>e.g. 21.04</example>
        public Version BoardVersion { get; set; }

        /// <summary>
        /// Date when the Linux version was build.
        /// </summary>
        /// <example>e.g. 20-06-2020</example>
        public DateTimeOffset LinuxBuildDate { get; set; }

        /// <summary>
        /// Version of embedded linux.
        /// </summary>
        /// <example>e.g. 1.01.025</example>
        public Version EmbeddedVersion { get; set; }

        /// <summary>
        /// Firmware version.
        /// </summary>
        public Version FirmwareVersion { get; set; }

        /// <summary>
        /// <c>true</c> if EEPROM data is available.
        /// </summary>
        public bool HasEepromData()
            => !(string.IsNullOrEmpty(SystemSerialNumber) || string.IsNullOrEmpty(ImuVendor) ||
                 string.IsNullOrEmpty(ImuModel) || string.IsNullOrEmpty(ImuSerialNumber) ||
                 (BoardVersion == null));

        /// <inheritdoc />
        public override string ToString()
            => $"Vendor='{ImuVendor}', Model='{ImuModel}', SN(IMU)='{ImuSerialNumber}', SN(Sys)='{SystemSerialNumber}', HwRev={BoardVersion}";
    }
}
