/*
 * Turns a cross-validation quality into a brush tint that grows more opaque and shifts from yellow
 * toward red as the danger rises.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Helmert;

[ValueConversion(typeof(HelmertTransformGroupPointQuality), typeof(Color))]
public sealed class HelmertTransformGroupPointQualityConverter : IValueConverter
{
   private const double QualityThreshold = HelmertTransformGroupPointQuality.QualityThresholdWarning;
   private const double MaxError         = 20e-3; // 2cm - the largest valuable error that might arise
   private const double MaxAlpha         = 0.66;

   public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
   {
      if (value is not HelmertTransformGroupPointQuality q)
         return null;

      // Danger is the smaller of the quality term and the error term, so a point is tinted only
      // when it has both a low quality and a large prediction error. Quality 0.375 with error 0.01
      // gives 0.5 and 0.5, so danger is 0.5, green is 128 and alpha is 84. A quality of 0.75 or
      // more gives a fully transparent yellow.
      double dangerLevel = CalculateDangerLevel(q);
      byte g = (byte)Math.Round((1.0 - dangerLevel) * 255.0);
      return new SolidColorBrush(Color.FromArgb(
          a: (byte)(MaxAlpha * dangerLevel * 255.0),
          r: 255,
          g: g,
          b: 0));
   }

   private static double CalculateDangerLevel(HelmertTransformGroupPointQuality q)
   {
      double a = Math.Max(0, (QualityThreshold - q.Quality) / QualityThreshold); // danger from quality value
      double b = Math.Min(1, q.AverageError / MaxError);                          // danger from average delta value
      return Math.Min(a, b);
   }

   public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      => throw new NotSupportedException();
}
