/*
 * Builds a track from a trolley measurement by matching each trolley synchronization point to a
 * surveyed coordinate with the same point number, then reducing those points through a prism
 * reduction to track-centre positions. TryPrepareLine does the matching and returns false on the
 * first point that cannot be matched. GetRelativePrismPosition supplies the prism offset, and
 * FillRecTrackData writes one row per synchronization point with running chainage. The resulting
 * data is wrapped by this view model, which validates with the external-track validator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Prism;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks.External;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Validation;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.IO.GedoRecTrackData;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks
{
    /// <summary>
    /// View model for tracks created from <see cref="TrolleyData"/>.
    /// </summary>
    public class CalibrationExternalTrackViewModel : CalibrationTrackViewModel
    {
        #region Methods

        /// <summary>
        /// Tries to create line from measurement and data received from specified view model.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <param name="externalTrackData">The external track data.</param>
        /// <param name="data">The data line.</param>
        /// <returns>Whether operation was successful.</returns>
        public static bool TryPrepareLine(ImportCalibrationMeasurementViewModel measurement, ExternalTrackLoaderViewModel externalTrackData, out RecTrackData? data)
        {
            ArgumentNullException.ThrowIfNull(measurement, nameof(measurement));
            ArgumentNullException.ThrowIfNull(externalTrackData, nameof(externalTrackData));

            TrolleyData trolleyData = measurement.TrolleyData;
            // Synchronization points are kept in trolley data order, and FillRecTrackData later
            // walks this same array in this order.
            TrolleySynchronizationPoint[] allSyncPoints = [.. trolleyData.SynchronizationItems.OfType<TrolleySynchronizationPoint>()];

            List<TrackDataPoint> syncPoints = new(allSyncPoints.Length);
            // Coordinates are keyed by Id for lookup by point number; duplicate Ids make
            // ToDictionary throw.
            Dictionary<string, ReferencePoint> syncCoordinates = externalTrackData.TrackCoordinates.ToDictionary(k => k.Id, v => v);
            foreach (TrolleySynchronizationPoint sp in allSyncPoints)
            {
                if (!syncCoordinates.TryGetValue(sp.PointNumber, out ReferencePoint? targetCoord))
                {
                    data = null;
                    return false;
                }

                // Picks the measurement whose odometer is nearest the synchronization point,
                // re-scanning all measurements for each point; on equal distances OrderBy keeps
                // the earlier item.
                TrolleyMeasurement? tm = trolleyData.Items.OfType<TrolleyMeasurement>().OrderBy(o => Math.Abs(o.Odometer - sp.Odometer)).FirstOrDefault();
                // The measurement must lie within 0.001 of the point's odometer. For example, a
                // sync point at 12.3456 with the nearest measurement at 12.3462 passes (0.0006),
                // but one at 12.3470 fails (0.0014); no measurements at all also fails.
                if (tm is null || Math.Abs(tm.Odometer - sp.Odometer) > 0.001)
                {
                    data = null;
                    return false;
                }

                // Combines the surveyed position with the trolley's inclination and gauge at that
                // point as input for the reduction.
                syncPoints.Add(new TrackDataPoint(targetCoord.Point.X, targetCoord.Point.Y, targetCoord.Point.Z, tm.InclinationCcw, tm.Gauge, heightReferenceRail: Side.Unknown, positionReferenceRail: Side.Unknown));
            }

            double targetHeight = externalTrackData.TrolleyPrismTargetHeight;

            // use given prism target height for trolley
            double gauge = externalTrackData.ReferenceGauge;
            double cantBase = externalTrackData.CantBase;
            Vector2D prismPosition = GetRelativePrismPosition(measurement.ScanGeometry, targetHeight);
            var reduced = new PrismReduction(syncPoints, true, prismPosition, true, gauge, cantBase, PrismReduction.GaugeCorrectionMode.CorrectVia3PointsCorrectionLine);

            data = new RecTrackData(gauge, cantBase, measurement.MeasurementName);
            FillRecTrackData(data, allSyncPoints, syncCoordinates, reduced);
            return true;
        }

        private static Vector2D GetRelativePrismPosition(ScanGeometry scanGeo, double targetHeight)
        {
            double x = scanGeo.TrolleyFixedDq;
            // The vertical offset adds the prism target height to the fixed trolley height, e.g.
            // TrolleyFixedDh 0.2 and target height 0.15 give 0.35; the horizontal offset is the
            // fixed trolley offset unchanged.
            double y = scanGeo.TrolleyFixedDh + targetHeight;
            return new Vector2D(x, y);
        }

        private static void FillRecTrackData(RecTrackData data, TrolleySynchronizationPoint[] syncPoints, Dictionary<string, ReferencePoint> syncCoordinates, PrismReduction pr)
        {
            int count = syncPoints.Length;
            ILocalTrackInfo[] infos = pr.GetAllTrackInfos();
            double chainage = 0;
            ILocalTrackInfo? prevInfo = null;

            for (int i = 0; i < count; i++)
            {
                TrolleySynchronizationPoint sp = syncPoints[i];
                // This lookup cannot miss, because TryPrepareLine returned false for any point
                // number absent from the dictionary.
                ReferencePoint trackCoordinates = syncCoordinates[sp.PointNumber];
                // Pairs each synchronization point with the track info at the same index, so both
                // arrays must line up one to one.
                ILocalTrackInfo info = infos[i];

                Point3D trackCenterPoint = info.TrackCenter;

                if (prevInfo is not null)
                {
                    // Chainage is the sum of straight distances between consecutive track centres,
                    // starting at 0: centres (0,0,0), (3,4,0) and (3,4,12) give 0, 5 and 17.
                    chainage += prevInfo.TrackCenter.Distance(trackCenterPoint);
                }

                prevInfo = info;
                var recLine = new RecTrackDataRow(pointNumber: trackCoordinates.Id, code: trackCoordinates.Code, trackCenterEasting: trackCenterPoint.X, trackCenterNorthing: trackCenterPoint.Y, trackCenterElevation: trackCenterPoint.Z, gauge: info.Gauge, inclinationCcw: info.Inclination, chainage: chainage, heightReferenceRail: Side.Unknown, positionReferenceRail: Side.Unknown);
                data.Add(recLine);
            }
        }

        #endregion Methods

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="CalibrationExternalTrackViewModel"/> class.</summary>
        /// <param name="fullPath">The full file system path.</param>
        /// <param name="data">The data.</param>
        public CalibrationExternalTrackViewModel(string fullPath, RecTrackData data)
            : base(fullPath, data)
        {
        }

        #endregion Constructors

        #region Methods

        /// <inheritdoc/>
        protected override IValidator<CalibrationTrackViewModel> Validator()
        {
            return new CalibrationExternalTrackValidator();
        }

        #endregion Methods
    }
}
