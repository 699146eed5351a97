/*
 * Stand-in for the licence check of the VELNONOR SDKs: no licence string unlocks the stand-in, so
 * setting one fails the way an unlicensed COM class does (CLASS_E_NOTLICENSED).
 */
using System.Runtime.InteropServices;

namespace IQOPENLib
{
    internal static class Licence
    {
        private const int CLASS_E_NOTLICENSED = unchecked((int)0x80040112);

        internal static string Refuse(string sdk)
        {
            throw new COMException(sdk + ": the runtime licence is not valid", CLASS_E_NOTLICENSED);
        }
    }
}
