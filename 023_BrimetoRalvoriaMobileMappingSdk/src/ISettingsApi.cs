using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Settings;

namespace Brimeto.Ralvoria.MobileMapping.Sdk;

/// <summary>
/// Interface for Settings of Mobile Mapping
/// </summary>
public interface ISettingsApi
{
    #region User Settings

    /// <summary>
    /// List a User's settings
    /// </summary>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<List<Setting>> ListUserSettingsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Get a User's setting
    /// </summary>
    /// <param name="key">The Key of the setting to Request</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<Setting> GetUserSettingAsync(string key, CancellationToken cancellationToken = default);


    /// <summary>
    /// Create a User's setting
    /// </summary>
    /// <param name="createSetting">The Setting to create</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<Setting> CreateUserSettingAsync(SettingCreate createSetting, CancellationToken cancellationToken = default);


    /// <summary>
    /// Delete a User's setting
    /// </summary>
    /// <param name="key">The Key of the setting to Delete</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task DeleteUserSettingAsync(string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update a User's setting
    /// </summary>
    /// <param name="key">The Key of the setting to Update</param>
    /// <param name="update">The update to apply</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<Setting> UpdateUserSettingAsync(string key, SettingUpdate update, CancellationToken cancellationToken = default);
    #endregion


    #region User Project Settings
    /// <summary>
    /// List a User's settings for a project
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<List<Setting>> ListUserProjectSettingsAsync(string tenantTrn, CancellationToken cancellationToken);

    /// <summary>
    /// Get a User's setting for a project
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="key">The Key of the setting to Request</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<Setting> GetUserProjectSettingAsync(string tenantTrn, string key, CancellationToken cancellationToken = default);


    /// <summary>
    /// Create a User's setting for a project
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="createSetting">The Setting to create</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<Setting> CreateUserProjectSettingAsync(string tenantTrn, SettingCreate createSetting, CancellationToken cancellationToken = default);


    /// <summary>
    /// Delete a User's setting for a project
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="key">The Key of the setting to Delete</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task DeleteUserProjectSettingAsync(string tenantTrn, string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update a User's setting for a project
    /// </summary>
    /// <param name="tenantTrn">The Tenant TRN to use for this request</param>
    /// <param name="key">The Key of the setting to Update</param>
    /// <param name="update">The update to apply</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task<Setting> UpdateUserProjectSettingAsync(string tenantTrn, string key, SettingUpdate update, CancellationToken cancellationToken = default);
    #endregion
}
