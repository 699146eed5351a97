/*
 * Holds one bindable antenna height for an editor window and raises a change notification only
 * when the value really changes.
 */
using System;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GNSEditor
{
    public class GnssEditorViewModel: ViewModelBase
    {
        private double _antennaheight;

        public double AntennHeight
        {
            get => this._antennaheight;
            set
            {
                // Changes smaller than one micrometre are ignored, so tiny rounding differences
                // raise no notification.
                if (Math.Abs(this._antennaheight - value) > 0.000001)
                {
                    this._antennaheight = value;
                    this.OnPropertyChanged();
                }
            }
        }
    }
}
