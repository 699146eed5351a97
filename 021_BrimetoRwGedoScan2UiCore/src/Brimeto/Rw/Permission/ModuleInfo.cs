/*
 * Licence state of one module as the permission service reports it: the module id, its status,
 * the date until which updates are covered and the date the licence expires.
 */
using System;
using System.Runtime.Serialization;

namespace Brimeto.Rw.Permission
{
    [DataContract]
    public sealed class ModuleInfo
    {
        [DataMember]
        public uint Id { get; set; }

        [DataMember]
        public ModuleInfoStatus Status { get; set; }

        [DataMember]
        public DateTime UpdatesUntil { get; set; }

        [DataMember]
        public DateTime ExpiresAt { get; set; }

        public bool IsValid => Status == ModuleInfoStatus.Valid;
    }
}
