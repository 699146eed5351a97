/*
 * Keeps an obsolete static wrapper that forwards to TrafoResult.Clone, so existing callers still
 * compile, with a warning.
 */
using System;
using ASTCalc;

namespace Brimeto.Rw.JalneLin.Common
{
    /// <summary>
    /// Use TrafoResult.Clone() instead
    /// </summary>
    public static class CloneTrafoResult
    {
        [Obsolete("Use TrafoResult.Clone() instead")]
        public static TrafoResult Clone(TrafoResult trResult)
        {
            return trResult.Clone();
        }
    }
}
