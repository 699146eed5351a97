/*
 * Holds a bindable lateral and height offset pair. The setters store a value and raise a change
 * notification only when it differs from the current value by more than 0.00001.
 */
using Brimeto.Rw.Wpf.Core.ViewModels;
using System;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.SmoothnessInspector
{
    public class CoordinateOffsetViewModel : ViewModelBase
    {
        private double _x;
        private double _y;

        public double Lateral
        {
            get => _x;
            set
            {
                if (!(Math.Abs(_x - value) > 0.00001)) return;
                _x = value;
                OnPropertyChanged(nameof(Lateral));
            }
        }

        public double Height
        {
            get => _y;
            set
            {
                if (!(Math.Abs(_y - value) > 0.00001)) return;
                _y = value;
                OnPropertyChanged(nameof(Height));
            }
        }

        public CoordinateOffsetViewModel(double lateral, double height)
        {
            // The constructor goes through the tolerance check too, so new(0.000005, 1) leaves
            // Lateral at 0 and raises a notification only for Height.
            Lateral = lateral;
            Height = height;
        }
    }
}
