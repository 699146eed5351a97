/*
 * Same part-list shape as CompleteUpload, in separate types; Parts and PartNumber may be null.
 */
namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images
{
    public class TilesetCompleteUpload
    {
        public TilesetCompleteUploadPart[]? Parts { get; set; }
    }

    public class TilesetCompleteUploadPart
    {
        public string Etag { get; set; }
        public int? PartNumber { get; set; }
    }
}
