/*
 * Returns a point number that is not in the given set. A blank or already used number is replaced
 * by incrementing until a free one turns up, starting from "1" when blank. The set is only read,
 * so the caller must add the result to it.
 */
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.GedoScan2.Core;

public static class RegisteredPointNumberGenerator
{
    public static string EnsureUniquePointNumber(string ptNo, HashSet<string> existing)
    {
        if (string.IsNullOrWhiteSpace(ptNo))
        {
            return GenerateNextPointNumber(ptNo, existing);
        }

        if (existing?.Contains(ptNo) ?? false)
        {
            return GenerateNextPointNumber(ptNo, existing);
        }

        return ptNo;
    }

    public static string GenerateNextPointNumber(string previous, HashSet<string> existing)
    {
        string next = string.IsNullOrWhiteSpace(previous) ? "1" : previous.Increment();
        if (existing is null)
            return next;
        while (existing.Contains(next))
        {
            next = next.Increment();
        }

        return next;
    }
}
