/*
 * Grades how complete a measurement's loaded content is as bit flags, and lets a measurement
 * report that grade.
 */
using System;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

[Flags]
public enum MeasurementContentStatus
{
    /// <summary>
    /// Neither raw data nor an additional dataset gets loaded.
    /// Often not encountered as the raw data is mandatory for a "complete" dataset.
    /// </summary>
    Empty = 0,

    /// <summary>
    /// The measured data as stored on the raw scanner file is available;
    /// The track is not available yet. GCP-track calculations are not yet ready.
    /// Most tools and analyzes cannot be executed on this level. For example:
    ///    2D Analysis requires the section generation,
    ///    3D-Analysis requires the preprocessing results, shapes, synchronized scans, etc...
    /// </summary>
    RawData = 1,
    /// <summary>
    /// Preprocessing data is accessible - the track is available.
    /// </summary>
    PreprocessedData = 2,
    /// <summary>
    /// Synchronized scans are available also.
    /// </summary>
    SynchronizedScans = 4,
    /// <summary>
    /// Combination of preprocessing and synchronized images, track
    /// </summary>
    CompleteData = 7,

    // The names the project explorer's measurement nodes use, as same-value aliases.
    None = Empty,
    HasContent = RawData,
    PreProcessed = PreprocessedData,
    Preprocessed = PreprocessedData,
    Synchronized = SynchronizedScans,
    SynchronizedData = SynchronizedScans

}   // MeasurementContentStatus

/// <summary>
/// ContentStatus may combine flags, and CompleteData is 7 = RawData | PreprocessedData |
/// SynchronizedScans = 1 | 2 | 4, so test one stage with HasFlag or a bitwise AND rather than
/// equality; e.g. status 3 has preprocessed data but is not CompleteData.
/// </summary>
public interface IMeasurement
{
    MeasurementContentStatus ContentStatus { get; }
}
