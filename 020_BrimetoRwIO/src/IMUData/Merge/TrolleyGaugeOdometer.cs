/*
 * Holds one sample from the trolley log: raw odometer, raw gauge and timestamp in milliseconds.
 */
using System;

namespace Brimeto.Rw.IO.IMUData.Merge {
    public readonly struct TrolleyGaugeOdometer : IComparable<TrolleyGaugeOdometer> {
        public readonly int OdometerRaw;
        public readonly int GaugeRaw;
        public readonly int TimeStampMs;


        public TrolleyGaugeOdometer(int odometerRaw, int gaugeRaw, int timeMs) {
            this.OdometerRaw = odometerRaw;
            this.GaugeRaw = gaugeRaw;
            this.TimeStampMs = timeMs;
        }

        public override string ToString() {
            return string.Format("{0} | {1}", this.OdometerRaw, this.GaugeRaw);
        }

        /// <summary>
        /// Orders by odometer only, so samples with equal odometer compare as equal whatever their
        /// gauge or time.
        /// </summary>
        public int CompareTo(TrolleyGaugeOdometer other) {
            return this.OdometerRaw.CompareTo(other.OdometerRaw);
        }
    }
}
