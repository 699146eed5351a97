/*
 * Shared request pipeline for the API classes: requests go through the HttpClient of the injected
 * IDatasetsApiClient with relative paths, error statuses throw ProblemDetailsException, and
 * bodies are read and written with one set of JSON options. HandlePagedListAsync drives a
 * caller's page function to collect whole lists.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Brimeto.Ralvoria.Imaging.Sdk.Exceptions;
using Brimeto.Ralvoria.Imaging.Sdk.Model;

namespace Brimeto.Ralvoria.Imaging.Sdk.Internal;

/// <summary>
/// Base class for API implementations.
/// </summary>
internal abstract class ApiBase(IDatasetsApiClient datasetsApiClient)
{
    /// <summary>
    /// Every JSON request goes through this client's HttpClient, so its base address and handlers
    /// apply to all derived API classes.
    /// </summary>
    protected readonly IDatasetsApiClient _datasetsApiClient = datasetsApiClient;

    /// <summary>
    /// Enums are written as names, and reads match property names ignoring case, so camelCase
    /// replies fill PascalCase properties.
    /// </summary>
    protected static readonly JsonSerializerOptions _jsonSerializerOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };

    protected static async Task<T> ReadFromJsonAsync<T>(HttpContent content, CancellationToken cancellationToken)
    {
        return await content.ReadFromJsonAsync<T>(_jsonSerializerOptions, cancellationToken).ConfigureAwait(false);
    }

    protected async Task<T> GetAsync<T>(string url, CancellationToken cancellationToken)
    {
        using var response = await _datasetsApiClient.HttpClient.GetAsync(url, cancellationToken).ConfigureAwait(false);
        await response.ThrowIfResponseIsErrorAsync();
        return await ReadFromJsonAsync<T>(response.Content, cancellationToken);
    }

    protected async Task<T> PostAsync<T>(string url, object? content, CancellationToken cancellationToken)
    {
        var response = await _datasetsApiClient.HttpClient.PostAsJsonAsync(url, content, _jsonSerializerOptions, cancellationToken).ConfigureAwait(false);
        await response.ThrowIfResponseIsErrorAsync();
        return await ReadFromJsonAsync<T>(response.Content, cancellationToken);
    }

    protected async Task DeleteAsync(string url, CancellationToken cancellationToken)
    {
        var response = await _datasetsApiClient.HttpClient.DeleteAsync(url, cancellationToken).ConfigureAwait(false);
        await response.ThrowIfResponseIsErrorAsync();
    }

    /// <summary>
    /// Fetches pages of 100 until a page has no Next link. A 400 after items have been collected
    /// is taken as paging past the end.
    /// </summary>
    protected static async Task<List<T>> HandlePagedListAsync<T>(Func<int, int, CancellationToken, Task<PagedList<T>>> pageFunc, CancellationToken cancellationToken)
        where T : class
    {
        const int pageSize = 100;
        var pageIndex = 0;
        var allItems = new List<T>();

        while (true)
        {
            try
            {
                var page = await pageFunc(pageIndex, pageSize, cancellationToken);
                if (page is null)
                {
                    break;
                }

                allItems.AddRange(page.Items);
                pageIndex++;
                if (page.Links?.Next is null)
                {
                    break;
                }
            }
            catch (ProblemDetailsException ex) when (ex.StatusCode is HttpStatusCode.BadRequest && allItems.Count > 0)
            {
                break;
            }
        }

        return allItems;
    }
}
