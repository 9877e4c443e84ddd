/*
 * Converts loosely typed values, such as database fields, to primitives without throwing. Each
 * method returns a caller default for null, DBNull, unparsable input or any exception. Strings and
 * chars go through TryParse in the current culture. A DateTime becomes milliseconds (double,
 * decimal) or minutes (int, long) since DateTime.MinValue, which ToDateTime reverses for double
 * and int. Hex helpers and a DataTable flattener follow the same no-throw style where they catch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

namespace NorleRio
{
  public static class myConvert
  {
    public static string ToString(object o)
    {
      return ToString(o, string.Empty);
    }

    public static string ToString(object o, string def)
    {
      try
      {
        if (o == null || o is DBNull)
          return def;
        return Convert.ToString(o);
      }
      catch
      {
        return def;
      }
    }

    public static bool ToBoolean(object o)
    {
      return ToBoolean(o, false);
    }

    /// <summary>
    /// bool.TryParse accepts "true" or "False", then "1" and "0" are tried, and anything else gives
    /// def. The char '1' becomes true, and a DateTime always gives def.
    /// </summary>
    public static bool ToBoolean(object o, bool def)
    {
      try
      {
        if (o == null || o is DBNull)
          return def;
        if (o is string || o is char)
        {
          bool val;
          string str = o is char ? ((char)o).ToString() : (string)o;
          if (!bool.TryParse(str, out val))
          {
            if (str == "1" || str == "0")
              val = str == "1";
            else
              val = def;
          }
          return val;
        }
        if (o is DateTime)
          return def;
        return Convert.ToBoolean(o);
      }
      catch
      {
        return def;
      }
    }

    public static decimal ToDecimal(object o)
    {
      return ToDecimal(o, 0.0m);
    }

    public static decimal ToDecimal(object o, decimal def)
    {
      try
      {
        if (o == null || o is DBNull)
          return def;
        if (o is string || o is char)
        {
          decimal val;
          if (!decimal.TryParse(o is char ? ((char)o).ToString() : (string)o, out val))
            val = def;
          return val;
        }
        if (o is DateTime)
          return ((DateTime)o).Ticks / TimeSpan.TicksPerMillisecond;
        return Convert.ToDecimal(o);
      }
      catch
      {
        return def;
      }
    }

    public static double ToDouble(object o)
    {
      return ToDouble(o, 0.0);
    }

    public static double ToDouble(object o, double def)
    {
      try
      {
        if (o == null || o is DBNull)
          return def;
        if (o is string || o is char)
        {
          double val;
          if (!double.TryParse(o is char ? ((char)o).ToString() : (string)o, out val))
            val = def;
          return val;
        }
        if (o is DateTime)
          return ((DateTime)o).Ticks / TimeSpan.TicksPerMillisecond;
        return Convert.ToDouble(o);
      }
      catch
      {
        return def;
      }
    }

    public static int ToInt(object o)
    {
      return ToInt32(o, 0);
    }

    public static int ToInt(object o, int def)
    {
      return ToInt32(o, def);
    }

    public static int ToInt32(object o)
    {
      return ToInt32(o, 0);
    }

    public static int ToInt32(object o, int def)
    {
      try
      {
        if (o == null || o is DBNull)
          return def;
        if (o is string || o is char)
        {
          int val;
          if (!int.TryParse(o is char ? ((char)o).ToString() : (string)o, out val))
            val = def;
          return val;
        }
        if (o is bool)
          return (bool)o ? 1 : 0;
        if (o is DateTime)
          return (int)(((DateTime)o).Ticks / TimeSpan.TicksPerMinute);
        // Doubles outside the int range are clamped instead of overflowing. NaN makes
        // Convert.ToInt32 throw, which gives def. In-range values round to even, so 2.5 becomes 2.
        if (o is double)
        {
          if ((double)o >= int.MaxValue)
            return int.MaxValue;
          if ((double)o <= int.MinValue)
            return int.MinValue;
        }
        return Convert.ToInt32(o);
      }
      catch
      {
        return def;
      }
    }

    /// <summary>
    /// Packs the first three characters into a left-aligned base-256 number, padding short strings
    /// with zero bytes. "AB" gives 65·65536 + 66·256 = 4276736, and anything after the third
    /// character is ignored.
    /// </summary>
    public static long AsciiToInt(object o)
    {
      return AsciiToInt(o, 0);
    }

    public static long AsciiToInt(object o, int def)
    {
      try
      {
        if (o == null || o is DBNull)
          return def;
        if (o is string || o is char)
        {
          string str = o is char ? ((char)o).ToString() : (string)o;
          long val = 0;
          int count = 0;
          foreach (char ch in str)
          {
            val *= 256;
            val += ch;
            if (++count > 2)
              break;
          }
          for (; count < 3; count++)
            val *= 256;
          return val;
        }
        return def;
      }
      catch
      {
        return def;
      }
    }

    public static byte ToByte(object o)
    {
      return ToByte(o, 0);
    }

    /// <summary>
    /// There is no char branch here, so Convert.ToByte turns the char '5' into 53, not 5.
    /// </summary>
    public static byte ToByte(object o, byte def)
    {
      try
      {
        if (o == null || o is DBNull)
          return def;
        if (o is string)
        {
          byte val;
          if (!byte.TryParse((string)o, out val))
            val = def;
          return val;
        }
        if (o is bool)
          return (byte)((bool)o ? 1 : 0);
        if (o is DateTime)
          return def;
        return Convert.ToByte(o);
      }
      catch
      {
        return def;
      }
    }

    public static long ToInt64(object o)
    {
      return ToInt64(o, 0L);
    }

    public static long ToInt64(object o, long def)
    {
      try
      {
        if (o == null || o is DBNull)
          return def;
        if (o is string || o is char)
        {
          long val;
          if (!long.TryParse(o is char ? ((char)o).ToString() : (string)o, out val))
            val = def;
          return val;
        }
        if (o is bool)
          return (bool)o ? 1 : 0;
        // Gives minutes since DateTime.MinValue, like ToInt32 but without the int cast.
        if (o is DateTime)
          return ((DateTime)o).Ticks / TimeSpan.TicksPerMinute;
        if (o is double)
        {
          if ((double)o >= long.MaxValue)
            return long.MaxValue;
          if ((double)o <= long.MinValue)
            return long.MinValue;
        }
        return Convert.ToInt64(o);
      }
      catch
      {
        return def;
      }
    }

    public static DateTime ToDateTime(object o)
    {
      return ToDateTime(o, DateTime.MinValue, string.Empty);
    }

    public static DateTime ToDateTime(object o, DateTime def)
    {
      return ToDateTime(o, def, string.Empty);
    }

    /// <summary>
    /// With fmt set, parsing is exact and invariant and allows extra whitespace.
    /// NoCurrentDateDefault gives time-only formats the date 0001-01-01 instead of today. Without
    /// fmt, the current culture is used.
    /// </summary>
    public static DateTime ToDateTime(object o, DateTime def, string fmt)
    {
      try
      {
        if (o == null || o is DBNull)
          return def;
        if (o is string)
        {
          DateTime val;
          if (!string.IsNullOrEmpty(fmt))
          {
            if (!DateTime.TryParseExact((string)o, fmt, CultureInfo.InvariantCulture,
                  DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.NoCurrentDateDefault,
                  out val))
              val = def;
          }
          else if (!DateTime.TryParse((string)o, out val))
            val = def;
          return val;
        }
        // Only double and int numbers are accepted; a long or decimal falls through to def.
        if (o is double)
          return DateTime.MinValue.AddMilliseconds((double)o);
        if (o is int)
          return DateTime.MinValue.AddMinutes((int)o);
        if (o is DateTime)
          return (DateTime)o;
        return def;
      }
      catch
      {
        return def;
      }
    }

    /// <summary>
    /// Reads "HHmm", or "HHmmss" when two or more colons were removed, and puts that time on date's
    /// day. "9:30" becomes "930", is padded to "0930" and gives 09:30. Longer strings keep their
    /// rightmost digits. A parse failure gives midnight.
    /// </summary>
    public static DateTime ToTime(string time, DateTime date)
    {
      string fmt = "HHmm";
      if (time.Contains(":"))
      {
        int len = time.Length;
        time = time.Replace(":", "");
        if (len - time.Length > 1)
          fmt += "ss";
      }
      if (time.Length > fmt.Length)
        time = time.Substring(time.Length - fmt.Length);
      else
        time = time.PadLeft(fmt.Length, '0');
      DateTime t = ToDateTime(time, DateTime.MinValue, fmt);
      t = date.Date.Add(t.TimeOfDay);
      return t;
    }

    /// <summary>
    /// A value that is not a byte[] fails the cast, which is caught, so the result is null.
    /// </summary>
    public static byte[] ToByteArray(object o)
    {
      try
      {
        if (o != null && !(o is DBNull))
          return (byte[])o;
        return null;
      }
      catch
      {
        return null;
      }
    }

    public static int StrToIntDef(string s, int def)
    {
      return ToInt32(s, def);
    }

    public static double StrToFloatDef(string s, double def)
    {
      return ToDouble(s, def);
    }

    public static DateTime StrToDate(string s)
    {
      return ToDateTime(s, DateTime.MinValue, string.Empty);
    }

    public static DateTime StrToDate(string s, string fmt)
    {
      return ToDateTime(s, DateTime.MinValue, fmt);
    }

    public static string ByteArrayToString(byte[] abData)
    {
      StringBuilder sb = new StringBuilder(abData.Length * 2);
      for (int i = 0; i < abData.Length; i++)
        sb.AppendFormat("{0:X2}", abData[i]);
      return sb.ToString();
    }

    /// <summary>
    /// An odd trailing character is ignored, and non-hex characters count as 0.
    /// </summary>
    public static byte[] StringToByteArray(string hex)
    {
      int count = hex.Length / 2;
      byte[] ret = new byte[count];
      for (int i = 0, pos = 0; i < count; i++)
        ret[i] = (byte)(ParseNibble(hex[pos++]) << 4 | ParseNibble(hex[pos++]));
      return ret;
    }

    public static int ParseNibble(char c)
    {
      if (c >= '0' && c <= '9')
        return c - '0';
      // Clearing bit 0x20 folds lower case to upper, so 'a' (0x61) becomes 'A' (0x41).
      c = (char)(c & ~0x20);
      if (c >= 'A' && c <= 'F')
        return c - 'A' + 10;
      return 0;
    }

    public static string HexToString(string hex)
    {
      StringBuilder sb = new StringBuilder();
      for (int count = hex.Length / 2, i = 0, pos = 0; i < count; i++)
        sb.Append((char)(ParseNibble(hex[pos++]) << 4 | ParseNibble(hex[pos++])));
      return sb.ToString();
    }

    public static string StringToHex(string asciiString)
    {
      StringBuilder sb = new StringBuilder();
      foreach (char c in asciiString)
        sb.AppendFormat("{0:x2}", (uint)c);
      return sb.ToString();
    }

    /// <summary>
    /// The first row holds the column names and each later row holds one DataRow's values as text.
    /// An unreadable cell becomes "" or the exception message. A null table gives an empty array.
    /// </summary>
    public static string[][] DataTableToStringArray(DataTable dt)
    {
      List<string[]> ret = new List<string[]>();
      if (dt != null)
      {
        List<string> columns = new List<string>();
        foreach (DataColumn col in dt.Columns)
          columns.Add(col.ColumnName);
        ret.Add(columns.ToArray());
        List<string> values = new List<string>();
        foreach (DataRow row in dt.Rows)
        {
          values.Clear();
          foreach (string col in columns)
          {
            try
            {
              if (row[col] != null)
              {
                try
                {
                  values.Add(row[col].ToString());
                }
                catch (Exception ex)
                {
                  values.Add(ex.Message);
                }
              }
              else
                values.Add("");
            }
            catch
            {
              values.Add("");
            }
          }
          ret.Add(values.ToArray());
        }
      }
      return ret.ToArray();
    }
  }
}
