/*
 * Offers process-level helpers. One reads the published version from a manifest beside the
 * executable. The others open an e-mail draft through a mailto link, or through a MapiSend.exe
 * helper when files must be attached, falling back to the link.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Brimeto.Rw.Wpf.Core;

public static class Utilities
{
    public static Version GetPublishedVersion()
    {
        var assembly = Assembly.GetEntryAssembly();
        // Could happen in Unit Tests
        if (assembly == null)
		    return new Version(1, 0);
        var exeFullName = assembly.Location;
        const string DLLExtension = ".dll";
        const string EXEExtension = ".exe";
        // The entry assembly may be a .dll, so App.dll maps to App.exe, and the manifest is looked
        // up as App.exe.manifest.
        if (exeFullName.EndsWith(DLLExtension))
            exeFullName = exeFullName[..^DLLExtension.Length] + EXEExtension;
        
        var manifestFileName = exeFullName + ".manifest";
        const string manifestNamespace = "urn:schemas-microsoft-com:asm.v1";

        if (File.Exists(manifestFileName))
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(manifestFileName);
            var nm = new XmlNamespaceManager(xmlDoc.NameTable);
            nm.AddNamespace("asmv1", manifestNamespace);
            
            // Reads the version attribute of assemblyIdentity in the asm.v1 namespace; without it,
            // the assembly version is returned.
            var publishVersionNode = xmlDoc.SelectSingleNode("/asmv1:assembly/asmv1:assemblyIdentity/@version", nm);

            if (publishVersionNode is not null && publishVersionNode.Value is not null)
                return new Version(publishVersionNode.Value);
        }

        // As a last fallback, we use the assembly version
        return assembly.GetName().Version!;
    }

    public static void SendMail(string to, string subject)
    {
        // The shell opens the mailto link with the registered handler. When a process is returned,
        // the call blocks until it exits.
        using var p = Process.Start(new ProcessStartInfo("mailto:" + to + "?" + "subject=" + subject) { UseShellExecute = true });
        if (p == null)
            return;
        p.WaitForExit();
    }

    public static void SendMail(string to, string subject, string body)
    {
        ArgumentNullException.ThrowIfNull(body);
        // Line breaks are normalised to CRLF and the body is percent-encoded, so each CRLF becomes
        // one %0D%0A; the subject goes in unencoded.
        body = Uri.EscapeDataString(body.Replace("\r\n", "\n").Replace("\n", "\r\n"));
        using var p = Process.Start(new ProcessStartInfo($"mailto:{to}?subject={subject}&body={body}") { UseShellExecute = true });
        if (p == null)
            return;
        p.WaitForExit();
    }

    public static void SendMail(string to, string subject, string body, params FileInfo[] attachments)
    {
        ArgumentNullException.ThrowIfNull(body);

        var assembly = Assembly.GetEntryAssembly() ?? typeof(Utilities).Assembly;
        var assemblyFile = new FileInfo(assembly.Location);
        var baseDir = assemblyFile.Directory ?? new DirectoryInfo(".");
        var mapiPath = Path.Combine(baseDir.FullName, "MapiSend.exe");

        // If the helper is missing or there are no attachments, the mailto overload is used and no
        // files are attached.
        if (!File.Exists(mapiPath) || attachments == null || attachments.Length == 0)
        {
            SendMail(to, subject, body);
            return;
        }

        List<string> arguments =
        [
            "-t", to, "-s", subject, "-b", body, "-a",
        ];
        
        foreach (var fi in attachments)
        {
            arguments.Add(fi.FullName);
        }
        
        var startInfo = new ProcessStartInfo(mapiPath) { CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden };
        foreach (var argument in arguments)
            startInfo.ArgumentList.Add(argument ?? string.Empty);

        var retVal = 0;
        using (var p = Process.Start(startInfo))
        {
            if (p != null)
            {
                p.WaitForExit();
                retVal = p.ExitCode;
            }
        }

        // A nonzero exit code falls back to the mailto link without attachments. If no process was
        // returned, the code stays zero.
        if (retVal != 0)
            SendMail(to, subject, body);
    }
}
