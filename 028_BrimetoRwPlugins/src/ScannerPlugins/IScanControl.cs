/*
 * Contracts for driving a live scanner. With IScanControl, a caller picks a quality from
 * AvailableQualities and sets a base name. It then runs a session: BeginRecordingSession, pause
 * and resume calls, then EndRecordingSession. IScanLiveView reads points while recording. The last
 * two interfaces let a host hook start, stop and ready callbacks into the scanner. ScannerState is
 * also what IMultiScannerDevice reports per device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    /// <summary>
    /// Unknown comes first, so it is the zero value an uninitialised ScannerState holds; the
    /// multi-device status map uses it for devices that do not answer.
    /// </summary>
    public enum ScannerState
    {
        Unknown,
        /// <summary>
        /// Scanner is idle
        /// </summary>
        Idle,

        /// <summary>
        /// Scanner is recording and ready to start recording
        /// </summary>
        Ready,

        /// <summary>
        /// Scanner is recording
        /// </summary>
        Recording,

        /// <summary>
        /// Scanner is not connected or does not answer
        /// </summary>
        Offline
    }

    /// <summary>
    /// Every implementing class is exported under this contract. Through IScannerPluginManagement
    /// it is also IDisposable and carries the install checks.
    /// </summary>
    [InheritedExport]
    public interface IScanControl : IScannerPluginManagement
    {
        /// <summary>
        /// The current state of the scanner
        /// </summary>
        ScannerState Status { get; }

        /// <summary>
        /// These quality objects are what SetQuality and EstimateMaximumScanDuration expect; each
        /// carries point distance, rotation frequency and movement speed.
        /// </summary>
        IEnumerable<IScanQuality> AvailableQualities { get; }

        /// <summary>
        /// The percentage of battery left.  Between 0.0 and 1.0.
        /// Returns 0.0 when unavailable.  Error handling will change in a future revision.
        /// </summary>
        double BatteryLevel { get; }

        /// <summary>
        /// Available recording space on the scanner.
        /// Returns a hard coded value under 100mb when unavailable.  Error handling will change in a future revision.
        /// </summary>
        FileSize RemainingSpace { get; }

        Point3D ScannerCenter { get; }


        /// <summary>
        /// The version of the firmware. Returns null if unknown. This can happen if the WorkTime driver
        /// of the device has not been initalized (WT_AccessEx())
        /// </summary>
        Version FirmwareVersion { get; }

        /// <summary>
        /// Both take a quality, so the maximum duration of each entry in AvailableQualities can be
        /// compared before one is set.
        /// </summary>
        void SetQuality(IScanQuality quality);
        TimeSpan EstimateMaximumScanDuration(IScanQuality quality);

        /// <summary>
        /// Cleanses the given name by removing special characters, adding an underscore to the beginning 
        /// if the name begins with a number and limiting the string length to 255.  Used internally by SetScanBaseName.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        string SanitizeScanBaseName(string name);

        /// <summary>
        /// Sets the base name that gets used when generating new scan sessions.
        /// </summary>
        void SetScanBaseName(string name);
        
        /// <summary>
        /// Obsolete; GetScanSessionInformation is the other per-session lookup by name.
        /// </summary>
        [Obsolete("Was never used")]
        bool ScanSessionExists(string sessionName);

        /// <summary>
        /// Describes a named session as an IRawScan, the same type IScanReader.EnumerateScans
        /// yields.
        /// </summary>
        IRawScan GetScanSessionInformation(string sessionName);

        /// <summary>
        /// Must come before PauseRecording, ResumeRecording and EndRecordingSession, which all act
        /// on the session begun here. New sessions are named from the base name given to
        /// SetScanBaseName.
        /// </summary>
        void BeginRecordingSession();
        /// <summary>
        /// Resumes the scan recording session, which is assumed to have been paused previously.
        /// </summary>
        /// <returns>The timestamp of the finalized file.  Returns zero if there is no file to finalize.</returns>
        ulong ResumeRecording();
        /// <summary>
        /// Pauses the currently started scan recording session without ending it.
        /// </summary>
        /// <returns>The timestamp of the finalized file.  Returns zero if there is no file to finalize.</returns>
        ulong PauseRecording();
        /// <summary>
        /// Closes the session; a new BeginRecordingSession is needed before pausing or resuming
        /// again.
        /// </summary>
        void EndRecordingSession();
    }

    /// <summary>
    /// GetLatestLiveViewRow gives 3D points of the row being scanned. GetLatestLiveView2D gives
    /// flat points, and its deviceId overload picks one device of a multi-scanner unit.
    /// </summary>
    [InheritedExport]
    public interface IScanLiveView
    {
        /// <summary>
        /// Gets the latest (partial) row (line) of scanned points as they are being scanned.
        /// </summary>
        /// <returns>If Recording has started, returns a collection containing the points.
        /// If Recording has not started, returns an empty collection without throwing an exception. </returns>
        /// <remarks>If not in live view mode, the underlying call will throw an exception.</remarks>
        IEnumerable<Point3D> GetLatestLiveViewRow();

        /// <summary>
        /// Provides access to the scanned data during scanning. The call is only valid between calls
        /// to StartRecording() and StopRecording(). 
        /// </summary>
        /// <param name="every">defines how many points a cvall should skip in the data</param>
        /// <param name="timestampSeconds">The timestamp (time the first block of the live view data was scanned) in seconds</param>
        /// <returns>A collection of points at Z = 0</returns>
        [Obsolete("use overload with deviceId")]
        ScanPoint2D[] GetLatestLiveView2D(int every, out double timestampSeconds);

        /// <summary>
        /// Provides access to the scanned data during scanning. The call is only valid between calls
        /// to StartRecording() and StopRecording(). 
        /// </summary>
        /// <param name="every">defines how many points a cvall should skip in the data</param>
        /// <param name="timestampSeconds">The timestamp (time the first block of the live view data was scanned) in seconds</param>
        /// <param name="deviceId">Specify which device_id to receive data from -- for multiscanner support</param>
        /// <returns>A collection of points at Z = 0</returns>
        ScanPoint2D[] GetLatestLiveView2D(int every, out double timestampSeconds, int deviceId);
    }

    /// <summary>
    /// Both callbacks are set together in one call, so replacing one means passing both again.
    /// </summary>
    public interface IScanExternalTrigger
    {
        /// <summary>
        /// Provides the call back functions that the scanner will use to trigger the external source
        /// when recording starts and when recording stops
        /// </summary>
        /// <param name="startTriggerFunc">A function that will be called by the scanner appli when recording is started</param>
        /// <param name="stopTriggerFunc">A function that will be called by the scanner appli when recording ends</param>
        void SetExternalTriggerFunctions(Func<long> startTriggerFunc, Func<long> stopTriggerFunc);
    }

    /// <summary>
    /// No interface for setting the ready signal exists on the current scanner applications, 
    /// though some older code used this for a back-channel that we don't have anymore..
    /// </summary>
    public interface IScanExternalReadySignal
    {
        /// <summary>
        /// Takes a bool-returning callback, in the same style as the trigger functions above.
        /// </summary>
        void SetExternalReadySignal(Func<bool> readySignal);
    }
}
