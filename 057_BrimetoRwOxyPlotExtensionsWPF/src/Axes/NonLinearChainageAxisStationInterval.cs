/*
 * Splits a chainage line into stretches between consecutive station equations, each carrying the
 * sum of the deltas of all earlier equations as Offset. Within a stretch, an internal station plus
 * Offset gives the displayed station, so major ticks can be placed where that shifted value is
 * round. The axis calls GenerateMajorTicks for every interval in order with a shared list.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track.Chainage;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.Axes;

internal sealed class NonLinearChainageAxisStationInterval
{
    public readonly double Internal0;
    public readonly double Internal1;
    public readonly double Offset;

    internal static IEnumerable<NonLinearChainageAxisStationInterval> EnumerateIntervals(ChainageLine cl)
    {
        if (cl == null)
        {
            yield break;
        }

        // The first interval starts at the line's begin station with offset 0. Each equation
        // closes the current interval at its equation station and then adds its Delta for the
        // following ones.
        var x0 = cl.InternalBeginStation;
        var offset = 0.0;
        foreach (var eq in cl.EnumerateStationEquations())
        {
            var x1 = eq.InternalEquationStation;
            yield return new NonLinearChainageAxisStationInterval(x0, x1, offset);
            offset += eq.Delta;
            x0 = x1;
        }

        // The last interval runs from the last equation station to the line's end. With no
        // equations, this is the only interval and covers the whole line.
        var lastX1 = cl.InternalEndStation;
        yield return new NonLinearChainageAxisStationInterval(x0, lastX1, offset);
    }

    private NonLinearChainageAxisStationInterval(double internal0, double internal1, double offset)
    {
        Internal0 = internal0;
        Internal1 = internal1;
        Offset = offset;
    }

    internal void GenerateMajorTicks(double min, double max, IList<double> majorTickValues, double step)
    {
        // A zero, negative or NaN step adds nothing and leaves the list unchanged.
        if (step <= 0 || Double.IsNaN(step))
        {
            return;
        }

        double local0 = Offset, internal0 = this.Internal0;
        // Ticks are placed on the shifted scale, rounded with CeilingToNearest, and then mapped
        // back. Example: Internal0=100, Offset=5 and step 20 give 105, which becomes 120, so ticks
        // fall at internal 115, 135, 155 and so on.
        var adjustStep = (internal0 + local0).CeilingToNearest(step);
        var tickValue = adjustStep - local0;
        // Ticks stop at max and before Internal1, so an interval's end station is left to the next
        // interval.
        while (tickValue <= max && tickValue < this.Internal1)
        {
            // A tick closer than one step to the last tick already added is skipped, even one from
            // an earlier interval, which prevents crowded labels near an equation.
            if (tickValue >= min && (majorTickValues.Count == 0 || (tickValue - majorTickValues[^1]) >= step))
            {
                majorTickValues.Add(tickValue);
            }

            adjustStep += step;
            tickValue = adjustStep - local0;
        }
    }
}
