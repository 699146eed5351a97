/*
 * One LSSDK scanner-control object, created and used on the dispatcher thread. It connects to the
 * scanner by IPv4 address, maps the SDK's scanner and recording status to ScannerState, hands the
 * scan settings to the scanner and starts and stops a scan. Scans are stored remotely in the
 * scanner's storage path, which also gives the remaining space.
 */
using System;
using System.IO;
using Brimeto.Rw.Plugins.ScannerPlugins;
using LSSDKLib;

namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin.Impl
{
    internal sealed class VelnonorControlContext
    {
        /// <summary>getScannerStatus: the scanner is not scanning.</summary>
        private const int ScannerStopped = 0;

        private readonly IScanCtrlSDK _sdk;
        private readonly IiQScanOpInterf _scanner;

        public VelnonorControlContext()
            : this(VelnonorContext.CreateVelnonorControlLib())
        {
        }

        /// <summary>Takes a control object that is already created and licensed.</summary>
        internal VelnonorControlContext(IScanCtrlSDK sdk)
        {
            _sdk = sdk;
            _scanner = (IiQScanOpInterf)sdk;
        }

        public bool IsConnected => _scanner.Connected;

        public void Connect(string address)
        {
            _scanner.ScannerIP = address;
            Check(_sdk.connect(), nameof(IScanCtrlSDK.connect));
            if (!_scanner.Connected)
                throw new InvalidOperationException("VELNONOR scanner " + address + " not connected");
        }

        /// <summary>
        /// A stopped scanner is reported as Ready: whether it is ready or idle only the external
        /// ready signal tells (see VelnonorScanControl.Status).
        /// </summary>
        public ScannerState GetStatus()
        {
            if (!_scanner.Connected)
                return ScannerState.Offline;
            Check(_scanner.getScannerStatus(out var status), nameof(IiQScanOpInterf.getScannerStatus));
            if (status == ScannerStopped)
                return ScannerState.Ready;
            Check(_sdk.inquireRecordingStatus(out var recording), nameof(IScanCtrlSDK.inquireRecordingStatus));
            switch (recording)
            {
                case HelicalRecordingStatus.HRSRecording:
                    return ScannerState.Recording;
                case HelicalRecordingStatus.HRSPaused:
                    return ScannerState.Ready;
                default:
                    return ScannerState.Idle;
            }
        }

        public long GetRemainingSpace()
        {
            return new DriveInfo(Path.GetFullPath(_scanner.RemoteScanStoragePath)).AvailableFreeSpace;
        }

        /// <summary>A session's folder in the scanner's scan storage.</summary>
        public string GetRemoteDirectory(string name)
        {
            return Path.Combine(_scanner.RemoteScanStoragePath, name);
        }

        public bool RemoteDirectoryExists(string name)
        {
            return Directory.Exists(GetRemoteDirectory(name));
        }

        public VelnonorScanResolution ScanResolution
        {
            set { _scanner.Resolution = (int)value; }
        }

        public VelnonorScanRate ScanRate
        {
            set { _scanner.MeasurementRate = (int)value; }
        }

        public VelnonorNoiseCompression NoiseCompression
        {
            set { _scanner.NoiseCompression = (int)value; }
        }

        public void SetScanBaseName(string name)
        {
            _scanner.ScanBaseName = name;
        }

        public void StartScan()
        {
            Check(_sdk.syncParam(), nameof(IScanCtrlSDK.syncParam));
            Check(_sdk.startScan(), nameof(IScanCtrlSDK.startScan));
        }

        public void StopScan()
        {
            Check(_sdk.stopScan(), nameof(IScanCtrlSDK.stopScan));
        }

        private void Check(int result, string call)
        {
            if (result == 0)
                return;
            var count = _scanner.NumberExceptions;
            var message = count > 0 ? _sdk.getExceptionMsg(count - 1) : string.Empty;
            throw new InvalidOperationException($"VELNONOR ScanCtrlSDK {call} returned {result} {message}");
        }
    }
}
