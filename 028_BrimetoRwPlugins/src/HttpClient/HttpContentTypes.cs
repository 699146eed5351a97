/*
 * String constants for HTTP Content-Type values, so callers share one spelling of text, JSON, XML,
 * binary and archive types.
 */
namespace Brimeto.Rw.Plugins.HttpClient
{
    public static class HttpContentTypes
    {
        public const string TextPlain = "text/plain";
        public const string Json = "application/json";
        public const string Xml = "application/xml";
        public const string Binary = "application/octet-stream";

        public const string Gzip = "application/gzip";
        public const string Zip = "application/zip";
    }
}
