/*
 * Holds a measurement as InternalValue in InternalUnit and keeps DisplayValue equal to it
 * converted into DisplayUnit. DisplayValue is recomputed whenever the value, the internal unit or
 * the display unit changes. On initialization and on each unit-system change, UnitsManager
 * supplies the display unit and decimal places for Type, and assigning DisplayUnit then drives the
 * conversion. On a culture change, the TextBlock's Text binding, whether single or multi, is
 * re-read into the target through its expression so the text refreshes.
 */
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Localization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TBC = Brimeto.Rw.Core.Units.UnitExtensions;

namespace Brimeto.Rw.Wpf.Core.Controls;

/// <summary>
/// Interaction logic for TextBlockWithUnit.xaml
/// </summary>
public partial class TextBlockWithUnit : UserControl, ICultureAware, IUnitSystemAware
{
    /// <summary>
    /// With the default Type of None, OnUnitSystemChanged does nothing, so DisplayUnit and
    /// DecimalPlaces keep these defaults until a Type is set.
    /// </summary>
    private const UnitType DefaultType = UnitType.None;
    private const int DefaultDecimalPlaces = -1;
    private const Unit DefaultDisplayUnit = Unit.Meters;
    private const Unit DefaultInternalUnit = Unit.Meters;

    public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(UnitType), typeof(TextBlockWithUnit), new PropertyMetadata(DefaultType));
    public static readonly DependencyProperty DecimalPlacesProperty = DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(TextBlockWithUnit), new PropertyMetadata(DefaultDecimalPlaces));
    public static readonly DependencyProperty DisplayUnitProperty = DependencyProperty.Register("DisplayUnit", typeof(Unit), typeof(TextBlockWithUnit), new PropertyMetadata(DefaultDisplayUnit, DisplayUnitChangedCallback));
    public static readonly DependencyProperty InternalUnitProperty = DependencyProperty.Register("InternalUnit", typeof(Unit), typeof(TextBlockWithUnit), new PropertyMetadata(DefaultInternalUnit, InternalUnitChangedCallback));
    /// <summary>
    /// BindsTwoWayByDefault is false, so bindings to this property are one-way unless a binding
    /// asks otherwise. The PropertyChanged trigger only matters for such two-way or to-source
    /// bindings.
    /// </summary>
    public static readonly DependencyProperty DisplayValueProperty = DependencyProperty.Register(
        "DisplayValue", typeof(double), typeof(TextBlockWithUnit), new FrameworkPropertyMetadata(0.0)
        {
            BindsTwoWayByDefault = false,
            DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        });
    public static readonly DependencyProperty InternalValueProperty = DependencyProperty.Register(
        "InternalValue", typeof(double), typeof(TextBlockWithUnit), new FrameworkPropertyMetadata(0.0, InternalValueChangedCallback)
        {
            BindsTwoWayByDefault = false,
            DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        });

    /// <summary>
    /// Initialized is raised after properties set in markup, such as Type, have been applied, so
    /// the unit-system lookup below sees the declared Type.
    /// </summary>
    protected override void OnInitialized(EventArgs e)
    {
        WeakLocalizationReferences.Register((ICultureAware)this);
        InitializeComponent();
        base.OnInitialized(e);

        var system = UnitsManager.DistanceUnitSystem;
        OnUnitSystemChanged(system);
    }

    public UnitType Type
    {
        get => (UnitType)GetValue(TypeProperty);
        set => SetValue(TypeProperty, value);
    }

    public int DecimalPlaces
    {
        get => (int)GetValue(DecimalPlacesProperty);
        set => SetValue(DecimalPlacesProperty, value);
    }

    public Unit DisplayUnit
    {
        get => (Unit)GetValue(DisplayUnitProperty);
        set => SetValue(DisplayUnitProperty, value);
    }

    public Unit InternalUnit
    {
        get => (Unit)GetValue(InternalUnitProperty);
        set => SetValue(InternalUnitProperty, value);
    }

    public double DisplayValue
    {
        get => (double)GetValue(DisplayValueProperty);
        set => SetValue(DisplayValueProperty, value);
    }

    public double InternalValue
    {
        get => (double)GetValue(InternalValueProperty);
        set => SetValue(InternalValueProperty, value);
    }

    public void OnCultureChanged(System.Globalization.CultureInfo newCulture)
    {
        // We want to update the textblock text when the culture changes.
        // Since we are not updating directly the internal value, we need to force the bindings to refresh.
        if (TbwuTextBlock == null)
        {
            return;
        }

        var expressionBase1 = BindingOperations.GetBindingExpression(TbwuTextBlock, TextBlock.TextProperty);
        expressionBase1?.UpdateTarget();
        var expressionBase2 = BindingOperations.GetMultiBindingExpression(TbwuTextBlock, TextBlock.TextProperty);
        expressionBase2?.UpdateTarget();
    }

    /// <summary>
    /// Assigning a different DisplayUnit fires DisplayUnitChangedCallback, which recomputes
    /// DisplayValue. Assigning the same unit fires no callback and leaves DisplayValue unchanged. A
    /// Type of None returns early and keeps the current unit and decimal places.
    /// </summary>
    public void OnUnitSystemChanged(DistanceUnitSystem newSystem)
    {
        var type = Type;

        if (type == UnitType.None)
        {
            return;
        }

        var style = UnitsManager.GetDisplayStyle(newSystem, type);

        DisplayUnit = style.Unit;
        DecimalPlaces = style.DecimalPlaces;
    }

    /// <summary>
    /// Divides by the internal unit's factor and multiplies by the display unit's. With factors of
    /// 1 and 1000, an internal 2.5 becomes 2500. The Equals check skips the assignment, and its
    /// change notification, when the result matches the current DisplayValue; unlike ==, Equals
    /// also treats two NaN values as equal.
    /// </summary>
    private void OnInternalValueChanged(object newValue)
    {
        var newInternalValue = (double)newValue;
        var oldInternalUnit = InternalUnit;
        var oldDisplayValue = DisplayValue;
        var displayUnit = DisplayUnit;
        var newDisplayValue = (newInternalValue / TBC.ConversionFactor(oldInternalUnit)) * TBC.ConversionFactor(displayUnit);
        if (!oldDisplayValue.Equals(newDisplayValue))
        {
            DisplayValue = newDisplayValue;
        }
    }

    /// <summary>
    /// Converts using the incoming unit rather than re-reading DisplayUnit. InternalValue is left
    /// untouched, and only DisplayValue is updated.
    /// </summary>
    private void OnDisplayUnitChanged(object newValue)
    {
        var internalValue = InternalValue;
        var oldInternalUnit = InternalUnit;
        var oldDisplayValue = DisplayValue;
        var newDisplayUnit = (Unit)newValue;
        var newDisplayValue = (internalValue / TBC.ConversionFactor(oldInternalUnit)) * TBC.ConversionFactor(newDisplayUnit);
        if (!oldDisplayValue.Equals(newDisplayValue))
        {
            DisplayValue = newDisplayValue;
        }
    }

    /// <summary>
    /// The stored number is not converted: the same InternalValue is read in the new internal unit,
    /// so only DisplayValue changes.
    /// </summary>
    private void OnInternalUnitChanged(object newValue)
    {
        var internalValue = InternalValue;
        var newInternalUnit = (Unit)newValue;
        var oldDisplayValue = DisplayValue;
        var displayUnit = DisplayUnit;
        var newDisplayValue = (internalValue / TBC.ConversionFactor(newInternalUnit)) * TBC.ConversionFactor(displayUnit);
        if (!oldDisplayValue.Equals(newDisplayValue))
        {
            DisplayValue = newDisplayValue;
        }
    }

    /// <summary>
    /// These three static callbacks only forward the new value to the matching instance handler and
    /// ignore any other DependencyObject.
    /// </summary>
    private static void InternalValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is TextBlockWithUnit unitConvertorString)
            unitConvertorString.OnInternalValueChanged(e.NewValue);
    }

    private static void DisplayUnitChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is TextBlockWithUnit unitConvertorString)
            unitConvertorString.OnDisplayUnitChanged(e.NewValue);
    }

    private static void InternalUnitChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is TextBlockWithUnit unitConvertorString)
            unitConvertorString.OnInternalUnitChanged(e.NewValue);
    }
}
