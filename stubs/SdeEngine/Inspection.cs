/*
 * Stand-in for the SDE engine binding's inspection: a cloud whose points carry a distance that a
 * callback computes, to be coloured through a colour map.
 */
using System;
using Brimeto.Sde.Ext;

namespace Brimeto.Sde
{
    /// <summary>A point handed to an inspection callback, which sets its InspectionDistance.</summary>
    public struct InspectedPoint
    {
        public double X;
        public double Y;
        public double Z;
        public double InspectionDistance;
    }

    public delegate SdeCallbackResult InspectionDelegate(InspectedPoint[] points, long count);

    /// <summary>Colours from range[0] to range[1], and the colours below and above.</summary>
    public sealed class ColorMap : IDisposable
    {
        public ColorMap(double[] range, Color[] colors, Color colorBelow, Color colorAbove)
        {
            Range = range;
            Colors = colors;
            ColorBelow = colorBelow;
            ColorAbove = colorAbove;
        }

        internal double[] Range { get; }
        internal Color[] Colors { get; }
        internal Color ColorBelow { get; }
        internal Color ColorAbove { get; }

        /// <summary>The engine's colour map is released by its owner; this one holds managed data only.</summary>
        public void Dispose()
        {
        }
    }

    public sealed class Inspection : SdeObject
    {
        public Inspection(Cloud cloud, ColorMap colorMap, InspectionDelegate callback)
            : base(new SdeEntry(SdeType.InspectionProject, Inspect(cloud, callback)))
        {
            ColorMap = colorMap;
        }

        internal ColorMap ColorMap { get; }

        protected override void Dispose(bool disposing)
        {
            Entry.Unregister();
        }

        private static SdePoint[] Inspect(Cloud cloud, InspectionDelegate callback)
        {
            ArgumentNullException.ThrowIfNull(cloud);
            SdePoint[] points = (SdePoint[])cloud.Entry.Points.Clone();
            for (int start = 0; start < points.Length; start += Cloud.ChunkSize)
            {
                int count = Math.Min(Cloud.ChunkSize, points.Length - start);
                var chunk = new InspectedPoint[count];
                for (int i = 0; i < count; ++i)
                {
                    SdePoint p = points[start + i];
                    chunk[i] = new InspectedPoint { X = p.X, Y = p.Y, Z = p.Z };
                }
                SdeCallbackResult result = callback?.Invoke(chunk, count) ?? SdeCallbackResult.Success;
                for (int i = 0; i < count; ++i)
                {
                    points[start + i].InspectionDistance = chunk[i].InspectionDistance;
                }
                if (result.IsStop()) break;
            }
            return points;
        }
    }
}
