/*
 * Loads a dynamic clearance profile from a CSV file whose rows give chainage, x, y, z and an
 * optional inclination. Load reads every row through ParseFields. Each item then computes its
 * local chainage on the given track, and the items are sorted by it and handed to the profile
 * together with the inner profile and the file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Csv;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.IO.CsvFiles.ClearanceProfiles
{
  public class CsvDynamicClearanceReader : CsvStreamReader<CsvDynamicClearanceItem>
  {
    public static CsvDynamicClearanceProfile Load(string filename, IClearanceProfile innerProfile, BSplineTrack track)
    {
      string fileNameOfProfile = Path.GetFileName(filename);
      CsvDynamicClearanceItem[] items = LoadItems(filename, track);
      return new CsvDynamicClearanceProfile(filename, fileNameOfProfile, innerProfile, track, items);
    }

    private static CsvDynamicClearanceItem[] LoadItems(string filename, BSplineTrack track)
    {
      List<CsvDynamicClearanceItem> items = new List<CsvDynamicClearanceItem>();
      using (CsvDynamicClearanceReader reader = new CsvDynamicClearanceReader(filename))
      {
        items.AddRange(reader.ReadCsvItems());
      }

      int n = items.Count;
      // At least two rows are required, so a file with zero or one data rows is rejected before
      // any track evaluation.
      if (n < 2)
        throw new InvalidDataException($"not enough entries in CSV file, n={n}");

      foreach (CsvDynamicClearanceItem item in items)
      {
        item.LoadLocalChainage(track);
      }

      // Sorting comes after LoadLocalChainage because the order is by position on the track, not
      // by order in the file; OrderBy is stable, so items with equal local chainage keep their
      // file order.
      return items.OrderBy(o => o.LocalChainage).ToArray();
    }

    public CsvDynamicClearanceReader(Stream stream)
      : base(stream)
    {
      CommentQualifier = "#";
      GuessFieldSeparatorAndNumberFormat();
    }

    public CsvDynamicClearanceReader(string filename)
      : base(filename)
    {
      CommentQualifier = "#";
      GuessFieldSeparatorAndNumberFormat();
    }

    protected override CsvDynamicClearanceItem ParseFields(IList<string> fields)
    {
      if (fields == null)
        throw new ArgumentNullException();

      int n = fields.Count;
      if (n < 4)
        throw new InvalidDataException("Not enough columns. Expected at least 4, but got " + n);
      var provider = NumberFormatInfo;

      // Columns 0 to 3 are mandatory and are parsed with the number format guessed in the
      // constructor. If any one of them fails, the whole row is rejected, and the message lists
      // the fields joined by ';'.
      if (!double.TryParse(fields[0], System.Globalization.NumberStyles.Float, provider, out double chainage) ||
          !double.TryParse(fields[1], System.Globalization.NumberStyles.Float, provider, out double x) ||
          !double.TryParse(fields[2], System.Globalization.NumberStyles.Float, provider, out double y) ||
          !double.TryParse(fields[3], System.Globalization.NumberStyles.Float, provider, out double z))
        throw new InvalidDataException("failed to parse values '" + string.Join(";", fields.ToArray()) + "'");

      // A missing or unparsable fifth column gives an inclination of 0 instead of an error, so
      // four-column files load with zero inclination.
      if (fields.Count < 5 || !double.TryParse(fields[4], System.Globalization.NumberStyles.Float, provider, out double inclination))
        inclination = 0;

      return new CsvDynamicClearanceItem(chainage, x, y, z, inclination);
    }

  }
}
