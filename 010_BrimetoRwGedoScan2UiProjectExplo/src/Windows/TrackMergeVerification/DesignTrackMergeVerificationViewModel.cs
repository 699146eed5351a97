/*
 * Supplies the design-time DataContext that the merge dialog's XAML names through
 * d:DesignInstance. GenerateSampleData builds two synthetic straight segments, merges them with
 * default settings and hands the result to the real view model. The first GenerateSegment overload
 * samples noisy points and passes them to the second, which fits the spline track and the chainage
 * line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Merge;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TrackMergeVerification;

internal class DesignTrackMergeVerificationViewModel : TrackMergeVerificationViewModel
{
    public DesignTrackMergeVerificationViewModel() : base(GenerateSampleData())
    {
    }

    private const double ReferenceGauge = 1.435;
    private const double CantBase = 1.5;
    private const double SigmaNoise = 0.001;
    private static readonly Random Rnd = new();

    /// <summary>
    /// If TrackMerge.TryCreate fails, the null result makes the base constructor throw
    /// ArgumentNullException.
    /// </summary>
    private static TrackMerge? GenerateSampleData()
    {
        // Both segments lie along the Y axis, with a 0.5 gap between them: master runs from y =
        // -50 to 0 and slave from y = 0.5 to 50.5.
        var m = GenerateSegment("foo", new Point3D(0.0, 0.0, 0.0), Vector3D.YAxis, -50, Angle.FromDeg(0.0).Rad, ReferenceGauge);
        var s = GenerateSegment("something_else", new Point3D(0.0, 0.5, 0.0), Vector3D.YAxis, 50, Angle.FromDeg(0.0).Rad, ReferenceGauge);
        var settings = TrackMergeSettings.Default;
        if (TrackMerge.TryCreate(m, s, settings, out var merge))
        {
            return merge;
        }
        return null;
    }

    private static TrackSegment GenerateSegment(string id, Point3D a, Vector3D v, int steps, double incl, double gauge)
    {
        var data = new List<TrackDataPoint>();
        // The bounds order themselves by the sign of steps, so both -50 and 50 yield 51 points.
        for (var step = Math.Min(0, steps); step <= Math.Max(0, steps); ++step)
        {
            var p = a + step * v;
            // The three coordinates, the inclination and the gauge each get their own NextGaussian
            // draw with SigmaNoise.
            data.Add(new TrackDataPoint(p.X + Rnd.NextGaussian(0.0, SigmaNoise), p.Y + Rnd.NextGaussian(0.0, SigmaNoise), p.Z + Rnd.NextGaussian(0.0, SigmaNoise), incl + Rnd.NextGaussian(0.0, SigmaNoise), gauge + Rnd.NextGaussian(0.0, SigmaNoise), Side.Left, Side.Right));
        }
        return GenerateSegment(id, data.ToArray());
    }

    private static TrackSegment GenerateSegment(string id, params TrackDataPoint[] data)
    {
        if (data == null || data.Length < 2)
        {
            throw new ArgumentException(nameof(data));
        }

        var localBSplineTrack = new LocalBSplineTrack(data, BSplineTrackSource.MotionPoints, ReferenceGauge, CantBase);
        // The chainage line gets 12987.0 and 12987.0 plus the 2D length of the reference spline.
        var start = 12987.0 + localBSplineTrack.ReferenceSpline.Length2D();
        var chainageLine = new ChainageLine(data.Select(s => s.GetPoint()), 12987.0, start);
        var track = new BSplineTrack(localBSplineTrack, chainageLine);

        return new TrackSegment(id, track);
    }
}
