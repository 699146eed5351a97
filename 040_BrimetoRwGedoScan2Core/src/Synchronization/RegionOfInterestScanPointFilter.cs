/*
 * Builds a dual-plane scan point filter, bounded along the track, for every region of interest in
 * a trolley recording that spans more than a single instant, and later finds the filter for a scan
 * timestamp. A region's start is the trolley odometer at the first item at or after the region's
 * start time, converted to a track parameter through the odometer correction. Depending on a flag,
 * the bounds are either a symmetric window around that start or are cut to a measurement pause.
 * Regions whose filter cannot be built are logged and left out, which keeps both arrays parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Filter;
using Brimeto.Rw.Core.Intervals;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;

namespace Brimeto.Rw.GedoScan2.Core.Synchronization
{
    /// <summary>
    /// Filter for the scan points within the regions of interest of the trolley data.
    /// </summary>
    internal sealed class RegionOfInterestScanPointFilter
    {
        private static readonly ILog Logger = LogManager.GetLogger("RegionOfInterestScanPointFilter");

        /// <summary>
        /// Pauses no longer than this odometer length leave the region bounds unchanged.
        /// </summary>
        public const double MinimumRelevantPauseLength = 1E-1;
        /// <summary>
        /// A pause that starts less than this odometer distance after the region start moves the
        /// region start to the pause start.
        /// </summary>
        public const double MaximumRelevantPauseDistance = 5E-1;

        public RegionOfInterestScanPointFilter(LocalBSplineTrack track, ScanGeometry scanGeometry, TrolleyData trolleyData, OdometerCorrection odometerCorrection, double maxRegionLength, bool fillPauseRegions)
        {
            var roi = new List<LongInterval>();
            var filters = new List<DualPlaneScanPointFilter>();

            int largestDeviceId = scanGeometry.Devices.Max(m => m.DeviceId);
            // The scan plane is computed only when the largest device id is 0; otherwise it stays
            // null.
            Plane3D relativeScanPlane = largestDeviceId == 0 ? scanGeometry.ComputeRelativeScannerPlane(largestDeviceId) : null;

            // Regions are visited by ascending start time, so RegionsOfInterest is sorted and
            // TryGetRegionOfInterestFilter meets earlier regions first.
            foreach (LongInterval regionOfInterest in trolleyData.RegionsOfInterest.Where(w => !w.IsSinglePoint).OrderBy(o => o.Low))
            {
                if (largestDeviceId != 0)
                {
                    throw new NotSupportedException($"#{largestDeviceId}");
                }

                // A failure, such as a region with no usable odometer, is logged and drops only
                // that region. The region and its filter are added together, so both arrays share
                // indices.
                try
                {
                    DualPlaneScanPointFilter filter = fillPauseRegions
                        ? CreateFilterFor(regionOfInterest, trolleyData, odometerCorrection, track, relativeScanPlane, maxRegionLength)
                        : CreateSimpleFilterFor(regionOfInterest, trolleyData, odometerCorrection, track, relativeScanPlane, maxRegionLength);
                    
                    roi.Add(regionOfInterest);
                    filters.Add(filter);
                }
                catch (Exception e)
                {
                    Logger.Error($"Failed to create sweep scan filter for {regionOfInterest}", e);
                }
            }

            RegionsOfInterest = roi.ToArray();
            Filters = filters.ToArray();
        }

        private static DualPlaneScanPointFilter CreateSimpleFilterFor(LongInterval region, TrolleyData trolleyData, OdometerCorrection odometerCorrection, LocalBSplineTrack track, Plane3D relativeScanPlane,
            double maximumRegionLength)
        {
            // Uses the first odometer item stamped at or after the region start. A missing or NaN
            // odometer throws, so the caller skips the region.
            ITrolleyOdometerItem regionOdometer = trolleyData.Items.OfType<ITrolleyOdometerItem>().FirstOrDefault(f => f.TimeStamp >= region.Low);
            if (regionOdometer == null || double.IsNaN(regionOdometer.Odometer))
            {
                throw new ArgumentException();
            }

            double regionStartOdo = regionOdometer.Odometer;

            // we're within a region of interest here.
            // compute parametric locations before, at and behind the region start.
            double tBef = odometerCorrection.Trolley2Parametric(regionStartOdo - maximumRegionLength);
            double tInside = odometerCorrection.Trolley2Parametric(regionStartOdo);
            double tAfter = odometerCorrection.Trolley2Parametric(regionStartOdo + maximumRegionLength);
            // The window runs one maximum region length before and after the region start.
            return DualPlaneScanPointFilter.FromScanTrackSymmetricVirtual(track, relativeScanPlane, tBef, tInside, tAfter, odometerCorrection.IsTrackReversed, maximumRegionLength);
        }

        private static DualPlaneScanPointFilter CreateFilterFor(LongInterval region, TrolleyData trolleyData, OdometerCorrection odometerCorrection, LocalBSplineTrack track, Plane3D relativeScanPlane,
            double maximumRegionLength)
        {
            double regionStart = double.NaN;
            double pauseStart = double.NaN;
            double pauseEnd = double.NaN;
            double odometer = double.NaN;

            // Walks the items in their stored order and keeps the most recent odometer. From the
            // first item at or after the region start, it records the current odometer as the
            // region start, at the first pause start and at the first pause end, where the walk
            // stops. Values never reached stay NaN.
            foreach (ITrolleyItem item in trolleyData.Items)
            {
                if (item is ITrolleyOdometerItem odoItem)
                {
                    // Updated before the timestamp test, so an odometer read before the region
                    // still gives the position at the region's first item.
                    odometer = odoItem.Odometer;
                }

                if (item.TimeStamp < region.Low)
                {
                    continue;
                }

                if (double.IsNaN(regionStart))
                {
                    regionStart = odometer;
                }

                if (item.Type == TrolleyDataItemType.PauseStart && double.IsNaN(pauseStart))
                {
                    pauseStart = odometer;
                }
                else if (item.Type == TrolleyDataItemType.PauseEnd)
                {
                    pauseEnd = odometer;
                    break;
                }
            }

            return CreateFilterFor(regionStart, pauseStart, pauseEnd, odometerCorrection, track, relativeScanPlane, maximumRegionLength);
        }

        /// <summary>
        /// Create a dual-plane scan-point filter.
        /// </summary>
        /// <param name="regionStartOdo">The trolley odometer at the point of the beginning of the observation.</param>
        /// <param name="pauseStart">The trolley odometer of the begin of the pause in the observation, might be <code>NaN</code>.</param>
        /// <param name="pauseEnd">The trolley odometer of the end of the pause in the observation, might be <code>NaN</code>.</param>
        /// <param name="odometerCorrection">The odometer correction for converting trolley odometer coordinates to parametric track coordinates.</param>
        /// <param name="track">The track of the region.</param>
        /// <param name="relativeScanPlane">The relative scanner plane of the first device. <code>null</code> for no device scan plane filtering.</param>
        /// <param name="maximumRegionLength">The maximum length of the region in trolley odometer coordinates.</param>
        /// <returns>The created filter.</returns>
        /// <exception cref="ArgumentException">If the region start is <code>NaN</code>.</exception>
        private static DualPlaneScanPointFilter CreateFilterFor(double regionStartOdo, double pauseStart, double pauseEnd, OdometerCorrection odometerCorrection, LocalBSplineTrack track, Plane3D
            relativeScanPlane, double maximumRegionLength)
        {
            if (double.IsNaN(regionStartOdo))
            {
                throw new ArgumentException("regionStartOdo is NaN");
            }

            // Without a relevant pause, the region covers one maximum length from its start.
            double regionEndOdo = regionStartOdo + maximumRegionLength;
            if (!double.IsNaN(pauseStart) && !double.IsNaN(pauseEnd))
            {
                // The pause is first clipped to the region. Example: start 100, maximum length 10
                // and a pause from 100.3 to 104 give a pause 3.7 long that begins within 0.5 of
                // the start, so the region becomes 100.3 to 104. A pause from 102 to 104 keeps the
                // start at 100 and ends the region at 104.
                pauseStart = Math.Max(pauseStart, regionStartOdo);
                pauseEnd = Math.Min(pauseEnd, regionEndOdo);
                
                double pauseLength = pauseEnd - pauseStart;
                if (pauseLength > MinimumRelevantPauseLength)
                {
                    if (pauseStart < regionStartOdo + MaximumRelevantPauseDistance)
                    {
                        regionStartOdo = pauseStart;
                    }

                    regionEndOdo = pauseEnd;
                }
            }

            double tBegin = odometerCorrection.Trolley2Parametric(regionStartOdo);
            double tEnd = odometerCorrection.Trolley2Parametric(regionEndOdo);
            // The start parameter is clamped to the range 0 to 1. The end is only tested: past 1,
            // the filter gets a virtual end whose length is the region's odometer length.
            tBegin = tBegin < 0 ? 0 : tBegin > 1 ? 1 : tBegin;
            if (tEnd <= 1)
            {
                return DualPlaneScanPointFilter.FromScanTrack(track, tBegin, tEnd, relativeScanPlane, odometerCorrection.IsTrackReversed);
            }

            // add a virtual point at the end within the track
            double virtualOdometerLength = regionEndOdo - regionStartOdo;
            return DualPlaneScanPointFilter.FromScanTrackWithVirtualEnd(track, tBegin, relativeScanPlane, odometerCorrection.IsTrackReversed, virtualOdometerLength);
        }

        /// <summary>
        /// The regions of interest.
        /// </summary>
        public LongInterval[] RegionsOfInterest { get; }

        /// <summary>
        /// The dual plane scan point filters belonging to the regions of interest.
        /// </summary>
        public DualPlaneScanPointFilter[] Filters { get; }

        /// <summary>
        /// Tries to find the region of interest containing the <code>timestamp</code> respectively the corresponding filter for the region of interest.
        /// </summary>
        /// <param name="timestamp">A timestamp which might be within a region of interest.</param>
        /// <param name="filter">The filter for the found region.</param>
        /// <returns><code>True</code> when a region is found, else <code>false</code>.</returns>
        public bool TryGetRegionOfInterestFilter(long timestamp, out DualPlaneScanPointFilter filter)
        {
            // Linear scan over the parallel arrays; the first region that contains the timestamp
            // wins, and no match returns false with a null filter.
            for (int i = 0; i < RegionsOfInterest.Length; i++)
            {
                if (RegionsOfInterest[i].Contains(timestamp))
                {
                    filter = Filters[i];
                    return true;
                }
            }

            filter = null;
            return false;
        }
    }
}
