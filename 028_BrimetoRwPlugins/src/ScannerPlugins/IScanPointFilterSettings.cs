/*
 * Holds a settable predicate that takes one byte and returns whether it passes.
 */
using System;
using System.ComponentModel.Composition;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    [InheritedExport]
    public interface IScanPointFilterSettings
    {
        Func<byte, bool> Filter { get; set;  }
    }
}
