/*
 * Computes statistics over sequences of doubles: an overlapping Allan variance built on a running
 * total, the angle random walk derived from it, and sample and population variance using a
 * single-pass Welford update. Each statistic enumerates its input once, and each deviation is the
 * square root of the matching variance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Rw.Core
{
  public static partial class EnumerableExtensions
  {
    /// <summary>
    /// Allan variance.
    /// https://en.wikipedia.org/wiki/Allan_variance
    /// </summary>
    public static double AllanVariance(this IEnumerable<double> sequence, double sampleFrequency, double tau)
    {
      if (tau <= 0)
      {
        throw new ArgumentException("'tau' must be greater than 0.");
      }

      if (sampleFrequency <= 0)
      {
        throw new ArgumentException("'sampleFrequency' must be greater than 0.");
      }

      // n is the cluster length in samples. With sampleFrequency 100 and tau 0.5, n is 50; tau
      // 0.004 rounds to 0 and is rejected.
      int n = (int)Math.Round(sampleFrequency * tau);
      if (n < 1)
      {
        throw new ArgumentException("'sampleFrequency' * 'tau' less than 1.");
      }

      var seq = sequence.CumulativeSum().ToArray();
      if (2 * n >= seq.Count())
      {
        throw new ArgumentException("Too few elements.");
      }

      double tauReciprocal = 1 / sampleFrequency;

      // Scaling the running total by the sample period 1/sampleFrequency turns it into an integral
      // of the input, so each cluster sum is a difference of two entries.
      var csum = seq.Select(s => s * tauReciprocal).ToArray();

      double sum = 0;
      for (int i = 0; i < seq.Count() - 2 * n; ++i)
      {
        // This is the second difference of the integral over two adjacent clusters of n samples
        // starting at i. The loop slides i one sample at a time, so the clusters overlap.
        double value = csum[2 * n + i] - 2 * csum[n + i] + csum[i];
        sum += Math.Pow(value, 2);
      }

      // Divides by 2·τ², with τ = n/sampleFrequency taken from the rounded n, times the number of
      // terms summed.
      double denominator = 2 * Math.Pow(n / sampleFrequency, 2) * (seq.Count() - 2 * n);

      return sum / denominator;
    }

    /// <summary>
    /// Allan deviation.
    /// </summary>
    public static double AllanDeviation(this IEnumerable<double> sequence, double sampleFrequency, double tau)
    {
      return Math.Sqrt(AllanVariance(sequence, sampleFrequency, tau));
    }

    /// <summary>
    /// Angle random walk (ARW).
    /// </summary>
    /// <param name="sampleFrequency">Frequency in Hz</param>
    /// <returns>The ARW in °/√h</returns>
    public static double AngleRandomWalk(this IEnumerable<double> sequence, int sampleFrequency)
    {
      // Evaluates at tau = 1 s. The factor 60 is √3600, which rescales a per-√s value to per-√h.
      return AllanDeviation(sequence, sampleFrequency, 1) * 60.0;
    }

    ///<summary>
    /// Running total of elements
    ///</summary>
    ///<returns>Sum of all elements up to and including current element</returns>
    public static IEnumerable<double> CumulativeSum(this IEnumerable<double> sequence)
    {
      double sum = 0;
      foreach (double item in sequence)
      {
        sum += item;
        yield return sum;
      }
    }

    /// <summary>
    /// Sample Variance (Unbiased estimator).
    /// Using Welford's method to avoid loss of precision.
    /// https://en.wikipedia.org/wiki/Variance#Computational_formula
    /// https://en.wikipedia.org/wiki/Algorithms_for_calculating_variance#Welford.27s_online_algorithm
    /// </summary>
    public static double SampleVariance(this IEnumerable<double> sequence)
    {
      double M = 0.0;
      double S = 0.0;
      int k = 0;
      foreach (double item in sequence)
      {
        ++k;
        double tmpM = M;
        // Welford update: M is the running mean and S is the running sum of squared deviations.
        // For 2, 4, 6, M goes 2, 3, 4 and S goes 0, 2, 8, so the result is 8/2 = 4.
        M = M + (item - tmpM) / k;
        S = S + (item - tmpM) * (item - M);
      }

      // The count is checked after the loop so that the sequence is enumerated only once.
      if (k < 2)
      {
        throw new ArgumentException("sequence needs at least two elements.", nameof(sequence));
      }

      return S / (k - 1);
    }

    /// <summary>
    /// Sample standard deviation (Unbiased estimator).
    /// </summary>
    public static double SampleStandardDeviation(this IEnumerable<double> sequence)
    {
      return Math.Sqrt(SampleVariance(sequence));
    }

    /// <summary>
    /// Variance  (Biased estimator).
    /// Using Welford's method to avoid loss of precision.
    /// </summary>
    public static double Variance(this IEnumerable<double> sequence)
    {
      double M = 0.0;
      double S = 0.0;
      int k = 0;
      foreach (double item in sequence)
      {
        ++k;
        double tmpM = M;
        M = M + (item - tmpM) / k;
        S = S + (item - tmpM) * (item - M);
      }

      if (k < 1)
      {
        throw new ArgumentException("sequence needs at least one element.", nameof(sequence));
      }

      // Uses the same update as SampleVariance but divides by k; for 2, 4, 6 this gives 8/3.
      return S / k;
    }

    /// <summary>
    /// Standard deviation (Biased estimator).
    /// </summary>
    public static double StandardDeviation(this IEnumerable<double> sequence)
    {
      return Math.Sqrt(Variance(sequence));
    }
  }
}
