/*
 * Immutable raw scan line: a unique id plus the points copied from the given list into an array,
 * so later changes to the list do not reach it; a null list throws.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.Plugins.Models;

namespace Brimeto.Rw.GedoScan2.Core.Preprocessing.Internal
{
    public sealed class RawScanLine
    {
        #region Constructor
        public RawScanLine(int uniqueId, List<RawScanPoint> scanPoints)
        {
            if (scanPoints is null)
            {
                throw new ArgumentNullException(nameof(scanPoints));
            }
            UniqueId = uniqueId;
            ScanPoints = scanPoints.ToArray();
        }
        #endregion

        #region Public properties
        public int UniqueId { get; }
        public RawScanPoint[] ScanPoints { get; }
        #endregion
    }
}
