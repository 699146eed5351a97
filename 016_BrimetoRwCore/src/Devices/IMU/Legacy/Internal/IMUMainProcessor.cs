/*
 * Runs the main correction stage on preprocessed trolley samples. The odometer is moved to the
 * fixed rail side once and a forward trajectory is integrated. When the task list asks for fix
 * points, the trajectory is then synchronized to the reference points, either through the legacy
 * fix point grid or through the distant reference point fit. The two static entry points differ
 * only in that choice: each builds a fresh processor, runs it once and returns the translation and
 * line statistics. The task list is shared state, and its flags and progress are changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Devices.IMU.Legacy.Internal;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.IMU.Processing.Internal;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU.Legacy.Internal
{
    /// <summary>
    /// Result bundle of the synchronization translation and per-line statistics. When no fix points
    /// were needed, the translation stays default and the list empty.
    /// </summary>
    internal struct IMUMainProcessingInfo
    {
        internal readonly Vector3D Translation;
        internal readonly List<IMULineStatistics> LineInfo;

        internal IMUMainProcessingInfo(Vector3D translation, List<IMULineStatistics> lineInfo)
        {
            LineInfo = lineInfo;
            Translation = translation;
        }
    }

    internal class IMUMainProcessor
    {
        // IMMUTABLE
        private readonly List<TrolleyIMUDataPoint> _rawData;
        private readonly IMUPreprocessingInfo _prepInfo;
        private readonly ProcessingTaskList _taskList;
        private readonly List<IMULineStatistics> _lineInfo;

        private Vector3D _translation;

        internal static IMUMainProcessingInfo ProcessDataWithLegacyFixPointGrid(List<TrolleyIMUDataPoint> data, IMUPreprocessingInfo prepInfo, ProcessingTaskList taskList)
        {
            var processor = new IMUMainProcessor(data, prepInfo, taskList);
            processor.DoProcessing(false);
            return new IMUMainProcessingInfo(processor._translation, processor._lineInfo);
        }

        public static IMUMainProcessingInfo ProcessDataWithDistantRefPoints(List<TrolleyIMUDataPoint> data, IMUPreprocessingInfo prepInfo, ProcessingTaskList taskList)
        {
            var processor = new IMUMainProcessor(data, prepInfo, taskList);
            processor.DoProcessing(true);
            return new IMUMainProcessingInfo(processor._translation, processor._lineInfo);
        }

        private IMUMainProcessor(List<TrolleyIMUDataPoint> data, IMUPreprocessingInfo prepInfo, ProcessingTaskList taskList)
        {
            _rawData = data;
            _prepInfo = prepInfo;
            _taskList = taskList;
            _lineInfo = new List<IMULineStatistics>();
        }

        /// <summary>
        /// Each call adds 10 progress for the odometer step, 10 for synchronization when fix points
        /// are needed, and 10 at the end, so 20 or 30 in total.
        /// </summary>
        private void DoProcessing(bool newDistantRefPointSync)
        {
            TransformOdometer();
            if (_taskList.FixpointsNeeded())
            {
                if(newDistantRefPointSync)
                {
                    SynchronizeWithDistantRefPoints();
                }
                else
                { 
                    LegacyFixPointGridSynchronization();
                }
                _taskList.Progress += 10;
            }

            // Setting both flags after synchronization means later grid corrections on this task
            // list run with rotation and scaling on.
            _taskList.RotateTrajectory = true;
            _taskList.ScaleOdometer = true;
            _taskList.Progress += 10;
        }

        /// <summary>
        /// The task flag makes the odometer transform run only once per task list, while the
        /// forward trajectory is recomputed on every call.
        /// </summary>
        private void TransformOdometer()
        {
            if (!_taskList.TransformOdometer)
            {
                // remember gauge offset
                double[] gaugeOffsets = _prepInfo.ReferencePoints.Select(p => p.IMUData.Gauge).ToArray();

                // The gauges are read before the transform and handed back to each reference point
                // after it. Index i matches because the array was built from the same list in the
                // same order.
                IMUTrajectory.TransformOdometerToFixedSide(_rawData, 0.036);

                // re-include gauge offset
                for (int i = 0; i < _prepInfo.ReferencePoints.Count; i++)
                {
                    _prepInfo.ReferencePoints[i].IncludeGaugeOffset(gaugeOffsets[i]);
                }

                _taskList.TransformOdometer = true;
            }
            IMUTrajectory.LinearForwardTrajectory(_rawData);
            _taskList.Progress += 10;
        }

        private void LegacyFixPointGridSynchronization()
        {
            
            FixPointGrid grid = new FixPointGrid(_prepInfo.ReferencePoints);
            grid.LinearCorrection(_taskList.ScaleOdometer, _taskList.RotateTrajectory);
            FixPointGrid.TransformData(_rawData, grid);

            // The trajectory is integrated again, now with the grid's translation, after the grid
            // transform has changed the samples.
            IMUTrajectory.LinearForwardTrajectory(_rawData, grid.Translation);

            _translation = grid.Translation;

            List<IMULineStatistics> stats = grid.GetStatistics();
            // The grid may return no statistics, in which case the line list stays empty.
            if (stats != null)
            {
                _lineInfo.AddRange(stats);
            }

        }

        private void SynchronizeWithDistantRefPoints()
        {
            var refSync = new DistantReferencePointSynchronization(_prepInfo.ReferencePoints);
            refSync.TransformData(_rawData);
            // The translation is the first sample's position after transformation, taken as a
            // vector from the origin, so at least one sample is needed.
            _translation = new Vector3D(default(Point3D), _rawData[0].Position);

            _lineInfo.AddRange(refSync.EnumerateLineStatistics());

        }
    }
}
