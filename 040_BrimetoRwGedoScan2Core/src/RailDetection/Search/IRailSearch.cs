/*
 * FindRails fits a rail geometry at a given gauge to 2D scan points and returns whether it
 * succeeded. The properties expose the fit's iterations, confidence, rotation and translation.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.RailDetection.Search
{
    public interface IRailSearch
    {
        bool FindRails(RailGeometry railGeometry, double gauge, VisibleRailPart visibleRailPart, IList<Point2D> scanPoints);

        int Iterations { get; }
        double Confidence { get; }
        Vector2D Translation { get;}
        Matrix2D Rotation { get; }
    }
}
