/*
 * Chooses the row template for a point statistic: TrueTemplate when it reports errors,
 * FalseTemplate otherwise.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuDirectProcessing
{
    /// <summary>
    /// Selects tamplate depending of pointstatistics class
    /// </summary>
    public class StatisticsTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets true template
        /// </summary>
        public DataTemplate TrueTemplate { get; set; }

        /// <summary>
        /// Gets or sets false template
        /// </summary>
        public DataTemplate FalseTemplate { get; set; }

        /// <inheritdoc/>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement frameworkElement && item != null)
            {
                if (item is ExtendedImuPointStatistics key && key != null)
                {
                    // Errors is compared with true, so a false or null value picks FalseTemplate.
                    if (key.Errors == true)
                    {
                        return TrueTemplate;
                    }
                    else
                    {
                        return FalseTemplate;
                    }
                }
            }

            // Items that are not point statistics, or a container that is not a FrameworkElement,
            // get null, so this selector supplies no template for them.
            return null;
        }
    }
}
