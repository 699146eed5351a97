/*
 * Patch body for a mission; the name is its only field.
 */
namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Missions;

public class MissionPatch
{
    /// <summary>
    /// New name for the mission
    /// </summary>
    public string? Name { get; set; }
}
