/*
 * Uppercase HTTP verb strings for requests: GET, PUT, POST and DELETE.
 */
namespace Brimeto.Rw.Plugins.HttpClient
{
    public static class HttpMethods
    {
        public const string Get = "GET";
        public const string Put = "PUT";
        public const string Post = "POST";
        public const string Delete = "DELETE";
    }
}
