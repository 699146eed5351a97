/*
 * Holds the trolley settings from one type-10 row and exposes the three prism adapter positions as
 * (cross, height) offsets; the centre and movable-side offsets are shifted by an adapter length
 * derived from the reference gauge.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles
{
    public class GedoRecJobTrolleySettings
    {
        private readonly double _dqFix;
        private readonly double _dhFix;
        private readonly double _dqCtr;
        private readonly double _dhCtr;
        private readonly double _dqMov;
        private readonly double _dhMov;

        public GedoRecJobTrolleySettings(string trolleyFilename, double refGauge, double cantBase, double dqFix, double dhFix, double dqCtr, double dhCtr, double dqMov, double dhMov)
        {
            TrolleyFilename = trolleyFilename;
            RefGauge = refGauge;
            CantBase = cantBase;

            _dqFix = dqFix;
            _dhFix = dhFix;
            _dqCtr = dqCtr;
            _dhCtr = dhCtr;
            _dqMov = dqMov;
            _dhMov = dhMov;
        }

        public string TrolleyFilename { get; }
        public double RefGauge { get; }
        /// <summary>
        /// Reference gauge minus 1.0; e.g. a gauge of 1.435 gives 0.435, which is added to the
        /// centre and movable-side cross offsets but not to the fixed side.
        /// </summary>
        public double GaugeAdapterLength => RefGauge - 1.0;
        public double CantBase { get; }

        public Vector2D AdapterFixedSide => new Vector2D(_dqFix, _dhFix);
        public Vector2D AdapterCenter => new Vector2D(_dqCtr + GaugeAdapterLength, _dhCtr);
        public Vector2D AdapterMovableSide => new Vector2D(_dqMov + GaugeAdapterLength, _dhMov);
    }
}
