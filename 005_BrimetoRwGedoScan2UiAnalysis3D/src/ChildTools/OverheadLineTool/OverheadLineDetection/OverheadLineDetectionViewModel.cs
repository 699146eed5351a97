/*
 * Holds the settings for one detection run: which directions to trace, and whether each direction
 * is length-limited and by how much. It also imports a line from a CSV file the user picks.
 * Turning a limit on or off sets its distance to 100 or 0, and the validator then checks both
 * distances. The import reads the file on a long-running background task while IsBusy is true. It
 * parses each row as x, y, z with an optional point type and publishes the result through
 * ImportedLine, which becomes null when a row is rejected.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.Win32;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.CsvFiles;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineDetection
{
    public class OverheadLineDetectionViewModel : ValidatableViewModelBase<OverheadLineDetectionViewModel>
    {
        public bool IsBusy
        {
            get => _isBusy;
            // Only the import toggles this, around its background task.
            private set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }

        public bool DetectionFailed
        {
            get => _detectionFailed;
            set
            {
                if (_detectionFailed != value)
                {
                    _detectionFailed = value;
                    OnPropertyChanged(nameof(DetectionFailed));
                }
            }
        }

        public OverheadLine ImportedLine
        {
            get => _importedLine;
            set
            {
                if (_importedLine != value)
                {
                    _importedLine = value;
                    OnPropertyChanged(nameof(ImportedLine));
                }
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value != _isVisible)
                {
                    _isVisible = value;
                    // Showing the panel again clears any earlier failure flag; hiding it leaves
                    // the flag as it is.
                    if (value)
                    {
                        DetectionFailed = false;
                    }

                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        public bool DetectForward
        {
            get => _detectForward;
            set
            {
                if (_detectForward != value)
                {
                    _detectForward = value;
                    OnPropertyChanged(nameof(DetectForward));
                }
            }
        }

        public bool DetectBackward
        {
            get => _detectBackward;
            set
            {
                if (_detectBackward != value)
                {
                    _detectBackward = value;
                    OnPropertyChanged(nameof(DetectBackward));
                }
            }
        }

        /// <summary>
        /// These are plain auto-properties without change notification, so they have to be set
        /// before a view binds to them, as the object initializers in OverheadLineDetectionFinished
        /// do.
        /// </summary>
        public bool EnableDetectionBackward { get; set; }

        public bool EnableDetectionForward { get; set; }

        public string TrackHeader { get; set; }

        public bool SetBackwardsLimit
        {
            get => _setBackwardsLimit;
            set
            {
                if (value != _setBackwardsLimit)
                {
                    _setBackwardsLimit = value;
                    // Disabling the limit writes 0, which the detector reads as no limit; enabling
                    // it starts from 100.
                    if (!value)
                    {
                        DistanceBackward = 0;
                    }
                    else
                    {
                        DistanceBackward = 100;
                    }

                    OnPropertyChanged(nameof(SetBackwardsLimit));
                }
            }
        }

        public bool SetForwardLimit
        {
            get => _setForwardLimit;
            set
            {
                if (value != _setForwardLimit)
                {
                    _setForwardLimit = value;
                    if (!value)
                    {
                        DistanceForward = 0;
                    }
                    else
                    {
                        DistanceForward = 100;
                    }

                    OnPropertyChanged(nameof(SetForwardLimit));
                }
            }
        }

        public double DistanceForward
        {
            get => _distanceForward;
            set
            {
                // A change within 1e-6 of the stored value is ignored and raises no notification.
                if (Math.Abs(_distanceForward - value) > 1e-6)
                {
                    _distanceForward = value;
                    OnPropertyChanged(nameof(DistanceForward));
                }
            }
        }

        public double DistanceBackward
        {
            get => _distanceBackward;
            set
            {
                if (Math.Abs(_distanceBackward - value) > 1e-6)
                {
                    _distanceBackward = value;
                    OnPropertyChanged(nameof(DistanceBackward));
                }
            }
        }

        public OverheadLineDetectionViewModel()
        {
            // The defaults go through the setters: both directions are traced, both can be toggled
            // and the panel starts visible, while the limits stay off with distances of 0.
            DetectForward = true;
            DetectBackward = true;
            EnableDetectionBackward = true;
            EnableDetectionForward = true;
            IsVisible = true;
        }

        public AsyncCommandBase ImportCommand => _importCommand ?? (_importCommand = new DelegateAsyncCommand(ImportExecuteAsync, nameof(ImportCommand)));

        async Task ImportExecuteAsync(object parameter, CancellationToken cancel)
        {
            // A cancelled file dialog leaves filename empty, and the import ends without touching
            // ImportedLine or IsBusy.
            Dialogs.OpenFile("CSV files|*.csv", out var filename);

            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            IsBusy = true;
            try
            {
                // LongRunning hints at a dedicated thread for the file read so the UI stays
                // responsive; the finally clears IsBusy even if parsing throws.
                ImportedLine = await Task.Factory.StartNew(() => ImportOverheadLine(filename), TaskCreationOptions.LongRunning);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private OverheadLine ImportOverheadLine(string filename)
        {
            double x = 0;
            double y = 0;
            double z = 0;

            var points = new System.Collections.Generic.List<Point3D>();
            var controlPoints = new System.Collections.Generic.List<OverheadLinePoint>();

            // Coordinates are parsed with the ASCII export style of the current distance unit
            // system, so the file has to match that notation.
            var units = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Meter);

            // Separate counters give each point type its own numbering: the first control-type row
            // becomes I0 and the next becomes I1, whatever Point or Surface rows come in between.
            int pIndex = 0;
            int iIndex = 0;
            int cIndex = 0;

            using (var reader = new CsvStreamReader(filename))
            {
                foreach (var item in reader.ReadCsvItems())
                {
                    // A row with fewer than three fields or any unparsable coordinate rejects the
                    // whole file. The message is shown through the UI dispatcher because this runs
                    // on a worker, and null is returned.
                    if (item.Length < 3 || !units.TryParse(item[0], out x) || !units.TryParse(item[1], out y) || !units.TryParse(item[2], out z))
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() => { Dialogs.Show(Localizer.Get("InvalidDataException/Message"), Localizer.Get("InvalidDataException/Header")); });
                        return null;
                    }

                    // A fourth field that parses as an integer makes the row a named, typed
                    // control point; a missing or non-integer fourth field makes it a plain line
                    // point.
                    if (item.Length > 3 && int.TryParse(item[3], out var typeValue))
                    {
                        OverheadLinePoint point;
                        var type = (OverheadLinePointType)typeValue;

                        switch (type)
                        {
                            case OverheadLinePointType.Point:
                                point = new OverheadLinePoint($"P{pIndex}", type, new Point3D(x, y, z));
                                pIndex++;
                                break;

                            case OverheadLinePointType.Control:
                                point = new OverheadLinePoint($"I{iIndex}", type, new Point3D(x, y, z));
                                iIndex++;
                                break;

                            case OverheadLinePointType.Surface:
                                point = new OverheadLinePoint($"C{cIndex}", type, new Point3D(x, y, z));
                                cIndex++;
                                break;

                            default:
                                // An integer outside the known types throws, and the exception
                                // surfaces through the await in ImportExecuteAsync after IsBusy is
                                // cleared.
                                throw new System.ComponentModel.InvalidEnumArgumentException("Unknown overhead line point type");
                        }

                        controlPoints.Add(point);
                    }
                    else
                    {
                        points.Add(new Point3D(x, y, z));
                    }
                }
            }

            // The plain points and the typed control points go to the line as separate lists,
            // together with TrackHeader.
            return new OverheadLine(points, controlPoints, TrackHeader);
        }

        /// <summary>
        /// Both distances are checked, including the distance of a direction that is switched off.
        /// </summary>
        protected override IValidator<OverheadLineDetectionViewModel> Validator()
        {
            return new OverheadLineDetectionValidator();
        }

        #region Fields

        private bool _detectForward;
        private bool _detectBackward;
        private double _distanceForward;
        private double _distanceBackward;
        private bool _isVisible;
        private bool _setBackwardsLimit;
        private bool _setForwardLimit;
        private AsyncCommandBase _importCommand;
        private bool _isBusy;
        private OverheadLine _importedLine;
        private bool _detectionFailed;

        #endregion Fields
    }
}
