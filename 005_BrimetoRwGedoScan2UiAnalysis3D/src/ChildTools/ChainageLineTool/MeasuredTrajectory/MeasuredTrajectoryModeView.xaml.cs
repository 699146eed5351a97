/*
 * Whenever the bound MeasuredTrajectoryMode reports a CustomStation change, moves keyboard focus
 * to the global station text box and selects its text. On each data context change the handler is
 * detached from the old mode and attached to the new one, so only the current mode drives focus.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.MeasuredTrajectory
{
    public partial class MeasuredTrajectoryModeView : UserControl
    {
        public MeasuredTrajectoryModeView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is MeasuredTrajectoryMode oldV)
                oldV.PropertyChanged -= DataContextOnPropertyChanged;

            if (e.NewValue is MeasuredTrajectoryMode newV)
                newV.PropertyChanged += DataContextOnPropertyChanged;
        }

        private void DataContextOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // CustomStation notifies on every assignment, so this also runs after each scan point
            // click.
            if (e.PropertyName == nameof(MeasuredTrajectoryMode.CustomStation))
                GlobalStationTextBox.FocusAndSelectAll();
        }
    }
}
