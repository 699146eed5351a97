/*
 * Chooses a Visibility from two inputs: first the check on the License property, whose failure
 * yields InvalidLicenseVisibility whatever the value, then whether the bound value is null. The
 * null and failed-license cases default to Collapsed, while NotNullVisibility starts at Visible,
 * the enum's default value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Brimeto.Rw.GedoScan2.Ui.Core.License;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Converters
{
    /// <summary>
    ///     Converts
    ///     <see langword="null" />
    ///     and non-null values, and licneses to Visibility.
    /// </summary>
    [ValueConversion(typeof(object), typeof(Visibility))]
    internal class NullAndLicenseToVisibilityConverter : IValueConverter
    {
        /// <summary>
        ///     License
        /// </summary>
        public uint License { get; set; }

        /// <summary>
        ///     Visibility for null values.
        /// </summary>
        public Visibility NullVisibility { get; set; } = Visibility.Collapsed;

        /// <summary>
        ///     Visibility for non-null values
        /// </summary>
        public Visibility NotNullVisibility { get; set; }

        /// <summary>
        ///     Converts an object value and a license to the Visibility value.
        /// </summary>
        /// <param name="value">object value.</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The check runs on every conversion, so the result reflects the license state each
            // time the binding updates.
            if (!AppArmor.Check(License))
            {
                return InvalidLicenseVisibility;
            }

            return value == null ? NullVisibility : NotNullVisibility;
        }

        public Visibility InvalidLicenseVisibility { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// One-way only; any attempt to convert back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
