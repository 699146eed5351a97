/*
 * Holds a job's reference points, keyed by name, and an ordered set of lines.
 * GatherDistinctTotalStationPoints checks the tolerance first. It then passes the same
 * caller-owned list and tolerance to every line and afterwards to every reference point, so one
 * list gathers the results from all of them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles
{
    public class GedoRecJobFile
    {
        internal GedoRecJobFile(Dictionary<string, TotalStationPoint> referencePoints, IEnumerable<GedoRecLine> lines) {
            ReferencePoints = referencePoints;
            // The lines are copied into an array once, so Lines can be enumerated repeatedly
            // without running the source sequence again.
            _lines          = lines.ToArray();
        }

        public Dictionary<string, TotalStationPoint> ReferencePoints { get; }
        public IEnumerable<GedoRecLine>              Lines           => _lines;
        private readonly GedoRecLine[]               _lines;

        public void GatherDistinctTotalStationPoints(IList<Point3D> totalStations, double tolerance) {
            if (totalStations == null) { throw new ArgumentNullException(nameof(totalStations)); }
            // The tolerance must be finite and non-negative; zero is accepted.
            if (double.IsNaN(tolerance) || double.IsInfinity(tolerance) || tolerance < 0) {
                throw new ArgumentOutOfRangeException(nameof(tolerance));
            }
            foreach (var l in Lines) {
                l.GatherDistinctTotalStationPoints(totalStations, tolerance);
            }
            foreach (var rp in ReferencePoints.Values) {
                rp.GatherDistinctTotalStationPoints(totalStations, tolerance);
            }
        }

        /// <summary>
        /// Reference points are reported as "Topo points", for example "Job with 12 Topo points and
        /// 3 lines".
        /// </summary>
        public override string ToString() => string.Format(NumberFormatInfo.InvariantInfo, "Job with {0} Topo points and {1} lines", ReferencePoints.Count, _lines.Length);

    }
}
