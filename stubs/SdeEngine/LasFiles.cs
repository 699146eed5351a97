/*
 * Stand-in for the SDE engine's LAS export and import: writes and reads the public LAS 1.2 / 1.4
 * binary layout (little-endian header, no variable length records, one record per point). Written
 * points are single returns in point format 2 (LAS 1.2) or 7 (LAS 1.4) with RGB, or 0 / 6 without
 * colour; the luminance goes to the intensity and the 8-bit colour to the 16-bit RGB (times 257).
 * Coordinates are kept to 0.1 mm. A file named .laz is written uncompressed all the same, and
 * compressed (LAZ) point records are not read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Brimeto.Sde
{
    internal static class LasFiles
    {
        private const int ProgressStep = 65536;

        /// <summary>Writes the points; when the callback stops the export, the file holds fewer points than its header says.</summary>
        public static void Write(string fileName, SdePoint[] points, bool las14, bool color,
                                 ProgressionDelegate callback, IntPtr userData)
        {
            byte format = (byte)(las14 ? (color ? 7 : 6) : (color ? 2 : 0));
            ushort recordLength = (ushort)(las14 ? (color ? 36 : 30) : (color ? 26 : 20));
            ushort headerSize = (ushort)(las14 ? 375 : 227);

            double[] min = { 0, 0, 0 }, max = { 0, 0, 0 };
            for (int i = 0; i < points.Length; ++i)
            {
                double[] p = { points[i].X, points[i].Y, points[i].Z };
                for (int k = 0; k < 3; ++k)
                {
                    min[k] = i == 0 ? p[k] : Math.Min(min[k], p[k]);
                    max[k] = i == 0 ? p[k] : Math.Max(max[k], p[k]);
                }
            }
            var offset = new double[3];
            var scale = new double[3];
            for (int k = 0; k < 3; ++k)
            {
                offset[k] = Math.Floor(min[k]);
                scale[k] = 0.0001;
                while ((max[k] - offset[k]) / scale[k] > int.MaxValue)
                {
                    scale[k] *= 10;
                }
            }

            using var w = new BinaryWriter(File.Create(fileName));
            w.Write(Encoding.ASCII.GetBytes("LASF"));
            w.Write((ushort)0);                             // file source id
            w.Write((ushort)(las14 ? 0x10 : 0));            // global encoding: WKT bit, required by formats 6-10
            w.Write(new byte[16]);                          // project id
            w.Write((byte)1);
            w.Write((byte)(las14 ? 4 : 2));
            w.Write(Fixed("SDE engine stand-in", 32));      // system identifier
            w.Write(Fixed("Brimeto.Sde.Engine", 32));       // generating software
            w.Write((ushort)DateTime.UtcNow.DayOfYear);
            w.Write((ushort)DateTime.UtcNow.Year);
            w.Write(headerSize);
            w.Write((uint)headerSize);                      // offset to the point data
            w.Write(0u);                                    // number of variable length records
            w.Write(format);
            w.Write(recordLength);
            // the legacy point counts are 0 for the formats 6-10
            uint legacyCount = las14 ? 0u : (uint)points.Length;
            w.Write(legacyCount);
            w.Write(legacyCount);
            for (int i = 1; i < 5; ++i)
            {
                w.Write(0u);
            }
            foreach (double s in scale) w.Write(s);
            foreach (double o in offset) w.Write(o);
            for (int k = 0; k < 3; ++k)
            {
                w.Write(max[k]);
                w.Write(min[k]);
            }
            if (las14)
            {
                w.Write(0UL);                               // start of the waveform data
                w.Write(0UL);                               // start of the first extended variable length record
                w.Write(0u);                                // number of extended variable length records
                w.Write((ulong)points.Length);
                w.Write((ulong)points.Length);              // points of the first return
                for (int i = 1; i < 15; ++i)
                {
                    w.Write(0UL);
                }
            }

            for (int i = 0; i < points.Length; ++i)
            {
                SdePoint p = points[i];
                w.Write((int)Math.Round((p.X - offset[0]) / scale[0]));
                w.Write((int)Math.Round((p.Y - offset[1]) / scale[1]));
                w.Write((int)Math.Round((p.Z - offset[2]) / scale[2]));
                w.Write((ushort)(p.Luminance * 257));
                if (las14)
                {
                    w.Write((byte)0x11);                    // return 1 of 1
                    w.Write((byte)0);                       // classification flags, channel, scan direction, edge
                    w.Write((byte)0);                       // classification
                    w.Write((byte)0);                       // user data
                    w.Write((short)0);                      // scan angle
                    w.Write((ushort)0);                     // point source id
                    w.Write(0.0);                           // GPS time
                }
                else
                {
                    w.Write((byte)0x09);                    // return 1 of 1
                    w.Write((byte)0);                       // classification
                    w.Write((sbyte)0);                      // scan angle rank
                    w.Write((byte)0);                       // user data
                    w.Write((ushort)0);                     // point source id
                }
                if (color)
                {
                    w.Write((ushort)(p.R * 257));
                    w.Write((ushort)(p.G * 257));
                    w.Write((ushort)(p.B * 257));
                }
                if ((i + 1) % ProgressStep == 0 && callback != null
                    && callback(100.0 * (i + 1) / points.Length, userData).IsStop())
                {
                    return;
                }
            }
            callback?.Invoke(100.0, userData);
        }

        /// <summary>The points of a LAS file; null when the callback stopped the import.</summary>
        public static SdePoint[] Read(string fileName, ProgressionDelegate callback, IntPtr userData)
        {
            using var r = new BinaryReader(File.OpenRead(fileName));
            if (r.BaseStream.Length < 227 || Encoding.ASCII.GetString(r.ReadBytes(4)) != "LASF")
            {
                throw new SdeException(SdeResult.FileError, fileName + " is not a LAS file");
            }
            r.BaseStream.Position = 25;
            byte minor = r.ReadByte();
            r.BaseStream.Position = 94;
            ushort headerSize = r.ReadUInt16();
            uint pointOffset = r.ReadUInt32();
            r.ReadUInt32();                                 // number of variable length records
            byte format = r.ReadByte();
            ushort recordLength = r.ReadUInt16();
            ulong count = r.ReadUInt32();
            if ((format & 0xC0) != 0)
            {
                throw new SdeException(SdeResult.FileError, fileName + ": compressed (LAZ) points are not read by the engine stand-in");
            }
            r.BaseStream.Position = 131;
            double[] scale = { r.ReadDouble(), r.ReadDouble(), r.ReadDouble() };
            double[] offset = { r.ReadDouble(), r.ReadDouble(), r.ReadDouble() };
            if (minor >= 4 && headerSize >= 375)
            {
                r.BaseStream.Position = 247;
                ulong count64 = r.ReadUInt64();
                count = count64 != 0 ? count64 : count;
            }
            int rgbAt = format switch { 2 => 20, 3 or 5 => 28, 7 or 8 or 10 => 30, _ => -1 };
            if (recordLength < (rgbAt >= 0 ? rgbAt + 6 : 14)
                || pointOffset + count * recordLength > (ulong)r.BaseStream.Length)
            {
                throw new SdeException(SdeResult.FileError, fileName + ": bad point records");
            }

            var points = new SdePoint[count];
            r.BaseStream.Position = pointOffset;
            for (ulong i = 0; i < count; ++i)
            {
                byte[] record = r.ReadBytes(recordLength);
                var p = new SdePoint
                {
                    X = offset[0] + scale[0] * BitConverter.ToInt32(record, 0),
                    Y = offset[1] + scale[1] * BitConverter.ToInt32(record, 4),
                    Z = offset[2] + scale[2] * BitConverter.ToInt32(record, 8),
                    Luminance = (byte)(BitConverter.ToUInt16(record, 12) >> 8),
                };
                if (rgbAt >= 0)
                {
                    p.R = (byte)(BitConverter.ToUInt16(record, rgbAt) >> 8);
                    p.G = (byte)(BitConverter.ToUInt16(record, rgbAt + 2) >> 8);
                    p.B = (byte)(BitConverter.ToUInt16(record, rgbAt + 4) >> 8);
                }
                points[i] = p;
                if ((i + 1) % ProgressStep == 0 && callback != null
                    && callback(100.0 * (i + 1) / count, userData).IsStop())
                {
                    return null;
                }
            }
            callback?.Invoke(100.0, userData);
            return points;
        }

        private static byte[] Fixed(string text, int length)
        {
            var bytes = new byte[length];
            Encoding.ASCII.GetBytes(text, 0, Math.Min(text.Length, length), bytes, 0);
            return bytes;
        }
    }
}
