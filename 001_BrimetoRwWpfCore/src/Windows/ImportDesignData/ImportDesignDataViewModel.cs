/*
 * Holds the paths and options for importing track design data, and offers commands that pick each
 * file through an open-file dialog. Choosing a horizontal alignment file scans its folder and
 * fills in each other file type that has exactly one candidate there. It then compares station
 * ranges read from the files to decide whether the vertical data is measured along the chainage
 * file or along the axis. Track type, vertical curve type, reference gauge and base cant live in
 * WpfCoreSettings.Default rather than in fields, so every instance shares them. Confirming is
 * enabled only while the horizontal, vertical and cant files exist and validation reports no
 * errors.
 */
using System;
using System.IO;
using System.Linq;

using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.Wpf.Core.Windows.ImportDesignData
{
    /// <summary>
    /// The generic argument ties the base class to this type, so the validator returned by
    /// Validator checks this type's properties.
    /// </summary>
    public class ImportDesignDataViewModel : ValidatableViewModelBase<ImportDesignDataViewModel>
    {
        /// <summary>
        /// Full paths of the chosen files; each stays null until a command picks it or GuessFiles
        /// fills it in.
        /// </summary>
        private string _horizontalAlignmentFile;
        private string _verticalAlignmentFile;
        private string _cantFile;
        private string _gaugeExtensionFile;
        private string _precamberFile;
        private string _cantOffsetFile;
        private string _chainageFile;

        /// <summary>
        /// Whether each data set's stations count along the chainage file rather than the
        /// horizontal axis; of these, only the vertical flag is ever derived, in
        /// GuessChainageReferences.
        /// </summary>
        private bool _verticalAlignmentRefersToChainage;
        private bool _cantRefersToChainage;
        private bool _gaugeExtensionRefersToChainage;

        /// <summary>
        /// The lists hold the values that the design track import maps onto the alignment library.
        /// </summary>
        public ImportDesignDataViewModel()
        {
            TrackTypes = new[]
            {
                DesignTrackType.Dim2, DesignTrackType.Dim2VariableGauge, DesignTrackType.Dim360,
                DesignTrackType.Dim360VariableGauge, DesignTrackType.Db85, DesignTrackType.Db2020
            };
            FieldSides = new[] { Side.Left, Side.Right };
            VerticalCurveTypes = new[] { VerticalCurveType.Continuous, VerticalCurveType.Sectional };
            ErrorsChanged += ev;
        }

        #region Properties

        public DesignTrackType[] TrackTypes { get; }

        public DesignTrackType TrackType
        {
            // Reading has a side effect: if the stored type is not among TrackTypes, the first
            // entry is written back to the settings and returned.
            get
            {
                var r = WpfCoreSettings.Default.TrackType;
                if (TrackTypes.Any(a => a == r))
                {
                    return r;
                }
                WpfCoreSettings.Default.TrackType = TrackTypes[0];
                return TrackTypes[0];
            }
            set
            {
                WpfCoreSettings.Default.TrackType = value;
                OnPropertyChanged(nameof(TrackType));
                // Runs on every assignment, even when the same type is chosen again, so any side
                // picked earlier is reset to Left.
                FieldSide = Side.Left;
            }
        }

        public Side[] FieldSides { get; }

        /// <summary>
        /// Unlike the settings-backed options, this value belongs to this instance alone. It starts
        /// at Left, the side a track type change resets it to.
        /// </summary>
        private Side _fieldSide = Side.Left;

        public Side FieldSide
        {
            get => _fieldSide;
            set
            {
                _fieldSide = value;
                OnPropertyChanged(nameof(FieldSide));
            }
        }

        public VerticalCurveType[] VerticalCurveTypes { get; }

        public VerticalCurveType VerticalCurveType
        {
            get => WpfCoreSettings.Default.VerticalCurveType;
            set
            {
                // The guard skips both the settings write and the notification when the value is
                // unchanged.
                if (WpfCoreSettings.Default.VerticalCurveType == value) return;
                WpfCoreSettings.Default.VerticalCurveType = value;
                OnPropertyChanged(nameof(VerticalCurveType));
            }
        }

        public double ReferenceGauge
        {
            get => WpfCoreSettings.Default.ReferenceGauge;
            set
            {
                WpfCoreSettings.Default.ReferenceGauge = value;
                OnPropertyChanged(nameof(ReferenceGauge));
                // Each of ReferenceGauge and BaseCant raises change notifications for both, so
                // anything bound to either value re-reads the pair after one of them is edited.
                OnPropertyChanged(nameof(BaseCant));
            }
        }

        public double BaseCant
        {
            get => WpfCoreSettings.Default.CantBase;
            set
            {
                WpfCoreSettings.Default.CantBase = value;
                OnPropertyChanged(nameof(BaseCant));
                OnPropertyChanged(nameof(ReferenceGauge));
            }
        }


        public string HorizontalAlignmentFile
        {
            get => _horizontalAlignmentFile;
            set
            {
                _horizontalAlignmentFile = value;
                OnPropertyChanged(nameof(HorizontalAlignmentFile));

                // Runs on every assignment. Any other path that has exactly one candidate in the
                // new folder is overwritten, including files the user picked earlier.
                GuessFiles(value);
            }
        }

        public string VerticalAlignmentFile
        {
            get => _verticalAlignmentFile;
            set
            {
                _verticalAlignmentFile = value;
                OnPropertyChanged(nameof(VerticalAlignmentFile));
            }
        }

        public string CantFile
        {
            get => _cantFile;
            set
            {
                _cantFile = value;
                OnPropertyChanged(nameof(CantFile));
            }
        }

        public string ChainageFile
        {
            get => _chainageFile;
            set
            {
                _chainageFile = value;
                OnPropertyChanged(nameof(ChainageFile));
            }
        }

        public string GaugeExtensionFile
        {
            get => _gaugeExtensionFile;
            set
            {
                // Unlike the other file paths, this setter and the two below it raise no
                // notification when the value is unchanged.
                if (_gaugeExtensionFile == value) return;
                _gaugeExtensionFile = value;
                OnPropertyChanged(nameof(GaugeExtensionFile));
            }
        }

        public string PrecamberFile
        {
            get => _precamberFile;
            set
            {
                if (_precamberFile == value) return;
                _precamberFile = value;
                OnPropertyChanged(nameof(PrecamberFile));
            }
        }

        public string CantOffsetFile
        {
            get => _cantOffsetFile;
            set
            {
                if (_cantOffsetFile == value) return;
                _cantOffsetFile = value;
                OnPropertyChanged(nameof(CantOffsetFile));
            }
        }

        public bool VerticalAlignmentRefersToChainage
        {
            get => _verticalAlignmentRefersToChainage;
            set
            {
                _verticalAlignmentRefersToChainage = value;
                OnPropertyChanged(nameof(VerticalAlignmentRefersToChainage));
            }
        }

        public bool CantRefersToChainage
        {
            get => _cantRefersToChainage;
            set
            {
                _cantRefersToChainage = value;
                OnPropertyChanged(nameof(CantRefersToChainage));
            }
        }

        public bool GaugeExtensionRefersToChainage
        {
            get => _gaugeExtensionRefersToChainage;
            set
            {
                _gaugeExtensionRefersToChainage = value;
                OnPropertyChanged(nameof(GaugeExtensionRefersToChainage));
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// The horizontal file picker opens as soon as the view loads. If it is cancelled, all
        /// paths stay null and OK stays disabled.
        /// </summary>
        public override void OnLoaded(object sender)
        {
            OpenHorizontalAlignmentExecute(null);
        }

        #endregion

        #region Commands 

        private DelegateCommand _openHorizontalAlignmentCommand;
        /// <summary>
        /// Each command is created on first access and cached, so bindings always get the same
        /// instance.
        /// </summary>
        public DelegateCommand OpenHorizontalAlignmentCommand => _openHorizontalAlignmentCommand ?? (_openHorizontalAlignmentCommand = new DelegateCommand(OpenHorizontalAlignmentExecute));

        internal void OpenHorizontalAlignmentExecute(object parameter)
        {
            // The horizontal and chainage files share the .tdt extension, which is why GuessFiles
            // leaves the horizontal file out of its chainage search.
            var filename = OpenFile("GEDO Design Data File (axis)", ".tdt");
            // A null result means the dialog was cancelled, and the previous path is kept.
            if (filename != null)
            {
                HorizontalAlignmentFile = filename;
            }
        }

        private DelegateCommand _openVerticalAlignmentCommand;
        public DelegateCommand OpenVerticalAlignmentCommand => _openVerticalAlignmentCommand ?? (_openVerticalAlignmentCommand = new DelegateCommand(OpenVerticalAlignmentExecute));

        private void OpenVerticalAlignmentExecute(object parameter)
        {
            var filename = OpenFile("GEDO Design Data File (vertical)", ".hdt");
            if (filename != null)
            {
                VerticalAlignmentFile = filename;
            }
        }

        private DelegateCommand _openCantCommand;
        public DelegateCommand OpenCantCommand => _openCantCommand ?? (_openCantCommand = new DelegateCommand(OpenCantExecute));

        private void OpenCantExecute(object parameter)
        {
            var filename = OpenFile("GEDO Design Data File (cant)", ".udt");
            if (filename != null)
            {
                CantFile = filename;
            }
        }


        private DelegateCommand _openChainageCommand;
        public DelegateCommand OpenChainageCommand => _openChainageCommand ?? (_openChainageCommand = new DelegateCommand(OpenChainageExecute));

        private void OpenChainageExecute(object parameter)
        {
            var filename = OpenFile("GEDO Design Data File (chainage)", ".tdt");
            if (filename != null)
            {
                ChainageFile = filename;
            }
        }

        private DelegateCommand _okCommand;
        public DelegateCommand OkCommand => _okCommand ?? (_okCommand = new DelegateCommand(_ => { }, OkCanExecute));

        /// <summary>
        /// File.Exists returns false for a null or empty path, so any unset required file keeps OK
        /// disabled. Chainage, gauge extension, precamber and cant offset files are not required.
        /// </summary>
        private bool OkCanExecute(object parameter)
        {
            return
                File.Exists(HorizontalAlignmentFile)
                && File.Exists(VerticalAlignmentFile)
                && File.Exists(CantFile)
                && !HasErrors;
        }

        private CommandBase _openGaugeExtensionCommand;
        public CommandBase OpenGaugeExtensionCommand => _openGaugeExtensionCommand ?? (_openGaugeExtensionCommand = new DelegateCommand(OpenGaugeExtensionExecute));
        
        private void OpenGaugeExtensionExecute(object parameter)
        {
            var filename = OpenFile("GEDO Design Data File (gauge extension)", ".spa");
            if (filename != null)
            {
                GaugeExtensionFile = filename;
            }
        }

        private CommandBase _openPrecamberCommand;
        public CommandBase OpenPrecamberCommand => _openPrecamberCommand ?? (_openPrecamberCommand = new DelegateCommand(OpenPrecamberExecute));

        private void OpenPrecamberExecute(object parameter)
        {
            var filename = OpenFile("GEDO Design Data File (precamber)", ".prc");
            if (filename != null)
            {
                PrecamberFile = filename;
            }
        }

        private CommandBase _openCantOffsetCommand;
        public CommandBase OpenCantOffsetCommand => _openCantOffsetCommand ?? (_openCantOffsetCommand = new DelegateCommand(OpenCantOffsetExecute));

        private void OpenCantOffsetExecute(object parameter)
        {
            var filename = OpenFile("GEDO Cant Offset File", ".cof");
            if (filename != null)
            {
                CantOffsetFile = filename;
            }
        }

        #endregion

        /// <summary>
        /// Each guess needs exactly one match in the folder; none or several leave the current
        /// value alone. The cant offset file is never guessed.
        /// </summary>
        private void GuessFiles(string horizontalAlignmentFilename)
        {
            // Null, blank or missing paths and paths without a folder end the guess before
            // anything is changed.
            if (string.IsNullOrWhiteSpace(horizontalAlignmentFilename))
            {
                return;
            }
            System.IO.FileInfo horizontalFile = new System.IO.FileInfo(horizontalAlignmentFilename);
            if (!horizontalFile.Exists)
            {
                return;
            }

            System.IO.DirectoryInfo? directory = horizontalFile.Directory;
            if (directory == null)
            {
                return;
            }

            System.IO.FileInfo[] verticalFile = directory.GetFiles("*.hdt");
            if (verticalFile.Length == 1)
            {
                VerticalAlignmentFile = verticalFile[0].FullName;
            }

            System.IO.FileInfo[] cantFile = directory.GetFiles("*.udt");
            if (cantFile.Length == 1)
            {
                CantFile = cantFile[0].FullName;
            }

            // Without this filter, the horizontal file itself would count as a chainage candidate.
            // For example, a folder holding axis.tdt and km.tdt yields km.tdt.
            var chainageFile = directory.EnumerateFiles("*.tdt")
                .Where(w => w.FullName != horizontalFile.FullName)
                .ToArray();
            if (chainageFile.Length == 1)
            {
                ChainageFile = chainageFile[0].FullName;
            }

            System.IO.FileInfo[] extensionFile = directory.GetFiles("*.spa");
            if (extensionFile.Length == 1)
            {
                GaugeExtensionFile = extensionFile[0].FullName;
            }

            System.IO.FileInfo[] precamberFile = directory.GetFiles("*.prc");
            if (precamberFile.Length == 1)
                PrecamberFile = precamberFile[0].FullName;

            // Runs only after all guesses, so it reads the freshly chosen chainage and vertical
            // files.
            GuessChainageReferences();
        }

        private void GuessChainageReferences()
        {
            if (ChainageFile == null) return;
            // Without a readable chainage range and axis range there is nothing to compare, so the
            // flag is left as it was.
            if (!TryGetStationRange(ChainageFile, skipFirst: true, out var chainageStart, out var chainageEnd)) return;
            if (!TryGetStationRange(HorizontalAlignmentFile, skipFirst: true, out var axisStart, out var axisEnd)) return;
            // If the vertical range cannot be read, VerticalAlignmentRefersToChainage is not
            // touched.
            if (TryGetStationRange(VerticalAlignmentFile, skipFirst: true, out var verticalStart, out var verticalEnd))
            {
                // The overlap is negative when the two ranges are disjoint. For example, with axis
                // 0–1000, chainage 5000–6000 and vertical 5000–5800: axisOverlap = 1000 − 5000 =
                // −4000 and chainageOverlap = 5800 − 5000 = 800, so the flag becomes true.
                var axisOverlap = Math.Min(axisEnd, verticalEnd) - Math.Max(axisStart, verticalStart);
                var chainageOverlap = Math.Min(chainageEnd, verticalEnd) - Math.Max(chainageStart, verticalStart);
                // A tie gives false, so the axis is preferred when both overlaps are equal.
                VerticalAlignmentRefersToChainage = chainageOverlap > axisOverlap;
            }
        }

        /// <summary>
        /// Start is the first space-separated token of the first data line, and end is the first
        /// token of the last non-blank line, both parsed with the invariant culture. Both stay NaN
        /// unless parsing succeeds.
        /// </summary>
        static bool TryGetStationRange(string filename, bool skipFirst, out double start, out double end)
        {
            start = double.NaN;
            end = double.NaN;
            if (!System.IO.File.Exists(filename)) return false;
            try
            {
                using (var sr = new System.IO.StreamReader(filename))
                {
                    if (skipFirst)
                    {
                        // With skipFirst, the first line is treated as a header and discarded.
                        sr.ReadLine();
                    }

                    string line = sr.ReadLine();
                    if (line == null) return false;

                    // A blank data line leaves parts empty, so parts[0] throws; the catch below
                    // turns this into false.
                    var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var startStr = parts[0];
                    if (double.TryParse(startStr, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out start))
                    {
                        // With a single data line, endStr keeps the start token, so end equals
                        // start.
                        string endStr = startStr;
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (!string.IsNullOrWhiteSpace(line))
                            {
                                endStr = line;
                            }
                        }
                        // For example, a last line "1532.40 12.1" gives end = 1532.4.
                        endStr = endStr.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0];
                        return double.TryParse(endStr, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out end);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            // Reached when the start token does not parse as a number.
            return false;
        }

        private static string OpenFile(string filterName, string extension)
        {
            string selectedFile;
            // Builds a filter in the "name|*.ext" form the open-file dialog expects, such as
            // "…(cant)|*.udt".
            var filter = filterName + @"|*" + extension;
            // The import dialog owns the picker when it is open; otherwise the application's main
            // window does.
            var owner = ImportDesignDataDialog.Instance ?? System.Windows.Application.Current.MainWindow;
            // Returns null when Dialogs.OpenFile reports false, which the Execute methods treat as
            // "keep the previous path".
            return Dialogs.OpenFile(filter, out selectedFile, owner: owner) ? selectedFile : null;
        }

        /// <summary>
        /// A new validator instance is returned on each call.
        /// </summary>
        protected override FluentValidation.IValidator<ImportDesignDataViewModel> Validator()
        {
            return new ImportDesignDataValidator();
        }

        /// <summary>
        /// Matches the DataErrorsChanged signature. It re-queries OkCommand, so the confirm button
        /// follows changes in validation errors.
        /// </summary>
        void ev(object sender, System.ComponentModel.DataErrorsChangedEventArgs e)
        {
            OkCommand.RaiseCanExecuteChanged();
        }
    }
}
