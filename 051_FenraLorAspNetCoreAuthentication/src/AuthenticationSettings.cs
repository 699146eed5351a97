/*
 * Holds values bound from the "AuthenticationSettings" configuration section; registration reads
 * them once at startup to pick the handler, scheme and endpoints, and the handlers read the client
 * credentials and user lists.
 */
namespace FenraLor.AspNetCore.Authentication
{
    public class AuthenticationSettings
    {
        public static string SettingName => "AuthenticationSettings";

        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string ApplicationName { get; set; }
        public bool IsStaging { get; set; }

        public string ConnectAPIBaseUrl { get; set; }

        public string[] SuperUsers { get; set; }
        public string[] PowerUsers { get; set; }

        public bool UseIdToken { get; set; }

        public bool RegisterHttpContextTokenProvider { get; set; }

        public bool UseAdminTokenHandler { get; set; }

        public string? AdditionalUserTokenHeader { get; set; }



    }
}
