/*
 * Serves localized strings to WPFLocalizeExtension as its default provider. It reads key/value
 * pairs from signed XML language files in a search directory, or else from embedded resources of
 * the entry assembly. The singleton is built on first access to Instance, which also freezes
 * SearchPath; its constructor maps culture tags to files and applies the saved or OS language.
 * Each lookup walks the culture, its parents and an English fallback, loading each culture's
 * dictionary lazily into a cache guarded by the singleton lock. Setting SelectedCulture saves the
 * choice, updates thread defaults and notifies culture-aware objects.
 */
using Brimeto.Rw.Wpf.Core.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using log4net;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Providers;

namespace Brimeto.Rw.Wpf.Core.Localization
{
    /// <summary>
    /// Loads available languages from a directory and allows to switch the language at runtime.
    /// </summary>
    /// <remarks>
    /// Backed by WPFLocalizeExtension. Use as Resx replacement.
    /// Set <see cref="SearchPath"/> before the first access to <see cref="Instance"/>.
    /// </remarks>
    public class LocalizationProvider : ViewModelBase, ILocalizationProvider
    {
        public const string Extension = ".gxl";
        public const string SearchPattern = "*.gxl";

        /// <summary>
        /// Defaults to a Languages folder under the application base directory and can only be
        /// changed until Instance is first read.
        /// </summary>
        private static string _searchPath = Path.Combine(AppContext.BaseDirectory, "Languages");
        /// <summary>
        /// Set under InstanceLock when Instance is first read; from then on the SearchPath setter
        /// throws.
        /// </summary>
        private static bool _searchPathLocked;
        private static LocalizationProvider _instance;
        private static readonly ILog Logger = LogManager.GetLogger("LocalizationProvider");
        /// <summary>
        /// Guards singleton creation, the search-path flag and every read and write of _cache.
        /// </summary>
        private static readonly object InstanceLock = new object();

        private readonly bool _isDesignerMode;
        /// <summary>
        /// Maps a culture's IETF tag to its language file and is built once by
        /// LoadAvailableCultures. It stays null in designer mode, so file lookups then fall through
        /// to embedded resources.
        /// </summary>
        private readonly ReadOnlyDictionary<string, FileInfo> _cultureFileMapping;
        /// <summary>
        /// Maps a culture name to its flattened key/value dictionary; entries are added only after
        /// a successful load and are never removed.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _cache;

        /// <summary>
        /// Path to the directory containing all language files (*.gxl).
        /// </summary>
        /// <exception cref="InvalidOperationException">A value is set after the <see cref="Instance" /> property has been accessed.</exception>
        public static string SearchPath
        {
            get => _searchPath;
            set
            {
                lock (InstanceLock)
                {
                    if (_searchPathLocked)
                        throw new InvalidOperationException(
                            $"{nameof(SearchPath)} can only be set before the {nameof(Instance)} property is accessed.");
                    _searchPath = value;
                }
            }
        }

        /// <summary>
        /// Provides the singleton instance of this type.
        /// </summary>
        public static LocalizationProvider Instance
        {
            get
            {
                // Returns without locking once the instance exists; the lock below checks again,
                // so only one provider is constructed.
                if (_instance != null)
                    return _instance;

                lock (InstanceLock)
                {
                    // Flagged before construction, so SearchPath cannot change while or after the
                    // constructor scans the directory.
                    _searchPathLocked = true;
                    _instance ??= new LocalizationProvider();
                }

                return _instance;
            }
        }

