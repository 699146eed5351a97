/*
 * Registers the identity services as singletons: application info built from the published
 * version, the authentication settings, the authentication service and the view model.
 * ITokenProvider resolves to the same authentication service instance, so token consumers and the
 * sign-in control share one login state.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Brimeto.ID;
using Brimeto.Rw.GedoScan2.Cloud;
using Brimeto.Rw.GedoScan2.Cloud.Auth;


namespace Brimeto.Rw.GedoScan2.Ui.Cloud.TID
{
	public static class ServiceConfiguration
	{
		public static void AddBrimetoIdentity(this IServiceCollection services, HostBuilderContext ctx)
		{
			if (services == null || ctx == null)
			{
				throw new ArgumentNullException(services == null ? nameof(services) : nameof(ctx));
			}
			
			services.AddSingleton<IApplicationInfo>(
				new GedoScanOfficeApplicationInfo(
					version: Wpf.Core.Utilities.GetPublishedVersion()));
			
			services.AddSingleton<IBrimetoAuthenticationServiceSettings, GedoScanOfficeAuthenticationServiceSettings>();
			services.AddSingleton<IBrimetoAuthenticationService, BrimetoAuthenticationService>();
			services.AddSingleton<ITokenProvider>(
				provider => provider.GetRequiredService<IBrimetoAuthenticationService>());

			services.AddSingleton<AuthenticationViewModel>();
		}
	}
}
