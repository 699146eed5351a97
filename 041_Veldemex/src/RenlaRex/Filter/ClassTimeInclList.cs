/*
 * Inclination samples over time for the trolley inclination filter. Each sample keeps the index of
 * its trolley item (Ixorg, -1 for a sample filled into a gap), its time in milliseconds and its
 * inclination. FillSampleLacks fills gaps with linearly interpolated samples at the sample rate
 * (samples per second), ExecuteFilter convolves the inclinations with the given filter
 * coefficients (a causal FIR filter divided by the sum of the coefficients used, so the first
 * samples, which reach back past the start, keep their level) and ReverseDirectionAndTime turns the list round so that a second, backward pass can
 * cancel the filter's delay.
 */
using System;
using System.Collections.Generic;

namespace RenlaRex.Filter
{
   public class ClassTimerIncl
   {
      public int Ixorg;
      public long Time;
      public double Incl;

      public ClassTimerIncl(int ix, long time, double incl)
      {
         Ixorg = ix;
         Time = time;
         Incl = incl;
      }
   }

   public class ClassTimeInclList : List<ClassTimerIncl>
   {
      public ClassTimeInclList FillSampleLacks(double sampleRate)
      {
         ClassTimeInclList res = new ClassTimeInclList();
         if (Count == 0 || sampleRate <= 0)
         {
            res.AddRange(this);
            return res;
         }
         double dt = 1000.0 / sampleRate;
         res.Add(this[0]);
         for (int i = 1; i < Count; i++)
         {
            ClassTimerIncl a = this[i - 1];
            ClassTimerIncl b = this[i];
            int lacks = (int)Math.Round((b.Time - a.Time) / dt) - 1;
            for (int k = 1; k <= lacks; k++)
            {
               double f = k / (double)(lacks + 1);
               res.Add(new ClassTimerIncl(-1, a.Time + (long)Math.Round((b.Time - a.Time) * f), a.Incl + (b.Incl - a.Incl) * f));
            }
            res.Add(b);
         }
         return res;
      }

      public ClassTimeInclList ReverseDirectionAndTime()
      {
         ClassTimeInclList res = new ClassTimeInclList();
         for (int i = Count - 1; i >= 0; i--)
            res.Add(new ClassTimerIncl(this[i].Ixorg, -this[i].Time, this[i].Incl));
         return res;
      }

      public ClassTimeInclList ExecuteFilter(List<double> h)
      {
         ClassTimeInclList res = new ClassTimeInclList();
         for (int i = 0; i < Count; i++)
         {
            double sum = 0, weight = 0;
            for (int k = 0; k < h.Count && k <= i; k++)
            {
               sum += h[k] * this[i - k].Incl;
               weight += h[k];
            }
            double incl = weight != 0 ? sum / weight : this[i].Incl;
            res.Add(new ClassTimerIncl(this[i].Ixorg, this[i].Time, incl));
         }
         return res;
      }
   }
}
