/*
 * Lets the user pick a colour by clicking a vertical hue strip and a circular shade area, and
 * moves both markers to match a colour set from outside. A hue click recolours the right end stop
 * of the ellipse's white-to-hue fill and then re-reads the colour under the main marker. A shade
 * click reads the colour under the pointer. Both darken the sampled colour by the vertical opacity
 * mask's alpha, store it in _lastPick and only then assign PickedColor, so the change callback
 * recognises its own pick. Colours arriving from outside go through SetPositionMarkers, which
 * derives the hue and shade positions from the RGB channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.Core.Controls
{
    public partial class ColorPicker
    {

        #region variables
        private static readonly Color DefaultColor = Color.FromRgb(255, 100, 100);
        public static readonly DependencyProperty PickedColorProperty = DependencyProperty.Register("PickedColor", typeof(Color), typeof(ColorPicker), new PropertyMetadata(DefaultColor, PickedColorCallback));
        /// <summary>
        /// Both click handlers must assign this before PickedColor, because the change callback
        /// compares against it synchronously during that assignment.
        /// </summary>
        private Color _lastPick = new Color(); 
        #endregion

        #region props
        public Color PickedColor
        {
            get => (Color)GetValue(PickedColorProperty);
            // The Result swatch is repainted by the dependency property callback, so values set
            // through bindings or styles are shown as well.
            set => SetValue(PickedColorProperty, value);
        } 
        #endregion

        #region constructor
        public ColorPicker()
        {
            InitializeComponent();
            // Markers are placed again once loaded because their positions use ActualWidth and
            // ActualHeight, which stay zero until the first layout pass.
            Loaded += OnLoaded;
        }

        #endregion

        #region Callbacks

        private static void PickedColorCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as ColorPicker;
            ctrl?.OnPickedColorChanged(e.NewValue);
        }
        #endregion

        #region Events

        private void OnPickedColorChanged(object eNewValue)
        {
            if (eNewValue is Color color)
            {
                ((Shape)Result).Fill = new SolidColorBrush(color);
                //preventing loop
                if (_lastPick.Equals(color))
                    return;
                // Repositioning happens only for values not produced by a click, so a clicked
                // marker stays where the pointer was instead of snapping to the spot recomputed
                // from the colour.
                SetPositionMarkers(color);
                _lastPick = color;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ((Shape)Result).Fill = new SolidColorBrush(PickedColor);
            SetPositionMarkers(PickedColor);
        }

        private void SidePicker_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Rectangle picker)) return;
            var piekerCoordY = e.GetPosition(picker).Y;
            // The offset runs from 0 at the top to 1 at the bottom, matching the vertical HueBrush
            // stops; for example, a click 45 px down a 150 px strip gives 0.3, between yellow and
            // green.
            var offset = piekerCoordY / picker.ActualHeight;

            var hueBrush = (LinearGradientBrush)FindResource("HueBrush");
            // Changing this stop recolours the right edge of the shade ellipse, so the area under
            // the unmoved main marker now shows the new hue.
            CurentGradientStop.Color = GetColorByOffset(hueBrush.GradientStops, offset);
            var pos = e.GetPosition(MainCanvas);
            SetPositionMarkerSide(pos);
            var markerOffset = VisualTreeHelper.GetOffset(PositionMarkerMain);
            // The main marker's layout offset is turned into 0..1 fractions of the ellipse, so the
            // new colour is sampled at the marker's existing spot.
            var bonusOffsetY = (markerOffset.Y - MainPicker.Margin.Top) / MainPicker.ActualHeight;
            var bonusOffsetX = (markerOffset.X - MainPicker.Margin.Left) / MainPicker.ActualWidth;
            var testRgbColor = GetColorByOffset(MainColorBrush.GradientStops, bonusOffsetX); //-Black&White, +R
            var testBwColor = GetColorByOffset(MainColorMask.GradientStops, bonusOffsetY); //-contrast + alpha
            // Each channel is scaled by the mask alpha using integer division, which darkens
            // towards the bottom, where the mask fades to transparent over the black ellipse
            // behind.
            var R = (byte)((testRgbColor.R * testBwColor.A) / 255);
            var G = (byte)((testRgbColor.G * testBwColor.A) / 255);
            var B = (byte)((testRgbColor.B * testBwColor.A) / 255);
            _lastPick = Color.FromRgb(R, G, B);
            PickedColor = _lastPick;
        }

        private void MainPicker_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Ellipse picker)) return;
            var pos = e.GetPosition(picker);

            // With a red hue, a click at the centre samples (255,127,127) horizontally and alpha
            // 127 vertically, so R=255*127/255=127, G=127*127/255=63 and B=63.
            var testRgbColor = GetColorByOffset(MainColorBrush.GradientStops, pos.X / picker.ActualWidth); //-Black&White, +R
            var testBwColor = GetColorByOffset(MainColorMask.GradientStops, pos.Y / picker.ActualHeight); //-contrast + alpha
            var R = (byte)((testRgbColor.R * testBwColor.A) / 255);
            var G = (byte)((testRgbColor.G * testBwColor.A) / 255);
            var B = (byte)((testRgbColor.B * testBwColor.A) / 255);
            var newPos = e.GetPosition(MainCanvas);
            // The marker is placed in canvas coordinates because its Margin is measured from the
            // canvas, not from the ellipse.
            SetPositionMarkerMain(newPos);
            _lastPick = Color.FromRgb(R, G, B);
            PickedColor = _lastPick;
        }


        #endregion


        #region Methods
        /// <summary>
        /// Linearly interpolates ARGB between the nearest stop below the offset and the first stop
        /// at or above it, after sorting by Offset. Offsets outside 0..1 clamp to the end stops,
        /// and white is returned when no stop lies at or above the offset.
        /// </summary>
        private static Color GetColorByOffset(GradientStopCollection collection, double offset)
        {
            var array = collection.OrderBy(x => x.Offset).ToArray();
            if (offset <= 0) return array[0].Color;
            if (offset >= 1) return array[array.Length - 1].Color;
            var c1 = array[0];
            GradientStop c2 = null;
            foreach (var stop in array)
            {
                if (stop.Offset < offset)
                {
                    c1 = stop;
                    continue;
                }
                c2 = stop;
                break;
            }
            if (c2 == null) return Color.FromRgb(255, 255, 255);
            var t = offset - c1.Offset;
            t /= c2.Offset - c1.Offset;
            // The fraction is rounded to two decimals and each channel is truncated to a byte; for
            // example, HueBrush at 0.3 is halfway between yellow and green, so t=0.5 gives
            // (127,255,0).
            t = Math.Round(t * 100) / 100;
            var A = (byte)((c2.Color.A - c1.Color.A) * t + c1.Color.A);
            var R = (byte)((c2.Color.R - c1.Color.R) * t + c1.Color.R);
            var G = (byte)((c2.Color.G - c1.Color.G) * t + c1.Color.G);
            var B = (byte)((c2.Color.B - c1.Color.B) * t + c1.Color.B);
            return Color.FromArgb(A, R, G, B);
        }

        //set by color
        private void SetPositionMarkers(Color c)
        {
            
            var offsets = GetOffsets(c);
            double x;
            // Black has no largest channel to divide by, so its marker is centred horizontally.
            if (Math.Abs(offsets[1]) < 0.00001)
            {
                x = 0.5 * MainPicker.Width;
            }
            else
            {
                // x grows as the smallest channel falls below the largest: equal channels give 0,
                // the white left edge, and a zero smallest channel gives the full width.
                x = MainPicker.Width - offsets[2] / offsets[1] * MainPicker.Width;
            }
                
            // Brighter colours sit higher, so a largest channel of 255 gives y=0.
            var y = MainPicker.ActualHeight - offsets[1] * MainPicker.ActualHeight;
            var v = new Vector2D(x - MainPicker.ActualWidth / 2, y - MainPicker.ActualHeight / 2);
            // Points outside the circle are pulled back along the same direction to 20 px inside
            // the rim. For the default (255,100,100) on a 150 px ellipse, x≈91.2 and y=0, so
            // v≈(16.2,-75) has a length of about 76.7 and is shortened to 55.
            if (v.Length() > MainPicker.ActualWidth / 2)
            {
                v = v.Normalize() * (MainPicker.ActualWidth / 2 - 20);
            }

            var p2 = new Point(v.X + MainPicker.Margin.Left + MainPicker.ActualWidth / 2, v.Y + MainPicker.Margin.Top + MainPicker.ActualHeight / 2);
            SetPositionMarkerMain(p2);

            // Half the marker height is added because SetPositionMarkerSide subtracts 5, which
            // leaves the marker's top edge at the hue offset.
            var p = new Point(0, offsets[0] * SidePicker.ActualHeight + SidePicker.Margin.Top + PositionMarkerSide.ActualHeight / 2);
            SetPositionMarkerSide(p);
            // The ellipse's hue stop is rebuilt from the colour itself rather than sampled from
            // the strip.
            CurentGradientStop.Color = GetSideColor(c);
        }

        private double[] GetOffsets(Color c)
        {
            var dicRgb = new Dictionary<string, int>
            {
                {"R", c.R},
                {"G", c.G},
                {"B", c.B},
            };
            // Channels are ranked from largest to smallest: First is the dominant channel, Skip(1)
            // the middle one and Last the smallest.
            dicRgb = dicRgb.OrderBy(v => v.Value).Reverse().ToDictionary(v => v.Key, v => v.Value);
            var hueBrush = (LinearGradientBrush)FindResource("HueBrush");
            // Hue is a base stop's offset moved by up to 0.2, one stop spacing, scaled by how far the
            // middle channel exceeds the smallest. For example, (0,255,128) ranks G, B, R, takes
            // stop 2 at 0.4 and adds 0.2*128/255≈0.1, giving about 0.5, between green and cyan.
            var stepSide = (dicRgb.Skip(1).First().Value - dicRgb.Last().Value) / 255.0;
            var middleKey = dicRgb.Skip(1).First().Key;
            if ((dicRgb.First().Key == "R" && middleKey == "B") || (dicRgb.First().Key == "G" && middleKey == "R") || (dicRgb.First().Key == "B" && middleKey == "G"))
                stepSide = -stepSide;
            double stepBottom = 0;
            if (dicRgb.First().Key == "R")
                stepBottom = hueBrush.GradientStops[0].Offset;
            // For green or blue dominance, the dominant colour's own stop is used; when the middle
            // channel is the one preceding it on the strip, the offset moves back towards that
            // preceding stop.
            if (dicRgb.First().Key == "G")
                stepBottom = hueBrush.GradientStops[2].Offset;

            if (dicRgb.First().Key == "B")
                stepBottom = hueBrush.GradientStops[4].Offset;

            var hueOffset = 0.20 * stepSide + stepBottom;
            // Red dominance with blue as the middle channel lies between magenta at the strip's
            // end and red at its start, a hue the strip does not hold, so the marker goes to the
            // nearer of the two ends instead of above the strip.
            if (hueOffset < 0)
                hueOffset = hueOffset < -0.1 ? hueBrush.GradientStops[5].Offset : hueBrush.GradientStops[0].Offset;

            // Index 0 is the hue strip offset; indexes 1 and 2 are the largest and smallest
            // channels as 0..1 fractions.
            return new[] { hueOffset, dicRgb.First().Value / 255.0, dicRgb.Last().Value / 255.0 };
        }

        private Color GetSideColor(Color mainColor)
        {
            var dicRgb = new Dictionary<string, int>
            {
                {"R", mainColor.R},
                {"G", mainColor.G},
                {"B", mainColor.B},
            };
            dicRgb = dicRgb.OrderBy(v => v.Value).Reverse().ToDictionary(v => v.Key, v => v.Value);
            // The largest channel is pushed to 255 and the smallest to 0, while the middle one
            // keeps its relative place between them on a 0..255 scale. For example,
            // (200,150,50) gives G=(150-50)*255/150=170, so the result is (255,170,0).
            var last = dicRgb.Last().Value;
            var first = dicRgb.First().Value - last;
            dicRgb[dicRgb.First().Key] = 255;
            dicRgb[dicRgb.Skip(1).First().Key] = first == 0 ? 0 : (dicRgb.Skip(1).First().Value - last) * 255 / first;
            dicRgb[dicRgb.Last().Key] = 0;
            
            return Color.FromRgb((byte)dicRgb["R"], (byte)dicRgb["G"], (byte)dicRgb["B"]);
        }

        private void SetPositionMarkerSide(Point coordinates)
        {
            var tn = PositionMarkerSide.Margin;
            // Only the top margin moves, so the marker stays on the strip, and subtracting 5
            // centres the 10 px marker on the given Y.
            PositionMarkerSide.Margin = new Thickness(tn.Left, coordinates.Y - 5, 0, 0);


        }
        private void SetPositionMarkerMain(Point coordinates)
        {
            // Subtracting 5 centres the 10x10 marker on a point given in canvas coordinates.
            PositionMarkerMain.Margin = new Thickness(coordinates.X - 5, coordinates.Y - 5, 0, 0);
            // The lower half of the ellipse shows dark shades, so the ring switches to white there
            // to stay visible.
            if (coordinates.Y / MainPicker.ActualHeight > 0.5)
            {
                PositionMarkerMain.Stroke = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            }
            else
            {
                PositionMarkerMain.Stroke = new SolidColorBrush(Color.FromRgb(0, 0, 0)); ;
            }
        } 
        #endregion
    }
}
