/*
 * Acts as a base writer whose rows come from an ordered array of column definitions. GetHeader
 * collects each column's header, and ToColumns asks each column for its cell, so header and row
 * cells line up by array index. Subclasses pass the columns to a constructor and call WriteHeader
 * before writing items. Field output goes through WriteFields.
 */
using System.IO;
using System.Text;

namespace Brimeto.Rw.IO.CsvFiles.Generic
{
    public class GenericCsvStreamWriter<T> : CsvStreamWriter<T>
    {
        protected GenericCsvStreamWriter(Stream stream, ICsvExportColumn<T>[] columnDefinitions) : base(stream) {
            // The array is kept by reference, not copied, so later changes to it change the
            // output.
            ColumnDefinitions = columnDefinitions;
        }

        protected GenericCsvStreamWriter(Stream stream, Encoding encoding, ICsvExportColumn<T>[] columnDefinitions) : base(stream, encoding) {
            ColumnDefinitions = columnDefinitions;
        }
            
        protected GenericCsvStreamWriter(string filename, ICsvExportColumn<T>[] columnDefinitions) : base(filename) {
            ColumnDefinitions = columnDefinitions;
        }

        protected GenericCsvStreamWriter(string filename, Encoding encoding, ICsvExportColumn<T>[] columnDefinitions) : base(filename, encoding) {
            ColumnDefinitions = columnDefinitions;
        }

        protected ICsvExportColumn<T>[] ColumnDefinitions { get; }
            
        protected void WriteHeader(bool asComment) {
            var items = GetHeader();
            // Only the first cell gets the comment prefix, which gives "#PointNo", for example.
            // With a qualifier set, at least one column is required, because the prefix goes onto
            // items[0].
            if (asComment && !string.IsNullOrEmpty(CommentQualifier)) {
                items[0] = CommentQualifier + items[0];
            }
            WriteFields(items);
        }

        protected void WriteHeader() {
            // The parameterless form always writes the header as a comment.
            WriteHeader(true);
        }

        protected string[] GetHeader() {
            var columnDefinitions = ColumnDefinitions;
            var columns = columnDefinitions.Length;
            var header = new string[columns];

            for (var c = 0; c < columns; c++)
                header[c] = columnDefinitions[c].Header;
            
            return header;
        }

        protected override string[] ToColumns(T item) {
            var columnDefinitions = ColumnDefinitions;
            var n                 = columnDefinitions.Length;
            var rv                = new string[n];
            // Columns are asked for their values once per row, in index order, and stateful
            // columns such as the running counter depend on that.
            for (var i = 0; i < n; i++)
                rv[i] = columnDefinitions[i].Value(item);
            return rv;
        }
        
    }
}
