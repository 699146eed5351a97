/*
 * Base for readers of binary element streams. The constructor consumes the header: the type tag
 * checked through ByteConverter, which yields the format version, and then a 64-bit element count.
 * Derived classes decode each element in DoRead. Read passes the version to InitializeReader once,
 * on the first element, and then counts elements so that no more than Count can be read. The
 * reader owns the stream and disposes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brimeto.Rw.Core.Serialization;
using JetBrains.Annotations;
using Brimeto.Rw.Core;

namespace Brimeto.Rw.IO.BinaryStreams
{
  /// <summary>
  /// <para><c>+-----+-----------------------+--------------+</c></para>
  /// <para><c>| Pos |       Field name      | Type (size)  |</c></para>
  /// <para><c>|-----+-----------------------+--------------|</c></para>
  /// <para><c>|  0  | Tag for file type     | byte[x]      |</c></para>
  /// <para><c>|  x  | Tag for serializer  n | int32 (4)    |</c></para>
  /// <para><c>| x+4 | V                     | byte (1)     |</c></para>
  /// <para><c>| x+5 | Point Count           | int64 (8)    |</c></para>
  /// <para><c>|x+13 | Content               | struct var.  |</c></para>
  /// <para><c>+-----+-----------------------+--------------+</c></para>
  /// </summary>
  public abstract class StreamReaderBase<T>: IDisposable
  {
    private readonly byte _version;
    private bool _versionAccepted;

    protected abstract void InitializeReader(byte version);

    protected abstract T DoRead(Stream stream);

    protected StreamReaderBase(Stream stream, string tag)
    {
      Stream = stream ?? throw new System.ArgumentNullException(nameof(stream));
      byte[] tagBytes = ByteConverter.ConvertSerializerTag(tag);
      _version = ByteConverter.ReadSerializerTag(stream, tagBytes);
      byte[] fullBuffer = new byte[8];
      stream.ReadFully(fullBuffer, 0, 8);
      Count = BitConverter.ToInt64(fullBuffer, 0);
      Position = 0L;
    }

    [NotNull]
    protected Stream Stream { get; }

    public long Count { get; }

    public long Position { get; private set; }

    public T Read()
    {
      // Putting off InitializeReader until the first read means it runs after the derived
      // constructors have finished, which a call from this constructor would not.
      if (!_versionAccepted)
      {
        InitializeReader(_version);
        _versionAccepted = true;
      }

      if (Position >= Count)
        throw new InvalidOperationException($"{Position}/{Count} elements have been read, cannot read more.");

      T elem = DoRead(Stream);
      Position++;

      return elem;
    }

    protected internal bool TryPeek(out T element)
    {
      // Peeking has to rewind, so on a non-seekable stream it returns false and reads nothing.
      if (!Stream.CanSeek)
      {
        element = default(T);
        return false;
      }

      if (Position >= Count)
        throw new InvalidOperationException($"{Position}/{Count} elements have been read, cannot read more.");

      long oldPos = Stream.Position;
      element = Read();
      Stream.Position = oldPos;
      // Read has advanced Position; stepping it back along with the stream position makes the next
      // Read return the same element again.
      Position--;
      return true;
    }

    public IEnumerable<T> ReadAll()
    {
      while (Position < Count)
      {
        yield return this.Read();
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // The stream is disposed whatever the value of the disposing flag.
      Stream.Dispose();
    }
  }
}
