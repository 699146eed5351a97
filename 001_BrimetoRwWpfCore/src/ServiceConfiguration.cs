/*
 * Lets a logging builder register a log4net-backed provider with one extension call.
 */
using Microsoft.Extensions.Logging;
using Brimeto.Rw.Wpf.Core.Logging;

namespace Brimeto.Rw.Wpf.Core;

public static class ServiceConfiguration
{
    public static void AddLog4Net(this ILoggingBuilder builder)
    {
        builder.AddProvider(new Log4NetLoggerProvider());
    }
}
