/*
 * Bit flags naming kinds of project data-tree node; each member is its own bit, so kinds combine
 * with OR, e.g. Track | Scan = 1 | 4 = 5.
 */
using System;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

[Flags]
public enum DataTreeNodes
{
    None = 0,
    Track = 1 << 0,
    Measurement = 1 << 1,
    Scan = 1 << 2,
    Analysis3D = 1 << 3,
    LinkedTrack = 1 << 4,
    LinkedScan = 1 << 5,
    Analysis3DCloud = 1 << 6,
    RegisteredPointList = 1 << 7,
    ReferencePointList = 1 << 8,
    OverheadLine = 1 << 9,
    Calibration = 1 << 10,
    RegisteredLinesList = 1 << 11,
    ShapeTracingLine = 1 << 12,
    Profile2D = 1 << 13,
    Images = 1 << 14,
    Export2D = 1 << 15,

    // The names the 3D analysis and the project explorer use, as same-value aliases.
    Analysis3DItem = Analysis3D,
    Cloud = Analysis3DCloud,
    ImageCollection = Images,
    // A fix point node is the reference point list; a linked fix point is selected as a
    // measurement; a profile entry is of the 2D profile kind.
    FixPoint = ReferencePointList,
    LinkedFixPoints = Measurement,
    ProfileEntry = Profile2D
}   // DataTreeNodes
