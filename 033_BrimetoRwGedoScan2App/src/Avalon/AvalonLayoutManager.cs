/*
 * Restores the docking layout from a per-user XML file at startup and writes it back on save,
 * using AvalonDock's XML serializer. Loading falls back to the built-in layout when a reset was
 * requested, when the file is missing, or when deserialization fails. A validation callback
 * rejects entries without a content id, any documents, and entries with no matching content.
 * Saving first clears the open documents and drops invalid floating windows, so the file holds
 * only tool windows.
 */
using System;
using System.IO;
using System.Linq;
using AvalonDock;
using AvalonDock.Layout;
using AvalonDock.Layout.Serialization;
using log4net;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;

namespace Brimeto.Rw.GedoScan2.App.Avalon
{
    internal class AvalonLayoutManager
    {
        private static readonly string LayoutFileName = Path.Combine(Appdata.UserDirectory, "Layout.xml");

        private static readonly ILog Logger = LogManager.GetLogger("AvalonLayoutManager");

        public AvalonLayoutManager(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
        }

        public MainViewModel MainViewModel { get; }

        public void LoadLayout(DockingManager dockingManager, AvalonLayoutUpdateStrategy updateStrategy)
        {
            if (AppSettings.Default.ResetLayoutOnNextProgramStart || !File.Exists(LayoutFileName))
            {
                Logger.Info("Loading default layout per user request.");
                // The flag is cleared right away so the reset applies to this start only.
                AppSettings.Default.ResetLayoutOnNextProgramStart = false;
                // Using default layout
            }
            else
            {
                Logger.InfoFormat("Loading layout from '{0}'...", LayoutFileName);
                // Using saved layout

                // This line disables the call to UpdateLayoutItems method in the UpdateContentSources method, 
                // since this method is the one that modifies the layout we just loaded
                updateStrategy.CustomLayout = true;

                try
                {
                    var layoutSerializer = new XmlLayoutSerializer(dockingManager);
                    layoutSerializer.LayoutSerializationCallback += LayoutDeserializationCallback;
                    layoutSerializer.Deserialize(LayoutFileName);
                    layoutSerializer.LayoutSerializationCallback -= LayoutDeserializationCallback;
                }
                catch (Exception ex)
                {
                    // Any exception, including those thrown by the validation callback, turns
                    // CustomLayout off again, so the update strategy treats the layout as the
                    // default one.
                    updateStrategy.CustomLayout = false;
                    Logger.Error("Failed to load the layout", ex);
                }
            }

            // Ensure all documents remain hidden when model is restored
            foreach (var iDoc in dockingManager.AnchorablesSource.OfType<IAvalonDocument>())
            {
                iDoc.IsVisible = false;
            }


            // Reached on every path, after the documents are hidden, whether the saved layout was
            // restored or the default one is used.
            AvalonLayout.AvalonLayoutManagerOnCompleted();
        }

        /// <summary>
        /// Runs for each deserialized layout item; any throw here aborts Deserialize, and
        /// LoadLayout catches and logs it.
        /// </summary>
        private void LayoutDeserializationCallback(object sender, LayoutSerializationCallbackEventArgs args)
        {
            if (args.Model == null)
            {
                throw new InvalidOperationException("Deserialized <null> is invalid");
            }

            var modelTypeName = args.Model.GetType().Name;
            var contentId = args.Model.ContentId;

            if (string.IsNullOrWhiteSpace(contentId))
            {
                throw new InvalidOperationException("Deserialized " + modelTypeName + " has empty/null contentId?");
            }

            if (args.Model is LayoutDocument)
            {
                throw new InvalidOperationException(
                    $"Deserialized {modelTypeName} {contentId} found document, those should never be serialized!");
            }

            if (args.Content == null)
            {
                throw new InvalidOperationException(
                    $"Deserialized {modelTypeName} {contentId} has no matching content?");
            }
        }

        public void SaveLayout(DockingManager dockingManager)
        {
            Logger.InfoFormat("Saving Layout to '{0}'", LayoutFileName);

            try
            {
                var file = new FileInfo(LayoutFileName);

                if (file.Directory != null && !file.Directory.Exists)
                {
                    file.Directory.Create();
                }

                // Documents are cleared before serializing because the load callback rejects any
                // LayoutDocument it finds in the file.
                MainViewModel.Documents.Clear();

                // ToList copies the invalid windows first, so removing them does not change the
                // collection being enumerated.
                foreach (var layoutFloatingWindow in dockingManager.Layout.FloatingWindows
                    .Where(w => !w.IsValid)
                    .ToList())
                {
                    dockingManager.Layout.FloatingWindows.Remove(layoutFloatingWindow);
                }

                var serializer = new XmlLayoutSerializer(dockingManager);
                serializer.Serialize(LayoutFileName);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so a failed save never stops the caller.
                Logger.Error("Failed to save the layout", ex);
            }
        }
    }
}
