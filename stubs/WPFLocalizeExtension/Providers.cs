// Stand-in for the provider contract of the WPFLocalizeExtension package (not served):
// ILocalizationProvider, its resource key types and its event handlers.
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;

namespace WPFLocalizeExtension.Providers
{
    public interface ILocalizationProvider
    {
        ObservableCollection<CultureInfo> AvailableCultures { get; }

        object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture);

        FullyQualifiedResourceKeyBase GetFullyQualifiedResourceKey(string key, DependencyObject target);

        event ProviderChangedEventHandler ProviderChanged;

        event ProviderErrorEventHandler ProviderError;

        event ValueChangedEventHandler ValueChanged;
    }

    public abstract class FullyQualifiedResourceKeyBase
    {
    }

    public class FQAssemblyDictionaryKey : FullyQualifiedResourceKeyBase
    {
        public FQAssemblyDictionaryKey(string key, string assembly, string dictionary)
        {
            Key = key;
            Assembly = assembly;
            Dictionary = dictionary;
        }

        public string Key { get; }

        public string Assembly { get; }

        public string Dictionary { get; }

        public override string ToString() =>
            string.IsNullOrEmpty(Assembly) ? Key : $"{Assembly}:{Dictionary}:{Key}";
    }

    /// <summary>
    /// These event argument classes are empty in this stub, while the package's versions carry
    /// data, such as the target object and, for an error, the key and a message.
    /// </summary>
    public class ProviderChangedEventArgs : System.EventArgs
    {
    }

    public class ProviderErrorEventArgs : System.EventArgs
    {
    }

    public class ValueChangedEventArgs : System.EventArgs
    {
    }

    public delegate void ProviderChangedEventHandler(object sender, ProviderChangedEventArgs args);

    public delegate void ProviderErrorEventHandler(object sender, ProviderErrorEventArgs args);

    public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs args);
}
