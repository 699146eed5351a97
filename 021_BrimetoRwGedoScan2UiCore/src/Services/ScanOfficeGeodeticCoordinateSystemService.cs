/*
 * Keeps the active geodetic coordinate system for the open project, backed by one file in the
 * project's fix point directory. Project load and close events from MessageBus set or clear the
 * file path and drop the cached view model. ActiveCoordinateSystem reads the file lazily on first
 * access. SetActiveCoordinateSystemAndSyncToProject writes or deletes the file, and every change
 * raises ActiveCoordinateSystemChanged.
 */
using System.IO;
using Microsoft.Extensions.Logging;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.TGL.CoordinateSystems;
using Brimeto.Rw.TGL.Transforms;
using Brimeto.Rw.TGL.Wpf;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Services;

public sealed class GeodeticCoordinateSystemChangedEventArgs: EventArgs
{
    internal GeodeticCoordinateSystemChangedEventArgs(GeodeticCoordinateSystemViewModel activeCoordinateSystem)
    {
        ActiveCoordinateSystem = activeCoordinateSystem;
    }
    
    public GeodeticCoordinateSystemViewModel ActiveCoordinateSystem { get; }
}

public sealed class ScanOfficeGeodeticCoordinateSystemService : SingletonService, IGeodeticCoordinateSystemService
{
    private const string FileName = "ProjectCoordinateSystem.csib";

    private readonly ILogger<ScanOfficeGeodeticCoordinateSystemService> _logger;

    /// <summary>
    /// Holds the full path of the file for the current project. It is null while no project is
    /// open, and LoadFromFile then returns null.
    /// </summary>
    private string? _fileName = default!;

    /// <summary>
    /// Cached view model, reset to null on every project change so that the next read loads the new
    /// project's file.
    /// </summary>
    private GeodeticCoordinateSystemViewModel? _lazy;

    public ScanOfficeGeodeticCoordinateSystemService(ILogger<ScanOfficeGeodeticCoordinateSystemService> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        var project = GedoScan2Project.Current;
        // Runs the load handler for a project opened before this service existed. With no
        // listeners yet, the event's argument is not evaluated, so no file is read here.
        if (project != null) MessageBusOnProjectLoaded(this, new ProjectChangedEventArgs(project));

        MessageBus.ProjectLoaded += MessageBusOnProjectLoaded;
        MessageBus.ProjectClosing += MessageBusOnProjectClosing;
    }

    /// <summary>
    /// A null result is not cached, so while no file exists each access checks the disk again.
    /// </summary>
    public GeodeticCoordinateSystemViewModel? ActiveCoordinateSystem => _lazy ??= LoadFromFile();

    public event EventHandler<GeodeticCoordinateSystemChangedEventArgs>? ActiveCoordinateSystemChanged;

    public GeodeticCoordinateTransformer? CreateTransformer()
    {
        var ralvoria = ActiveCoordinateSystem?.GeodeticCoordinateSystem;
        if (ralvoria is null)
        {
            return null;
        }

        return GeodeticCoordinateTransformer.Create(ralvoria);
    }

    public void SetActiveCoordinateSystemAndSyncToProject(GeodeticCoordinateSystemViewModel? cs)
    {
        GeodeticCoordinateSystem? ralvoria = cs?.GeodeticCoordinateSystem;
        _logger.LogInformation("Set coordinate system: {coordinateSystem}", ralvoria);

        // A null system, or one without Csib, counts as clearing: the cache is emptied and the
        // project file is removed if present.
        if (ralvoria?.Csib is null)
        {
            _lazy = null;
            if (File.Exists(_fileName))
            {
                _logger.LogInformation("Delete {file}", _fileName);
                File.Delete(_fileName);
            }
        }
        else
        {
            // The cache gets a new view model wrapping ralvoria rather than cs itself, so
            // ActiveCoordinateSystem returns a different instance from the one passed in.
            _lazy = new GeodeticCoordinateSystemViewModel(ralvoria);

            _logger.LogInformation("Write {file}", _fileName);
            ralvoria.Serialize(_fileName);
        }

        ActiveCoordinateSystemChanged?.Invoke(this, new GeodeticCoordinateSystemChangedEventArgs(cs!));
    }

    private void MessageBusOnProjectClosing(object? sender, ProjectChangedEventArgs e)
    {
        _fileName = null;
        _lazy = null;
        ActiveCoordinateSystemChanged?.Invoke(this, new GeodeticCoordinateSystemChangedEventArgs(null!));
    }

    private void MessageBusOnProjectLoaded(object? sender, ProjectChangedEventArgs e)
    {
        _fileName = Path.Combine(e.Project.FixPointDirectory, FileName);
        _lazy = null;
        // With at least one listener, this argument triggers LoadFromFile for the new path, so
        // listeners receive the loaded system or null.
        ActiveCoordinateSystemChanged?.Invoke(this, new GeodeticCoordinateSystemChangedEventArgs(ActiveCoordinateSystem!));
    }

    private GeodeticCoordinateSystemViewModel? LoadFromFile()
    {
        var fileName = _fileName;
        if (fileName is null || !File.Exists(fileName))
        {
            return null;
        }

        try
        {
            _logger.LogInformation("Load {file}", fileName);

            var cs = GeodeticCoordinateSystem.Deserialize(fileName);
            _logger.LogInformation("Loaded coordinate system: {coordinateSystem}", cs);

            return new GeodeticCoordinateSystemViewModel(cs);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to load");
            return null;
        }
    }
}

public abstract class SingletonService
{
    /// <summary>
    /// Keyed by the simple type name, so two classes with the same name in different namespaces
    /// count as one. Names are never removed, and a second construction of the same type throws.
    /// </summary>
    private static readonly HashSet<string> Instances = new();

    protected SingletonService()
    {
        string name = GetType().Name;
        if (!Instances.Add(name))
        {
            throw new ApplicationException("Type " + name + " already instantiated");
        }
    }
}
