/*
 * Groups points found inside the clearance profile into chainage bins 0.1 wide, with one result
 * item per bin, and records each point with its distance to the profile. Callback is the sink the
 * collision filter feeds during every partial run. Results orders the items by peak chainage and
 * converts each through FixChainage on the first read. It then caches that array.
 */
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Core.InversePointCloudTransform;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.GedoScan2.Core.CollisionTesting;

internal class CollisionTestResultGenerator(IClearanceProfile sharedClearanceProfile, BSplineTrack primaryTrack)
{
    private const double RasterWidth = 0.1;

    private readonly Rasterizer _rasterizer = new Rasterizer(RasterWidth);

    private readonly IClearanceProfile _sharedClearanceProfile = sharedClearanceProfile;

    /// <summary>
    /// Keyed by bin index, so points from different calls that fall in the same bin add to the same
    /// item.
    /// </summary>
    private readonly Dictionary<int, CollisionTestResultItem> _dictionary = new Dictionary<int, CollisionTestResultItem>(1000);

    private readonly BSplineTrack _primaryTrack = primaryTrack;

    private CollisionTestResultItem[]? _results;

    public CollisionTestResultItem[] Results
    {
        get
        {
            // Built only once; collisions added by Callback after the first read never appear in
            // Results.
            if (_results is null)
            {
                _results = _dictionary.Values.OrderBy(o => o.PeakLocalChainage).ToArray();
                for (var i = 0; i < _results.Length; i++)
                {
                    _results[i] = _results[i].FixChainage(_primaryTrack);
                }
            }

            return _results;
        }
    }

    public void Callback(Point2DWithLocalChainage[] points, bool[] isInside)
    {
        var n = points.Length;

        var lastIndex = -1;
        CollisionTestResultItem? lastItem = null;
        for (var i = 0; i < n; ++i)
        {
            // Only points flagged inside by the filter predicate are recorded.
            if (!isInside[i])
            {
                continue;
            }

            var pt = points[i];
            var idx = _rasterizer.GetBinIndex(pt.LocalChainage);

            // Consecutive points usually share a bin, so the dictionary is only consulted when the
            // bin index changes; lastIndex starts at -1 to force a lookup for the first inside
            // point.
            if (idx != lastIndex)
            {
                lastIndex = idx;
                if (!_dictionary.TryGetValue(idx, out var result))
                {
                    var resultFrom = _rasterizer.GetBinStartValue(idx);
                    var resultTo = _rasterizer.GetBinEndValue(idx);
                    result = new CollisionTestResultItem(resultFrom, resultTo);
                    _dictionary.Add(idx, result);
                }

                lastItem = result;
            }

            var distanceToProfile = _sharedClearanceProfile.ComputeDistanceToProfile(pt.Lateral, pt.Height, pt.LocalChainage);
            lastItem?.AddCollision(pt, distanceToProfile);
        }
    }
}
