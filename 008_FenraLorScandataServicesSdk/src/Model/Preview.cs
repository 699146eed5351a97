/*
 * Models a preview image by its Id, type, format and download URL.
 */
using System;

namespace FenraLor.ScandataServices.Sdk.Model
{
    public class Preview
    {
        public string Id { get; set; }

        string Type { get; set; }

        string Format { get; set; }

        Uri DownloadUrl { get; set; }
    }
}
