/*
 * Computes a 32-bit FNV-1a hash over a string's UTF-16 chars, returning 0 for null.
 */
namespace EVTARIX.Common {
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;

	internal sealed class TITools
	{
		internal static uint ComputeStringHash(string s)
		{
			// FNV hash
			// http://en.wikipedia.org/wiki/Fowler%E2%80%93Noll%E2%80%93Vo_hash_function
			uint hash = default;
			if (s != null)
			{
				hash = 0x811C9DC5;
				for (Int32 i = 0; i < s.Length; ++i)
				{
					// Each char is XORed in before the multiply, which is the FNV-1a order, and
					// the uint product wraps modulo 2^32 when unchecked.
					hash = ((uint)s[i] ^ hash) * 0x01000193; // = 16777619
				}
			}

			return hash;
		}
	}
}
