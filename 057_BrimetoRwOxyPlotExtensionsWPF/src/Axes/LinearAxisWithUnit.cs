/*
 * A linear axis whose data stays in base units while ticks and labels are shown in the current
 * display unit. The constructor and each unit-system change fetch a conversion factor, a unit
 * symbol and a decimal count, and redraw. Tick spacing is chosen in display units and converted
 * back, so ticks fall on round display values.
 */
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Localization;
using OxyPlotAxis = OxyPlot.Axes;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.Axes;

public class LinearAxisWithUnit : OxyPlotAxis.LinearAxis, IUnitSystemAware
{
    private double _unitConversionFactor = 1;

    public LinearAxisWithUnit(UnitType unitType)
    {
        UnitType = unitType;
        OnUnitSystemChanged(UnitsManager.DistanceUnitSystem);
        WeakLocalizationReferences.Register(this);
    }

    public UnitType UnitType
    {
        get;
    }

    public string StringFormat
    {
        get; private set;
    }

    /// <summary>
    /// Works in display units. Example with factor 2 and a range of 10: 20 display units go to the
    /// base calculation, and a result of 50 exceeds 20, so it is halved to 25 and returned as 12.5
    /// base units. Halving happens at most once.
    /// </summary>
    protected override double CalculateActualInterval(double availableSize, double maxIntervalSize, double minIntervalCount, double maxIntervalCount)
    {
        var max = ActualMaximum - ActualMinimum;
        var preCalc = max * _unitConversionFactor;

        var intervalLength = CalculateActualInterval(availableSize, maxIntervalSize, preCalc, minIntervalCount, maxIntervalCount);
        if (intervalLength > preCalc)
        {
            intervalLength /= 2;
        }

        return intervalLength / _unitConversionFactor;
    }

    protected override string FormatValueOverride(double x)
    {
        // Formats with the current culture, using as many optional decimals as the display style
        // allows.
        return (x * _unitConversionFactor).ToString(StringFormat);
    }

    public void OnUnitSystemChanged(DistanceUnitSystem newSystem)
    {
        var display = UnitsManager.GetDisplayStyle(newSystem, UnitType);
        var unit = display.Unit;
        _unitConversionFactor = unit.ConversionFactor();
        Unit = unit.Symbol();
        // For example, 3 decimal places gives "0.###", so trailing zeros are dropped.
        StringFormat = "0." + new string('#', display.DecimalPlaces);
        PlotModel?.InvalidatePlot(false);
    }
}
