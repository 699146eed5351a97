/*
 * Stand-in for the SDE engine's scan streams: the native stand-in SDE_API_x64 keeps the scan point
 * handles and calls these functions to open a stream on a database, add points and close it into
 * a new scan (an empty stream gives error 406 and no scan).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Brimeto.Sde
{
    internal static unsafe class ScanStreams
    {
        private const string SDEApiDll = "SDE_API_x64.dll";

        private static readonly ConcurrentDictionary<Guid, (Database Db, List<SdePoint> Points)> Streams = new();

        /// <summary>A point as the native side hands it over (32 bytes).</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativePoint
        {
            public double X;
            public double Y;
            public double Z;
            public float Luminance;
            public byte R;
            public byte G;
            public byte B;
            public byte HasColor;
        }

        [DllImport(SDEApiDll, EntryPoint = "sdestandin_SetStreamCallbacks", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetStreamCallbacks(
            delegate* unmanaged[Cdecl]<byte*, byte*, long> open,
            delegate* unmanaged[Cdecl]<byte*, NativePoint*, long, long> add,
            delegate* unmanaged[Cdecl]<byte*, byte*, long> close);

        public static void Register()
        {
            try
            {
                SetStreamCallbacks(&Open, &Add, &Close);
            }
            catch (DllNotFoundException)
            {
                // without the native library no scan stream can be opened
            }
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static long Open(byte* db, byte* stream)
        {
            Database database = Database.Find(Read(db));
            if (database is null) return (long)SdeResult.InvalidHandle;
            var id = Guid.NewGuid();
            Streams[id] = (database, new List<SdePoint>());
            Write(stream, id);
            return (long)SdeResult.Success;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static long Add(byte* stream, NativePoint* points, long count)
        {
            if (!Streams.TryGetValue(Read(stream).ToGuid(), out var s)) return (long)SdeResult.InvalidHandle;
            for (long i = 0; i < count; ++i)
            {
                NativePoint p = points[i];
                s.Points.Add(new SdePoint
                {
                    X = p.X, Y = p.Y, Z = p.Z,
                    Luminance = (byte)Math.Round(Math.Clamp(p.Luminance, 0f, 1f) * 255f),
                    R = p.R, G = p.G, B = p.B,
                });
            }
            return (long)SdeResult.Success;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static long Close(byte* stream, byte* scan)
        {
            if (!Streams.TryRemove(Read(stream).ToGuid(), out var s)) return (long)SdeResult.InvalidHandle;
            if (s.Points.Count == 0) return (long)SdeResult.EmptyScan;
            try
            {
                ScanId scanId = s.Db.AddScan(s.Points.ToArray());
                Write(scan, scanId.Id);
                return (long)SdeResult.Success;
            }
            catch (Exception ex)
            {
                Log.Write(SdeErrorLevel.Error, ex.Message);
                return (long)SdeResult.FileError;
            }
        }

        internal static SdeOpaquePtr Read(byte* handle) => new SdeOpaquePtr { _ = new ReadOnlySpan<byte>(handle, 16).ToArray() };

        private static void Write(byte* handle, Guid id) => id.ToByteArray().CopyTo(new Span<byte>(handle, 16));
    }
}
