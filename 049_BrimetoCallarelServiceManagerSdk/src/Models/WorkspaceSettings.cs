/*
 * JSON settings object that holds the workspace data directory path under the key DataPath.
 */
using System.Text.Json.Serialization;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public class WorkspaceSettings
{
    /// <summary>
    /// Gets or sets the path to the datasets workspace data directory
    /// </summary>
    [JsonPropertyName("DataPath")]
    public string? DataPath { get; set; }
}
