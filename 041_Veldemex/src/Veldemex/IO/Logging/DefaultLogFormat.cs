/*
 * Supplies the default layout for log entries: a bracketed day-first timestamp with seconds, the
 * checksum in parentheses after the text, and CRLF line ends, each changeable through its
 * property.
 */
namespace Veldemex.IO.Logging
{
  public class DefaultLogFormat : ILogFormat
  {
    public DefaultLogFormat()
    {
      // The '/' and ':' in a custom DateTime format are replaced by the formatting culture's
      // separators.
      DateFormat = "dd/MM/yyyy HH:mm:ss";
      DateBegin = "[";
      DateEnd = "]   ";
      HashBegin = "   (";
      HashEnd = ")";
      NewLine = "\r\n";
    }


    public string DateFormat { get; set; }
    public string DateBegin { get; set; }
    public string DateEnd { get; set; }
    public string HashBegin { get; set; }
    public string HashEnd { get; set; }
    public string NewLine { get; set; }

  }


}
