/*
 * Holds an SSID and an optional password for a wireless network. IsValid requires a non-blank SSID
 * of at most 32 UTF-8 bytes, while the password is never checked and may be null.
 */
using System;
using System.Text;
using JetBrains.Annotations;

namespace Brimeto.Rw.Core.IMU.Models.Config
{
    /// <summary>
    /// WLAN configuration for IMU or other devices.
    /// </summary>
    public class WlanConfiguration
    {
        /// <summary>
        /// Ctor for deserializer.
        /// </summary>
        [Obsolete("CTOR for deserialization only")]
        public WlanConfiguration()
        {
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="ssid">SSID for the Wi-Fi</param>
        /// <param name="password">password (or not)</param>
        public WlanConfiguration(
            [NotNull]
            string ssid,
            string password = null)
        {
            // Only this public constructor validates; the deserializer constructor and the setters
            // can hold any SSID.
            if (!IsValid(ssid))
            {
                throw new ArgumentException("invalid SSID");
            }

            Ssid = ssid;
            Password = password;
        }

        /// <summary>
        /// SSID
        /// </summary>
        public string Ssid { get; set; }

        /// <summary>
        /// Password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// <c>true</c> for valid SSID.
        /// </summary>
        /// <param name="ssid">the SSID to check</param>
        /// <returns><c>true</c> if the SSID is not blank and has at most 32 UTF-8 bytes</returns>
        public static bool IsValid(string ssid)
        {
            if (string.IsNullOrWhiteSpace(ssid))
            {
                return false;
            }

            // The limit counts UTF-8 bytes, not characters: 16 copies of "ä" give 32 bytes and
            // pass, while 17 copies give 34 bytes and fail.
            byte[] bytes = Encoding.UTF8.GetBytes(ssid);

            // matching device property
            return bytes.Length != 0 && bytes.Length <= 32;
        }
    }
}
