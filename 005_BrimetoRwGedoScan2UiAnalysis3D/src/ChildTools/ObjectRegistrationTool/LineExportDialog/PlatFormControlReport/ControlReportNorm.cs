/*
 * One tolerance norm read from the first CSV row of a norm file and named after the file. The
 * first eight values feed the rail offset formulas unchanged, and values 8 to 11 become lateral
 * and height tolerances in meters. The two Get methods combine these values with a radius and a
 * cant into a lateral and height offset for the inner or outer rail.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.IO.CsvFiles;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog.PlatFormControlReport
{
    public readonly struct ControlReportNorm
    {
        #region Norm Values

        private readonly string _name;
        private readonly double _dik;
        private readonly double _dyk;
        private readonly double _sk;
        private readonly double _hk;
        private readonly double _siDx;
        private readonly double _syDx;
        private readonly double _hiDx;
        private readonly double _hyDx;

        public readonly double ToleranceLateralMin;

        public readonly double ToleranceLateralMax;

        public readonly double ToleranceHeightMin;

        public readonly double ToleranceHeightMax;

        #endregion

        public string Name => _name;

        /// <summary>
        /// Returns false for a missing file, an empty file, any value in the first row that can't
        /// be parsed, or fewer than 12 values; values after the twelfth are ignored.
        /// </summary>
        public static bool TryCreateFromFile(string normFile, out ControlReportNorm norm)
        {
            norm = default;
            if (!File.Exists(normFile))
            {
                return false;
            }

            string[] values;
            using (var reader = new CsvStreamReader(normFile))
            {
                // Only the first CSV row is read; any further rows are ignored.
                values = reader.ReadCsvItems().FirstOrDefault();
            }

            if (values == null)
            {
                return false;
            }

            var valueList = new List<double>();
            foreach (var v in values)
            {
                // Uses the invariant culture, so a decimal comma in the file makes parsing fail
                // and rejects the whole file.
                if (!double.TryParse(v, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result))
                {
                    return false;
                }

                valueList.Add(result);
            }

            if (valueList.Count < 12)
            {
                return false;
            }

            norm = new ControlReportNorm(Path.GetFileNameWithoutExtension(normFile), valueList.ToArray());
            return true;
        }

        // takes lateral offset in mm and height in mm, returns metric norm in meters
        private ControlReportNorm(string name, double[] values)
        {
            _name = name;

            _dik = values[0];
            _dyk = values[1];
            _sk = values[2];
            _hk = values[3];
            _siDx = values[4];
            _syDx = values[5];
            _hiDx = values[6];
            _hyDx = values[7];
            // Converted by 0.001, so a file value of 25 becomes a tolerance of 0.025 m.
            ToleranceLateralMin = values[8] * 0.001;
            ToleranceLateralMax = values[9] * 0.001;
            ToleranceHeightMin = values[10] * 0.001;
            ToleranceHeightMax = values[11] * 0.001;
        }

        /// <summary>
        /// Lateral is _sk/1000 + (_dik/1000)/|radius| + _siDx·cant, and height is _hk/1000 −
        /// _hiDx·cant; with _sk = 1000, _dik = 30000, radius = −300, _siDx = 0.5 and cant = 0.1 the
        /// lateral value is 1 + 0.1 + 0.05 = 1.15, and the sign of the radius has no effect.
        /// </summary>
        public CoordinateOffset GetOffsetInnerRail(double radius, double cant)
        {
            return new CoordinateOffset(_sk / 1000 + (_dik / 1000) / System.Math.Abs(radius) + _siDx * cant,
                _hk / 1000 - _hiDx * cant);
        }

        /// <summary>
        /// Mirrors the inner rail with _dyk, _syDx and _hyDx, but the cant term is subtracted from
        /// the lateral value and added to the height.
        /// </summary>
        public CoordinateOffset GetOffsetOuterRail(double radius, double cant)
        {
            return new CoordinateOffset(_sk / 1000 + (_dyk / 1000) / System.Math.Abs(radius) - _syDx * cant,
                _hk / 1000 + _hyDx * cant);
        }
    }
}
