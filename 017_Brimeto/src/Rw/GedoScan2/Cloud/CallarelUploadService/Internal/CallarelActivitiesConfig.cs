/*
 * Reads the activities service address from a JSON config file under ProgramData. The file must be
 * a flat object of string values with a "url" key.
 */
using System.Text.Json;

namespace Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.Internal;

static class CallarelActivitiesConfig
{
    public const string EnvSuffix = "";


    private static string ConfigFilePath => Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramData%"),
        "Brimeto", "Brimeto.Callarel.Activities.API", "config.json");


    internal static Uri ReadServiceUrl()
    {
        var configFilePath = ConfigFilePath;
        if (!File.Exists(configFilePath))
        {
            throw new FileNotFoundException(configFilePath, configFilePath);
        }

        var json = File.ReadAllText(configFilePath);
        // Deserialize returns null for the JSON literal null, hence the throw. A non-string value
        // makes Deserialize throw JsonException.
        var settings = JsonSerializer.Deserialize<Dictionary<string, string>>(json) ??
                throw new InvalidDataException(json);
        if (!settings.TryGetValue("url", out var urlText))
        {
            throw new InvalidDataException(json);
        }

        // new Uri throws UriFormatException for relative or malformed text.
        return new Uri(urlText);
    }
}
