/*
 * Code-behind for the legend dialog shown by the plot's legend command.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool;

public partial class TrackDeviationLegendView
{
    public TrackDeviationLegendView()
    {
        InitializeComponent();
    }
}
