/*
 * Describes the application to the sign-in code: a fixed friendly name plus a version that is
 * required at construction, and a ToString that joins the two.
 */
namespace Brimeto.Rw.GedoScan2.Cloud.Auth;

public sealed class GedoScanOfficeApplicationInfo : IApplicationInfo
{
    public GedoScanOfficeApplicationInfo(Version version)
    {
        Version = version ?? throw new ArgumentNullException(nameof(version));
    }


    public string ApplicationFriendlyName => "Contoso GEDO Scan Office";
    public Version Version { get; }

    /// <summary>
    /// Returns the friendly name, one space, then Version.ToString(), so version 2.1 ends the
    /// string with " 2.1".
    /// </summary>
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder(ApplicationFriendlyName);
        sb.Append(' ');
        sb.Append(Version);
        return sb.ToString();
    }
}
