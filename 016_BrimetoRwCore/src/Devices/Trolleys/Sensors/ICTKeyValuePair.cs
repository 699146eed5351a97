/*
 * Holds one row of the inclination correction table as an immutable pair of an inclination Angle
 * and a raw sensor value. Two pairs are equal only when the angles match under Angle's == operator
 * and the values match under double.Equals, which also counts two NaN values as equal.
 */
using System;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Core.Devices.Trolleys.Sensors
{
    /// <summary>
    /// Key value pair of Angle - Value.
    /// </summary>
    public readonly struct ICTKeyValuePair : IEquatable<ICTKeyValuePair>
    {
        public ICTKeyValuePair(Angle Angle, double Value)
        {
            this.Angle = Angle;
            this.Value = Value;
        }

        /// <summary>
        /// Inclination
        /// </summary>
        public Angle Angle { get; }

        /// <summary>
        /// Sensor raw value.
        /// </summary>
        public double Value { get; }

        public override bool Equals(object obj)
        {
            if (obj is ICTKeyValuePair o)
                return Equals(o);

            return false;
        }

        public bool Equals(ICTKeyValuePair p)
        {
            if (this.Angle == p.Angle)
                return this.Value.Equals(p.Value);

            return false;
        }

        public override int GetHashCode() =>
            this.Angle.GetHashCode() ^ this.Value.GetHashCode();

        /// <summary>
        /// Both operators go through Equals, so a == b and a.Equals(b) always agree.
        /// </summary>
        public static bool operator ==(ICTKeyValuePair lhs, ICTKeyValuePair rhs) => lhs.Equals(rhs);

        public static bool operator !=(ICTKeyValuePair lhs, ICTKeyValuePair rhs) => !(lhs == rhs);
    }
}
