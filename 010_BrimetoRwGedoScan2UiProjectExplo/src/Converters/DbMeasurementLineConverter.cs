/*
 * Labels a measurement line by the point numbers at its two ends, such as "12->17", taking PointNo
 * from the ImuPoint of the first and last entries of Points.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Brimeto.Rw.GedoOffice.DbAdapter;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Converters
{
    public class DbMeasurementLineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DbMeasurementLine line)
            {
                // A line whose Points is null or holds fewer than two points gets an empty
                // string, as does any value that is not a DbMeasurementLine.
                if (line.Points?.Length >= 2)
                {
                    return line.Points.First().ImuPoint.PointNo + "->" + line.Points.Last().ImuPoint.PointNo;
                }
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
