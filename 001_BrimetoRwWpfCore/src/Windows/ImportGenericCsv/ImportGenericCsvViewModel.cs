/*
 * Reads a delimited text file twice: once as a sample of up to 50 lines for the preview grid and
 * column headers, and once in full, lazily, when track data is requested. Setting FileName or
 * ColumnSeparator rebuilds the preview and creates new columns. Each change to a column calls
 * UpdateStatus, which builds a fresh ColumnMapping from the used columns plus ReferenceGauge and
 * BaseCant and hands it to every preview row. OkCommand is enabled only when validation passes and
 * the mapping is complete, and EnumerateTrackData refuses to run otherwise. FormatDescription both
 * records the current settings in the FormatDescriptions history and restores settings from an
 * entry picked from it.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.ComponentModel;
using FluentValidation;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums;
using Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.FormatDescriptions;
using Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Internal;
using ImportColumn = Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Internal.ImportColumn;

namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv;

internal class ImportGenericCsvViewModel : ValidatableViewModelBase<ImportGenericCsvViewModel>
{
    private CommandBase? _okCommand;
    private string? _fileName;
    private ImportColumn[]? _columns;
    private bool _showFormatDescriptionsComboBox;
    /// <summary>
    /// One-based: rows whose zero-based index is below this value minus one are ignored, so the
    /// default of 1 skips nothing and 3 skips indices 0 and 1.
    /// </summary>
    private int _startImportAtRow = 1;
    private ColumnSeparator _columnSeparator = ColumnSeparator.Semicolon;
    /// <summary>
    /// The initial unit system comes from the shared settings when the instance is created; later
    /// changes are kept only in this field.
    /// </summary>
    private DistanceUnitSystem _unitSystem = WpfCoreSettings.Default.DistanceUnitSystem;

    public ImportGenericCsvViewModel()
    {
        FormatDescriptions = new();
    }

    /// <summary>
    /// Filename to read the csv file.
    /// </summary>
    public string? FileName
    {
        get => _fileName;
        set
        {
            if (_fileName != value)
            {
                _fileName = value;
                OnPropertyChanged(nameof(FileName));
            }

            // Runs even when the value is unchanged, so assigning the same path again rereads the
            // file, guesses the separator again and replaces all columns, which discards their
            // usages.
            UpdateContent();
        }
    }

    /// <summary>
    /// The user can specify that the first n rows will be skipped when importing the data.
    /// </summary>
    public int StartImportAtRow
    {
        get => _startImportAtRow;
        set
        {
            if (_startImportAtRow != value)
            {
                _startImportAtRow = value;
                OnPropertyChanged(nameof(StartImportAtRow));
                if(DisplayContent != null)
                {
                    for (int i = 0; i < DisplayContent.Count; i++)
                    {
                        // Only the flag changes; the preview rows are not reread. For example,
                        // with value 3 rows 0 and 1 are marked ignored and the rest are not.
                        DisplayContent[i].IsIgnored = i < value - 1;
                    }
                }
                // Raising this makes bindings read the FormatDescription getter, and that read
                // records the new combination in FormatDescriptions.
                OnPropertyChanged(nameof(FormatDescription));
            }
        }
    }

    /// <summary>
    /// The user can specify the file separator.
    /// </summary>
    public ColumnSeparator ColumnSeparator
    {
        get => _columnSeparator;
        set
        {
            if (_columnSeparator != value)
            {
                _columnSeparator = value;
                OnPropertyChanged(nameof(ColumnSeparator));
                // Passes false so the separator the user just picked is kept rather than guessed
                // again; the preview and columns are rebuilt with it.
                UpdateContent(false);
                OnPropertyChanged(nameof(FormatDescription));
            }
        }
    }

    /// <summary>
    /// The user can pick up a unit system to read the file. We will try to convert the values to meters.
    /// </summary>
    public DistanceUnitSystem UnitSystem
    {
        get => _unitSystem;
        set
        {
            if (value != _unitSystem)
            {
                _unitSystem = value;
                OnPropertyChanged(nameof(UnitSystem));
                if (Columns != null)
                {
                    foreach (var column in Columns)
                    {
                        // Every existing column follows the global unit system, which overwrites
                        // any per-column choice.
                        column.UnitSystem = value;
                    }
                }

                OnPropertyChanged(nameof(FormatDescription));
            }
        }
    }

    public double ReferenceGauge
    {
        // Stored in the shared settings rather than a field, so the value is seen by all code
        // reading WpfCoreSettings.Default. The setter has no equality check and always rebuilds
        // the mapping.
        get => WpfCoreSettings.Default.ReferenceGauge;
        set
        {
            WpfCoreSettings.Default.ReferenceGauge = value;
            OnPropertyChanged(nameof(ReferenceGauge));
            OnPropertyChanged(nameof(BaseCant));
            // ColumnMapping is built with the reference gauge and base cant, so it must be rebuilt
            // after either one changes.
            UpdateStatus();
            OnPropertyChanged(nameof(FormatDescription));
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
            UpdateStatus();
            OnPropertyChanged(nameof(FormatDescription));
        }
    }

    /// <summary>
    /// The file extract presented to the user.
    /// The file might contain extra lines or partial lines to fill a rectangle view.
    /// </summary>
    public List<ImportDataRow>? DisplayContent { get; protected set; }

    /// <summary>
    /// The columns size changes if the lines in the file contain different number of separated data.
    /// </summary>
    public ImportColumn[]? Columns
    {
        get => _columns;
        protected set
        {
            // The old columns are unsubscribed before replacement so that discarded columns can no
            // longer call ColumnSelectionChanged.
            if (_columns != null)
            {
                foreach (var column in _columns)
                {
                    column.PropertyChanged -= ColumnSelectionChanged;
                }
            }

            _columns = value;

            if (_columns != null)
            {
                foreach (var column in _columns)
                {
                    column.PropertyChanged += ColumnSelectionChanged;
                }
            }
        }
    }

    /// <summary>
    /// We can only start converting to Tracks when we have the mapping between file and data needed.
    /// </summary>
    internal ColumnMapping? ColumnMapping { get; private set; }

    /// <summary>
    /// Status of the required data to build a trajectory.
    /// </summary>
    public ImportTrajectoryStatus TrajectoryStatus
    {
        get => ColumnMapping?.TrajectoryStatus ?? ImportTrajectoryStatus.TrajectoryUndefined;
    }

    /// <summary>
    /// Status of the required data to estimate a track inclination (cant).
    /// </summary>
    public ImportInclinationStatus InclinationStatus
    {
        get => ColumnMapping?.InclinationStatus ?? ImportInclinationStatus.InclinationConstantZero;
    }

    /// <summary>
    /// Status of the required data to estimate a track gauge.
    /// </summary>
    public ImportGaugeStatus GaugeStatus
    {
        get => ColumnMapping?.GaugeStatus ?? ImportGaugeStatus.GaugeConstantLikeReference;
    }

    /// <summary>
    /// Each row might be converted into a <see cref="TrackDataPoint"/> using the current configuration.
    /// </summary>
    public IEnumerable<TrackDataPoint> EnumerateTrackData()
    {
        // Because this is an iterator, the check runs on the first MoveNext and not when the
        // method is called.
        if (!OkCanExecute()) throw new InvalidOperationException();

        var map = ColumnMapping!;
        Point3D prevPoint = Point3D.Undefined;
        foreach (var csvRow in ReadFinalData())
        {
            // Rows that TryMapAll cannot convert are skipped without notice.
            if (map.TryMapAll(csvRow, out var point, out var cant, out var gauge))
            {
                // A point is kept only if its plan distance to the last kept point exceeds 0.01 (a
                // squared distance of 0.0001), so repeated or near-duplicate survey points are
                // dropped.
                if (prevPoint.IsUndefined || point.SquaredDistance2D(prevPoint) > 0.0001)
                {
                    yield return new TrackDataPoint(point.X, point.Y, point.Z, cant, gauge);
                    prevPoint = point;
                }
            }
        }
    }

    /// <summary>
    /// Generates a single trajectory.
    /// </summary>
    public BSplineTrack GenerateTrack(double minDistance)
    {
        // Materialised because the data is used twice, by the spline and by the chainage points,
        // and a second enumeration would read the file again.
        var trackData = EnumerateTrackData().ToList();
        var referenceGauge = ReferenceGauge;
        var baseCant = BaseCant;
        var leftSpline =
            new LocalBSplineTrack(trackData, minDistance, BSplineTrackSource.ImportedData, referenceGauge, baseCant, 0);
        var points = trackData.Select(s => s.GetPoint());
        var referenceLength = leftSpline.ReferenceSpline.Length2D();
        // Chainage starts at 0 and is scaled to the 2D length of the spline's reference curve.
        var chain = new ChainageLine(points, minDistance, 0, referenceLength);
        return new BSplineTrack(leftSpline, chain);
    }

    /// <summary>
    /// Generates one or more trajectories.
    /// </summary>
    public IEnumerable<BSplineTrack> GenerateTracks(double minDistance)
    {
        foreach (var trackData in EnumerateTrackDataChunksByDirection(minDistance))
        {
            var referenceGauge = ReferenceGauge;
            var baseCant = BaseCant;
            var leftSpline =
                new LocalBSplineTrack(trackData, minDistance, BSplineTrackSource.ImportedData, referenceGauge, baseCant, 0);
            var points = trackData.Select(s => s.GetPoint());
            var referenceLength = leftSpline.ReferenceSpline.Length2D();
            var chain = new ChainageLine(points, minDistance, 0, referenceLength);
            yield return new BSplineTrack(leftSpline, chain);
        }
    }

    /// <summary>
    /// Split the file into chunks with the same data direction.
    /// </summary>
    private IEnumerable<List<TrackDataPoint>> EnumerateTrackDataChunksByDirection(double minDistance)
    {
        // test holds the last accepted point and chunkUnitDirection holds the step vector that led
        // to it. Both are reset to Undefined at each split, so a new chunk begins with no
        // reference direction.
        var chunk = new List<TrackDataPoint>();
        var chunkUnitDirection = Vector3D.Undefined;
        var test = Point3D.Undefined;
        foreach (var s in EnumerateTrackData().FilterMinDistance(s => s.GetPoint(), minDistance))
        {
            var currentPoint = s.GetPoint();

            var currentVector = new Vector3D(test, currentPoint);
            var l1 = chunkUnitDirection.SquaredLength();
            var l2 = currentVector.SquaredLength();
            // The angle test runs only when both the previous step and the current step have a
            // positive squared length.
            if (l1 > 0 && l2 > 0)
            {
                // d is the cosine of the angle between the previous step and the current step in
                // 3D, and xyDiff is the same cosine in plan. 0.7071 is about cos 45°, and a split
                // happens only when both angles exceed 45°. For example, a step east followed by a
                // step north gives cosines of 0 and 0, which starts a new chunk.
                var d = Vector3D.DotProduct(chunkUnitDirection, currentVector) / Math.Sqrt(l1 * l2);
                //check direction change between current point and the previous chunk values;
                var xyDiff = Vector2D.DotProductNormalized(chunkUnitDirection.ToVector2D(), currentVector.ToVector2D());
                //new chunk if the direction change more than 45degrees
                if (d < 0.7071 && xyDiff < 0.7071)
                {
                    // A chunk is kept only if the straight distance from its first point to its
                    // last point exceeds minDistance. The point that triggered the split is added
                    // to neither chunk because of the continue below.
                    if (EstimateChunkLength(chunk) > minDistance)
                    {
                        yield return chunk;
                    }

                    chunk = new();
                    test = Point3D.Undefined;
                    chunkUnitDirection = Vector3D.Undefined;
                    continue;
                }
            }
            chunk.Add(s);
            test = currentPoint;
            chunkUnitDirection = currentVector;
        }
        if (EstimateChunkLength(chunk) > minDistance)
        {
            yield return chunk;
        }
    }

    /// <summary>
    /// Estimate the chunk length.
    /// </summary>
    private static double EstimateChunkLength(List<TrackDataPoint> chunk)
    {
        // The negative results fall below any non-negative minDistance, so callers drop such
        // chunks.
        if (chunk.Count < 2) return -1; // no data
        var prev = chunk[0].GetPoint();
        var last = chunk[chunk.Count - 1].GetPoint();
        if (prev.IsUndefined || last.IsUndefined) return -2; // invalid points, should not happen
        // This is the chord between the two end points, not the path length, so a chunk that loops
        // back to its start measures close to zero.
        return Point3D.Distance(prev, last);
    }

    #region Commands

    /// <summary>
    /// Command to finalize the dialog
    /// </summary>
    public CommandBase OkCommand
    {
        get
        {
            // Created once and then cached. The action does nothing; the dialog only uses
            // CanExecute, which is re-evaluated when validation errors or any of the three
            // statuses change.
            return _okCommand ??= new DelegateCommand(_ => { },
                    OkCanExecute, nameof(OkCommand))
                //Give priority to our errors than model ones
                .ListenOnValidationErrors(this)
                .ListenOn(this, vm => vm.TrajectoryStatus)
                .ListenOn(this, vm => vm.InclinationStatus)
                .ListenOn(this, vm => vm.GaugeStatus);
        }
    }

    private bool OkCanExecute(object? parameter = null)
        => !HasErrors
           && ColumnMapping != null
           && ColumnMapping.IsComplete;

    #endregion

    #region File reader

    /// <summary>
    /// Sample data is always read from line 1 until line 50 (or file end).
    /// </summary>
    private void UpdateContent(bool guessSeparator = true)
    {
        // File.Exists is false for a null or missing path, which leaves DisplayContent null and
        // Columns empty.
        if (File.Exists(FileName))
        {
            var rawData = ReadSampleData(guessSeparator);
            DisplayContent = SplitLines(rawData);
        }
        else
        {
            DisplayContent = null;
        }

        // Always creates new ImportColumn objects, so column usages chosen earlier are lost
        // whenever the content is reloaded.
        Columns = GenerateColumnHeaders(DisplayContent, UnitSystem);
        OnPropertyChanged(nameof(DisplayContent));
        OnPropertyChanged(nameof(Columns));
        UpdateStatus();
    }

    /// <summary>
    /// Read up to 50 lines from the selected file.
    /// </summary>
    private List<string> ReadSampleData(bool guessSeparator)
    {
        var lines = new List<string>(50);
        var counters = new List<SeparatorCounter>
        {
            new SeparatorCounter(ColumnSeparator.Tab),
            new SeparatorCounter(ColumnSeparator.Space),
            new SeparatorCounter(ColumnSeparator.Semicolon),
            new SeparatorCounter(ColumnSeparator.Comma),
        };
        using (var stream = new StreamReader(FileName!))
        {
            // The line is read before the count check, so once 50 lines are stored one more line
            // is read and then discarded.
            while (stream.ReadLine() is { } line && lines.Count < 50)
            {
                lines.Add(line);
                foreach (var character in line)
                {
                    // All four counters see every character of the sampled lines.
                    counters.ForEach(counter => counter.Check(character));
                }
            }
        }

        if (guessSeparator && lines.Count > 0)
        {
            // The counter with the highest Hits wins, and Priority breaks ties.
            var percentBest = counters.OrderByDescending(o => o.Hits).ThenByDescending(o => o.Priority).First();
            // This goes through the property setter. If the separator changes, the setter calls
            // UpdateContent(false), which reads the sample again before this outer call goes on to
            // split the lines with the same separator.
            ColumnSeparator = percentBest.Separator;
        }

        return lines;
    }

    /// <summary>
    /// Split lines and create a rectangle list of string arrays to be displayed on our grid.
    /// </summary>
    /// <seealso cref="ColumnSeparatorExtensions.ToCharacter"/>
    /// <seealso cref="GenerateColumnHeaders"/>
    private List<ImportDataRow> SplitLines(List<string> lines)
    {
        var maxNumberOfFields = 0;
        var splitCharacter = ColumnSeparator.ToCharacter();
        var splitData = new List<string[]>(lines.Count);
        foreach (var line in lines)
        {
            // String.Split keeps empty fields, so "a;;b" gives three fields and runs of spaces
            // produce empty columns.
            var splitLine = line.Split(splitCharacter);
            maxNumberOfFields = Math.Max(maxNumberOfFields, splitLine.Length);
            splitData.Add(splitLine);
        }

        var result = new List<ImportDataRow>(splitData.Count);
        for (int i = 0; i < splitData.Count; i++)
        {
            var splitLine = splitData[i];
            //complete lines to always have the same number of elements
            if (splitLine.Length < maxNumberOfFields)
            {
                // Padding adds null entries. For example, if the widest line has 5 fields, a line
                // with 3 fields gets two nulls, so the grid stays rectangular.
                Array.Resize(ref splitLine, maxNumberOfFields);
            }

            var isIgnored = i < StartImportAtRow - 1;
            result.Add(new ImportDataRow(splitLine) { IsIgnored = isIgnored});
        }

        return result;
    }

    private IEnumerable<string[]> ReadFinalData()
    {
        // Despite its name, this holds the column separator character.
        var lineBreak = ColumnSeparator.ToCharacter();
        var skipRows = StartImportAtRow - 1;
        using var stream = new StreamReader(FileName!);
        var lineIndex = 0;
        while (stream.ReadLine() is { } line)
        {
            // lineIndex counts every physical line, so with StartImportAtRow 3 the first two lines
            // are skipped.
            if (lineIndex++ >= skipRows)
            {
                // Unlike the preview rows, these arrays are not padded and may have fewer fields
                // than there are columns.
                yield return line.Split(lineBreak);
            }
        }
    }

    #endregion

    #region Face

    private static ImportColumn[] GenerateColumnHeaders(List<ImportDataRow>? fileContent, DistanceUnitSystem unitSystem)
    {
        if (fileContent == null || fileContent.Count == 0) return Array.Empty<ImportColumn>();
        // After padding every row has the maximum field count, so the first row gives the number
        // of columns.
        var len = fileContent[0].Length;
        var columns = new ImportColumn[len];
        for (int i = 0; i < len; i++)
        {
            columns[i] = new ImportColumn(i, unitSystem);
        }
        return columns;
    }

    private void UpdateStatus()
    {
        // Only columns marked as used take part in the mapping. A new object replaces the old one
        // rather than changing it.
        var map = new ColumnMapping(Columns?.Where(w => w.IsUsed).ToArray() ?? Array.Empty<ImportColumn>(), ReferenceGauge, BaseCant);
        if(DisplayContent != null)
        {
            foreach (var row in DisplayContent)
            {
                row.UpdateColumnMapping(map);
            }
        }
        ColumnMapping = map;
        OnPropertyChanged(nameof(TrajectoryStatus));
        OnPropertyChanged(nameof(InclinationStatus));
        OnPropertyChanged(nameof(GaugeStatus));
    }

    private void ColumnSelectionChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The status is updated before the deduplication below. If clearing another column's usage
        // raises PropertyChanged, this handler runs again for that column and returns at the
        // Unused check.
        UpdateStatus();

        var column = (ImportColumn)sender!;

        //if only one usage for value is allowed, check others with the same usage and disable it
        var usage = column.ImportColumnUsage;
        if (usage == ImportColumnUsage.Unused) return;

        // All cant usages count as one group, so only one column may carry any kind of cant.
        var isUsageCant = usage.IsCant();
        foreach (var otherColumn in Columns!)
        {
            if (otherColumn == column) continue;
            // Each usage other than Unused may belong to only one column, so the column changed
            // last takes the usage from any other column that had it.
            if (otherColumn.ImportColumnUsage == usage ||
                (isUsageCant && otherColumn.ImportColumnUsage.IsCant()))
            {
                otherColumn.ImportColumnUsage = ImportColumnUsage.Unused;
            }
        }
    }

    public ImportCsvTrackFormat FormatDescription
    {
        get
        {
            // Builds a snapshot of the current settings that includes only the used columns.
            var desc = new ImportCsvTrackFormat(StartImportAtRow, ColumnSeparator, UnitSystem, ReferenceGauge, BaseCant, Columns?.Where(w => w.IsUsed).Select(s => new ImportCsvTrackColumnDescription(s.ColumnIndex, s.ImportColumnUsage, s.Unit)));

            //remove temporary/unsed format from history
            var unusedFormat = FormatDescriptions.FirstOrDefault(f => f.Name == "*");
            if (unusedFormat != null)
            {
                FormatDescriptions.Remove(unusedFormat);
            }

            //reuse or add
            var existent = FormatDescriptions.FirstOrDefault(f => f.Equals(desc));
            if (existent != null)
            {
                return existent;
            }

            FormatDescriptions.Insert(0, desc);
            return desc;
        }
        set
        {
            if (value == null) return;

            // The order matters. The separator is applied before the column usages because
            // changing it rebuilds Columns, and the usages must be set on the new column objects.
            StartImportAtRow = value.StartImportAtRow;
            ColumnSeparator = value.ColumnSeparator;
            UnitSystem = value.UnitSystem;
            ReferenceGauge = value.ReferenceGauge;
            BaseCant = value.BaseCant;
            // If no file is loaded there are no columns, so only the scalar settings are applied.
            if (Columns == null) return;

            if (value.ColumnDescriptions == null) return;

            foreach (var column in Columns)
            {
                // Columns are matched by index. A column with no matching description is set to
                // Unused, and descriptions whose index has no column are ignored.
                var i = column.ColumnIndex;
                var desc = value.ColumnDescriptions.FirstOrDefault(f => f.Index == i);
                if (desc == null)
                {
                    column.ImportColumnUsage = ImportColumnUsage.Unused;
                }
                else
                {
                    column.ImportColumnUsage = desc.Usage;
                    column.Unit = desc.Unit;
                }
            }
            OnPropertyChanged(nameof(FormatDescription));
        }
    }
    /// <summary>
    /// Newest entries are first, because the FormatDescription getter inserts at index 0.
    /// </summary>
    public ObservableCollection<ImportCsvTrackFormat> FormatDescriptions { get; }

    public bool ShowFormatDescriptionsComboBox
    {
        get => _showFormatDescriptionsComboBox;
        set
        {
            if(_showFormatDescriptionsComboBox != value)
            {
                _showFormatDescriptionsComboBox = value;
                OnPropertyChanged(nameof(ShowFormatDescriptionsComboBox));
            }
        }
    }
    #endregion

    /// <summary>
    /// A new validator instance is created on every call.
    /// </summary>
    protected override IValidator<ImportGenericCsvViewModel> Validator()
        => new ImportGenericCsvValidator();
}
