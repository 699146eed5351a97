/*
 * Drives a networked laser scanner through a COM-based SDK context, sending every SDK call to a
 * single dispatcher thread and blocking until it returns. Connect sets a local connected flag;
 * after that, Status asks the scanner for its state, keeps the answer for 100 ms, and uses an
 * externally supplied ready signal to separate Ready from Idle. A recording session is a fixed
 * sequence: set quality and base name while Idle, BeginRecordingSession (Idle to Ready),
 * ResumeRecording and PauseRecording (Ready to Recording and back, driven by external trigger
 * functions), then EndRecordingSession (Ready to Idle). Each transition runs under one lock and
 * polls Status until the expected state appears or 60 seconds pass. Scan qualities come from the
 * ScannerVelnonor section of an ini file next to the entry assembly, and are checked against a fixed
 * list of supported combinations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.IO.IniFiles;
using Brimeto.Rw.Plugins.VelnonorScannerPlugin.Impl;
using Brimeto.Rw.Plugins.ScannerPlugins;

namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin
{
    /// <summary>
    /// Subclasses must supply DefaultConnectionInformation and ScannerCenter; all scanner control,
    /// quality handling and the recording state machine live here.
    /// </summary>
    public abstract class VelnonorScanControl : VelnonorPluginManagement, IScanControl, IScannerPluginManagement, IDisposable, IScannerConnectionViaIP, IScanExternalTrigger, IScanExternalReadySignal
    {
        /// <summary>
        /// Created on first use, not in the constructor, so that no SDK object exists until a
        /// method needs the scanner.
        /// </summary>
        private readonly Lazy<VelnonorControlContext> _lazyVelnonorCtrlContext;

        /// <summary>
        /// Serialises connecting and every recording state transition, so one caller's
        /// check-then-act on Status cannot interleave with another caller's transition.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Upper bound in milliseconds (60 s) for each polling loop that waits for the scanner to
        /// reach a target state.
        /// </summary>
        private const int VELNONOR_GENERAL_TIMEOUT = 60000;

        /// <summary>
        /// Empty means no base name has been set yet, and BeginRecordingSession refuses to start in
        /// that case.
        /// </summary>
        private string _scanName = string.Empty;

        /// <summary>
        /// Started once in the constructor and never reset; it serves as the monotonic millisecond
        /// clock for the status cache.
        /// </summary>
        private readonly Stopwatch _stopwatch;

        /// <summary>
        /// Both trigger functions return a timestamp, and a negative value is treated as a failed
        /// trigger.
        /// </summary>
        private Func<long> _startTriggerFunc;
        private Func<long> _stopTriggerFunc;
        /// <summary>
        /// Consulted by Status whenever the scanner reports Ready; a session cannot reach Ready
        /// without it.
        /// </summary>
        private Func<bool> _checkReadySignalFunc;

        /// <summary>
        /// Set only after ctx.Connect has returned without throwing. It is cleared by Disconnect,
        /// and IsConnected overwrites it when the scanner reports that it is not connected.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Stays null until SetQuality succeeds. BeginRecordingSession copies its three settings
        /// into the context.
        /// </summary>
        private VelnonorScanQuality _scanQuality;

        protected VelnonorScanControl()
        {
            _stopwatch = Stopwatch.StartNew();
            // The context is constructed inside the dispatcher callback, so the COM object is
            // created on the dispatcher thread. The true argument makes the Lazy thread-safe, so
            // racing callers still get one shared context.
            _lazyVelnonorCtrlContext = new Lazy<VelnonorControlContext>(() => {
                Logger.Debug("VelnonorScanControl: Create VelnonorControlContext via dispatcher...");
                var dispatcher = LazyDispatcher.Value;
                Logger.Debug("VelnonorScanControl: Dispatch CTOR...");
                var context = dispatcher.DispatchAndWait(() => {
                    return new VelnonorControlContext();
                });
                Logger.Debug("VelnonorScanControl: context created");
                return context;
            }, true);
        }

        /// <summary>
        /// Every SDK call goes through here or the generic overload below. Reading the Lazy first
        /// creates the context if needed, and the call then blocks until the dispatcher thread has
        /// run the callback with it.
        /// </summary>
        private void DispatchAndWait(Action<VelnonorControlContext> staCall)
        {
            var ctx = _lazyVelnonorCtrlContext.Value;
            LazyDispatcher.Value.DispatchAndWait(() => {
                staCall(ctx);
            });
        }

        /// <summary>
        /// Same as the void overload, but it hands the callback's result back to the blocked
        /// caller.
        /// </summary>
        private T DispatchAndWait<T>(Func<VelnonorControlContext, T> staCall)
        {
            var ctx = _lazyVelnonorCtrlContext.Value;
            return LazyDispatcher.Value.DispatchAndWait(() => {
                return staCall(ctx);
            });
        }
        #region IScanner

        public abstract string DefaultConnectionInformation { get; }

        #endregion

        #region IScannerConnectionViaIP

        public void Connect(IPAddress address)
        {
            // A null address is rejected before any SDK work or locking takes place.
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            // Only IPv4 addresses are accepted; IPv6 addresses raise NotSupportedException.
            if (address.AddressFamily != AddressFamily.InterNetwork)
                throw new NotSupportedException();
            // This check goes through IsConnected, so when the flag is set it asks the scanner
            // whether the link is still alive instead of trusting the flag.
            if (IsConnected)
                throw new InvalidOperationException("Still connected to scanner, call Disconnect() first.");

            lock (_lockObject)
            {
                var addressStr = address.ToString();
                Logger.Info("VelnonorScanControl.Connect({0})", addressStr);
                var sw = new Stopwatch();
                sw.Start();
                // If ctx.Connect throws, the exception propagates and _isConnected stays false.
                DispatchAndWait(ctx => ctx.Connect(addressStr));
                _isConnected = true;
                Logger.Info("VelnonorScanControl connected after {0:F3}s", sw.Elapsed.TotalSeconds);
            }
        }

        /// <summary>
        /// Accepts either a literal IP address or a host name. Host names are resolved through DNS,
        /// and the first IPv4 address that is not loopback is used, which then passes through the
        /// IPAddress overload's checks.
        /// </summary>
        public void Connect(string hostname)
        {
            Logger.Debug("Resolving {0}", hostname);
            IPAddress addr;
            if (!IPAddress.TryParse(hostname, out addr))
            {
                // Dns.GetHostEntry throws when resolution fails, so only a host with no usable
                // IPv4 address reaches the null check below as null.
                addr = Dns.GetHostEntry(hostname).AddressList.Where(e => e.AddressFamily == AddressFamily.InterNetwork)
                    .FirstOrDefault(e => !IPAddress.IsLoopback(e));
            }
            // Reached, for example, when a name resolves only to IPv6 or loopback addresses.
            if (addr == null)
                throw new ArgumentException("Unable to parse IP address!");
            Connect(addr);
        }

        /// <summary>
        /// Only the local flag is cleared; no SDK call is made. Afterwards IsConnected returns
        /// false and Status returns Offline without contacting the scanner.
        /// </summary>
        public void Disconnect()
        {
            if (_isConnected) //fast path check
            {
                lock (_lockObject)
                {
                    if (_isConnected)
                    {
                        _isConnected = false;
                    }
                }
            }
        }

        public bool IsConnected
        {
            get {
                // Once disconnected locally, the scanner is never queried again until Connect
                // succeeds.
                if (!_isConnected)
                {
                    return false;
                }
                try {
                    // The SDK's answer replaces the local flag, so a scanner that reports itself
                    // disconnected turns every later check into the fast false path.
                    _isConnected = DispatchAndWait(ctx => ctx.IsConnected);
                    return _isConnected;
                }
                catch (Exception ex) {
                    Logger.Error("Failed to check ctx.IsConnected: " + ex);
                    return false;
                }
            }
        }

        #endregion

        #region IScanControl

        /// <summary>
        /// This getter takes no lock of its own. It is called both from outside and from inside the
        /// locked transition methods below.
        /// </summary>
        public ScannerState Status {
            get {
                if (!_isConnected) {
                    return ScannerState.Offline;
                }

                // read status for a short time from cache to avoid flooding the scanner with requests
                var status = GetCachedScannerStatus();
                // Offline doubles as the cache-miss marker, so a cached Offline is never returned
                // and always leads to a fresh query.
                if (status != ScannerState.Offline) {
                    return status;
                }

                // A fresh query goes to the scanner only when the cache is stale.
                status = DispatchAndWait(ctx => ctx.GetStatus());

                // if the scanner status is stopped an external ready signal function must be present for amiguity resolving.
                // if the signal is true, then the scanner should have SCANNER_READY state but has reported a due to LS software
                // defect a WRONG state of SCANNER_STOPPED.
                if (status == ScannerState.Ready) {
                    // The delegate is copied into a local so that a concurrent
                    // SetExternalReadySignal cannot swap it out between the null check and the
                    // call.
                    var readyFunc = _checkReadySignalFunc;
                    if (readyFunc == null)
                        throw new InvalidOperationException("IScanExternalReadySignal: CheckReadySignalFunc not set");
                    // Ready is kept only when the external signal is true; otherwise the state is
                    // downgraded to Idle. If the signal function throws, the exception leaves
                    // Status without updating the cache.
                    status = readyFunc() ? ScannerState.Ready : ScannerState.Idle;
                }

                // The cache stores the final value after the ready-signal adjustment, including
                // the Idle downgrade.
                UpdateCachedScannerStatus(status);
                return status;
            }
        }

        /// <summary>
        /// A status stays valid for 100 ms after it was read.
        /// </summary>
        private const int ScannerStatusCacheTimeMs = 100;    // time the last scanner status is be valid
        private ScannerState _lastScannerStatus;
        /// <summary>
        /// Set to -9999 so the very first lookup is stale. At an elapsed time of 0 ms, 0 - (-9999)
        /// = 9999, which is at least 100.
        /// </summary>
        private long _lastScannerStatusCheck = -9999;   // in ms

        private ScannerState GetCachedScannerStatus() {
            // Worked example: if the last check happened at 1000 ms, a call at 1050 ms gives 50 <
            // 100 and returns the cached value. A call at 1100 ms gives 100 >= 100 and returns
            // Offline, which forces a new query.
            if (_stopwatch.ElapsedMilliseconds - _lastScannerStatusCheck >= ScannerStatusCacheTimeMs) {
                return ScannerState.Offline;
            }
            return _lastScannerStatus;
        }

        private void UpdateCachedScannerStatus(ScannerState status) {
            _lastScannerStatus = status;
            _lastScannerStatusCheck = _stopwatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Called at the start of each state transition so the first Status check after a command
        /// always reflects the scanner's current state, not a value read before the command.
        /// </summary>
        private void ClearCachedScannerStatus() {
            _lastScannerStatus = ScannerState.Offline;
            _lastScannerStatusCheck = -9999;
        }

        /// <summary>
        /// Returned whenever the ini file, its ScannerVelnonor section or its Qualities entry is
        /// missing, or the entry cannot be parsed. Each preset is also in PossibleQualities, so
        /// SetQuality accepts it.
        /// </summary>
        private static readonly VelnonorScanQuality[] DefaultQualities = {
            new VelnonorScanQuality(VelnonorScanResolution.SR_16, VelnonorScanRate.SR_1, VelnonorNoiseCompression.NoCompression, "VelnonorScannerPlugin/Qualities/Preview"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_8, VelnonorScanRate.SR_2, VelnonorNoiseCompression.NoCompression, "VelnonorScannerPlugin/Qualities/Low"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_4, VelnonorScanRate.SR_4, VelnonorNoiseCompression.NoCompression, "VelnonorScannerPlugin/Qualities/Medium"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_1, VelnonorScanRate.SR_4, VelnonorNoiseCompression.NoCompression, "VelnonorScannerPlugin/Qualities/High"),
        };
        /// <summary>
        /// The set of resolution, rate and compression combinations that both the ini parser and
        /// SetQuality accept; combinations outside it are dropped or rejected. It is also returned
        /// as a whole when the ini entry is "all".
        /// </summary>
        private static readonly VelnonorScanQuality[] PossibleQualities = {
            new VelnonorScanQuality(VelnonorScanResolution.SR_1, VelnonorScanRate.SR_8, VelnonorNoiseCompression.NoCompression, "Res:  1 / SR: 8 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_1, VelnonorScanRate.SR_4, VelnonorNoiseCompression.NoCompression, "Res:  1 / SR: 4 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_1, VelnonorScanRate.SR_2, VelnonorNoiseCompression.NoCompression, "Res:  1 / SR: 2 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_1, VelnonorScanRate.SR_1, VelnonorNoiseCompression.NoCompression, "Res:  1 / SR: 1 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_2, VelnonorScanRate.SR_8, VelnonorNoiseCompression.NoCompression, "Res:  2 / SR: 8 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_2, VelnonorScanRate.SR_4, VelnonorNoiseCompression.NoCompression, "Res:  2 / SR: 4 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_2, VelnonorScanRate.SR_2, VelnonorNoiseCompression.NoCompression, "Res:  2 / SR: 2 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_2, VelnonorScanRate.SR_1, VelnonorNoiseCompression.NoCompression, "Res:  2 / SR: 1 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_4, VelnonorScanRate.SR_8, VelnonorNoiseCompression.NoCompression, "Res:  4 / SR: 8 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_4, VelnonorScanRate.SR_4, VelnonorNoiseCompression.NoCompression, "Res:  4 / SR: 4 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_4, VelnonorScanRate.SR_2, VelnonorNoiseCompression.NoCompression, "Res:  4 / SR: 2 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_4, VelnonorScanRate.SR_1, VelnonorNoiseCompression.NoCompression, "Res:  4 / SR: 1 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_2, VelnonorScanRate.SR_1, VelnonorNoiseCompression.CompressBy4, "Res:  2 / SR: 1 / NC: 2:1"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_1, VelnonorScanRate.SR_1, VelnonorNoiseCompression.CompressBy16, "Res:  1 / SR: 1 / NC: 4:1"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_5, VelnonorScanRate.SR_4, VelnonorNoiseCompression.NoCompression, "Res:  5 / SR: 4 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_5, VelnonorScanRate.SR_2, VelnonorNoiseCompression.NoCompression, "Res:  5 / SR: 2 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_5, VelnonorScanRate.SR_1, VelnonorNoiseCompression.NoCompression, "Res:  5 / SR: 1 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_8, VelnonorScanRate.SR_4, VelnonorNoiseCompression.NoCompression, "Res:  8 / SR: 4 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_8, VelnonorScanRate.SR_2, VelnonorNoiseCompression.NoCompression, "Res:  8 / SR: 2 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_8, VelnonorScanRate.SR_1, VelnonorNoiseCompression.NoCompression, "Res:  8 / SR: 1 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_4, VelnonorScanRate.SR_1, VelnonorNoiseCompression.CompressBy4, "Res:  4 / SR: 1 / NC: 2:1"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_2, VelnonorScanRate.SR_1, VelnonorNoiseCompression.CompressBy16, "Res:  2 / SR: 1 / NC: 4:1"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_10, VelnonorScanRate.SR_2, VelnonorNoiseCompression.NoCompression, "Res: 10 / SR: 2 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_10, VelnonorScanRate.SR_1, VelnonorNoiseCompression.NoCompression, "Res: 10 / SR: 1 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_5, VelnonorScanRate.SR_1, VelnonorNoiseCompression.CompressBy4, "Res:  5 / SR: 1 / NC: 2:1"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_5, VelnonorScanRate.SR_2, VelnonorNoiseCompression.CompressBy16, "Res:  5 / SR: 2 / NC: 4:1"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_16, VelnonorScanRate.SR_2, VelnonorNoiseCompression.NoCompression, "Res: 16 / SR: 2 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_16, VelnonorScanRate.SR_1, VelnonorNoiseCompression.NoCompression, "Res: 16 / SR: 1 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_8, VelnonorScanRate.SR_1, VelnonorNoiseCompression.CompressBy4, "Res:  8 / SR: 1 / NC: 2:1"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_4, VelnonorScanRate.SR_1, VelnonorNoiseCompression.CompressBy16, "Res:  4 / SR: 1 / NC: 4:1"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_20, VelnonorScanRate.SR_1, VelnonorNoiseCompression.NoCompression, "Res: 20 / SR: 1 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_10, VelnonorScanRate.SR_1, VelnonorNoiseCompression.CompressBy4, "Res: 10 / SR: 1 / NC: 2:1"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_5, VelnonorScanRate.SR_1, VelnonorNoiseCompression.CompressBy16, "Res:  5 / SR: 1 / NC: 4:1"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_32, VelnonorScanRate.SR_1, VelnonorNoiseCompression.NoCompression, "Res: 32 / SR: 1 / NC: No"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_16, VelnonorScanRate.SR_1, VelnonorNoiseCompression.CompressBy4, "Res: 16 / SR: 1 / NC: 2:1"),
            new VelnonorScanQuality(VelnonorScanResolution.SR_8, VelnonorScanRate.SR_1, VelnonorNoiseCompression.CompressBy16, "Res:  8 / SR: 1 / NC: 4:1"),
        };

        /// <summary>
        /// The ini entry holds entries separated by ';'. Each entry is a description, optionally in
        /// double quotes with backslash escapes, then ',' and three comma-separated integers that
        /// are cast to resolution, rate and compression. For example, in Fast,1,2,3;"A, B",4,5,6
        /// the second description keeps its comma because it is quoted. Any exception anywhere
        /// falls back to DefaultQualities.
        /// </summary>
        public IEnumerable<IScanQuality> AvailableQualities {
            get {
                try {
                    // The ini path is the entry assembly's path (.exe or, on .NET, .dll) with its
                    // extension replaced by .ini. With no entry assembly the path is null,
                    // Regex.Replace throws, and the catch below returns the defaults.
                    var iniPath = Regex.Replace(Assembly.GetEntryAssembly()?.Location, "\\.(exe|dll)$", ".ini");
                    using (var stream = new IniStreamReader(iniPath)) {
                        var scannerVelnonorSection =
                            stream.ReadSections().FirstOrDefault(s => s.Name == "ScannerVelnonor");
                        if (scannerVelnonorSection == null)
                            return DefaultQualities;
                        var qualitiesEntry =
                            scannerVelnonorSection.FirstOrDefault(e => e.Key == "Qualities");
                        if (qualitiesEntry == null)
                            return DefaultQualities;
                        var allowedQualitiesStr = qualitiesEntry.Value.Trim();
                        // The comparison ignores case and surrounding whitespace, so " ALL " also
                        // selects every supported combination.
                        if (allowedQualitiesStr.ToLowerInvariant() == "all")
                            return PossibleQualities;
                        var result = new List<IScanQuality>();
                        // parse line
                        for (int i = 0; i < allowedQualitiesStr.Length;) {
                            var desc = new StringBuilder();
                            var part = new StringBuilder();
                            // A quote is recognised only as the very first character of an entry.
                            // After a ';' followed by a space, the quote is copied into the
                            // description as an ordinary character.
                            bool inStr = allowedQualitiesStr[i] == '"';
                            if (inStr) ++i;
                            while (i < allowedQualitiesStr.Length) {
                                if (inStr) {
                                    // Inside quotes, \" becomes a single quote character, while
                                    // any other backslash pair is kept as both characters. A
                                    // backslash at the end of the line throws, and the catch then
                                    // returns the defaults.
                                    if (allowedQualitiesStr[i] == '\\') {   // escape char
                                        if (i + 1 >= allowedQualitiesStr.Length)
                                            throw new InvalidOperationException(); // invalid string
                                        if (allowedQualitiesStr[i + 1] == '"')
                                            desc.Append('"');
                                        else {
                                            desc.Append(allowedQualitiesStr[i]);
                                            desc.Append(allowedQualitiesStr[i + 1]);
                                        }
                                        i += 2;
                                    } else if (allowedQualitiesStr[i] == '"') { // end of string
                                        ++i;
                                        inStr = false;
                                    } else
                                        desc.Append(allowedQualitiesStr[i++]);
                                } else {
                                    // Outside quotes the first ',' ends the description, so an
                                    // unquoted description cannot contain a comma.
                                    if (allowedQualitiesStr[i] == ',') { // entry delimiter
                                        ++i;
                                        break; // read entries
                                    } else
                                        desc.Append(allowedQualitiesStr[i++]);
                                }
                            }
                            // Everything up to the next ';' or the end of the line is the numeric
                            // part of the entry.
                            while (i < allowedQualitiesStr.Length) { // read constants
                                if (allowedQualitiesStr[i] == ';') { // end of line
                                    ++i;
                                    break;
                                }
                                part.Append(allowedQualitiesStr[i++]);
                            }
                            // Only the first three values are used, and extra values are ignored.
                            // Fewer than three values throw IndexOutOfRangeException, and
                            // non-numeric text throws FormatException; both fall back to the
                            // defaults. int.Parse tolerates spaces around each number.
                            var values = part.ToString().Split(',');
                            var resolution = (VelnonorScanResolution)int.Parse(values[0]);
                            var scanrate = (VelnonorScanRate)int.Parse(values[1]);
                            var noisecompression = (VelnonorNoiseCompression)int.Parse(values[2]);
                            // Combinations not in PossibleQualities are skipped silently rather
                            // than rejected.
                            if (PossibleQualities.Where(q => q.Resolution == resolution)
                                .Where(q => q.ScanRate == scanrate)
                                .Where(q => q.NoiseCompression == noisecompression)
                                .Any())
                                result.Add(new VelnonorScanQuality(resolution, scanrate, noisecompression, desc.ToString()));
                        }
                        // If every entry was filtered out, this exception is caught below and the
                        // defaults are returned, so callers never receive an empty list.
                        if (!result.Any())
                            throw new ArgumentException();
                        return result.AsEnumerable();
                    }
                }
                catch {
                    return DefaultQualities;
                }
            }
        }

        /// <summary>
        /// The battery level is never read from the scanner; NaN is always returned.
        /// </summary>
        public double BatteryLevel => Double.NaN;

        public FileSize RemainingSpace {
            get {
                try {
                    // Any failure, including calling this while disconnected, yields a FileSize of
                    // -1 instead of an exception.
                    return new FileSize(DispatchAndWait(ctx => ctx.GetRemainingSpace()));
                }
                catch {
                    return new FileSize(-1);
                }
            }
        }

        public Version FirmwareVersion => new Version(0, 0, 0, 0);

        public void SetQuality(IScanQuality quality)
        {
            // The cast happens before the null check. A null argument gets ArgumentNullException,
            // while a non-null argument of another IScanQuality type becomes null here and gets
            // ArgumentException below.
            VelnonorScanQuality velnonorQuality = quality as VelnonorScanQuality;
            if (quality == null)
                throw new ArgumentNullException(nameof(quality));
            if (!_isConnected)
                throw new InvalidOperationException("Not connected to scanner.");
            // Only the three settings are compared, so a quality built elsewhere with a different
            // description is accepted if its combination is supported.
            if (velnonorQuality == null ||
                !PossibleQualities.Where(q => q.Resolution == velnonorQuality.Resolution)
                .Where(q => q.ScanRate == velnonorQuality.ScanRate)
                .Where(q => q.NoiseCompression == velnonorQuality.NoiseCompression)
                .Any())
                throw new ArgumentException(string.Format("quality '{0}' not supported.", quality));

            lock (_lockObject)
            {
                // Quality can change only while the scanner is Idle. Because Status maps Ready
                // with a false external signal to Idle, this depends on the ready signal as well
                // as on the scanner.
                if (Status != ScannerState.Idle)
                    throw new InvalidOperationException();
                _scanQuality = velnonorQuality;
            }
        }

        public void SetScanBaseName(string name)
        {
            // A name is accepted only if sanitising changes nothing. Leading or trailing
            // whitespace, or anything Sanitize would alter, causes rejection instead of silent
            // correction.
            if (name != SanitizeScanBaseName(name))
                throw new ArgumentException("Invalid characters in 'name' found.");
            if (!_isConnected)
                throw new InvalidOperationException("Not connected to scanner.");

            lock (_lockObject)
            {
                if (Status != ScannerState.Idle)
                    throw new InvalidOperationException();
                _scanName = name;
            }
        }

        public string SanitizeScanBaseName(string name)
        {
            // The name is first passed through the Sanitize extension and trimmed. A result that
            // is empty, for example from a name of only spaces, throws instead of returning an
            // empty name.
            name = name.Sanitize().Trim();
            if (String.IsNullOrEmpty(name)) {
                throw new ArgumentException("'name' is invalid.");
            }
            return name;
        }

        public bool ScanSessionExists(string sessionName)
        {
            // There is no connection check here; the result and any failure come straight from the
            // SDK context.
            return DispatchAndWait(ctx => ctx.RemoteDirectoryExists(sessionName));
        }

        /// <summary>
        /// The scanner keeps no figure for the storage one scan second takes, so no duration can
        /// be estimated.
        /// </summary>
        public TimeSpan EstimateMaximumScanDuration(IScanQuality quality)
        {
            throw new NotSupportedException("VELNONOR scanners give no estimate of the maximum scan duration.");
        }

        /// <summary>
        /// The session's folder in the scanner's scan storage with every file in it, the first
        /// being the primary file, or null when there is no such session.
        /// </summary>
        public IRawScan GetScanSessionInformation(string sessionName)
        {
            var folder = DispatchAndWait(ctx => ctx.GetRemoteDirectory(sessionName));
            if (!System.IO.Directory.Exists(folder))
                return null;
            var files = System.IO.Directory.GetFiles(folder, "*", System.IO.SearchOption.AllDirectories);
            return new Models.RawScan(folder, files[0], 0, files);
        }

        /// <summary>
        /// Preconditions are a base name set, a local connection, the scanner Idle, and a quality
        /// chosen through SetQuality. On return the scanner has reported Ready and the external
        /// ready signal is true.
        /// </summary>
        public void BeginRecordingSession()
        {
            if (String.IsNullOrEmpty(_scanName))
                throw new ArgumentException("Invalid scan base name!");
            if (!_isConnected)
                throw new InvalidOperationException("Not connected to scanner.");

            lock (_lockObject) {
                // The cache is cleared so the Idle check below cannot use a value read before this
                // call.
                ClearCachedScannerStatus();
                if (Status != ScannerState.Idle)
                    throw new InvalidOperationException();

                // Settings and start run in one dispatcher call, so the scanner gets the
                // resolution, rate, compression and base name before StartScan.
                DispatchAndWait(ctx =>
                {
                    Logger.Info("Prepare for Scanning...");
                    ctx.ScanResolution = _scanQuality.Resolution;
                    ctx.ScanRate = _scanQuality.ScanRate;
                    ctx.NoiseCompression = _scanQuality.NoiseCompression;
                    ctx.SetScanBaseName(_scanName);
                    Logger.Info("Starting Scanner...");
                    ctx.StartScan();
                });

                // Experimental: is only guaranteed to succeed after Ready Signal,
                // until then poll for ScannerState.Ready
                var sw = new Stopwatch();
                sw.Start();
                // Status is polled once a second. Each read after more than 100 ms is a fresh
                // query that also calls the ready-signal function. Giving up after 60 s throws
                // TimeoutException while the scan may still be starting.
                while (Status != ScannerState.Ready) {
                    Thread.Sleep(1000);
                    if (sw.ElapsedMilliseconds > VELNONOR_GENERAL_TIMEOUT)
                        throw new TimeoutException("Status != Ready after StartScan()");
                }
                Logger.Info("Scanner ready for recording!");
            }
        }

        /// <summary>
        /// Moves Ready to Recording by firing the external start trigger. It returns the trigger's
        /// timestamp, which is known to be non-negative at that point, so the cast to ulong keeps
        /// its value.
        /// </summary>
        public ulong ResumeRecording() {
            if (!_isConnected)
                throw new InvalidOperationException("Not connected to scanner.");

            lock (_lockObject)
            {
                if (Status != ScannerState.Ready)
                    throw new InvalidOperationException();

                // The delegate is copied into a local so a concurrent SetExternalTriggerFunctions
                // cannot null it between the check and the call.
                var func = _startTriggerFunc;
                if (func == null) {
                    throw new InvalidOperationException("ResumeRecording: trigger func is null");
                }
                Logger.Info("ResumeRecording: send GPIO trigger...");
                var ts = func();
                // A negative timestamp means the trigger failed. The scanner is left untouched by
                // any further call.
                if (ts < 0)
                    throw new InvalidTriggerException();

                // wait some time to let scanner accept trigger signal,
                // otherwise scanner could false positive switch to error state
                Thread.Sleep(5000);

                // The 60 s timeout starts only after the fixed 5 s wait, so this method can block
                // for about 65 s while holding the lock.
                var sw = new Stopwatch();
                sw.Start();
                ClearCachedScannerStatus();
                var status = Status;
                while (status != ScannerState.Recording) {
                    // Intermediate states such as Ready are waited out. Idle or Offline means the
                    // trigger ended the session, so the method fails at once instead of waiting
                    // for the timeout.
                    if (status == ScannerState.Idle
                        || status == ScannerState.Offline)
                        throw new InvalidOperationException("ResumeRecording: ScannerStatus = " + status);
                    Thread.Sleep(1000);
                    if (sw.ElapsedMilliseconds > VELNONOR_GENERAL_TIMEOUT)
                        throw new TimeoutException("Status != Recording after ResumeRecording()");
                    status = Status;
                }

                Logger.Info("ResumeRecording: scanner recording @ {0}", ts);
                return (ulong)ts;
            }
        }
        /// <summary>
        /// Moves Recording back to Ready by firing the external stop trigger, and returns its
        /// non-negative timestamp. Ready again depends on the external ready signal being true.
        /// </summary>
        public ulong PauseRecording() {
            if (!_isConnected)
                throw new InvalidOperationException("Not connected to scanner.");

            lock (_lockObject)
            {
                if (Status != ScannerState.Recording)
                    throw new InvalidOperationException("PauseRecording invalid status " + Status);

                var func = _stopTriggerFunc;
                if (func == null) {
                    throw new InvalidOperationException("PauseRecording: trigger func is null");
                }
                Logger.Info("PauseRecording: send GPIO trigger...");
                // No settle delay follows this trigger, unlike ResumeRecording; polling starts
                // right away at 250 ms intervals.
                var ts = func();
                if (ts < 0)
                    throw new InvalidTriggerException();

                var sw = Stopwatch.StartNew();
                ClearCachedScannerStatus();
                // Any state other than Ready, including Idle or Offline, keeps the loop waiting
                // until the 60 s timeout.
                while (Status != ScannerState.Ready) {
                    Thread.Sleep(250);
                    if (sw.ElapsedMilliseconds > VELNONOR_GENERAL_TIMEOUT)
                        throw new TimeoutException("Status != Ready after PauseRecording()");
                }

                Logger.Info("PauseRecording: scanner paused @ {0}", ts);
                return (ulong)ts;
            }
        }

        /// <summary>
        /// Valid only from Ready, meaning paused or freshly begun. It stops the scan and waits
        /// until Status reports Idle.
        /// </summary>
        public void EndRecordingSession()
        {
            if (!_isConnected)
                throw new InvalidOperationException("Not connected to scanner.");

            lock (_lockObject) {
                if (Status != ScannerState.Ready)
                    throw new InvalidOperationException("EndRecordingSession invalid scanner status " + Status);

                Logger.Info("Stopping Scanner...");
                // StopScan is sent before the cache is cleared. The Status read in the guard above
                // may therefore be up to 100 ms old, but the wait loop always sees fresh values.
                DispatchAndWait(ctx => ctx.StopScan());
                var sw = Stopwatch.StartNew();
                ClearCachedScannerStatus();
                // Idle is also what Status returns when the scanner reports Ready but the ready
                // signal is false, so a false signal can end this wait.
                while (Status != ScannerState.Idle) {
                    Thread.Sleep(250);
                    if (sw.ElapsedMilliseconds > VELNONOR_GENERAL_TIMEOUT)
                        throw new TimeoutException("Status != Idle after EndRecordingSession()");
                }
                Logger.Info("Scanner idle.");
            }
        }

        #endregion

        /// <summary>
        /// Stored without locking. Status reads it on every fresh query that sees Ready, so it must
        /// be set before BeginRecordingSession.
        /// </summary>
        public void SetExternalReadySignal(Func<bool> readySignal) {
            _checkReadySignalFunc = readySignal;
        }

        /// <summary>
        /// Both trigger functions are stored together without locking. Either may be null, which
        /// makes the matching Resume or Pause call throw InvalidOperationException.
        /// </summary>
        public void SetExternalTriggerFunctions(Func<long> startTriggerFunc, Func<long> stopTriggerFunc) {
            _startTriggerFunc = startTriggerFunc;
            _stopTriggerFunc = stopTriggerFunc;
        }

        /// <summary>
        /// Each subclass supplies the scanner's centre point.
        /// </summary>
        public abstract Core.VectorMath.Point3D ScannerCenter { get; }
    }
}
