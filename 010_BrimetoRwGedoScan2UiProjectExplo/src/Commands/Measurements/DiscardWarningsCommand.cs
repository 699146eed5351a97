/*
 * Discards a measurement's warnings by clearing its BackgroundJobMessages collection. The command
 * keeps only the measurement it was built for and ignores its parameter.
 */
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements
{
    public class DiscardWarningsCommand : CommandBase
    {
        private readonly MeasurementNodeViewModel _measurementNodeViewModel;
        public DiscardWarningsCommand(MeasurementNodeViewModel measurementNodeViewModel)
        {
            _measurementNodeViewModel = measurementNodeViewModel;
        }

        protected override void DoExecute(object parameter)
        {
            _measurementNodeViewModel.BackgroundJobMessages.Clear();
        }
    }
}
