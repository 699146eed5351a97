// Stand-in for WPFLocalizeExtension.Engine.LocalizeDictionary of the WPFLocalizeExtension package
// (not served): holds the current culture and the default provider, and asks that provider for a
// key's text; without a provider answer it falls back to the application resource of that key.
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using WPFLocalizeExtension.Providers;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        private static readonly LocalizeDictionary _instance = new LocalizeDictionary();
        private CultureInfo _culture = CultureInfo.CurrentUICulture;

        public static LocalizeDictionary Instance => _instance;

        public static CultureInfo CurrentCulture => Instance.Culture;

        public ILocalizationProvider DefaultProvider { get; set; }

        public bool SetCurrentThreadCulture { get; set; }

        public bool IncludeInvariantCulture { get; set; } = true;

        public ObservableCollection<CultureInfo> MergedAvailableCultures { get; } = new ObservableCollection<CultureInfo>();

        public CultureInfo Culture
        {
            get => _culture;
            set
            {
                _culture = value ?? CultureInfo.InvariantCulture;
                if (SetCurrentThreadCulture)
                {
                    Thread.CurrentThread.CurrentCulture = _culture;
                    Thread.CurrentThread.CurrentUICulture = _culture;
                }
            }
        }

        public object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture)
        {
            object value = DefaultProvider?.GetLocalizedObject(key, target, culture ?? Culture);
            if (value == null && key != null)
            {
                value = Application.Current?.TryFindResource(key);
            }

            return value;
        }
    }
}
