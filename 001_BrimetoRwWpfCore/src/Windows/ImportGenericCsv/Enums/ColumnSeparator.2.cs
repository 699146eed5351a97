/*
 * The delimiters the generic CSV import can split columns on.
 */
namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums
{
  public enum ColumnSeparator
  {
    Tab,
    Space,
    Semicolon,
    Comma
  }
}
