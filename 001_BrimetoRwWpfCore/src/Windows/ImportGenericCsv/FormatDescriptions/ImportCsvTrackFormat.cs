/*
 * Describes a reusable layout for importing delimited track text: the row to start at, the column
 * separator, the unit system, the reference gauge, the base cant and an ordered list of column
 * descriptions. Each layout is stored as indented XML through DataContractSerializer, one file per
 * layout, named after the layout with the .csvfmt extension. The name is not part of the stored
 * data. Loading takes the name from the file name. SaveTo refuses the placeholder name that the
 * constructor assigns, so a caller must set Name before saving. Equality compares every stored
 * setting and the columns in order, but it ignores Name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using log4net;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums;

namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.FormatDescriptions
{
    /// <summary>
    /// The contract namespace is written into every saved file and checked on read, so a file with
    /// a different namespace fails to deserialize and LoadAll skips it.
    /// </summary>
    [DataContract(Namespace = "urn:Brimeto.Rw.Wpf.Core")]
    public class ImportCsvTrackFormat : IEquatable<ImportCsvTrackFormat>
    {
        [IgnoreDataMember]
        private static readonly ILog Logger = LogManager.GetLogger("ImportCsvTrackFormat");

        /// <summary>
        /// Placeholder name that marks a layout as unsaved; IsNew tests for it and SaveTo refuses
        /// it.
        /// </summary>
        [IgnoreDataMember]
        public const string DefaultName = "*";

        [IgnoreDataMember]
        public const string FileExtension = ".csvfmt";

        public ImportCsvTrackFormat(
            int startImportAtRow, 
            ColumnSeparator columnSeparator, 
            DistanceUnitSystem unitSystem, 
            double referenceGauge, 
            double baseCant, 
            IEnumerable<ImportCsvTrackColumnDescription> columnDescriptions)
        {
            // Every constructed layout starts as new; Deserialize later replaces the name with the
            // file name, and callers must assign a real name before SaveTo.
            Name = DefaultName;
            StartImportAtRow = startImportAtRow;
            ColumnSeparator = columnSeparator;
            UnitSystem = unitSystem;
            ReferenceGauge = referenceGauge;
            BaseCant = baseCant;
            // ToArray copies the sequence, so later changes to the caller's collection do not
            // reach the layout, and a null sequence becomes an empty array.
            ColumnDescriptions = columnDescriptions?.ToArray() ?? [];
        }

        /// <summary>
        /// Not serialized because the file name carries it: a layout saved as Rails.csvfmt loads
        /// back with Name "Rails".
        /// </summary>
        [IgnoreDataMember]
        public string Name { get; set; }

        /// <summary>
        /// The Order values fix the element order in the XML, and DataContractSerializer can fill
        /// these private setters when reading.
        /// </summary>
        [DataMember(Order = 1)]
        public int StartImportAtRow { get; private set; }

        [DataMember(Order = 2)]
        public ColumnSeparator ColumnSeparator { get; private set; }

        [DataMember(Order = 3)]
        public DistanceUnitSystem UnitSystem { get; private set; }

        [DataMember(Order = 4)]
        public double ReferenceGauge { get; private set; }

        [DataMember(Order = 5)]
        public double BaseCant { get; private set; }

        [DataMember(Order = 6)]
        public ImportCsvTrackColumnDescription[] ColumnDescriptions { get; private set; }

        public bool IsNew()
        {
            return Name == DefaultName;
        }

        /// <summary>
        /// Name is left out, so two layouts saved under different names with identical settings are
        /// equal; the doubles are compared with Equals, so NaN counts as equal to NaN.
        /// </summary>
        public bool Equals(ImportCsvTrackFormat other)
        {
            return other != null &&
                   other.StartImportAtRow == StartImportAtRow &&
                   other.ColumnSeparator == ColumnSeparator &&
                   other.UnitSystem == UnitSystem &&
                   other.ReferenceGauge.Equals(ReferenceGauge) &&
                   other.BaseCant.Equals(BaseCant) &&
                   ColumnsAreSame(other);
        }

        /// <summary>
        /// Compares the column descriptions pairwise by position, so the same columns in a
        /// different order are not equal; the reference check returns early when both sides hold
        /// the same array.
        /// </summary>
        private bool ColumnsAreSame(ImportCsvTrackFormat other)
        {
            var otherColumns = other.ColumnDescriptions;
            var thisColumns = ColumnDescriptions;
            if (otherColumns == thisColumns)
            {
                return true;
            }
            var columnCount = thisColumns.Length;
            if (otherColumns.Length != columnCount)
            {
                return false;
            }
            for (var i = 0; i < columnCount; i++)
            {
                if (!otherColumns[i].Equals(thisColumns[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ImportCsvTrackFormat);
        }

        public override int GetHashCode()
        {
            var hashCode = StartImportAtRow;
            hashCode = (hashCode * 397) ^ (int)ColumnSeparator;
            hashCode = (hashCode * 397) ^ (int)UnitSystem;
            hashCode = (hashCode * 397) ^ ReferenceGauge.GetHashCode();
            hashCode = (hashCode * 397) ^ BaseCant.GetHashCode();
            hashCode = (hashCode * 397) ^ (ColumnDescriptions != null ? ColumnDescriptions.Aggregate(0, (h, c) => (h * 397) ^ (c != null ? c.GetHashCode() : 0)) : 0);
            return hashCode;
        }

        /// <summary>
        /// Invariant culture keeps a gauge such as 1.435 printed with a dot whatever the user's
        /// locale.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "'{0}' from row {1}, separator {2}, system {3}, refGauge={4}, baseCant={5}",
                Name, StartImportAtRow, ColumnSeparator, UnitSystem, ReferenceGauge, BaseCant);
        }

        /// <summary>
        /// Runs lazily, so files are read only while the caller enumerates, and a null or missing
        /// directory yields nothing. Only .csvfmt files are read, and a file that fails to load is
        /// logged and skipped rather than ending the enumeration.
        /// </summary>
        public static IEnumerable<ImportCsvTrackFormat> LoadAll(DirectoryInfo directoryInfo)
        {
            if (directoryInfo == null || !directoryInfo.Exists)
            {
                yield break;
            }
            foreach (var fileInfo in directoryInfo.EnumerateFiles("*" + FileExtension))
            {
                var loaded = Deserialize(fileInfo);
                if (loaded != null)
                {
                    yield return loaded;
                }
            }
        }

        public void SaveTo(DirectoryInfo directoryInfo)
        {
            ArgumentNullException.ThrowIfNull(directoryInfo);
            // A layout must be named first, because its name becomes the file name.
            if (string.IsNullOrWhiteSpace(Name) || Name == DefaultName)
            {
                throw new InvalidOperationException("cannot save, name not set");
            }
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }
            // A file with the same name is overwritten, so saving under a layout's own name
            // updates it in place.
            var path = Path.Combine(directoryInfo.FullName, Name + FileExtension);
            Serialize(this, path);
        }

        static void Serialize(ImportCsvTrackFormat format, string filename)
        {
            var serializer = new DataContractSerializer(typeof (ImportCsvTrackFormat));
            var settings = new XmlWriterSettings
            {
                Indent = true
            };
            using (var writer = XmlWriter.Create(filename, settings))
            {
                serializer.WriteObject(writer, format);
                writer.Flush();
            }
        }

        /// <summary>
        /// Any failure, from an unreadable file to XML that does not match the contract, is logged
        /// and returned as null, which LoadAll skips. DataContractSerializer does not run the
        /// constructor, so the name has to be set here from the file name.
        /// </summary>
        static ImportCsvTrackFormat Deserialize(FileInfo fileInfo)
        {
            try
            {
                var serializer = new DataContractSerializer(typeof (ImportCsvTrackFormat));
                using (var stream = fileInfo.OpenRead())
                {
                    var result = (ImportCsvTrackFormat)serializer.ReadObject(stream);
                    result.Name = Path.GetFileNameWithoutExtension(fileInfo.Name);
                    return result;
                }
            }
            catch (Exception error)
            {
                Logger.Error("Failed to load '" + fileInfo.FullName + "'", error);
                return null;
            }
        }
    }
}
