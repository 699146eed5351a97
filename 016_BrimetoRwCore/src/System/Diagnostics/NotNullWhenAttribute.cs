/*
 * net48 lacks System.Diagnostics.CodeAnalysis.NotNullWhenAttribute (netcoreapp3.0+); this
 * internal copy lets the [NotNullWhen] annotations compile there. The compiler only reads it.
 */
#if NETFRAMEWORK
namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class NotNullWhenAttribute : Attribute
    {
        public NotNullWhenAttribute(bool returnValue) { ReturnValue = returnValue; }

        public bool ReturnValue { get; }
    }
}
#endif
