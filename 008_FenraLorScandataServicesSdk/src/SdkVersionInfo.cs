/*
 * Reports the assembly's file version, read once per process on first use.
 */
using System;
using System.Reflection;

namespace FenraLor.ScandataServices.Sdk
{
    internal class SdkVersionInfo
    {
        private static readonly Lazy<string> version = new Lazy<string>(() =>
        {
            var version = typeof(SdkVersionInfo).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;

            if (!string.IsNullOrEmpty(version))
            {
                return version;
            }

            // Used when the assembly has no file-version attribute or an empty one.
            return "unknown";
        });

        public string Version => version.Value;
    }
}
