/*
 * Turns a raw integer inclination reading into an Angle by piecewise-linear interpolation in the
 * correction table, and turns an angle back into a reading. Each direction finds the first row at
 * or above the input, which assumes the rows are sorted ascending in the searched column. It then
 * interpolates between that row and the previous one, and the table angle is combined with Offset
 * as Offset minus table angle. Inputs at or beyond either end return that end row unchanged.
 */
using System;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Core.Devices.Trolleys.Sensors
{
    /// <summary>
    /// Converts the raw sensor value into the desired inclination value in radians.
    /// </summary>
    public class InclinationSensor : ISensor<int, Angle>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public InclinationSensor(InclinationCorrectionTable correctionTable, Angle offset)
        {
            this.Table = correctionTable;
            this.Offset = offset;
        }

        /// <summary>
        /// Correction lookup table, is initially valid and afterwards continually adapted during measurement.
        /// </summary>
        public InclinationCorrectionTable Table { get; set; }

        /// <summary>
        /// Offset to the current inclination in Angle.
        /// </summary>
        public Angle Offset { get; set; }

        /// <summary>
        /// Converts the raw sensor value into the desired inclination value in Angle.
        /// </summary>
        public Angle FromRaw(int rawValue)
        {
            // An undefined Offset or a missing table stops the conversion with
            // MissingMemberException.
            if (this.Offset.IsUndefined || this.Table is null)
                throw new MissingMemberException();

            // i stays -1 when the reading lies above every row. With an empty table i also stays
            // -1, and Table.Last() then throws InvalidOperationException.
            int i = -1;
            for (int j = 0; j < this.Table.Count; j++)
            {
                if (rawValue <= this.Table[j].Value)
                {
                    i = j;
                    break;
                }
            }

            // extrapolation low
            if (i == 0)
                return this.Offset - this.Table.First().Angle;

            // extrapolation high
            if (i < 0)
                return this.Offset - this.Table.Last().Angle;

            // Example: rows (100, 0°) and (200, 1°) with raw 150 give i = 1 and t = 0.5, an
            // interpolated angle of 0.5°, and a result of Offset - 0.5°.
            double t = (rawValue - this.Table[i - 1].Value) / (this.Table[i].Value - this.Table[i - 1].Value);
            Angle predAngle = Angle.FromDeg(this.Table[i - 1].Angle.Deg + (t * (this.Table[i].Angle.Deg - this.Table[i - 1].Angle.Deg)));

            return this.Offset - predAngle;
        }

        /// <summary>
        /// Converts the inclination value in Angle into the related sensor value.
        /// </summary>
        public int ToRaw(Angle value)
        {
            if (this.Offset.IsUndefined || this.Table is null)
                throw new MissingMemberException();

            // Undoes the Offset subtraction of FromRaw to recover the table angle to look up.
            Angle inclination = this.Offset - value;

            int i = -1;
            for (int j = 0; j < this.Table.Count; j++)
            {
                if (inclination <= this.Table[j].Angle)
                {
                    i = j;
                    break;
                }
            }

            // extrapolation low
            if (i == 0)
                return (int)Math.Round(this.Table.First().Value);

            // extrapolation high
            if (i < 0)
                return (int)Math.Round(this.Table.Last().Value);

            double t = (inclination - this.Table[i - 1].Angle).Deg / (this.Table[i].Angle - this.Table[i - 1].Angle).Deg;

            // With the same rows, an input of Offset - 0.5° gives t = 0.5, which rounds to raw
            // 150.
            return (int)Math.Round(this.Table[i - 1].Value + (t * (this.Table[i].Value - this.Table[i - 1].Value)));
        }

        public override string ToString()
        {
            var nf = NumberFormatInfo.InvariantInfo;
            // Only the first three rows are printed, as raw -> degrees; the full row count is
            // shown separately.
            var entries = this.Table?.Take(3).Select(s => string.Format(nf, "{0} -> {1}", s.Value, s.Angle.Deg)).ToArray() ?? new string[0];
            return string.Format(
                NumberFormatInfo.InvariantInfo, 
                "offset={0} rad, table[{1}]=[{2}, ...]", 
                this.Offset.Rad, 
                this.Table?.Count ?? 0,
                string.Join(", ", entries));
        }
    }
}
