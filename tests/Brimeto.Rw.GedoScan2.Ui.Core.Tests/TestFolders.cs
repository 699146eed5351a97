using System;
using System.IO;
using Xunit;

// The tests share process-wide settings (the user folder, the permission service address).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brimeto.Rw.GedoScan2.Ui.Core.Tests
{
    internal static class TestFolders
    {
        /// <summary>
        /// Points the per-user application folder (Appdata.UserDirectory) at a fresh temporary folder.
        /// </summary>
        public static string UseFreshUserFolder()
        {
            var root = Path.Combine(Path.GetTempPath(), "uicore-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            return root;
        }
    }
}
