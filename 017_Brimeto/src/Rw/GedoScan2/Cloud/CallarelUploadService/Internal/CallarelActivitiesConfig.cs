using System.Text.Json;

namespace Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.Internal;

static class CallarelActivitiesConfig
{
    public const string EnvSuffix = "";


    private static string ConfigFilePath => Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramData%"),
        "Brimeto", "Brimeto.Callarel.Activities.API", "config.json");


    internal static Uri ReadServiceUrl()
    {
        var cp = ConfigFilePath;
        if (!File.Exists(cp))
        {
            throw new FileNotFoundException(cp, cp);
        }

        var t = File.ReadAllText(cp);
        var c = JsonSerializer.Deserialize<Dictionary<string, string>>(t) ??
                throw new InvalidDataException(t);
        if (!c.TryGetValue("url", out var u))
        {
            throw new InvalidDataException(t);
        }

        var url = new Uri(u);
        return url;
    }
}
