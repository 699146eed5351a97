using System;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

/// <summary>
/// Represents an object that has a last modified timestamp, expressed in UTC.
/// </summary>
public interface ILastModifiedFile
{
    /// <summary>
    /// Gets the last modified timestamp in UTC.
    /// </summary>
    DateTimeOffset LastModifiedUtc { get; }
}
