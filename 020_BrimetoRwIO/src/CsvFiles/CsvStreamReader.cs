/*
 * Reads delimited text line by line and turns each line into an item of T. Lines are trimmed,
 * blank lines skipped, comment lines passed without their qualifier to ParseComment, and the rest
 * split into fields by a quote-aware state machine and handed to the subclass's ParseFields; a
 * result equal to default(T) is dropped, and a parse failure is rethrown as InvalidDataException.
 * On a seekable stream, separators can be guessed from the first few data lines before reading,
 * after which the stream is rewound past any byte-order mark. The non-generic subclass returns the
 * raw fields and can detect a file's encoding from its first bytes.
 */
namespace Brimeto.Rw.IO.CsvFiles
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Brimeto.Rw.Core;

    /// <summary>
    /// This class is a kind of <see cref="StreamReader"/>, which reads the lines from
    /// an underlying stream or file and parses the fields of each line and creates an instance
    /// of <typeparamref name="T"/> from the values - or returns 'null', when skipping a line.
    /// </summary>
    /// <typeparam name="T">the return type of <see cref="CsvStreamReader{T}.ReadCsvItems"/>.</typeparam>
    public abstract class CsvStreamReader<T>
        : StreamReader
    {
        /// <summary>
        /// Null until set; while null, the getter falls back to the culture of the running thread
        /// on every read.
        /// </summary>
        private NumberFormatInfo _numberFormatInfo;

        protected CsvStreamReader(Stream stream)
            : base(stream)
        {
            FieldSeparator = ';';
            StringDelimiter = '"';
            CommentQualifier = "#";
        }

        protected CsvStreamReader(string filename)
            : base(filename)
        {
            FieldSeparator = ';';
            StringDelimiter = '"';
            CommentQualifier = "#";
        }

        public char FieldSeparator { get; set; }

        public char StringDelimiter { get; set; }

        public string CommentQualifier { get; set; }

        public NumberFormatInfo NumberFormatInfo
        {
            // Without an explicit value the current culture decides the number format, so the same
            // file may be read differently on machines with different culture settings.
            get { return _numberFormatInfo ?? NumberFormatInfo.CurrentInfo; }
            set { _numberFormatInfo = value; }
        }

        /// <summary>
        /// to be invoked in the constructor of the subclasses.
        /// </summary>
        public void GuessFieldSeparatorAndNumberFormat()
        {
            // Seeking is required because the sample lines are read first and the stream is then
            // rewound for normal reading.
            if (!BaseStream.CanSeek)
                throw new InvalidOperationException("base stream cannot seek");
            var firstFewLines = new List<string>(5);
            string line;
            // Collects at most five lines, stopping early at the first empty line or at end of
            // stream; comment lines are skipped and do not count toward the five.
            while (firstFewLines.Count < 5 && !string.IsNullOrEmpty(line = ReadLine()))
            {
                if (CommentQualifier != null && line.StartsWith(CommentQualifier))
                    continue;
                firstFewLines.Add(line);
            }

            // put the underlying base stream to the beginning,
            // so ReadLine will behave as if you'd read from the beginning
            ResetStreamToBeginning();

            char fieldSeparator, decimalSeparator;
            // Whatever the guess returns replaces both FieldSeparator and NumberFormatInfo,
            // overwriting any values set earlier.
            Core.Utils.ParserUtils.GuessCsvSeparators(firstFewLines, out fieldSeparator, out decimalSeparator);
            FieldSeparator = fieldSeparator;
            // The guessed decimal character is applied to number, percent and currency formats,
            // and all group separators are emptied so no character is assigned a grouping role.
            NumberFormatInfo = new NumberFormatInfo
            {
                NumberDecimalSeparator = decimalSeparator.ToString(),
                PercentDecimalSeparator = decimalSeparator.ToString(),
                CurrencyDecimalSeparator = decimalSeparator.ToString(),
                NumberGroupSeparator = string.Empty,
                PercentGroupSeparator = string.Empty,
                CurrencyGroupSeparator = string.Empty
            };
        }

        public void ResetStreamToBeginning()
        {
            if (!BaseStream.CanSeek)
                throw new InvalidOperationException("base stream cannot seek");

            // StreamReader reads ahead into a buffer; without discarding it, the next ReadLine
            // would return text left over from the old position.
            DiscardBufferedData();

            // After rewinding, the current encoding's preamble is skipped: as many bytes as the
            // preamble are read and, when they match, the stream stays just past it so ReadLine
            // does not return it as text; otherwise it goes back to 0. For an encoding with no
            // preamble the length is 0, two empty arrays compare equal and the stream stays at 0.
            byte[] preamble = CurrentEncoding.GetPreamble();
            int preambleLength = preamble.Length;
            var value = new byte[preambleLength];
            BaseStream.Seek(0, SeekOrigin.Begin);
            BaseStream.Position = 0;
            BaseStream.ReadFully(value, 0, preambleLength);
            if (preamble.SequenceEqual(value))
                return;

            BaseStream.Seek(0, SeekOrigin.Begin);
            BaseStream.Position = 0;
        }

        /// <summary>
        /// Reads all lines until <see cref="StreamReader.EndOfStream"/>==true and
        /// skips empty lines, comments, and other data (if the <see cref="CsvStreamReader{T}"/>
        /// reader was constructed accordingly.)
        /// </summary>
        /// <returns>a list of items.</returns>
        public IEnumerable<T> ReadCsvItems()
        {
            string line;
            while ((line = ReadLine()) != null)
            {
                // Trimming comes first, so a comment indented with spaces is still recognised and
                // whitespace around the first and last field is removed.
                line = line.Trim();
                if (string.IsNullOrEmpty(line))
                    continue; // skip empty lines

                if (CommentQualifier != null && line.StartsWith(CommentQualifier))
                {
                    // Only the qualifier is cut off, so '# note' reaches ParseComment as ' note'.
                    string comment = line.Substring(CommentQualifier.Length);
                    ParseComment(comment);
                    continue;
                }

                IList<string> fields = SplitIntoFields(line);

                T item;
                try
                {
                    item = ParseFields(fields);
                }
                catch (Exception e)
                {
                    // The fields are joined without re-quoting, so the text in the message may
                    // differ from the input when a field was quoted or contained the separator.
                    string reconstructedLine = string.Join(FieldSeparator.ToString(), fields.ToArray());
                    var ioe = new InvalidDataException("Failed to parse line: '" + reconstructedLine + "'", e);
                    var fs = BaseStream as FileStream;
                    // Source names the file when reading from a FileStream and otherwise repeats
                    // the line text.
                    ioe.Source = fs != null ? fs.Name : reconstructedLine;
                    throw ioe;
                }

                // For a reference type this drops null results; for a value type, an item equal to
                // the type's default value is dropped as well.
                if (!Equals(item, default(T)))
                    yield return item;
            }
        }

        protected abstract T ParseFields(IList<string> fields);

        /// <summary>
        /// called when a comment was encountered. The <paramref name="comment"/> does not contain
        /// the <see cref="CsvStreamReader{T}.CommentQualifier"/>.
        /// </summary>
        /// <param name="comment">the comment without comment qualifier.</param>
        protected virtual void ParseComment(string comment)
        {
        }

        /// <summary>
        /// splits a line (like the one being read from <see cref="StreamReader.ReadLine"/>
        /// and returns fields as specified more or less by RFC4180.
        /// </summary>
        /// <param name="line">the line to split into fields.</param>
        /// <returns>a list of fields as can be parsed by <see cref="double.Parse(string)"/>.</returns>
        internal IList<string> SplitIntoFields(string line)
        {
            var fields = new List<string>();

            ParserState state = ParserState.NewField;
            StringBuilder accu = new StringBuilder();
            foreach (char c in line)
            {
                switch (state)
                {
                    case ParserState.NewField:
                    {
                        if (c == FieldSeparator)
                        {
                            // empty field
                            fields.Add(string.Empty);
                        }
                        else if (c == StringDelimiter)
                        {
                            state = ParserState.DelimitedField;
                        }
                        else
                        {
                            state = ParserState.SimpleField;
                            accu.Append(c);
                        }
                        break;
                    }
                    case ParserState.SimpleField:
                    {
                        if (c == FieldSeparator)
                        {
                            // end of field
                            fields.Add(accu.ToString());
                            accu = new StringBuilder();
                            state = ParserState.NewField;
                        }
                        else
                        {
                            accu.Append(c);
                        }
                        break;
                    }
                    case ParserState.DelimitedField:
                    {
                        if (c == StringDelimiter)
                        {
                            state = ParserState.MatchingDelimiterFound;
                        }
                        else
                        {
                            accu.Append(c);
                        }
                        break;
                    }
                    case ParserState.MatchingDelimiterFound:
                    {
                        if (c == FieldSeparator)
                        {
                            // end of field
                            fields.Add(accu.ToString());
                            accu = new StringBuilder();
                            state = ParserState.NewField;
                        }
                        // according to RFC, a StringDelimiter must be followed by a FieldSeparator
                        // according to reality, it may also be followed by a second StringDelimiter
                        else if (c == StringDelimiter)
                        {
                            accu.Append(c);
                            state = ParserState.DelimitedField;
                        }
                        else
                        {
                            // the field is followed by garbage
                            accu.Append(c);
                            state = ParserState.SimpleField;
                        }
                        break;
                    }
                    default:
                    {
                        continue;
                    }
                }
            }
            // append last field
            fields.Add(accu.ToString());

            return fields;
        }

        private enum ParserState
        {
            NewField,
            SimpleField,
            DelimitedField,
            MatchingDelimiterFound
        }
    }

    public class CsvStreamReader
        : CsvStreamReader<string[]>
    {
        /// <summary>
        /// this detects the most common types of encoding, in case you want to
        /// read a text-file that may be encoded differently among others by using
        /// <see cref="Encoding.Default"/>.
        /// </summary>
        /// <param name="filename">the input file name.</param>
        /// <returns>the corresponding encoding or 'null', when unknown.</returns>
        public static Encoding DetectEncoding(string filename)
        {
            var bom = new byte[4];
            using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                fileStream.ReadFully(bom, 0, 4);

            // Analyze the BOM
            if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76)
                return Encoding.UTF7;
            if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf)
                return Encoding.UTF8;
            if (bom[0] == 0xff && bom[1] == 0xfe)
                return Encoding.Unicode;
            if (bom[0] == 0xfe && bom[1] == 0xff)
                return Encoding.BigEndianUnicode;
            if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff)
                return Encoding.UTF32;

            return null;
        }

        public CsvStreamReader(Stream stream)
            : base(stream)
        {
        }

        public CsvStreamReader(string filename)
            : base(filename)
        {
        }

        /// <summary>
        /// Returns the fields unchanged and never null, so every non-empty, non-comment line yields
        /// an item.
        /// </summary>
        protected override string[] ParseFields(IList<string> fields)
        {
            return fields.ToArray();
        }
    }
}
