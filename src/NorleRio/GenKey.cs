/*
 * Applies a reversible substitution over asciimap3: each character's index moves forward (encode)
 * or back (decode) by its 1-based position, wrapping at the map length. fMain.DecodeItEx repeats
 * the same map and decode step, so the two must change together.
 */
using System;

namespace NorleRio
{
  public static class GenKey
  {
    //  Custom TAG Encode
    private static string asciimap3 = "#<=XEK9:RY;3VO?5MQ67@AUC01H4>B2DW8FGJT~ISNZPL x+e{kr\\yv^o*mq-/a!u\"c(h&b`dw_f}g$jt|isn)zpl.";

    public static string EncodeItEx(string s)
    {
      string val = string.Empty;

      int k = asciimap3.Length;
      for (int j = 0; j < s.Length; j++)
      {
        int i = asciimap3.IndexOf(s[j]) + (j + 1);
        while (i >= k)
          i -= k;
        val += asciimap3[i];
      }
      return val;
    }

    public static string DecodeItEx(string s)
    {
      string val = string.Empty;

      int k = asciimap3.Length;
      for (int j = 0; j < s.Length; j++)
      {
        int i = asciimap3.IndexOf(s[j]) - (j + 1);
        while (i < 0)
          i += k;
        val += asciimap3[i];
      }
      return val;
    }
  }
}
