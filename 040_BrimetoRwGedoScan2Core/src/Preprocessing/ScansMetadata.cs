/*
 * Holds the scan count, the total point count and the per-device trigger lists of a prepared scan
 * set, and decodes a device id from a scan name. Trigger lists are copied into arrays at
 * construction and are looked up by device id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Rw.GedoScan2.Core.Preprocessing
{
    public class ScansMetadata
    {
        #region Private fields
        private readonly IReadOnlyDictionary<int, long[]> _triggers;
        #endregion

        #region Constructor
        /// <summary>
        /// Puts all triggers under device id 0.
        /// </summary>
        internal ScansMetadata(int numScans, IEnumerable<long> triggers, long pointCount)
        {
            _triggers = new Dictionary<int, long[]>
            {
                { 0, triggers.ToArray() }
            };
            NumScans = numScans;
            PointCount = pointCount;
        }

        public ScansMetadata(int numScans,
            IDictionary<int, List<long>> triggerMap,
            long pointCount)
        {
            // Devices with null or empty trigger lists are left out, so DeviceIds lists only
            // devices that have triggers.
            _triggers = triggerMap
                .Where(w => w.Value != null && w.Value.Count > 0)
                .ToDictionary(k => k.Key, v => v.Value.ToArray());
            NumScans = numScans;
            PointCount = pointCount;
        }
        #endregion

        #region Public properties
        public int[] DeviceIds => _triggers.Keys.ToArray();
        public int NumScans { get; }
        public long PointCount { get; }
        #endregion

        #region Public methods

        public long[] GetTriggers(int deviceId)
        {
            // Unknown ids give an empty array instead of an error; known ids return the stored
            // array itself.
            if (!_triggers.TryGetValue(deviceId, out long[] res))
            {
                return Array.Empty<long>();
            }
            return res;
        }

        public override string ToString()
        {
            // Trigger counts joined with '+', e.g. "120+98" for two devices.
            string triggerCounts = string.Join<int>('+', _triggers.Select(s => s.Value.Length));
            int deviceCount = _triggers.Count;
            return $"{NumScans} scans with {PointCount} points and {triggerCounts} tiggers from {deviceCount} device(s)";
        }

        /// <summary>
        /// Reads the digit after a trailing '#': "scan#3" gives 3, while null, "scan" and "scan#x"
        /// give 0.
        /// </summary>
        public static int DecodeDeviceId(string scanName)
        {
            if (scanName is null)
            {
                return 0;
            }

            int n = scanName.Length;
            if (n < 2) { return 0; }
            if (scanName[n - 2] != '#') { return 0; }
            char c = scanName[n - 1];
            if (!char.IsDigit(c)) { return 0; }
            return (int)char.GetNumericValue(c);
        }

        #endregion
    }
}