        private LocalizationProvider()
        {
            // A throwaway DependencyObject is used to ask whether the code runs inside the XAML
            // designer.
            _isDesignerMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
            _cache = new Dictionary<string, Dictionary<string, string>>();

            AvailableCultures = new ObservableCollection<CultureInfo>();

            // Starts the engine with an empty merged culture list and without the invariant
            // culture before this provider takes over lookups.
            LocalizeDictionary.Instance.SetCurrentThreadCulture = true;
            LocalizeDictionary.Instance.IncludeInvariantCulture = false;
            LocalizeDictionary.Instance.MergedAvailableCultures.Clear();
            // Localizer and every other LocalizeDictionary lookup are answered by this provider.
            LocalizeDictionary.Instance.DefaultProvider = this;

            // In the designer, the three provider events fire with null arguments and construction
            // stops. No directory is scanned, _cultureFileMapping stays null and AvailableCultures
            // stays empty.
            if (_isDesignerMode)
            {
                Logger.Error("DESIGNER MODE");
                ProviderChanged?.Invoke(this, null);
                ValueChanged?.Invoke(this, null);
                ProviderError?.Invoke(this, null);
                return;
            }

            _cultureFileMapping = LoadAvailableCultures();

            // The keys are IETF tags taken from each culture in LoadAvailableCultures, so each
            // converts back to a CultureInfo.
            foreach (var availableCulture in _cultureFileMapping.Keys)
                AvailableCultures.Add(CultureInfo.GetCultureInfoByIetfLanguageTag(availableCulture));
            // Must follow the loop above because the saved or OS language is matched against
            // AvailableCultures.
            SetLanguage(AvailableCultures);
        }

        /// <summary>
        /// Gets a list of all cultures the user can select. Cultures without a valid language file are being ignored.
        /// </summary>
        public ObservableCollection<CultureInfo> AvailableCultures { get; }

        /// <summary>
        /// Gets or sets the currently active UI culture.
        /// </summary>
        public CultureInfo SelectedCulture
        {
            get => LocalizeDictionary.Instance.Culture;
            set
            {
                // In the designer the assignment is ignored without an exception.
                if (_isDesignerMode)
                {
                    Logger.Error("DESIGNER MODE - CHANGING LANGUAGE DISABLED");
                    return;
                }
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                try
                {
                    Logger.InfoFormat("Language changing to '{0}'...", value.IetfLanguageTag);
                    // The tag is saved before the culture is applied. Any exception from these
                    // steps is only logged, so apart from a null value the setter does not throw.
                    WpfCoreSettings.Default.CultureIetfLanguageTag = value.IetfLanguageTag;
                    SetCultureInternal(value);
                    // Passes the new culture to each live ICultureAware registered with
                    // WeakLocalizationReferences.
                    WeakLocalizationReferences.UpdateCulture(value);
                    Logger.InfoFormat("Language has changed to '{0}'", value.IetfLanguageTag);
                }
                catch (Exception e)
                {
                    Logger.Error("Failed to change language", e);
                }
            }
        }

        /// <summary>
        /// Get a localized object by <paramref name="key"/>.
        /// </summary>
        /// <param name="key">The key of the localized object.</param>
        /// <param name="target">The DependencyObject that contains the localizing.</param>
        /// <param name="culture">The CultureInfo that should be used for retrieving the localized value.</param>
        public object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture)
        {
            try
            {
                // Tries the culture, then each parent, then en-US and en, and the first dictionary
                // holding the key wins. For de-CH the order is de-CH, de, en-US, en.
                foreach (var cultureKey in EnumerateCultureKeys(culture))
                {
                    if (TryGetLocalizedValue(target, key, cultureKey, out string value))
                        return value;
                }
                // Only keys containing '/' are logged as missing, which matches the path-style
                // keys built by ReadXmlNodesRecursive. Returning null tells the caller the key is
                // unresolved.
                if (!string.IsNullOrWhiteSpace(key) && key.Contains('/'))
                    Logger.ErrorFormat("Missing key '{0}' for culture '{1}", key, culture);
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to localize '{key}' for '{culture?.Name}'", ex);
                // On an exception, the exception text itself becomes the displayed value instead
                // of null.
                return ex.ToString();
            }
        }

        /// <summary>
        /// Keys carry no assembly or dictionary part because every key lives in the flat
        /// per-culture dictionaries.
        /// </summary>
        public FullyQualifiedResourceKeyBase GetFullyQualifiedResourceKey(string key, DependencyObject target) =>
            new FQAssemblyDictionaryKey(key, null, null);

        public event ProviderChangedEventHandler ProviderChanged;

        public event ProviderErrorEventHandler ProviderError;

        public event ValueChangedEventHandler ValueChanged;

        private bool TryGetLocalizedValue(DependencyObject target, string key, string cultureKey, out string value)
        {
            // Returns false for a culture with neither a usable file nor a resource, so the caller
            // moves on to the next fallback culture.
            if (!TryGetDictionaryForCulture(target, cultureKey, out var dic))
            {
                value = null;
                return false;
            }
            return dic.TryGetValue(key, out value);
        }

