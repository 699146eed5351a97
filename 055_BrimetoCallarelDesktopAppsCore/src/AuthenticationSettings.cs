/*
 * Holds an application's sign-in settings. The consumer key is kept as the stored Base64
 * ciphertext and decrypted on every read with the resource key and IV. The staging flag picks
 * which OpenID endpoint set is returned.
 */
namespace Brimeto.Callarel.DesktopApps.Core;

public class AuthenticationSettings : IAuthenticationSettings
{
    string _consumerKey;

    public string ConsumerKey
    {
        // A null stored key makes this getter throw, because the Base64 conversion in Decrypt does
        // not accept null.
        get { return DesktopEncryption.Decrypt(_consumerKey, DesktopResourceEncryptionKeys.GetKey(), DesktopResourceEncryptionKeys.GetIV()); }
        private set { _consumerKey = value; }
    }

    string _applicationName;
    public string ApplicationName { get { return _applicationName; } private set { _applicationName = value; } }

    bool _isStaging;
    public bool IsStaging { get { return _isStaging; } private set { _isStaging = value; } }
    
    public Brimeto.ID.IEndpointProvider EndpointProvider
    {
        get 
        {
            if (IsStaging)
                return Brimeto.ID.OpenIdEndpointProvider.Staging;
            return Brimeto.ID.OpenIdEndpointProvider.Production;
        }
    }
}
