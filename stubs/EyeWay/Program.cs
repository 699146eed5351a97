/*
 * Stand-in for the external rectification program eyeway_standalone.exe (not available here).
 * It reads the command line that 027's EyeWayTool writes, checks the input image and the options,
 * and writes a plain grey image of the requested extent (-r "left;right;bottom;top", pixel size
 * -ps) to the output file (-o); it does no rectification. Exit code 0 on success; otherwise 1 with
 * the reason on standard error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace EyeWay
{
    internal static class Program
    {
        private static readonly string[] Required = { "-i", "-o", "-cf", "-cc", "-ck", "-cp", "-ip", "-idu", "-tp", "-tdu", "-r", "-ps" };

        private static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i]] = args[i + 1];

            foreach (var option in Required)
            {
                if (!options.ContainsKey(option))
                    return Fail("missing option " + option);
            }
            if (!File.Exists(options["-i"]))
                return Fail("input image not found: " + options["-i"]);

            var extent = options["-r"].Split(';');
            if (extent.Length != 4
                || !double.TryParse(options["-ps"], NumberStyles.Float, CultureInfo.InvariantCulture, out var pixelSize)
                || !(pixelSize > 0))
                return Fail("invalid extent or pixel size");

            var bounds = Array.ConvertAll(extent, v => double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture));
            int width = (int)Math.Round((bounds[1] - bounds[0]) / pixelSize);
            int height = (int)Math.Round((bounds[3] - bounds[2]) / pixelSize);
            if (width <= 0 || height <= 0)
                return Fail("empty extent");

            WriteGreyPng(options["-o"], width, height);
            Console.WriteLine("written {0} ({1}x{2})", options["-o"], width, height);
            return 0;
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 1;
        }

        /// <summary>
        /// An 8-bit greyscale PNG filled with mid grey.
        /// </summary>
        private static void WriteGreyPng(string file, int width, int height)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[width + 1];
                Array.Fill(row, (byte)128, 1, width);
                for (int y = 0; y < height; y++)
                    z.Write(row, 0, row.Length);
            }

            using var png = File.Create(file);
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8; // bit depth; colour type 0 (grey), deflate, no filter, no interlace
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            WriteBigEndian(chunk, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++)
                chunk[4 + i] = (byte)type[i];
            data.CopyTo(chunk, 8);
            WriteBigEndian(chunk, chunk.Length - 4, Crc32(chunk, 4, data.Length + 4));
            s.Write(chunk);
        }

        private static void WriteBigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static uint Crc32(byte[] b, int start, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = start; i < start + count; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
