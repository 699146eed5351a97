/*
 * Builds the lists for the template administration window: the export types a user may create
 * templates for, filtered by licence checks, and the templates found in the shared and per-user
 * export directories. Each type and template carries commands built with this view model, and
 * LoadTemplates clears and refills Templates, so calling it again refreshes the list.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.App.Commands;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.IO;

using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;


namespace Brimeto.Rw.GedoScan2.App.Windows;

public class TemplateAdministrationViewModel
{
    /// <summary>
    /// These are licence function ids passed to AppArmor.Check; the same id decides both whether a
    /// type can be created and whether existing user templates of that type keep their buttons.
    /// </summary>
    private const uint CloudExportFunction = 203u;
    private const uint TidFunction = 206u;
    private const uint RealityCaptureFunction = 204u;

    public ObservableCollection<Template> Templates { get; } = [];
    public List<TemplateType> TemplateTypes { get; } = [];

    public TemplateAdministrationViewModel()
    {
        LoadTemplates();

        // Collision is excluded whatever the licence, so it is never offered as a new template
        // type.
        var licenceExcluded = new List<ExportType>
        {
            ExportType.Collision
        };

        if (!AppArmor.Check(CloudExportFunction))
        {
            licenceExcluded.Add(ExportType.Pointcloud);
        }

        if (!AppArmor.Check(TidFunction))
        {
            licenceExcluded.Add(ExportType.Tid);
        }

        if (!AppArmor.Check(RealityCaptureFunction))
        {
            licenceExcluded.Add(ExportType.Rc);
        }

        var enums = Enum.GetValues(typeof(ExportType)).Cast<ExportType>();
        // Except drops every excluded value and yields the rest in enum order; with none of the
        // three licences, only types other than Collision, Pointcloud, Tid and Rc remain.
        var enumsExceptLicenceExcluded = enums.Except(licenceExcluded);

        foreach (var item in enumsExceptLicenceExcluded)
        {
            TemplateTypes.Add(new TemplateType
            {
                Name = item.ToString(),
                ShowCreateNewTemplateDialogCommand = new ShowCreateNewTemplateDialogCommand(this)
            });
        }
    }

    public void LoadTemplates()
    {
        Templates.Clear();

        foreach (Template template in TemplateHelper.GetTemplates(ProfileService.CommonExportDirectory,
                     new ShowEditExportTemplateCommand(this),
                     new DeleteExportTemplateCommand(this)))
        {
            // Shared templates always get their edit and delete buttons disabled, whatever the
            // licence.
            template.ButtonsEnabled = false;
            Templates.Add(template);
        }

        foreach (Template template in TemplateHelper.GetTemplates(ProfileService.UserExportDirectory,
                     new ShowEditExportTemplateCommand(this),
                     new DeleteExportTemplateCommand(this)))
        {
            // A user template keeps the ButtonsEnabled value the helper gave it unless the licence
            // check for its type fails; other types are left unchanged.
            switch (template.ExportType)
            {
                case ExportType.Pointcloud:
                    if (!AppArmor.Check(CloudExportFunction)) template.ButtonsEnabled = false;
                    break;
                case ExportType.Tid:
                    if (!AppArmor.Check(TidFunction)) template.ButtonsEnabled = false;
                    break;
                case ExportType.Rc:
                    if (!AppArmor.Check(RealityCaptureFunction)) template.ButtonsEnabled = false;
                    break;
            }

            Templates.Add(template);
        }
    }

    public class TemplateType
    {
        public string? Name { get; set; }
        public ICommand? ShowCreateNewTemplateDialogCommand { get; set; }
    }
}
