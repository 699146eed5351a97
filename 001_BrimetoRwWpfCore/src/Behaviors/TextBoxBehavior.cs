/*
 * Attached properties that, when set on a TextBox, subscribe static handlers to its events and
 * unsubscribe them when cleared, so the property value is the only switch for each behavior. The
 * four input filters inspect every PreviewTextInput composition and mark it handled to drop it.
 * All four also share one PreviewKeyDown handler that drops the Space key. Select-all pairs a
 * mouse-down handler that forces focus with a focus handler that selects the text. The watermark
 * handlers add or remove adorners on the box's adorner layer as focus and text change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using log4net;

namespace Brimeto.Rw.Wpf.Core.Behaviors;

/// <summary>
///     Some text box related behaviors.
/// </summary>
public static class TextBoxBehavior
{
#region Fields
    /// <summary>
    /// Named after the class; the input filters write rejected non-control characters to it at
    /// debug level.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(nameof(TextBoxBehavior));

    /// <summary>
    ///     The select all on focus property.
    /// </summary>
    public static readonly DependencyProperty SelectAllOnFocusProperty =
        DependencyProperty.RegisterAttached("SelectAllOnFocus", typeof(bool), typeof(TextBoxBehavior),
            new PropertyMetadata(false, SelectAllOnFocusPropertyChanged));

    /// <summary>
    ///     The allow digit input only property.
    /// </summary>
    public static readonly DependencyProperty AllowDigitInputOnlyProperty =
        DependencyProperty.RegisterAttached("AllowDigitInputOnly", typeof(bool), typeof(TextBoxBehavior),
            new PropertyMetadata(false, AllowDigitInputOnlyPropertyChanged));

    /// <summary>
    ///     The allow digit and punctuation input only property.
    /// </summary>
    public static readonly DependencyProperty AllowDigitAndPunctuationInputOnlyProperty =
        DependencyProperty.RegisterAttached("AllowDigitAndPunctuationInputOnly", typeof(bool),
            typeof(TextBoxBehavior),
            new PropertyMetadata(false, AllowDigitAndPunctuationInputOnlyPropertyChanged));

    /// <summary>
    ///     The allow alphanumeric input only property.
    /// </summary>
    public static readonly DependencyProperty AllowAlphanumericInputOnlyProperty =
        DependencyProperty.RegisterAttached("AllowAlphanumericInputOnly", typeof(bool), typeof(TextBoxBehavior),
            new PropertyMetadata(false, AllowAlphanumericInputOnlyPropertyChanged));

    /// <summary>
    ///     The allow double input only property.
    /// </summary>
    public static readonly DependencyProperty AllowDoubleInputOnlyProperty =
        DependencyProperty.RegisterAttached("AllowDoubleInputOnly", typeof(bool), typeof(TextBoxBehavior),
            new PropertyMetadata(false, AllowDoubleInputOnlyPropertyChanged));

    /// <summary>
    ///     The auto scroll to end property.
    /// </summary>
    public static readonly DependencyProperty AutoScrollToEndProperty =
        DependencyProperty.RegisterAttached("AutoScrollToEnd", typeof(bool), typeof(TextBoxBehavior),
            new UIPropertyMetadata(false, AutoScrollToEndPropertyChanged));

    /// <summary>
    ///     The watermark property.
    /// </summary>
    public static readonly DependencyProperty WatermarkProperty =
        DependencyProperty.RegisterAttached("Watermark", typeof(object), typeof(TextBoxBehavior),
            new FrameworkPropertyMetadata(null, WatermarkOnPropertyChanged));
#endregion

    /// <summary>
    ///     SelectAllOnFocusProperty attached dependency property accessor.
    /// </summary>
    /// <param name="obj">The dependency object, expected a TextBox instance.</param>
    /// <returns>True if content of TextBox will be selected all on focus.</returns>
    [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
    [AttachedPropertyBrowsableForType(typeof(TextBox))]
    public static bool GetSelectAllOnFocus(DependencyObject obj)
    {
        // Returns false for a null object instead of throwing; the cast always succeeds because
        // the property is registered as bool with a default of false.
        return obj is not null && (bool)obj.GetValue(SelectAllOnFocusProperty);
    }

    /// <summary>
    ///     SelectAllOnFocusProperty attached dependency property mutator.
    /// </summary>
    /// <param name="obj">The dependency object, expected a TextBox instance.</param>
    /// <param name="value">The content of TextBox will be selected all on focus if true was specified here.</param>
    public static void SetSelectAllOnFocus(DependencyObject obj, bool value)
    {
        obj?.SetValue(SelectAllOnFocusProperty, value);
    }

    /// <summary>
    /// Throws for anything other than a TextBox. True adds both handlers, while false or null
    /// removes them. Removing a handler that was never added does nothing.
    /// </summary>
    private static void SelectAllOnFocusPropertyChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBox tb)
        {
            throw new InvalidOperationException("Can only set this attached property on a TextBox, not on " + d);
        }

        // The callback only fires on a real change of value, so true never arrives twice in a row
        // and the handlers are not added twice.
        if (e.NewValue as bool? == true)
        {
            tb.GotKeyboardFocus += SelectAllOnFocus_GotKeyboardFocus;
            tb.PreviewMouseLeftButtonDown += SelectAllOnFocus_PreviewMouseLeftButtonDown;
        }
        else
        {
            tb.GotKeyboardFocus -= SelectAllOnFocus_GotKeyboardFocus;
            tb.PreviewMouseLeftButtonDown -= SelectAllOnFocus_PreviewMouseLeftButtonDown;
        }
    }

    /// <summary>
    /// Handles the click that gives an unfocused box focus. It focuses the box itself and marks the
    /// event handled, so the TextBox's own mouse-down handling does not place the caret and drop
    /// the selection made by the focus handler. Clicks on an already focused box pass through, so a
    /// second click positions the caret normally.
    /// </summary>
    private static void SelectAllOnFocus_PreviewMouseLeftButtonDown(object? sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Falls back to walking visual parents from the clicked element; the click is ignored if
        // no TextBox is found.
        if (sender is not TextBox tb)
        {
            tb = GetParentTextBoxFromVisualTree(e.OriginalSource);

            if (tb is null)
            {
                return;
            }
        }

        // Read-only boxes keep normal click behaviour and are never selected.
        if (tb.IsReadOnly)
        {
            return;
        }

        if (!tb.IsKeyboardFocusWithin)
        {
            tb.Focus();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Selects all text whenever the box gains keyboard focus, whether by Tab or by the forced
    /// focus above. The sender is tried first, then the original source, and read-only boxes are
    /// skipped as in the mouse handler.
    /// </summary>
    private static void SelectAllOnFocus_GotKeyboardFocus(object? sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
        if (((sender as TextBox) ?? e.OriginalSource as TextBox) is { IsReadOnly: false } textBox)
        {
            textBox.SelectAll();
        }
    }

    /// <summary>
    ///     AllowDigitInputOnly attached dependency property accessor.
    /// </summary>
    /// <param name="obj">The dependency object, expected a TextBox instance.</param>
    /// <returns>True if only digit input is accepted.</returns>
    [AttachedPropertyBrowsableForType(typeof(TextBox))]
    public static bool GetAllowDigitInputOnly(DependencyObject obj)
    {
        return obj is not null && (bool)obj.GetValue(AllowDigitInputOnlyProperty);
    }

    /// <summary>
    ///     AllowDigitInputOnly attached dependency property mutator.
    /// </summary>
    /// <param name="obj">The dependency object, expected a TextBox instance.</param>
    /// <param name="value">True to accept only digit input.</param>
    public static void SetAllowDigitInputOnly(DependencyObject obj, bool value)
    {
        obj?.SetValue(AllowDigitInputOnlyProperty, value);
    }

    /// <summary>
    /// Same switch pattern as select-all: a non-TextBox throws, true adds the digit filter plus the
    /// Space blocker, and false or null removes both.
    /// </summary>
    private static void AllowDigitInputOnlyPropertyChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBox tb)
        {
            throw new InvalidOperationException("Cannot attach AllowDigitInputOnly behavior to " + d);
        }

        if ((bool?)e.NewValue ?? false)
        {
            tb.PreviewTextInput += AllowDigitInputOnly_PreviewTextInput;
            // All four filters attach this same handler, each adding its own copy. Turning one
            // filter off removes only one copy, so Space stays blocked while another filter is
            // still on.
            tb.PreviewKeyDown += PreviewKeyDownIgnoreSpace;
        }
        else
        {
            tb.PreviewKeyDown -= PreviewKeyDownIgnoreSpace;
            tb.PreviewTextInput -= AllowDigitInputOnly_PreviewTextInput;
        }
    }

    /// <summary>
    /// One bad character rejects the whole composition, e.g. "1a" is dropped entirely because of
    /// 'a'. char.IsDigit accepts any Unicode decimal digit, not only 0-9. Control characters are
    /// dropped too, but without a log entry.
    /// </summary>
    private static void AllowDigitInputOnly_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
        var addText = e.Text;

        for (var i = 0; i < addText.Length; i++)
        {
            var c = addText[i];
            if (!char.IsDigit(c))
            {
                if (!char.IsControl(c))
                {
                    Logger.DebugFormat("AllowDigitInputOnly_PreviewTextInput invalid key '{0}' detected, ignore", c);
                }

                e.Handled = true;

                return;
            }
        }
    }
    /// <summary>
    ///     AllowDigitAndPunctuationInputOnly attached dependency property accessor.
    /// </summary>
    /// <param name="obj">The dependency object, expected a TextBox instance.</param>
    /// <returns>True if only digit and punctuation input is accepted.</returns>
    [AttachedPropertyBrowsableForType(typeof(TextBox))]
    public static bool GetAllowDigitAndPunctuationInputOnly(DependencyObject obj)
    {
        // There is no null guard here, unlike the other accessors, so the caller must pass an
        // object.
        return (bool)obj.GetValue(AllowDigitAndPunctuationInputOnlyProperty);
    }

    /// <summary>
    ///     AllowDigitAndPunctuationInputOnly attached dependency property mutator.
    /// </summary>
    /// <param name="obj">The dependency object, expected a TextBox instance.</param>
    /// <param name="value">True to accept only digit and punctuation input.</param>
    public static void SetAllowDigitAndPunctuationInputOnly(DependencyObject obj, bool value)
    {
        obj.SetValue(AllowDigitAndPunctuationInputOnlyProperty, value);
    }

    private static void AllowDigitAndPunctuationInputOnlyPropertyChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBox tb)
        {
            throw new InvalidOperationException("Cannot attach AllowDigitInputOnly behavior to " + d);
        }

        if ((bool?)e.NewValue ?? false)
        {
            tb.PreviewTextInput += AllowDigitAndPunctuationInputOnly_PreviewTextInput;
            tb.PreviewKeyDown += PreviewKeyDownIgnoreSpace;
        }
        else
        {
            tb.PreviewKeyDown -= PreviewKeyDownIgnoreSpace;
            tb.PreviewTextInput -= AllowDigitAndPunctuationInputOnly_PreviewTextInput;
        }
    }

    /// <summary>
    /// Accepts digits and any Unicode punctuation, so '.', ',', '-' and '/' pass. '+' is rejected
    /// because char.IsPunctuation classes it as a math symbol.
    /// </summary>
    private static void AllowDigitAndPunctuationInputOnly_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
        var addText = e.Text;

        for (var i = 0; i < addText.Length; i++)
        {
            var c = addText[i];
            if (!char.IsDigit(c) && !char.IsPunctuation(c))
            {
                if (!char.IsControl(c))
                {
                    Logger.DebugFormat("AllowDigitInputOnly_PreviewTextInput invalid key '{0}' detected, ignore", c);
                }

                e.Handled = true;

                return;
            }
        }
    }

    /// <summary>
    ///     AllowAlphanumericInputOnly attached dependency property accessor.
    /// </summary>
    /// <param name="obj">The dependency object, expected a TextBox instance.</param>
    /// <returns>True if only alphanumeric input is accepted.</returns>
    [AttachedPropertyBrowsableForType(typeof(TextBox))]
    public static bool GetAllowAlphanumericInputOnly(DependencyObject obj)
    {
        return obj is not null && (bool)obj.GetValue(AllowAlphanumericInputOnlyProperty);
    }

    /// <summary>
    ///     AllowAlphanumericInputOnly attached dependency property mutator.
    /// </summary>
    /// <param name="obj">The dependency object, expected a TextBox instance.</param>
    /// <param name="value">True to accept only alphanumeric input.</param>
    public static void SetAllowAlphanumericInputOnly(DependencyObject obj, bool value)
    {
        obj?.SetValue(AllowAlphanumericInputOnlyProperty, value);
    }

    private static void AllowAlphanumericInputOnlyPropertyChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBox tb)
        {
            throw new InvalidOperationException("Cannot attach AllowAlphanumericInputOnly behavior to " + d);
        }

        if ((bool?)e.NewValue ?? false)
        {
            tb.PreviewTextInput += AllowAlphanumericInputOnly_PreviewTextInput;
            tb.PreviewKeyDown += PreviewKeyDownIgnoreSpace;
        }
        else
        {
            tb.PreviewKeyDown -= PreviewKeyDownIgnoreSpace;
            tb.PreviewTextInput -= AllowAlphanumericInputOnly_PreviewTextInput;
        }
    }

    /// <summary>
    /// char.IsLetterOrDigit accepts letters of any script, so 'é' passes while '_' and '-' are
    /// rejected.
    /// </summary>
    private static void AllowAlphanumericInputOnly_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
        var addText = e.Text;

        for (var i = 0; i < addText.Length; i++)
        {
            var c = addText[i];
            if (!char.IsLetterOrDigit(c))
            {
                if (!char.IsControl(c))
                {
                    Logger.DebugFormat("AllowAlphanumericInputOnly_PreviewTextInput invalid key '{0}' detected, ignore", c);
                }

                e.Handled = true;

                return;
            }
        }
    }

    /// <summary>
    ///     AllowDoubleInputOnly attached dependency property accessor.
    /// </summary>
    /// <param name="obj">The dependency object, expected a TextBox instance.</param>
    /// <returns>True if only double input is accepted.</returns>
    [AttachedPropertyBrowsableForType(typeof(TextBox))]
    public static bool GetAllowDoubleInputOnly(DependencyObject obj)
    {
        return obj is not null && (bool)obj.GetValue(AllowDoubleInputOnlyProperty);
    }

    /// <summary>
    ///     AllowDoubleInputOnly attached dependency property mutator.
    /// </summary>
    /// <param name="obj">The dependency object, expected a TextBox instance.</param>
    /// <param name="value">True to accept only double input.</param>
    public static void SetAllowDoubleInputOnly(DependencyObject obj, bool value)
    {
        obj?.SetValue(AllowDoubleInputOnlyProperty, value);
    }

    private static void AllowDoubleInputOnlyPropertyChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBox tb)
        {
            throw new InvalidOperationException("Cannot attach AllowDoubleInputOnly behavior to " + d);
        }

        if (e.NewValue as bool? == true)
        {
            tb.PreviewTextInput += AllowDoubleInputOnly_PreviewTextInput;
            tb.PreviewKeyDown += PreviewKeyDownIgnoreSpace;
        }
        else
        {
            tb.PreviewKeyDown -= PreviewKeyDownIgnoreSpace;
            tb.PreviewTextInput -= AllowDoubleInputOnly_PreviewTextInput;
        }
    }

    /// <summary>
    /// Keeps a number to one decimal separator and an optional leading minus, using the separator
    /// and sign of the current UI culture. A separator key never inserts a second separator; if one
    /// already exists, the caret jumps just past it instead. Every other input must be all digits.
    /// </summary>
    private static void AllowDoubleInputOnly_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
        // The direct cast holds because the handler is only attached after the callback has
        // confirmed a TextBox.
        var tb = (TextBox)sender;
        var textCultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
        var numberFormatInfo = textCultureInfo.NumberFormat;
        var decimalSeparator = numberFormatInfo.NumberDecimalSeparator;

        // '.' and ',' are both treated as separator keys regardless of culture, alongside the
        // culture's own separator string.
        if (e.Text is "." or "," || e.Text == decimalSeparator)
        {
            var text = tb.Text;
            // Only the culture's separator is searched, with an ordinal comparison.
            var decimalSeparatorIndex = text.IndexOf(decimalSeparator, StringComparison.Ordinal);

            // With no separator present the culture's separator is inserted in place of the key,
            // e.g. separator "." and text "12" gives "12.".
            if (decimalSeparatorIndex < 0)
            {
                Logger.DebugFormat("AllowDoubleInputOnly_PreviewTextInput separator {0} detected, but not found in '{1}', noop", e.Text, text);

                if (e.Text != decimalSeparator)
                {
                    var selectionStart = tb.SelectionStart;
                    tb.SelectedText = decimalSeparator;
                    tb.CaretIndex = selectionStart + decimalSeparator.Length;
                    e.Handled = true;
                }

                return;
            }

            Logger.DebugFormat("AllowDoubleInputOnly_PreviewTextInput separator {0} detected, move caret from {1} to {2}", e.Text, tb.CaretIndex, decimalSeparatorIndex + 1);
            // Example: text "12.5" with the caret at 0 and separator "."; typing "," finds index
            // 2, moves the caret to 3 (before '5') and drops the keystroke.
            tb.CaretIndex = decimalSeparatorIndex + 1;

            e.Handled = true;

            return;
        }

        var negativeSign = numberFormatInfo.NegativeSign;
        if (e.Text == negativeSign)
        {
            // With a selection the sign is let through, since typing replaces the selected text.
            if (tb.SelectionLength > 0)
            {
                return;
            }

            // Blocked when the caret is past the start or a sign already exists. Caret 0 in "12"
            // gives "-12", while caret 1 in "12" or any caret in "-12" is rejected.
            e.Handled = tb.CaretIndex > 0 || tb.Text.Contains(negativeSign);

            return;
        }

        // Anything else holding a non-digit, such as 'e' or '+', is dropped.
        if (e.Text.Any(c => !char.IsDigit(c)))
        {
            e.Handled = true;
        }
    }

    /// <summary>
    ///     AutoScrollToEnd attached dependency property accessor.
    /// </summary>
    /// <param name="obj">The dependency object, expected a TextBox instance.</param>
    /// <returns>True if the TextBox has auto scroll to end behavior enabled.</returns>
    public static bool GetAutoScrollToEnd(DependencyObject obj)
    {
        return obj is not null && (bool)obj.GetValue(AutoScrollToEndProperty);
    }

    /// <summary>
    ///     AutoScrollToEnd attached dependency property mutator.
    /// </summary>
    /// <param name="obj">The dependency object, expected a TextBox instance.</param>
    /// <param name="value">True to enable auto scroll to end behavior.</param>
    public static void SetAutoScrollToEnd(DependencyObject obj, bool value)
    {
        obj?.SetValue(AutoScrollToEndProperty, value);
    }

    /// <summary>
    /// A non-TextBox target is silently ignored here rather than throwing. The old/new comparison
    /// stops the handler from being added twice.
    /// </summary>
    private static void AutoScrollToEndPropertyChanged(
        DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs e)
    {
        var newValue = (bool)e.NewValue;
        if (dependencyObject is not TextBox tb || (bool)e.OldValue == newValue)
        {
            return;
        }

        if (newValue)
        {
            tb.TextChanged += AutoScrollToEnd_TextChanged;
        }
        else
        {
            tb.TextChanged -= AutoScrollToEnd_TextChanged;
        }
    }

    /// <summary>
    /// Skipped while the box has focus, so the caret and scroll position are not moved while the
    /// user is typing.
    /// </summary>
    private static void AutoScrollToEnd_TextChanged(object? sender, TextChangedEventArgs args)
    {
        var tb = (TextBox)sender!;

        if (tb.IsFocused)
        {
            return;
        }

        // Multi-line content scrolls to the last line at once; a single line is scrolled
        // horizontally instead.
        if (tb.LineCount > 1)
        {
            tb.ScrollToEnd();
        }
        else
        {
            // Queued at Input priority, which is below Render, so it runs after the pending layout
            // for the new text.
            tb.Dispatcher?.BeginInvoke(new Action(() => tb.ScrollToHorizontalOffset(1000)), DispatcherPriority.Input, null);
        }
    }

    /// <summary>
    ///     Get the watermark of a TextBox.
    /// </summary>
    /// <param name="d">The dependency object, expected a TextBox instance.</param>
    /// <returns>Watermark.</returns>
    public static object? GetWatermark(DependencyObject d)
    {
        return d?.GetValue(WatermarkProperty);
    }

    /// <summary>
    ///     Set the watermark of a TextBox.
    /// </summary>
    /// <param name="d">The dependency object, expected a TextBox instance.</param>
    /// <param name="value">Watermark.</param>
    public static void SetWatermark(DependencyObject d, object? value)
    {
        d?.SetValue(WatermarkProperty, value);
    }

    /// <summary>
    /// Any non-null value turns the watermark on, and null turns it off. The direct cast throws
    /// InvalidCastException on anything other than a TextBox. All five events share one handler
    /// that re-evaluates visibility: Loaded covers the first display and TextChanged covers text
    /// set from code.
    /// </summary>
    private static void WatermarkOnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var tb = (TextBox)d;

        if (e.NewValue is not null)
        {
            tb.Loaded += Watermark_OnFocusChanged;
            tb.GotKeyboardFocus += Watermark_OnFocusChanged;
            tb.LostFocus += Watermark_OnFocusChanged;
            tb.LostKeyboardFocus += Watermark_OnFocusChanged;
            tb.TextChanged += Watermark_OnFocusChanged;
        }
        else
        {
            tb.Loaded -= Watermark_OnFocusChanged;
            tb.GotKeyboardFocus -= Watermark_OnFocusChanged;
            tb.LostFocus -= Watermark_OnFocusChanged;
            tb.LostKeyboardFocus -= Watermark_OnFocusChanged;
            tb.TextChanged -= Watermark_OnFocusChanged;
        }
    }

    /// <summary>
    /// Shows the watermark only when the box has no focus of any kind and its text is null or
    /// empty; otherwise it removes every WatermarkAdorner on the box. Returns early when no adorner
    /// layer is found above the box; the Loaded event gives it another try later.
    /// </summary>
    private static void Watermark_OnFocusChanged(object? sender, RoutedEventArgs e)
    {
        var tb = (TextBox)sender!;
        var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(tb);

        if (layer is null)
        {
            return;
        }

        if (!(tb.IsFocused || tb.IsKeyboardFocusWithin || tb.IsKeyboardFocused) && string.IsNullOrEmpty(tb.Text))
        {
            // GetWatermark is non-null here because these handlers are only attached while the
            // value is non-null.
            if (layer.GetAdorners(tb)?.OfType<Adorners.WatermarkAdorner>().Any() != true)
            {
                layer.Add(new Adorners.WatermarkAdorner(tb, GetWatermark(tb)!));
            }
        }
        else
        {
            var adorners = layer.GetAdorners(tb);
            if (adorners is null)
            {
                return;
            }

            foreach (Adorners.WatermarkAdorner adorner in adorners.OfType<Adorners.WatermarkAdorner>())
            {
                adorner.Visibility = Visibility.Hidden;
                layer.Remove(adorner);
            }
        }
    }

    /// <summary>
    ///     Extracts a Windows.Controls.TextBox control from the visual hierarchy.
    /// </summary>
    /// <param name="source">The source object (ex. e.OriginalSource)</param>
    /// <returns>A Windows.Controls.TextBox control or null</returns>
    private static TextBox? GetParentTextBoxFromVisualTree(object? source)
    {
        // Starts at the source itself, so a TextBox source is returned as is. A source that is not
        // a UIElement gives null at once, and otherwise the walk stops at the first TextBox or at
        // the root.
        DependencyObject? result = source as UIElement;

        while (result is not null and not TextBox)
        {
            result = System.Windows.Media.VisualTreeHelper.GetParent(result);
        }

        return result as TextBox;
    }

    /// <summary>
    /// Handled ends up true only for Space; for any other key it is set to false.
    /// </summary>
    private static void PreviewKeyDownIgnoreSpace(object? sender, System.Windows.Input.KeyEventArgs e)
    {
        e.Handled = e.Key == System.Windows.Input.Key.Space;
    }
}
