/*
 * Works in place on ordered lists of trolley readings. It finds readings at given times or
 * odometer values, and can insert interpolated readings between them. It crops by time, drops
 * stretches where the odometer runs backwards, and rescales the odometer step by step for the
 * fixed rail side with a turn-radius gauge correction. It applies rotation and scale corrections
 * to orientation and odometer, and integrates Forward vectors over the modified odometer into
 * Position. Every step that changes orientation, odometer or order sets Position to Undefined, so
 * LinearForwardTrajectory must run again afterwards; ForwardBackwardTrajectory adds to those
 * integrated positions, so it comes after that.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Regression;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU
{
    public static class IMUTrajectory
    {
        /// <summary>
        /// Half the trolley's length in metres, used as the half-chord in the sagitta formula of
        /// EstimateNarrowRadiusGaugeError.
        /// </summary>
        const double HalfTrolleyLength = 0.4;

        // returns the points of interest only, does not add values *and does not check range*
        public static TrolleyIMUDataPoint[] GetPointsOfInterestByTime(this IList<TrolleyIMUDataPoint> data,
            double[] timestamps)
        {
            // Matches on time within a 0.1 s window with interpolate set to false, so the list is
            // never changed and each result is the existing reading nearest to its timestamp.
            Func<TrolleyIMUDataPoint, double> selector = item => item.TimeStamp;
            return GetPointsOfInterestGeneric(data, timestamps, selector, nameof(TrolleyIMUDataPoint.TimeStamp), 0.1, false);
        }

        // returns the points of interest *and* adds the values (in-place)
        public static TrolleyIMUDataPoint[] GetPointsOfInterestByOdometer(this IList<TrolleyIMUDataPoint> data,
            double[] unmodifiedOdometers)
        {
            // Interpolation is on by default, so targets that fall between readings get a new
            // reading inserted into data.
            return GetPointsOfInterestByOdometer(data, unmodifiedOdometers, true);
        }
        public static TrolleyIMUDataPoint[] GetPointsOfInterestByOdometer(this IList<TrolleyIMUDataPoint> data,
            double[] unmodifiedOdometers, bool interpolate)
        {
            Func<TrolleyIMUDataPoint, double> selector = item => item.UnmodifiedOdometer;
            // Matches on the raw odometer within 0.025 m; when interpolate is true, the given list
            // grows by one reading for each target not met within 1e-5 m.
            return GetPointsOfInterestGeneric(data, unmodifiedOdometers, selector, nameof(TrolleyIMUDataPoint.UnmodifiedOdometer), 0.025, interpolate);
        }

        /// <summary>
        /// For each target, finds the reading whose selected value is nearest, looking only within
        /// maxDelta of it; every reading is checked against every target, so cost grows with their
        /// product. When interpolate is true, a reading at exactly the target value is built from
        /// the nearest reading and its neighbour, inserted into data between them and returned in
        /// its place. Results keep the order of targetValues.
        /// </summary>
        private static TrolleyIMUDataPoint[] GetPointsOfInterestGeneric(IList<TrolleyIMUDataPoint> data,
            double[] targetValues, Func<TrolleyIMUDataPoint, double> selector, string propertyName, double maxDelta, bool interpolate)
        {
            // selector allows use of either from TrolleyIMUDataPoint
            if (targetValues == null)
            {
                throw new ArgumentNullException();
            }

            // pois = return values
            var noPois = targetValues.Length;
            // A slot stays null until some reading falls within maxDelta of its target; an empty
            // target array returns before data is read.
            var pois = new TrolleyIMUDataPoint[noPois];
            if (noPois == 0)
            {
                return pois;
            }

            // keep track of interpolation interval in order to adjust indices when inserting
            var intervalsOfPois = new int[pois.Length][];

            // Find the nearest data-point for each target value:
            for (var i = 0; i < data.Count; i++)
            {
                var item = data[i];
                // The selected value of this reading, time or raw odometer depending on selector.
                var value = selector(item);

                for (var j = 0; j < noPois; j++)
                {
                    var targetValue = targetValues[j];
                    // Negative when the reading lies before the target. Example: a reading at
                    // 10.00 m and a target at 10.01 m give -0.01, inside the 0.025 m window.
                    var deltaOdometer = value - targetValue;

                    // a poor choice of item, ignore (make it speedy)
                    if (Math.Abs(deltaOdometer) > maxDelta)
                    {
                        continue;
                    }

                    // The pair of neighbouring indices meant to bracket the target: this reading
                    // and the next if it is below the target, otherwise the previous one and this
                    // one. It stays null for the first or last reading when no neighbour exists on
                    // that side.
                    int[] intervalOfPois = null;
                    if (deltaOdometer < 0 && i >= 0 && i + 1 < data.Count)
                    {
                        // target should be inside or to the right
                        intervalOfPois = new [] { i, i + 1 };
                    }
                    else if (deltaOdometer >= 0 && i - 1 >= 0 && i < data.Count)
                    {
                        // target should be inside or to the left
                        intervalOfPois = new [] { i - 1, i };
                    }

                    // The first reading inside the window is taken whatever its distance; later
                    // ones replace it only if strictly closer, so on a tie the earlier reading
                    // wins.
                    if (pois[j] == null)
                    {
                        // not found any, accept anything
                        pois[j] = item;
                        intervalsOfPois[j] = Math.Abs(deltaOdometer) < 1e-5 ? null : intervalOfPois;
                        continue;
                    }

                    var bestDelta = Math.Abs(selector(pois[j]) - targetValue);
                    if (Math.Abs(deltaOdometer) < bestDelta)
                    {
                        // found a better data-point
                        pois[j] = item;
                        // A replacing reading within 1e-5 of the target counts as an exact hit and
                        // gets no interval, so nothing is inserted for it.
                        if (Math.Abs(deltaOdometer) < 1e-5)
                        {
                            // close enough, assume no interpolation needed
                            intervalsOfPois[j] = null;
                        }
                        else
                        {
                            intervalsOfPois[j] = intervalOfPois;
                        }
                    }
                }
            }

            // Interpolate for (mostly "don't insert into data" or "poi==null")
            for (var i = 0; i < pois.Length; i++)
            {
                // Did we fail finding value?
                if (pois[i] == null)
                {
                    // No reading lay within maxDelta of this target, so the call fails; readings
                    // already inserted for earlier targets stay in data. The message gives the
                    // selected values of the first and last reading.
                    double target = targetValues[i];
                    double d1 = selector(data[0]);
                    double d2 = selector(data[data.Count - 1]);
                    throw new ArgumentOutOfRangeException(string.Format(NumberFormatInfo.InvariantInfo, "Failed to find {0} value {1:F3} in data [{2:F3}:{3:F3}]",
                        propertyName, target, d1, d2));
                }

                // Exact hits, end readings without a neighbour and calls with interpolate false
                // keep the existing reading.
                if (intervalsOfPois[i] == null || !interpolate)
                {
                    continue;
                }

                // Interpolate values, insert into list
                var insertIndex = intervalsOfPois[i].Max();
                var newTDP = InterpolateValues(data[intervalsOfPois[i][0]], data[intervalsOfPois[i][1]],
                    targetValues[i], selector);
                data.Insert(insertIndex, newTDP);
                pois[i] = newTDP;

                // Update the indices for previously computed stuff
                for (var j = i; j < intervalsOfPois.Length; j++)
                {
                    // Indices at or after the insertion point, in this target's interval and every
                    // later target's interval, go up by one; targets without an interval are skipped.
                    if (intervalsOfPois[j] == null)
                    {
                        continue;
                    }
                    for (var k = 0; k < intervalsOfPois[j].Length; k++)
                    {
                        if (intervalsOfPois[j][k] >= insertIndex)
                        {
                            intervalsOfPois[j][k]++;
                        }
                    }
                }
            }
            return pois;
        }

        /// <summary>
        /// Interpolate between the two data-points to find interpolated values
        /// for the heading, pitch, roll and gauge.
        /// | data used: odometer | timestamp | inclinometer | gauge | magnetometer | accelerometer |
        /// | data NOT used: magnitude | heading |
        /// </summary>
        /// <param name="start">The start</param>
        /// <param name="end">The end.</param>
        /// <param name="value">Target value you want to interpolate</param>
        /// <param name="selector">Property/selector for the variable of interest - yaw/pitch/roll or gauge</param>
        /// <returns></returns>
        private static TrolleyIMUDataPoint InterpolateValues(TrolleyIMUDataPoint start, TrolleyIMUDataPoint end,
            double value, Func<TrolleyIMUDataPoint, double> selector)
        {
            // TimeStamp, UnmodifiedOdometer, ModifiedOdometer, Gauge, Roll, Pitch, Yaw

            var startValue = selector(start);
            var endValue = selector(end);
            // Equal selected values leave a zero-width interval, so the start reading is copied
            // with Position Undefined instead.
            if (startValue.Equals(endValue))
            {
                return new TrolleyIMUDataPoint(start, Point3D.Undefined);
            }

            // Uses the derived Yaw, Pitch and Roll of both ends, blended linearly; the angle
            // constructor then rebuilds the vectors. Example: a value halfway between ends with
            // yaw 0.10 and 0.20 rad gives 0.15.
            double endYaw = end.Yaw;
            if (endYaw - start.Yaw > Math.PI)
            {
                endYaw -= 2 * Math.PI;
            }
            else if (start.Yaw - endYaw > Math.PI)
            {
                endYaw += 2 * Math.PI;
            }
            double yaw = LinearInterpolation.Interpolate(value, startValue, endValue, start.Yaw, endYaw);
            double pitch = LinearInterpolation.Interpolate(value, startValue, endValue, start.Pitch, end.Pitch);
            double roll = LinearInterpolation.Interpolate(value, startValue, endValue, start.Roll, end.Roll);
            double gauge = LinearInterpolation.Interpolate(value, startValue, endValue, start.Gauge, end.Gauge);
            // ModifiedOdometer is interpolated in both branches, whichever value was selected.
            double modifiedOdometer = LinearInterpolation.Interpolate(value, startValue, endValue, start.ModifiedOdometer, end.ModifiedOdometer);

            // if interpolating with time: modifiedOdometer is time
            if (Math.Abs(startValue - start.TimeStamp) < 1e-6)
            {
                // then unmodifiedOdometer is interpolated
                double unmodifiedOdometer = LinearInterpolation.Interpolate(
                    value, startValue, endValue, start.UnmodifiedOdometer, end.UnmodifiedOdometer);
                // Reached when the start's selected value equals its TimeStamp within 1e-6; value
                // becomes the TimeStamp and the raw odometer is interpolated.
                return new TrolleyIMUDataPoint(
                    value,
                    unmodifiedOdometer, modifiedOdometer,
                    gauge, roll, pitch, yaw, Point3D.Undefined);
            }
            else
            {
                // then time is interpolated, modified odometer is the odometer
                double timestamp = LinearInterpolation.Interpolate(value, startValue, endValue, start.TimeStamp, end.TimeStamp);
                // Here value becomes the raw odometer, and the time is interpolated between the
                // two timestamps.
                return new TrolleyIMUDataPoint(
                    timestamp, value, modifiedOdometer,
                    gauge, roll, pitch, yaw, Point3D.Undefined);
            }
        }

        /// <summary>
        /// Returns 1/f (in seconds) by averaging the of an initial part of the data. Sometimes
        /// some samples are delayed (well, are they), so we can't rely on a single sample only.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static double GetInverseRate(this IList<TrolleyIMUDataPoint> data)
        {
            // Null data gives 0 rather than an exception.
            if (data == null)
            {
                return 0;
            }

            var average = 0.0;
            var index = 0;
            // Sums at most the first 11 gaps between timestamps; index ends as the number of gaps
            // summed. With fewer than two readings no gap is summed and the result is 0.0 / 0,
            // which is NaN.
            for (; index <= 10 && index < data.Count - 1; index++)
            {
                average += data[index + 1].TimeStamp - data[index].TimeStamp;
            }
            // Example: timestamps 0.00, 0.01 and 0.02 give gaps 0.01 and 0.01, so the result is
            // 0.02 / 2 = 0.01 s.
            return average / index;
        }

        /// <summary>
        /// Given an ordered and retrieved set of data between topstarttime and topstoptime (limits inclusive),
        /// crop this data to the interval specified by starttime and stoptime. Recomputes the trajectory
        /// from the start until the end of the new (maybe smaller) interval to reflect corrections made during 
        /// the retrieval.
        /// </summary>
        public static IEnumerable<TrolleyIMUDataPoint> CropDataByTime(this IEnumerable<TrolleyIMUDataPoint> data, 
            double startTime, double stopTime)
        {
            // This is an iterator, so this check and all later ones run only when enumeration
            // starts, not at the call. Null data also gets the start/stop message.
            if (startTime >= stopTime || data == null)
            {
                throw new ArgumentException("startTime >= stopTime");
            }

            var index = 0;
            TrolleyIMUDataPoint firstItem = null;
            TrolleyIMUDataPoint prevItem = null;
            // Readings must be in time order: the loop stops at the first reading after stopTime,
            // and both limits are inclusive.
            foreach (var item in data)
            {
                var itemTime = item.TimeStamp;
                // Counts every reading looked at, including the one that ends the loop; it is used
                // only in the error message.
                index++;
                if (itemTime > stopTime)
                {
                    // exit early
                    break;
                }
                if (itemTime >= startTime)
                {
                    if (firstItem == null)
                    {
                        firstItem = item;
                    }
                    // Each reading is handed out as soon as it is found, so the consumer already
                    // has it when a check below throws. The checks run only if enumeration reaches
                    // the end.
                    yield return item;
                    prevItem = item;
                }
            }
            // Check if we actually got any data in, sanity check
            if (firstItem == null)
            {
                throw new ArgumentException(string.Format(NumberFormatInfo.InvariantInfo,
                    "No data found for interval [{0:F3}s:{1:F3}s] in {2} items", startTime, stopTime, index));
            }
            // Check if first item is close to the promised start time
            if (Math.Abs(firstItem.TimeStamp - startTime) > 1)
            {
                // The first kept reading may lie up to 1 s after startTime. Example: startTime 10
                // with a first reading at 11.5 throws.
                throw new ArgumentException(string.Format(NumberFormatInfo.InvariantInfo,
                    "expected interval [{0:F3}s:{1:F3}s], but first item has t={2:F3}s", startTime, stopTime, firstItem.TimeStamp));
            }
            // Check if last item is close to the promised stop time
            if (Math.Abs(prevItem.TimeStamp - stopTime) > 1)
            {
                // The last kept reading has the same 1 s tolerance before stopTime.
                throw new ArgumentException(string.Format(NumberFormatInfo.InvariantInfo,
                    "expected interval [{0:F3}s:{1:F3}s], but last item has t={2:F3}s", startTime, stopTime, prevItem.TimeStamp));
            }
        }

        /// <summary>
        /// Removes reverse drive regions of the date. Works for in-place modification of 'data' by removing
        /// entries from the list. Calls RecomputeCoordinateSystem() for all data after modifications, since
        /// the modified items breaks the data consistency.
        /// </summary>
        /// <param name="data">List of elements to modify.</param>
        /// <exception cref="System.ArgumentException">data: </exception>
        public static void RemoveReverseDriveRegions(this List<TrolleyIMUDataPoint> data)
        {
            // Check input.
            if (data == null || data.Count == 0)
            {
                // Null or empty input is rejected, and the message includes data.
                throw new ArgumentException("data: " + data);
            }

            // Handle if we actually accidently use selector on unmodified odometer.
            var count = data.Count;
            // The modified odometer is normally used. If the last reading is lower than the first,
            // the values are negated so that a decreasing drive is handled as an increasing one.
            Func<TrolleyIMUDataPoint, double> selector = item => item.ModifiedOdometer;
            if (data[0].ModifiedOdometer > data[count - 1].ModifiedOdometer)
            {
                // Then we "assume" negative-positive drive instead, extraordinary but possible.
                selector = item => -item.ModifiedOdometer;
            }

            // Actual impl
            var badSectionActive = false;

            // initialize yaw to biggest possible value
            double bestValue = double.NaN;
            // Once set, bestValue is the smallest selected value of all readings after index,
            // since only lower values replace it.
            int badSectionEnd = 0;
            var badSections = new List<int[]>();
            // Walks backwards and marks a reading bad when it is not below that minimum, so kept
            // readings end strictly increasing. Example: odometers 0, 1, 2, 1.5, 1.8, 3 have
            // minimum 1.5 when index 2 is reached, so index 2 is removed and 0, 1, 1.5, 1.8, 3
            // remain. Of two equal values, the earlier is removed.
            for (var index = count - 1; index >= 0; index--)
            {
                var datapoint = data[index];
                // Every reading loses its Position, kept or removed.
                datapoint.Position = Point3D.Undefined;
                var currentValue = selector(datapoint);

                // Good behaviour (right taking driving or no prior data)?
                if (!double.IsNaN(bestValue) && currentValue >= bestValue)
                {
                    if (!badSectionActive)
                    {
                        badSectionActive = true;
                        badSectionEnd = index;
                    }
                    continue;
                }
                // A reading below the minimum becomes the new minimum and closes any open run of
                // bad readings.
                bestValue = currentValue;
                if (!badSectionActive)
                {
                    continue;
                }

                // end of bad section specified by bad value
                var start = index + 1;
                // The section runs from the reading after this one up to badSectionEnd, both
                // inclusive.
                badSections.Add(new [] { start, badSectionEnd });
                badSectionActive = false;
            }
            // A run still open at index 0 reaches the start of the list.
            if (badSectionActive)
            {
                // final bad section at start / until start
                badSections.Add(new [] { 0, badSectionEnd });
            }

            // Sections were collected from the end backwards, so they come in descending index
            // order; removing the highest first keeps the lower sections' indices valid.
            foreach (var badSection in badSections)
            {
                var start = badSection[0];
                // Example: section {2, 4} removes three readings starting at index 2.
                var length = badSection[1] - start + 1;
                data.RemoveRange(start, length);
            }
            // The data is modified, this means that the data has to be recomputed, otherwise the errors
            // will keep slowly propagating as the trajectory is computed from the offset and all.
        }

        /// <summary>
        /// Splits IMU Data into N-m buckets for a 2xN(+2m) sized buffer. If we are moving forward, we create a jump that
        /// "squeeze" the modified odometer to have the same value as the initial odometer.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="railwidth">Measurement distance between the two rails</param>
        public static void TransformOdometerToFixedSide(this IEnumerable<TrolleyIMUDataPoint> data, double railwidth)
        {
            // Uses a 1 m step.
            TransformOdometerToFixedSide(data, 1.0, railwidth);
        }

        /// <summary>
        /// Splits IMU Data into N-m buckets for a 2xN(+2m) sized buffer. If we are moving forward, we create a jump that
        /// "squeeze" the modified odometer to have the same value as the initial odometer.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="stepSize">The step size.</param>
        /// <param name="railwidth">Measurement distance between the two rails</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// dataSize;value must be higher than 10
        /// or
        /// stepSize;value must be higher than 0
        /// </exception>
        public static void TransformOdometerToFixedSide(this IEnumerable<TrolleyIMUDataPoint> data, double stepSize, double railwidth)
        {
            if (data == null)
            {
                return;
            }

            // Readings are grouped into consecutive runs. A run closes when its newest reading is
            // at least stepSize from the run's first reading in modified odometer, in either
            // direction, and the run holds at least two readings.
            var firstOriginalOdometer = double.NaN;
            // cumulativeDeltaOffset sums the extra length each closed run adds and is the starting
            // shift for the next run; cumulativeDeltaGauge holds only the latest run's gauge
            // correction, not a sum.
            var cumulativeDeltaOffset = 0.0;
            var cumulativeDeltaGauge = 0.0;

            var helperBuffer = new List<TrolleyIMUDataPoint>();
            foreach (var item in data)
            {
                if (helperBuffer.Count == 0)
                {
                    // Set property
                    firstOriginalOdometer = item.ModifiedOdometer;
                }

                helperBuffer.Add(item);
                var deltaOdometer = item.ModifiedOdometer - firstOriginalOdometer;
                // Math.Sign(d) * d is the absolute distance from the run's first reading.
                if (Math.Sign(deltaOdometer) * deltaOdometer >= stepSize && helperBuffer.Count >= 2)
                {
                    // The run is rescaled in place; readings are objects, so the changes reach
                    // data. Example with stepSize 1: odometers 0, 0.4, 0.8 and 1.1 form one run.
                    cumulativeDeltaOffset += ReScaleItems(helperBuffer, cumulativeDeltaOffset, railwidth, out var localDeltaGauge);
                    cumulativeDeltaGauge = localDeltaGauge;
                    helperBuffer.Clear();
                }
            }

            // Readings after the last closed run get the summed offset and the last run's gauge
            // correction, without rescaling; if no run closed, both are zero.
            foreach (var item in helperBuffer)
            {
                item.ModifiedOdometer += cumulativeDeltaOffset;
                item.Position = Point3D.Undefined;
                item.Gauge += cumulativeDeltaGauge;
            }
        }

        /// <summary>
        /// Rescales the items.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offsetFixedSide">The offset fixed side.</param>
        /// <param name="railwidth">Measurement distance between the two rails</param>
        /// <returns></returns>
        private static double ReScaleItems(List<TrolleyIMUDataPoint> buffer, double offsetFixedSide, double railwidth, out double deltaGauge)
        {
            // Get the positions of the four wheels
            var tdpFront = buffer[0];
            // The first and last readings stand for the run's front and back; only their vectors
            // and gauges shape the rescaling.
            var tdpBack = buffer[buffer.Count - 1];
            
            var startModifiedOdometer = tdpFront.ModifiedOdometer;
            var finalModifiedOdometer = tdpBack.ModifiedOdometer;
            
            // Assume that both front and back axes are centered on the rail, compute change in track center
            double deltaOdometer = finalModifiedOdometer - startModifiedOdometer;
            int sign = Math.Sign(deltaOdometer);
            // Half of both gauges plus railwidth is the side offset used. Example: gauges 0.000
            // and 0.002 with railwidth 1.5 give 0.751.
            var frontTrackCenter = (tdpFront.Gauge + tdpBack.Gauge + railwidth) / 2;
            deltaGauge = EstimateNarrowRadiusGaugeError(buffer);
            // Displacement of a point offset by frontTrackCenter against Right, treating the run
            // as a straight step of deltaOdometer along the front Forward while each end faces its
            // own Right. On a straight run the Right terms cancel and the length equals
            // deltaOdometer.
            var shiftingDirection = tdpFront.Right* frontTrackCenter + tdpFront.Forward*deltaOdometer - tdpBack.Right*frontTrackCenter;
            // The length takes the sign of the odometer change, so runs driven backwards stay
            // negative.
            var deltaCum = sign * shiftingDirection.Length();
            
            // offsetFixedSide shifts the run's start by what earlier runs added.
            var modifiedOdoForFixedSide = startModifiedOdometer + offsetFixedSide;
            // Fit line from focal point to where the back axes ends up
            var modifiedOdoForMovingSide = modifiedOdoForFixedSide + deltaCum;

            var newValue = -1d;

            // go over the buffer again and rescale the values
            foreach (var point in buffer)
            {
                // Each odometer is mapped linearly from the original range start..final onto the
                // new range, so the front lands on start plus offset and the back lands deltaCum
                // further on.
                newValue = LinearInterpolation.Interpolate(point.ModifiedOdometer,
                    startModifiedOdometer, finalModifiedOdometer, modifiedOdoForFixedSide, modifiedOdoForMovingSide);
                point.ModifiedOdometer = newValue;
                // The gauge correction is added to every reading in the run.
                point.Gauge += deltaGauge; 
                point.Position = Point3D.Undefined;
            }

            // Returns the length this run gains over the measured odometer, which is 0 on a
            // straight run. Example: d = 1.000 and deltaCum = 1.003 return 0.003.
            return deltaCum - deltaOdometer;
        }

        /// <summary>
        /// Approximate deviatin in measured trolley gauge (non-verticality) per unit distance
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private static double EstimateNarrowRadiusGaugeError(List<TrolleyIMUDataPoint> buffer)
        {
            // Test if going into .. something wrong: estimate gauge error based on turn radius
            const double maxTurnRadius = 10;
            // Yaw is fitted against the raw odometer of every reading in the buffer.
            int count = buffer.Count;
            // assemble original angle data, correct overflow,
            // estimate underestimation based on radius    
            var originalAngles = new double[count];
            var offsets = new double[count];
            for (var i = 0; i < count; i++)
            {
                var point = buffer[i];
                // compute gauge error based on yaw change rate
                offsets[i] = point.UnmodifiedOdometer;
                originalAngles[i] = point.Yaw;
            }

            // make sure yaw is continuous
            var correctionCycles = 0;
            // Removes 2π jumps. correctionCycles counts the turns added so far, and the previous
            // raw yaw is recovered by undoing them before comparing. Example: raw yaws 3.1 then
            // -3.1 differ by -6.2, so one turn is added and the second becomes about 3.18.
            for (var i = 1; i < originalAngles.Length; i++)
            {
                var diff = originalAngles[i] - (originalAngles[i - 1] - correctionCycles * Math.PI * 2);
                if (Math.Abs(diff) > Math.PI)
                {
                    correctionCycles += -Math.Sign(diff);
                }
                originalAngles[i] += correctionCycles * Math.PI * 2;
            }
                    
            // The slope is the yaw change per metre of raw odometer, so its inverse is the turn
            // radius.
            var linearRegression = new LinearRegression(offsets, originalAngles);
            var estimatedRadius = Math.Abs(1 / linearRegression.Slope);
            // No turn (slope 0, so an infinite radius) or a radius under 10 m gives no correction.
            if (double.IsInfinity(estimatedRadius) || Math.Abs(estimatedRadius) < maxTurnRadius)
            {
                return 0;
            }
            // The sagitta of a chord with half-length HalfTrolleyLength on a circle of that
            // radius. Example: radius 20 m gives 20 - sqrt(400 - 0.16) ≈ 0.004 m.
            var expectedGaugeChange = (estimatedRadius - Math.Sqrt(estimatedRadius * estimatedRadius - HalfTrolleyLength * HalfTrolleyLength));
            // The sign is opposite to the yaw slope, so the correction depends on which way the
            // track turns.
            return -Math.Sign(linearRegression.Slope) * expectedGaugeChange;
        }

        /// <summary>
        /// Attempt to correct IMU trajectory in two ways:
        /// 
        ///  1. Correct roll, pitch yaw with a rotation matrix
        ///  2. Correct the odometer value by a factor
        /// </summary>
        public static void LinearCorrections(this IEnumerable<TrolleyIMUDataPoint> data, Matrix3D rotation, double odoScale, double tstart)
        {
            if (data == null)
            {
                return;
            }
            // odoStart is the modified odometer of the first reading at or after tstart, and it is
            // the fixed point of the scaling.
            double odoStart = double.NaN;
            bool notSeenStart = true;
            
            foreach (var item in data)
            {
                // Readings before tstart keep their values. A NaN tstart makes this comparison
                // false, so then every reading is corrected.
                if (item.TimeStamp < tstart)
                {
                    continue;
                }
                if (notSeenStart)
                {
                    notSeenStart = false;
                    // a small error results from this
                    odoStart = item.ModifiedOdometer;
                }

                // Throws if the rotation's determinant is not 1 within 1e-6; readings already
                // handled stay changed.
                item.RotateCoordinates(rotation);
                // Scales the distance from odoStart. Example: odoScale 1.01, odoStart 100 and
                // odometer 200 give 201; the first reading is unchanged.
                item.ModifiedOdometer = odoScale * (item.ModifiedOdometer - odoStart) + odoStart;
                item.Position = Point3D.Undefined;
            }
              
            // data no longer valid, compute trajectory
        }
        /// <summary>
        /// Attempt to correct IMU trajectory in two ways:
        /// 
        ///  1. Correct roll, pitch yaw with a rotation matrix
        ///  2. Correct the odometer value by a factor
        /// </summary>
        public static void LinearCorrections(this IEnumerable<TrolleyIMUDataPoint> data, Matrix3D rotation, double odoScale)
        {
            // A NaN start time applies the corrections to all readings.
            LinearCorrections(data,rotation,odoScale,Double.NaN); 
        }

        /// <summary>
        /// Offsets the yaw of the current datapoint. This is useful for handling when horizontal curve, the idea is
        /// to find the difference between the head and tail. This difference is the smallest remaining curve, once
        /// this is removed we can interpolate the remains.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="offsetYaw">The offset yaw.</param>
        public static void YawCorrections(this IEnumerable<TrolleyIMUDataPoint> data, double offsetYaw)
        {
            if (data == null)
            {
                return;
            }

            foreach (var item in data)
            {
                // Rotates Right and Forward about each reading's own Up, so Up is unchanged and
                // the three stay orthogonal.
                var rotationMatrix = Matrix3D.Rotate(item.Up, offsetYaw);
                item.Right = rotationMatrix * item.Right;
                item.Forward = rotationMatrix * item.Forward;
                item.Position = Point3D.Undefined;
            }
        }

        /// <summary>
        /// Offsets the pitch of the current datapoint around the right-axis.
        /// 
        /// To correct for the elevation change over corners 
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="offsetPitch">The offset pitch.</param>
        public static void PitchCorrections(this IEnumerable<TrolleyIMUDataPoint> data, double offsetPitch)
        {
            if (data == null)
            {
                return;
            }
            
            foreach (var item in data)
            {
                // Rotates about each reading's own Right, which itself stays unchanged.
                var rotationMatrix = Matrix3D.Rotate(item.Right, offsetPitch);
                item.Forward = rotationMatrix * item.Forward;
                item.Up = rotationMatrix * item.Up;    
                item.Position = Point3D.Undefined;
            }
        }

        /// <summary>
        /// Offsets the roll of the current datapoint around the forward-axis.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="offsetRoll">The offset roll.</param>
        public static void RollCorrections(this IEnumerable<TrolleyIMUDataPoint> data, double offsetRoll)
        {
            if (data == null)
            {
                return;
            }

            foreach (var item in data)
            {
                // Rotates about each reading's own Forward, which itself stays unchanged.
                var rotationMatrix = Matrix3D.Rotate(item.Forward, offsetRoll);
                item.Right = rotationMatrix * item.Right;
                item.Up = rotationMatrix * item.Up;
                item.Position = Point3D.Undefined;
            }
        }

        /// <summary>
        /// Projects the trajectory for each datapoint in the IMU trajectory via FrontToEnd.
        /// </summary>
        /// <param name="data">The data-set.</param>
        public static void LinearForwardTrajectory(this IEnumerable<TrolleyIMUDataPoint> data)
        {
            // Positions start at the origin.
            LinearForwardTrajectory(data,new Vector3D(0.0,0.0,0.0)); 
        }
        /// <summary>
        /// Projects the trajectory for each datapoint in the IMU trajectory via FrontToEnd with given offset.
        /// </summary>
        /// <param name="data">The data-set.</param>
        /// <param name="offset">Offset from first point</param>
        public static void LinearForwardTrajectory(this IEnumerable<TrolleyIMUDataPoint> data, Vector3D offset)
        {
            if (data == null)
            {
                return;
            }

            // Positions come only from the modified odometer and the Forward directions; any
            // earlier Position values are overwritten.
            var currentPoint = new Point3D(0, 0, 0);
            var firstItem = true;
            TrolleyIMUDataPoint previousItem = null;
            var previousForward = Vector3D.Undefined;

            foreach (var item in data)
            {
                // set the first point to the origin
                if (firstItem)
                {
                    firstItem = false;
                    // offset is added to every position and is not accumulated.
                    item.Position = currentPoint + offset;
                    previousItem = item;
                    previousForward = item.Forward;
                    continue;
                }

                // Since the different axes have different positions, linearly interpolating between the two
                // coordinates is a good choice, as it does not assume the axles follow the same path.
                var deltaModifiedOdometer = item.ModifiedOdometer - previousItem.ModifiedOdometer;

                var currentForward = item.Forward;
                // Trapezoid step: half the odometer change along the previous Forward and half
                // along the current one. Example: a 1 m change with previous Forward (0,1,0) and
                // current (1,0,0) moves the point by (0.5, 0.5, 0).
                currentPoint += (previousForward.ScaleToLength(deltaModifiedOdometer / 2))
                                + (currentForward.ScaleToLength(deltaModifiedOdometer / 2));

                item.Position = currentPoint + offset;
                previousItem = item;
                previousForward = currentForward;
            }
        }

        /// <summary>
        /// Projects the trajectory for each datapoint in the IMU trajectory via Forward-BackwardTrajectory.
        /// </summary>
        /// <param name="data">The data-set.</param>
        /// <param name="odometerValues">The target odometer values for each pair of the FB-vector.</param>
        /// <param name="targetOffsets">The FB-vectors corresponding to the target odometer values</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException">Too little target values, not the same number of odometer and vector, 
        /// or not ascending odometer values</exception>
        public static void ForwardBackwardTrajectory(this IEnumerable<TrolleyIMUDataPoint> data, double[] odometerValues, Vector3D[] targetOffsets)
        {
            // Positions must already be integrated, because each correction is added to the
            // existing Position.
            if (data == null || odometerValues == null || targetOffsets == null)
            {
                throw new ArgumentNullException();
            }
            var noTargets = odometerValues.Length;
            // At least two fix points are needed to interpolate between.
            if (noTargets < 2)
            {
                throw new ArgumentException("not enough fix points, got " + noTargets);
            }
            if (targetOffsets.Length != noTargets)
            {
                throw new ArgumentException("got " + noTargets + " odometer targets but " + targetOffsets.Length + " offset vectors");
            }

            // ensure that odometer is in ascending order, also reverse target offsets
            if (odometerValues[0] > odometerValues[noTargets-1])
            {
                // senses don't match, reverse
                odometerValues = odometerValues.Reverse().ToArray();
                // Both arrays are reversed together, so each offset stays paired with its
                // odometer.
                targetOffsets = targetOffsets.Reverse().ToArray();
            }

            // check monotonic ascending odometer values (otherwise the binary search logic will fail)
            for (int i = 1; i < noTargets; i++)
            {
                // Values must be strictly ascending; equal neighbours would also leave a
                // zero-width interpolation interval.
                if (odometerValues[i-1] >= odometerValues[i] )
                {
                    throw new ArgumentException("odometer values not in ascending order");
                }
            }                

            // make correction to point as function of offset value
            foreach (var item in data)
            {
                // Each reading is corrected by its modified odometer, not by time.
                var correction = ComputeForwardBackwardOffset(item.ModifiedOdometer, odometerValues,
                    targetOffsets);
                item.Position = item.Position + correction;
            }
        }

        /// <summary>
        /// Computes an offset vector based on the given odometer and the target values for the odometer with corresponding offset vectors;
        /// basically a linear interpolation between the two neighbour target odometer values, but with only using the latter as basis for interpolation,
        /// i.e. also for the odometer you are reading (same as in LinearForwardTrajectory).
        /// </summary>
        /// <param name="odometer">The FB-position of the sighting.</param>
        /// <param name="targetOdometerValues">The target odometer values.</param>
        /// <param name="targetOffsets">The FB-vectors corresponding to the target odometer values.</param>
        /// <returns></returns>
        private static Vector3D ComputeForwardBackwardOffset(double odometer, double[] targetOdometerValues, Vector3D[] targetOffsets)
        {
            // Odometers outside the target range get the nearest end's offset unchanged.
            if (odometer <= targetOdometerValues[0])
            {
                return targetOffsets[0];
            }

            var noValues = targetOdometerValues.Length;
            if (odometer >= targetOdometerValues[noValues - 1])
            {
                return targetOffsets[noValues-1];
            }

            // fwIndex is used as the target at or before the odometer, with fwIndex + 1 after it;
            // the end checks above keep both inside the array.
            var fwIndex = ArrayUtils.BinarySearchIndexBefore(targetOdometerValues, odometer);
            
            var leftValue = targetOdometerValues[fwIndex];
            var rightValue = targetOdometerValues[fwIndex + 1];

            // interpolate linearly between the two nearest points
            var percentLeft = (rightValue - odometer) / (rightValue - leftValue);
            // Each end is weighted by the distance to the other end. Example: targets 0 and 10
            // with odometer 4 give 0.6 of the first offset and 0.4 of the second.
            var percentRight = 1 - percentLeft;
            
            return percentLeft * targetOffsets[fwIndex] + percentRight * targetOffsets[fwIndex + 1];
        }
    }
}
