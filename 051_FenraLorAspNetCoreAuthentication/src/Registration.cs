/*
 * Registers the bearer authentication at startup. It binds the settings, shares one memory cache
 * and the two validators as singletons, chooses staging or production endpoints, and picks the
 * handler and scheme. The settings are read once through a temporary service provider, so every
 * choice here is fixed when the app starts. UseBrimetoAuthentication only adds the standard
 * authentication middleware.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Brimeto.ID;
using FenraLor.AspNetCore.Authentication.TokenValidators;


namespace FenraLor.AspNetCore.Authentication
{
    public static class Registration
    {
        public static AuthenticationBuilder AddBrimetoAuthentication(this IServiceCollection services, IConfiguration configuration)
        {

            services.AddHttpContextAccessor();
            services.AddSingleton<AuthenticationSettings>(x =>
            {
                var settings = new AuthenticationSettings();
                configuration.GetSection(AuthenticationSettings.SettingName).Bind(settings);
                return settings;
            });

            // Building a provider here resolves the settings early so that the branches below can
            // use them.
            var settings = services.BuildServiceProvider().GetService<AuthenticationSettings>()!;

            // The handlers cache tickets and admin-mode sub values in this one instance, keyed by
            // raw token strings.
            services
                .AddSingleton<IMemoryCache, MemoryCache>();
            services
                .AddSingleton<TIDV4TokenValidator>();
            services
                .AddSingleton<ConnectShareTokenValidator>();

            services.AddSingleton<IEndpointProvider>(settings.IsStaging ? OpenIdEndpointProvider.Staging : OpenIdEndpointProvider.Production);

            if (settings.RegisterHttpContextTokenProvider)
            {
                services.AddSingleton<ITokenProvider, HttpContextTokenProvider>();
            }


            // Admin mode plus id tokens selects the admin handler under "Brimeto-IdToken", and
            // admin mode alone uses "Brimeto-AccessToken". Id tokens alone use the plain handler
            // under "Brimeto-IdToken", and otherwise the plain handler runs under
            // "Brimeto-AccessToken". Each scheme is also made the default.
            if (settings.UseAdminTokenHandler && settings.UseIdToken)
            {

                return services
                    .AddAuthentication("Brimeto-IdToken")
                    .AddScheme<BrimetoBearerAuthenticationHandlerOptions, BrimetoAdminTokenHandler>("Brimeto-IdToken", "TID Bearer id_token", o =>
                    {
                        o.IsIdToken = settings.UseIdToken;
                        // An unset header name falls back to "X-AtlasUserToken", the same as the
                        // options default.
                        o.AdditionalUserTokenHeader = settings.AdditionalUserTokenHeader ?? "X-AtlasUserToken";
                    });
            }
            else if (settings.UseAdminTokenHandler)
            {
                return services
                   .AddAuthentication("Brimeto-AccessToken")
                   .AddScheme<BrimetoBearerAuthenticationHandlerOptions, BrimetoAdminTokenHandler>("Brimeto-AccessToken", "TID Bearer access_token", o =>
                   {
                       o.AdditionalUserTokenHeader = settings.AdditionalUserTokenHeader ?? "X-AtlasUserToken";
                   });
            }
            else if (settings.UseIdToken)
            {
                return services
                    .AddAuthentication("Brimeto-IdToken")
                    .AddScheme<BrimetoBearerAuthenticationHandlerOptions, BrimetoTokenHandler>("Brimeto-IdToken", "TID Bearer id_token", o =>
                    {
                        o.IsIdToken = settings.UseIdToken;
                    });
            }
            else
            {
                return services
                    .AddAuthentication("Brimeto-AccessToken")
                    .AddScheme<BrimetoBearerAuthenticationHandlerOptions, BrimetoTokenHandler>("Brimeto-AccessToken", "TID Bearer access_token", o =>
                    {

                    });
            }
        }

        public static IApplicationBuilder UseBrimetoAuthentication(this IApplicationBuilder app)
        {
            // This must come before authorization in the pipeline so that the principal exists
            // when policies run.
            app.UseAuthentication();
            return app;
        }
    }
}
