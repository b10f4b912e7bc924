internal sealed class Fnv1aStringHash
{
  /// <summary>
  /// 32-bit FNV-1a hash of a string; 0 for null.
  /// </summary>
  internal static uint ComputeStringHash(string s)
  {
    // Null input skips the loop and returns 0, which an empty string cannot collide with, since
    // that returns the offset basis.
    uint hash = 0     ;
    if (s != null)
    {
      // FNV-1a 32-bit offset basis.
      hash               = 2166136261 ;
      for (int i = 0 ; i < s.Length ; i++)
      {
        // XOR before multiply is what makes this the 1a variant; the unchecked uint product wraps
        // modulo 2^32 by design, and each UTF-16 char is mixed as one unit.
        hash             = (((uint) s[i]) ^ hash)*16777619 ;
      }
    }
    return hash ;
  }
}
