/*
 * Event data that carries the data path before and after a change; both values are read-only.
 */
using System;

namespace Brimeto.Callarel.ServiceManager.Sdk.Events;

public class DataPathChangedEventArgs(string oldPath, string newPath) : EventArgs
{
    public string OldPath { get; } = oldPath;

    public string NewPath { get; } = newPath;
}
