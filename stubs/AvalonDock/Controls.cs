// Stand-in for AvalonDock's layout item containers and its BoolToVisibilityConverter (package
// Dirkster.AvalonDock, not served): the properties the program's container styles set.
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace AvalonDock.Controls
{
    /// <summary>
    /// Unlike AvalonDock, a layout item here is not tied to a layout model, and its close commands
    /// have no defaults. These are plain dependency properties: setting one changes nothing else,
    /// and each command stays null until a style sets it.
    /// </summary>
    public class LayoutItem : FrameworkElement
    {
        public static readonly DependencyProperty ContentIdProperty = Register<string>(nameof(ContentId));
        public static readonly DependencyProperty TitleProperty = Register<string>(nameof(Title));
        public static readonly DependencyProperty CanCloseProperty = Register<bool>(nameof(CanClose), true);
        public static readonly DependencyProperty CanFloatProperty = Register<bool>(nameof(CanFloat), true);
        public static readonly DependencyProperty IsActiveProperty = Register<bool>(nameof(IsActive));
        public static readonly DependencyProperty IsSelectedProperty = Register<bool>(nameof(IsSelected));
        public static readonly DependencyProperty CloseCommandProperty = Register<ICommand>(nameof(CloseCommand));
        public static readonly DependencyProperty CloseAllButThisCommandProperty = Register<ICommand>(nameof(CloseAllButThisCommand));
        public static readonly DependencyProperty CloseAllCommandProperty = Register<ICommand>(nameof(CloseAllCommand));

        public object Model => DataContext;
        public string ContentId { get => (string)GetValue(ContentIdProperty); set => SetValue(ContentIdProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public bool CanClose { get => (bool)GetValue(CanCloseProperty); set => SetValue(CanCloseProperty, value); }
        public bool CanFloat { get => (bool)GetValue(CanFloatProperty); set => SetValue(CanFloatProperty, value); }
        public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public ICommand CloseCommand { get => (ICommand)GetValue(CloseCommandProperty); set => SetValue(CloseCommandProperty, value); }
        public ICommand CloseAllButThisCommand { get => (ICommand)GetValue(CloseAllButThisCommandProperty); set => SetValue(CloseAllButThisCommandProperty, value); }
        public ICommand CloseAllCommand { get => (ICommand)GetValue(CloseAllCommandProperty); set => SetValue(CloseAllCommandProperty, value); }

        protected static DependencyProperty Register<T>(string name, T defaultValue = default) =>
            DependencyProperty.Register(name, typeof(T), typeof(LayoutItem), new PropertyMetadata(defaultValue));
    }

    public class LayoutAnchorableItem : LayoutItem
    {
        public static readonly DependencyProperty CanHideProperty = Register<bool>(nameof(CanHide), true);
        public static readonly DependencyProperty HideCommandProperty = Register<ICommand>(nameof(HideCommand));

        public bool CanHide { get => (bool)GetValue(CanHideProperty); set => SetValue(CanHideProperty, value); }
        public ICommand HideCommand { get => (ICommand)GetValue(HideCommandProperty); set => SetValue(HideCommandProperty, value); }
    }
}

namespace AvalonDock.Converters
{
    /// <summary>true → Visible; false → the Visibility given as parameter, else Collapsed.</summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is true)
                return Visibility.Visible;
            return parameter is Visibility hidden ? hidden : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }
}
