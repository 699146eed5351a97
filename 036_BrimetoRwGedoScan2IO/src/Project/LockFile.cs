/*
 * Claims a project by creating a lock file that must not already exist and keeping it open for
 * writing, while other openers may still read it. On success it writes user, host, process id and
 * process name as UTF-8 "prefix=value" lines. On failure it reads those lines back and decides
 * whether the owner is gone. Dispose, and the finalizer, close the stream and delete the file when
 * this instance held the lock or judged it left from a crash, so the next instance that finds a
 * stale lock removes it. A failed lock is reported through LockException, HasLock and
 * ThrowIfNotLocked rather than thrown from the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using log4net;
using Brimeto.Rw.GedoScan2.IO.Exceptions;

namespace Brimeto.Rw.GedoScan2.IO.Project;

public class LockFile : IDisposable
{
    private const int BufferSize = 1024;

    private const string PrefixUser = "user=";
    private const string PrefixHost = "host=";
    private const string PrefixPId = "pid=";
    private const string PrefixPName = "pname=";

    private readonly FileStream _fileStream;
    private static readonly ILog Logger = LogManager.GetLogger(nameof(LockFile));

    public LockFile(string filename)
    {
        Filename = filename;

        Logger.Info("Try get lock '" + Filename + "' ...");
        try
        {
            // CreateNew fails when the file already exists, so only one opener can create it.
            // FileShare.Read lets others read the owner info while the stream stays open.
            _fileStream = new FileStream(Filename, FileMode.CreateNew, FileAccess.Write, FileShare.Read, BufferSize, FileOptions.None);

            LockException = null;
            IsLeftFromCrash = false;
            HostName = GetHostName();
            UserName = GetUserName();
            Process process = Process.GetCurrentProcess();
            ProcessID = process.Id;
            ProcessName = process.ProcessName;

            WriteInfos(_fileStream, HostName, UserName, ProcessID, ProcessName);

            Logger.Info($"Project is now locked for {UserName} @ {HostName} (PID: {ProcessID})");
        }
        catch (Exception ex)
        {
            // Any exception counts as not locked, whether the file already exists, access is
            // denied or the path is bad.
            LockException = ex;
            var readInfos = TryReadInfos(Filename, out var existingHost, out var existingUser, out var existingPID, out var existingProcessName);

            Logger.Error($"Project is blocked by {existingUser} @ {existingHost} (PID: {existingPID})", ex);

            // A lock counts as left from a crash only if its content could be read and the owner
            // checks pass. An unreadable file is treated as a live lock.
            IsLeftFromCrash = readInfos && CheckIfLockIsLeftFromCrash(existingHost, existingUser, existingPID, existingProcessName);

            // After a failed lock, these properties describe the existing owner, or hold null and
            // -1 when the file could not be read.
            HostName = existingHost;
            UserName = existingUser;
            ProcessID = existingPID;
            ProcessName = existingProcessName;
        }
    }

    public string Filename { get; }

    public bool HasLock
    {
        get
        {
            return LockException == null;
        }
    }

    public Exception? LockException { get; }

    public bool IsLeftFromCrash { get; }

    public string? HostName { get; }

    public string? UserName { get; }

    public int ProcessID { get; }

    public string? ProcessName { get; }

    /// <exception cref="LockAcquisitionException">Lock has not been acquired at time of construction.</exception>
    public void ThrowIfNotLocked()
    {
        if (!HasLock)
        {
            throw LockAcquisitionException.Get(this);
        }
    }

    public override string ToString()
    {
        if (HasLock)
        {
            return $"successfully locked ({UserName} @ {HostName}, PID={ProcessID})";
        }

        if (IsLeftFromCrash)
        {
            return $"lock is invalid ({UserName} @ {HostName}) and will be deleted";
        }

        return $"Project is BLOCKED by user={UserName}, hostname={HostName}, PID={ProcessID}";
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    ~LockFile()
    {
        Dispose(disposing: false);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Logs only on explicit dispose, because during finalization other managed objects may
            // already be finalized.
            if (HasLock || IsLeftFromCrash)
            {
                Logger.Info("Release '" + Filename + "'");
            }
        }

        try
        {
            // The stream must be closed before the delete below, because it was opened without
            // delete sharing. It is null when the constructor failed, hence the null check.
            _fileStream?.Dispose();
        }
        catch
        {
        }

        // In the crash case this deletes a file that another process created, so the next attempt
        // to lock can succeed.
        if (HasLock || IsLeftFromCrash)
        {
            var info = new FileInfo(Filename);
            if (info.Exists)
            {
                info.Delete();
            }
        }
    }

    private static string? GetHostName()
    {
        string? name;
        if (TryGetHostName("localhost", out name))
        {
            return name;
        }
        if (TryGetHostName(new IPAddress(new byte[] { 127, 0, 0, 1 }), out name))
        {
            return name;
        }
        try
        {
            name = Dns.GetHostName();
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name;
            }
        }
        catch (Exception)
        {
        }
        try
        {
            return Environment.MachineName;
        }
        catch (Exception)
        {
        }
        return "UNKNOWN_HOST";
    }

    /// <summary>
    /// Returns true only for a non-empty name. Lookup errors give false and null.
    /// </summary>
    private static bool TryGetHostName(string addr, out string? hostname)
    {
        try
        {
            IPHostEntry entry = Dns.GetHostEntry(addr);
            hostname = entry.HostName;
            if (!string.IsNullOrEmpty(hostname))
            {
                return true;
            }
        }
        catch (Exception)
        {
        }

        hostname = null;
        return false;
    }

    private static bool TryGetHostName(IPAddress addr, out string? hostname)
    {
        try
        {
            IPHostEntry entry = Dns.GetHostEntry(addr);
            hostname = entry.HostName;
            if (!string.IsNullOrEmpty(hostname))
            {
                return true;
            }
        }
        catch (Exception)
        {
        }

        hostname = null;
        return false;
    }

    public static string? GetUserName()
    {
        string? username = null;
        try
        {
            username = Environment.UserName;
            username = Environment.UserDomainName + "\\" + username;
        }
        catch (Exception)
        {
        }

        return username ?? "UNKNOWN_USER";
    }

    private static void WriteInfos(FileStream stream, string? host, string? user, int pid, string? pname)
    {
        WriteInfoLine(stream, PrefixUser + user);
        WriteInfoLine(stream, PrefixHost + host);
        WriteInfoLine(stream, PrefixPId + pid.ToString());
        WriteInfoLine(stream, PrefixPName + pname);
        // Flushes to disk so readers, and a later run after a crash, see the owner info.
        stream.Flush(flushToDisk: true);
    }

    private static void WriteInfoLine(Stream stream, string? line)
    {
        // Lines end with Environment.NewLine. StreamReader.ReadLine on the reading side accepts
        // both CRLF and LF.
        byte[] bytes = Encoding.UTF8.GetBytes(line + Environment.NewLine);
        stream.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Missing lines leave null or -1, and a repeated prefix keeps its last value. An empty file
    /// still returns true with host null, which then counts as another computer's lock, since
    /// GetHostName never returns null.
    /// </summary>
    private static bool TryReadInfos(string filename, out string? host, out string? user, out int pid, out string? pname)
    {
        host = null;
        user = null;
        pid = -1;
        pname = null;
        try
        {
            foreach (var line in ReadAllLinesFromLockedFile(filename))
            {
                if (TryReadInfoLine(line, PrefixUser, out var value1))
                {
                    user = value1;
                }
                else if (TryReadInfoLine(line, PrefixHost, out var value2))
                {
                    host = value2;
                }
                else if (TryReadInfoLine(line, PrefixPId, out var value3))
                {
                    // A pid that does not parse sets pid to 0, not -1, because TryParse writes 0
                    // on failure.
                    int.TryParse(value3, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out pid);
                }
                else if (TryReadInfoLine(line, PrefixPName, out var value4))
                {
                    pname = value4;
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("failed to read existing lock file", ex);
            return false;
        }
    }

    private static bool TryReadInfoLine(string line, string prefix, out string? value)
    {
        // Prefixes are matched ordinally. The value is the rest of the line and may be empty.
        if (line != null && line.StartsWith(prefix, StringComparison.Ordinal))
        {
            value = line.Substring(prefix.Length);
            return true;
        }
        value = null;
        return false;
    }

    /// <summary>
    /// Returns true only when host and user match this session and no running process with the
    /// stored name has the stored id, or when that id is this process's own. For example, host and
    /// user match, pname "X", pid 1234, and no running "X" has id 1234, so the result is true.
    /// </summary>
    private static bool CheckIfLockIsLeftFromCrash(string? host, string? user, int pid, string? pname)
    {
        if (GetHostName() != host)
        {
            Logger.Warn("Project open on another computer: " + host);
            return false;
        }

        if (GetUserName() != user)
        {
            Logger.Warn("Project open on this machine, but a different user: " + user);
            return false;
        }

        Process[] processes = Process.GetProcessesByName(pname);
        try
        {
            foreach (var existing in processes)
            {
                if (existing.Id == pid)
                {
                    if (Environment.ProcessId == pid)
                    {
                        Logger.Warn("disconnected lock file left from this process?");
                        return true;
                    }

                    Logger.Warn($"Process {pid} is still running on this machine (same user)");
                    return false;
                }
            }
        }
        finally
        {
            foreach (var p in processes)
            {
                p.Dispose();
            }
        }
        // existing process not found - lock file is invalid
        return true;
    }

    private static IEnumerable<string> ReadAllLinesFromLockedFile(string filename)
    {
        // ReadWrite sharing is needed because the owner keeps the file open for writing. The
        // iterator opens the file lazily, so open errors surface inside the caller's foreach and
        // are caught by TryReadInfos.
        using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var sr = new StreamReader(fs, System.Text.Encoding.UTF8))
        {
            string? s;
            while ((s = sr.ReadLine()) != null)
            {
                yield return s;
            }
        }
    }
}
