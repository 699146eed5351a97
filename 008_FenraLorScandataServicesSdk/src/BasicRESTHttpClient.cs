/*
 * Fetches JSON from the service and deserializes it into objects. Every call builds a fresh
 * HttpClient whose handler throws on non-success statuses, optionally through a Polly retry
 * policy. It applies the timeout, and the client is disposed with the response once the body is
 * read.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Polly;
using Polly.Extensions.Http;
using Brimeto.ID;

namespace FenraLor.ScandataServices.Sdk
{
    internal class BasicRESTHttpClient
    {
        private readonly ClientOptions options;

        public BasicRESTHttpClient(ClientOptions options)
        {
            this.options = options;
        }

        /// <summary>
        /// Rebuilt on each access; camel-cases properties and enums, omits nulls on write, and the
        /// false flag makes integer enum values fail to read.
        /// </summary>
        public JsonSerializerSettings SerializerSettings => new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            Converters = new JsonConverter[]
            { new StringEnumConverter(new CamelCaseNamingStrategy(), false) },
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        private async Task<HttpClient> GetHttpClient()
        {
            //Microsoft suggests that the client should be recycled to avoid DNS issues, so we create a new one for each request.
            //See https://github.com/aspnet/AspNetKatana/issues/117

            HttpMessageHandler defaultHandler = new EnsureSuccessfulHttpHandler
            {
                InnerHandler = new HttpClientHandler()
            };

           var httpClientProvider = new BearerTokenHttpClientProvider(new FixedTokenProvider(""), options.BaseUri);
            httpClientProvider.SetHttpMessageHandler(defaultHandler);

            // When Retries is null, the plain checking handler set above is the one used.
            if (options.Retries != null)
            {
                // Retries transient failures (network errors, 5xx, 408) up to Retries times at a
                // fixed interval. A zero RetryInterval means 30 seconds, so Retries = 3 adds up to
                // 90 seconds of waiting.
                var policy = HttpPolicyExtensions.HandleTransientHttpError()
                    .WaitAndRetryAsync(options.Retries.Value, retryAttempt => options.RetryInterval == TimeSpan.Zero ? TimeSpan.FromSeconds(30) : options.RetryInterval);

                HttpMessageHandler retryHandler = new EnsureSuccessfulHttpPolicyHandler(policy)
                {
                    InnerHandler = new HttpClientHandler()
                };

                httpClientProvider.SetHttpMessageHandler(retryHandler);
            }

            var client = await httpClientProvider.RetrieveClient();
            // Zero leaves the client's own timeout unchanged.
            if (options.CommandTimeout != TimeSpan.Zero)
            {
                client.Timeout = options.CommandTimeout;
            }

            return client;
        }


        public async Task<T> GetItem<T>(Uri route)
        {
            using (var client = await GetHttpClient())
            using (var response = await client.GetAsync(route))
            {
                // Failed statuses have already thrown in the handler, so only success bodies are
                // deserialized.
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync(), SerializerSettings);
            }
        }
    }
}
