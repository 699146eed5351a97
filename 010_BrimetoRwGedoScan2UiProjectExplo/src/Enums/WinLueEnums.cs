/*
 * The choices of the WinLue export settings. WinLueSetting stores each as its int value, which the
 * export writes as a number into the header line; the converters cast between the two.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Enums;

public enum Database
{
    Database0 = 0,
    Database1 = 1,
    Database2 = 2,
}

public enum DirectionSign
{
    Positive = 0,
    Negative = 1,
}

public enum Bottleneck
{
    No = 0,
    Yes = 1,
}
