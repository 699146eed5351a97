/*
 * Minimizes a function of a vector with the downhill simplex (Nelder–Mead) method. Minimize builds
 * a starting simplex of dimension+1 points, then repeatedly finds the highest, second-highest and
 * lowest vertices and morphs the worst vertex by reflection, expansion, contraction or a shrink
 * toward the best one. The point values and a running sum of all points are shared state, and
 * every point change has to update both. It stops when the lowest and highest values agree within
 * a relative tolerance, or returns null after maxIterations.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Optimization.SimplexMinimizer
{
    public class Simplex
    {
        private readonly int _dimension;
        private readonly Func<Vector, double> _function;

        private readonly double[] _evaluatedPoints;
        private readonly double _tolerance;
        private readonly Vector[] _points;
        private Vector _sumOfPoints;

        public static Vector Minimize(Vector start, double range, Func<Vector, double> function,
            double tolerance = 0.000000000000001, int maxIterations= 100000)
        {
            if (start == null) throw new ArgumentNullException("start");

            var points = new Vector[start.Dimension() + 1];
            points[0] = start;
            for (int i = 1; i < points.Length; i++)
            {
                // Vertex i is start shifted by range along axis i-1; for start (1,2) and range 0.5
                // the simplex is (1,2), (1.5,2), (1,2.5).
                points[i] = new Vector(start.Dimension()) { [i - 1] = range };
                points[i] += start;
            }

            var simplex = new Simplex(points, function, tolerance);
            int hi, hi2, lo;
            simplex.GetRelevantIndices(out hi, out hi2, out lo);

            int it = 0;
            while (!simplex.CheckIfMinimum(hi, lo))
            {
                simplex.Morph(hi, lo, hi2);
                simplex.GetRelevantIndices(out hi, out hi2, out lo);

                if (++it > maxIterations)
                    return null; //does not converge
            }
            // On convergence the vertex with the lowest value is the result.
            return simplex._points[lo];
        }


        private Simplex(Vector[] points, Func<Vector, double> function, double tolerance)
        {
            _dimension = points.Length - 1;
            foreach (var p in points)
            {
                int dim = p.Dimension();
                // Every point must have exactly count-1 components, which is what makes the set a
                // simplex.
                if (dim != _dimension)
                    throw new InvalidDataException($"Point has dimension {dim} but the current dimension us {_dimension}");
            }

            _points = points;
            CalcSumOfPoints();

            _function = function;
            _evaluatedPoints = _points.Select(p => _function.Invoke(p)).ToArray();

            _tolerance = tolerance;
        }

        private void Morph(int highPointIndex, int lowPointIndex, int secondHighestIndex)
        {
            // Factor -1 reflects the worst vertex through the centroid of the others; an
            // improvement is kept at once.
            double valueReflection = ExtrapolateHighPointByFactor(highPointIndex, -1);

            if (valueReflection <= _evaluatedPoints[lowPointIndex])
            {
                // The reflection beat the best vertex and has replaced the worst, so factor 2
                // reaches twice as far beyond the centroid and is kept only if it is better still.
                ExtrapolateHighPointByFactor(highPointIndex, 2);
            }
            else if (valueReflection >= _evaluatedPoints[secondHighestIndex])
            {
                // Read after the reflection, so this is the reflected value when the reflection
                // was kept.
                double currentF = _evaluatedPoints[highPointIndex];

                // Factor 0.5 takes the midpoint between the worst vertex and the centroid.
                double cVal = ExtrapolateHighPointByFactor(highPointIndex, 0.5);
                if (cVal >= currentF)
                {
                    for (int i = 0; i < _points.Length; i++)
                    {
                        if (i != lowPointIndex)
                        {
                            // Neither move helped, so every other vertex moves halfway toward the
                            // best one and is evaluated again; the sum is then rebuilt from
                            // scratch.
                            _points[i] = 0.5 * (_points[i] + _points[lowPointIndex]);
                            _evaluatedPoints[i] = _function.Invoke(_points[i]);
                        }
                    }
                    CalcSumOfPoints();
                }
            }
        }

        private void GetRelevantIndices(out int highest, out int secondHighest, out int lowest)
        {
            highest = 0;
            lowest = 0;
            secondHighest = 1;

            // The first two values seed highest and secondHighest so that the two always start as
            // different indices.
            if (_evaluatedPoints[0] > _evaluatedPoints[1])
            {
                highest = 1;
                secondHighest = 0;
            }

            for (int i = 0; i < _evaluatedPoints.Length; i++)
            {
                double val = _evaluatedPoints[i];
                if (val > _evaluatedPoints[highest])
                {
                    secondHighest = highest;
                    highest = i;
                }
                else if (val > _evaluatedPoints[secondHighest] && i != highest)
                {
                    secondHighest = i;
                }
                if (val < _evaluatedPoints[lowest])
                    lowest = i;
            }
        }

        private bool CheckIfMinimum(int highestIndex, int lowestIndex)
        {
            double num = Math.Abs(_evaluatedPoints[lowestIndex]) + Math.Abs(_evaluatedPoints[highestIndex]);
            double den = Math.Abs(_evaluatedPoints[lowestIndex] - _evaluatedPoints[highestIndex]);

            // Relative spread: values 1 and 1.000001 give 2·1e-6/2.000001 ≈ 1e-6; the 1e-20 keeps
            // the division defined when both values are zero.
            return 2 * den / (num + 1e-20) < _tolerance;
        }

        private double ExtrapolateHighPointByFactor(int highPointIndex, double factor)
        {
            // With c the centroid of the other vertices, the new point works out to (1-f)·c +
            // f·p_high, so f = -1 gives 2c - p_high and f = 0.5 the midpoint.
            double outerOtherPoint = (1.0 - factor) / _dimension;
            double innerOtherPoint = outerOtherPoint - factor;
            Vector valuePoint = _sumOfPoints * outerOtherPoint - _points[highPointIndex] * innerOtherPoint;
            double value = _function.Invoke(valuePoint);

            // The worst vertex is replaced only on improvement, and the running sum is adjusted by
            // the difference instead of being summed again.
            if (value < _evaluatedPoints[highPointIndex])
            {
                _sumOfPoints -= _points[highPointIndex];
                _sumOfPoints += valuePoint;
                _points[highPointIndex] = valuePoint;
                _evaluatedPoints[highPointIndex] = value;
            }

            return value;
        }

        private void CalcSumOfPoints()
        {
            _sumOfPoints = new Vector(_dimension);
            foreach (var point in _points)
            {
                _sumOfPoints += point;
            }
        }
    }
}
