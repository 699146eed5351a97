/*
 * Stand-in for the SDE engine binding's filters: a filter decides, chunk by chunk, which points of
 * a source cloud go into a new Cloud (see Cloud's filter constructors). FilterByBox keeps the points
 * inside an oriented box; FilterCustom hands the points that passed the filters before it to a
 * callback, which may reject points by setting IsTrue to False.
 */
using System;
using System.Runtime.InteropServices;
using Brimeto.Sde.Ext;

namespace Brimeto.Sde
{
    public enum SdeCallbackResult
    {
        Success = 0,
        Continue = Success,
        Resume = Success,
        SdeTrue = Success,
        SDE_CALLBACK_OK = Success,
        Stop = 1,
        UserRequest = Stop,
        StopExecution = Stop,
        SdeCancelPointSet = Stop,
        SDE_CALLBACK_CANCEL = Stop,
        /// <summary>The callback is done with the chunk it was given.</summary>
        SDE_CBR_STOP_FILTER = 2,
    }

    internal static class SdeCallbackResultExtensions
    {
        public static bool IsStop(this SdeCallbackResult result) => result == SdeCallbackResult.Stop;
    }

    public enum SdePointSource
    {
        None = 0,
        Real = 1,
        FusionCloud = 2,
        SDE_PS_SRC_CLOUD_CACHE = 3,
        SDE_PS_SRC_CLOUD_FILE = 4,
    }

    public enum SdeBool : byte
    {
        False = 0,
        True = 1,
    }

    /// <summary>Progress of a long engine operation in percent.</summary>
    public delegate SdeCallbackResult ProgressionDelegate(double percentage, IntPtr userData);

    public delegate SdeCallbackResult CustomFilterDelegate(CustomFilterPoint[] points, long count);

    /// <summary>A point handed to a custom filter.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CustomFilterPoint
    {
        public double X;
        public double Y;
        public double Z;
        /// <summary>Intensity 0 to 255.</summary>
        public byte Luminance;
        public byte R;
        public byte G;
        public byte B;
        /// <summary>Whether the point passes the filter; True when handed over.</summary>
        public SdeBool IsTrue;
    }

    public abstract class Filter : IDisposable
    {
        private bool _deleted;

        /// <summary>Clears pass[i] for each point of the chunk that the filter rejects; points already rejected stay so.</summary>
        internal abstract SdeCallbackResult Apply(ArraySegment<SdePoint> chunk, bool[] pass);

        public void Dispose()
        {
            if (_deleted) return;
            _deleted = true;
            Delete();
            GC.SuppressFinalize(this);
        }

        protected virtual void Delete()
        {
        }
    }

    /// <summary>Keeps the points inside the box origin + a*axis1 + b*axis2 + c*axis3, with a, b, c from 0 to 1.</summary>
    public class FilterByBox : Filter
    {
        // rows of the inverse of the matrix whose columns are the three axes
        private readonly double[] _inverse;
        private readonly Point3D _origin;

        public FilterByBox(Point3D origin, Vector3D axis1, Vector3D axis2, Vector3D axis3)
        {
            _origin = origin;
            _inverse = Invert(axis1, axis2, axis3);
        }

        internal override SdeCallbackResult Apply(ArraySegment<SdePoint> chunk, bool[] pass)
        {
            double[] m = _inverse;
            for (int i = 0; i < chunk.Count; ++i)
            {
                if (!pass[i]) continue;
                SdePoint p = chunk[i];
                double dx = p.X - _origin.X, dy = p.Y - _origin.Y, dz = p.Z - _origin.Z;
                double a = m[0] * dx + m[1] * dy + m[2] * dz;
                double b = m[3] * dx + m[4] * dy + m[5] * dz;
                double c = m[6] * dx + m[7] * dy + m[8] * dz;
                pass[i] = a >= 0 && a <= 1 && b >= 0 && b <= 1 && c >= 0 && c <= 1;
            }
            return SdeCallbackResult.Success;
        }

        private static double[] Invert(Vector3D u, Vector3D v, Vector3D w)
        {
            // columns u, v, w; the inverse is the adjugate divided by the determinant
            double det = u.X * (v.Y * w.Z - v.Z * w.Y) - v.X * (u.Y * w.Z - u.Z * w.Y) + w.X * (u.Y * v.Z - u.Z * v.Y);
            if (det == 0 || double.IsNaN(det))
            {
                throw new SdeException(SdeResult.APIFunctionFailed, "the box has no volume");
            }
            return
            [
                (v.Y * w.Z - v.Z * w.Y) / det, (v.Z * w.X - v.X * w.Z) / det, (v.X * w.Y - v.Y * w.X) / det,
                (w.Y * u.Z - w.Z * u.Y) / det, (w.Z * u.X - w.X * u.Z) / det, (w.X * u.Y - w.Y * u.X) / det,
                (u.Y * v.Z - u.Z * v.Y) / det, (u.Z * v.X - u.X * v.Z) / det, (u.X * v.Y - u.Y * v.X) / det,
            ];
        }
    }

    /// <summary>Hands each chunk of points to a callback.</summary>
    public class FilterCustom : Filter
    {
        private readonly CustomFilterDelegate _callback;

        public FilterCustom(CustomFilterDelegate callback)
        {
            _callback = callback ?? throw new ArgumentNullException(nameof(callback));
        }

        internal override SdeCallbackResult Apply(ArraySegment<SdePoint> chunk, bool[] pass)
        {
            int n = 0;
            for (int i = 0; i < chunk.Count; ++i)
            {
                if (pass[i]) ++n;
            }
            var points = new CustomFilterPoint[n];
            var index = new int[n];
            for (int i = 0, k = 0; i < chunk.Count; ++i)
            {
                if (!pass[i]) continue;
                SdePoint p = chunk[i];
                points[k] = new CustomFilterPoint
                {
                    X = p.X, Y = p.Y, Z = p.Z, Luminance = p.Luminance, R = p.R, G = p.G, B = p.B, IsTrue = SdeBool.True,
                };
                index[k++] = i;
            }
            SdeCallbackResult result = _callback(points, n);
            for (int k = 0; k < n; ++k)
            {
                pass[index[k]] = points[k].IsTrue != SdeBool.False;
            }
            return result;
        }
    }
}
