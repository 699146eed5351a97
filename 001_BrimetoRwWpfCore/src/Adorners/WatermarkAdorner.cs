/*
 * Draws a half-transparent watermark over a control through the adorner layer. It ignores mouse
 * input, shows and hides with the control, and takes the control's rendered size so the hint
 * covers it exactly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Brimeto.Rw.Wpf.Core.Adorners
{
  internal class WatermarkAdorner : Adorner
  {
    private readonly ContentPresenter _contentPresenter;


    public WatermarkAdorner(Control adornedElement, object watermark)
      : base(adornedElement)
    {
      IsHitTestVisible = false;

      _contentPresenter = new ContentPresenter
      {
        Content = watermark,
        Opacity = 0.5,
        Margin = new Thickness(2, 1, 2, 1)
      };

      // Items controls other than ComboBox get a centred hint, for example over an empty list,
      // while a ComboBox keeps default alignment like a text box.
      if (adornedElement is ItemsControl &&
        adornedElement is not ComboBox)
      {
        _contentPresenter.VerticalAlignment = VerticalAlignment.Center;
        _contentPresenter.HorizontalAlignment = HorizontalAlignment.Center;
      }

      // Binding to IsVisible hides the watermark whenever the adorned control is not visible.
      Binding adornedElementVisibilityBinding = new Binding("IsVisible")
      {
        Source = adornedElement,
        Converter = new BooleanToVisibilityConverter()
      };
      SetBinding(VisibilityProperty, adornedElementVisibilityBinding);
    }

    protected override int VisualChildrenCount => 1;


    /// <summary>
    /// The index is ignored, which only works because VisualChildrenCount is fixed at 1.
    /// </summary>
    protected override Visual GetVisualChild(int index) => _contentPresenter;


    protected override Size MeasureOverride(Size constraint)
    {
      // Measures against the control's size, not the given constraint.
      _contentPresenter.Measure(AdornedElement.RenderSize);
      return AdornedElement.RenderSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      _contentPresenter.Arrange(new Rect(finalSize));
      return finalSize;
    }
  }
}
