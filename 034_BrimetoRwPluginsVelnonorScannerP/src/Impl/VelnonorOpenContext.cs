/*
 * One IQOPEN library object and, when opened with a file, the scan file loaded into it. Created and
 * used on the dispatcher thread; Dispose unloads the file there. The counts are read once after
 * loading, so they can be read from any thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Plugins.VelnonorScannerPlugin.Main;
using IQOPENLib;

namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin.Impl
{
    internal sealed class VelnonorOpenContext : IDisposable
    {
        private readonly DispatcherThread.DispatcherThread _dispatcher;
        private readonly IiQLibIf _lib;
        private readonly string _fileName;

        public VelnonorOpenContext(DispatcherThread.DispatcherThread dispatcher)
            : this(dispatcher, VelnonorContext.CreateVelnonorOpenLib())
        {
        }

        public VelnonorOpenContext(DispatcherThread.DispatcherThread dispatcher, string fileName, bool hiResReflection)
            : this(dispatcher, VelnonorContext.CreateVelnonorOpenLib(), fileName, hiResReflection)
        {
        }

        /// <summary>Takes a library object that is already created and licensed.</summary>
        internal VelnonorOpenContext(DispatcherThread.DispatcherThread dispatcher, IiQLibIf lib)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            _lib = lib;
        }

        internal VelnonorOpenContext(DispatcherThread.DispatcherThread dispatcher, IiQLibIf lib, string fileName, bool hiResReflection)
            : this(dispatcher, lib)
        {
            _fileName = fileName;
            _lib.HiResReflection = hiResReflection;
            Check(_lib.load(fileName), nameof(IiQLibIf.load), fileName);

            NumScans = _lib.getNumScans();
            for (var scan = 0; scan < NumScans; scan++)
            {
                var cols = GetScanNumCols(scan);
                var rows = GetScanNumRows(scan);
                Columns += cols;
                Rows = Math.Max(Rows, rows);
                NumScanPoints += (long)cols * rows;
            }
        }

        public string LibraryVersion => _lib.getLibVersion();

        public bool IsDisposed { get; private set; }

        public int NumScans { get; }

        public long NumScanPoints { get; }

        public int Columns { get; }

        public int Rows { get; }

        public bool HorizontalAngleIsValid => _lib.HorizontalAnglesValid;

        public int GetScanNumCols(int scan) => _lib.getScanNumCols(scan);

        public int GetScanNumRows(int scan) => _lib.getScanNumRows(scan);

        public long[] GetTriggerTimes()
        {
            var times = new List<long>();
            for (var scan = 0; scan < NumScans; scan++)
            {
                Check(_lib.getTriggerTimes(scan, out var scanTimes), nameof(IiQLibIf.getTriggerTimes), "scan " + scan);
                times.AddRange(scanTimes);
            }
            return times.ToArray();
        }

        /// <summary>
        /// Reads one column of a scan: x, y, z per row, the reflection per row, and the times of the
        /// first and the last point of the column.
        /// </summary>
        public void ReadScanLine(int scan, int col, int numRows, out double[] xyz, out int[] reflections, out long tFirst, out long tLast)
        {
            Check(_lib.getXYZScanLine(scan, col, numRows, out xyz, out reflections, out tFirst, out tLast),
                nameof(IiQLibIf.getXYZScanLine), $"scan {scan} column {col}");
        }

        /// <summary>The metadata attributes written in the scan file.</summary>
        public IEnumerable<VelnonorAttribute> EnumerateAttributes()
        {
            if (_fileName == null)
                return Enumerable.Empty<VelnonorAttribute>();
            return new VelnonorMetadataParser(_fileName).EnumerateAttributes().ToList();
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            _dispatcher.DispatchAndWait(() =>
            {
                if (_fileName != null)
                    _lib.unloadScan();
            });
            IsDisposed = true;
        }

        private static void Check(int result, string call, string info)
        {
            if (result != 0)
                throw new InvalidOperationException($"VELNONOR IQOPENLib {call} returned {result} ({info})");
        }
    }
}
