/*
 * Shows one selectable export column as a check box labelled with Header, next to a small image
 * that switches the cursor to SizeAll while the mouse is over it. The control binds to its own
 * dependency properties, which carry the column's header text, its background brush, whether it is
 * selected and its ExportHeaderType. New items start selected, with a transparent background and
 * LeftEasting as the header type.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.Wpf.Core.Windows.ExportGenericCsv
{
    /// <summary>
    /// Interaction logic for ExportItem.xaml
    /// </summary>
    public partial class ExportItem
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(ExportItem), new PropertyMetadata(null));

        /// <summary>
        /// The default brush is a single metadata value, shared by every item that does not set its
        /// own.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register(nameof(BackgroundColor), typeof(SolidColorBrush), typeof(ExportItem), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(ExportItem), new PropertyMetadata(true));

        public static readonly DependencyProperty ExportHeaderTypeProperty =
            DependencyProperty.Register(nameof(ExportHeaderType), typeof(ExportHeaderType), typeof(ExportItem), new PropertyMetadata(ExportHeaderType.LeftEasting));



        public ExportItem()
        {
            InitializeComponent();
            // Makes the control its own binding source, so the XAML bindings to Header, IsSelected
            // and BackgroundColor reach these properties instead of an inherited DataContext.
            DataContext = this;
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public SolidColorBrush BackgroundColor
        {
            get { return (SolidColorBrush)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public ExportHeaderType ExportHeaderType
        {
            get { return (ExportHeaderType)GetValue(ExportHeaderTypeProperty); }
            set { SetValue(ExportHeaderTypeProperty, value); }
        }

        private void UIElement_OnMouseEnter(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.SizeAll;
        }

        private void UIElement_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Clearing the local cursor lets the control return to its default cursor.
            Cursor = null;
        }
    }
}
