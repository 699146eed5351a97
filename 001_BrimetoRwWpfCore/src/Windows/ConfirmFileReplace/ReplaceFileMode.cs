/*
 * The answers a user can give when an existing file would be overwritten.
 */
namespace Brimeto.Rw.Wpf.Core.Windows.ConfirmFileReplace
{
  /// <summary>
  /// Mode for replacing an existing file.
  /// </summary>
  public enum ReplaceFileMode : int
  {
    Cancel, Yes, YesToAll, No,
    // no answer yet: the next existing file is asked for
    Manual,
    ReplaceYes = Yes, Replace = Yes, ReplaceOnceAndAsk = Yes,
    ReplaceAll = YesToAll, AlwaysReplace = YesToAll,
    DYNAMIC = Manual
  }
}
