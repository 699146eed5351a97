/*
 * Picks the data template for a synchronization settings view model by its type. Local, absolute
 * and design-data view models each get their own template, set from XAML. A null item gets no
 * template, and any other item falls back to the base selector.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Absolute;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.DesignData;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Local;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Track;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization
{
    /// <summary>
    /// Return the right type of settings data template.
    /// </summary>
    public class SynchonizationSettingsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LocalSyncSettingsTemplate { get; set; }

        public DataTemplate AbsoluteSyncSettingsTemplate { get; set; }

        public DataTemplate DesignDataSyncSettingsTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // All three templates must be set before any selection, even for a null item; a single
            // missing property throws on the first call.
            if (LocalSyncSettingsTemplate == null || AbsoluteSyncSettingsTemplate == null || DesignDataSyncSettingsTemplate == null)
            {
                throw new InvalidOperationException("not all templates are set");
            }

            if (item == null)
            {
                return null;
            }

            if (item is LocalSyncSettingsViewModel)
            {
                return LocalSyncSettingsTemplate;
            }

            if (item is AbsoluteSyncSettingsViewModel)
            {
                return AbsoluteSyncSettingsTemplate;
            }

            if (item is DesignDataSyncSettingsViewModel)
            {
                return DesignDataSyncSettingsTemplate;
            }

            // Other types go to the DataTemplateSelector default, which returns null.
            return base.SelectTemplate(item, container);
        }
    }
}
