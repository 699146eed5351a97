/*
 * Picks which regional server a request should run against and keeps those answers in a
 * per-instance MemoryCache, guarded by one static semaphore. RunUsingRegionByProjectId looks up a
 * project's region and caches it. RunUsingAnyRegion and RunUsingAllRegions use the cached region
 * list, and each method hands the chosen region to an executor that the caller supplies.
 * UpdateRegionByProjectId and ClearRegionByProjectId let callers add or drop a project's entry.
 * Cached entries expire after five minutes, and they also depend on a base-URL monitor entry, so a
 * change to options.BaseUri evicts all of them at the next lookup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using FenraLor.ScandataServices.Sdk.Model;
using Brimeto.ID;

namespace FenraLor.ScandataServices.Sdk
{
    internal class ProjectsClient : RESTHttpClient
    {
        /// <summary>
        /// Absolute lifetime of each region entry; the monitor entry itself never expires.
        /// </summary>
        private const int CACHE_TTL_MINUTES = 5;
        /// <summary>
        /// Holds the last base URL seen; when its value is replaced, every other entry is evicted.
        /// </summary>
        private const string CACHE_MONITOR_KEY = "CACHE_MONITOR";
        private const string ALL_REGIONS_LIST = "ALL_REGIONS_LIST";

		private readonly MemoryCache memoryCache;

        /// <summary>
        /// Static, so it serializes cache access across all ProjectsClient instances even though
        /// each instance has its own MemoryCache.
        /// </summary>
        private static readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);

        internal ProjectsClient(ITokenProvider tokenProvider, ClientOptions options, SdkVersionInfo sdkVersionInfo) : base(tokenProvider, options, sdkVersionInfo)
		{
            memoryCache = new MemoryCache($"cache_{nameof(ProjectsClient)}");
            // Seeds the monitor entry before any lookup, because CheckCacheMonitorForChanges calls
            // ToString on it and GetNewCacheItemPolicy watches it.
            SetCacheMonitorValue(options.BaseUri.ToString());
		}

        internal Task<T> RunUsingRegionByProjectId<T>(Func<ScanDataProjectRegion, Task<T>> regionalExecutor, string projectId) where T : class
        {
            // we always call into here first to maintain a SINGLE CACHE TTL... This ensures our code does not hit the `/global/projects/{projectId}`
            // endpoint repeatedly AFTER `UpdateRegionByProjectId()` is called.
            // We need a way to refresh the cache PROGRAMATICALLY as the code knows best on when it should be refreshed.
            // Otherwise the cache will expire and the code will call the `/global/projects/{projectId}` endpoint repeatedly.
            var regionTask = GetOrAddToCacheAsync(projectId, () => GetItem<ScanDataProjectRegion>(new Uri($"global/projects/{projectId}",UriKind.Relative)));

            // The lookup has already started on the calling thread. A null or empty projectId
            // yields a default region without any request, and the executor still runs with that
            // region.
            return Task.Run(async () =>
            {
                ScanDataProjectRegion region;
                try
                {
                    region = await regionTask;
                }
                catch (StatusCodeException ex)
                {
                    // A project unknown to the global endpoint makes the whole call return null
                    // without invoking the executor; any other status code propagates.
                    if (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    throw;
                }
                return await regionalExecutor(region);
            });
        }

        internal Task<T> RunUsingAnyRegion<T>(Func<ScanDataProjectRegion, Task<T>> regionalExecutor, string connectRegion = null) where T : class
		{
            // We try to always use the same cache TTL so a signle call is made to get the Regional endpoints.
            var allRegionsTask = GetOrAddToCacheAsync(ALL_REGIONS_LIST, () => GetItem<IEnumerable<ScanDataProjectRegion>>(new Uri("global/regions", UriKind.Relative)));

            return Task.Run(async () =>
            {
                var allRegions = await allRegionsTask;
                // With no connectRegion the first listed region wins; otherwise the first region
                // whose ConnectRegion matches is used, e.g. regions [us, eu] with "eu" picks eu.
                var firstRegion = allRegions.FirstOrDefault(t => string.IsNullOrEmpty(connectRegion) || t.ConnectRegion == connectRegion);
                if (firstRegion == null)
                {
                    throw new InvalidOperationException($"No region found OR Connect region: '{connectRegion}' is not linked to Seurat");
                }

                return await regionalExecutor(firstRegion);
            });
			
		}

        internal Task<IEnumerable<T>> RunUsingAllRegions<T>(Func<ScanDataProjectRegion, Task<T>> regionalExecutor) where T : class
        {
            return Task.Run(async () =>
            {
                var allRegions = await GetOrAddToCacheAsync(ALL_REGIONS_LIST, () => GetItem<IEnumerable<ScanDataProjectRegion>>(new Uri("global/regions", UriKind.Relative)));
                var resultsBag = new ConcurrentBag<T>();
                // Executors run concurrently, one per region. Results land in the bag in
                // completion order rather than list order, and a single failing executor faults
                // the returned task.
                await Task.WhenAll(allRegions.Select(async region =>
                {
                    var result = await regionalExecutor(region);
                    resultsBag.Add(result);
                }));
                return resultsBag.AsEnumerable();
            });
        }

        internal async Task UpdateRegionByProjectId(string projectId, string connectRegion)
        {
            // calling `GetOrAddToCacheAsync()` in case the cache has expired and ALL_REGIONS was not in the cache
            var allRegions = await GetOrAddToCacheAsync(ALL_REGIONS_LIST, () => GetItem<IEnumerable<ScanDataProjectRegion>>(new Uri("global/regions", UriKind.Relative)));
            // Stores only when projectId has no live entry; an existing region is kept and the
            // extractor is skipped. If no region matches connectRegion, the null result is not
            // stored.
            await GetOrAddToCacheAsync(projectId, () => Task.FromResult(allRegions.FirstOrDefault(t => t.ConnectRegion == connectRegion)));
        }

        internal async Task ClearRegionByProjectId(string projectId)
        {
            // Empty ids are never used as cache keys, so there is nothing to remove.
            if (string.IsNullOrEmpty(projectId))
            {
                return;
            }
            try
            {
                await semaphore.WaitAsync();
                memoryCache.Remove(projectId);
            }
            finally
            {
                semaphore.Release();
            }
        }

        #region Private Methods

        private void SetCacheMonitorValue(string value)
        {
            memoryCache.Set(CACHE_MONITOR_KEY, value, new CacheItemPolicy() { Priority = CacheItemPriority.NotRemovable });
        }

        /// <summary>
        /// Gets the current item from cache, or adds the new item using the extractor.
        /// </summary>
        private async Task<T> GetOrAddToCacheAsync<T>(string key, Func<Task<T>> extractor)
        {
            // The extractor is never called here, so nothing is fetched or stored.
            if (string.IsNullOrEmpty(key))
            {
                // If no key is passed, then manage results manually
                return default(T);
            }

            try
            {
                await semaphore.WaitAsync();
                // Must run before Get so that entries from an old base URL are evicted before they
                // can be returned.
                CheckCacheMonitorForChanges();
                object cached = memoryCache.Get(key);

                if (cached != null)
                {
                    return (T)cached;
                }
                else
                {
                    // The semaphore stays held across this request, so a second lookup for the
                    // same key waits and then finds the stored value instead of fetching again.
                    T result = await extractor();

                    // Ensure we don't return null or an empty enumerable and cache it
                    if ((result as System.Collections.IEnumerable)?.Cast<object>().Any() == true || (!(result is System.Collections.IEnumerable) && result != null))
                    {
                        // A null result or an empty list is returned but not stored, so the next
                        // lookup fetches again.
                        memoryCache.Set(key, result, GetNewCacheItemPolicy());
                    }

                    return result;
                }
            }
            finally
            {
                semaphore.Release();
            }
        }

        private void CheckCacheMonitorForChanges()
        {
            // We cannot have 2 caching endpoints in the same cache (we need 2 caches per BaseUrl)
            // We need to wipe out cache if the BaseUrl changes (i.e. not same cache key)
            var currentBaseUrl = options.BaseUri.ToString();
            var previousBaseUrl = memoryCache.Get(CACHE_MONITOR_KEY).ToString();

            if (currentBaseUrl != previousBaseUrl)
            {
                // Replacing the value fires every entry's change monitor, which clears all regions
                // cached for the old URL.
                SetCacheMonitorValue(currentBaseUrl);
            }
        }

        private CacheItemPolicy GetNewCacheItemPolicy()
        {
            // Expiry is five minutes from creation, measured in local time, and reads do not
            // extend it.
            var cacheItemPolicy = new CacheItemPolicy()
            {
                AbsoluteExpiration = new DateTimeOffset(DateTime.Now.AddMinutes(CACHE_TTL_MINUTES)),
            };

            // Ties the entry to the monitor key, so the entry is dropped whenever
            // SetCacheMonitorValue replaces that key.
            var changeMonitor = memoryCache.CreateCacheEntryChangeMonitor(new List<string>() { CACHE_MONITOR_KEY });

            cacheItemPolicy.ChangeMonitors.Add(changeMonitor);

            return cacheItemPolicy;
        }
        #endregion
    }
}
