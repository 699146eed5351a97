/*
 * Estimates how many of a cloud's points fit in the library cloud cache at 20 bytes each, capped
 * by the cloud's point count; a null cloud gives 0.
 */
namespace Brimeto.Sde;

#region Using Directives
using System;
using Microsoft.Extensions.Logging;
#endregion

public static class CloudCacheTools
{
    public static long EstimateCloudCachePointCount(Cloud? displayCloud)
    {
	if (displayCloud is null) return 0;

	long numberOfPoints = displayCloud.PointCount;

	long numberOfCachedPoints = Library.CloudCacheSize / CloudCachePointSizeInBytes;

	return Math.Min(numberOfPoints, numberOfCachedPoints);
    }


    private const int CloudCachePointSizeInBytes = 20;
}
