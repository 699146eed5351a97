/*
 * Names a measurement and holds its lines. Identity is the name alone, so two measurements with
 * equal names count as equal whatever lines they hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Rw.Core.IMU.Models.Measurements
{
    public sealed class Measurement : IEquatable<Measurement>
    {
        [Obsolete("CTOR for deserialization only.")]
        public Measurement()
        {
        }

        /// <exception cref="ArgumentException"></exception>
        public Measurement(string name)
        {
            // Null, empty and whitespace-only names are rejected, so a measurement built this way
            // always has a visible name.
            if (string.IsNullOrEmpty(name) || name.Trim() == string.Empty)
            {
                throw new ArgumentException("empty name");
            }

            Name = name;
        }

        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public Measurement(string name, IEnumerable<MeasurementLine> lines) : this(name)
        {
            if (lines == null)
            {
                throw new ArgumentNullException();
            }

            // Lines are copied into a new array at construction, so later changes to the source
            // sequence do not show here.
            Lines = lines.ToArray();
        }

        public string Name { get; set; }

        public MeasurementLine[] Lines { get; set; }

        public bool Equals(Measurement other)
        {
            if (other == null)
            {
                return false;
            }

            // Names are compared ordinally and case-sensitively; Lines are ignored.
            return ReferenceEquals(this, other) || string.Equals(Name, other.Name);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Measurement);
        }

        public override int GetHashCode()
        {
            // Hashes the name only, to match Equals; a null name from the deserialization
            // constructor hashes to 0.
            return Name?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            // Lines may be null after the parameterless or name-only constructor, so the count
            // falls back to 0.
            return string.Format("/{0}/ with {1} lines", Name, Lines?.Length ?? 0);
        }
    }
}
