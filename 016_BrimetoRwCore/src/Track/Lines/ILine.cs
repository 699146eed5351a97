/*
 * A line traced along a track (overhead line, shape tracing line) as a B-spline, with the name of
 * the track it refers to.
 */
using Brimeto.Rw.Core.Interpolation.Parametric;

namespace Brimeto.Rw.Core.Track.Lines
{
    public interface ILine
    {
        BSpline Line { get; }

        string ReferenceTrackName { get; }
    }
}
