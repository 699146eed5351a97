/*
 * The other half of Tzf64BitApi: opens the native file handle that the `Tzf` property hands out
 * lazily. The key argument is not used and passed as zero; a zero handle means the file could not
 * be opened.
 */
using System;
using Brimeto.Rw.Plugins.CaldeBex.Extern.Types;

namespace Brimeto.Rw.Plugins.CaldeBex.Extern
{
    internal sealed partial class Tzf64BitApi
    {
        private static TzfHandler LoadFile(string filename)
        {
            var handler = TZF_OpenFile(StringToUtf8Bytes(filename), IntPtr.Zero);
            if (handler.handler == IntPtr.Zero)
            {
                throw new TzfException(TzfReturnValue.CannotOpenFile, nameof(TZF_OpenFile), filename);
            }

            return handler;
        }
    }
}
