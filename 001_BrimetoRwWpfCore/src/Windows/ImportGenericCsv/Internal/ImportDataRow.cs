/*
 * Wraps one split line of the file and keeps its validity for the grid: null when ignored or when
 * no complete mapping exists, otherwise whether all three values map. Validity is recomputed
 * whenever the ignore flag or the column mapping changes.
 */
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.Core.ViewModels;

// ReSharper disable once CheckNamespace
namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Internal
{
    public class ImportDataRow : ViewModelBase
    {
        /// <summary>
        /// Must be set through UpdateColumnMapping before TryMapData or validity is evaluated.
        /// </summary>
        private ColumnMapping _columnMapping;
        private bool _isIgnored;
        private bool? _isValid;

        public ImportDataRow(string[] data)
        {
            Data = data;
        }

        public string[] Data { get; }

        public int Length => Data?.Length ?? 0;

        public bool IsIgnored
        {
            get => _isIgnored;
            set
            {
                if (_isIgnored != value)
                {
                    _isIgnored = value;
                    OnPropertyChanged(nameof(IsIgnored));
                    UpdateValidity();
                }
            }
        }

        public bool? IsValid
        {
            // An ignored row reports null while the stored flag is kept, and un-ignoring
            // recomputes it.
            get => IsIgnored ? null : _isValid;
            set { if (_isValid != value) { _isValid = value; OnPropertyChanged(nameof(IsValid)); } }
        }

        public bool TryMapData(out Point3D center, out double inclination, out double gauge)
        {
            return _columnMapping.TryMapAll(Data, out center, out inclination, out gauge);
        }

        internal void UpdateColumnMapping(ColumnMapping mapping)
        {
            _columnMapping = mapping;
            UpdateValidity();
        }

        private void UpdateValidity()
        {
            if (IsIgnored || !_columnMapping.IsComplete)
            {
                IsValid = null;
                return;
            }

            // True only if trajectory, inclination and gauge all map, because TryMapAll combines
            // them.
            var validTrajectory = TryMapData(out _, out _, out _);
            IsValid = validTrajectory;
        }
    }
}
