/*
 * Creates a new project file chosen in a save dialog, replacing the open project, and announces it
 * on the message bus, which also updates the recent projects list. The command is enabled when
 * either license check, 201 or 202, passes.
 */
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2.IO.Exceptions;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Sde.Exceptions;

namespace Brimeto.Rw.GedoScan2.App.Commands
{
    public class NewProjectCommand : AsyncCommandBase
    {
        private readonly MainViewModel _viewModel;

        public NewProjectCommand(MainViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(201u) || AppArmor.Check(202u);
        }

        protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
        {
            if (!Dialogs.SaveFile("GEDO Scan 2 Office Project|*.gs2", null, out string newFile))
            {
                return;
            }

            Logger.InfoFormat("Creating new Project '{0}'", newFile);
            // The current project is closed before creation is tried, so after a failed creation
            // no project is open.
            _viewModel.CloseCurrentProject();
            GedoScan2Project project;
            try
            {
                project = GedoScan2Project.CreateNew(newFile);
            }
            catch (LockAcquisitionException lockAcquisitionException)
            {
                Logger.Error("failed", lockAcquisitionException);
                string caption = Localizer.Get("LockAcquisitionException/Title");
                Dialogs.Show(Localizer.Get("LockAcquisitionException/FormattedMessage", lockAcquisitionException.UserName,
                                           lockAcquisitionException.HostName), caption);
                return;
            }
            catch (SdeInitializationException e)
            {
                App.CheckForOpenGl(e);
                System.Windows.Application.Current.Shutdown(-1);
                return;
            }

            App.CheckForOpenGl(null);
            // The project is set on the view model before the loaded message is raised, so
            // listeners already see it as current.
            _viewModel.Project = project;
            Logger.Info("done");
            await MessageBus.RaiseProjectLoadedAsync(new ProjectChangedEventArgs(project));
        }
    }
}
