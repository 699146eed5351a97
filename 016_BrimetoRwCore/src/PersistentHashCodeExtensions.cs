/*
 * Derives hash codes from strings, DateTime and DateTimeOffset values by fixed arithmetic, so the
 * same value hashes the same in every process and run.
 */
using System;

namespace Brimeto.Rw.Core
{
  /// <summary>
  /// Stable persistent hash codes.
  /// </summary>
  public static class PersistentHashCodeExtensions
  {
    /// <summary>
    /// Gets a hash code with a 32-bit hash size, optimized for hash stringency, speed, security.
    /// Implementation is from Microsoft's referencesource .NET codebase.
    /// Microsoft does not guarantee that the hash algorithm is stable. Therefore, we cannot use
    /// default GetHashCode() for persisting hash codes, e.g. when saving the hash code alongside the hashed object.
    ///
    /// https://referencesource.microsoft.com/#mscorlib/system/string.cs
    /// </summary>
    public static int GetPersistentHashCode(this string str)
    {
      if (str == null)
      {
        return 0;
      }

      int h1 = 5381;
      int h2 = h1;
      for (int i = 0; i < str.Length && str[i] != '\0'; i += 2)
      {
        // + binds tighter than ^, so this is (h1·33) xor the character. h1 takes the even
        // positions and h2 the odd ones. Hashing stops at the first null character, so any text
        // after it does not affect the result.
        h1 = (h1 << 5) + h1 ^ str[i];
        if (i == str.Length - 1 || str[i + 1] == '\0')
        {
          break;
        }

        h2 = (h2 << 5) + h2 ^ str[i + 1];
      }

      return h1 + (h2 * 1566083941);
    }

    /// <summary>
    /// Gets a persistent hash code from a standard .NET DateTime object.
    /// </summary>
    public static int GetPersistentHashCode(this DateTime dt)
    {
      long value = dt.Ticks;
      // XORs the low and high 32 bits of the ticks. Kind is ignored, so equal tick counts of
      // different kinds collide.
      return ((int)value) ^ ((int)(value >> 32));
    }

    /// <summary>
    /// Gets a persistent hash code from a standard .NET DateTimeOffset object.
    /// </summary>
    public static int GetPersistentHashCode(this DateTimeOffset dt)
    {
      // Using UtcTicks makes the same instant hash equally whatever its offset.
      long value = dt.UtcTicks;
      return ((int)value) ^ ((int)(value >> 32));
    }
  }
}
