/*
 * Builds a cloud node's brush from two bindings: its Color and a flag asking for rainbow
 * colouring. Null or empty input, a null entry, or an entry of the wrong type yields null, while
 * any count other than two throws. The flag wins over the colour. Otherwise a fully transparent
 * colour is drawn as solid black, and any other colour becomes a SolidColorBrush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Converters
{
    internal class CloudNodeColorToBrushConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
            {
                return null;
            }

            Color color;
            bool shouldRainbowColor;

            // Checked after the empty case, so zero values return null but one or three values
            // throw; three values give a message ending in 3.
            if (values.Length != 2)
            {
                string s = $"{nameof(CloudNodeColorToBrushConverter)} requires two binding inputs exactly but got ";
                int c = values.Length;
                throw new InvalidOperationException(s + c);
            }

            if (values[0] == null || values[1] == null)
            {
                return null;
            }

            object o = values[0];
            if (o is Color cColor)
            {
                color = cColor;
            }
            else
            {
                return null;
            }

            o = values[1];
            if (o is bool b)
            {
                shouldRainbowColor = b;
            }
            else
            {
                return null;
            }

            if (shouldRainbowColor)
            {
                // use a rainbow colored brush
                GradientStopCollection p = new GradientStopCollection();
                // Five stops run blue, cyan, green, yellow and red at offsets 0 to 0.8 in steps of
                // 0.2; past 0.8 the brush stays red.
                p.Add(new GradientStop(Color.FromRgb(0, 0, 255), 0));
                p.Add(new GradientStop(Color.FromRgb(0, 255, 255), 0.2));
                p.Add(new GradientStop(Color.FromRgb(0, 255, 0), 0.4));
                p.Add(new GradientStop(Color.FromRgb(255, 255, 0), 0.6000000000000001));
                p.Add(new GradientStop(Color.FromRgb(255, 0, 0), 0.8));

                return new LinearGradientBrush(p);
            }

            return color.A == 0 ? Brushes.Black : new SolidColorBrush(color);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
