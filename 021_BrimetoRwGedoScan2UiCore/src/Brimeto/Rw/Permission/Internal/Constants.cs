/*
 * Name and description strings of the permission service, visible only inside this assembly.
 */
namespace Brimeto.Rw.Permission.Internal
{
    static class Constants
    {
        internal const string ServiceName = "Brimeto.Rw.PermissionService";

        internal const string ServiceDescription = "Brimeto Railway Permission Service";
    }
}
