/*
 * Describes one point-cloud upload to the Seurat activity and turns it into a
 * CreateExecutionRequest. It also checks a service-provided ActivitySchema against the parameters
 * this code sends and expects back. The Input and Output tables hold each parameter's name,
 * required flag and type. A new parameter must be added both to its table and to that table's All
 * list to be validated.
 */
using System.IO;
using System.Xml.Schema;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.Internal;
using Brimeto.Callarel.Activities;

namespace Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.RealityCapture;

public sealed class BrimetoSeuratUploadRequest
{
    /// <summary>
    /// Two directories are derived from the root: "D:\Scans" gives "D:\Scans\PointClouds" and
    /// "D:\Scans\Alignments". Path.Combine throws if localStorage is null. Other values are stored
    /// unchecked.
    /// </summary>
    public BrimetoSeuratUploadRequest(
        string brimetoConnectProjectId,
        string pointCloudName,
        string localStorage,
        string coordinateSystemCsibBase64,
        string clientApplicationName,
        string clientApplicationVersion,
        bool isDeletePointCloudData,
        bool isContinuousUpload)
    {
        BrimetoConnectProjectId = brimetoConnectProjectId;
        PointCloudName = pointCloudName;
        UploadDataRootDirectory = localStorage;
        CoordinateSystemCsibBase64 = coordinateSystemCsibBase64;
        ClientApplicationVersion = clientApplicationVersion;
        ClientApplicationName = clientApplicationName;
        DeleteFilesAfterUpload = isDeletePointCloudData;
        IsContinuousUpload = isContinuousUpload;
        UploadDataPointCloudsDirectory = Path.Combine(localStorage, "PointClouds");
        UploadDataTracksDirectory = Path.Combine(localStorage, "Alignments");
    }


    public string UploadDataPointCloudsDirectory { get; }
    public string UploadDataTracksDirectory { get; }
    public string BrimetoConnectProjectId { get; }
    public string PointCloudName { get; }
    public string UploadDataRootDirectory { get; }
    public string CoordinateSystemCsibBase64 { get; }
    public string ClientApplicationName { get; }
    public string ClientApplicationVersion { get; }
    public bool DeleteFilesAfterUpload { get; }
    public bool IsContinuousUpload { get; }


    /// <summary>
    /// Lets a request be passed wherever a CreateExecutionRequest is expected. Id and version come
    /// from the constants, and the execution name is the point cloud name.
    /// </summary>
    public static implicit operator CreateExecutionRequest(BrimetoSeuratUploadRequest r)
    {
        var e = new CreateExecutionRequest
        {
            ActivityId = ActivityId,
            ActivityVersion = ActivityVersion,
            IsContinuous = r.IsContinuousUpload,
            Name = r.PointCloudName,

            InputParameters =
            {
                Input.BrimetoConnectProjectId.Create(r.BrimetoConnectProjectId),
                Input.PointCloudName.Create(r.PointCloudName),
                Input.UploadDataRootDirectory.Create(r.UploadDataRootDirectory),
                Input.ClientName.Create(r.ClientApplicationName),
                Input.ClientVersion.Create(r.ClientApplicationVersion),
                Input.DeleteFilesAfterUpload.Create(r.DeleteFilesAfterUpload)
            }
        };

        // Sent only when present: a null or empty value gives six input parameters, any other
        // value gives seven.
        if (!string.IsNullOrEmpty(r.CoordinateSystemCsibBase64))
        {
            var p = Input.CoordinateSystem.Create(r.CoordinateSystemCsibBase64);
            e.InputParameters.Add(p);
        }

        return e;
    }


