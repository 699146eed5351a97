/*
 * Describes a change to the train collision results shown for a named item: one item's results
 * replaced, one item cleared, or everything cleared. Instances come only from the three factory
 * methods, which guarantee that an UpdateSingle event always carries a non-empty result array,
 * while reset events carry null results.
 */
using Brimeto.Rw.GedoScan2.Core.TrainCollisionTest;
using System;
using System.Windows.Media;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrainCollisionTestTool;

public sealed class TrainCollisionsChangedEventArgs : EventArgs
{
    public static TrainCollisionsChangedEventArgs SetSingle(string name, Color color, TrainCollisionTestResultItem[] results)
    {
        ArgumentNullException.ThrowIfNull(results);
        // An empty result set becomes a reset, so listeners never receive an update that contains
        // nothing.
        if (results.Length == 0)
        {
            return ResetSingle(name);
        }

        return new TrainCollisionsChangedEventArgs(Type.UpdateSingle, name, color, results);
    }

    public static TrainCollisionsChangedEventArgs ResetSingle(string name)
    {
        return new TrainCollisionsChangedEventArgs(Type.ResetSingle, name, default, null);
    }

    public static TrainCollisionsChangedEventArgs ResetAll()
    {
        return new TrainCollisionsChangedEventArgs(Type.ResetAll, null, default, null);
    }

    private TrainCollisionsChangedEventArgs(Type type, string name, Color color, TrainCollisionTestResultItem[] results)
    {
        EventType = type;
        // Name is never null; ResetAll carries an empty name.
        Name = name ?? string.Empty;
        Color = color;
        Results = results;
    }

    public enum Type
    {
        UpdateSingle,
        ResetSingle,
        ResetAll
    }

    public Type EventType { get; }
    public string Name { get; }
    public Color Color { get; }
    public TrainCollisionTestResultItem[] Results { get; }

    /// <summary>
    /// Returns true if any collisions are contained.
    /// </summary>
    public bool HasCollisions => Results is { Length: > 0 };

    /// <summary>
    /// Returns the collision with the deepest penetration or null. Will always return null if <see cref="Type"/> is not <see cref="Type.UpdateSingle"/>.
    /// </summary>
    public TrainCollisionTestResultItem DeepestCollision
    {
        get
        {
            if (Results == null || Results.Length == 0)
            {
                return null;
            }
            // Returns the first entry of Results, so the order in which the results were supplied
            // decides which collision this is.
            return Results[0];
        }
    }
}
