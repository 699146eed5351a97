/*
 * Loads one station setup from a fixed-width text file of exactly two lines. The first line holds
 * the name, the code and the station coordinate. The second line holds the scale, the orientation
 * in gon and the instrument height. The orientation is then corrected by the first horizontal
 * circle adjustment, in radians, found in a config.cfg file. That config file is located through
 * the file's own directory tree or through the manager's RootPath. A second constructor builds the
 * same object directly from values, without reading any file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.BrimetoAccess.StationFiles
{
    /// <summary>
    /// Represents a station setup that was loaded from a station file
    /// </summary>
    public class StationFile
    {
        /// <summary>
        /// Matched with a case-sensitive StartsWith, so the key must begin the line exactly as
        /// written; the text after it is parsed as the adjustment.
        /// </summary>
        private const string HorizontalCircleAdjustmentKey = "orion.horizontalcircleadjustment=";
        /// <summary>
        /// Holds the orientation read from the file, after the constructor has added any config
        /// adjustment and normalized it.
        /// </summary>
        private readonly Angle _orientation;

        /// <summary>
        /// Loads a station file. The orientation is corrected by the horizontal circle adjustment of the matching config file.
        /// </summary>
        /// <param name="sfm">The manager holding the root directory</param>
        /// <param name="filename">The station file</param>
        public StationFile(StationFileManager sfm, string filename)
        {
            if (!File.Exists(filename))
            {
                throw new ArgumentException($"File: '{filename}' does not exist!", nameof(filename));
            }

            // Looks for config.cfg in three places, in order: the parent of the station file's
            // folder, then "System Files" under RootPath, then the first match anywhere below
            // RootPath. First() throws if no config file exists at all.
            var configFile = Path.Combine(new FileInfo(filename).Directory.Parent.FullName, "config.cfg");
            if (!File.Exists(configFile))
            {
                configFile = Path.Combine(sfm.RootPath, "System Files", "config.cfg");
                if (!File.Exists(configFile))
                {
                    configFile = Directory.GetFiles(sfm.RootPath, "config.cfg", SearchOption.AllDirectories).First();
                }
            }

            Filename = Path.GetFileName(filename);
            CreateDate = new FileInfo(filename).CreationTime;

            // ToArray forces the lazy reader to run, so the station file is closed before the
            // config file is opened.
            var lines = SafeReadLines(filename).ToArray();
            if (lines.Length != 2)
            {
                throw new ArgumentException($"File: '{filename}' has not the proper format!", nameof(filename));
            }

            // Columns are fixed: Parse takes a Substring at the given start and length and trims
            // it, so a line that is too short throws ArgumentOutOfRangeException.
            Name = Parse(lines, 0, 21, 16);
            Code = Parse(lines, 0, 37, 10);
            // The axis labels in columns 49 and 72 decide which value goes first in Point3D. With
            // "X" at 49 and "Y" at 72, the value after the "Y" label becomes the first component.
            // If neither label order matches, Coordinate stays at its default value.
            if (Parse(lines, 0, 49, 2) == "X" && Parse(lines, 0, 72, 2) == "Y")
            {
                Coordinate = new Point3D(
                    double.Parse(Parse(lines, 0, 74, 15), CultureInfo.InvariantCulture),
                    double.Parse(Parse(lines, 0, 51, 15), CultureInfo.InvariantCulture),
                    double.Parse(Parse(lines, 0, 97, 15), CultureInfo.InvariantCulture));
            }
            else if (Parse(lines, 0, 49, 2) == "Y" && Parse(lines, 0, 72, 2) == "X")
            {
                Coordinate = new Point3D(
                    double.Parse(Parse(lines, 0, 51, 15), CultureInfo.InvariantCulture),
                    double.Parse(Parse(lines, 0, 74, 15), CultureInfo.InvariantCulture),
                    double.Parse(Parse(lines, 0, 97, 15), CultureInfo.InvariantCulture));
            }

            Scale = double.Parse(Parse(lines, 1, 51, 15), CultureInfo.InvariantCulture);
            InstrumentHeight = double.Parse(Parse(lines, 1, 97, 15), CultureInfo.InvariantCulture);
            // The file stores the orientation in gon, while the config adjustment below is read in
            // radians.
            _orientation = Angle.FromGon(double.Parse(Parse(lines, 1, 74, 15), CultureInfo.InvariantCulture));

            // Only the first matching config line is applied, and the early return disposes the
            // lazy reader. For example, 100 gon plus an adjustment of π/2 rad gives 200 gon before
            // normalizing. Without a matching line, the orientation stays as read.
            foreach (var line in SafeReadLines(configFile))
            {
                if (!line.StartsWith(HorizontalCircleAdjustmentKey))
                {
                    continue;
                }
                var adjustment = double.Parse(line.Replace(HorizontalCircleAdjustmentKey, ""), CultureInfo.InvariantCulture);
                _orientation += Angle.FromRad(adjustment);
                _orientation = _orientation.Normalize();
                return;
            }
        }

        /// <summary>
        /// Used for setups built in memory. Filename is empty, no config file is consulted, and the
        /// orientation is taken exactly as given.
        /// </summary>
        public StationFile(string name, string code, DateTime creationDate, Point3D station, double instrumentHeight, double scale, Angle orientation)
        {
            Filename = string.Empty;
            Name = name;
            Code = code;
            CreateDate = creationDate;
            Coordinate = station;
            InstrumentHeight = instrumentHeight;
            Scale = scale;
            _orientation = orientation;
        }

        /// <summary>
        /// Reads all lines of a file while allowing other processes to keep writing to it
        /// </summary>
        private IEnumerable<string> SafeReadLines(string path)
        {
            // The iterator opens the file only when it is enumerated, and closes it when
            // enumeration ends or is abandoned.
            using (var csv = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(csv))
            {
                while (!sr.EndOfStream)
                {
                    yield return sr.ReadLine();
                }
            }
        }

        private string Parse(string[] lines, int line, int start, int length)
        {
            return lines[line].Substring(start, length).Trim();
        }

        public string Filename { get; }

        public DateTime CreateDate { get; }

        public string Name { get; }

        public string Code { get; }

        public Point3D Coordinate { get; }

        public double InstrumentHeight { get; }

        public double Scale { get; }

        public Angle Orientation => _orientation;
    }
}
