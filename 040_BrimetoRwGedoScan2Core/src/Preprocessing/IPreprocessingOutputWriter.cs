/*
 * Takes preprocessed scan points one at a time; its owner disposes it after writing.
 */
using System;
using Brimeto.Rw.IO.BinaryStreams.PreparedScans;

namespace Brimeto.Rw.GedoScan2.Core.Preprocessing
{
    public interface IPreprocessingOutputWriter : IDisposable
    {
        void Write(PreprocessedScanPoint scanPoint);
    }
}
