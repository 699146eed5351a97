/*
 * Models a preview image by its Id, type, format and download URL.
 */
using System;

namespace FenraLor.ScandataServices.Sdk.Model
{
    public class Preview
    {
        public string Id { get; set; }

        public string Type { get; set; }

        public string Format { get; set; }

        public Uri DownloadUrl { get; set; }
    }
}
