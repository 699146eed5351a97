/*
 * Thins out a stream of 2D points by keeping at most one point per raster cell. Each coordinate is
 * divided by Resolution, truncated to an integer and shifted by a minimum so that valid cells
 * start at 0. The cell pair is packed into one index into a bit array, and Accept returns true
 * only for the first point that lands in a cell. Points whose cell falls outside the raster are
 * always accepted and only counted. The bits persist across calls until Reset clears them.
 */
using System.Collections;

namespace Brimeto.Rw.Core.Filter
{
  /// <summary>
  /// Filters point coordinates in order to remove measurement points that are too close
  /// to each other.
  /// </summary>
  /// <remarks>
  /// There is roughly one measurement point for every mm<sup>2</sup>. But we only want to store
  /// one point per cm<sup>2</sup>. The filter is based on a hashing algorithm. Two points will be
  /// located in the same cell, if their distance is smaller than the filter resolution.
  /// The filter hold one hash value per cell.
  /// </remarks>
  public class ScanSectionPointFilter
  {
    internal const double DefaultResolution = 0.001;
    internal const int DefaultMinX = -(short.MaxValue + 1);     // -32768
    internal const int DefaultMinY = -5000;

    /// <summary>
    /// Holds one bit per possible packed index; a set bit means that cell already holds an accepted
    /// point.
    /// </summary>
    private readonly BitArray _hashStore             = new BitArray(int.MaxValue);
    /// <summary>
    /// Valid raster x runs from 0 to 65534 and raster y from 0 to 32767, which keeps the packed
    /// index at most 2147483646 and so inside _hashStore.
    /// </summary>
    private readonly int      _xRange = ushort.MaxValue;            // 65535
    private readonly int _yRange = short.MaxValue + 1;          // 32768
    private readonly int      _xMin;
    private readonly int      _yMin;

    /// <summary>
    ///   Initializes a new instance of the <see cref="ScanSectionPointFilter" /> class.
    /// </summary>
    public ScanSectionPointFilter()
    : this(DefaultResolution, DefaultMinX, DefaultMinY)
    {
    }


    internal ScanSectionPointFilter(double resolution, int xMin, int yMin)
    {
      Resolution    = resolution;
      _xMin         = xMin;
      _yMin         = yMin;
    }   

    /// <summary>
    ///   Gets the filter resolution.
    /// </summary>
    /// <value>
    ///   Returns the resolution. This corresponds to the smallest possible distance between two points.
    /// </value>
    public double Resolution { get; }

    /// <summary>
    ///   Gets the count of hashed points which are saved.
    /// </summary>
    public int CountHashes { get; private set; }

    /// <summary>
    ///   Gets the count of out of range points.
    /// </summary>
    public int CountOutOfRange { get; private set; }

    /// <summary>
    ///   Accepts the given x/y coordinate, if the associated hash value has not been set yet.
    /// </summary>
    /// <param name="x">
    ///   The x coordinate to check.
    /// </param>
    /// <param name="y">
    ///   The y coordinate to check.
    /// </param>
    /// <returns>
    ///   True, if the point is accepted, false if it is rejected.
    /// </returns>
    public bool Accept(double x, double y)
    {
      // With the defaults, x = 0.0123 and y = 0.0045 give raster 12 + 32768 = 32780 and 4 + 5000 =
      // 5004.
      int xRaster = RasterX(x);
      int yRaster = RasterY(y);

      // Out-of-range points cannot be hashed, so they are let through instead of being rejected.
      if (OutOfRange(xRaster, yRaster))
      {
        CountOutOfRange++;

        return true;
      }

      int hashIndex = ComputeHashIndex(xRaster, yRaster);

      if (_hashStore.Get(hashIndex))
      {
        return false;
      }

      _hashStore.Set(hashIndex, true);
      CountHashes++;

      return true;
    }

    /// <summary>
    ///   Resets the hash value store (all hashes are deleted).
    /// </summary>
    public void Reset()
    {
      // Clears every bit of the array, so its cost grows with the array size, not with the number
      // of stored points.
      _hashStore.SetAll(false);
      CountHashes      = 0;
      CountOutOfRange  = 0;
    }

    /// <summary>
    ///   Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    ///   A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      return $"Raster filter (resolution {Resolution}m, {CountHashes} hashes, {CountOutOfRange} out of range)";
    }

    internal int RasterX(double x)
    {
      return (int) (x / Resolution) - _xMin;
    }

    internal int RasterY(double y)
    {
      return (int) (y / Resolution) - _yMin;
    }

    internal bool OutOfRange(int xRaster, int yRaster)
    {
      return (xRaster < 0)         || (xRaster >= _xRange) ||
             (yRaster < 0)         || (yRaster >= _yRange);
    }

    internal static int ComputeHashIndex(int xRaster, int yRaster)
    {
      // Raster y fills the high bits and raster x the low 16 bits. Since x stays below 65536 it
      // never spills into y, so distinct cells always give distinct indices. The earlier cell
      // (32780, 5004) gives 5004 * 65536 + 32780.
      return (yRaster << 16) | xRaster;
    }
  }
}
