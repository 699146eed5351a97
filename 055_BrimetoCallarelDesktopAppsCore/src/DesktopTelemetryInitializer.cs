/*
 * Stamps every telemetry item with a role instance name: the given name, or the machine name when
 * it is null.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using System;

namespace Brimeto.Callarel.DesktopApps.Core;

public class DesktopTelemetryInitializer : ITelemetryInitializer
{
    private readonly string _roleInstanceName;

    public DesktopTelemetryInitializer(string roleInstanceName)
    {
        _roleInstanceName = roleInstanceName ?? Environment.MachineName;
    }

    public void Initialize(ITelemetry telemetry)
    {
        // Items without a cloud context are left unchanged instead of throwing.
        if (telemetry?.Context?.Cloud != null)
        {
            telemetry.Context.Cloud.RoleInstance = _roleInstanceName;
        }
    }
}
