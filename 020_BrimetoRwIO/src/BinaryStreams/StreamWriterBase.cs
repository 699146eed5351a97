/*
 * Base for writers of binary element streams. The constructor writes the tag, the version byte and
 * a count placeholder of -1. Derived classes encode each element in DoWrite, and disposal seeks
 * back to write the real count. The stream must support seeking, since its position is both read
 * and set.
 */
using System;
using System.IO;
using Brimeto.Rw.Core.Serialization;
using JetBrains.Annotations;
using Brimeto.Rw.Core;

namespace Brimeto.Rw.IO.BinaryStreams
{
  public abstract class StreamWriterBase<T> : IDisposable
  {
    private readonly long _pointCountStreamPosition;

    protected abstract void DoWrite(BinaryWriter writer, T element);

    protected StreamWriterBase(Stream stream, string tag, byte version)
    {
      if (stream == null)
        throw new ArgumentNullException();

      BinaryWriter = new BinaryWriter(stream);
      Position = 0L;
      // write signature
      byte[] tagBytes = ByteConverter.ConvertSerializerTag(tag);
      stream.Write(tagBytes, 0, tagBytes.Length);
      // write version
      stream.WriteByte(version);
      // allow random access to update count
      _pointCountStreamPosition = stream.Position;
      // write count placeholder
      WriteCount(-1);
    }

    [NotNull]
    protected BinaryWriter BinaryWriter { get; }

    public long Position { get; private set; }

    public void Write(T element)
    {
      this.DoWrite(this.BinaryWriter, element);
      Position++;
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!disposing)
        return;
      if (BinaryWriter != null)
      {
        // Until this runs, the count field holds -1, so a StreamReaderBase over such a stream
        // refuses every Read; disposing the writer is what makes the output readable.
        WriteCount(Position);
        BinaryWriter.Flush();
        BinaryWriter.Dispose();
      }
    }

    internal void WriteCount(long count)
    {
      BinaryWriter w = BinaryWriter;
      if (w == null)
        return;
      w.BaseStream.Position = _pointCountStreamPosition;
      byte[] buf = BitConverter.GetBytes(count);
      w.Write(buf);
    }
  }
}
