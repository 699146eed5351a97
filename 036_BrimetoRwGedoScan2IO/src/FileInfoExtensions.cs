/*
 * Grants the built-in authenticated-users group an explicit allow rule for full control over an
 * existing Windows file, and reports the outcome as a boolean instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Brimeto.Rw.GedoScan2.IO
{
    /// <summary>
    /// Extension helpers for FileInfo - Windows-specific ACL operations.
    /// </summary>
    public static class FileInfoExtensions
    {
        /// <summary>
        /// Attempts to grant Full Control to AuthenticatedUsers only if no identical explicit rule already exists.
        /// Returns false on any error.
        /// </summary>
        [SupportedOSPlatform("Windows")]
        public static bool TryRelaxFilePermissions(this FileInfo file)
        {
            // A null or missing file yields false before any access-control call is made.
            if (file == null || !file.Exists) return false;

            try
            {
                var authUsers = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                FileSecurity fs = file.GetAccessControl();

                // Check for existing rule: AuthenticatedUsers with explicit FullControl
                bool already = fs.GetAccessRules(true, false, typeof(SecurityIdentifier))
                                .OfType<FileSystemAccessRule>()
                                .Any(r => r.AccessControlType == AccessControlType.Allow
                                          && r.FileSystemRights == FileSystemRights.FullControl
                                          && r.IdentityReference.Equals(authUsers));
                // Only explicit rules count, because inherited ones are excluded, and the rights
                // must equal full control exactly. An inherited or narrower grant therefore still
                // leads to a new explicit rule.
                if (already) return true;

                // Add explicit rule
                fs.AddAccessRule(new FileSystemAccessRule(
                    authUsers,
                    FileSystemRights.FullControl,
                    AccessControlType.Allow));

                // The added rule exists only in the in-memory security object until it is written
                // back here.
                file.SetAccessControl(fs);
                return true;
            }
            catch (Exception)
            {
                // Any exception, such as lacking the rights to change the file's ACL, becomes
                // false.
                return false;
            }
        }
    }
}
