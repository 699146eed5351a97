using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Brimeto.Sde;
using Microsoft.Extensions.Logging.Abstractions;

namespace Brimeto.eCognition.Engine.Tests;

/// <summary>
/// The engine (here its stand-in) refuses to start without a licence, so the wrapper's
/// constructor throws (see the refusal tests). The tests begin behind that refusal: the wrapper is
/// made without running its constructor, with the two fields a licensed start-up leaves set (the
/// engine folder and the list of pinned buffers), with the SDE engine started as the program
/// starts it.
/// </summary>
internal static class EngineBehindLicence
{
    public static readonly string EngineDir = Path.Combine(AppContext.BaseDirectory, "eCogEngine");

    private static readonly Lazy<bool> SdeStarted = new(() =>
    {
        SdeContext.Initialize(NullLoggerFactory.Instance);
        return true;
    });

    public static ECognitionApiWrapper Wrapper()
    {
        _ = SdeStarted.Value;
        var wrapper = (ECognitionApiWrapper)RuntimeHelpers.GetUninitializedObject(typeof(ECognitionApiWrapper));
        Set(wrapper, "m_eCognitionLocation", EngineDir);
        Set(wrapper, "m_memoryImageHandles", new List<System.Runtime.InteropServices.GCHandle>());
        return wrapper;
    }

    private static void Set(object target, string field, object value) =>
        typeof(ECognitionApiWrapper).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(target, value);

    /// <summary>A cloud of the given points in a new database in the folder.</summary>
    public static (Database Db, Cloud Cloud) Cloud(string dir, IEnumerable<(double X, double Y, double Z)> points)
    {
        Database db = Database.Create(Path.Combine(dir, "points.sde"));
        using var stream = new ScanStream2(db);
        foreach (var p in points)
        {
            stream.AddPoint(p.X, p.Y, p.Z, 0.5f);
        }
        return (db, new Cloud(stream.Close()!));
    }
}
