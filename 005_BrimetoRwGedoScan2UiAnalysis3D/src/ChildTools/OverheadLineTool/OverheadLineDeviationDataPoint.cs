/*
 * A chart point for deviation plots: OxyPlot reads the plain X/Y through GetDataPoint, while the
 * global station is carried along for a label formatted with the configured station format, the
 * current length display style and the UI culture.
 */
using OxyPlot;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool;

internal sealed class OverheadLineDeviationDataPoint : IDataPointProvider
{
  public readonly DataPoint DataPoint;
  public Station GlobalStation;

  public OverheadLineDeviationDataPoint(double x, double y, Station globalStation)
  {
    DataPoint = new DataPoint(x, y);
    GlobalStation = globalStation;
  }

  public DataPoint GetDataPoint()
  {
    return DataPoint;
  }

  public string StationString
  {
    get
    {
      var format = WpfCoreSettings.Default.GlobalStationFormat;
      var style = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Length);
      var provider = System.Globalization.CultureInfo.CurrentUICulture;
      return GlobalStation.Format(format, style, provider, true);
    }
  }

  public OverheadLineDeviationDataPoint GetScaled(double yScale)
  {
    var p = DataPoint;
    // Only Y is scaled; X and the station are copied unchanged into a new instance.
    return new OverheadLineDeviationDataPoint(p.X, p.Y * yScale, GlobalStation);
  }
}
