/*
 * Calls Stream.Read, which may return fewer bytes than asked for, in a loop until the requested
 * count is filled. It throws EndOfStreamException if the stream ends first, and a count of zero or
 * less returns at once.
 */
using System;
using System.Globalization;
using System.IO;

namespace Brimeto.Rw.Core
{
  public static class StreamExtensions
  {
    /// <summary>
    /// Reads exactly <paramref name="count"/> bytes from the stream into
    /// <paramref name="buffer"/>, starting at <paramref name="offset"/>.
    /// </summary>
    public static void ReadFully(this Stream stream, byte[] buffer, int offset, int count)
    {
      if (stream == null)
      {
        throw new ArgumentNullException();
      }

      int read = 0;
      while (read < count)
      {
        int num = stream.Read(buffer, offset + read, count - read);
        // A result of zero means the stream has ended. The bytes read so far stay in the buffer,
        // and their count is reported in the message.
        if (num <= 0)
        {
          throw new EndOfStreamException(
            "Reached the end of stream! " +
            string.Format(CultureInfo.InvariantCulture, "Could only read {0}/{1} requested bytes into the buffer.", read, count));
        }

        read += num;
      }
    }
  }
}
