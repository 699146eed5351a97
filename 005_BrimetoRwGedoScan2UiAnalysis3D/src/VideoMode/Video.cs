/*
 * Moves the camera along a track as a video. Start builds the instance on the calling thread,
 * waits 3000 ms on a thread-pool task, then starts a DispatcherTimer on the caller's dispatcher.
 * Each tick centres the point cloud view on the current local chainage and advances it by a fixed
 * step, until the chainage leaves the track's station range.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.VideoMode
{
    /// <summary> 
    ///  Class is responsible for setting cams chainage continuously in Analysis 3D's video mode.
    /// </summary>
    internal class Video
    {
        private const int FramesPerSecond = 20;

        /// <summary>
        /// Give the 3D scene more time to load.
        /// </summary>
        private const int InitialDelayMs = 3000;

        private readonly BSplineTrack _track;
        private readonly PointCloud3DViewModel _pointCloud3DViewModel;

        private readonly TimeSpan _tickInterval;
        private readonly Dispatcher _dispatcher;
        private readonly double _videoChainageOffset;

        private double _videoChainage;

        /// <summary>
        /// This function configures the timer to simulate continuous cams chainage changes over the track. It activates video mode after a delay.
        ///
        /// Takes in track and sets camera position depending on speed.
        /// </summary>
        public static void Start(BSplineTrack track, PointCloud3DViewModel pointCloud3DViewModel, double metersPerSecond)
        {
            // The returned task is discarded, so Start returns at once and nothing here observes a
            // failure of the delayed start.
            _ = Task.Run(new Video(track, pointCloud3DViewModel, metersPerSecond).StartWithDelayAsync);
        }

        internal Video(BSplineTrack track, PointCloud3DViewModel pointCloud3DViewModel, double metersPerSecond)
        {
            if (track == null || pointCloud3DViewModel == null)
            {
                throw new ArgumentNullException();
            }
            _track = track;
            _pointCloud3DViewModel = pointCloud3DViewModel;

            // 50 ms is 1000 / FramesPerSecond, which keeps the per-tick step consistent with the
            // requested speed.
            _tickInterval = TimeSpan.FromMilliseconds(50);
            // The constructor runs on the thread that calls Start, so the ticks are raised on that
            // thread's dispatcher even though the delay runs on the thread pool.
            _dispatcher = Dispatcher.CurrentDispatcher;

            // For example, 10 m/s gives a step of 0.5 per tick, and 20 ticks a second cover 10
            // metres.
            _videoChainageOffset = metersPerSecond / FramesPerSecond;
            _videoChainage = track.LocalBeginStation;
        }

        internal async Task StartWithDelayAsync()
        {
            await Task.Delay(InitialDelayMs);
            new DispatcherTimer(_tickInterval, DispatcherPriority.Normal, TimerTick, _dispatcher).Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            var videoChainage = _videoChainage;
            // Once the chainage passes LocalEndStation, the timer stops itself; a negative speed
            // instead drops the chainage below LocalBeginStation after the first tick.
            if (_track is not null && videoChainage >= _track.LocalBeginStation && videoChainage <= _track.LocalEndStation)
            {
                _pointCloud3DViewModel.CenterOnLocalChainage(videoChainage);
                _videoChainage = _videoChainage + _videoChainageOffset;
            }
            else
            {
                ((DispatcherTimer)sender).Stop();
            }

        }
    }
}
