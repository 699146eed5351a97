/*
 * Thins and checks ordered 3D point sequences, either of Point3D values directly or of arbitrary
 * elements through a point selector. Every method is a lazy iterator, so the argument checks throw
 * only when enumeration starts, and the input is walked once. The distance filters hold the most
 * recently accepted point back until a successor lies far enough from it, and only then emit it.
 * The direction filters compare each step with the last accepted step. The verifier passes points
 * through unchanged but throws at the first kink sharper than the threshold angle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core
{
  public static partial class EnumerableExtensions
  {
    /// <summary>
    /// Filters a sequence of <see cref="Point3D"/> to the first point and subsequent points that are far enough from each other.
    /// </summary>
    /// <param name="points">List of points</param>
    /// <param name="minDistance">Minimum distance (metres) between subsequent points.</param>
    /// <returns>Points that are at least <paramref name="minDistance"/> apart.</returns>
    public static IEnumerable<Point3D> FilterMinDistance(this IEnumerable<Point3D> points, double minDistance)
    {
      if (points == null)
      {
        throw new ArgumentNullException();
      }

      if (minDistance <= 0)
      {
        throw new ArgumentOutOfRangeException(nameof(minDistance), "minDistance " + minDistance + " <= 0");
      }

      // Distances are measured from reference. While lookBehind is true it is the first point;
      // afterwards it is the latest accepted point, which is emitted only once a later point lies
      // far enough from it.
      Point3D reference = Point3D.Undefined;
      Point3D last = Point3D.Undefined;

      bool firstPoint = true;
      // lookBehind stays true until some point lies minDistance or more from the first point, and
      // every point before that one is skipped.
      bool lookBehind = true;

      foreach (Point3D point in points)
      {
        if (firstPoint)
        {
          yield return point;
          reference = point;
          firstPoint = false;
          continue;
        }

        // Example with minDistance 1 and x positions 0, 0.5, 1.2, 1.8, 2.5: 0 is emitted, 0.5 is
        // skipped here, and 1.2 ends this phase and becomes the reference. 1.8 is too close to
        // 1.2. 2.5 emits 1.2 and becomes the reference, and the tail then emits 2.5, giving 0,
        // 1.2, 2.5.
        if (lookBehind)
        {
          // Look backwards: continue until we have a distance gap to a non-reference point.
          // Normally this filter starts at the first point. However, it can also be useful to
          // restart the filter e.g. when part of a kerb is occluded by cars.
          // Using a maximum look distance has the advantage that close points at the end
          // of a continuous trajectory are dropped.
          if (Point3D.Distance(reference, point) >= minDistance)
          {
            lookBehind = false;
            reference = point;
          }
        }
        else
        {
          double d = Point3D.Distance(reference, point);
          if (d >= minDistance)
          {
            // Output lags one step: the stored reference is emitted only when the current point
            // proves the gap. A reference that no later point clears is not emitted here; the tail
            // emits the last input point instead.
            yield return reference;
            reference = point;
          }
        }

        last = point;
      }

      if (!firstPoint)
      {
        // Return last point.

        if (last.IsUndefined)
        {
          // With a single input point, last was never assigned because the first iteration
          // continues before setting it, so that point is not emitted a second time.
          yield break;
        }

        // Do not return the last point if is too close to the
        // previous one. This improves stability of e.g triangle mesh
        // creation.
        double tol = 0.1 * minDistance;
        // The tolerance applies only while still in the look-behind phase, that is when no point
        // ever reached minDistance from the first one. With minDistance 1, a second point 0.05
        // away is dropped and one 0.5 away is emitted. A NaN distance also fails the > test and is
        // dropped. Outside that phase the last input point is always emitted.
        if (lookBehind && !(Point3D.Distance(reference, last) > tol))
        {
          yield break;
        }
        
        yield return last;
      }
    }

    /// <param name="source">sequence of T</param>
    /// <param name="selector">point selector</param>
    /// <param name="minDistance">minimum distance between subsequent points</param>
    public static IEnumerable<T> FilterMinDistance<T>(this IEnumerable<T> source, Func<T, Point3D> selector, double minDistance)
      where T : class
    {
      // Same filter, with a callback that ignores the indices.
      return source.FilterMinDistance(selector, minDistance, _ => { });
    }

    public static IEnumerable<T> FilterMinDistance<T>(this IEnumerable<T> source, Func<T, Point3D> selector, double minDistance, Action<int> storedIndexCallback)
      where T : class
    {
      if (source == null)
      {
        throw new ArgumentNullException();
      }

      if (minDistance <= 0)
      {
        throw new ArgumentOutOfRangeException(nameof(minDistance), "minDistance " + minDistance + " <= 0");
      }

      Point3D reference = Point3D.Undefined;
      Point3D last = Point3D.Undefined;

      T storedElement = default(T);
      T lastElement = default(T);

      bool lookBehind = true;
      int index = 0;
      // storedElement and storedIndex follow reference, so the callback reports the input position
      // of every element that is emitted.
      int storedIndex = -1; // index of reference

      foreach (T element in source)
      {
        Point3D point = selector(element);

        if (index == 0)
        {
          // The callback always runs just before the matching yield, so the handler sees an index
          // before the consumer receives its element.
          storedIndexCallback(0);

          yield return element;
          reference = point;
          storedElement = element;
          storedIndex = 0;

          ++index;
          continue;
        }

        if (lookBehind)
        {
          // Look backwards: continue until we have a distance gap to a non-reference point.
          // Normally this filter starts at the first point. However, it can also be useful to
          // restart the filter e.g. when part of a kerb is occluded by cars.
          // Using a maximum look distance has the advantage that close points at the end
          // of a continuous trajectory are dropped.
          if (Point3D.Distance(reference, point) >= minDistance)
          {
            lookBehind = false;
            reference = point;
            storedElement = element;
            storedIndex = index;
          }
        }
        else
        {
          double d = Point3D.Distance(reference, point);
          if (d >= minDistance)
          {
            storedIndexCallback(storedIndex);
            yield return storedElement;
            reference = point;
            storedElement = element;
            storedIndex = index;
          }
        }
        last = point;
        lastElement = element;

        ++index;
      }

      // index counts the input elements. An empty input yields nothing, and a single element is
      // returned only once.
      if (index <= 1)
      {
        yield break;
      }

      // Return last point.

      // Do not return the last point if is too close to the
      // previous one. This improves stability of e.g triangle mesh
      // creation.
      double tol = 0.1 * minDistance;
      if (lookBehind && !(Point3D.Distance(reference, last) > tol))
      {
        yield break;
      }

      // index - 1 is the input position of the final element.
      storedIndexCallback(index - 1);
      yield return lastElement;
    }

    /// <summary>
    /// Filters a sequence of <see cref="Point3D"/> with a threshold of cos(45°).
    /// Only return points which differ in their spatial direction.
    /// </summary>
    /// <param name="points">Subsequent points</param>
    public static IEnumerable<Point3D> FilterContinousDirection(this IEnumerable<Point3D> points)
    {
      return FilterContinousDirection(points, 0.7071); // cos(45°)
    }

    /// <summary>
    /// Filters a sequence of <see cref="Point3D"/>.
    /// Only return points which differ in their spatial direction.
    /// </summary>
    /// <param name="points">Subsequent points</param>
    /// <param name="threshold">Threshold (cosine of angle) to filter points. The value must be between <c>0</c> and <c>1</c>.
    /// The larger the value, the more points are filtered.</param>
    public static IEnumerable<Point3D> FilterContinousDirection(this IEnumerable<Point3D> points, double threshold)
    {
      if (points == null)
      {
        throw new ArgumentNullException();
      }

      if (threshold < 0 || threshold >= 1)
      {
        throw new ArgumentOutOfRangeException(nameof(threshold), "threshold=" + threshold + " out of range [0,1)");
      }

      // last is the most recently emitted point and reference is the step that led to it. Skipped
      // points move neither, so the next step is measured from the last emitted point.
      bool first = true;
      var reference = Vector3D.Undefined;
      var last = Point3D.Undefined;

      foreach (Point3D point in points)
      {
        if (first)
        {
          yield return point;
          last = point;
          first = false;
          continue;
        }

        var direction = new Vector3D(last, point);

        // This is compared with double.Epsilon, the smallest positive double, so only steps whose
        // squared length is zero or underflows count as repeated points and are skipped.
        double squaredLength = direction.SquaredLength();

        // Skip points which are (almost) the same.
        if (squaredLength <= double.Epsilon)
        {
          continue;
        }

        double squaredLengthReference = reference.SquaredLength();
        // Until a step is accepted, reference is Vector3D.Undefined, and this NaN test is what
        // lets that first step through without an angle check.
        if (!double.IsNaN(squaredLengthReference))
        {
          double cosPhi = Vector3D.DotProduct(reference, direction) / (Math.Sqrt(squaredLengthReference * squaredLength));
          // Example with threshold 0.7071: after a step (1,0,0), a step (1,1,0) gives cosPhi
          // 0.70711 and is kept, while a step (0,1,0) gives 0 and is dropped. The negated test
          // also drops a NaN cosine.
          if (!(cosPhi >= threshold))
          {
            continue;
          }
        }

        yield return point;
        last = point;
        reference = direction;
      }
    }

    /// <summary>
    /// Filters a sequence of <typeparamref name="T"/>.
    /// Only return values which differ in their spatial direction.
    /// </summary>
    /// <param name="source">Source Data</param>
    /// <param name="selector">Selector from T to Point3D</param>
    /// <param name="threshold">Threshold (cosine of angle) to filter points. The value must be between <c>0</c> and <c>1</c>.
    /// The larger the value, the more points are filtered.</param>
    public static IEnumerable<T> FilterContinuousDirection<T>(this IEnumerable<T> source, Func<T, Point3D> selector, double threshold)
    {
      if (source == null || selector == null)
      {
        throw new ArgumentNullException();
      }

      if (threshold < 0 || threshold >= 1)
      {
        throw new ArgumentOutOfRangeException(nameof(threshold), "threshold=" + threshold + " out of range [0,1)");
      }

      bool first = true;
      var reference = Vector3D.Undefined;
      var last = Point3D.Undefined;

      foreach (var value in source)
      {
        if (first)
        {
          yield return value;
          last = selector(value);
          first = false;
          continue;
        }

        Point3D point = selector(value);
        var direction = new Vector3D(last, point);

        double squaredLength = direction.SquaredLength();

        // Skip points which are (almost) the same.
        if (squaredLength <= double.Epsilon)
        {
          continue;
        }

        double squaredLengthReference = reference.SquaredLength();
        if (!double.IsNaN(squaredLengthReference))
        {
          double cosPhi = Vector3D.DotProduct(reference, direction) / (Math.Sqrt(squaredLengthReference * squaredLength));
          if (!(cosPhi >= threshold))
          {
            continue;
          }
        }

        yield return value;
        last = point;
        reference = direction;
      }
    }

    /// <summary>
    /// Verifies whether the provided data is continous in its direction.
    /// </summary>
    /// <exception cref="Brimeto.Rw.Core.Exceptions.InvalidPointException">Thrown when there was an error in the incomming data.</exception>
    /// <param name="points">Subsequent points.</param>
    public static IEnumerable<Point3D> VerifyContinousDirection(this IEnumerable<Point3D> points)
    {
      return VerifyContinousDirection(points, 0.7071); // cos(45°)
    }

    /// <summary>
    /// Verifies whether the provided data is continous in its direction.
    /// </summary>
    /// <exception cref="Brimeto.Rw.Core.Exceptions.InvalidPointException">Thrown when there was an error in the incomming data.</exception>
    /// <param name="points">Subsequent points.</param>
    /// <param name="threshold">Threshold (cosine of angle) to filter points. The value must be between <c>0</c> and <c>1</c>.
    /// The larger the value, the more points are filtered.</param>
    public static IEnumerable<Point3D> VerifyContinousDirection(this IEnumerable<Point3D> points, double threshold)
    {
      if (points == null)
      {
        throw new ArgumentNullException();
      }

      if (threshold < 0 || threshold >= 1)
      {
        throw new ArgumentOutOfRangeException(nameof(threshold), "threshold=" + threshold + " out of range [0,1)");
      }

      // The first step is built from the undefined previous point. The positive-length test skips
      // it and the next comparison, so angle checks begin at the third point.
      var previousDirection = Vector3D.Undefined;
      Point3D previous = Point3D.Undefined;

      int index = 0;

      foreach (Point3D point in points)
      {
        var current = new Vector3D(previous, point);

        double v1 = previousDirection.SquaredLength();
        double v2 = current.SquaredLength();

        // A zero-length step from a repeated point fails this test. Because it then becomes
        // previousDirection, the step after it is not checked either.
        if (v1 > 0 && v2 > 0)
        {
          double cosPhi = Vector3D.DotProduct(previousDirection, current) / (Math.Sqrt(v1 * v2));
          if (cosPhi < threshold)
          {
            // Example with threshold 0.7071: points (0,0,0), (1,0,0), (1,1,0) give cosPhi 0 at
            // index 2, so phi is 90.0° and the exception names index 2.
            double phi = Math.Acos(cosPhi) * 180 / Math.PI;
            string msg = string.Format(NumberFormatInfo.InvariantInfo,
              "Strong kink at index {0}. Last direction {1} vs current direction {2} ~ {3:F1}°", index, previousDirection, current, phi);
            throw new Brimeto.Rw.Core.Exceptions.InvalidPointException(Brimeto.Rw.Core.Exceptions.InvalidPointException.Reason.DirectionChange, index, point, msg);
          }
        }

        previous = point;
        previousDirection = current;

        // Points are yielded only after passing the check, so a consumer receives every point up
        // to, but not including, the first kink.
        yield return point;
        ++index;
      }
    }
  }
}