        private bool TryGetDictionaryForCulture(
            DependencyObject target,
            string cultureKey,
            out Dictionary<string, string> dictionary)
        {
            // Only the cache check holds the lock and loading happens outside it. Two threads may
            // load the same culture, and SafeAddToCache keeps the first result.
            lock (InstanceLock)
            {
                if (_cache.TryGetValue(cultureKey, out dictionary))
                    return true; // File does not exist OR has been cached
            }
            // An external language file takes priority over an embedded resource for the same
            // culture.
            if (TryReadFile(cultureKey, out dictionary))
            {
                Logger.InfoFormat("Loaded localization file '{0}{1}'", cultureKey, Extension);
                SafeAddToCache(cultureKey, dictionary);
                return true;
            }

            if (TryGetResource(target, cultureKey, out dictionary))
            {
                Logger.InfoFormat("Loaded embedded localization dictionary '{0}{1}'", cultureKey, Extension);
                SafeAddToCache(cultureKey, dictionary);
                return true;
            }

            // Failures are not cached, so a culture with neither a file nor a resource is searched
            // again on each lookup.
            dictionary = null; // File or resource does not exist anymore
            return false;
        }

        private bool TryReadFile(string cultureKey, out Dictionary<string, string> dic)
        {
            dic = null;
            // Returns false if the search directory is gone at lookup time, even when a file was
            // mapped at startup.
            var directory = new DirectoryInfo(SearchPath);
            if (!directory.Exists)
                return false;
            
            // Only cultures mapped at startup are read; a file added to the directory later is not
            // picked up.
            if (_cultureFileMapping == null || !_cultureFileMapping.TryGetValue(cultureKey, out var fileInfo))
                return false;
            if (!fileInfo.Exists)
                return false;
            
            try
            {
                // Outside designer mode, a file whose signature does not validate is rejected, so
                // the lookup falls through to the embedded resource.
                if (_isDesignerMode)
                {
                    Logger.Error("DESIGNER MODE - SIGNATURE IS NOT VALIDATED");
                }
                else if (!XmlSign.ValidateSignature(fileInfo.FullName))
                {
                    Logger.ErrorFormat("!! Invalid signature for '{0}' !!", fileInfo.FullName);
                    return false;
                }

                // The file is read again here for parsing. Exceptions from validation, loading or
                // duplicate keys are logged and reported as false.
                var document = XDocument.Load(fileInfo.FullName);
                dic = ReadXmlDocument(document);
                return dic != null;
            }
            catch (Exception e)
            {
                Logger.Error($"XmlDocument.Load(string '{fileInfo.FullName}') failed.", e);
                return false;
            }
        }

        private bool TryGetResource(DependencyObject target, string cultureKey, out Dictionary<string, string> dic)
        {
            dic = null;

            Assembly assembly;
            // Inside the designer, the search uses the first loaded assembly that has an entry
            // point and a name containing App, Application or Demo instead of the entry assembly.
            if (target != null && DesignerProperties.GetIsInDesignMode(target))
                assembly = AppDomain.CurrentDomain
                    .GetAssemblies()
                    .Where(w => w.EntryPoint != null && w.FullName != null)
                    .FirstOrDefault(w =>
                        w.FullName.Contains("App") || w.FullName.Contains("Application") || w.FullName.Contains("Demo"));
            else
                assembly = Assembly.GetEntryAssembly();

            if (assembly == null)
                return false;

            var names = assembly.GetManifestResourceNames();
            var suffix = cultureKey + Extension;
            // Resource names carry a namespace prefix, so the name is matched by suffix; for
            // culture de the first name ending in 'de.gxl' is used.
            var name = Array.Find(names, f => f.EndsWith(suffix));
            if (name == null)
                return false;

            using (var resourceStream = assembly.GetManifestResourceStream(name))
            {
                if (resourceStream == null)
                    return false;

                try
                {
                    var document = XDocument.Load(resourceStream);
                    dic = ReadXmlDocument(document);
                    return dic != null;
                }
                catch (Exception e)
                {
                    Logger.Error($"XmlDocument.Load(stream '{name}') failed.", e);
                    return false;
                }
            }
        }

