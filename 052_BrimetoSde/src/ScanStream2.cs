/*
 * Streams points into a new scan. The constructor opens an engine scan stream on the database and
 * creates a fixed pool of engine scan-point handles, which AddPoint fills one after another. When
 * every handle holds a point, the next AddPoint first submits the whole pool to the stream and
 * then fills from the first handle again, so handles are reused instead of allocated per point.
 * Close submits the partly filled remainder, closes the stream and wraps the engine's scan pointer
 * in a ScanId. Dispose closes a stream that is still open, removes the resulting scan from the
 * database and deletes every pooled handle.
 */
namespace Brimeto.Sde;

#region Using Directives
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Brimeto.Sde.Marshal;
#endregion

#pragma warning disable IDE0079
#pragma warning disable CA2213 // Die Disposable-Instanz wird vom verfügbaren Dispose-Aufruf nicht ausgegeben.
/// <summary>
/// Owns both the stream handle and the pooled point handles. They are released in Dispose or,
/// failing that, in the finalizer.
/// </summary>
public sealed class ScanStream2 : IDisposable
{
    private readonly SdeOpaquePtr _streamHandle;

    /// <summary>
    /// Gets a pre-allocated buffer of unmanaged memory holding opaque pointers to SDE scan points
    /// reused by every AddPoint call to avoid per-point heap allocations and difficult memory allocations.
    /// </summary>
    private readonly SdeOpaquePtr[] _scanPointsBuffer;
    /// <summary>
    /// Index of the next slot to fill, from 0 to BufferSize. A value equal to BufferSize means the
    /// pool is full but has not been submitted yet.
    /// </summary>
    private int _bufferIndex;
    /// <summary>
    /// Set on the first Dispose so that later calls return at once.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// bufferSize sets how many points are sent to the engine per AddPoints call, with a default of
    /// 1024. Values below 1 are rejected.
    /// </summary>
    public ScanStream2(Database db, int bufferSize = 1024)
    {
        ArgumentNullException.ThrowIfNull(db);

        if (bufferSize < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(bufferSize));
        }

        // The stream handle is written through out directly into the readonly field, which is
        // allowed inside the constructor.
        var result = (SdeResult)Sde_scanstream_Open(db.Handle, out _streamHandle);
        if (result != SdeResult.Success)
        {
            throw new SdeException(result, $"failed to open scan stream on db {db.Handle}");
        }

        IsOpen = true;

        BufferSize = bufferSize;
        _scanPointsBuffer = new SdeOpaquePtr[bufferSize];

