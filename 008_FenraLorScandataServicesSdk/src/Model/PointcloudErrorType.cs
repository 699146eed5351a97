/*
 * Names the kind of failure a point cloud reports, from import and ingestion through export,
 * retiling and conversion. Unknown is the first value and so is the default.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public enum PointcloudErrorType
    {
        Unknown,
        ImportFileFailed,
        MissingPointcloudFile,
        CorruptedPointcloudFile,
        PointcloudIngestionFailed,
        StationIngestionFailed,
        PointcloudExportFailed,
        PointcloudRetileFailed,
        PointcloudConversionFailed
    }
}
