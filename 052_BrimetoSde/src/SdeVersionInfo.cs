/*
 * Returns the version of the assembly that defines Database.
 */
using System;

namespace Brimeto.Sde
{
    public static class SdeVersionInfo
    {
        public static Version GetVersion() =>
            typeof(Database).Assembly.GetName().Version;
    }
}
