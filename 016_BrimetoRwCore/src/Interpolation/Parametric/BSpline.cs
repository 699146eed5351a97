/*
 * Fits a clamped cubic B-spline to a sequence of 3D points and answers geometric queries on it.
 * Construction hands the points to CubicBSplineFitter, which returns the control points and knots;
 * each data point then corresponds to the knot at Degree plus its index. Evaluation finds the knot
 * span and runs de Boor's algorithm. Lengths come from a polyline whose knot values are refined
 * against MaxLinearizationError and cached together with the 3D and plan lengths. Changing
 * MaxLinearizationError clears those caches. Extrapolation and sectioning go to helper classes,
 * and the binary form stores knots, control points and the cached 3D length.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Brimeto.Rw.Core.Interpolation.Parametric.Internal;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Interpolation.Parametric
{
  /// <summary>
  /// Class for constructing BSplines using fitted points. We actually deal with cubic BSplines.
  /// </summary>
  public sealed class BSpline : IEquatable<BSpline>
  {
    // default minimum points distance to filter close points
    public const double DefaultMinimumPointDistance = 3.0;

    // default minimum point distance for points of type pattern 
    public const double MinimumCurvatureArcLength = 0.001;

    /* BSpline order 4 - cubic */
    internal const int Order = 4;

    /* BSpline degree 3 - cubic */
    internal const int Degree = 3;

    // numDataPoints stored as a member, so we do not have to compute
    // it when we add/remove entries there
    private readonly int _numDataPoints;

    // maximum error for linearization (parameteric view!)
    private double _maxLinearizationError = 0.0005;

    // cached linearized knot values
    private double[] _cachedLinearizedKnotValues;

    // cached length of spline to avoid recomputation
    // NaN means "not initialized".
    private double _cachedLength = double.NaN;
    /// <summary>
    /// Compute2DAnd3DLength fills this together with _cachedLength, and the MaxLinearizationError
    /// setter clears it. The binary form does not carry it, so a loaded spline computes it on first
    /// request.
    /// </summary>
    private double _cachedLength2D = double.NaN;

    /// <summary>
    /// Create a cubic BSpline whose control points will fit the input points.
    /// </summary>
    /// <param name="points">Points that define the spline.</param>
    /// <param name="minimumPointDistance">Points closer together than this will be filtered out.</param>
    public BSpline(IEnumerable<Point3D> points, double minimumPointDistance) : this(
      points.VerifyContinousDirection().FilterMinDistance(minimumPointDistance))
    {
    }

    /// <summary>
    /// Create a BSpline whose control points will fit the input points.
    /// </summary>
    /// <remarks>
    /// We use this to avoid having to pass in closeness - in unit tests we need to create BSplines
    /// from point sets that would otherwise be filtered.
    /// </remarks>
    /// <param name="points"></param>
    internal BSpline(IEnumerable<Point3D> points)
    {
      if (points == null)
      {
        throw new ArgumentNullException(nameof(points));
      }

      var pointsArray = points.VerifyContinousDirection().ToArray();
      // Fewer than two points cannot define a spline. On the public path the distance filter may
      // be what removed them, which is why the message mentions close points.
      if (pointsArray.Length < 2)
        throw new ArgumentException("not enough points to construct a spline or all points are close to each other");
      // Counts the points that survive the checks; KnotValueForIndex later maps each of them to
      // Knots[Degree + index].
      _numDataPoints = pointsArray.Length;
      // The fitter returns the control points and supplies the knot array through its out
      // parameter.
      ControlPoints = new CubicBSplineFitter().FitPoints(pointsArray, out var knots);
      Knots = knots;
    }

    // For unit test only
    internal BSpline(double[] knots, Point3D[] controlPoints)
    {
      if (knots == null || controlPoints == null)
      {
        throw new ArgumentNullException();
      }

      var controlPointsNum = controlPoints.Length;
      var knotsNum = knots.Length;
      // A cubic B-spline needs exactly Order more knots than control points, for example 7 control
      // points with 11 knots.
      if (knotsNum != controlPointsNum + Order)
      {
        throw new ArgumentException("number of knots doesn't match number of control points");
      }

      // The clamped ends repeat the first and last knot, so Degree knots at each end carry no data
      // point; 11 knots give 11 - 6 = 5 data points.
      var numDataPoints = knotsNum - 2 * Degree;
      if (numDataPoints < 2)
      {
        throw new ArgumentException("not enough knots / control points");
      }

      Knots = knots;
      ControlPoints = controlPoints;
      _numDataPoints = numDataPoints;
    }

    /// <summary>
    /// Deep-copies knots and control points so that Reverse on one spline cannot alter the other.
    /// The caches are not carried over and are rebuilt on demand.
    /// </summary>
    private BSpline(BSpline source)
    {
      _numDataPoints = source.NumDataPoints;
      _maxLinearizationError = source.MaxLinearizationError;
      var knotsCount = source.Knots.Length;
      Knots = new double[knotsCount];
      Array.Copy(source.Knots, Knots, knotsCount);
      var cpsCount = source.ControlPoints.Length;
      ControlPoints = new Point3D[cpsCount];
      Array.Copy(source.ControlPoints, ControlPoints, cpsCount);
    }

    /// <summary>
    /// Constructed points do not denote points on the spline!
    /// </summary>
    public Point3D[] ControlPoints { get; }

    /// <summary>
    /// Knots. Should be of the form [a, a, a, a, ..., b, b, b, b].
    /// </summary>
    public double[] Knots { get; }

    public int NumDataPoints => _numDataPoints;

    /// <summary>
    /// Maximum error for 3D linearization in parametric space for spline evaluation.
    /// </summary>
    public double MaxLinearizationError
    {
      get => _maxLinearizationError;
      set
      {
        // Zero and negative tolerances are rejected. Any accepted value clears the linearization
        // and both lengths, even one equal to the current value, because they were computed for
        // the old tolerance.
        if (value <= 0) throw new ArgumentOutOfRangeException(nameof(value), "positive value expected, but got " + value);
        // invalidate cache
        _cachedLinearizedKnotValues = null;
        _cachedLength = double.NaN;
        _cachedLength2D = double.NaN;
        _maxLinearizationError = value;
      }
    }

    /// <summary>
    /// Get a point on the spline at the knot at the given index.
    /// </summary>
    /// <param name="index">Index number, must range from 0 to corresponding knot number.</param>
    /// <returns>Point on the spline at the knot at the given index.</returns>
    public Point3D EvaluateAtIndex(int index)
    {
      // get knot from index
      var knotValue = KnotValueForIndex(index);
      // evaluate
      return EvaluateAtParametric(knotValue);
    }

    /// <summary>
    /// Get a point and corresponding tangent on the spline at the knot at the given index.
    /// Tangent is normalized to unit length.
    /// </summary>
    /// <param name="index">Index number, must range from 0 to corresponding knot number.</param>
    /// <param name="tangent">Point tangent at the knot at the given index.</param>
    /// <returns>Point on the spline at the knot at the given index.</returns>
    public Point3D EvaluateAtIndex(int index, out Vector3D tangent)
    {
      // get knot from index
      var knotValue = KnotValueForIndex(index);
      // evaluate
      return EvaluateAtParametric(knotValue, out tangent);
    }

    /// <summary>
    /// Get a point on the spline at the given parametric position <paramref name="t"/>.
    /// </summary>
    /// <param name="t">Parametric position, must be in [0, 1].</param>
    /// <returns>Point on the spline at the given parametric position <paramref name="t"/>.</returns>
    public Point3D EvaluateAtParametric(double t)
    {
      // Allows t up to 1e-4 outside [0, 1]. Anything at or beyond the end knots returns the end
      // control points, which a clamped spline passes through.
      EnsureInRange(t);
      if (t <= Knots[0]) return ControlPoints[0];
      if (t >= Knots[Knots.Length - 1]) return ControlPoints[ControlPoints.Length - 1];

      // Finds the knot index j of the span that holds t. The search starts at Degree so that
      // DeBoorCubic can read control points j-3 to j.
      var j = ArrayUtils.BinarySearchIndexBefore(Knots, t, Degree, Knots.Length - Degree);
      return DeBoorCubic(t, j, Knots, ControlPoints, out _, out _);
    }

    /// <summary>
    /// Get a point and corresponding tangent on the spline at the given parametric position <paramref name="t"/>.
    /// Tangent is normalized to unit length.
    /// </summary>
    /// <param name="t">Parametric position, must be in [0, 1].</param>
    /// <param name="tangent">Normalized tangent.</param>
    /// <returns>Point on the spline at the given parametric position <paramref name="t"/>.</returns>
    public Point3D EvaluateAtParametric(double t, out Vector3D tangent)
    {
      EnsureInRange(t);
      // At the ends a clamped spline's tangent points along the first or last leg of the control
      // polygon, so that leg is used instead of de Boor.
      if (t <= Knots[0])
      {
        var cp0 = ControlPoints[0];
        var v = new Vector3D(cp0, ControlPoints[1]);
        tangent = v.Normalize();
        return cp0;
      }

      if (t >= Knots[Knots.Length - 1])
      {
        var lastCp = ControlPoints[ControlPoints.Length - 1];
        var v = new Vector3D(ControlPoints[ControlPoints.Length - 2], lastCp);
        tangent = v.Normalize();
        return lastCp;
      }

      var j = ArrayUtils.BinarySearchIndexBefore(Knots, t, Degree, Knots.Length - Degree);
      // evaluate the point
      var point = DeBoorCubic(t, j, Knots, ControlPoints, out tangent, out _);
      // DeBoorCubic's tangent is an unscaled difference vector whose direction alone is
      // meaningful, hence the normalization.
      tangent = Vector3D.Normalize(tangent);
      return point;
    }

    /// <summary>
    /// Get a point on the spline at the given stationing, using linear interpolation.
    /// </summary>
    /// <param name="station">Position on the stationing system.</param>
    /// <param name="beginStation">Stationing corresponding to spline begin.</param>
    /// <param name="endStation">Stationing corresponding to spline end.</param>
    /// <returns>Point on the spline.</returns>
    public Point3D EvaluateAtStation(double station, double beginStation, double endStation)
    {
      if (beginStation >= endStation) throw new ArgumentException("beginStation >= endStation");
      // Stations map linearly to the parameter, not to arc length: begin 100, end 300 and station
      // 150 give t = 0.25. A station more than 1e-4 of the range beyond either end makes
      // EnsureInRange throw.
      var t = (station - beginStation) / (endStation - beginStation);
      return EvaluateAtParametric(t);
    }

    /// <summary>
    /// Get a point and corresponding tangent on the spline at the given stationing, using linear interpolation.
    /// Tangent is normalized to unit length.
    /// </summary>
    /// <param name="station">Position on the stationing system.</param>
    /// <param name="beginStation">Stationing corresponding to spline begin.</param>
    /// <param name="endStation">Stationing corresponding to spline end.</param>
    /// <param name="tangent">Normalized tangent.</param>
    /// <returns>Point on the spline.</returns>
    public Point3D EvaluateAtStation(double station, double beginStation, double endStation, out Vector3D tangent)
    {
      if (beginStation >= endStation) throw new ArgumentException("beginStation >= endStation");
      var t = (station - beginStation) / (endStation - beginStation);
      return EvaluateAtParametric(t, out tangent);
    }

    /// <summary>
    /// Get evaluate at parametric, but also returns the curvature at this point.
    /// </summary>
    /// <param name="t">Parametric position, must be in [0, 1].</param>
    /// <param name="tangent">Normalized tangent.</param>
    /// <param name="curvature">Curvature at this point.</param>
    /// <returns>Point on the spline at the given parametric position <paramref name="t"/>.</returns>
    public Point3D EvaluateAtParametric(double t, out Vector3D tangent, out double curvature)
    {
      EnsureInRange(t);
      // At the start, the first control leg serves as the derivative and the change between the
      // first two legs as the second derivative. At least two data points mean at least four
      // control points, so cp2 always exists.
      if (t <= Knots[0])
      {
        var cp0 = ControlPoints[0];
        var cp1 = ControlPoints[1];
        var cp2 = ControlPoints[2];
        tangent = new Vector3D(cp0, cp1);
        var derivative = new Vector3D(cp1, cp2) - new Vector3D(cp0, cp1);
        curvature = Kappa(tangent.X, tangent.Y, derivative.X, derivative.Y);
        tangent = tangent.Normalize();
        return cp0;
      }

      if (t >= Knots[Knots.Length - 1])
      {
        var cpsLength = ControlPoints.Length;
        // The end case uses the last three control points the same way, with the last leg as the
        // derivative.
        var cp0 = ControlPoints[cpsLength - 3];
        var cp1 = ControlPoints[cpsLength - 2];
        var cp2 = ControlPoints[cpsLength - 1];
        tangent = new Vector3D(cp1, cp2);
        var derivative = new Vector3D(cp1, cp2) - new Vector3D(cp0, cp1);
        curvature = Kappa(tangent.X, tangent.Y, derivative.X, derivative.Y);
        tangent = tangent.Normalize();
        return cp2;
      }

      var j = ArrayUtils.BinarySearchIndexBefore(Knots, t, Degree, Knots.Length - Degree);

      // evaluate the point
      var point = DeBoorCubic(t, j, Knots, ControlPoints, out tangent, out var derivative2);
      // Only X and Y enter, so this is plan curvature and Z does not affect it.
      curvature = Kappa(tangent.X, tangent.Y, derivative2.X, derivative2.Y);
      tangent = Vector3D.Normalize(tangent);
      return point;
    }

    /// <summary>
    /// Point at t also outside of [0,1], extrapolates along boundary spline points.
    /// </summary>
    /// <param name="t">Parametric position, can be outside of [0, 1].</param>
    /// <returns></returns>
    public Point3D ExtrapolateAtParametric(double t)
    {
      return ExtrapolateAtParametric(t, out _);
    }

    /// <summary>
    /// Point at t also outside of [0,1], extrapolates along boundary spline points.
    /// </summary>
    /// <param name="t">Parametric position, can be outside of [0, 1].</param>
    /// <param name="tangent">Normalized tangent.</param>
    /// <returns></returns>
    public Point3D ExtrapolateAtParametric(double t, out Vector3D tangent)
    {
      // Negative t continues the curve before its start and t above 1 continues it after its end,
      // each with the quadratic-then-straight extension; t in [0, 1] is evaluated on the spline
      // itself.
      if (t < 0.0)
      {
        return BSplineExtrapolation.ExtrapolateStart(this, t, out tangent);
      }

      if (t > 1.0)
      {
        return BSplineExtrapolation.ExtrapolateEnd(this, t, out tangent);
      }

      return EvaluateAtParametric(t, out tangent);
    }

    /// <summary>
    /// Get the knot value at the given index.
    /// </summary>
    /// <param name="index">Index number.</param>
    /// <returns>Knot value at the given <paramref name="index"/>.</returns>
    /// <exception cref="IndexOutOfRangeException">if <paramref name="index"/> is not in [0, NumDataPoints - 1].</exception>
    public double KnotValueForIndex(int index)
    {
      if (index < 0 || index >= NumDataPoints)
      {
        throw new IndexOutOfRangeException($"index {index} out of range [0, {NumDataPoints - 1}]");
      }

      // Skips the Degree repeated knots at the front. With knots [0, 0, 0, 0, 0.4, 1, 1, 1, 1],
      // index 0 gives Knots[3] = 0, index 1 gives 0.4 and index 2 gives Knots[5] = 1.
      return Knots[Degree + index];
    }

    /// <summary>
    /// Length of Spline in 3d
    /// </summary>
    /// <returns></returns>
    public double Length()
    {
      // Both lengths are computed in one pass, so asking for either also fills the other.
      if (double.IsNaN(_cachedLength))
      {
        Compute2DAnd3DLength();
      }

      return _cachedLength;
    }

    public double Length2D()
    {
      if (double.IsNaN(_cachedLength2D))
      {
        Compute2DAnd3DLength();
      }

      return _cachedLength2D;
    }

    public double Length(double parametricFrom, double parametricTo)
    {
      // The interval must lie inside [0, 1] with from not after to; unlike evaluation, no
      // tolerance is allowed here.
      if ((parametricFrom < 0.0) || (parametricFrom > parametricTo) || (parametricTo > 1.0))
      {
        var format = $"Invalid interval [{parametricFrom}:{parametricTo}], expected 0 <= from < to <= 1";
        throw new ArgumentOutOfRangeException(nameof(parametricFrom), format);
      }

      // Equal bounds give zero, which happens when both come from coinciding knots.
      if (parametricFrom >= parametricTo)
      {
        // from == to for ghost knots
        return 0.0;
      }

      // calculate the range to use in linearization (some knot values)
      var linKnots = ComputeLinearizedKnotValues();
      // Reuses the cached linearization, so a partial length follows the same polyline as
      // Length(), plus chords to the exact end parameters. The two indices bracket the linearized
      // knots between the bounds.
      var iStart = ArrayUtils.BinarySearchIndexAfter(linKnots, parametricFrom);
      var iEnd = ArrayUtils.BinarySearchIndexBefore(linKnots, parametricTo);

      // the code above skips these points, so we need to add them later
      var length = 0.0;
      // we approximate the curve by lines between the points from [parametricFrom, parametricTo] between [iStart, iEnd].
      var point1 = EvaluateAtParametric(parametricFrom);
      // Chords run from the point at parametricFrom through each linearized knot in that range,
      // and after the loop on to parametricTo.
      for (var i = iStart; i <= iEnd; ++i)
      {
        var point2 = EvaluateAtParametric(linKnots[i]);
        length += Point3D.Distance(point1, point2);
        point1 = point2;
      }

      // add the points to parametricTo
      var endPoint = EvaluateAtParametric(parametricTo);
      length += Point3D.Distance(point1, endPoint);

      return length;
    }

    public double Length2D(double parametricFrom, double parametricTo)
    {
      if ((parametricFrom < 0.0) || (parametricFrom > parametricTo) || (parametricTo > 1.0))
      {
        var format = $"Invalid interval [{parametricFrom}:{parametricTo}], expected 0 <= from < to <= 1";
        throw new ArgumentOutOfRangeException(nameof(parametricFrom), format);
      }

      if (parametricFrom >= parametricTo)
      {
        // from == to for ghost knots
        return 0.0;
      }

      // we approximate the curve by lines between the points from [parametricFrom, parametricTo]
      // add the points to parametricTo
      var endPoint = EvaluateAtParametric(parametricTo);
      // calculate the range to use in linearization (some knot values)
      var linKnots = ComputeLinearizedKnotValues();
      // Same chord walk as the 3D overload, but summing horizontal distances only.
      var iStart = ArrayUtils.BinarySearchIndexAfter(linKnots, parametricFrom);
      var iEnd = ArrayUtils.BinarySearchIndexBefore(linKnots, parametricTo);

      // the code above skips these points, so we need to add them later
      var length2D = 0.0;
      var point1 = EvaluateAtParametric(parametricFrom);
      for (var i = iStart; i <= iEnd; ++i)
      {
        var point2 = EvaluateAtParametric(linKnots[i]);
        length2D += Point3D.Distance2D(point1, point2);
        point1 = point2;
      }

      length2D += Point3D.Distance2D(point1, endPoint);

      return length2D;
    }

    public Point3D[] ComputeLinearization()
    {
      // The cache keeps only knot values, so the points are evaluated again and a fresh array is
      // returned on every call.
      if (_cachedLinearizedKnotValues != null)
      {
        var count = _cachedLinearizedKnotValues.Length;
        var points = new Point3D[count];
        for (var i = 0; i < count; ++i)
        {
          points[i] = EvaluateAtParametric(_cachedLinearizedKnotValues[i]);
        }

        return points;
      }

      if (NumDataPoints == 1)
      {
        _cachedLinearizedKnotValues = new[] {Knots[0]};
        _cachedLength = 0;
        _cachedLength2D = 0;
        return new[] {EvaluateAtParametric(0)};
      }

      var linPoints = new List<LinearizationPoint>(Knots.Length);

      // set view points
      foreach (var knot in Knots.Distinct())
      {
        // Starts from one point with its tangent per distinct knot, so the four repeated knots at
        // each clamped end yield a single end point.
        var p = EvaluateAtParametric(knot, out var tangent);
        linPoints.Add(new LinearizationPoint(knot, p, tangent));
      }

      // Improve errors
      while (BSplineUtilities.RefineLinearization(this, linPoints))
      {
      }

      // RefineLinearization updates linPoints itself, and the empty loop above repeats it until it
      // returns false.
      var linViewPointCount = linPoints.Count;
      var linPointKnots = new double[linViewPointCount];
      var linViewPoints = new Point3D[linViewPointCount];
      // Create the view points / knot values from the linearization.
      for (var i = 0; i < linViewPointCount; ++i)
      {
        var vp = linPoints[i];
        linPointKnots[i] = vp.T;
        linViewPoints[i] = vp.Point;
      }

      // Only the knot values are cached; the lengths are derived from the points by
      // Compute2DAnd3DLength.
      _cachedLinearizedKnotValues = linPointKnots;
      return linViewPoints;
    }

    public double[] ComputeLinearizedKnotValues()
    {
      // Returns the cached array itself, not a copy, so callers must not modify it.
      if (_cachedLinearizedKnotValues == null)
      {
        ComputeLinearization();
      }

      return _cachedLinearizedKnotValues;
    }

    /// <summary>
    /// Reverse direction of this spline.
    /// </summary>
    public void Reverse()
    {
      // Reverses the arrays in place, so anyone holding Knots or ControlPoints sees the change;
      // call Copy first to keep the original. The cached lengths stay valid because the curve is
      // the same, only traversed backwards.
      Array.Reverse(ControlPoints);
      BSplineUtilities.ReverseKnotsArray(Knots);
      if (_cachedLinearizedKnotValues != null)
      {
        // The cached linearization gets the same knot reversal so that it still matches the
        // reversed knots.
        BSplineUtilities.ReverseKnotsArray(_cachedLinearizedKnotValues);
      }
    }

    /// <summary>
    /// Get a copy of this spline.
    /// </summary>
    /// <returns>A copy of this spline.</returns>
    public BSpline Copy()
    {
      return new BSpline(this);
    }

    /// <summary>
    /// Get a section of the spline, using the points with index [<paramref name="indexFrom"/>, <paramref name="indexTo"/>]
    /// </summary>
    /// <param name="indexFrom">Index number.</param>
    /// <param name="indexTo">Index number.</param>
    /// <returns>A section of the spline, using the points with index [<paramref name="indexFrom"/>, <paramref name="indexTo"/>]</returns>
    /// <exception cref="ArgumentOutOfRangeException">if <paramref name="indexFrom"/> or <paramref name="indexTo"/> are not in [0, NumDataPoints-1].</exception>
    public BSpline GetSection(int indexFrom, int indexTo)
    {
      if (indexFrom < 0 || indexFrom >= NumDataPoints) throw new ArgumentOutOfRangeException(nameof(indexFrom));
      if (indexTo < 0 || indexTo >= NumDataPoints) throw new ArgumentOutOfRangeException(nameof(indexTo));
      // Data indices become parameters exactly as in KnotValueForIndex, and the splitting helper
      // then cuts by parameter.
      var tFrom = Knots[Degree + indexFrom];
      var tTo = Knots[Degree + indexTo];
      return BSplineSplitting.GetSection(this, tFrom, tTo);
    }

    /// <summary>
    /// Get a section of the spline, using the parametric intervall [<paramref name="parametricFrom"/>, <paramref name="parametricTo"/>].
    /// </summary>
    /// <param name="parametricFrom">Parametric position.</param>
    /// <param name="parametricTo">Parametric position.</param>
    /// <returns>A section of the spline, using the parametric intervall [<paramref name="parametricFrom"/>, <paramref name="parametricTo"/>].</returns>
    public BSpline GetSection(double parametricFrom, double parametricTo)
    {
      return BSplineSplitting.GetSection(this, parametricFrom, parametricTo);
    }

    /// <summary>
    /// Returns true if <paramref name="other"/> is equal to this.
    /// </summary>
    /// <param name="other">Object to compare with this.</param>
    /// <returns>True if <paramref name="other"/> is equal to this.</returns>
    public bool Equals(BSpline other)
    {
      // Compares knots and control points exactly; the tolerance and the cached values are not
      // part of equality.
      return other != null
             && NumDataPoints == other.NumDataPoints
             && Knots.EqualsExcatly(other.Knots)
             && ControlPoints.EqualsExcatly(other.ControlPoints);
    }

    /// <summary>
    /// Compute the de Boor point at the spline.
    /// </summary>
    /// <param name="t">Parametric position.</param>
    /// <param name="j">Knot index.</param>
    /// <param name="knots">Knots.</param>
    /// <param name="cps">Control Points.</param>
    /// <param name="tangent">Tangent on the point - same as first derivative.</param>
    /// <param name="derivative2">Second derivative.</param>
    /// <returns>The point at the given position.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static Point3D DeBoorCubic(double t, int j, double[] knots, Point3D[] cps,
      out Vector3D tangent, out Vector3D derivative2)
    {
      /**  Cubic - points are 0, 1, 2, 3, 4, 5.
       *   
       *   alpha_ij = (t - t_i) / (t_j + t_i)
       *   
       *   Layer 1 - points 0 to 4.
       *   
       *   p_01 = lerp(p_0, p_1, alpha_32)
       *   p_11 = lerp(p_1, p_2, alpha_42)
       *   p_21 = lerp(p_2, p_3, alpha_52)
       *   p_31 = lerp(p_3, p_4, alpha_62)
       *   
       *   Layer 2 - points 0 to 3:
       *   
       *   p_02 = lerp(p_01, p_11, alpha_31)
       *   p_12 = lerp(p_11, p_21, alpha_41)
       *   p_22 = lerp(p_21, p_31, alpha_51)
       *   
       *   Layer 3 - points 0 to 2:
       *   
       *   p_03 = lerp(p_02, p_12, alpha_30)
       *   p_13 = lerp(p_12, p_22, alpha_40)
       *   
       *   Layer 4 - points 0 to 1:
       *   
       *   p_14 = lerp(p_13, p_23, alpha_31)
       *   
       *   The point is simply this!
       **/

      var cp0 = cps[j - 3];
      // t must lie in the span knots[j]..knots[j+1] with j at least 3; only control points j-3 to
      // j influence the result.
      var cp1 = cps[j - 2];
      var cp2 = cps[j - 1];
      var cp3 = cps[j];
      // index0 == 2, 3, 4 => j = 5, 6, 7
      var tN = knots[j];
      var tNplus3 = knots[j + 3];

      // Layer 1
      cp3 = Point3D.Lerp(cp2, cp3, (t - tN) / (tNplus3 - tN)); // point 4, j = 6, 
      // index0 == 1, 2, 3 => j = 4, 5, 6
      tN = knots[j - 1];
      tNplus3 = knots[j + 2];

      // Each layer updates from the highest index down, so every lerp still reads the previous
      // layer's lower point before it is overwritten; going upward would mix layers.
      cp2 = Point3D.Lerp(cp1, cp2, (t - tN) / (tNplus3 - tN)); // point 3, j = 5, 
      // index0 == 0, 1, 2 => j = 3, 4, 5
      tN = knots[j - 2];
      tNplus3 = knots[j + 1];

      // After this line cp1 to cp3 form the first layer. Their second difference, taken next
      // without any knot-interval factor, becomes derivative2.
      cp1 = Point3D.Lerp(cp0, cp1, (t - tN) / (tNplus3 - tN)); // point 2, j = 4, 

      // derivative at this point
      derivative2 = new Vector3D(cp2, cp3) - new Vector3D(cp1, cp2);

      // index0 == 2, 3 => j = 5, 6
      tN = knots[j];
      tNplus3 = knots[j + 2];

      // Layer 2
      cp3 = Point3D.Lerp(cp2, cp3, (t - tN) / (tNplus3 - tN)); // point 4 = 6

      // index0 == 1, 2 => j = 4, 5
      tN = knots[j - 1];
      tNplus3 = knots[j + 1];

      // The two second-layer points differ by a vector along the first derivative. It lacks the
      // degree and knot-interval factor, so callers use only its direction.
      cp2 = Point3D.Lerp(cp1, cp2, (t - tN) / (tNplus3 - tN)); // point 3, j = 5

      // Here we have enough info for the tangent.
      tangent = new Vector3D(cp2, cp3);

      // index0 == 2 => j = 5
      tN = knots[j];
      // The last layer interpolates over the span itself, so knots[j+1] must exceed knots[j] or
      // this division is by zero.
      tNplus3 = knots[j + 1];

      // Layer 3
      cp3 = Point3D.Lerp(cp2, cp3, (t - tN) / (tNplus3 - tN)); // point 4, = 6
      return cp3;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double Kappa(double dx, double dy, double ddx, double ddy)
    {
      // Scales the second difference by 1/3 before the formula (x'y'' - x''y') / (x'² + y'²)^1.5.
      // For example, dx=1, dy=0, ddx=0, ddy=3 gives k=1, l=1 and a result of -1.
      ddx = ddx / 3.0;
      ddy = ddy / 3.0;

      var k = (dx * ddy) - (ddx * dy);
      var l = Math.Pow(dx * dx + dy * dy, 1.5);
      // The sign is flipped, so a counterclockwise turn in plan gives a negative value. A vertical
      // tangent with dx = dy = 0 makes l zero, and the double division yields infinity or NaN.
      return -k / l;
    }

    private void Compute2DAnd3DLength()
    {
      // Sums chord lengths along the linearization polyline; a step of (3, 4, 12) adds 5 to the
      // plan length and 13 to the 3D length.
      var viewPoints = ComputeLinearization();
      var length2D = 0.0;
      var length3D = 0.0;
      var p1 = viewPoints[0];
      for (var i = 1; i < viewPoints.Length; ++i)
      {
        var p2 = viewPoints[i];
        // Compute the projected 2D distance:
        var dX = (p1.X - p2.X);
        var dY = (p1.Y - p2.Y);
        var dZ = (p1.Z - p2.Z);
        // first compute the length of the distance in the horizontal plane,
        // to avoid having to compute the same product twice
        var squareDistanceHorizontal = dX * dX + dY * dY;
        length2D += Math.Sqrt(squareDistanceHorizontal);
        length3D += Math.Sqrt(squareDistanceHorizontal + dZ * dZ);
        p1 = p2;
      }

      _cachedLength2D = length2D;
      _cachedLength = length3D;
    }

    private static void EnsureInRange(double t)
    {
      // Tolerates 1e-4 of rounding on either side; t = 1.00005 passes, and callers clamp it to the
      // end. The message is formatted invariantly so the number reads the same in every culture.
      if (t < -1e-4 || 1 + 1e-4 < t)
      {
        var message = string.Format(CultureInfo.InvariantCulture, "t={0} is out of range [0, 1]", t);
        throw new ArgumentOutOfRangeException(nameof(t), message);
      }
    }

    /// <summary>
    /// Create a cubic BSpline whose control points will fit the input points.
    /// </summary>
    /// <remarks>
    /// We use this to avoid having to pass in closeness - in unit tests we need to create BSplines
    /// from point sets that would otherwise be filtered.
    /// </remarks>
    /// <param name="points"></param>
    internal static BSpline CreateUnitTestSpline(IEnumerable<Point3D> points)
    {
      if (points == null)
      {
        throw new ArgumentNullException(nameof(points));
      }

      // Unlike the internal constructor, this skips VerifyContinousDirection and builds through
      // the knots/control-points constructor, which checks their counts.
      var pointsArray = points.ToArray();
      if (pointsArray.Length < 2)
        throw new ArgumentException("not enough points to construct a spline or all points are close to each other");
      var controlPoints = new CubicBSplineFitter().FitPoints(pointsArray, out var knots);
      return new BSpline(knots, controlPoints);
    }

    #region Serialization

    /// <summary>
    /// The tag string below is a compile-time constant, so it is available when this static field
    /// is initialized despite its later position.
    /// </summary>
    private static readonly byte[] SerializerTag = ByteConverter.ConvertSerializerTag(SerializerTagString);

    const string SerializerTagString = "BSpline";

    internal BSpline(byte[] buffer, int offset, out int newOffset)
    {
      // Reads and checks the tag, then accepts only version 1.
      offset = ByteConverter.ReadSerializerTag(buffer, offset, SerializerTag, out var version);
      if (version != 1)
        throw new ArgumentException(
          $"Unknown serializer version {version} for type {Encoding.UTF8.GetString(SerializerTag, 0, SerializerTag.Length)}, expected 1",
          nameof(buffer));
      // Fields are read in exactly the order ToBytes writes them. A stored 3D length of NaN stays
      // pending, while the plan length and linearization always start empty.
      offset = buffer.Read(offset, out _numDataPoints);
      offset = buffer.Read(offset, out _maxLinearizationError);
      offset = buffer.Read(offset, out _cachedLength);
      offset = buffer.Read(offset, out int knotsLength);
      offset = buffer.Read(offset, out int cpsLength);

      Knots = new double[knotsLength];
      for (var i = 0; i < knotsLength; ++i)
        offset = buffer.Read(offset, out Knots[i]);

      ControlPoints = new Point3D[cpsLength];
      for (var i = 0; i < cpsLength; ++i)
      {
        // Each Point3D is read at the current offset, which then advances by its fixed serialized
        // size.
        ControlPoints[i] = new Point3D(buffer, offset);
        offset += Point3D.SerializedSize;
      }

      newOffset = offset;
    }

    public static byte[] ToBytes(BSpline bspline)
    {
      if (bspline == null)
        throw new ArgumentNullException(nameof(bspline));

      // Must equal the bytes written below: the tag length plus one byte for the tag write, three
      // 4-byte ints, two 8-byte doubles, 8 bytes per knot and Point3D.SerializedSize per control
      // point.
      var buffer =
        new byte[SerializerTag.Length + 1 + 4 + 4 + 4 + 8 + 8 + sizeof(double) * bspline.Knots.Length +
                 Point3D.SerializedSize * bspline.ControlPoints.Length];

      var offset = 0;
      offset = buffer.WriteSerializerTag(offset, SerializerTag, 1);
      offset = buffer.Write(offset, bspline._numDataPoints);
      offset = buffer.Write(offset, bspline._maxLinearizationError);
      // Writes the cached 3D length as it stands, which is NaN if it was never computed.
      offset = buffer.Write(offset, bspline._cachedLength);
      offset = buffer.Write(offset, bspline.Knots.Length);
      offset = buffer.Write(offset, bspline.ControlPoints.Length);

      foreach (var knot in bspline.Knots)
        offset = buffer.Write(offset, knot);

      foreach (var cp in bspline.ControlPoints)
      {
        // ToBytes writes in place and returns nothing, so the offset is advanced here.
        cp.ToBytes(buffer, offset);
        offset += Point3D.SerializedSize;
      }

      return buffer;
    }

    public static int FromBytes(byte[] buffer, int offset, out BSpline bspline)
    {
      // Returns the offset just past the spline, so a caller can read further data from the same
      // buffer.
      bspline = new BSpline(buffer, offset, out var newOffset);
      return newOffset;
    }

    #endregion
  }
}
