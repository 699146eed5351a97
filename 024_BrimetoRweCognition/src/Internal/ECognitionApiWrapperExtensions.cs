/*
 * Puts the track center lines into the engine project as a 3D line layer, which the rail rule set
 * reads as the trajectory (var_TrajectoryIsCenterLine). Each track becomes one line sampled every
 * meter along its internal stations, ending exactly at its end station.
 */
using System.Collections.Generic;
using Brimeto.eCognition.Engine;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.eCognition.Internal;

internal static class ECognitionApiWrapperExtensions
{
    internal const string TrajectoryLayer = "Trajectory";

    private const double SamplingDistance = 1.0;

    public static void AddTracks(this IECognitionApiWrapper eCogApi, BSplineTrack[] tracks, Action<string> logAction)
    {
        IVectorLayer layer = eCogApi.CreateVectorLayer(TrajectoryLayer, VectorType.Line3D);
        for (int trackIndex = 0; trackIndex < tracks.Length; trackIndex++)
        {
            BSplineTrack track = tracks[trackIndex];
            List<ECogPoint> points = new();
            for (double station = track.InternalBeginStation; ; station += SamplingDistance)
            {
                station = Math.Min(station, track.InternalEndStation);
                Point3D center = track.EvaluateAtInternalStation(station).TrackCenter;
                points.Add(new ECogPoint { X = center.X, Y = center.Y, Z = center.Z });
                if (station >= track.InternalEndStation)
                {
                    break;
                }
            }

            layer.AddVector(points.ToArray(), null, null);
            logAction($" * track[{trackIndex}] added with {points.Count} center line points");
        }
    }
}
