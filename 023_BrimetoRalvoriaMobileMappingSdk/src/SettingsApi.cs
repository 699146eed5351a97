/*
 * Maps user settings to the settings path and user-project settings to tenants/{tenant}/settings.
 * List, get, create, delete and update become GET, GET, POST, DELETE and PATCH through the ApiBase
 * helpers, which log calls and throw on error statuses. The two groups differ only in the tenant
 * prefix, and arguments go into paths as given.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Brimeto.Ralvoria.MobileMapping.Sdk.Internal;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Settings;

namespace Brimeto.Ralvoria.MobileMapping.Sdk;

/// <summary>
/// Implementation of the Mobile Mapping settings API client.
/// </summary>
internal class SettingsApi : ApiBase, ISettingsApi
{
	/// <summary>
	/// Without a logger, requests are still sent but nothing is logged.
	/// </summary>
	public SettingsApi(IMobileMappingApiClient mobileMappingApiClient, ILogger<SettingsApi>? logger = null)
		: base(mobileMappingApiClient, logger) { }

	public async Task<List<Setting>> ListUserSettingsAsync(CancellationToken cancellationToken)
	{
		var requestUri = "settings";

		return await GetAsync<List<Setting>>(requestUri, cancellationToken);
	}

	public async Task<Setting> GetUserSettingAsync(string key, CancellationToken cancellationToken)
	{
		var requestUri = $"settings/{key}";
		return await GetAsync<Setting>(requestUri, cancellationToken);
	}

	/// <summary>
	/// The key is sent twice: as the Key query parameter and inside the JSON body, which also
	/// carries Value and TenantId.
	/// </summary>
	public async Task<Setting> CreateUserSettingAsync(SettingCreate create, CancellationToken cancellationToken)
	{
		var requestUri = $"settings?Key={create.Key}";
		return await PostAsync<Setting>(requestUri, create, cancellationToken);
	}

	public async Task DeleteUserSettingAsync(string key, CancellationToken cancellationToken)
	{
		var requestUri = $"settings/{key}";
		await DeleteAsync(requestUri, cancellationToken);
	}

	/// <summary>
	/// PATCHes with the whole SettingUpdate body, its own Key included, and returns the setting the
	/// server sends back.
	/// </summary>
	public async Task<Setting> UpdateUserSettingAsync(string key, SettingUpdate update, CancellationToken cancellationToken)
	{
		var requestUri = $"settings/{key}";
		return await PatchAsync<Setting>(requestUri, update, cancellationToken);
	}

	/// <summary>
	/// Tenant-scoped versions of the user-level calls above, with tenantTrn prefixed to each path.
	/// </summary>
	public async Task<List<Setting>> ListUserProjectSettingsAsync(string tenantTrn, CancellationToken cancellationToken)
	{
		var requestUri = $"tenants/{tenantTrn}/settings";
		return await GetAsync<List<Setting>>(requestUri, cancellationToken);
	}

	public async Task<Setting> GetUserProjectSettingAsync(string tenantTrn, string key, CancellationToken cancellationToken)
	{
		var requestUri = $"tenants/{tenantTrn}/settings/{key}";
		return await GetAsync<Setting>(requestUri, cancellationToken);
	}

	public async Task<Setting> CreateUserProjectSettingAsync(string tenantTrn, SettingCreate create, CancellationToken cancellationToken)
	{
		// Like the user-level create, the key appears in both the query and the body.
		var requestUri = $"tenants/{tenantTrn}/settings?Key={create.Key}";
		return await PostAsync<Setting>(requestUri, create, cancellationToken);
	}

	public async Task DeleteUserProjectSettingAsync(string tenantTrn, string key, CancellationToken cancellationToken)
	{
		var requestUri = $"tenants/{tenantTrn}/settings/{key}";
		await DeleteAsync(requestUri, cancellationToken);
	}

	public async Task<Setting> UpdateUserProjectSettingAsync(string tenantTrn, string key, SettingUpdate update, CancellationToken cancellationToken)
	{
		var requestUri = $"tenants/{tenantTrn}/settings/{key}";
		return await PatchAsync<Setting>(requestUri, update, cancellationToken);
	}
}
