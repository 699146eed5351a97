/*
 * Opens the project properties dialog for the project currently held by the main view model, and
 * saves its edits only when the dialog is confirmed. The coordinate system service is resolved
 * once from the service locator when the command is constructed.
 */
using System;
using System.Linq.Expressions;
using Microsoft.Extensions.DependencyInjection;
using Brimeto.Rw.GedoScan2.App.Windows.ProjectProperties;
using Brimeto.Rw.GedoScan2.Ui.Core.Services;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.App.Commands;

public sealed class ShowProjectPropertiesCommand : CommandBase
{
    private readonly MainViewModel _vm;
    private readonly IGeodeticCoordinateSystemService _coordinateSystemService;

    public ShowProjectPropertiesCommand(MainViewModel vm)
    {
        _vm = vm ?? throw new ArgumentNullException(nameof(vm));
        // GetRequiredService throws if no IGeodeticCoordinateSystemService is registered, so the
        // command cannot be built without one.
        _coordinateSystemService = ServiceLocator.Services.GetRequiredService<IGeodeticCoordinateSystemService>();
        ListenOn<MainViewModel, IO.Project.GedoScan2Project>(vm, v => v.Project);
    }

    internal IO.Project.GedoScan2Project Project => _vm.Project;

    public override bool CanExecute(object parameter)
    {
        return Project != null;
    }

    protected override void DoExecute(object parameter)
    {
        var vm = new ProjectPropertiesViewModel(_coordinateSystemService, Project);
        var dialog = new ProjectPropertiesDialog { DataContext = vm };

        // ShowDialog returns true only on confirm; cancelling or closing the window leaves the
        // view model's edits unsaved.
        if (dialog.ShowDialog() == true)
        {
            vm.SaveChanges();
        }
    }
}
