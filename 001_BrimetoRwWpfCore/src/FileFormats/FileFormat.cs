/*
 * Describes a named file type by its extension and builds the dialog filter text from the two.
 * WellKnownFileFormats creates the shared CSV and track formats on first use, with names taken
 * from Localizer.
 */
using System;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.Wpf.Core.FileFormats
{
    public class FileFormat : IFileFormat
    {
        public FileFormat(string name, string fileExtension)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException(name, nameof(name));
            // The extension must include its leading dot because FileFilter only prepends '*'. For
            // example, name 'CSV' with '.csv' gives 'CSV|*.csv'.
            if (string.IsNullOrWhiteSpace(fileExtension) || !fileExtension.StartsWith(".", StringComparison.Ordinal))
                throw new ArgumentException(fileExtension, nameof(fileExtension));
            Name = name;
            FileExtension = fileExtension;
        }

        public string Name { get; }
        public string FileExtension { get; }
        public string FileFilter => Name + "|*" + FileExtension;

        public override string ToString() => FileFilter;
    }

    public static class WellKnownFileFormats
    {
        private static FileFormat _csv;
        private static FileFormat _track;

        /// <summary>
        /// Built on first access, so the localized name is fetched once and keeps the culture that
        /// was active at that moment.
        /// </summary>
        public static FileFormat Csv => _csv ?? (_csv = new FileFormat(
            Localizer.Get("FileFormats/CSV"), ".csv"));

        public static FileFormat Track => _track ?? (_track = new FileFormat(
            Localizer.Get("FileFormats/Track"), ".track"));
    }
}
