/*
 * Defines the contract the plugin uses to read a scan file: its dimensions, metadata and a lazy
 * sequence of scan lines. The total point count equals the number of lines times the points per
 * line.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.Plugins.CaldeBex.Extern.Types;
using Brimeto.Rw.Plugins.Models;

namespace Brimeto.Rw.Plugins.CaldeBex.Internal
{
    internal interface IBrimetoZippedScanFileApi : IDisposable
    {
        /// <summary>The filename.</summary>
        string Filename { get; }

        /// <summary>The total points.</summary>
        long NumPointsTotal { get; }
        int NumberScanPointsPerLine { get; }
        int NumberScanLines { get; }
        TzfScanInformation Metadata { get; }

        bool IsDisposed { get; }

        IEnumerable<RawScanPoint[]> GetXyzScanPoints();
    }
}
