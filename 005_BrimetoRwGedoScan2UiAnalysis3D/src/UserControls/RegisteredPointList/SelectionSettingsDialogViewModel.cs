/*
 * Builds a filtered subset of an analysis's registered points and hands it to a callback supplied
 * by the caller. The constructor fills the code and track choice lists from the points and records
 * the opening time as the date baseline. ApplyExecute starts from every point and narrows the list
 * by each criterion that is set, in this order: code, track, point-number range, then creation
 * date. It always passes the add-to-selection flag along, so the caller decides whether to merge
 * or replace.
 */
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Point2PointMeasurement;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.RegisteredPointList
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Wpf.Core.Commands;
    using Wpf.Core.Localization;
    using Wpf.Core.ViewModels;

    public class SelectionSettingsDialogViewModel : ViewModelBase
    {
        private string _selectedCode;
        private bool _addToCurrentSelection;

        private string _selectedTrack;
        private readonly Action<bool, IList<RegisteredPoint>> _applyAction;
        private CommandBase _applyCommand;
        private readonly IList<RegisteredPoint> _registeredPoints;
        private DateTime _date;
        private readonly DateTime _startingDate;

        public ObservableCollection<string> Codes { get; }

        public ObservableCollection<string> TrackNames { get; }

        public DynamicPointSearchViewModel PointNumberSearchStart { get; }
        public DynamicPointSearchViewModel PointNumberSearchEnd { get; }

        public string SelectedTrack
        {
            get => _selectedTrack;
            set
            {
                if (_selectedTrack != value)
                {
                    _selectedTrack = value;
                    OnPropertyChanged(nameof(SelectedTrack));
                }
            }
        }

        public string SelectedCode
        {
            get => _selectedCode;
            set
            {
                if (_selectedCode != value)
                {
                    _selectedCode = value;
                    OnPropertyChanged(nameof(SelectedCode));
                }
            }
        }

        public DateTime Date
        {
            get => _date;
            set
            {
                if (_date != value)
                {
                    _date = value;
                    OnPropertyChanged(nameof(Date));
                }
            }
        }

        public bool AddToCurrentSelection
        {
            get => _addToCurrentSelection;
            set
            {
                if (_addToCurrentSelection != value)
                {
                    _addToCurrentSelection = value;
                    OnPropertyChanged(nameof(AddToCurrentSelection));
                }
            }
        }

        /// <summary>
        /// Both choice lists hold the distinct non-empty values, with two fixed entries in front.
        /// Index 0 means no criterion, and index 1 means points lacking a code or a measurement.
        /// ApplyExecute relies on these positions.
        /// </summary>
        public SelectionSettingsDialogViewModel(Action<bool, IList<RegisteredPoint>> applySelection, Core.DataTree.IAnalysis3D analysis)
        {
            _applyAction = applySelection;

            var points = analysis.RegisteredPointList.RegisteredPoints;

            var tracks = points.Select(p => p.Measurement?.TrackName).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToArray();
            var codes = points.Select(p => p.Code).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToArray();

            TrackNames = new ObservableCollection<string>(tracks);
            TrackNames.Insert(0, Localizer.Get("RegisteredPoints/SetCriteria"));
            TrackNames.Insert(1, Localizer.Get("RegisteredPoints/NoTrack"));
            SelectedTrack = TrackNames.FirstOrDefault();
            Codes = new ObservableCollection<string>(codes);
            Codes.Insert(0, Localizer.Get("RegisteredPoints/SetCriteria"));
            Codes.Insert(1, Localizer.Get("RegisteredPoints/NoCode"));
            SelectedCode = Codes.FirstOrDefault();


            _startingDate = DateTime.Now;
            Date = _startingDate;

            _registeredPoints = points;

            PointNumberSearchStart = new DynamicPointSearchViewModel { Analysis = analysis, ShowDescription = false };
            PointNumberSearchStart.RefreshFixPoints();

            PointNumberSearchEnd = new DynamicPointSearchViewModel { Analysis = analysis, ShowDescription = false };
            PointNumberSearchEnd.RefreshFixPoints();
        }

        public CommandBase ApplyCommand => _applyCommand ?? (_applyCommand = new DelegateCommand(ApplyExecute, nameof(ApplyCommand)));

        private void ApplyExecute(object parameter)
        {
            // Works on a copy, so filtering never changes the analysis's list; doApply records
            // whether any criterion was used.
            var pointList = new List<RegisteredPoint>(_registeredPoints);
            bool doApply = false;

            // Index 0 skips this filter, index 1 keeps points with a null or empty code, and any
            // other entry keeps exact matches.
            if (Codes.IndexOf(SelectedCode) != 0)
            {
                if (Codes.IndexOf(SelectedCode) == 1)
                {
                    pointList = pointList.Where(p => string.IsNullOrEmpty(p.Code)).ToList();
                }
                else
                {
                    pointList = pointList.Where(p => p.Code == SelectedCode).ToList();
                }
                doApply = true;
            }

            if (TrackNames.IndexOf(SelectedTrack) != 0)
            {
                if (TrackNames.IndexOf(SelectedTrack) == 1)
                {
                    // Keeps points without a measurement; a point whose measurement has an empty
                    // track name matches neither this entry nor any named track.
                    pointList = pointList.Where(p => p.Measurement == null).ToList();
                }
                else
                {
                    pointList = pointList.Where(p => p.Measurement?.TrackName == SelectedTrack).ToList();
                }
                doApply = true;
            }

            // A range yielding exactly one point filters only when that point's number matches
            // one of the texts. For example, if neither text matches a point number, GetPointRange
            // returns only the first point and nothing is narrowed.
            if (!string.IsNullOrEmpty(PointNumberSearchStart.SearchText) || !string.IsNullOrEmpty(PointNumberSearchEnd.SearchText))
            {
                var pointRangeList = GetPointRange().ToList();
                if (pointRangeList.Count != 1
                    || pointRangeList[0].PointNumber == PointNumberSearchStart.SearchText
                    || pointRangeList[0].PointNumber == PointNumberSearchEnd.SearchText)
                {
                    pointList = pointList.Intersect(pointRangeList).ToList();
                    doApply = true;
                }
            }

            // Date starts at the opening time, so this filter applies only when the date was moved
            // earlier; it keeps points created strictly after it.
            if (Date < _startingDate)
            {
                pointList = pointList.Where(p => p.CreationTime > Date).ToList();
                doApply = true;
            }

            // With no criterion set, the caller receives an empty list rather than every point.
            if (!doApply) pointList = new List<RegisteredPoint>();
            _applyAction.Invoke(AddToCurrentSelection, pointList);
        }

        /// <summary>
        /// Returns the points in list order from the first number equal to the start text to the
        /// first equal to the end text, inclusive; an unmatched text counts as index 0. Example: a
        /// start at index 2 and an end at index 5 give Skip(2).Take(4), which is indices 2 to 5. An
        /// end before the start gives Take a count of zero or less, which yields no points.
        /// </summary>
        private IEnumerable<RegisteredPoint> GetPointRange()
        {
            var startPoint = _registeredPoints.FirstOrDefault(p => p.PointNumber == PointNumberSearchStart.SearchText);
            int i = 0;
            if (startPoint != null)
            {
                i = _registeredPoints.IndexOf(startPoint);
            }

            var endPoint = _registeredPoints.FirstOrDefault(p => p.PointNumber == PointNumberSearchEnd.SearchText);
            int j = 0;
            if (endPoint != null)
            {
                j = _registeredPoints.IndexOf(endPoint);
            }

            return _registeredPoints.Skip(i).Take(j - i + 1);
        }
    }
}
