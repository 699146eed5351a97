/*
 * Closes the main view model's current project. It can run only while Project is non-null, and the
 * constructor's ListenOn call watches that property so the enabled state follows it.
 */
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.Wpf.Core.Commands;


namespace Brimeto.Rw.GedoScan2.App.Commands
{
    public class CloseProjectCommand : CommandBase
    {
        private readonly MainViewModel _viewModel;

        public CloseProjectCommand(MainViewModel viewModel)
        {
            _viewModel = viewModel;
            ListenOn<MainViewModel, GedoScan2Project>(viewModel, vm => vm.Project);
        }

        public override bool CanExecute(object parameter)
        {
            return _viewModel.Project != null;
        }

        protected override void DoExecute(object parameter)
        {
            _viewModel.CloseCurrentProject();
        }
    }
}
