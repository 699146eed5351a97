/*
 * A telemetry pipeline step that adds the application's name, display name, description and
 * environment to each item as global properties. It then hands the item to the next processor.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using System;

namespace Brimeto.Callarel.DesktopApps.Core;

public class DesktopTelemetryProcessor : ITelemetryProcessor
{
    private readonly IDesktopAppSettings _desktopAppSettings;
    private readonly ITelemetryProcessor _next;

    public DesktopTelemetryProcessor(IDesktopAppSettings desktopAppSettings, ITelemetryProcessor next)
    {
        _desktopAppSettings = desktopAppSettings ?? throw new ArgumentNullException(nameof(desktopAppSettings));
        _next = next ?? throw new ArgumentNullException(nameof(next));
    }

    public void Process(ITelemetry item)
    {
        // The values are read on every item and overwrite any existing entries with these keys.
        item.Context.GlobalProperties["Name"] = _desktopAppSettings.Name;
        item.Context.GlobalProperties["DisplayName"] = _desktopAppSettings.DisplayName;
        item.Context.GlobalProperties["Description"] = _desktopAppSettings.Description;
        item.Context.GlobalProperties["Environment"] = _desktopAppSettings.Environment;
        // Forwarding after stamping means later processors and the channel see these properties.
        _next.Process(item);
    }
}
