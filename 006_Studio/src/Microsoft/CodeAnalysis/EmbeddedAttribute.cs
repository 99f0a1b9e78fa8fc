/*
 * Declares an empty, sealed attribute type usable only inside this assembly.
 */
using System;

namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : Attribute
	{
	}
}
