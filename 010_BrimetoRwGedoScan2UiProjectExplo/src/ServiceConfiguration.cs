/*
 * Provides the RegisterProjectExplorerServices extension on IServiceCollection. Its body checks
 * that both the service collection and the host builder context are non-null, and throws
 * ArgumentNullException otherwise.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer;

/// <summary>
/// Provides extension methods for <see cref="IServiceCollection"/> to register project explorer services.
/// </summary>
public static class ServiceConfiguration
{
	/// <summary>
	/// Registers the project explorer services with the specified service collection and host builder context.
	/// </summary>
	/// <param name="services">The service collection to which the project explorer services will be added.</param>
	/// <param name="ctx">The host builder context containing configuration and environment information.</param>
	/// <exception cref="ArgumentNullException">Thrown when <paramref name="services"/> or <paramref name="ctx"/> is null.</exception>
	public static void RegisterProjectExplorerServices(this IServiceCollection services, HostBuilderContext ctx)
	{
		// Both arguments are checked in one condition, so either one being null stops the call
		// before anything else runs.
		if (services is null || ctx is null)
			throw new ArgumentNullException(services is null ? nameof(services) : nameof(ctx));
	}
}