        _bufferIndex = 0;
        // Each pooled slot gets its own engine scan point. A failed create stops construction and
        // reports the slot index.
        for (int i = 0; i < bufferSize; ++i)
        {
            result = (SdeResult)Sde_scanpoint_Create(out _scanPointsBuffer[i]);
            if (result != SdeResult.Success)
            {
                throw new SdeException(result, $"failed to create scan stream buffer at {i}");
            }
        }
    }

    /// <summary>
    /// Returns the maximum number of xyz-points stored in the internal buffer of unmanaged memory
    /// before being flushed to the underlying scanstream.
    /// </summary>
    public int BufferSize { get; }

    public bool IsOpen { get; private set; }

    /// <summary>
    /// Returns the total number of xyz-points that were added to this instance.
    /// </summary>
    public long PointCount { get; private set; }

    /// <summary>
    /// Appends a single xyz-point and an intensity value to the underlying scan stream.
    /// Points are buffered internally and committed to the scanstream once the buffer
    /// reaches <see cref="BufferSize"/>. Call <see cref="Close"/> when done to flush remaining points
    /// and obtain the <see cref="ScanId"/> of the finished scan.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="z"></param>
    /// <param name="reflection"></param>
    /// <exception cref="InvalidOperationException">Thrown when called after <see cref="Close"/> has been called.</exception>
    /// <exception cref="SdeException">
    /// Thrown when the SDE API fails to add points to the underlying scanstream.
    /// </exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void AddPoint(double x, double y, double z, float reflection)
    {
        // AdvanceBuffer may flush a full pool first, so the handle it returns is always free to
        // overwrite.
        SdeOpaquePtr scanpointPtr = AdvanceBuffer();

        // Coordinates and luminance are written only into the pooled handle. They reach the stream
        // at the next flush or at Close.
        Sde_scanpoint_SetXYZ(scanpointPtr, new SdeXyz(x, y, z));
        Sde_scanpoint_SetLuminance(scanpointPtr, reflection);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void AddPoint(double x, double y, double z, float intensity, byte r, byte g, byte b)
    {
        // Works like the intensity-only overload and also sets the colour on the handle.
        SdeOpaquePtr scanpointPtr = AdvanceBuffer();

        Sde_scanpoint_SetXYZ(scanpointPtr, new SdeXyz(x, y, z));
        Sde_scanpoint_SetLuminance(scanpointPtr, intensity);
        Sde_scanpoint_SetColor(scanpointPtr, new SdeRgb(r, g, b));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private SdeOpaquePtr AdvanceBuffer()
    {
        if (IsOpen == false)
        {
            throw new InvalidOperationException("the stream has been closed already");
        }

        int index = _bufferIndex;
        // The flush waits until one more point arrives, so a pool filled exactly to the end is
        // submitted by Close instead of here.
        if (index >= BufferSize)
        {
            FlushBuffer(BufferSize);
            index = 0;
        }

        _bufferIndex = index + 1;
        // PointCount counts every added point, whether flushed or not, and Close uses it to detect
        // an empty scan.
        PointCount += 1;

        return _scanPointsBuffer[index];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void FlushBuffer(int numPoints)
    {
        // Points are always taken from the start of the pool, so numPoints means slots 0 to
        // numPoints-1.
        // Any non-zero return is reported as APIFunctionFailed, so the engine's own code is not
        // passed on.
        if (Sde_scanstream_AddPoints(_streamHandle, _scanPointsBuffer, numPoints) != 0)
        {
            throw new SdeException(SdeResult.APIFunctionFailed, "failed to add points to stream");
        }
    }

    /// <summary>
    /// Returns null when no point was ever added, and otherwise the ScanId of the new scan.
    /// </summary>
    public ScanId? Close()
    {
        if (IsOpen == false)
        {
            throw new InvalidOperationException("already closed");
        }

        // Sends only the filled slots. For example, 1324 points with a pool of 1024 leave
        // _bufferIndex at 300 after the first flush, so 300 points go out here.
        if (_bufferIndex > 0)
        {
            FlushBuffer(_bufferIndex);
            _bufferIndex = 0;
        }
#pragma warning disable IDE0059 // Unnötige Zuweisung eines Werts.
        SdeOpaquePtr scanPtr = default;
#pragma warning restore IDE0059 // Unnötige Zuweisung eines Werts.
        // The engine close runs before the empty check, so it is called in both cases. Its result
        // is only checked when points were added.
        var result = (SdeResult)Sde_scanstream_Close(_streamHandle, ref scanPtr);
        if (PointCount == 0)
        {
            // Closing an empty scan raise an exception
            //  (upper layer test expects success)
            // #INC00004940
            // “SDE API error num#406" excetion thrown 
            IsOpen = false;
            return null;
        }
        if (result != SdeResult.Success)
        {
            throw new SdeException(result, "failed to close scan stream");
        }

        // A successful close of a non-empty scan, like any close of an empty one, marks the stream as closed.
        IsOpen = false;

        // The scan pointer returned through ref is wrapped as a database object and then as the
        // scan identifier.
        return new ScanId(new DbObject(scanPtr));
    }


    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs only when Dispose was never called, because Dispose suppresses finalization.
    /// </summary>
    ~ScanStream2() // finalizer
    {
        Dispose(false);
    }

    private void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls do nothing.
        if (_isDisposed) { return; }
        _isDisposed = true;
        //
        // non-managed objects
        //
        try
        {
            if (IsOpen)
            {
                var scanId = Close();
                if (scanId is not null)
                {
                    Database.RemoveId(scanId);
                }
            }
        }
        catch (SdeException) when (!disposing)
        {
            // The finalizer thread must not let an engine error escape.
        }
        finally
        {
            // Every handle created in the constructor is deleted, whether or not the stream was
            // closed. The delete results are discarded.
            for (int i = 0; i < BufferSize; ++i)
            {
                _ = Sde_scanpoint_Delete(ref _scanPointsBuffer[i]);
            }
        }
    }

    //
    //  DLL proxies
    // ==================================================================================

    private const string SDEApiDll = "SDE_API_x64.dll";

    /// <summary>
    /// This function creates a handle for a new, empty scan stream.
    /// Warning: a database must be created or opened before this call can be made.
    /// </summary>
    /// <param name="database"></param>
    /// <param name="stream"></param>
    /// <returns></returns>
    [DllImport(SDEApiDll, EntryPoint = "sde_scanstream_Open", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern long Sde_scanstream_Open(SdeOpaquePtr database, out SdeOpaquePtr stream);

    /// <summary>
    /// This function adds one or more points to the scan stream.
    /// Warning: a database must be created or opened and the scan stream must be opened before this call can be made.
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="point"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    [DllImport(SDEApiDll, EntryPoint = "sde_scanstream_AddPoints", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern long Sde_scanstream_AddPoints(SdeOpaquePtr stream,
        [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] SdeOpaquePtr[] startPoint, long count);

    /// <summary>
    /// This function closes the scan stream and creates a scan from the points.
    /// Warning: a database and scan stream must have been opened before this call can be made.
    /// This function will automatically create a point cloud as well.
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="scan"></param>
    /// <returns></returns>
    [DllImport(SDEApiDll, EntryPoint = "sde_scanstream_Close", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern long Sde_scanstream_Close(SdeOpaquePtr stream, ref SdeOpaquePtr scan);

    /// <summary>
    /// This function creates a scan point handle.
    /// Warning: if created on the stack, scan point descriptors must be initialized, set, use and then destroyed within scope.
    /// There is no dynamic memory for SDE SCANPOINTs.
    /// </summary>
    /// <param name="scanpoint"></param>
    /// <returns></returns>
    [DllImport(SDEApiDll, EntryPoint = "sde_scanpoint_Create", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern long Sde_scanpoint_Create(out SdeOpaquePtr scanpoint);

    /// <summary>
    /// This function sets the scan point x, y, z values to those specified.
    /// Warning: scan point must be created before this call.
    /// </summary>
    /// <param name="scanpoint"></param>
    /// <param name="coordinates"></param>
    /// <returns></returns>
    [DllImport(SDEApiDll, EntryPoint = "sde_scanpoint_SetXYZ", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern long Sde_scanpoint_SetXYZ(SdeOpaquePtr scanpoint, SdeXyz coordinates);

    /// <summary>
    /// This function sets the scan point luminance (scan/image intensity) to that specified.
    /// Warning: scan point must be created before this call.
    /// </summary>
    /// <param name="scanpoint"></param>
    /// <param name="color"></param>
    /// <returns></returns>
    [DllImport(SDEApiDll, EntryPoint = "sde_scanpoint_SetLuminance", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern long Sde_scanpoint_SetLuminance(SdeOpaquePtr scanpoint, [MarshalAs(UnmanagedType.R4)] float color);

    /// <summary>
    /// This function sets the color value to that specified.
    /// Warning: scan point must be created before this call.
    /// </summary>
    /// <param name="scanpoint"></param>
    /// <param name="color"></param>
    /// <returns></returns>
    [DllImport(SDEApiDll, EntryPoint = "sde_scanpoint_SetColor", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern long Sde_scanpoint_SetColor(SdeOpaquePtr scanpoint, SdeRgb color);

    /// <summary>
    /// This function destroys a scan point handle created by SdeCreateScanPoint.
    /// </summary>
    /// <param name="scanpoint"></param>
    /// <returns></returns>
    [DllImport(SDEApiDll, EntryPoint = "sde_scanpoint_Delete", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern long Sde_scanpoint_Delete(ref SdeOpaquePtr scanpoint);
}
