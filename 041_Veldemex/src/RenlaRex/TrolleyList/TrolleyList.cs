/*
 * Keeps trolley records as semicolon-separated text lines and parses a TrolleyItem from a line
 * each time one is read. The new Add and Insert overloads take a TrolleyItem and store its ToCSV
 * text, so changes must be written back as text; calls made through a List<string> reference reach
 * the base methods instead. The queries, sync-point insertion, velocity statistics, trigger
 * synchronisation and inclination filtering follow TrolleyItemList, but here they re-parse lines
 * on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using RenlaRex.Filter;

namespace RenlaRex.TrolleyList
{
   public class TrolleyList : List<string>
   {
      /// <summary>
      /// An empty list gives a default record. With records present, the line at index i is parsed,
      /// so an index out of range throws.
      /// </summary>
      public TrolleyItem TrolleyItem (int i)
      {
         if (Count > 0)
            return new TrolleyItem (this[i]);
         return new TrolleyItem ();
      }

      public new void Add (TrolleyItem it)
      {
         base.Add (it.ToCSV ());
      }

      public new void Insert (int ix, TrolleyItem it)
      {
         base.Insert (ix, it.ToCSV ());
      }

      public void MinMaxTimer (out long tmin, out long tmax)
      {
         tmin = Int64.MaxValue;
         tmax = Int64.MinValue;
         foreach (string s in this)
         {
            TrolleyItem it = new TrolleyItem(s);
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
      /// Only records with a SyncFlag at or below 1 count; an empty result leaves omin at
      /// Double.MaxValue and omax at Double.MinValue.
      /// </summary>
      public void MinMaxOdo (out double omin, out double omax)
      {
         omin = Double.MaxValue;
         omax = Double.MinValue;
         foreach (string s in this)
         {
            TrolleyItem it = new TrolleyItem(s);
            if (it.SyncFlag <= 1)
            {
               if (it.Odo > omax)
                  omax = it.Odo;
               if (it.Odo < omin)
                  omin = it.Odo;
            }
         }
      }

      /// <summary>
      /// Looks only at sync-position records and returns the first index whose point name matches,
      /// or -1.
      /// </summary>
      public int FoundSyncPoint (string spt)
      {
         for (int i = 0; i < Count; i++)
         {
            TrolleyItem it = new TrolleyItem (this[i]);
            if (it.SyncFlag == (int)SyncFlag.SyncPosition && it.SyncPoint == spt)
               return i;
         }
         return -1;
      }

      /// <summary>
      /// Blank lines are skipped. Fewer than two lines give an empty list without an errmsg. Only
      /// the first line is checked for ';'.
      /// </summary>
      public static TrolleyList ReadFromFile (string file, ref string errmsg)
      {
         TrolleyList trr = new TrolleyList ();
         StreamReader strin = null;
         try
         {
            FileStream fin = new FileStream (file, FileMode.Open, FileAccess.Read);
            strin = new StreamReader (fin);
            string line = "";
            while ((line = strin.ReadLine ()) != null)
            {
               if (line.Trim ().Length > 0)
                  trr.Add (line);
            }
            strin.Close ();
         }
         catch (Exception ex)
         {
            errmsg = ex.Message;
            if (strin != null)
               strin.Close ();
            trr.Clear ();
            return trr;
         }
         if (trr.Count < 2)
         {
            trr.Clear ();
            return trr;
         }
         if (trr[0].IndexOf(';') < 0)
         {
            errmsg = "Wrong trolley file format, (separater must be ';')";
            return new TrolleyList();
         }
         return trr;
      }

      /// <summary>
      /// Returns a record parsed from the last line, or a default record when the list is empty.
      /// </summary>
      public TrolleyItem TrolleyItemLast ()
      {
         if (Count > 0)
            return TrolleyItem (Count - 1);
         return new TrolleyItem ();
      }

      /// <summary>
      /// The matching lines are copied as they are, with no re-serialisation.
      /// </summary>
      TrolleyList ExtractFlagList (SyncFlag flag)
      {
         TrolleyList tlir = new TrolleyList ();
         foreach (string st in this)
         {
            if (new TrolleyItem (st).SyncFlag == (int) flag)
               tlir.Add (st);
         }
         return tlir;
      }

      public TrolleyList ExtractSyncList ()
      {
         return ExtractFlagList (SyncFlag.SyncPosition);
      }

      /// <summary>
      /// When purged, each run of consecutive station records keeps only its last one, because
      /// later records in the run overwrite the entry added for the first.
      /// </summary>
      public TrolleyList ExtractStationList (bool purged)
      {
         if (!purged)
            return ExtractFlagList (SyncFlag.StationsWert);
         TrolleyList tlnew = new TrolleyList ();
         bool bFirst = false;
         foreach (string st in this)
         {
            TrolleyItem it = new TrolleyItem (st);
            if (it.SyncFlag == (int)SyncFlag.StationsWert)
            {
               if (bFirst)
                  tlnew[tlnew.Count - 1] = it.ToCSV ();
               else
               {
                  tlnew.Add (it.ToCSV ());
                  bFirst = true;
               }
            }
            else
               bFirst = false;
         }
         return tlnew;
      }

      public void Swap (int i, int j)
      {
         string stmp = this[i];
         this[i] = this[j];
         this[j] = stmp;
      }

      public TrolleyList Clone ()
      {
         TrolleyList flist = new TrolleyList ();
         foreach (string ff in this)
            flist.Add (ff);
         return flist;
      }

      /// <summary>
      /// Unlike TrolleyItemList, an empty list returns 0 rather than NaN.
      /// </summary>
      public double MaxIncl ()
      {
         if (Count == 0)
            return 0;
         double maxincl = TrolleyItem (0).Incl;
         foreach (string s in this)
         {
            TrolleyItem it = new TrolleyItem (s);
            if (it.Incl > maxincl)
               maxincl = it.Incl;
         }
         return maxincl;
      }

      public double MinIncl ()
      {
         if (Count == 0)
            return 0;
         double minincl = TrolleyItem (0).Incl;
         foreach (string s in this)
         {
            TrolleyItem it = new TrolleyItem (s);
            if (it.Incl < minincl)
               minincl = it.Incl;
         }
         return minincl;
      }

      /// <summary>
      /// Always inserts a sync-position record, placed and interpolated as in
      /// TrolleyItemList.InsertNewSyncPoint; neighbours closer than 1e-6 in Odo take dx 1.
      /// </summary>
      public void InsertNewSyncPoint (string name, double odo)
      {
         TrolleyItem tnew = new TrolleyItem ();
         if (Count == 0)
         {
            tnew.SyncFlag = (int)SyncFlag.SyncPosition;
            tnew.SyncPoint = name;
            tnew.Odo = odo;
            Add (tnew);
            return;
         }
         tnew.SyncFlag = (int)SyncFlag.SyncPosition;
         tnew.SyncPoint = name;
         tnew.Odo = odo;
         for (int i = 0; i < Count; i++)
         {
            TrolleyItem it = new TrolleyItem (this[i]);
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
                  TrolleyItem it1 = new TrolleyItem (this[i - 1]);
                  double dx = 0;
                  if (Math.Abs (it.Odo - it1.Odo) < 0.000001)
                     dx = 1.0;
                  else
                     dx = (tnew.Odo - it1.Odo) / (it.Odo - it1.Odo);
                  tnew.Timer = (long) (it1.Timer + (it.Timer - it1.Timer) * dx);
                  tnew.Incl = it1.Incl + (it.Incl - it1.Incl) * dx;
                  tnew.Gauge = it1.Gauge + (it.Gauge - it1.Gauge) * dx;
               }
               Insert (i, tnew);

               return;
            }
         }
         TrolleyItem tlast = new TrolleyItem (this[Count - 1]);
         tnew.Timer = tlast.Timer + 1000;
         tnew.Incl = tlast.Incl;
         tnew.Gauge = tlast.Gauge;
         Add (tnew);
      }

      // Get the velocity average and the sigma (single trip only - without offsynctrolleypoits)
      public bool VelocityAndSigma (ref double vel, ref double sigma)
      {
         // Lines are copied as they are; the pairs are re-parsed below.
         TrolleyList trnew = new TrolleyList ();
         for (int i = 0; i < Count; i++)
         {
            if (TrolleyItem (i).SyncFlag <= 0)
               trnew.Add (this[i]);
         }
         vel = 0;
         sigma = 0;
         double v = 0;
         List<double> lv = new List<double> ();
         for (int i = 0; i < trnew.Count - 1; i++)
         {
            TrolleyItem t1 = trnew.TrolleyItem (i);
            TrolleyItem t2 = trnew.TrolleyItem (i + 1);
            if (t2.Timer - t1.Timer < 200000)
            {
               double dt = (t2.Timer - t1.Timer) / 1000000.0;
               if (dt > 0.0)
               {
                  double vv = (t2.Odo - t1.Odo) / dt;
                  lv.Add (vv);
                  v += vv;
               }
            }
         }
         if (lv.Count == 0)
            return false;
         vel = v / lv.Count;
		   double a = 0;
		   foreach (double d in lv)
			   a = a + Math.Pow(d - vel, 2);
		   sigma = Math.Sqrt (1.0 * a / lv.Count);
         return true;
      }

      /// <summary>
      /// Same rules as TrolleyItemList.SyncTriggerTimes: the first trigger must sit at index 10 or
      /// lower (err 1), and a missing or zero trigger Timer gives err 2. The trigger line is parsed
      /// twice, once for its flag and once for its Timer.
      /// </summary>
      public static TrolleyList SyncTriggerTimes (TrolleyList trList, long timerTrigger, ref int err)
      {
         err = 0;
         TrolleyList trnew = new TrolleyList ();
         long timer = 0;
         for (int i = 0; i < trList.Count; i++)
         {
            if (trList.TrolleyItem(i).SyncFlag == (int)SyncFlag.TriggerSignal)
            {
               timer = trList.TrolleyItem(i).Timer;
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
            TrolleyItem tr = trList.TrolleyItem(i);
            tr.Timer += timeoff;
            trnew.Add (tr.ToCSV());
         }
         return trnew;
      }

      #region Filter functions

      public TrolleyList FilterInclination(double sampleRate, List<double> ListH2)
      {
         // Only SyncFlag 0 records enter the filter, tagged with their line index.
         ClassTimeInclList tkl = new ClassTimeInclList();
         for (int i = 0; i < Count; i++)
         {
            TrolleyItem tri = new TrolleyItem(this[i]);
            if (tri.SyncFlag == 0)
            {
               tkl.Add(new ClassTimerIncl(i, tri.Timer / 1000, tri.Incl));
            }
         }

         ClassTimeInclList ftkl = tkl.FillSampleLacks(sampleRate).ExecuteFilter(ListH2);
         ClassTimeInclList ftkl2 = tkl.ReverseDirectionAndTime().FillSampleLacks(sampleRate).ExecuteFilter(ListH2).ReverseDirectionAndTime();
         
         // Now copy.
         TrolleyList tlrnew = this.Clone();
         int ix1 = 0;
         int ix2 = 0;
         for (int i = 0; i < tlrnew.Count; i++)
         {
            // Each line is parsed, updated from the forward and backward passes, and written back
            // as text, so lines without a filtered entry are re-serialised unchanged.
            TrolleyItem it = new TrolleyItem(tlrnew[i]);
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
            tlrnew[i] = it.ToCSV();
         }
         return tlrnew;
      }

      #endregion

      /// <summary>
      /// Parses all lines, exchange-sorts the records by Odo, then clears the list and re-adds each
      /// record through Add, which stores its ToCSV text.
      /// </summary>
      public void SortByOdo()
      {
         List<TrolleyItem> lt = new List<TrolleyItem>();
         foreach(string s in this)
         {
            lt.Add(new TrolleyItem(s));
         }
         for(int i=0;i<lt.Count-1;i++)
         {
            for (int j=i+1;j<lt.Count;j++)
            {
               if (lt[i].Odo>lt[j].Odo)
               {
                  TrolleyItem s = lt[i];
                  lt[i] = lt[j];
                  lt[j] = s;
               }
            }
         }
         Clear();
         foreach (TrolleyItem s in lt)
            Add(s);
      }
   }
}
