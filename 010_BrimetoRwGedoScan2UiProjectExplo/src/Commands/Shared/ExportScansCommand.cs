/*
 * Exports the points of scans, linked scans and clouds through ScanExporter, after a licence check
 * on either of two features. Each constructor fixes one source node. GetExportItems picks items in
 * a fixed priority: a measurement's scans, then an analysis's displayed scans and scan-based
 * clouds, then the explorer's current multi-selection, and last the single node. CanExecute and
 * DoExecute each run the same lazy enumeration, so the items follow the selection at the moment of
 * each call. Measurement and analysis nodes raise CanExecuteChanged again when their children
 * change.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.Clouds;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedScans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Shared;


/// <summary>
/// Command that exports the points of scans and clouds.
/// <see cref="ExportScansCommand"/>
/// </summary>
public class ExportScansCommand : CommandBase
{
  /// <summary>
  /// Exactly one of these five fields is set, by the constructor used; the others stay null.
  /// </summary>
  private readonly ScanNodeViewModel? _scanNode;
  private readonly LinkedScanNodeViewModel? _linkedScanNode;
  private readonly CloudNodeViewModel? _cloudNode;
  private readonly MeasurementNodeViewModel? _measurementNode;
  private readonly Analysis3DNodeViewModel? _analysisNode;

  public ExportScansCommand(ScanNodeViewModel scanNode)
  {
    _scanNode = scanNode ?? throw new ArgumentNullException(nameof(scanNode));
    _linkedScanNode = null;
    _cloudNode = null;
    _measurementNode = null;
    _analysisNode = null;
  }

  public ExportScansCommand(LinkedScanNodeViewModel linkedScanNode)
  {
    _scanNode = null;
    _linkedScanNode = linkedScanNode ?? throw new ArgumentNullException(nameof(linkedScanNode));
    _cloudNode = null;
    _measurementNode = null;
    _analysisNode = null;
  }

  public ExportScansCommand(CloudNodeViewModel cloudNode)
  {
    _scanNode = null;
    _linkedScanNode = null;
    _cloudNode = cloudNode ?? throw new ArgumentNullException(nameof(cloudNode));
    _measurementNode = null;
    _analysisNode = null;
  }

  public ExportScansCommand(MeasurementNodeViewModel measurementNode)
  {
    _scanNode = null;
    _linkedScanNode = null;
    _cloudNode = null;
    _measurementNode = measurementNode ?? throw new ArgumentNullException(nameof(measurementNode));
    _analysisNode = null;

    // Adding or removing scans can change whether anything is left to export.
    measurementNode.Nodes.CollectionChanged += (_, _) => RaiseCanExecuteChanged();
  }

  public ExportScansCommand(Analysis3DNodeViewModel analysisNode)
  {
    _scanNode = null;
    _linkedScanNode = null;
    _cloudNode = null;
    _measurementNode = null;
    _analysisNode = analysisNode ?? throw new ArgumentNullException(nameof(analysisNode));

    analysisNode.NodesCollectionChanged += (_, _) => RaiseCanExecuteChanged();
  }

  /// <inheritdoc />
  public override bool CanExecute(object parameter)
  {
    // Either licence feature is enough, and it is checked before the items. Any() stops at the
    // first item, so the enumeration is not run in full.
    return (AppArmor.Check(201u) || AppArmor.Check(202u)) && GetExportItems().Any();
  }

  /// <inheritdoc />
  protected override void DoExecute(object parameter)
  {
    // ToArray runs the iterator once and hands the exporter a fixed list.
    ScanExporter.Export(GetExportItems().ToArray());
  }

  private IEnumerable<ExportItem> GetExportItems()
  {
    // Export all scans of the measurement
    if (_measurementNode is not null)
    {
      // Scans without points are skipped. If every scan is empty, the command is disabled.
      var scanNodes = _measurementNode.Scans.Where(w => w.PointCount > 0);
      foreach (var scan in scanNodes)
      {
        yield return new ExportItem(scan);
      }
      // A measurement node never falls through to the multi-selection, even when the explorer has
      // items selected.
      yield break;
    }

    // Export all linked scans of the analysis
    if (_analysisNode is not null)
    {
      // Only linked scans that are displayed and have points are exported.
      var scanNodes = _analysisNode.LinkedScans.Where(w => w.IsDisplayed && w.PointCount > 0);
      foreach (var scan in scanNodes)
      {
        yield return new ExportItem(scan);
      }

      // result clouds are skipped, since they are stored in measurements + export points are missing
      // so we search are clouds from measurements/scans
      var clouds = _analysisNode.Clouds.Where(w => w.IsDisplayed && w.PointCount > 0 && w.Source == IO.Project.Analysis.Analysis3DCloudSource.Scans);
      foreach (var cloud in clouds)
      {
        yield return new ExportItem(cloud);
      }

      yield break;
    }

    // Export multi-selection
    if (TryGetValidExportItemsFromMultiSelection(out var exportItems))
    {
      // The multi-selection wins over the single node the command was built for, as long as every
      // selected item is a scan, cloud or linked scan.
      foreach (var exportItem in exportItems!)
      {
        yield return exportItem;
      }

      yield break;
    }

    // Reached when the selection is empty or holds an unsupported node type.
    if (_scanNode is not null)
    {
      yield return new ExportItem(_scanNode);
    }
    else if (_linkedScanNode is not null)
    {
      yield return new ExportItem(_linkedScanNode);
    }
    else if (_cloudNode is not null)
    {
      yield return new ExportItem(_cloudNode);
    }
  }

  private static bool TryGetValidExportItemsFromMultiSelection(out ExportItem[]? items)
  {
    // A missing explorer instance or an empty selection yields false and null items.
    var selectedItems = ProjectExplorerTool.Instance?.SelectedItems;
    if (selectedItems is null || selectedItems.Count == 0)
    {
      items = null;
      return false;
    }

    items = new ExportItem[selectedItems.Count];
    for (var i = 0; i < selectedItems.Count; i++)
    {
      var n = selectedItems[i];
      switch (n)
      {
        case ScanNodeViewModel scan:
          items[i] = new ExportItem(scan);
          break;
        case CloudNodeViewModel cloud:
          items[i] = new ExportItem(cloud);
          break;
        case LinkedScanNodeViewModel linkedScan:
          items[i] = new ExportItem(linkedScan);
          break;
        default:
          // One unsupported node discards the whole selection, giving an empty array and false.
          // For example, a scan plus a track selected together fall back to the command's own
          // node.
          items = Array.Empty<ExportItem>();
          return false;
      }
    }

    return true;
  }
}
