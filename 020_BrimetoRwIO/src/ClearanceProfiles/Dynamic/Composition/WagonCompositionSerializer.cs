/*
 * Reads and writes wagon compositions as text: a header line 'FormatVersion=N' followed by a body
 * in the format of version N. The versions are kept in a registry of IWagonCompositionSerializer
 * instances. Reading picks the one named by the header, and writing always uses the highest
 * registered version. The base64 methods wrap the same text as bytes, so a composition can be
 * passed around as a single string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;

namespace Brimeto.Rw.IO.ClearanceProfiles.Dynamic.Composition
{
    public class WagonCompositionSerializer
    {
        public const string Extension = ".wagcmp";

        private const string FormatVersionKey = "FormatVersion";

        /// <summary>
        /// Keyed by format version; only version 1 is registered, so reading accepts only the
        /// header 'FormatVersion=1'.
        /// </summary>
        [NotNull]
        private readonly Dictionary<int, IWagonCompositionSerializer> _readers;

        public WagonCompositionSerializer()
        {
            var v1 = new WagonCompositionSerializerV1();
            _readers = new Dictionary<int, IWagonCompositionSerializer>
            {
                {v1.Version, v1}
            };
        }
        /// <summary>
        /// The composition decoded from base64 has no name, because the name argument of Read stays
        /// null.
        /// </summary>
        public WagonComposition DecodeBase64(string str)
        {
            using (var dataStream = new MemoryStream(Convert.FromBase64String(str)))
            using (TextReader reader = new StreamReader(dataStream))
            {
                return Read(reader);
            }
        }

        [PublicAPI]
        public WagonComposition Read([NotNull] string filename)
        {
            Debug.Assert(Path.IsPathRooted(filename));

            using (TextReader reader = new StreamReader(filename))
            {
                // The composition is named after the file, e.g. 'train.wagcmp' gives 'train'.
                string name = Path.GetFileNameWithoutExtension(filename);
                return Read(reader, name);
            }
        }

        public WagonComposition Read([NotNull] TextReader reader, string name = null)
        {
            int version = ParseVersion(reader);
            if (!_readers.TryGetValue(version, out IWagonCompositionSerializer serializer))
                throw new NotSupportedException($"{FormatVersionKey}{version} not supported");

            var wagons = serializer.ReadWagons(reader);

            return new WagonComposition(wagons, name);
        }

        private static int ParseVersion([NotNull] TextReader r)
        {
            // The header must be exactly key=value: 'FormatVersion=1' gives 1, while
            // 'FormatVersion = 1' fails because its key then ends in a space.
            string line = r.ReadLine() ?? throw new InvalidDataException("empty file");

            string[] split = line.Split('=');
            if (split.Length != 2 || split[0] != FormatVersionKey)
                throw new InvalidDataException($"invalid file header: '{line}'");

            if (int.TryParse(split[1], out int version))
                return version;

            throw new InvalidDataException($"invalid file header, failed to parse version '{split[1]}'");
        }

        public string EncodeBase64(WagonComposition wagonComposition)
        {
            using (var dataStream = new MemoryStream())
            using (TextWriter writer = new StreamWriter(dataStream))
            {
                Write(wagonComposition, writer);
                // The flush must come before the buffer is read, or characters still held by the
                // StreamWriter would be missing from the encoded result.
                writer.Flush();

                // GetBuffer returns the whole internal array, which can be longer than the written
                // data, so only the bytes up to the stream position are encoded.
                byte[] buf = dataStream.GetBuffer();
                int length = checked((int)dataStream.Position);
                return Convert.ToBase64String(buf, 0, length);
            }
        }

        [PublicAPI]
        public void Write(WagonComposition wagonComposition, string filename)
        {
            if (wagonComposition == null)
                throw new ArgumentNullException();
            if (!wagonComposition.IsValid)
                throw new ArgumentException("invalid wagon composition");

            using (TextWriter writer = new StreamWriter(filename))
                Write(wagonComposition, writer);
        }

        public void Write(WagonComposition wagonComposition, TextWriter writer)
        {
            if (wagonComposition == null || writer == null)
                throw new ArgumentNullException();
            // An invalid composition is refused before anything is written, so the writer never
            // receives a header without a body.
            if (!wagonComposition.IsValid)
                throw new ArgumentException("invalid wagon composition");

            int version = _readers.Keys.Max();
            var serializer = _readers[version];

            writer.WriteLine($"{FormatVersionKey}={version}");

            serializer.WriteWagons(wagonComposition.Wagons, writer);
        }
    }
}
