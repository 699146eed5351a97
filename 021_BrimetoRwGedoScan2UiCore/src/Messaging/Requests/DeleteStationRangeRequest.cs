/*
 * Describes deleting the points between two internal stations on a track, limited to a 2D bounds
 * area and to named scans and clouds of one analysis. The request travels through
 * Mediator.DeleteStationRange to the registered handler. The constructor validates its inputs and
 * copies the names into a set. EnumerateRelevantRenderModels then narrows a plan view's render
 * models to those whose id belongs to a named scan or cloud that has points.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;

/// <summary>
/// A request to delete a range of points inside a rectangular area.  
/// </summary>
/// <remarks>Note that the station range has to be a contiguous range so it cuts exactly perpendicular the signed tangent vector
/// at <see cref="InternalStationMin"/> or <see cref="InternalStationMax"/>. This limits the range but allows for a
/// simple algorithm to determine if a point is inside the range.</remarks>
public sealed class DeleteStationRangeRequest
{
    /// <summary>
    /// Create a new request to delete a given range of station
    /// </summary>
    public DeleteStationRangeRequest(
        IAnalysis3D analysis,
        BSplineTrack track,
        double internalStationMin,
        double internalStationMax,
        Bounds2D bounds,
        DeleteStationRangeMode mode,
        IEnumerable<string> scanAndCloudNames)
    {
        // Checks run in parameter order, so when several arguments are bad, the earliest one is
        // reported. Bounds with a Volume of zero or less are rejected, with the bounds' own text
        // as the message.
        Analysis = analysis ?? throw new ArgumentNullException(nameof(analysis));
        Track = track ?? throw new ArgumentNullException(nameof(track));
        InternalStationMin = internalStationMin;
        InternalStationMax = internalStationMax;
        if (bounds.Volume <= 0d)
            throw new ArgumentException(bounds.ToString(), nameof(bounds));
        Bounds = bounds;
        Mode = mode;
        ArgumentNullException.ThrowIfNull(scanAndCloudNames);
        // Copied with the default case-sensitive string comparison, so duplicate names collapse
        // and later changes to the caller's sequence have no effect.
        ScanAndCloudNames = new HashSet<string>(scanAndCloudNames);
    }

    public IAnalysis3D Analysis { get; }

    public BSplineTrack Track { get; }

    public double InternalStationMin { get; }

    public double InternalStationMax { get; }

    public Bounds2D Bounds { get; }

    public DeleteStationRangeMode Mode { get; }

    public HashSet<string> ScanAndCloudNames { get; }

    /// <summary>
    /// The plan view renders 3D data in the analysis3D item as <see cref="SdeRenderModel"/> objects.
    /// Call this method to find all render model objects that may be affected by a delete range command. 
    /// </summary>
    public IEnumerable<SdeRenderModel> EnumerateRelevantRenderModels(IEnumerable<SdeRenderModel> all)
    {
        // The ids are collected once, at call time, from the analysis's current scans and clouds.
        // The Where filter is lazy, so all is read only when the result is enumerated.
        HashSet<Guid> ids = new(EnumerateScanAndCloudIds());
        return all.Where(w => ids.Contains(w.Id));
    }

    private IEnumerable<Guid> EnumerateScanAndCloudIds()
    {
        foreach (ILinkedScan scan in Analysis.LinkedScans)
        {
            // A named scan with a PointCount of 0 yields no id, so its render model is left out;
            // clouds are treated the same way below.
            if (scan.PointCount > 0
                && ScanAndCloudNames.Contains(scan.Name))
                yield return scan.ScanId;
        }

        foreach (IAnalysis3DCloud cloud in Analysis.Clouds)
        {
            if (cloud.PointCount > 0
                && ScanAndCloudNames.Contains(cloud.Name))
                yield return cloud.CloudId;
        }
    }

    public override string ToString()
    {
        // Output example for min 10, max 20, names A and B: 10 20 | A B |
        // ExactPlaneCutAtMinStation. Numbers use the current culture, and names appear in set
        // order.
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(InternalStationMin);
        sb.Append(' ');
        sb.Append(InternalStationMax);
        sb.Append(' ');
        sb.Append('|');
        foreach (string scanOrCloudName in this.ScanAndCloudNames)
        {
            sb.Append(' ');
            sb.Append(scanOrCloudName);
        }
        sb.Append(' ');
        sb.Append('|');
        sb.Append(' ');
        sb.Append(Mode);
        return sb.ToString();
    }

    /// <summary>
    /// The type of operation requested by the user.
    /// </summary>
    public enum DeleteStationRangeMode
    {
        /// <summary>
        /// Cut the range with a plane at the minimum station.
        /// </summary>
        ExactPlaneCutAtMinStation = 0,

        /// <summary>
        /// Cut the range with a plane at the maximum station.
        /// </summary>
        ExactPlaneCutAtMaxStation = 1,

        /// <summary>Track merge: the range runs from the merge station to the end, cut at its minimum.</summary>
        EverythingAfterStationRange = ExactPlaneCutAtMinStation,

        /// <summary>Track merge: the range runs from the begin to the merge station, cut at its maximum.</summary>
        EverythingBeforeStationRange = ExactPlaneCutAtMaxStation,
    };
}
