namespace Brimeto.Callarel.DesktopApps.Core
{
    /// <summary>
    /// A utility class for generating random testing file or directory names.
    /// </summary>
    public static class TestingIdGenerator
    {
        /// <summary>
        /// Generates a random testing directory name.
        /// </summary>
        /// <returns></returns>
        public static string Generate() => $".Testing{System.IO.Path.DirectorySeparatorChar}{System.IO.Path.GetRandomFileName()}";
    }
}
