/*
 * Text box for a global station. The text is parsed in the station format of the settings (unit
 * symbols are accepted, a bare number is taken in the large display unit) and written to Station;
 * a Station set from outside is shown formatted. HasErrors tells whether the text is no station or,
 * with a Track set, a station the track does not contain.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.Wpf.Core.Controls
{
    public class GlobalStationTextBox : TextBox, IGlobalStationFormatAware
    {
        public static readonly DependencyProperty StationProperty =
            DependencyProperty.Register(nameof(Station), typeof(Station), typeof(GlobalStationTextBox),
                new FrameworkPropertyMetadata(default(Station), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, StationChangedCallback));

        public static readonly DependencyProperty TrackProperty =
            DependencyProperty.Register(nameof(Track), typeof(BSplineTrack), typeof(GlobalStationTextBox), new PropertyMetadata(null, TrackChangedCallback));

        private bool _isParsing;

        public GlobalStationTextBox()
        {
            WeakLocalizationReferences.Register(this);
            ShowStation();
        }

        public Station Station
        {
            get => (Station)GetValue(StationProperty);
            set => SetValue(StationProperty, value);
        }

        public BSplineTrack Track
        {
            get => (BSplineTrack)GetValue(TrackProperty);
            set => SetValue(TrackProperty, value);
        }

        public bool HasErrors { get; private set; }

        public void FocusAndSelectAll()
        {
            Keyboard.Focus(this);
            SelectAll();
        }

        public void OnGlobalStationFormatChanged(GlobalStationFormat newFormat)
        {
            ShowStation();
        }

        private static void StationChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (GlobalStationTextBox)d;
            if (!box._isParsing)
                box.ShowStation();
        }

        private static void TrackChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GlobalStationTextBox)d).Validate();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_isParsing)
                return;

            _isParsing = true;
            try
            {
                if (Station.TryParse(Text, StationFormat, UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.LargeDistance).Unit, out var station))
                {
                    Station = station;
                    Validate();
                }
                else
                {
                    HasErrors = true;
                }
            }
            finally
            {
                _isParsing = false;
            }
        }

        private void Validate()
        {
            HasErrors = Track != null && !Track.Contains(Station);
        }

        private void ShowStation()
        {
            _isParsing = true;
            try
            {
                var style = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.LargeDistance);
                Text = Station.Format(StationFormat, style, CultureInfo.CurrentCulture);
                Validate();
            }
            finally
            {
                _isParsing = false;
            }
        }

        private static GlobalStationFormat StationFormat => WpfCoreSettings.Default.GlobalStationFormat;
    }
}
