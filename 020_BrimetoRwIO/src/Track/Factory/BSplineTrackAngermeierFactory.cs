/*
 * Wraps an JalneLin alignment built from design alignment files so it can be produced through the
 * IBSplineTrackFactory interface. The constructor checks gauge and cant base, copies the import
 * chainage window from the files object and builds the alignment once. Each CreateTrack call then
 * converts that stored alignment into a B-spline track using the saved values. The ref-based
 * CreateTrack overload only routes progress into the ProgressChanged event.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;

namespace Brimeto.Rw.IO.Track.Factory
{
    /// <summary>
    /// Warning: The content and semantics of this class are not stable and may change anytime without notice.
    /// </summary>
    [Obsolete("Create Brimeto.Rw.JalneLin.Alignment -> ConvertToBSplineTrackAlignment() -> GetBSplineTrack()")]
    internal class BSplineTrackAngermeierFactory : IBSplineTrackFactory
    {
        [Obsolete("use CreateTrack(Func<int, bool> progressCallback) instead")]
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged = (a, b) => { };

        /// <summary>
        /// Built once in the constructor and only read afterwards; every CreateTrack call converts
        /// this same alignment again.
        /// </summary>
        private readonly global::JalneLin.Alignment _align;
        private readonly double _referenceGauge;
        private readonly double _baseCant;
        /// <summary>
        /// Both chainage bounds come from the files object and are handed unchanged to the
        /// conversion as its start and end chainage.
        /// </summary>
        private readonly double? _importStartChainage;
        private readonly double? _importEndChainage;

        public BSplineTrackAngermeierFactory(DesignTrackType designTrackType, Side db2020FieldSide, VerticalCurveType verticalCurveType, AngermeierGedoFiles files, double referenceGauge, double baseCant)
        {
            // Gauge must lie in (0, 3]; for example 1.435 passes, while 0 or 3.5 throw before any
            // file is touched.
            if (referenceGauge <= 0 || referenceGauge > 3d)
            {
                throw new ArgumentOutOfRangeException("referenceGauge");
            }

            // The cant base must be strictly larger than the gauge: gauge 1.435 with base 1.5
            // passes, but base 1.435 throws.
            if (baseCant <= referenceGauge)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "baseCant {0} <= referenceGauge {1}", baseCant, referenceGauge), "baseCant");
            }
            _referenceGauge = referenceGauge;
            _baseCant = baseCant;

            _importStartChainage = files.ImportGlobalStartStation;
            _importEndChainage = files.ImportGlobalEndStation;

            _align = CreateAnger(designTrackType, db2020FieldSide, verticalCurveType, files);
        }

        internal static global::JalneLin.Alignment CreateAnger(DesignTrackType designTrackType, Side db2020FieldSide,
            VerticalCurveType curveType, global::JalneLin.AlignmentFiles files)
        {
            // These settings calculate the chainage indirectly and take heights neither
            // perpendicular to the gradient nor to the cant. The output offset limit is read from
            // the static JalneLinMaxOffset at this moment, so later changes to that property do not
            // affect an alignment already built.
            var settings = new Brimeto.Rw.JalneLin.AlignmentSettings(designTrackType, ToJalneLinCurveType(curveType),
                indirectCalculation: true, perpendicularToGradient: false, perpendicularToCant: false,
                maxOffsetValue: BSplineTrackFactory.JalneLinMaxOffset) {Db2020FieldSide = db2020FieldSide};

            return new global::JalneLin.Alignment(files, settings);
        }

        private static Brimeto.Rw.JalneLin.VerticalCurveType ToJalneLinCurveType(VerticalCurveType curveType)
        {
            // Only parabola and circular curves map across; any other value throws before the
            // alignment is created.
            switch (curveType)
            {
                case VerticalCurveType.Parabola:
                    return Brimeto.Rw.JalneLin.VerticalCurveType.Parabola;
                case VerticalCurveType.Circular:
                    return Brimeto.Rw.JalneLin.VerticalCurveType.Circular;
                default:
                    throw new ArgumentOutOfRangeException("curveType");
            }
        }

        public BSplineTrack CreateTrack(Func<int, bool> progressCallback)
        {
            return _align.ConvertToBSplineTrackAlignment(_referenceGauge, _baseCant, _importStartChainage, _importEndChainage, progressCallback).GetBSplineTrack();
        }

        [Obsolete("use CreateTrack(Func<int, bool> progressCallback) instead")]
        public BSplineTrack CreateTrack(ref bool cancellationRequested)
        {
            // Progress is forwarded to ProgressChanged, and the adapter never asks for
            // cancellation.
            return CreateTrack(progress =>
            {
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(progress));
                return false;
            });
        }
    }
}
