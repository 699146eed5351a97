/*
 * Holds one recorded pause for editing. Its odometer and time stamp are fixed, while a change to
 * its offset raises a property-changed notification that the pause editor uses to rebuild the
 * trolley data.
 */
using System;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Preprocessing
{
    public class MeasurementPauseViewModel : ViewModelBase
    {
        private double _offset;
        private readonly double _originalOffset;

        public bool OffsetChanged => Math.Abs(_originalOffset - _offset) > 1e-6;

        public MeasurementPauseViewModel(double odometer, double offset, long timeStamp)
        {
            Odometer = odometer;
            Offset = offset;
            _originalOffset = offset;
            TimeStamp = timeStamp;
        }

        public double Odometer { get; }

        public double Offset
        {
            get { return _offset; }
            set
            {
                // Changes within 1e-6 are ignored, so no notification fires for them.
                if (Math.Abs(_offset - value) <= 1e-6) return;
                _offset = value;
                OnPropertyChanged();
            }
        }

        public long TimeStamp { get; }
    }
}
