/*
 * Parses a session.tim file of start, file and stop lines into scan intervals and answers which
 * trigger times belong to a given scan file. Parse is a lazy state machine over key=value lines:
 * it collects file names between a start and a stop and yields one SessionScanInterval per closed
 * group, plus an open-ended one if the file ends after files with no stop. The constructor forces
 * the whole parse, so format errors surface there. Lookup then matches scan names against each
 * interval's first and last file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Brimeto.Rw.Plugins.CaldeBex.Internal
{
    /// <summary>
    /// Representation of a Brimeto session file.
    /// A session are one or multiple consecutive TZF scans. Each TZF scan is made of
    /// - data (of moving piezo mirrors in binary format *.lid),
    /// - data header (*.par),
    /// - imu data (*.tim)
    /// - camera calibration (*.cal)
    /// Mirror data is automatically compressed into tzf format.
    /// Sequential TZF files make a session, the session header is stored in session.tim.
    ///
    /// A session is started with a start trigger and (usually, but not mandatory) ends
    /// with a stop trigger. Custom triggers can be inserted during a session and are stored
    /// in the session header file.
    ///
    /// Example:
    /// py8_1_lt00255_2022-01-24_08-05-22
    /// |=> ps007_000000.tzf     scan 0
    /// |=> ps007_000001.tzf     scan 1
    /// |=> ... 
    /// |=> ps007_000619.tzf     scan 619   (number of scans was 620)
    /// |=> ps007_000619.tzf     scan 619 
    /// |=> session.tim
    ///
    /// the file header shows:
    /// start=0.000000
    ///      - reserve time (auto. encapsulating thread), not part of any scan, uncompressed sequences
    /// file=...\scan_5_4\prfs007_000000.tzf
    ///      - start of scan, first point straight away (some future scanners may have cool-down periods between scans?)
    ///      - might be detectable as first file entry, but maybe in future a start trigger event is recorded that produces
    ///      - a file statement immediately
    /// file=...\scan_5_4\prfs007_000001.tzf
    ///      - end of scan, points uncompressed, reserve time
    /// stop=106.014139
    ///
    /// Multiple sessions will be simply appended. This structure helps global seamless timestamps.
    ///
    /// One session should only be parsed if required to conserve ram   (the ps007_000000.tzf is 75 MB)
    /// </summary>
    internal class Session
    {
        /// <summary>
        /// Filled once in the constructor; holds only intervals that contain at least one file.
        /// </summary>
        readonly SessionScanInterval[] _scanIntervals;
        /// <param name="directory">The content of this directory will be discovered.</param>
        public Session(string directory)
        {
            // Guards a null directory before it is combined with the session file name.
            if (directory == null)
            {
                throw new InvalidOperationException("cannot locate session file directory");
            }
            var sessionFile = Path.Combine(directory, TzfReader.SessionFilename);
            if (!File.Exists(sessionFile))
            {
                throw new FileNotFoundException(sessionFile);
            }

            // ToArray runs the lazy parser to the end here, so any InvalidDataException or
            // ArgumentException caused by the file is thrown from this constructor.
            _scanIntervals = Parse(sessionFile).ToArray();
        }

        /// <summary>
        /// See <see cref="SessionScanInterval"/>
        /// </summary>
        public IEnumerable<SessionScanInterval> ScanIntervals => _scanIntervals;

        /// <summary>
        /// Returns all trigger times in the session belonging to a given TZF scan.
        /// Hypothetically, there could be multiple TZF scans sharing a single trigger.
        /// And multiple triggers per TZF scan.
        /// But in practice, this should be usually a single trigger time per TZF scan.
        /// Must be the first scan recorded on this stop <-> start trigger range in the session.
        /// Note that TZF files are not independent of each other.
        /// If not the first scan of its session file, then it might be dependent of the previous
        /// files in the session.
        /// </summary>
        public long[] GetTriggerForScan(string tzfFilename)
        {
            // Only the bare file name matters. Intervals are searched in file order and their hits
            // are concatenated, so a scan that is neither first nor last in any interval gets an
            // empty array. In the sample content shown on Parse, ps007_000000 is both first and
            // last of the first interval, so it gets that interval's start and stop.
            var name = Path.GetFileNameWithoutExtension(tzfFilename);
            return ScanIntervals
                .SelectMany(s => s.GetTriggersForScan(name))
                .ToArray();
        }

        /// <summary>
        /// Extract the points in time when scans in this session were triggered
        ///
        /// The brimeto artificial test data set PRESIDIO_FIGUREEIGHT_360/TWOSCANS1S7S21113016SR187S/session.tim 
        /// has the following content:
        ///      start=0.000000
        ///      file=./ps007_000000.tzf
        ///      stop=75.831550
        ///      start=75.831550
        ///      file=./ps007_000001.tzf
        ///      stop=151.665817
        /// which describes that two scans have been performed in this data set as 1st session.
        ///
        /// With this information in mind, the above code might better e.g. return metadata for the
        /// currently opened scan by searching for tzf filename and directory in the session.
        /// 
        /// </summary>
        static IEnumerable<SessionScanInterval> Parse(string sessionFile)
        {
            // state tracks the last accepted key; startMicroSeconds and files carry the open group
            // until a stop closes it.
            ParserState state = ParserState.None;
            var startMicroSeconds = 0L;
            var files = new List<string>();
            using (var r = new StreamReader(sessionFile))
            {
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    // Each line must hold exactly one '='; keys are matched case-sensitively, so
                    // "Start=..." or a value containing '=' throws.
                    var words = line.Split('=');
                    if (words.Length != 2)
                    {
                        throw new InvalidDataException($"invalid key=value pair in line '{line}'");
                    }
                    var key = words[0];
                    var value = words[1];
                    if (string.Equals(key, "start", StringComparison.InvariantCulture))
                    {
                        // Allowed only as the first line or after a stop; a second start without a
                        // stop throws.
                        state = ParseStartTrigger(state, value, out startMicroSeconds);
                    }
                    else if (string.Equals(key, "file", StringComparison.InvariantCulture))
                    {
                        // Allowed only after a start or another file; the raw value is kept,
                        // relative path included.
                        state = ParseFile(state, value, files);
                    }
                    else if (string.Equals(key, "stop", StringComparison.InvariantCulture))
                    {
                        // Closes the group; a start followed directly by a stop, with no file in
                        // between, yields nothing and only resets the state.
                        state = ParseStopTrigger(state, value, out long stopMicroSeconds);
                        //start1
                        //file
                        //stop
                        //start2
                        //file
                        //file
                        //stop
                        //start3
                        //file
                        //stop<---------------------------------------------------------------intended behaviour: adjacent triggers are started & stopped
                        //start4<-------------------------------------------------------------when previous stop==start4
                        //file
                        //file
                        //file
                        //stop
                        //start5
                        //file

                        if (files.Count > 0)
                        {
                            //...complete a scan session
                            yield return new SessionScanInterval(startMicroSeconds, stopMicroSeconds, files);
                            // SessionScanInterval copies the list in its constructor, so clearing
                            // it for the next group leaves the yielded interval intact.
                            files.Clear();
                        }
                    }
                    else
                    {
                        throw new InvalidDataException($"unknown key in line '{line}'");
                    }
                }
            }

            // After a final stop nothing is pending; any other state means the file ended
            // mid-group.
            if (state == ParserState.Stop)
            {
                //seamless stop<->start (if there was a custom trigger in between, then that's clear from the metadata)
            }
            else
            {
                // None at the end means no line was read at all, since the first valid line always
                // moves the state to Start.
                if (state == ParserState.None)
                {
                    throw new InvalidDataException($"empty session file");
                }

                // A trailing start with no file adds nothing; files after the last start become an
                // interval with no stop time.
                if (files.Count > 0)
                {
                    //there's an open start followed by files without succeeding stop.
                    //yield these files but without stop metadata
                    yield return new SessionScanInterval(startMicroSeconds, files);
                }
            }

        }

        /// <summary>
        /// None: nothing read yet; Start: the last key was start; Files: at least one file since
        /// the start; Stop: the last group was closed.
        /// </summary>
        enum ParserState
        {
            None,
            Start,
            Files,
            Stop
        }
        /// <summary>
        /// Seconds become microseconds by multiplying by 1e6 and rounding, so "1.5" gives
        /// 1500000; a value that is not a number throws FormatException from double.Parse.
        /// </summary>
        static ParserState ParseStartTrigger(ParserState state, string str, out long timeMicroSeconds)
        {
            switch (state)
            {
                case ParserState.None:
                case ParserState.Stop:
                    var timeSeconds = double.Parse(str, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
                    timeMicroSeconds = (long)Math.Round(timeSeconds * 1e6);
                    return ParserState.Start;
            }
            throw new InvalidDataException($"Invalid state transition ({state.ToString()} -> Start)");
        }

        /// <summary>
        /// Appends to the caller's list, which Parse clears after each closed group.
        /// </summary>
        static ParserState ParseFile(ParserState state, string str, List<string> files)
        {
            switch (state)
            {
                case ParserState.Start:
                case ParserState.Files:
                    files.Add(str);
                    return ParserState.Files;
            }
            throw new InvalidDataException($"Invalid state transition ({state.ToString()} -> Stop)");
        }

        /// <summary>
        /// Converts the same way as ParseStartTrigger, so "75.5" gives 75500000.
        /// </summary>
        static ParserState ParseStopTrigger(ParserState state, string str, out long timeMicroSeconds)
        {
            switch (state)
            {
                case ParserState.Start:
                case ParserState.Files:
                    var timeSeconds = double.Parse(str, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
                    timeMicroSeconds = (long)Math.Round(timeSeconds * 1e6);
                    return ParserState.Stop;
            }
            throw new InvalidDataException($"Invalid state transition ({state.ToString()} -> Stop)");
        }
    }

    /// <summary>
    /// Represents one TZF/Session scan interval when a trigger was possible.
    /// </summary>
    public struct SessionScanInterval
    {
        /// <summary>
        /// Start timestamps between consecutive scans might be identical or close to eachother.
        /// Whether a trigger is accepted or declined is scanner-dependent, manufacturer-dependent.
        /// The timestamp has us precision.
        /// </summary>
        public readonly long StartTime;
        /// <summary>
        /// Zero or one stop trigger at session end.
        /// Scan might have been forcefully aborted (different reasons) or timed out.
        /// The timestamp has us precision.
        /// </summary>
        public readonly long StopTime;
        /// <summary>
        /// Files in the corresponding TZF session where the triggers were applied.
        /// </summary>
        public readonly string[] ScanFiles;

        /// <summary>
        /// A stop equal to or earlier than the start throws, which inside Parse aborts the whole
        /// session; an empty file list throws as well. The files are copied into a new array.
        /// </summary>
        public SessionScanInterval(long startTime, long stopTime, IEnumerable<string> scanFiles)
        {
            if (startTime >= stopTime)
            {
                throw new ArgumentException($"starttime = {startTime} >= {stopTime} = stoptime");
            }
            StartTime = startTime;
            StopTime = stopTime;
            ScanFiles = scanFiles.ToArray();
            if (ScanFiles.Length == 0)
            {
                throw new ArgumentException($"No scan files found for the triggers [{startTime} : {stopTime}]");
            }
        }

        /// <summary>
        /// long.MaxValue marks a missing stop; IsValidStopTime tests for it, and it passes the
        /// start &lt; stop check for any real start.
        /// </summary>
        public SessionScanInterval(long startTime, IEnumerable<string> scanFiles)
            : this(startTime, long.MaxValue, scanFiles)
        {

        }

        /// <summary>
        /// there's always at least one file
        /// </summary>
        public string FirstScanFile => ScanFiles[0];

        /// <summary>
        /// there's always at least one file
        /// </summary>
        public string LastScanFile => ScanFiles[ScanFiles.Length - 1];

        /// <summary>
        /// False only for intervals built without a stop, which Parse creates when a session file
        /// ends after files.
        /// </summary>
        public bool IsValidStopTime()
        {
            return StopTime < long.MaxValue;
        }
        /// <summary>
        /// Example: a session with 9 scans (starts with 'start' trigger, ends with 'stop' trigger) and have triggers {2,7}
        /// results in the following scan <-> trigger pairs:
        /// (first scan, start trigger)             2 <-> start
        /// (7th scan, last scan)                   7 <-> stop
        /// </summary>
        /// <param name="tzfFilename">path to the file</param>
        public IEnumerable<long> GetTriggersForScan(string tzfFilename)
        {
            // Names are compared without folder or extension and ignoring case, so
            // "./ps007_000000.tzf" in the session matches a full path to PS007_000000.TZF. A
            // single-file interval yields both times, start first; the stop is left out when the
            // interval has none.
            var scanName = Path.GetFileNameWithoutExtension(tzfFilename);
            if (Path.GetFileNameWithoutExtension(FirstScanFile).Equals(scanName, StringComparison.OrdinalIgnoreCase))
            {
                yield return StartTime;
            }
            if (Path.GetFileNameWithoutExtension(LastScanFile).Equals(scanName, StringComparison.OrdinalIgnoreCase) && IsValidStopTime())
            {
                yield return StopTime;
            }
        }
    }
}
