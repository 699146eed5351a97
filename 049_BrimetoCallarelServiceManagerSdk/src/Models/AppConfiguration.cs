/*
 * JSON root model whose LocalDatasetWorkspacesApiSettings section maps to the workspace settings.
 */
using System.Text.Json.Serialization;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public class AppConfiguration
{
    [JsonPropertyName("LocalDatasetWorkspacesApiSettings")]
    public WorkspaceSettings? LocalDatasetWorkspacesApiSettings { get; set; }
}
