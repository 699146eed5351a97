/*
 * Stand-in for the SDE engine's cloud access by other native engines that link it (the eCognition
 * engine stand-in): the native stand-in SDE_API_x64 calls these functions to read the coordinates
 * of a cloud and to make a new cloud of the chosen points of one or more clouds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Brimeto.Sde
{
    internal static unsafe class EngineClouds
    {
        private const string SDEApiDll = "SDE_API_x64.dll";

        [DllImport(SDEApiDll, EntryPoint = "sdestandin_SetCloudCallbacks", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetCloudCallbacks(
            delegate* unmanaged[Cdecl]<byte*, double*, long, long> readPoints,
            delegate* unmanaged[Cdecl]<byte*, int, byte*, byte*, long> makeCloud);

        public static void Register()
        {
            try
            {
                SetCloudCallbacks(&ReadPoints, &MakeCloud);
            }
            catch (DllNotFoundException)
            {
                // without the native library no engine can read the clouds
            }
        }

        /// <summary>Copies up to capacity points into xyz (none when it is null); the number of points, -1 for a bad handle.</summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static long ReadPoints(byte* cloud, double* xyz, long capacity)
        {
            try
            {
                SdePoint[] points = Find(cloud).WorldPoints();
                if (xyz == null) return points.LongLength;
                long n = Math.Min(points.LongLength, capacity);
                for (long i = 0; i < n; ++i)
                {
                    xyz[3 * i] = points[i].X;
                    xyz[3 * i + 1] = points[i].Y;
                    xyz[3 * i + 2] = points[i].Z;
                }
                return n;
            }
            catch (SdeException)
            {
                return -1;
            }
        }

        /// <summary>A new cloud of the points whose keep byte, counted over all clouds in order, is nonzero.</summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static long MakeCloud(byte* clouds, int count, byte* keep, byte* result)
        {
            try
            {
                var kept = new List<SdePoint>();
                long offset = 0;
                for (int i = 0; i < count; ++i)
                {
                    foreach (SdePoint p in Find(clouds + 16 * i).WorldPoints())
                    {
                        if (keep[offset++] != 0) kept.Add(p);
                    }
                }
                var cloud = new Cloud(kept.ToArray());
                cloud.Handle._.CopyTo(new Span<byte>(result, 16));
                return (long)SdeResult.Success;
            }
            catch (SdeException)
            {
                return (long)SdeResult.InvalidHandle;
            }
        }

        private static SdeEntry Find(byte* handle) => SdeEntry.Find(ScanStreams.Read(handle));
    }
}
