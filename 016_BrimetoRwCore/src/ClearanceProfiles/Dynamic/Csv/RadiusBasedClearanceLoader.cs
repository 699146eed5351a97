/*
 * Reads semicolon-separated rows into an interpolator keyed by curvature, then resamples it along
 * a track into an interpolator keyed by local station. Each row holds one envelope: a radius
 * followed by x/y point pairs. TryLoadCurvatureInterpolator must run first, and its result feeds
 * ConvertRadiusToLocalStationInterpolator. That second step takes the curvature at each station
 * from track metadata or from the geometry, and can lift the points by a pantograph height. All
 * members are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Csv
{
    internal static class RadiusBasedClearanceLoader
    {
        private const char ColumnSeparator = ';';

        // radius;-offset_x;+offset_y;+offset_x;+offset_y...
        // string csv -> column_count=2n+1, [-inf; +inf]
        internal static bool TryLoadCurvatureInterpolator(TextReader reader, out LinearVerticesInterpolation curvatureInterpolator)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            curvatureInterpolator = null;
            var radiusValues = new List<double>();
            var allPoints = new List<Point2D[]>();

            // -1 marks that no row has been read yet; the first parsed row fixes the column count,
            // and any later row with a different count rejects the whole file.
            var columnCount = -1;
            foreach (var row in ParseCsvFile(reader)) // each row equals one clearance profile
            {
                var numberOfColumns = row.Length;
                if (columnCount == -1)
                {
                    columnCount = numberOfColumns;
                    if (!TestColumnCount(numberOfColumns)) return false;
                }
                else if (columnCount != numberOfColumns) return false;

                var curvature = ConvertRadiusToCurvature(row[0]);
                var rowPoints = ExtractPointsFromCsvRow(row);

                radiusValues.Add(curvature);
                allPoints.Add(rowPoints);
            }

            // At least two curves of each sign are required, and rows with curvature zero count
            // toward neither. An empty file leaves both counts at zero and fails here.
            if (radiusValues.Count(x => x < 0) < 2) return false;
            if (radiusValues.Count(x => x > 0) < 2) return false;

            var curvatureValues = radiusValues.ToArray();
            var curvaturePointsArray = allPoints.ToArray();
            // Sorts curvatures ascending and reorders the point arrays in step, because the
            // interpolator needs ordered keys while each row keeps its own points.
            Array.Sort(curvatureValues, curvaturePointsArray);

            curvatureInterpolator = new LinearVerticesInterpolation(curvatureValues, curvaturePointsArray);
            return true;
        }

        private static bool TestColumnCount(int columns)
        {
            // constraints:
            // - column-count must be odd
            // - column-count >= 9 = 1 (radius) + 2*4 (four profile points)
            if (columns % 2 == 0) return false;
            if (columns < 9) return false;
            return true;
        }

        /// <summary>
        /// A radius of 0 is taken as straight track (curvature 0) rather than dividing by zero;
        /// otherwise the curvature is 1/r, so a radius of -500 gives -0.002.
        /// </summary>
        private static double ConvertRadiusToCurvature(double radius) => radius.Equals(0) ? 0 : 1 / radius;

        private static Point2D[] ExtractPointsFromCsvRow(double[] row)
        {
            // Pairs the columns after the radius: a 9-column row gives (row[1],row[2]),
            // (row[3],row[4]), (row[5],row[6]) and (row[7],row[8]), i.e. four points.
            var numberOfProfilePoints = (row.Length - 1) / 2;
            var rowPoints = new Point2D[numberOfProfilePoints];
            for (var i = 0; i < numberOfProfilePoints; i++)
            {
                rowPoints[i] = new Point2D(row[2 * i + 1], row[2 * i + 2]);
            }

            return rowPoints;
        }

        private static IEnumerable<double[]> ParseCsvFile(TextReader r)
        {
            var nf = NumberFormatInfo.InvariantInfo;

            string line;
            while ( (line = r.ReadLine()) != null)
            {
                // A row with any field that fails invariant-culture parsing, such as a header or a
                // blank line, is dropped silently instead of failing the load.
                var fields = line.Split(ColumnSeparator);
                var nLine = fields.Length;
                var nums = new double[nLine];
                var allFieldsParsedSuccessfully = true;
                for (var i = 0; i < nLine; i++)
                {
                    allFieldsParsedSuccessfully &= Double.TryParse(
                        fields[i],
                        NumberStyles.Float,
                        nf,
                        out nums[i]);
                }

                if (allFieldsParsedSuccessfully) yield return nums;
            }
        }

        internal static LinearVerticesInterpolation ConvertRadiusToLocalStationInterpolator(
            LinearVerticesInterpolation interpolator,
            BSplineTrack track,
            IList<PantographHeightElement> pantographHeights)
        {
            var beginStation = track.LocalBeginStation;
            var endStation = track.LocalEndStation;
            var approximatedNofLines = (int)Math.Ceiling(endStation - beginStation);
            var localStationValues = new List<double>(approximatedNofLines);
            var allPoints = new List<Point2D[]>(localStationValues.Capacity);
            // Samples one envelope per unit of station from the begin, stopping once within one
            // unit of the end, and then always adds the end itself. Example: begin 0 and end 3.5
            // give 0, 1, 2 and then 3.5, so the last gap is between 1 and 2 units long.
            for (var localStation = beginStation; localStation < endStation - 1.0; localStation++)
            {
                var curvature = ConvertLocalStationToCurvature(track, localStation);
                var profilePoints = InterpolatePoints(localStation, curvature, interpolator, pantographHeights);

                localStationValues.Add(localStation);
                allPoints.Add(profilePoints);
            }

            localStationValues.Add(endStation);

            var curvatureAtEnd = ConvertLocalStationToCurvature(track, endStation);
            var profilePointsAtEnd = InterpolatePoints(endStation, curvatureAtEnd, interpolator, pantographHeights);
            allPoints.Add(profilePointsAtEnd);

            return new LinearVerticesInterpolation(localStationValues.ToArray(), allPoints.ToArray());
        }

        private static double ConvertLocalStationToCurvature(BSplineTrack track, double localStation)
        {
            // A radius from track metadata wins, and curvature is estimated from the spline
            // geometry only where no radius is available.
            if (track.Metadata.TryInterpolateHorizontalRadius(localStation, out var radius))
            {
                return radius.Equals(0) ? 0 : 1 / radius;
            }

            return track.LocalTrack.EstimateCurvatureAtLocalChainage(localStation, 14);
        }


        private static Point2D[] InterpolatePoints(
            double localStation,
            double k,
            LinearVerticesInterpolation interpolator,
            IEnumerable<PantographHeightElement> pantographHeights)
        {
            var profilePoints = interpolator.InterpolatePoints(k);
            // Only the first pantograph interval containing the station is used; with no list or
            // no match, the envelope comes back without a lift.
            var pantographHeightFunction = pantographHeights?.FirstOrDefault(f => f.Contains(localStation));
            if (pantographHeightFunction == null) return profilePoints;

            var pantographHeight = pantographHeightFunction.GetPantographHeightAt(localStation);
            // Adds the same height to every point, which moves the whole envelope up without
            // changing its width.
            for (var i = 0; i < profilePoints.Length; i++)
            {
                var oldPoint = profilePoints[i];
                profilePoints[i] = new Point2D(oldPoint.X, oldPoint.Y + pantographHeight);
            }

            return profilePoints;
        }

    }
}
