/*
 * Stand-in for the scanner-control object of the absent VELNONOR LSSDK and for the network scanner
 * behind it. It keeps the settings the caller hands over, "connects" to any well-formed IP address
 * (no network traffic), and runs a helical scan: startScan arms it (recording paused), recordScan
 * and pauseScan stand for the start and stop triggers, and stopScan writes the recorded scan lines
 * into `<RemoteScanStoragePath>/<ScanBaseName>/<ScanBaseName><NNN>.fls/` in the layout iQLibIfClass reads: one
 * scan line per recorded stretch, a ring of radius 3 m around the x axis, its rows per half turn
 * and its timing from resolution, noise compression and measurement rate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using IQOPENLib;

namespace LSSDKLib
{
    public class ScanCtrlSDKClass : ScanCtrlSDK, IiQScanOpInterf
    {
        private const int ScannerStopped = 0;
        private const int ScannerScanning = 1;
        private const double RingRadius = 3.0;
        private const double LineSpacing = 0.05;

        private readonly List<string> _exceptions = new List<string>();
        private readonly List<(long start, long stop)> _stretches = new List<(long, long)>();
        private bool _connected;
        private bool _scanning;
        private HelicalRecordingStatus _recording;
        private long _recordStart;

        public event _IScanCtrlSDKEvents_scanCompletedEventHandler scanCompleted;

        public string License
        {
            get { return null; }
            set { Licence.Refuse("LSSDK"); }
        }

        public string ScannerIP { get; set; }
        public bool Connected => _connected;
        public int Resolution { get; set; } = 1;
        public int MeasurementRate { get; set; } = 1;
        public int NoiseCompression { get; set; } = 1;
        public string ScanBaseName { get; set; } = "Scan";
        public int ScanFileNumber { get; set; }
        public string RemoteScanStoragePath { get; set; } = Path.Combine(Path.GetTempPath(), "VELNONOR-StandIn");
        public int NumberExceptions => _exceptions.Count;

        public int connect()
        {
            if (!IPAddress.TryParse(ScannerIP ?? string.Empty, out _))
                return Fail("no scanner at '" + ScannerIP + "'");
            _connected = true;
            return 0;
        }

        public int shutDown()
        {
            _connected = false;
            _scanning = false;
            return 0;
        }

        public int syncParam() => _connected ? 0 : Fail("not connected");

        public int getScannerStatus(out int status)
        {
            status = _scanning ? ScannerScanning : ScannerStopped;
            return _connected ? 0 : Fail("not connected");
        }

        public int inquireRecordingStatus(out HelicalRecordingStatus status)
        {
            status = _recording;
            return _connected ? 0 : Fail("not connected");
        }

        public int startScan()
        {
            if (!_connected || _scanning)
                return Fail("cannot start a scan");
            _scanning = true;
            _recording = HelicalRecordingStatus.HRSPaused;
            _stretches.Clear();
            return 0;
        }

        public int recordScan()
        {
            if (!_scanning || _recording == HelicalRecordingStatus.HRSRecording)
                return Fail("not armed");
            _recording = HelicalRecordingStatus.HRSRecording;
            _recordStart = Now();
            return 0;
        }

        public int pauseScan()
        {
            if (_recording != HelicalRecordingStatus.HRSRecording)
                return Fail("not recording");
            _recording = HelicalRecordingStatus.HRSPaused;
            _stretches.Add((_recordStart, Now()));
            return 0;
        }

        public int stopScan()
        {
            if (!_scanning)
                return Fail("no scan running");
            if (_recording == HelicalRecordingStatus.HRSRecording)
                pauseScan();
            _scanning = false;
            _recording = HelicalRecordingStatus.HRSUnknown;
            WriteScan();
            scanCompleted?.Invoke();
            return 0;
        }

        public string getExceptionMsg(int index) => _exceptions[index];
        public int getExceptionCode(int index) => -1;

        public int clearExceptions()
        {
            _exceptions.Clear();
            return 0;
        }

        public int requestScannerAngles() => throw NotCalled();
        public int moveToHorizontalAngle(double angle) => throw NotCalled();

        private int Fail(string message)
        {
            _exceptions.Add(message);
            return -1;
        }

        private static long Now() => DateTime.UtcNow.Ticks / 10;

        private static NotSupportedException NotCalled() => new NotSupportedException("not part of the VELNONOR SDK stand-in");

        private void WriteScan()
        {
            var name = string.Format(CultureInfo.InvariantCulture, "{0}{1:D3}.fls", ScanBaseName, ++ScanFileNumber);
            var folder = Directory.CreateDirectory(Path.Combine(RemoteScanStoragePath, ScanBaseName, name)).FullName;
            var rows = Math.Max(2, 40960 / (Resolution * NoiseCompression) / 2);
            var halfTurnMicroseconds = (long)(1e6 * rows / (MeasurementRate * 122000.0));
            var lines = _stretches.Count;

            var sb = new StringBuilder();
            sb.AppendLine("VELNONOR-STANDIN");
            foreach (var (attr, value) in new[] { ("ScannerSerNo", "SI-" + ScannerIP), ("ScannerType", "Stand-in scanner") })
                sb.AppendLine("Attr<String>{").AppendLine("Name \"" + attr + "\"").AppendLine("Value \"" + value + "\"").AppendLine("}");
            sb.AppendLine(FormattableString.Invariant($"scan {2 * lines} {rows} 1"));
            foreach (var (start, stop) in _stretches)
                sb.AppendLine(FormattableString.Invariant($"trigger {start}")).AppendLine(FormattableString.Invariant($"trigger {stop}"));
            for (var half = 0; half < 2; half++)
            {
                for (var line = 0; line < lines; line++)
                {
                    var tFirst = _stretches[line].start + half * halfTurnMicroseconds;
                    sb.AppendLine(FormattableString.Invariant($"col {tFirst} {tFirst + halfTurnMicroseconds}"));
                    for (var row = 0; row < rows; row++)
                    {
                        var angle = Math.PI * (half + row / (double)rows);
                        sb.AppendLine(FormattableString.Invariant(
                            $"{line * LineSpacing:F4} {RingRadius * Math.Cos(angle):F4} {RingRadius * Math.Sin(angle):F4} 1024"));
                    }
                }
            }
            File.WriteAllText(Path.Combine(folder, name), sb.ToString());
        }

        // Members of the SDK that nothing calls
        int IiQScanOpInterf.ScanProgress { get => throw NotCalled(); }
        LSSDKLib.ScanMode IiQScanOpInterf.ScanMode { get => throw NotCalled(); set => throw NotCalled(); }
        double IiQScanOpInterf.VerticalAngleMin { get => throw NotCalled(); set => throw NotCalled(); }
        double IiQScanOpInterf.VerticalAngleMax { get => throw NotCalled(); set => throw NotCalled(); }
        double IiQScanOpInterf.HorizontalAngleMin { get => throw NotCalled(); set => throw NotCalled(); }
        double IiQScanOpInterf.HorizontalAngleMax { get => throw NotCalled(); set => throw NotCalled(); }
        int IiQScanOpInterf.NumCols { get => throw NotCalled(); set => throw NotCalled(); }
        int IiQScanOpInterf.NumRows { get => throw NotCalled(); }
        int IiQScanOpInterf.ScanFileNumber { get => throw NotCalled(); set => throw NotCalled(); }
        bool IiQScanOpInterf.ReceivedScannerAngles { get => throw NotCalled(); }
        double IiQScanOpInterf.HorizontalAngle { get => throw NotCalled(); }
        int IiQScanOpInterf.ScanTime { get => throw NotCalled(); }
        LSSDKLib.StorageMode IiQScanOpInterf.StorageMode { get => throw NotCalled(); set => throw NotCalled(); }
        LSSDKLib.RemoteScanAccessStatus IiQScanOpInterf.RemoteScanAccess { get => throw NotCalled(); set => throw NotCalled(); }
        int IiQScanOpInterf.SplitAfterLines { get => throw NotCalled(); set => throw NotCalled(); }
        int IiQScanOpInterf.getRecordStatus(out int status) => throw NotCalled();
        int IiQScanOpInterf.setRecordStatus(int status) => throw NotCalled();
        int IiQScanOpInterf.isConnected() => throw NotCalled();
        int IiQScanOpInterf.getScanPathName(out string pathName) => throw NotCalled();
        int IiQScanOpInterf.setScanImageWidth(int width) => throw NotCalled();
        int IiQScanOpInterf.getScanImagePath(out string path) => throw NotCalled();
        int IiQScanOpInterf.getScanProgress(out int percent) => throw NotCalled();
        int IiQScanOpInterf.getTriggerResolution(out int triggerMode) => throw NotCalled();
        int IiQScanOpInterf.setTriggerResolution(ref int triggerMode) => throw NotCalled();
        int IiQScanOpInterf.getRealAttr(string attName, out double value) => throw NotCalled();
        int IiQScanOpInterf.setRealAttr(string attName, double value) => throw NotCalled();
        int IiQScanOpInterf.getIntAttr(string attName, out int value) => throw NotCalled();
        int IiQScanOpInterf.setIntAttr(string attName, int value) => throw NotCalled();
        int IiQScanOpInterf.getStrAttr(string attName, out string value) => throw NotCalled();
        int IiQScanOpInterf.setStrAttr(string attName, string value) => throw NotCalled();
        int IiQScanOpInterf.writeParam() => throw NotCalled();
        int IiQScanOpInterf.getEyeSafetyDist(out double distance) => throw NotCalled();
        int IiQScanOpInterf.completeScanArea() => throw NotCalled();
        int IiQScanOpInterf.cameraRun() => throw NotCalled();
        int IiQScanOpInterf.isWaitingForCameraRun() => throw NotCalled();
        IQOPENLib.IiQObjectIf IiQScanOpInterf.getNetworkProfiles() => throw NotCalled();
        IQOPENLib.IiQAttributeIf IiQScanOpInterf.getAttributeIf(string id) => throw NotCalled();
        int IiQScanOpInterf.getNumRawPoints(int lineIndex) => throw NotCalled();
        bool IiQScanOpInterf.getRawPointData(int lineIndex, int ptIndex, out int distance, out int reflection, out int phase0, out int phase1, out int phase2, out int uncertainty) => throw NotCalled();
        int IiQScanOpInterf.moveToVerticalAngle(double angle) => throw NotCalled();
        bool IiQScanOpInterf.getRawPointData5Phases(int lineIndex, int ptIndex, out int distance, out int reflection, out int phase0, out int phase1, out int phase2, out int phase3, out int phase4, out int uncertainty) => throw NotCalled();
        int IiQScanOpInterf.getEyeSafetyDistance(out double distanceAxial, out double distanceRadial) => throw NotCalled();
        bool IiQScanOpInterf.getRawPointData6Phases(int lineIndex, int ptIndex, out int distance, out int reflection, out int phase0, out int phase1, out int phase2, out int phase3, out int phase4, out int phase5, out int uncertainty) => throw NotCalled();
        string IiQScanOpInterf.portControlWait(int portNo, string command, string expectedResult, int timeout) => throw NotCalled();
        bool IiQScanOpInterf.portControl(int portNo, string command, bool installListener, string expectedResult) => throw NotCalled();
        void IiQScanOpInterf.portCtrlStopListening() => throw NotCalled();
        string IiQScanOpInterf.nextPortCtrlLineAvail() => throw NotCalled();
        void IiQScanOpInterf.remoteInstall(string pathToFile) => throw NotCalled();
        int IiQScanOpInterf.updateScannerVersionInfo() => throw NotCalled();
        string IiQScanOpInterf.getScannerVersionInfo(string what) => throw NotCalled();
        void IiQScanOpInterf.recordRawADCDataIntoFile(string pathToDirectory, int numGrabs, int switchLaserOn) => throw NotCalled();
        string IiQScanOpInterf.sendCANMessageAndWait(short CANID, short responseCANID, string message, int timeout) => throw NotCalled();
        bool IiQScanOpInterf.insertInScannerLog(string logMsg) => throw NotCalled();
    }
}
