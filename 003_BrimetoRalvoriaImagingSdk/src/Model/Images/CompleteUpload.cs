/*
 * Request body listing each uploaded part's Etag with its optional part number; Parts may be null.
 */
using System.Text.Json.Serialization;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images
{
    public class CompleteUpload
    {
        public CompleteUploadPart[]? Parts { get; set; }
    }

    public class CompleteUploadPart
    {
        public string Etag { get; set; }
        public int? PartNumber { get; set; }
    }
}
