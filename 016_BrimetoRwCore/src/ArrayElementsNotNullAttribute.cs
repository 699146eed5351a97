/*
 * Marks an array parameter or property whose elements must not be null (documentation only, like
 * the JetBrains nullness attributes beside it).
 */
using System;

namespace Brimeto.Rw.Core
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.ReturnValue)]
    public sealed class ArrayElementsNotNullAttribute : Attribute
    {
    }
}
