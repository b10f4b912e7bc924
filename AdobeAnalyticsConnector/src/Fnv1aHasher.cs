/*
 * Computes a 32-bit FNV-1a hash of a string, one character at a time.
 */
using System;

internal sealed class Fnv1aHasher
{
    internal static UInt32 ComputeStringHash(String s)
    {
        UInt32 hash = default(UInt32); // stays zero for a null string
        if ((s != null))
        {
            hash = 0x811C9DC5; // FNV_OFFSET_32
            for (int idx = 0; (idx < s.Length); idx = (idx + 1))
            {
                // Each whole UTF-16 code unit is XORed in before the wrapping multiply.
                hash = (unchecked(Convert.ToUInt32(s[idx])) ^ (hash));
                hash = unchecked(hash * 0x1000193); // FNV_PRIME_32;
            }
        }
        return (hash);
    }
}
