/*
 * Keeps the view's Color dependency property and the Color of its own ColorPickerViewModel in
 * step, in both directions. Setting the property pushes the value into the view model. A
 * view-model Color change raised through PropertyChanged is written back. WPF calls the change
 * callback only when the value actually differs.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brimeto.Rw.Wpf.Core.Windows.ColorPicker
{
    public partial class ColorPickerView
    {
        /// <summary>
        /// Red is only the default; the callback does not run for a default value, so the view
        /// model keeps its own colour until Color is set.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            nameof(Color), typeof(Color), typeof(ColorPickerView), new PropertyMetadata(Colors.Red, OnColorChanged));

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public ColorPickerView()
        {
            var viewModel = new ColorPickerViewModel();
            viewModel.PropertyChanged += ViewModelOnPropertyChanged;
            // The view model is set as DataContext before InitializeComponent so that bindings
            // find it; OnColorChanged assumes DataContext is still this view model.
            DataContext = viewModel;
            InitializeComponent();
        }

        private static void OnColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var view = (ColorPickerView)o;
            var viewModel = (ColorPickerViewModel)view.DataContext;
            viewModel.Color = (Color)e.NewValue;
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // All other view-model properties are ignored.
            if (e.PropertyName != nameof(ColorPickerViewModel.Color))
                return;
            Color = ((ColorPickerViewModel)sender).Color;
        }
    }
}
