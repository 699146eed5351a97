/*
 * Writes an alignment's geometry to fixed-column ASCII text files with CRLF line endings and
 * invariant-culture numbers. Each instance writer first checks that the matching source path is
 * set and exists. It then reloads the horizontal, kilometre, vertical or cant elements from that
 * file through AlignmentdataHandling, optionally cuts them to a station range with AlignmentTrim,
 * and passes the list to the matching static writer. Gauge widening and precamber are written from
 * data already held by the alignment instead of from a file. SaveAll runs every writer with one
 * shared file name prefix, and a writer with nothing to write creates no file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JalneLin.Calculations;

using ASTCalc;

using static SurvComCE.Berechnung.CTrasse;
using Brimeto.Rw.JalneLin;
using Brimeto.Rw.JalneLin.IO.Export;
using Brimeto.Rw.JalneLin.Interfaces;
using SurvComCE.CAlignmStruct;
using SurvComCE.CCommon;

namespace JalneLin.IO.Export
{
    /// <summary>
    /// Aligment Export 
    /// </summary>
    public class AlignmentExport
    {
        /// <summary>
        /// Source of every file path and in-memory data set used by the instance writers; set once
        /// in the constructor and never replaced.
        /// </summary>
        private readonly Alignment _alignment;

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="alignment">Alignment</param>
        public AlignmentExport(Alignment alignment)
        {
            _alignment = alignment;
        }

        /// <summary>
        /// Save all Alignmentfiles with the given filename
        /// </summary>
        /// <param name="prefix">filename prefix</param>
        public void SaveAll(string prefix)
        {
            // NaN for both bounds selects the untrimmed branch of every writer.
            this.SaveAll(prefix, double.NaN, double.NaN);
        }

        /// <summary>
        /// Save all Alignmentfile in <see cref="Alignment"/>
        /// </summary>
        /// <param name="prefix">File prefix</param>
        /// <param name="minStation">Minimum station</param>
        /// <param name="maxStation">maximum station</param>
        /// <exception cref="ArgumentException"><paramref name="minStation"/> or <paramref name="maxStation"/> isNaN, but not both!</exception>
        public void SaveAll(string prefix, double minStation, double maxStation)
        {
            // Each call is independent: a missing source file skips only that output. The names
            // differ only by extension, e.g. prefix "line1" gives line1.tdt, line1.km.tdt,
            // line1.hdt, line1.udt, line1.spa and line1.prc.
            this.SaveTdt(string.Format("{0}.tdt", prefix), minStation, maxStation);
            this.SaveKmTdt(string.Format("{0}.km.tdt", prefix), minStation, maxStation);
            this.SaveHdt(string.Format("{0}.hdt", prefix), minStation, maxStation);
            this.SaveUdt(string.Format("{0}.udt", prefix), minStation, maxStation);
            this.SaveSpa(string.Format("{0}.spa", prefix), minStation, maxStation);
            this.SavePrc(string.Format("{0}.prc", prefix), minStation, maxStation);
        }

        /// <summary>
        /// Save horizontal alignment
        /// </summary>
        /// <remarks>both params must be NaN or not NaN</remarks>
        /// <param name="filename">Filename</param>
        /// <param name="minStation">Minimum station</param>
        /// <param name="maxStation">Maximum station</param>
        /// <exception cref="ArgumentException"><paramref name="minStation"/> or <paramref name="maxStation"/> isNaN, but not both!</exception>
        public void SaveTdt(string filename, double minStation, double maxStation)
        {
            // A null path also returns here, because File.Exists returns false for null. The NaN
            // check below runs only after this, so a mixed NaN pair with no source file returns
            // without an exception.
            if (this.Alignment.HorAlignmentFile == string.Empty || !System.IO.File.Exists(this.Alignment.HorAlignmentFile))
                return;

            if (!double.IsNaN(minStation) && !double.IsNaN(maxStation))
            {
                var adh = new AlignmentdataHandling();
                adh.GetHorizontalAlignmentListFromTDT(this.Alignment.HorAlignmentFile);
                // Min and Max let the bounds be passed in either order, so (500, 200) and (200,
                // 500) both keep the range 200 to 500.
                var items = AlignmentTrim.GetTrimmedList(adh.HorizontalAlignmentList, Math.Min(minStation, maxStation), Math.Max(minStation, maxStation));
                SaveTdt(filename, items);
            }
            else if (double.IsNaN(minStation) && double.IsNaN(maxStation))
            {
                var adh = new AlignmentdataHandling();
                adh.GetHorizontalAlignmentListFromTDT(this.Alignment.HorAlignmentFile);
                SaveTdt(filename, adh.HorizontalAlignmentList);
            }
            else
            {
                // Reached when exactly one bound is NaN; nothing has been written at this point.
                throw new ArgumentException("minStation OR maxStation isNaN, but not both!");
            }
        }
        /// <summary>
        /// Save horizontal km alignment
        /// </summary>
        /// <remarks>both params must be NaN or not NaN</remarks>
        /// <param name="filename">Filename</param>
        /// <param name="minStation">Minimum station</param>
        /// <param name="maxStation">Maximum station</param>
        /// <exception cref="ArgumentException"><paramref name="minStation"/> or <paramref name="maxStation"/> isNaN, but not both!</exception>
        public void SaveKmTdt(string filename, double minStation, double maxStation)
        {
            // The kilometre horizontal file is read and written with the same tdt reader and
            // writer as the plain horizontal file.
            if (this.Alignment.HorAlignmentKmFile == string.Empty || !System.IO.File.Exists(this.Alignment.HorAlignmentKmFile))
                return;

            // This writer always maps the bounds through Alignment.LocalToInternalChainage before
            // trimming; the vertical and cant writers do so when their data refer to the chainage.
            if (!double.IsNaN(minStation) && !double.IsNaN(maxStation))
            {
                // Convert stations inside to internal
                minStation = Alignment.LocalToInternalChainage(minStation);
                maxStation = Alignment.LocalToInternalChainage(maxStation);

                var adh = new AlignmentdataHandling();
                adh.GetHorizontalAlignmentListFromTDT(this.Alignment.HorAlignmentKmFile);
                var items = AlignmentTrim.GetTrimmedList(adh.HorizontalAlignmentList, Math.Min(minStation, maxStation), Math.Max(minStation, maxStation));
                SaveTdt(filename, items);
            }
            else if (double.IsNaN(minStation) && double.IsNaN(maxStation))
            {
                var adh = new AlignmentdataHandling();
                adh.GetHorizontalAlignmentListFromTDT(this.Alignment.HorAlignmentKmFile);
                SaveTdt(filename, adh.HorizontalAlignmentList);
            }
            else
            {
                throw new ArgumentException("minStation OR maxStation isNaN, but not both!");
            }
        }

        /// <summary>
        /// Save vertical alignment
        /// </summary>
        /// <remarks>both params must be NaN or not NaN</remarks>
        /// <param name="filename">Filename</param>
        /// <param name="minStation">Minimum station</param>
        /// <param name="maxStation">Maximum station</param>
        /// <exception cref="ArgumentException"><paramref name="minStation"/> or <paramref name="maxStation"/> isNaN, but not both!</exception>
        public void SaveHdt(string filename, double minStation, double maxStation)
        {
            if (this.Alignment.VertAlignmentFile == string.Empty || !System.IO.File.Exists(this.Alignment.VertAlignmentFile))
                return;

            if (!double.IsNaN(minStation) && !double.IsNaN(maxStation))
            {
                // Grades that refer to the chainage have internal stations.
                if (this.Alignment.GradBezugZuKmtr)
                {
                    minStation = Alignment.LocalToInternalChainage(minStation);
                    maxStation = Alignment.LocalToInternalChainage(maxStation);
                }
                var adh = new AlignmentdataHandling();
                adh.GetVerticalAlignmentListFromHDT(this.Alignment.VertAlignmentFile);
                // Same trimming as the horizontal writer, applied to the vertical elements read
                // from the hdt file.
                var items = AlignmentTrim.GetTrimmedList(adh.VertikalAlignmentList, Math.Min(minStation, maxStation), Math.Max(minStation, maxStation));
                SaveHdt(filename, items);
            }
            else if (double.IsNaN(minStation) && double.IsNaN(maxStation))
            {
                var adh = new AlignmentdataHandling();
                adh.GetVerticalAlignmentListFromHDT(this.Alignment.VertAlignmentFile);
                SaveHdt(filename, adh.VertikalAlignmentList);
            }
            else
            {
                throw new ArgumentException("minStation OR maxStation isNaN, but not both!");
            }
        }

        /// <summary>
        /// Save Cant alignment
        /// </summary>
        /// <remarks>both params must be NaN or not NaN</remarks>
        /// <param name="filename">Filename</param>
        /// <param name="minStation">Minimum station</param>
        /// <param name="maxStation">Maximum station</param>
        /// <exception cref="ArgumentException"><paramref name="minStation"/> or <paramref name="maxStation"/> isNaN, but not both!</exception>
        public void SaveUdt(string filename, double minStation, double maxStation)
        {
            if (this.Alignment.CantAlignmentFile == string.Empty || !System.IO.File.Exists(this.Alignment.CantAlignmentFile))
                return;

            if (!double.IsNaN(minStation) && !double.IsNaN(maxStation))
            {
                // Cant that refers to the chainage has internal stations.
                if (this.Alignment.UeBezugZuKmtr)
                {
                    minStation = Alignment.LocalToInternalChainage(minStation);
                    maxStation = Alignment.LocalToInternalChainage(maxStation);
                }
                var adh = new AlignmentdataHandling();
                adh.GetCantAlignmentListFromUDT(this.Alignment.CantAlignmentFile);
                // Same trimming again, applied to the cant elements read from the udt file.
                var items = AlignmentTrim.GetTrimmedList(adh.CantAlignmentList, Math.Min(minStation, maxStation), Math.Max(minStation, maxStation));
                SaveUdt(filename, items);
            }
            else if (double.IsNaN(minStation) && double.IsNaN(maxStation))
            {
                var adh = new AlignmentdataHandling();
                adh.GetCantAlignmentListFromUDT(this.Alignment.CantAlignmentFile);
                SaveUdt(filename, adh.CantAlignmentList);
            }
            else
            {
                throw new ArgumentException("minStation OR maxStation isNaN, but not both!");
            }
        }

        /// <summary>
        /// Save gauge extension file
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <param name="minStation">Minimum station</param>
        /// <param name="maxStation">Maximum station</param>
        public void SaveSpa(string filename, double minStation, double maxStation)
        {
            // As with the other writers, an empty or missing gauge widening path means no spa
            // output.
            if (this.Alignment.GaugeExtensionFile == string.Empty || !System.IO.File.Exists(this.Alignment.GaugeExtensionFile))
                return;

            // Writes the elements taken from Alignment.Achse.A rather than rereading
            // GaugeExtensionFile; the existence check above only decides whether anything is
            // written. With both bounds set, the points in the range are kept together with the
            // one before and the one after it, so the widening is described up to both ends.
            var all = this.Alignment.Achse.A;
            SaveSpa(filename, double.IsNaN(minStation) || double.IsNaN(maxStation) ? all : all.Where((a, i) =>
                (i + 1 < all.Count ? all[i + 1] : a).station >= Math.Min(minStation, maxStation) &&
                (i > 0 ? all[i - 1] : a).station <= Math.Max(minStation, maxStation)));
        }

        /// <summary>
        /// Save precamber file
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <param name="minStation">Minimum station</param>
        /// <param name="maxStation">Maximum station</param>
        public void SavePrc(string filename, double minStation, double maxStation)
        {
            if (this.Alignment.PrecamberFile == string.Empty || !System.IO.File.Exists(this.Alignment.PrecamberFile))
                return;

            // Likewise writes the alignment's Precamber records, not the contents of
            // PrecamberFile. With both bounds set, only the records whose span reaches into the
            // range are written.
            var all = this.Alignment.Precamber;
            SavePrc(filename, double.IsNaN(minStation) || double.IsNaN(maxStation) ? all : all.Where(r =>
                r.Chainage + r.Length / 2 >= Math.Min(minStation, maxStation) &&
                r.Chainage - r.Length / 2 <= Math.Max(minStation, maxStation)));
        }

        /// <summary>
        /// Alignment
        /// </summary>
        public Alignment Alignment { get { return _alignment; } }

        /// <summary>
        /// Save horizontal alignment <c>tdt</c>
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <param name="elements">Elements</param>
        public static void SaveTdt(string filename, IEnumerable<HorAlignment> elements)
        {
            // An empty sequence returns before the StreamWriter is created. No file is made, and
            // an existing file with that name is left unchanged.
            if (!elements.Any())
                return;

            // The false argument replaces any existing file of that name instead of appending to
            // it.
            using (var fs = new System.IO.StreamWriter(filename, false, System.Text.Encoding.ASCII))
            {
                // Set explicitly so every file gets CRLF endings whatever Environment.NewLine is
                // on the running platform.
                fs.NewLine = "\r\n";
                // A fixed first line is always written ahead of the element lines.
                fs.WriteLine("     0.000000       0.000000       0.000000    0.00000000 0     0.000000      0.0000      0.0000");
                foreach (var item in elements)
                {
                    // Columns are right-aligned to fixed widths. The bearing is converted from
                    // radians to gon (200/π per radian), so π/2 rad is written as 100.00000000.
                    // The element type goes out as its integer enum value.
                    var tempLine = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,13:F6} {1,14:F6} {2,14:F6} {3,13:F8} {4} {5,12:F6} {6,11:F4} {7,11:F4}",
                        item.Station,
                        item.East,
                        item.North,
                        item.Bearing * (200.0 / Math.PI),
                        (int)item.Element,
                        item.Length,
                        item.StartRadius,
                        item.Endradius);
                    fs.WriteLine(tempLine);
                }
            }
        }

        /// <summary>
        /// Save vertical alignment <c>hdt</c>
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <param name="elements">Elements</param>
        public static void SaveHdt(string filename, IEnumerable<VertAlignment> elements)
        {
            if (!elements.Any())
                return;

            using (var fs = new System.IO.StreamWriter(filename, false, System.Text.Encoding.ASCII))
            {
                fs.NewLine = "\r\n";
                // The first line holds the element count minus one, e.g. 5 for a list of six
                // elements.
                fs.WriteLine(elements.Count() - 1);
                foreach (var item in elements)
                {
                    // The last element gets 999 in the radius column instead of its own Radius;
                    // every other element writes its Radius. The last element is found by
                    // comparing each item with elements.Last().
                    var tempLine = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,15:F6} {1,16:F6} {2,15:F6}",
                        item.Station,
                        item.Height,
                        (elements.Last() == item) ? 999 : item.Radius);
                    fs.WriteLine(tempLine);
                }
            }
        }

        /// <summary>
        /// Save cant alignment <c>udt</c>
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <param name="elements">Elements</param>
        public static void SaveUdt(string filename, IEnumerable<CantAlignment> elements)
        {
            if (!elements.Any())
                return;

            using (var fs = new System.IO.StreamWriter(filename, false, System.Text.Encoding.ASCII))
            {
                fs.NewLine = "\r\n";
                foreach (var item in elements)
                {
                    // Station is written with four decimals here, against six in tdt and hdt. The
                    // element type is written as its integer value in a 7-wide column.
                    var tempLine = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,14:F4} {1,7:F4} {2,7:F4} {3,7:F4} {4,7:F4} {5,7}",
                        item.Station,
                        item.LateralDistanceLeft,
                        item.CantLeft,
                        item.LateralDistanceRight,
                        item.CantRight,
                        (int)item.Element);
                    fs.WriteLine(tempLine);
                }
            }
        }

        /// <summary>
        /// Save gauge extension <c>spa</c>
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <param name="elements">Elements</param>
        public static void SaveSpa(string filename, IEnumerable<ELEMENT_AW> elements)
        {
            if (!elements.Any())
                return;

            using (var fs = new System.IO.StreamWriter(filename, false, System.Text.Encoding.ASCII))
            {
                fs.NewLine = "\r\n";
                foreach (var item in elements)
                {
                    // One line per element: station, then Awlinks and Awrechts, each with four
                    // decimals.
                    var tempLine = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,12:F4} {1,7:F4} {2,7:F4}",
                        item.station,
                        item.Awlinks,
                        item.Awrechts);
                    fs.WriteLine(tempLine);
                }
            }
        }

        /// <summary>
        /// Save precamber <c>prc</c>
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <param name="elements">Elements</param>
        public static void SavePrc(string filename, IEnumerable<IPrecamberRecord> elements)
        {
            if (!elements.Any())
                return;

            // The prc layout is left entirely to PrecamberWriter; the sequence is turned into a
            // list before it is passed on. The writer records a failure instead of throwing, so it
            // is raised here like a failure of the other writers.
            var precamberWriter = new PrecamberWriter();
            if (!precamberWriter.Write(elements.ToList(), filename))
                throw new System.IO.IOException(string.Join(Environment.NewLine, precamberWriter.Errors));
        }
    }
}
