/*
 * Identity core (Brimeto.ID): builds HTTP clients for a service; the caller may set the inner
 * message handler the clients send through.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Brimeto.ID
{
    public interface IHttpClientProvider
    {
        void SetHttpMessageHandler(HttpMessageHandler httpMessageHandler);

        Task<HttpClient> RetrieveClient();
    }
}
