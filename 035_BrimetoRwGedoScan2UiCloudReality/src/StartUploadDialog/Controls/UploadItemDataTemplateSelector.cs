/*
 * Chooses the data template for an upload list entry by the interface its item implements, so
 * tracks, scans and clouds each render with their own settable template. An item that matches none
 * gets null.
 */
using System.Windows;
using System.Windows.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog.Controls;

/// <summary>Interaction logic for TemplateSelector.</summary>
sealed class UploadItemDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate? LinkedTrackTemplate { get; set; }

    public DataTemplate? LinkedScanTemplate { get; set; }

    public DataTemplate? CloudTemplate { get; set; }

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        // Arms are tested top down, so an item implementing more than one interface gets the first
        // matching template.
        return item switch
        {
            ILinkedTrack => LinkedTrackTemplate,
            ILinkedScan => LinkedScanTemplate,
            ICloud => CloudTemplate,
            _ => null,
        };
    }
}
