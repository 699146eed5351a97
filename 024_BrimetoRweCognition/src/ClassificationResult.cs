/*
 * Holds the per-class clouds of a finished classification together with the input point count, and
 * formats them as a one-line summary. A null dictionary is replaced by an empty one, so ToString
 * and callers can always enumerate ClassificationResults.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Brimeto.Sde;

namespace Brimeto.Rw.eCognition;

/// <summary>
/// Result of eCognition classification. Contains each classified class and how many points.
/// The sum of all points in each class will not necessary be equal to the number of points
/// in the original input (points with 'unclassified' class will not included).
/// </summary>
public class ClassificationResult
{
    public ClassificationResult(long originalCloudPointCount, IReadOnlyDictionary<ECognitionClass, Cloud> classificationResults)
    {
        OriginalCloudPointCount = originalCloudPointCount;
        ClassificationResults = classificationResults ?? new Dictionary<ECognitionClass, Cloud>();
    }

    public long OriginalCloudPointCount { get; }

    public IReadOnlyDictionary<ECognitionClass, Cloud> ClassificationResults { get; }

    /// <summary>
    /// Writes the original count, then bracketed class:count|percent entries; e.g. 1000 input
    /// points with 250 Ballast points gives "1000 [Ballast:250|25.00%]".
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new();

        sb.Append(OriginalCloudPointCount);
        sb.Append(' ');

        sb.Append('[');
        bool isFirstEntry = true;
        foreach ((ECognitionClass c, Cloud r) in ClassificationResults)
        {
            // The flag puts a comma and space only before the second and later entries, so an
            // empty dictionary prints "[]".
            if (isFirstEntry)
            {
                isFirstEntry = false;
            }
            else
            {
               sb.Append(',');
                sb.Append(' ');
            }

            sb.Append(c);
            sb.Append(':');
            long numPoints = r.PointCount;
            sb.Append(numPoints);
            sb.Append('|');
            // Invariant culture keeps the decimal separator a dot on every machine. The 100.0
            // factor forces floating-point division, so a zero original count prints infinity or
            // NaN text instead of throwing.
            sb.AppendFormat(NumberFormatInfo.InvariantInfo, "{0:F2}%", 100.0 * numPoints / OriginalCloudPointCount);
        }
        sb.Append(']');

        return sb.ToString();
    }
}
