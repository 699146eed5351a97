#if NETFRAMEWORK || NETSTANDARD
namespace System.Runtime.CompilerServices
{
	sealed class IsReadOnlyAttribute : Attribute
	{
	}
}
#endif
