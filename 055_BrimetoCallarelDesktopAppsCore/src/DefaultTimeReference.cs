/*
 * Supplies the current UTC time from the system clock to code that reads time through
 * ITimeReference.
 */
namespace Brimeto.Callarel.DesktopApps.Core;

public class DefaultTimeReference : ITimeReference
{
    public DateTime UtcNow => DateTime.UtcNow;
}
