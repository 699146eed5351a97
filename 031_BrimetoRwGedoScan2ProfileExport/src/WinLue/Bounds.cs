/*
 * Axis-aligned rectangle in source units that HybridImage maps onto pixels. The constructor
 * rejects inverted extents, so Width and Height are never negative; a zero span is accepted.
 */
using System;

namespace Brimeto.Rw.GedoScan2.Profile.Export.WinLue
{
  public class Bounds
  {
    private readonly double _minY;
    private readonly double _maxX;
    
    public readonly double MinX;
    public readonly double MaxY;
        
    public Bounds(double minX, double minY, double maxX, double maxY)
    {
      if (minX > maxX || minY > maxY)
      {
        throw new ArgumentException($"invalid bounds x[{minX}, {maxX}] y[{minY}, {maxY}]");
      }

      MinX = minX;
      _minY = minY;
      _maxX = maxX;
      MaxY = maxY;
    }

    public double Width => _maxX - MinX;
    public double Height => MaxY - _minY;
  }
}
