/*
 * Answer of the permission service to an access check; the client hands on its mode.
 */
using System.Runtime.Serialization;

namespace Brimeto.Rw.Permission
{
    [DataContract]
    public sealed class Access
    {
        [DataMember]
        public AccessMode Mode { get; set; }
    }
}
