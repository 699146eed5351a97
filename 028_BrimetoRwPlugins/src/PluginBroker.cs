/*
 * Finds scanner add-ins with MEF and hands out the reader or control for a given scanner type. One
 * lazily created singleton scans each subdirectory of the plugin path for assemblies matching the
 * pattern, composes them into its two ImportMany lists and logs what it found. The path and
 * pattern are static settings that must be set before the first access to Instance or Initialize,
 * because the constructor reads them once; after that their setters throw. Lookups pick the first
 * plugin whose metadata type equals the normalized scanner type and return null when none does.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Plugins.ScannerPlugins;

namespace Brimeto.Rw.Plugins
{
    public class PluginBroker
    {
        private static string _pluginSearchPattern = "*plugin.dll";

        public static string PluginSearchPath
        {
            get
            {
                // Defaults to a Plugins folder beside the application and creates it if missing,
                // so an empty install still composes with zero plugins; a path assigned through
                // the setter is used as is and is not created.
                if (_pluginSearchPath == null)
                {
                    _pluginSearchPath = Path.Combine(AppContext.BaseDirectory, "Plugins");
                    if (!Directory.Exists(_pluginSearchPath))
                    {
                        Directory.CreateDirectory(_pluginSearchPath);
                    }
                }

                return _pluginSearchPath;
            }
            set
            {
                // A new path would have no effect once composition has run, so the change is
                // refused.
                if (LazyInstance.IsValueCreated)
                {
                    throw new InvalidOperationException("PluginBroker already instantiated.");
                }

                _pluginSearchPath = value;
            }
        }

        public static string PluginSearchPattern
        {
            get => _pluginSearchPattern;
            set
            {
                if (LazyInstance.IsValueCreated)
                {
                    throw new InvalidOperationException("PluginBroker already instantiated.");
                }

                _pluginSearchPattern = value;
            }
        }

        private static string _pluginSearchPath;
        /// <summary>
        /// The true flag makes creation thread-safe: concurrent first callers all get the one
        /// broker built by a single constructor run.
        /// </summary>
        private static readonly Lazy<PluginBroker> LazyInstance = new Lazy<PluginBroker>(() => new PluginBroker(), true);
        public static PluginBroker Instance => LazyInstance.Value;

        /// <summary>
        /// Call this to initialize the MEF framework.
        /// </summary>
        public static void Initialize()
        {
            // Reading Instance forces construction; the condition exists only to make that read a
            // statement and cannot be true once it has run.
            if (Instance == null || !LazyInstance.IsValueCreated)
                throw new InvalidProgramException("this never happens");
        }

        private PluginBroker()
        {
            // Core method, this loads all the plugins.
            Logger.Info("MEF Initialization...");
            var catalog = new AggregateCatalog();
            var root = new DirectoryInfo(PluginSearchPath);
            Logger.Info("Path: " + root.FullName);
            Logger.Info("Pattern: <path>\\<subdir>\\" + PluginSearchPattern);
            // Only immediate subdirectories become catalogs; assemblies lying directly in the
            // plugin folder are not loaded.
            foreach (var dir in root.GetDirectories())
            {
                Logger.Debug("Add Catalog(\"{0}\")", Path.Combine(dir.Name, PluginSearchPattern));
                // The pattern is matched regardless of case, as on Windows, also where file names
                // are case-sensitive, so "*plugin.dll" finds "...ReaderPlugin.dll".
                foreach (var file in dir.EnumerateFiles(PluginSearchPattern, new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive }))
                {
                    catalog.Catalogs.Add(new DirectoryCatalog(dir.FullName, file.Name));
                }
            }

            // Create CompositionContainer and satisfy our imports
            CompositionContainer container = new CompositionContainer(catalog, true);
            // Fills the two ImportMany properties; because the exports are Lazy, plugin classes
            // are not instantiated here and only their metadata is read.
            container.ComposeParts(this);

            // Output the found plugins
            string typename = "IScanReader";
            foreach (Lazy<IScanReader, IScanReaderMetadata> scanreaderplugin in ScanReaderPlugins)
            {
                var IScanReaderMetadata = scanreaderplugin.Metadata;
                Logger.Info("MEF found {0} '{1}'", typename, IScanReaderMetadata.Type);
            }

            typename = "IScanControl";
            foreach (var scanControlPlugin in ScanControlPlugins)
            {
                var iScanControlMetadata = scanControlPlugin.Metadata;
                Logger.Info("MEF found {0} '{1}'", typename, iScanControlMetadata.Type);
            }

            Logger.Info("MEF Initialization done");
        }

        [ImportMany]
        public IEnumerable<Lazy<IScanReader, IScanReaderMetadata>> ScanReaderPlugins { get; private set; }

        [ImportMany]
        public IEnumerable<Lazy<IScanControl, IScanControlMetadata>> ScanControlPlugins { get; private set; }

        /// <summary>
        /// Returns the registered Scan Reader Plugin that supports the given scanner
        /// </summary>
        /// <param name="type">The scanner that needs the Scan Reader</param>
        /// <returns>The Scan Reader that supports the given scanner</returns>
        public IScanReader GetScanReaderFor(ScannerType type)
        {
            // The type is normalized with TranslateToGeneric before comparing, so a reader must
            // declare the normalized value in its metadata.
            type = type.TranslateToGeneric();
            // If several readers declare the same type, the first in catalog order wins.
            var plugin = ScanReaderPlugins.FirstOrDefault(f => f.Metadata.Type == type);
            if (plugin == null)
            {
                Logger.Error("Failed to retreive the plugin for '" + type.ToString() + "'");
                return null;
            }

            // Value creates the plugin part on first access, so a failure in its constructor
            // surfaces here rather than during composition.
            return plugin.Value;
        }

        /// <summary>
        /// Returns the registered Scan Control Plugin that supports the given
        /// scanner type
        /// </summary>
        /// <param name="type">The scanner that needs the Scan Control</param>
        /// <returns>The Scan Control that supports the given scanner</returns>
        public IScanControl GetScanControlFor(ScannerType type)
        {
            // Control lookups normalize with TranslateLegacyTypes, not the TranslateToGeneric used
            // for readers, so control plugins must be registered under the value this method
            // yields.
            type = type.TranslateLegacyTypes();
            var plugin = ScanControlPlugins.FirstOrDefault(f => f.Metadata.Type == type);
            if (plugin == null)
            {
                Logger.Error("Failed to retreive the plugin for '" + type.ToString() + "'");
                return null;
            }

            return plugin.Value;
        }
    }
}
