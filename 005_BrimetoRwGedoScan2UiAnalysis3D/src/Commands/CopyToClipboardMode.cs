/*
 * Holds flags that choose what is copied to the clipboard.
 */
using System;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Commands;

[Flags]
public enum CopyToClipboardMode
{
    CopyLocal = 0x01,
    CopyPoint = 0x02,
    /// <summary>
    /// CopyAll equals CopyLocal | CopyPoint (0x01 | 0x02 = 0x03), so it leaves out
    /// CopyClearanceMeasurement.
    /// </summary>
    CopyAll = 0x03,
    CopyClearanceMeasurement = 0x04,
}
