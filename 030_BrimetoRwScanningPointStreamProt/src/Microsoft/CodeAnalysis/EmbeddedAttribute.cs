#if NETFRAMEWORK || NETSTANDARD
namespace Microsoft.CodeAnalysis
{
	sealed class EmbeddedAttribute : System.Attribute
	{
	}
}
#endif
