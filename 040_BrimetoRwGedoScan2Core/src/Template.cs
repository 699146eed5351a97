/*
 * Describes one export template for display, with its file, export type and bound edit and delete
 * commands. ToString shows Description, and ButtonsEnabled starts out true.
 */
using System.Windows.Input;

namespace Brimeto.Rw.GedoScan2.Core;

public class Template
{
    public int TemplateID { get; set; }
    public string File { get; set; }

    public string Name { get; set; }
    public string Description { get; set; }

    public bool ButtonsEnabled { get; set; } = true;

    public ExportType ExportType { get; set; }

    public ICommand ShowEditExportTemplateCommand { get; set; }
    public ICommand DeleteExportTemplateCommand { get; set; }

    public override string ToString()
    {
        return Description;
    }
}
