/*
 * Holds the points that survived preprocessing for one raw scan line, together with the raw point
 * count and the kept fraction, and can export the line as a tab-separated text file. The export
 * writes three '#' header lines: device geometry values, quartiles of the points' horizontal
 * angle, and column names. It then writes one row per point with its raw coordinates, that angle
 * and the coordinates after the device's inverse geometry transform.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.IO.BinaryStreams.PreparedScans;

namespace Brimeto.Rw.GedoScan2.Core.Preprocessing.Internal
{
    public class ProcessedScanLine
    {
        #region Constructor
        public ProcessedScanLine(RawScanLine source)
            : this(source, new List<PreprocessedScanPoint>(0))
        {
        }

        public ProcessedScanLine(RawScanLine source, List<PreprocessedScanPoint> scanPoints)
        {
            UniqueId = source.UniqueId;
            RawScanPointsCount = source.ScanPoints.Length;
            ScanPoints = scanPoints.ToArray();

            // Kept fraction; e.g. 450 of 600 points gives 0.75. A raw line with no points gives
            // 0.0/0.0, which is NaN.
            FillFactor = (double)ScanPoints.Length / RawScanPointsCount;
        }
        #endregion

        #region Public properties
        public int UniqueId { get; }
        public int RawScanPointsCount { get; }
        public PreprocessedScanPoint[] ScanPoints { get; }
        public double FillFactor { get; }
        #endregion

        #region Public methods
        /// <summary>
        /// Quartiles of ScannerOrientation over all kept points, in degrees.
        /// </summary>
        public Quartiles ScannerOrientationQuartilesDegree()
        {
            int n = ScanPoints.Length;
            double[] a = new double[n];
            for (int i = 0; i < n; i++)
            {
                a[i] = ScannerOrientation(ScanPoints[i].Point);
            }
            return new Quartiles(a);
        }
        #endregion

        #region Private static methods
        /// <summary>
        /// Folds X to its absolute value and flips Y with the sign of X, so the angle lies between
        /// 0 and 180 degrees. For example, (1,0) gives 90 and (-1,1) gives 135. When X is 0, the
        /// call is Atan2(0,0), which gives 0.
        /// </summary>
        private static double ScannerOrientation(Brimeto.Rw.Core.VectorMath.Point3D p)
        {
            double x = Math.Abs(p.X);
            double y = Math.Sign(p.X) * p.Y;
            return Math.Atan2(x, y) * 180 / Math.PI;
        }
        #endregion

        public void SaveCharacteristicScanLine(string filename, ScanGeometry geometry)
        {
            if (geometry is null)
            {
                throw new ArgumentNullException(nameof(geometry));
            }

            // The invariant culture writes '.' as the decimal separator whatever the system
            // settings are.
            var status = NumberFormatInfo.InvariantInfo;
            // The device id is derived from the unique id and selects the geometry entry used in
            // the header and the transform.
            int deviceId = PreprocessedScanPoint.DecodeDeviceId(UniqueId);
            ScanGeometryDevice device = geometry[deviceId];

            string line0 = string.Join("\t",
                $"id={UniqueId}",
                $"nFull={RawScanPointsCount}",
                $"nPrep={ScanPoints.Length}",
                string.Format(status, "fill={0:P}", FillFactor),
                "dq=" + device.ScannerDq.ToString(status),
                "sh=" + device.ScannerDh.ToString(status),
                "dst=" + device.ScannerDs.ToString(status),
                "shz=" + device.ScannerCalibrationZ.ToString(status),
                "sv=" + device.ScannerCalibrationY.ToString(status),
                "sk=" + device.ScannerCalibrationX.ToString(status)
                );

            Quartiles q = ScannerOrientationQuartilesDegree();
            // "+0.000;-0.000" always writes a sign and three decimals; e.g. 1.5 gives "+1.500" and
            // -0.25 gives "-0.250".
            string line1 = string.Join("\t", "angleMin=" + q.Min.ToString("+0.000;-0.000", status),
                                         "Q1=" + q.Q1.ToString("+0.000;-0.000", status),
                                         "Median=" + q.Median.ToString("+0.000;-0.000", status),
                                         "Q3=" + q.Q3.ToString("+0.000;-0.000", status),
                                         "Max=" + q.Max.ToString("+0.000;-0.000", status));

            string line2 = string.Join("\t", "rawX", "rawY", "rawZ", "horAngle[deg]", "lrailX", "lrailY", "lrailZ");

            // Inverse transform of this device, applied to each raw point to fill the last three
            // columns.
            var t = geometry.InverseTransform(false, deviceId);
            // Creates or overwrites the file; the using declaration closes it when the method
            // ends.
            using var file = new StreamWriter(filename);
            file.WriteLine('#' + line0);
            file.WriteLine('#' + line1);
            file.WriteLine('#' + line2);

            foreach (var psp in ScanPoints)
            {
                var rawPoint = psp.Point;

                double ha = ScannerOrientation(rawPoint);

                var convPoint = t * rawPoint;

                string line = string.Join("\t", rawPoint.X.ToString("+0.000;-0.000", status),
                                                rawPoint.Y.ToString("+0.000;-0.000", status),
                                                rawPoint.Z.ToString("+0.000;-0.000", status),
                                                ha.ToString("+0.000;-0.000", status),
                                                convPoint.X.ToString("+0.000;-0.000", status),
                                                convPoint.Y.ToString("+0.000;-0.000", status),
                                                convPoint.Z.ToString("+0.000;-0.000", status));
                file.WriteLine(line);
            }
            file.Flush();
        }
    }
}
