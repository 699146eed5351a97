/*
 * Reads the local API address from the JSON config file. Read failures are retried, so a reader
 * can overlap a writer.
 */
using System.Text.Json;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.DesktopApps.Core;

public static class DesktopApiSettingsReader
{
    public static async Task<Uri> ReadUrlAsync(string configFilePath)
    {
        configFilePath.Guard(nameof(configFilePath));

        // A missing file fails at once without retries, because only environment initialization
        // creates it.
        if (!File.Exists(configFilePath))
        {
            throw new InvalidOperationException("The environment has not been initialized. The environment must be initialized first.");
        }

        int maxRetries = 3;
        int delayMilliseconds = 1000;
        int attempt = 0;

        while (attempt < maxRetries)
        {
            try
            {
                // FileShare.ReadWrite lets this open succeed while a writer still holds the file
                // with read sharing.
                using var fileStream = new FileStream(configFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var reader = new StreamReader(fileStream);
                var json = await reader.ReadToEndAsync();
                var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(json);

                return new Uri(dict["url"]);
            }
            catch (Exception ex)
            {
                if (attempt < maxRetries - 1)
                {
                    await Task.Delay(delayMilliseconds);
                    Console.WriteLine($"Retry {attempt} to read the URL.");
                }
                else
                {
                    throw;
                }
            }
            attempt++;
        }

        throw new InvalidOperationException("Failed to read the URL after multiple attempts.");

    }
}
