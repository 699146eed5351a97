/*
 * Holds only a Pagination, created up front with index 0 and size 100.
 */
using Brimeto.Ralvoria.MobileMapping.Sdk.Model;
namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Cameras;

/// <summary>
/// A list of cameras.
/// </summary>
public class CameraList
{
    public Pagination Pagination { get; set; } = new Pagination();
}