        private void SafeAddToCache(string cacheKey, Dictionary<string, string> dictionary)
        {
            // TryAdd returns false instead of throwing when another thread already cached the same
            // culture, so the first dictionary stays.
            lock (InstanceLock)
            {
                // Multiple threads may reach this point at the same time.
                // Use TryAdd() to pretend not to care.
                _cache.TryAdd(cacheKey, dictionary);
            }
        }

        private Dictionary<string, string> ReadXmlDocument(XContainer xml)
        {
            // The document root must be named DataSet; otherwise null is returned and the load
            // counts as failed.
            var dataSet = xml?.Element("DataSet");
            if (dataSet is null)
                return null;
            var dic = new Dictionary<string, string>();
            // Starts with a null key, so the DataSet element adds no segment to the keys.
            ReadXmlNodesRecursive(null, dataSet, dic);
            return dic;
        }

        private void ReadXmlNodesRecursive(string key, XElement node, IDictionary<string, string> dictionary)
        {
            // Leaf elements become entries, and a repeated path throws, which the loader's catch
            // turns into a rejected file. A DataSet with no children arrives here with a null key,
            // which the dictionary rejects by throwing, so such a file also fails.
            if (!node.HasElements)
            {
                var value = node.Value;
                if (dictionary.ContainsKey(key))
                    throw new DuplicateNameException($"Duplicate key '{key}'");
                dictionary.Add(key, value);
                return;
            }

            foreach (var child in node.Elements())
            {
                var local = child.Name.LocalName;
                // Nested names are joined with '/'. For example,
                // <DataSet><FileFormats><CSV>Text</CSV></FileFormats></DataSet> yields key
                // 'FileFormats/CSV' with value 'Text'.
                var childKey = key == null ? local : $"{key}/{local}";
                ReadXmlNodesRecursive(childKey, child, dictionary);
            }
        }

        private static IEnumerable<string> EnumerateCultureKeys(CultureInfo culture) =>
            EnumerateCultures(culture).Select(s => s.Name);

        /// <summary>
        /// Creates an IEnumerable with the given culture, its ancestors and invariant culture ending.
        /// The shared file format is based on official culture names.
        /// </summary>
        private static IEnumerable<CultureInfo> EnumerateCultures(CultureInfo culture)
        {
            // The walk stops at the invariant culture, which is the parent of every neutral
            // culture and its own parent, so the loop ends.
            while (culture != null && !culture.Equals(CultureInfo.InvariantCulture))
            {
                yield return culture;
                culture = culture.Parent;
            }

            // Note the weird blend of meta and official names here:
            yield return CultureInfo.GetCultureInfo("en-US");
            // For an English request these fallbacks repeat cultures already tried; a repeat is
            // answered from the cache if that culture loaded earlier.
            yield return CultureInfo.GetCultureInfo("en");
        }

