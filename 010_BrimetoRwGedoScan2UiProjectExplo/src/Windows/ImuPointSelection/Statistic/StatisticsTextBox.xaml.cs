/*
 * Hosts an arbitrary element through the ContentPresenter bound to Element and carries an error
 * state for that element. When ErrorState changes, the static callback hands the value to
 * OnErrorStateChanged. That method raises INotifyPropertyChanged for the derived Error, Warning
 * and ErrorStateNumber properties, which are not dependency properties and would otherwise never
 * announce a change. If ShowFrame is true, it then sets a localized tooltip for the error or
 * warning state.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using Brimeto.Rw.Core;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic;

public partial class StatisticsTextBox : System.Windows.Controls.UserControl, INotifyPropertyChanged
{
    public const StatisticsPropertyErrorState DefaultErrorState = default;

    public const FrameworkElement DefaultContent = null;

    /// <summary>
    /// Two-way by default with the PropertyChanged trigger, so a plain binding to ErrorState writes
    /// every change straight back to its source.
    /// </summary>
    public static readonly DependencyProperty ErrorStateProperty = DependencyProperty.Register(
        nameof(ErrorState),
        typeof(StatisticsPropertyErrorState),
        typeof(StatisticsTextBox),
        new FrameworkPropertyMetadata(DefaultErrorState, propertyChangedCallback:ErrorStateChangedCallback)
        {
            BindsTwoWayByDefault = true,
            DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        });

    public static readonly DependencyProperty ElementProperty = DependencyProperty.Register(
        nameof(Element),
        typeof(FrameworkElement),
        typeof(StatisticsTextBox),
        new PropertyMetadata(DefaultContent, propertyChangedCallback: ElementChangedCallback));

    public static readonly DependencyProperty ShowFrameProperty = DependencyProperty.Register(
        nameof(ShowFrame),
        typeof(bool),
        typeof(StatisticsTextBox),
        new PropertyMetadata(true, propertyChangedCallback: ShowFrameChangedCallback));

    public StatisticsTextBox()
    {
        InitializeComponent();
    }

    public StatisticsPropertyErrorState ErrorState
    {
        get => (StatisticsPropertyErrorState)GetValue(ErrorStateProperty);
        set => SetValue(ErrorStateProperty, value);
    }

    public bool Warning => ErrorState == StatisticsPropertyErrorState.Warning;

    public bool Error => ErrorState == StatisticsPropertyErrorState.Error;

    /// <summary>
    /// Returns 0 whenever ShowFrame is false, otherwise the numeric value of the enum. It is
    /// re-announced only when ErrorState changes.
    /// </summary>
    public int ErrorStateNumber => ShowFrame ? (int)ErrorState : 0;

    public FrameworkElement Element
    {
        get => (FrameworkElement)GetValue(ElementProperty);
        set => SetValue(ElementProperty, value);
    }

    public bool ShowFrame
    {
        get => (bool)GetValue(ShowFrameProperty);
        set => SetValue(ShowFrameProperty, value);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Null or non-element new values fail the type test and are left alone. Otherwise the value it
    /// receives is written back to the same property.
    /// </summary>
    private static void ElementChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StatisticsTextBox self)
        {
            if (e.NewValue is FrameworkElement el)
            {
                self.SetCurrentValue(ElementProperty, el);
            }
        }
    }

    private static void ShowFrameChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StatisticsTextBox self)
        {
            if (e.NewValue is bool show)
            {
                self.SetCurrentValue(ShowFrameProperty, show);
            }
        }
    }

    private static void ErrorStateChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StatisticsTextBox self)
        {
            self.OnErrorStateChanged(e.NewValue);
        }
    }
    
    /// <summary>
    /// SetCurrentValue sets the value without removing a binding on ErrorState, unlike SetValue.
    /// </summary>
    private void OnErrorStateChanged(object newValue)
    {
        if (newValue is not StatisticsPropertyErrorState) return;

        SetCurrentValue(ErrorStateProperty, newValue);

        OnPropertyChanged(nameof(Error));
        OnPropertyChanged(nameof(Warning));
        OnPropertyChanged(nameof(ErrorStateNumber));


        // With the frame hidden, the tooltip keeps whatever it last held.
        if (!ShowFrame) return;
        if (Error)
        {
            ToolTip = Localizer.Get("ImuPointSynchronizationDialog/StatisticsError");
        }
        else if (Warning)
        {
            ToolTip = Localizer.Get("ImuPointSynchronizationDialog/StatisticsWarning");
        }
        else
        {
            ToolTip = null;
        }
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Only a member-access lambda is accepted: () =&gt; Error yields "Error". A body that is
    /// wrapped, for example boxed to object, is not a MemberExpression and throws.
    /// </summary>
    protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
    {
        if (!(propertyExpression.Body is MemberExpression memberExpression))
        {
            throw new ArgumentException("propertyExpression should represent access to a member");
        }

        var propertyName = memberExpression.Member.Name;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
