/*
 * Extends Random with normal variates, uniform doubles in a chosen range and an in-place list
 * shuffle. All draws come from the given generator, so a Random with the same seed reproduces the
 * same results.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core
{
  public static class RandomExtensions
  {
    /// <summary>
    /// Extension for random class to generate normal (gaussian) distributed numbers.
    /// </summary>
    /// <param name="rnd">Random number generator.</param>
    /// <returns>Standard normal (gaussian) distributed number.</returns>
    public static double NextGaussian(this Random rnd)
    {
      double u1 = 1.0 - rnd.NextDouble();
      double u2 = rnd.NextDouble();

      // Box–Muller transform, sine branch: two uniform draws give one standard normal variate, and
      // the cosine partner is not produced.
      return Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2);
    }

    /// <summary>
    /// Extension for random class to generate normal (gaussian) distributed numbers.
    /// </summary>
    /// <param name="rnd">Random number generator.</param>
    /// <param name="µ">Expectation value</param>
    /// <param name="sigma">Standard deviation</param>
    /// <returns>normal (gaussian) distributed number with given expectation and standard deviation.</returns>
    public static double NextGaussian(this Random rnd, double µ, double sigma)
    {
      var randStdNormal = NextGaussian(rnd);
      // Scales and shifts the standard variate; with µ 10 and sigma 2, a draw of 1.5 becomes 13.
      return µ + sigma * randStdNormal; // random normal(mean,stdDev^2)
    }

    /// <summary>
    /// Returns a random floating-point number between <paramref name="from"/> and excluding <paramref name="to"/>.
    /// </summary>
    /// <param name="rnd">Random number generator.</param>
    /// <param name="from">The inclusive lower bound of the random number returned.</param>
    /// <param name="to">The exclusive upper bound of the random number returned.</param>
    /// <returns>Floating-point number between <paramref name="from"/> and excluding <paramref name="to"/>.</returns>
    public static double NextDouble(this Random rnd, double from, double to)
    {
      // Maps NextDouble's [0,1) onto [from, to); with from 2 and to 5, a draw of 0.5 becomes 3.5.
      return (to - from) * rnd.NextDouble() + from;
    }

    /// <summary>
    /// Performs an inplace shuffle of an list using the Fisher-Yates algorithm.
    /// </summary>
    public static void Shuffle<T>(this Random rnd, IList<T> list)
    {
      if (list == null)
      {
        throw new ArgumentNullException(nameof(list));
      }

      int n = list.Count;
      while (n > 1) 
      {
        n--;
        // k is drawn from 0 to n inclusive, so an element may stay in place. Each pass fixes
        // position n, walking down from the end to 1. Lists with fewer than two items are left
        // unchanged.
        int k = rnd.Next(n + 1);
        var value = list[k];
        list[k] = list[n];
        list[n] = value;
      }
    }
  }
}