        /// <summary>
        /// Collect all cultures from the Language-Directory
        /// cultureFileMapping is a mapping between from Culture tag tot the shortest language filename
        /// we assume files like fr-BE.gxl and fr.gxl.
        /// In this case we will open the first when selecting Belgium French and less specific fr.gxl when selecting any other french.
        /// The user can select the French language by selecting  Frence (non-specified).
        /// </summary>
        /// <remarks>
        /// Currently supports '*.gxl' files with
        /// - second line: '&lt;DataSet Signature="..." from "yyyy-MM-dd HH-mm" to "yyyy-MM-dd HH-mm">' containing 'Language="tag"'.
        /// </remarks>
        private static ReadOnlyDictionary<string, FileInfo> LoadAvailableCultures()
        {
            // Runs once from the constructor after SearchPath is locked, so the mapping matches
            // the directory TryReadFile reads later.
            var directory = new DirectoryInfo(SearchPath);
            var cultureFileMapping = new Dictionary<string, FileInfo>();
            Logger.InfoFormat("Loading available languages from '{0}'", directory.FullName);
            if (!directory.Exists)
            {
                Logger.ErrorFormat("Directory '{0}' not found at '{1}'", directory, directory.Parent?.FullName ?? "<null>");
                return new ReadOnlyDictionary<string, FileInfo>(cultureFileMapping);
            }

            // Only the second line of each file is searched for Language="tag"; files whose second
            // line is missing or lacks the tag are skipped.
            var matchLanguageTag = new Regex("Language=\"(?<tag>\\S+)\"");
            foreach (var file in directory.EnumerateFiles(SearchPattern))
            {
                string tag;
                using (var reader = new StreamReader(file.OpenRead()))
                {
                    reader.ReadLine();
                    var second = reader.ReadLine();
                    if (second == null)
                    {
                        Logger.Error("Invalid language file (empty): " + file.Name);
                        continue;
                    }
                    var match = matchLanguageTag.Match(second);
                    if (!match.Success)
                    {
                        Logger.Error("Outdated language file (no tag): " + file.Name);
                        continue;
                    }
                    tag = match.Groups["tag"].Value;
                }

                Logger.DebugFormat("Found file '{0}'", file);
                CultureInfo info = null;
                try
                {
                    // An unknown tag is logged and the file skipped. The mapping key is the
                    // culture's own IETF tag rather than the raw text from the file.
                    info = CultureInfo.GetCultureInfo(tag);
                }
                catch (CultureNotFoundException ex)
                {
                    var message = $"Invalid language tag in '{file.Name}' does not match ISO culture name. Valid ISO culture examples: 'en' or 'en-US'";
                    Logger.Error(message, ex);
                }

                if (info != null)
                {
                    Logger.Info($" {file.Name} => '{info.EnglishName}' ({info.IetfLanguageTag})");
                    // When two files declare the same language, the one enumerated first is kept
                    // and later ones only log a warning.
                    if (!cultureFileMapping.TryAdd(info.IetfLanguageTag, file))
                        Logger.WarnFormat("Ignoring '{0}': language '{1}' is already provided by another file", file.Name, info.IetfLanguageTag);
                }
            }

            return new ReadOnlyDictionary<string, FileInfo>(cultureFileMapping);
        }

        private static void SetLanguage(ICollection<CultureInfo> availableCultures)
        {
            // Matching is by exact culture name. For an OS culture of fr-CH with files for fr and
            // de, the walk fr-CH, fr selects fr.
            var languageTag = WpfCoreSettings.Default.CultureIetfLanguageTag;
            if (string.IsNullOrWhiteSpace(languageTag))
            {
                // No settings present, pick default language from OS settings
                // but of course the user's settings must override the default.
                foreach (var windowsCulture in EnumerateCultures(CultureInfo.CurrentUICulture))
                {
                    var matchingCulture = availableCultures.FirstOrDefault(c => c.Name == windowsCulture.Name);
                    if (matchingCulture != null)
                    {
                        Logger.Info($"Selected default language: {matchingCulture.EnglishName} ({matchingCulture.Name})");
                        SetCultureInternal(matchingCulture);
                        // OS culture will then be saved as user's choice:
                        WpfCoreSettings.Default.CultureIetfLanguageTag = matchingCulture.Name;
                        return;
                    }
                }
                Logger.Warn("Could not set default language?");
                return;
            }

            // A saved tag without a matching file only logs a warning and leaves the engine
            // culture unchanged.
            var matching = availableCultures.FirstOrDefault(ci => ci.Name == languageTag);
            if (matching != null)
            {
                Logger.InfoFormat("Setting language: '{0}' (from user setting '{1}')", matching.Name, languageTag);
                SetCultureInternal(matching);
                return;
            }

            Logger.WarnFormat("Language '{0}' has no matching language file?", languageTag);
        }

        private static void SetCultureInternal(CultureInfo value)
        {
            // Sets the engine culture and the default cultures for threads created afterwards.
            LocalizeDictionary.Instance.Culture = value;
            CultureInfo.DefaultThreadCurrentCulture = value;
            CultureInfo.DefaultThreadCurrentUICulture = value;
        }
        
        /// <summary>
        /// Copies the engine's current culture onto the calling thread and onto the defaults for
        /// new threads.
        /// </summary>
        public void FixCultureAfterApplicationStartup()
        {
            // As of .NET 5.* the default UI culture is no longer inherited by new threads.
            // Thus, ensure a default/fallback when the application has a default language selected.
            CultureInfo chosenCulture = SelectedCulture;

            CultureInfo.CurrentCulture = chosenCulture;
            CultureInfo.CurrentUICulture = chosenCulture;
            CultureInfo.DefaultThreadCurrentCulture = chosenCulture;
            CultureInfo.DefaultThreadCurrentUICulture = chosenCulture;
        }
    }
}
