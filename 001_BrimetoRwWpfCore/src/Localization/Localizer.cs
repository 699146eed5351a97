using System;
using log4net;
using WPFLocalizeExtension.Engine;

namespace Brimeto.Rw.Wpf.Core.Localization
{
    /// <summary>
    /// Use within DynamicResource expressions in XAML so they are translated using the global resources.
    /// </summary>
    public static class Localizer
    {
        /// <summary>Mark written for a set flag (e.g. an enabled row in a CSV export).</summary>
        public const string CheckMark = "\u2713";

        public static string Get(string key)
        {
            var value = LocalizeDictionary.Instance.GetLocalizedObject(key, null, LocalizeDictionary.CurrentCulture);
            return value == null ? "Missing Key: " + key : value.ToString();
        }

        /// <summary>
        /// Translated format. Add <c>x:Static System:String.Format</c> to your markup extension if you want to use
        /// different (re)ordering of placeholders or special formatting.
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            var value = LocalizeDictionary.Instance.GetLocalizedObject(key, null, LocalizeDictionary.CurrentCulture);
            if (value == null)
                return "Missing Key: " + key;

            var format = value.ToString();

            if (args is null || args.Length == 0)
                return format;

            try
            {
                return string.Format(format, args);
            }
            catch (Exception e)
            {
                var placeholders = new string[args.Length];
                for (int i = 0; i < args.Length; i++)
                    placeholders[i] = "{" + i + "}";
                var message = $"Bad format for {key}: Expected {args.Length} placeholders ({string.Join(", ", placeholders)}), but found '{format}'";
                LogManager.GetLogger("Localization").Warn(message, e);
                return message;
            }
        }

        /// <summary>
        /// Load a translation by using the enum type and its value.
        /// </summary>
        public static string Get(Enum value)
        {
            ArgumentNullException.ThrowIfNull(value, nameof(value));

            return Get($"{value.GetType().Name}/{value}");
        }
    }
}