    /// <summary>
    /// Throws ArgumentException with the schema id when the id is not this activity's, and
    /// XmlSchemaException on any parameter mismatch.
    /// </summary>
    public static void ValidateSchema(ActivitySchema schema)
    {
        ArgumentNullException.ThrowIfNull(schema);

        if (schema.Id != ActivityId)
        {
            throw new ArgumentException(schema.Id);
        }

        // ToDictionary throws ArgumentException if the schema lists a parameter name twice.
        var schemaInputs = schema.InputParameters.ToDictionary(k => k.Name);
        var expectedInputs = Input.All.ToDictionary(k => k.Name, v => v);
        ValidateSchemaParameters(schemaInputs, expectedInputs);

        var schemaOutputs = schema.OutputParameters.ToDictionary(k => k.Name);
        var expectedOutputs = Output.All.ToDictionary(k => k.Name);
        ValidateSchemaParameters(schemaOutputs, expectedOutputs);

        return;

        // Works in two passes. First, each schema parameter is checked: an unknown one is ignored
        // if optional and fatal if required, and a known one must match both flag and type.
        // Second, expected parameters absent from the schema are reported together. Example: a
        // schema adding optional "foo" and omitting "exported_laz_crs" throws "outdated:
        // exported_laz_crs".
        void ValidateSchemaParameters(
            Dictionary<string, ParameterSchema> actual, Dictionary<string, ExecutionParameter> expected)
        {
            foreach (var (k, a) in actual)
            {
                if (!expected.TryGetValue(k, out var e))
                {
                    if (a.Required)
                    {
                        throw new XmlSchemaException("req. input '" + k + "' not found");
                    }

                    continue;
                }

                // Equality is required in both directions, so loosening or tightening either flag
                // is rejected.
                if (e.Required != a.Required)
                {
                    throw new XmlSchemaException("input '" + k + "' is " + (a.Required ? "req." : "opt."));
                }

                if (a.Type != e.Type)
                {
                    throw new XmlSchemaException(a.Type.ToString());
                }
            }

            var outdated = expected.Where(p => !actual.ContainsKey(p.Key)).Select(p => p.Key).ToArray();
            if (outdated.Length > 0)
            {
                throw new XmlSchemaException("outdated: " + string.Join(", ", outdated));
            }
        }
    }


    public const string ActivityId = "47e44786-4b38-4eba-ba78-7b013691845a";
    public const int ActivityVersion = 1;


    public static class Input
    {
        public static readonly ExecutionParameter BrimetoConnectProjectId = new("connect_project_id", true,
            ParameterType.String);

        public static readonly ExecutionParameter PointCloudName = new("publish_name", true, ParameterType.String);

        public static readonly ExecutionParameter UploadDataRootDirectory =
            new("upload_data_root_directory", true, ParameterType.String);

        public static readonly ExecutionParameter CoordinateSystem = new("exported_laz_crs", false,
            ParameterType.String);

        public static readonly ExecutionParameter ClientName = new("client_name", true, ParameterType.String);
        public static readonly ExecutionParameter ClientVersion = new("client_version", true, ParameterType.String);

        public static readonly ExecutionParameter DeleteFilesAfterUpload = new("delete_files_after_upload", false,
            ParameterType.Bool);


        /// <summary>
        /// Lists all seven inputs for validation. A parameter left out here that the schema
        /// requires is reported as not found.
        /// </summary>
        internal static IEnumerable<ExecutionParameter> All
        {
            get
            {
                yield return BrimetoConnectProjectId;
                yield return PointCloudName;
                yield return UploadDataRootDirectory;
                yield return CoordinateSystem;
                yield return ClientName;
                yield return ClientVersion;
                yield return DeleteFilesAfterUpload;
            }
        }
    }


    /// <summary>
    /// Parameters the activity must report back; in this file they are used only for schema
    /// validation.
    /// </summary>
    public static class Output
    {
        public static readonly ExecutionParameter PointCloudId =
            new("point_cloud_id", true, ParameterType.String);

        public static readonly ExecutionParameter ConnectProjectName =
            new("connect_project_name", true, ParameterType.String);

        public static readonly ExecutionParameter ConnectUri =
            new("view_in_connect_url", true, ParameterType.String);

        public static readonly ExecutionParameter UploadedAlignments =
            new("uploaded_alignments", false, ParameterType.StringArray);

        public static readonly ExecutionParameter IngestionId =
            new("ingestion_id", true, ParameterType.String);


        /// <summary>
        /// The five outputs compared against the schema's OutputParameters.
        /// </summary>
        internal static IEnumerable<ExecutionParameter> All

        {
            get
            {
                yield return PointCloudId;
                yield return ConnectProjectName;
                yield return ConnectUri;
                yield return UploadedAlignments;
                yield return IngestionId;
            }
        }
    }
}
