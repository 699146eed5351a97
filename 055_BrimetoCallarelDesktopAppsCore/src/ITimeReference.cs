using System;

namespace Brimeto.Callarel.DesktopApps.Core
{
    /// <summary>
    /// Basic system time reference that can be mocked in a test environment.
    /// </summary>
    public interface ITimeReference
    {
        /// <summary>
        /// The UTC time.
        /// </summary>
        public DateTime UtcNow { get; }
    }
}
