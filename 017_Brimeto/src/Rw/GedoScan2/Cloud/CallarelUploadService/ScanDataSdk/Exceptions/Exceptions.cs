/*
 * Two exceptions raised when loading a project quota. Both name the project and wrap the SDK
 * error.
 */
using System.Text.RegularExpressions;

namespace Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.ScanDataSdk.Exceptions;

public sealed partial class RealityCaptureAccountNotAllowedException : ApplicationException
{
    public RealityCaptureAccountNotAllowedException(BrimetoConnectProject project, Exception inner)
        : base(BuildMessage(project), inner)
    {
    }


    /// <summary>
    /// The message spans lines using the platform newline and embeds the project id twice.
    /// </summary>
    private static string BuildMessage(BrimetoConnectProject project)
    {
        return $"Account not allowed for project {project.Name} ({project.Id}).{Environment.NewLine}" +
               $"For more details visit {Environment.NewLine}" +
               $"https://web.connect.brimeto.com/projects/{project.Id}/settings/details";
    }


    /// <summary>
    /// Null never matches. The pattern ignores case and each dot accepts any character but newline,
    /// so "Account not allowed" and "ACCOUNT_NOT_ALLOWED" both match, even inside a longer message.
    /// </summary>
    public static bool IsMatch(string? message)
    {
        return message is not null && AccountNotAllowedRegEx().IsMatch(message);
    }


    [GeneratedRegex("account.not.allowed", RegexOptions.IgnoreCase)]
    private static partial Regex AccountNotAllowedRegEx();
}

public sealed class RealityCaptureQuotaRequestException : ApplicationException
{
    public RealityCaptureQuotaRequestException(BrimetoConnectProject project, Exception inner)
        : base($"Failed to get quota for project {project.Name} ({project.Id})", inner)
    {
    }
}
