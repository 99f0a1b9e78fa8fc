/*
 * Gives the partial NullableAttribute its NullableFlags byte array.
 */
namespace System.Runtime.CompilerServices
{
	internal sealed partial class NullableAttribute
	{
		public readonly byte[] NullableFlags;
	}
}
