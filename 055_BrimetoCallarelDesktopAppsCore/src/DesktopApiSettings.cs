/*
 * Settings for the local API host. After the base class creates its folders, initialization
 * ensures config.json under ProgramDataPath holds a localhost URL. When no readable URL exists, it
 * picks a port with OpenPortCalculator starting from PreferredPort. The port and the OAuth
 * redirect address are always derived by reading that file back, so all readers share one address.
 */
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace Brimeto.Callarel.DesktopApps.Core;

public class DesktopApiSettings : DesktopAppSettings, IDesktopApiSettings
{
    /// <summary>
    /// The semaphore is static, so it serializes URL writes across every instance in this process,
    /// but not across processes.
    /// </summary>
    private static SemaphoreSlim semaphore = new(1);

    internal const string ConfigFileName = "config.json";
    private const string localhost = "http://localhost";

    public override async Task InitializeEnvironmentAsync()
    {
        await base.InitializeEnvironmentAsync();

        // This runs after the base folders exist, because the file goes into ProgramDataPath.
        await WriteUrlAsync();
    }

    public string Version { get; private set; }
    public int PreferredPort { get; private set; }

    public async Task<int> GetPortAsync()
    {
        var url = await GetUrlAsync();

        return url.Port;
    }

    public async Task<Uri> GetUrlAsync()
    {
        var apiUrl = await DesktopApiSettingsReader.ReadUrlAsync(ConfigFilePath);

        return apiUrl;
    }

    public async Task<Uri> GetRedirectUrlAsync()
    {
        var url = await GetUrlAsync();

        return new Uri(url, "/oauth2-redirect.html");
    }

    private string ConfigFilePath
    {
        get
        {
            return Path.Combine(ProgramDataPath, ConfigFileName);
        }
    }

    private string BuildUrl(int port)
    {
        return $"{localhost}:{port}";
    }

    private async Task WriteUrlAsync()
    {
        try
        {
            // Any read failure leads to writing a new URL: a missing file, bad JSON or a missing
            // url key. A missing file fails at once, but an unreadable existing file first costs
            // three read attempts and two one-second waits.
            await GetUrlAsync();
        }
        catch
        {
            try
            {
                await semaphore.WaitAsync();

                var calculator = new OpenPortCalculator();
                var port = calculator.Calculate(PreferredPort);

                var url = BuildUrl(port);

                var dict = new Dictionary<string, string>
                {
                    { "url", url }
                };

                var json = JsonSerializer.Serialize(dict);

                var filePath = ConfigFilePath;
                int maxRetries = 3;
                int delayMilliseconds = 1000;
                int attempt = 0;

                // Up to three write attempts are made, one second apart, and the third failure
                // rethrows. A successful write leaves the loop through break after the writer has
                // been disposed.
                while (attempt < maxRetries)
                {
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                        using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                        using (var writer = new StreamWriter(fileStream))
                        {
                            await writer.WriteAsync(json);
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (attempt < maxRetries - 1)
                        {
                            await Task.Delay(delayMilliseconds);
                            Console.WriteLine($"Retry {attempt} to write the URL.");
                        }
                        else
                        {
                            throw;
                        }
                    }
                    attempt++;
                }
            }
            finally
            {
                semaphore.Release();
            }
        }
    }

    public X509Certificate2? GetCertificate()
    {
        return null;
    }
}
