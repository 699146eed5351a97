/*
 * Persists the coil tool's user preferences in GroundCoil.ini in the per-user application data
 * directory through the Settings base class, exposing each stored entry as a typed property.
 */
using Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.Wpf.Core.UserSettings;

namespace Brimeto.Bellerio.GedoScanOfficeTool
{
    public class GroundCoilSettings : Settings
    {
        /// <summary>
        /// Backs Default, so the whole program shares one instance that is created on first access.
        /// </summary>
        private static GroundCoilSettings? _instance;

        protected override IEnumerable<SettingsEntry> EnumerateEntries()
        {
            yield return _orientation;
            yield return _measurementReference;
            yield return _shape;
            yield return _listViewConfig;
            yield return _maxGap;
            yield return _nameFromBackGround;
        }

        /// <summary>
        /// Enum properties are stored as their integer values and cast back on read, so the default
        /// 0 reads as whichever enum member has value 0.
        /// </summary>
        private readonly SettingsEntry _orientation = new("GroundCoilOrientation", 0);
        private readonly SettingsEntry _measurementReference = new("GroundCoilMeasurementReference", 0);
        /// <summary>
        /// Initial values given to the entries: an empty shape name, an empty list view layout, a
        /// gap of 100 and names not taken from the background.
        /// </summary>
        private readonly SettingsEntry _shape = new("GroundCoilShape", "");
        private readonly SettingsEntry _listViewConfig = new("GroundCoilListViewConfig", "");
        private readonly SettingsEntry _maxGap = new("GroundCoilMaxGap", 100d);
        private readonly SettingsEntry _nameFromBackGround = new("GroundCoilNameFromBackGround", false);

        internal GroundCoilOrientation Orientation
        {
            get => (GroundCoilOrientation)_orientation.AsInt();
            set => _orientation.Set((int)value);
        }

        internal MeasurementReference MeasurementReference
        {
            get => (MeasurementReference)_measurementReference.AsInt();
            set => _measurementReference.Set((int)value);
        }
        internal string Shape
        {
            get => _shape.AsString();
            set => _shape.Set(value);
        }
        internal string ListViewConfig
        {
            get => _listViewConfig.AsString();
            set => _listViewConfig.Set(value);
        }
        internal double MaxGap
        {
            get => _maxGap.AsDouble();
            set => _maxGap.Set(value);
        }
        public bool NameFromBackGround
        {
            get => _nameFromBackGround.AsBool();
            set => _nameFromBackGround.Set(value);
        }

        /// <summary>
        /// Private so that instances come only from Default.
        /// </summary>
        private GroundCoilSettings(string filename) : base(filename)
        {
        }

        public static GroundCoilSettings Default => _instance ??= new GroundCoilSettings(Path.Combine(Appdata.UserDirectory, "GroundCoil.ini"));
    }
}
