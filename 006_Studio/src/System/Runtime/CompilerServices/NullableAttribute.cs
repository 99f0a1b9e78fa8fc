/*
 * Holds nullability flags as a byte array, and each constructor fills NullableFlags with one.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(
		AttributeTargets.Class
		| AttributeTargets.Event
		| AttributeTargets.Field
		| AttributeTargets.GenericParameter
		| AttributeTargets.Parameter
		| AttributeTargets.Property
		| AttributeTargets.ReturnValue,
		AllowMultiple = false,
		Inherited = false)]
	internal sealed partial class NullableAttribute : Attribute
	{
		public NullableAttribute(byte flag)
		{
			// A single flag becomes a one-element array, so a flag of 1 gives { 1 }.
			NullableFlags = new byte[] { flag };
		}

		public NullableAttribute(byte[] flags)
		{
			NullableFlags = flags;
		}
	}
}
