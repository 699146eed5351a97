/*
 * Creates gRPC-Web channels in which every call carries a bearer token and a user key header. The
 * interceptor fetches the token from the provider on each call. The user key is computed once per
 * process by the static constructor. Calls go over HTTP/1.1 through GrpcWebHandler.
 */
using System.Net;
using Grpc.Core;
using Grpc.Net.Client;
using Grpc.Net.Client.Web;
using Brimeto.ID;

namespace Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.Internal;

internal static class GrpcChannelTools
{
    /// <summary>
    /// Set once by the static constructor. An exception there surfaces as
    /// TypeInitializationException on first use of the class.
    /// </summary>
    private static readonly string CallarelWindowsUserKey;

    internal static GrpcChannel CreateChannel(Uri address, ITokenProvider tokenProvider)
    {
        var jwt = CallCredentials.FromInterceptor(async (context, metadata) =>
        {
            // CancellationToken.None means token retrieval is not cancelled together with the
            // call.
            var accessToken = await tokenProvider.RetrieveTokenAsync(CancellationToken.None);
            metadata.Add("Authorization", "Bearer " + accessToken.Token);
            metadata.Add("x-windows-user-key", CallarelWindowsUserKey);
            return;
        });

        var options = new GrpcChannelOptions
        {
            Credentials = ChannelCredentials.Create(ChannelCredentials.Insecure, jwt),
            // NOTE: we are using the GrpcWebHandler API, we need to allow calls to be made with the set `ChannelCredentials`.
            UnsafeUseInsecureChannelCallCredentials = true,
            HttpHandler = new GrpcWebHandler(new HttpClientHandler())
            {
                GrpcWebMode = GrpcWebMode.GrpcWeb
            },
            HttpVersion = HttpVersion.Version11
        };

        return GrpcChannel.ForAddress(address, options);
    }


    static GrpcChannelTools()
    {
        CallarelWindowsUserKey = CreateCallarelHeaderUserKey();
    }


    private static string CreateCallarelHeaderUserKey()
    {
        // Encrypting is a workaround until access via sockets is implemented without tokens
        try
        {
            var userInfo = Environment.UserDomainName + "\\" + Environment.UserName;

            using var aes = System.Security.Cryptography.Aes.Create();

            aes.Key = [
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00
            ];

            aes.IV =
            [
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00
            ];

            using var enc = aes.CreateEncryptor(aes.Key, aes.IV);
            using var ms = new MemoryStream();

            using (var cs = new System.Security.Cryptography.CryptoStream(
                       ms, enc, System.Security.Cryptography.CryptoStreamMode.Write))
            {
                // Closing the writer closes the CryptoStream, which writes the final padded block
                // into ms. ToArray must therefore run after these blocks end.
                using (var sw = new StreamWriter(cs))
                {
                    sw.Write(userInfo);
                }
            }

            var translatedData = ms.ToArray();
            return Convert.ToBase64String(translatedData);
        }
        catch (Exception e)
        {
            throw new ApplicationException(
                "An error occurred while encrypting the user information.", e);
        }
    }
}
