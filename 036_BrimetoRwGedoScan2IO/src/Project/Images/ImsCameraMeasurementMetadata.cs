/*
 * Stores the parent IMS measurement name, the synchronization name and the camera geometry of a
 * camera measurement as indented JSON, written and read with System.Text.Json.
 */
using System.IO;
using System.Text.Json;
using Brimeto.Rw.Core.Devices.Cameras;

namespace Brimeto.Rw.GedoScan2.IO.Project.Images
{
    public sealed class ImsCameraMeasurementMetadata
    {
        public const string DefaultFileName = "ImsCameraMeasurementMetadata.json";

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true
        };

        public string ImsParentMeasurement { get; set; }

        public string ImsSynchronizationName { get; set; }

        public CameraGeometry CameraGeometry { get; set; }

        public static void Write(ImsCameraMeasurementMetadata obj, string fileName)
        {
            // File.Create truncates an existing file, so a write fully replaces earlier metadata;
            // public properties are written under their own names.
            using (var stream = File.Create(fileName))
            {
                JsonSerializer.Serialize(stream, obj, JsonOptions);
            }
        }

        public static ImsCameraMeasurementMetadata Read(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                // Properties missing from the file stay at their default values, and a file
                // holding the JSON literal null returns null.
                return JsonSerializer.Deserialize<ImsCameraMeasurementMetadata>(stream, JsonOptions);
            }
        }
    }
}
