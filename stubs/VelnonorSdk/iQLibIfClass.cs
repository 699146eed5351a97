/*
 * Stand-in for the IQOPEN library object of the absent VELNONOR .fls reading SDK. It does not read
 * the vendor's format but the stand-in's own text layout of a scan file (the file inside a
 * `<name>.fls` folder, the one the scanner stand-in in ScanCtrlSDKClass.cs writes):
 *
 *   VELNONOR-STANDIN
 *   Attr<type>{ / Name "..." / Value "..." / }     metadata blocks, skipped here
 *   scan <columns> <rows> <horizontal angles valid 0|1>
 *   trigger <time>                                  any number
 *   col <time of first point> <time of last point>  then <rows> lines "x y z reflection"
 *                                                   (metres, reflection 0..2047)
 *
 * with any number of scans, each followed by its columns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace IQOPENLib
{
    public class iQLibIfClass : IiQLibIf
    {
        private sealed class Scan
        {
            public int Cols, Rows;
            public bool AnglesValid;
            public readonly List<long> Triggers = new List<long>();
            public readonly List<(long tFirst, long tLast, double[] xyz, int[] refl)> Columns = new List<(long, long, double[], int[])>();
        }

        private List<Scan> _scans;

        public string License
        {
            get { return null; }
            set { Licence.Refuse("IQOPENLib"); }
        }

        public string BuildType => "stand-in";

        public bool HiResReflection { get; set; }

        public bool HorizontalAnglesValid => _scans != null && _scans.Count > 0 && _scans[0].AnglesValid;

        public string getLibVersion() => typeof(iQLibIfClass).Assembly.GetName().Version.ToString();

        public int load(string fileName)
        {
            if (!File.Exists(fileName))
                return -1;
            var lines = File.ReadAllLines(fileName);
            if (lines.Length == 0 || lines[0].Trim() != "VELNONOR-STANDIN")
                return -2;
            var scans = new List<Scan>();
            for (var i = 1; i < lines.Length; i++)
            {
                var words = lines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                switch (words[0])
                {
                    case "scan":
                        scans.Add(new Scan { Cols = Int(words[1]), Rows = Int(words[2]), AnglesValid = words[3] == "1" });
                        break;
                    case "trigger":
                        scans.Last().Triggers.Add(Long(words[1]));
                        break;
                    case "col":
                        var scan = scans.Last();
                        var xyz = new double[3 * scan.Rows];
                        var refl = new int[scan.Rows];
                        for (var row = 0; row < scan.Rows; row++)
                        {
                            var p = lines[++i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                            xyz[3 * row] = Double(p[0]);
                            xyz[3 * row + 1] = Double(p[1]);
                            xyz[3 * row + 2] = Double(p[2]);
                            refl[row] = Int(p[3]);
                        }
                        scan.Columns.Add((Long(words[1]), Long(words[2]), xyz, refl));
                        break;
                }
            }
            if (scans.Any(s => s.Columns.Count != s.Cols))
                return -3;
            _scans = scans;
            return 0;
        }

        public int unloadScan()
        {
            _scans = null;
            return 0;
        }

        public int getNumScans() => _scans?.Count ?? 0;

        public int getScanNumCols(int scan) => _scans[scan].Cols;

        public int getScanNumRows(int scan) => _scans[scan].Rows;

        public int getXYZScanLine(int scan, int col, int numRows, out double[] xyz, out int[] reflections, out long tFirst, out long tLast)
        {
            xyz = null;
            reflections = null;
            tFirst = tLast = -1;
            if (_scans == null || scan < 0 || scan >= _scans.Count || col < 0 || col >= _scans[scan].Cols || numRows > _scans[scan].Rows)
                return -1;
            var column = _scans[scan].Columns[col];
            xyz = column.xyz.Take(3 * numRows).ToArray();
            reflections = column.refl.Take(numRows).Select(r => HiResReflection ? r : r >> 3).ToArray();
            tFirst = column.tFirst;
            tLast = column.tLast;
            return 0;
        }

        public int getTriggerTimes(int scan, out long[] times)
        {
            times = _scans?[scan].Triggers.ToArray();
            return times == null ? -1 : 0;
        }

        private static int Int(string s) => int.Parse(s, CultureInfo.InvariantCulture);
        private static long Long(string s) => long.Parse(s, CultureInfo.InvariantCulture);
        private static double Double(string s) => double.Parse(s, CultureInfo.InvariantCulture);
    }
}
