/*
 * Lets the user pick or clear the project's geodetic coordinate system in a modal dialog. The view
 * model copies the service's active coordinate system when it is built. The select and unset
 * commands change only that local copy. SaveChanges then hands the copy to the service, which
 * makes it active and syncs it into the project. The select command opens a nested selection
 * dialog owned by the properties window and writes its result back through the CoordinateSystem
 * setter, so bindings and the unset command's state follow.
 */
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Services;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.TGL;
using Brimeto.Rw.TGL.Database;
using Brimeto.Rw.TGL.Wpf;
using Brimeto.Rw.TGL.Wpf.SelectionDialog;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using System;
using System.Linq.Expressions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Brimeto.Rw.TGL.Model;

namespace Brimeto.Rw.GedoScan2.App.Windows.ProjectProperties
{
    /// <summary>
    /// Interaction logic for ProjectPropertiesDialog.xaml
    /// </summary>
    public partial class ProjectPropertiesDialog : Window
    {
        public ProjectPropertiesDialog()
        {
            InitializeComponent();
            // Making the main window the owner keeps this dialog above it and ties its lifetime to
            // the main window.
            Owner = Application.Current.MainWindow;
        }
    }

    public sealed class ProjectPropertiesViewModel : ViewModelBase
    {
        private readonly IGeodeticCoordinateSystemService _coordinateSystemService;
        private GeodeticCoordinateSystemViewModel _coordinateSystem;
        private ICommand _selectGeodeticCoordinateSystemCommand;
        private ICommand _okCommand;
        private ICommand _unsetGeodeticCoordinateSystemCommand;

        public ProjectPropertiesViewModel(IGeodeticCoordinateSystemService coordinateSystemService,
            GedoScan2Project project)
        {
            _coordinateSystemService = coordinateSystemService ?? throw new ArgumentNullException(nameof(coordinateSystemService));
            Project = project ?? throw new ArgumentNullException(nameof(project));
            // Starts from the service's current choice; a null here means no system is set, and
            // the unset command then starts disabled.
            CoordinateSystem = coordinateSystemService.ActiveCoordinateSystem;
        }

        public GedoScan2Project Project { get; }

        public GeodeticCoordinateSystemViewModel CoordinateSystem
        {
            get => _coordinateSystem;
            set
            {
                _coordinateSystem = value;
                OnPropertyChanged(nameof(CoordinateSystem));
            }
        }

        public void SaveChanges()
        {
            // Until this call the selection lives only in the view model; the service and project
            // see nothing of select or unset before it.
            _coordinateSystemService.SetActiveCoordinateSystemAndSyncToProject(CoordinateSystem);
        }

        public ICommand SelectGeodeticCoordinateSystemCommand =>
        _selectGeodeticCoordinateSystemCommand ?? (_selectGeodeticCoordinateSystemCommand =
            new SelectGeodeticCoordinateSystemCommand(this));

        /// <summary>
        /// ListenOn is given the CoordinateSystem property so the enabled state can follow that
        /// value, which UnsetGeodeticCoordinateSystemCanExecute reads.
        /// </summary>
        public ICommand UnsetGeodeticCoordinateSystemCommand => _unsetGeodeticCoordinateSystemCommand ??=
            new DelegateCommand(UnsetGeodeticCoordinateSystemExecute, UnsetGeodeticCoordinateSystemCanExecute)
                .ListenOn(this, (ProjectPropertiesViewModel vm) => vm.CoordinateSystem);

        private bool UnsetGeodeticCoordinateSystemCanExecute(object parameter) => CoordinateSystem != null;

        private void UnsetGeodeticCoordinateSystemExecute(object a)
        {
            CoordinateSystem = null;
        }

        public ICommand OkCommand => _okCommand ??= new DelegateCommand(OkExecute);

        /// <summary>
        /// The dialog window must be passed as the command parameter. Setting DialogResult to true
        /// closes a modal window and makes ShowDialog return true. Any other parameter, including
        /// null, throws; persisting is left to SaveChanges.
        /// </summary>
        private static void OkExecute(object parameter)
        {
            if (!(parameter is Window dialog))
            {
                throw new ArgumentException(parameter?.ToString());
            }

            dialog.DialogResult = true;
        }
    }

    public sealed class SelectGeodeticCoordinateSystemCommand : CommandBase
    {
        private readonly ProjectPropertiesViewModel _vm;

        public SelectGeodeticCoordinateSystemCommand(ProjectPropertiesViewModel vm)
        {
            _vm = vm ?? throw new ArgumentNullException(nameof(vm));
        }

        internal GedoScan2Project Project => _vm.Project;

        /// <summary>
        /// Expects the properties window as its parameter so the error box and the selection dialog
        /// can be owned by it. If the coordinate system database isn't installed, only an error is
        /// shown and the current selection stays.
        /// </summary>
        protected override void DoExecute(object parameter)
        {
            if (!(parameter is Window dialog))
            {
                throw new ArgumentException(parameter?.ToString());
            }

            if (!CoordinateSystemDatabase.IsInstalled)
            {
                var title = Localizer.Get("Common/Error");
                Dialogs.Show(Localizer.Get("GeodeticCoordinateSystemSelectionDialog/CsmNotInstalledMessage"),
                    title, icon: MessageBoxImage.Error, owner: dialog);
                return;
            }

            var csDialog = new GeodeticCoordinateSystemSelectionDialog(ServiceLocator.Services
                .GetRequiredService<ILogger<GeodeticCoordinateSystemSelectionViewModel>>())
            { Owner = dialog };

            // ShowDialog returns a nullable bool and GetValueOrDefault turns null into false, so
            // only a confirmed selection replaces the current one.
            if (csDialog.ShowDialog().GetValueOrDefault())
            {
                _vm.CoordinateSystem = csDialog.SelectedCoordinateSystem;
            }
        }
    }
}
