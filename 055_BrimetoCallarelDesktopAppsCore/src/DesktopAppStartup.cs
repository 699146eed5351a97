/*
 * Start-up helpers that force the host environment through environment variables and read named
 * command-line values. They also set the default culture to invariant and widen file permissions
 * on Windows. AttemptEnvironmentOverride only has an effect if it runs before the host reads its
 * environment variables.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Configuration;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Globalization;

namespace Brimeto.Callarel.DesktopApps.Core;

public static class DesktopAppStartup
{
    public const string ASPNETCORE_ENVIRONMENT = "ASPNETCORE_ENVIRONMENT";
    public const string DOTNET_ENVIRONMENT = "DOTNET_ENVIRONMENT";
    public const string TESTING_ID = "TESTING_ID";

    public static void AttemptEnvironmentOverride(DesktopEnvironment desktopEnvironment)
    {
        // Both variables are set for this process only, so the generic host and ASP.NET Core see
        // the same environment name.
        Environment.SetEnvironmentVariable(DOTNET_ENVIRONMENT, desktopEnvironment.Name, EnvironmentVariableTarget.Process);
        Environment.SetEnvironmentVariable(ASPNETCORE_ENVIRONMENT, desktopEnvironment.Name, EnvironmentVariableTarget.Process);
    }

    public static string GetCommandLineArg(string[] args, string variable)
    {
        string arg;

        if (!TryGetCommandLineArg(args, variable, out arg))
        {
            throw new InvalidOperationException("Missing required command line argument: " + variable);
        }

        return arg;
    }

    /// <summary>
    /// Uses the configuration command-line parser, so --TESTING_ID t1 and TESTING_ID=t1 both give
    /// t1. The key comparison is exact, and a repeated key yields its last value.
    /// </summary>
    public static bool TryGetCommandLineArg(string[] args, string variable, out string variableValue)
    {
        var configuration = new ConfigurationBuilder().AddCommandLine(args).Build();
        var kv = configuration.AsEnumerable().FirstOrDefault(x => x.Key == variable);

        variableValue = kv.Value;

        // A missing key gives the default pair, whose Key is null, so the method returns false and
        // the value is null.
        return kv.Key != null;
    }

    public static void InvariantCulture()
    {
        // Applies to threads that have not set their own culture, so number and date formatting
        // becomes culture-independent.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
    }

    public static void GrantEveryoneAccess(string path)
    {
        // Does nothing off Windows, or when the path is neither an existing file nor an existing
        // directory.
        if (OperatingSystem.IsWindows())
        {
            var everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            if (File.Exists(path))
            {
                // It's a file, add write access
                var fileInfo = new FileInfo(path);
                var accessControl = fileInfo.GetAccessControl();
                accessControl.AddAccessRule(new FileSystemAccessRule(everyoneSid, FileSystemRights.Modify, AccessControlType.Allow));
                fileInfo.SetAccessControl(accessControl);
            }
            else if (Directory.Exists(path))
            {
                // It's a directory, add write access
                var directoryInfo = new DirectoryInfo(path);
                var accessControl = directoryInfo.GetAccessControl();
                // InheritOnly gives the Modify right to child folders and files through
                // inheritance, but not to the directory itself.
                accessControl.AddAccessRule(new FileSystemAccessRule(everyoneSid, FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                directoryInfo.SetAccessControl(accessControl);
            }
        }
    }
}
