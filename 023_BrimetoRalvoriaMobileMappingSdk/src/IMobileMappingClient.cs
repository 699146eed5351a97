namespace Brimeto.Ralvoria.MobileMapping.Sdk;

/// <summary>
/// The Mobile Mapping Client
/// </summary>
public interface IMobileMappingClient
{
    /// <summary>
    /// Manipulating Cameras for Mobile Mapping
    /// </summary>
    ICamerasApi Cameras { get; }
    
    /// <summary>
    /// Manipulating User Settings for Mobile Mapping
    /// </summary>
    ISettingsApi Settings { get; }

    /// <summary>
    /// Manipulating Runs for Mobile Mapping
    /// </summary>
    IRunsApi Runs { get; }

    /// <summary>
    /// Manipulating Missions for Mobile Mapping
    /// </summary>
    IMissionsApi Missions { get; }
}
