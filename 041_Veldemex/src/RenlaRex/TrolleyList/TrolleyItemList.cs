/*
 * Holds a run of trolley records as a list of TrolleyItem objects and offers queries, insertion,
 * sorting and inclination filtering over it. Most methods treat the SyncFlag value as a selector:
 * records at or below zero count as measurements, while positive flags mark sync, station,
 * crossing or trigger events. ReadFromFile builds the list, and SyncTriggerTimes or
 * FilterInclination return new lists rather than changing this one. InsertNewSyncPoint and
 * InsertStationPoint place their record in Odo order and derive its Timer from its neighbours, so
 * they give sensible values only on a list already in Odo order, as SortByOdo leaves it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RenlaRex.Filter;

namespace RenlaRex.TrolleyList
{
   public class TrolleyItemList:List<TrolleyItem>
   {
      /// <summary>
      /// Returns a copy, so the caller cannot change the stored record through it; any index out of
      /// range gives null instead of an exception.
      /// </summary>
      public TrolleyItem TrolleyItem (int i)
      {
         try
         {
            return new TrolleyItem (this[i]);
         }
         catch (Exception)
         {
            return null;
         }
      }

      /// <summary>
      /// Only records with a nonzero Timer and a SyncFlag at or below zero count; if none qualify,
      /// tmin stays Int64.MaxValue and tmax stays Int64.MinValue.
      /// </summary>
      public void MinMaxTimer(out long tmin, out long tmax)
      {
         tmin = Int64.MaxValue;
         tmax = Int64.MinValue;
         foreach (TrolleyItem it in this)
         {
            if ((it.Timer != 0) && (it.SyncFlag <= 0))
            {
               if (it.Timer > tmax)
                  tmax = it.Timer;
               if (it.Timer < tmin)
                  tmin = it.Timer;
            }
         }
      }

      /// <summary>
      /// Crossing and trigger records are left out; an empty result leaves omin at Double.MaxValue
      /// and omax at Double.MinValue.
      /// </summary>
      public void MinMaxOdo(out double omin, out double omax)
      {
         omin = Double.MaxValue;
         omax = Double.MinValue;
         foreach (TrolleyItem it in this)
         {
            if (it.SyncFlag != (int) SyncFlag.CrossingSignal && it.SyncFlag != (int)SyncFlag.TriggerSignal)
            {
               if (it.Odo > omax)
                  omax = it.Odo;
               if (it.Odo < omin)
                  omin = it.Odo;
            }
         }
      }

      /// <summary>
      /// Returns the index of the first record matching both the flag and the point name, or -1.
      /// </summary>
      public int FindSyncPoint(SyncFlag flg, string pointName)
      {
         for (int i = 0; i < Count; i++)
         {
            TrolleyItem it = this[i];
            if (it.SyncFlag == (int) flg && it.SyncPoint == pointName)
               return i;
         }
         return -1;
      }

      /// <summary>
      /// Every non-blank line must contain ';', otherwise errmsg is set and an empty list is
      /// returned. A file with fewer than two records also yields an empty list, but leaves errmsg
      /// untouched.
      /// </summary>
      public static TrolleyItemList ReadFromFile(string file, ref string errmsg)
      {
         TrolleyItemList trr = new TrolleyItemList();
         StreamReader strin = null;
         try
         {
            FileStream fin = new FileStream(file, FileMode.Open, FileAccess.Read);
            strin = new StreamReader(fin);
            string line = "";
            while ((line = strin.ReadLine()) != null)
            {
               if (line.Trim().Length > 0)
               {
                  if (line.IndexOf(';') < 0)
                  {
                     errmsg = "Wrong trolley file format, (separater must be ';')";
                     strin.Close();
                     return new TrolleyItemList();
                  }
                  trr.Add(new TrolleyItem (line));
               }
            }
            strin.Close();
         }
         catch (Exception ex)
         {
            errmsg = ex.Message;
            if (strin != null)
               strin.Close();
            trr.Clear();
            return trr;
         }
         if (trr.Count < 2)
         {
            trr.Clear();
            return trr;
         }
         return trr;
      }

      /// <summary>
      /// Returns the stored record itself, not a copy, or null on an empty list.
      /// </summary>
      public TrolleyItem TrolleyItemLast()
      {
         if (Count > 0)
            return this[Count - 1];
         else
            return null;
      }

      /// <summary>
      /// Walking backwards, the first match of each run of consecutive flagged records is kept and
      /// the rest of the run is skipped. For example, flags at indices 3, 4 and 5 keep only record
      /// 5. Reverse then restores forward order.
      /// </summary>
      public TrolleyItemList ExtractSyncFlagList(SyncFlag flag, bool purged)
      {
         TrolleyItemList tlir = new TrolleyItemList();
         for (int ix = Count - 1; ix >= 0; ix--)
         {
            if (this[ix].SyncFlag == (int) flag)
            {
               tlir.Add(new TrolleyItem(this[ix]));
               ix--;
               while (ix >= 0 && this[ix].SyncFlag == (int) flag) ix--;
            }
         }
         tlir.Reverse();
         return tlir;
      }

      /// <summary>
      /// The result shares the record objects of this list.
      /// </summary>
      public TrolleyItemList ExtractSyncFlagList()
      {
         TrolleyItemList tlir = new TrolleyItemList();
         foreach (TrolleyItem it in this)
         {
            if (it.SyncFlag != (int) SyncFlag.NoFlag)
               tlir.Add(it);
         }
         return tlir;
      }

      public void Swap(int i, int j)
      {
         TrolleyItem stmp = this[i];
         this[i] = this[j];
         this[j] = stmp;
      }

      /// <summary>
      /// A shallow copy: the new list holds the same TrolleyItem references.
      /// </summary>
      public TrolleyItemList Clone()
      {
         TrolleyItemList flist = new TrolleyItemList();
         foreach (TrolleyItem ff in this)
            flist.Add(ff);
         return flist;
      }

      public class InclCompareUp : IComparer<TrolleyItem>
      {
         public int Compare(TrolleyItem it1, TrolleyItem it2)
         {
            if (it1.Incl > it2.Incl)
               return 1;
            else if (it1.Incl < it2.Incl)
               return -1;
            else return 0;
         }
      }

      public class InclCompareDown:IComparer<TrolleyItem>
      {
         public int Compare(TrolleyItem it1, TrolleyItem it2)
         {
            if (it1.Incl > it2.Incl)
               return -1;
            else if (it1.Incl < it2.Incl)
               return 1;
            else return 0;
         }
      }

      /// <summary>
      /// Returns NaN on an empty list.
      /// </summary>
      public double MaxIncl()
      {
         if (Count == 0)
            return double.NaN;
         double maxincl = this[0].Incl;
         foreach (TrolleyItem it in this)
         {
            if (it.Incl > maxincl)
               maxincl = it.Incl;
         }
         return maxincl;
      }

      public double MinIncl()
      {
         if (Count == 0)
            return double.NaN;
         double minincl = this[0].Incl;
         foreach (TrolleyItem it in this)
         {
            if (it.Incl < minincl)
               minincl = it.Incl;
         }
         return minincl;
      }

      /// <summary>
      /// The new record goes before the first record whose Odo is at least the given odo. Before
      /// the first record its Timer is 1000 less; after the last record it is 1000 more.
      /// </summary>
      public void InsertNewSyncPoint(SyncFlag flag, string name, double odo)
      {
         TrolleyItem tnew = new TrolleyItem();
         if (Count == 0)
         {
            tnew.SyncFlag = (int)flag;
            tnew.SyncPoint = name;
            tnew.Odo = odo;
            Add(tnew);
            return;
         }
         tnew.SyncFlag = (int)flag;
         tnew.SyncPoint = name;
         tnew.Odo = odo;
         for (int i = 0; i < Count; i++)
         {
            TrolleyItem it = this[i];
            if (tnew.Odo <= it.Odo)
            {
               if (i == 0)
               {
                  tnew.Timer = it.Timer - 1000;
                  tnew.Incl = it.Incl;
                  tnew.Gauge = it.Gauge;
               }
               else
               {
                  TrolleyItem it1 = this[i - 1];
                  // Linear interpolation between the neighbours. For example, Odo 10 and 20 with
                  // Timer 1000 and 2000 and a new odo of 12.5 give dx 0.25 and Timer 1250.
                  // Neighbours closer than 1e-6 in Odo take dx 1, which copies the later record's
                  // values and avoids a division by zero.
                  double dx = 0;
                  if (Math.Abs(it.Odo - it1.Odo) < 0.000001)
                     dx = 1.0;
                  else
                     dx = (tnew.Odo - it1.Odo) / (it.Odo - it1.Odo);
                  tnew.Timer = (long)(it1.Timer + (it.Timer - it1.Timer) * dx);
                  tnew.Incl = it1.Incl + (it.Incl - it1.Incl) * dx;
                  tnew.Gauge = it1.Gauge + (it.Gauge - it1.Gauge) * dx;
               }
               Insert(i, tnew);

               return;
            }
         }
         TrolleyItem tlast = this[Count - 1];
         tnew.Timer = tlast.Timer + 1000;
         tnew.Incl = tlast.Incl;
         tnew.Gauge = tlast.Gauge;
         Add(tnew);
      }

      /// <summary>
      /// Works like InsertNewSyncPoint, but inserts a copy of the given record and derives only its
      /// Timer.
      /// </summary>
      public void InsertStationPoint(TrolleyItem st)
      {
         TrolleyItem tnew = new TrolleyItem(st);
         if (Count == 0)
         {
            Add(tnew);
            return;
         }
         for (int i = 0; i < Count; i++)
         {
            TrolleyItem it = this[i];
            if (tnew.Odo <= it.Odo)
            {
               if (i == 0)
               {
                  tnew.Timer = it.Timer - 1000;
               }
               else
               {
                  TrolleyItem it1 = this[i - 1];
                  double dx = 0;
                  if (Math.Abs(it.Odo - it1.Odo) < 0.000001)
                     dx = 1.0;
                  else
                     dx = (tnew.Odo - it1.Odo) / (it.Odo - it1.Odo);
                  tnew.Timer = (long)(it1.Timer + (it.Timer - it1.Timer) * dx);
               }
               Insert(i, tnew);

               return;
            }
         }
         TrolleyItem tlast = this[Count - 1];
         tnew.Timer = tlast.Timer + 1000;
         Add(tnew);
      }

      /// <summary>
      /// Uses only records with a SyncFlag at or below zero. A consecutive pair counts only if its
      /// Timer gap is positive and below 200000. The gap divided by 1000000 is dt, so a gap of
      /// 100000 with an Odo change of 0.5 gives 5.0.
      /// </summary>
      public bool VelocityAndSigma(ref double vel, ref double sigma)
      {
         TrolleyItemList trnew = new TrolleyItemList();
         for (int i = 0; i < Count; i++)
         {
            if (this[i].SyncFlag <= 0)
               trnew.Add(new TrolleyItem(this[i]));
         }
         vel = 0;
         sigma = 0;
         double v = 0;
         List<double> lv = new List<double>();
         for (int i = 0; i < trnew.Count-1; i++)
         {
            TrolleyItem t1 = trnew[i];
            TrolleyItem t2 = trnew[i + 1];
            if (t2.Timer - t1.Timer < 200000)
            {
               double dt = (t2.Timer - t1.Timer) / 1000000.0;
               if (dt > 0.0)
               {
                  double vv = (t2.Odo - t1.Odo) / dt;
                  lv.Add(vv);
                  v += vv;
               }
            }
         }
         // When no pair qualifies, vel and sigma stay 0 and the result is false.
         if (lv.Count == 0)
            return false;
         vel = v / lv.Count;
         double a = 0;
         foreach (double d in lv)
            a = a + Math.Pow(d - vel, 2);
         // The spread is taken about the mean and divided by the count, not by the count minus
         // one.
         sigma = Math.Sqrt(1.0 * a / lv.Count);
         return true;
      }

      /// <summary>
      /// The first trigger record must sit at index 10 or lower, otherwise err is 1. No trigger, or
      /// a trigger whose Timer is 0, gives err 2. Every record is then shifted by one offset so the
      /// trigger lands exactly on timerTrigger; a trigger Timer of 5000 and a timerTrigger of 12000
      /// add 7000 to all.
      /// </summary>
      public static TrolleyItemList SyncTriggerTimes(TrolleyItemList trList, long timerTrigger, ref int err)
      {
         err = 0;
         TrolleyItemList trnew = new TrolleyItemList();
         long timer = 0;
         for (int i = 0; i < trList.Count; i++)
         {
            if (trList[i].SyncFlag == (int) SyncFlag.TriggerSignal)
            {
               timer = trList[i].Timer;
               if (i <= 10)
                  break;
               else
               {
                  err = 1;
                  return trnew;
               }
            }
         }
         if (timer == 0)
         {
            err = 2;
            return trnew;
         }
         long timeoff = timerTrigger - timer;
         for (int i = 0; i < trList.Count; i++)
         {
            TrolleyItem tr = new TrolleyItem(trList[i]);
            tr.Timer += timeoff;
            trnew.Add(tr);
         }
         return trnew;
      }

      #region Filter functions

      public TrolleyItemList FilterInclination(double sampleRate, List<double> ListH2)
      {
         // Only records with SyncFlag 0 are filtered, and each keeps its original index so the
         // result can be mapped back.
         ClassTimeInclList tkl = new ClassTimeInclList();
         for (int i = 0; i < Count; i++)
         {
            TrolleyItem tri = this[i];
            if (tri.SyncFlag == 0)
            {
               tkl.Add(new ClassTimerIncl(i, tri.Timer / 1000, tri.Incl));
            }
         }

         ClassTimeInclList ftkl = tkl.FillSampleLacks(sampleRate).ExecuteFilter(ListH2);
         // The same filter also runs on the time-reversed series, which is then reversed back;
         // each record's inclination is the mean of the forward and backward results.
         ClassTimeInclList ftkl2 = tkl.ReverseDirectionAndTime().FillSampleLacks(sampleRate).ExecuteFilter(ListH2).ReverseDirectionAndTime();
         
         // Now copy.
         TrolleyItemList tlrnew = this.Clone();
         int ix1 = 0;
         int ix2 = 0;
         for (int i = 0; i < tlrnew.Count; i++)
         {
            // Each record is replaced by a copy before it changes, because Clone shares references
            // and the source list must stay untouched.
            TrolleyItem it = tlrnew[i] = new TrolleyItem(tlrnew[i]);
            // The search resumes at the last matched position, which keeps the lookup linear while
            // the filtered entries come in rising Ixorg order. Records without a filtered entry
            // keep their Incl.
            for (int j = ix1; j < ftkl.Count; j++)
            {
               if (ftkl[j].Ixorg == i)
               {
                  it.Incl = ftkl[j].Incl;
                  ix1 = j;
                  break;
               }
            }
            for (int j = ix2; j < ftkl2.Count; j++)
            {
               if (ftkl2[j].Ixorg == i)
               {
                  it.Incl = (it.Incl + ftkl2[j].Incl) / 2;
                  ix2 = j;
                  break;
               }
            }
         }
         return tlrnew;
      }

      #endregion

      /// <summary>
      /// An exchange sort in place that uses O(n²) comparisons.
      /// </summary>
      public void SortByOdo()
      {
         for (int i = 0; i < Count - 1; i++)
         {
            for (int j = i + 1; j < Count; j++)
            {
               if (this[i].Odo > this[j].Odo)
               {
                  TrolleyItem s = this[i];
                  this[i] = this[j];
                  this[j] = s;
               }
            }
         }

      }

      public void SortByIncl(bool sortdown)
      {
         if (sortdown)
            Sort(new InclCompareDown());
         else
            Sort(new InclCompareUp());
      }
   }
}
