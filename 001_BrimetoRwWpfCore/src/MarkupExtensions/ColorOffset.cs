/*
 * A XAML markup extension that yields a frozen solid brush whose red, green and blue channels are
 * shifted by a fixed amount from those of a source brush. Each change to the brush or the offset
 * rebuilds the result at once, so ProvideValue only returns the cached brush. Without arguments it
 * darkens the system control brush by 10.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;


namespace Brimeto.Rw.Wpf.Core.MarkupExtensions
{
  public class ColorOffset : MarkupExtension
  {
    private SolidColorBrush _brush;
    private int _brightnessChange;


    public ColorOffset() : this(SystemColors.ControlBrush, -10)
    {
    }


    public ColorOffset(SolidColorBrush brush) : this(brush, -10)
    {
    }


    public ColorOffset(SolidColorBrush brush, int brightnessChange)
    {
      _brush = brush;
      _brightnessChange = brightnessChange;
      Update();
    }


    /// <summary>
    /// ConstructorArgument ties each property to the constructor parameter of that name for XAML
    /// writing.
    /// </summary>
    [ConstructorArgument(@"brush")]
    public SolidColorBrush Brush
    {
      get => _brush;
      set
      {
        _brush = value;
        Update();
      }
    }


    [ConstructorArgument(@"brightnessChange")]
    public int BrightnessOffset
    {
      get => _brightnessChange;
      set
      {
        // This setter accepts only offsets from -254 to 254.
        if (value <= -255 || value >= 255)
          throw new ArgumentOutOfRangeException();

        _brightnessChange = value;
        Update();
      }
    }


    public SolidColorBrush ConvertedBrush { get; private set; }


    public override object ProvideValue(IServiceProvider serviceProvider) => ConvertedBrush;


    private void Update()
    {
      if (Brush is null)
        throw new ArgumentNullException();

      var cv = OffsetColor(Brush.Color, BrightnessOffset);

      ConvertedBrush = new SolidColorBrush(cv);
      // Freezing makes the brush read-only, so it can be shared across elements and threads.
      ConvertedBrush.Freeze();
    }


    /// <summary>
    /// Alpha is kept, and each channel is offset and then clamped, so (200, 100, 250) with +10
    /// becomes (210, 110, 255).
    /// </summary>
    private static Color OffsetColor(Color color, int offset)
    {
      var r = ClampToByte(color.R + offset);
      var g = ClampToByte(color.G + offset);
      var b = ClampToByte(color.B + offset);
      return Color.FromArgb(color.A, r, g, b);
    }


    private static byte ClampToByte(int value)
    {
      if (value <= 0)
        return 0;

      if (value >= 255)
        return 255;

      return (byte)value;
    }


    // https://www.codeproject.com/Articles/311764/Darken-Lighten-anything-using-any-color-value
    private static Color ChangeColorBrightness(Color color, float correctionFactor)
    {
      float red = color.R;
      float green = color.G;
      float blue = color.B;

      if (correctionFactor < 0.0f)
      {
        correctionFactor = 1 + correctionFactor;
        red *= correctionFactor;
        green *= correctionFactor;
        blue *= correctionFactor;
      }
      else
      {
        red = (255.0f - red) * correctionFactor + red;
        green = (255.0f - green) * correctionFactor + green;
        blue = (255.0f - blue) * correctionFactor + blue;
      }

      return Color.FromArgb(color.A, (byte) red, (byte) green, (byte) blue);
    }
  }
}
