/*
 * Sends authenticated JSON requests to the service and converts the responses. Each request builds
 * a fresh HttpClient through GetHttpClient, which layers a bearer-token provider, a
 * success-checking handler, an optional transient-error retry policy, a timeout and client
 * identification headers. GetItem, PostItem, PutItem and the delete methods then dispose that
 * client after one call. All bodies use the camelCase settings from SerializerSettings, and routes
 * resolve against the given base URI or options.BaseUri.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Polly;
using Polly.Extensions.Http;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Brimeto.ID;
using FenraLor.ScandataServices.Sdk.Model;

namespace FenraLor.ScandataServices.Sdk
{
    internal class RESTHttpClient
    {

        private readonly ITokenProvider tokenProvider;
        private readonly SdkVersionInfo sdkVersionInfo;
        protected readonly ClientOptions options;


        public RESTHttpClient(ITokenProvider tokenProvider, ClientOptions options, SdkVersionInfo sdkVersionInfo)
        {
            // Both values go into headers on every request, so missing values fail at construction
            // rather than on each call.
            if (string.IsNullOrWhiteSpace(options.ClientName))
                throw new ConfigurationErrorsException("ClientName is required.");
            if (string.IsNullOrWhiteSpace(options.ClientVersion))
                throw new ConfigurationErrorsException("ClientVersion is required.");

            this.tokenProvider = tokenProvider;
            this.options = options;
            this.sdkVersionInfo = sdkVersionInfo;
        }

        /// <summary>
        /// Builds a new settings object on each access. Enums are written and read as camelCase
        /// strings with integer values rejected, and null properties are left out.
        /// </summary>
        public JsonSerializerSettings SerializerSettings =>
            new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.None,
                Converters = new List<JsonConverter>() { new StringEnumConverter(new CamelCaseNamingStrategy(), false) },
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

        private async Task<HttpClient> GetHttpClient(Uri baseUri = null)
        {
            // A null baseUri falls back to the configured one, so ProjectsClient callers can
            // target a regional server instead.
            var bearerHandler = new BearerTokenHttpClientProvider(tokenProvider, baseUri ?? options.BaseUri);
            bearerHandler.SetHttpMessageHandler(new EnsureSuccessfulHttpHandler   // 400s
            {
                InnerHandler = new HttpClientHandler()
            });

            if (options.Retries != null)
            {
                // Example: Retries = 3 with RetryInterval zero gives up to three retries of 5xx,
                // 408 or network failures, each after 30 seconds; a non-zero interval replaces the
                // 30 seconds.
                bearerHandler.SetHttpMessageHandler(
                    new EnsureSuccessfulHttpPolicyHandler(
                        HttpPolicyExtensions
                            .HandleTransientHttpError()
                            .WaitAndRetryAsync<HttpResponseMessage>(options.Retries.

                            Value, retryAttempt =>
                            options.RetryInterval == TimeSpan.Zero ? TimeSpan.FromSeconds(30) : options.RetryInterval)
                        )
                    {
                        InnerHandler = new HttpClientHandler()
                    });
            }



            var client = await bearerHandler.RetrieveClient();

            // A zero CommandTimeout keeps HttpClient's default timeout.
            if (options.CommandTimeout != TimeSpan.Zero)
            {
                client.Timeout = options.CommandTimeout;
            }

            var userAgent = $"{options.ClientVersion} (SDK {sdkVersionInfo.Version})";

            client.DefaultRequestHeaders.Add("Brimeto-FieldSystems-ClientName", options.ClientName);
            client.DefaultRequestHeaders.Add("Brimeto-FieldSystems-ClientVersion", userAgent);

            return client;
        }

        public async Task<T> GetItem<T>(Uri route, Uri baseUri = null)
        {
            using (var client = await GetHttpClient(baseUri))
            using (var response = await client.GetAsync(route))
            {
                // The body is read fully as text and then deserialized with SerializerSettings.
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync(), SerializerSettings);
            }
        }

        public async Task<Result> PostItem<T, Result>(Uri route, T item, Uri baseUri)
        {
            using (var client = await GetHttpClient(baseUri))
            {
                HttpResponseMessage response;

                // A string item is taken as ready-made JSON and sent unchanged; anything else is
                // serialized first, so a string is never quoted a second time.
                if (item is string)
                    response = await client.PostAsync(route, new StringContent(item as string, Encoding.UTF8, "application/json"));
                else
                    response = await client.PostAsync(route, new StringContent(JsonConvert.SerializeObject(item, SerializerSettings), Encoding.UTF8, "application/json"));

                return JsonConvert.DeserializeObject<Result>(await response.Content.ReadAsStringAsync(), SerializerSettings);
            }
        }

        public async Task<Result> PutItem<T, Result>(Uri route, T item, Uri baseUri)
        {
            using (var client = await GetHttpClient(baseUri))
            {
                HttpResponseMessage response;

                // Follows the same string rule as PostItem.
                if (item is string)
                    response = await client.PutAsync(route, new StringContent(item as string, Encoding.UTF8, "application/json"));
                else
                    response = await client.PutAsync(route, new StringContent(JsonConvert.SerializeObject(item, SerializerSettings), Encoding.UTF8, "application/json"));

                return JsonConvert.DeserializeObject<Result>(await response.Content.ReadAsStringAsync(), SerializerSettings);
            }
        }

        public async Task<HttpStatusCode> DeleteItem(Uri route, Uri baseUri)
        {
            using (var client = await GetHttpClient(baseUri))
            using (var response = await client.DeleteAsync(route))
            {
                // Only the status is kept; any response body is discarded.
                return response.StatusCode;
            }
        }

        public async Task<HttpStatusResult> DeleteItemResult(Uri route, Uri baseUri)
        {
            using (var client = await GetHttpClient(baseUri))
            using (var response = await client.DeleteAsync(route))
            {
                // Makes the same request as DeleteItem, wrapped in HttpStatusResult for callers
                // that expect a result object.
                return new HttpStatusResult { StatusCode = response.StatusCode };
            }
        }
    }

}
