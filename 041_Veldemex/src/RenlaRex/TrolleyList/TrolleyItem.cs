/*
 * One row of a trolley measurement file: sync flag, sync point name, timer in microseconds,
 * odometer, inclination and gauge, separated by ';' in this order (the six columns of the trolley
 * data files). Numbers are written and read in the invariant culture.
 */
using System;
using System.Globalization;

namespace RenlaRex.TrolleyList
{
   public class TrolleyItem
   {
      private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

      public int SyncFlag;
      public string SyncPoint = "";
      public long Timer;
      public double Odo;
      public double Incl;
      public double Gauge;

      public TrolleyItem ()
      {
      }

      public TrolleyItem (TrolleyItem it)
      {
         SyncFlag = it.SyncFlag;
         SyncPoint = it.SyncPoint;
         Timer = it.Timer;
         Odo = it.Odo;
         Incl = it.Incl;
         Gauge = it.Gauge;
      }

      /// <summary>
      /// Reads a ';' separated line; a column that is missing or not a number stays zero.
      /// </summary>
      public TrolleyItem (string csvLine)
      {
         string[] col = csvLine.Split (';');
         if (col.Length > 0)
            int.TryParse (col[0].Trim (), NumberStyles.Integer, Culture, out SyncFlag);
         if (col.Length > 1)
            SyncPoint = col[1].Trim ();
         if (col.Length > 2)
            long.TryParse (col[2].Trim (), NumberStyles.Integer, Culture, out Timer);
         if (col.Length > 3)
            double.TryParse (col[3].Trim (), NumberStyles.Float, Culture, out Odo);
         if (col.Length > 4)
            double.TryParse (col[4].Trim (), NumberStyles.Float, Culture, out Incl);
         if (col.Length > 5)
            double.TryParse (col[5].Trim (), NumberStyles.Float, Culture, out Gauge);
      }

      public string ToCSV ()
      {
         return SyncFlag.ToString (Culture) + ";" + SyncPoint + ";" + Timer.ToString (Culture) + ";"
            + Odo.ToString ("F5", Culture) + ";" + Incl.ToString ("F5", Culture) + ";" + Gauge.ToString ("F5", Culture);
      }
   }
}
