/*
 * Keeps two numeric dependency properties, InternalValue and DisplayValue, in step by converting
 * between InternalUnit and DisplayUnit with each unit's ConversionFactor. A change to either value
 * or to either unit recomputes the other value. Both values bind two-way and push on every change,
 * and a pair of flags stops one conversion from re-entering the opposite one. When Type is not
 * None, DisplayUnit and DecimalPlaces come from the UnitsManager display style for the current
 * distance unit system. That style is applied at initialization, whenever Type changes and
 * whenever the unit system changes.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.Wpf.Core.Controls
{
    /// <summary>
    /// Interaction logic for TextBoxWithUnit.xaml
    /// </summary>
    public partial class TextBoxWithUnit : ICultureAware, IUnitSystemAware
    {

		#region Dependency properties

		#region Type

	    private const UnitType DefaultType = UnitType.None;

	    public UnitType Type
	    {
		    get => (UnitType) GetValue(TypeProperty);
		    set => SetValue(TypeProperty, value);
	    }

	    public static readonly DependencyProperty TypeProperty =
		    DependencyProperty.Register("Type", typeof(UnitType), typeof(TextBoxWithUnit), new PropertyMetadata(DefaultType, TypeChangedCallback));

		/// <summary>
		/// Reapplies the display style for the current unit system, so a newly set Type takes its
		/// unit and precision at once instead of waiting for the next unit-system change.
		/// </summary>
		private static void TypeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
	    {
		    if (d is TextBoxWithUnit instance)
		    {
				instance.OnUnitSystemChanged(UnitsManager.DistanceUnitSystem);
			}
		}

		#endregion

		#region IsReadonly

	    private const bool DefaultIsReadonly = false;

	    public bool IsReadonly
	    {
		    get => (bool) GetValue(IsReadonlyProperty);
		    set => SetValue(IsReadonlyProperty, value);
	    }

	    public static readonly DependencyProperty IsReadonlyProperty =
		    DependencyProperty.Register("IsReadonly", typeof(bool), typeof(TextBoxWithUnit), new PropertyMetadata(DefaultIsReadonly));

		#endregion

		#region DecimalPlaces

		private const int DefaultDecimalPlaces = -1;

		public int DecimalPlaces
	    {
		    get => (int) GetValue(DecimalPlacesProperty);
		    set => SetValue(DecimalPlacesProperty, value);
	    }

	    public static readonly DependencyProperty DecimalPlacesProperty =
		    DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(TextBoxWithUnit), new PropertyMetadata(DefaultDecimalPlaces));

		#endregion

		#region DisplayUnit

	    private const Unit DefaultDisplayUnit = Unit.Meter;

	    public Unit DisplayUnit
	    {
		    get => (Unit) GetValue(DisplayUnitProperty);
		    set => SetValue(DisplayUnitProperty, value);
	    }

	    public static readonly DependencyProperty DisplayUnitProperty =
		    DependencyProperty.Register("DisplayUnit", typeof(Unit), typeof(TextBoxWithUnit), new PropertyMetadata(DefaultDisplayUnit, DisplayUnitChangedCallback));

		private static void DisplayUnitChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
	    {
		    if (d is TextBoxWithUnit instance)
		    {
			    instance.OnDisplayUnitChanged(e.NewValue);
		    }
	    }

		#endregion

		#region InternalUnit

	    private const Unit DefaultInternalUnit = Unit.Meter;

	    public Unit InternalUnit
	    {
		    get => (Unit) GetValue(InternalUnitProperty);
		    set => SetValue(InternalUnitProperty, value);
	    }

	    public static readonly DependencyProperty InternalUnitProperty =
		    DependencyProperty.Register("InternalUnit", typeof(Unit), typeof(TextBoxWithUnit), new PropertyMetadata(DefaultInternalUnit, InternalUnitChangedCallback));

		private static void InternalUnitChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
	    {
		    if (d is TextBoxWithUnit instance)
		    {
			    instance.OnInternalUnitChanged(e.NewValue);
		    }
		}

		#endregion

		#region DisplayValue

	    public double DisplayValue
	    {
		    get => (double) GetValue(DisplayValueProperty);
		    set => SetValue(DisplayValueProperty, value);
	    }

	    public static readonly DependencyProperty DisplayValueProperty =
		    DependencyProperty.Register("DisplayValue", typeof(double), typeof(TextBoxWithUnit),
			    new FrameworkPropertyMetadata(0.0, DisplayValueChangedCallback)
				{
					BindsTwoWayByDefault = true,
					DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
				});

	    /// <summary>
	    /// True while OnDisplayValueChanged writes InternalValue. A display change that arrives
	    /// during that write only clears the flag and returns, so the two value callbacks cannot
	    /// keep triggering each other.
	    /// </summary>
	    private bool _displayValueHasTriggered;

	    private static void DisplayValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
	    {
		    if (d is TextBoxWithUnit instance)
		    {
			    instance.OnDisplayValueChanged(e.NewValue);
		    }
	    }

		#endregion

		#region InternalValue

	    public double InternalValue
	    {
		    get => (double) GetValue(InternalValueProperty);
		    set => SetValue(InternalValueProperty, value);
	    }

	    public static readonly DependencyProperty InternalValueProperty =
		    DependencyProperty.Register("InternalValue", typeof(double), typeof(TextBoxWithUnit),
				new FrameworkPropertyMetadata(0.0, InternalValueChangedCallback)
				{
					BindsTwoWayByDefault = true,
					DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
				});

	    /// <summary>
	    /// Mirror of _displayValueHasTriggered, set while OnInternalValueChanged writes
	    /// DisplayValue.
	    /// </summary>
	    private bool _internalValueHasTriggered;

	    private static void InternalValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
	    {
		    if (d is TextBoxWithUnit instance)
		    {
			    instance.OnInternalValueChanged(e.NewValue);
		    }
	    }

		#endregion

		#region EnterCommand

	    public ICommand EnterCommand
	    {
		    get => (ICommand)GetValue(EnterCommandProperty);
		    set => SetValue(EnterCommandProperty, value);
	    }

	    public static readonly DependencyProperty EnterCommandProperty =
		    DependencyProperty.Register("EnterCommand", typeof(ICommand), typeof(TextBoxWithUnit));

		#endregion

		#endregion

		#region Public methods

	    public void FocusAndSelectAll()
	    {
		    Keyboard.Focus(TextBox);
	    }

		#endregion

		#region Private methods

	    /// <summary>
	    /// The named TextBox is null before InitializeComponent, and OnCultureChanged returns early
	    /// in that state. The unit system is applied after base.OnInitialized, so properties set in
	    /// markup, such as Type, are already in place and decide whether the display style is used.
	    /// </summary>
	    protected override void OnInitialized(EventArgs e)
	    {
		    WeakLocalizationReferences.Register((ICultureAware)this);

		    InitializeComponent();
		    base.OnInitialized(e);

		    var distanceSystem = UnitsManager.DistanceUnitSystem;
			OnUnitSystemChanged(distanceSystem);
	    }

	    /// <summary>
	    /// Handles either a single binding or a multi-binding on the inner TextBox's Text; with
	    /// neither, the call does nothing.
	    /// </summary>
	    public void OnCultureChanged(CultureInfo newCulture)
	    {
		    if (TextBox == null)
		    {
				return;
		    }

		    // Update binding source with new culture
		    BindingExpression textBinding;
		    MultiBindingExpression multiTextBinding;

		    if ((textBinding = TextBox.GetBindingExpression(TextBox.TextProperty)) != null)
		    {
			    textBinding.UpdateSource();
		    }

		    if ((multiTextBinding = BindingOperations.GetMultiBindingExpression(TextBox, TextBox.TextProperty)) != null)
		    {
			    multiTextBinding.UpdateSource();
		    }
	    }

		public void OnUnitSystemChanged(DistanceUnitSystem newSystem)
	    {
		    // With Type None, the DisplayUnit and DecimalPlaces set by the caller are left alone.
		    // Otherwise both are overwritten, so an explicit DisplayUnit on a typed control is
		    // replaced on every unit-system change.
		    var type = Type;
		    if (type == UnitType.None)
		    {
				return;
		    }

		    var setting = UnitsManager.GetDisplayStyle(newSystem, type);
		    // Assigning a different unit runs OnDisplayUnitChanged, which rescales DisplayValue
		    // from the unchanged InternalValue.
		    DisplayUnit = setting.Unit;
		    DecimalPlaces = setting.DecimalPlaces;
		}

	    private void OnDisplayValueChanged(object newValue)
	    {
		    if (_displayValueHasTriggered)
		    {
			    _displayValueHasTriggered = false;
			    return;
		    }

		    _displayValueHasTriggered = true;

		    double newValueDouble = (double) newValue;
		    var displayUnit = DisplayUnit;
		    double internalValue = InternalValue;
		    var internalUnit = InternalUnit;
		    // Example: 2.5 with a display factor of 1000 and an internal factor of 1 gives 2.5 /
		    // 1000 * 1 = 0.0025. In the check below, the XOR catches exactly one NaN; two NaNs
		    // make the difference NaN, the comparison false, and nothing is written. The 1e-15
		    // tolerance is absolute, not relative.
		    double newInternalValueDouble = newValueDouble / displayUnit.ConversionFactor() * internalUnit.ConversionFactor();

		    // If the value has changed, update the property
			// (take into consideration NaN, in which case Math.Abs(internalValue - newInternalValueDouble) becomes NaN too)
		    if ((double.IsNaN(internalValue) ^ double.IsNaN(newInternalValueDouble)) || Math.Abs(internalValue - newInternalValueDouble) > 1e-15)
		    {
			    InternalValue = newInternalValueDouble;
		    }

		    // Cleared again here because the nested callback only clears it when it fires.
		    _displayValueHasTriggered = false;
		}

	    private void OnInternalValueChanged(object newValue)
	    {
		    if (_internalValueHasTriggered)
		    {
			    _internalValueHasTriggered = false;
			    return;
		    }

		    _internalValueHasTriggered = true;

		    double newValueDouble = (double) newValue;
		    var internalUnit = InternalUnit;
		    double displayValue = DisplayValue;
		    var displayUnit = DisplayUnit;
		    // Example: 3 with an internal factor of 1 and a display factor of 100 gives 3 / 1 *
		    // 100 = 300.
		    double newDisplayValueDouble = newValueDouble / internalUnit.ConversionFactor() * displayUnit.ConversionFactor();

		    // If the value has changed, update the property
		    // (take into consideration NaN, in which case Math.Abs(displayValue - newDisplayValueDouble) becomes NaN too)
		    if ((double.IsNaN(displayValue) ^ double.IsNaN(newDisplayValueDouble)) || Math.Abs(displayValue - newDisplayValueDouble) > 1e-15)
		    {
			    DisplayValue = newDisplayValueDouble;
		    }

		    _internalValueHasTriggered = false;
	    }

	    /// <summary>
	    /// The callback runs after DisplayUnit already holds the new unit. InternalValue is the
	    /// fixed quantity and only the shown number changes. The comparison is exact Equals,
	    /// without the tolerance used by the value callbacks.
	    /// </summary>
	    private void OnDisplayUnitChanged(object newValue)
	    {
		    double internalValue = InternalValue;
		    var internalUnit = InternalUnit;
			double displayValue = DisplayValue;
		    Unit newDisplayUnit = (Unit) newValue;
		    double newDisplayValueDouble = internalValue / internalUnit.ConversionFactor() * newDisplayUnit.ConversionFactor();

		    if (!displayValue.Equals(newDisplayValueDouble))
		    {
			    DisplayValue = newDisplayValueDouble;
		    }
	    }

	    /// <summary>
	    /// The stored number is kept and reinterpreted in the new unit, so DisplayValue moves
	    /// instead. Example: 5 with the internal factor changing to 1000 and a display factor of 1
	    /// gives 5 / 1000 * 1 = 0.005.
	    /// </summary>
	    private void OnInternalUnitChanged(object newValue)
	    {
		    double internalValue = InternalValue;
		    Unit newInternalUnit = (Unit)newValue;
		    double displayValue = DisplayValue;
		    var displayUnit = DisplayUnit;
		    double newDisplayValueDouble = internalValue / newInternalUnit.ConversionFactor() * displayUnit.ConversionFactor();

		    if (!displayValue.Equals(newDisplayValueDouble))
		    {
			    DisplayValue = newDisplayValueDouble;
		    }
	    }

		#endregion
	}
}
