/*
 * Runs the automatic track-following loop behind the dialog and gives the view its live plots and
 * a stop command. Loading the view starts a long-running background task. The task repeatedly adds
 * the current result to the shared track data, predicts the next point from that data and detects
 * rails there. It stops when cancelled or when a result is invalid, then closes the dialog. Every
 * change to the track data and plots goes through the dispatcher captured at construction, while
 * prediction and detection run on the background thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using OxyPlot;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.GedoScan2.Core.RailDetection.Predict;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.DetectionDialog
{
    public class AutomaticDetectionViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Sets how many recent results seed the plots and the bound of the plot queues.
        /// </summary>
        private const int MaxItemsToPlot = 25;

        private readonly Dispatcher _dispatcher;
        private readonly RailDetector _detector;
        private readonly TrackPredictor _predictor;
        private readonly Window _dialog;

        private readonly CancellationTokenSource _cts;
        private readonly AutomaticDetectionPlotModel _plots;

        private volatile bool _isDisposed;
        private CommandBase _stopCommand;
        private Task _detectionTask;
        private double _currentConfidence;

        [Obsolete("Designer only!")]
        public AutomaticDetectionViewModel()
        {
            _cts = new CancellationTokenSource();
            _plots = new AutomaticDetectionPlotModel(1.435, 0.5, MaxItemsToPlot, 3.0);
            TrackData = new ObservableCollection<DetectionResult>();

            // Forty items exceed MaxItemsToPlot, so the designer preview shows an already scrolled
            // chart.
            for (var i = 0; i < 40; i++)
            {
                var item = new DesignTimeDetectionResult();
                TrackData.Add(item);
                _plots.Update(item);
            }

            CurrentDetectionResult = new DesignTimeDetectionResult();
            _plots.Update(CurrentDetectionResult);
            CurrentConfidence = CurrentDetectionResult.Confidence;
        }

        public AutomaticDetectionViewModel(TrackDetectorTool trackDetectorTool, Window dialog)
        {
            var settings = trackDetectorTool.Settings;

            // Captured on the constructing thread; the background loop uses it for every change to
            // TrackData, the plots and the dialog.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _detector = trackDetectorTool.GetDetector();

            // important to create new instance for predictor as tool.Predictor tracks all points for the track equation not just the detected points 
            _predictor = new TrackPredictor(trackDetectorTool.Settings);

            _dialog = dialog;
            _cts = new CancellationTokenSource();

            _plots = new AutomaticDetectionPlotModel(settings.ReferenceGauge, settings.AutomationThreshold, MaxItemsToPlot, settings.StepSize);

            TrackData = trackDetectorTool.TrackData;
            // The loop starts from this result, so it is required.
            CurrentDetectionResult = trackDetectorTool.DetectionResult ?? throw new InvalidOperationException();

            // Automation can start only from a result with no issue or one that is merely
            // unlikely; anything else is rejected before a task exists.
            switch (CurrentDetectionResult.Issue)
            {
                case TrackDetectionIssue.None:
                case TrackDetectionIssue.Unlikely:
                {
                    var items = new List<DetectionResult>(_plots.MaxItemsToPlot);

                    // Walks back from the newest entry, collecting at most MaxItemsToPlot results.
                    // It then reverses them so the plots are fed in recorded order and the x
                    // indices rise with it.
                    for (int i = TrackData.Count - 1; i >= 0; i--)
                    {
                        items.Add(TrackData[i]);

                        if (items.Count >= _plots.MaxItemsToPlot)
                            break;
                    }

                    items.Reverse();

                    foreach (var item in items)
                    {
                        _plots.Update(item);
                    }

                    break;
                }

                default:
                    throw new ArgumentException("current detection result has error");
            }
        }

        public ObservableCollection<DetectionResult> TrackData { get; }
        public DetectionResult CurrentDetectionResult { get; private set; }

        public bool IsDisposed => _isDisposed;

        public double CurrentConfidence
        {
            get => _currentConfidence;
            set
            {
                _currentConfidence = value;
                OnPropertyChanged();
            }
        }

        public PlotModel GraphPlotModel => _plots.GraphPlotModel;
        public PlotModel TrackPlotModel => _plots.TrackPlotModel;

        public CommandBase StopCommand => _stopCommand ?? (_stopCommand = new DelegateAsyncCommand(StopExecuteAsync, StopCanExecute, nameof(StopCommand)));

        private bool StopCanExecute(object parameter)
        {
            // Returns false once a stop was requested or the model was disposed, so the stop
            // button disables after one use.
            return !_isDisposed && !_cts.IsCancellationRequested;
        }

        private async Task StopExecuteAsync(object parameter, CancellationToken ct)
        {
            await StopAndWaitForCompletionAsync();
        }

        public override void OnLoaded(object sender)
        {
            // LongRunning hints that the blocking loop should get its own thread instead of a pool
            // thread.
            _detectionTask = Task.Factory.StartNew(DetectionTask, TaskCreationOptions.LongRunning);

            base.OnLoaded(sender);
        }

        public async Task StopAndWaitForCompletionAsync()
        {
            // After Dispose, the token source and task have been released, so a stop does nothing.
            if (_isDisposed)
                return;

            // Cancellation is checked only between iterations, so the await below lasts until the
            // current detection returns; an exception thrown by the loop surfaces at that await.
            _cts.Cancel();

            StopCommand.RaiseCanExecuteChanged();

            await _detectionTask;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            _isDisposed = true;

            _detector?.Dispose();
            _cts?.Dispose();
            _detectionTask?.Dispose();

            GC.SuppressFinalize(this);
        }

        private void DetectionTask()
        {
            var ct = _cts.Token;

            try
            {
                DetectionResult result;

                // The first pass adds the result the dialog opened with, and each later pass adds
                // the one detected in the previous pass. A result that ends the loop, whether
                // invalid or produced just before cancellation, is stored in
                // CurrentDetectionResult but never added.
                do
                {
                    // continue with given result for automation even if confidence is too low
                    AddItem(CurrentDetectionResult);

                    // AddItem's synchronous Invoke has already appended the item, so the
                    // prediction includes the latest point.
                    var predicted = _predictor.PredictPoint(TrackData);
                    result = _detector.DetectRailsAt(predicted, false);

                    CurrentDetectionResult = result;

                } while (!ct.IsCancellationRequested && result.IsValid);
            }
            finally
            {
                // Runs after cancellation, an invalid result or an exception; BeginInvoke queues
                // the close without blocking the worker.
                _dispatcher.BeginInvoke(new Action(() => _dialog.Close()));
            }
        }

        private void AddItem(DetectionResult item)
        {
            // Any other issue throws, which ends the loop and leads through the finally block to
            // the dialog closing.
            switch (item.Issue)
            {
                case TrackDetectionIssue.None:
                case TrackDetectionIssue.Unlikely:
                {
                    // Invoke blocks the worker until the UI thread has applied the update, keeping
                    // the collection, confidence and plots in step with the loop.
                    _dispatcher.Invoke(new Action(() =>
                    {
                        TrackData.Add(item);
                        CurrentConfidence = item.Confidence;
                        _plots.Update(item);
                    }));

                    break;
                }

                default:
                    throw new ArgumentException("detection result has error");
            }
        }
    }
}
