/*
 * Holds recorded reference track rows together with the gauge and cant base they were measured
 * against, and turns them into other forms. Rows are appended in order. That order drives the
 * length estimate, the spline track built from the track centers, and the ordered matching of
 * trolley synchronization points by point number. Saving and loading go through
 * RecTrackDataSerializer, and the file-name variants enforce the .gtd extension.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;

namespace Brimeto.Rw.IO.GedoRecTrackData
{
  public class RecTrackData
  {
    public const string FileExtension = ".gtd";
    public const string DefaultFileFilter = "GEDO Rec Track Data|*.gtd";

    public static readonly Version CurrentFormatVersion = new Version(1, 0);

    public RecTrackData(double referenceGauge, double cantBase)
      : this(referenceGauge, cantBase, null)
    {
    }

    public RecTrackData(double referenceGauge, double cantBase, string name)
    {
      if (referenceGauge <= 0)
      {
        throw new ArgumentOutOfRangeException(nameof(referenceGauge), "referenceGauge <= 0");
      }

      // The cant base must exceed the gauge; e.g. gauge 1435 with cant base 1500 passes, but 1435
      // with 1435 throws.
      if (cantBase <= referenceGauge)
      {
        throw new ArgumentOutOfRangeException(nameof(cantBase), "cantBase <= referenceGauge");
      }

      ReferenceGauge = referenceGauge;
      CantBase = cantBase;
      Name = name;

      Data = new List<RecTrackDataRow>();
    }

    /// <summary>
    /// Leaves ReferenceGauge, CantBase and Name at their defaults without validation; the internal
    /// setters let them be filled in afterwards.
    /// </summary>
    internal RecTrackData()
    {
      Data = new List<RecTrackDataRow>();
    }

    public double ReferenceGauge { get; internal set; }

    public double CantBase { get; internal set; }

    public string Name { get; internal set; }

    public List<RecTrackDataRow> Data { get; }

    public void Add(RecTrackDataRow row)
    {
      if (row == null)
      {
        throw new ArgumentNullException();
      }

      Data.Add(row);
    }

    /// <summary>
    /// Sums the straight 3D distances between consecutive track centers; e.g. centers at 0, 3 and 7
    /// along one axis give 7. Fewer than two rows give 0.
    /// </summary>
    public double EstimateLength()
    {
      if (Data.Count < 2)
      {
        return 0;
      }

      double length = 0;
      Point3D p1 = Data[0].TrackCenter;
      for (int i = 1; i < Data.Count; i++)
      {
        Point3D p2 = Data[i].TrackCenter;
        length += p1.Distance(p2);
        p1 = p2;
      }

      return length;
    }

    public BSplineTrack CreateTrack()
    {
      return CreateTrack(3);
    }

    /// <summary>
    /// minDistance is passed to both the local spline and the chainage line.
    /// </summary>
    public BSplineTrack CreateTrack(double minDistance)
    {
      int count = Data.Count;
      if (count < 2)
      {
        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                                                          "not enough {0} items ({1}) to create a track",
                                                          typeof(RecTrackData).Name, count));
      }

      double startChainage = Data[0].Chainage;
      const BSplineTrackSource source = BSplineTrackSource.GedoReferenceTrack;

      LocalBSplineTrack localTrack = new LocalBSplineTrack(Data.Select(s => ToTrackDataPoint(s)), minDistance, source,
        ReferenceGauge,
        CantBase,
        startChainage);

      IEnumerable<Point3D> points = Data.Select(s => ToPoint3D(s));
      // The end chainage adds the spline's horizontal length, not the 3D polyline length that
      // EstimateLength reports.
      double endChainage = startChainage + localTrack.ReferenceSpline.Length2D();

      ChainageLine chainageLine = new ChainageLine(points, minDistance, startChainage, endChainage);

      return new BSplineTrack(localTrack, chainageLine);
    }

    private static TrackDataPoint ToTrackDataPoint(RecTrackDataRow r)
    {
      return new TrackDataPoint(r.TrackCenterEasting, r.TrackCenterNorthing, r.TrackCenterElevation,
                                r.InclinationCcw,
                                r.Gauge, r.HeightReferenceRail, r.PositionReferenceRail);
    }

    private static Point3D ToPoint3D(RecTrackDataRow r)
    {
      return new Point3D(r.TrackCenterEasting, r.TrackCenterNorthing, r.TrackCenterElevation);
    }

    /// <summary>
    /// Keys are the sync items' point numbers as given, and each maps to the first row whose point
    /// number matches ignoring case. Items of other types, or items with no matching row, are
    /// skipped. If the same point number appears twice among the items, Add throws.
    /// </summary>
    public Dictionary<string, Point3D> GetCommonSynchronizationPoints(IEnumerable<ITrolleySynchronizationItem> syncItems)
    {
      if (syncItems == null)
      {
        throw new ArgumentNullException();
      }

      Dictionary<string, Point3D> dict = new Dictionary<string, Point3D>();

      foreach (ITrolleySynchronizationItem item in syncItems)
      {
        string trolleyKey = GetSyncId(item);
        if (trolleyKey == null)
        {
          continue;
        }

        RecTrackDataRow row = Data.FirstOrDefault(s => KeyMatches(s, trolleyKey));
        if (row == null)
        {
          continue;
        }

        dict.Add(trolleyKey, row.TrackCenter);
      }

      return dict;
    }

    /// <summary>
    /// Walks the rows and keys together, yielding the keys found in row order. A key with no
    /// matching later row consumes all remaining rows, so no further keys are yielded; e.g. keys A,
    /// X, B over rows A, B yield only A.
    /// </summary>
    public IEnumerable<string> GetCommonSynchronizationPointsOrdered(
      IEnumerable<ITrolleySynchronizationItem> syncItems)
    {
      // Items of other types give a null key, which matches only rows whose point number is null.
      string[] keys = syncItems.Select(s => GetSyncId(s)).ToArray();

      int keyIndex = 0;
      int dataIndex = 0;
      while (keyIndex < keys.Length && dataIndex < Data.Count)
      {
        RecTrackDataRow row = Data[dataIndex++];
        if (KeyMatches(row, keys[keyIndex]))
        {
          yield return keys[keyIndex++];
        }
      }
    }

    /// <summary>
    /// A repeated point number keeps the last row's center. Lookups in this dictionary are
    /// case-sensitive, unlike KeyMatches.
    /// </summary>
    public Dictionary<string, Point3D> GetPointNumberTrackCenterDictionary()
    {
      Dictionary<string, Point3D> dict = new Dictionary<string, Point3D>(Data.Count);
      foreach (RecTrackDataRow row in Data)
      {
        string pointNumber = row.PointNumber;
        if (!dict.ContainsKey(pointNumber))
        {
          dict.Add(pointNumber, row.TrackCenter);
        }
        else
        {
          dict[pointNumber] = row.TrackCenter;
        }
      }

      return dict;
    }

    private static string GetSyncId(ITrolleySynchronizationItem syncItem)
    {
      if (syncItem is TrolleySynchronizationPoint p)
      {
        return p.PointNumber;
      }

      if (syncItem is TrolleyChainagePointNumber c)
      {
        return c.PointNumber;
      }

      return null;
    }

    private static bool KeyMatches(RecTrackDataRow row, string trolleyKey)
    {
      return string.Equals(row.PointNumber, trolleyKey, StringComparison.InvariantCultureIgnoreCase);
    }

    public void Save(string filename)
    {
      if (filename == null)
      {
        throw new ArgumentNullException();
      }

      // This EndsWith check is case-sensitive, so a name ending in .GTD is rejected.
      if (!filename.EndsWith(FileExtension))
      {
        throw new ArgumentException("Invalid extension, expected .gtd");
      }

      // File.Create overwrites an existing file.
      using (FileStream fileStream = File.Create(filename))
      {
        Save(fileStream);
      }
    }

    public void Save(Stream stream)
    {
      RecTrackDataSerializer.Write(stream, this);
    }

    public static RecTrackData Load(string filename)
    {
      if (filename == null)
      {
        throw new ArgumentNullException();
      }

      if (!filename.EndsWith(FileExtension))
      {
        throw new ArgumentException("Invalid extension, expected .gtd");
      }

      using (FileStream fileStream = File.OpenRead(filename))
      {
        return Load(fileStream);
      }
    }

    public static RecTrackData Load(Stream stream)
    {
      RecTrackDataSerializer serializer = new RecTrackDataSerializer();
      return serializer.Parse(stream);
    }
  }
}
