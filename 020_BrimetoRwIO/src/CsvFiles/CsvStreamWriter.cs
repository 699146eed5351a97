/*
 * Writes items of T as delimited text lines. WriteCsvItem asks the subclass's ToColumns for the
 * fields, then quotes those containing the separator or the delimiter, doubling any delimiters
 * inside them, and writes them joined by FieldSeparator; comment lines get the CommentQualifier
 * prefix. The filename constructors overwrite an existing file, and the non-generic subclass
 * writes string arrays as given.
 */
namespace Brimeto.Rw.IO.CsvFiles
{
    using System;
    using System.IO;
    using System.Text;

    public abstract class CsvStreamWriter<T>
        : StreamWriter
    {
        public const string FileExtension = ".csv";
        public const string FileFilter = "Comma Separated Files|*.csv";

        protected CsvStreamWriter(Stream stream)
            : base(stream)
        {
            FieldSeparator = ';';
            CommentQualifier = "#";
            StringDelimiter = '"';
        }

        protected CsvStreamWriter(Stream stream, Encoding encoding)
            : base(stream, encoding)
        {
            FieldSeparator = ';';
            CommentQualifier = "#";
            StringDelimiter = '"';
        }

        /// <summary>
        /// Passing false for append truncates an existing file.
        /// </summary>
        protected CsvStreamWriter(string filename)
            : base(filename, false)
        {
            FieldSeparator = ';';
            CommentQualifier = "#";
            StringDelimiter = '"';
        }

        protected CsvStreamWriter(string filename, Encoding encoding)
            : base(filename, false, encoding)
        {
            FieldSeparator = ';';
            CommentQualifier = "#";
            StringDelimiter = '"';
        }

        public char FieldSeparator { get; set; }

        public char StringDelimiter { get; set; }

        public string CommentQualifier { get; set; }

        /// <summary>
        /// An empty or null comment writes the bare qualifier, and text already starting with the
        /// qualifier is not prefixed again, so 'x' and '#x' both end up as '#x'.
        /// </summary>
        public void WriteComment(string comment)
        {
            if (CommentQualifier == null)
                throw new InvalidOperationException("cannot write a comment, because no CommentQualifier was set");

            if (string.IsNullOrEmpty(comment))
            {
                WriteLine(CommentQualifier);
                return;
            }
            if (comment.StartsWith(CommentQualifier))
                WriteLine(comment);
            else WriteLine(CommentQualifier + comment);
        }

        public void WriteCsvItem(T item)
        {
            string[] fields = ToColumns(item);
            WriteFields(fields);
        }

        protected abstract string[] ToColumns(T item);

        /// <summary>
        /// A null array writes nothing, not even an empty line, while null entries become empty
        /// fields.
        /// </summary>
        public void WriteFields(string[] fields)
        {
            if (fields == null)
                return;
          
            string[] strings = Escape(fields);
            string buffer = string.Join(FieldSeparator.ToString(), strings);
            WriteLine(buffer);
        }

        /// <summary>
        /// Quoting mirrors the reader's state machine: 'a;b' becomes '"a;b"' and 'a"b' becomes
        /// '"a""b"', which SplitIntoFields turns back into the original text.
        /// </summary>
        private string[] Escape(string[] fields)
        {
            var charsToEscape = new [] { StringDelimiter, FieldSeparator };
            var oneDelimiter = StringDelimiter.ToString();
            var twoDelimiters = new string(StringDelimiter, 2);
            var escaped = new string[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                string field = fields[i];
                if (field == null)
                    escaped[i] = string.Empty;
                else if (field.IndexOfAny(charsToEscape) != -1)
                    escaped[i] = StringDelimiter + field.Replace(oneDelimiter, twoDelimiters) + StringDelimiter;
                else
                    escaped[i] = field;
            }
            return escaped;
        }
    }

    public class CsvStreamWriter
        : CsvStreamWriter<string[]>
    {
        public CsvStreamWriter(Stream stream)
            : base(stream)
        {
        }

        public CsvStreamWriter(Stream stream, Encoding encoding)
            : base(stream, encoding)
        {
        }

        public CsvStreamWriter(string filename)
            : base(filename)
        {
        }

        /// <summary>
        /// Hands the array through unchanged, so the caller's strings are escaped and written as
        /// they are.
        /// </summary>
        protected override string[] ToColumns(string[] item)
        {
            return item;
        }
    }

}
