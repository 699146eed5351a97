/*
 * One line of a fixed-length text file, made of the fields its subclass lists in column order.
 * StringValue joins the fields' texts, with one space between them where AddSpaceBetweenRecords
 * is set; Validate checks every field and that each one starts at its own first column.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ValraVan.Core.FixedLengthRecords
{
    public abstract class RecordType<T> where T : Record
    {
        protected abstract IEnumerable<T> EnumerateRecords();

        protected virtual bool AddSpaceBetweenRecords { get { return false; } }

        public string StringValue
        {
            get
            {
                var line = new StringBuilder();
                foreach (var record in EnumerateRecords())
                {
                    if (line.Length > 0 && AddSpaceBetweenRecords)
                        line.Append(' ');
                    line.Append(record.StringValue);
                }
                return line.ToString();
            }
        }

        public void Validate()
        {
            var column = 1;
            foreach (var record in EnumerateRecords())
            {
                if (column > 1 && AddSpaceBetweenRecords)
                    column++;
                if (record.From != column)
                    throw new InvalidOperationException(String.Format("{0}: starts at column {1}, expected {2}", record.Name, record.From, column));
                record.Validate();
                column = record.To + 1;
            }
        }
    }
}
