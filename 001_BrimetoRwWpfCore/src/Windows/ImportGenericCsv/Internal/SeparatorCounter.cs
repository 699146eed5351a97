/*
 * Counts how often one candidate separator character occurs in the characters fed to Check.
 * Together with Priority, this lets several candidates be compared after a scan.
 */
using Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums;

namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Internal;

internal class SeparatorCounter
{
    internal SeparatorCounter(ColumnSeparator separator)
    {
        Separator = separator;
        Char = separator.ToCharacter();
        Priority = separator.GetPriority();
        Hits = 0;
    }

    public ColumnSeparator Separator { get; }

    public char Char { get; }

    public int Priority { get; }

    public int Hits { get; private set; }

    internal void Check(char c)
    {
        if (c == Char)
            Hits++;
    }
}
