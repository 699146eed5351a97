/*
 * Shared request pipeline for the API classes. Each helper logs the call at debug level and sends
 * it through the HttpClient of the injected IMobileMappingApiClient, timing only the network call.
 * It logs the outcome and throws MobileMappingException on any non-success status; typed variants
 * then parse the body with one shared set of JSON options. Logging comes before the throw, so
 * failures are recorded even though callers see only the exception. HandlePagedListAsync drives a
 * caller's page function to collect whole lists.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Brimeto.Ralvoria.MobileMapping.Sdk.Exceptions;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Internal;

/// <summary>
/// Base class for API implementations.
/// </summary>
internal abstract class ApiBase
{
	/// <summary>
	/// Every request goes through this client's HttpClient, so its base address and handlers apply
	/// to all derived API classes.
	/// </summary>
	protected readonly IMobileMappingApiClient _MobileMappingApiClient;
	/// <summary>
	/// May be null; each logging path checks it, so requests still run without one.
	/// </summary>
	protected readonly ILogger? _logger;

	/// <summary>
	/// Initializes a new instance of the <see cref="ApiBase" /> class.
	/// </summary>
	/// <param name="MobileMappingApiClient">The Mobile Mapping API client</param>
	/// <param name="Logger">The logger instance</param>
	protected ApiBase(IMobileMappingApiClient MobileMappingApiClient, ILogger? Logger = null)
	{
		_MobileMappingApiClient = MobileMappingApiClient;
		_logger = Logger;
	}

	/// <summary>
	/// Shared for reading and writing: enums are written as names, and reads match property names
	/// ignoring case, so camelCase replies fill PascalCase properties.
	/// </summary>
	protected static readonly JsonSerializerOptions _jsonSerializerOptions = new()
	{
		Converters = { new JsonStringEnumConverter() },
		PropertyNameCaseInsensitive = true,
	};

	/// <summary>
	/// Parses HTTP content as JSON.
	/// </summary>
	/// <typeparam name="T">The target type to parse into</typeparam>
	/// <param name="content">The HTTP content</param>
	/// <param name="cancellationToken">The cancellation token</param>
	/// <returns>The parsed content</returns>
	protected static async Task<T> ReadFromJsonAsync<T>(HttpContent content, CancellationToken cancellationToken)
	{
		return await content.ReadFromJsonAsync<T>(_jsonSerializerOptions, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// Logs an HTTP response.
	/// </summary>
	/// <param name="method">The HTTP method</param>
	/// <param name="url">The request URL</param>
	/// <param name="response">The HTTP response message</param>
	/// <param name="elapsedMs">The elapsed time in milliseconds</param>
	/// <param name="requestBody">The request body (optional)</param>
	private async Task LogResponseAsync(string method, string url, HttpResponseMessage response, long elapsedMs, object? requestBody = null)
	{
		// Without a logger the error body is never read here.
		if (_logger is null)
		{
			return;
		}

		if (response.IsSuccessStatusCode)
		{
			_logger.LogDebug("{Method} {Url} completed with {StatusCode} in {ElapsedMs}ms",
				method, url, (int)response.StatusCode, elapsedMs);
		}
		else
		{
			// Reads the error body for the log; the send methods used here buffer responses by
			// default, so the exception built afterwards can read it again.
			var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			if (requestBody is not null)
			{
				// The request body is serialized only on failure, with the same options used to
				// send it, so the logged JSON matches the payload.
				var requestJson = JsonSerializer.Serialize(requestBody, _jsonSerializerOptions);
				_logger.LogError("{Method} {Url} failed with {StatusCode} in {ElapsedMs}ms. Request: {RequestBody} Response: {ResponseBody}",
					method, url, (int)response.StatusCode, elapsedMs, requestJson, responseBody);
			}
			else
			{
				_logger.LogError("{Method} {Url} failed with {StatusCode} in {ElapsedMs}ms. Response: {ResponseBody}",
					method, url, (int)response.StatusCode, elapsedMs, responseBody);
			}
		}
	}

	/// <summary>
	/// Performs a GET request and returns the parsed JSON response.
	/// </summary>
	/// <typeparam name="T">The target type to parse into</typeparam>
	/// <param name="url">The URL to request</param>
	/// <returns>The parsed response</returns>
	protected async Task<T> GetAsync<T>(string url, CancellationToken cancellationToken)
	{
		_logger?.LogDebug("GET {Url}", url);

		// Only the HTTP call is timed; logging and parsing are excluded from the reported
		// milliseconds.
		var stopwatch = Stopwatch.StartNew();
		using HttpResponseMessage response = await _MobileMappingApiClient.HttpClient.GetAsync(url, cancellationToken).ConfigureAwait(false);
		stopwatch.Stop();

		// Must run before the status check, which throws and would otherwise skip logging of
		// failures.
		await LogResponseAsync("GET", url, response, stopwatch.ElapsedMilliseconds);
		await response.ThrowIfResponseIsErrorAsync();

		return await ReadFromJsonAsync<T>(response.Content, cancellationToken);
	}

	/// <summary>
	/// Performs a POST request with JSON content and returns the HTTP response message.
	/// </summary>
	/// <param name="url">The URL to request</param>
	/// <param name="content">The content to serialize and send</param>
	/// <returns>The HTTP response message</returns>
	protected async Task<HttpResponseMessage> PostAsync(string url, object? content, CancellationToken cancellationToken)
	{
		// Returns the response undisposed, so the caller owns its content.
		_logger?.LogDebug("POST {Url}", url);

		var stopwatch = Stopwatch.StartNew();
		HttpResponseMessage response = await _MobileMappingApiClient.HttpClient.PostAsJsonAsync(url, content, _jsonSerializerOptions, cancellationToken).ConfigureAwait(false);
		stopwatch.Stop();

		await LogResponseAsync("POST", url, response, stopwatch.ElapsedMilliseconds, content);
		await response.ThrowIfResponseIsErrorAsync();

		return response;
	}
	
	protected async Task<T> PostAsync<T>(string url, object? content, CancellationToken cancellationToken)
	{
		_logger?.LogDebug("POST {Url}", url);

		var stopwatch = Stopwatch.StartNew();
		HttpResponseMessage response = await _MobileMappingApiClient.HttpClient.PostAsJsonAsync(url, content, _jsonSerializerOptions, cancellationToken).ConfigureAwait(false);
		stopwatch.Stop();

		await LogResponseAsync("POST", url, response, stopwatch.ElapsedMilliseconds, content);
		await response.ThrowIfResponseIsErrorAsync();

		return await ReadFromJsonAsync<T>(response.Content, cancellationToken);
	}

	/// <summary>
	/// Performs a DELETE request.
	/// </summary>
	/// <param name="url">The URL to request</param>
	protected async Task DeleteAsync(string url, CancellationToken cancellationToken)
	{
		_logger?.LogDebug("DELETE {Url}", url);

		var stopwatch = Stopwatch.StartNew();
		HttpResponseMessage response = await _MobileMappingApiClient.HttpClient.DeleteAsync(url, cancellationToken).ConfigureAwait(false);
		stopwatch.Stop();

		await LogResponseAsync("DELETE", url, response, stopwatch.ElapsedMilliseconds);
		await response.ThrowIfResponseIsErrorAsync();
	}

	protected async Task<HttpResponseMessage> PatchAsync(string url, object? content, CancellationToken cancellationToken)
	{
		_logger?.LogDebug("PATCH {Url}", url);

		var stopwatch = Stopwatch.StartNew();
		HttpResponseMessage response = await _MobileMappingApiClient.HttpClient.PatchAsJsonAsync(url, content, _jsonSerializerOptions, cancellationToken).ConfigureAwait(false);
		stopwatch.Stop();

		await LogResponseAsync("PATCH", url, response, stopwatch.ElapsedMilliseconds, content);
		await response.ThrowIfResponseIsErrorAsync();

		return response;
	}

	/// <summary>
	/// Parsing starts only after PatchAsync has thrown on error statuses, so T is always read from
	/// a success body.
	/// </summary>
	protected async Task<T> PatchAsync<T>(string url, object? content, CancellationToken cancellationToken)
	{
		HttpResponseMessage response = await PatchAsync(url, content, cancellationToken);
		return await ReadFromJsonAsync<T>(response.Content, cancellationToken);
	}

	/// <summary>
	/// Handles paged list requests by fetching all pages and aggregating results.
	/// </summary>
	/// <typeparam name="T">The type of items in the list</typeparam>
	/// <param name="pageFunc">Function to get a page of results</param>
	/// <returns>All items from all pages</returns>
	protected static async Task<List<T>> HandlePagedListAsync<T>(
		Func<int, int, CancellationToken, Task<PagedList<T>>> pageFunc,
		CancellationToken cancellationToken)
		where T : class
	{
		// Fixed at 100 items per page; callers cannot choose another size.
		var pageIndex = 0;
		var pageSize = 100;
		var allItems = new List<T>();

		while (true)
		{
			try
			{
				var page = await pageFunc(pageIndex, pageSize, cancellationToken);
				allItems.AddRange(page.Items);

				// If there's no next page, break
				pageIndex++;
				// No Next link, or no Links at all, ends the loop. Example: for 250 items, pages 0
				// and 1 carry Next and page 2 does not, so three calls return 100, 100 and 50
				// items.
				if (page.Links?.Next is null)
				{
					break;
				}
			}
			catch (MobileMappingException ex) when (ex.StatusCode is HttpStatusCode.BadRequest)
			{
				// A 400 after items have been collected is taken as paging past the end and
				// returns what was gathered. A 400 with nothing collected, any other status and
				// any other exception propagate.
				if (allItems.Count > 0)
				{
					break;
				}
				throw;
			}
		}

		return allItems;
	}
}
