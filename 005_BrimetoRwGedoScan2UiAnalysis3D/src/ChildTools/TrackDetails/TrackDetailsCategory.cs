/*
 * Holds flags that select which track-detail categories are shown; the values combine bitwise.
 */
using System;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails;

[Flags]
public enum TrackDetailsCategory
{
    None = 0,
    HorizontalElements  = 0x1,
    HorizontalMainPoints = 0x2,
    CantMainPoints = 0x4,
    VerticalMainPoints = 0x8,
    ImageIcons = 0x10,
    /// <summary>
    /// The four categories read from the track's metadata (elements and main points), 0xF.
    /// </summary>
    Header = HorizontalElements | HorizontalMainPoints | CantMainPoints | VerticalMainPoints,
    /// <summary>
    /// All is 0x1F, the five single flags ORed together (1 + 2 + 4 + 8 + 16 = 31).
    /// </summary>
    All = 0x1F,
}
