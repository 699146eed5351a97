/*
 * Adds the per-track sleeper groups found by RailClassificationJob to the classification result. A
 * null group array becomes empty, so callers can enumerate SleeperGroups without checking.
 * ToString is inherited and leaves the groups out.
 */
using System.Collections.Generic;
using Brimeto.Sde;

namespace Brimeto.Rw.eCognition.Rail;

/// <summary>
/// Result of eCognition classification run.
/// Contains each classified class and how many points, also including longitudinal profiles for found sleepers along the tracks.
/// </summary>
public sealed class RailClassificationResult : ClassificationResult
{
    public RailClassificationResult(long originalCloudPointCount, IReadOnlyDictionary<ECognitionClass, Cloud> classificationResults, RailClassificationSleeperGroup[] sleepersGroups)
        : base(originalCloudPointCount, classificationResults)
    {
        SleeperGroups = sleepersGroups ?? Array.Empty<RailClassificationSleeperGroup>();
    }

    public RailClassificationSleeperGroup[] SleeperGroups { get;  }
}
