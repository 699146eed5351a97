/*
 * Hosts an empty user control whose only state is DrawText, a bool dependency property registered
 * with a default of false and no change callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.Wpf.Core.Controls
{
	/// <summary>
	/// Interaction logic for WagonCompositionView.xaml
	/// </summary>
	public partial class WagonCompositionView : UserControl
    {
        public WagonCompositionView()
        {
            InitializeComponent();
        }

        public bool DrawText
        {
            get => (bool) GetValue(DrawTextProperty);
            set => SetValue(DrawTextProperty, value);
        }

        public static readonly DependencyProperty DrawTextProperty =
            DependencyProperty.Register("DrawText", typeof(bool), typeof(WagonCompositionView), new PropertyMetadata(false));
    }
}
