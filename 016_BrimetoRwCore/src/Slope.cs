/*
 * Flag bits for track slope, where Flat is 0 and XRamp sets both the Rising and Falling bits,
 * giving 3.
 */
using System;

namespace Brimeto.Rw.Core
{
    /// <summary>
    /// Disregarded for future transitions
    /// </summary>
    [Flags]
    public enum Slope : byte
    {
        Flat = 0,
        Rising = 1,
        Falling = 2,
        XRamp = Rising | Falling
    }

}
