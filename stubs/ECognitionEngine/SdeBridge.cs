/*
 * Part of the eCognition engine stand-in: connects its native library to the SDE stand-in, whose
 * clouds live in managed memory, as the real engine links the SDE library. Connect registers two
 * callbacks: one reads the coordinates of a cloud, one makes a new cloud of the chosen points of
 * one or more clouds and hands back its handle.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Brimeto.Sde;

namespace Brimeto.eCognition.Engine.StandIn
{
    public static class SdeBridge
    {
        private delegate long ReadPoints(IntPtr cloud, IntPtr xyz, long capacity);

        private delegate long MakeCloud(IntPtr clouds, int count, IntPtr keep, IntPtr result);

        private static readonly ReadPoints ReadPointsCallback = OnReadPoints;
        private static readonly MakeCloud MakeCloudCallback = OnMakeCloud;

        [DllImport("Engine.dll")]
        private static extern void ecogstandin_SetSdeBridge(ReadPoints readPoints, MakeCloud makeCloud);

        public static void Connect() => ecogstandin_SetSdeBridge(ReadPointsCallback, MakeCloudCallback);

        private static Cloud CloudOf(IntPtr handle)
        {
            byte[] bytes = new byte[16];
            Marshal.Copy(handle, bytes, 0, 16);
            object sdeObject = typeof(SdeObject).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SdeOpaquePtr) }, null)
                .Invoke(new object[] { new SdeOpaquePtr { _ = bytes } });
            return (Cloud)typeof(Cloud).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SdeObject) }, null)
                .Invoke(new[] { sdeObject });
        }

        /// <summary>Runs the callback over each point of the cloud in order; it says which to keep.</summary>
        private static Cloud Select(Cloud cloud, Func<CustomFilterPoint, bool> keep)
        {
            using var filter = new FilterCustom((points, count) =>
            {
                for (long i = 0; i < count; ++i)
                {
                    points[i].IsTrue = keep(points[i]) ? SdeBool.True : SdeBool.False;
                }
                return SdeCallbackResult.Continue;
            });
            return new Cloud(cloud, filter);
        }

        private static long OnReadPoints(IntPtr handle, IntPtr xyz, long capacity)
        {
            try
            {
                using Cloud cloud = CloudOf(handle);
                long n = 0;
                using Cloud none = Select(cloud, p =>
                {
                    if (n < capacity && xyz != IntPtr.Zero)
                    {
                        Marshal.Copy(new[] { p.X, p.Y, p.Z }, 0, xyz + (int)(n * 3 * sizeof(double)), 3);
                    }
                    ++n;
                    return false;
                });
                return xyz == IntPtr.Zero ? n : Math.Min(n, capacity);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        private static long OnMakeCloud(IntPtr clouds, int count, IntPtr keep, IntPtr result)
        {
            try
            {
                var parts = new List<IMergeablePointSet>();
                long offset = 0;
                for (int i = 0; i < count; ++i)
                {
                    using Cloud cloud = CloudOf(clouds + 16 * i);
                    parts.Add(Select(cloud, p => Marshal.ReadByte(keep, (int)offset++) != 0));
                }
                Cloud merged = parts.Count == 1 ? (Cloud)parts[0] : new Cloud(parts);
                if (!ReferenceEquals(merged, parts[0]))
                {
                    parts.ForEach(p => ((Cloud)p).Dispose());
                }
                Marshal.Copy(merged.Handle._, 0, result, 16);
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }
    }
}
