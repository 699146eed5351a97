/*
 * Shows the X, Y and Z of whatever object becomes its DataContext, through three dependency
 * properties that the markup's text blocks bind to. Each DataContext change copies the values once
 * from a Point3D, a Vector3D or, failing those, any object whose public X, Y and Z properties hold
 * doubles; any other object resets all three to zero. Setting the DataContext to null leaves the
 * last values shown. Later changes inside the same object are not picked up, because the values
 * are copied rather than bound.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.Core.Controls
{
    public partial class Coordinates
    {

        #region construtor
        public Coordinates()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is Point3D p3d)
            {
                X = p3d.X;
                Y = p3d.Y;
                Z = p3d.Z;
            }
            else if (e.NewValue is Vector3D v3d)
            {
                X = v3d.X;
                Y = v3d.Y;
                Z = v3d.Z;
            }
            else if (e.NewValue != null)
            {
                var t = e.NewValue?.GetType();
                var x = t?.GetProperty("X");
                var y = t?.GetProperty("Y");
                var z = t?.GetProperty("Z");
                // All three properties must exist and box exactly a double; a float or int
                // property fails the pattern and yields zeros.
                if (x?.GetValue(e.NewValue) is double xo && y?.GetValue(e.NewValue) is double yo && z?.GetValue(e.NewValue) is double zo)
                {
                    X = xo;
                    Y = yo;
                    Z = zo;
                }
                else
                {
                    X = 0;
                    Y = 0;
                    Z = 0;
                }
            }
        } 
        #endregion


        #region props

        /// <summary>
        /// The default must be the double literal 0.0, because WPF rejects a default whose type
        /// differs from the registered property type.
        /// </summary>
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(Coordinates), new PropertyMetadata(0.0));
        public double X
        {
            get => (double)GetValue(XProperty);
            set => SetValue(XProperty, value);
        }

        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(Coordinates), new PropertyMetadata(0.0));
        public double Y
        {
            get => (double)GetValue(YProperty);
            set => SetValue(YProperty, value);
        }
        public static readonly DependencyProperty ZProperty = DependencyProperty.Register("Z", typeof(double), typeof(Coordinates), new PropertyMetadata(0.0));
        public double Z
        {
            get => (double)GetValue(ZProperty);
            set => SetValue(ZProperty, value);
        } 
        #endregion
    }
}
